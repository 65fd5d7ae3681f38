/*
 * Holds an IP address string and a port number as a plain, settable pair.
 */
namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.Model

{
    public class ConnectionModel
    {
        #region Properties

        public string IP { get; set; }
        public int Port { get; set; }
        #endregion
    }
}
