/*
 * Handles the on-change event that reports whether fume extraction is connected. The bool
 * constructor builds the subscription command, and the byte constructor turns the one-byte reply
 * into a flag.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class FumeExtractionConnectedStateEventMessage : BaseStateEventMessage
    {
        #region Public Constructors

        public FumeExtractionConnectedStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 1, StateEventMode.OnChange, 1000)
        {
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x0419;
        }

        public FumeExtractionConnectedStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public bool Connected { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Only a single-byte payload is decoded; otherwise Connected stays false.
            if (PayloadLength != 1 || Payload == null)
                return;

            // The whole byte is tested rather than one bit, so any nonzero value, such as 1 or
            // 0x80, means connected.
            Connected = Convert.ToBoolean(Payload.First());
        }

        #endregion Protected Methods
    }
}
