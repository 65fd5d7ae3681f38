/*
 * Serializable system board settings shown as Common, grouping the board connection, force sensor
 * thresholds, simulation flags, smoke extraction threshold and Z velocity reduction distance.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard
{
    [System.Serializable]
    [DisplayName("Common")]
    public class SystemBoardCommonValues
    {
        #region Public Properties

        public BoardConnection Connection { get; set; }
        public ForceSensor ForceSensor { get; set; }
        public SystemBoardSimulation Simulation { get; set; }
        public SmokeExtraction SmokeExtraction { get; set; }
        public ReduceZVelocity ReduceZVelocity { get; set; }

        #endregion Public Properties
    }
}
