/*
 * Reads or writes the jerk used when a motor performs a quick stop. The result lands in
 * DecelerationJerk. The query uses "Zq" and the write uses "q=<value>", and a received message
 * passes through the base parsing first.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// QuickStopDecelerationJerkMessage reads or sets the quick stop deceleration jerk
    /// </summary>
    public sealed class QuickStopDecelerationJerkMessage : BaseMotionControlMessage
    {
        public QuickStopDecelerationJerkMessage(MotorType motor)
            : base(motor)
        {
            CommandType = "Zq";
            Content = CommandType;
        }

        public QuickStopDecelerationJerkMessage(MotorType motor, uint decelerationJerk)
            : base(motor)
        {
            // The accepted range is 0 to 100,000,000; a larger value throws before any property is
            // set.
            if (decelerationJerk > 100000000)
                throw new ArgumentOutOfRangeException("decelerationJerk", "Deceleration jerk must be between 0 - 100.000.000");

            DecelerationJerk = decelerationJerk;
            CommandType = "q";
            // For example, 80000 gives "q=80000".
            Content = string.Format("{0}={1}", CommandType, DecelerationJerk);
        }

        public QuickStopDecelerationJerkMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Deceleration jerk
        /// </summary>
        public uint DecelerationJerk { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            //parse PironexContent to DecelerationJerk
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Content must be plain decimal digits; Convert.ToUInt32 throws FormatException or
                // OverflowException otherwise.
                DecelerationJerk = Convert.ToUInt32(Content);
            }
        }
    }
}
