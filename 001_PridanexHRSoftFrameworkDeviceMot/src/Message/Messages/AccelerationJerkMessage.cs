/*
 * Builds the requests that read or write a motor's acceleration jerk, and turns a device reply
 * back into AccelerationJerk. The motor-only constructor queries with "Za". The value constructor
 * writes with "a=<value>". The byte constructor rebuilds a received message, and the base class
 * adds header, checksum and footer the first time Data is read.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// AccelerationJerkMessage reads or sets the acceleration jerk
    /// </summary>
    public sealed class AccelerationJerkMessage : BaseMotionControlMessage
    {
        
        public AccelerationJerkMessage(MotorType motor)
            : base(motor)
        {
            CommandType = "Za";
            Content = CommandType;
        }

        public AccelerationJerkMessage(MotorType motor, uint accelerationJerk)
            : base(motor)
        {
            // Values above 100,000,000 are rejected before any property is set; zero passes
            // because the type is unsigned.
            if (accelerationJerk > 100000000)
                throw new ArgumentOutOfRangeException("accelerationJerk", "Acceleration jerk must be between 0 - 100.000.000");

            AccelerationJerk = accelerationJerk;
            CommandType = "a";
            Content = string.Format("{0}={1}", CommandType, AccelerationJerk);
        }

        public AccelerationJerkMessage(byte[] data)
            : base(data)
        {
            // The base byte constructor parses nothing, so this call runs the override below:
            // first header, content and footer, then the number.
            Deserialize(data);
        }

        /// <summary>
        /// Acceleration jerk
        /// </summary>
        public uint AccelerationJerk { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            //parse PironexContent to AccelerationJerk
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Content must be plain decimal digits here, e.g. "2500" gives 2500;
                // Convert.ToUInt32 throws FormatException for other text and OverflowException
                // above uint.MaxValue.
                AccelerationJerk = Convert.ToUInt32(Content);
            }
        }
    }
}
