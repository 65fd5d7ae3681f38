using System;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    ///     This class provides a message object to read the firmware and hardware version of a board.
    /// </summary>
    public sealed class GetFirmwareVersionMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        ///     This constructor is called by to get the firmware version from control board!
        /// </summary>
        public GetFirmwareVersionMessage(CommunicationComponent destinationBoard = CommunicationComponent.ControlBoard) :
            base(destinationBoard,
                FunctionCode.Read)
        {
            RegisterAddress = 0xC000;
            ReadDataCount = 32;
        }

        public GetFirmwareVersionMessage(short destinationBoard) : base((CommunicationComponent)destinationBoard, FunctionCode.Read)
        {
            RegisterAddress = 0xC000;
            ReadDataCount = 32;
        }

        /// <summary>
        /// This constructor is called by the (un)serializer. Do not delete!!!
        /// </summary>
        public GetFirmwareVersionMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        public string FirmwareVersion { get; private set; }

        public string HardwareVersion { get; private set; }

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // Any length other than 32 leaves both version strings null.
            if (PayloadLength != 32)
            {
                return;
            }

            // Bytes 5, 4, 3 and 2 are read in that order as characters, with a dot after the
            // first. Bytes '3','0','2','1' at positions 2 to 5 give "1.203".
            FirmwareVersion = Convert.ToChar(Payload[5]) + "." + Convert.ToChar(Payload[4]) +
                              Convert.ToChar(Payload[3]) + Convert.ToChar(Payload[2]);

            // The hardware text starts at byte 14 and ends at the first 0x00 or 0xFF, or at the
            // payload end. A terminator at byte 14 leaves it null.
            for (var i = 14; i < Payload.Count; i++)
            {
                if (Payload[i] == 0 || Payload[i] == 0xFF)
                {
                    break;
                }

                HardwareVersion += Convert.ToChar(Payload[i]);
            }
        }
    }
}
