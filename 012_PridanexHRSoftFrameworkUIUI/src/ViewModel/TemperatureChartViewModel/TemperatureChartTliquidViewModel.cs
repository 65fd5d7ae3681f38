/*
 * Chart marker for the liquidus temperature of a profile, kept both in a local field and in the
 * profile's TemperaturLiquid. Gain, IsZoneHighlighted and TimeDuration throw NotSupportedException
 * on get and set. Time and Label use the base storage.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel
{
    public class TemperatureChartTliquidViewModel : TemperatureChartSpecialItemViewModel
    {
        /// <summary>
        /// Hides the base temperature field. The base storage stays unused because Temperature is
        /// overridden here.
        /// </summary>
        private int _temperature;

        public TemperatureChartTliquidViewModel(IPridanexProfileEntity profile, string label)
           : base(profile, label)
        {
            _temperature = profile.TemperaturLiquid;
            OnPropertyChanged(nameof(Temperature));
        }
        public override double Gain
        {
            get
            {
                throw new NotSupportedException("Tliquid has no Gain!");
            }
            set
            {
                throw new NotSupportedException("Tliquid has no Gain!");
            }
        }

        public override bool IsZoneHighlighted
        {
            get
            {
                throw new NotSupportedException("Tliquid can´t be highlighted!");
            }
            set
            {
                throw new NotSupportedException("Tliquid can´t be highlighted!");
            }
        }

        public override int Temperature
        {
            get { return _temperature; }
            set
            {
                if (_temperature == value)
                    return;
                // The value is capped at the hottest time zone of the profile: 300 becomes 250
                // when the zones peak at 250, and with no zones the cap is 0. The equality check
                // above runs before capping, so a capped value can still raise a notification.
                int maxTemp = CalculateMaxTemperatureOfProfile();
                if (value > maxTemp)
                {
                    value = maxTemp;
                }
                _temperature = value;
                _profile.TemperaturLiquid = value;
                OnPropertyChanged(nameof(Temperature));

            }
        }

        public override int TimeDuration
        {
            get
            {
                throw new NotSupportedException("Tliquid has no time duration!");
            }
            set
            {
                throw new NotSupportedException("Tliquid has no time duration!");
            }
        }
    }
}
