/*
 * Tests drive the MotionController singleton against a UDP device running in the test process on
 * the loopback address, and check the command, position, meander, motor parameter and motor
 * connection types on their own. For a command, LineMotionProtocol.SetParameters turns it into one
 * text line and the connection sends it. UdpMotionDevice records the line, sends one ack byte back
 * to the sender and sends a reply line to the PC's listener port. The listener's bytes are cut
 * into a package by GetNextDataPackage and stored through ReceiveBytes, and GetResult parses the
 * payload with the test's function. Because the controller is a singleton, each test that uses it
 * resets Connected and Connection before Init and StartConnection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.FromBase;
using EvdeNo.Common.Interfaces;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Commands;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// Text protocol of the test's motion device on 127.0.0.1: "Command:p0,p1\n" goes out, one ack
    /// byte (6) comes back on the client, then "OK:value\n" or "ER\n" reaches the listener.
    /// </summary>
    internal sealed class LineMotionProtocol : IProtocol
    {
        /// <summary>
        /// Turns the payload after "OK:" into the command's result; each test supplies its own, so
        /// one protocol class serves string, enum and int results.
        /// </summary>
        private readonly Func<string, object> _parse;
        /// <summary>
        /// Last received line without its trailing newline; it stays null until ReceiveBytes is
        /// set, and HasError is false for null.
        /// </summary>
        private string _reply;

        public LineMotionProtocol(Func<string, object> parse)
        {
            _parse = parse;
        }

        public int TicketNumber { get; set; }
        public string XmlMessage { get; set; }
        public byte[] CommandBytes { get; private set; }
        /// <summary>
        /// Each read returns a new one-byte array holding 6, the same byte the device thread sends
        /// as its ack.
        /// </summary>
        public byte[] ConfirmBytes { get { return new byte[] { 6 }; } }
        public bool UseTicketNumber { get; set; }
        /// <summary>
        /// Only a reply that starts with "ER" counts as an error; "OK:..." or no reply at all
        /// counts as success.
        /// </summary>
        public bool HasError { get { return _reply != null && _reply.StartsWith("ER"); } }
        /// <summary>
        /// The cast to Enum gives both branches of the conditional a common type, so no error
        /// yields null.
        /// </summary>
        public Enum Error { get { return HasError ? ProtocolErrorType.PridanexProtocolNotReached : (Enum)null; } }

        public byte[] ReceiveBytes
        {
            // Re-encodes the stored reply, so the newline stripped by the setter is not part of
            // the returned bytes.
            get { return Encoding.ASCII.GetBytes(_reply); }
            // Only trailing '\n' is removed: "OK:7\n" is stored as "OK:7", and an "ER\n" reply
            // becomes "ER".
            set { _reply = Encoding.ASCII.GetString(value).TrimEnd('\n'); }
        }

        public event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        public void OnErrorOccurred(Enum errorType)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot make the call fail.
            var handler = ErrorOccurred;
            if (handler != null) handler(this, new PridanexErrorEventArgs(new ProtocolErrorDefinition(errorType)));
        }

        /// <summary>
        /// The message starts at the first 'O' or 'E' and ends at the first newline after it; null
        /// means no complete line is buffered yet. Any bytes before the start are skipped. ASCII
        /// gives one byte per character, so character indices are also byte indices. Example:
        /// "xxOK:7\n" gives start 2 and end 6, so the package holds the 5 bytes "OK:7\n" and is
        /// typed as a done message.
        /// </summary>
        public IDataPackage GetNextDataPackage(byte[] byteStream)
        {
            var text = Encoding.ASCII.GetString(byteStream);
            var start = text.IndexOfAny(new[] { 'O', 'E' });
            var end = start < 0 ? -1 : text.IndexOf('\n', start);
            if (end < 0)
                return null;
            // Take counts end - start + 1 bytes so the newline stays in the package; a line
            // starting with 'E' is typed as an error message.
            return new Package(byteStream.Skip(start).Take(end - start + 1).ToArray(),
                text[start] == 'E' ? ProtocolMessageType.ErrorMessage : ProtocolMessageType.DoneMessage);
        }

        public IProtocol Clone()
        {
            // A clone shares only the parse function; the reply and command bytes start empty
            // again.
            return new LineMotionProtocol(_parse);
        }

        public IProtocol Create(IPridanexCommand command)
        {
            // The command is not used: every command gets a fresh protocol with the same parse
            // function.
            return new LineMotionProtocol(_parse);
        }

        public object GetResult(IPridanexCommand command)
        {
            // Substring(3) drops the "OK:" prefix, so "OK:7" hands "7" to the parse function and a
            // bare "OK:" hands it an empty string.
            return HasError ? null : _parse(_reply.Substring(3));
        }

        public bool SetParameters(IPridanexCommand command, List<object> values)
        {
            // The command's type name, a colon, the values joined by commas through their
            // ToString, then a newline: SetControlMode with 0 and ClosedLoop becomes
            // "SetControlMode:0,ClosedLoop\n", which the first controller test checks on the
            // device side.
            CommandBytes = Encoding.ASCII.GetBytes(command.GetType().Name + ":" + string.Join(",", values) + "\n");
            return true;
        }

        /// <summary>
        /// Every package is created valid; only the message type separates a done reply from an
        /// error reply.
        /// </summary>
        private sealed class Package : IDataPackage
        {
            public Package(byte[] bytes, ProtocolMessageType type)
            {
                Bytes = bytes;
                MessageTyp = type;
                IsValid = true;
            }

            public byte[] Bytes { get; private set; }
            public ProtocolMessageType MessageTyp { get; private set; }
            public bool IsValid { get; set; }
        }
    }

    /// <summary>The motion device on 127.0.0.1 (UDP): records each request, acks it, answers the PC's listener.</summary>
    internal sealed class UdpMotionDevice : IDisposable
    {
        /// <summary>
        /// Binding to port 0 lets the operating system choose a free port; Port reports the one it
        /// chose.
        /// </summary>
        private readonly UdpClient _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>
        /// Filled by the receive thread under a lock on the list itself; a request is added before
        /// its ack is sent, so it is already recorded when the controller gets the ack.
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        public UdpMotionDevice(Func<string, string> answer)
        {
            // A throwaway socket bound to port 0 finds a free port for the PC's listener; it is
            // closed again before the connection binds that port.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                PcPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            // Background thread loop: receive a line, record it, ack it, then send the answer
            // function's reply plus a newline. The loop ends only when Receive throws after
            // Dispose closes the socket, and being a background thread it cannot keep the test
            // process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var request = Encoding.ASCII.GetString(_socket.Receive(ref from)).TrimEnd('\n');
                        lock (Requests) Requests.Add(request);
                        // The ack goes back to the endpoint the request came from, where the
                        // sending client waits for the protocol's confirm byte.
                        _socket.Send(new byte[] { 6 }, 1, from);
                        var reply = Encoding.ASCII.GetBytes(answer(request) + "\n");
                        // The reply does not go back to the sender but to PcPort, the address the
                        // connection was given for its listener.
                        _socket.Send(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, PcPort));
                    }
                }
                catch (Exception)
                {
                    // socket closed at the end of the test
                }
            }) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_socket.Client.LocalEndPoint).Port; } }
        public int PcPort { get; private set; }

        public void Dispose()
        {
            // Closing the socket makes the blocking Receive throw, which ends the device thread
            // through its catch block.
            _socket.Close();
        }
    }

    public class EvdeNoMotionControllerTests
    {
        /// <summary>
        /// Reconfigures the shared controller for one test: a fresh protocol with the test's parse
        /// function, then Init and StartConnection, both asserted true. It then polls the listener
        /// state up to 200 times at 10 ms, about two seconds at most, so replies are not sent
        /// before anything listens; it does not fail if the listener never starts.
        /// </summary>
        private static MotionController Connect(UdpMotionDevice device, EthernetConnectionUdp connection, Func<string, object> parse)
        {
            var controller = (MotionController)MotionController.Instance;
            // Cleared first because the singleton still carries the state of any earlier test.
            controller.Connected = false;
            controller.Connection = connection;
            controller.Protocol = new LineMotionProtocol(parse);
            Assert.True(controller.Init());
            Assert.True(controller.StartConnection());
            for (var i = 0; i < 200 && connection.ListenerState != PridanexComponentConnectionListenerStateType.Started; i++)
                Thread.Sleep(10);
            return controller;
        }

        [Fact]
        public void ControlModeIsSentToTheMotionControllerAndKept()
        {
            // Every request is answered "OK:", so the parse function sees an empty string.
            using (var device = new UdpMotionDevice(r => "OK:"))
            using (var connection = new EthernetConnectionUdp("127.0.0.1", device.Port, "127.0.0.1", device.PcPort))
            {
                // The identity parse returns the payload text unchanged.
                var controller = Connect(device, connection, s => s);

                controller.ControlMode = ControlModeType.ClosedLoop;

                Assert.Equal(ControlModeType.ClosedLoop, controller.ControlMode);
                // Exactly one request reached the device: the setter sends SetControlMode with 0
                // and the mode name, and the getter read afterwards sends nothing.
                Assert.Equal("SetControlMode:0,ClosedLoop", device.Requests.Single());
                controller.StopConnection();
            }
        }

        [Fact]
        public void RejectedControlModeKeepsThePreviousModeAndReportsCouldNotExecute()
        {
            // Only a request ending in "Pacing" is accepted; the SteplessRun request gets "ER".
            using (var device = new UdpMotionDevice(r => r.EndsWith("Pacing") ? "OK:" : "ER"))
            using (var connection = new EthernetConnectionUdp("127.0.0.1", device.Port, "127.0.0.1", device.PcPort))
            {
                var controller = Connect(device, connection, s => s);
                // Set before the handler is attached, so this accepted change records no error.
                controller.ControlMode = ControlModeType.Pacing;
                var errors = new List<Enum>();
                EventHandler<PridanexErrorEventArgs> onError = (s, e) => errors.Add(e.ErrorDefinition.Error);
                controller.ErrorOccurred += onError;

                // The device answers "ER", so the controller must keep Pacing.
                controller.ControlMode = ControlModeType.SteplessRun;

                controller.ErrorOccurred -= onError;
                Assert.Equal(ControlModeType.Pacing, controller.ControlMode);
                // One rejected reply raises two errors in this order: the protocol's not-reached
                // error first, then the controller's could-not-execute error.
                Assert.Equal(new Enum[] { ProtocolErrorType.PridanexProtocolNotReached, CommandErrorType.CouldNotExecuteCommand }, errors);
                controller.StopConnection();
            }
        }

        [Fact]
        public void GetCommandsTakeOnlyAReplyOfTheirType()
        {
            // A request starting "GetControlMode:1" is answered with an enum name; any other
            // request, including motor 2's, gets "OK:7".
            using (var device = new UdpMotionDevice(r => r.StartsWith("GetControlMode:1") ? "OK:StepLossEvaluation" : "OK:7"))
            using (var connection = new EthernetConnectionUdp("127.0.0.1", device.Port, "127.0.0.1", device.PcPort))
            {
                // Enum.IsDefined with a string checks names only, so "StepLossEvaluation" becomes
                // the enum value while "7" becomes the int 7.
                var controller = Connect(device, connection,
                    s => Enum.IsDefined(typeof(ControlModeType), s) ? Enum.Parse(typeof(ControlModeType), s) : (object)int.Parse(s));
                var errors = new List<Enum>();
                EventHandler<PridanexErrorEventArgs> onError = (s, e) => errors.Add(e.ErrorDefinition.Error);
                controller.ErrorOccurred += onError;

                var good = new GetControlMode { MotorNumber = 1 };
                // Motor 1 gets an enum value, which is the type GetControlMode takes, so Execute
                // succeeds without errors.
                Assert.True(controller.Execute(good));
                Assert.Equal(ControlModeType.StepLossEvaluation, good.ControlMode);
                Assert.Empty(errors);

                // Motor 2's reply parses to an int, a result of the wrong type for this command.
                var wrongType = new GetControlMode { MotorNumber = 2 };
                controller.Execute(wrongType);
                // The int is not taken: ControlMode keeps its starting value Undefined and one
                // CouldNotGetRightResultFromProtocol error is raised.
                Assert.Equal(ControlModeType.Undefined, wrongType.ControlMode);
                Assert.Equal(new Enum[] { CommandErrorType.CouldNotGetRightResultFromProtocol }, errors);

                controller.ErrorOccurred -= onError;
                controller.StopConnection();
            }
        }

        [Fact]
        public void WithoutConnectionTheControllerDoesNotConnect()
        {
            // With no connection, Init still succeeds, but StartConnection and StopConnection both
            // report false.
            var controller = (MotionController)MotionController.Instance;
            controller.Connected = false;
            controller.Connection = null;
            Assert.True(controller.Init());
            Assert.False(controller.StartConnection());
            Assert.False(controller.StopConnection());
        }
    }

    public class EvdeNoMotionCommandTests
    {
        [Fact]
        public void GoToPositionAcceptsOnlyMotorsOneToFour()
        {
            // Parameters lists the motor number as a byte and the position as an int, in that
            // order.
            var command = new GoToPosition { Number = 3, Position = -1200 };
            Assert.Equal(new object[] { (byte)3, -1200 }, command.Parameters);

            // Motor numbers 5 and 0 are both refused, so the number stays 3.
            command.Number = 5;
            command.Number = 0;
            Assert.Equal((byte)3, command.Number);

            // The clone carries the same parameter values.
            var clone = (GoToPosition)command.Clone();
            Assert.Equal(new object[] { (byte)3, -1200 }, clone.Parameters);
        }
    }

    public class EvdeNoMotionPositionTests
    {
        [Fact]
        public void OnlyAxesInValidDirectionsAreCompared()
        {
            // The direction flags are ORed into one byte; only the axes whose flag is set are
            // treated as valid.
            var xz = new Position(10, 20, 30, 40, (byte)(Position.X_DIRECTION | Position.Z_DIRECTION));
            Assert.True(xz.IsXValid() && xz.IsZValid());
            Assert.False(xz.IsYValid() || xz.IsPhiValid());
            // Only X and Z take part in the comparison, so Y and Phi of 99 do not matter.
            Assert.True(xz.IsValidAndCompareAll(new Position(10, 99, 30, 99)));
            // Z 31 against 30 makes the comparison fail.
            Assert.False(xz.IsValidAndCompareAll(10, 20, 31, 40));
            // A default Position compares true against any values, as asserted here.
            Assert.True(new Position().IsValidAndCompareAll(1, 2, 3, 4));
        }

        [Fact]
        public void LimitsAreInclusiveAndZeroLimitsAreOff()
        {
            // Limits are given as Positions and read per axis: X 10 lies in [10, 20], Y 20 in [20,
            // 25], and Z 30 passes with both Z limits at 0.
            var p = new Position(10, 20, 30);
            Assert.True(p.IsValidPositionAll(new Position(10), new Position(20), new Position(0, 20), new Position(0, 25),
                new Position(0, 0, 0), new Position(0, 0, 0)));
            // Limits are inclusive: X 10 is below a minimum of 11, and Y 20 is above a maximum of
            // 19, while Z 30 fits [30, 30].
            Assert.False(p.IsValidPositionX(11, 20));
            Assert.False(p.IsValidPositionY(0, 19));
            Assert.True(p.IsValidPositionZ(30, 30));
        }
    }

    public class EvdeNoMotionMeanderTests
    {
        [Fact]
        public void MeanderRunsAlongALineAndTurnsBack()
        {
            // Two steps per axis split 100 by 50 into steps of 50 on X and 25 on Y. Direction 0
            // runs along Y first, so each line has three points (0, 25, 50); one X step of 50
            // follows, and the next line runs Y back from 50 to 0.
            var meander = new Meander(new Position(0, 0), new Position(100, 50), 2, 2, 0);
            var points = Enumerable.Range(0, 6).Select(i => meander.GetNextPosition()).Select(p => new[] { p.X, p.Y }).ToList();
            Assert.Equal(new[] { new[] { 0, 0 }, new[] { 0, 25 }, new[] { 0, 50 }, new[] { 50, 50 }, new[] { 50, 25 }, new[] { 50, 0 } }, points);

            // Direction 1 runs along X first: 30 in three steps gives steps of 10, so the second
            // point is (10, 0).
            var alongX = new Meander(0, 0, 30, 100, 1, 3, 1);
            alongX.GetNextPosition();
            var second = alongX.GetNextPosition();
            Assert.Equal(10, second.X);
            Assert.Equal(0, second.Y);
        }

        [Fact]
        public void MeanderWithUnknownDirectionGivesNothing()
        {
            // Direction 2 is neither of the two handled directions, and GetNextPosition returns
            // null.
            Assert.Null(new Meander(0, 0, 10, 10, 2, 2, 2).GetNextPosition());
        }
    }

    public class EvdeNoMotorParameterTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own file; xUnit creates one instance
        /// per test and calls Dispose after it, which deletes the file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "motorparam-" + Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void MotorParameterReadsItsSectionAndWritesItBack()
        {
            var xml = new PridanexXmlParameter(_file);
            // The XML keys differ from the enum names: the section's "endSwitchProperty" is read
            // as LimitSwitchProperty.
            xml.SetValue("MotorX", "driveStepAngle", 18);
            xml.SetValue("MotorX", "microSteps", 16);
            xml.SetValue("MotorX", "endSwitchProperty", 3);
            xml.SetValue("MotorX", "current", "high");

            // The motor number, the XML store and the section name tie the parameter object to
            // "MotorX".
            var parameter = new MotorParameter(1, xml, "MotorX");

            Assert.Equal(18, parameter.DriveStepAngle);
            Assert.Equal(16, parameter.MicroSteps);
            Assert.Equal(3, parameter.GetValue(EnMotorParameter.LimitSwitchProperty));
            // "current" is in the file but is not loaded as a parameter, so reading it throws
            // KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => parameter.GetValue(EnMotorParameter.Current));
            // A parameter missing from the section appears in the full list as an empty string.
            Assert.Equal(string.Empty, parameter.GetAllActualParameter()[EnMotorCommand.InputB]);

            parameter.SetValue(EnMotorParameter.Gradient, 7);
            // Writing back stores the new gradient and leaves the unknown "current" entry as it
            // was.
            parameter.WriteToXML();
            Assert.Equal("7", xml.GetValue("MotorX", "gradient"));
            Assert.Equal("high", xml.GetValue("MotorX", "current"));
        }
    }

    public class EvdeNoMotorConnectionTests
    {
        [Fact]
        public void MotorConnectionRelaysControllerEvents()
        {
            var connection = new MotorConnection();
            var seen = new List<string>();
            var received = new ManualResetEventSlim();
            // Each handler appends to one list, so the list order shows the order in which the
            // events arrive.
            connection.OnReferencePositionReached += m => seen.Add(m);
            connection.OnActualPositionChanged += (motor, value) => seen.Add(motor + "=" + value);
            connection.OnLimitStopReached += (x, y, z) => seen.Add("limit " + x.Left + "/" + z.Right);
            // The data handler is the last one fired; it also sets the event, and the test waits
            // on it up to five seconds before reading the list.
            connection.OnDataReceived += m => { seen.Add(m); received.Set(); };

            // The argument "R1" is not relayed: the reference handler receives the fixed text
            // "Reference Position Reached".
            connection.ReferencePositionIsReached("R1");
            connection.ActualPositionChanged(EnMotor.EnMotorZ, 120);
            // The limit handler gets three axes; the test reads Left of the first and Right of the
            // third, giving "limit 1/9".
            connection.OnLimitStopReachedInvoke(new LimitStopAxis { Left = 1 }, new LimitStopAxis(), new LimitStopAxis { Right = 9 });
            connection.OnCallSendReceivedCommand("data");

            Assert.True(received.Wait(5000));
            Assert.Equal(new[] { "Reference Position Reached", "EnMotorZ=120", "limit 1/9", "data" }, seen);
        }
    }
}
