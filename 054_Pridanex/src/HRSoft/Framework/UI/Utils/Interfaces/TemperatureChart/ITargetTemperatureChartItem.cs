using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart
{
    /// <summary>
    /// Extends INotifyPropertyChanged so a bound chart can follow edits. Temperature, Time and
    /// TimeDuration are whole numbers, while Gain is a double with its unit given as text.
    /// </summary>
    public interface ITargetTemperatureChartItem : INotifyPropertyChanged
    {
        /// <summary>
        /// gain value
        /// </summary>
        double Gain { get; set; }

        /// <summary>
        /// temperature change unit value
        /// </summary>
        string GainUnit { get; set; }

        /// <summary>
        /// true to show the zone highlighted
        /// </summary>
        bool IsZoneHighlighted { get; set; }

        /// <summary>
        /// name of the point
        /// </summary>
        string Label { get; set; }

        /// <summary>
        /// temperature value
        /// </summary>
        int Temperature { get; set; }

        /// <summary>
        /// Time value
        /// </summary>
        int Time { get; set; }

        /// <summary>
        /// Duration value
        /// </summary>
        int TimeDuration { get; set; }
    }
}
