/*
 * Keeps open SqlTransactions in a dictionary under integer ids, so that separate calls can refer
 * to a transaction by number. Each new transaction gets its own SqlConnection built from the
 * inherited connection string, and committing or rolling back also closes that connection. Ids
 * come from a counter that is incremented before each add, so the first id after construction or
 * Initialize is 1, and ids are not reused until Initialize resets the counter. Starting a
 * transaction does not register it; the caller does that. Initialize and the finalizer roll back
 * every registered transaction whose connection is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Pridanex.WCF.Lib.Services;



namespace Pridanex.WCF.Lib.Ado.Layer
{
  /// <summary>
  /// Dictionary der Transointerface für Pseudo Sitzungsbetrieb
  /// </summary>
  public class PridanexTransManager : DBManagerBase
  {
    private readonly Dictionary<int, SqlTransaction> _transActionList = new Dictionary<int, SqlTransaction>();
    private int _dictionaryIndex;

    /// <summary>
    /// Konstruktor
    /// </summary>
    protected PridanexTransManager()
    {
      _dictionaryIndex = 0;
    }

    /// <summary>
    /// Initialisieren
    /// </summary>
    protected  new void Initialize(string sConnectionString)
    {
      // Order matters: open transactions are rolled back and their connections closed while the
      // dictionary still holds them, and only after that are the entries dropped and ids restarted
      // at 1.
      CloseOpenTransactions();
      _transActionList.Clear();
      _dictionaryIndex = 0;
      base.Initialize(sConnectionString);
    }
   /// <summary>
    /// Destruktor
    /// </summary>
    ~PridanexTransManager()
    {
      CloseOpenTransactions();
    }

    /// <summary>
    /// Falls Dictionary nicht leer : Transaktionen rollback and close
    /// </summary>
    private void CloseOpenTransactions()
    {
      //Dictionaly leer wenn keine Transaktionen offen bestehen
      if (_transActionList != null && _transActionList.Count > 0)
      {
        // Iterates over a copy of the values. Entries are left in place here; only Initialize
        // clears them afterwards.
        List<SqlTransaction> transList = new List<SqlTransaction>(_transActionList.Values);

        foreach (SqlTransaction trans in transList)
        {
          // Null entries, left by a failed start, and transactions whose connection is no longer
          // open are skipped.
          if (trans != null && trans.Connection != null && trans.Connection.State == ConnectionState.Open)
            RollbackAndCloseTransaction(trans);
        }
      }
    }


    /// <summary>
    /// Transaktion im Dictionary hinzufügen
    /// </summary>
    /// <param name="sqlTrans"> Transaktionsobjekt</param>
    protected int AddTransactionToDictionary(SqlTransaction sqlTrans)
    {
      // Pre-increment: with the counter at 0, the first transaction gets id 1 and the next gets 2.
      // A null transaction is stored like any other.
      _dictionaryIndex++;
      _transActionList.Add(_dictionaryIndex, sqlTrans);
      return _dictionaryIndex;
    }

    /// <summary>
    /// Transkation aus dem Dictionar holen
    /// </summary>
    protected SqlTransaction GetTransactionFromDictionary(int nIndex)
    {
      if (_transActionList.ContainsKey(nIndex))
      {
        return _transActionList[nIndex];
      }
      return null;
    }

    /// <summary>
    ///  Transkation aus dem Dictionar entfernen
    /// </summary>
    protected void RemoveTransactionFromDictionary(int nIndex)
    {
      try
      {
        // Dictionary.Remove returns false for an unknown id instead of throwing, so removing the
        // same id a second time does nothing.
        _transActionList.Remove(nIndex);

      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
      }
    }

    /// <summary>
    /// Transaktion Start
    /// </summary>
    protected SqlTransaction StartNewTransaction()
    {
      SqlTransaction sqlTrans = null;

      try
      {
        SqlConnection sqlConnection = new SqlConnection(GetConnectionString());
        sqlConnection.Open();
        sqlTrans = sqlConnection.BeginTransaction();
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        // sqlTrans is still null when Open or BeginTransaction throws, so this call returns at
        // once, and null is returned to the caller.
        RollbackAndCloseTransaction(sqlTrans);
        return null;
      }
      return sqlTrans;
    }

    /// <summary>
    /// Readonly Transaktion Start
    /// </summary>
    public SqlTransaction StartReadOnlyTransaction()
    {
      SqlTransaction sqlTrans = null;

      try
      {
        SqlConnection sqlConnection = new SqlConnection(GetConnectionString());
        sqlConnection.Open();
        // RepeatableRead keeps shared locks on the rows read until the transaction ends, so
        // reading them again gives the same values. The isolation level does not block writes, and
        // this transaction is not registered in the dictionary.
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
    /// Bestätigen und Schliessen der Transaktion
    /// </summary>
    /// <returns>bool</returns>
    protected bool CommitAndCloseTransaction(SqlTransaction sqlTrans)
    {
      if (sqlTrans == null) return true;

      try
      {
        // The connection is captured first because SqlTransaction.Connection becomes null once the
        // transaction has been committed.
        SqlConnection sqlConn = sqlTrans.Connection;
        sqlTrans.Commit();
        sqlConn.Close();
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        // If Commit throws, the connection stays open and false is returned, so TransactionBase
        // keeps the id registered.
        return false;
      }
      return true;
    }

    /// <summary>
    /// Transaktion Rollback und Schliessen
    /// </summary>
    /// <returns>bool</returns>
    protected bool RollbackAndCloseTransaction(SqlTransaction sqlTrans)
    {
      if (sqlTrans == null)
        return true;

      try
      {
        // The connection is captured before Rollback for the same reason as in
        // CommitAndCloseTransaction.
        SqlConnection sqlConn = sqlTrans.Connection;
        sqlTrans.Rollback();
        sqlConn.Close();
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
