namespace Pridanex.Database.Client.Base
{
    using Pridanex.Database.Client.ComInterface;
    using Pridanex.WCF.Lib.Interfaces;

    /// <summary>
    /// Basisklasse des Datenbank-Transaktionsmanager
    /// </summary>
    public class DBClientTransactionBase : DBClientBase, IDbClientTransactionInterface
    {
        #region öffentliche Methoden

        /// <summary>
        /// erstellt im SQL-Host eine neue Transaktion
        /// </summary>
        /// <returns>int: TransactionId</returns>
        public int GetNewTransactionId()
        {
            if (IsHostAvailable() == true)
            {
                return ((ITransactionManagerInterface)MyHost).GetNewTransactionId();
            }
            // 0 comes back when the host is unavailable, so no transaction exists for it. The
            // document methods take the returned id as nTransActionId.
            return 0;
        }

        /// <summary>
        /// Transaktion mit einer bestimmten Id committen
        /// </summary>
        /// <param name="nTransActionId">TransaktionsId</param>
        /// <returns>bool</returns>
        public bool CommitAndCloseTransactionId(int nTransActionId)
        {
            // false means the host was unavailable or did not commit the transaction.
            return IsHostAvailable() && ((ITransactionManagerInterface)MyHost).CommitAndCloseTransactionId(nTransActionId);
        }

        /// <summary>
        /// Transaktion mit einer bestimmten Id rollbacken
        /// </summary>
        /// <param name="nTransActionId">TransaktionsId</param>
        /// <returns>bool</returns>
        public bool RollbackAndCloseTransactionId(int nTransActionId)
        {
            // false means the host was unavailable or did not roll the transaction back.
            return IsHostAvailable() && ((ITransactionManagerInterface)MyHost).RollbackAndCloseTransactionId(nTransActionId);
        }

        /// <summary>
        /// übergibt eine Fehlermeldung an den Host zur Protokollierung
        /// </summary>
        public void MakeErrorLogEntry(string sEntry)
        {
            // The entry is dropped without notice when the host is not available.
            if (IsHostAvailable() == true)
            {
                ((ITransactionManagerInterface)MyHost).MakeErrorLogEntry(sEntry);
            }
        }

        #endregion öffentliche Methoden
    }
}
