/*
 * Requests a two-byte solder time stamp from the control board at an interval and decodes it as an
 * unsigned number.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class SolderTimeStampStateEventMessage : BaseStateEventMessage
    {
        #region Public Constructors

        public SolderTimeStampStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 2, StateEventMode.Interval, 1000)
        {
            // Disabling keeps the register and length and replaces only the interval mode.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4D20;
        }

        public SolderTimeStampStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public int Time { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Other payload lengths leave Time at 0.
            if (PayloadLength != 2 || Payload == null)
                return;

            // The value is unsigned 16-bit in the host's byte order, so Time spans 0 to 65535;
            // bytes E8 03 give 1000 on a little-endian machine.
            Time = BitConverter.ToUInt16(Payload.ToArray(), 0);
        }

        #endregion Protected Methods
    }
}
