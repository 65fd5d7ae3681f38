using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart
{
    /// <summary>
    /// Represent a graph that display the actual measured values
    /// </summary>
    public interface IActualGraph
    {
        /// <summary>
        /// Actual Points of the line
        /// </summary>
        [DataMember]
        ObservableCollection<Point> ActualPoints { get; set; }

        /// <summary>
        /// Type of chart to use with this graph
        /// </summary>
        /// <value>The type of the chart.</value>
        PridanexChartType ChartType { get; set; }

        /// <summary>
        /// Color value of the line
        /// </summary>
        [DataMember]
        Color Color { get; set; }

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
        /// Thickness of the line
        /// </summary>
        [DataMember]
        double Thickness { get; set; }
    }
}
