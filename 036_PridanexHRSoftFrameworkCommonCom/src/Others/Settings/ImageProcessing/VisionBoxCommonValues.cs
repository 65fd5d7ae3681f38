/*
 * Serializable vision box settings shown as Common; the HRSoft2 namespace is imported only for
 * LightIntensity.
 */
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    [DisplayName("Common")]
    public class VisionBoxCommonValues
    {
        #region Public Properties

        public string CameraName { get; set; }
        public int Contrast { get; set; }
        public Flip Flip { get; set; }
        public VisionBoxSimulation Simulation { get; set; }
        /// <summary>
        /// Tele and WideAngle here hold pixel shifts, and are separate from the TeleExposure and
        /// WideAngleExposure groups used by Comparator and LiveMode.
        /// </summary>
        public Tele Tele { get; set; }
        public string VideoFormat { get; set; }
        public WideAngle WideAngle { get; set; }
        public LightIntensity LightIntensity { get; set; }

        #endregion Public Properties
    }
}
