using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.UI.Data.Events;
using Pridanex.HRSoft.Framework.UI.Localization;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// Part 002, the device-independent HRSoft2 control layer: the Prism module's registrations, the component
    /// manager, the workflow managers over the XML state machines, the error info manager's rules, the update
    /// manager with the FTP cloud service (against a small FTP peer on 127.0.0.1, reached through 002's
    /// FtpServerExternalAddress/FtpServerInternalAddress settings) and the database-backed managers.
    /// (NotificationService needs CollectionViewSource, PridanexSettingManager's settings tree WPF Colors, and
    /// PridanexProfileManager the profile entity interface with a WPF image: they don't load under Mono.)
    /// </summary>
    public class HRSoftControlCommonTests : IDisposable
    {
        // ---------- helpers ----------

        /// <summary>An interface fake: members answer what On set, else their type's default (a finished task).</summary>
        private sealed class Fake<T> : RealProxy where T : class
        {
            private readonly Dictionary<string, Func<object[], object>> _answers = new Dictionary<string, Func<object[], object>>();
            public readonly List<string> Calls = new List<string>();

            public Fake() : base(typeof(T)) { }

            public T Object => (T)GetTransparentProxy();

            public Fake<T> On(string member, Func<object[], object> answer)
            {
                _answers[member] = answer;
                return this;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                object result;
                if (method.DeclaringType == typeof(object))
                    result = method.Name == "Equals" ? ReferenceEquals(call.Args[0], GetTransparentProxy())
                        : method.Name == "GetHashCode" ? (object)GetHashCode() : typeof(T).Name;
                else
                {
                    lock (Calls) Calls.Add(method.Name);
                    result = _answers.TryGetValue(method.Name, out var answer) ? answer(call.Args) : Default(method.ReturnType);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            private static object Default(Type type)
            {
                if (type == typeof(void)) return null;
                if (type == typeof(Task)) return Task.CompletedTask;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var arg = type.GetGenericArguments()[0];
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(arg).Invoke(null, new[] { Default(arg) });
                }
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
        }

        private sealed class Collect<T> : IProgress<T>
        {
            public readonly List<T> Items = new List<T>();
            public void Report(T value) => Items.Add(value);
        }

        /// <summary>A small FTP server on 127.0.0.1 (passive mode; NLST, RETR, STOR, MDTM on the files it holds).</summary>
        private sealed class FtpPeer : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();

            public FtpPeer()
            {
                _listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = _listener.AcceptTcpClient();
                            new Thread(() => Serve(client)) { IsBackground = true }.Start();
                        }
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true }.Start();
            }

            public string Address => $"ftp://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";

            public void Dispose() => _listener.Stop();

            private static string Normalize(string path) =>
                "/" + string.Join("/", Uri.UnescapeDataString(path).Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));

            private void Serve(TcpClient client)
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                    var cwd = "/";
                    TcpListener passive = null;
                    writer.WriteLine("220 ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var command = line.Split(' ')[0].ToUpperInvariant();
                        var arg = line.Length > command.Length ? line.Substring(command.Length + 1) : "";
                        var path = Normalize(arg.StartsWith("/") ? arg : cwd + "/" + arg);
                        switch (command)
                        {
                            case "USER": writer.WriteLine("331 password please"); break;
                            case "PASS": writer.WriteLine("230 logged in"); break;
                            case "PWD": writer.WriteLine($"257 \"{cwd}\" is current directory"); break;
                            case "CWD": cwd = path; writer.WriteLine("250 ok"); break;
                            case "MDTM": writer.WriteLine(Files.ContainsKey(path) ? "213 20200101000000" : "550 not found"); break;
                            case "SIZE": writer.WriteLine(Files.TryGetValue(path, out var sized) ? "213 " + sized.Length : "550 not found"); break;
                            case "EPSV": writer.WriteLine("500 not supported"); break;
                            case "PASV":
                                passive = new TcpListener(IPAddress.Loopback, 0);
                                passive.Start();
                                var port = ((IPEndPoint)passive.LocalEndpoint).Port;
                                writer.WriteLine($"227 Entering Passive Mode (127,0,0,1,{port / 256},{port % 256})");
                                break;
                            case "NLST":
                            case "RETR":
                            case "STOR":
                                if (command == "RETR" && !Files.ContainsKey(path))
                                {
                                    writer.WriteLine("550 not found");
                                    break;
                                }
                                using (var data = passive.AcceptTcpClient())
                                using (var dataStream = data.GetStream())
                                {
                                    writer.WriteLine("150 opening data connection");
                                    if (command == "STOR")
                                    {
                                        var received = new MemoryStream();
                                        dataStream.CopyTo(received);
                                        Files[path] = received.ToArray();
                                    }
                                    else
                                    {
                                        var bytes = command == "RETR" ? Files[path] : Encoding.UTF8.GetBytes(string.Concat(
                                            Files.Keys.Where(k => k.StartsWith(path + "/")).Select(k => k.Substring(path.Length + 1) + "\r\n")));
                                        dataStream.Write(bytes, 0, bytes.Length);
                                    }
                                }
                                passive.Stop();
                                writer.WriteLine("226 transfer complete");
                                break;
                            case "QUIT": writer.WriteLine("221 bye"); return;
                            default: writer.WriteLine("200 ok"); break;
                        }
                    }
                }
            }
        }

        private class TestComponentManager : ComponentManager
        {
            public TestComponentManager(IWorkflowManager workflowManager, IPridanexSystemBoardControlManager systemBoardControlManager,
                ICalnoMexControlManager imageProcessingControlManager, IPridanexMotionControlManager motoControlManager, ISolderManager solderManager)
                : base(workflowManager, systemBoardControlManager, imageProcessingControlManager, motoControlManager, solderManager)
            {
            }
        }

        private class TestComponentManagerFactory : ComponentManagerFactory
        {
            public IComponentManager Created;

            public TestComponentManagerFactory(IUnityContainer unityContainer) : base(unityContainer)
            {
            }

            public override IComponentManager CreateComponentManager() => Created = Container.Resolve<TestComponentManager>();
        }

        /// <summary>As 026 derives it: the rework machine loaded from a definition, starting in one state.</summary>
        private class TestWorkflowManager : WorkflowManager
        {
            public TestWorkflowManager(IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexMotionControlManager motionControlManager,
                ICalnoMexControlManager calnoMexControlManager, IPridanexSettingManager settingManager, ILoadingService loadingService)
                : base(systemBoardControlManager, motionControlManager, calnoMexControlManager, settingManager, loadingService)
            {
            }

            public void Load(string definition, ReworkStateType start)
            {
                ReworkStateMachine.LoadWorkflowStatesFromResourceStream(new MemoryStream(Encoding.UTF8.GetBytes(definition)));
                ReworkStateMachine.CurrentWorkflowState = ReworkState.GetStateByType(start);
            }
        }

        private class TestTeachInManager : TeachInProcessManager
        {
            public TestTeachInManager(IPridanexSystemBoardControlManager board, IPridanexMotionControlManager motion) : base(board, motion)
            {
            }

            public CancellationToken Token => CancellationTokenSource.Token;

            public void Load(string definition, TeachInStateType start)
            {
                TeachInStateMachine.LoadWorkflowStatesFromResourceStream(new MemoryStream(Encoding.UTF8.GetBytes(definition)));
                TeachInStateMachine.CurrentWorkflowState = TeachInState.GetStateByType(start);
            }
        }

        private static readonly string FirmwareFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pridanex GmbH\\HRSoft 2\\FW\\");

        private readonly List<object> _published = new List<object>();
        private readonly List<IPridanexErrorLogEntity> _savedErrors = new List<IPridanexErrorLogEntity>();
        private readonly List<string> _errorDialogs = new List<string>();
        private readonly Fake<IPridanexErrorLogRepository> _errorLogs = new Fake<IPridanexErrorLogRepository>();
        private readonly Fake<IPridanexSystemBoardControlManager> _board = new Fake<IPridanexSystemBoardControlManager>();
        private bool _connected;
        private ForceSensorState _forceSensor = ForceSensorState.Soft;
        private Tuple<string, string> _boardVersions = Tuple.Create("1.0.0.1", "HW1");

        public HRSoftControlCommonTests()
        {
            _errorLogs.On("InsertErrorLogAsync", a => { lock (_savedErrors) _savedErrors.Add((IPridanexErrorLogEntity)a[0]); return Task.CompletedTask; })
                .On("InsertErrorLogsAsync", a => { lock (_savedErrors) _savedErrors.AddRange((IList<IPridanexErrorLogEntity>)a[0]); return Task.CompletedTask; })
                .On("TakeErrorLogsOfDevice", a => new List<IPridanexErrorLogEntity>());
            var state = new Fake<IPridanexSystemBoardState>()
                .On("get_Connected", a => _connected)
                .On("get_ForceSensorLevel", a => _forceSensor).Object;
            _board.On("get_SystemBoardState", a => state)
                .On("InitSystemControlBoardAsync", a => Task.FromResult(true))
                .On("GetBoardVersionsAsync", a => Task.FromResult(_boardVersions));
            DeleteFirmwareFolder();
        }

        public void Dispose() => DeleteFirmwareFolder();

        private static void DeleteFirmwareFolder()
        {
            if (Directory.Exists(FirmwareFolder)) Directory.Delete(FirmwareFolder, true);
        }

        private IEventAggregator Events() =>
            new Fake<IEventAggregator>().On("Publish", a => { lock (_published) _published.Add(a[0]); return null; }).Object;

        private static IPridanexDatabaseManager Database(Fake<IUnitOfWork> unitOfWork) =>
            new Fake<IPridanexDatabaseManager>().On("get_UnitOfWork", a => unitOfWork.Object).Object;

        private IUnityContainer Container()
        {
            var container = new UnityContainer();
            container.RegisterInstance(Events());
            container.RegisterInstance(new Fake<IDialogService>().On("ShowErrorDialog", a => { _errorDialogs.Add((string)a[1]); return null; }).Object);
            container.RegisterInstance<ILocalizationService>(new LocalizationService());
            container.RegisterInstance(Database(new Fake<IUnitOfWork>()
                .On("get_ErrorLogRepository", a => _errorLogs.Object)
                .On("get_RoleRepository", a => new Fake<IPridanexRoleRepository>().Object)
                .On("get_ProfileRepository", a => new Fake<IPridanexProfileRepository>().Object)
                .On("get_GeneralDataRepository", a => new Fake<IPridanexGeneralDataRepository>().Object)));
            container.RegisterInstance(new Fake<IPridanexUserManager>().Object);
            container.RegisterInstance(_board.Object);
            container.RegisterInstance(new Fake<IPridanexMotionControlManager>().On("InitMotionControlBoardAsync", a => Task.FromResult(true)).Object);
            container.RegisterInstance(new Fake<ICalnoMexControlManager>().Object);
            container.RegisterInstance(new Fake<ISolderManager>().Object);
            container.RegisterInstance(new Fake<IPridanexSettingManager>().Object);
            container.RegisterInstance(new Fake<ILoadingService>().Object);
            container.RegisterInstance(new Fake<ICloudService>().Object);
            container.RegisterInstance(new Fake<INotificationService>().Object);
            return container;
        }

        private PridanexErrorInfoManager ErrorManager() => (PridanexErrorInfoManager)Container().Resolve<PridanexErrorInfoManager>();

        private static Task Report(PridanexErrorInfoManager manager, PridanexFwErrorNumber error, bool active = true,
            PridanexErrorSourceType source = PridanexErrorSourceType.ControlBoard) =>
            manager.ReceiveNewErrorAsync(error, (int)error, active, DateTime.Now, source);

        /// <summary>
        /// An update file: ident (51 bytes, CRC16 over its first 49) and API flash block in the first sector,
        /// which the file holds scrambled (decoded byte k at offset (193 + 290k) mod 512, even offsets zero);
        /// the firmware follows at 512.
        /// </summary>
        private static byte[] UpdateFile(string version, string hardware, byte[] firmware, BoardType board = BoardType.Hr550Controller)
        {
            var plain = new byte[256];
            plain[1] = 51;
            plain[51] = 120;
            BitConverter.GetBytes((ushort)board).CopyTo(plain, 53);
            var digits = version.Split('.');
            for (var i = 0; i < 4; i++) plain[58 - i] = (byte)digits[i][0];
            plain[60] = 1;
            Encoding.ASCII.GetBytes(hardware).CopyTo(plain, 61);
            BitConverter.GetBytes(Crc16.CreateCrc16(plain, 49)).CopyTo(plain, 49);
            var file = new byte[512 + firmware.Length];
            for (var k = 0; k < 256; k++) file[(193 + 290 * k) & 511] = plain[k];
            firmware.CopyTo(file, 512);
            return file;
        }

        private static string WriteTemp(byte[] content)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>Sets one of 002's application settings (Properties.Settings) for this run.</summary>
        private static void Setting(string name, object value)
        {
            var settings = typeof(PridanexFtpService).Assembly
                .GetType("Pridanex.HRSoft.Framework.Common.HRSoftControl.Properties.Settings").GetProperty("Default").GetValue(null, null);
            settings.GetType().GetProperty("Item", new[] { typeof(string) }).SetValue(settings, value, new object[] { name });
        }

        private static string ClosedFtpAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"ftp://127.0.0.1:{port}/";
        }

        private static PridanexFtpService FtpService(string external, string internalAddress)
        {
            Setting("FtpServerExternalAddress", external);
            Setting("FtpServerInternalAddress", internalAddress);
            return new PridanexFtpService();
        }

        // ---------- module and component manager ----------

        [Fact]
        public void Module_Initialize_RegistersManagersAsSingletonsAndStartsComponents()
        {
            var container = Container();
            var factory = new TestComponentManagerFactory(container);
            container.RegisterInstance<IComponentManagerFactory>(factory);
            container.RegisterType<IWorkflowManager, TestWorkflowManager>();

            new HRSoftControlModule(container).Initialize();

            Assert.IsType<PridanexProfileManager>(container.Resolve<IPridanexProfileManager>());
            Assert.IsType<PridanexGeneralDataManager>(container.Resolve<IPridanexGeneralDataManager>());
            Assert.IsType<UpdateManager>(container.Resolve<IUpdateManager>());
            Assert.IsType<PridanexRoleManager>(container.Resolve<IPridanexRoleManager>());
            Assert.IsType<PridanexErrorInfoManager>(container.Resolve<IPridanexErrorInfoManager>());
            Assert.Same(container.Resolve<IPridanexErrorInfoManager>(), container.Resolve<IPridanexErrorInfoManager>());
            Assert.Same(container.Resolve<IPridanexProfileManager>(), container.Resolve<IPridanexProfileManager>());
            Assert.True(factory.Created.IsInitialized);
        }

        [Fact]
        public async Task ComponentManager_AUnitFailing_LeavesItUninitialized_DisposeDisposesAllUnits()
        {
            var motion = new Fake<IPridanexMotionControlManager>().On("InitMotionControlBoardAsync", a => Task.FromResult(false));
            var workflow = new Fake<IWorkflowManager>().On("InitializeWorkflowAsync", a => Task.FromResult(true));
            var camera = new Fake<ICalnoMexControlManager>();
            var solder = new Fake<ISolderManager>();
            var manager = new TestComponentManager(workflow.Object, _board.Object, camera.Object, motion.Object, solder.Object);

            Assert.False(await manager.InitializeAsync());
            Assert.False(manager.IsInitialized);

            manager.Dispose();
            foreach (var calls in new[] { motion.Calls, workflow.Calls, camera.Calls, solder.Calls, _board.Calls })
                Assert.Contains("Dispose", calls);
        }

        // ---------- workflow managers and state machines ----------

        [Fact]
        public void WorkflowManager_ChangesStateByAllowedActions_OfItsDefinition()
        {
            // states the program's definition doesn't name: the rework states are one registry per process,
            // so a state both define takes the actions of whichever definition is loaded first
            const string definition = @"<StateMachineDefinitions><StateMachine>
                <State name='CheckReworkReady'>
                  <Action name='StartReworkProcess' nextState='WaitForVisionBox'><Condition name='ProfileSelected'/></Action>
                  <Action name='CancelRework' nextState='handleReworkStatus'/>
                </State>
                <State name='WaitForVisionBox'><Action name='CancelRework' nextState='HandleReworkStatus'/></State>
                <State name='HandleReworkStatus'/>
              </StateMachine></StateMachineDefinitions>";
            var manager = new TestWorkflowManager(_board.Object, null, null, null, null);
            manager.Load(definition, ReworkStateType.CheckReworkReady);
            var changes = new List<Enum>();
            manager.CurrentWorkflowStateChanged += (s, e) => changes.Add(e.ToState.Name);

            // the condition decides; the action with a misspelt next state was dropped
            Assert.False(manager.IsActionAllowed(ReworkActionType.StartReworkProcess));
            Assert.False(manager.ChangeWorkflowState(ReworkActionType.StartReworkProcess));
            Assert.False(manager.IsActionAllowed(ReworkActionType.CancelRework));
            ReworkCondition.GetWorkflowCondition(ReworkConditionType.ProfileSelected).CheckCondition += (s, e) => e.IsTrue = true;
            Assert.True(manager.IsActionAllowed(ReworkActionType.StartReworkProcess));

            Assert.True(manager.ChangeWorkflowState(ReworkActionType.StartReworkProcess));
            Assert.Equal(ReworkStateType.WaitForVisionBox, manager.CurrentWorkflowState.Name);
            Assert.Equal(ReworkActionType.CancelRework, Assert.Single(manager.AllowedActions).Name);
            Assert.Equal(new Enum[] { ReworkStateType.WaitForVisionBox }, changes);
        }

        [Fact]
        public void TeachInManager_CancelWorkflow_GoesToCancelledStateAndCancelsItsToken()
        {
            var manager = new TestTeachInManager(_board.Object, null);
            manager.Load(@"<StateMachineDefinitions><StateMachine>
                <State name='AutoFocus'><Action name='StopTeachIn' nextState='CancledTeachIn'/></State>
                <State name='CancledTeachIn'/>
              </StateMachine></StateMachineDefinitions>", TeachInStateType.AutoFocus);

            manager.CancelWorkflow();

            Assert.Equal(TeachInStateType.CancledTeachIn, manager.CurrentWorkflowState.Name);
            Assert.True(manager.Token.IsCancellationRequested);
        }

        [Fact]
        public void DesolderAndPixelShiftMachines_FollowTheirDefinitions_NamesMustMatchExactly()
        {
            var desolder = new DesolderStateMachine();
            desolder.LoadWorkflowStatesFromResourceStream(new MemoryStream(Encoding.UTF8.GetBytes(@"<StateMachineDefinitions><StateMachine>
                <State name='Ready'><Action name='PrepareDesolderProcess' nextState='PreparingForDesolder'/><Action name='stop' nextState='StoppingDesolder'/></State>
                <State name='PreparingForDesolder'/>
              </StateMachine></StateMachineDefinitions>")));
            desolder.CurrentWorkflowState = DesolderState.GetStateByType(DesolderStateType.Ready);
            Assert.False(desolder.ConfirmWorkflowAction(DesolderActionType.Stop));
            Assert.True(desolder.ConfirmWorkflowAction(DesolderActionType.PrepareDesolderProcess));
            Assert.Equal(DesolderStateType.PreparingForDesolder, desolder.CurrentWorkflowState.Name);

            var pixelShift = new PixelShiftStateMachine();
            pixelShift.LoadWorkflowStatesFromResourceStream(new MemoryStream(Encoding.UTF8.GetBytes(@"<StateMachineDefinitions><StateMachine>
                <State name='AlignTemplateState'><Action name='CancelPixelShift' nextState='PixelShiftCancelledState'/></State>
                <State name='PixelShiftCancelledState'/>
              </StateMachine></StateMachineDefinitions>")));
            Assert.Equal(2, pixelShift.WorkflowStates.Count);
            pixelShift.CurrentWorkflowState = PixelShiftState.GetStateByType(PixelShiftStateType.AlignTemplateState);
            Assert.True(pixelShift.ConfirmWorkflowAction(PixelShiftActionType.CancelPixelShift));
            Assert.Equal(PixelShiftStateType.PixelShiftCancelledState, pixelShift.CurrentWorkflowState.Name);
        }

        // ---------- error info manager ----------

        [Fact]
        public async Task ErrorInfoManager_ActiveThenInactiveReport_ShowsSavesAndClearsTheError()
        {
            var manager = ErrorManager();

            await Report(manager, PridanexFwErrorNumber.ControlBoardOverTemperatureMessage);
            await Report(manager, PridanexFwErrorNumber.ControlBoardOverTemperatureMessage);

            var shown = Assert.Single(manager.ErrorsToShow);
            Assert.Equal(PridanexErrorSeverity.Error, shown.ErrorSeverity);
            Assert.Equal("ControlBoardOverTemperatureMessageMessage", shown.ErrorMessage);
            Assert.Equal(HashHelper.HashGuid(Guid.Empty + ((int)PridanexFwErrorNumber.ControlBoardOverTemperatureMessage).ToString()), shown.ID);
            Assert.Equal(PridanexErrorSeverity.Error, manager.MaxSeverity);
            Assert.Equal(1, manager.Count);
            Assert.Single(_savedErrors);
            Assert.Single(_published.OfType<FwErrorOccuredEvent>());

            await Report(manager, PridanexFwErrorNumber.ControlBoardOverTemperatureMessage, active: false);

            Assert.False(Assert.Single(manager.ErrorsToShow).IsActive);
            Assert.NotNull(shown.ErrorDisappearedTime);
            Assert.Equal(PridanexErrorSeverity.Information, manager.MaxSeverity);
            Assert.Equal(2, _savedErrors.Count);
            Assert.Single(_published.OfType<FwErrorDisappearEvent>());
        }

        [Fact]
        public async Task ErrorInfoManager_IgnoresReportsThatAreNoErrors()
        {
            var manager = ErrorManager();
            _forceSensor = ForceSensorState.Hard;

            await Report(manager, PridanexFwErrorNumber.CommunicationToPowerBoardLost);
            await Report(manager, PridanexFwErrorNumber.BoardInterLockCounterTooHigh);
            await Report(manager, PridanexFwErrorNumber.CommunicationToPowerBoardLost, source: PridanexErrorSourceType.PowerBoard);
            _forceSensor = ForceSensorState.Inactive;
            await Report(manager, PridanexFwErrorNumber.AutoWaitHeatersNotReadyError);
            await Report(manager, PridanexFwErrorNumber.BoardInterLockCounterTooHigh);

            Assert.Equal(new[] { PridanexFwErrorNumber.BoardInterLockCounterTooHigh, PridanexFwErrorNumber.CommunicationToPowerBoardLost },
                manager.ErrorsToShow.Select(e => e.Error).OrderBy(e => e).ToArray());
            Assert.Equal(PridanexErrorSeverity.SpecialError, manager.ErrorsToShow.Single(e => e.Error == PridanexFwErrorNumber.BoardInterLockCounterTooHigh).ErrorSeverity);
        }

        [Fact]
        public async Task ErrorInfoManager_InsideWorkflow_DeviceHotErrorsAreUncertain_AndErrorsCancelTheRework()
        {
            var manager = ErrorManager();
            manager.HandleEvent(new TraceApplicationStatusChangedEvent(TraceApplicationStatus.InsideWorkflow));

            await Report(manager, PridanexFwErrorNumber.SafetySoftWareMessage);
            Assert.Equal(PridanexErrorSeverity.Uncertain, manager.MaxSeverity);
            Assert.Empty(_published.OfType<CancelReworkWorkflowEvent>());

            await Report(manager, PridanexFwErrorNumber.OverVoltageMessage);
            Assert.Single(_published.OfType<CancelReworkWorkflowEvent>());
            Assert.Equal(PridanexWorkFlowStepNotificationType.Error, _published.OfType<WorkflowProcessInformationEvent>().Single().NotificationType);

            manager.HandleEvent(new TraceApplicationStatusChangedEvent(TraceApplicationStatus.OutsideWorkflow));
            Assert.Equal(PridanexErrorSeverity.Error, manager.ErrorsToShow.Single(e => e.Error == PridanexFwErrorNumber.SafetySoftWareMessage).ErrorSeverity);
            Assert.Empty(_errorDialogs);
        }

        [Fact]
        public async Task ErrorInfoManager_FatalErrorOutsideWorkflow_ShowsDialog_ErrorAtWorkflowStart_DisablesIt()
        {
            var manager = ErrorManager();
            await Report(manager, PridanexFwErrorNumber.FirmWareResetError);
            Assert.Equal(PridanexErrorSeverity.FatalError, manager.MaxSeverity);
            Assert.Equal("FatalErrorMessageKeyFirmWareResetErrorMessage", Assert.Single(_errorDialogs));

            var starting = ErrorManager();
            starting.HandleEvent(new TraceApplicationStatusChangedEvent(TraceApplicationStatus.StartWorkflow));
            await Report(starting, PridanexFwErrorNumber.UnderVoltageMessage);
            Assert.True(_published.OfType<DisableWorkflowStartEvent>().Single().DisableWorkflowStart);
            Assert.Single(_errorDialogs);
        }

        [Fact]
        public async Task ErrorInfoManager_SensorErrors_RatedByTheControllingSensor()
        {
            var manager = ErrorManager();
            manager.HandleEvent(new TraceApplicationStatusChangedEvent(TraceApplicationStatus.StartWorkflow, PridanexSensorType.Output));

            await Report(manager, PridanexFwErrorNumber.OutputSensorErrorSuddenChange);
            await Report(manager, PridanexFwErrorNumber.TcBoardSensorErrorSuddenChange);
            Assert.Equal(PridanexErrorSeverity.Error, manager.ErrorsToShow.Single(e => e.Error == PridanexFwErrorNumber.OutputSensorErrorSuddenChange).ErrorSeverity);
            Assert.Equal(PridanexErrorSeverity.Warning, manager.ErrorsToShow.Single(e => e.Error == PridanexFwErrorNumber.TcBoardSensorErrorSuddenChange).ErrorSeverity);
            Assert.Equal(1, manager.Count); // warnings are not counted

            manager.HandleEvent(new TraceApplicationStatusChangedEvent(TraceApplicationStatus.StartWorkflow, PridanexSensorType.TcBoardSensor));
            Assert.Equal(PridanexErrorSeverity.Warning, manager.ErrorsToShow.Single(e => e.Error == PridanexFwErrorNumber.OutputSensorErrorSuddenChange).ErrorSeverity);
            Assert.Equal(PridanexErrorSeverity.Error, manager.ErrorsToShow.Single(e => e.Error == PridanexFwErrorNumber.TcBoardSensorErrorSuddenChange).ErrorSeverity);
        }

        [Fact]
        public async Task ErrorInfoManager_GradientError_ShownInactive_CounterValueOneRaisesItsDialogEvent()
        {
            var manager = ErrorManager();
            await Report(manager, PridanexFwErrorNumber.GradientError);

            var shown = Assert.Single(manager.ErrorsToShow);
            Assert.False(shown.IsActive);
            Assert.Equal(PridanexErrorSeverity.SpecialError, shown.ErrorSeverity);
            Assert.Equal(PridanexErrorSeverity.Information, manager.MaxSeverity);

            manager.ReceiveNewGradientErrorCounterValue(2);
            Assert.Empty(_published.OfType<GradientErrorInfoOccuredEvent>());
            manager.ReceiveNewGradientErrorCounterValue(1);
            Assert.Single(_published.OfType<GradientErrorInfoOccuredEvent>());
        }

        [Fact]
        public async Task ErrorInfoManager_ConfirmErrorEvent_ConfirmsOnlyClearedErrors()
        {
            var manager = ErrorManager();
            await Report(manager, PridanexFwErrorNumber.OverVoltageMessage);
            await Report(manager, PridanexFwErrorNumber.UnderVoltageMessage);
            await Report(manager, PridanexFwErrorNumber.UnderVoltageMessage, active: false);
            Assert.Equal(2, manager.Count);

            manager.HandleEvent(new ConfirmErrorEvent());

            Assert.True(manager.ErrorsToShow.Single(e => e.Error == PridanexFwErrorNumber.UnderVoltageMessage).IsConfirmed);
            Assert.False(manager.ErrorsToShow.Single(e => e.Error == PridanexFwErrorNumber.OverVoltageMessage).IsConfirmed);
            Assert.Equal(1, manager.Count);
        }

        [Fact]
        public async Task ErrorInfoManager_StoredActiveErrors_ClosedByTheBoardsInitialStatus()
        {
            var stored = new PridanexErrorLogEntity { Error = PridanexFwErrorNumber.TeAOpen, ErrorSource = PridanexErrorSourceType.ControlBoard, IsActive = true };
            Guid askedDevice = Guid.Empty;
            _errorLogs.On("GetAllActiveErrorsOfDevice", a => { askedDevice = (Guid)a[0]; return new List<IPridanexErrorLogEntity> { stored }; });
            var manager = ErrorManager();

            manager.SetDeviceSerialNumber("SN-550-1");
            await manager.GetDeviceErrorsInitStatusAsync(Enumerable.Repeat(true, 100).ToList(), HR550BoardTypes.ControlBoard);
            Assert.True(stored.IsActive); // fewer than 128 flags: ignored
            await manager.GetDeviceErrorsInitStatusAsync(Enumerable.Repeat(false, 128).ToList(), HR550BoardTypes.ControlBoard);

            Assert.Equal(HashHelper.HashGuid("SN-550-1"), askedDevice);
            Assert.False(stored.IsActive);
            Assert.True(stored.IsConfirmed);
            Assert.Contains(stored, _savedErrors);
        }

        [Fact]
        public async Task ErrorInfoManager_HistoryReports_ShownAfter64_MergedWithTheInitialStatus()
        {
            var manager = ErrorManager();
            var status = Enumerable.Repeat(false, 128).ToList();
            status[(int)PridanexFwErrorNumber.TeAOpen] = true;        // active, no history: new entry
            status[(int)PridanexFwErrorNumber.TeALimit] = true;       // active with history: kept active
            await manager.GetDeviceErrorsInitStatusAsync(status, HR550BoardTypes.ControlBoard);

            await manager.SetHistoryErrorAsync(PridanexFwErrorNumber.TeALimit, 1, true, HR550BoardTypes.ControlBoard);
            await manager.SetHistoryErrorAsync(PridanexFwErrorNumber.TeAReversed, 2, true, HR550BoardTypes.ControlBoard); // inactive now: closed
            for (var i = 0; i < 61; i++)
                await manager.SetHistoryErrorAsync(PridanexFwErrorNumber.TeBOpen, 3, false, HR550BoardTypes.ControlBoard);
            Assert.Empty(manager.ErrorsToShow);

            await manager.SetHistoryErrorAsync(PridanexFwErrorNumber.TeBOpen, 3, false, HR550BoardTypes.ControlBoard);

            var shown = manager.ErrorsToShow.ToDictionary(e => e.Error);
            Assert.Equal(3, shown.Count);
            Assert.True(shown[PridanexFwErrorNumber.TeAOpen].IsActive);
            Assert.True(shown[PridanexFwErrorNumber.TeALimit].IsActive);
            Assert.False(shown[PridanexFwErrorNumber.TeAReversed].IsActive);
            Assert.True(shown[PridanexFwErrorNumber.TeAReversed].IsConfirmed);
            Assert.Single(_published.OfType<UpdateErrorListEvent>());
            Assert.Equal(3, _savedErrors.Count);
        }

        // ---------- update manager, firmware files and FTP ----------

        [Fact]
        public async Task UpdateManager_OnStart_DownloadsNewerFirmwareFromFtp_AndPostsTheUpdateNotification()
        {
            using (var peer = new FtpPeer())
            {
                peer.Files["/HRSoft 2/Firmware/ControlBoard/cb.bin"] = UpdateFile("1.0.0.2", "HW1", new byte[32]);
                var posted = new TaskCompletionSource<INotification>();
                var notifications = new Fake<INotificationService>().On("PostNotification", a => { posted.TrySetResult((INotification)a[0]); return null; });
                _connected = true;

                new UpdateManager(_board.Object, FtpService(peer.Address, ClosedFtpAddress()), notifications.Object, new LocalizationService(),
                    new Fake<IDialogService>().Object, new Fake<ILoadingService>().Object);

                Assert.True(posted.Task.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal("FirmwareUpdateNotification", posted.Task.Result.Key);
                Assert.True(File.Exists(Path.Combine(FirmwareFolder, "SystemboardControl", "cb.bin")));
            }
        }

        [Fact]
        public async Task UpdateManager_CheckForUpdate_OnlyForNewerCompatibleFirmware()
        {
            _connected = true;
            Directory.CreateDirectory(Path.Combine(FirmwareFolder, "SystemboardControl"));
            File.WriteAllBytes(Path.Combine(FirmwareFolder, "SystemboardControl", "cb.bin"), UpdateFile("1.0.0.2", "HW1", new byte[32]));
            var manager = new UpdateManager(_board.Object, new Fake<ICloudService>().Object, new Fake<INotificationService>().Object,
                new LocalizationService(), new Fake<IDialogService>().Object, new Fake<ILoadingService>().Object);

            Assert.True(await manager.CheckForUpdateAsync());
            _boardVersions = Tuple.Create("1.0.0.2", "HW1");
            Assert.False(await manager.CheckForUpdateAsync());
            _boardVersions = Tuple.Create("1.0.0.1", "HW2");
            Assert.False(await manager.CheckForUpdateAsync());
        }

        [Fact]
        public async Task FirmwareFile_LoadsIdentAndVersions_RejectsShortOrCorruptFiles()
        {
            var update = new PridanexReworkFirmwareUpdate();
            Assert.True(await update.LoadUpdate(WriteTemp(UpdateFile("2.1.0.3", "HW7", new byte[16], BoardType.Hr550Powerboard))));
            Assert.Equal(BoardType.Hr550Powerboard, update.TargetBoard);
            Assert.Equal(new Version(2, 1, 0, 3), update.FirmwareVersion);
            Assert.Equal(new[] { "HW7" }, update.CompatibleHardware);

            Assert.False(await new PridanexReworkFirmwareUpdate().LoadUpdate(WriteTemp(new byte[100])));
            var corrupt = UpdateFile("2.1.0.3", "HW7", new byte[16]);
            corrupt[(193 + 290 * 10) & 511] ^= 0xFF;
            Assert.False(await new PridanexReworkFirmwareUpdate().LoadUpdate(WriteTemp(corrupt)));

            var manager = new UpdateManager(_board.Object, new Fake<ICloudService>().Object, new Fake<INotificationService>().Object,
                new LocalizationService(), new Fake<IDialogService>().Object, new Fake<ILoadingService>().Object);
            Assert.False(await manager.FirmwareUpdateHr550BoardAsync(HR550BoardTypes.ControlBoard, WriteTemp(corrupt), null));
            Assert.DoesNotContain("SetDeviceModeAsync", _board.Calls);
        }

        [Fact]
        public async Task UpdateManager_FirmwareUpdate_BootloaderThenSegmentsThenResetAndReinit()
        {
            var firmware = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            var written = new List<byte>();
            var inProgress = new List<bool>();
            _board.On("GetDeviceModeAsync", a => Task.FromResult((byte)0))
                .On("set_UpdateInProgress", a => { inProgress.Add((bool)a[0]); return null; })
                .On("WriteFirmwareAsync", a =>
                {
                    written.AddRange((byte[])a[2]);
                    var next = (ushort)((ushort)a[1] + 1);
                    return Task.FromResult(512 + next * 16 >= 512 + firmware.Length ? (ushort)0xFFFF : next);
                });
            var manager = new UpdateManager(_board.Object, new Fake<ICloudService>().Object, new Fake<INotificationService>().Object,
                new LocalizationService(), new Fake<IDialogService>().Object, new Fake<ILoadingService>().Object);
            var progress = new Collect<IPridanexProgressIndicator>();

            Assert.True(await manager.FirmwareUpdateHr550BoardAsync(HR550BoardTypes.PowerBoard, WriteTemp(UpdateFile("1.0.0.2", "HW1", firmware)), progress));

            Assert.Equal(firmware, written);
            Assert.Equal(100, progress.Items.Last().Percentage);
            Assert.Equal(new[] { true, false }, inProgress);
            var calls = _board.Calls.Where(c => c == "SetDeviceModeAsync" || c == "ResetDeviceAsync" || c == "WriteFirmwareAsync" || c == "InitSystemControlBoardAsync").Distinct();
            Assert.Equal(new[] { "SetDeviceModeAsync", "ResetDeviceAsync", "WriteFirmwareAsync", "InitSystemControlBoardAsync" }, calls);
        }

        [Fact]
        public async Task FtpService_UploadsToTheReachableServer_FallingBackToTheInternalOne()
        {
            using (var peer = new FtpPeer())
            {
                var service = FtpService(ClosedFtpAddress(), peer.Address);
                var progress = new Collect<IPridanexProgressIndicator>();

                Assert.True(await service.CheckServerConnectionAsync());
                Assert.True(await service.UploadAsync(new MemoryStream(new byte[] { 1, 2, 3 }), new Uri("reports/report.zip", UriKind.Relative), progress));

                Assert.Equal(new byte[] { 1, 2, 3 }, peer.Files["/reports/report.zip"]);
                Assert.Equal(100, progress.Items.Last().Percentage);
            }

            var unreachable = FtpService(ClosedFtpAddress(), ClosedFtpAddress());
            Assert.False(await unreachable.CheckServerConnectionAsync());
            Assert.False(await unreachable.UploadAsync(new MemoryStream(new byte[] { 1 }), new Uri("x.zip", UriKind.Relative)));
        }

        // ---------- database-backed managers ----------

        [Fact]
        public async Task RoleManager_HasPermission_ThroughTheActiveUsersRoles()
        {
            var role = new PridanexRoleEntity { RoleName = "Admin", Permissions = new List<IPridanexPermissionEntity> { new PridanexPermissionEntity { PermissionName = "ManageProfiles" } } };
            var user = new Fake<IPridanexUserEntity>().On("get_Roles", a => new List<Guid> { role.ID }).Object;
            IPridanexUserEntity active = null;
            var users = new Fake<IPridanexUserManager>().On("get_ActiveUser", a => active);
            var roles = new Fake<IPridanexRoleRepository>().On("GetRoleAsync", a => Task.FromResult<IPridanexRoleEntity>(role));
            var manager = new PridanexRoleManager(Database(new Fake<IUnitOfWork>().On("get_RoleRepository", a => roles.Object)), users.Object, Events());

            Assert.False(manager.HasPermission("ManageProfiles"));
            active = user;
            Assert.True(manager.HasPermission("ManageProfiles"));
            Assert.False(manager.HasPermission("ManageUsers"));
            await manager.SaveAsync(role);
            Assert.Contains("InsertRoleAsync", roles.Calls);
            Assert.Contains("SaveAsync", roles.Calls);
        }

        [Fact]
        public void GeneralDataManager_SavesAndDeletesThroughTheRepository_SkipsEmptyIds()
        {
            var repository = new Fake<IPridanexGeneralDataRepository>();
            var manager = new PridanexGeneralDataManager(Database(new Fake<IUnitOfWork>().On("get_GeneralDataRepository", a => repository.Object)));

            Assert.Null(manager.GetGeneralData(Guid.Empty));
            manager.DeleteGeneralData(Guid.Empty);
            manager.Save(null);
            Assert.Empty(repository.Calls);

            manager.Save(manager.CreateGeneralData());
            manager.DeleteGeneralData(Guid.NewGuid());
            Assert.Equal(new[] { "Insert", "Save", "Remove", "Save" }, repository.Calls);
        }

        [Fact]
        public async Task UpdateManager_FirmwareUpdate_FailsWhenTheBoardNeverEntersBootloaderMode()
        {
            _board.On("GetDeviceModeAsync", a => Task.FromResult((byte)1));
            var manager = new UpdateManager(_board.Object, new Fake<ICloudService>().Object, new Fake<INotificationService>().Object,
                new LocalizationService(), new Fake<IDialogService>().Object, new Fake<ILoadingService>().Object);

            var update = manager.FirmwareUpdateHr550BoardAsync(HR550BoardTypes.PowerBoard, WriteTemp(UpdateFile("1.0.0.2", "HW1", new byte[32])), null);

            Assert.Same(update, await Task.WhenAny(update, Task.Delay(TimeSpan.FromSeconds(40))));
            Assert.False(await update);
            lock (_board.Calls) Assert.DoesNotContain("WriteFirmwareAsync", _board.Calls);
        }
    }
}
