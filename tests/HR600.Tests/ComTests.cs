using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using COM;
using COM.Interfaces;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using PRIDANEX.Profile;
using Xunit;

namespace HR600.Tests
{
    [Collection("PRIDANEX error hub")]
    public class ComTests : IDisposable
    {
        private const string General = "GeneralControlParameter.xml";
        private const string Specific = "SpecificControlSettings.xml";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "com-" + Guid.NewGuid().ToString("N"));
        private readonly List<IMotorConnection> _connections = new List<IMotorConnection>();

        [DllImport("libc")]
        private static extern int symlink(string target, string link);

        public ComTests()
        {
            Directory.CreateDirectory(_dir);
            // Com names its files "<dir>\<file>". The program runs with MONO_IOMAP=all; here each
            // such name is a link to "<dir>/<file>", so writing and reading meet in one file.
            foreach (var file in new[] { General, Specific })
            {
                File.WriteAllText(Path.Combine(_dir, file), "<profile/>");
                symlink(Path.Combine(_dir, file), _dir + @"\" + file);
            }
            var general = Xml(General);
            general.SetValue("General", "SimulationMode", "True");
            general.SetValue("General", "ShortedSimulationMode", "True");
            general.SetValue("Comport", "portName", "COM1");
            general.SetValue("Comport", "baudrate", "115200");
            general.SetValue("Comport", "databits", "8");
            general.SetValue("Comport", "parity", "None");
            general.SetValue("Comport", "flowControl", "None");
            var motor = new Dictionary<string, int>
            {
                { "current", 50 }, { "holdupcurrent", 20 }, { "driveStepAngle", 18 }, { "typeLimitSwitch", 0 },
                { "inversPolarity", 0 }, { "initBoard", 0 }, { "directionToLimitSwitch", 0 },
                { "defaultMinFrequency", 400 }, { "defaultMaxFrequency", 2000 }, { "reducedMaxFrequency", 1000 },
                { "defaultAccelerateRamp", 10000 }, { "defaultBreakRamp", 10000 }, { "frequencyToLimitSwitch", 500 },
                { "endSwitchProperty", 0 }, { "microSteps", 8 }, { "singleStep", 10 }, { "reversalOffset", 0 },
                { "repetition", 1 }, { "interrupt", 0 }, { "stepsOverrun", 100 }, { "gradient", 4 },
                { "writeDrivingSet", 1 }, { "polePairs", 50 }, { "inputB", 10 }
            };
            for (var i = 1; i <= 4; i++)
            {
                foreach (var entry in motor)
                {
                    general.SetValue("Motor" + i, entry.Key, entry.Value);
                }
            }
        }

        public void Dispose()
        {
            foreach (var connection in _connections)
            {
                connection.Dispose();
            }
            Directory.Delete(_dir, true);
            foreach (var file in new[] { General, Specific })
            {
                File.Delete(_dir + @"\" + file);
            }
        }

        private PridanexXmlParameter Xml(string file)
        {
            return new PridanexXmlParameter { Name = Path.Combine(_dir, file) };
        }

        /// <summary>The HR600 program's order: create, simulation on, InitSystem, port parameter, InitComport.</summary>
        private ICom StartSimulatedCom()
        {
            var com = MotionControlFactoryNanoTec.Instance.CreateNewMotorConnection() as ICom;
            Assert.NotNull(com);
            _connections.Add(com);
            com.SimulationMode = true;
            com.InitSystem(_dir, General, Specific, "NanoJEasy");
            Assert.Equal("COM1", com.PortParamater.PortName);
            com.InitComport();
            return com;
        }

        [Fact]
        public void SimulatedComDrivesToAPositionAndReportsIt()
        {
            var com = StartSimulatedCom();
            var reached = new List<IPosition>();
            com.OnPositionReached += p => reached.Add(p);

            var result = com.GoToPosition(new Position(-1000, 2000), 0, 10000);

            Assert.Equal(EnGoToPosition.EnPosReachedByAcknowledge, result);
            Assert.Equal(-1000, com.GetActualPosition().X);
            Assert.Equal(2000, com.GetActualPosition().Y);
            Assert.Single(reached);
        }

        [Fact]
        public void ATaughtRestoredPositionIsDrivenTo()
        {
            // The shipped settings file, which the program finds in %ProgramData% and hands to
            // InitSystem as here.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramData", "PRIDANEX GmbH", "HRControl", "SpecificControlSettings"),
                Path.Combine(_dir, Specific), true);
            var com = StartSimulatedCom();
            Assert.Equal(EnGoToPosition.EnPosReachedByAcknowledge, com.GoToPosition(new Position(-1000, 2000, 3000, 0, 7), 0, 10000));
            // Taught at the moved position, as SavePosition does.
            com.SaveActualPositionAs(EnPositions.PARK_NEST);
            Assert.Equal(EnGoToPosition.EnPosReachedByAcknowledge, com.GoToPosition(new Position(-5000, 6000, 1000, 0, 7), 0, 10000));

            // The end of the calibrations and of soldering drives it so.
            Assert.True(ErrorHandling.Positioning(com.GoToFixPosition(EnPositions.PARK_NEST, 0, 10000)));
            Assert.Equal(-1000, com.GetActualPosition().X);
            Assert.Equal(2000, com.GetActualPosition().Y);
            Assert.Equal(3000, com.GetActualPosition().Z);
        }

        [Fact]
        public void PositionsOutsideTheLimitsAreRefused()
        {
            var com = StartSimulatedCom();
            // The default left X limit is -841090.
            Assert.Equal(EnGoToPosition.EnNotValidPosition, com.GotoPosition(new Position(-900000, 0), 0));
        }

        [Fact]
        public void NamedPositionsAreCreatedWithDefaultsAndTheTransportHeightIsAdapted()
        {
            var com = StartSimulatedCom();
            Assert.Equal(-268125, com.GetPosition(EnPositions.LaserPosition).X);
            Assert.Equal("19431", Xml(Specific).GetValue("PickerTransportPieceZ", "MotorZ"));

            // Mode 0: transport Z already at least the substrate transport Z, nothing changes.
            Assert.Equal(4, com.AdaptTransportPosition(0));
            // Mode 1: transport Z goes 1000 below the waste tray Z and is stored.
            com.ActualPosition.Z = 81777;
            com.SaveActualPositionAs(EnPositions.PositionWasteTray);
            Assert.Equal(2, com.AdaptTransportPosition(1));
            Assert.Equal("80777", Xml(Specific).GetValue("PickerTransportPieceZ", "MotorZ"));
            Assert.Equal(-1, com.AdaptTransportPosition(7));
        }

        [Fact]
        public void FormerlyMergedPositionsAreStoredAndReadUnderTheirOwnNames()
        {
            var com = StartSimulatedCom();
            com.ActualPosition.Z = 1000;
            com.SaveActualPositionAs(EnPositions.PARK_NEST);
            com.ActualPosition.Z = 2000;
            com.SaveActualPositionAs(EnPositions.ParkingPosition);

            Assert.Equal(1000, com.GetPosition(EnPositions.PARK_NEST).Z);
            Assert.Equal(2000, com.GetPosition(EnPositions.ParkingPosition).Z);
            Assert.Equal("1000", Xml(Specific).GetValue("PARK_NEST", "MotorZ"));
            Assert.Equal("2000", Xml(Specific).GetValue("ParkingPosition", "MotorZ"));
        }

        [Fact]
        public void ManualXYDrivingNeedsALowZOrAnOpenJogWindow()
        {
            var com = StartSimulatedCom();
            com.ActualPosition.Z = 90000;
            Assert.Equal(EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode, com.ManualDriveRight(1));

            Assert.Equal(EnManualDriveState.EnManualDrivingEnabled, com.MovingXYAxisEnabled());
            Assert.Equal(EnManualDriveState.EnManualDrivingEnabled, com.ManualDriveLeft(2));
            com.ManualStop(2);
        }

        [Fact]
        public void StepsFollowStepAngleMicroStepsAndGradient()
        {
            var com = StartSimulatedCom();
            // 3600 / 18 * 8 / 4 = 400 steps per unit.
            Assert.Equal(4000, com.GetSteps(1, 10));
            Assert.Null(com.GetMotor(9));
            Assert.Equal(ControlError.MotorDoesNotExist, ExceptionHandling.LastError);
        }

        private MotorNanoTec Motor(List<string> sent)
        {
            var motor = new MotorNanoTec(1, Xml(General), Xml(Specific));
            motor.OnSendData += b => sent.Add(new string(b));
            return motor;
        }

        [Fact]
        public void MotorSendsNanoTecFramesForMoves()
        {
            var sent = new List<string>();
            var motor = Motor(sent);

            motor.MoveAbsolute(500);
            Assert.Equal(new[] { "#1y1\r", "#1J0\r", "#1p2\r", "#1s500\r", "#1A\r" }, sent);

            sent.Clear();
            motor.MoveRelative(-30);
            Assert.Equal(new[] { "#1d1\r", "#1p1\r", "#1s30\r", "#1A\r" }, sent);
            Assert.Equal("30", motor.Parameter.GetAllActualParameter()[EnMotorCommand.SetPosition]);

            sent.Clear();
            motor.MotorProperties.LimitStopAxis.Right = 1;
            motor.ManualDriveRight();
            Assert.Empty(sent);
            motor.ReleaseLimits();
            motor.ManualDriveRight();
            Assert.Equal(new[] { "#1y1\r", "#1d1\r", "#1p5\r", "#1A\r" }, sent);

            // A first relative move loads driving set 1 before it sends its direction.
            var first = new List<string>();
            Motor(first).MoveRelative(-30);
            Assert.Equal(new[] { "#1y1\r", "#1J0\r", "#1d1\r", "#1p1\r", "#1s30\r", "#1A\r" }, first);
        }

        [Fact]
        public void MotorStateDecidesPositioningResult()
        {
            var motor = Motor(new List<string>());
            motor.MotorProperties.MotorState.InProgress = true;
            Assert.Equal(EnGoToPosition.EnPosReachedByAcknowledge, motor.CheckMotorState(161));
            Assert.False(motor.MotorProperties.MotorState.InProgress);
            Assert.Equal(EnGoToPosition.EnPositioningError, motor.CheckMotorState(4));
            Assert.True(motor.MotorProperties.MotorState.PositioningError);
            Assert.Equal(EnGoToPosition.EnUndefined, motor.CheckMotorState(0));
            Assert.Equal(EnGoToPosition.EnJavaError, motor.CheckMotorState("ERROR"));
        }

        [Fact]
        public void RepliesAreParsedIntoMotorCommands()
        {
            var sent = ParsedMotorCommand.ParseMotorCommand("#1s-1000\r");
            Assert.True(sent.Send);
            Assert.Equal(1, sent.MotorId);
            Assert.Equal(EnMotorCommand.SetPosition, sent.Command);
            Assert.Equal("-1000", sent.Value);

            var status = ParsedMotorCommand.ParseMotorCommand("001j161");
            Assert.Equal(EnMotorCommand.MotorResponse, status.Command);
            Assert.Equal("161", status.Value);
            Assert.Equal(EnMotorCommand.SetID, ParsedMotorCommand.ParseMotorCommand("1:mt+0").Command);
            Assert.True(ParsedMotorCommand.ParseMotorCommand("DECAFBAD").JavaERROR);
            Assert.Equal(EnMotorCommand.Unknown, ParsedMotorCommand.ParseMotorCommand("x12").Command);
            Assert.Equal(EnMotorCommand.Unknown, ParsedMotorCommand.ParseMotorCommand("1s12a").Command);
        }

        [Fact]
        public void MeanderRejectsDirectionsAboveOne()
        {
            var aborted = false;
            AbortProcess onAbort = () => aborted = true;
            ErrorHandling.OnAbortProcess += onAbort;
            try
            {
                new Maeander2Dim(0, 0, 100, 100, 2, 2, 1).GetNextPosition();
                Assert.False(aborted);
                new Maeander2Dim(0, 0, 100, 100, 2, 2, 2);
                Assert.True(aborted);
                Assert.Equal(ControlError.DirectionNotValid, ExceptionHandling.LastError);
            }
            finally
            {
                ErrorHandling.OnAbortProcess -= onAbort;
            }
        }

        [Fact]
        public void AMoveNotConfirmedInTimeReportsTimeoutAndLiftsTheBlock()
        {
            var com = StartSimulatedCom();
            // Unshortened, the simulated acknowledge comes only after the driving time, long after
            // a timeout of 0 (one 10 ms pass).
            com.ShortedSimulationMode = false;
            Assert.Equal(EnGoToPosition.EnTimeoutGone, com.GoToPosition(new Position(-20000, 20000), 0, 0));
            com.ActualPosition.Z = 90000;
            Assert.NotEqual(EnManualDriveState.EnSystemBlocked, com.ManualDriveRight(1));
            com.ManualStop(1);
        }

        [Fact]
        public void TheReferenceSetterEntersReferenceMode()
        {
            Assert.Equal(States.EnReference, new ModeHandling { Reference = States.EnIdle }.CurrentMode);
            Assert.Equal(States.EnFineStepping, new ModeHandling { FineStepping = States.EnIdle }.CurrentMode);
        }

        [Fact]
        public void TheFourCharacterJavaLineIsAJavaResponse()
        {
            var java = ParsedMotorCommand.ParseMotorCommand("J161");
            Assert.True(java.JavaResponse);
            Assert.Equal(EnMotorCommand.StartJavaScript, java.Command);
            Assert.Equal(-1, java.MotorId);
        }

        [Fact]
        public void GoingToTheLimitSwitchEndsWhenTheMotorNeverReportsReady()
        {
            var com = StartSimulatedCom();
            // Nothing reports a status while the axis drives to its switch, so bit 0 stays clear.
            com.MotorZ.MotorProperties.MotorState.State = 0;
            var run = System.Threading.Tasks.Task.Run(() => com.GoToLimitSwitch(3, 0));
            try
            {
                // Z's wait gives up after about 5 s.
                Assert.True(run.Wait(20000));
            }
            finally
            {
                // Releases a wait that has no timeout, so no thread keeps spinning.
                com.MotorZ.MotorProperties.MotorState.State = 0x05;
                run.Wait(5000);
            }
        }

        [Fact]
        public void ReferencingEndsWhenTheZMotorNeverReportsReady()
        {
            var com = StartSimulatedCom();
            // Nothing reports a status while Z references, so bit 0 of Z's state stays clear. The
            // reference run is what ReferenceSystem starts in the background, called here directly.
            var run = System.Threading.Tasks.Task.Run(() => com.GetType().GetMethod("OnCallReference").Invoke(com, null));
            try
            {
                // X and Y report ready, once the start has cleared every state, so only Z's wait
                // counts; it gives up after about 5 s.
                var watch = System.Diagnostics.Stopwatch.StartNew();
                while (!run.Wait(100) && watch.ElapsedMilliseconds < 20000)
                {
                    com.MotorX.MotorProperties.MotorState.State = 0x01;
                    com.MotorY.MotorProperties.MotorState.State = 0x01;
                }
                Assert.True(run.IsCompleted);
            }
            finally
            {
                // Releases a wait that has no timeout, so no thread keeps spinning.
                com.MotorZ.MotorProperties.MotorState.State = 0x05;
                com.MotorX.MotorProperties.MotorState.State = 0x01;
                com.MotorY.MotorProperties.MotorState.State = 0x01;
                run.Wait(5000);
            }
        }

        [Fact]
        public void AnAbsoluteMoveToAGreaterTargetTakesAsLongAsTheSameRelativeMove()
        {
            var motor = Motor(new List<string>());
            motor.ActualSpeed = 2000;
            // From position 0, both drive 5000 steps.
            var relative = motor.MoveRelative(5000);
            Assert.Equal(relative, motor.MoveAbsolute(5000));
        }

        [Fact]
        public void AVersionReplyIsRecognised()
        {
            var reply = ParsedMotorCommand.ParseMotorCommand("001v-SMCP33-RS485");
            Assert.Equal(EnMotorCommand.GetVersion, reply.Command);
            Assert.Equal(1, reply.MotorId);
        }
    }
}
