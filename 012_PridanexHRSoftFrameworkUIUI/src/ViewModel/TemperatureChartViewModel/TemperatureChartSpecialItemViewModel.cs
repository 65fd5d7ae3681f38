/*
 * Abstract base for chart items that are not profile time zones. It keeps Gain, Temperature, Time,
 * TimeDuration, Label and highlight state in local fields with change notification. Derived
 * markers override the members they store elsewhere or do not support, and use the shared profile
 * reference and CalculateMaxTemperatureOfProfile to bound their values.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;
using Microsoft.Practices.ObjectBuilder2;
using System;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel
{
    public abstract class TemperatureChartSpecialItemViewModel : BaseViewModel, ITargetTemperatureChartItem
    {
        /// <summary>
        /// Profile the item belongs to; derived classes read it for their stored temperatures and
        /// for the maximum zone temperature.
        /// </summary>
        protected readonly IPridanexProfileEntity _profile;
        private double _gain;
        private bool _isZoneHighlighted;
        private string _label;
        private int _temperature;
        private int _time;
        private int _timeDuration;

        public TemperatureChartSpecialItemViewModel(IPridanexProfileEntity profile, string label)
        {
            _profile = profile;
            Label = label;
        }

        public virtual double Gain
        {
            get { return _gain; }
            set
            {
                // Changes smaller than 0.1 are ignored. For example, going from 1.25 to 1.3 leaves
                // Gain at 1.25 and raises nothing.
                if (Math.Abs(_gain - value) < 0.1)
                    return;
                SetProperty(ref _gain, value);
            }
        }

        /// <summary>
        /// Plain auto-property: unlike the other members, it raises no change notification.
        /// </summary>
        public string GainUnit { get; set; }

        public virtual bool IsZoneHighlighted
        {
            get { return _isZoneHighlighted; }
            set
            {
                if (_isZoneHighlighted == value)
                    return;
                SetProperty(ref _isZoneHighlighted, value);
            }
        }

        public virtual string Label
        {
            get { return _label; }
            set
            {
                if (_label == value)
                    return;
                SetProperty(ref _label, value);
            }
        }

        public virtual int Temperature
        {
            get { return _temperature; }
            set
            {
                if (_temperature == value)
                    return;
                SetProperty(ref _temperature, value);
            }
        }

        public virtual int Time
        {
            get { return _time; }
            set
            {
                if (_time == value)
                    return;
                SetProperty(ref _time, value);
            }
        }

        public virtual int TimeDuration
        {
            get { return _timeDuration; }
            set
            {
                if (_timeDuration == value)
                    return;
                SetProperty(ref _timeDuration, value);
            }
        }

        protected int CalculateMaxTemperatureOfProfile()
        {
            // The maximum starts at 0, so an empty zone list, or zones all at or below 0, yields
            // 0.
            int maxTemp = 0;
            _profile.TimeZones.ForEach(tz =>
            {
                if (tz.Temperature > maxTemp)
                {
                    maxTemp = tz.Temperature;
                }
            });
            return maxTemp;
        }
    }
}
