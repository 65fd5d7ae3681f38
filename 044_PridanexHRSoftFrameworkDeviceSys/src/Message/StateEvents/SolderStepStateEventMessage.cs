/*
 * Subscribes to the solder step as a one-byte, on-change event on the control board and converts
 * the received byte into a PridanexSolderStateType value.
 */
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class SolderStepStateEventMessage : BaseStateEventMessage
    {
        #region Public Constructors

        public SolderStepStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 1, StateEventMode.OnChange, 1000)
        {
            // Disabling changes only Mode; board, length and register stay the same.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            // The register is set after the base call, together with the command kind, for both
            // enabled and disabled events.
            RegisterAddress = 0x4CF0;
        }

        public SolderStepStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public PridanexSolderStateType SolderStep { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A payload of any other length leaves SolderStep at the enum's zero value.
            if (PayloadLength != 1 || Payload == null)
                return;

            // The cast accepts any byte; values with no named PridanexSolderStateType member pass
            // through as plain numbers.
            SolderStep = (PridanexSolderStateType) Payload.First();
        }

        #endregion Protected Methods
    }
}
