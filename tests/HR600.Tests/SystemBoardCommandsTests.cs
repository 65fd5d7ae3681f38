using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Interfaces;
using EvdeNo.SystemBoardControl;
using EvdeNo.SystemBoardControl.Commands;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// A system board on 127.0.0.1: acknowledges every command frame with the confirm header and
    /// sends the frames <see cref="Answer"/> makes for it. All frames it gets are kept in Received.
    /// </summary>
    public sealed class SystemBoardPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private Socket _socket;

        public readonly BlockingCollection<byte[]> Received = new BlockingCollection<byte[]>();
        public volatile Func<PridanexProtocol, IEnumerable<byte[]>> Answer = request => new byte[0][];

        public SystemBoardPeer()
        {
            _listener.Start();
            new Thread(Run) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>The next received frame that matches, within 15 s (null if none).</summary>
        public byte[] Next(Func<byte[], bool> match)
        {
            byte[] frame;
            while (Received.TryTake(out frame, 15000))
                if (match(frame))
                    return frame;
            return null;
        }

        /// <summary>A reply frame of the board for the given request (source and destination swapped, same ticket).</summary>
        public static byte[] Reply(PridanexProtocol request, byte functionCode, byte[] data, int ticket)
        {
            return new PridanexProtocol
            {
                Version = PridanexProtocolVersionType.Version2014,
                SourceAddress = request.DestinationAddress,
                DestinationAddress = request.SourceAddress,
                DeviceId = request.DeviceId,
                FunctionCode = functionCode,
                PridanexRegisterAddress = request.PridanexRegisterAddress,
                DataLength = (byte)data.Length,
                Data = data,
                TicketNumber = ticket
            }.CommandBytes;
        }

        private void Run()
        {
            try
            {
                _socket = _listener.AcceptSocket();
                var buffer = new List<byte>();
                var chunk = new byte[1024];
                int count;
                while ((count = _socket.Receive(chunk)) > 0)
                {
                    buffer.AddRange(chunk.Take(count));
                    while (buffer.Count >= 3 && buffer.Count >= buffer[2])
                    {
                        var frame = buffer.Take(buffer[2]).ToArray();
                        buffer.RemoveRange(0, frame.Length);
                        Received.Add(frame);
                        if (frame.Length <= 9)
                            continue; // an acknowledge of the controller
                        var request = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014, ReceiveBytes = frame };
                        // like the board, acknowledge only after the controller's send thread has ended
                        Thread.Sleep(100);
                        _socket.Send(request.ConfirmBytes);
                        foreach (var answer in Answer(request))
                            _socket.Send(answer);
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            if (_socket != null)
                _socket.Close();
        }
    }

    /// <summary>
    /// The real controller as 008's ComponentManager starts it (Init, StartConnection), with its
    /// settings pointed at a board on 127.0.0.1 instead of 169.254.10.50.
    /// </summary>
    public sealed class SystemBoardFixture : IDisposable
    {
        public readonly SystemBoardPeer Board = new SystemBoardPeer();
        public readonly IPridanexController Controller;

        public SystemBoardFixture()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var listenerPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Setting("EthernetConnectionTcpIpServerAddress", "127.0.0.1");
            Setting("EthernetConnectionTcpIpServerPort", Board.Port);
            Setting("EthernetConnectionTcpIpListenerPort", listenerPort);

            // The controller is a process-wide singleton that another test class may have set up
            // already (008's MotionControlManager inits the real board in simulation mode too), and
            // Init skips the set-up of its new connection then: start from a controller not yet set up.
            var controller = (SystemBoardController)SystemBoardController.Instance;
            if (controller.Connected)
                controller.StopConnection();
            controller.Initialized = false;
            Controller = controller;
            Assert.True(Controller.Init());
            Assert.True(Controller.StartConnection());
        }

        /// <summary>Overrides a value of the part's Properties.Settings, as an app.config would.</summary>
        private static void Setting(string name, object value)
        {
            var settings = typeof(SystemBoardController).Assembly
                .GetType("EvdeNo.SystemBoardControl.Properties.Settings").GetProperty("Default").GetValue(null, null);
            settings.GetType().GetProperty("Item", new[] { typeof(string) }).SetValue(settings, value, new object[] { name });
        }

        public void Dispose()
        {
            Controller.StopConnection();
            Board.Dispose();
        }
    }

    public class SystemBoardCommandsTests : IClassFixture<SystemBoardFixture>
    {
        private readonly SystemBoardFixture _fixture;

        public SystemBoardCommandsTests(SystemBoardFixture fixture)
        {
            _fixture = fixture;
        }

        private static byte[] Words(params ushort[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        private static PridanexSystemBoardProtocol Created(IPridanexCommand command)
        {
            return (PridanexSystemBoardProtocol)new PridanexSystemBoardProtocol().Create(command);
        }

        private static byte[] Encoded(IPridanexCommand command)
        {
            var protocol = Created(command);
            command.Protocol = protocol;
            Assert.True(protocol.SetParameters(command, command.Parameters));
            return protocol.Data;
        }

        // ---- jobs ----

        [Fact]
        public void Execute_GetAnalogSensorValues_RoundTripWithBoardOnLoopback()
        {
            var board = _fixture.Board;
            board.Answer = r => new[] { SystemBoardPeer.Reply(r, 0x2F, Words(4771, 4531, 4371, 1234), r.TicketNumber) };
            var command = new GetAnalogSensorValues { TimeOutSeconds = 15 };

            Assert.True(_fixture.Controller.Execute(command));

            Assert.Equal(new[] { 25f, 10f, 0f, 1234f }, command.SensorValues);
            Assert.Equal(new[] { 4771, 4531, 4371, 1234 }, command.Values);
            var request = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014, ReceiveBytes = board.Next(f => f.Length > 9 && f[10] == 0x2F) };
            Assert.Equal(0x2F, request.FunctionCode);
            Assert.Equal(0x4B00, request.PridanexRegisterAddress);
            Assert.Equal(8, request.DataLength);
            Assert.Equal(command.TicketNumber, request.TicketNumber);
            // the controller acknowledges the board's reply with the swapped 9-byte header
            var ack = board.Next(f => f.Length == 9 && BitConverter.ToInt32(f, 3) == command.TicketNumber);
            Assert.Equal(new byte[] { 0, 1, 9 }, ack.Take(3));
        }

        [Fact]
        public void SolderInfoState_SwitchedOn_RaisesNewValueForEventsOfItsTicketOnly()
        {
            var board = _fixture.Board;
            board.Answer = r => new[]
            {
                SystemBoardPeer.Reply(r, 0x3F, new byte[0], r.TicketNumber),
                SystemBoardPeer.Reply(r, 0x2F, new byte[] { 0x01 }, r.TicketNumber + 1),
                SystemBoardPeer.Reply(r, 0x2F, new byte[] { 0x04 }, r.TicketNumber)
            };
            var info = SetSolderInfoState.Instance;
            var states = new BlockingCollection<PridanexSolderStateType>();
            EventHandler handler = (s, e) => states.Add(info.ActualState);
            info.NewValueReached += handler;
            try
            {
                info.TimeOutSeconds = 15;
                info.InfoOn = true;
                Assert.True(_fixture.Controller.Execute(info));

                PridanexSolderStateType state;
                Assert.True(states.TryTake(out state, 15000));
                Assert.Equal(PridanexSolderStateType.HeatingPhase1, state);
                var request = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014, ReceiveBytes = board.Next(f => f.Length > 9 && f[10] == 0x3F) };
                Assert.Equal(0x3F, request.FunctionCode);
                Assert.Equal(0x4CF0, request.PridanexRegisterAddress);
                Assert.Equal(new byte[] { 2, 4, 0, 0xFF }, request.Data);
            }
            finally
            {
                info.InfoOn = false;
                info.NewValueReached -= handler;
            }
        }

        [Fact]
        public void AnalogSensorInfoState_ExecutedTwiceWhileOn_RaisesOneEventPerInfoPackage()
        {
            var board = _fixture.Board;
            var info = SetAnalogSensorInfoState.Instance;
            var values = new BlockingCollection<float[]>();
            EventHandler handler = (s, e) => values.Add(info.SensorValues.ToArray());
            info.NewValueReached += handler;
            try
            {
                info.TimeOutSeconds = 15;
                info.InfoOn = true;
                board.Answer = r => new[] { SystemBoardPeer.Reply(r, 0x3F, new byte[0], r.TicketNumber) };
                Assert.True(_fixture.Controller.Execute(info));

                board.Answer = r => new[]
                {
                    SystemBoardPeer.Reply(r, 0x3F, new byte[0], r.TicketNumber),
                    SystemBoardPeer.Reply(r, 0x2F, Words(4771, 4531, 4371, 1234), r.TicketNumber)
                };
                Assert.True(_fixture.Controller.Execute(info));
                // Both switch-on requests reached the board.
                Assert.NotNull(board.Next(f => f.Length > 9 && f[10] == 0x3F));
                Assert.NotNull(board.Next(f => f.Length > 9 && f[10] == 0x3F));

                float[] first, second;
                Assert.True(values.TryTake(out first, 10000));
                Assert.Equal(new[] { 25f, 10f, 0f, 1234f }, first);
                Assert.False(values.TryTake(out second, 1000));
            }
            finally
            {
                info.InfoOn = false;
                info.NewValueReached -= handler;
            }
        }

        [Fact]
        public void Simulation_StartSolder_NeedsProfileThenStepsPhasesWithEvents()
        {
            // a simulation no profile has been sent to yet (the singleton keeps the one 008's solder
            // manager sent); the singleton's run, if another test left one, is stopped: both raise
            // their phases through the same info-state commands
            SimulationOfSystemBoardController.Instance.Execute(new StopSolder());
            var simulation = new NewSimulation();
            Assert.True(simulation.Init());
            Assert.False(simulation.Execute(new StartSolder()));

            var analog = SetAnalogSensorInfoState.Instance;
            var solder = SetSolderInfoState.Instance;
            var phases = new BlockingCollection<bool[]>();
            EventHandler handler = (s, e) => phases.Add(solder.States.ToArray());
            solder.NewValueReached += handler;
            try
            {
                analog.InfoOn = true;
                solder.InfoOn = true;
                simulation.Execute(analog);
                simulation.Execute(solder);
                simulation.Execute(new SetProfileData(new PridanexProfile { Name = "p", TempInit = 20, Temp1 = 150, Time1 = 30 }, false));

                Assert.True(simulation.Execute(new StartSolder()));

                bool[] initial, dwell;
                Assert.True(phases.TryTake(out initial, 10000));
                Assert.Equal(new[] { true, false, false, false, false, false }, initial);
                Assert.True(phases.TryTake(out dwell, 5000));
                Assert.Equal(new[] { false, true, false, false, false, false }, dwell);
            }
            finally
            {
                analog.InfoOn = false;
                solder.InfoOn = false;
                solder.NewValueReached -= handler;
                simulation.Execute(new StopSolder());
                simulation.Dispose();
            }
        }

        private sealed class NewSimulation : SimulationOfSystemBoardController
        {
        }

        [Fact]
        public void Simulation_Execute_FakesFirmwareSwitchesAndForce()
        {
            var simulation = SimulationOfSystemBoardController.Instance;
            var firmware = new GetFirmwareVersion();
            var switches = new GetPositionSwitchState();
            var analog = new GetAnalogSensorValues();

            simulation.Execute(firmware);
            simulation.Execute(switches);
            simulation.Execute(new SetForceSensorLevel { Level = 12.5f });
            simulation.Execute(analog);

            Assert.StartsWith("Simulation-SystemBoardControl", firmware.VersionNumber);
            Assert.Equal(8, switches.States.Count(s => s));
            Assert.Equal(12.5f, analog.ForceSensorValue);
        }

        // ---- protocol: Create ----

        [Fact]
        public void Create_MapsEachCommandToFunctionCodeRegisterAndLength()
        {
            var cases = new List<Tuple<IPridanexCommand, int, int, int>>
            {
                Tuple.Create<IPridanexCommand, int, int, int>(new StartSolder(), 0x4F, 0x4C00, 1),
                Tuple.Create<IPridanexCommand, int, int, int>(new StopSolder(), 0x4F, 0x4C10, 1),
                Tuple.Create<IPridanexCommand, int, int, int>(new SetProfileData(new PridanexProfile(), false), 0x4F, 0x4C20, 19),
                Tuple.Create<IPridanexCommand, int, int, int>(new SetHeaterConfig { HeaterConfig = new PridanexHeaterConfig { Zone = 2 } }, 0x4F, 0x4C80, 8),
                Tuple.Create<IPridanexCommand, int, int, int>(new SetHeaterValues(1, 2, 3, 4, 5), 0x4F, 0x3080, 5),
                Tuple.Create<IPridanexCommand, int, int, int>(new GetAnalogSensorValues(), 0x2F, 0x4B00, 8),
                Tuple.Create<IPridanexCommand, int, int, int>(new SetScopeValuesInfoState(), 0x2F, 0x4400, 32),
                Tuple.Create<IPridanexCommand, int, int, int>(SetAnalogSensorInfoState.Instance, 0x3F, 0x4B00, 8),
                Tuple.Create<IPridanexCommand, int, int, int>(SetPushButtonInfoState.Instance, 0x3F, 0x4A90, 1),
                Tuple.Create<IPridanexCommand, int, int, int>(new GetFirmwareVersion(), 0x2F, 16, 4)
            };
            foreach (var c in cases)
            {
                var protocol = Created(c.Item1);
                Assert.Equal(c.Item2, protocol.FunctionCode);
                Assert.Equal(c.Item3, protocol.PridanexRegisterAddress);
                Assert.Equal(c.Item4, protocol.DataLength);
            }
        }

        [Fact]
        public void Create_HeatersOnSameRegisterDifferByDestination()
        {
            var head = Created(new GetTemperaturHeaterHead());
            var bottom = Created(new GetTemperaturBottomHeater());
            var plain = Created(new GetOnBoardThermoElementValue());

            Assert.Equal(new[] { 0x4B40, 0x4B40, 0x4B40 }, new[] { head.PridanexRegisterAddress, bottom.PridanexRegisterAddress, plain.PridanexRegisterAddress });
            Assert.Equal(new byte[] { 0x23, 0x22, 1 }, new[] { head.DestinationAddress, bottom.DestinationAddress, plain.DestinationAddress });
            Assert.Equal(0x23, head.DeviceId);
        }

        // ---- protocol: SetParameters ----

        [Fact]
        public void SetParameters_EncodesProfileAsBoardCountsAndDesolderSwapsPeak()
        {
            var profile = new PridanexProfile
            {
                TempInit = 100, Temp1 = 150, Temp2 = 200, Temp3 = 250, Temp3Desolder = 260, TempPipette = 50,
                Time1 = 10, Time2 = 20, Time3 = 30, Time4 = 40, Time4Desolder = 45, Sensor = 2
            };

            var solder = Encoded(new SetProfileData(profile, false));
            var desolder = Encoded(new SetProfileData(profile, true));

            Assert.Equal(19, solder.Length);
            Assert.Equal(Words(5970, 6770, 7570, 8370, 10, 20, 30, 40, 5170).Concat(new byte[] { 2 }), solder);
            Assert.Equal(8530, BitConverter.ToUInt16(desolder, 6));
            Assert.Equal(45, BitConverter.ToUInt16(desolder, 14));
        }

        [Fact]
        public void SetParameters_EncodesHeaterConfigBitsAndLowBytes()
        {
            var config = new PridanexHeaterConfig
            {
                BotHeater1Enable = true, TopHeater1Enable = true, HotAirEnable = true, BotHeater3Fixed = true,
                FanSpeed = 300, IR2FanBalance = 2, Balance = 3, BoostBotHeater1 = 4, BoostBotHeater2 = 5, BoostBotHeater3 = 6, ContactOffset = 7
            };
            var command = new SetHeaterConfig { HeaterConfig = config };

            Assert.Equal(new byte[] { 44, 2, 3, 0x29, 4, 5, 6, 0x04, 7 }, Encoded(command));
            Assert.Equal(9, ((PridanexSystemBoardProtocol)command.Protocol).DataLength);
        }

        [Fact]
        public void SetParameters_EncodesSwitchAndOutputCommands()
        {
            var lamp = new SetLampBrightness { Number = 2, Brightness = 0x0102 };
            SetPositionSwitchInfoState.Instance.InfoOn = true;
            SetTemperaturHeaterHeadInfoState.Instance.InfoOn = true;

            Assert.Equal(new byte[] { 2, 0x02, 0x01 }, Encoded(lamp));
            Assert.Equal(new byte[] { 2, 4, 0, 0xFF }, Encoded(SetPositionSwitchInfoState.Instance));
            Assert.Equal(new byte[] { 1, 4, 0, 0x04 }, Encoded(SetTemperaturHeaterHeadInfoState.Instance));
            SetPositionSwitchInfoState.Instance.InfoOn = false;
            SetTemperaturHeaterHeadInfoState.Instance.InfoOn = false;
            Assert.Equal(new byte[] { 2, 4, 0, 0x00 }, Encoded(SetPositionSwitchInfoState.Instance));
        }

        [Fact]
        public void SetParameters_WithoutValuesSendsNoPayload()
        {
            Assert.Null(Encoded(new StartSolder()));
        }

        [Fact]
        public void SetParameters_FailsForForeignProtocolAndMissingConfig()
        {
            var errors = new List<Enum>();
            var protocol = new PridanexSystemBoardProtocol();
            protocol.ErrorOccurred += (s, e) => errors.Add(((ProtocolErrorDefinition)e.ErrorDefinition).Error);
            var foreign = new SetLaserPower { Protocol = new PridanexProtocol() };
            var noConfig = new SetHeaterConfig { Protocol = protocol };

            Assert.False(protocol.SetParameters(foreign, foreign.Parameters));
            Assert.False(protocol.SetParameters(noConfig, noConfig.Parameters));
            Assert.Equal(new Enum[] { ProtocolErrorType.WrongProtocol }, errors);
        }

        // ---- protocol: GetResult ----

        [Fact]
        public void GetResult_DecodesStatusBitsLeastSignificantFirst()
        {
            var protocol = new PridanexSystemBoardProtocol { Data = new byte[] { 0x05 } };
            var button = new GetPushButton();

            protocol.GetResult(button);

            Assert.Equal(new[] { true, false, true, false, false, false, false, false }, button.States);
        }

        [Fact]
        public void GetResult_WrongOrMissingDataIsFlaggedOrReset()
        {
            var errors = new List<Enum>();
            var protocol = new PridanexSystemBoardProtocol { Data = new byte[] { 1, 2 } };
            protocol.ErrorOccurred += (s, e) => errors.Add(((ProtocolErrorDefinition)e.ErrorDefinition).Error);
            var power = new GetHeaterPowerInput();
            power.PowerInput.Add(9);
            var thermo = new GetOnBoardThermoElementValue();

            protocol.GetResult(new GetPushButton());
            protocol.GetResult(power);
            protocol.Data = null;
            protocol.GetResult(thermo);

            // short data is flagged and then handed to the base protocol, which knows no such command
            Assert.Equal(new Enum[] { ProtocolErrorType.CouldNotParseResultValue, ProtocolErrorType.UnknownCommandType }, errors);
            Assert.Empty(power.PowerInput);
            Assert.Equal(-273.15f, thermo.Temperature);
        }

        // ---- solder state ----

        [Fact]
        public void SolderInfoState_ActualState_FirstSetFlagWins()
        {
            var info = SetSolderInfoState.Instance;
            Func<bool[], PridanexSolderStateType> state = flags =>
            {
                info.States.Clear();
                info.States.AddRange(flags);
                return info.ActualState;
            };

            Assert.Equal(PridanexSolderStateType.Error, state(new[] { true, true }));
            Assert.Equal(PridanexSolderStateType.Stopped, state(new[] { true, false, true, false, false, false }));
            Assert.Equal(PridanexSolderStateType.InitialState, state(new[] { false, true, true, false, false, false }));
            Assert.Equal(PridanexSolderStateType.HoldTemperature, state(new[] { false, false, false, false, false, true }));
            Assert.Equal(PridanexSolderStateType.Undefined, state(new[] { false, false, false, false, false, false, true }));
        }

        private sealed class OwnSystemBoardController : SystemBoardController
        {
        }

        [Fact]
        public void Init_SecondCallAfterSuccess_KeepsTheConfiguredConnection()
        {
            var controller = new OwnSystemBoardController();
            Assert.True(controller.Init());
            Assert.True(controller.Init());
            Assert.True(controller.Connection.WaitForConfirm);
        }
    }
}
