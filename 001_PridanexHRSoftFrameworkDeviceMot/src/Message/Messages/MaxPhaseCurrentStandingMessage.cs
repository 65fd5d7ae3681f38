using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRSoft message to set and read the max phase current percentage while standing.
    /// </summary>
    public sealed class MaxPhaseCurrentStandingMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Gets the maximum percentage phase current.
        /// </summary>
        /// <value>
        /// The maximum percentage phase current.
        /// </value>
        public short MaxPercentagePhaseCurrent { get; private set; } = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxPhaseCurrentStandingMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="maxPercentagePhaseCurrent">The maximum percentage phase current.</param>
        public MaxPhaseCurrentStandingMessage(MotorType motor, short maxPercentagePhaseCurrent)
            : base(motor)
        {
            // The set form uses lowercase "i" and the query uses "Zi". It differs from the
            // movement-current command "I" only by case.
            CommandType = "i";
            MaxPercentagePhaseCurrent = maxPercentagePhaseCurrent;
            // The value is formatted as given, e.g. 30 becomes "i=30". No range check is made
            // here.
            Content = string.Format("{0}={1}", CommandType, MaxPercentagePhaseCurrent);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxPhaseCurrentStandingMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public MaxPhaseCurrentStandingMessage(MotorType motor)
            : base(motor)
        {
            CommandType = "Zi";
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxPhaseCurrentStandingMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public MaxPhaseCurrentStandingMessage(byte[] data)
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
                // Non-digit text throws FormatException, and values outside the Int16 range throw
                // OverflowException.
                MaxPercentagePhaseCurrent = Convert.ToInt16(Content);
            }
        }
    }
}
