using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRSoft Message to set and read the max step frequency of a motor.
    /// </summary>
    public sealed class MaxStepFrequencyMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MaxStepFrequencyMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="frequency">The frequency.</param>
        public MaxStepFrequencyMessage(MotorType motor, int frequency)
            : base(motor)
        {
            // No range check is made. The int is formatted as given, e.g. 2000 becomes "v=2000".
            MaxStepFrequency = frequency;
            CommandType = "v";
            Content = string.Format("{0}={1}", CommandType, MaxStepFrequency);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxStepFrequencyMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public MaxStepFrequencyMessage(MotorType motor)
            : base(motor)
        {
            // The read request is the setter letter prefixed with "Z".
            CommandType = "Zv";
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaxStepFrequencyMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public MaxStepFrequencyMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the maximum step frequency.
        /// </summary>
        /// <value>
        /// The maximum step frequency.
        /// </value>
        public int MaxStepFrequency { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps MaxStepFrequency at 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // Non-digit text throws FormatException, and values outside the Int32 range throw
                // OverflowException.
                MaxStepFrequency = Convert.ToInt32(Content);
            }
        }
    }
}
