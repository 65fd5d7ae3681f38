/*
 * Reads or writes the maximum deceleration of a motor and parses the reply into Deceleration. The
 * query uses "ZD" and the write uses "D=<value>". A received message is rebuilt by the byte
 * constructor, which runs the base parsing and then converts the remaining content.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// DecelerationMessage defines the actual maximum deceleration
    /// </summary>
    public sealed class DecelerationMessage : BaseMotionControlMessage
    {
        public DecelerationMessage(MotorType motor):
            base(motor)
        {
            CommandType = "ZD";
            Content = CommandType;
        }

        public DecelerationMessage(MotorType motor, uint deceleration)
            : base(motor)
        {
            //test deceleration
            if (deceleration > 3000000)
                throw new ArgumentOutOfRangeException("deceleration", "Deceleration must be between 0 - 3.000.000");

            Deceleration = deceleration;
            CommandType = "D";
            // For example, 150000 gives "D=150000".
            Content = string.Format("{0}={1}", CommandType, Deceleration);
        }

        public DecelerationMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

       
        /// <summary>
        /// Deceleration
        /// </summary>
        public uint Deceleration { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            //parse PironexContent to deceleration 
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Only a plain decimal Content parses; other text throws FormatException, and
                // values over uint.MaxValue throw OverflowException.
                Deceleration = Convert.ToUInt32(Content);
            }
        }
    }
}
