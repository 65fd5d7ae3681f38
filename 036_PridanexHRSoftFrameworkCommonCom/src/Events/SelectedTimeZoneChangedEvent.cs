/*
 * Event message carrying a time zone entity in a get-only property. It is set once in the
 * constructor, and null is stored as given.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class SelectedTimeZoneChangedEvent : IPridanexEvent {
    #region Constructors

    public SelectedTimeZoneChangedEvent(IPridanexTimeZoneEntity selectedTimeZone) {
      SelectedTimeZone = selectedTimeZone;
    }

    #endregion

    #region Properties

    public IPridanexTimeZoneEntity SelectedTimeZone { get; }

    #endregion
  }
}
