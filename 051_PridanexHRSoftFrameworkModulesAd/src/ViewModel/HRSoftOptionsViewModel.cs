/*
 * Backs the general options page: system language, time-zone gain unit (K/s or °C/s), software
 * version, database connection data, pixel shift values and a temperature display graph.
 * InitHRSoftOption fixes the selection lists, creates the view and loads the HRSoft2 setting into
 * _hRSoft2Setting. The language and unit are then set through their property setters, which
 * publish a PridanexSettingChangedEvent and call SaveChanges to write the cached setting back
 * through the setting manager. The pixel shift properties are fed only by
 * PixelShiftValuesChangedEvent through HandleEvent. Order matters: _hRSoft2Setting must be loaded
 * before a selection is assigned, or SaveChanges does nothing.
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
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.ColorPicker;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel
{
    public class HRSoftOptionsViewModel : BaseOptionsViewModel, IEventHandler<PixelShiftValuesChangedEvent>
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        /// <summary>
        /// Cached setting object, loaded once in InitHRSoftOption. SaveChanges edits this same
        /// instance and hands it back to the setting manager. It stays null, and saving stays off,
        /// when no usable setting was found.
        /// </summary>
        private Common.Common.Others.Settings.HRSoft2.HRSoft2 _hRSoft2Setting;
        /// <summary>
        /// Pixel shift backing fields, written only through HandleEvent: the 70 pair takes the
        /// event's Wide values and the 25 pair takes its Tele values.
        /// </summary>
        private int _optic25PixelShiftX;
        private int _optic25PixelShiftY;
        private int _optic70PixelShiftX;
        private int _optic70PixelShiftY;

        private string _selectedSystemLanguage;
        private string _selectedTimeZoneGainUnit;
        private bool _simulationMode;

        private PridanexGraphViewModel _temperatureDisplayGraph;

        #endregion

        #region Constructors

        public HRSoftOptionsViewModel(IPridanexSystemBoardControlManager systemBoardManager,
            IPridanexSettingManager settingManager, ILocalizationService localizationService,
            IEventAggregator eventAggregator, IPridanexDatabaseManager databaseManager)
            : base()
        {
            _systemBoardControlManager = systemBoardManager;
            _settingManager = settingManager;
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;

            _eventAggregator.Subscribe(this);

            // The connection editor is embedded in this page with its cancel button hidden. It
            // shares this page's event aggregator and localization service.
            DatabaseConnectionData = new DatabaseConnectionDataViewModel(databaseManager, _eventAggregator, _localizationService)
            {
                IsCancelButtonVisible = false
            };

            InitHRSoftOption();
        }

        #endregion

        #region Properties

        public DatabaseConnectionDataViewModel DatabaseConnectionData { get; }

        public List<string> LanguageSelectionList { get; set; }

        public int Optic25PixelShiftX
        {
            get => _optic25PixelShiftX;
            set
            {
                if (_optic25PixelShiftX == value) return;
                SetProperty(ref _optic25PixelShiftX, value, nameof(Optic25PixelShiftX));
            }
        }

        public int Optic25PixelShiftY
        {
            get => _optic25PixelShiftY;
            set
            {
                if (_optic25PixelShiftY == value) return;
                SetProperty(ref _optic25PixelShiftY, value, nameof(Optic25PixelShiftY));
            }
        }

        public int Optic70PixelShiftX
        {
            get => _optic70PixelShiftX;
            set
            {
                if (_optic70PixelShiftX == value) return;
                SetProperty(ref _optic70PixelShiftX, value, nameof(Optic70PixelShiftX));
            }
        }

        public int Optic70PixelShiftY
        {
            get => _optic70PixelShiftY;
            set
            {
                if (_optic70PixelShiftY == value) return;
                SetProperty(ref _optic70PixelShiftY, value, nameof(Optic70PixelShiftY));
            }
        }

        public string SelectedSystemLanguage
        {
            get => _selectedSystemLanguage;
            set
            {
                // Reselecting the same language returns here, so no event is published and the
                // setting is not saved again.
                if (_selectedSystemLanguage == value) return;

                SetProperty(ref _selectedSystemLanguage, value, nameof(SelectedSystemLanguage));
                // Listeners hear of the new language before it is written. For example, choosing
                // "de-DE" publishes ("LanguageChangedKey", "de-DE"), and SaveChanges then stores
                // "de-DE" into Common.Language.
                _eventAggregator?.Publish(new PridanexSettingChangedEvent("LanguageChangedKey", SelectedSystemLanguage));

                if (Logger.IsDebugEnabled)
                    Logger.Debug(
                        $"System language is changed to '{SelectedSystemLanguage}' and the changes will be saved into file.");

                SaveChanges();
            }
        }

        public string SelectedTimeZoneGainUnit
        {
            get => _selectedTimeZoneGainUnit;
            set
            {
                if (_selectedTimeZoneGainUnit == value) return;
                SetProperty(ref _selectedTimeZoneGainUnit, value, nameof(SelectedTimeZoneGainUnit));
                // Same publish-then-save sequence as the language setter, under the key
                // "TimeZoneGainUnitChangedKey".
                _eventAggregator?.Publish(new PridanexSettingChangedEvent("TimeZoneGainUnitChangedKey", SelectedTimeZoneGainUnit));
                if (Logger.IsDebugEnabled)
                    Logger.Debug(
                        $"GainUnit of TimeZone is changed to '{SelectedTimeZoneGainUnit}' and the changes will be saved into file.");

                SaveChanges();
            }
        }

        public string SoftwareVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public PridanexGraphViewModel TemperatureDisplayGraph
        {
            get => _temperatureDisplayGraph;
            set => SetProperty(ref _temperatureDisplayGraph, value, nameof(TemperatureDisplayGraph));
        }

        public List<string> TimeZoneGaiUnitSelectionList { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Does the same copying as the graph page's method but without Thickness or DisplayName. A
        /// null chart entry gives a null graph.
        /// </summary>
        private PridanexGraphViewModel AssignGraphSetting2GraphModel(PridanexChart chartSetting)
        {
            if (chartSetting == null)
                return null;

            var graphModel = new PridanexGraphViewModel(_eventAggregator, _settingManager)
            {
                ChartType = chartSetting.ChartType,
                Show = chartSetting.Show
            };

            ((FlyoutColorPickerViewModel)graphModel.FlyoutColorPickerItem.FlyoutContent).SelectedColorPickerElement =
                ((FlyoutColorPickerViewModel)graphModel.FlyoutColorPickerItem.FlyoutContent).ColorPickerSmallElements
                    .Find(e => e.BackgroundColor == chartSetting.SelectedChartColor);

            return graphModel;
        }

        /// <summary>
        /// The selection lists and the view are set up before the settings are read. The page
        /// therefore still exists, with no language or unit selected, when the setting manager or
        /// the HRSoft2 setting is missing.
        /// </summary>
        private void InitHRSoftOption()
        {
            OptionModelDisplayNameKey = "HRSoftOptionDisplayName";
            OptionModelDisplayName = _localizationService?.GetStringByKey("HRSoftOptionDisplayName");
            Icon = Application.Current.TryFindResource("AdministrationModuleIcon");

            LanguageSelectionList = new List<string>
            {
                "en-US",
                "de-DE",
                "zh-CN"
            };

            TimeZoneGaiUnitSelectionList = new List<string>
            {
                "K/s",
                "°C/s"
            };

            View = new HRSoftOptionsView
            {
                DataContext = this
            };

            if (_settingManager == null)
                return;

            // The as-cast turns a stored object of another type into null, which the next check
            // treats the same as a missing setting.
            _hRSoft2Setting = _settingManager.GetSetting(SettingsKeys.HrSoft2) as Common.Common.Others.Settings.HRSoft2.HRSoft2;

            if (_hRSoft2Setting?.Common == null)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Hrsoft setting information is not found from the setting file.");
                return;
            }

            // These values are assigned through the setters rather than the fields. On first load,
            // each non-null value differs from the initial null, so it publishes its change event
            // and triggers SaveChanges, which writes the freshly loaded setting back once per
            // property.
            SelectedSystemLanguage = _hRSoft2Setting.Common.Language;
            SelectedTimeZoneGainUnit = _hRSoft2Setting.Common.TimezoneGainUnit;

            // Missing TemperatureDisplay entry leaves TemperatureDisplayGraph null.
            var chartSetting = _hRSoft2Setting.Common?.ChartList.FirstOrDefault(c => c.ChartType == PridanexChartType.TemperatureDisplay);
            if (chartSetting != null)
                TemperatureDisplayGraph = AssignGraphSetting2GraphModel(chartSetting);

            if (Logger.IsDebugEnabled)
                Logger.Debug("Necessary information for HrSoft options is initialized using the HRsoft setting.");
        }

        /// <summary>
        /// Does nothing until a setting with a Common section is cached. Only non-null selections
        /// are copied in, so a cleared selection leaves the stored value as it was. The whole
        /// setting object is then saved under the HrSoft2 key.
        /// </summary>
        private void SaveChanges()
        {
            if (_settingManager == null || _hRSoft2Setting?.Common == null)
                return;

            if (SelectedSystemLanguage != null)
                _hRSoft2Setting.Common.Language = SelectedSystemLanguage;
            if (SelectedTimeZoneGainUnit != null)
                _hRSoft2Setting.Common.TimezoneGainUnit = SelectedTimeZoneGainUnit;
            _settingManager.SaveSetting(SettingsKeys.HrSoft2, _hRSoft2Setting, true);
        }

        #endregion

        #region Implementations

        /// <summary>
        /// Wide values go to the Optic70 properties and Tele values to Optic25. Convert.ToInt32
        /// rounds a fractional floating-point value to the nearest integer, with halves going to
        /// the even one, so 2.5 becomes 2 and 3.5 becomes 4. It throws OverflowException for values
        /// beyond the int range. Each setter returns early when the value is unchanged.
        /// </summary>
        public void HandleEvent(PixelShiftValuesChangedEvent @event)
        {
            Optic70PixelShiftX = Convert.ToInt32(@event.WideX);
            Optic70PixelShiftY = Convert.ToInt32(@event.WideY);
            Optic25PixelShiftX = Convert.ToInt32(@event.TeleX);
            Optic25PixelShiftY = Convert.ToInt32(@event.TeleY);
        }

        #endregion
    }
}
