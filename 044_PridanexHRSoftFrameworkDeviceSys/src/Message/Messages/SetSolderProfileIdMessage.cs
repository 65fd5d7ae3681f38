/*
 * Builds a write command that sends a profile Guid to the control board. The Guid's 16 bytes make
 * up the whole payload. A message rebuilt from data does not fill ProfileId, which is only set by
 * the Guid constructor.
 */
using System;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    ///     This class provides a message to send the id of the actual solder profile
    /// </summary>
    public sealed class SetSolderProfileIdMessage : BaseSystemControlDataMessage
    {
        public SetSolderProfileIdMessage(Guid profileId)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            ProfileId = profileId;
            RegisterAddress = 0x4C10;
        }

        public SetSolderProfileIdMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        public Guid ProfileId { get; }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            // Guid.ToByteArray stores its first three fields little-endian, so the byte order
            // differs from the Guid's text form.
            Payload = ProfileId.ToByteArray();
        }
    }
}
