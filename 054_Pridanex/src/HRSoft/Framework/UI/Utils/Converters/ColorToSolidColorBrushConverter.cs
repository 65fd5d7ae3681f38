using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.Utils.Converters
{
    /// <summary>
    /// Converts a Color into a SolidColorBrush of that color, and a SolidColorBrush back into its
    /// color. Other values give null.
    /// </summary>
    [ValueConversion(typeof(Color), typeof(SolidColorBrush))]
    public class ColorToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color ? new SolidColorBrush((Color)value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = value as SolidColorBrush;
            return brush?.Color;
        }
    }
}
