/*
 * Declares a focus measure over the InputRedImage bitmap for a chosen Optic that exposes
 * FocusValue and foreground and background bitmaps; DisposeAllImages is a separate call from
 * Dispose.
 */
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using System.Drawing;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface IFocusFindingAlgorithm : IPridanexIPAlgorithmBase
    {
        double FocusValue { get; set; }
        Bitmap InputRedImage { get; set; }
        Bitmap OutputBackgroundImage { get; set; }
        Bitmap OutputForegroundImage { get; set; }
        Optic SelectedOptic { get; set; }

        void DisposeAllImages();
    }
}
