/*
 * Serializable exposure setting with one double, displayed as WideAngle; TeleExposure inherits it
 * under the name Tele.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    [DisplayName("WideAngle")]
    public class WideAngleExposure
    {
        #region Public Properties

        public double Exposure { get; set; }

        #endregion Public Properties
    }
}
