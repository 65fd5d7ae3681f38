using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  /// <summary>
  /// Carries the active profile, read-only. It is a separate type from PridanexProfileChangedEvent.
  /// </summary>
  public class PridanexActiveProfileChangedEvent : IPridanexEvent {
    #region Constructors

    public PridanexActiveProfileChangedEvent(IPridanexProfileEntity profile) {
      Profile = profile;
    }

    #endregion

    #region Properties

    public IPridanexProfileEntity Profile { get; }

    #endregion
  }
}
