/*
 * Builds a write command that stops soldering on the control board by writing a single byte to one
 * register. The byte-array constructor rebuilds a received frame through the base Deserailize.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    /// This class provides a message to set the stop soldering command
    /// </summary>
    public sealed class SetStopSolderingMessage : BaseSystemControlDataMessage
    {
        public SetStopSolderingMessage() : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            RegisterAddress = 0x4C05;
        }

        public SetStopSolderingMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            // This is the same one-byte payload the start command sends. Only the register address
            // tells the two commands apart.
            Payload = new List<byte>
            {
                0x01
            };
        }
    }
}
