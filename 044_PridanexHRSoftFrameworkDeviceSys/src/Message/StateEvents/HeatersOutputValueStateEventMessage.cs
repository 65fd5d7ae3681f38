/*
 * Requests a five-byte interval event from the control board that carries one output level per
 * heater and unpacks it into five integer properties. Each level is a single unsigned byte, so
 * every property ranges from 0 to 255.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class HeatersOutputValueStateEventMessage
        : BaseStateEventMessage
    {
        #region Public Constructors

        public HeatersOutputValueStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 5, StateEventMode.Interval,
                1000)
        {
            // Disabling changes Mode only, after the base call has set the interval mode.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4D00;
        }

        public HeatersOutputValueStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public int BottomHeaterCenterOutput { get; private set; }

        public int BottomHeaterLeftOutput { get; private set; }

        public int BottomHeaterRightOutput { get; private set; }

        public int HotAirOutput { get; private set; }

        public int IrEmitterOutput { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Only an exact five-byte payload is unpacked; shorter or longer replies leave all
            // outputs at 0.
            if (PayloadLength != 5 || Payload == null)
                return;

            // Byte order is fixed: left, center and right bottom heater, then IR emitter, then hot
            // air; payload 10 20 30 40 50 gives left 10 and hot air 50.
            BottomHeaterLeftOutput = Payload[0];
            BottomHeaterCenterOutput = Payload[1];
            BottomHeaterRightOutput = Payload[2];
            IrEmitterOutput = Payload[3];
            HotAirOutput = Payload[4];
        }

        #endregion Protected Methods
    }
}
