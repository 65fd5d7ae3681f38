/*
 * Builds the archive list view and its ArchiveListViewModel once, handing on the services it
 * receives, and shows that same view in the main archive region on each navigation. Because the
 * view and its view model live as long as this instance, the loaded list, date range and search
 * text persist between visits.
 */
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Archive.UI.View;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Localization;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.ViewModel
{
    public class ArchiveViewModel : BaseViewModel, INavigationAware
    {
        private readonly ArchiveListAdditionalView _additionalView;
        private readonly ArchiveListView _archiveListView;
        private readonly ArchiveListViewModel _archiveListViewModel;
        private readonly IPridanexArchiveManager _archiveManager;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexProfileManager _profileManager;

        private readonly IRegionManager _regionManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ISolderManager _solderManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly IUnityContainer _unityContainer;
        private readonly IPridanexSystemBoardControlManager unknown;

        private ICommand _testCommandArchiv;

        /// <summary>
        /// The list view model is constructed directly rather than resolved from the container. It
        /// gets the same ten services in the order its constructor expects, and the additional view
        /// built here shares that view model as its DataContext.
        /// </summary>
        public ArchiveViewModel(IRegionManager regionManager, IPridanexArchiveManager archiveManager, IEventAggregator eventAggregator, IPridanexSettingManager settingManager, ISolderManager solderManager, IUnityContainer unityContainer, ILocalizationService localizationService, IPridanexSystemBoardControlManager systemBoardControlManager, IDialogService dialogService, IPridanexProfileManager profileManager)
        {
            _regionManager = regionManager;
            _archiveManager = archiveManager;
            _eventAggregator = eventAggregator;
            _settingManager = settingManager;
            _solderManager = solderManager;
            _unityContainer = unityContainer;
            _localizationService = localizationService;
            _systemBoardControlManager = systemBoardControlManager;
            _dialogService = dialogService;
            _profileManager = profileManager;
            _archiveListView = new ArchiveListView();
            _archiveListViewModel = new ArchiveListViewModel
                (_archiveManager, _regionManager,
                 _eventAggregator, _settingManager,
                 _solderManager, _unityContainer,
                 _localizationService, _systemBoardControlManager,
                 _dialogService, _profileManager);
            _archiveListView.DataContext = _archiveListViewModel;
            _additionalView = new ArchiveListAdditionalView { DataContext = _archiveListViewModel };

        }

        /// <summary>
        /// A plain notifying property that holds whatever command is assigned to it and is null
        /// until then.
        /// </summary>
        public ICommand TestCommandArchiv
        {
            get
            {
                return _testCommandArchiv;
            }
            set
            {
                SetProperty(ref _testCommandArchiv, value);
            }
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for each navigation to it, which keeps the
        /// cached list view and its state.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The factory returns the cached list view instead of a new one, and no navigation
        /// parameters are passed, so every visit shows the same list view with its existing state.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            PrismHelpers.SafeRequestNavigate(_regionManager, "ArchiveMainRegion",
                "ArchiveListView", () =>
            {
                return _archiveListView;
            }, null);
        }
    }
}
