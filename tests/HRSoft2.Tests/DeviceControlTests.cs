using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Protocol;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages;
using Pridanex.HRSoft.Framework.Device.MotionControl.Protocol;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// Both device test classes share the global ticket counter, so they run one after the other.
    /// </summary>
    [CollectionDefinition("Device")]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// Stands in for the motion controller on 127.0.0.1: records every command frame and answers
    /// with the frames that Respond returns.
    /// </summary>
    internal sealed class PironexPeer : IDisposable
    {
        private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private IPEndPoint _last;

        static PironexPeer()
        {
            // Every protocol keeps one pool thread for its receive loop; the timers need more.
            ThreadPool.SetMinThreads(64, 64);
        }

        public PironexPeer()
        {
            Task.Run(() => Loop());
        }

        public readonly BlockingCollection<Command> Received = new BlockingCollection<Command>();

        public Func<Command, IEnumerable<string>> Respond = c => new[] { c.Confirm(), c.Done("") };

        public int Port => ((IPEndPoint)_udp.Client.LocalEndPoint).Port;

        public UdpConnection CreateConnection() => new UdpConnection(IPAddress.Loopback, 0, IPAddress.Loopback, Port);

        public void Send(string frame)
        {
            var bytes = Encoding.ASCII.GetBytes(frame);
            _udp.Send(bytes, bytes.Length, _last);
        }

        public void Dispose() => _udp.Close();

        private void Loop()
        {
            try
            {
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var bytes = _udp.Receive(ref remote);
                    _last = remote;
                    var command = Command.Parse(Encoding.ASCII.GetString(bytes));
                    Received.Add(command);
                    foreach (var frame in Respond(command))
                    {
                        Send(frame);
                    }
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
        }

        /// <summary>Header and content followed by "[0xCRC]\r", CRC16 over header and content.</summary>
        public static string WithFooter(string body) =>
            body + $"[0x{(ushort)Crc16.CreateCrc16(Encoding.ASCII.GetBytes(body)):X4}]\r";

        internal sealed class Command
        {
            public string Raw;
            public uint Ticket;
            public int Address;
            public string Content;

            public static Command Parse(string raw)
            {
                var match = Regex.Match(raw, @"^%(\d+)%#(\d*)(.*)\[0x[0-9A-F]{4}\]\r$");
                Assert.True(match.Success, raw);
                return new Command
                {
                    Raw = raw,
                    Ticket = uint.Parse(match.Groups[1].Value),
                    Address = int.Parse(match.Groups[2].Value),
                    Content = match.Groups[3].Value
                };
            }

            public string Confirm() => WithFooter($"%{Ticket}%{Address}{Content}");

            public string Done(string value) => WithFooter($"%{Ticket}%${value}");

            public string Error(PironexErrorType error)
            {
                var body = $"%{Ticket}%!{Address},0x{(int)error:x4}";
                return body + $"[0x{(ushort)Crc16.CreateCrc16(Encoding.ASCII.GetBytes(body)):x4}]\r";
            }
        }
    }

    [Collection("Device")]
    public class DeviceControlTests
    {
        // ---- UdpConnection

        [Fact]
        public async Task UdpConnection_SendsToRemoteAndRaisesReceivedData()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var connection = new UdpConnection(IPAddress.Loopback, 0, IPAddress.Loopback, ((IPEndPoint)peer.Client.LocalEndPoint).Port))
            {
                var received = new BlockingCollection<List<byte>>();
                connection.DataReceived += (sender, data) => received.Add(data);

                Assert.True(await connection.ConnectAsync());
                Assert.True(await connection.SendAsync(new byte[] { 1, 2, 3 }));

                var datagram = await WithTimeout(peer.ReceiveAsync());
                Assert.Equal(new byte[] { 1, 2, 3 }, datagram.Buffer);

                peer.Send(new byte[] { 4, 5 }, 2, datagram.RemoteEndPoint);
                Assert.True(received.TryTake(out var reply, 10000));
                Assert.Equal(new byte[] { 4, 5 }, reply);
            }
        }

        [Fact]
        public async Task UdpConnection_SendWithoutOpenSocket_ReturnsFalse()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var connection = new UdpConnection(IPAddress.Loopback, 0, IPAddress.Loopback, ((IPEndPoint)peer.Client.LocalEndPoint).Port))
            {
                Assert.False(await connection.SendAsync(new byte[] { 1 }));

                Assert.True(await connection.ConnectAsync());
                connection.Disconnect();
                Assert.False(await connection.SendAsync(new byte[] { 1 }));
            }
        }

        // ---- TcpConnection

        [Fact]
        public async Task TcpConnection_SendsAndReceivesIn128ByteChunks()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var connection = new TcpConnection(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port))
                {
                    var chunks = new BlockingCollection<List<byte>>();
                    connection.DataReceived += (sender, data) => chunks.Add(data);

                    var accept = listener.AcceptTcpClientAsync();
                    Assert.True(await connection.ConnectAsync());
                    using (var server = await WithTimeout(accept))
                    {
                        var stream = server.GetStream();
                        Assert.True(await connection.SendAsync(new byte[] { 7, 8, 9 }));
                        var buffer = new byte[3];
                        Assert.Equal(3, await WithTimeout(stream.ReadAsync(buffer, 0, 3)));
                        Assert.Equal(new byte[] { 7, 8, 9 }, buffer);

                        var reply = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
                        stream.Write(reply, 0, reply.Length);

                        var all = new List<byte>();
                        while (all.Count < reply.Length)
                        {
                            Assert.True(chunks.TryTake(out var chunk, 10000));
                            Assert.InRange(chunk.Count, 1, 128);
                            all.AddRange(chunk);
                        }

                        Assert.Equal(reply, all);
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task TcpConnection_WithLocalEndpoint_BindsIt()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var localPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                using (var connection = new TcpConnection(IPAddress.Loopback, localPort, IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port))
                {
                    var accept = listener.AcceptTcpClientAsync();
                    Assert.True(await connection.ConnectAsync());
                    using (var server = await WithTimeout(accept))
                    {
                        Assert.Equal(localPort, ((IPEndPoint)server.Client.RemoteEndPoint).Port);
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task TcpConnection_WithoutPeer_ConnectAndSendReturnFalse()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (var connection = new TcpConnection(IPAddress.Loopback, closedPort))
            {
                Assert.False(await connection.ConnectAsync());
                Assert.False(await connection.SendAsync(new byte[] { 1 }));
            }
        }

        // ---- FtpConnection

        [Theory]
        [InlineData("secret", true)]
        [InlineData("wrong", false)]
        public async Task FtpConnection_Answer550MeansLoginWorked(string password, bool expected)
        {
            using (var server = new MiniFtpServer("secret"))
            {
                var result = await new FtpConnection().CheckFtpServerConnectionAsync(
                    $"ftp://127.0.0.1:{server.Port}/", new NetworkCredential("user", password));

                Assert.Equal(expected, result);
                Assert.Contains(server.Commands, c => c.StartsWith(expected ? "MDTM " : "PASS "));
            }
        }

        [Fact]
        public async Task FtpConnection_NoServer_ReturnsFalse()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Assert.False(await new FtpConnection().CheckFtpServerConnectionAsync(
                $"ftp://127.0.0.1:{closedPort}/", new NetworkCredential("user", "secret")));
        }

        // ---- BaseMessage ticket numbers

        [Fact]
        public void BaseMessage_TicketNumbersCountUpAndWrapAfter65535()
        {
            var first = new StartMotorMessage(MotorType.Nozzle).TicketNumber;
            Assert.Equal((first + 1) % 65536, new StartMotorMessage(MotorType.Nozzle).TicketNumber);

            uint ticket;
            do
            {
                ticket = new StartMotorMessage(MotorType.Nozzle).TicketNumber;
            }
            while (ticket != ushort.MaxValue);

            Assert.Equal(0u, new StartMotorMessage(MotorType.Nozzle).TicketNumber);
        }

        // ---- BaseProtocol (as MotionControlProtocol uses it)

        [Fact]
        public async Task BaseProtocol_ReturnsTheDoneWithTheMessagesTicket()
        {
            using (var peer = new PironexPeer())
            using (var connection = peer.CreateConnection())
            {
                // A done for another ticket comes first and must not complete the command.
                peer.Respond = c => new[] { PironexPeer.WithFooter($"%{c.Ticket + 1}%$111"), c.Confirm(), c.Done("222") };
                await connection.ConnectAsync();
                var protocol = new MotionControlProtocol(connection);

                var reply = await protocol.SendMessageAsync(new MotorPositionMessage(MotorType.HeatingHead));

                Assert.Equal(222, reply.Position);
            }
        }

        [Fact]
        public async Task BaseProtocol_LostConfirm_ResendsTwiceThenThrowsTimeout()
        {
            using (var peer = new PironexPeer())
            using (var connection = peer.CreateConnection())
            {
                peer.Respond = c => new string[0];
                await connection.ConnectAsync();
                var protocol = new MotionControlProtocol(connection);
                var message = new StartMotorMessage(MotorType.HeatingHead);

                var started = DateTime.UtcNow;
                var timeout = await Assert.ThrowsAsync<TimeoutException>(() => protocol.SendMessageAsync(message));

                Assert.False(timeout.Data.Contains("LostDone"));
                Assert.InRange((DateTime.UtcNow - started).TotalMilliseconds, 900, 10000);
                Assert.Equal(3, peer.Received.Count(c => c.Ticket == message.TicketNumber));
            }
        }

        [Fact]
        public async Task BaseProtocol_LostDone_ThrowsTimeoutMarkedLostDone()
        {
            using (var peer = new PironexPeer())
            using (var connection = peer.CreateConnection())
            {
                peer.Respond = c => new[] { c.Confirm() };
                await connection.ConnectAsync();
                var protocol = new MotionControlProtocol(connection);

                var timeout = await Assert.ThrowsAsync<TimeoutException>(
                    () => protocol.SendMessageAsync(new MotorPositionMessage(MotorType.HeatingHead)));

                Assert.True(timeout.Data.Contains("LostDone"));
            }
        }

        [Fact]
        public async Task BaseProtocol_RejectsWhatItCannotSend()
        {
            using (var peer = new PironexPeer())
            using (var connection = peer.CreateConnection())
            {
                // Never connected: the send fails and the caller gets no reply instead of a wait.
                var protocol = new MotionControlProtocol(connection);

                Assert.Null(await protocol.SendMessageAsync(new MotorPositionMessage(MotorType.HeatingHead)));
                Assert.False(await protocol.SendCommandMessageAsync(new StartMotorMessage(MotorType.HeatingHead)));
                await Assert.ThrowsAsync<ArgumentNullException>(() => protocol.SendMessageAsync("no message"));
            }
        }

        private static async Task<T> WithTimeout<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(3000)));
            return await task;
        }

        /// <summary>
        /// Answers just enough FTP for a login and an MDTM request on 127.0.0.1.
        /// </summary>
        private sealed class MiniFtpServer : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly string _password;

            public MiniFtpServer(string password)
            {
                _password = password;
                _listener.Start();
                Task.Run(() => Serve());
            }

            public ConcurrentQueue<string> Commands { get; } = new ConcurrentQueue<string>();

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public void Dispose() => _listener.Stop();

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        using (var client = _listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                        using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                        {
                            writer.WriteLine("220 ready");
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                Commands.Enqueue(line);
                                var verb = line.Split(' ')[0].ToUpperInvariant();
                                if (verb == "USER") writer.WriteLine("331 password required");
                                else if (verb == "PASS") writer.WriteLine(line.Substring(5) == _password ? "230 logged in" : "530 login incorrect");
                                else if (verb == "PWD") writer.WriteLine("257 \"/\" is current directory");
                                else if (verb == "MDTM") writer.WriteLine("550 file unavailable");
                                else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                                else writer.WriteLine("200 ok");
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is IOException || ex is InvalidOperationException)
                {
                }
            }
        }

        /// <summary>A started wait whose reply never comes times out once, not on every interval.</summary>
        [Fact]
        public void WaitForMessage_NoReply_TimeoutIsRaisedOncePerStart()
        {
            var wait = new WaitForConfirmMessage(null);
            var expired = 0;
            var first = new ManualResetEventSlim();
            wait.TimeoutExpiredEvent += (sender, args) => { Interlocked.Increment(ref expired); first.Set(); };

            wait.StartTimer();                 // 100 ms confirm interval
            Assert.True(first.Wait(5000));
            Thread.Sleep(350);                 // three more intervals
            wait.StopTimer();

            Assert.Equal(1, Volatile.Read(ref expired));
        }
    }
}
