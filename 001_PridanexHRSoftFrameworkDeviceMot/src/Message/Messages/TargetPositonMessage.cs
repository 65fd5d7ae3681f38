/*
 * Reads or writes a motor's target position and parses the reply into TargetPosition. The query
 * uses "ZT" and the write uses "T=<value>". A received message goes through the base header,
 * content and footer parsing before the number is read.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// TargetPositonMessage reads or sets the motor target position
    /// </summary>
    public sealed class TargetPositonMessage : BaseMotionControlMessage
    {
        public TargetPositonMessage(MotorType motor)
            : base(motor)
        {
            CommandType = "ZT";
            Content = CommandType;
        }

        /// <summary>
        /// No range check is made; any int, negative included, is sent.
        /// </summary>
        public TargetPositonMessage(MotorType motor, int targetPosition)
            : base(motor)
        {
            TargetPosition = targetPosition;
            CommandType = "T";
            // For example, -500 gives "T=-500".
            Content = string.Format("{0}={1}", CommandType, TargetPosition);
        }

        public TargetPositonMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// TargetPosition
        /// </summary>
        public int TargetPosition { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            //parse PironexContent to TargetPositon
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Content is parsed as a signed decimal int; other text throws FormatException and
                // out-of-range values throw OverflowException.
                TargetPosition = Convert.ToInt32(Content);
            }
        }
    }
}
