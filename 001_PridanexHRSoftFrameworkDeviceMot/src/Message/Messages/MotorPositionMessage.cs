using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRSoft message to get the motor position.
    /// </summary>
    public sealed class MotorPositionMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MotorPositionMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public MotorPositionMessage(MotorType motor)
            : base(motor)
        {
            // This message is read-only: no constructor sends a position.
            CommandType = "ZC";
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MotorPositionMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public MotorPositionMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public int Position { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps Position at 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Position is signed, so a negative reply such as "-1200" parses. Non-digit text
                // throws FormatException.
                Position = Convert.ToInt32(Content);
            }
        }
    }
}
