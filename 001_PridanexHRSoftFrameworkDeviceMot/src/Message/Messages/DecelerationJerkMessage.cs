/*
 * Builds the requests that read or write a motor's deceleration jerk, and parses a reply into
 * DecelerationJerk. The motor-only constructor queries with "Zd", and the value constructor writes
 * "d=<value>". The byte constructor runs the override of Deserialize, so the base parsing of
 * header, content and footer happens before the number is read.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// DecelerationJerkMessage reads or sets the deceleration jerk
    /// </summary>
    public sealed class DecelerationJerkMessage : BaseMotionControlMessage
    {
        public DecelerationJerkMessage(MotorType motor)
            : base(motor)
        {
            CommandType = "Zd";
            Content = CommandType;
        }

        public DecelerationJerkMessage(MotorType motor, uint decelerationJerk)
            : base(motor)
        {
            DecelerationJerk = decelerationJerk;
            // The accepted range is 0 to 100,000,000; a larger value throws
            // ArgumentOutOfRangeException and no message is built.
            if (decelerationJerk > 100000000)
                throw new ArgumentOutOfRangeException("decelerationJerk", "DecelerationJerk jerk must be between 0 - 100.000.000");

            CommandType = "d";
            DecelerationJerk = decelerationJerk;
            // For example, 40000 gives the content "d=40000", which the base class later wraps
            // with header and checksum footer.
            Content = string.Format("{0}={1}", CommandType, DecelerationJerk);
        }

        public DecelerationJerkMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// DecelerationJerk jerk
        /// </summary>
        public uint DecelerationJerk { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            //parse PironexContent to DecelerationJerk
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Content must be plain decimal digits; Convert.ToUInt32 throws FormatException
                // for other text and OverflowException above uint.MaxValue.
                DecelerationJerk = Convert.ToUInt32(Content);
            }
        }
    }
}
