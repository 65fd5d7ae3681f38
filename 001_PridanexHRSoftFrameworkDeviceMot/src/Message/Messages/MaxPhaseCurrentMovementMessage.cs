using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRSoft message to set and read the max phase current percentage during movement.
    /// </summary>
    public sealed class MaxPhaseCurrentMovementMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Gets the maximum percentage phase current.
        /// </summary>
        /// <value>
        /// The maximum percentage phase current.
        /// </value>
        public short MaxPercentagePhaseCurrent { get; private set; } = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxPhaseCurrentMovementMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public MaxPhaseCurrentMovementMessage(MotorType motor)
            : base(motor)
        {
            // The query is "ZI", and the set form uses uppercase "I". It differs from the
            // standing-current command "i" only by case.
            CommandType = "ZI";
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxPhaseCurrentMovementMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="maxPercentagePhaseCurrent">The maximum percentage phase current.</param>
        public MaxPhaseCurrentMovementMessage(MotorType motor, short maxPercentagePhaseCurrent)
            : base(motor)
        {
            CommandType = "I";
            MaxPercentagePhaseCurrent = maxPercentagePhaseCurrent;
            // The value is formatted as given, e.g. 80 becomes "I=80". No range check is made
            // here.
            Content = string.Format("{0}={1}", CommandType, MaxPercentagePhaseCurrent);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxPhaseCurrentMovementMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public MaxPhaseCurrentMovementMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps the initial -1, as does the query constructor, so a missing
            // reading stays distinct from a reported 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Non-digit text throws FormatException, and values outside -32768 to 32767 throw
                // OverflowException.
                MaxPercentagePhaseCurrent = Convert.ToInt16(Content);
            }
        }
    }
}
