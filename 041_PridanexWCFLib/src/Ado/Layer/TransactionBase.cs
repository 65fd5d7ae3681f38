/*
 * Offers the transaction dictionary to callers through integer ids, as
 * ITransactionManagerInterface. Commit and rollback by id look the transaction up, finish it, and
 * drop the entry only when finishing succeeded, so a failed commit leaves the id registered. An
 * unknown id returns false.
 */
using System.Data.SqlClient;
using Pridanex.WCF.Lib.Interfaces;
using Pridanex.WCF.Lib.Services;


namespace Pridanex.WCF.Lib.Ado.Layer
{
  public class TransactionBase : PridanexTransManager, ITransactionManagerInterface
  {
    protected new void Initialize(string sConnectionString)
    {
     base.Initialize(sConnectionString);
    }
    /// <summary>
    /// Beginnt eine neue Transkation
    /// </summary>
    public int GetNewTransactionId()
    {
      // If no transaction could be started, null is stored under the new id, and a later commit or
      // rollback with that id returns false.
      return AddTransactionToDictionary(StartNewTransaction());
    }

    /// <summary>
    /// Transaktion Bestätigen und Schliesssen
    /// </summary>
    public bool CommitAndCloseTransactionId(int nTransActionId)
    {
      SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);

      if (sqlTrans == null)
        return false;

      if (CommitAndCloseTransaction(sqlTrans))
      {
        RemoveTransactionFromDictionary(nTransActionId);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Transkation Rollback and Schliessen
    /// </summary>
    public bool RollbackAndCloseTransactionId(int nTransActionId)
    {
      SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);

      if (sqlTrans == null)
        return false;

      if (RollbackAndCloseTransaction(sqlTrans))
      {
        RemoveTransactionFromDictionary(nTransActionId);
        return true;
      }
      return false;
    }
    /// <summary>
    /// Log Entry wird geschrieben
    /// </summary>
    public void MakeErrorLogEntry(string sEntry)
    {
      LoggerService.Instance.GetLogger().WriteMessage("Error", sEntry);
    }
  }
}
