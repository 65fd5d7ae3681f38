using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The profile management screen (part 009): its module and entry point, the profile screen's
    /// copy command, the profile base (shared with 028 and 053) and the template dialog's commands.
    /// Run with the WPF stand-ins of <see cref="ScreenStandIns"/>. Not run under Mono: saving an
    /// edited profile (SaveProfileAsync calls Dispatcher.Invoke(Action), which Mono's WindowsBase
    /// lacks) and selecting a profile (the chart view models need WPF colours).
    /// </summary>
    public class ProfileManagementTests
    {
        static ProfileManagementTests()
        {
            ScreenStandIns.EnsureWpf();
        }

        // ---------- helpers ----------

        private class Profiles : BaseProfilesViewModel
        {
            public Profiles(IEventAggregator eventAggregator, IPridanexSettingManager settingManager)
                : base(null, null, eventAggregator, null, null, settingManager, null)
            {
            }

            public override IPridanexProfileEntity SelectedProfile { get; protected set; }
        }

        private class Settings : IPridanexSettingManager
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public void DeleteSetting(string key) => throw new NotSupportedException();
            public object GetSetting(string key) => Values.TryGetValue(key, out var value) ? value : null;
            public bool SaveSetting(string key, object settings, bool saveInDb = true) => throw new NotSupportedException();
        }

        private class ProfileManager : IPridanexProfileManager
        {
            public readonly List<IPridanexProfileEntity> Saved = new List<IPridanexProfileEntity>();
            public IPridanexProfileEntity ActiveProfile => null;
            public IReadOnlyList<IPridanexProfileEntity> Profiles { get; set; } = new List<IPridanexProfileEntity>();
            public IPridanexProfileEntity CreateProfile() => throw new NotSupportedException();
            public IPridanexTimeZoneEntity CreateTimeZone() => throw new NotSupportedException();
            public System.Threading.Tasks.Task DeleteAsync(Guid profileID) => throw new NotSupportedException();
            public System.Threading.Tasks.Task<IReadOnlyList<IPridanexProfileEntity>> GetAllProfilesOfUserAsync(Guid userID) => throw new NotSupportedException();
            public IPridanexProfileEntity GetProfile(Guid id) => throw new NotSupportedException();
            public System.Threading.Tasks.Task<IPridanexProfileEntity> GetProfileAsync(Guid id) => throw new NotSupportedException();
            public System.Threading.Tasks.Task SaveAsync(IPridanexProfileEntity profile)
            {
                Saved.Add(profile);
                return System.Threading.Tasks.Task.CompletedTask;
            }
            public void SetActiveProfile(IPridanexProfileEntity profile) => throw new NotSupportedException();
        }

        /// <summary>Counts what the search filter asks of the profile list.</summary>
        private class ProfileList : ICollectionView
        {
            public int Refreshed, MovedToFirst;
#pragma warning disable 67
            public event NotifyCollectionChangedEventHandler CollectionChanged;
            public event CurrentChangingEventHandler CurrentChanging;
            public event EventHandler CurrentChanged;
#pragma warning restore 67
            public void Refresh() => Refreshed++;
            public bool MoveCurrentToFirst() { MovedToFirst++; return false; }
            public bool CanFilter => true;
            public bool CanGroup => false;
            public bool CanSort => false;
            public CultureInfo Culture { get; set; }
            public object CurrentItem => null;
            public int CurrentPosition => -1;
            public Predicate<object> Filter { get; set; }
            public System.Collections.ObjectModel.ObservableCollection<GroupDescription> GroupDescriptions => null;
            public System.Collections.ObjectModel.ReadOnlyObservableCollection<object> Groups => null;
            public bool IsCurrentAfterLast => false;
            public bool IsCurrentBeforeFirst => true;
            public bool IsEmpty => true;
            public SortDescriptionCollection SortDescriptions => null;
            public IEnumerable SourceCollection => new object[0];
            public bool Contains(object item) => false;
            public IDisposable DeferRefresh() => throw new NotSupportedException();
            public IEnumerator GetEnumerator() => new object[0].GetEnumerator();
            public bool MoveCurrentTo(object item) => false;
            public bool MoveCurrentToLast() => false;
            public bool MoveCurrentToNext() => false;
            public bool MoveCurrentToPosition(int position) => false;
            public bool MoveCurrentToPrevious() => false;
        }

        /// <summary>Texts of the copy name; other keys come back as they are.</summary>
        private class Texts : ILocalizationService
        {
            public readonly List<System.Resources.ResourceManager> Registered = new List<System.Resources.ResourceManager>();
            public string GetStringByKey(string key)
                => key == "Copy" ? "Copy" : key == "RoundBracketOpen" ? "(" : key == "RoundBracketClose" ? ")" : key;
            public void RegisterLocalizationManager(System.Resources.ResourceManager resourceManager) => Registered.Add(resourceManager);
        }

        /// <summary>Plain-object stand-in of the profile screen's view: same type name, a DataContext.</summary>
        private class ManagementView
        {
            public object DataContext { get; set; }
        }

        /// <summary>The container with what the profile screen is built from.</summary>
        private static ScreenStandIns.RecordingContainer Container(ProfileManager profiles, IEventAggregator events, Texts texts)
        {
            var container = new ScreenStandIns.RecordingContainer();
            var user = new ScreenStandIns.Fake<IPridanexUserEntity>();
            var users = new ScreenStandIns.Fake<IPridanexUserManager>();
            users.Values["ActiveUser"] = user.Object;
            container.RegisterInstance(typeof(IPridanexProfileManager), null, profiles, null);
            container.RegisterInstance(typeof(IPridanexUserManager), null, users.Object, null);
            container.RegisterInstance(typeof(ISolderManager), null, new ScreenStandIns.Fake<ISolderManager>().Object, null);
            container.RegisterInstance(typeof(IPridanexSettingManager), null, new Settings(), null);
            container.RegisterInstance(typeof(IEventAggregator), null, events, null);
            container.RegisterInstance(typeof(ILocalizationService), null, texts, null);
            container.RegisterInstance(typeof(IDialogService), null, new ScreenStandIns.Fake<IDialogService>().Object, null);
            container.RegisterInstance(typeof(IPridanexSystemBoardControlManager), null, new ScreenStandIns.Fake<IPridanexSystemBoardControlManager>().Object, null);
            return container;
        }

        private static NavigationContext Navigation()
        {
            var parameters = new NavigationParameters();
            parameters.Add("Source", "Toolbar");
            return new NavigationContext(new Uri("ManagementView", UriKind.Relative), parameters);
        }

        // ---------- module and profile screen ----------

        [Fact]
        public void Module_RegistersTheEntryPoint_WhoseNavigationReachesTheProfileScreen()
        {
            var events = new EventAggregator();
            var texts = new Texts();
            var container = Container(new ProfileManager(), events, texts);
            var navigation = new ScreenStandIns.NavigationRecorder();

            new ProfileManagementModule(container, navigation).Initialize();

            Assert.Equal("LoadingView", container.NamedViews["LoadingView"].Name);
            var entry = Assert.Single(navigation.Entries);
            // The module's texts are registered, its name among them.
            Assert.Equal("Profiles", Assert.Single(texts.Registered).GetString(entry.DisplayName));
            Assert.Equal(("MainRegion", typeof(ManagementViewModel), "ManagementView", "ProfileManagement"),
                (entry.Region, entry.ViewModelType, entry.ViewType.Name, entry.Permission));

            // As ModuleNavigationService fills the region and navigates to the entry, with a
            // plain-object view of the same name.
            var regions = new RegionManager();
            regions.Regions.Add(new SingleActiveRegion { Name = "MainRegion" });
            regions.RegisterViewWithRegion(entry.Region, () => new ManagementView { DataContext = container.Resolve(entry.ViewModelType, null) });
            NavigationResult result = null;
            regions.RequestNavigate(entry.Region, entry.ViewType.Name, r => result = r);

            Assert.True(result.Result, result.Error?.ToString());
            var screen = (ManagementViewModel)((ManagementView)regions.Regions["MainRegion"].ActiveViews.Single()).DataContext;
            // Navigated to, the screen follows the selected time zone.
            var zone = new PridanexTimeZoneEntity(Guid.NewGuid()) { HeaterConfig = new PridanexHeaterConfigEntity(Guid.NewGuid()) };
            events.Publish(new SelectedTimeZoneChangedEvent(zone));
            Assert.Equal(1, screen.SelectedTab);
        }

        [Fact]
        public void Copy_SavesACopyWithANewIdAndANumberedName_AndListsIt()
        {
            // The heater head position has no zero member, which the serializing clone would refuse.
            var profile = new PridanexProfileEntity { ProfileName = "Reflow", ProfileType = ProfileType.Profile, HeaterHeadPosition = PridanexHeaterHeadPositionType.Distance30mm };
            var profiles = new ProfileManager { Profiles = new List<IPridanexProfileEntity> { profile } };
            var screen = (ManagementViewModel)Container(profiles, new EventAggregator(), new Texts()).Resolve(typeof(ManagementViewModel), null);

            screen.CopyProfileCommand.Execute(null);

            Assert.True(SpinWait.SpinUntil(() => screen.Profiles.CurrentItem != profile, 30000));
            var copy = Assert.Single(profiles.Saved);
            Assert.NotEqual(profile.ID, copy.ID);
            Assert.Equal("Reflow Copy (1)", copy.ProfileName);
            Assert.Same(copy, screen.Profiles.CurrentItem);
            Assert.Equal(new[] { profile, copy }, screen.Profiles.Cast<IPridanexProfileEntity>());
        }

        [Fact]
        public void Copy_OfAProfileThatAlreadyHasACopy_GetsTheNextNumber()
        {
            var profile = new PridanexProfileEntity { ProfileName = "Reflow", ProfileType = ProfileType.Profile, HeaterHeadPosition = PridanexHeaterHeadPositionType.Distance30mm };
            var firstCopy = new PridanexProfileEntity { ProfileName = "Reflow Copy (1)", ProfileType = ProfileType.Profile, HeaterHeadPosition = PridanexHeaterHeadPositionType.Distance30mm };
            var profiles = new ProfileManager { Profiles = new List<IPridanexProfileEntity> { profile, firstCopy } };
            var screen = (ManagementViewModel)Container(profiles, new EventAggregator(), new Texts()).Resolve(typeof(ManagementViewModel), null);
            Assert.Same(profile, screen.SelectedProfile);

            screen.CopyProfileCommand.Execute(null);

            Assert.True(SpinWait.SpinUntil(() => profiles.Saved.Count == 1, 30000));
            Assert.Equal("Reflow Copy (2)", profiles.Saved[0].ProfileName);
        }

        // ---------- profile base: time zone selection while navigated to ----------

        [Fact]
        public void SelectedTimeZone_OpensHeaterConfigTabOnlyWhileNavigatedTo()
        {
            var vm = new Profiles(new EventAggregator(), null);
            var zone = new PridanexTimeZoneEntity(Guid.NewGuid()) { HeaterConfig = new PridanexHeaterConfigEntity(Guid.NewGuid()) };
            Assert.True(vm.IsNavigationTarget(Navigation()));

            vm.OnNavigatedTo(Navigation());
            vm.SelectedTimeZone = zone;
            Assert.Equal(1, vm.SelectedTab);
            Assert.Same(zone.HeaterConfig, vm.HeaterConfigurationViewModel.HeaterConfig);
            Assert.True(vm.IsHeaterConfigEnabled);

            vm.SelectedTimeZone = null;
            Assert.Equal(0, vm.SelectedTab);
            Assert.Null(vm.HeaterConfigurationViewModel.HeaterConfig);
            Assert.False(vm.IsHeaterConfigEnabled);

            // after leaving, the published selection no longer comes back
            vm.OnNavigatedFrom(Navigation());
            vm.SelectedTimeZone = zone;
            Assert.Equal(0, vm.SelectedTab);
            Assert.True(vm.IsHeaterConfigEnabled);
        }

        [Fact]
        public void ThresholdBoundaries_ComeFromNumericSettingsOnly()
        {
            var settings = new Settings();
            settings.Values["ThresholdBoundaryRed"] = "180";
            settings.Values["ThresholdBoundaryGreen"] = "n/a";

            var vm = new Profiles(new EventAggregator(), settings);

            Assert.Equal(180d, vm.BoundaryThresholdRed);
            Assert.Equal(0d, vm.BoundaryThresholdGreen);
        }

        [Fact]
        public void SearchText_RefreshesTheListAndSelectsTheFirstProfile()
        {
            var list = new ProfileList();
            var vm = new Profiles(new EventAggregator(), null) { Profiles = list };

            vm.ProfileSearchText = "tab";
            vm.ProfileSearchText = "tab";
            vm.SelectedTab = 1;

            Assert.Equal(1, list.Refreshed);
            Assert.Equal(1, list.MovedToFirst);
            Assert.True(vm.CanSearch);
        }

        // ---------- template dialog ----------

        [Fact]
        public void Templates_ConfirmNeedsASelectionAndAbortClosesWithoutProfile()
        {
            var vm = new ShowProfileTemplatesViewModel(new ProfileManager(), null);

            Assert.False(vm.ConfirmCommand.CanExecute(null));

            vm.AbortCommand.Execute(null);
            Assert.True(vm.CloseWindow);
            Assert.Null(vm.NewProfile);
        }

        [Fact]
        public void Templates_ListTheSnPbSoakZoneTemplateInTheLastSlot()
        {
            var lfSoakZone = new PridanexProfileEntity { ProfileName = "LF basic- soak zone", ProfileType = ProfileType.Template };
            var snPbSoakZone = new PridanexProfileEntity { ProfileName = "SnPb basic \u2013 soak zone", ProfileType = ProfileType.Template };
            var profiles = new ProfileManager { Profiles = new List<IPridanexProfileEntity> { lfSoakZone, snPbSoakZone } };

            var vm = new ShowProfileTemplatesViewModel(profiles, null);

            Assert.Equal(8, vm.ProfileTemplateList.Count);
            Assert.Same(lfSoakZone, vm.ProfileTemplateList[3]);
            Assert.Same(snPbSoakZone, vm.ProfileTemplateList[7]);
        }
    }

    /// <summary>
    /// Shared by the screen tests (ProfileManagementTests, ReworkTests): WPF stand-ins for Mono,
    /// a proxy fake for the manager interfaces, a container that records its registrations and a
    /// module navigation service that records the entry points.
    /// </summary>
    public static class ScreenStandIns
    {
        private const string WpfKey = ", Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";
        private static readonly Dictionary<string, AssemblyBuilder> Made = new Dictionary<string, AssemblyBuilder>();
        private static bool _wpfReady;

        /// <summary>
        /// Where PresentationCore/PresentationFramework cannot be loaded (Mono), makes the WPF types
        /// the screens touch: an empty BitmapSource; a UserControl whose FrameworkElement base has a
        /// DataContext; an Application whose Current finds no resource and whose LoadComponent loads
        /// nothing (so the XAML views can be built); a CollectionViewSource whose default view is a
        /// <see cref="CollectionView"/>. Another test class may have made these assemblies first;
        /// the missing types are then added to its assembly. Call from a static constructor, before
        /// any screen type loads.
        /// </summary>
        public static void EnsureWpf()
        {
            lock (Made)
            {
                if (_wpfReady)
                {
                    return;
                }

                _wpfReady = true;
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    var name = args.Name.Split(',')[0];
                    if (name != "PresentationCore" && name != "PresentationFramework")
                    {
                        return null;
                    }

                    lock (Made)
                    {
                        if (!Made.TryGetValue(name, out var assembly))
                        {
                            assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
                            assembly.DefineDynamicModule(name);
                            Made.Add(name, assembly);
                        }

                        return assembly;
                    }
                };

                var core = Module("PresentationCore");
                Define(core, "System.Windows.Media.Imaging.BitmapSource", null, type => { });

                var framework = Module("PresentationFramework");
                var element = Define(framework, "System.Windows.FrameworkElement", null, type =>
                {
                    var field = type.DefineField("dataContext", typeof(object), FieldAttributes.Private);
                    var get = type.DefineMethod("get_DataContext", MethodAttributes.Public | MethodAttributes.SpecialName, typeof(object), Type.EmptyTypes);
                    var il = get.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, field);
                    il.Emit(OpCodes.Ret);
                    var set = type.DefineMethod("set_DataContext", MethodAttributes.Public | MethodAttributes.SpecialName, null, new[] { typeof(object) });
                    il = set.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Stfld, field);
                    il.Emit(OpCodes.Ret);
                    var property = type.DefineProperty("DataContext", PropertyAttributes.None, typeof(object), Type.EmptyTypes);
                    property.SetGetMethod(get);
                    property.SetSetMethod(set);
                });
                Define(framework, "System.Windows.Controls.UserControl", element, type => { });
                var application = Define(framework, "System.Windows.Application", null, type =>
                {
                    type.DefineDefaultConstructor(MethodAttributes.Public);
                    var current = type.DefineField("current", type, FieldAttributes.Public | FieldAttributes.Static);
                    var getCurrent = type.DefineMethod("get_Current", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, type, Type.EmptyTypes);
                    var il = getCurrent.GetILGenerator();
                    il.Emit(OpCodes.Ldsfld, current);
                    il.Emit(OpCodes.Ret);
                    type.DefineProperty("Current", PropertyAttributes.None, type, Type.EmptyTypes).SetGetMethod(getCurrent);
                    il = type.DefineMethod("TryFindResource", MethodAttributes.Public, typeof(object), new[] { typeof(object) }).GetILGenerator();
                    il.Emit(OpCodes.Ldnull);
                    il.Emit(OpCodes.Ret);
                    il = type.DefineMethod("LoadComponent", MethodAttributes.Public | MethodAttributes.Static, null, new[] { typeof(object), typeof(Uri) }).GetILGenerator();
                    il.Emit(OpCodes.Ret);
                });
                var currentField = application?.GetField("current");
                if (currentField != null)
                {
                    currentField.SetValue(null, Activator.CreateInstance(application));
                }

                Define(framework, "System.Windows.Data.CollectionViewSource", null, type =>
                {
                    var il = type.DefineMethod("GetDefaultView", MethodAttributes.Public | MethodAttributes.Static, typeof(ICollectionView), new[] { typeof(object) }).GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Call, typeof(CollectionView).GetMethod(nameof(CollectionView.For)));
                    il.Emit(OpCodes.Ret);
                });
            }
        }

        /// <summary>The module of the dynamic assembly that answers for the WPF assembly, or null where WPF loads.</summary>
        private static ModuleBuilder Module(string name)
        {
            try
            {
                var assembly = Assembly.Load(name + WpfKey) as AssemblyBuilder;
                return assembly?.GetModules().OfType<ModuleBuilder>().First();
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
        }

        private static Type Define(ModuleBuilder module, string name, Type parent, Action<TypeBuilder> members)
        {
            var existing = module?.Assembly.GetType(name);
            if (module == null || existing != null)
            {
                return existing;
            }

            var type = module.DefineType(name, TypeAttributes.Public, parent);
            members(type);
            return type.CreateType();
        }

        /// <summary>
        /// Default view of the stand-in CollectionViewSource, one per source as in WPF: the source
        /// filtered, in source order (sort descriptions are kept, not applied). The current item
        /// starts at the first one, as in WPF, and moves without notifying, so no selection handler
        /// (whose chart view models need WPF colours) runs.
        /// </summary>
        public sealed class CollectionView : ICollectionView
        {
            private static readonly ConditionalWeakTable<object, ICollectionView> Views = new ConditionalWeakTable<object, ICollectionView>();
            private readonly IEnumerable _source;
            private object _current;

            private CollectionView(IEnumerable source)
            {
                _source = source;
                _current = Items.FirstOrDefault();
            }

            public static ICollectionView For(object source) => Views.GetValue(source, s => new CollectionView((IEnumerable)s));

            private List<object> Items => _source.Cast<object>().Where(item => Filter == null || Filter(item)).ToList();

            public event NotifyCollectionChangedEventHandler CollectionChanged { add { } remove { } }
            public event CurrentChangingEventHandler CurrentChanging { add { } remove { } }
            public event EventHandler CurrentChanged { add { } remove { } }
            public bool CanFilter => true;
            public bool CanGroup => false;
            public bool CanSort => false;
            public CultureInfo Culture { get; set; }
            public object CurrentItem => _current;
            public int CurrentPosition => Items.IndexOf(_current);
            public Predicate<object> Filter { get; set; }
            public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new ObservableCollection<GroupDescription>();
            public ReadOnlyObservableCollection<object> Groups => null;
            public bool IsCurrentAfterLast => false;
            public bool IsCurrentBeforeFirst => _current == null;
            public bool IsEmpty => Items.Count == 0;
            public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();
            public IEnumerable SourceCollection => _source;
            public bool Contains(object item) => Items.Contains(item);
            public IDisposable DeferRefresh() => new System.IO.StringReader(string.Empty);
            public IEnumerator GetEnumerator() => Items.GetEnumerator();
            public bool MoveCurrentTo(object item)
            {
                _current = Items.Contains(item) ? item : null;
                return _current != null;
            }
            public bool MoveCurrentToFirst() => MoveCurrentTo(Items.FirstOrDefault());
            public bool MoveCurrentToLast() => MoveCurrentTo(Items.LastOrDefault());
            public bool MoveCurrentToNext() => MoveCurrentToPosition(CurrentPosition + 1);
            public bool MoveCurrentToPosition(int position) => MoveCurrentTo(position >= 0 && position < Items.Count ? Items[position] : null);
            public bool MoveCurrentToPrevious() => MoveCurrentToPosition(CurrentPosition - 1);
            public void Refresh() { }
        }

        /// <summary>
        /// A fake of interface T: a property or method gives Values[its name] (for a Task, a
        /// finished one with that result; else the type's default); the called methods (not the
        /// accessors) are kept in Calls and written to the log as "Type.Method".
        /// </summary>
        public sealed class Fake<T> : RealProxy
        {
            private readonly List<string> _log;
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly List<(string Method, object[] Args)> Calls = new List<(string, object[])>();

            public Fake(List<string> log = null) : base(typeof(T))
            {
                _log = log;
            }

            public T Object => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                var name = method.IsSpecialName ? method.Name.Substring(method.Name.IndexOf('_') + 1) : method.Name;
                if (!method.IsSpecialName)
                {
                    lock (Values)
                    {
                        Calls.Add((name, call.Args));
                        _log?.Add(typeof(T).Name + "." + name);
                    }
                }

                Values.TryGetValue(name, out var value);
                var type = method.ReturnType;
                if (type == typeof(Task))
                {
                    value = Task.CompletedTask;
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var result = type.GetGenericArguments()[0];
                    value = typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                        .Invoke(null, new[] { value ?? (result.IsValueType ? Activator.CreateInstance(result) : null) });
                }
                else if (value == null && type.IsValueType && type != typeof(void))
                {
                    value = Activator.CreateInstance(type);
                }

                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>A Unity container that records the views registered for navigation (object, by name).</summary>
        public sealed class RecordingContainer : IUnityContainer
        {
            private readonly IUnityContainer _container = new UnityContainer();
            public readonly Dictionary<string, Type> NamedViews = new Dictionary<string, Type>();
            public readonly List<(Type From, Type To, LifetimeManager Lifetime)> Types = new List<(Type, Type, LifetimeManager)>();

            public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager)
            {
                if (from == typeof(object))
                {
                    NamedViews.Add(name, to);
                }
                else
                {
                    Types.Add((from, to, lifetimeManager));
                }

                _container.RegisterType(from, to, name, lifetimeManager);
                return this;
            }

            public IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime)
            {
                _container.RegisterInstance(t, name, instance, lifetime);
                return this;
            }

            public object Resolve(Type t, string name) => _container.Resolve(t, name);

            public void Dispose() => _container.Dispose();
        }

        /// <summary>Records the entry points a module registers.</summary>
        public sealed class NavigationRecorder : IModuleNavigationService
        {
            public readonly List<(string DisplayName, string Region, Type ViewModelType, Type ViewType, string Permission)> Entries = new List<(string, string, Type, Type, string)>();

            public void NavigateToFirstModule() { }

            public void RegisterEntryPoint(string displayName, string regionName, string groupname, Type viewModelType, Type viewType, object icon, string permission = "NoPermission")
                => Entries.Add((displayName, regionName, viewModelType, viewType, permission));
        }
    }
}
