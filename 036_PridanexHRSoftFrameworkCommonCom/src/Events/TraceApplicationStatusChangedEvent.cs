/*
 * Event message carrying a TraceApplicationStatus and an optional sensor type. Both properties
 * have public setters, so any holder can change them after construction.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class TraceApplicationStatusChangedEvent : IPridanexEvent {
    #region Constructors

    /// <summary>
    /// When controlSensor is omitted, ControlSensor stays null, meaning no sensor was given.
    /// </summary>
    public TraceApplicationStatusChangedEvent(TraceApplicationStatus applicationStatus, PridanexSensorType? controlSensor = null) {
      TracedApplicationStatus = applicationStatus;
      ControlSensor = controlSensor;
    }
    #endregion

    #region Properties

    public PridanexSensorType? ControlSensor { get; set; }
    public TraceApplicationStatus TracedApplicationStatus { get; set; }
    #endregion
  }
}
