/*
 * Serializable camera settings shown as Common, the fullest camera group here: camera name, video
 * format, exposure, gain, brightness, contrast, the automatic flags, and nested Flip, FrameRate
 * and WhiteBalance groups.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    [DisplayName("Common")]
    public class RPCCameraCommonValues
    {
        public bool AutoExposure { get; set; }
        public bool AutoGain { get; set; }
        public int Brightness { get; set; }
        public string CameraName { get; set; }
        public int Contrast { get; set; }
        public double Exposure { get; set; }
        public Flip Flip { get; set; }
        public FrameRate FrameRate { get; set; }
        public double Gain { get; set; }
        public string VideoFormat { get; set; }
        public WhiteBalance WhiteBalance { get; set; }
    }
}
