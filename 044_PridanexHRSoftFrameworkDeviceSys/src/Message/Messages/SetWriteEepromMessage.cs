using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    /// This class provides a message object to send control board commands to
    /// write a block (32 Byte) of data to the control board EEPROM.
    /// </summary>
    public sealed class SetWriteEepromMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Added to the caller's address, so EEPROM address 0x0020 goes to register 0x0C20.
        /// </summary>
        private const ushort EepromOffset = 0x0C00;

        /// <summary>
        /// This class provides a message object to send control board commands to write a block
        /// (32 Byte) of data to the control board EEPROM.
        /// </summary>
        /// <param name="eepromAddress">EEPROM address to write to (e.g. 0x0000)</param>
        /// <param name="dataToWrite">32 Byte of data</param>
        public SetWriteEepromMessage(int eepromAddress, IList<byte> dataToWrite) : base(CommunicationComponent.ControlBoard,
            FunctionCode.Write)
        {
            DataToWrite = dataToWrite;
            // Convert.ToUInt16 throws OverflowException when the sum leaves 0 to 65535, and this
            // happens before the length check.
            EepromAddress = Convert.ToUInt16(EepromOffset + eepromAddress);
            // Up to 32 bytes are accepted, fewer included, and the payload is sent with the length
            // given.
            if (dataToWrite.Count > 32)
            {
                throw new NotSupportedException($"More data ('{dataToWrite.Count}') than protocol supports ('32')!");
            }

            RegisterAddress = EepromAddress;
        }

        /// <summary>
        /// This constructor is called by the (un)serializer. Do not delete!!!
        /// </summary>
        public SetWriteEepromMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        public IList<byte> DataToWrite { get; }

        public ushort EepromAddress { get; }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            Payload = DataToWrite;
        }
    }
}
