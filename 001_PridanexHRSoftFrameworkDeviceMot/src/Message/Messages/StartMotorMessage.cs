/*
 * Starts a motor with the bare command "E". It allows a longer reply timeout than other messages.
 */
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// StartMotorMessage starts the motor
    /// </summary>
    public sealed class StartMotorMessage : BaseMotionControlMessage
    {
        public StartMotorMessage(MotorType motor):
            base(motor)
        {
            CommandType = "E";
            Content = CommandType;
            // 20,000 replaces the base default of 2,000, ten times as long, since the reply to a
            // start may take longer.
            Timeout = 20000;
        }

        public StartMotorMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }
    }
}
