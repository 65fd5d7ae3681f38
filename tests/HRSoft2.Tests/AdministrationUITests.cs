/*
 * Tests the administration option view models with hand-written fakes for localization, events and
 * settings, and with proxy fakes for the board, motion and dialog managers. The device options and
 * administration view models are built without constructors and filled by reflection through Set,
 * so each test starts from a known page state without WPF. Connected sets the board and motion
 * state that the page's commands read in CanExecute. The fakes record calls, saves and published
 * events, which the assertions then compare as text or values. EntryPoints carries a module's
 * entry point into a Prism region, so the administration module can be shown end to end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Administration.UI;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.Model;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Xunit;
using HRSoft2Setting = Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2.HRSoft2;
using HRSoft2CommonValues = Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2.HRSoft2CommonValues;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The administration options (part 051). The option pages' constructors read
    /// `Application.Current`, null outside a WPF program (and in WpfStandIn, below), so the device
    /// options and administration view models are made without their constructors and given the
    /// services the constructor assigns. Not tested here: HRSoftOptionsViewModel,
    /// GraphOptionsViewModel and PridanexGraphViewModel (WPF views and colours), the dispatcher
    /// re-query of CanExecute, the file dialogs.
    /// </summary>
    public class AdministrationUITests
    {
        /// <summary>
        /// A static constructor runs once before the first instance is made, so the WPF setup is in
        /// place before any test touches a screen type.
        /// </summary>
        static AdministrationUITests()
        {
            WpfStandIn.Install();
        }

        // ---------- helpers ----------

        private class Texts : ILocalizationService
        {
            /// <summary>
            /// Every text comes back as language, colon and key, for example
            /// "en:DeviceOptionDisplayName", so a test can tell which language a label was read in.
            /// </summary>
            public string Language = "en";
            public string GetStringByKey(string key) => Language + ":" + key;
            public void RegisterLocalizationManager(System.Resources.ResourceManager resourceManager) { }
        }

        private class Events : IEventAggregator
        {
            /// <summary>
            /// Each event together with the thread it was asked to go out on, in publish order; no
            /// subscriber is ever called.
            /// </summary>
            public readonly List<Tuple<object, PublicationThread>> Published = new List<Tuple<object, PublicationThread>>();
            public readonly List<object> Subscribers = new List<object>();
            public void Subscribe(object subscriber) => Subscribers.Add(subscriber);
            public void Unsubscribe(object subscriber) => Subscribers.Remove(subscriber);
            public void Publish<T>(T eventToPublish, PublicationThread publicationThread = PublicationThread.CurrentThread)
                => Published.Add(Tuple.Create((object)eventToPublish, publicationThread));
            public Task PublishAsync<T>(T eventToPublish) { Publish(eventToPublish); return Task.CompletedTask; }
            public void Dispose() { }
            /// <summary>
            /// Single throws when no event, or more than one, carries the key, so this also checks
            /// that the change was published exactly once.
            /// </summary>
            public PridanexSettingChangedEvent Setting(string key)
                => Published.Select(p => p.Item1).OfType<PridanexSettingChangedEvent>().Single(e => e.Key == key);
        }

        private class Settings : IPridanexSettingManager
        {
            /// <summary>
            /// Settings live only in memory; GetSetting answers null for an unknown key, which is
            /// the case a view model meets when a setting was never stored.
            /// </summary>
            public readonly Dictionary<string, object> Stored = new Dictionary<string, object>();
            /// <summary>
            /// One key per save in call order, repeats included, so a test can check both how often
            /// and in what order settings were written.
            /// </summary>
            public readonly List<string> Saved = new List<string>();
            public void DeleteSetting(string key) => Stored.Remove(key);
            public object GetSetting(string key) => Stored.TryGetValue(key, out var value) ? value : null;
            public bool SaveSetting(string key, object settings, bool saveInDb = true)
            {
                Saved.Add(key);
                Stored[key] = settings;
                return true;
            }
        }

        /// <summary>Any manager or state interface: property values by name, calls recorded, tasks completed.</summary>
        internal class Fake<T> : RealProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// RealProxy builds proxies only for interfaces and MarshalByRefObject types, so T is
            /// one of the manager or state interfaces, and every call through Object reaches
            /// Invoke.
            /// </summary>
            public Fake() : base(typeof(T)) { }
            public T Object => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Getters lose their "get_" prefix, so Values["Connected"] answers the Connected
                // property; setters keep "set_" and never change Values, and methods are looked up
                // by their plain name.
                var name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
                // Arguments are joined with commas after ToString, giving entries such as
                // "MoveHeatingHeadToPositionAsync(Distance30mm)" that the tests compare as text.
                Calls.Add(name + "(" + string.Join(",", call.Args) + ")");
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                Values.TryGetValue(name, out var value);
                // A plain Task always comes back completed; a Task<X> wraps the stored value, or
                // X's default when nothing is stored; any other value type gets its default when
                // unset, so the caller never receives null for it.
                if (type == typeof(Task))
                    value = Task.CompletedTask;
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    // The result type is known only at run time, so Task.FromResult<X> is made by
                    // reflection; a stored value of another type makes that call throw.
                    var result = type.GetGenericArguments()[0];
                    value = typeof(Task).GetMethod("FromResult").MakeGenericMethod(result)
                        .Invoke(null, new[] { value ?? (result.IsValueType ? Activator.CreateInstance(result) : null) });
                }
                else if (value == null && type.IsValueType && type != typeof(void))
                    value = Activator.CreateInstance(type);
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// An empty type used as the device page's view; its identity is all the tests compare.
        /// </summary>
        private class DeviceOptionsPage { }

        private class DeviceOptions : BaseDeviceOptionsViewModel
        {
            /// <summary>
            /// Never called in these tests, because MakeDeviceOptions creates pages without running
            /// any constructor.
            /// </summary>
            public DeviceOptions() : base(null, null, null, null, null, null, null, null, null, null, null, null) { }
            /// <summary>
            /// Lets MakeDeviceOptions set View, which the tests later compare with the region's
            /// active view.
            /// </summary>
            public void SetView(object view) => View = view;
        }

        private class TeachIn : BaseTeachInViewModel
        {
            /// <summary>
            /// Records the page's calls in order, so a test can check that navigation comes before
            /// the workflow start and that disposal comes last.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public override void Dispose() => Calls.Add("Dispose");
            public override void OnNavigatedTo(NavigationContext navigationContext) => Calls.Add("OnNavigatedTo");
            public override Task StartTeachInWorkflowAsync() { Calls.Add("Start"); return Task.CompletedTask; }
        }

        private class Page : BaseOptionsViewModel
        {
            /// <summary>
            /// A page with only a display key and a view, which is enough for the navigation and
            /// relabelling tests.
            /// </summary>
            public Page(string key, object view) { OptionModelDisplayNameKey = key; View = view; }
        }

        private class PageView { }

        /// <summary>
        /// Walks from the object's own type up through its base types, taking the first non-public
        /// instance field with this name or else the backing field of an auto-property of that
        /// name, so both "_container" and property names such as "SettingManager" work; a name
        /// found nowhere throws MissingFieldException, so a renamed member fails the test at once.
        /// </summary>
        internal static void Set(object target, string name, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                            ?? type.GetField("<" + name + ">k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (field == null) continue;
                field.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// The fakes and containers are new for each test, since xUnit makes a new instance for
        /// each one.
        /// </summary>
        private readonly Events _events = new Events();
        private readonly Settings _settings = new Settings();
        private readonly Fake<IPridanexSystemBoardControlManager> _board = new Fake<IPridanexSystemBoardControlManager>();
        private readonly Fake<IPridanexSystemBoardState> _boardState = new Fake<IPridanexSystemBoardState>();
        private readonly Fake<IPridanexMotionControlManager> _motion = new Fake<IPridanexMotionControlManager>();
        private readonly Fake<IPridanexMotionControlState> _motionState = new Fake<IPridanexMotionControlState>();
        private readonly Fake<IDialogService> _dialogs = new Fake<IDialogService>();
        private readonly RegionManager _regions = new RegionManager();
        private readonly IUnityContainer _container = new UnityContainer();

        public AdministrationUITests()
        {
            // The page reaches the board and motion state through these properties, so Connected
            // only has to change the state fakes' values.
            _board.Values["SystemBoardState"] = _boardState.Object;
            _motion.Values["MotionControlState"] = _motionState.Object;
            // The content region the option pages navigate into; it must exist before any page
            // asks for it.
            _regions.Regions.Add(new SingleActiveRegion { Name = "AdministrationContentRegion" });
            // A system board setting with force sensor and Z velocity parts, so the saves have
            // objects to write into.
            _settings.Stored["SystemBoard"] = new SystemBoard
            {
                Common = new SystemBoardCommonValues { ForceSensor = new ForceSensor(), ReduceZVelocity = new ReduceZVelocity() }
            };
        }

        /// <summary>The device options page as its constructor leaves it, without the WPF view.</summary>
        private DeviceOptions MakeDeviceOptions()
        {
            // No constructor runs, so every field the page uses must be set here; anything left
            // unset stays null or zero.
            var page = (DeviceOptions)FormatterServices.GetUninitializedObject(typeof(DeviceOptions));
            page.SetView(new DeviceOptionsPage());
            Set(page, "_container", _container);
            Set(page, "SettingManager", _settings);
            Set(page, "EventAggregator", _events);
            Set(page, "RegionManager", _regions);
            Set(page, "SystemBoardControlManager", _board.Object);
            Set(page, "MotionControlManager", _motion.Object);
            Set(page, "DialogService", _dialogs.Object);
            Set(page, "LocalizationService", new Texts());
            return page;
        }

        /// <summary>
        /// All four board operating modes take the single operating value, so a test switches every
        /// board ready or none of them.
        /// </summary>
        private void Connected(bool board, bool motion, bool initialized, bool operating)
        {
            _boardState.Values["Connected"] = board;
            _motionState.Values["Connected"] = motion;
            _motionState.Values["IsMotionControlInitialized"] = initialized;
            foreach (var mode in new[] { "ControlBoardOperatingMode", "PowerBoardOperatingMode", "HeatingHeadBoardOperatingMode", "BottomHeaterBoardOperatingMode" })
                _boardState.Values[mode] = operating;
        }

        // ---------- force sensor levels ----------

        [Fact]
        public void ForceSensorLevels_ArePublishedAndSavedIntoTheSystemBoardSetting_OncePerChange()
        {
            // The view model publishes only through the events fake and saves only through the
            // settings fake.
            var forceSensor = new ForceSensorParameterViewModel(_events, _settings);

            forceSensor.ForcesensorLevelHard = 30;
            forceSensor.ForcesensorLevelSensitive = 10;
            forceSensor.ForcesensorHysteresis = 5;
            // The same value a second time leaves the saves at three, so an unchanged level is not
            // saved again.
            forceSensor.ForcesensorHysteresis = 5;

            var stored = ((SystemBoard)_settings.Stored["SystemBoard"]).Common.ForceSensor;
            Assert.Equal(new[] { 30, 10, 5 }, new[] { stored.Hard, stored.Sensitive, stored.Hysteresis });
            Assert.Equal(3, _settings.Saved.Count);
            Assert.Equal(30, _events.Setting("ForceSensorInfoChangedKey").Value);
            // Every event is asked to go out on the background thread.
            Assert.All(_events.Published, p => Assert.Equal(PublicationThread.BackgroundThread, p.Item2));
        }

        [Fact]
        public void ForceSensorLevel_WithoutASystemBoardSetting_IsPublishedButNotSaved()
        {
            // With no system board setting to write into, the level change is still published, but
            // nothing is saved.
            _settings.Stored.Clear();
            new ForceSensorParameterViewModel(_events, _settings).ForcesensorLevelHard = 30;

            Assert.Empty(_settings.Saved);
            Assert.Single(_events.Published);
        }

        // ---------- device options ----------

        [Fact]
        public void DeviceTypeAndZDistance_AreSavedAndPublished()
        {
            // A common settings object into which the device type can be saved.
            _settings.Stored["HRSoft2"] = new HRSoft2Setting { Common = new HRSoft2CommonValues() };
            var page = MakeDeviceOptions();

            page.SelectedDevice = PridanexReworkDeviceType.None;
            page.Distance2ReduceZVelocity = 7;

            // The device type is stored as its enum name, while the event carries the enum value
            // itself.
            Assert.Equal("None", ((HRSoft2Setting)_settings.Stored["HRSoft2"]).Common.DeviceType);
            Assert.Equal(PridanexReworkDeviceType.None, _events.Setting("DeviceTypeChangedKey").Value);
            Assert.Equal(7, ((SystemBoard)_settings.Stored["SystemBoard"]).Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter);
            Assert.Equal(7, _events.Setting("Distance2ReduceZVelocityChangedKey").Value);
            // Each property change saves its own setting key, in the order the properties were
            // set.
            Assert.Equal(new[] { "HRSoft2", "SystemBoard" }, _settings.Saved);
        }

        [Fact]
        public async Task TemperatureOffsets_AreClampedAndSent_OnlyWhileTheBoardIsConnected()
        {
            var page = MakeDeviceOptions();
            // Offsets are expected to be clamped to plus or minus 20: 25.3 goes out as 20 and -30
            // as -20, while 1.5 and -2 pass unchanged.
            page.ChannelTC1Offset = 25.3;
            page.ChannelTC2Offset = -30;
            page.ChannelTC3Offset = 1.5;
            page.ChannelIRSOffset = -2;
            var command = (DelegateCommand)page.SetTemperatureOffsetCommand;

            // CanExecute follows the board connection alone: board off with all else on is
            // refused, and board on with all else off is allowed.
            Connected(false, true, true, true);
            Assert.False(command.CanExecute());
            Connected(true, false, false, false);
            Assert.True(command.CanExecute());

            await command.Execute();
            Assert.Contains("SetSensorTemperatureOffsetAsync(20,-20,1.5,-2)", _board.Calls);
        }

        [Fact]
        public async Task TransportPosition_NeedsAnInitializedMotionControl_ThenMovesPipetteAndHead()
        {
            var command = (DelegateCommand)MakeDeviceOptions().Move2TransportPositionCommandCommand;

            // Connected but not initialized is refused, while initialized with the board off is
            // allowed, so only the motion control state counts.
            Connected(true, true, false, true);
            Assert.False(command.CanExecute());
            Connected(false, true, true, false);
            Assert.True(command.CanExecute());

            await command.Execute();
            // The pipette moves first, by 1000 motor steps, then the heating head.
            Assert.Equal(new[] { "MovePipetteToPositionByMotorStepsAsync(1000)", "MoveHeatingHeadToPositionAsync(Distance30mm)" },
                _motion.Calls.Where(c => c.StartsWith("Move")));
        }

        [Fact]
        public async Task TeachIn_NeedsEveryBoardReady_StartsTheRegisteredWorkflow_AndACancelNavigatesBack()
        {
            var teachIn = new TeachIn();
            // The page resolves the teach-in view model from the container, so registering this
            // instance lets the test see its calls.
            _container.RegisterInstance<BaseTeachInViewModel>(teachIn);
            var page = MakeDeviceOptions();
            var command = (DelegateCommand)page.StartTeachInWorkflowCommand;

            // Only the operating modes differ between these two calls, so every board must be in
            // operating mode.
            Connected(true, true, true, false);
            Assert.False(command.CanExecute());
            Connected(true, true, true, true);
            Assert.True(command.CanExecute());

            await command.Execute();
            Assert.Equal(new[] { "OnNavigatedTo", "Start" }, teachIn.Calls);

            // A cancel brings the page's own view back into the content region, disposes the
            // teach-in view model and clears the page's reference to it.
            page.HandleEvent(new TeachInPixelShiftWorkflowCanceledEvent());
            Assert.Same(page.View, _regions.Regions["AdministrationContentRegion"].ActiveViews.Single());
            Assert.Equal("Dispose", teachIn.Calls.Last());
            Assert.Null(page.TeachInViewModel);
        }

        [Fact]
        public void FirmwareUpdate_NeedsAPath_WarnsOfAMissingFile_AndOpensTheUpdateDialogForAnExistingOne()
        {
            var page = MakeDeviceOptions();
            var command = page.FirmwareUpdateCommand;
            // The board is connected, so the refusal comes from the empty update path.
            Connected(true, false, false, false);
            Assert.False(command.CanExecute(null));

            // A file name that does not exist: the page warns and keeps the path, so the user can
            // correct it.
            page.PowerBoardUpdatePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Contains("ShowWarningViewModel(UpdateFileNotFoundKey,PowerBoardUpdateNotFoundKey)", _dialogs.Calls);
            Assert.NotEmpty(page.PowerBoardUpdatePath);

            // GetTempFileName creates an empty file, so the path now exists and the update dialog
            // opens; afterwards the path is cleared and the command is refused again.
            var file = Path.GetTempFileName();
            try
            {
                page.PowerBoardUpdatePath = file;
                command.Execute(null);
                Assert.Contains(_dialogs.Calls, c => c.StartsWith("ShowSpecialViewModel(" + typeof(FirmwareUpdateProcessActionViewModel)));
                Assert.Empty(page.PowerBoardUpdatePath);
                Assert.False(command.CanExecute(null));
            }
            finally
            {
                // Removes the file even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void Smoke_TogglesTheFumeExtraction_OnlyAfterASuccessfulSwitch()
        {
            var smoke = MakeDeviceOptions().Smoke;

            // The fake answers false by default, so this switch fails and the page's state stays
            // as it was: the next call asks for True again.
            smoke.Execute(null);
            // From now on every switch succeeds, so each call flips the state, first to True and
            // then to False.
            _board.Values["ActivateFumeExtractionAsync"] = true;
            smoke.Execute(null);
            smoke.Execute(null);

            Assert.Equal(new[] { "ActivateFumeExtractionAsync(True)", "ActivateFumeExtractionAsync(True)", "ActivateFumeExtractionAsync(False)" },
                _board.Calls.Where(c => c.StartsWith("Activate")));
        }

        // ---------- administration page list ----------

        [Fact]
        public void Module_EntryPoint_ShowsTheAdministrationScreenWithItsFirstPage()
        {
            // Made without its constructor, with only the region manager set, which is enough for
            // navigation into the content region here.
            var admin = (AdministrationViewModel)FormatterServices.GetUninitializedObject(typeof(AdministrationViewModel));
            Set(admin, "_regionManager", _regions);
            var first = new Page("HRSoftOptionDisplayName", new PageView());
            admin.OptionsCollection = new ObservableCollection<BaseOptionsViewModel> { first, new Page("DeviceOptionDisplayName", new DeviceOptionsPage()) };
            // Registering the instance makes the view's DataContext, resolved from the container,
            // this same object.
            _container.RegisterInstance(admin);
            _regions.Regions.Add(new SingleActiveRegion { Name = "MainRegion" });
            var entryPoints = new EntryPoints(_container, _regions);

            // Initialize is expected to register exactly one entry point.
            new AdministrationModule(_container, entryPoints).Initialize();
            var entry = entryPoints.Items.Single();
            // Show returns the navigation result only when Prism calls back before RequestNavigate
            // returns; Result true means the main region navigated.
            Assert.True(entryPoints.Show(entry).Result);

            Assert.Equal("MainRegion", entry.RegionName);
            Assert.Same(admin, EntryPoints.DataContext(_regions.Regions["MainRegion"].ActiveViews.Single()));
            // Showing the administration screen also shows the first page in the content region.
            Assert.Same(first.View, _regions.Regions["AdministrationContentRegion"].ActiveViews.Single());
        }

        [Fact]
        public void Administration_ShowsTheFirstPageOnce_NavigatesToTheSelectedPage_AndRelabelsOnLanguageChange()
        {
            var texts = new Texts();
            var admin = (AdministrationViewModel)FormatterServices.GetUninitializedObject(typeof(AdministrationViewModel));
            Set(admin, "_regionManager", _regions);
            Set(admin, "_localizationService", texts);
            var first = new Page("HRSoftOptionDisplayName", new PageView());
            var second = new Page("DeviceOptionDisplayName", new DeviceOptionsPage());
            admin.OptionsCollection = new ObservableCollection<BaseOptionsViewModel> { first, second };
            var region = _regions.Regions["AdministrationContentRegion"];

            // Navigating in with no page selected shows the first page.
            admin.OnNavigatedTo(null);
            Assert.Same(first.View, region.ActiveViews.Single());

            admin.SelectedOptionsPage = second;
            // A second navigation keeps the chosen page instead of going back to the first one.
            admin.OnNavigatedTo(null);
            Assert.Same(second, admin.SelectedOptionsPage);
            Assert.Same(second.View, region.ActiveViews.Single());

            // The display name is read again through the localization service, which now answers
            // with the "de" prefix.
            texts.Language = "de";
            admin.HandleEvent(new PridanexApplicationLanguageChangedEvent());
            Assert.Equal("de:DeviceOptionDisplayName", second.OptionModelDisplayName);
        }
    }
    /// <summary>The WPF stand-in of <see cref="ScreenStandIns"/>, made before any screen type loads.</summary>
    internal static class WpfStandIn
    {
        /// <summary>
        /// Called from the test class's static constructor, so it runs before any test creates a
        /// view model.
        /// </summary>
        public static void Install() => ScreenStandIns.EnsureWpf();
    }

    /// <summary>
    /// The module navigation service as the shell's navigation uses it (020's ModuleNavigationService
    /// needs a WPF collection view and dispatcher): an entry point puts its view, with its view model
    /// from the container as DataContext, into its region, and Show navigates the region to the
    /// view's type name.
    /// </summary>
    internal class EntryPoints : IModuleNavigationService
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public EntryPoints(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        /// <summary>
        /// Entry points in registration order; NavigateToFirstModule throws when none is
        /// registered, as First does on an empty list.
        /// </summary>
        public List<ModuleNavigationItem> Items { get; } = new List<ModuleNavigationItem>();

        public void NavigateToFirstModule() => Show(Items.First());

        public void RegisterEntryPoint(string displayName, string regionName, string groupname, Type viewModelType, Type viewType, object icon, string permission = "NoPermission")
        {
            Items.Add(new ModuleNavigationItem
            {
                LocalizationKey = displayName, RegionName = regionName, Group = groupname, ViewModelType = viewModelType,
                ViewType = viewType, Icon = icon, Permission = permission
            });
            // The view is made only when the region asks for it, resolved from the container each
            // time, with its view model set through a public DataContext property found by
            // reflection.
            _regionManager.RegisterViewWithRegion(regionName, () =>
            {
                var view = _container.Resolve(viewType);
                view.GetType().GetProperty("DataContext").SetValue(view, _container.Resolve(viewModelType));
                return view;
            });
        }

        public NavigationResult Show(ModuleNavigationItem item)
        {
            NavigationResult result = null;
            // Navigates by the view type's name; result stays null when the callback has not run
            // by the time RequestNavigate returns.
            _regionManager.RequestNavigate(item.RegionName, item.ViewType.Name, r => result = r);
            return result;
        }

        /// <summary>
        /// Reads the DataContext in the same way RegisterEntryPoint set it.
        /// </summary>
        public static object DataContext(object view) => view.GetType().GetProperty("DataContext").GetValue(view);
    }
}
