using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// IMS message to set the move direction when the <see cref="StateMessage"/> gets active.
    /// </summary>
    public sealed class ReferenceMoveDirectionMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// The set form sends 1 for clockwise and 0 otherwise, e.g. ":ref_dir=1". The query sends
        /// the bare command.
        /// </summary>
        private const string Command = ":ref_dir";
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceMoveDirectionMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public ReferenceMoveDirectionMessage(MotorType motor)
            : base(motor)
        {
            CommandType = Command;
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceMoveDirectionMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="clockwise">if set to <c>true</c> [clockwise].</param>
        public ReferenceMoveDirectionMessage(MotorType motor, bool clockwise)
            : base(motor)
        {
            CommandType = Command;
            Clockwise = clockwise;
            // Convert.ToInt16(bool) yields 1 or 0, so the controller receives a digit rather than
            // "True" or "False".
            Content = string.Format("{0}={1}", CommandType, Convert.ToInt16(Clockwise));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceMoveDirectionMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public ReferenceMoveDirectionMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is clockwise.
        /// </summary>
        /// <value>
        /// <c>true</c> if clockwise; otherwise, <c>false</c>.
        /// </value>
        public bool Clockwise
        {
            get;
            private set;
        }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps Clockwise at false.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Parsed as a number first, since Convert.ToBoolean on the string would expect
                // "True" or "False". Any non-zero reply reads as clockwise, and "0" as not.
                Clockwise = Convert.ToBoolean(Convert.ToInt16(Content));
            }
        }
    }
}
