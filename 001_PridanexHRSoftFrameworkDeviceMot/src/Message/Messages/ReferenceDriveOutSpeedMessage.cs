using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// IMS message to set the reference drive out speed.
    /// </summary>
    public sealed class ReferenceDriveOutSpeedMessage : Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages.BaseMotionControlMessage
    {
        /// <summary>
        /// A query sends ":ref_vel_out" alone, and a set sends e.g. ":ref_vel_out=2000".
        /// </summary>
        private const string Command = ":ref_vel_out";

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveOutSpeedMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public ReferenceDriveOutSpeedMessage(MotorType motor)
            : base(motor)
        {
            CommandType = Command;
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveOutSpeedMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="driveOutSpeed">The drive out speed.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">driveOutSpeed;Deceleration must be between 0 - 1.000.000</exception>
        public ReferenceDriveOutSpeedMessage(MotorType motor, uint driveOutSpeed)
            : base(motor)
        {
            // uint rules out negatives, so the accepted range is 0 to 1,000,000 inclusive: 1000000
            // passes and 1000001 throws.
            if (driveOutSpeed > 1000000)
            {
                throw new ArgumentOutOfRangeException("driveOutSpeed", @"Deceleration must be between 0 - 1.000.000");
            }

            DriveOutSpeed = driveOutSpeed;
            CommandType = Command;
            Content = string.Format("{0}={1}", CommandType, DriveOutSpeed);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveOutSpeedMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public ReferenceDriveOutSpeedMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the drive out speed.
        /// </summary>
        /// <value>
        /// The drive out speed.
        /// </value>
        public uint DriveOutSpeed { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps DriveOutSpeed at 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // A reply is not checked against 1,000,000 here. A negative or non-numeric reply
                // throws OverflowException or FormatException.
                DriveOutSpeed = Convert.ToUInt32(Content);
            }
        }
    }
}
