/*
 * Requests the vacuum reading from the control board as a two-byte interval event and stores it as
 * a signed integer.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class VacuumValueStateEvent : BaseStateEventMessage
    {
        #region Public Constructors

        public VacuumValueStateEvent(bool enable)
            : base(CommunicationComponent.ControlBoard, 2, StateEventMode.Interval, 1000)
        {
            // Mode is set to Disabled after the base call, leaving register and length unchanged.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x2100;
        }

        public VacuumValueStateEvent(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public int Vacuum { get; protected set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A payload of any length other than two bytes leaves Vacuum at 0.
            if (PayloadLength != 2 || Payload == null)
                return;

            // The value is signed 16-bit in the host's byte order, so raw FF FF reads as -1 and
            // the range is -32768 to 32767.
            Vacuum = BitConverter.ToInt16(Payload.ToArray(), 0);
        }

        #endregion Protected Methods
    }
}
