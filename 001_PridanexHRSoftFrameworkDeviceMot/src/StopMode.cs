namespace Pridanex.HRSoft.Framework.Device.MotionControl
{
    /// <summary>
    /// Stop mode.
    /// </summary>
    public enum StopMode
    {
        /// <summary>
        /// Breaking ramp
        /// </summary>
        BreakingRamp = 0,
        /// <summary>
        /// Quick stop
        /// </summary>
        QuickStop = 1,
        /// <summary>
        /// Stop motor
        /// </summary>
        Stop = 3,
    }
}
