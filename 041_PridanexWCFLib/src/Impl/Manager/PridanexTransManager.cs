/*
 * Manages SQL Server transactions for derived managers, each on a new connection built from the
 * base class's connection string. A subclass starts a transaction, registers it under an integer
 * key, later looks it up by that key, and ends it with commit or rollback, which also closes its
 * connection. Initialize and the finalizer roll back any registered transactions that are still
 * open. Failures are logged rather than thrown, and surface as null or false returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Manager.ManagerBase;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Impl.Manager
{
    public class PridanexTransManager : DBManagerBase
    {

        // text logger
        private readonly LogWriter _logger = LoggerService.Instance.GetLogger();

        /// <summary>
        /// Last key handed out. Keys start at 1 because the counter is incremented before use, and
        /// Initialize resets it to 0.
        /// </summary>
        private int _dictionaryIndex;
        /// <summary>
        /// Maps keys to transactions. Committing or rolling back does not remove an entry; entries
        /// leave only through RemoveTransactionFromDictionary or the Clear in Initialize.
        /// </summary>
        private readonly Dictionary<int, SqlTransaction> _transActionList = new Dictionary<int, SqlTransaction>();
  
         protected PridanexTransManager()
        {
            _dictionaryIndex = 0;
        }

        protected void Initialize(string sConnectionString)
        {
            // Open transactions are rolled back before the dictionary is cleared, so none is left
            // holding a connection with no key to reach it.
            CloseOpenTransactions();
            _transActionList.Clear();
            _dictionaryIndex = 0;

            base.Initialize(sConnectionString);
        }

        /// <summary>
        /// Finalizer rolls back any registered transaction whose connection is still open.
        /// </summary>
        ~PridanexTransManager()
        {
            CloseOpenTransactions();
        }

        private void CloseOpenTransactions()
        {
            if (_transActionList != null && _transActionList.Count > 0)
            {
                // The loop walks this snapshot of the values rather than the dictionary itself.
                var transList = new List<SqlTransaction>(_transActionList.Values);

                foreach(var sqlTrans in transList)
                {
                    // After Commit or Rollback, SqlTransaction.Connection is null, so transactions
                    // that have already finished are skipped here.
                    if ((sqlTrans != null) && (sqlTrans.Connection != null) && (sqlTrans.Connection.State == ConnectionState.Open))
                    {
                        RollbackAndCloseTransaction(sqlTrans);
                    }
                }
            }
        }

        /// <summary>
        /// Each call returns a new key: after two registrations the next call returns 3.
        /// Registering the same transaction twice gives it two keys.
        /// </summary>
        protected int AddTransactionToDictionary(SqlTransaction sqlTrans)
        {
            _dictionaryIndex++;
            _transActionList.Add(_dictionaryIndex, sqlTrans);
            return _dictionaryIndex;
        }

        /// <summary>
        /// For an unknown key this logs an error and returns null, so callers must check the
        /// result.
        /// </summary>
        protected SqlTransaction GetTransactionFromDictionary(int nIndex)
        {
            if (_transActionList.ContainsKey(nIndex))
            {
                SqlTransaction sqlTrans = _transActionList[nIndex];
                return sqlTrans;
            }

            _logger.WriteMessage("Error", "No valid transaction: PridanexTransManager.GetTransactionFromDictionary");
            return null;
        }

        /// <summary>
        /// Dictionary.Remove on a missing key just returns false, so an unknown key does not reach
        /// the catch.
        /// </summary>
        protected void RemoveTransactionFromDictionary(int nIndex)
        {
            try
            {
                _transActionList.Remove(nIndex);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns an open transaction at the connection's default isolation level, or null on
        /// failure. The transaction is not registered, and the caller must end it with
        /// CommitAndCloseTransaction or RollbackAndCloseTransaction.
        /// </summary>
        protected SqlTransaction StartNewTransaction()
        {
            SqlTransaction sqlTrans = null;

            try
            {
                var sqlConnection = new SqlConnection(GetConnectionString());
                sqlConnection.Open();
                sqlTrans = sqlConnection.BeginTransaction();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                RollbackAndCloseTransaction(sqlTrans);
                return null;
            }

            return sqlTrans;
        }

        /// <summary>
        /// Same as StartNewTransaction but uses RepeatableRead, so rows it reads stay locked
        /// against updates until it ends; this method is public.
        /// </summary>
        public SqlTransaction StartReadOnlyTransaction()
        {
            SqlTransaction sqlTrans = null;

            try
            {
                var sqlConnection = new SqlConnection(GetConnectionString());
                sqlConnection.Open();
                sqlTrans = sqlConnection.BeginTransaction(IsolationLevel.RepeatableRead);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                RollbackAndCloseTransaction(sqlTrans);
                return null;
            }

            return sqlTrans;
        }

        /// <summary>
        /// A null transaction counts as success. The connection is captured before Commit because
        /// the transaction's Connection becomes null afterwards. If Commit throws, Close is skipped
        /// and false is returned.
        /// </summary>
        protected bool CommitAndCloseTransaction(SqlTransaction sqlTrans)
        {
            if (sqlTrans == null)
            {
                return true;
            }

            try
            {
                var sqlConnection = sqlTrans.Connection;
                sqlTrans.Commit();
                sqlConnection.Close();
            }
            catch (Exception ex)
            { 
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors CommitAndCloseTransaction with Rollback; the connection is captured first for
        /// the same reason.
        /// </summary>
        protected bool RollbackAndCloseTransaction(SqlTransaction sqlTrans)
        {
            if (sqlTrans == null)
            {
                return true;
            }

            try
            {
                var sqlConnection = sqlTrans.Connection;
                sqlTrans.Rollback();
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }
    }
}
