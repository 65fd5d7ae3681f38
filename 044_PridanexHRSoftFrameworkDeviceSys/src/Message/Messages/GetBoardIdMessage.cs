/*
 * Builds a read request for the board-identity register on a chosen board, or parses a received
 * reply. The reply payload holds a 16-byte GUID followed by a 4-byte serial number.
 */
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;
using System;
using System.Linq;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages {
    public sealed class GetBoardIdMessage : BaseSystemControlDataMessage {
        public GetBoardIdMessage(CommunicationComponent destinationBoard = CommunicationComponent.ControlBoard) :
            base(destinationBoard, FunctionCode.Read) {
            RegisterAddress = (ushort)MessageType.BoardId;
            ReadDataCount = 20;
        }

        /// <summary>
        /// The short value is cast straight to CommunicationComponent without any range check.
        /// </summary>
        public GetBoardIdMessage(short destinationBoard) :
            base((CommunicationComponent)destinationBoard, FunctionCode.Read) {
            RegisterAddress = (ushort)MessageType.BoardId;
            ReadDataCount = 20;
        }

        public GetBoardIdMessage(byte[] data) : base(data) {
            Deserailize(data);
        }

        public Guid ID { get; private set; }
        public int SerialNumber { get; private set; }

        protected override void Deserailize(byte[] data) {
            base.Deserailize(data);
            // Any payload other than exactly 20 bytes leaves ID as Guid.Empty and SerialNumber as
            // 0.
            if (PayloadLength != 20 || Payload == null) {
                return;
            }
            ID = new Guid(Payload.Take(16).ToArray());
            // Reads payload bytes 16 to 19 in the machine's byte order.
            SerialNumber = BitConverter.ToInt32(Payload.ToArray(), 16);
        }
    }
}
