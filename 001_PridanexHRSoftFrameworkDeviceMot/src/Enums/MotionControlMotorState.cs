namespace Pridanex.HRSoft.Framework.Device.MotionControl.Enums
{
    /// <summary>
    /// Kind of the <see cref="StateMessage"/> of the Motion Control state.
    /// </summary>
    public enum MotionControlMotorState
    {
        /// <summary>
        /// Motor is ready
        /// </summary>
        MotorReady = 0,
        /// <summary>
        /// Motor isn't initialized
        /// </summary>
        MotorNotInitialized = 1,
        /// <summary>
        /// Motor is active
        /// </summary>
        MotorActive = 4,
        /// <summary>
        /// Unexpected Error occured
        /// </summary>
        UnexpectedError = 12,
        /// <summary>
        /// Overtemperature is Active
        /// </summary>
        OvertemperatureActive = 13,
        /// <summary>
        /// Short Circuit
        /// </summary>
        ShortCircuit = 14,
        /// <summary>
        /// MotorDriver hasn't answered
        /// </summary>
        MotorDriverNoAnswer = 15
    }
}
