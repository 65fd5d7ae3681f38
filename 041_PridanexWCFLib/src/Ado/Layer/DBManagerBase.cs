/*
 * Runs SQL Server administration and schema statements for the data layer. Server-level methods
 * (sa login, database owner, creating, finding, attaching and detaching databases) each open their
 * own SqlConnection from the connection string passed in, run one statement and close the
 * connection in finally. Schema-level methods (tables, indexes, column rename, plain statements,
 * column maximum) run on the connection of a SqlTransaction that the caller owns, and never commit
 * or roll back, leaving that to the caller. Errors raised while connecting or executing are logged
 * through LoggerService and returned as false or 0 instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Pridanex.WCF.Lib.Services;


namespace Pridanex.WCF.Lib.Ado.Layer
{
  /// <summary>
  /// Basis Methoden der Datenbank Manager Klassen und der Datenschicht
  /// </summary>
  public class DBManagerBase
  {
    /// <summary>
    /// Empty until Initialize sets it, and read back through GetConnectionString. The server-level
    /// methods here ignore it and use the connection string they are given.
    /// </summary>
    protected string SqlConnectionString = string.Empty;

    protected DBManagerBase() { }

    protected void Initialize(string sConnectionString)
    {
      SqlConnectionString = sConnectionString;
    }

    protected string GetConnectionString()
    {
      return SqlConnectionString;
    }

    private static string QuoteIdentifier(string sName)
    {
      // Wraps a name in square brackets and doubles any closing bracket inside it, so the server
      // reads it as one identifier: "my]db" becomes "[my]]db]", and null becomes "[]".
      return "[" + (sName ?? string.Empty).Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Enables the sa login with ALTER LOGIN on a connection built from sConnectionString. Returns
    /// true once the statement has run, and false, after logging, if opening or executing throws.
    /// </summary>
    public bool ChangeToPasswordLogin(string sConnectionString)
    {
      SqlConnection sqlConnection = null;
      string sSqlText = "ALTER LOGIN sa ENABLE";

      try
      {
        sqlConnection = new SqlConnection(sConnectionString);
        sqlConnection.Open();
        SqlCommand sqlComm = new SqlCommand(sSqlText, sqlConnection);
        sqlComm.ExecuteNonQuery();

      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
      finally
      {
        // Only a connection that reached the Open state is closed; if Open itself threw, the
        // object exists but was never opened.
        if (sqlConnection != null)
          if (sqlConnection.State == ConnectionState.Open)
            sqlConnection.Close();
      }
      return true;
    }

    /// <summary>
    /// Gives the sa login the password sPassword. ALTER LOGIN takes no parameter for it, so it goes
    /// in as an N'' literal with its single quotes doubled. Without a password nothing is changed
    /// and false is returned.
    /// </summary>
    public bool DefinePasswordLogin(string sConnectionString, string sPassword)
    {
      if (string.IsNullOrEmpty(sPassword))
        return false;
      SqlConnection sqlConnection = null;
      string sSqlText = "ALTER LOGIN sa WITH PASSWORD=N'" + sPassword.Replace("'", "''") + "'";

      try
      {
        sqlConnection = new SqlConnection(sConnectionString);
        sqlConnection.Open();
        SqlCommand sqlComm = new SqlCommand(sSqlText, sqlConnection);
        sqlComm.ExecuteNonQuery();

      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
      finally
      {
        if (sqlConnection != null)
          if (sqlConnection.State == ConnectionState.Open)
            sqlConnection.Close();
      }
      return true;
    }

    /// <summary>
    /// Makes sa the owner of database sDatabaseName. The name is part of the DDL text rather than a
    /// parameter, so QuoteIdentifier brackets it. The true/false result works as in the other
    /// server-level methods.
    /// </summary>
    public bool DbAuthorization(string sConnectionString, string sDatabaseName)
    {
      SqlConnection sqlConnection = null;
      string sSqlText = "ALTER AUTHORIZATION ON DATABASE::" + QuoteIdentifier(sDatabaseName) + " TO [sa]";

      try
      {
        sqlConnection = new SqlConnection(sConnectionString);
        sqlConnection.Open();
        SqlCommand sqlComm = new SqlCommand(sSqlText, sqlConnection);
        sqlComm.ExecuteNonQuery();

      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
      finally
      {
        if (sqlConnection != null)
          if (sqlConnection.State == ConnectionState.Open)
            sqlConnection.Close();
      }
      return true;
    }

    /// <summary>
    /// Creates database sDatabaseName with its data and log files in sDatabaseFolder. FileInfo.Name
    /// keeps only the file-name part of sDatabaseName plus ".mdf" or ".ldf", and that part is
    /// joined to the folder.
    /// </summary>
    public bool CreateNewSqlDatabase(string sConnectionString, string sDatabaseFolder, string sDatabaseName)
    {
      SqlConnection  sqlConnection = null;
      FileInfo fileMainDatabase = new FileInfo(sDatabaseName + ".mdf");
      FileInfo fileMainLog = new FileInfo(sDatabaseName + ".ldf");
      string sMainDatabaseFilePath = Path.Combine(sDatabaseFolder, fileMainDatabase.Name);
      string sMainLogFilePath = Path.Combine(sDatabaseFolder, fileMainLog.Name);

      // Example: name "Shop" and folder D:\Db give data file D:\Db\Shop.mdf named [Shop_Data], 5
      // MB growing by 10% up to 100 MB, and log D:\Db\Shop.ldf named [Shop_Log], 2 MB growing by
      // 10% up to 10 MB. The paths are string literals, so single quotes in them are doubled.
      string sDbCreateScript = "CREATE DATABASE " + QuoteIdentifier(sDatabaseName) + " ON PRIMARY ";
      sDbCreateScript = sDbCreateScript + "(NAME = " + QuoteIdentifier(sDatabaseName + "_Data") + ", ";
      sDbCreateScript = sDbCreateScript + "FILENAME = '" + sMainDatabaseFilePath.Replace("'", "''") + "', ";
      sDbCreateScript = sDbCreateScript + "SIZE = 5MB, ";
      sDbCreateScript = sDbCreateScript + "MAXSIZE = 100MB, ";
      sDbCreateScript = sDbCreateScript + "FILEGROWTH = 10%) ";
      sDbCreateScript = sDbCreateScript + "LOG ON (NAME = " + QuoteIdentifier(sDatabaseName + "_Log") + ", ";
      sDbCreateScript = sDbCreateScript + "FILENAME = '" + sMainLogFilePath.Replace("'", "''") + "', ";
      sDbCreateScript = sDbCreateScript + "SIZE = 2MB, ";
      sDbCreateScript = sDbCreateScript + "MAXSIZE = 10MB, ";
      sDbCreateScript = sDbCreateScript + "FILEGROWTH = 10%)";

      try
      {
        sqlConnection = new SqlConnection(sConnectionString);
        sqlConnection.Open();
        SqlCommand sqlComm = new SqlCommand(sDbCreateScript, sqlConnection);
        sqlComm.ExecuteNonQuery();

      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
      finally
      {
        if (sqlConnection != null)
          if (sqlConnection.State == ConnectionState.Open)
            sqlConnection.Close();
      }
      return true;
    }

    /// <summary>
    /// Counts rows in sys.databases that have the given name, which is passed as a parameter.
    /// Returns false both when no such database exists and when connecting or querying fails, so
    /// false alone does not tell the two apart.
    /// </summary>
    public bool CheckDatabaseExistance(string sConnectionString, string sDatabaseName)
    {
      SqlConnection sqlConnection = null;
      uint nICount;
      string sSqlText = "SELECT Count(*) FROM sys.databases WHERE [name]=@name";

      try
      {
        sqlConnection = new SqlConnection(sConnectionString);
        sqlConnection.Open();
        SqlCommand sqlComm = new SqlCommand(sSqlText, sqlConnection);
        sqlComm.Parameters.AddWithValue("@name", sDatabaseName ?? string.Empty);
        object objRetval = sqlComm.ExecuteScalar();
        nICount = (objRetval != DBNull.Value)  ? Convert.ToUInt32(objRetval) : 0;
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
      finally
      {
        if (sqlConnection != null)
          if (sqlConnection.State == ConnectionState.Open)
            sqlConnection.Close();
      }
      return nICount != 0;
    }

    /// <summary>
    /// Attaches sDatabaseFile, a data file path as the server sees it, as database sDatabaseName
    /// through sp_attach_single_file_db. That procedure takes the data file alone, without a log
    /// file.
    /// </summary>
    public bool AttachSqlDatabase(string sConnectionString, string sDatabaseFile, string sDatabaseName)
    {
      SqlConnection sqlConnection = null;
      string sAttachScript = "exec sys.sp_attach_single_file_db @dbname, @physname";

      try
      {
        sqlConnection = new SqlConnection(sConnectionString);
        sqlConnection.Open();
        SqlCommand sqlComm = new SqlCommand(sAttachScript, sqlConnection);
        sqlComm.Parameters.AddWithValue("@dbname", sDatabaseName ?? string.Empty);
        sqlComm.Parameters.AddWithValue("@physname", sDatabaseFile ?? string.Empty);
        sqlComm.ExecuteNonQuery();

      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
      finally
      {
        if (sqlConnection != null)
          if (sqlConnection.State == ConnectionState.Open)
            sqlConnection.Close();
      }
      return true;
    }

    /// <summary>
    /// Detaches database sDatabaseName through sp_detach_db. The name is passed as a parameter, and
    /// null becomes an empty string.
    /// </summary>
    public bool DetachSqlDatabase(string sConnectionString, string sDatabaseName)
    {
      SqlConnection sqlConnection = null;

      string sDetachScript = "exec sys.sp_detach_db @dbname";

      try
      {
        sqlConnection = new SqlConnection(sConnectionString);
        sqlConnection.Open();
        SqlCommand sqlComm = new SqlCommand(sDetachScript, sqlConnection);
        sqlComm.Parameters.AddWithValue("@dbname", sDatabaseName ?? string.Empty);
        sqlComm.ExecuteNonQuery();

      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
      finally
      {
        if (sqlConnection != null)
          if (sqlConnection.State == ConnectionState.Open)
            sqlConnection.Close();
      }
      return true;
    }

    /// <summary>
    /// Runs the CREATE statement sSqlCommand inside the caller's transaction unless sTabelName can
    /// already be queried; in that case it returns true without running anything. The statement is
    /// not checked against sTabelName, so both must name the same table.
    /// </summary>
    public bool CreateDestTable(SqlTransaction sqlTrans, string sSqlCommand, string sTabelName)
    {
      // A missing table makes DoesTableExist catch and log an exception before it returns false,
      // so every table that is actually created leaves a logged exception behind.
      if (DoesTableExist(sqlTrans, sTabelName) == true)
        return true;

      try
      {
        SqlCommand sqlComm = new SqlCommand(sSqlCommand, sqlTrans.Connection, sqlTrans);
        sqlComm.ExecuteNonQuery();
      }
      catch (Exception exc)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Probes for a table by running SELECT COUNT(*) on it in the caller's transaction. It returns
    /// true if the query runs and false on any exception, so a permission error also reads as a
    /// missing table.
    /// </summary>
    public bool DoesTableExist(SqlTransaction sqlTrans, string sTabelName)
    {
      // sTabelName is inserted as written, so it may carry a schema or brackets, e.g. dbo.[Order
      // Items].
      string sSqlText = "SELECT COUNT(*) FROM " + sTabelName;
      bool bReturn;

      try
      {
        SqlCommand sqlComm = new SqlCommand(sSqlText, sqlTrans.Connection, sqlTrans);
        sqlComm.ExecuteScalar();
        bReturn = true;
      }
      catch (Exception exc)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
        bReturn = false; 
      }
      return bReturn;
    }

    /// <summary>
    /// Runs sIndexSqlStatement in the caller's transaction unless an index named sIndexName already
    /// exists. Returns true when the index exists or the statement ran, and false when the
    /// statement failed.
    /// </summary>
    public bool CreateTableIndexByStatement(SqlTransaction sqlTrans, string sIndexSqlStatement, string sIndexName)
    {
      if (DoesIndexExist(sqlTrans, sIndexName) == true)
        return true;

      try
      {
        return ExecuteDatabaseStatement(sqlTrans, sIndexSqlStatement);
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
    }

    public bool DoesIndexExist(SqlTransaction sqlTrans, string sIndexName)
    {
      // sysindexes is searched by name only, across all tables, so an index of that name on any
      // table counts as existing.
      string sSqlText = "SELECT name FROM sysindexes WHERE name = @name";
      bool bReturn = false;
      try
      {
        SqlCommand sqlComm = new SqlCommand(sSqlText, sqlTrans.Connection, sqlTrans);
        sqlComm.Parameters.AddWithValue("@name", sIndexName ?? string.Empty);
        object objRetval = sqlComm.ExecuteScalar();

        // With no matching row, ExecuteScalar returns null, not DBNull, so this branch is still
        // entered; Convert.ToString(null) then gives an empty string and the result stays false.
        if (objRetval != DBNull.Value)
        {
          string   sRetval = Convert.ToString(sqlComm.ExecuteScalar());
          if (string.IsNullOrEmpty(sRetval) ==  false )
            bReturn = true;
        }
      }
      catch (Exception exc)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
        bReturn = false; 
      }
      return bReturn;
    }

    public bool RenameColumn(SqlTransaction sqlTrans, string table, string oldname, string newname)
    {
      string sSqlText = "exec sys.sp_rename @objname, @newname, 'COLUMN'";

      try
      {
        SqlCommand sqlComm = new SqlCommand(sSqlText, sqlTrans.Connection, sqlTrans);
        sqlComm.Parameters.AddWithValue("@objname", table + "." + oldname);
        sqlComm.Parameters.AddWithValue("@newname", newname ?? string.Empty);
        sqlComm.ExecuteNonQuery();
      }
      catch (Exception exc)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Runs one statement in the given transaction and reports failure as false. The transaction
    /// stays open either way, and the caller decides whether to commit or roll back.
    /// </summary>
    protected bool ExecuteDatabaseStatement(SqlTransaction sqlTrans, string sSqlStatement)
    {
      try
      {
        SqlCommand sqlComm = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
        sqlComm.ExecuteNonQuery();
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns the largest value of sFieldName in sTableName, both inserted as written, read inside
    /// the caller's transaction. An empty table gives NULL, which becomes 0, and a failed query
    /// also returns 0, so 0 does not show which of these happened.
    /// </summary>
    public int GetStdMaxIncrement(SqlTransaction sqlTrans, string sTableName, string sFieldName)
    {
      string sSqlText = "SELECT Max(" + sFieldName + ") From " + sTableName;
      int nMaxValue;
      try
      {
        SqlCommand sqlComm = new SqlCommand(sSqlText, sqlTrans.Connection, sqlTrans);
        object objRetval = sqlComm.ExecuteScalar();
        // Example: field values 3, 7 and 12 give 12.
        nMaxValue = (objRetval != DBNull.Value) ? Convert.ToInt32(objRetval) : 0;
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
        return 0;
      }
      return nMaxValue;
    }
  }
}
