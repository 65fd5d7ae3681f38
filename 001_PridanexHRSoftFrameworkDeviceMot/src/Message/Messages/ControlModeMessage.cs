/*
 * Reads or writes a motor's control mode. The query and the write share the command
 * ":control_mode", and the write appends "=" and the enum's integer value. A reply is turned back
 * into ControlModeType after the base class has split off header and footer.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// ControlModeMesage defines the controlmode of the motor
    /// </summary>
    public sealed class ControlModeMessage : BaseMotionControlMessage
    {
        private const string Command = ":control_mode";

        public ControlModeMessage(MotorType motor)
            : base(motor)
        {
            CommandType = Command;
            Content = CommandType;
        }

        public ControlModeMessage(MotorType motor, ControlModeType controlMode)
            : base(motor)
        {
            CommandType = Command;
            ControlMode = controlMode;
            // The enum goes out as its number, e.g. a mode with value 2 gives ":control_mode=2".
            Content = string.Format("{0}={1}", Command, (int)ControlMode);
        }

        public ControlModeMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Control mode
        /// </summary>
        public ControlModeType ControlMode { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Any integer in Content is cast as it stands, so ControlMode can hold a number
                // with no named member; non-numeric Content throws FormatException.
                ControlMode = (ControlModeType)Convert.ToInt32(Content);
            }
        }
    }
}
