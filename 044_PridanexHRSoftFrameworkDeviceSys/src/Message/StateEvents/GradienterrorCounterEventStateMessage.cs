/*
 * Subscribes to an on-change counter event on the control board and exposes the single payload
 * byte as CounterValue. The byte constructor parses a received event. The bool constructor builds
 * the command, disabled when enable is false.
 */
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public class GradienterrorCounterEventStateMessage
        : BaseStateEventMessage
    {
        #region Public Constructors

        public GradienterrorCounterEventStateMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        public GradienterrorCounterEventStateMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 1, StateEventMode.OnChange, 1000)
        {
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x046A;
        }

        #endregion Public Constructors

        #region Public Properties

        public int CounterValue { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A reply of any other length leaves CounterValue at 0.
            if (PayloadLength != 1 || Payload == null)
                return;

            // The byte widens to int without a sign, so the counter ranges from 0 to 255.
            CounterValue = Payload.First();
        }

        #endregion Protected Methods
    }
}
