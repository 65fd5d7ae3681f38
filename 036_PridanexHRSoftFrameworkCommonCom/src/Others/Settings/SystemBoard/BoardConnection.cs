/*
 * Serializable network endpoint, an IP string and an integer port, shared by the system board and
 * motion control settings.
 */
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard
{
    [System.Serializable]
    [DisplayName("Connection")]
    public class BoardConnection
    {
        #region Public Properties

        public string IP { get; set; }

        public int Port { get; set; }

        #endregion Public Properties
    }
}
