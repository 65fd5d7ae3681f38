/*
 * Requests a two-byte fan rotation value from the control board, sent at an interval, and turns it
 * into a whole-number percentage.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class FanRotationStateEventMessage
        : BaseStateEventMessage
    {
        #region Public Constructors

        public FanRotationStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 2, StateEventMode.Interval, 1000)
        {
            // A disabled event keeps its register and length but switches Mode off.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4248;
        }

        public FanRotationStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public int FanRotationPercent { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Any length other than two bytes leaves FanRotationPercent at 0.
            if (PayloadLength != 2 || Payload == null)
                return;

            // The value is read as signed 16-bit in the host's byte order, then divided as
            // integers: raw 32000 gives 100, 16000 gives 50, and 0 to 319 give 0.
            FanRotationPercent = BitConverter.ToInt16(Payload.ToArray(), 0) / 320;
        }

        #endregion Protected Methods
    }
}
