/*
 * Serializable wide angle settings that hold one PixelShift; Tele derives from this class
 * unchanged.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class WideAngle
    {
        #region Public Properties

        public PixelShift PixelShift { get; set; }

        #endregion Public Properties
    }
}
