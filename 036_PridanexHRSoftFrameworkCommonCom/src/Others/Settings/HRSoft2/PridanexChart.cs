/*
 * Serializable chart display setting: the chart type, its WPF colour, whether it is shown, and its
 * thickness.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2
{
    [System.Serializable]
    public class PridanexChart
    {
        public PridanexChartType ChartType { get; set; }
        public Color SelectedChartColor { get; set; }
        public bool Show { get; set; }
        public double Thickness { get; set; }
    }
}
