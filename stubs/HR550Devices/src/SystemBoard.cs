// Stands in for the HR550's system board: control, power and satellite boards behind one TCP port (044's frames).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Crc16 = Pridanex.HRSoft.Framework.Common.Utils.Crc16;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace HR550DevicesStandIn
{
    /// <summary>
    /// Answers every request with a confirm and a done frame: reads with the register's value, writes are kept,
    /// state-event registrations get a first report and then one per interval (on-change events when a write
    /// changes them), until the host turns them off. The boards are in operating mode, the motors are enabled by
    /// the host, the vision box is in, the tray in the centre, and every temperature is 25 °C.
    /// </summary>
    internal sealed class SystemBoard
    {
        private const float RoomTemperature = 25f;

        private readonly TcpListener _listener;
        private readonly object _sendLock = new object();
        private readonly ConcurrentDictionary<Tuple<byte, ushort>, byte[]> _written = new ConcurrentDictionary<Tuple<byte, ushort>, byte[]>();
        private readonly ConcurrentDictionary<Tuple<byte, ushort>, StateEvent> _events = new ConcurrentDictionary<Tuple<byte, ushort>, StateEvent>();
        private NetworkStream _stream;
        private byte _actors;
        private volatile bool _stopped;

        public SystemBoard(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "HR550 system board" }.Start();
        }

        public int Port { get; }

        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
            StopEvents();
            _stream?.Close();
        }

        /// <summary>One host at a time, as the board's single link.</summary>
        private void AcceptLoop()
        {
            try
            {
                while (!_stopped)
                {
                    using (var client = _listener.AcceptTcpClient())
                    {
                        _stream = client.GetStream();
                        Serve(_stream);
                    }

                    StopEvents();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
            }
        }

        private void Serve(NetworkStream stream)
        {
            var buffer = new List<byte>();
            var chunk = new byte[512];
            try
            {
                int read;
                while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.AddRange(chunk.Take(read));
                    while (buffer.Count >= 9 && buffer.Count >= Math.Max((int)buffer[2], 9))
                    {
                        var frame = buffer.Take(Math.Max((int)buffer[2], 9)).ToArray();
                        buffer.RemoveRange(0, frame.Length);
                        // 9-byte frames are the host's acknowledges of done frames
                        if (frame.Length > 9)
                        {
                            Handle(frame);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
        }

        private void Handle(byte[] frame)
        {
            var board = frame[1];
            var ticket = frame.Skip(3).Take(4).ToArray();
            var function = (FunctionCode)frame[10];
            var register = BitConverter.ToUInt16(frame, 12);
            var count = frame[14];
            var payload = frame.Skip(15).Take(frame.Length - 17).ToArray();

            Send(Header(board, 9, ticket));
            switch (function)
            {
                case FunctionCode.Read:
                    Send(Frame(board, ticket, function, register, Value(board, register, count)));
                    break;
                case FunctionCode.State:
                    Send(Frame(board, ticket, function, register, Value(board, register, count)));
                    Register(board, ticket, register, count, (StateEventMode)payload[0], BitConverter.ToUInt16(payload, 2));
                    break;
                default:
                    Write(board, register, payload);
                    Send(Frame(board, ticket, function, register, new byte[0]));
                    break;
            }
        }

        /// <summary>The register's value as the board reports it, count bytes long.</summary>
        private byte[] Value(byte board, ushort register, int count)
        {
            byte[] value;
            switch ((MessageType)register)
            {
                case MessageType.BoardMode:
                    // one byte: the operating mode; 32 bytes: firmware version 1.000 and hardware version
                    value = count == 1 ? new byte[] { 1 } : new byte[] { 0, 0, (byte)'0', (byte)'0', (byte)'0', (byte)'1' }
                        .Concat(new byte[8]).Concat(Encoding.ASCII.GetBytes("HR550")).ToArray();
                    break;
                case MessageType.BoardId:
                    value = new Guid(board, 0x550, 0, new byte[8]).ToByteArray().Concat(BitConverter.GetBytes(5500 + board)).ToArray();
                    break;
                case MessageType.DeviceSerial:
                    value = BitConverter.GetBytes(550001);
                    break;
                case MessageType.FumeExtractionConnected:
                    value = new byte[] { 1 };
                    break;
                case MessageType.ActorRead:
                    value = new[] { _actors };
                    break;
                case MessageType.SwitchesRead:
                    // control board: vision box in, lens 25x33, tray in the centre; bottom-heater board: no button pressed
                    value = new byte[] { board == (byte)CommunicationComponent.ControlBoard ? (byte)0xA0 : (byte)0 };
                    break;
                case MessageType.Temperatures:
                    value = Enumerable.Repeat(Temperature(RoomTemperature), 11).SelectMany(t => t).ToArray();
                    break;
                case MessageType.OnBoardTemperature:
                    value = Temperature(RoomTemperature);
                    break;
                case MessageType.PixelShiftValuesRead:
                    // written as GUID and four floats, read as the four floats and the GUID
                    value = Written(board, MessageType.PixelShiftValuesWrite, out var shift) ? shift.Skip(16).Concat(shift.Take(16)).ToArray() : null;
                    break;
                case MessageType.DeviceSetupHeatingHeadMotorPositionsRead:
                    value = Written(board, MessageType.DeviceSetupHeatingHeadMotorPositionsWrite, out var head) ? head.Skip(16).ToArray() : null;
                    break;
                case MessageType.DeviceSetupPipetteMotorPositionsRead:
                    value = Written(board, MessageType.DeviceSetupPipetteMotorPositionsWrite, out var pipette) ? pipette.Skip(16).ToArray() : null;
                    break;
                default:
                    _written.TryGetValue(Tuple.Create(board, register), out value);
                    break;
            }

            var result = new byte[count];
            if (value != null)
            {
                Array.Copy(value, result, Math.Min(value.Length, count));
            }

            return result;
        }

        private bool Written(byte board, MessageType register, out byte[] value)
        {
            return _written.TryGetValue(Tuple.Create(board, (ushort)register), out value);
        }

        /// <summary>Keeps the value; the actor register switches one output (selector, on/off) and reports it.</summary>
        private void Write(byte board, ushort register, byte[] payload)
        {
            _written[Tuple.Create(board, register)] = payload;
            if (register == (ushort)MessageType.ActorWrite && payload.Length == 2 && payload[0] < 8)
            {
                _actors = payload[1] != 0 ? (byte)(_actors | (1 << payload[0])) : (byte)(_actors & ~(1 << payload[0]));
                if (_events.TryGetValue(Tuple.Create(board, (ushort)MessageType.ActorRead), out var actorEvent))
                {
                    Report(actorEvent);
                }
            }
        }

        private void Register(byte board, byte[] ticket, ushort register, byte count, StateEventMode mode, ushort interval)
        {
            var key = Tuple.Create(board, register);
            if (_events.TryRemove(key, out var old))
            {
                old.Timer?.Dispose();
            }

            if (mode == StateEventMode.Disabled)
            {
                return;
            }

            // the first report follows the done frame shortly, once the host has filed the registration
            var stateEvent = new StateEvent { Board = board, Ticket = ticket, Register = register, Count = count };
            stateEvent.Timer = new Timer(_ => Report(stateEvent), null, 100, mode == StateEventMode.Interval ? interval : Timeout.Infinite);

            _events[key] = stateEvent;
        }

        private void Report(StateEvent stateEvent)
        {
            Send(Frame(stateEvent.Board, stateEvent.Ticket, FunctionCode.State, stateEvent.Register, Value(stateEvent.Board, stateEvent.Register, stateEvent.Count)));
        }

        private void StopEvents()
        {
            foreach (var key in _events.Keys.ToArray())
            {
                if (_events.TryRemove(key, out var stateEvent))
                {
                    stateEvent.Timer?.Dispose();
                }
            }
        }

        private void Send(byte[] frame)
        {
            lock (_sendLock)
            {
                try
                {
                    _stream?.Write(frame, 0, frame.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                }
            }
        }

        /// <summary>Board temperatures travel as (°C * 16) + 4371.</summary>
        private static byte[] Temperature(float celsius)
        {
            return BitConverter.GetBytes((ushort)(celsius * 16 + 4371));
        }

        /// <summary>Source, destination, frame length, ticket, CRC-16 of those 7 bytes.</summary>
        private static byte[] Header(byte board, int length, byte[] ticket)
        {
            var header = new List<byte> { board, (byte)CommunicationComponent.HRSoft, (byte)length };
            header.AddRange(ticket);
            header.AddRange(BitConverter.GetBytes(Crc16.CreateCrc16(header)));
            return header.ToArray();
        }

        /// <summary>Header, then the body: destination, function, body length, register, payload length, payload, CRC-16.</summary>
        private static byte[] Frame(byte board, byte[] ticket, FunctionCode function, ushort register, byte[] payload)
        {
            var body = new List<byte> { (byte)CommunicationComponent.HRSoft, (byte)function, 0 };
            body.AddRange(BitConverter.GetBytes(register));
            body.Add((byte)payload.Length);
            body.AddRange(payload);
            body[2] = (byte)(body.Count + 2);
            body.AddRange(BitConverter.GetBytes(Crc16.CreateCrc16(body)));
            return Header(board, 9 + body.Count, ticket).Concat(body).ToArray();
        }

        private sealed class StateEvent
        {
            public byte Board;
            public byte[] Ticket;
            public ushort Register;
            public byte Count;
            public Timer Timer;
        }
    }
}
