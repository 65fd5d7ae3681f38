using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// IMS message to set the loops till move direction change.
    /// </summary>
    public sealed class ReferenceDriveLoopMessage : Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages.BaseMotionControlMessage
    {
        /// <summary>
        /// Both forms start with this text: a query sends it bare, and a set appends "=value", e.g.
        /// ":ref_loop=3".
        /// </summary>
        private const string Command = ":ref_loop";

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveLoopMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public ReferenceDriveLoopMessage(MotorType motor)
            : base(motor)
        {
            CommandType = Command;
            // Without a value the message is a query, so the content is the command text alone.
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveLoopMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="loops">The loops.</param>
        public ReferenceDriveLoopMessage(MotorType motor, byte loops)
            : base(motor)
        {
            Loops = loops;
            CommandType = Command;
            // Loops is a byte, so only 0 to 255 can be sent; no further check is made here.
            Content = string.Format("{0}={1}", CommandType, Loops);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceDriveLoopMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public ReferenceDriveLoopMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the loops.
        /// </summary>
        /// <value>
        /// The loops.
        /// </value>
        public byte Loops { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            // Must run first, because Content is read from what base.Deserialize leaves. Blank
            // content keeps Loops at 0.
            base.Deserialize(data);
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Non-digit text throws FormatException, and values above 255 throw
                // OverflowException.
                Loops = Convert.ToByte(Content);
            }
        }
    }
}
