/*
 * A view model for one zone of a temperature profile chart. Its temperature, duration, cumulative
 * time point and gain (the temperature change per unit of duration) are kept consistent with each
 * other. Setting any one of them recomputes the others and then adjusts the neighbouring zones,
 * which are linked through separate soldering and desoldering previous and next references.
 * Temperature and duration live in the wrapped time zone entity, while time and gain are held
 * locally. Setting-change and language-change events update the unit labels.
 */
using System;
using System.Runtime.Serialization;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel
{
    [DataContract]
    public class ProfileTimeZoneViewModel : BaseViewModel, ITargetTemperatureChartItem, IEventHandler<PridanexSettingChangedEvent>, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        /// <summary>
        /// The upper cap on gain, applied by the Gain setter to NaN and large values and by
        /// CalculateGain to infinite results.
        /// </summary>
        private const double MAX_GAIN = 2.5;
        /// <summary>
        /// The lower temperature bound for zones that are not cool-down zones; cool-down zones skip
        /// both this bound and the profile maximum.
        /// </summary>
        private const int MIN_TEMPERATURE = 30;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ProfileViewModel _profileViewModel;
        private readonly IPridanexSettingManager _settingManager;
        /// <summary>
        /// Gain is not stored in the entity. It is always derived from the temperature difference
        /// to the previous zone divided by the duration.
        /// </summary>
        private double _gain;
        private string _gainUnit;
        private bool _isZoneHighlighted;
        /// <summary>
        /// The soldering and desoldering chains may link to the same neighbour. Code that walks
        /// both chains checks for reference equality so that the shared neighbour is not
        /// recalculated twice.
        /// </summary>
        private ProfileTimeZoneViewModel _nextTimeZoneDesoldering;
        private ProfileTimeZoneViewModel _nextTimeZoneSoldering;
        private ProfileTimeZoneViewModel _previousTimeZoneDesoldering;
        private ProfileTimeZoneViewModel _previousTimeZoneSoldering;
        /// <summary>
        /// The cumulative time point of this zone, which is the previous zone's Time plus this
        /// zone's duration; the initial temperature zone keeps it at zero.
        /// </summary>
        private int _time;
        private string _timeDurationUnit;
        private IPridanexTimeZoneEntity _timeZone;

        /// <summary>
        /// The fields are assigned in this order because InitGainUnit reads both the setting
        /// manager and the localization service, so it must run last.
        /// </summary>
        public ProfileTimeZoneViewModel(ProfileViewModel profileViewModel, IPridanexTimeZoneEntity timeZone,
            IEventAggregator eventAggregator, IPridanexSettingManager settingManager,
            ILocalizationService localizationService)
        {
            _profileViewModel = profileViewModel;
            TimeZone = timeZone;
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            _settingManager = settingManager;
            _localizationService = localizationService;
            InitGainUnit();
        }

        public double Gain
        {
            get { return _gain; }
            set
            {
                // Rounding to two decimals before the 0.01 comparison means tiny recalculation
                // noise does not count as a change and so causes no property notification or
                // duration update.
                value = Math.Round(value, 2);
                if (Math.Abs(_gain - value) < 0.01)
                    return;

                // NaN and values above 2.5 are replaced by 2.5. Negative gains, as in cooling
                // zones, pass through unchanged.
                if ((value > MAX_GAIN) || double.IsNaN(value))
                {
                    _gain = MAX_GAIN;
                }
                else
                {
                    _gain = value;
                }


                OnPropertyChanged(nameof(Gain));

                // A gain of about zero stops here so that the duration is never divided by zero.
                if (Math.Abs(_gain) <= 0.01)
                    return;

                int temp;

                // The base temperature is taken from the previous soldering zone first, then from
                // the previous desoldering zone, and falls back to the profile's initial
                // temperature for the first zone.
                if (PreviousTimeZoneSoldering != null)
                    temp = PreviousTimeZoneSoldering.Temperature;
                else if (PreviousTimeZoneDesoldering != null)
                    temp = PreviousTimeZoneDesoldering.Temperature;
                else
                    temp = _profileViewModel.Profile.InitialTemperature;

                if (double.IsNaN(_gain) || double.IsInfinity(_gain))
                {
                    return;
                }
                try
                {
                    // When the zone changes temperature, the duration follows from the gain.
                    // Example: Temperature 200, base 150 and gain 2.0 give Convert.ToInt32(25.0) =
                    // 25. Convert.ToInt32 rounds halves to even.
                    if ((Temperature - temp) != 0)
                    {
                        TimeDuration = Convert.ToInt32((Temperature - temp) / _gain);
                    }
                    else
                    {
                        // A flat zone is given a slope instead. Example: base 150, duration 20 and
                        // gain 2 set Temperature to 190 through its clamping setter, and the
                        // duration is then recomputed as (190 - 150) / 2 = 20.
                        Temperature = (int)(value * TimeZone.TimeValue) + temp;
                        TimeDuration = Convert.ToInt32((Temperature - temp) / value);
                    }

                }
                catch (OverflowException)
                {
                    // Convert.ToInt32 overflowed, so the duration saturates at int.MaxValue for
                    // large positive results and at 0 for negative ones.
                    var calc = ((Temperature - temp) / _gain);
                    if (calc > int.MaxValue)
                    {
                        TimeDuration = int.MaxValue;
                    }
                    else if (calc < 0)
                    {
                        TimeDuration = 0;
                    }
                }
            }
        }

        public string GainUnit
        {
            get { return _gainUnit; }
            set { SetProperty(ref _gainUnit, value); }
        }

        public bool IsZoneHighlighted
        {
            get { return _isZoneHighlighted; }
            set { SetProperty(ref _isZoneHighlighted, value); }
        }

        public string Label
        {
            // Label reads and writes the entity's name directly, so renaming it changes the
            // entity.
            get { return TimeZone.TimeZoneName; }
            set
            {
                TimeZone.TimeZoneName = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        public ProfileTimeZoneViewModel NextTimeZoneDesoldering
        {
            get { return _nextTimeZoneDesoldering; }
            set
            {
                // After relinking, this zone's temperature is pushed to the new neighbours and
                // they recompute their Time from this zone's Time.
                _nextTimeZoneDesoldering = value;

                SetTemperatureOfNextItem();
                NextTimeZoneSoldering?.CalculateTime();

                if (NextTimeZoneSoldering != NextTimeZoneDesoldering)
                {
                    NextTimeZoneDesoldering?.CalculateTime();
                }
            }
        }

        public ProfileTimeZoneViewModel NextTimeZoneSoldering
        {
            get { return _nextTimeZoneSoldering; }
            set
            {
                _nextTimeZoneSoldering = value;

                SetTemperatureOfNextItem();
                NextTimeZoneSoldering?.CalculateTime();

                if (NextTimeZoneSoldering != NextTimeZoneDesoldering)
                {
                    NextTimeZoneDesoldering?.CalculateTime();
                }
            }
        }

        public ProfileTimeZoneViewModel PreviousTimeZoneDesoldering
        {
            get { return _previousTimeZoneDesoldering; }
            set
            {
                // A new predecessor changes both the start time and the base temperature, so Time
                // is recomputed before Gain.
                _previousTimeZoneDesoldering = value;
                CalculateTime();
                CalculateGain();
            }
        }

        public ProfileTimeZoneViewModel PreviousTimeZoneSoldering
        {
            get { return _previousTimeZoneSoldering; }
            set
            {
                _previousTimeZoneSoldering = value;
                CalculateTime();
                CalculateGain();
            }
        }

        public int Temperature
        {
            get { return TimeZone.Temperature; }
            set
            {
                // Cool-down zones may not end hotter than their predecessor. Example: the previous
                // soldering zone is at 220 and 250 is set, so 220 is stored. This branch notifies
                // but does not recompute gain or touch neighbours.
                if (TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseDesoldering ||
                    TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseSoldering)
                {
                    if (PreviousTimeZoneSoldering != null && PreviousTimeZoneSoldering.Temperature < value)
                    {
                        TimeZone.Temperature = PreviousTimeZoneSoldering.Temperature;
                        OnPropertyChanged(nameof(Temperature));
                        return;
                    }
                    if (PreviousTimeZoneDesoldering != null && PreviousTimeZoneDesoldering.Temperature < value)
                    {
                        TimeZone.Temperature = PreviousTimeZoneDesoldering.Temperature;
                        OnPropertyChanged(nameof(Temperature));
                        return;
                    }

                    TimeZone.Temperature = value;
                    OnPropertyChanged(nameof(Temperature));
                    return;
                }

                // The maximum is checked before the minimum, so if the profile maximum were below
                // 30 the result would still be 30.
                if (value > _profileViewModel.Profile.MaxTemperature)
                {
                    value = _profileViewModel.Profile.MaxTemperature;
                }

                if (value < MIN_TEMPERATURE)
                {
                    value = MIN_TEMPERATURE;
                }

                // This early return on an unchanged value is what ends the ripple when
                // neighbouring zones set each other's temperature back and forth.
                if (TimeZone.Temperature == value)
                    return;

                TimeZone.Temperature = value;

                // The initial temperature zone mirrors its value into the profile, which later
                // zones use as their fallback base temperature.
                if (TimeZone.TimeZoneType == PridanexTimeZoneType.InitialTemperature)
                {
                    _profileViewModel.Profile.InitialTemperature = TimeZone.Temperature;
                }

                // The order matters. This zone's gain and the next zones' gains are recomputed
                // first, and then neighbour temperatures are adjusted, each through its own
                // setter, which cascades further.
                CalculateGain();
                SetGainOfNextItem();
                SetTemperatureOfPreviousItem();
                SetTemperatureOfNextItem();
                OnPropertyChanged(nameof(Temperature));
            }
        }

        public int Time
        {
            get { return _time; }
            set
            {
                if (_time == value)
                    return;

                //Startpoint time must be zero!
                if (TimeZone.TimeZoneType == PridanexTimeZoneType.InitialTemperature)
                {
                    // An attempt to change the initial zone's time is ignored, and a nonzero value
                    // is reset to zero.
                    if (_time != 0)
                    {
                        _time = 0;
                        OnPropertyChanged(nameof(Time));
                    }
                    return;
                }

                _time = value;
                OnPropertyChanged(nameof(Time));

                // The time is clamped so it is not earlier than any predecessor. The following
                // zones are shifted, and this zone's duration is then derived from the new time.
                CheckAndSetBoundaries();
                NextTimeZoneSoldering?.CalculateTime();

                if (NextTimeZoneSoldering != NextTimeZoneDesoldering)
                {
                    NextTimeZoneDesoldering?.CalculateTime();
                }

                CalculateDuration();
            }
        }

        public int TimeDuration
        {
            get { return TimeZone.TimeValue; }
            set
            {
                // A negative duration becomes 0.
                if (value < 0)
                {
                    value = 0;
                }

                if (TimeZone.TimeValue == value)
                    return;
                TimeZone.TimeValue = value;
                OnPropertyChanged(nameof(TimeDuration));

                int temp;

                if (PreviousTimeZoneSoldering != null)
                    temp = PreviousTimeZoneSoldering.Temperature;
                else if (PreviousTimeZoneDesoldering != null)
                    temp = PreviousTimeZoneDesoldering.Temperature;
                else
                    temp = _profileViewModel.Profile.InitialTemperature;


                if (TimeZone.TimeValue != 0)
                {
                    // A change of duration keeps the temperature and changes the slope. Example:
                    // Temperature 180, base 150 and duration 60 give Gain 0.5.
                    Gain = Convert.ToDouble(Temperature - temp)
                           / TimeZone.TimeValue;
                }
                else
                {
                    // With a zero duration, a flat zone gets gain 0. Otherwise the double division
                    // by zero yields an infinite value, which the Gain setter then receives.
                    Gain = Temperature - temp == 0
                        ? 0
                        : Convert.ToDouble(Temperature - temp) / TimeZone.TimeValue;
                }

                // The own Time is recomputed from the predecessor plus the new duration, which
                // moves the following zones.
                SetTimeDurationOfPreviousItem();
            }
        }

        public string TimeDurationUnit
        {
            get { return _timeDurationUnit; }
            set { SetProperty(ref _timeDurationUnit, value); }
        }

        public IPridanexTimeZoneEntity TimeZone
        {
            get { return _timeZone; }
            set { SetProperty(ref _timeZone, value); }
        }

        /// <summary>
        /// CalculateGain uses the same base temperature rule as the setters. An infinite quotient
        /// of either sign becomes MAX_GAIN before assignment, so the Gain setter can still round
        /// and cap it.
        /// </summary>
        public void CalculateGain()
        {
            int temp;

            if (PreviousTimeZoneSoldering != null)
                temp = PreviousTimeZoneSoldering.Temperature;
            else if (PreviousTimeZoneDesoldering != null)
                temp = PreviousTimeZoneDesoldering.Temperature;
            else
                temp = _profileViewModel.Profile.InitialTemperature;

            if (TimeDuration != 0)
            {
                var gain = Convert.ToDouble(Temperature - temp) / TimeDuration;
                Gain = double.IsInfinity(gain) ? MAX_GAIN : gain;
            }
            else
            {
                var gain = Temperature - temp == 0
                    ? 0
                    : Convert.ToDouble(Temperature - temp) / TimeDuration;
                Gain = double.IsInfinity(gain) ? MAX_GAIN : gain;
            }
        }

        public void HandleEvent(PridanexSettingChangedEvent @event)
        {
            var key = @event.Key;
            var value = @event.Value;
            // Only this setting key is handled, and the value is assumed to be a string; all other
            // keys are ignored.
            if (key == "TimeZoneGainUnitChangedKey")
            {
                GainUnit = (string)value;
            }
        }

        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            // The duration unit label is re-read so it follows the new application language.
            TimeDurationUnit = _localizationService?.GetStringByKey("TimeDurationUnit");
        }

        /// <summary>
        /// The duration is the time distance to the predecessor. When a distinct desoldering
        /// predecessor exists, it is applied second and its result replaces the soldering one.
        /// </summary>
        private void CalculateDuration()
        {
            if (PreviousTimeZoneSoldering != null)
            {
                TimeDuration = Time - PreviousTimeZoneSoldering.Time;
            }
            if (PreviousTimeZoneDesoldering != null && PreviousTimeZoneDesoldering != PreviousTimeZoneSoldering)
            {
                TimeDuration = Time - PreviousTimeZoneDesoldering.Time;
            }
        }

        /// <summary>
        /// CalculateTime is the inverse of CalculateDuration: Time is the predecessor's Time plus
        /// this zone's duration. A distinct desoldering predecessor again takes precedence by being
        /// applied last.
        /// </summary>
        private void CalculateTime()
        {
            if (PreviousTimeZoneSoldering != null)
            {
                Time = PreviousTimeZoneSoldering.Time + TimeDuration;
            }
            if (PreviousTimeZoneSoldering != PreviousTimeZoneDesoldering && PreviousTimeZoneDesoldering != null)
            {
                Time = PreviousTimeZoneDesoldering.Time + TimeDuration;
            }
        }

        private void CheckAndSetBoundaries()
        {
            // When the predecessor is null, the lifted comparison is false and no clamp applies.
            // Each clamp goes back through the Time setter, with its propagation.
            if (Time < PreviousTimeZoneSoldering?.Time)
            {
                Time = PreviousTimeZoneSoldering.Time;
            }

            if (Time < PreviousTimeZoneDesoldering?.Time)
            {
                Time = PreviousTimeZoneDesoldering.Time;
            }
        }

        private void InitGainUnit()
        {
            TimeDurationUnit = _localizationService?.GetStringByKey("TimeDurationUnit");
            // Without a setting manager, only the duration unit is set and GainUnit stays unset.
            if (_settingManager == null)
                return;
            var hrSoft = _settingManager.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            if (hrSoft?.Common != null)
            {
                GainUnit = hrSoft.Common.TimezoneGainUnit;
            }
            else
            {
                // "K/s" is the gain unit used when the HRSoft2 setting or its Common section is
                // absent.
                GainUnit = "K/s";
            }
        }

        private void SetGainOfNextItem()
        {
            // The next zones' gains depend on this zone's temperature as their base, so they are
            // recomputed after it changes.
            NextTimeZoneSoldering?.CalculateGain();
            NextTimeZoneDesoldering?.CalculateGain();
        }

        private void SetTemperatureOfNextItem()
        {
            // Only the first matching branch runs. A desoldering or soldering successor gets
            // exactly this zone's temperature, while a cool-down successor is only lowered so that
            // it does not exceed this temperature.
            if (NextTimeZoneDesoldering?.TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseDesoldering)
            {
                if (NextTimeZoneDesoldering?.Temperature > TimeZone.Temperature)
                {
                    NextTimeZoneDesoldering.Temperature = TimeZone.Temperature;
                }
                return;
            }
            else if (NextTimeZoneDesoldering?.TimeZone.TimeZoneType == PridanexTimeZoneType.Desoldering)
            {
                NextTimeZoneDesoldering.Temperature = TimeZone.Temperature;
                return;
            }
            else if (NextTimeZoneSoldering?.TimeZone.TimeZoneType == PridanexTimeZoneType.Soldering)
            {
                NextTimeZoneSoldering.Temperature = TimeZone.Temperature;
                return;
            }
            else if (NextTimeZoneSoldering?.TimeZone.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseSoldering)
            {
                if (NextTimeZoneSoldering?.Temperature > TimeZone.Temperature)
                {
                    NextTimeZoneSoldering.Temperature = TimeZone.Temperature;
                }
                return;
            }
            else if (NextTimeZoneSoldering?.Temperature < TimeZone.Temperature)
            {
                NextTimeZoneSoldering.Temperature = TimeZone.Temperature;
            }

            // This desoldering check is reached only through the last branch above, and it is
            // skipped when both chains share the successor or when there is no desoldering
            // successor.
            if (NextTimeZoneDesoldering == NextTimeZoneSoldering || NextTimeZoneDesoldering == null)
                return;

            if (NextTimeZoneDesoldering.Temperature < TimeZone.Temperature)
            {
                NextTimeZoneDesoldering.Temperature = TimeZone.Temperature;
            }
        }

        private void SetTemperatureOfPreviousItem()
        {
            // A predecessor hotter than this zone is lowered to match it.
            if (PreviousTimeZoneSoldering?.Temperature > TimeZone.Temperature)
            {
                PreviousTimeZoneSoldering.Temperature = TimeZone.Temperature;
            }

            // A heating pre-phase predecessor is set equal to this zone's temperature in either
            // direction, and the remaining checks are skipped.
            if (PreviousTimeZoneDesoldering?.TimeZone.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreDesoldering)
            {
                PreviousTimeZoneDesoldering.Temperature = TimeZone.Temperature;
                return;
            }
            else if (PreviousTimeZoneSoldering?.TimeZone.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreSoldering)
            {
                PreviousTimeZoneSoldering.Temperature = TimeZone.Temperature;
                return;
            }
            else if ((PreviousTimeZoneDesoldering != null) &&
                     PreviousTimeZoneSoldering != PreviousTimeZoneDesoldering &&
                     (PreviousTimeZoneDesoldering.Temperature > TimeZone.Temperature))
            {
                PreviousTimeZoneDesoldering.Temperature = TimeZone.Temperature;
            }

            // The profile's initial temperature is lowered only for the first zone, which has no
            // predecessor, so that the base is not above this zone.
            if ((PreviousTimeZoneSoldering != null) || (PreviousTimeZoneDesoldering != null))
                return;
            if (_profileViewModel.Profile.InitialTemperature > TimeZone.Temperature)
            {
                _profileViewModel.Profile.InitialTemperature = TimeZone.Temperature;
            }
        }

        /// <summary>
        /// Despite its name, this method sets this zone's own Time. For the first zone the Time
        /// equals the duration, and otherwise it is the predecessor's Time plus the duration. The
        /// soldering predecessor is preferred here, unlike in CalculateTime.
        /// </summary>
        private void SetTimeDurationOfPreviousItem()
        {
            if (PreviousTimeZoneSoldering == null && PreviousTimeZoneDesoldering == null)
            {
                Time = TimeZone.TimeValue;
                return;
            }

            if (PreviousTimeZoneSoldering != null)
            {
                Time = PreviousTimeZoneSoldering.Time + TimeZone.TimeValue;
            }
            else if (PreviousTimeZoneDesoldering != null)
            {
                Time = PreviousTimeZoneDesoldering.Time + TimeZone.TimeValue;
            }
        }
    }
}
