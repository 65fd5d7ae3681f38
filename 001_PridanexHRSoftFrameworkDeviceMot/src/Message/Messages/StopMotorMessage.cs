/*
 * Stops a motor with command "S", adding the stop mode only when it is not the plain stop.
 */
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// StopMotorMessage stops the motor
    /// </summary>
    public sealed class StopMotorMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Normal Stop
        /// </summary>
        public StopMotorMessage(MotorType motor, StopMode mode)
            : base(motor)
        {
            CommandType = "S";
            // StopMode.Stop sends just "S"; every other mode sends its byte value, e.g. a mode
            // with value 2 gives "S=2".
            if(mode == StopMode.Stop)
            {
                Content = CommandType;
            }
            else
            {
                Content = string.Format("{0}={1}", CommandType, (byte)mode);
            }
        }

        public StopMotorMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }
    }
}
