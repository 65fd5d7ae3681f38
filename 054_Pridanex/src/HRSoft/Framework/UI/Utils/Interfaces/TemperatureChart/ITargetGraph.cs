using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart
{
    /// <summary>
    /// Unlike IActualGraph, it has no color, thickness or chart type; its line is defined by
    /// TargetItems.
    /// </summary>
    public interface ITargetGraph
    {
        /// <summary>
        /// Label of the line
        /// </summary>
        [DataMember]
        string Label { get; set; }

        /// <summary>
        /// True to Show this line
        /// </summary>
        [DataMember]
        bool Show { get; set; }

        /// <summary>
        /// Get or Sets the collection of de/solder piont
        /// </summary>
        [DataMember]
        ObservableCollection<ITargetTemperatureChartItem> TargetItems { get; set; }
    }
}
