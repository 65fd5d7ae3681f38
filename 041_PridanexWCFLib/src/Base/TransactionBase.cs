/*
 * Exposes database transactions to callers as integer ids. Asking for a new id opens a connection
 * and a transaction through the inherited manager and registers it. Commit or rollback by id looks
 * the transaction up, finishes it, and drops the id only if that worked.
 */
using Pridanex.WCF.Lib.Impl.Manager;
using Pridanex.WCF.Lib.Interfaces;
using System.Data.SqlClient;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Base
{
    public class TransactionBase : PridanexTransManager, ITransactionManagerInterface
    {
        // text logger
        private readonly LogWriter _logger = LoggerService.Instance.GetLogger();

        public TransactionBase()
        {
        }

        protected void Initialize(string sConnectionString)
        {
            base.Initialize(sConnectionString);
        }

        /// <summary>
        /// If the transaction cannot be started, a null entry is still stored and an id is
        /// returned. A later commit or rollback by that id returns false.
        /// </summary>
        public int GetNewTransactionId()
        {
            var sqlTrans = StartNewTransaction();
            return AddTransactionToDictionary(sqlTrans);
        }

        public bool CommitAndCloseTransactionId(int nTransActionId)
        {
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans == null)
            {
                return false;
            }

            if (CommitAndCloseTransaction(sqlTrans))
            {
                // If the commit fails, the id stays registered, so the caller can still roll back
                // using the same id.
                RemoveTransactionFromDictionary(nTransActionId);
                return true;
            }

            return false;
        }

        public bool RollbackAndCloseTransactionId(int nTransActionId)
        {
            SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans == null)
            {
                return false;
            }

            if (RollbackAndCloseTransaction(sqlTrans))
            {
                RemoveTransactionFromDictionary(nTransActionId);
                return true;
            }

            return false;
        }

        public void MakeErrorLogEntry(string sEntry)
        {
            _logger.WriteMessage("Error", sEntry);
        }
    }
}
