/*
 * Builds a write command that starts soldering on the control board by writing a single byte to
 * one register. The byte-array constructor rebuilds a received frame through the base Deserailize.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    /// This class provides a message to set the start soldering command
    /// </summary>
    public sealed class SetStartSolderingMessage : BaseSystemControlDataMessage
    {
        public SetStartSolderingMessage() : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            RegisterAddress = 0x4C00;
        }

        public SetStartSolderingMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }


        protected override void SerializePayload()
        {
            base.SerializePayload();

            // The payload is always this one byte, so the command carries no parameters.
            Payload = new List<byte>
            {
                0x01
            };
        }
    }
}
