namespace Pridanex.HRSoft.Framework.Device.MotionControl.Enums
{
    /// <summary>
    /// Motor Movement Control Mode
    /// </summary>
    public enum ControlModeType
    {
        /// <summary>
        /// Stepwise micro-step control
        /// </summary>
        StepControl = 0,
        /// <summary>
        /// Stepwise micro-step with Step Loss Detection
        /// </summary>
        StepLossDetection = 1,
        /// <summary>
        /// Closed-Loop Current Control Mode
        /// </summary>
        ClosedLoopMode = 2
    }
}
