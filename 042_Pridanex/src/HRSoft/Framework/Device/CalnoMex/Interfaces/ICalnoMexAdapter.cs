/*
 * Declares a contract that holds an IPridanexCamera beside the comparator, focus-finding,
 * pixel-shift, pixel-shift-correction and split-optic algorithms, with on/off flags and a
 * ProcessedImageAvailable event. It inherits Execute and Dispose from ICalnoMexBase and, unlike
 * ICalnoMexAlgManager, exposes the camera but no input or output image.
 */
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface ICalnoMexAdapter : ICalnoMexBase
    {
        event ImageAvailableHandler ProcessedImageAvailable;

        #region Properties

        IComparatorAlgorithm ComparatorAlgorithm { get; set; }
        IPridanexCamera PridanexCam { get; set; }
        IFocusFindingAlgorithm FindFocusAlgorithm { get; set; }
        IPixelShiftAlgorithm PixelShiftAlgorithm { get; set; }
        IPixelShiftCorrectionAlgorithm PixelShiftCorrectionAlgorithm { get; set; }
        ISplitOpticAlgorithm SplitOpticAlgorithm { get; set; }
        /// <summary>
        /// An extra master flag with no counterpart in ICalnoMexAlgManager.
        /// </summary>
        bool UseAlgorithms { get; set; }
        bool UseComparator { get; set; }
        bool UsePixelShift { get; set; }
        bool UseSplitOptic { get; set; }

        #endregion
    }
}
