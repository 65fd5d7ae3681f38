/*
 * Top-level rework view model that shows the profile selector in ModuleMainRegion. The constructor
 * subscribes to events and puts the workflow into Idle. Navigating here, starting the selector by
 * event, or cancelling a workflow all call ShowProfileSelector. That method lazily creates one
 * ProfileSelectorViewModel, builds a new ProfileSelectorView bound to it on the UI thread, and
 * navigates the region to it. Cancel first removes the WorkflowView from the region. Both event
 * paths pass the active profile as a navigation parameter.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Modules.Rework.Factories;
using Pridanex.HRSoft.Framework.Modules.Rework.View.ProfileSelector;
using Pridanex.HRSoft.Framework.Modules.Rework.View.Workflow;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using log4net;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel
{
  public class ReworkViewModel : BindableBase,
                                 INavigationAware,
                                 IEventHandler<CancelWorkflowEvent>,
                                 IEventHandler<StartProfileSelectorEvent>
  {
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly IDialogService _dialogService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ICalnoMexControlManager _imageProcessingControlManager;
    private readonly ILoadingService _loadingService;
    private readonly ILocalizationService _localizationService;
    private readonly IPridanexMotionControlManager _motionControlManager;
    private readonly IPridanexProfileManager _profileManager;
    private readonly IRegionManager _regionManager;
    private readonly IPridanexSettingManager _settingManager;
    private readonly ISolderManager _solderManager;
    private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
    private readonly IToolbarService _toolbarService;
    private readonly IPridanexGeneralDataManager _generalDataManager;
    private readonly IPridanexUserManager _userManager;
    private readonly IWorkflowManager _workflowManager;
    private readonly IWorkflowStepFactory _workflowStepFactory;

    private ProfileSelectorView _profileSelectorView;

    private ProfileSelectorViewModel _profileSelectorViewModel;

    private IPridanexProfileEntity _selectedProfile;

    private ReworkWorkflowViewModel _workFlowViewModel;

    public ReworkViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ILocalizationService localizationService, IWorkflowManager workflowManager, IPridanexProfileManager profileManager, IWorkflowStepFactory workflowStepFactory, ISolderManager solderManager, IPridanexSettingManager settingManager, IDialogService dialogService, ILoadingService loadingService, IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexMotionControlManager motionControlManager, IPridanexUserManager userManager, ICalnoMexControlManager imageProcessingControlManager, IToolbarService toolbarService, IPridanexGeneralDataManager generalDataManager)
    {
      _regionManager = regionManager;
      _eventAggregator = eventAggregator;
      _localizationService = localizationService;
      _workflowManager = workflowManager;
      _profileManager = profileManager;
      _workflowStepFactory = workflowStepFactory;
      _solderManager = solderManager;
      _settingManager = settingManager;
      _dialogService = dialogService;
      _loadingService = loadingService;
      _systemBoardControlManager = systemBoardControlManager;
      _motionControlManager = motionControlManager;
      _userManager = userManager;
      _imageProcessingControlManager = imageProcessingControlManager;
      _toolbarService = toolbarService;
      _generalDataManager = generalDataManager;

      // Subscription happens once here and OnNavigatedFrom does not undo it, so both event
      // handlers run even while another view fills the region.
      _eventAggregator.Subscribe(this);

      _workflowManager.ChangeWorkflowState(ReworkActionType.Idle);

    }

    public void HandleEvent(CancelWorkflowEvent @event)
    {
      // The workflow view is removed before the selector is shown, so ModuleMainRegion no longer
      // holds it.
      StopWorkflowProcess();

      ShowProfileSelector(useChangedProfile: true);

      if (Logger.IsDebugEnabled)
      {
        Logger.Debug("Work flow is canceled.");
      }
    }

    public void HandleEvent(StartProfileSelectorEvent @event)
    {
      ShowProfileSelector(useChangedProfile: true);
    }

    /// <summary>
    /// Always true, so the region reuses this one instance for every navigation to it.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
      // The null check covers a navigation away before ShowProfileSelector has ever built the
      // selector view model.
      _profileSelectorViewModel?.OnNavigatedFrom(navigationContext);
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      ShowProfileSelector();
    }


    private void ShowProfileSelector(bool useChangedProfile = false)
    {
      // Built once and reused, so every later selector view shares the same view model and its
      // state.
      if (_profileSelectorViewModel == null)
      {
        _profileSelectorViewModel = new ProfileSelectorViewModel(_profileManager, _solderManager, _settingManager,
                                                                 _userManager, _eventAggregator, _localizationService,
                                                                 _dialogService, _systemBoardControlManager,
                                                                 _motionControlManager, _imageProcessingControlManager,
                                                                 _toolbarService, _loadingService, _workflowManager,
                                                                 _regionManager, _workflowStepFactory,_generalDataManager);
      }

      try
      {
        // Invoke runs the block synchronously on the UI thread, where the WPF view must be
        // created. Without an application or dispatcher nothing is shown, but the debug message
        // below is still logged.
        Application.Current?.Dispatcher?.Invoke(() =>
        {
          // A new view is created on each call but bound to the same view model.
          var profileSelectorView = new ProfileSelectorView() { DataContext = _profileSelectorViewModel };

          if (useChangedProfile)
          {
            NavigationParameters parameters = new NavigationParameters();

            // The active profile is read at the moment of navigation and passed under the key
            // "Profile".
            parameters.Add("Profile", _profileManager.ActiveProfile);

            // The region is addressed by name, and the view is registered under its type name,
            // here "ProfileSelectorView".
            _regionManager?.SafeRequestNavigate("ModuleMainRegion", typeof(ProfileSelectorView).Name,
                                             () => profileSelectorView, parameters);
          }
          else
          {
            _regionManager?.SafeRequestNavigate("ModuleMainRegion", typeof(ProfileSelectorView).Name,
                                             () => profileSelectorView);
          }

          OnPropertyChanged("TemperatureProfile");

        });
      }
      catch (TaskCanceledException)
      {
      }

      if (Logger.IsDebugEnabled)
      {
        Logger.Debug("$Profile selector view is shown.");
      }
    }

    private void StopWorkflowProcess()
    {
      // Removes the view registered under the WorkflowView type name from ModuleMainRegion.
      _regionManager?.RemoveByName("ModuleMainRegion", typeof(WorkflowView).Name);
    }
  }
}
