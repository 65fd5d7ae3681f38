/*
 * Serializable simulation flags shown as Simulation: one for soldering on the system board and one
 * for system board control.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard
{
    [System.Serializable]
    [DisplayName("Simulation")]
    public class SystemBoardSimulation
    {
        #region Public Properties

        public bool SolderingOnSystemBoard { get; set; }

        public bool SystemBoardControl { get; set; }

        #endregion Public Properties
    }
}
