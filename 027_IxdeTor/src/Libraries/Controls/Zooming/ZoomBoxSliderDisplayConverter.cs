/*
 * Formats a double zoom value as a whole-number percentage for display; any other input shows
 * "0%", and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxdeTor.Libraries.Controls.Zooming
{
  /// <summary>
  /// custom converter for displaying zoom information in zoombox
  /// </summary>
  public class ZoomBoxSliderDisplayConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The "0." format rounds to no decimals, for example 149.6 becomes "150%".
      if (value is Double)
        return string.Format("{0:0.}%", value);

      return "0%";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException("unexpected Convertback");
    }

    #endregion
  }
}
