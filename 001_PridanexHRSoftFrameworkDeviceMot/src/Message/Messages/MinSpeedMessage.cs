using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRsoft Nachricht zum Setzen sowie Lesen der minimalen Geschwindigkeit.
    /// </summary>
    public sealed class MinSpeedMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MinSpeedMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public MinSpeedMessage(MotorType motor)
            : base(motor)
        {
            // The query is a bare "Zv", and the set form uses "v=value".
            CommandType = "Zv";
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MinSpeedMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="minSpeed">The minimum speed.</param>
        public MinSpeedMessage(MotorType motor, uint minSpeed)
            : base(motor)
        {
            // Unlike the other limits in these messages, zero is rejected here. The accepted range
            // is 1 to 160,000 inclusive: 0 and 160001 throw.
            if (minSpeed == 0 || minSpeed > 160000)
            {
                throw new ArgumentOutOfRangeException("minSpeed", @"Minimum speed must be between 1 - 160.000");
            }

            MinSpeed = minSpeed;
            CommandType = "v";
            Content = string.Format("{0}={1}", CommandType, MinSpeed);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MinSpeedMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public MinSpeedMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the minimum speed.
        /// </summary>
        /// <value>
        /// The minimum speed.
        /// </value>
        public uint MinSpeed { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps MinSpeed at 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // A reply is not checked against 1 to 160,000. A negative or non-numeric reply
                // throws OverflowException or FormatException.
                MinSpeed = Convert.ToUInt32(Content);
            }
        }
    }
}
