/*
 * Event message carrying a profile entity in a get-only property. It is set once in the
 * constructor, and null is stored as given.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class PridanexProfileChangedEvent : IPridanexEvent {
    #region Constructors

    public PridanexProfileChangedEvent(IPridanexProfileEntity profile) {
      Profile = profile;
    }

    #endregion

    #region Properties

    public IPridanexProfileEntity Profile { get; }

    #endregion
  }
}
