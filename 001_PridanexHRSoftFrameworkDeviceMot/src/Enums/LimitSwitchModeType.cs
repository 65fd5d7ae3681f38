namespace Pridanex.HRSoft.Framework.Device.MotionControl.Enums
{
    /// <summary>
    /// Limit switch mode.
    /// </summary>
    public enum LimitSwitchModeType : byte
    {
        /// <summary>
        /// Breaking by maximum deceleration
        /// </summary>
        Stop = 0,
        /// <summary>
        /// Reverse releif movement after stop by maximum deceleration
        /// </summary>
        ReverseRelieve = 1,
        /// <summary>
        /// Relieve movement
        /// </summary>
        Relieve = 2
    }
}
