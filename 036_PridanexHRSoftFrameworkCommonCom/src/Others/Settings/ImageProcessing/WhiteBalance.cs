/*
 * Serializable white balance settings: an automatic flag plus integer red, green and blue values.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class WhiteBalance
    {
        #region Public Properties

        public bool Auto { get; set; }
        public int Blue { get; set; }
        public int Green { get; set; }
        public int Red { get; set; }

        #endregion Public Properties
    }
}
