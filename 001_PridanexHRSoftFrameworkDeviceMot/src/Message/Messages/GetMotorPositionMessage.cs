/*
 * Queries a motor's current position with "ZC" and parses the reply into Position. The query
 * carries no value. A received message goes through the base header, content and footer parsing
 * before the number is read.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// GetMotorPositionMessage reads the actual motor position
    /// </summary>
    public sealed class GetMotorPositionMessage : BaseMotionControlMessage
    {
        public GetMotorPositionMessage(MotorType motor):base(motor)
        {
            Type = MessageType.Command;
            CommandType = "ZC";
            Content = CommandType;
        }

        public GetMotorPositionMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }
       
        /// <summary>
        /// Position
        /// </summary>
        public Int64 Position { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            //parse PironexContent to Position
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Position is a signed 64-bit value, so a reply such as "-1200" parses to -1200;
                // non-numeric Content throws FormatException.
                Position = Convert.ToInt64(Content);
            }
        }
    }
}
