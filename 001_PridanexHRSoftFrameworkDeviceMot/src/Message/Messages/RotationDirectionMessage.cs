using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRSoft message to set and read the motor rotation direction.
    /// </summary>
    public sealed class RotationDirectionMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RotationDirectionMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public RotationDirectionMessage(MotorType motor)
            : base(motor)
        {
            // The query is a bare "ZR", and the set form uses "R=1" for clockwise and "R=0"
            // otherwise.
            CommandType = "ZR";
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RotationDirectionMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="clockwise">if set to <c>true</c> [clockwise].</param>
        public RotationDirectionMessage(MotorType motor, bool clockwise)
            : base(motor)
        {
            Clockwise = clockwise;
            CommandType = "R";
            // Convert.ToInt16(bool) yields 1 or 0, so a digit is sent rather than "True" or
            // "False".
            Content = string.Format("{0}={1}", CommandType, Convert.ToInt16(Clockwise));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RotationDirectionMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public RotationDirectionMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is clockwise.
        /// </summary>
        /// <value>
        /// <c>true</c> if clockwise; otherwise, <c>false</c>.
        /// </value>
        public bool Clockwise { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps Clockwise at false.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Parsed as a number first, because Convert.ToBoolean on the string expects "True"
                // or "False". Any non-zero reply means clockwise.
                Clockwise = Convert.ToBoolean(Convert.ToInt16(Content));
            }
        }
    }
}
