namespace Pridanex.HRSoft.Framework.Device.MotionControl.Enums
{
    /// <summary>
    /// Types of the motor.
    /// </summary>
    public enum MotorType
    {
        /// <summary>
        /// Undefined motor
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// HeatingHead motor
        /// </summary>
        HeatingHead = 1,
        /// <summary>
        /// Nozzle motor
        /// </summary>
        Nozzle = 2
    }
}
