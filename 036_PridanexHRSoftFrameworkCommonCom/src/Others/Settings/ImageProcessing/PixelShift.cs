/*
 * Serializable integer offset in X and Y, used by WideAngle and, through inheritance, by Tele
 * settings.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class PixelShift
    {
        #region Public Properties

        public int X { get; set; }

        public int Y { get; set; }

        #endregion Public Properties
    }
}
