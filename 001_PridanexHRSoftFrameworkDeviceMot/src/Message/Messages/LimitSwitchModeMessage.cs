/*
 * Builds the ":limit_sw_mode" command for a motor, either as a bare query or as a set command
 * carrying a 16-bit mode word, and reads a reply's content back into the relieve mode and the
 * ignored reference switch.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// LimitSwitchModeMessage reads or sets the limit switch mode of the motor
    /// </summary>
    public sealed class LimitSwitchModeMessage : BaseMotionControlMessage
    {
        private const string Command = ":limit_sw_mode";

        public LimitSwitchModeMessage(MotorType motor)
            : base(motor)
        {
            CommandType = Command;
            Content = CommandType;
        }

        public LimitSwitchModeMessage(MotorType motor,
            LimitSwitchModeType relieveMode = LimitSwitchModeType.ReverseRelieve,
            LimitSwitchReferenceIgnoreType ignoreSwitch = LimitSwitchReferenceIgnoreType.IgnoreSwitch1)
            : base(motor)
        {
            RelieveMode = relieveMode;
            IgnoreSwitch = ignoreSwitch;
            CommandType = Command;
            Int16 limitSwitchMode = 0;
            limitSwitchMode += (byte)relieveMode;
            // The relieve mode fills the low byte and the ignored switch the high byte, so bytes 1
            // and 2 give 0x0201 and the content ":limit_sw_mode=0x0201".
            limitSwitchMode += (Int16)((byte)ignoreSwitch << 8);
            Content = String.Format("{0}=0x{1:X4}", CommandType, limitSwitchMode);
        }

        public LimitSwitchModeMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        public LimitSwitchReferenceIgnoreType IgnoreSwitch { get; private set; }
        public LimitSwitchModeType RelieveMode { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            if (string.IsNullOrWhiteSpace(Content))
            {
                return;
            }
            // Content must be decimal text within the Int16 range, or Convert throws.
            Int16 limitSwitchMode = Convert.ToInt16(Content);
            // The byte cast keeps only the low 8 bits, undoing the packing done by the setting
            // constructor.
            RelieveMode = (LimitSwitchModeType)((byte)limitSwitchMode);
            IgnoreSwitch = (LimitSwitchReferenceIgnoreType)((byte)(limitSwitchMode >> 8));
        }
    }
}
