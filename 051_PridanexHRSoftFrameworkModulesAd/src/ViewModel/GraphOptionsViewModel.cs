/*
 * Builds the graph section of the options screen from stored chart settings and keeps its labels
 * in step with the application language. The constructor subscribes to language-change events and
 * then runs the setup chain: InitGraphOptions creates the view and header, InitGraphModelList
 * reads the settings, and InitGraphModel with AssignGraphSetting2GraphModel turns each matching
 * chart entry into a graph view model. HandleEvent later walks the same list and reapplies
 * localized names per chart type, using the same keys as the setup calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using log4net;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel
{
    public class GraphOptionsViewModel : BaseOptionsViewModel, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        #region Fields

        /// <summary>
        /// The logger is named after the class that declares this field, found by reflection at
        /// type initialization.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSettingManager _settingManager;
        /// <summary>
        /// The list behind GraphModelList; it holds one entry per chart type that has a stored
        /// setting, in the order InitGraphModelList adds them.
        /// </summary>
        private List<PridanexGraphViewModel> _pridanexGraphModelList;

        #endregion

        #region Constructors

        public GraphOptionsViewModel(IPridanexSettingManager settingManager, IEventAggregator eventAggregator, ILocalizationService localizationService)
        {
            _settingManager = settingManager;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;

            // Subscribing here is what routes PridanexApplicationLanguageChangedEvent to
            // HandleEvent.
            _eventAggregator.Subscribe(this);

            // This builds the view, the header text and the graph list; GraphModelList is non-null
            // once the constructor returns.
            InitGraphOptions();
        }

        #endregion

        #region Properties

        public List<PridanexGraphViewModel> GraphModelList
        {
            get => _pridanexGraphModelList;
            set
            {
                _pridanexGraphModelList = value;
                // Raised only when the whole list is replaced; adding to or editing the existing
                // list does not raise it.
                OnPropertyChanged(nameof(GraphModelList));
            }
        }

        #endregion

        #region Implementations

        /// <summary>
        /// Relabels the existing graph models in place; the list itself is not replaced, so no
        /// GraphModelList change notification is raised.
        /// </summary>
        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            // The keys must match those used in InitGraphModelList, including "Tc3Label" and
            // "FanRotationKey"; a chart type missing from this chain keeps its old label. If the
            // localization service is null, every matched name becomes null.
            foreach (var graph in GraphModelList)
                if (graph.ChartType == PridanexChartType.TC1)
                    graph.DisplayName = _localizationService?.GetStringByKey("TC1Label");
                else if (graph.ChartType == PridanexChartType.TC2)
                    graph.DisplayName = _localizationService?.GetStringByKey("TC2Label");
                else if (graph.ChartType == PridanexChartType.TC3)
                    graph.DisplayName = _localizationService?.GetStringByKey("Tc3Label");
                else if (graph.ChartType == PridanexChartType.IRS)
                    graph.DisplayName = _localizationService?.GetStringByKey("IRLabel");
                else if (graph.ChartType == PridanexChartType.IRTop)
                    graph.DisplayName = _localizationService?.GetStringByKey("IRTopLabel");
                else if (graph.ChartType == PridanexChartType.TCHotAir)
                    graph.DisplayName = _localizationService?.GetStringByKey("TCHotAirLabel");
                else if (graph.ChartType == PridanexChartType.TCUSTR)
                    graph.DisplayName = _localizationService?.GetStringByKey("TCUSTRLabel");
                else if (graph.ChartType == PridanexChartType.TCChannelEnd)
                    graph.DisplayName = _localizationService?.GetStringByKey("TCChannelEndLabel");
                else if (graph.ChartType == PridanexChartType.BottomLeft)
                    graph.DisplayName = _localizationService?.GetStringByKey("LeftBottomheaterLabel");
                else if (graph.ChartType == PridanexChartType.BottomCenter)
                    graph.DisplayName = _localizationService?.GetStringByKey("CenterBottomheaterLabel");
                else if (graph.ChartType == PridanexChartType.BottomRight)
                    graph.DisplayName = _localizationService?.GetStringByKey("RightBottomheaterLabel");
                else if (graph.ChartType == PridanexChartType.HotAirOutput)
                    graph.DisplayName = _localizationService?.GetStringByKey("HotAirOutputLabel");
                else if (graph.ChartType == PridanexChartType.IRErmitter)
                    graph.DisplayName = _localizationService?.GetStringByKey("IREmitterLabel");
                else if (graph.ChartType == PridanexChartType.FanRotation)
                    graph.DisplayName = _localizationService?.GetStringByKey("FanRotationKey");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps one stored chart entry onto a new graph view model, copying visibility, type,
        /// thickness and colour selection.
        /// </summary>
        private PridanexGraphViewModel AssignGraphSetting2GraphModel(PridanexChart chartSetting)
        {
            // A null entry, meaning no stored setting for that chart type, yields null, and
            // InitGraphModel then skips that type.
            if (chartSetting == null) return null;

            // Thickness is converted to int with an explicit cast.
            var graphModel = new PridanexGraphViewModel(_eventAggregator, _settingManager)
            {
                Show = chartSetting.Show,
                ChartType = chartSetting.ChartType,
                Thickness = (int)chartSetting.Thickness
            };

            ((FlyoutColorPickerViewModel)graphModel.FlyoutColorPickerItem.FlyoutContent).SelectedColorPickerElement =
                ((FlyoutColorPickerViewModel)graphModel.FlyoutColorPickerItem.FlyoutContent).ColorPickerSmallElements
                    .Find(e => e.BackgroundColor == chartSetting.SelectedChartColor);
            // List.Find returns null when no small colour element has the stored background
            // colour, so the picker then has no selected colour.
            return graphModel;
        }

        /// <summary>
        /// Adds at most one model per call: FirstOrDefault takes the first entry of the given type,
        /// so any later duplicates in the stored list are ignored.
        /// </summary>
        private void InitGraphModel(List<PridanexChart> chartlist, PridanexChartType chartType, string displayName)
        {
            var tempGraph = AssignGraphSetting2GraphModel(chartlist.FirstOrDefault(cc => cc.ChartType == chartType));
            if (tempGraph == null) return;
            // The display name is set here rather than in AssignGraphSetting2GraphModel because it
            // comes from localization, not from the stored setting.
            tempGraph.DisplayName = displayName;
            GraphModelList.Add(tempGraph);
        }

        private void InitGraphModelList()
        {
            // The list is created before any early return, so HandleEvent can always iterate it
            // even when no settings exist.
            GraphModelList = new List<PridanexGraphViewModel>();
            if (_settingManager == null) return;

            // The "as" cast yields null if the stored setting is missing or of another type, which
            // the following check treats like missing settings.
            var hrSoft2Setting =
                _settingManager.GetSetting(SettingsKeys.HrSoft2) as Common.Common.Others.Settings.HRSoft2.HRSoft2;
            // With no common section there is no chart list, so the graph list stays empty.
            if (hrSoft2Setting?.Common == null)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Graph setting information is not found in the setting file");
                return;
            }

            // The order of these calls sets the order of GraphModelList; note TCChannelEnd comes
            // before TCUSTR and IRErmitter before HotAirOutput. A chart type absent from ChartList
            // is simply left out.
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.TC1, _localizationService?.GetStringByKey("TC1Label"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.TC2, _localizationService?.GetStringByKey("TC2Label"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.TC3, _localizationService?.GetStringByKey("Tc3Label"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.IRS, _localizationService?.GetStringByKey("IRLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.IRTop, _localizationService?.GetStringByKey("IRTopLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.TCHotAir, _localizationService?.GetStringByKey("TCHotAirLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.TCChannelEnd, _localizationService?.GetStringByKey("TCChannelEndLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.TCUSTR, _localizationService?.GetStringByKey("TCUSTRLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.BottomLeft, _localizationService?.GetStringByKey("LeftBottomheaterLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.BottomCenter, _localizationService?.GetStringByKey("CenterBottomheaterLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.BottomRight, _localizationService?.GetStringByKey("RightBottomheaterLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.IRErmitter, _localizationService?.GetStringByKey("IREmitterLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.HotAirOutput, _localizationService?.GetStringByKey("HotAirOutputLabel"));
            InitGraphModel(hrSoft2Setting.Common.ChartList, PridanexChartType.FanRotation, _localizationService?.GetStringByKey("FanRotationKey"));

            if (Logger.IsDebugEnabled) Logger.Debug("Graph models are initialized using the setting information from file");
        }

        /// <summary>
        /// Sets up the options page shown for this view model; it must run after the services are
        /// assigned, because it reads the localization service and the setting manager.
        /// </summary>
        private void InitGraphOptions()
        {
            // The view binds to this instance, so its bindings resolve against GraphModelList and
            // the option properties.
            View = new GraphOptionsView
            {
                DataContext = this
            };
            // The key is stored alongside the resolved name, presumably so the base class can look
            // it up again; the name is null if the localization service is null.
            OptionModelDisplayNameKey = "GraphOptionDisplayName";
            OptionModelDisplayName = _localizationService?.GetStringByKey("GraphOptionDisplayName");
            // TryFindResource returns null rather than throwing when the resource is not found.
            Icon = Application.Current.TryFindResource("ProfileIcon");
            // Runs last, after the view exists, so the view's DataContext sees the populated list
            // through the change notification.
            InitGraphModelList();
        }

        #endregion
    }
}
