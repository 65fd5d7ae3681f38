/*
 * Keeps the list of navigable modules, exposes the ones the active user may open as a grouped,
 * sorted collection view, and drives Prism region navigation whenever that view's current item
 * changes. Modules are registered once into a master list together with a view factory for their
 * region. On each active-user change the visible list is rebuilt from role-manager permissions and
 * the first module is selected. Selecting an item navigates on the UI dispatcher; if the target
 * refuses navigation, the selection is moved back to the previous item, and a flag makes that move
 * skip a second navigation.
 */
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Data.Events;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService
{
    public class ModuleNavigationService : BindableBase,
                                           IModuleNavigationService,
                                           IEventHandler<ToggleHeaderRegionEvent>,
                                           IEventHandler<PridanexActiveUserChangedEvent>,
                                           IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        #region Constructors and Finalizers

        /// <summary>
        ///     Initializes a new instance of the <see cref="ModuleNavigationService" /> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="localizationService">The localization service.</param>
        public ModuleNavigationService(IUnityContainer container,
                                       IRegionManager regionManager,
                                       IEventAggregator eventAggregator,
                                       ILocalizationService localizationService)
        {
            _container = container;
            _regionManager = regionManager;
            _localizationService = localizationService;

            // Modules is the default view over the permission-filtered list, not the master list,
            // so only modules the current user may open can be selected.
            Modules = CollectionViewSource.GetDefaultView(_permissionModuleList);
            // Grouping and sorting are both on the item's Group property, so modules appear under
            // their group headers with groups ordered ascending.
            Modules.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            Modules.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));

            // CurrentChanging records the old selection before CurrentChanged starts navigation;
            // the rollback in TryNavigation relies on this order.
            Modules.CurrentChanged += OnCurrentModuleChanged;
            Modules.CurrentChanging += BeforeCurrentModuleChanged;

            // The service registers itself as handler for the header-toggle, active-user and
            // language events it implements.
            eventAggregator.Subscribe(this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set from ToggleHeaderRegionEvent; SetProperty raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public bool IsNavigationCondensed
        {
            get { return isNavigationCondensed; }
            set { SetProperty(ref isNavigationCondensed, value); }
        }

        /// <summary>
        ///     Gets the modules.
        /// </summary>
        /// <value>The modules.</value>
        public ICollectionView Modules { get; set; }

        #endregion

        #region Event Handlers

        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            // Walks the master list, so hidden modules get new titles too; titles matter beyond
            // display, because the navigation rollback finds the previous item by Title.
            foreach(var m in _moduleList)
            {
                m.Title = _localizationService.GetStringByKey(m.LocalizationKey);
            }
        }

        public void HandleEvent(PridanexActiveUserChangedEvent @event)
        {
            // The role manager is resolved lazily and kept once found; while it is unregistered
            // this stays null and the visible list ends up empty.
            if(_roleManager == null)
            {
                _roleManager = _container.TryResolve<IPridanexRoleManager>();
            }

            try
            {
                // Invoke is synchronous, so the list is rebuilt before NavigateToFirstModule runs
                // below; if there is no Application or Dispatcher, nothing is rebuilt.
                Application.Current?.Dispatcher?.Invoke(
                    new System.Action(
                        () =>
                        {
                            // Clearing first means a user without a role manager, or without any
                            // permissions, sees no modules at all.
                            _permissionModuleList.Clear();

                            if(_roleManager == null)
                            {
                                return;
                            }
                            foreach(var item in _moduleList)
                            {
                                // The default permission string "NoPermission" from
                                // RegisterEntryPoint matches this enum name, so such modules are
                                // shown to every user; any other value is checked against the role
                                // manager.
                                if(item.Permission == Common.Interfaces.Enums.PridanexPermissionName.NoPermission.ToString()
                                   || _roleManager.HasPermission(item.Permission))
                                {
                                    _permissionModuleList.Add(item);
                                }
                            }
                        }));
            }
            catch(TaskCanceledException)
            {
            }

            if(Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    "Active user is changed and the necessary modules are updated according to the right of the current user.");
            }

            // Update the current item
            NavigateToFirstModule();
            // NavigateToFirstModule does nothing when the rebuilt list is empty, leaving the
            // view's current item as the collection view leaves it.
            if(Logger.IsDebugEnabled)
            {
                Logger.Debug("Navigated to the first module of the updated module list.");
            }
        }

        public void HandleEvent(ToggleHeaderRegionEvent @event)
            => IsNavigationCondensed = @event.IsCondensed;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Navigates to first module.
        /// </summary>
        public void NavigateToFirstModule()
        {
            var item = _permissionModuleList.FirstOrDefault();
            if(item == null)
            {
                return;
            }

            // MoveCurrentTo raises CurrentChanging and CurrentChanged, which in turn starts
            // navigation to this module.
            Modules.MoveCurrentTo(item);
        }

        /// <summary>
        ///     Registers the entry point.
        /// </summary>
        /// <param name="localizationKey">The localization key.</param>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="groupname">The groupname.</param>
        /// <param name="viewModelType">Type of the view model.</param>
        /// <param name="viewType">Type of the view.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="permission">The permission.</param>
        public void RegisterEntryPoint(string localizationKey,
                                       string regionName,
                                       string groupname,
                                       Type viewModelType,
                                       Type viewType,
                                       object icon,
                                       string permission = "NoPermission")
        {
            // Only the master list is changed here; the module becomes visible in Modules after
            // the next active-user change rebuilds the permission list.
            _moduleList.Add(
                new ModuleNavigationItem
                {
                    Title = _localizationService.GetStringByKey(localizationKey),
                    LocalizationKey = localizationKey,
                    RegionName = regionName,
                    Group = groupname,
                    ViewType = viewType,
                    ViewModelType = viewModelType,
                    Icon = icon,
                    Permission = permission
                });

            // The factory runs when Prism fills the region, and TryNavigation later targets the
            // view by viewType.Name, so the registered view type and the navigation name must
            // agree.
            _regionManager.RegisterViewWithRegion(
                regionName,
                () =>
                {
                    // The view is resolved from the Unity container and must be a UserControl;
                    // anything else ends in the exception below.
                    var view = _container.Resolve(viewType) as UserControl;
                    if(view == null)
                    {
                        throw new ArgumentNullException("The view of type " + viewType.FullName + " could not be resolved");
                    }

                    // A fresh view model is resolved for every view created, so view and view
                    // model are paired once per factory call.
                    view.DataContext = _container.Resolve(viewModelType);

                    return view;
                });

            if(Logger.IsDebugEnabled)
            {
                Logger.Debug($"Moduletitlekey '{localizationKey}' is registered in to the region'{regionName}'");
            }
        }

        #endregion

        #region Methods

        private void BeforeCurrentModuleChanged(object sender, CurrentChangingEventArgs e)
        {
            // Kept as the rollback target if the next navigation is refused.
            _oldNavigationItem = Modules?.CurrentItem as ModuleNavigationItem;
        }

        private async void OnCurrentModuleChanged(object sender, EventArgs e)
        {
            var currentModule = Modules.CurrentItem as ModuleNavigationItem;
            // A false flag marks this change as the rollback made by TryNavigation; it is consumed
            // here by resetting to true and returning without navigating again, so a refused
            // navigation does not loop.
            if(currentModule == null || !_wasNavigationAllowed)
            {
                _wasNavigationAllowed = true;
                return;
            }

            // TryNavigation is started on a pool thread, but it immediately marshals back to the
            // dispatcher with Invoke before calling the region manager.
            await Task.Run(() => { TryNavigation(currentModule); }).ConfigureAwait(true);
        }

        private void TryNavigation(ModuleNavigationItem currentModule)
        {
            try
            {
                Application.Current?.Dispatcher?.Invoke(
                    new System.Action(
                        () =>
                        {
                            // RequestNavigate targets the module's region by the view type's short
                            // name; the callback reports whether navigation went ahead.
                            _regionManager.RequestNavigate(
                                currentModule.RegionName,
                                currentModule.ViewType.Name,
                                result =>
                                {
                                    // A Result of false means the navigation was refused; a null
                                    // Result or the first selection with no previous item is
                                    // treated as allowed.
                                    if(_oldNavigationItem != null && result.Result.HasValue && !result.Result.Value)
                                    {
                                        _wasNavigationAllowed = false;
                                        if(Logger.IsDebugEnabled)
                                        {
                                            Logger.Debug(
                                                $"Navigating to the module inside the region'{currentModule.RegionName}' is not allowed");
                                        }

                                        // The previous item is found again by Title in the current
                                        // permission list; if no module matches, item is null.
                                        var item =
                                            _permissionModuleList.FirstOrDefault(
                                                m => m.Title == _oldNavigationItem.Title);
                                        // This move fires CurrentChanged again, where the false
                                        // flag stops it from navigating back a second time.
                                        Modules.MoveCurrentTo(item);
                                        return;
                                    }

                                    // Resetting the flag here keeps the next user selection from
                                    // being taken for a rollback.
                                    _wasNavigationAllowed = true;
                                    if(Logger.IsDebugEnabled)
                                    {
                                        Logger.Debug(
                                            $"Navigating to the module inside the region'{currentModule.RegionName}' is allowed");
                                    }
                                });
                        }));
            }
            catch(TaskCanceledException)
            {
            }
        }

        #endregion

        #region Fields

        private readonly IUnityContainer _container;
        /// <summary>
        /// Master list of every registered module, independent of permissions; it is rebuilt from
        /// only by the active-user handler.
        /// </summary>
        private readonly ObservableCollection<ModuleNavigationItem> _moduleList =
                new ObservableCollection<ModuleNavigationItem>();

        private readonly ILocalizationService _localizationService;
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Source of the Modules view; changed only on the dispatcher thread in the active-user
        /// handler.
        /// </summary>
        private readonly ObservableCollection<ModuleNavigationItem> _permissionModuleList = new ObservableCollection<ModuleNavigationItem>();
        private ModuleNavigationItem _oldNavigationItem;
        private IPridanexRoleManager _roleManager;
        private bool isNavigationCondensed;
        /// <summary>
        /// True by default so the first selection navigates; set false only by a refused navigation
        /// and consumed by the next CurrentChanged.
        /// </summary>
        private bool _wasNavigationAllowed = true;
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
