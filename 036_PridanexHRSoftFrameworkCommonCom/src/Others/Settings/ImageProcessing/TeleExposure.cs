/*
 * Inherits Exposure from WideAngleExposure unchanged but is displayed under the name Tele.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    [DisplayName("Tele")]
    public class TeleExposure : WideAngleExposure
    {
    }
}
