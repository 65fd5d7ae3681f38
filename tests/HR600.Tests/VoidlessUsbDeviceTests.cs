using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Pridanex.Base;
using Pridanex.Voidless.UsbDevice;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// The device's messages all meet in the static MessageHandling, and the loopback stand-in's
    /// UsbDevice.Exit closes every open device, so these tests run alone.
    /// </summary>
    [CollectionDefinition("Voidless USB device", DisableParallelization = true)]
    public class VoidlessUsbDeviceCollection
    {
    }

    /// <summary>
    /// The device as the HR600 engine joins it: both dispatchers on, threads started, replies read
    /// from MessageHandling. The LibUsbDotNet stand-in is a loopback device, so every command comes
    /// back as its own reply. Commands have four colon-separated fields, as the device's parsing reads them.
    /// </summary>
    [Collection("Voidless USB device")]
    public class VoidlessUsbDeviceTests : IDisposable
    {
        private readonly List<string> _messages = new List<string>();
        private readonly List<Device> _devices = new List<Device>();

        public VoidlessUsbDeviceTests()
        {
            MessageHandling.OnMessageHandler += OnMessage;
        }

        public void Dispose()
        {
            MessageHandling.OnMessageHandler -= OnMessage;
            foreach (var device in _devices)
                device.Dispose();
        }

        private void OnMessage(string message)
        {
            lock (_messages)
                _messages.Add(message);
        }

        private int Count(Func<string, bool> match)
        {
            lock (_messages)
                return _messages.Count(match);
        }

        private Device NewDevice(bool start = true)
        {
            var device = new Device { RcvDispatcher = true, SendDispatcher = true };
            _devices.Add(device);
            if (start)
                device.StartDispatchThreads();
            return device;
        }

        private void WaitFor(Func<string, bool> match, int count = 1)
        {
            Assert.True(SpinWait.SpinUntil(() => Count(match) >= count, 10000), "message did not come");
        }

        private static Commands Commands(params string[] commandAndValue)
        {
            var commands = new Commands();
            foreach (var item in commandAndValue)
            {
                var parts = item.Split(' ');
                commands._listOfCommands.Add(new SingleParameter { _command = parts[0], _value = parts[1] });
            }
            return commands;
        }

        [Fact]
        public void SendData_WritesEachCommandWithItsValue_AndProtocolsIt()
        {
            var device = NewDevice();
            var commands = Commands("Si152:OUTP:HEAT:TEMP 5");

            Assert.True(device.SendData(ref commands));
            WaitFor(m => m == "|Finished");

            Assert.Equal(1, Count(m => m == "|Start"));
            Assert.True(Count(m => m == "Data  :Si152:OUTP:HEAT:TEMP 5Si152:OUTP:HEAT:TEMP 5") > 0);
            var entry = device.GetProtocoll()._listOfProtocollCommands.Single();
            Assert.Equal("Si152:OUTP:HEAT:TEMP 5", entry._command);
            Assert.False(entry._error);
            Assert.Equal("Success", entry._errorCode);
            Assert.Equal(0, device.GetNumberOfErrors());
        }

        [Fact]
        public void SendData_QueuedCommands_AreEachDone_AndFinishedOnceAfterTheLast()
        {
            var device = NewDevice(false);
            var commands = Commands("Si152:OUTP:A:X 1", "Si152:OUTP:B:X 2");
            device.SendData(ref commands);

            device.StartDispatchThreads();
            WaitFor(m => m == "|Finished");
            Thread.Sleep(100);

            Assert.Equal(2, Count(m => m == "Done"));
            Assert.Equal(1, Count(m => m == "|Finished"));
            Assert.Equal(new[] { "Si152:OUTP:A:X 1", "Si152:OUTP:B:X 2" },
                         device.GetProtocoll()._listOfProtocollCommands.Select(p => p._command));
        }

        [Fact]
        public void NullReply_IsACommunicationError_CountedUntilTheNextCommandSet()
        {
            var device = NewDevice();

            device.SendData(new List<string> { "NULL\n:x" });
            WaitFor(m => m == "|Finished");
            device.SendData(new List<string> { "NULL\n:x" });
            WaitFor(m => m == "|Finished", 2);

            var entry = device.GetProtocoll()._listOfProtocollCommands.Single();
            Assert.True(entry._error);
            Assert.Equal("Communication  error", entry._errorCode);
            Assert.Equal(2, device.GetNumberOfErrors());

            var commands = Commands("Si152:OUTP:HEAT:TEMP 5");
            device.SendData(ref commands);
            Assert.Equal(0, device.GetNumberOfErrors());
        }

        [Fact]
        public void PridanexCommands_AreNotWritten_ButProtocolled()
        {
            var device = NewDevice();

            device.SendData(new List<string> { "Si152:PRIDANEX:SET:DELAY 0", "Si152:OUTP:HEAT:TEMP 5" });
            WaitFor(m => m == "|Finished");

            Assert.Equal(1, Count(m => m == "Internal command Si152:PRIDANEX:SET:DELAY 0"));
            Assert.Equal(1, Count(m => m.StartsWith("Write  :")));
            Assert.Equal(1, Count(m => m == "Done"));
            Assert.Equal(2, device.GetProtocoll()._listOfProtocollCommands.Count);
        }

        [Theory]
        [InlineData("Si152:OUTP:TRIG:TRIGGER 1", 2)]
        [InlineData("Si152:OUTP:TRIG:TRIGGER 2", 1)]
        [InlineData("Si152:CHAN:TRIG:TRIGGER 1", 1)]
        public void TriggerCommand_ArmsTheRecipeCycles_ForThatCommandOnly(string trigger, int writes)
        {
            var device = NewDevice();

            device.SendData(new List<string> { "Si152:PRIDANEX:SET:BREAK 0", "Si152:PRIDANEX:SET:CYCLES 2", trigger });
            WaitFor(m => m == "|Finished");
            Assert.Equal(writes, Count(m => m.StartsWith("Write  :")));
            Assert.Equal(0, device.SweepCyclesActive);

            device.SendData(new List<string> { "Si152:OUTP:HEAT:TEMP 5" });
            WaitFor(m => m == "|Finished", 2);
            Assert.Equal(writes + 1, Count(m => m.StartsWith("Write  :")));
        }

        [Fact]
        public void ActivateDelayTime_DelaysTheNextWriteByTheDelayInSeconds_Once()
        {
            var device = NewDevice();
            device.ActivateDelayTime = true;
            var watch = Stopwatch.StartNew();

            device.SendData(new List<string> { "Si152:PRIDANEX:SET:DELAY 1.5", "Si152:OUTP:HEAT:TEMP 5" });
            WaitFor(m => m == "|Finished");

            // The recipe writes the delay with a decimal point, whatever the culture.
            Assert.InRange(watch.ElapsedMilliseconds, 1450, 5000);
            Assert.False(device.ActivateDelayTime);
        }

        [Fact]
        public void SendMessage_ReachesMessageHandling_WithDotsForCommas()
        {
            var device = NewDevice();

            device.SendMessage("|Temp 1,5");

            WaitFor(m => m == "|Temp 1.5");
        }

        [Fact]
        public void WriteAsnc_WritesTheCommandTwelveTimes()
        {
            var device = NewDevice();
            device.SendData(new List<string> { "Si152:OUTP:HEAT:TEMP 5" });
            WaitFor(m => m == "|Finished");

            device.WriteAsnc("Si152:OUTP:PING:X 1");

            WaitFor(m => m == "Data  :Si152:OUTP:PING:X 1Si152:OUTP:PING:X 1", 24);
            Thread.Sleep(100);
            Assert.Equal(12, Count(m => m == "Write  :19 Status:Success"));
            Assert.Equal(0, device.GetNumberOfErrors());
        }

        [Fact]
        public void Dispose_DropsQueuedCommandsAndMessages()
        {
            var device = NewDevice(false);
            device.SendData(new List<string> { "Si152:OUTP:A:X 1", "Si152:OUTP:B:X 2" });
            device.SendMessage("queued");
            Assert.Equal(2, device.FillingLevelSendQueue());
            Assert.Equal(1, device.FillingLevelRcvQueue());

            device.Dispose();

            Assert.Equal(0, device.FillingLevelSendQueue());
            Assert.Equal(0, device.FillingLevelRcvQueue());
            Assert.False(device.SendDispatcher || device.RcvDispatcher);
        }
    }
}
