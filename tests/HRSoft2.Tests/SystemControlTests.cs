using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Device.SystemControl;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents;
using Pridanex.HRSoft.Framework.Device.SystemControl.Protocol;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// One frame of the system-board protocol: 9-byte header (src, dst, length, ticket, CRC16),
    /// then for data frames a body (dst, function, length, register, count or length, payload, CRC16).
    /// </summary>
    internal sealed class BoardFrame
    {
        public BoardFrame(byte[] bytes) => Bytes = bytes;

        public byte[] Bytes { get; }
        public byte Source => Bytes[0];
        public byte Destination => Bytes[1];
        public uint Ticket => BitConverter.ToUInt32(Bytes, 3);
        public byte Function => Bytes[10];
        public ushort Register => BitConverter.ToUInt16(Bytes, 12);
        public byte Count => Bytes[14];
        public byte[] Payload => Bytes.Skip(15).Take(Bytes.Length - 17).ToArray();

        public byte[] Confirm() => Header(Destination, 0x00, 9, Ticket);

        public byte[] Done(params byte[] payload) => Build(Destination, 0x00, Ticket, Function, Register, new[] { (byte)payload.Length }.Concat(payload).ToArray());

        /// <summary>The error variant of the request's function code, the error number in the register field.</summary>
        public byte[] Error(DeviceSystemControlErrorType error) => Build(Destination, 0x00, Ticket, (byte)(Function | 0x80), (ushort)error, 0);

        public static byte[] Header(byte source, byte destination, int length, uint ticket)
        {
            var header = new List<byte> { source, destination, (byte)length };
            header.AddRange(BitConverter.GetBytes(ticket));
            header.AddRange(BitConverter.GetBytes(Crc16.CreateCrc16(header)));
            return header.ToArray();
        }

        public static byte[] Build(byte source, byte destination, uint ticket, byte function, ushort register, params byte[] rest)
        {
            var body = new List<byte> { destination, function, 0 };
            body.AddRange(BitConverter.GetBytes(register));
            body.AddRange(rest);
            body[2] = (byte)(body.Count + 2);
            body.AddRange(BitConverter.GetBytes(Crc16.CreateCrc16(body)));
            return Header(source, destination, 9 + body.Count, ticket).Concat(body).ToArray();
        }
    }

    /// <summary>
    /// Stands in for the system board on 127.0.0.1: records every frame and answers each
    /// data frame with the frames that Respond returns.
    /// </summary>
    internal sealed class SystemBoardPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly object _sendLock = new object();
        private NetworkStream _stream;

        static SystemBoardPeer()
        {
            ThreadPool.SetMinThreads(64, 64);
        }

        public SystemBoardPeer()
        {
            _listener.Start();
            Task.Run(() => Serve());
        }

        public readonly BlockingCollection<BoardFrame> Received = new BlockingCollection<BoardFrame>();

        public Func<BoardFrame, IEnumerable<byte[]>> Respond = f => new[] { f.Confirm(), f.Done() };

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public TcpConnection CreateConnection() => new TcpConnection(IPAddress.Loopback, Port);

        public BoardFrame Next()
        {
            Assert.True(Received.TryTake(out var frame, 10000), "no frame from the host");
            return frame;
        }

        public void Send(byte[] frame)
        {
            lock (_sendLock)
            {
                _stream.Write(frame, 0, frame.Length);
            }
        }

        public void Dispose() => _listener.Stop();

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    _stream = client.GetStream();
                    var buffer = new List<byte>();
                    var chunk = new byte[256];
                    int read;
                    while ((read = _stream.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        buffer.AddRange(chunk.Take(read));
                        while (buffer.Count >= 9 && buffer.Count >= buffer[2])
                        {
                            var frame = new BoardFrame(buffer.Take(buffer[2]).ToArray());
                            buffer.RemoveRange(0, frame.Bytes.Length);
                            Received.Add(frame);
                            if (frame.Bytes.Length > 9)
                            {
                                foreach (var reply in Respond(frame))
                                {
                                    Send(reply);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
            }
        }
    }

    [Collection("Device")]
    public class SystemControlTests
    {
        // ---- Framing of requests

        [Fact]
        public void Request_FramedAsHeaderAndBodyWithCrc16()
        {
            var message = new GetBoardIdMessage(CommunicationComponent.PowerBoard);

            Assert.Equal(BoardFrame.Build(0x00, 0x11, message.TicketNumber, 0x2F, 0x0018, 20), message.Data);
            Assert.Equal(17, message.Length);
        }

        [Fact]
        public void Request_BodyRulesPerFunctionCode()
        {
            // Write: payload length and payload.
            var write = new SetMotorEnabledMessage(3, true);
            Assert.Equal(BoardFrame.Build(0x00, 0x01, write.TicketNumber, 0x4F, 0x0400, 2, 3, 1), write.Data);

            // State: data count, then mode, option length 4 and interval (0xFF00 on change, 0 disabled).
            var onChange = new ButtonsHandleStateEventMessage(true);
            Assert.Equal(BoardFrame.Build(0x00, 0x22, onChange.TicketNumber, 0x3F, 0x4A90, 1, 2, 4, 0x00, 0xFF), onChange.Data);
            Assert.Equal(new byte[] { 22, 1, 4, 0xE8, 0x03 }, new TemperatureStateEvent(true).Data.Skip(14).Take(5));
            Assert.Equal(new byte[] { 0, 4, 0, 0 }, new BoardFrame(new ButtonsHandleStateEventMessage(false).Data.ToArray()).Payload);

            // No message to HRSoft itself, none without register.
            Assert.Throws<ArgumentException>(() => new BoardModeMessage(CommunicationComponent.HRSoft));
            Assert.Throws<InvalidDataException>(() => new GetFirmwareErrorMessage(CommunicationComponent.ControlBoard, 992).Data);
        }

        // ---- Parsing of board frames

        [Fact]
        public void Reply_ParsedFromBoardFrame()
        {
            var payload = new byte[32];
            Encoding.ASCII.GetBytes("3021").CopyTo(payload, 2);
            Encoding.ASCII.GetBytes("REV-B2").CopyTo(payload, 14);
            var frame = BoardFrame.Build(0x23, 0x00, 77, 0x2F, 0xC000, new byte[] { 32 }.Concat(payload).ToArray());

            var reply = new GetFirmwareVersionMessage(frame);

            Assert.Equal("1.203", reply.FirmwareVersion);
            Assert.Equal("REV-B2", reply.HardwareVersion);
            Assert.Equal(77u, reply.TicketNumber);
            Assert.Equal(CommunicationComponent.SatelliteHeatingHeadBoard, reply.SourceAddress);
            Assert.Equal(FunctionCode.Read, reply.FunctionCode);
        }

        [Fact]
        public void Reply_CorruptOrShortFramesRejected()
        {
            var frame = BoardFrame.Build(0x01, 0x00, 5, 0x2F, 0x4B7D, 4, 1, 0, 0, 0);
            Assert.Equal(1, new GetForceSensorValueMessage(frame).Value);

            var badHeader = (byte[])frame.Clone();
            badHeader[3] ^= 0xFF;
            Assert.Throws<InvalidDataException>(() => new GetForceSensorValueMessage(badHeader));

            var badBody = (byte[])frame.Clone();
            badBody[15] ^= 0xFF;
            Assert.Throws<InvalidDataException>(() => new GetForceSensorValueMessage(badBody));

            Assert.Throws<InvalidDataException>(() => new GetForceSensorValueMessage(frame.Take(8).ToArray()));
        }

        [Fact]
        public void Parser_SplitsStreamSkipsGarbageAndWaitsForRest()
        {
            var parser = new SystemControlMessageParser(9, 2);
            var confirm = BoardFrame.Header(0x01, 0x00, 9, 12);
            var done = BoardFrame.Build(0x01, 0x00, 12, 0x2F, 0xC000, 1, 7);
            var stream = new List<byte> { 0xAA, 0xBB, 0xCC };
            stream.AddRange(confirm);
            stream.AddRange(done.Take(10));

            Assert.Equal(confirm, parser.ParseMessageFromStream(stream).ToArray());
            Assert.Null(parser.ParseMessageFromStream(stream));
            Assert.Equal(10, stream.Count);

            stream.AddRange(done.Skip(10));
            Assert.Equal(done, parser.ParseMessageFromStream(stream).ToArray());
            Assert.Empty(stream);
            Assert.Null(parser.ParseMessageFromStream(new List<byte> { 1, 2, 3 }));
        }

        // ---- SystemControlConnection to a board on 127.0.0.1

        [Fact]
        public async Task Connection_ConnectsWithBoardModeHeartbeat()
        {
            // Without a board the transport fails, and the static guard is free again.
            using (var nowhere = new SystemControlConnection(new TcpConnection(IPAddress.Loopback, ClosedPort())))
            {
                Assert.False(await nowhere.ConnectAsync());
            }

            using (var peer = new SystemBoardPeer())
            using (var board = new SystemControlConnection(peer.CreateConnection()))
            {
                var changed = new ManualResetEventSlim();
                board.ConnectedChanged += (s, e) => changed.Set();

                Assert.True(await board.ConnectAsync());
                Assert.True(board.Connected);
                Assert.True(changed.Wait(10000));

                // Board mode read (count 1, the mode byte 0 behind it), acknowledged, then the
                // watcher's first check.
                var heartbeat = peer.Next();
                Assert.Equal(BoardFrame.Build(0x00, 0x01, heartbeat.Ticket, 0x2F, 0xC000, 1, 0), heartbeat.Bytes);
                Assert.Equal(BoardFrame.Header(0x00, 0x01, 9, heartbeat.Ticket), peer.Next().Bytes);
                Assert.Equal(0xC000, peer.Next().Register);

                // While this connection is watched, no other can connect.
                using (var second = new SystemControlConnection(peer.CreateConnection()))
                {
                    Assert.False(await second.ConnectAsync());
                }

                board.Disconnect();
                Assert.False(board.Connected);
            }
        }

        [Fact]
        public async Task Connection_SendsRequestReturnsParsedReplyAndAcknowledges()
        {
            using (var peer = new SystemBoardPeer())
            using (var tcp = peer.CreateConnection())
            {
                var id = Guid.NewGuid();
                peer.Respond = f => new[] { f.Confirm(), f.Done(id.ToByteArray().Concat(BitConverter.GetBytes(4711)).ToArray()) };
                Assert.True(await tcp.ConnectAsync());
                var board = new SystemControlConnection(tcp);
                var request = new GetBoardIdMessage(CommunicationComponent.SatelliteBottomHeaterBoard);

                var reply = await board.SendMessageAsync(request);

                Assert.Equal(id, reply.ID);
                Assert.Equal(4711, reply.SerialNumber);
                Assert.Equal(request.TicketNumber, reply.TicketNumber);
                Assert.Equal(request.Data, peer.Next().Bytes);
                Assert.Equal(BoardFrame.Header(0x00, 0x22, 9, request.TicketNumber), peer.Next().Bytes);
            }
        }

        [Fact]
        public async Task Protocol_ErrorFrameBecomesSystemControlException()
        {
            using (var peer = new SystemBoardPeer())
            using (var tcp = peer.CreateConnection())
            {
                peer.Respond = f => new[] { f.Confirm(), f.Error(DeviceSystemControlErrorType.DataOutOfRange) };
                Assert.True(await tcp.ConnectAsync());
                var protocol = new SystemControlProtocol(tcp);
                var request = new SetMotorEnabledMessage(1, true);

                var error = await Assert.ThrowsAsync<SystemControlException>(() => protocol.SendMessageAsync(request));

                Assert.Equal(DeviceSystemControlErrorType.DataOutOfRange, error.ErrorType);
                Assert.Equal(FunctionCode.ErrorWrite, ((ISystemControlDataMessage)error.ResultMessage).FunctionCode);
                peer.Next();
                Assert.Equal(BoardFrame.Header(0x00, 0x01, 9, request.TicketNumber), peer.Next().Bytes);
            }
        }

        [Fact]
        public async Task Protocol_CorruptDoneFrameEndsTheWaitWithItsError()
        {
            using (var peer = new SystemBoardPeer())
            using (var tcp = peer.CreateConnection())
            {
                peer.Respond = f =>
                {
                    var done = f.Done();
                    done[done.Length - 1] ^= 0xFF;
                    return new[] { f.Confirm(), done };
                };
                Assert.True(await tcp.ConnectAsync());
                var send = new SystemControlProtocol(tcp).SendMessageAsync(new SetMotorEnabledMessage(1, true));

                Assert.Same(send, await Task.WhenAny(send, Task.Delay(5000)));
                // The reply is built through reflection, which wraps the checksum error.
                var error = await Assert.ThrowsAsync<TargetInvocationException>(() => send);
                Assert.IsType<InvalidDataException>(error.InnerException);
            }
        }

        [Fact]
        public async Task Connection_ErrorsAndSilenceGiveNullOrFalse()
        {
            using (var peer = new SystemBoardPeer())
            using (var tcp = peer.CreateConnection())
            {
                // Board id is answered with an error, everything else not at all.
                peer.Respond = f => f.Register == 0x0018
                    ? new[] { f.Confirm(), f.Error(DeviceSystemControlErrorType.AddressNotDefined) }
                    : new byte[0][];
                Assert.True(await tcp.ConnectAsync());
                var board = new SystemControlConnection(tcp);

                var error = board.SendMessageAsync(new GetBoardIdMessage());
                var silent = board.SendCommandMessageAsync(new SetStartSolderingMessage());

                Assert.Null(await error);
                Assert.False(await silent);
            }
        }

        // ---- State events

        [Fact]
        public async Task StateEvent_RegisteredPushedAndUnregistered()
        {
            using (var peer = new SystemBoardPeer())
            using (var tcp = peer.CreateConnection())
            {
                Assert.True(await tcp.ConnectAsync());
                var board = new SystemControlConnection(tcp);
                var events = new BlockingCollection<BaseStateEventMessage>();
                Action<BaseStateEventMessage> callback = events.Add;

                Assert.True(await board.RegisterStateEventAsync(typeof(ButtonsHandleStateEventMessage), callback, true));
                var registration = peer.Next();
                Assert.Equal(0x22, registration.Destination);
                Assert.Equal(0x3F, registration.Function);
                Assert.Equal(0x4A90, registration.Register);
                Assert.Equal(new byte[] { 2, 4, 0x00, 0xFF }, registration.Payload);
                Assert.Equal(registration.Ticket, peer.Next().Ticket);

                // The board pushes with the registration's ticket.
                var push = BoardFrame.Build(0x22, 0x00, registration.Ticket, 0x3F, 0x4A90, 1, 0x15);
                peer.Send(push);
                Assert.True(events.TryTake(out var received, 10000));
                var buttons = Assert.IsType<ButtonsHandleStateEventMessage>(received);
                Assert.True(buttons.NextButtonPressed && buttons.MagnetButtonPressed && buttons.CancelButtonPressed);

                await board.UnregisterStateEventAsync(typeof(ButtonsHandleStateEventMessage), callback);
                var unregistration = peer.Next();
                Assert.Equal(new byte[] { 0, 4, 0, 0 }, unregistration.Payload);
                Assert.Equal(unregistration.Ticket, peer.Next().Ticket);

                // Afterwards a push is only acknowledged.
                peer.Send(push);
                Assert.Equal(BoardFrame.Header(0x00, 0x22, 9, registration.Ticket), peer.Next().Bytes);
                Assert.False(events.TryTake(out _, 200));
            }
        }

        [Fact]
        public async Task StateEvent_RegistrationRules()
        {
            using (var peer = new SystemBoardPeer())
            using (var tcp = peer.CreateConnection())
            {
                Assert.True(await tcp.ConnectAsync());
                var board = new SystemControlConnection(tcp);
                Action<BaseStateEventMessage> first = m => { };
                Action<BaseStateEventMessage> second = m => { };

                // A second callback and removing one of two send nothing to the board.
                Assert.True(await board.RegisterStateEventAsync(typeof(FanRotationStateEventMessage), first));
                Assert.True(await board.RegisterStateEventAsync(typeof(FanRotationStateEventMessage), second));
                await board.UnregisterStateEventAsync(typeof(FanRotationStateEventMessage), first);

                await Assert.ThrowsAsync<ArgumentException>(() => board.RegisterStateEventAsync(typeof(GetBoardIdMessage), first));
                await Assert.ThrowsAsync<ArgumentNullException>(() => board.RegisterStateEventAsync(typeof(VacuumValueStateEvent), null));

                // A board that does not know the register refuses it.
                peer.Respond = f => new[] { f.Confirm(), f.Error(DeviceSystemControlErrorType.AddressNotDefined) };
                Assert.False(await board.RegisterStateEventAsync(typeof(VacuumValueStateEvent), first));

                var requests = new[] { peer.Next(), peer.Next(), peer.Next(), peer.Next() }.Where(f => f.Bytes.Length > 9).ToList();
                Assert.Equal(new ushort[] { 0x4248, 0x2100 }, requests.Select(f => f.Register));
                Assert.False(peer.Received.TryTake(out _, 200));
            }
        }

        [Fact]
        public void StateEvent_PositionSwitchBits()
        {
            PositionSwitchStateEventMessage Switches(byte bits) =>
                new PositionSwitchStateEventMessage(BoardFrame.Build(0x01, 0x00, 1, 0x3F, 0x4A90, 1, bits));

            var left = Switches(0x80 | 0x08 | 0x20);
            Assert.Equal(ObjectLensType.Lens25X33, left.ActiveCameraObjective);
            Assert.Equal(PridanexTrayPositionType.LeftTrayInCenter, left.TrayPosition);
            Assert.Equal(PridanexVisionBoxPositionType.InactivePosition, left.VisionBoxPosition);

            var right = Switches(0x40 | 0x04 | 0x10);
            Assert.Equal(ObjectLensType.Lens70X70, right.ActiveCameraObjective);
            Assert.Equal(PridanexTrayPositionType.RightTrayInCenter, right.TrayPosition);
            Assert.Equal(PridanexVisionBoxPositionType.ActivePosition, right.VisionBoxPosition);

            var none = Switches(0x00);
            Assert.Equal(ObjectLensType.Undefined, none.ActiveCameraObjective);
            Assert.Equal(PridanexTrayPositionType.Center, none.TrayPosition);
            Assert.Equal(PridanexVisionBoxPositionType.Undefined, none.VisionBoxPosition);

            Assert.Equal(PridanexTrayPositionType.Undefined, Switches(0x0C).TrayPosition);
        }

        [Fact]
        public void StateEvent_TemperaturesAndErrorsDecoded()
        {
            // Raw values count 1/16 °C above 4371.
            var raw = Enumerable.Range(0, 11).SelectMany(i => BitConverter.GetBytes((short)(4371 + 16 * 10 * i))).ToArray();
            var temperatures = new TemperatureStateEvent(BoardFrame.Build(0x01, 0x00, 1, 0x3F, 0x2140, new byte[] { 22 }.Concat(raw).ToArray()));
            Assert.Equal(new[] { 0f, 10, 20, 30, 40, 100 }, new[] { temperatures.Tc1, temperatures.Tc2, temperatures.Tc3, temperatures.Irs, temperatures.IrTop, temperatures.TcBottomHeaterBoard });

            var error = new byte[16];
            BitConverter.GetBytes((short)PridanexFwErrorNumber.GradientError).CopyTo(error, 0);
            error[2] = 0x80;
            BitConverter.GetBytes(99).CopyTo(error, 7);
            var report = new ErrorPowerBoardStateEventMessage(BoardFrame.Build(0x11, 0x00, 1, 0x3F, 0x0100, new byte[] { 16 }.Concat(error).ToArray()));
            Assert.Equal(PridanexFwErrorNumber.GradientError, report.Error);
            Assert.True(report.CurrentErrorActive);
            Assert.Equal(99, report.ErrorId);
            Assert.Equal(CommunicationComponent.PowerBoard, new ErrorPowerBoardStateEventMessage(true).DestinationAddress);
        }

        // ---- Firmware update

        [Fact]
        public void FirmwareUpdateSegment_SendsOffsetAndReadsNextOffset()
        {
            var segment = new SetFirmwareUpdateMessage(0x0120, new List<byte> { 0xDE, 0xAD }, CommunicationComponent.PowerBoard);
            Assert.Equal(BoardFrame.Build(0x00, 0x11, segment.TicketNumber, 0x4F, 0x7F00, 4, 0x20, 0x01, 0xDE, 0xAD), ((ISystemControlMessage)segment).Data);

            var written = new SetFirmwareUpdateMessage(BoardFrame.Build(0x11, 0x00, 1, 0x5F, 0x7F00, 4, 0, 0, 0x22, 0x01));
            Assert.Equal(0x0122, written.NextOffset);
            var other = new SetFirmwareUpdateMessage(BoardFrame.Build(0x11, 0x00, 1, 0x4F, 0x7F00, 4, 0, 0, 0x22, 0x01));
            Assert.Equal(0, other.NextOffset);
        }

        private static int ClosedPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
