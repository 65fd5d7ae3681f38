/*
 * Serializable settings record that holds red and green intensity as integers.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2
{
    [System.Serializable]
    public class LightIntensity
    {
        public int Red { get; set; }
        public int Green { get; set; }
    }
}
