/*
 * Reads or writes a motor's maximum speed and parses the reply into MaxSpeed. The query uses "ZV"
 * and the write uses "V=<value>". The byte constructor rebuilds a received message through the
 * base parsing before converting the content.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// MaxSpeedMessage defines the motor maximum speed
    /// </summary>
    public sealed class MaxSpeedMessage : BaseMotionControlMessage
    {
        public MaxSpeedMessage(MotorType motor):base(motor)
        {
            CommandType = "ZV";
            Content = CommandType;
        }

        public MaxSpeedMessage(MotorType motor,uint maxSpeed)
            : base(motor)
        {
            // Unlike the other limit setters, zero is refused as well, so the accepted range is 1
            // to 1,000,000.
            if (maxSpeed == 0 || maxSpeed > 1000000)
                throw new ArgumentOutOfRangeException("maxSpeed", "Maximum speed must be between 1 - 1.000.000");

            MaxSpeed = maxSpeed;
            CommandType = "V";
            // For example, 5000 gives "V=5000".
            Content = string.Format("{0}={1}", CommandType, MaxSpeed);
        }

        public MaxSpeedMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }
       
        /// <summary>
        /// MaxSpeed
        /// </summary>
        public uint MaxSpeed { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            //parse PironexContent to MaxSpeed
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Content must be plain decimal digits; Convert.ToUInt32 throws FormatException or
                // OverflowException otherwise.
                MaxSpeed = Convert.ToUInt32(Content);
            }
        }
    }
}
