/*
 * Holds what a chart's current-state marker shows: a temperature and a time as integers, a label
 * for each, and a colour. The constructor sets every value through the property setters, so the
 * initial values go through SetProperty like any later change. The default labels are the fixed
 * strings "Time" and "T", not localized text.
 */
using System.Windows.Media;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.TemperatureChartViewModel
{
    public class TemperatureChartCurrentStateIndicatorViewModel : BaseViewModel, ICurrentStateIndicator
    {
        private Color color;

        private int temperature;

        private string temperatureLabel;

        private int time;

        private string timeLabel;

        public TemperatureChartCurrentStateIndicatorViewModel()
        {
            // Temperature and Time start at 0 and Color at black until a caller sets real values.
            Temperature = 0;
            Time = 0;
            Color = Colors.Black;
            TimeLabel = "Time";
            TemperatureLabel = "T";
        }

        #region ICurrentStateIndicator

        public Color Color
        {
            get => color;
            set => SetProperty(ref color, value, () => Color);
        }

        public int Temperature
        {
            get => temperature;
            set => SetProperty(ref temperature, value, () => Temperature);
        }

        public string TemperatureLabel
        {
            get => temperatureLabel;
            set => SetProperty(ref temperatureLabel, value, () => TemperatureLabel);
        }

        public int Time
        {
            get => time;
            set => SetProperty(ref time, value, () => Time);
        }

        public string TimeLabel
        {
            get => timeLabel;
            set => SetProperty(ref timeLabel, value, () => TimeLabel);
        }

        #endregion ICurrentStateIndicator
    }
}
