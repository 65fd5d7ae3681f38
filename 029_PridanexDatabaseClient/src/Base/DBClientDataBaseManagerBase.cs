namespace Pridanex.Database.Client.Base
{
    using Pridanex.Database.Client.ComInterface;
    using Pridanex.WCF.Lib.Interfaces;

    /// <summary>
    /// Basisklasse des Datenbank-Datenmanagers
    /// </summary>
    public class DBClientDatabaseManagerBase : DBClientTransactionBase, IDbClientDataManagerInterface
    {
        #region öffentliche Methoden

        /// <summary>
        /// wechselt die Datenbankverbindung
        /// </summary>
        /// <param name="sSqlConnection"></param>
        public void SetDatabaseConnection(string sSqlConnection)
        {
            if (IsHostAvailable() == true)
            {
                MyHost.SetDatabaseConnection(sSqlConnection);
            }
        }

        public string GetDatabaseConnection()
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.GetDatabaseConnection();
            }
            // null comes back only when the host is unavailable.
            return null;
        }

        /// <summary>
        ///  gibt true, wenn es für die angegebene Datenbank noch offene Updates gibt
        ///  (Prüfung Versionsstand Datenbank)
        /// </summary>
        /// <returns>true/false</returns>
        public bool CheckAvailableDatabaseUpdates()
        {
            // The && short-circuits, so the host is not contacted when unavailable; false then
            // means either no open updates or no host. The cast requires the proxy's contract to
            // include IDatabaseManagerInterface, otherwise it throws InvalidCastException.
            return IsHostAvailable() && ((IDatabaseManagerInterface)MyHost).CheckAvailableDatabaseUpdates();
        }

        /// <summary>
        /// alle noch ausstehenden Updates der Datenbank durchloopen
        /// </summary>
        /// <returns>true/false</returns>
        public bool ProceedDatabaseUpdates()
        {
            return IsHostAvailable() && ((IDatabaseManagerInterface)MyHost).ProceedDatabaseUpdates();
        }

        /// <summary>
        /// Füllung der Daten aus Import-File
        /// </summary>
        /// <returns>bool</returns>
        public bool StartDataImport(string filename)
        {
            // false covers both an unavailable host and a failed import.
            return IsHostAvailable() && ((IDatabaseManagerInterface)MyHost).StartDataImport(filename);
        }

        public bool HandleDefaultProfilImports(string language)
        {
            return IsHostAvailable() && ((IDatabaseManagerInterface)MyHost).HandleDefaultProfilImports(language);
        }

        #endregion öffentliche Methoden
    }
}
