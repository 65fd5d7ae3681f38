/*
 * Decodes a one-byte button state event in which bits 0, 2 and 4 report the next, magnet and
 * cancel buttons. The bool constructor builds the on-change subscription command, switched to
 * Disabled when enable is false. The byte constructor parses a received event into the three
 * pressed flags.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class ButtonsHandleStateEventMessage : BaseStateEventMessage
    {
        /// <summary>
        /// Bit positions inside the payload byte, used as shift counts in Deserailize.
        /// </summary>
        private const short CancelButtonIndex = 4;
        private const short MagnetButtonIndex = 2;
        private const short NextButtonIndex = 0;
        #region Public Constructors

        public ButtonsHandleStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        /// <summary>
        /// This targets SatelliteBottomHeaterBoard rather than ControlBoard;
        /// PositionSwitchStateEventMessage uses the same register 0x4A90 on ControlBoard.
        /// </summary>
        public ButtonsHandleStateEventMessage(bool enable)
            : base(CommunicationComponent.SatelliteBottomHeaterBoard, 1, StateEventMode.OnChange,
                1000)
        {
            // Only Mode changes when disabled; board, length and register stay as set.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4A90;
        }

        #endregion Public Constructors

        #region Public Properties

        public bool CancelButtonPressed { get; private set; }

        public bool MagnetButtonPressed { get; private set; }

        public bool NextButtonPressed { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A payload of any other length keeps all three flags false.
            if (PayloadLength != 1 || Payload == null)
                return;

            var payload = Payload.First();

            // Each flag tests one bit: payload 0x05 gives Next and Magnet pressed and Cancel
            // released, and bits 1, 3, 5, 6 and 7 are ignored.
            NextButtonPressed = Convert.ToBoolean(payload & (1 << NextButtonIndex));
            CancelButtonPressed = Convert.ToBoolean(payload & (1 << CancelButtonIndex));
            MagnetButtonPressed = Convert.ToBoolean(payload & (1 << MagnetButtonIndex));
        }

        #endregion Protected Methods
    }
}
