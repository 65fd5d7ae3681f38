using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EvdeNo.MotionControl.Enums;
using EvdeNo.SelreVan;
using HR600DemoAppUEye.Processing;
using Pridanex.HR600.BusinessLayer;
using Pridanex.HR600.BusinessLayer.User;
using SqlServerStandIn;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// The simulated program as its window starts it, in an AppDomain of its own: the Engine, the
    /// text table, the data layer and the handlers a business layer hangs on the Engine are
    /// process-wide, and the window's test expects them untouched. The domain runs the SQL Server
    /// stand-in with a fresh database, and the default admin logs in through the business layer
    /// (the sequences refuse an empty user) before the init calls.
    /// </summary>
    public sealed class HR600SequenceFixture : IDisposable
    {
        public readonly AppDomain Domain;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "hr600-sequences-" + Guid.NewGuid().ToString("N"));

        public HR600SequenceFixture()
        {
            // The simulated motors' acknowledgements and watchdogs each hold a pool thread in
            // Thread.Sleep for the driving time; with two cores' worth of pool threads they queue
            // behind each other and a sequence runs past its wait.
            ThreadPool.SetMinThreads(64, 64);
            Domain = AppDomain.CreateDomain("HR600Sequences", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            Domain.SetData("folder", _folder);
            Domain.DoCallBack(HR600SequenceProgram.Start);
            Assert.True((bool)Domain.GetData("started"));
        }

        public void Dispose()
        {
            // The domain is not unloaded: Mono crashed the test host now and then after unloading it
            // with the program's threads in it.
            Domain.DoCallBack(HR600SequenceProgram.Stop);
        }
    }

    /// <summary>
    /// Runs inside the fixture's domain; results go back through the domain's data.
    /// </summary>
    public static class HR600SequenceProgram
    {
        private static TdsServer _server;
        private static HR600BusinessLayer _businessLayer;

        public static void Start()
        {
            HR600ProgramFixture.CopyProgramData();
            string folder = (string)AppDomain.CurrentDomain.GetData("folder");
            _server = TdsServer.Start(0, folder, false);
            string server = "127.0.0.1," + _server.Port;
            SqlDataManager.CreateNewSqlDatabase(SqlDataManager.CreateConnectionString(server, "master", "sa", "pw", false), folder, "PridanexHrData");
            SqlDataManager.SaveConnectionString(SqlDataManager.CreateConnectionString(server, "PridanexHrData", "sa", "pw", false));

            _businessLayer = new HR600BusinessLayer();
            _businessLayer.InitializeDefaultUser();
            bool loggedIn = _businessLayer.GetUserByCredentials(UserGroups.AdminName, UserGroups.AdminPassword) && _businessLayer.LogInUser();
            _businessLayer.InitControl(true);
            _businessLayer.InitModBus("21052005", 1, true);
            _businessLayer.InitProcessing("de");
            _businessLayer.Connect();
            bool idle = WaitFor(() => Engine.Instance.State == Engine.States.Idle);
            // The sequences move the axes, which are referenced first.
            _businessLayer.Reference(0);
            AppDomain.CurrentDomain.SetData("started", loggedIn && idle &&
                WaitFor(() => Engine.Instance.SystemIsReferenced && Engine.Instance.State == Engine.States.Idle, 30));
        }

        public static void Stop()
        {
            _businessLayer.DispatchHRDevice();
            ((IDisposable)Engine.Instance._device).Dispose();
            _server.Stop();
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Starts a sequence and records whether the Engine passed the sequence's last sub-state
        /// and came back to Idle within 60 s.
        /// </summary>
        private static void RunToItsEnd(Engine.States state, int lastSubState, Action start)
        {
            var engine = Engine.Instance;
            bool ended = false;
            EventHandler onSubState = (sender, e) => ended |= engine.State == state && engine.SubState == lastSubState;
            engine.SubStateChanged += onSubState;
            try
            {
                start();
                AppDomain.CurrentDomain.SetData("ended", WaitFor(() => ended && engine.State == Engine.States.Idle, 60));
            }
            finally
            {
                engine.SubStateChanged -= onSubState;
            }
        }

        public static void Desoldering()
        {
            RunToItsEnd(Engine.States.DeSoldering, (int)Engine.DeSolderingSubStates.Finish, () => _businessLayer.StartDesoldering());
        }

        public static void SingleShotSoldering()
        {
            RunToItsEnd(Engine.States.Soldering, (int)Engine.SolderingSubStates.Finish, () =>
            {
                _businessLayer.StartSoldering();
                WaitFor(() => Engine.Instance.SubState == (int)Engine.SolderingSubStates.WaitToStartSoldering);
                // SingleStep confirms the start.
                _businessLayer.CompletePositioning(0, false);
            });
        }

        /// <summary>
        /// Inspect and soldering in the process matrix, the run started at Inspect: soldering comes
        /// second in the chain (ProcessNumbers 2), which goes on to the unit's start.
        /// </summary>
        public static void ChainedSoldering()
        {
            _businessLayer.StartAtInspect();
            _businessLayer.StartingAtSoldering();
            // Sets the run's start at Inspect, whichever start an earlier run left.
            _businessLayer.Inspect();
            try
            {
                RunToItsEnd(Engine.States.Soldering, (int)Engine.SolderingSubStates.Finish, () => _businessLayer.CompletePositioning(1, true));
            }
            finally
            {
                // The entries toggle: second calls take both out of the process again.
                _businessLayer.StartingAtSoldering();
                _businessLayer.StartAtInspect();
            }
        }

        public static void Lighting()
        {
            RunToItsEnd(Engine.States.DetermineOptimalLighting, (int)Engine.DetermineOptimalLightingSubStates.Finish, () => _businessLayer.DetermineOptimalLighting());
        }

        public static void SingleStep()
        {
            var engine = Engine.Instance;
            string states = "";
            EventHandler onState = (sender, e) => states += engine.State + ",";
            engine.StateChanged += onState;
            try
            {
                // SingleStep takes JumpToNextPositioningState's fixed order while no Start has
                // switched Automated on (InspectAlone's does).
                engine.Automated = false;
                // The first SingleStep starts the run, each further one confirms the waiting step.
                for (int i = 0; i < 300 && !states.Contains(",Positioning,"); i++)
                {
                    _businessLayer.CompletePositioning(0, false);
                    Thread.Sleep(100);
                }
                // The Engine's Stop, as the business layer's leaves it in LiveTop.
                engine.ExecuteCmd(Engine.Cmds.Stop);
                WaitFor(() => engine.State == Engine.States.Idle);
                AppDomain.CurrentDomain.SetData("states", states);
            }
            finally
            {
                engine.StateChanged -= onState;
            }
        }

        private static void Teach(EnPositions position, int x, int y)
        {
            _businessLayer.MoveAbsoluteX(x);
            _businessLayer.MoveAbsoluteY(y);
            _businessLayer.SavePosition((int)position);
        }

        /// <summary>
        /// Teaches what the top camera's image-to-motor calibration needs (the scale estimation's
        /// 107333 steps in Y, as the fiducial images are drawn, and the corners at the conversion
        /// algorithm's own start and end positions), runs it through the top camera's factor and
        /// records whether it wrote both triangle files under Simulation\ImageToMotor as shipped.
        /// </summary>
        public static void ImageToMotorPositions()
        {
            Teach(EnPositions.ScaleEstimationStart, 0, 0);
            Teach(EnPositions.ScaleEstimationStop, 0, 107333);
            Teach(EnPositions.Imaging1PositionFiducial1, -2984, 152032);
            Teach(EnPositions.Imaging1PositionFiducial2, 15604, 228275);
            string folder = Path.Combine("PRIDANEX GmbH", "HRControl", "Simulation", "ImageToMotor");
            string written = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), folder);
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramData", folder);
            string[] files = { "trianglesMotor.txt", "trianglesImage.txt" };
            foreach (string file in files.Where(f => File.Exists(Path.Combine(written, f))))
            {
                File.Delete(Path.Combine(written, file));
            }
            RunToItsEnd(Engine.States.DetermineTopImageToMotorFactor, (int)Engine.TopImageToMotorSubstates.Finish, () => _businessLayer.ImageToMotorPositions());
            AppDomain.CurrentDomain.SetData("written", files.All(f => File.Exists(Path.Combine(written, f)) &&
                File.ReadAllText(Path.Combine(written, f)) == File.ReadAllText(Path.Combine(shipped, f))));
        }

        /// <summary>
        /// Calls StartDiagnostics(9) from a running message loop, as the main window's button does,
        /// so that the MFU window loads there with the %ProgramData% folder "PRIDANEX GmbH" present;
        /// records its result, whether the window shows and whether the loop still runs after it
        /// (Mono ends the loop on an exception from a window's OnLoad, and the program with it).
        /// </summary>
        public static void MfuWindow()
        {
            AppDomain.CurrentDomain.SetData("running", false);
            using (var window = new Form())
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    AppDomain.CurrentDomain.SetData("running", true);
                    window.Close();
                };
                window.Shown += (sender, e) =>
                {
                    AppDomain.CurrentDomain.SetData("result", _businessLayer.StartDiagnostics(9));
                    AppDomain.CurrentDomain.SetData("shown", Application.OpenForms.OfType<Pridanex.HR600.BusinessLayer.MFU.MFU>().Any(form => form.Visible));
                    timer.Start();
                };
                Application.Run(window);
            }
            _businessLayer.DetachMfuEventListener();
        }

        /// <summary>
        /// Opens the MFU window with StartDiagnostics(9) in a running message loop, with the folder
        /// its fixed paths "C:/ProgramData/PRIDANEX GmbH/..." name under Mono (in the current
        /// folder), the target positions and an empty workbook there; sets the DAQ's three inputs,
        /// three samples a sampling, serial number, user and position, then starts two samplings as
        /// the durability run does (OnMFUReady) and records the status each ended with, the
        /// Average rows of AllMeasurement.csv and the lines of the position's sheet (5 + 1).
        /// </summary>
        public static void MfuSampling()
        {
            const string folder = "C:/ProgramData/PRIDANEX GmbH";
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllLines(folder + "/MFUTargetPositions.txt", new[] { "1", "2", "3", "4", "5" });
                File.WriteAllText(folder + "/MFU1.xlsx", "");
                var device = MeasurementComputing.DAQFlex.DaqDeviceManager.CreateDevice("USB-DAQ");
                device.SendMessage("AI{0}:VALUE=0.4");
                device.SendMessage("AI{1}:VALUE=0.2");
                device.SendMessage("AI{2}:VALUE=0.1");
                string statuses = "";
                using (var window = new Form())
                {
                    window.Shown += (sender, e) =>
                    {
                        _businessLayer.StartDiagnostics(9);
                        var mfu = Application.OpenForms.OfType<Pridanex.HR600.BusinessLayer.MFU.MFU>().Single();
                        new EvdeNo.Common.FromBase.PridanexXmlParameter
                        {
                            Name = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\\\Pridanex GmbH\\InitMFU"
                        }.SetValue("General", "Samples", 3);
                        mfu.Controls["SNrTextBox"].Text = "SN-7";
                        mfu.Controls["userBox"].Text = "Admin";
                        ((ComboBox)mfu.Controls["cbPosition"]).SelectedIndex = 1;
                        // Sampling runs on the window's timer thread; its status "" or an error ends it.
                        Control status = mfu.Controls["Statuslbl"];
                        status.TextChanged += (label, changed) => statuses += status.Text == "" || status.Text.StartsWith("Error") ? status.Text + "|" : "";
                        for (int i = 1; i <= 2; i++)
                        {
                            mfu.OnMFUReady(0);
                            WaitFor(() =>
                            {
                                Application.DoEvents();
                                return statuses.Count(c => c == '|') == i;
                            }, 20);
                        }
                        window.Close();
                    };
                    Application.Run(window);
                }
                _businessLayer.DetachMfuEventListener();
                AppDomain.CurrentDomain.SetData("statuses", statuses);
                AppDomain.CurrentDomain.SetData("averages", File.ReadAllLines(folder + "/ AllMeasurement.csv").Where(l => l.StartsWith("Average;")).ToArray());
                AppDomain.CurrentDomain.SetData("sheet", File.ReadAllLines(folder + "/MFU1.6.csv"));
            }
            finally
            {
                Directory.Delete("C:", true);
            }
        }

        /// <summary>
        /// Calibrates the cameras together from the simulation's images and records whether the
        /// Engine reached the top camera's live view, the calibration's last step (on the way it
        /// undistorts the top image with the top camera's undistortion), then stops it.
        /// </summary>
        public static void CalibrateCamsTogether()
        {
            _businessLayer.CalibrateCamsTogether();
            AppDomain.CurrentDomain.SetData("ended", WaitFor(() => Engine.Instance.State == Engine.States.LiveTop, 60));
            Engine.Instance.ExecuteCmd(Engine.Cmds.Stop);
            WaitFor(() => Engine.Instance.State == Engine.States.Idle);
        }

        /// <summary>
        /// Runs the durability test with its component move at Z 80000 and the glass plate at Z 0,
        /// and stops it while the picker goes down onto the plate (the simulated move takes more
        /// than 130 ms): records whether the Engine reached that move and whether it showed a
        /// sub-state while Idle, i.e. whether the aborted step went on.
        /// </summary>
        public static void StopWhileTheDurabilityTestGoesDownOntoTheGlassPlate()
        {
            var engine = Engine.Instance;
            _businessLayer.MoveAbsoluteZ(80000);
            _businessLayer.SavePosition((int)EnPositions.ComponentMove);
            _businessLayer.MoveAbsoluteZ(0);
            bool subStateInIdle = false;
            var goingDown = new ManualResetEvent(false);
            EventHandler onSubState = (sender, e) =>
            {
                subStateInIdle |= engine.State == Engine.States.Idle && engine.SubState != 0;
                if (engine.State == Engine.States.DurabilityTests && engine.SubState == (int)Engine.DurabilitySubStates.PickerDownOnGlasPlate)
                {
                    goingDown.Set();
                }
            };
            engine.SubStateChanged += onSubState;
            try
            {
                engine.ExecuteCmd(Engine.Cmds.DurabilityTests);
                bool reached = goingDown.WaitOne(60000);
                Thread.Sleep(50);
                _businessLayer.Stop();
                AppDomain.CurrentDomain.SetData("ended", reached && WaitFor(() => engine.State == Engine.States.LiveTop));
            }
            finally
            {
                engine.SubStateChanged -= onSubState;
                engine.ExecuteCmd(Engine.Cmds.Stop);
                WaitFor(() => engine.State == Engine.States.Idle);
            }
            AppDomain.CurrentDomain.SetData("subStateInIdle", subStateInIdle);
        }

        public static void InspectAlone()
        {
            try
            {
                RunToItsEnd(Engine.States.Inspect, (int)Engine.InspectSubStates.Finish, () =>
                {
                    _businessLayer.StartAtInspect();
                    _businessLayer.CompletePositioning(1, true);
                });
            }
            finally
            {
                // The entry toggles: a second call takes Inspect out of the process again.
                _businessLayer.StartAtInspect();
            }
        }
    }

    public class HR600SequenceTests : IClassFixture<HR600SequenceFixture>
    {
        private readonly AppDomain _domain;

        public HR600SequenceTests(HR600SequenceFixture fixture)
        {
            _domain = fixture.Domain;
        }

        private bool Ends(CrossAppDomainDelegate sequence)
        {
            _domain.SetData("ended", false);
            _domain.DoCallBack(sequence);
            return (bool)_domain.GetData("ended");
        }

        [Fact]
        public void DesolderingEndsWhenTheUnitReportsTheDesolderModeAndThenStandby()
        {
            Assert.True(Ends(HR600SequenceProgram.Desoldering));
        }

        [Fact]
        public void SingleShotSoldering_SingleStepSendsTheStartAndTheSequenceEnds()
        {
            Assert.True(Ends(HR600SequenceProgram.SingleShotSoldering));
        }

        [Fact]
        public void ChainedSoldering_StartSendsTheStartAndTheRunEndsInIdle()
        {
            Assert.True(Ends(HR600SequenceProgram.ChainedSoldering));
        }

        [Fact]
        public void DetermineOptimalLighting_InSimulationReadsBothDrawnFiducialImagesAndEnds()
        {
            Assert.True(Ends(HR600SequenceProgram.Lighting));
        }

        [Fact]
        public void InspectAloneRunsFromItsStartEntry()
        {
            Assert.True(Ends(HR600SequenceProgram.InspectAlone));
        }

        [Fact]
        public void ImageToMotorPositionsWritesTheShippedTriangleFiles()
        {
            _domain.SetData("written", false);
            Assert.True(Ends(HR600SequenceProgram.ImageToMotorPositions));
            Assert.True((bool)_domain.GetData("written"));
        }

        [Fact]
        public void StartDiagnostics9OpensTheMfuWindow()
        {
            _domain.DoCallBack(HR600SequenceProgram.MfuWindow);
            Assert.Equal(0, (int)_domain.GetData("result"));
            Assert.True((bool)_domain.GetData("shown"));
            Assert.True((bool)_domain.GetData("running"));
        }

        [Fact]
        public void MfuSamplingsOfTheDurabilityRunWriteTheirRowsAndAverageOnlyTheirOwnSamples()
        {
            _domain.DoCallBack(HR600SequenceProgram.MfuSampling);
            Assert.Equal("||", (string)_domain.GetData("statuses"));
            var averages = (string[])_domain.GetData("averages");
            Assert.Equal(2, averages.Length);
            // Channel 0's average is the first value: three samples of 0.4 V.
            Assert.Equal(0.4, double.Parse(averages[0].Split(';')[1]), 9);
            Assert.Equal(averages[0], averages[1]);
            var sheet = (string[])_domain.GetData("sheet");
            Assert.Equal(2, sheet.Count(row => row.Contains(",SN-7,Admin,1,discharged,")));
        }

        [Fact]
        public void CalibrateCamsTogetherRunsToTheTopCamerasLiveViewWithoutCalibrateTop()
        {
            Assert.True(Ends(HR600SequenceProgram.CalibrateCamsTogether));
        }

        [Fact]
        public void SingleStepDetectsThePinsBeforePositioning()
        {
            _domain.DoCallBack(HR600SequenceProgram.SingleStep);
            Assert.StartsWith("FindingTargets,DetectingPins,Positioning,", (string)_domain.GetData("states"));
        }

        [Fact]
        public void AFailedMoveOntoTheGlassPlateEndsTheDurabilityTestInIdle()
        {
            _domain.SetData("subStateInIdle", true);
            Assert.True(Ends(HR600SequenceProgram.StopWhileTheDurabilityTestGoesDownOntoTheGlassPlate));
            Assert.False((bool)_domain.GetData("subStateInIdle"));
        }

        [Fact]
        public void ProfileSearchResultsAreReadBackThroughTheQueryGetters()
        {
            _domain.DoCallBack(SearchAndReadBack);
            Assert.Equal(1, (int)_domain.GetData("found"));
            Assert.Equal(1, (int)_domain.GetData("count"));
            Assert.StartsWith("H015Profil|H015Board|H015Comp", (string)_domain.GetData("first"));
        }

        private static void SearchAndReadBack()
        {
            var layer = (HR600BusinessLayer)typeof(HR600SequenceProgram)
                .GetField("_businessLayer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // A profile under the first root node of the profile tree.
            Assert.True(layer.GetRootUser() > 0);
            uint rootId = uint.Parse(layer.GetUserNodeByIndex(0).Split('|')[0]);
            Assert.True(layer.InsertNewProfil(0, "H015Profil|H015Board|H015Comp|0|0|" + Guid.NewGuid(), new float[54], rootId) > 0);

            // Search type 5: board and component, no per-user filter.
            AppDomain.CurrentDomain.SetData("found", layer.GetSolderProfilQueryFromMultipleParam(0, "H015Profil|H015Board|H015Comp", new float[54], 5));
            AppDomain.CurrentDomain.SetData("count", layer.GetQueryResultCount());
            AppDomain.CurrentDomain.SetData("first", layer.GetProfilFromQuery(0, new float[54]));
        }
    }
}
