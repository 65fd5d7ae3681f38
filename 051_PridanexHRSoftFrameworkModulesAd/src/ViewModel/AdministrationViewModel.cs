/*
 * Hosts the administration screen's list of option pages and keeps the content region in step with
 * the selected page. The constructor subscribes to the event aggregator and then builds
 * OptionsCollection: a general page, a graph page and, when the container resolves one, a device
 * page. Selecting a page through SelectedOptionsPage asks the region manager to show that page's
 * View in the administration content region. The first navigation to this view model selects the
 * first page. When the language changes, each page's display name is looked up again from its
 * stored key.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel
{
    /// <summary>
    /// Navigation-aware view model that also handles language-change events. It owns the page
    /// instances, and each page supplies its own View and display-name key, which this class uses
    /// for navigation and relabeling.
    /// </summary>
    public class AdministrationViewModel : BaseViewModel, INavigationAware, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        #region Fields

        private readonly IPridanexDatabaseManager _databaseManager;

        private readonly IPridanexGeneralDataManager _generalDataManager;
        private readonly ILoadingService _loadingService;
        private readonly IUnityContainer _container;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFocusFindingAlgorithm _focusFindingAlgorithm;
        private readonly ICalnoMexControlManager _imageProcessingControlManager;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexMotionControlManager _motionControlManager;
        private readonly IRegionManager _regionManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly IUpdateManager _updateManager;

        private ICommand _leftButtonDownCommand;
        private ICommand _leftButtonUpCommand;
        private long _pipetteReferncePosition;
        private BaseOptionsViewModel _selectedOptionsPage;

        #endregion

        #region Constructors

        public AdministrationViewModel(IRegionManager regionManager, IPridanexMotionControlManager motionControlManager,
            IPridanexSystemBoardControlManager systemBoardControlManager,
            ICalnoMexControlManager imageProcessingControlManager,
            IPridanexSettingManager settingManager, ILocalizationService localizationService,
            IEventAggregator eventAggregator,
            IDialogService dialogService, IUpdateManager updateManager, IPridanexDatabaseManager databaseManager, ILoadingService loadingService,
            IPridanexGeneralDataManager generalDataManager, IUnityContainer container)
        {
            _regionManager = regionManager;
            _motionControlManager = motionControlManager;
            _systemBoardControlManager = systemBoardControlManager;
            _imageProcessingControlManager = imageProcessingControlManager;
            _settingManager = settingManager;
            _settingManager = settingManager;
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;
            // Subscription happens before InitOptionsCollection runs. The null-conditional in
            // HandleEvent covers an event that arrives while OptionsCollection is still null.
            _eventAggregator.Subscribe(this);

            _dialogService = dialogService;
            _updateManager = updateManager;
            _databaseManager = databaseManager;
            _loadingService = loadingService;
            _generalDataManager = generalDataManager;
            _container = container;
            InitOptionsCollection();
        }

        #endregion

        #region Properties

        public ObservableCollection<BaseOptionsViewModel> OptionsCollection { get; set; }

        public BaseOptionsViewModel SelectedOptionsPage
        {
            get => _selectedOptionsPage;
            set
            {
                // Equal values return early, so reselecting the current page never navigates
                // again. This also makes OnNavigatedTo harmless on an empty collection:
                // FirstOrDefault gives null, the field is already null, and the setter returns
                // before View is read.
                if (_selectedOptionsPage == value) return;
                SetProperty(ref _selectedOptionsPage, value, nameof(SelectedOptionsPage));
                // The navigation target is the view's type name. The factory hands back the page's
                // existing View instance rather than building a new one.
                PrismHelpers.SafeRequestNavigate(_regionManager, "AdministrationContentRegion",
                    _selectedOptionsPage.View.GetType().Name, () => _selectedOptionsPage.View);
            }
        }

        public ICommand StartDetectPixelOffsetCommand { get; }
        public ICommand StartPositionLearningCommand { get; }

        #endregion

        #region Implementations

        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            // Relabeling relies on each page having stored its OptionModelDisplayNameKey when it
            // was built, as the graph and general pages do in their init methods.
            OptionsCollection?.ForEach(item => item.OptionModelDisplayName = _localizationService.GetStringByKey(item.OptionModelDisplayNameKey));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this same instance for any navigation request to
            // this view rather than creating another.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only the first visit picks a page. Later visits keep whatever page was selected
            // before navigating away.
            if (SelectedOptionsPage == null)
                SelectedOptionsPage = OptionsCollection.FirstOrDefault();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Page order in the list is fixed: general options, graph options, then the device page if
        /// one resolves. The first two are built directly with the services they need; the device
        /// page comes from the Unity container.
        /// </summary>
        private void InitOptionsCollection()
        {
            OptionsCollection = new ObservableCollection<BaseOptionsViewModel>
            {
                new HRSoftOptionsViewModel(_systemBoardControlManager, _settingManager, _localizationService,
                    _eventAggregator, _databaseManager),
                new GraphOptionsViewModel(_settingManager, _eventAggregator, _localizationService)
            };

            var deviceOptions = _container.Resolve<BaseDeviceOptionsViewModel>();
            // A null result leaves the list with only the two built-in pages.
            if (deviceOptions != null)
                OptionsCollection.Add(deviceOptions);
        }

        #endregion
    }
}
