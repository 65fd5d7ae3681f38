/*
 * Event message wrapping one error log entity. The constructor stores it without a null check, and
 * ErrorLog has a public setter, so any holder can replace it.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class FwErrorOccuredEvent : IPridanexEvent {
    #region Constructors

    public FwErrorOccuredEvent(IPridanexErrorLogEntity erorLog) {
      ErrorLog = erorLog;
    }

    #endregion

    #region Properties

    public IPridanexErrorLogEntity ErrorLog { get; set; }

    #endregion
  }
}
