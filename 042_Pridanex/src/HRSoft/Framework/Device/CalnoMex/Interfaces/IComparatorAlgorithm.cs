/*
 * Declares a comparator with input and output IplImages, two thresholds and an overlap switch, and
 * takes AlgStatus, Execute and Dispose from IPridanexIPAlgorithmBase.
 */
using OpenCvSharp;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface IComparatorAlgorithm : IPridanexIPAlgorithmBase
    {
        IplImage InputImage { get; set; }
        IplImage OutputImage { get; set; }
        bool ShowOverlap { get; set; }
        double ThresholdGreen { get; set; }
        double ThresholdRed { get; set; }
    }
}
