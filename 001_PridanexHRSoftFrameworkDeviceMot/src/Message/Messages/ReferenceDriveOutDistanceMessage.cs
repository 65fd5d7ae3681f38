using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
   /// <summary>
    /// IMS message to set the reference drive out distance.
    /// </summary>
    public sealed class ReferenceDriveOutDistanceMessage : Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages.BaseMotionControlMessage
    {
        /// <summary>
        /// A query sends ":ref_dist" alone, and a set sends e.g. ":ref_dist=500".
        /// </summary>
        private const string Command = ":ref_dist";

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveOutDistanceMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public ReferenceDriveOutDistanceMessage(MotorType motor)
            : base(motor)
        {
            CommandType = Command;
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveOutDistanceMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="driveOutDistance">The drive out distance.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">driveOutDistance;Reference drive out distance must be between 0 - 1.000.000.000</exception>
        public ReferenceDriveOutDistanceMessage(MotorType motor, uint driveOutDistance)
            : base(motor)
        {
            // uint already rules out negatives, so only the upper bound is checked. The accepted
            // range is 0 to 1,000,000,000 inclusive: 1000000000 passes and 1000000001 throws.
            if (driveOutDistance > 1000000000)
            {
                throw new ArgumentOutOfRangeException("driveOutDistance", @"Reference drive out distance must be between 0 - 1.000.000.000");
            }

            DriveOutDistance = driveOutDistance;
            CommandType = Command;
            Content = string.Format("{0}={1}", CommandType, DriveOutDistance);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveOutDistanceMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public ReferenceDriveOutDistanceMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the drive out distance.
        /// </summary>
        /// <value>
        /// The drive out distance.
        /// </value>
        public uint DriveOutDistance { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps DriveOutDistance at 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // A reply is not checked against 1,000,000,000 here. A negative or non-numeric
                // reply throws OverflowException or FormatException.
                DriveOutDistance = Convert.ToUInt32(Content);
            }
        }
    }
}
