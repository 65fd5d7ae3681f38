using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.MotionControl;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;
using Pridanex.HRSoft.Framework.Device.MotionControl.Protocol;
using Xunit;

namespace HRSoft2.Tests
{
    [Collection("Device")]
    public class MotionControlTests
    {
        private static byte[] Ascii(string frame) => Encoding.ASCII.GetBytes(frame);

        // ---- MotionControlProtocol: framing and reply parsing

        [Fact]
        public async Task Protocol_FramesCommandAndParsesDoneReply()
        {
            using (var peer = new PironexPeer())
            using (var connection = peer.CreateConnection())
            {
                peer.Respond = c => new[] { c.Confirm(), c.Done("-1200") };
                await connection.ConnectAsync();
                var protocol = new MotionControlProtocol(connection);
                var message = new MotorPositionMessage(MotorType.Nozzle);

                var reply = await protocol.SendMessageAsync(message);

                var header = $"%{message.TicketNumber}%#2ZC";
                var crc = (ushort)Crc16.CreateCrc16(Ascii(header));
                Assert.Equal($"{header}[0x{crc:X4}]\r", peer.Received.Single().Raw);
                Assert.Equal(-1200, reply.Position);
                Assert.Equal(message.TicketNumber, reply.TicketNumber);
                Assert.Equal(2, reply.Address);
                Assert.Equal("ZC", reply.CommandType);
                Assert.Equal(MessageType.Done, reply.Type);
            }
        }

        [Fact]
        public async Task Connection_ErrorReply_ThrowsMotionControlExceptionWithErrorType()
        {
            using (var peer = new PironexPeer())
            using (var connection = peer.CreateConnection())
            {
                peer.Respond = c => new[] { c.Confirm(), c.Error(PironexErrorType.ERR_MOVE_STOPPED_BY_LS) };
                await connection.ConnectAsync();
                var motionControl = new MotionControlConnection(connection);

                var exception = await Assert.ThrowsAsync<MotionControlException>(
                    () => motionControl.SendCommandMessageAsync(new StartMotorMessage(MotorType.HeatingHead)));

                Assert.Equal(PironexErrorType.ERR_MOVE_STOPPED_BY_LS, (PironexErrorType)exception.ErrorType);
            }
        }

        [Fact]
        public void Replies_ChecksumAndFormatRules()
        {
            // Error reply: "%ticket%!address,0xcode[0xcrc]\r"; a wrong CRC rejects it.
            var error = new MotionControlErrorMessage(Ascii(new PironexPeer.Command { Ticket = 15, Address = 2 }.Error(PironexErrorType.ERR_MOVE_LS_BOTH_ACTIVE)));
            Assert.Equal(PironexErrorType.ERR_MOVE_LS_BOTH_ACTIVE, error.Error);
            Assert.Equal(15u, error.TicketNumber);
            Assert.Equal(2, error.Address);
            Assert.True(error.IsErrorAssignedToMessage);
            Assert.Throws<InvalidDataException>(() => new MotionControlErrorMessage(Ascii("%15%!2,0x0922[0x0000]\r")));

            // An error without ticket belongs to no command.
            var body = "!1,0x0704";
            var unassigned = new MotionControlErrorMessage(Ascii(body + $"[0x{(ushort)Crc16.CreateCrc16(Ascii(body)):x4}]\r"));
            Assert.False(unassigned.IsErrorAssignedToMessage);
            Assert.Equal(PironexErrorType.ERR_MOTOR_BUSY, unassigned.Error);

            // A done or confirm with a wrong CRC is only logged and still accepted.
            Assert.Equal(42, new MotorPositionMessage(Ascii("%5%$42[0x0000]\r")).Position);
            var confirm = new MotionControlConfirmMessage(Ascii("%7%2a=1[0x0000]\r"));
            Assert.Equal(7u, confirm.TicketNumber);
            Assert.Equal(2, confirm.Address);
            Assert.Equal("a=1", confirm.Content);

            // Without footer a reply is invalid.
            Assert.Throws<InvalidDataException>(() => new MotorPositionMessage(Ascii("%5%$42\r")));
        }

        // ---- Message classes: command content and reply values

