/*
 * Serializable frame rate settings with separate integer values for MultiCam and SingleCam.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class FrameRate
    {
        #region Public Properties

        public int MultiCam { get; set; }
        public int SingleCam { get; set; }

        #endregion Public Properties
    }
}
