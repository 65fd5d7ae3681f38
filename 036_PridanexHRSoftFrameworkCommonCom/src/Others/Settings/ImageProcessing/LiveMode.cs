/*
 * Serializable live mode settings: a Common camera group plus Tele and WideAngle exposure values.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class LiveMode
    {
        public CommonValuesLiveMode Common { get; set; }
        public TeleExposure Tele { get; set; }
        public WideAngleExposure WideAngle { get; set; }
    }
}
