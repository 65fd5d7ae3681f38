/*
 * Serializable motion control settings that wrap only the Common value group.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.MotionControl
{
    [System.Serializable]
    public class MotionControl
    {
        public MotionControlCommonValues Common { get; set; }
    }
}
