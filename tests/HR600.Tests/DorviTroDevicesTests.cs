/*
 * Tests for the DorviTro device layer. MemoryDevice, an in-memory IODevice, logs each state hook
 * and keeps written bytes, so the tests can check the state sequence and events of the base text
 * Read and Write calls. Further tests cover CommandSet naming, a SerialPort that cannot open, and
 * a UdpConnection talking to a loopback UdpClient peer or to a port with no listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DorviTro.Devices;
using DorviTro.Devices.Communication;
using Xunit;

namespace HR600.Tests
{
    public class DorviTroDevicesTests
    {
        private class MemoryDevice : IODevice
        {
            /// <summary>
            /// One entry per OnDeviceStateChanged call, holding the new state's name.
            /// </summary>
            public readonly List<string> Hooks = new List<string>();
            public byte[] Incoming = new byte[0];
            public byte[] Written;

            public override void Open()
            {
                this.State = DeviceState.Idle;
            }

            public override void Close()
            {
                this.State = DeviceState.OffLine;
            }

            protected override void OnDeviceStateChanged()
            {
                this.Hooks.Add(this.State.ToString());
            }

            public override void Read(uint address, byte[] data)
            {
                // The whole Incoming array is copied to the start of the caller's buffer, and the
                // address is ignored.
                Array.Copy(this.Incoming, data, this.Incoming.Length);
            }

            public override void Write(uint address, byte[] data)
            {
                // Keeps the array the base class passes in, so the test can decode what was sent.
                this.Written = data;
            }
        }

        [Fact]
        public void DeviceAnnouncesEachNewStateAfterItsHookAndClosesOnDispose()
        {
            var device = new MemoryDevice();
            var seen = new List<string>();
            // The handler records the last hook beside the current state; matching pairs show that
            // the hook has already run when StateChanged fires.
            device.StateChanged += (s, e) => seen.Add(device.Hooks.Last() + "/" + device.State);
            device.Open();
            // The second Open leaves the state at Idle, and the test expects no event for it, so
            // only real changes are announced.
            device.Open();
            ((IDisposable)device).Dispose();

            // Dispose ends in Close, which gives the OffLine event.
            Assert.Equal(new[] { "Idle/Idle", "OffLine/OffLine" }, seen);
            Assert.Equal(typeof(MemoryDevice).ToString(), device.Name);
            Assert.False(device.IsOpen());
        }

        [Fact]
        public void IODeviceReadsAndWritesTextThroughItsByteCalls()
        {
            var device = new MemoryDevice { Incoming = Encoding.ASCII.GetBytes("pong") };
            var events = new List<string>();
            // e.Adress carries the address given to Read, here 3.
            device.DataRead += (s, e) => events.Add("read " + e.Adress + " " + e.Text);
            device.DataWritten += (s, e) => events.Add("written " + e.Text);
            device.Open();

            Assert.Equal("pong", device.Read(3));
            device.Write("ping");
            Assert.Equal("ping", Encoding.ASCII.GetString(device.Written));
            Assert.Equal(new[] { "read 3 pong", "written ping" }, events);
            // Each text call passes through Busy and back to Idle, after the first Idle from Open.
            Assert.Equal(new[] { "Idle", "Busy", "Idle", "Busy", "Idle" }, device.Hooks);
        }

        [Fact]
        public void IODeviceIgnoresTextCallsWhileOfflineAndSurvivesFailingHandlers()
        {
            var device = new MemoryDevice { Incoming = Encoding.ASCII.GetBytes("x") };
            device.DataRead += (s, e) => { throw new InvalidOperationException(); };

            // Before Open, Read returns an empty string, and the Write below never reaches
            // MemoryDevice.Write.
            Assert.Equal(string.Empty, device.Read());
            device.Write("ignored");
            Assert.Null(device.Written);
            device.Open();
            // The DataRead handler throws, yet Read still returns the text and the device ends at
            // Idle.
            Assert.Equal("x", device.Read());
            Assert.Equal(DeviceState.Idle, device.State);
        }

        private class Commands : CommandSet
        {
            public Commands()
            {
                this.Name = "Motor";
                this["Start"] = "S";
                this["Stop"] = "P";
            }
        }

        [Fact]
        public void CommandSetNamesItsCommands()
        {
            var commands = new Commands();

            // The asserts expect the names in the order they were added.
            Assert.Equal(new[] { "Start", "Stop" }, commands.CommandNames.ToArray());
            Assert.Equal("Motor", commands.Name);
        }

        [Fact]
        public void SerialPortEndsInErrorWhenThePortCannotBeUsed()
        {
            var port = new SerialPort();
            port.Parameters.PortName = "/dev/no-such-port";
            port.Parameters.ReadBufferSize = 128;
            // No device exists at this path, so Open is expected to end in Error with a message
            // set.
            port.Open();

            Assert.Equal(DeviceState.Error, port.State);
            Assert.NotEqual(string.Empty, port.LastErrorMsg);
            Assert.False(port.IsOpen());
            // The buffer size comes from Parameters even though the port never opened.
            Assert.Equal(128, port.ReadBufferSize);

            port.Init();
            // Init moves the state to Initialization; a following Read returns empty text and puts
            // the state back to Error.
            Assert.Equal(DeviceState.Initialization, port.State);
            Assert.Equal(string.Empty, port.Read());
            Assert.Equal(DeviceState.Error, port.State);
        }

        [Fact]
        public void UdpConnectionExchangesDatagramsWithAPeer()
        {
            // Binding to port 0 lets the system pick a free port, which is then read back as the
            // destination.
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var connection = new UdpConnection();
                connection.Parameters.DestinationIP = "127.0.0.1";
                connection.Parameters.DestinationPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                var written = new List<string>();
                connection.DataWritten += (s, e) => written.Add(e.Text);
                connection.Open();
                Assert.True(connection.IsOpen());

                connection.Write("ping");
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal("ping", Encoding.ASCII.GetString(peer.Receive(ref from)));
                peer.Send(Encoding.ASCII.GetBytes("pong"), 4, from);
                // Trailing NULs are trimmed because the returned text can be longer than the
                // datagram.
                Assert.Equal("pong", connection.Read().TrimEnd('\0'));
                // The test expects one DataWritten event with null text before the one for "ping".
                Assert.Equal(new string[] { null, "ping" }, written);

                connection.Close();
                Assert.Equal(DeviceState.OffLine, connection.State);
            }
        }

        [Fact]
        public void UdpConnectionFailsReadsFromAGonePeerAndRefusesWhileOffline()
        {
            int port;
            // The peer is disposed right away, so only its port number is kept and nothing listens
            // there.
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;

            var connection = new UdpConnection();
            // Writing before Open throws exactly Exception, which Assert.Throws requires.
            Assert.Throws<Exception>(() => connection.Write("x"));

            // The peer is gone: the read fails on the refused port (or at the latest on the read timeout).
            connection.Parameters.DestinationIP = "127.0.0.1";
            connection.Parameters.DestinationPort = port;
            // The timeout of 100 keeps the failing read from blocking the test for long.
            connection.Parameters.ReadTimeout = 100;
            connection.Open();
            connection.Write("x");
            connection.Read();

            Assert.Equal(DeviceState.Error, connection.State);
            Assert.NotEqual(string.Empty, connection.LastErrorMsg);
            connection.Close();
        }
    }
}
