/*
 * Shows the active user's profiles on the rework module's profile selection screen and starts the
 * rework workflow for a chosen profile. Profiles are loaded into a sorted, filtered collection
 * view, and the selection drives the temperature chart, image processing and detail view models.
 * The start command is enabled only when the profile's process steps and the system board and
 * motion control states allow it. Event subscriptions and the manual mode toolbar item are added
 * in OnNavigatedTo and removed in OnNavigatedFrom. A start runs checks, moves the device to its
 * start positions behind loading screens, then swaps this view for the workflow view.
 */
#region Imports

using System;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Pridanex.HRSoft.Framework.Modules.Rework.Factories;
using Pridanex.HRSoft.Framework.Modules.Rework.View.ProfileSelector;
using Pridanex.HRSoft.Framework.Modules.Rework.View.Workflow;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using ProfileViewModel = Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel.ProfileViewModel;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Pridanex.HRSoft.Framework.Common.Common.Events;

#endregion

namespace Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel
{
    /// <summary>
    /// Profile selection view model; it handles active user and profile changes by reloading, and a
    /// workflow start block by storing it in HasFwError.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ExplicitCallerInfoArgument",
         Justification = "Reviewed. Update other properties"), ]
    public class ProfileSelectorViewModel : BaseProfilesViewModel,
        INavigationAware, IEventHandler<PridanexActiveUserChangedEvent>, IEventHandler<PridanexProfileChangedEvent>,
        IEventHandler<DisableWorkflowStartEvent>
    {
        #region Fields

        /// <summary>
        /// General data key; any non-null entry under it counts as standby being active.
        /// </summary>
        private const string STANDBYDATAKEY = "StandbyKey";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexGeneralDataManager _generalDataManager;
        private readonly ICalnoMexControlManager _imageProcessingControlManager;
        private readonly ILoadingService _loadingService;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Created once in the constructor, added to the toolbar in OnNavigatedTo and removed by
        /// name in OnNavigatedFrom.
        /// </summary>
        private readonly IToolbarItem _manualModeToolbarItem;
        private readonly IPridanexMotionControlManager _motionControlManager;
        private readonly IPridanexProfileManager _profileManager;
        private readonly IRegionManager _regionManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ISolderManager _solderManager;

        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly IToolbarService _toolbarService;
        private readonly IPridanexUserManager _userManager;
        private readonly IWorkflowManager _workflowManager;
        private readonly IWorkflowStepFactory _workflowStepFactory;
        /// <summary>
        /// Set from DisableWorkflowStartEvent and reset when a start is refused because of it.
        /// </summary>
        private bool _hasFwError;

        private InfoSideBarArrangeViewModel _manualActions;
        private ProfileSelectorViewModel _profileSelectorViewModel;
        /// <summary>
        /// Backing field of SelectedProfile; the getter may fill it with the first profile without
        /// running the setter.
        /// </summary>
        private IPridanexProfileEntity _selectedProfile;
        /// <summary>
        /// Holds the workflow view model built during navigation so OnNavigatedTo can dispose it on
        /// return.
        /// </summary>
        private ReworkWorkflowViewModel _workFlowViewModel;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The command is created before LoadProfilesOfActiveUserAsync runs, because that method
        /// calls StartWorkflowCommand.RaiseCanExecuteChanged without a null check.
        /// </summary>
        public ProfileSelectorViewModel(IPridanexProfileManager profileManager, ISolderManager solderManager,
            IPridanexSettingManager settingManager, IPridanexUserManager userManager, IEventAggregator eventAggregator, ILocalizationService localizationService, IDialogService dialogService,
            IPridanexSystemBoardControlManager systemBoardControlManager,
            IPridanexMotionControlManager motionControlManager,
            ICalnoMexControlManager imageProcessingControlManager,
            IToolbarService toolbarService,
            ILoadingService loadingService,
            IWorkflowManager workflowManager,
            IRegionManager regionManager,
            IWorkflowStepFactory workflowStepFactory,
            IPridanexGeneralDataManager generalDataManager)
            : base(profileManager, solderManager, eventAggregator, localizationService, dialogService, settingManager,
                systemBoardControlManager)
        {
            _profileManager = profileManager;
            _settingManager = settingManager;
            _userManager = userManager;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _systemBoardControlManager = systemBoardControlManager;
            _motionControlManager = motionControlManager;
            _imageProcessingControlManager = imageProcessingControlManager;
            _toolbarService = toolbarService;
            _loadingService = loadingService;
            _workflowManager = workflowManager;
            _regionManager = regionManager;
            _workflowStepFactory = workflowStepFactory;
            _generalDataManager = generalDataManager;
            _solderManager = solderManager;

            // Commands
            StartWorkflowCommand = DelegateCommand<IPridanexProfileEntity>.FromAsyncHandler(ExecuteStartWorkflowCommandAsync, CanExecutStartWorkflowCommand);
            // Both state objects share one handler, which filters by property name before
            // re-evaluating the start command.
            _systemBoardControlManager.SystemBoardState.PropertyChanged += ConnectedChanged;
            _motionControlManager.MotionControlState.PropertyChanged += ConnectedChanged;

            LoadProfilesOfActiveUserAsync();

            // Manual mode starts closed, and the toolbar item below copies that as its Active
            // flag.
            ManualActions = new InfoSideBarArrangeViewModel(SystemBoardControlManager, _motionControlManager,
                _imageProcessingControlManager, EventAggregator, localizationService, _generalDataManager)
            { ManualModeOpen = false };

            _manualModeToolbarItem = new ToolbarItem(eventAggregator, localizationService, "ManualModeItem",
                "ManualModeToolbarItemKey", "UserActionIcon",
                new DelegateCommand(ExecuteManualMode), PridanexPermissionName.ManualModeToolbar.ToString())
            { Active = ManualActions.ManualModeOpen };
        }

        #endregion Constructors

        #region Properties

        public bool HasFwError
        {
            get { return _hasFwError; }
            set { SetProperty(ref _hasFwError, value); }
        }

        /// <summary>
        /// Gets or sets the manual actions.
        /// </summary>
        /// <value>
        /// The manual actions.
        /// </value>
        public InfoSideBarArrangeViewModel ManualActions
        {
            get { return _manualActions; }
            set { SetProperty(ref _manualActions, value); }
        }

        /// <summary>
        /// The getter falls back to the first loaded profile and caches it; it returns null when
        /// ProfileEntities is null or empty.
        /// </summary>
        public override IPridanexProfileEntity SelectedProfile
        {
            get { return _selectedProfile ?? (_selectedProfile = ProfileEntities?.FirstOrDefault()); }
            protected set
            {
                // Unhooks the previous profile so its ProcessSteps edits stop re-evaluating the
                // start command.
                if (_selectedProfile != null)
                {
                    _selectedProfile.PropertyChanged -= ProfileChanged;
                }

                _selectedProfile = value;

                OnPropertyChanged(nameof(SelectedProfile));

                // With no selection the dependent view models are dropped, and the list is
                // reloaded if profiles still exist, which moves the view back to its first
                // profile.
                if (_selectedProfile == null)
                {
                    ImageProcessingParameterViewModel = null;
                    TemperatureProfile?.Dispose();
                    TemperatureProfile = null;

                    if (ProfileEntities.Count > 0)
                    {
                        LoadProfilesOfActiveUserAsync();
                    }
                }
                else
                {
                    _selectedProfile.PropertyChanged += ProfileChanged;
                    // A clone is kept as the unedited copy; OnNavigatedTo overwrites it right
                    // after this setter runs.
                    SelectedProfileOriginal = _selectedProfile.Clone() as IPridanexProfileEntity;

                    // The old chart view model is disposed before being replaced so it doesn't
                    // stay attached to the event aggregator.
                    TemperatureProfile?.Dispose();
                    TemperatureProfile = new TemperatureProfileViewModel(
                        new ProfileViewModel(_selectedProfile, EventAggregator, SettingManager, LocalizationService),
                        EventAggregator, _settingManager, SolderManager, LocalizationService,
                        graph: TemperatureGraphSelection.Both);

                    ImageProcessingParameterViewModel = new ImageProcessingParameterViewModel(_selectedProfile,
                        _settingManager, _systemBoardControlManager, EventAggregator, calnoMexControlManager: null);
                }

                // The manager, detail view and collection view are updated for null as well as for
                // a real profile.
                _profileManager.SetActiveProfile(_selectedProfile);

                DetailViewModel.Profile = _selectedProfile;
                UpdateBindings();
                Profiles.MoveCurrentTo(_selectedProfile);
            }
        }

        public DelegateCommand<IPridanexProfileEntity> StartWorkflowCommand { get; set; }

        public ReworkWorkflowViewModel WorkFlowViewModel
        {
            get { return _workFlowViewModel; }
            set { SetProperty(ref _workFlowViewModel, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// A null event or one without a time zone shows tab 0 and clears the heater config;
        /// otherwise tab 1 shows that zone's heater config. Nothing happens before
        /// HeaterConfigurationViewModel exists.
        /// </summary>
        public void ChangeTab(SelectedTimeZoneChangedEvent @event)
        {
            if (HeaterConfigurationViewModel == null)
            {
                return;
            }
            if (@event?.SelectedTimeZone == null)
            {
                SelectedTab = 0;
                HeaterConfigurationViewModel.HeaterConfig = null;
                return;
            }
            SelectedTab = 1;
            HeaterConfigurationViewModel.HeaterConfig = @event.SelectedTimeZone?.HeaterConfig;
        }

        public void HandleEvent(DisableWorkflowStartEvent @event)
        {
            // Only stores the flag; the check happens on the next start attempt.
            HasFwError = @event.DisableWorkflowStart;
            _eventAggregator.Publish(new TraceApplicationStatusChangedEvent(TraceApplicationStatus.OutsideWorkflow));
        }

        public void HandleEvent(PridanexActiveUserChangedEvent @event)
        {
            LoadProfilesOfActiveUserAsync();
        }

        public void HandleEvent(PridanexProfileChangedEvent @event)
        {
            LoadProfilesOfActiveUserAsync();
        }

        /// <summary>
        /// Also called with null from StopProfileSelector when a workflow starts, so it must not
        /// rely on the context.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Removes every subscription of this instance, including the three HandleEvent
            // handlers.
            EventAggregator?.Unsubscribe(this);
            _toolbarService?.RemoveItem(_manualModeToolbarItem?.Name);
            base.OnNavigatedFrom(navigationContext);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Application is navigated away from Profile selector view(model)");
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Navigating to Profile selector view(model)");
            }
            // Coming back from a workflow: that view model is told it was left and is disposed
            // before this screen takes over.
            WorkFlowViewModel?.OnNavigatedFrom(null);
            WorkFlowViewModel?.Dispose();

            _toolbarService?.AddItem(_manualModeToolbarItem);

            // Not awaited, so the rest of the navigation runs before the standby call finishes.
            CheckIfStandbyIsActiveAsync();

            // A "Profile" parameter is the profile returned from the workflow, possibly edited.
            var profile = navigationContext.Parameters["Profile"] as IPridanexProfileEntity;
            EventAggregator.Subscribe(this);

            // The list is reloaded and the loaded entry with the same ID is replaced by a clone of
            // the returned profile, so the edits stay in the list.
            if (profile != null)
            {
                IPridanexProfileEntity workflowProfile = profile?.Clone() as IPridanexProfileEntity;
                LoadProfilesOfActiveUserAsync();
                // Found after the reload, so this is the freshly loaded stored copy, kept below as
                // the original.
                IPridanexProfileEntity profileToReplace = ProfileEntities.FirstOrDefault(p => p.ID == workflowProfile?.ID);

                if (workflowProfile != null)
                {
                    var index = ProfileEntities.IndexOf(profileToReplace);
                    if (index >= 0)
                    {
                        ProfileEntities[index] = workflowProfile;
                    }
                }

                // The selection is only replaced when a profile was already selected.
                if (_selectedProfile != null)
                {
                    SelectedProfile = workflowProfile;
                    // Must follow the setter, which sets SelectedProfileOriginal to a clone of
                    // workflowProfile; this puts back the stored copy.
                    SelectedProfileOriginal = profileToReplace;

                    if (workflowProfile != null)
                    {
                        // Marks the returned profile as edited relative to the stored copy.
                        workflowProfile.HasChanged = true;
                    }
                }
            }
            else
            {
                // The ID is taken before the reload so the same profile can be selected again; for
                // example, if ID 7 is gone after reloading, the first profile is selected.
                var tempProfileId = _selectedProfile?.ID;
                LoadProfilesOfActiveUserAsync();
                if (tempProfileId != null)
                {
                    SelectedProfile =
                        ProfileEntities.FirstOrDefault(x => x.ID == tempProfileId) ??
                        ProfileEntities.FirstOrDefault();
                }
            }

            StartWorkflowCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Checks if standby is active.
        /// </summary>
        private async void CheckIfStandbyIsActiveAsync()
        {
            // Only the presence of the entry matters; its content isn't read.
            var standBySetting = _generalDataManager.GetGeneralData(STANDBYDATAKEY);
            if (standBySetting != null)
            {
                // ConfigureAwait(true) brings the publish back onto the captured context.
                await _systemBoardControlManager.SetStandbyAsync(true).ConfigureAwait(true);

                _eventAggregator.Publish(new StandbyChangedEvent(true));
            }
            else
            {
                // Null signals that standby is not active according to the stored data.
                _eventAggregator.Publish(new StandbyChangedEvent(null));
            }
        }

        /// <summary>
        /// Runs when the collection view's current item changes, after the switch to the new item.
        /// </summary>
        protected override async void SelectedProfileChanged(object sender, EventArgs e)
        {
            ChangeTab(null);

            var collectionView = sender as ICollectionView;
            if (SelectedProfile != null)
            {
                // A selected profile that fails IsProfileValid or reports changes via
                // HasProfileChanged is reverted by ReplaceProfileWorkCopyByOriginal.
                if (!IsProfileValid() || HasProfileChanged())
                {
                    ReplaceProfileWorkCopyByOriginal();
                }
            }

            // If the current item isn't a profile entity, the filter is rebuilt and the view moved
            // back to its first item.
            if (collectionView != null && collectionView.CurrentItem != null &&
                !(collectionView.CurrentItem is IPridanexProfileEntity))
            {
                InitializeFilter();
                Profiles.Refresh();
                Profiles.MoveCurrentToFirst();
            }

            base.SelectedProfileChanged(sender, e);
            // The start command is re-evaluated only after a 100 ms pause on the captured context.
            await Task.Delay(100);

            StartWorkflowCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// False for null, for a profile with none of the checked process steps, or when any board
        /// or motion control state flag is false. For example, a Place profile with
        /// PowerBoardOperatingMode false gives false.
        /// </summary>
        private bool CanExecutStartWorkflowCommand(IPridanexProfileEntity profile)
        {
            if (profile == null)
            {
                return false;
            }

            if (!profile.ProcessSteps.HasFlag(PridanexProcessSteps.Inspection) &&
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.UseLocalSolderInspection) &&
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.Inspection) &&
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.Place) &&
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.PreSolderingInspection))
            {
                return false;
            }
            // All seven state values must be true; ConnectedChanged re-evaluates this when most of
            // them change.
            return _systemBoardControlManager.SystemBoardState.Connected &&
                   _motionControlManager.MotionControlState.Connected &&
                   _motionControlManager.MotionControlState.IsMotionControlInitialized &&
                   _systemBoardControlManager.SystemBoardState.ControlBoardOperatingMode &&
                   _systemBoardControlManager.SystemBoardState.PowerBoardOperatingMode &&
                   _systemBoardControlManager.SystemBoardState.HeatingHeadBoardOperatingMode &&
                   _systemBoardControlManager.SystemBoardState.BottomHeaterBoardOperatingMode;
        }

        /// <summary>
        /// Checks if start workflow is allowed.
        /// </summary>
        /// <param name="profile">The profile.</param>
        private async Task<bool> CheckIsStartWorkflowAllowedAsync(IPridanexProfileEntity profile)
        {
            // is start allowed?
            if (profile == null ||
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.Inspection) &&
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.UseLocalSolderInspection) &&
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.Inspection) &&
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.Place) &&
                !profile.ProcessSteps.HasFlag(PridanexProcessSteps.PreSolderingInspection))
            {
                return false;
            }

            // One-shot: the flag is cleared and a warning shown, so the next press goes on unless
            // another event sets it again.
            if (HasFwError)
            {
                HasFwError = false;
                _dialogService?.ShowWarningViewModel("GeneralErrorInfoTitle", "GeneralErrorInfoMessage");
                return false;
            }

            // works teach-in available?

            Tuple<int, int, int, int, int, int> motorPositions =
                await SystemBoardControlManager.GetMotorPositionsAsync(trys: 0)
                    .ConfigureAwait(continueOnCapturedContext: true);

            // Teach-in counts as done only if all six motor positions are non-zero; a result like
            // (120, 0, 80, 40, 15, 30) gives the teach-in warning and blocks the start.
            if ((motorPositions == null) ||
                (motorPositions.Item1 == 0) ||
                (motorPositions.Item2 == 0) ||
                (motorPositions.Item3 == 0) ||
                (motorPositions.Item4 == 0) ||
                (motorPositions.Item5 == 0) ||
                (motorPositions.Item6 == 0))
            {
                _dialogService?.ShowWarningViewModel("TeachInInfoTitle", "TeachInStartWorkflowInfoMessage");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both state objects report here; nameof gives the plain string "Connected", so it matches
        /// the motion control's Connected too.
        /// </summary>
        private void ConnectedChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                //avoid UiAccess error
                if (e.PropertyName == nameof(IPridanexSystemBoardState.Connected) ||
                    e.PropertyName == nameof(IPridanexSystemBoardState.BottomHeaterBoardOperatingMode) ||
                    e.PropertyName == nameof(IPridanexSystemBoardState.ControlBoardOperatingMode) ||
                    e.PropertyName == nameof(IPridanexSystemBoardState.PowerBoardOperatingMode) ||
                    e.PropertyName == nameof(IPridanexSystemBoardState.HeatingHeadBoardOperatingMode) ||
                    e.PropertyName == nameof(IPridanexMotionControlState.IsMotionControlInitialized))
                {
                    // Send is the highest dispatcher priority, and Invoke waits for the UI thread
                    // to run the call.
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        StartWorkflowCommand.RaiseCanExecuteChanged();
                    }, DispatcherPriority.Send);
                }
            }
            catch (TaskCanceledException ex)
            {
                // A TaskCanceledException from the dispatcher call is logged and swallowed so it
                // doesn't leave the state change handler.
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("TaskCanceledException occurs in ConnectedChanged event handler of profile selector view model.", ex);
                }
            }
        }

        /// <summary>
        /// Executes the manual mode.
        /// </summary>
        private void ExecuteManualMode()
        {
            // The toolbar item's Active flag copies the new manual mode state.
            ManualActions.ManualModeOpen = !ManualActions.ManualModeOpen;
            _manualModeToolbarItem.Active = ManualActions.ManualModeOpen;
        }

        /// <exception cref="InvalidOperationException">
        /// </exception>
        private async Task ExecuteStartWorkflowCommandAsync(IPridanexProfileEntity profile)
        {
            // Null returns before any status event is published.
            if (profile == null)
            {
                return;
            }

            // InsideWorkflow is published before the checks run, and no further status is
            // published here if they refuse the start.
            _eventAggregator?.Publish(new TraceApplicationStatusChangedEvent(TraceApplicationStatus.InsideWorkflow, profile.Sensor));

            var checkIsStartWorkflowAllowed = await CheckIsStartWorkflowAllowedAsync(profile)
                    .ConfigureAwait(continueOnCapturedContext: true);

            if (!checkIsStartWorkflowAllowed)
            {
                return;
            }

            await StartReworkProcessAsync(profile).ConfigureAwait(true);

            // StartWorkflow is published only after the device has been prepared and navigation
            // requested.
            _eventAggregator?.Publish(new TraceApplicationStatusChangedEvent(TraceApplicationStatus.StartWorkflow, profile.Sensor));
        }

        private void LoadProfilesOfActiveUserAsync()
        {
            // Without an active user the list is empty. Otherwise the profiles are fetched on a
            // pool thread and the caller blocks on Result; only entries of ProfileType.Profile are
            // kept.
            ProfileEntities = _userManager.ActiveUser == null ? new ObservableCollection<IPridanexProfileEntity>() : new ObservableCollection<IPridanexProfileEntity>(Task.Run(() => ProfileManager.GetAllProfilesOfUserAsync(_userManager.ActiveUser.ID)).Result.Where(p => p.ProfileType == ProfileType.Profile));

            // Handlers come off the old view first so it no longer drives selection once replaced.
            if (Profiles != null)
            {
                Profiles.CurrentChanging -= BeforeSelectedProfileChanged;
                Profiles.CurrentChanged -= SelectedProfileChanged;
            }

            // A new collection instance is created each time, so this returns a new default view.
            Profiles = CollectionViewSource.GetDefaultView(ProfileEntities);
            Profiles.CurrentChanging += BeforeSelectedProfileChanged;
            Profiles.CurrentChanged += SelectedProfileChanged;
            InitializeFilter();
            // Sorted by ProfileName ascending, so "Alpha" comes before "Beta".
            Profiles.SortDescriptions.Add(new SortDescription(nameof(IPridanexProfileEntity.ProfileName),
                ListSortDirection.Ascending));
            // The handlers are already attached, so moving to the first item runs the selection
            // change logic for the new list.
            Profiles.MoveCurrentToFirst();

            StartWorkflowCommand.RaiseCanExecuteChanged();
        }

        private void ProfileChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ProcessSteps edits can change whether the command may run, so other property
            // changes are ignored.
            if (e.PropertyName == nameof(IPridanexProfileEntity.ProcessSteps))
            {
                StartWorkflowCommand.RaiseCanExecuteChanged();
            }
        }

        /// <exception cref="InvalidOperationException">
        /// WorkflowManager must not be null
        /// </exception>
        private async Task<bool> StartReworkProcessAsync(IPridanexProfileEntity profile)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Starting work flow......");
            }

            // Checked after the debug log line, before any loading screen is shown.
            if (_workflowManager == null)
            {
                throw new InvalidOperationException("WorkflowManager must not be null!");
            }

            // Each device step is awaited in order, updating the loading screen text: initialize
            // the workflow, slide the vision box in, reference the motors, center the tray.
            await _loadingService.ShowLoadingScreenAsync("InitializeDeviceLoadingMessage",
                    PridanexActionType.UserAction)
                .ConfigureAwait(true);

            await _workflowManager.InitializeWorkflowAsync().ConfigureAwait(true);

            // The vision box wait and its hint only happen when the box isn't already in its
            // inactive position.
            if (_systemBoardControlManager.SystemBoardState.VisionBoxPosition !=
                PridanexVisionBoxPositionType.InactivePosition)
            {
                await _loadingService.ShowLoadingScreenAsync("VisionboxSlideInHintText",
                        PridanexActionType.DeviceAction)
                    .ConfigureAwait(true);
                await _systemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync().ConfigureAwait(true);
            }

            await _motionControlManager.ReferenceMotorsAsync().ConfigureAwait(true);

            // The tray is only moved when it isn't already centered.
            if (_systemBoardControlManager.SystemBoardState.TrayPosition != PridanexTrayPositionType.Center)
            {
                await _loadingService.ShowLoadingScreenAsync("MoveTrayTableToCenterPosition",
                        PridanexActionType.DeviceAction)
                    .ConfigureAwait(true);
                await _systemBoardControlManager.WaitForTrayTableInCenterPositionAsync().ConfigureAwait(true);
            }

            await _loadingService.HideLoadingScreenAsync().ConfigureAwait(true);

            // Removes this view and runs OnNavigatedFrom, which unsubscribes events and removes
            // the toolbar item before the workflow view appears.
            StopProfileSelector();

            // Any existing workflow view is removed first, so the delegate below builds a fresh
            // view model.
            _regionManager
                ?.RemoveByName("ModuleMainRegion", typeof(WorkflowView).Name);
            _regionManager
                ?.SafeRequestNavigate("ModuleMainRegion", typeof(WorkflowView).Name, getContentDelegate: () =>
                {
                    // Stored in WorkFlowViewModel so a later return to this screen can notify and
                    // dispose it.
                    WorkFlowViewModel = new ReworkWorkflowViewModel(_profileManager, _regionManager, _eventAggregator, _workflowManager,
                        _workflowStepFactory, _solderManager, _dialogService, _systemBoardControlManager, _settingManager, _localizationService);

                    return new WorkflowView
                    {
                        DataContext = WorkFlowViewModel
                    };
                });

            // With placement on, solve-out off and tape supply, the workflow begins with the
            // conveyor lift step; every other case starts the rework process directly.
            if (!(IsSolveOutActive) && IsPlacementActive &&
                SelectedProfile.ComponentSupplyType == SupplyType.Tape)
            {
                return _workflowManager.ChangeWorkflowState(ReworkActionType.ConveyorLiftUpForStart);
            }
            return _workflowManager.ChangeWorkflowState(ReworkActionType.StartReworkProcess);
        }

        private void StopProfileSelector()
        {
            // The main region's profile selector view is removed before the navigation teardown
            // runs.
            _regionManager?.RemoveByName("ModuleMainRegion", typeof(ProfileSelectorView).Name);

            OnNavigatedFrom(null);
        }

        /// <summary>
        /// Tells the view that these five process-step flags may have new values after the
        /// selection changed.
        /// </summary>
        private void UpdateBindings()
        {
            OnPropertyChanged(nameof(IsInspectionActive));
            OnPropertyChanged(nameof(IsPlacementActive));
            OnPropertyChanged(nameof(IsSolveInActive));
            OnPropertyChanged(nameof(IsSolveOutActive));
            OnPropertyChanged(nameof(IsBeforeSolderInspectionActive));
        }

        #endregion Methods
    }
}
