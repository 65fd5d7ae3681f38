/*
 * Carries a focus calibration snapshot: the current and best focus values, each with a main,
 * foreground and background WPF image. It is a plain class with settable properties and does not
 * derive from System.EventArgs.
 */
using System.Windows.Media.Imaging;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs
{
    public class FocusCalibrationEventArgs
    {
        #region Properties

        public BitmapSource BestBackgroundFocusImage { get; set; }

        public BitmapSource BestFocusImage { get; set; }

        public double BestFocusValue { get; set; }

        public BitmapSource BestForegroundFocusImage { get; set; }

        public BitmapSource CurrentBackgroundFocusImage { get; set; }

        public BitmapSource CurrentFocusImage { get; set; }

        public double CurrentFocusValue { get; set; }

        public BitmapSource CurrentForegroundFocusImage { get; set; }

        #endregion
    }
}
