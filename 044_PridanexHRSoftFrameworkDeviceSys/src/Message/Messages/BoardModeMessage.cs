using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    ///     This class provides a message object to send control board commands to set the board mode
    /// </summary>
    public sealed class BoardModeMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// This constructor is used for read commands. Watch out that the firmware command for check the board mode
        /// is different from others (message handler strategy).
        /// </summary>
        public BoardModeMessage(CommunicationComponent destinationBoard = CommunicationComponent.ControlBoard) : base(
            destinationBoard, FunctionCode.Read)
        {
            MessageKind = MessageKind.Command;
            // Same register 0xC000 as the firmware version read, but with a one-byte count and
            // marked as Command.
            RegisterAddress = 0xC000;
            ReadDataCount = 1;
        }

        /// <summary>
        /// The number is used as the destination board, not as a mode, and is cast with no range
        /// check.
        /// </summary>
        public BoardModeMessage(short boardMode) : base((CommunicationComponent) boardMode, FunctionCode.Read)
        {
            MessageKind = MessageKind.Command;
            RegisterAddress = 0xC000;
            ReadDataCount = 1;
        }

        /// <summary>
        /// Write with the mode byte as the whole payload; MessageKind stays Command, as in the
        /// reads.
        /// </summary>
        public BoardModeMessage(byte boardMode, CommunicationComponent destinationBoard = CommunicationComponent.ControlBoard) : base(
            destinationBoard, FunctionCode.Write)
        {
            MessageKind = MessageKind.Command;
            RegisterAddress = 0xC000;
            BoardMode = boardMode;
        }

        public BoardModeMessage(byte[] data) : base(data)
        {
            // Parsed replies are marked Done, unlike the Command kind set by the outgoing
            // constructors.
            MessageKind = MessageKind.Done;
            Deserailize(data);
        }

        public byte BoardMode { get; private set; }

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);

            // Only a one-byte payload sets BoardMode; otherwise it stays 0.
            if (PayloadLength != 1)
            {
                return;
            }

            if (Payload != null)
            {
                BoardMode = Payload[0];
            }
        }

        protected override void SerializePayload()
        {
            base.SerializePayload();
            // Add the command byte for board mode
            Payload = new List<byte>
            {
                BoardMode
            };
        }
    }
}
