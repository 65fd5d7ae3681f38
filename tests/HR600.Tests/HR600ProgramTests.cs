using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using HR600DemoAppUEye.Processing;
using OpenCvSharp;
using Pridanex.HR600.BusinessLayer.Base;
using Pridanex.HR600.BusinessLayer.Encrypten;
using Pridanex.HR600.BusinessLayer.Enums;
using Pridanex.HR600.BusinessLayer.User;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// The program reads its files under %ProgramData%\PRIDANEX GmbH\HRControl (Mono:
    /// /usr/share); they ship beside it in ProgramData and are copied there, as the README's start
    /// does. The tests do not run the program's exit (ExitProcessing waits over 20 s), so the
    /// Engine's Voidless device, whose dispatch threads are foreground threads, is stopped here.
    /// The users live in the data layer, here on the SQL Server stand-in (SelreVanFixture).
    /// </summary>
    public sealed class HR600ProgramFixture : IDisposable
    {
        public readonly SelreVanFixture Sql = new SelreVanFixture();

        public HR600ProgramFixture()
        {
            CopyProgramData();
        }

        /// <summary>The program's shipped ProgramData into %ProgramData%, as the README's start copies it.</summary>
        public static void CopyProgramData()
        {
            // Mono's WinForms initialises GTK+ 2 for the desktop colours unless the desktop is KDE;
            // once OpenCV's GTK+ 3 is loaded, that aborts the process.
            Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramData");
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string target = programData + file.Substring(shipped.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            Directory.CreateDirectory(Path.Combine(programData, "PRIDANEX GmbH", "HRControl", "CalibrationData"));
        }

        public void Dispose()
        {
            ((IDisposable)Engine.Instance._device).Dispose();
            Sql.Dispose();
        }
    }

    [Collection("SQL Server stand-in")]
    public class HR600ProgramTests : IClassFixture<HR600ProgramFixture>
    {
        private static string[] Fields(string token)
        {
            return token.Split('|');
        }

        private static bool WaitFor(Func<bool> condition, int tries = 100)
        {
            for (int i = 0; i < tries && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Answers the main window's log-in form, shown modally from OnLoad, with the given
        /// passwords of the default admin in turn; returns the refusal texts the form showed
        /// before each answer.
        /// </summary>
        internal static List<string> AnswerLogIn(params string[] passwords)
        {
            var shown = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var logIn = System.Windows.Forms.Application.OpenForms.OfType<AIn.LogInForm>().FirstOrDefault();
                if (logIn == null || !logIn.Visible)
                    return;
                if (shown.Count == passwords.Length)
                {
                    timer.Stop();
                    logIn.Close();
                    return;
                }
                shown.Add(logIn.Controls.Find("Refused", true)[0].Text);
                logIn.Controls.Find("UserName", true)[0].Text = "Admin";
                logIn.Controls.Find("Password", true)[0].Text = passwords[shown.Count - 1];
                ((System.Windows.Forms.Button)logIn.Controls.Find("LogIn", true)[0]).PerformClick();
            };
            timer.Start();
            return shown;
        }

        #region Program start: the main window joins the business layer and the Engine

        [Fact]
        public void MainWindowStartsTheSimulatedProgramAndItsButtonRunsAReference()
        {
            // A profile in the data layer for the window's profile box.
            var profiles = EvdeNo.HRSoftControl.ManagerFactory.Instance.ProfileManager;
            Assert.True(profiles.Init());
            var profile = HRSoftControlTests.NewProfile("BGA", "B1", "C1");
            profile.PlacerData.TargetPosX = 5;
            Assert.True(profiles.Save(profile));

            using (var form = new AIn.MainForm(true, "21052005", 1, "de"))
            {
                // OnLoad logs the default admin in, then runs InitControl, InitModBus,
                // InitProcessing and Connect.
                AnswerLogIn("Admin");
                form.Show();
                try
                {
                    var shown = form.Controls.OfType<System.Windows.Forms.ListBox>().Single().Items;
                    Assert.Equal(new object[] { "InitControl: 0", "InitProcessing: 0", "Connect: COM1" }, shown.Cast<object>().ToArray());
                    Assert.True(WaitFor(() => Engine.Instance.State == Engine.States.Idle));
                    Assert.True(Engine.Instance.ProcessingIsInitialized);
                    // The text table, read from its shipped file, answers the Idle text.
                    Assert.Equal("Bereit", PRIDANEX.Profile.GenFunc.GetGlobalText(1207));
                    Assert.False(Engine.Instance.SystemIsReferenced);

                    // The simulated motors answer a position query with their last set position,
                    // kept statically for the whole process; at a program start that is 0, the
                    // reference position. Other tests move them, so they start from 0 here too.
                    COM.Simulation.SetMotorXValue = COM.Simulation.SetMotorYValue = COM.Simulation.SetMotorZValue = "0";

                    ((System.Windows.Forms.Button)form.Controls.Find("ReferenceSystem", true)[0]).PerformClick();

                    Assert.True(WaitFor(() => Engine.Instance.SystemIsReferenced && Engine.Instance.State == Engine.States.Idle, 600));
                    // State ComStateOk, then X, Y and Z at the reference position.
                    Assert.Equal(new[] { 0, 0, 0, 0 }, form.BusinessLayer.GetPosition().Take(4).ToArray());

                    // The user picks the profile: ActualizeProfile and SetProfileId with it. Taking
                    // over the target position writes the saved target position into it and
                    // reports success.
                    var box = (System.Windows.Forms.ComboBox)form.Controls.Find("Profile", true)[0];
                    box.SelectedIndex = box.FindStringExact("BGA");
                    typeof(System.Windows.Forms.ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
                    Assert.Equal(new object[] { "ActualizeProfile: 0", "SetProfileId: 0" }, shown.Cast<object>().Skip(3).ToArray());
                    Assert.Equal(0, form.BusinessLayer.TakeOverTargetPosition());
                    Assert.NotEqual(5, Engine.Instance.PlacerData.TargetPosX);
                    Assert.Equal(Engine.Instance.PlacerData.TargetPosX, profiles.AllProfiles.Single(p => p.Name == "BGA").PlacerData.TargetPosX);

                    // Teaching: the axes jogged to Y 107333, the user picks the name in the
                    // position box and clicks SavePosition, which stores the position under it.
                    form.BusinessLayer.Com.ActualPosition.Y = 107333;
                    var positionBox = (System.Windows.Forms.ComboBox)form.Controls.Find("Position", true)[0];
                    positionBox.SelectedItem = EvdeNo.MotionControl.Enums.EnPositions.ScaleEstimationStop;
                    ((System.Windows.Forms.Button)form.Controls.Find("SavePosition", true)[0]).PerformClick();
                    Assert.Equal("SavePosition: 0", shown.Cast<object>().Last());
                    Assert.Equal(107333, form.BusinessLayer.Com.GetPosition(EvdeNo.MotionControl.Enums.EnPositions.ScaleEstimationStop).Y);
                }
                finally
                {
                    form.BusinessLayer.DispatchHRDevice();
                    // The text table is process-wide; the other tests expect none loaded.
                    PRIDANEX.Profile.GenFunc.dtLanguage = null;
                }
            }
        }

        #endregion

        #region HR600 unit: ModBusBase and its communication thread (simulation)

        [Fact]
        public void ModBusThreadSwitchesTheSimulatedVacuumOnAndOff()
        {
            var modBus = new ModBusBase();
            modBus.InitModBus("21052005", 1, true);
            try
            {
                Assert.Equal("0", Fields(modBus.GetDeviceStatusRegisterValues())[0]);

                Assert.True(modBus.SwitchOnVacuum0State(IntPtr.Zero));
                Assert.True(WaitFor(() => Fields(modBus.GetDeviceStatusRegisterValues())[0] == "1"));

                Assert.True(modBus.SwitchOffVacuum0State(IntPtr.Zero));
                Assert.True(WaitFor(() => Fields(modBus.GetDeviceStatusRegisterValues())[0] == "0"));
            }
            finally
            {
                modBus.DispatchHRDevice();
            }
        }

        [Fact]
        public void ProfileParametersAndLightsComeBackFromTheirRegisters()
        {
            var modBus = new ModBusBase();
            modBus.InitModBus("21052005", 1, true);
            try
            {
                var parameters = new float[32];
                parameters[3] = 7;      // profile id
                parameters[14] = 230;   // liquidus temperature, the peek threshold
                modBus.WriteDeviceParameter(IntPtr.Zero, parameters);
                modBus.ReadDeviceParameter(IntPtr.Zero);
                Assert.True(WaitFor(() => double.Parse(Fields(modBus.GetDeviceParameterValues())[3]) == 7));
                Assert.Equal(230, double.Parse(Fields(modBus.GetDeviceParameterValues())[14]));

                modBus.WriteLight1Brightness(IntPtr.Zero, new float[] { 50 });
                modBus.ReadDeviceState(IntPtr.Zero);
                Assert.True(WaitFor(() => Fields(modBus.GetDeviceStateValues())[5] == "50"));
            }
            finally
            {
                modBus.DispatchHRDevice();
            }
        }

        [Fact]
        public void CommandsBeforeInitModBusAreAcceptedButNotQueued()
        {
            var modBus = new ModBusBase();

            Assert.True(modBus.SwitchOnVacuum0State(IntPtr.Zero));
            Assert.Equal(0, modBus.GetWriterTimeoutCount());
        }

        [Fact]
        public void DeviceStateIsEmptyWhenTheReaderLockTimesOut()
        {
            var modBus = new ModBusBase();
            modBus.InitModBus("21052005", 1, true);
            var rwl = (ReaderWriterLock)typeof(ModBusBase).GetField("_rwl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(modBus);
            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                // Another thread holds the writer lock, as the communication thread does while it
                // talks to the device; the 40 ms reader wait then times out.
                var writer = new Thread(() =>
                {
                    rwl.AcquireWriterLock(Timeout.Infinite);
                    held.Set();
                    release.Wait();
                    rwl.ReleaseWriterLock();
                });
                writer.Start();
                try
                {
                    Assert.True(held.Wait(5000));
                    // Like the other getters on a lock timeout: an empty result, not data.
                    Assert.Equal("", modBus.GetDeviceStateValues());
                }
                finally
                {
                    release.Set();
                    writer.Join();
                    modBus.DispatchHRDevice();
                }
            }
        }

        #endregion

        #region Engine

        [Fact]
        public void ProcessTableStartsStopsAndMarksTheActualProcess()
        {
            var engine = Engine.Instance;
            var reset = new int[5, 3];
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 3; j++)
                    reset[i, j] = (int)Engine.Process.DeactivateProcess;
            engine.Processing = reset;

            var started = new List<int[,]>();
            var actual = new List<int[,]>();
            ProcessingStateChanged onStarted = table => started.Add((int[,])table.Clone());
            ActualProcessingStateChanged onActual = table => actual.Add((int[,])table.Clone());
            engine.OnProcessingStateChanged += onStarted;
            engine.OnActualProcessingStateChanged += onActual;
            try
            {
                // Activate the positioning of the placement (row Placement, column Positioning).
                var table = Table(Engine.Process.Naught);
                table[(int)Engine.AutomatedProcess.Placement, (int)Engine.PlacementSubProcess.Positioning] = (int)Engine.Process.ActivateProcess;
                engine.Processing = table;
                Assert.Single(started);
                Assert.Equal((int)Engine.Process.Activated, engine.Processing[1, 2]);

                // Searching from DetectPins (not active) marks the next active step, Positioning.
                table = Table(Engine.Process.Naught);
                table[(int)Engine.AutomatedProcess.Placement, (int)Engine.PlacementSubProcess.DetectPins] = (int)Engine.Process.ActivateActualProcess;
                engine.Processing = table;
                Assert.Single(actual);
                Assert.Equal((int)Engine.Process.ActivateActualProcess, engine.Processing[1, 2]);

                // Naught leaves a cell alone; DeactivateProcess clears it.
                table = Table(Engine.Process.Naught);
                engine.Processing = table;
                Assert.Equal((int)Engine.Process.ActivateActualProcess, engine.Processing[1, 2]);
                table[1, 2] = (int)Engine.Process.DeactivateProcess;
                engine.Processing = table;
                Assert.Equal((int)Engine.Process.Deactivated, engine.Processing[1, 2]);
                Assert.Equal(2, started.Count);
            }
            finally
            {
                engine.OnProcessingStateChanged -= onStarted;
                engine.OnActualProcessingStateChanged -= onActual;
            }
        }

        private static int[,] Table(Engine.Process value)
        {
            var table = new int[5, 3];
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 3; j++)
                    table[i, j] = (int)value;
            return table;
        }

        /// <summary>
        /// The InspectionManager and the template manager are internal to the program; they are
        /// reached the way the Engine reaches them.
        /// </summary>
        private static object Get(object target, string name)
        {
            var type = target as Type ?? target.GetType();
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            return type.GetProperty(name, flags).GetValue(target is Type ? null : target);
        }

        private static void Set(object target, string name, object value)
        {
            target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        [Fact]
        public void CameraImageFromAFileIsFittedToTheDisplayWindow()
        {
            string file = Path.Combine(Path.GetTempPath(), "hr600-display-" + Guid.NewGuid().ToString("N") + ".png");
            using (var drawn = new IplImage(640, 512, BitDepth.U8, 3))
            {
                drawn.Set(CvScalar.ScalarAll(40));
                drawn.Rectangle(new CvRect(200, 150, 240, 200), CvScalar.ScalarAll(220), -1);
                drawn.SaveImage(file);
            }

            try
            {
                var manager = Get(typeof(Engine).Assembly.GetType("HR600DemoAppUEye.Processing.InspectionManager"), "Instance");
                Call(manager, "SetImageToDisplayWindowDimensions", 320, 256);
                var image = new IplImage(file);
                Set(manager, "IplImageToDisplay", image);

                var shown = (IplImage)Get(manager, "IplImageToDisplay");
                Assert.NotSame(image, shown);
                Assert.Equal(320, shown.Width);
                Assert.Equal(256, shown.Height);
                // The bright box stays in the middle of the fitted image, the border stays dark.
                Assert.True(shown.Get2D(128, 160).Val0 > 150);
                Assert.True(shown.Get2D(10, 10).Val0 < 100);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TaughtTemplateDataOfTheActiveProfileDecidesTheTeachInState()
        {
            var engine = Engine.Instance;
            var manager = Get(engine, "MatchingTemplateDataManager");
            string basePath = Path.Combine(Path.GetTempPath(), "hr600-templates-" + Guid.NewGuid().ToString("N"));
            Set(manager, "MatchingTemplatesBasePath", basePath);
            Func<MatchingTemplateDataInformations> state = () => (MatchingTemplateDataInformations)Get(manager, "TemplateDataState");

            engine.ProfiData = new Engine.ProfilDataObj { ProfilID = 12, ProfilName = "Chip" };
            string inputPath = (string)Get(manager, "InputPath");
            Assert.Equal(basePath + "/12_Chip/", inputPath);
            Assert.False(state().IsFlagSet(MatchingTemplateDataInformations.DataReadyForUsage));
            Assert.Equal(new[] { GuiCommands.RemoveUnchechedTeachIn, GuiCommands.RemoveCheckedTeachIn },
                         state().RecommendGuiCommands().ToArray());

            // Taught data is recognised by its offset file in the profile's folder.
            Directory.CreateDirectory(inputPath);
            File.WriteAllText(Path.Combine(inputPath, HR600Algorithm.MatchWithForeknowledgeAlgorithm.MatchingOffsetParametersFilename), "<xml/>");
            Call(manager, "RefreshTemplateDataState");
            Assert.True(state().IsFlagSet(MatchingTemplateDataInformations.DataReadyForUsage));

            Assert.True((bool)Call(manager, "DeleteData"));
            Assert.False(Directory.Exists(Path.Combine(basePath, "12_Chip")));
            Assert.False(state().IsFlagSet(MatchingTemplateDataInformations.DataReadyForUsage));
        }

        #endregion

        #region rules

        [Theory]
        [InlineData(MatchingTemplateDataInformations.UserCanTeachAndDelete, GuiCommands.ShowCheckedTeachIn)]
        [InlineData(MatchingTemplateDataInformations.UserCanOnlyDelete, GuiCommands.ShowCheckedTeachInDisabled)]
        [InlineData(MatchingTemplateDataInformations.UserCanOnlyTeach, GuiCommands.ShowUncheckedTeachIn)]
        public void EachTeachInStateHasItsButton(MatchingTemplateDataInformations state, GuiCommands expected)
        {
            Assert.Equal(new[] { expected }, state.RecommendGuiCommands().ToArray());
        }

        [Fact]
        public void TeachInFlagsCombineAndNothingHasNoFlag()
        {
            var state = MatchingTemplateDataInformations.Nothing
                .SetFlag(MatchingTemplateDataInformations.DataCanBeChanged, true)
                .SetFlag(MatchingTemplateDataInformations.DataReadyForTeaching, true);

            Assert.Equal(MatchingTemplateDataInformations.UserCanOnlyTeach, state);
            Assert.True(MatchingTemplateDataInformations.UserCanTeachAndDelete.IsFlagSet(MatchingTemplateDataInformations.UserCanOnlyTeach));
            Assert.False(state.SetFlag(MatchingTemplateDataInformations.DataReadyForTeaching, false).IsFlagSet(MatchingTemplateDataInformations.DataReadyForTeaching));
            Assert.False(MatchingTemplateDataInformations.Nothing.IsFlagSet(MatchingTemplateDataInformations.Nothing));
        }

        [Fact]
        public void UserGroupsGetTheirPermissionsAndUnknownGroupsTheStandardOnes()
        {
            uint standard = UserGroups.GetPermissionForUserGroup(0);
            uint admin = UserGroups.GetPermissionForUserGroup(2);

            Assert.True(UserPermissions.HasUserAdminUserPermission(admin));
            Assert.False(UserPermissions.HasUserAdminUserPermission(standard));
            Assert.Equal(standard, UserGroups.GetPermissionForUserGroup(7));
            Assert.Equal("0|1|2", UserGroups.GetGeneralUserTypesToken());
        }

        [Fact]
        public void EncryptedTextDecryptsToTheClearText()
        {
            string cipher = EncryptenService.Instance.Encrypt("Admin");

            Assert.NotEqual("Admin", cipher);
            Assert.Equal("Admin", EncryptenService.Instance.Decrypt(cipher));
        }

        #endregion

        [Fact]
        public void ModBusThreadSwitchesTheSimulatedAirCoolingOnAndOff()
        {
            var modBus = new ModBusBase();
            modBus.InitModBus("21052005", 1, true);
            try
            {
                // Field 3 of the status register values is IsAirCoolSwitchOn ("" on a lock timeout).
                Assert.True(modBus.SwitchOnAirCoolSwitch(IntPtr.Zero));
                Assert.True(WaitFor(() => Fields(modBus.GetDeviceStatusRegisterValues()).ElementAtOrDefault(3) == "1"));

                Assert.True(modBus.SwitchOffAirCoolSwitch(IntPtr.Zero));
                Assert.True(WaitFor(() => Fields(modBus.GetDeviceStatusRegisterValues()).ElementAtOrDefault(3) == "0"));
            }
            finally
            {
                modBus.DispatchHRDevice();
            }
        }
    }
}
