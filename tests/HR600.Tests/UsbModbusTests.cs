using System;
using System.Reflection;
using System.Text;
using Pridanex.Usb.Protocol.Modbus;
using Pridanex.Usb.Protocol.Modbus.Basic;
using Pridanex.Usb.Protocol.Modbus.MotBus;
using Xunit;

namespace HR600.Tests
{
    public class UsbModbusTests
    {
        private static readonly MethodInfo Crc16 =
            typeof(FTDIModBus).GetMethod("Crc16Sum", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo CheckReply =
            typeof(FTDIModBus).GetMethod("CheckCommunicationError", BindingFlags.Instance | BindingFlags.NonPublic);

        private static short Crc(FTDIModBus bus, byte[] data, int count)
        {
            return (short)Crc16.Invoke(bus, new object[] { data, count });
        }

        /// <summary>
        /// Puts a reply into the receive buffer, as the port read would, and closes it with its CRC.
        /// </summary>
        private static uint Reply(FTDIModBus bus, params byte[] body)
        {
            var frame = new byte[body.Length + 2];
            body.CopyTo(frame, 0);
            var crc = BitConverter.GetBytes(Crc(bus, frame, body.Length));
            frame[body.Length] = crc[0];
            frame[body.Length + 1] = crc[1];
            for (uint i = 0; i < frame.Length; i++)
            {
                bus.SetBufferAt(frame[i], i);
            }
            return (uint)frame.Length;
        }

        private static bool Check(FTDIModBus bus, uint length, uint expected, byte receiver, byte code, uint address)
        {
            return (bool)CheckReply.Invoke(bus, new object[] { length, expected, receiver, code, address });
        }

        private static uint LastError(FTDIModBus bus)
        {
            return (uint)typeof(FTDIModBus).GetField("_lastCommunicationError", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bus);
        }

        [Fact]
        public void TelegramCrcIsCrc16WithPolynom1021()
        {
            var bus = new ModBus2Ftdi();
            // CRC-16/XMODEM check value
            Assert.Equal(unchecked((short)0x31C3), Crc(bus, Encoding.ASCII.GetBytes("123456789"), 9));
        }

        [Fact]
        public void ReadReplyIsAcceptedOnlyWhenLengthCrcAndEchoMatch()
        {
            var bus = new ModBus2Ftdi();
            var value = BitConverter.GetBytes(42.5f);
            var length = Reply(bus, 1, 0x2F, 12, 12, 0, 1, value[0], value[1], value[2], value[3]);
            Assert.True(Check(bus, length, 12, 1, 0x2F, 12));
            Assert.Equal(42.5f, bus.RetFloat(6));

            Assert.False(Check(bus, length, 12, 2, 0x2F, 12));   // other receiver
            Assert.Equal(7u, LastError(bus));
            Assert.False(Check(bus, length, 12, 1, 0x2F, 13));   // other start address
            Assert.False(Check(bus, 10, 12, 1, 0x2F, 12));       // short reply
            Assert.Equal(6u, LastError(bus));

            bus.SetBufferAt(0x99, 8);                              // damaged value
            Assert.False(Check(bus, length, 12, 1, 0x2F, 12));
            Assert.Equal(4u, LastError(bus));
        }

        [Fact]
        public void ErrorTelegramHandsOnTheDeviceErrorCode()
        {
            var bus = new ModBus2Ftdi();
            var length = Reply(bus, 1, 0x2F | 0x80, 7, 3, 0);
            Assert.False(Check(bus, length, 16, 1, 0x2F, 0));
            Assert.Equal(3u, LastError(bus));
        }

        [Fact]
        public void WithoutDeviceRequestsFailAndLeaveTheValues()
        {
            var bus = new ModBus2Ftdi("21052005");
            var values = new[] { 7f, 8f };
            Assert.False(bus.ReadAdress(values, 1, 0, 2));
            Assert.False(bus.ReadBuffer(values, 1, 0, 2));
            Assert.False(bus.ReadDirect(values, 1, 0x29));
            Assert.Equal(new[] { 7f, 8f }, values);
            Assert.False(bus.WriteAdress(values, 1, 4, 1));
            Assert.False(bus.WriteBuffer(values, 1, 0, 2));
            Assert.False(bus.WriteDirect(1f, 1, 0x4A));

            Assert.Equal(0u, bus.ReadFTDIDeviceList());
            string description = "d", serial = "s", type = "t";
            bus.GetDeviceInfoByListIndex(0, ref description, ref serial, ref type);
            Assert.Equal(new[] { "", "", "" }, new[] { description, serial, type });
        }

        [Fact]
        public void NinthFailureInARowReportsTheMissingDevice()
        {
            var bus = new ModBus2Ftdi("21052005");
            var values = new float[1];
            for (var i = 0; i < 8; i++)
            {
                Assert.True(bus.CheckCom(bus.ReadAdress(values, 1, 0, 1)));
                Assert.False(bus.IsComError());
            }
            Assert.False(bus.CheckCom(bus.ReadAdress(values, 1, 0, 1)));
            Assert.True(bus.IsComError());
            Assert.Equal(2u, bus.GetCommunicationErrorCode());
            Assert.Equal(9, bus.GetTotalFrames());
            Assert.Equal(9, bus.GetTotalFrameErrors());
            Assert.Equal(1, bus.GetTotalInterrupts());

            Assert.True(bus.CheckCom(true));
            Assert.False(bus.IsComError());
            Assert.Equal(10, bus.GetTotalFrames());
        }

        [Fact]
        public void FirmwareUpdateTakesHexLinesOfAtMostSixteenBytes()
        {
            var bus = new ModBus2Ftdi("21052005");
            const string good = ":020000021000EC\n:100000000102030405060708090A0B0C0D0E0F1068\n:020000022000DC\n:00000001FF\n";
            const string tooLong = ":020000021000EC\n:1100000001020304050607080900A0B0C0D0E0F10FF68\n:020000022000DC\n:00000001FF\n";
            // No device answers the bootloader, so no page is acknowledged and the update fails.
            Assert.False(bus.StartFirmwareUpdate(IntPtr.Zero, good, 1));
            Assert.False(bus.StartFirmwareUpdate(IntPtr.Zero, tooLong, 1));
        }

        [Fact]
        public void HelperConvertsFloatsHexAndChecksums()
        {
            Assert.Equal(1.0f, BasicHelper.ConvertIntToFloat(0, 0x3F80));
            Assert.Equal(0x3F, BasicHelper.AsciiHex8BitToBin('3', 'F'));
            Assert.Equal(0xCC, BasicHelper.Get2ErComplementChecksum(0x1234));
            Assert.Equal(0, (0x34 + BasicHelper.Get2ErComplementChecksum(0x34)) & 0xFF);
            Assert.Equal(0, BasicHelper.Get2ErComplementChecksum(0x100));
        }
    }
}
