/*
 * Serializable comparator settings split into a Common group and separate Tele and WideAngle
 * groups, each holding one exposure value.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class Comparator
    {
        #region Public Properties

        public ComparatorCommonValues Common { get; set; }

        public TeleExposure Tele { get; set; }

        public WideAngleExposure WideAngle { get; set; }

        #endregion Public Properties
    }
}
