/*
 * Serializable vision box settings made of a Common group, comparator settings and live mode
 * settings.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class VisionBox
    {
        public VisionBoxCommonValues Common { get; set; }
        public Comparator Comparator { get; set; }
        public LiveMode LiveMode { get; set; }
    }
}
