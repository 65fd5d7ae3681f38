/*
 * Shows the live temperature and a localized name for the sensor picked by the active profile. The
 * constructor subscribes the instance to the event aggregator, and the finalizer unsubscribes it.
 * A profile-changed event stores the profile and listens to its PropertyChanged event, so that a
 * later sensor change updates the label. Sensor-change events update Temperature, with -1 meaning
 * no reading. Language, setting and standby events refresh the sensor names, the display colour
 * and the standby flag.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.TemperatureEvents;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel
{
    public class TemperatureDisplayViewModel : BaseViewModel, IEventHandler<TemperatureControlSensorChangedEvent>, IEventHandler<PridanexActiveProfileChangedEvent>, IEventHandler<PridanexSettingChangedEvent>, IEventHandler<PridanexApplicationLanguageChangedEvent>, IEventHandler<StandbyChangedEvent>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSettingManager _settingManager;
        private IPridanexProfileEntity _activeProfile;
        private string _irsSensorMsg;
        private string _sensor;
        private string _tc1SensorMsg;
        private string _tc2SensorMsg;
        private string _tc3SensorMsg;
        private double _temperature;
        private Color _temperatureDisplayColor;
        private bool? _isStandbyActive;

        public TemperatureDisplayViewModel(IEventAggregator eventAggregator, IPridanexSettingManager settingManager, ILocalizationService localizationService)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            _settingManager = settingManager;
            _localizationService = localizationService;

            // The field starts at 0, so |0 - (-1)| = 1 passes the 0.02 tolerance and -1 is really
            // stored and announced.
            Temperature = -1;
            IsStandbyActive = null;

            // The sensor names must be loaded before any profile event calls AssignMsg; until then
            // they are null.
            ResolveSensorMsgs();
            InitTemperatureDisplayColor();
        }

        ~TemperatureDisplayViewModel()
        {
            // The instance is only unsubscribed when it is finalized, so its handlers run up to
            // that point.
            _eventAggregator.Unsubscribe(this);
        }

        public string Sensor
        {
            get => _sensor;
            set
            {
                if (_sensor == value)
                {
                    return;
                }
                SetProperty(ref _sensor, value, () => Sensor);
            }
        }

        public double Temperature
        {
            get => _temperature;
            set
            {
                // A change smaller than 0.02 is dropped and the old value is kept. For example,
                // 36.50 → 36.51 is ignored, and a later 36.52 differs by 0.02 from the stored
                // 36.50, so it is set.
                if (Math.Abs(_temperature - value) < 0.02)
                {
                    return;
                }
                SetProperty(ref _temperature, value, () => Temperature);
            }
        }

        public Color TemperatureDisplayColor
        {
            get => _temperatureDisplayColor;
            set
            {
                // The field is assigned and the notice raised every time, even when the colour is
                // the same.
                _temperatureDisplayColor = value;
                OnPropertyChanged("TemperatureDisplayColor");
            }
        }

        public bool? IsStandbyActive
        {
            get => _isStandbyActive;
            // Only the standby handler and the constructor set this value; null means no standby
            // state has been reported.
            private set => SetProperty(ref _isStandbyActive, value, () => IsStandbyActive);
        }

        #region IEventHandler
        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            // The names are reloaded first so that the label picked next is in the new language. A
            // profile whose sensor is none of the four types keeps its current label.
            ResolveSensorMsgs();

            if (_activeProfile == null)
            {
                return;
            }

            if (_activeProfile.Sensor == PridanexSensorType.IRS)
            {
                Sensor = _irsSensorMsg;
                return;
            }
            if (_activeProfile.Sensor == PridanexSensorType.TC1)
            {
                Sensor = _tc1SensorMsg;
                return;
            }
            if (_activeProfile.Sensor == PridanexSensorType.TC2)
            {
                Sensor = _tc2SensorMsg;
                return;
            }
            if (_activeProfile.Sensor == PridanexSensorType.TC3)
            {
                Sensor = _tc3SensorMsg;
            }
        }

        public void HandleEvent(PridanexSettingChangedEvent @event)
        {
            string key = @event.Key;
            // A value that is not an PridanexChart is ignored, even when the key matches.
            PridanexChart chart = @event.Value as PridanexChart;
            if (chart == null)
            {
                return;
            }

            // Only the "TemperatureDisplay" key changes the colour; a chart value under any other
            // key is ignored.
            if (key == "TemperatureDisplay")
            {
                TemperatureDisplayColor = chart.SelectedChartColor;
            }
        }

        public void HandleEvent(StandbyChangedEvent @event)
        {
            // Both branches store the event's value, so the flag simply mirrors IsActive, null
            // included.
            bool? value = @event.IsActive;
            if (value != null)
            {
                IsStandbyActive = value;
            }
            else
            {
                IsStandbyActive = null;
            }
        }

        public void HandleEvent(TemperatureControlSensorChangedEvent @event)
        {
            // With no active profile there is nothing to read, so the label is cleared and the
            // no-reading value -1 is shown.
            if (_activeProfile == null)
            {
                Sensor = string.Empty;
                Temperature = -1;
                return;
            }

            // An event whose changed kind matches the profile's sensor family (Ir with IRS, or Tc
            // with TC1–TC3) returns here without an update; only events of the other kind go on to
            // read a temperature.
            if ((@event.ChangedSensor == TemperatureSensorChangedType.Ir && _activeProfile.Sensor == PridanexSensorType.IRS) ||
                (@event.ChangedSensor == TemperatureSensorChangedType.Tc && (_activeProfile.Sensor == PridanexSensorType.TC1 || _activeProfile.Sensor == PridanexSensorType.TC2 || _activeProfile.Sensor == PridanexSensorType.TC3)))
            {
                return;
            }

            // A NaN reading shows -1 but keeps the current sensor label.
            if (float.IsNaN(@event.GetSensorTemperature(_activeProfile.Sensor)))
            {
                Temperature = -1;
                return;
            }

            try
            {
                // The float reading widens to double and passes through the 0.02 tolerance in the
                // setter before the label is refreshed.
                Temperature = @event.GetSensorTemperature(_activeProfile.Sensor);
                AssignMsg(_activeProfile.Sensor);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Only ArgumentOutOfRangeException is caught; the display then shows -1 and the
                // localized error text in place of the sensor name.
                Temperature = -1;
                Sensor = _localizationService.GetStringByKey("TemperatureDisplayErrorKey");
            }
        }

        public void HandleEvent(PridanexActiveProfileChangedEvent @event)
        {
            IPridanexProfileEntity profile = @event.Profile;
            // A null profile is ignored, so the previous profile and its label stay in place.
            if (profile == null)
            {
                return;
            }

            // Re-sending the same profile instance returns early, which keeps the handler from
            // being attached twice.
            if (_activeProfile == profile)
            {
                return;
            }

            if (_activeProfile != null)
            {
                // The handler is detached from the old profile so that its sensor changes no
                // longer rewrite the label.
                _activeProfile.PropertyChanged -= SensorChangedEventHandler;
            }

            _activeProfile = profile;
            _activeProfile.PropertyChanged += SensorChangedEventHandler;

            // Only the label is refreshed; Temperature keeps its last value until the next sensor
            // event.
            AssignMsg(_activeProfile.Sensor);
        }
        #endregion IEventHandler

        #region Private Method
        /// <summary>
        /// Reads _activeProfile.Sensor directly, so it needs a non-null active profile; every
        /// caller either checks for one or has just set it.
        /// </summary>
        private void AssignMsg(PridanexSensorType s)
        {
            if (_activeProfile.Sensor == PridanexSensorType.IRS)
            {
                Sensor = _irsSensorMsg;
                return;
            }
            if (_activeProfile.Sensor == PridanexSensorType.TC1)
            {
                Sensor = _tc1SensorMsg;
                return;
            }
            if (_activeProfile.Sensor == PridanexSensorType.TC2)
            {
                Sensor = _tc2SensorMsg;
                return;
            }
            if (_activeProfile.Sensor == PridanexSensorType.TC3)
            {
                Sensor = _tc3SensorMsg;
            }
        }

        private void InitTemperatureDisplayColor()
        {
            if (_settingManager == null)
            {
                return;
            }
            // If the setting is missing or not an HRSoft2, red is used. If it is an HRSoft2 with
            // no TemperatureDisplay chart, the colour is left unchanged.
            HRSoft2 hrSoft2 = _settingManager.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            if (hrSoft2 != null)
            {
                PridanexChart item = hrSoft2.Common.ChartList.FirstOrDefault((PridanexChart c) => c.ChartType == PridanexChartType.TemperatureDisplay);
                if (item != null)
                {
                    TemperatureDisplayColor = item.SelectedChartColor;
                }
            }
            else
            {
                TemperatureDisplayColor = Colors.Red;
            }
        }

        private void ResolveSensorMsgs()
        {
            // Without a localization service every name stays null, and Sensor then shows null for
            // any profile.
            _irsSensorMsg = _localizationService?.GetStringByKey("IRSTemperatureDisplaySensorKey");
            _tc1SensorMsg = _localizationService?.GetStringByKey("TC1TemperatureDisplaySensorKey");
            _tc2SensorMsg = _localizationService?.GetStringByKey("TC2TemperatureDisplaySensorKey");
            _tc3SensorMsg = _localizationService?.GetStringByKey("TC3TemperatureDisplaySensorKey");
        }

        private void SensorChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the profile's Sensor property updates the label; other profile
            // changes are ignored.
            if (e.PropertyName != "Sensor")
            {
                return;
            }
            if (_activeProfile == null)
            {
                return;
            }

            AssignMsg(_activeProfile.Sensor);
        }
        #endregion Private Method
    }
}
