/*
 * Decodes the position switch byte from the control board into three states: the active camera
 * objective, the tray position and the vision box position. Each state comes from its own pair of
 * bits through one private setter, and all three setters read the same first payload byte. The
 * bool constructor builds the on-change subscription command, or a disabled one.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class PositionSwitchStateEventMessage : BaseStateEventMessage
    {
        /// <summary>
        /// Bit positions in the payload byte are 7 and 6 for the lens, 3 and 2 for the depot, and 5
        /// and 4 for the vision box; bits 0 and 1 are not read.
        /// </summary>
        private const short CameraLense25X33 = 7;
        private const short CameraLense70X70 = 6;
        private const short DepotLeft = 3;
        private const short DepotRight = 2;
        private const short VisionBoxIn = 5;
        private const short VisionBoxOut = 4;
        #region Public Constructors

        public PositionSwitchStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        /// <summary>
        /// Same register 0x4A90 as ButtonsHandleStateEventMessage, but read from ControlBoard and
        /// reported on change.
        /// </summary>
        public PositionSwitchStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 1, StateEventMode.OnChange, 1000)
        {
            // Only Mode changes when disabled; the register stays the same.
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4A90;
        }

        #endregion Public Constructors

        #region Public Properties

        public ObjectLensType ActiveCameraObjective { get; private set; }

        public PridanexTrayPositionType TrayPosition { get; private set; }

        public PridanexVisionBoxPositionType VisionBoxPosition { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Only the first payload byte is used; any later bytes are ignored.
            var payload = Payload.First();

            // The three setters read separate bits and write separate properties, so their order
            // does not affect the result.
            SetActiveCameraObjectiv(payload);
            SetTrayPosition(payload);
            SetVisionBoxPosition(payload);
        }

        private void SetActiveCameraObjectiv(byte payload)
        {
            // The 25X33 bit is tested first, so when bits 7 and 6 are both set the objective reads
            // as Lens25X33; when neither is set it is Undefined.
            if (Convert.ToBoolean(payload & 1 << CameraLense25X33))
                ActiveCameraObjective = ObjectLensType.Lens25X33;
            else if (Convert.ToBoolean(payload & 1 << CameraLense70X70))
                ActiveCameraObjective = ObjectLensType.Lens70X70;
            else
                ActiveCameraObjective = ObjectLensType.Undefined;
        }

        private void SetTrayPosition(byte payload)
        {
            // Payload 0x08 sets only bit 3 and gives LeftTrayInCenter; 0x0C sets both depot bits
            // and gives Undefined; 0x00 gives Center.
            var leftPosition = Convert.ToBoolean(payload & 1 << DepotLeft);
            var rightPosition = Convert.ToBoolean(payload & 1 << DepotRight);

            // Both depot bits set is reported as Undefined, and neither set as Center.
            if (leftPosition && rightPosition)
                TrayPosition = PridanexTrayPositionType.Undefined;
            else if (leftPosition)
                TrayPosition = PridanexTrayPositionType.LeftTrayInCenter;
            else if (rightPosition)
                TrayPosition = PridanexTrayPositionType.RightTrayInCenter;
            else
                TrayPosition = PridanexTrayPositionType.Center;
        }

        private void SetVisionBoxPosition(byte payload)
        {
            // The In bit (5) maps to InactivePosition and takes precedence over the Out bit (4),
            // which maps to ActivePosition. Payload 0x88 therefore yields Lens25X33,
            // LeftTrayInCenter and an Undefined vision box.
            if (Convert.ToBoolean(payload & 1 << VisionBoxIn))
                VisionBoxPosition = PridanexVisionBoxPositionType.InactivePosition;
            else if (Convert.ToBoolean(payload & 1 << VisionBoxOut))
                VisionBoxPosition = PridanexVisionBoxPositionType.ActivePosition;
            else
                VisionBoxPosition = PridanexVisionBoxPositionType.Undefined;
        }

        #endregion Protected Methods
    }
}
