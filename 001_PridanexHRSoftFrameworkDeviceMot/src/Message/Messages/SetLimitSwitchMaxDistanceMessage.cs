using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// Message to set the LimitSwitchMaxDistance
    /// </summary>
    public sealed class SetLimitSwitchMaxDistanceMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// A query sends ":limit_sw_max_dist" alone, and a set sends e.g.
        /// ":limit_sw_max_dist=4000".
        /// </summary>
        private const string Command = ":limit_sw_max_dist";

        /// <summary>
        /// Initializes a new instance of the <see cref="SetLimitSwitchMaxDistanceMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public SetLimitSwitchMaxDistanceMessage(MotorType motor)
            : base(motor)
        {
            CommandType = Command;
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetLimitSwitchMaxDistanceMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="maxDistance">Max stop distance beyond LimitSwitch in one direction.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">maxDistance;Max distance must be between 0 - 1.000.000.000</exception>
        public SetLimitSwitchMaxDistanceMessage(MotorType motor, uint maxDistance)
            : base(motor)
        {
            // uint rules out negatives, so only the upper bound is checked. The accepted range is
            // 0 to 1,000,000,000 inclusive: 1000000000 passes and 1000000001 throws.
            if (maxDistance > 1000000000)
            {
                throw new ArgumentOutOfRangeException("maxDistance", @"Max distance must be between 0 - 1.000.000.000");
            }

            MaxDistance = maxDistance;
            CommandType = Command;
            Content = string.Format("{0}={1}", CommandType, MaxDistance);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetLimitSwitchMaxDistanceMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetLimitSwitchMaxDistanceMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the maximum distance.
        /// </summary>
        /// <value>
        /// The maximum distance.
        /// </value>
        public uint MaxDistance { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps MaxDistance at 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // A reply is not checked against 1,000,000,000 here. A negative or non-numeric
                // reply throws OverflowException or FormatException.
                MaxDistance = Convert.ToUInt32(Content);
            }
        }
    }
}
