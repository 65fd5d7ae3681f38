using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// CheckReferencedMessage reads whether the motor has been referenced
    /// </summary>
    public sealed class CheckReferencedMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Read-only query; no form of this message sets the referenced state.
        /// </summary>
        public CheckReferencedMessage(MotorType motor)
            : base(motor)
        {
            CommandType = ":is_referenced";
            Content = CommandType;
        }

        public CheckReferencedMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Reference state of device, true:the device has already be referenced, false: the device not be referenced
        /// </summary>
        public Boolean Referenced { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Content is read as a 16-bit integer: "0" gives false and any other number gives
                // true. Non-numeric content throws.
                Referenced = Convert.ToBoolean(Convert.ToInt16(Content));
            }
        }
    }
}
