/*
 * Serializable root of the settings tree, with one branch each for HRSoft2, image processing,
 * motion control and the system board.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings
{
    [System.Serializable]
    public class Settings
    {
        #region Public Properties

        public HRSoft2.HRSoft2 HRSoft2 { get; set; }

        public ImageProcessing.ImageProcessing ImageProcessing { get; set; }

        public MotionControl.MotionControl MotionControl { get; set; }

        public SystemBoard.SystemBoard SystemBoard { get; set; }

        #endregion Public Properties
    }
}
