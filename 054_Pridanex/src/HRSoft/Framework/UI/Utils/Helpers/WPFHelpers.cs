using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Pridanex.HRSoft.Framework.UI.Utils.Helpers
{
    public static class WPFHelpers
    {
        #region Public Methods and Operators

        /// <summary>
        /// Renders the element at its current size and 96 dpi into a bitmap frame (a screenshot of
        /// the element). Must run on the element's dispatcher thread.
        /// </summary>
        public static BitmapFrame GetBitmapFrameFromElement(FrameworkElement element)
        {
            var bitmap = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return BitmapFrame.Create(bitmap);
        }

        #endregion
    }
}
