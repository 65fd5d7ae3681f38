using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRSoft Nachricht um die Step-Resolution zu setzen oder zu lesen.
    /// </summary>
    public sealed class StepResolutionMessage : Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages.BaseMotionControlMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StepResolutionMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="resolution">The resolution.</param>
        /// <exception cref="System.ArgumentException">The given resolution {0} is invalid! - resolution</exception>
        public StepResolutionMessage(MotorType motor, int resolution)
            : base(motor)
        {
            Resolution = resolution;
            // Only the nine powers of two from 1 to 256 are accepted. For example, 16 passes,
            // while 0, 12 and 512 throw ArgumentException before the content is built.
            if (resolution != 1 &&
                resolution != 2 &&
                resolution != 4 &&
                resolution != 8 &&
                resolution != 16 &&
                resolution != 32 &&
                resolution != 64 &&
                resolution != 128 &&
                resolution != 256)
            {
                throw new ArgumentException(string.Format("The given resolution {0} is invalid!", resolution), "resolution");
            }

            Resolution = resolution;
            // The set form is e.g. "g=16", and the query is a bare "Zg".
            CommandType = "g";
            Content = string.Format("{0}={1}", CommandType, Resolution);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StepResolutionMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public StepResolutionMessage(MotorType motor)
            : base(motor)
        {
            CommandType = "Zg";
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StepResolutionMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public StepResolutionMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets the resolution.
        /// </summary>
        /// <value>
        /// The resolution.
        /// </value>
        public int Resolution { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Blank content keeps Resolution at 0.
            if (!string.IsNullOrWhiteSpace(Content))
            {
                // A reply is not checked against the allowed powers of two, so any integer the
                // controller returns is stored.
                Resolution = Convert.ToInt32(Content);
            }
        }
    }
}
