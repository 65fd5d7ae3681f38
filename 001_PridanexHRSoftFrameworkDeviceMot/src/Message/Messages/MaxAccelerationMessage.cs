using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRSoft message to set and read the max. acceleration of a motor.
    /// </summary>
    public sealed class MaxAccelerationMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MaxAccelerationMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public MaxAccelerationMessage(MotorType motor)
            : base(motor)
        {
            // The query is a bare "ZA", and the set form uses "A=value".
            CommandType = "ZA";
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxAccelerationMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="acceleration">The maximum acceleration.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">acceleration;Acceleration must be between 0 - 3.000.000</exception>
        public MaxAccelerationMessage(MotorType motor, uint acceleration)
            : base(motor)
        {
            // uint rules out negatives, so the accepted range is 0 to 3,000,000 inclusive: 3000000
            // passes and 3000001 throws.
            if (acceleration > 3000000)
            {
                throw new ArgumentOutOfRangeException("acceleration", @"Acceleration must be between 0 - 3.000.000");
            }

            Acceleration = acceleration;
            CommandType = "A";
            Content = string.Format("{0}={1}", CommandType, Acceleration);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxAccelerationMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public MaxAccelerationMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the acceleration.
        /// </summary>
        /// <value>
        /// The acceleration.
        /// </value>
        public uint Acceleration { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps Acceleration at 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // A reply is not checked against 3,000,000 here. A negative or non-numeric reply
                // throws OverflowException or FormatException.
                Acceleration = Convert.ToUInt32(Content);
            }
        }
    }
}
