/*
 * Requests the force sensor reading from the control board as a four-byte interval event and
 * decodes it into a signed integer.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class ForceSensorValueStateEventMessage : BaseStateEventMessage
    {
        #region Public Constructors

        public ForceSensorValueStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 4, StateEventMode.Interval, 1000)
        {
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4B7D;
        }

        public ForceSensorValueStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public int ForceSensorValue { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // The check matches the length 4 passed to the base constructor; any other length
            // leaves ForceSensorValue at 0.
            if (PayloadLength != 4 || Payload == null)
                return;

            // Bytes 0 to 3 are read as one Int32 in the host's byte order, so bytes 10 00 00 00
            // give 16 on a little-endian machine.
            ForceSensorValue = BitConverter.ToInt32(Payload.ToArray(), 0);
        }

        #endregion Protected Methods
    }
}
