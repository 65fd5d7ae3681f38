/*
 * Chart marker for the pipette temperature of a profile. Temperature reads and writes the
 * profile's TempraturePipette directly, with no bounds and no local copy. Gain, IsZoneHighlighted
 * and TimeDuration throw NotSupportedException on get and set, so code handling items through
 * ITargetTemperatureChartItem must not touch them for this type. Time and Label use the base
 * storage.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel
{
    public class TemperatureChartTpipetteViewModel : TemperatureChartSpecialItemViewModel
    {
        /// <summary>
        /// Nothing is initialized here, because Temperature always reads the profile.
        /// </summary>
        public TemperatureChartTpipetteViewModel(IPridanexProfileEntity profile, string label)
            : base(profile, label)
        {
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
            get { return _profile.TempraturePipette; }
            set
            {
                // An equal value returns early, so no redundant change notification is raised.
                if (_profile.TempraturePipette == value)
                    return;
                _profile.TempraturePipette = value;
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
