/*
 * Starts the program's Bootstrapper once for this test class, against a database server running in
 * a separate AppDomain, and then checks what the container and the module catalogue hold. The
 * fixture first picks loopback ports for the device settings and starts the database domain. It
 * then runs StartWithoutWpf, whose ConfigureContainer overrides registrations after the base class
 * has made them, and whose InitializeModules resolves every catalogued module but initialises only
 * those outside ScreenModules. Both tests share that one started container: the first checks
 * registrations and single instances, and the second saves a user and logs in through the real
 * user manager while watching the event aggregator. Dispose tears down the container first, then
 * stops and unloads the database domain, then deletes its folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils.Conversion.BufferToString;
using Pridanex.HRSoft.Framework.Modules.Administration.UI;
using Pridanex.HRSoft.Framework.Modules.Archive.BL;
using Pridanex.HRSoft.Framework.Modules.Archive.UI;
using Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI;
using Pridanex.HRSoft.Framework.Modules.Rework;
using Pridanex.HRSoft.Framework.Modules.UserManagement.BL;
using Pridanex.HRSoft.Framework.Modules.UserManagement.UI;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService;
using Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Pridanex.HRSoft.HR550.HRSoftControl;
using Pridanex.HRSoft.HR550.Modules.Administration;
using Pridanex.HRSoft.HRSoft2;
using SqlServerStandIn;
using Xunit;
using HRSoft2Setting = Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2.HRSoft2;

namespace HRSoft2.Tests
{
    /// <summary>
    /// Part 046, HRSoft2's start: the Bootstrapper run once with its module catalogue over the SQL Server stand-in (own
    /// AppDomain, as for part 048). Mono has no WPF, so no shell is built (ShellViewModel's temperature display holds a
    /// WPF Color), the services whose classes hold WPF types (dialog, module navigation, notification, loading and
    /// resource services, and PridanexSettingManager with its WPF Colors) are replaced by plain doubles after the
    /// Bootstrapper's registrations, and the screens' modules (038's UserManagementModule and the rest) are built but not initialised (their Initialize reads
    /// WPF's Application.Current). Where PresentationCore cannot be loaded an empty BitmapSource is made at run time, as
    /// in DataAccessLayerTests. The HR550 module starts the components: its settings point the system board and the
    /// motion controller at 127.0.0.1 ports where nothing answers.
    /// </summary>
    public sealed class HRSoft2StartFixture : IDisposable
    {
        /// <summary>
        /// The database side runs inside this domain: the folder is passed in and the port is read
        /// back through SetData and GetData, and DoCallBack runs the static Start and Stop
        /// callbacks there.
        /// </summary>
        public readonly AppDomain SqlDomain;
        /// <summary>
        /// A new GUID per fixture keeps this run's database files apart from any other run; Dispose
        /// deletes the folder recursively.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "hrsoft2-start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The constructor has already run it, so the tests only read its Container and Modules.
        /// </summary>
        public readonly StartWithoutWpf Start;

        public HRSoft2StartFixture()
        {
            // Runs before the domain and the Bootstrapper start, so whatever it sets up is in
            // place when module types are loaded and resolved.
            ScreenStandIns.EnsureWpf();
            SqlDomain = AppDomain.CreateDomain("SqlServerStandIn", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            SqlDomain.SetData("folder", Folder);
            // After this call the database domain holds the "port" value that is read when the
            // connection string is built.
            SqlDomain.DoCallBack(DataAccessLayerSqlServer.Start);

            // Binding to port 0 lets the OS choose a free port, and stopping the listener at once
            // leaves nothing listening there. Connections to the system board are then refused
            // rather than reaching another program.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var boardPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            int motionPort, localPort;
            // Both UDP sockets are open at the same time, so they get two different ports. They
            // are closed at the end of the using, so the motion controller can bind those ports.
            using (var motion = new UdpClient(0))
            using (var local = new UdpClient(0))
            {
                motionPort = ((IPEndPoint)motion.Client.LocalEndPoint).Port;
                localPort = ((IPEndPoint)local.Client.LocalEndPoint).Port;
            }
            // The HR550 assembly's Settings.Default is reached by reflection and written through
            // the ApplicationSettingsBase indexer, in memory only. This must happen before Run,
            // because the HR550 module starts the components with these values.
            var deviceSettings = (ApplicationSettingsBase)typeof(HRSoftControl550Module).Assembly
                .GetType("Pridanex.HRSoft.HR550.HRSoftControl.Properties.Settings").GetProperty("Default").GetValue(null, null);
            deviceSettings["SystemBoardAddress"] = "127.0.0.1";
            deviceSettings["SystemBoardPort"] = boardPort;
            deviceSettings["MotionControlAddress"] = "127.0.0.1";
            deviceSettings["MotionControlPort"] = motionPort;
            deviceSettings["MotionControlLocalPort"] = localPort;

            // WPF registers the pack: scheme of the resource URIs the HR550 module hands its resource service
            if (!UriParser.IsKnownScheme("pack")) UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            // The "host,port" server form is how SQL Server clients address a TCP port.
            Start = new StartWithoutWpf("127.0.0.1," + SqlDomain.GetData("port"));
            // Run is the Bootstrapper's own start sequence, which calls the overrides below; an
            // exception there fails every test in the class.
            Start.Run();
        }

        public void Dispose()
        {
            // The container is disposed first, so managers that hold sockets or database
            // connections close while the database domain is still running.
            Start.Container.Dispose();
            // Stop runs inside the domain before it is unloaded; the folder is deleted only
            // afterwards, once nothing there holds its files.
            SqlDomain.DoCallBack(DataAccessLayerSqlServer.Stop);
            AppDomain.Unload(SqlDomain);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>The program's Bootstrapper without its WPF parts (see the fixture).</summary>
    public sealed class StartWithoutWpf : Bootstrapper
    {
        /// <summary>
        /// Filled in catalogue order, including the screen modules that were created but not
        /// initialised; the first test compares this exact sequence.
        /// </summary>
        public readonly List<IModule> Modules = new List<IModule>();
        /// <summary>
        /// This in-memory store takes the place of the program's setting manager, and the
        /// constructor fills it before the container exists.
        /// </summary>
        private readonly Settings _settings = new Settings();

        /// <summary>
        /// The modules find these two entries through GetSetting: the HR550 device type with a
        /// connection to the given server, and a VisionBox tree whose parts are all default
        /// objects.
        /// </summary>
        public StartWithoutWpf(string databaseServer)
        {
            _settings.Values["HRSoft2"] = new HRSoft2Setting
            {
                Common = new HRSoft2CommonValues
                {
                    DeviceType = "HR550",
                    DatabaseConnection = new DatabaseConnection { DatabaseServerInstance = databaseServer, Database = "HRSoft2", Username = "sa", Password = "x" }
                }
            };
            _settings.Values["VisionBox"] = new VisionBox
            {
                Common = new VisionBoxCommonValues { Flip = new Flip() },
                Comparator = new Comparator { Common = new ComparatorCommonValues(), Tele = new TeleExposure(), WideAngle = new WideAngleExposure() }
            };
        }

        protected override void ConfigureContainer()
        {
            // The base registrations come first; registering an instance for the same interface
            // afterwards replaces them in Unity, so these doubles win.
            base.ConfigureContainer();
            Container.RegisterInstance<IPridanexSettingManager>(_settings);
            Container.RegisterInstance(Fake<IDialogService>());
            Container.RegisterInstance(Fake<IModuleNavigationService>());
            Container.RegisterInstance(Fake<INotificationService>());
            Container.RegisterInstance(Fake<ILoadingService>());
            Container.RegisterInstance(Fake<IResourceService>());
        }

        /// <summary>
        /// With no shell, ShellViewModel and its WPF Color are never built.
        /// </summary>
        protected override DependencyObject CreateShell() => null;

        protected override void InitializeModules()
        {
            // Each module type name is loaded with throwOnError set to true, so an unloadable
            // module fails the start at once; resolving it through the container supplies its
            // constructor dependencies.
            foreach (var moduleInfo in ModuleCatalog.Modules)
            {
                var module = (IModule)Container.Resolve(Type.GetType(moduleInfo.ModuleType, true));
                Modules.Add(module);
                // Screen modules are still resolved and listed, which shows their dependencies
                // resolve, but their Initialize is skipped.
                if (!ScreenModules.Contains(module.GetType())) module.Initialize();
            }
        }

        /// <summary>The screens' modules: their Initialize builds views (WPF); their own tests show them.</summary>
        public static readonly Type[] ScreenModules =
        {
            typeof(UserManagementModule), typeof(ReworkModule), typeof(ProfileManagementModule), typeof(AdministrationHr550Module), typeof(AdministrationModule), typeof(ArchiveModule)
        };

        /// <summary>
        /// The transparent proxy implements T at run time, which works for interfaces: every call
        /// on it goes to FakeProxy.Invoke.
        /// </summary>
        private static T Fake<T>() => (T)new FakeProxy(typeof(T)).GetTransparentProxy();

        /// <summary>Interface double: every call does nothing and answers its type's default (a finished task).</summary>
        private sealed class FakeProxy : RealProxy
        {
            public FakeProxy(Type type) : base(type) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                // A Task return gets a completed task, so awaiting callers go on. Other value
                // types get their default through Activator (false for bool, 0 for int). void and
                // other reference types get null.
                var value = type == typeof(Task) ? Task.CompletedTask : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                // No out arguments are returned; passing the call back lets the runtime match the
                // reply to the method.
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// GetSetting answers null for unknown keys. SaveSetting overwrites the key, ignores
        /// saveInDb and always reports success.
        /// </summary>
        private class Settings : IPridanexSettingManager
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public void DeleteSetting(string key) => Values.Remove(key);

            public object GetSetting(string key) => Values.TryGetValue(key, out var value) ? value : null;

            public bool SaveSetting(string key, object settings, bool saveInDb = true)
            {
                Values[key] = settings;
                return true;
            }
        }
    }

    /// <summary>
    /// xUnit builds the fixture once for this class, so both tests share one program and one
    /// database; the user added by the login test stays for the rest of the run.
    /// </summary>
    public class HRSoft2StartTests : IClassFixture<HRSoft2StartFixture>
    {
        private readonly IUnityContainer _container;
        private readonly List<IModule> _modules;

        public HRSoft2StartTests(HRSoft2StartFixture fixture)
        {
            _container = fixture.Start.Container;
            _modules = fixture.Start.Modules;
        }

        /// <summary>
        /// A BlockingCollection lets the test wait, with a timeout, for an event that may be raised
        /// on another thread.
        /// </summary>
        private class Recorder : IEventHandler<PridanexActiveUserChangedEvent>
        {
            public readonly BlockingCollection<PridanexActiveUserChangedEvent> Events = new BlockingCollection<PridanexActiveUserChangedEvent>();
            public void HandleEvent(PridanexActiveUserChangedEvent @event) => Events.Add(@event);
        }

        [Fact]
        public void Start_InitialisesTheCatalogue_SoThatTheInjectedServicesAndManagersResolve()
        {
            // The four modules that are initialised come first, followed by ScreenModules in their
            // declared order, so the catalogue must list the modules in exactly this sequence.
            Assert.Equal(new[] { typeof(DataAccessLayerModule), typeof(UserManagementBusinessLogicModule), typeof(HRSoftControl550Module), typeof(ArchiveBusinessLogicModule) }.Concat(StartWithoutWpf.ScreenModules),
                _modules.Select(m => m.GetType()));

            // the Bootstrapper's own single instances
            Assert.IsType<EventAggregator>(_container.Resolve<IEventAggregator>());
            // Getting the same object from two resolves shows a single-instance registration
            // rather than a plain type mapping; the loop over managers below checks this for each
            // of them.
            Assert.Same(_container.Resolve<IEventAggregator>(), _container.Resolve<IEventAggregator>());
            Assert.IsType<ZipService>(_container.Resolve<IZipService>());
            Assert.IsType<PridanexFtpService>(_container.Resolve<ICloudService>());
            Assert.IsType<ToolbarService>(_container.Resolve<IToolbarService>());
            // the HR550 module registered its texts with the Bootstrapper's localization service
            Assert.IsType<LocalizationService>(_container.Resolve<ILocalizationService>());
            // The key is found only if the HR550 module's Initialize added its texts to this same
            // container-held localization service.
            Assert.Equal("Control board", _container.Resolve<ILocalizationService>().GetStringByKey("ControlBoardKey"));

            // the modules' managers, and the device states the started component manager registered
            var managers = new[]
            {
                typeof(IPridanexDatabaseManager), typeof(IPridanexUserManager), typeof(IPridanexArchiveManager), typeof(IPridanexProfileManager),
                typeof(IPridanexGeneralDataManager), typeof(IPridanexRoleManager), typeof(IPridanexErrorInfoManager), typeof(IUpdateManager),
                typeof(IPridanexSystemBoardControlManager), typeof(IPridanexMotionControlManager), typeof(ICalnoMexControlManager),
                typeof(ISolderManager), typeof(IWorkflowManager), typeof(IPridanexSystemBoardState), typeof(IPridanexMotionControlState), typeof(ICalnoMexState)
            };
            // The device state types are in this list as well, so they too must have been
            // registered as single instances while the components started.
            foreach (var manager in managers)
                Assert.Same(_container.Resolve(manager), _container.Resolve(manager));
            // The HR550 module's own factory type shows that its registration replaced any more
            // general one.
            Assert.IsType<ComponentManagerFactoryHr550>(_container.Resolve<IComponentManagerFactory>());

            // view models the modules show, built with what they inject
            Assert.NotNull(_container.Resolve<BaseSystemStatusViewModel>());
            // The view model's type is found by name in the user management assembly; resolving it
            // builds it with every dependency its constructor asks for.
            Assert.NotNull(_container.Resolve(typeof(UserManagementModule).Assembly.GetType("Pridanex.HRSoft.Framework.Modules.UserManagement.UI.ViewModel.UserViewModel")));
        }

        [Fact]
        public async Task Login_ThroughTheUserManager_RaisesTheActiveUserChangedEventOnTheProgramsEventAggregator()
        {
            var users = _container.Resolve<IPridanexUserManager>();
            var user = users.CreateUser();
            user.UserName = "anna";
            user.FirstName = "Anna";
            user.LastName = "Muster";
            // The stored password is the SHA-512 hash of "pw", turned into a string by the
            // program's Converter; LoginUserAsync is given the plain "pw" and must produce the
            // same string to accept it.
            user.Password = Converter.ByteArrayToString(new SHA512CryptoServiceProvider().ComputeHash(Converter.StringToByteArray("pw")));
            // The DefaultUser role must already exist in the database; its ID is attached before
            // the save.
            user.InsertRole((await _container.Resolve<IPridanexRoleManager>().GetRoleAsync("DefaultUser")).ID);
            Assert.True(await users.SaveAsync(user));
            var recorder = new Recorder();
            // Subscribing only after the save means the recorder sees only what the login raises.
            _container.Resolve<IEventAggregator>().Subscribe(recorder);

            Assert.True(await users.LoginUserAsync("anna", "pw"));

            // Waits up to 5000 ms for the event, since it may arrive asynchronously; a timeout
            // fails with "no event".
            Assert.True(recorder.Events.TryTake(out var changed, 5000), "no event");
            Assert.Equal(user.ID, changed.ActiveUser.ID);
            Assert.Equal("anna", users.GetLastLoggedInUserName());
        }
    }
}
