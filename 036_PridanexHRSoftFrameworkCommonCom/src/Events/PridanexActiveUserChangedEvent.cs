/*
 * Event message carrying a user entity in a get-only property. It is set once in the constructor,
 * and null is stored as given.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class PridanexActiveUserChangedEvent : IPridanexEvent {
    #region Constructors

    public PridanexActiveUserChangedEvent(IPridanexUserEntity activeUser) {
      ActiveUser = activeUser;
    }

    #endregion

    #region Properties

    public IPridanexUserEntity ActiveUser { get; }

    #endregion
  }
}
