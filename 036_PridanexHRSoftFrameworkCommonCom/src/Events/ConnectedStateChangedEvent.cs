/*
 * Event message with one get-only Connected flag, fixed once through the constructor.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class ConnectedStateChangedEvent :IPridanexEvent {
    #region Constructors

    public ConnectedStateChangedEvent(bool connected) {
      Connected = connected;
    }

    #endregion

    #region Properties

    public bool Connected { get; }

    #endregion
  }
}
