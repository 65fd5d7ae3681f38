/*
 * Reads or writes the speed at which a motor approaches during a reference drive, parsing the
 * reply into Speed. The query and the write share ":ref_vel_in". The write appends "=<speed>".
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// ReferenceDriveApproachSpeedMessage reads or sets the approach speed of the reference drive
    /// </summary>
    public sealed class ReferenceDriveApproachSpeedMessage : BaseMotionControlMessage
    {
        private const string Command = ":ref_vel_in";

        public ReferenceDriveApproachSpeedMessage(MotorType motor)
            : base(motor)
        {
           CommandType = Command;
           Content = CommandType;
        }

        public ReferenceDriveApproachSpeedMessage(MotorType motor, uint speed)
            : base(motor)
        {
            // Speeds from 0 to 1,000,000 are accepted; above that, ArgumentOutOfRangeException is
            // thrown and nothing is set.
            if ( speed > 1000000)
                throw new ArgumentOutOfRangeException("speed", "Reference drive approach speed must be between 0 - 1.000.000");

            Speed = speed;
            CommandType = Command;
            // For example, 1500 gives ":ref_vel_in=1500".
            Content = string.Format("{0}={1}", CommandType, Speed);
        }

        public ReferenceDriveApproachSpeedMessage(byte[] data)
           : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// speed
        /// </summary>
        public uint Speed { get; private set; }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            //parse PironexContent to Speed
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Content must be plain decimal digits; Convert.ToUInt32 throws FormatException or
                // OverflowException otherwise.
                Speed = Convert.ToUInt32(Content);
            }
        }
    }
}
