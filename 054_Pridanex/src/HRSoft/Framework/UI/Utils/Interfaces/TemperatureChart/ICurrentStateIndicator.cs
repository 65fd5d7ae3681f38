/*
 * Current-state marker data for a temperature chart: a color, plus integer temperature and time
 * values, each with a text label.
 */
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart
{
    public interface ICurrentStateIndicator
    {
        Color Color { get; set; }

        int Temperature { get; set; }

        string TemperatureLabel { get; set; }

        int Time { get; set; }

        string TimeLabel { get; set; }
    }
}
