/*
 * Subscribes to a one-byte, on-change control-board state event and exposes whether the force
 * sensor limit has been reached.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class ForceSensorLimitReachedStateEventMessage
        : BaseStateEventMessage
    {
        #region Public Constructors

        public ForceSensorLimitReachedStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 1, StateEventMode.OnChange, 1000)
        {
            // Disabling replaces only Mode, keeping the register and one-byte length.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4B81;
        }

        public ForceSensorLimitReachedStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public bool ForceSensorLimitReached { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Any length other than one byte leaves the flag false.
            if (PayloadLength != 1 || Payload == null)
                return;

            var payload = Payload.First();

            // Only bit 0 counts: payload 0x01 or 0xFF both mean reached, and 0xFE means not
            // reached.
            ForceSensorLimitReached = Convert.ToBoolean(payload & 1);
        }

        #endregion Protected Methods
    }
}
