/*
 * Declares a contract that carries InputImage and OutputImage beside the same algorithms and three
 * Use flags, and inherits Execute and Dispose from ICalnoMexBase. Unlike ICalnoMexAdapter, it has
 * no camera and no event.
 */
using OpenCvSharp;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface ICalnoMexAlgManager : ICalnoMexBase
    {
        #region Properties

        IComparatorAlgorithm ComparatorAlgorithm { get; set; }
        IFocusFindingAlgorithm FindFocusAlgorithm { get; set; }
        IplImage InputImage { get; set; }
        IplImage OutputImage { get; set; }
        IPixelShiftAlgorithm PixelShiftAlgorithm { get; set; }
        IPixelShiftCorrectionAlgorithm PixelShiftCorrectionAlgorithm { get; set; }
        ISplitOpticAlgorithm SplitOpticAlgorithm { get; set; }
        bool UseComparator { get; set; }
        bool UsePixelShift { get; set; }
        bool UseSplitOptic { get; set; }

        #endregion
    }
}
