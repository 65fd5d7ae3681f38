/*
 * Carries one pixel shift image together with its type. Both are set only by the constructor and
 * are read-only after that, and the class does not derive from System.EventArgs.
 */
using System.Windows.Media.Imaging;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs
{
    public class PixelShiftImageChangedEventArgs
    {
        public PixelShiftImageChangedEventArgs(PixelShiftImageType imageType, BitmapSource image)
        {
            ImageType = imageType;
            Image = image;
        }

        #region Properties

        public BitmapSource Image { get; }

        public PixelShiftImageType ImageType { get; }

        #endregion
    }
}
