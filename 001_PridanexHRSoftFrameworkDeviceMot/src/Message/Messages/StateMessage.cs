using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using System;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    /// <summary>
    /// HRSoft message to get the current motor state.
    /// </summary>
    public sealed class StateMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// The reply is a single byte in hexadecimal that packs the motor state and three flags.
        /// </summary>
        private const string Command = ":state";
        /// <summary>
        /// Initializes a new instance of the <see cref="StateMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        /// <param name="reset">if set to <c>true</c> [reset].</param>
        public StateMessage(MotorType motor, bool reset)
            : base(motor)
        {
            // Type is set explicitly to Command here, unlike the other messages in this set.
            Type = MessageType.Command;
            CommandType = Command;
            if (reset)
            {
                // A reset sends ":state=0".
                Content = string.Format("{0}=0", CommandType);
            }
            else
            {
                Content = CommandType;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMessage"/> class.
        /// </summary>
        /// <param name="motor">The motor.</param>
        public StateMessage(MotorType motor)
            : base(motor)
        {
            Type = MessageType.Command;
            CommandType = Command;
            Content = CommandType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public StateMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Gets a value indicating whether [critical error].
        /// </summary>
        /// <value>
        /// <c>true</c> if [critical error]; otherwise, <c>false</c>.
        /// </value>
        public bool CriticalError { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [limit switch active].
        /// </summary>
        /// <value>
        /// <c>true</c> if [limit switch active]; otherwise, <c>false</c>.
        /// </value>
        public bool LimitSwitchActive { get; private set; }

        /// <summary>
        /// Gets the state of the motor.
        /// </summary>
        /// <value>
        /// The state of the motor.
        /// </value>
        public MotionControlMotorState MotorState { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [restart necessary].
        /// </summary>
        /// <value>
        /// <c>true</c> if [restart necessary]; otherwise, <c>false</c>.
        /// </value>
        public bool RestartNecessary { get; private set; }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            // Content is parsed as base 16, e.g. "A4" becomes 164. Results above 0xFF throw
            // OverflowException in the byte conversion, and unlike the other messages there is no
            // check for blank content here.
            var state = Convert.ToByte(Convert.ToInt32(Content, 16));
            // Both setters read the same byte: the low four bits give the motor state, and bits
            // 32, 64 and 128 give the flags.
            SetMotorState(state);
            SetCommonState(state);
        }

        private void SetCommonState(byte state)
        {
            // Example 0xA4 = 164: bit 32 is set, so the limit switch is active; bit 64 is clear,
            // so no restart is needed; bit 128 is set, so there is a critical error.
            LimitSwitchActive = Convert.ToBoolean((state & 32));
            RestartNecessary = Convert.ToBoolean((state & 64));
            CriticalError = Convert.ToBoolean(state & 128);
        }

        private void SetMotorState(byte state)
        {
            // Mask 15 keeps the low four bits, so 0xA4 & 15 = 4, which is MotorActive. A nibble
            // with no enum member, such as 2, is still cast and yields an unnamed value.
            byte motor = 15;
            motor = (byte)(state & motor);
            MotorState = (MotionControlMotorState)motor;
        }
    }
}
