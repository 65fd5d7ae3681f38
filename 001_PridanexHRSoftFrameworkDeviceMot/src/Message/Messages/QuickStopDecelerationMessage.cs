/*
 * Reads or writes the deceleration a motor uses for a quick stop and parses the reply into
 * Deceleration. The query uses "ZQ" and the write uses "Q=<value>". The byte constructor runs the
 * base header, content and footer parsing before the number is converted.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// QuickStopDecelerationMessage defines the actual maximum deceleration
    /// </summary>
    public sealed class QuickStopDecelerationMessage : BaseMotionControlMessage
    {
        public QuickStopDecelerationMessage(MotorType motor):
            base(motor)
        {
            CommandType = "ZQ";
            Content = CommandType;
        }

        public QuickStopDecelerationMessage(MotorType motor, uint deceleration)
            : base(motor)
        {
            //test deceleration
            if (deceleration > 1000000)
                throw new ArgumentOutOfRangeException("deceleration", "Deceleration must be between 0 - 1.000.000");

            Deceleration = deceleration;
            CommandType = "Q";
            // For example, 200000 gives "Q=200000".
            Content = string.Format("{0}={1}", CommandType, Deceleration);
        }

        public QuickStopDecelerationMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// QuickStopDeceleration
        /// </summary>
        public uint Deceleration { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            //parse PironexContent to deceleration 
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Only plain decimal Content parses; other text throws FormatException.
                Deceleration = Convert.ToUInt32(Content);
            }
        }
    }
}
