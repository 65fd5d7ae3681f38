using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// ExecuteReferenceDriveMessage runs the reference drive of the motor
    /// </summary>
    public sealed class ExecuteReferenceDriveMessage : BaseMotionControlMessage
    {
        public ExecuteReferenceDriveMessage(MotorType motor)
            : base(motor)
        {
            // With ":enforce_ref=1" set (EnforceReferenceDriveMessage) the device does the
            // reference drive on the next enable command, so the drive is started by "E". The done
            // reply comes after the drive, hence the long timeout of StartMotorMessage.
            CommandType = "E";
            Content = CommandType;
            Timeout = 20000;
        }

        public ExecuteReferenceDriveMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }
    }
}
