/*
 * Reads or writes a motor's positioning mode. The query uses "ZP" and the write uses "P=<value>".
 * The reply's number is cast back to PositioningMode after the base class has parsed header and
 * footer.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// PositioningModeMessage reads or sets the positioning mode
    /// </summary>
    public sealed class PositioningModeMessage : BaseMotionControlMessage
    {
        public PositioningModeMessage(MotorType motor)
            : base(motor)
        {
            CommandType = "ZP";
            Content = CommandType;
        }

        public PositioningModeMessage(MotorType motor, PositioningMode positioningMode)
            : base(motor)
        {
            PositioningMode = positioningMode;
            CommandType = "P";
            // The enum is sent as its byte value, e.g. a mode with value 1 gives "P=1".
            Content = string.Format("{0}={1}", CommandType, (byte)PositioningMode);
        }

        public PositioningModeMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// PositioningMode  mode
        /// </summary>
        public PositioningMode PositioningMode { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            //parse PironexContent to PositioningMode
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Any integer is cast as it stands, so the property can hold a value with no named
                // member; non-numeric Content throws FormatException.
                PositioningMode = (PositioningMode)Convert.ToInt32(Content);
            }
        }
    }
}