        [Fact]
        public void Messages_BuildTheirCommandContent()
        {
            Assert.Equal("T=-500", new TargetPositonMessage(MotorType.HeatingHead, -500).Content);
            Assert.Equal("ZT", new TargetPositonMessage(MotorType.HeatingHead).Content);
            Assert.Equal("S", new StopMotorMessage(MotorType.Nozzle, StopMode.Stop).Content);
            Assert.Equal("S=1", new StopMotorMessage(MotorType.Nozzle, StopMode.QuickStop).Content);
            Assert.Equal(":limit_sw_mode=0x0201", new LimitSwitchModeMessage(MotorType.Nozzle, LimitSwitchModeType.ReverseRelieve, LimitSwitchReferenceIgnoreType.IgnoreSwitch2).Content);
            Assert.Equal(":enforce_ref=1", new EnforceReferenceDriveMessage(MotorType.Nozzle, true).Content);
            Assert.Equal("P=1", new PositioningModeMessage(MotorType.Nozzle, PositioningMode.Relative).Content);
            Assert.Equal(":control_mode=2", new ControlModeMessage(MotorType.Nozzle, ControlModeType.ClosedLoopMode).Content);
            Assert.Equal("R=0", new RotationDirectionMessage(MotorType.Nozzle, false).Content);
            Assert.Equal(":state=0", new StateMessage(MotorType.Nozzle, true).Content);
            Assert.Equal(">=3", new ParameterSetSaveMessage(MotorType.Nozzle, 3).Content);
            Assert.Equal("E", new ExecuteReferenceDriveMessage(MotorType.HeatingHead).Content);
            Assert.Equal(20000, new StartMotorMessage(MotorType.HeatingHead).Timeout);

            // Range rules of the set forms.
            Assert.Throws<ArgumentOutOfRangeException>(() => new MaxSpeedMessage(MotorType.Nozzle, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new MinSpeedMessage(MotorType.Nozzle, 160001));
            Assert.Throws<ArgumentException>(() => new StepResolutionMessage(MotorType.Nozzle, 12));
        }

        [Fact]
        public void Messages_ParseTheirReplyValues()
        {
            string Done(string value) => PironexPeer.WithFooter("%9%$" + value);

            var state = new StateMessage(Ascii(Done("A4")));
            Assert.Equal(MotionControlMotorState.MotorActive, state.MotorState);
            Assert.True(state.LimitSwitchActive);
            Assert.False(state.RestartNecessary);
            Assert.True(state.CriticalError);

            var version = new GetFirmwareVersionMessage(Ascii(Done("HR550_v1.2r3x4")));
            Assert.Equal(new Version(1, 2, 3), version.MainControllerVersion);
            Assert.Equal(new Version(1, 2, 4), version.XmosVersion);

            var limitSwitch = new LimitSwitchModeMessage(Ascii(Done("513")));
            Assert.Equal(LimitSwitchModeType.ReverseRelieve, limitSwitch.RelieveMode);
            Assert.Equal(LimitSwitchReferenceIgnoreType.IgnoreSwitch2, limitSwitch.IgnoreSwitch);

            Assert.False(new CheckReferencedMessage(Ascii(Done("0"))).Referenced);
            Assert.Equal(PositioningMode.Absolute, new PositioningModeMessage(Ascii(Done("2"))).PositioningMode);

            var parameterSet = new ParameterSetShowMessage(Ascii(Done("2,-100,5000,10,300,40,200,30,900,90,1"))).Parameter;
            Assert.Equal(PositioningMode.Absolute, parameterSet.PositioningMode);
            Assert.Equal(5000u, parameterSet.MaxSpeed);
            Assert.True(parameterSet.DirectionOfRotationClockwise);
            Assert.Equal(-100, parameterSet.TargetPosition);
        }

        // ---- MotionControlConnection

        [Fact]
        public async Task Connection_ConnectsWhenNozzleAnswersReferencedCheck()
        {
            using (var peer = new PironexPeer())
            {
                peer.Respond = c => new[] { c.Confirm(), c.Done("1") };
                var motionControl = new MotionControlConnection(peer.CreateConnection());
                var changed = new ManualResetEventSlim();
                motionControl.ConnectedChanged += (sender, args) => changed.Set();

                Assert.True(await motionControl.ConnectAsync());

                Assert.True(motionControl.Connected);
                Assert.True(changed.Wait(10000));
                var first = peer.Received.Take();
                Assert.Equal(2, first.Address);
                Assert.Equal(":is_referenced", first.Content);

                // the connection monitor's first check (its answer would set Connected again after an
                // earlier Disconnect); the next one comes 2 s later
                Assert.True(peer.Received.TryTake(out _, 10000));
                await Task.Delay(500);
                motionControl.Disconnect();
                Assert.False(motionControl.Connected);
            }
        }

        [Fact]
        public async Task Connection_SilentController_IsNotConnected()
        {
            using (var peer = new PironexPeer())
            {
                peer.Respond = c => new string[0];
                var motionControl = new MotionControlConnection(peer.CreateConnection());

                Assert.False(await motionControl.ConnectAsync());
                Assert.False(motionControl.Connected);
                motionControl.Disconnect();
            }
        }

        [Fact]
        public async Task Connection_MonitorPollsAndDropsConnectedWhenControllerFallsSilent()
        {
            using (var peer = new PironexPeer())
            {
                var answer = true;
                peer.Respond = c => answer ? new[] { c.Confirm(), c.Done("1") } : new string[0];
                var motionControl = new MotionControlConnection(peer.CreateConnection());
                Assert.True(await motionControl.ConnectAsync());

                // Connect check, first poll at once, next poll after 2 s.
                for (var i = 0; i < 3; i++)
                {
                    Assert.True(peer.Received.TryTake(out var poll, 10000));
                    Assert.Equal(":is_referenced", poll.Content);
                }

                var changed = new ManualResetEventSlim();
                motionControl.ConnectedChanged += (sender, args) => changed.Set();
                answer = false;

                Assert.True(changed.Wait(5000));
                Assert.False(motionControl.Connected);
                motionControl.Disconnect();
            }
        }

        [Fact]
        public async Task Connection_GatesPerAxisAndCommandClass()
        {
            using (var peer = new PironexPeer())
            using (var connection = peer.CreateConnection())
            {
                PironexPeer.Command heldStart = null;
                peer.Respond = c =>
                {
                    if (c.Content != "E")
                    {
                        return new[] { c.Confirm(), c.Done("") };
                    }

                    heldStart = c;
                    return new[] { c.Confirm() };
                };
                await connection.ConnectAsync();
                var motionControl = new MotionControlConnection(connection);

                // The start holds the nozzle's normal gate until its done comes.
                var start = motionControl.SendCommandMessageAsync(new StartMotorMessage(MotorType.Nozzle));
                Assert.True(SpinWait.SpinUntil(() => heldStart != null, 10000));

                // Stop takes the special gate, the heating head its own gate.
                Assert.True(await motionControl.SendCommandMessageAsync(new StopMotorMessage(MotorType.Nozzle, StopMode.QuickStop)));
                Assert.True(await motionControl.SendCommandMessageAsync(new MaxSpeedMessage(MotorType.HeatingHead, 1000)));

                // A second normal command on the nozzle gives up after 1 s without sending.
                Assert.False(await motionControl.SendCommandMessageAsync(new MaxSpeedMessage(MotorType.Nozzle, 1000)));
                Assert.DoesNotContain(peer.Received, c => c.Address == 2 && c.Content == "V=1000");

                peer.Send(heldStart.Done(""));
                Assert.True(await start);
            }
        }

        [Theory]
        [InlineData(true, true, 2)]
        [InlineData(false, false, 1)]
        public async Task Connection_LostDone_RetriedOnceOnlyWhileConnected(bool connect, bool expected, int sends)
        {
            using (var peer = new PironexPeer())
            using (var connection = peer.CreateConnection())
            {
                var targetSends = 0;
                peer.Respond = c =>
                {
                    if (c.Content != "T=100")
                    {
                        return new[] { c.Confirm(), c.Done("1") };
                    }

                    // The first done is lost.
                    return Interlocked.Increment(ref targetSends) == 1 ? new[] { c.Confirm() } : new[] { c.Confirm(), c.Done("") };
                };
                var motionControl = new MotionControlConnection(connection);
                if (connect)
                {
                    Assert.True(await motionControl.ConnectAsync());
                }
                else
                {
                    await connection.ConnectAsync();
                }

                Assert.Equal(expected, await motionControl.SendCommandMessageAsync(new TargetPositonMessage(MotorType.HeatingHead, 100)));
                Assert.Equal(sends, targetSends);
                motionControl.Disconnect();
            }
        }
    }
}
