/*
 * Builds a write command that resets the chosen board, given either as the enum or as a short cast
 * to it. Both constructors target the same register. SerializePayload sends a fixed eight-byte
 * sequence.
 */
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    /// This class provides a message object to send commands to reset the desired board.
    /// </summary>
    public sealed class SetResetBoardMessage : BaseSystemControlDataMessage
    {
        public SetResetBoardMessage(CommunicationComponent destinationBoard) : base(destinationBoard, FunctionCode.Write)

        {
            RegisterAddress = 0x0180;
        }

        public SetResetBoardMessage(short destinationBoard) : base((CommunicationComponent)destinationBoard, FunctionCode.Write)

        {
            RegisterAddress = 0x0180;
        }

        public SetResetBoardMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            // These eight bytes are sent unchanged, whichever board is the destination.
            Payload = new List<byte>
            {
                0xC5, 0xC3, 0x4C, 0x62, 0xB3, 0x49, 0xF8, 0xD1
            };
        }
    }
}
