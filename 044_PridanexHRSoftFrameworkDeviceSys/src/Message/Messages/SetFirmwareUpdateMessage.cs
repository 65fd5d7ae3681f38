namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message represents a set firmware update message
    /// </summary>
    public sealed class SetFirmwareUpdateMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetFirmwareUpdateMessage"/> class.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="updateBytes">The update bytes.</param>
        /// <param name="destinationBoard">The destination board.</param>
        public SetFirmwareUpdateMessage(ushort offset, List<byte> updateBytes, CommunicationComponent destinationBoard)
            : base(destinationBoard, FunctionCode.Write)
        {
            this.RegisterAddress = 32512;
            // The caller's list is stored by reference, so later changes to it show up when the
            // payload is serialized.
            this.Data = updateBytes;
            this.Offset = offset;
            // Four matches the reply bytes Deserailize reads NextOffset from.
            this.ReadDataCount = 4;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetFirmwareUpdateMessage"/> class.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="updateBytes">The update bytes.</param>
        /// <param name="destinationBoard">The destination board.</param>
        public SetFirmwareUpdateMessage(ushort offset, byte[] updateBytes, short destinationBoard)
            : base((CommunicationComponent)destinationBoard, FunctionCode.Write)
        {
            this.RegisterAddress = 32512;
            // ToList copies the array. A null array throws ArgumentNullException here rather than
            // at serialization.
            this.Data = updateBytes.ToList();
            this.Offset = offset;
            this.ReadDataCount = 4;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetFirmwareUpdateMessage" /> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetFirmwareUpdateMessage(byte[] data)
            : base(data)
        {
            // Data stays null on instances built from bytes.
            this.Deserailize(data);
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public List<byte> Data { get; }

        /// <summary>
        /// Gets the next offset.
        /// </summary>
        /// <value>
        /// The next offset.
        /// </value>
        public ushort NextOffset { get; private set; }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        public ushort Offset { get; }

        /// <summary>
        /// Deserailizes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);

            // Only FirmwareUpdateSegmentWritten and ErrorWrite replies carry a next offset. Any
            // other reply leaves NextOffset at 0.
            if (this.FunctionCode != FunctionCode.FirmwareUpdateSegmentWritten && this.FunctionCode != FunctionCode.ErrorWrite)
            {
                return;
            }

            // Shorter payloads also leave NextOffset at 0.
            if (this.PayloadLength >= 4)
            {
                // Bytes 2-3 of the reply form an unsigned offset and bytes 0-1 are ignored. For
                // example, 00 00 40 00 gives 64 on a little-endian host.
                this.NextOffset = BitConverter.ToUInt16(this.Payload.Take(4).ToArray(), 2);
            }
        }

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            var serializationList = new List<byte> { };
            // The two-byte offset precedes the data, so a 100-byte chunk at offset 512 is sent as
            // 102 bytes beginning 00 02.
            serializationList.AddRange(BitConverter.GetBytes(this.Offset));
            serializationList.AddRange(this.Data);

            this.Payload = serializationList;
        }
    }
}
