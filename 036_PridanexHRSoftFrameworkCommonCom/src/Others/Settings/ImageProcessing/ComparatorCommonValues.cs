/*
 * Serializable common comparator camera settings; unlike the live mode group it has no contrast
 * and stores the frame rate as a single int.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    [DisplayName("Common")]
    public class ComparatorCommonValues
    {
        public bool AutoExposure { get; set; }
        public bool AutoGain { get; set; }
        public int Brightness { get; set; }
        public int Framerate { get; set; }
        public double Gain { get; set; }
        public WhiteBalance WhiteBalance { get; set; }
    }
}
