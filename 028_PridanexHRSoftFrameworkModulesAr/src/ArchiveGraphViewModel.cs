/*
 * Shows one archived soldering workflow's recorded temperature curves on a chart. The user can
 * switch between the desolder and solder curve sets, export both sets to a CSV file and navigate
 * back to the archive list. OnNavigatedTo fills the additional region, then InitializeChart
 * deserializes the entry into Data, copies its curve lists into DesolderGraphes and SolderGraphes,
 * builds a fresh TemperatureProfile and loads the chosen set. The Selection setter and the export
 * read those copies, and OnNavigatedFrom tears the chart down. OnNavigatedFrom expects Data and
 * the additional view model to have been set by an earlier navigation with parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Modules.Archive.UI.View;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Microsoft.Win32;

namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.ViewModel
{
    public class ArchiveGraphViewModel : BaseProfilesViewModel, INavigationAware
    {
        /// <summary>
        /// Sixteen fixed column names. Each data row starts with the selection name and a rounded
        /// time, then has one value per curve in list order, so a cell matches its header name only
        /// where the curve order matches this order.
        /// </summary>
        private const string CSV_HEADER = "Selection;Time;TC1;TC2;TC3;IRS;TC INFRARED COIL;TC HOT AIR COIL;TC HOT AIR;TC BOTTOM HEATER;HEATER LEFT BOTTOM;HEATER CENTER BOTTOM;HEATER RIGHT BOTTOM;HEATER IR EMITTER;HEATER HOT AIR OUTPUT;FAN ROTATION";

        private readonly IEventAggregator _eventAggregator;
        private readonly ArchiveListAdditionalView _listAdditionalView;
        private readonly ArchiveListAdditionalViewModel _listAdditionalViewModel;
        private readonly ArchiveListView _listView;
        private readonly ArchiveListViewModel _listViewModel;
        private readonly IRegionManager _regionManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ISolderManager _solderManager;
        private readonly IUnityContainer _unityContainer;
        /// <summary>
        /// Created inside the view factory passed to SafeRequestNavigate in OnNavigatedTo, and used
        /// again by OnNavigatedFrom.
        /// </summary>
        private ArchiveGraphAdditionalViewModel _additionalGraphViewModel;
        private IPridanexArchiveEntity _archiveEntity;
        private ICommand _closeChartCommand;
        private DelegateCommand _exportCsvCommand;
        private bool _isDesolderVisible = true;
        private bool _isHeaterConfigEnabledSame;
        private bool _isLiveMode;
        private bool _isSolderVisible = true;
        /// <summary>
        /// Backing field for SelectedProfile, set from the archived profile in InitializeChart.
        /// </summary>
        private IPridanexProfileEntity _selectedProfile;
        /// <summary>
        /// Starts at DesolderGraph. Because the Selection setter returns early on an equal value,
        /// assigning DesolderGraph in InitializeChart changes nothing on the chart, and InitializeChart
        /// loads the curves itself afterwards.
        /// </summary>
        private TemperatureGraphSelection _selection = TemperatureGraphSelection.DesolderGraph;
        private ArchiveGraphAdditionalView _view;

        /// <summary>
        ///     Constructor
        /// </summary>
        public ArchiveGraphViewModel(IEventAggregator eventAggregator, IPridanexSettingManager settingManager,
            ISolderManager solderManager, IUnityContainer unityContainer, IRegionManager regionManager,
            IPridanexProfileManager profileManager, ILocalizationService localizationService,
            IPridanexSystemBoardControlManager systemBoardControlManager, IDialogService dialogService,
            IPridanexArchiveManager archiveManager)
            : base(
                profileManager, solderManager, eventAggregator, localizationService, dialogService, settingManager,
                systemBoardControlManager)
        {
            _eventAggregator = eventAggregator;
            _settingManager = settingManager;
            _solderManager = solderManager;
            _unityContainer = unityContainer;
            _regionManager = regionManager;

            // The list views and their view models are built here rather than resolved from the
            // container; _listView is kept so the close command navigates back to this same
            // instance every time.
            _listView = new ArchiveListView();
            _listViewModel = new ArchiveListViewModel(
                archiveManager, _regionManager, _eventAggregator, 
                _settingManager, _solderManager, _unityContainer, 
                localizationService, systemBoardControlManager, dialogService, profileManager);
            _listView.DataContext = _listViewModel;

            _listAdditionalView = new ArchiveListAdditionalView();
            _listAdditionalViewModel = new ArchiveListAdditionalViewModel();
            _listAdditionalView.DataContext = _listAdditionalViewModel;
        }

        /// <summary>
        ///     Command to close the graph 
        /// </summary>
        public ICommand CloseChartCommand
            => _closeChartCommand ?? (_closeChartCommand = new DelegateCommand(ExecuteCloseChartCommand));

        /// <summary>
        /// Snapshot deserialized from the selected archive entry in InitializeChart;
        /// OnNavigatedFrom clears its curve lists, so they hold data only between the two
        /// navigation calls.
        /// </summary>
        public WorkflowArchiveData Data { get; set; }

        /// <summary>
        /// Copy of Data.ActualDesolderGraphs, made only when that list has at least one curve.
        /// Otherwise it is empty.
        /// </summary>
        public ObservableCollection<IActualGraph> DesolderGraphes { get; set; }

        /// <summary>
        ///     Command to export the flow curves to a csv file
        /// </summary>
        public DelegateCommand ExportCsvCommand
            => _exportCsvCommand ?? (_exportCsvCommand = new DelegateCommand(ExecuteExportCsvCommand));

        /// <summary>
        ///     Is desolder visible
        /// </summary>
        public bool IsDesolderVisible
        {
            get { return _isDesolderVisible; }
            set { SetProperty(ref _isDesolderVisible, value); }
        }

        /// <summary>
        ///     Is heater config visible
        /// </summary>
        public bool IsHeaterConfigEnabledSame
        {
            // The getter reads the base class's IsHeaterConfigTabEnabled; the setter ignores the
            // value and sets IsHeaterConfigEnabled to true, so assigning false also sets it to
            // true.
            get { return IsHeaterConfigTabEnabled; }
            set { IsHeaterConfigEnabled = true; }
        }

        /// <summary>
        ///     Is solder visible
        /// </summary>
        public bool IsSolderVisible
        {
            get { return _isSolderVisible; }
            set { SetProperty(ref _isSolderVisible, value); }
        }

        /// <summary>
        /// Set from the "ArchiveEntry" navigation parameter in InitializeChart; its
        /// SerializedProfile supplies Data and its Profile feeds the chart's ProfileViewModel.
        /// </summary>
        public IPridanexArchiveEntity SelectedArchiveEntry { get; set; }

        /// <summary>
        ///     Selected profile
        /// </summary>
        public override IPridanexProfileEntity SelectedProfile
        {
            get { return _selectedProfile; }
            protected set { SetProperty(ref _selectedProfile, value); }
        }

        /// <summary>
        ///     Selected temperature graph
        /// </summary>
        public TemperatureGraphSelection Selection
        {
            get { return _selection; }
            set
            {
                // Returning on an equal value keeps repeated assignments from reloading the
                // curves.
                if (Selection == value)
                {
                    return;
                }

                // The branch is chosen by the current value, before the new one is stored. Leaving
                // DesolderGraph loads the solder copies and solder target, and leaving SolderGraph
                // loads the desolder copies and desolder target. Example: current DesolderGraph,
                // value SolderGraph, so the chart gets clones of SolderGraphes.
                if (Selection == TemperatureGraphSelection.DesolderGraph)
                {
                    // When the archive has no solder list, the setter returns before SetProperty,
                    // so Selection keeps its old value and the chart is unchanged.
                    if (Data?.ActualSolderGraphs == null) return;
                    // Live mode is switched off and back on around the curve swap, the same
                    // sequence InitializeChart uses when it loads curves.
                    TemperatureProfile.IsLiveMode = false;
                    TemperatureProfile.IsLiveMode = true;
                    // Old curves are hidden before the collection is cleared and replaced by fresh
                    // clones, so the chart never holds the point collections of SolderGraphes
                    // itself.
                    TemperatureProfile.ActualGraphs.ForEach(x => x.Show = false);
                    TemperatureProfile.ActualGraphs.Clear();
                    TemperatureProfile.ActualGraphs = ClonedGraphes(SolderGraphes);
                    TemperatureProfile.ActualGraphs.ForEach(x => x.Show = true);
                    TemperatureProfile.Profile.DesolderTargetGraph.Show = false;
                    TemperatureProfile.Profile.SolderTargetGraph.Show = true;
                }

                if (Selection == TemperatureGraphSelection.SolderGraph)
                {
                    // As above: a missing desolder list ends the setter with Selection unchanged.
                    if (Data?.ActualDesolderGraphs == null) return;
                    TemperatureProfile.IsLiveMode = false;
                    TemperatureProfile.IsLiveMode = true;
                    TemperatureProfile.ActualGraphs.ForEach(x => x.Show = false);
                    TemperatureProfile.ActualGraphs.Clear();
                    TemperatureProfile.ActualGraphs = ClonedGraphes(DesolderGraphes);
                    TemperatureProfile.ActualGraphs.ForEach(x => x.Show = true);
                    TemperatureProfile.Profile.SolderTargetGraph.Show = false;
                    TemperatureProfile.Profile.DesolderTargetGraph.Show = true;
                }

                // Stored last, after the chart already shows the new set; either early return
                // above leaves it unchanged.
                SetProperty(ref _selection, value);
            }
        }

        /// <summary>
        /// Copy of Data.ActualSolderGraphs when that list has at least one curve, otherwise empty;
        /// it is the source for the chart when switching and for the export.
        /// </summary>
        public ObservableCollection<IActualGraph> SolderGraphes { get; set; }


        /// <summary>
        ///     <see cref="INavigationAware.OnNavigatedFrom" />
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Teardown order: hide and clear the chart's curves, clear the archive's curve lists,
            // then dispose the chart view model. Data and _additionalGraphViewModel must be
            // non-null here, or these lines throw a NullReferenceException.
            base.OnNavigatedFrom(navigationContext);
            TemperatureProfile.IsLiveMode = false;
            TemperatureProfile.ActualGraphs.ForEach(x => x.Show = false);
            TemperatureProfile.ActualGraphs.Clear();
            // These are Data's own lists, not the clones on the chart, so both the source lists
            // and the chart copies end up empty.
            Data.ActualDesolderGraphs?.Clear();
            Data.ActualSolderGraphs?.Clear();
            TemperatureProfile.Dispose();

            _additionalGraphViewModel.OnNavigatedFrom(navigationContext);
        }

        /// <summary>
        ///     <see cref="INavigationAware.OnNavigatedTo" />
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Without parameters there is no archive entry to show, so the additional region and
            // the chart are left as they were.
            if (!navigationContext.Parameters.Any()) return;

            // Hands this view model to the additional view under the key "viewModel".
            var parameters = new NavigationParameters
            {
                { "viewModel", this }
            };

            // The factory builds the additional view and a new ArchiveGraphAdditionalViewModel,
            // and assigns _additionalGraphViewModel as a side effect that OnNavigatedFrom depends
            // on.
            PrismHelpers.SafeRequestNavigate(_regionManager, "ArchiveAdditionalRegion", "ArchiveGraphAdditionalView",
                () =>
                {
                    var view = new ArchiveGraphAdditionalView();
                    _additionalGraphViewModel = new ArchiveGraphAdditionalViewModel(_eventAggregator);
                    view.DataContext = _additionalGraphViewModel;
                    return view;
                }, parameters);

            InitializeChart(navigationContext);
        }

        /// <summary>
        /// Deep copy: each source curve becomes a new TemperatureChartActualGraphViewModel with its
        /// own point collection, Show set to true and a label looked up by chart type rather than
        /// copied. A null source yields an empty collection, so callers may pass a missing archive
        /// list without a check.
        /// </summary>
        private ObservableCollection<IActualGraph> ClonedGraphes(ObservableCollection<IActualGraph> actualGraphs)
        {
            var myGraphes = new ObservableCollection<IActualGraph>();

            if (actualGraphs == null) return myGraphes;
            foreach (var graph in actualGraphs)
            {
                var newActualGraph = new TemperatureChartActualGraphViewModel();
                var pointArray = new ObservableCollection<Point>();

                // Points are copied one by one into new Point values, so changes to the copy's
                // collection leave the source untouched.
                foreach (var point in graph.ActualPoints)
                {
                    pointArray.Add(new Point(point.X, point.Y));
                }

                newActualGraph.Show = true;
                newActualGraph.ChartType = graph.ChartType;
                newActualGraph.Color = graph.Color;
                // The label comes from GetGraphLabel, so it is null for chart types that method
                // does not map.
                newActualGraph.Label = GetGraphLabel(graph.ChartType);
                newActualGraph.Thickness = graph.Thickness;
                newActualGraph.ActualPoints = pointArray;

                myGraphes.Add(newActualGraph);
            }
            return myGraphes;
        }

        /// <summary>
        /// Maps a chart type to a localized label by resource key; unlisted types give null, and a
        /// null LocalizationService gives null for every type.
        /// </summary>
        private string GetGraphLabel(PridanexChartType ct)
        {
            switch (ct)
            {
                case PridanexChartType.TC1:
                    return LocalizationService?.GetStringByKey("TC1Label");
                case PridanexChartType.TC2:
                    return LocalizationService?.GetStringByKey("TC2Label");
                case PridanexChartType.TC3:
                    return LocalizationService?.GetStringByKey("Tc3Label");
                case PridanexChartType.IRS:
                    return LocalizationService?.GetStringByKey("IRLabel");
                case PridanexChartType.IRTop:
                    return LocalizationService?.GetStringByKey("IRTopLabel");
                case PridanexChartType.TCHotAir:
                    return LocalizationService?.GetStringByKey("TCHotAirLabel");
                case PridanexChartType.TCUSTR:
                    return LocalizationService?.GetStringByKey("TCUSTRLabel");
                case PridanexChartType.TCChannelEnd:
                    return LocalizationService?.GetStringByKey("TCChannelEndLabel");
                case PridanexChartType.BottomLeft:
                    return LocalizationService?.GetStringByKey("LeftBottomheaterLabel");
                case PridanexChartType.BottomCenter:
                    return LocalizationService?.GetStringByKey("CenterBottomheaterLabel");
                case PridanexChartType.BottomRight:
                    return LocalizationService?.GetStringByKey("RightBottomheaterLabel");
                case PridanexChartType.HotAirOutput:
                    return LocalizationService?.GetStringByKey("HotAirOutputLabel");
                case PridanexChartType.IRErmitter:
                    return LocalizationService?.GetStringByKey("IREmitterLabel");
                case PridanexChartType.FanRotation:
                    return LocalizationService?.GetStringByKey("FanRotationKey");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes one row per point index of the longest graph, taking the time column from that
        /// graph's rounded X values. Shorter graphs leave empty cells. Example with A =
        /// (0.4,100.6),(1.2,101.4),(2.0,102.0) and B = (0.4,50.2),(1.2,51.7): "DesolderGraph;0;101;50;",
        /// "DesolderGraph;1;101;52;", "DesolderGraph;2;102;;".
        /// </summary>
        private StringBuilder CreateCsvStringFromGraphes(ObservableCollection<IActualGraph> graphes,
            StringBuilder csvText, TemperatureGraphSelection selection)
        {
            // An empty list adds no rows and returns the builder unchanged; the check also keeps
            // Max below from throwing on an empty sequence.
            if (!graphes.Any()) return csvText;

            var i = 0;
            var time = new List<double>();
            // The row count is the longest curve's length, and the time column comes from the
            // first curve that has that length.
            var max = graphes.Max(x => x.ActualPoints.Count);
            // Math.Round rounds half to even by default, so times of 1.5 and 2.5 both become 2.
            graphes.First(x => x.ActualPoints.Count == max).ActualPoints.ForEach(x => { time.Add(System.Math.Round(x.X)); });

            for (; i < max; i++)
            {
                var row = string.Empty;
                // The enum prints its name, for example "SolderGraph", which fills the Selection
                // column.
                row += selection + ";" + time[i] + ";";
                // Column j holds curve j in list order.
                for (var j = 0; j < graphes.Count; j++)
                {
                    try
                    {
                        // A curve shorter than the row index throws ArgumentOutOfRangeException
                        // here, and the catch leaves that cell empty so later columns stay
                        // aligned. Example: B has 2 points, so row 2 writes ";" for B.
                        row += System.Math.Round(graphes[j].ActualPoints[i].Y) + ";";
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        row += ";";
                    }
                }
                csvText.AppendLine(row);
            }
            return csvText;
        }

        private void ExecuteCloseChartCommand()
        {
            // Returns the main region to the list view; the factory hands back the instance built
            // in the constructor, so the list keeps its view model and state.
            PrismHelpers.SafeRequestNavigate(_regionManager, "ArchiveMainRegion", "ArchiveListView", () => _listView, null);
        }

        /// <summary>
        /// Asks for a target file, then builds the CSV text on a worker thread and writes it.
        /// Desolder rows come before solder rows, and all rows follow one header line.
        /// </summary>
        private async void ExecuteExportCsvCommand()
        {
            // The file name is a timestamp followed by the profile name; when Data is null the
            // whole chain yields null and the name is the timestamp alone.
            var sfd = new SaveFileDialog()
            {
                Title = "Save As",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                FileName = DateTime.Now.ToString("ddMMyyyy_hhmmss") + Data?.ProfileToSerialize.ProfileName,
                DefaultExt = ".csv",
                Filter = "CSV (.csv)|*.csv"
            };

            // ShowDialog returns a nullable bool; cancelling or closing the dialog gives false or
            // null and ends the export.
            if (sfd.ShowDialog() != true) return;

            // A folder that cannot be created or a file that is locked or write-protected is
            // reported to the user; the exception would otherwise end the application from this
            // async void handler.
            try
            {
                // GetDirectoryName returns null for a root path, and then no folder is created.
                var path = System.IO.Path.GetDirectoryName(sfd.FileName);

                if (path != null)
                {
                    var di = new DirectoryInfo(path);
                    if (!di.Exists)
                    {
                        di.Create();
                    }
                }

                var file = sfd.FileName;

                // An existing file is deleted because the text is written with AppendAllText,
                // which would otherwise add the rows after the old content.
                if (File.Exists(file) && file != null)
                {
                    File.Delete(file);
                }

                // The text is built on a thread-pool thread; with ConfigureAwait(false) the write
                // below also runs without returning to the UI thread.
                var csvText = await Task.Run(() =>
                {
                    var stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine(CSV_HEADER);
                    // The checks read Data's lists, while the rows come from fresh clones of
                    // DesolderGraphes and SolderGraphes.
                    if (Data?.ActualDesolderGraphs != null)
                    {
                        stringBuilder = CreateCsvStringFromGraphes(ClonedGraphes(DesolderGraphes), stringBuilder,
                            TemperatureGraphSelection.DesolderGraph);
                    }

                    if (Data?.ActualSolderGraphs != null)
                    {
                        stringBuilder = CreateCsvStringFromGraphes(ClonedGraphes(SolderGraphes), stringBuilder,
                            TemperatureGraphSelection.SolderGraph);
                    }

                    return stringBuilder;
                }).ConfigureAwait(false);

                if (file != null) File.AppendAllText(file, csvText.ToString());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // The dialog title is the localized "ErrorKey" text and the body is the
                // exception's own message.
                DialogService.ShowErrorDialog(LocalizationService?.GetStringByKey("ErrorKey"), e.Message);
            }
        }

        /// <summary>
        /// Requires an "ArchiveEntry" parameter holding an IPridanexArchiveEntity; the cast throws
        /// on any other type. Steps: deserialize, copy the curve lists and set the visibility
        /// flags, replace the chart view model, choose a selection, then load the matching curves.
        /// </summary>
        private void InitializeChart(NavigationContext navigationContext)
        {
            SelectedArchiveEntry = (IPridanexArchiveEntity)navigationContext.Parameters["ArchiveEntry"];

            Data = SerializationHelper.Deserialize<WorkflowArchiveData>(SelectedArchiveEntry.SerializedProfile);

            // Each visibility flag follows whether its list has at least one curve; an empty or
            // missing list hides that choice and leaves an empty copy.
            if (Data.ActualDesolderGraphs != null && Data.ActualDesolderGraphs.Any())
            {
                DesolderGraphes = ClonedGraphes(Data.ActualDesolderGraphs);
                IsDesolderVisible = true;
            }
            else
            {
                DesolderGraphes = new ObservableCollection<IActualGraph>();
                IsDesolderVisible = false;
            }

            if (Data.ActualSolderGraphs != null && Data.ActualSolderGraphs.Any())
            {
                SolderGraphes = ClonedGraphes(Data.ActualSolderGraphs);
                IsSolderVisible = true;
            }
            else
            {
                SolderGraphes = new ObservableCollection<IActualGraph>();
                IsSolderVisible = false;
            }

            // The previous chart view model is disposed before a new one replaces it.
            TemperatureProfile?.Dispose();

            TemperatureProfile = new TemperatureProfileViewModel(
                new ProfileViewModel(SelectedArchiveEntry.Profile, _eventAggregator, _settingManager, LocalizationService),
                _eventAggregator,
                _settingManager,
                _solderManager,
                LocalizationService);

            SelectedProfile = Data.ProfileToSerialize;
            // Live mode stays off while Selection is set and is switched on before the curves are
            // loaded.
            TemperatureProfile.IsLiveMode = false;

            // Desolder is chosen when both lists have curves; solder is chosen only when desolder
            // is empty or missing. With both empty, Selection keeps its previous value, which is
            // DesolderGraph on first use.
            if (Data.ActualDesolderGraphs != null && Data.ActualDesolderGraphs.Any())
            {
                // If Selection held another value, this assignment runs the setter's swap on the
                // new chart, but the load below replaces those curves anyway.
                Selection = TemperatureGraphSelection.DesolderGraph;
                TemperatureProfile.Selection = TemperatureGraphSelection.DesolderGraph;
            }

            if (Data.ActualSolderGraphs != null && Data.ActualSolderGraphs.Any())
            {
                if (!(Data.ActualDesolderGraphs != null && Data.ActualDesolderGraphs.Any()))
                {
                    Selection = TemperatureGraphSelection.SolderGraph;
                    TemperatureProfile.Selection = TemperatureGraphSelection.SolderGraph;
                }
            }

            TemperatureProfile.IsLiveMode = true;

            TemperatureProfile.ActualGraphs.ForEach(x => x.Show = false);
            TemperatureProfile.ActualGraphs.Clear();

            // Loads straight from Data's lists; a null list gives an empty collection through
            // ClonedGraphes, and the target curve shown matches the selection.
            if (Selection == TemperatureGraphSelection.DesolderGraph)
            {
                TemperatureProfile.ActualGraphs = ClonedGraphes(Data.ActualDesolderGraphs);
                TemperatureProfile.Profile.DesolderTargetGraph.Show = true;
                TemperatureProfile.Profile.SolderTargetGraph.Show = false;
            }

            if (Selection == TemperatureGraphSelection.SolderGraph)
            {
                TemperatureProfile.ActualGraphs = ClonedGraphes(Data.ActualSolderGraphs);
                TemperatureProfile.Profile.SolderTargetGraph.Show = true;
                TemperatureProfile.Profile.DesolderTargetGraph.Show = false;
            }
            // The expected curve is shown in every case, even when no recorded curves were loaded.
            TemperatureProfile.ExpectedCurveShow = true;
        }

        /// <summary>
        /// Rounds both coordinates half to even and joins them with a semicolon, so (1.5, 100.4)
        /// gives "2;100".
        /// </summary>
        private string PointToString(Point point)
        {
            return System.Math.Round(point.X) + ";" + System.Math.Round(point.Y);
        }
    }
}
