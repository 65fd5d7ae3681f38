/*
 * Loads archived process records for a date window from the archive manager and shows them through
 * a collection view that is sorted newest first and filtered by the search text. It also tracks
 * the selected record, which drives the process-step flags, the localized pipette text and the
 * chart command. On navigation in, it fills the additional region with a companion view and
 * reloads only when the stored count for the window differs from the count held. Changing either
 * date bound queries again and rebuilds the view through InitArchiveList. ShowChartCommand
 * navigates the main region to a graph view that is reused across calls.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Archive.UI.View;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Localization;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.ViewModel
{
    /// <summary>
    /// As an INavigationAware target whose IsNavigationTarget always returns true, this instance is
    /// reused by Prism, so the loaded entries, date window and selection persist between visits.
    /// </summary>
    public class ArchiveListViewModel : BaseViewModel, INavigationAware
    {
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
        private readonly IPridanexUserManager _userManager;

        /// <summary>
        /// Replaced with a new instance each time the additional region's view factory in
        /// OnNavigatedTo runs.
        /// </summary>
        private ArchiveListAdditionalViewModel _additionalGraphViewModel;

        private ObservableCollection<IPridanexArchiveEntity> _archiveEntities;

        private string _archiveSearchText;

        private ICommand _reloadItemsFromDbCommand;
        private IPridanexArchiveEntity _selectedArchiveEntry;

        private DelegateCommand _showChartCommand;

        /// <summary>
        /// The search-text subscription in OnNavigatedTo refreshes this field directly, so it acts
        /// on whichever view is current at the time the text changes.
        /// </summary>
        private ICollectionView _sortedArchiv;

        /// <summary>
        /// The graph view and its view model are created on the first chart navigation and then
        /// reused for every later one.
        /// </summary>
        private ArchiveGraphViewModel _viewModel;
        private ArchiveGraphView _view;
        private string _pipette;


        /// <summary>
        /// The default window runs from midnight three days ago to 23:59 of the day of construction.
        /// </summary>
        private DateTime _dateFromPast = DateTime.Today.AddDays(-3);
        private DateTime _dateToFutureOrToday = DateTime.Today.AddHours(23).AddMinutes(59);

        /// <summary>
        /// Only stores the injected services; no data is loaded until OnNavigatedTo runs.
        /// </summary>
        public ArchiveListViewModel(IPridanexArchiveManager archiveManager,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IPridanexSettingManager settingManager,
            ISolderManager solderManager,
            IUnityContainer unityContainer,
            ILocalizationService localizationService,
            IPridanexSystemBoardControlManager systemBoardControlManager,
            IDialogService dialogService,
            IPridanexProfileManager profileManager)
        {
            _archiveManager = archiveManager;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _settingManager = settingManager;
            _solderManager = solderManager;
            _unityContainer = unityContainer;
            _localizationService = localizationService;
            _systemBoardControlManager = systemBoardControlManager;
            _dialogService = dialogService;
            _profileManager = profileManager;
        }

        public ObservableCollection<IPridanexArchiveEntity> ArchiveEntities
        {
            get
            {
                return _archiveEntities;
            }
            set
            {
                SetProperty(ref _archiveEntities, value);
            }
        }

        public string ArchiveSearchText
        {
            get
            {
                return _archiveSearchText;
            }
            set
            {
                SetProperty(ref _archiveSearchText, value);
            }
        }

        public DateTime DateFromPast
        {
            get
            {
                return _dateFromPast;
            }
            set
            {
                // A start later than the current end is ignored without any change notification,
                // e.g. with the end at 10 Mar 23:59, a pick of 12 Mar is dropped.
                if (value <= DateToFutureOrToday)
                {
                    SetProperty(ref _dateFromPast, value);
                    // The query end is extended ten hours past the end bound, so an end of 10 Mar
                    // 23:59 fetches up to 11 Mar 09:59; .Result blocks until the task completes.
                    var listToDisplay = new ObservableCollection<IPridanexArchiveEntity>(_archiveManager.GetArchiveByTimeSpanAsync(DateFromPast, DateToFutureOrToday.AddHours(10)).Result);
                    ArchiveEntities?.Clear();
                    ArchiveEntities = listToDisplay;
                    // A new collection needs a new default view, so sorting and filtering are set
                    // up again here.
                    InitArchiveList(listToDisplay);
                }
            }
        }

        public DateTime DateToFutureOrToday
        {
            get
            {
                return _dateToFutureOrToday;
            }

            set
            {
                // Compares dates only: the end day may not be after today nor before the start's
                // day, and any other value is ignored.
                if (value.Date <= DateTime.Now.Date && value.Date >= DateFromPast.Date)
                {
                    // The stored end is normalized to 23:59 of the chosen day, e.g. 5 Mar 08:00
                    // becomes 5 Mar 23:59, so the whole day is included.
                    SetProperty(ref _dateToFutureOrToday, value.Date.AddHours(23).AddMinutes(59));
                    var listToDisplay = new ObservableCollection<IPridanexArchiveEntity>(_archiveManager.GetArchiveByTimeSpanAsync(DateFromPast, DateToFutureOrToday).Result);
                    ArchiveEntities?.Clear();
                    ArchiveEntities = listToDisplay;
                    InitArchiveList(listToDisplay);

                }
            }
        }

        /// <summary>
        /// These flag properties have no setters and are read again only when UpdateBindings raises
        /// their notifications after a selection change.
        /// </summary>
        public bool IsBeforeSolderInspectionActive
        {
            get
            {
                // Bound to the PreSolderingInspection flag, not Inspection. HasFlag is true
                // only when all bits of that flag are set.
                if (SelectedArchiveEntry?.Profile != null && SelectedArchiveEntry.Profile.ProcessSteps.HasFlag(PridanexProcessSteps.PreSolderingInspection))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsInspectionActive
        {
            get
            {
                // Bound to the Inspection flag.
                if (SelectedArchiveEntry?.Profile != null && SelectedArchiveEntry.Profile.ProcessSteps.HasFlag(PridanexProcessSteps.Inspection))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsPlacementActive
        {
            get
            {
                if (SelectedArchiveEntry?.Profile != null && SelectedArchiveEntry.Profile.ProcessSteps.HasFlag(PridanexProcessSteps.Place))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reflects the Solder process step.
        /// </summary>
        public bool IsSolveInActive
        {
            get
            {
                if (SelectedArchiveEntry?.Profile != null && SelectedArchiveEntry.Profile.ProcessSteps.HasFlag(PridanexProcessSteps.Solder))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reflects the Desolder process step.
        /// </summary>
        public bool IsSolveOutActive
        {
            get
            {
                if (SelectedArchiveEntry?.Profile != null && SelectedArchiveEntry.Profile.ProcessSteps.HasFlag(PridanexProcessSteps.Desolder))
                {
                    return true;
                }
                return false;
            }
        }

        public ICommand ReloadItemsFromDbCommand
        {
            get
            {
                // Created once, on first access.
                return _reloadItemsFromDbCommand ?? (_reloadItemsFromDbCommand = new DelegateCommand(ExecuteReloadItemsFromDbCommand));
            }
        }

        public IPridanexArchiveEntity SelectedArchiveEntry
        {
            get
            {
                return _selectedArchiveEntry;
            }
            set
            {
                // A null assignment is ignored, so clearing the selection in the UI leaves the
                // previous entry selected and its flags unchanged.
                if (value != null)
                {
                    SetProperty(ref _selectedArchiveEntry, value);
                    // The profile's pipette value is cast to byte and looked up as a PipetteType
                    // name, and that name serves as the localization key; the selected entry's
                    // Profile is dereferenced here.
                    Pipette = _localizationService.GetStringByKey(Enum.GetName(typeof(PipetteType), (byte)SelectedArchiveEntry.Profile.Pipette));
                    // CanShowChartCommand depends on the selected entry, so bound controls must
                    // query it again.
                    ShowChartCommand.RaiseCanExecuteChanged();
                    UpdateBindings();
                }
            }
        }
        public string Pipette
        {
            get { return _pipette; }
            set { SetProperty(ref _pipette, value); }
        }
        public DelegateCommand ShowChartCommand
        {
            get
            {
                return _showChartCommand ?? (_showChartCommand = new DelegateCommand(ExecuteShowChartCommand, CanShowChartCommand));
            }
        }

        public ICollectionView SortedArchive
        {
            get
            {
                return _sortedArchiv;
            }
            set
            {
                SetProperty(ref _sortedArchiv, value);
            }
        }
        /// <summary>
        /// Sorts by CreationDate descending, applies ArchiveFilter and makes the newest matching
        /// record current. The callers shown always pass a freshly created collection, so each gets
        /// a view without earlier sort descriptions.
        /// </summary>
        public void InitArchiveList(ObservableCollection<IPridanexArchiveEntity> list)
        {
            SortedArchive = CollectionViewSource.GetDefaultView(list);
            SortedArchive.SortDescriptions.Add(new SortDescription("CreationDate", ListSortDirection.Descending));
            SortedArchive.Filter = ArchiveFilter;
            SortedArchive.MoveCurrentToFirst();
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Passes this view model to the additional view under the key "viewModel".
            NavigationParameters navigationParams = new NavigationParameters { { "viewModel", this } };
            // The factory builds the companion view with a new ArchiveListAdditionalViewModel as
            // its DataContext when the region needs a view.
            PrismHelpers.SafeRequestNavigate(_regionManager, "ArchiveAdditionalRegion", "ArchiveListAdditionalView", () =>
            {
                var archiveListAdditionalView = new ArchiveListAdditionalView();
                _additionalGraphViewModel = new ArchiveListAdditionalViewModel();
                archiveListAdditionalView.DataContext = _additionalGraphViewModel;
                return archiveListAdditionalView;

            }, navigationParams);

            // Counts records with the end bound normalized to 23:59. When the count equals the
            // number already held, e.g. 12 and 12, the existing list, view and selection are kept.
            int newDbEntries = _archiveManager.GetCountAsync(DateFromPast, DateToFutureOrToday.Date.AddHours(23).AddMinutes(59)).Result;
            if (ArchiveEntities == null || ArchiveEntities.Count != newDbEntries)
            {
                ArchiveEntities = new ObservableCollection<IPridanexArchiveEntity>(_archiveManager.GetArchiveByTimeSpanAsync(DateFromPast, DateToFutureOrToday).Result);
                SortedArchive = CollectionViewSource.GetDefaultView(_archiveEntities);
                SortedArchive.SortDescriptions.Add(new SortDescription("CreationDate", ListSortDirection.Descending));
                // Turns this object's own PropertyChanged event into an observable stream.
                var filterStream = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                     h => PropertyChanged += h,
                     h => PropertyChanged -= h);

                // Only ArchiveSearchText changes pass. Refresh re-runs ArchiveFilter over every
                // entry, and the first remaining row becomes current.
                filterStream?.Where(x => x.EventArgs.PropertyName.Equals("ArchiveSearchText")).Subscribe(x =>
                {
                    _sortedArchiv.Refresh();
                    _sortedArchiv.MoveCurrentToFirst();
                });
                SortedArchive.Filter = ArchiveFilter;
                SortedArchive.MoveCurrentToFirst();
            }
        }

        /// <summary>
        /// A blank search keeps everything. Otherwise profile, user, component and board names
        /// match as case-insensitive substrings, while TrackingID must equal the text exactly, case
        /// included. For example, "ab" matches the profile "Lab-1", but a TrackingID only if it is
        /// "ab". A null item is kept.
        /// </summary>
        private bool ArchiveFilter(object item)
        {
            if (!string.IsNullOrWhiteSpace(ArchiveSearchText))
            {
                var archiveEntry = (IPridanexArchiveEntity)item;

                if (archiveEntry != null)
                    return archiveEntry.ProfileName.ToUpper().Contains(ArchiveSearchText.ToUpper()) || 
                           archiveEntry.TrackingID == ArchiveSearchText || 
                           archiveEntry.UserName.ToUpper().Contains(ArchiveSearchText.ToUpper()) || 
                           archiveEntry.ComponentName.ToUpper().Contains(ArchiveSearchText.ToUpper()) || 
                           archiveEntry.BoardName.ToUpper().Contains(ArchiveSearchText.ToUpper());
                return true;
            }
            return true;
        }

        /// <summary>
        /// The stored profile string is deserialized each time the command's availability is
        /// queried. The chart is offered when either the solder or desolder graph list is present,
        /// even if it is empty.
        /// </summary>
        private bool CanShowChartCommand()
        {
            if (SelectedArchiveEntry == null)
            {
                return false;
            }

#pragma warning disable CS0618
            var profile = SerializationHelper.Deserialize<WorkflowArchiveData>(SelectedArchiveEntry.SerializedProfile);
#pragma warning restore CS0618
            if (profile.ActualSolderGraphs == null && profile.ActualDesolderGraphs == null)
            {
                return false;
            }
            return true;
        }

        private void ExecuteReloadItemsFromDbCommand()
        {
        }

        private void ExecuteShowChartCommand()
        {
            if (SelectedArchiveEntry == null)
                return;
            // The selected entry travels to the graph view as the "ArchiveEntry" navigation
            // parameter.
            NavigationParameters navigationParams = new NavigationParameters { { "ArchiveEntry", SelectedArchiveEntry } };
            PrismHelpers.SafeRequestNavigate(_regionManager, "ArchiveMainRegion", "ArchiveGraphView", () =>
            {
                // The view and view model are created only when missing; the final assignment
                // below binds them on every path.
                if (_view != null)
                    _view.DataContext = _viewModel;
                else
                    _view = new ArchiveGraphView();

                if(_viewModel != null)
                    _view.DataContext = _viewModel;
                else
                    _viewModel = new ArchiveGraphViewModel(
                    _eventAggregator,
                    _settingManager,
                    _solderManager,
                    _unityContainer,
                    _regionManager,
                    _profileManager,
                    _localizationService,
                    _systemBoardControlManager,
                    _dialogService,
                    _archiveManager);
                _view.DataContext = _viewModel;
                return _view;
            }, navigationParams);
        }

        /// <summary>
        /// Raises change notifications for all five process-step flags so their bindings re-read
        /// them for the new selection.
        /// </summary>
        private void UpdateBindings()
        {
            OnPropertyChanged("IsInspectionActive");
            OnPropertyChanged("IsPlacementActive");
            OnPropertyChanged("IsSolveInActive");
            OnPropertyChanged("IsSolveOutActive");
            OnPropertyChanged("IsBeforeSolderInspectionActive");
        }
    }
}
