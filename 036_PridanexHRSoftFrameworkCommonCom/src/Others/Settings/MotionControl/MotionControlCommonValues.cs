/*
 * Serializable motion control settings shown as Common, reusing the system board BoardConnection
 * type for IP and port, plus parameters and a simulation flag.
 */
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard;
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.MotionControl
{
    [System.Serializable]
    [DisplayName("Common")]
    public class MotionControlCommonValues
    {
        public BoardConnection Connection { get; set; }
        public Parameters Parameters { get; set; }
        public bool Simulation { get; set; }
    }
}
