/*
 * Reads or writes four temperature offsets on the control board: three for the TC lines and one
 * for IRS, all at the same register. The read constructor requests eight bytes. The write
 * constructor stores the four offsets for SerializePayload. The byte-array constructor decodes a
 * reply through Deserailize. Each offset travels as a signed 16-bit value in units of 1/16.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    /// This class provides a message object get/set the control board commands for temperature
    /// offsets.
    /// </summary>
    public sealed class TemperatureOffsetMessage : BaseSystemControlDataMessage
    {
        private const byte DataCountToRead = 8;

        public TemperatureOffsetMessage() : base(CommunicationComponent.ControlBoard, FunctionCode.Read)
        {
            RegisterAddress = 0x0443;
            ReadDataCount = DataCountToRead;
        }

        public TemperatureOffsetMessage(double tc1Offset, double tc2Offset, double tc3Offset, double irsOffset)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            RegisterAddress = 0x0443;
            Tc1Offset = tc1Offset;
            Tc2Offset = tc2Offset;
            Tc3Offset = tc3Offset;
            IrsOffset = irsOffset;
        }

        public TemperatureOffsetMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        public double IrsOffset { get; private set; }

        public double Tc1Offset { get; private set; }

        public double Tc2Offset { get; private set; }

        public double Tc3Offset { get; private set; }

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // A payload that is not exactly eight bytes leaves all four offsets unchanged, which
            // is zero for a message built from data. Otherwise the offsets are read from byte
            // positions 0, 2, 4 and 6 and divided by 16.0.
            if (PayloadLength != DataCountToRead)
            {
                return;
            }

            // Init temperature control lines
            Tc1Offset = BitConverter.ToInt16(Payload.ToArray(), 0) / 16.0;
            Tc2Offset = BitConverter.ToInt16(Payload.ToArray(), 2) / 16.0;
            Tc3Offset = BitConverter.ToInt16(Payload.ToArray(), 4) / 16.0;
            IrsOffset = BitConverter.ToInt16(Payload.ToArray(), 6) / 16.0;
        }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            var dataTemp = new List<byte>();

            // Each offset is multiplied by 16, and the cast to short drops the fraction toward
            // zero. For example, 2.5 becomes 40 and -0.53 becomes -8, which decodes back as -0.5,
            // so steps finer than 1/16 are lost.
            dataTemp.AddRange(BitConverter.GetBytes((short)(Tc1Offset * 16)));
            dataTemp.AddRange(BitConverter.GetBytes((short)(Tc2Offset * 16)));
            dataTemp.AddRange(BitConverter.GetBytes((short)(Tc3Offset * 16)));
            dataTemp.AddRange(BitConverter.GetBytes((short)(IrsOffset * 16)));

            Payload = dataTemp;
        }
    }
}
