/*
 * Event message with one get-only Show flag, fixed once through the constructor.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class ExpectedTemperatureCurveShowChangedEvent : IPridanexEvent {
    #region Constructors

    public ExpectedTemperatureCurveShowChangedEvent(bool show) {
      Show = show;
    }

    #endregion

    #region Properties

    public bool Show { get; }

    #endregion
  }
}
