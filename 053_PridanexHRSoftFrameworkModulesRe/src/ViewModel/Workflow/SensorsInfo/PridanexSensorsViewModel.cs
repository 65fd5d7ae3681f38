/*
 * Builds the list of sensor entries shown beside the temperature charts and keeps their displayed
 * values current from temperature events. The constructor subscribes to the event aggregator and
 * then fills the list from the HRSoft2 chart settings, always starting with the expected-chart
 * entry when a setting manager exists. Each HandleEvent overload routes a reading to the entry
 * whose ChartType matches. Probe temperatures pass through a range check in UpdateSensorvalue,
 * while heater outputs and fan rotation are written as truncated integers. A reading whose chart
 * type has no entry in the list is dropped without error.
 */
namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.SensorsInfo
{
    using Common.Common.Base;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Events.TemperatureEvents;
    using Common.Interfaces.Manager;
    using Common.Interfaces.Others;
    using Common.Interfaces.Services;
    using Common.Common.Others.Settings.HRSoft2;
    using log4net;
    using Pridanex.HRSoft.Framework.UI.Localization;
    using Pridanex.HRSoft.Framework.UI.UI.Resources;
    using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Pridanex.HRSoft.Framework.UI.UI.Model.SensorInfo;

    /// <summary>
    ///     The ViewModel for sensor information.
    /// </summary>
    public class PridanexSensorsViewModel : BaseViewModel,
        IEventHandler<TemperatureControlSensorChangedEvent>,
        IEventHandler<TemperatureSatelliteChangedEvent>
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSettingManager _settingManager;
        /// <summary>
        /// Logger obj
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled in place by InitSensorModel through Add; the property setter is used only once,
        /// in the constructor, to install the empty list.
        /// </summary>
        private List<PridanexSensorModel> _pridanexSensorModelList;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="PridanexSensorsViewModel" /> class.
        /// </summary>
        /// <param name="settingManager">
        ///     The setting manager.
        /// </param>
        /// <param name="eventAggregator">
        ///     The event aggregator.
        /// </param>
        public PridanexSensorsViewModel(IPridanexSettingManager settingManager, IEventAggregator eventAggregator,
            ILocalizationService localizationService)
        {
            _settingManager = settingManager;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;

            _eventAggregator.Subscribe(this);

            // The list must exist before InitSensorModelList runs, because every entry is added to
            // it through the property; if setup returns early, the list stays empty or holds only
            // the expected entry.
            PridanexSensorModelList = new List<PridanexSensorModel>();
            InitSensorModelList();
        }

        #endregion

        #region Public Properties

        public List<PridanexSensorModel> PridanexSensorModelList
        {
            get { return _pridanexSensorModelList; }
            set { SetProperty(ref _pridanexSensorModelList, value); }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// A NaN channel is skipped, so that entry keeps the last value it displayed instead of
        /// being overwritten.
        /// </summary>
        public void HandleEvent(TemperatureControlSensorChangedEvent @event)
        {
            // TC1
            if (!float.IsNaN(@event.Tc1))
            {
                UpdateSensorvalue(@event.Tc1, PridanexChartType.TC1);
            }

            // TC2
            if (!float.IsNaN(@event.Tc2))
            {
                UpdateSensorvalue(@event.Tc2, PridanexChartType.TC2);
            }

            // TC3
            if (!float.IsNaN(@event.Tc3))
            {
                UpdateSensorvalue(@event.Tc3, PridanexChartType.TC3);
            }

            // IR
            if (!float.IsNaN(@event.Ir))
            {
                UpdateSensorvalue(@event.Ir, PridanexChartType.IRS);
            }
        }

        /// <summary>
        /// Unlike the control-sensor event, these values are not checked for NaN. TcPreChamber is
        /// routed to the TCChannelEnd entry, and none of the four temperatures here belong to the
        /// blanked set in UpdateSensorvalue, so an out-of-range value still shows as a number.
        /// </summary>
        public void HandleEvent(TemperatureSatelliteChangedEvent @event)
        {
            // IRTop
            UpdateSensorvalue(@event.TcIrTop, PridanexChartType.IRTop);
            // TCHotAir
            UpdateSensorvalue(@event.TcHotAir, PridanexChartType.TCHotAir);
            // TCPreChamber
            UpdateSensorvalue(@event.TcPreChamber, PridanexChartType.TCChannelEnd);
            // TCUSTR
            UpdateSensorvalue(@event.TCUSTR, PridanexChartType.TCUSTR);
            // BottomLeftOutput
            UpdatePerformanceStatusValue(@event.BottomLeftOutput, PridanexChartType.BottomLeft);
            // BottomCenterOutput
            UpdatePerformanceStatusValue(@event.BottomCenterOutput, PridanexChartType.BottomCenter);
            // BottomRightOutput
            UpdatePerformanceStatusValue(@event.BottomRightOutput, PridanexChartType.BottomRight);
            // IREmitterOutput
            UpdatePerformanceStatusValue(@event.IrEmitterOutput, PridanexChartType.IRErmitter);
            // HotAirOutput
            UpdatePerformanceStatusValue(@event.HotAirOutput, PridanexChartType.HotAirOutput);
            // Fan rotation is displayed the same way as the heater outputs, as the reading
            // truncated to an integer.
            UpdatePerformanceStatusValue(@event.FanRotation, PridanexChartType.FanRotation);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies type, visibility and thickness from the saved chart, then selects the small color
        /// element whose BackgroundColor equals the saved color. List.Find returns null when
        /// nothing matches, so no color ends up selected. The cast throws if FlyoutContent is not a
        /// FlyoutColorPickerViewModel.
        /// </summary>
        private PridanexSensorModel AssignChartSetting2SensorModel(PridanexChart chartSetting)
        {
            var sensorModel = new PridanexSensorModel(_eventAggregator)
            {
                ChartType = chartSetting.ChartType,
                Show = chartSetting.Show,
                Thickness = chartSetting.Thickness
            };

            // Assign the color to flyout color selector.
            var colorPicker = (FlyoutColorPickerViewModel) sensorModel.FlyoutColorPickerItem.FlyoutContent;
            colorPicker.SelectedColorPickerElement =
                colorPicker.ColorPickerSmallElements.Find(
                    e => e.BackgroundColor == chartSetting.SelectedChartColor);
            return sensorModel;
        }

        /// <summary>
        /// Only the first chart of the given type is used, and later duplicates are ignored. A null
        /// list or a type missing from the settings adds no entry, so that sensor never shows
        /// values. List order follows the call order in InitSensorModelList, not the order of the
        /// settings.
        /// </summary>
        private void InitSensorModel(List<PridanexChart> charts, PridanexChartType chartType, string label)
        {
            var pridanexChart = charts?.FirstOrDefault(c => c.ChartType == chartType);
            if (pridanexChart != null)
            {
                var sensorModel = AssignChartSetting2SensorModel(pridanexChart);
                sensorModel.DisplayName = label;
                PridanexSensorModelList.Add(sensorModel);
            }
        }

        private void InitSensorModelList()
        {
            // Without a setting manager, not even the expected-chart entry is created.
            if (_settingManager is null)
            {
                return;
            }

            // The expected-chart entry is built without settings, so it is always shown and gets
            // no thickness or color from here. Its label is null when there is no localization
            // service.
            var idealSensorModel = new PridanexSensorModel(_eventAggregator)
            {
                DisplayName = _localizationService?.GetStringByKey("IdealChartLabel"),
                Show = true, ChartType = PridanexChartType.ExpectedChart
            };
            PridanexSensorModelList.Add(idealSensorModel);

            // The as cast yields null for a missing setting or one of another type, which leaves
            // only the expected entry in the list.
            var setting = _settingManager.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            if (setting is null)
            {
                return;
            }

            // A null Common section gives null charts, which InitSensorModel treats as having no
            // charts.
            var charts = setting.Common?.ChartList;
            InitSensorModel(charts, PridanexChartType.TC1, _localizationService?.GetStringByKey("TC1Label"));
            InitSensorModel(charts, PridanexChartType.TC2, _localizationService?.GetStringByKey("TC2Label"));
            InitSensorModel(charts, PridanexChartType.TC3, _localizationService?.GetStringByKey("Tc3Label"));
            InitSensorModel(charts, PridanexChartType.IRS, _localizationService?.GetStringByKey("IRLabel"));
            InitSensorModel(charts, PridanexChartType.IRTop, _localizationService?.GetStringByKey("IRTopLabel"));
            InitSensorModel(charts, PridanexChartType.TCHotAir, _localizationService?.GetStringByKey("TCHotAirLabel"));
            InitSensorModel(charts, PridanexChartType.TCChannelEnd,
                _localizationService?.GetStringByKey("TCChannelEndLabel"));
            InitSensorModel(charts, PridanexChartType.TCUSTR, _localizationService?.GetStringByKey("TCUSTRLabel"));
            InitSensorModel(charts, PridanexChartType.BottomLeft,
                _localizationService?.GetStringByKey("LeftBottomheaterLabel"));
            InitSensorModel(charts, PridanexChartType.BottomCenter,
                _localizationService?.GetStringByKey("CenterBottomheaterLabel"));
            InitSensorModel(charts, PridanexChartType.BottomRight,
                _localizationService?.GetStringByKey("RightBottomheaterLabel"));
            InitSensorModel(charts, PridanexChartType.IRErmitter, _localizationService?.GetStringByKey("IREmitterLabel"));
            InitSensorModel(charts, PridanexChartType.HotAirOutput,
                _localizationService?.GetStringByKey("HotAirOutputLabel"));
            InitSensorModel(charts, PridanexChartType.FanRotation, _localizationService?.GetStringByKey("FanRotationKey"));

            if (Logger.IsDebugEnabled) Logger.Debug("All the sensor information is initialized.");
        }

        /// <summary>
        /// The cast truncates toward zero, for example 73.9 becomes "73" and -0.7 becomes "0". No
        /// range check is applied to these values.
        /// </summary>
        private void UpdatePerformanceStatusValue(float value, PridanexChartType chartType)
        {
            var sensorModel = PridanexSensorModelList.FirstOrDefault(c => c.ChartType == chartType);
            if (sensorModel != null)
            {
                sensorModel.Temperaturevalue = ((int) value).ToString();
            }
        }

        /// <summary>
        /// Truncation happens before the range test, so the accepted range is 0 to 400 after
        /// truncation. For example, 400.8 becomes 400 and shows "400", and -0.5 becomes 0 and shows
        /// "0".
        /// </summary>
        private void UpdateSensorvalue(float value, PridanexChartType chartType)
        {
            var sensorModel = PridanexSensorModelList.FirstOrDefault(s => s.ChartType == chartType);
            if (sensorModel != null)
            {
                if ((int) value > 400 || (int) value < 0)
                {
                    // Only TC1, TC2, TC3 and IRS are blanked when out of range. Any other type
                    // falls through, so 512 for IRTop shows "512".
                    if (chartType == PridanexChartType.TC1 || chartType == PridanexChartType.TC2 ||
                        chartType == PridanexChartType.TC3 ||
                        chartType == PridanexChartType.IRS)
                    {
                        // The return skips the numeric write below, so the dashes replace the
                        // previous value until an in-range reading arrives.
                        sensorModel.Temperaturevalue = "---";
                        return;
                    }
                }

                sensorModel.Temperaturevalue = ((int) value).ToString();
            }
        }

        #endregion
    }
}
