/*
 * Serializable live mode camera settings shown as Common: automatic exposure and gain flags,
 * brightness, contrast, gain, and nested frame rate and white balance groups.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    [DisplayName("Common")]
    public class CommonValuesLiveMode
    {
        public bool AutoExposure { get; set; }
        public bool AutoGain { get; set; }
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public FrameRate FrameRate { get; set; }
        public double Gain { get; set; }
        public WhiteBalance WhiteBalance { get; set; }
    }
}
