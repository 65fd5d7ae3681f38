/*
 * Wraps ADO.NET calls to SQL Server through SqlClient and to OLE DB sources: creating, dropping,
 * attaching, detaching, shrinking and checking databases, and, inside a caller's transaction,
 * creating tables and indexes, reading scalars, running statements and loading query results into
 * DataTables. Methods that take a connection string open their own connection and close it in a
 * finally block. Methods that take a transaction run on its connection and leave commit, rollback
 * and closing to the caller. Most failures are written through LogException to the shared
 * LogWriter; each method then returns false, null or 0, or rethrows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Data.OleDb;

namespace GarneVo.Basic
{
    /// <summary>
    /// Keeps no connection or transaction between calls, so each call depends only on its arguments
    /// and the injected log.
    /// </summary>
    public class SQLHelper
    {
        /// <summary>
        /// Receives every Debug and Error message. The constructor does not check it, so a null log
        /// makes the first WriteMessage call throw NullReferenceException.
        /// </summary>
        private readonly LogWriter _log;
        /// <summary>
        /// Appended to the database name to form the data file name, e.g. "Sales" becomes
        /// "Sales.mdf"; the next constant does the same for the log file.
        /// </summary>
        private const string SqlFileExtensionMdf = ".mdf";
        private const string SqlFileExtensionLdf = ".ldf";
        /// <summary>
        /// Prefix for DataSet table names; GetUniqueTempTableName adds a GUID to it so that fills
        /// into one DataSet do not collide.
        /// </summary>
        private const string TempTableName = "T_TMP_Table";

        public SQLHelper(LogWriter log)
        {
            _log = log;
        }

        /// <summary>
        /// Builds one CREATE DATABASE statement with a primary data file and a log file in
        /// sDatabaseFolder and runs it on its own connection. It returns true on success, or false
        /// after logging any exception from opening or executing. Example: folder "D:\Data" and
        /// name "Sales" give files D:\Data\Sales.mdf and D:\Data\Sales.ldf, with logical names
        /// Sales_Data and Sales_Log.
        /// </summary>
        public bool CreateNewSqlDatabase(string sConnectionString, string sDatabaseFolder, string sDatabaseName)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            _log.WriteMessage("Debug", "Create database " + sDatabaseName);
            SqlConnection conn = null;
            // FileInfo is used only for its Name, which keeps just the last path segment, so both
            // files always land directly in sDatabaseFolder.
            FileInfo dataFile = new FileInfo(sDatabaseName + SqlFileExtensionMdf);
            FileInfo logFile = new FileInfo(sDatabaseName + SqlFileExtensionLdf);
            string dataFileName = Path.Combine(sDatabaseFolder, dataFile.Name);
            string logFileName = Path.Combine(sDatabaseFolder, logFile.Name);
            
            string SqlCmd = "CREATE DATABASE " + sDatabaseName + " ON PRIMARY ";
            SqlCmd += "(NAME = " + sDatabaseName + "_Data, ";
            // Doubling single quotes keeps a folder path that contains an apostrophe inside the
            // T-SQL string literal.
            SqlCmd += "FILENAME = '" + dataFileName.Replace("'", "''") + "', ";
            // The data file starts at 5 MB and grows by 10% up to 100 MB; the log starts at 2 MB
            // and grows up to 10 MB.
            SqlCmd += "SIZE = 5MB, ";
            SqlCmd += "MAXSIZE = 100MB, ";
            SqlCmd += "FILEGROWTH = 10%) ";
            SqlCmd += "LOG ON (NAME = " + sDatabaseName + "_Log, ";
            SqlCmd += "FILENAME = '" + logFileName.Replace("'", "''") + "', ";
            SqlCmd += "SIZE = 2MB, ";
            SqlCmd += "MAXSIZE = 10MB, ";
            SqlCmd += "FILEGROWTH = 10%)";
            try
            {
                // The connection is created and opened inside the try, so a bad connection string
                // or an unreachable server also yields false rather than an exception.
                conn = new SqlConnection(sConnectionString);
                conn.Open();
                SqlCommand comm = new SqlCommand(SqlCmd, conn);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            finally
            {
                // Close only when Open succeeded; if the constructor or Open threw, conn is null
                // or not open.
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }
            return true;
        }

        /// <summary>
        /// Runs DROP DATABASE on its own connection, using the same open, log, return-false and
        /// close pattern as CreateNewSqlDatabase.
        /// </summary>
        public bool DropSqlDatabase(string sConnectionString, string sDatabaseName)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            _log.WriteMessage("Debug", "Drop database " + sDatabaseName);
            SqlConnection conn = null;
            string SqlCmd = "DROP DATABASE " + sDatabaseName;
            try
            {
                conn = new SqlConnection(sConnectionString);
                conn.Open();
                SqlCommand comm = new SqlCommand(SqlCmd, conn);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            finally
            {
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }
            return true;
        }

        /// <summary>
        /// Counts the rows in sys.databases whose name equals sDatabaseName. It returns false both
        /// when there is no such database and when the query fails, so callers cannot tell the two
        /// apart.
        /// </summary>
        public bool CheckDatabaseExistance(string sConnectionString, string sDatabaseName)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            _log.WriteMessage("Debug", "CheckDatabaseExistance " + sDatabaseName);
            SqlConnection conn = null;
            string SqlCmd = "SELECT Count(*) FROM sys.databases WHERE [name]=@name";
            uint nNumber;
            try
            {
                conn = new SqlConnection(sConnectionString);
                conn.Open();
                SqlCommand comm = new SqlCommand(SqlCmd, conn);
                // A null name is sent as an empty string, so the parameter always has a value, and
                // the lookup simply finds no match.
                comm.Parameters.AddWithValue("@name", sDatabaseName ?? string.Empty);
                object o = comm.ExecuteScalar();
                // COUNT(*) always yields a number, so in practice this is 0 or 1; the DBNull
                // branch only guards the conversion.
                nNumber = o != DBNull.Value ? Convert.ToUInt32(o) : 0;
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            finally
            {
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }
            // nNumber is always assigned here, because the catch block returns before reaching
            // this line.
            return (nNumber != 0);
        }

        /// <summary>
        /// Runs DBCC SHRINKDATABASE with target percent 0, meaning no free space is to be left, on
        /// the named database. The command is wrapped in exec('...') as a dynamic string, and the
        /// method returns false after logging on failure.
        /// </summary>
        public bool ShrinkSqlDatabase(string sConnectionString, string sDatabase)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            _log.WriteMessage("Debug", "ShrinkSqlDatabase " + sDatabase);
            SqlConnection conn = null;
            // sDatabase is placed inside the single-quoted exec string, so its text becomes part
            // of that literal.
            string SqlCmd = "exec ('DBCC SHRINKDATABASE (" + sDatabase + ", 0)') ";
            try
            {
                conn = new SqlConnection(sConnectionString);
                conn.Open();
                SqlCommand comm = new SqlCommand(SqlCmd, conn);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            finally
            {
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }
            return true;
        }

        /// <summary>
        /// Runs DBCC SHRINKFILE with target size 0 MB. The first argument is a file name or file id
        /// of the database the connection is currently using, so the database in the connection
        /// string decides which files can match.
        /// </summary>
        public bool ShrinkDatabseFile(string sConnectionString, string sDatabase)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            _log.WriteMessage("Debug", "ShrinkDatabseFile " + sDatabase);
            SqlConnection conn = null;
            string SqlCmd = "exec ('DBCC SHRINKFILE (" + sDatabase + ", 0 )') ";
            try
            {
                conn = new SqlConnection(sConnectionString);
                conn.Open();
                SqlCommand comm = new SqlCommand(SqlCmd, conn);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            finally
            {
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }

            return true;
        }

        /// <summary>
        /// Attaches a database from a single data file path through sys.sp_attach_single_file_db;
        /// SQL Server builds a new log file for it. Name and path go in as parameters, and null is
        /// sent as an empty string. Returns false after logging on failure.
        /// </summary>
        public bool AttachSqlDatabase(string sConnectionString, string sDatabaseFile, string sDatabaseName)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            _log.WriteMessage("Debug", "Attach database " + sDatabaseName);
            SqlConnection conn = null;
            string SqlCmd = "exec sys.sp_attach_single_file_db @dbname, @physname";
            try
            {
                conn = new SqlConnection(sConnectionString);
                conn.Open();
                SqlCommand comm = new SqlCommand(SqlCmd, conn);
                comm.Parameters.AddWithValue("@dbname", sDatabaseName ?? string.Empty);
                comm.Parameters.AddWithValue("@physname", sDatabaseFile ?? string.Empty);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            finally
            {
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }
            return true;
        }

        /// <summary>
        /// Detaches the named database through sys.sp_detach_db on its own connection; returns true
        /// on success and false after logging.
        /// </summary>
        public bool DetachSqlDatabase(string sConnectionString, string sDatabaseName)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            _log.WriteMessage("Debug", "Detach database " + sDatabaseName);
            SqlConnection conn = null;
            string SqlCmd = "exec sys.sp_detach_db @dbname";
            try
            {
                conn = new SqlConnection(sConnectionString);
                conn.Open();
                SqlCommand comm = new SqlCommand(SqlCmd, conn);
                comm.Parameters.AddWithValue("@dbname", sDatabaseName ?? string.Empty);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            finally
            {
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }
            return true;
        }
        
        /// <summary>
        /// Renames a column inside the caller's transaction. The object name is passed as
        /// "table.oldname", e.g. table "Orders" and column "Qty" give "Orders.Qty". On failure it
        /// logs and returns false but does not roll back; that is left to the caller.
        /// </summary>
        public bool RenameColumn(SqlTransaction sqlTrans, string table, string oldname, string newname)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            string SqlCmd = "exec sys.sp_rename @objname, @newname, 'COLUMN'";

            try
            {
                SqlCommand comm = new SqlCommand(SqlCmd, sqlTrans.Connection, sqlTrans);
                comm.Parameters.AddWithValue("@objname", string.Format("{0}.{1}", table, oldname));
                comm.Parameters.AddWithValue("@newname", newname ?? string.Empty);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the caller's CREATE statement unless DoesTableExist already finds sTabelName, in
        /// which case it returns true without executing anything. The existence check uses only
        /// sTabelName, so the name and the statement must refer to the same table. A failing
        /// statement returns false without being logged.
        /// </summary>
        public bool CreateDestTable(SqlTransaction sqlTrans, string sSqlCommand, string sTabelName)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            _log.WriteMessage("Debug", "Create table " + sTabelName);
            if (DoesTableExist(sqlTrans, sTabelName))
            {
                return true;
            }

            try
            {
                SqlCommand comm = new SqlCommand(sSqlCommand, sqlTrans.Connection, sqlTrans);
                comm.ExecuteNonQuery();
            }
            catch (Exception )
            {

                return false;
            }
            return true;
        }

        /// <summary>
        /// Probes for the table by running SELECT COUNT(*) on it and treats any exception as "does
        /// not exist". An error for another reason, such as a broken connection or missing
        /// permission, also yields false. For an existing table the full count is still evaluated.
        /// </summary>
        public bool DoesTableExist(SqlTransaction sqlTrans, string sTabelName)
        {
            string sSqlCommand = "SELECT COUNT(*) FROM " + sTabelName;
            bool bExists;
            try
            {
                SqlCommand comm = new SqlCommand(sSqlCommand, sqlTrans.Connection, sqlTrans);
                comm.ExecuteScalar();
                bExists = true;
            }
            catch (Exception )
            {
                bExists = false;
            }
            return bExists;
        }
        /// <summary>
        /// The OLE DB counterpart of the SqlClient overload above. It writes no Enter line, but
        /// unlike that overload it logs the exception before returning false.
        /// </summary>
        public bool CreateDestTable(OleDbTransaction oleTrans, string sSqlCommand, string sTabelName)
        {
            _log.WriteMessage("Debug", "Create table " + sTabelName);
            if (DoesTableExist(oleTrans, sTabelName))
            {
                return true;
            }

            try
            {
                OleDbCommand comm = new OleDbCommand(sSqlCommand, oleTrans.Connection, oleTrans);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// OLE DB version of the probe above; any exception from the SELECT COUNT(*) again reads as
        /// false.
        /// </summary>
        public bool DoesTableExist(OleDbTransaction oleTrans, string sTabelName)
        {
            string sSqlCommand = "SELECT COUNT(*) FROM " + sTabelName;
            bool bExists;
            try
            {
                OleDbCommand comm = new OleDbCommand(sSqlCommand, oleTrans.Connection, oleTrans);
                comm.ExecuteScalar();
                bExists = true;
            }
            catch (Exception )
            {
                bExists = false;
            }
            return bExists;
        }

        /// <summary>
        /// Skips the work and returns true when an index named sIndexName already exists; otherwise
        /// it runs the caller's statement through ExecuteDatabaseStatement. That method logs and
        /// rethrows on failure, and the catch here logs again and returns false, so one failure
        /// produces two error reports.
        /// </summary>
        public bool CreateTableIndexByStatement(SqlTransaction sqlTrans, string sIndexSqlStatement,
                                                     string sIndexName)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            if (DoesIndexExist(sqlTrans, sIndexName))
            {
                _log.WriteMessage("Debug", "Index already exists: " + sIndexName);
                return true;
            }

            _log.WriteMessage("Debug", "Create index: " + sIndexName);
            try
            {
                return (ExecuteDatabaseStatement(sqlTrans, sIndexSqlStatement));
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
        }

        /// <summary>
        /// Builds and runs a CREATE INDEX statement unless the name already exists. Example:
        /// "IX_Orders_Date", "Orders", "OrderDate, CustomerId" gives CREATE INDEX IX_Orders_Date on
        /// Orders (OrderDate, CustomerId). A failure returns false without logging.
        /// </summary>
        public bool CreateTableIndex(SqlTransaction sqlTrans, string sTabelName, string sIndexName, string sFieldArray)
        {
            _log.WriteMessage("Debug", "Create index " + sIndexName + " on " + sTabelName);

            if (DoesIndexExist(sqlTrans, sIndexName))
            {
                return true;
            }

            string sqlCmd = "CREATE INDEX " + sIndexName     + " on " + sTabelName + " (" + sFieldArray + ")";

            try
            {
                SqlCommand comm = new SqlCommand(sqlCmd, sqlTrans.Connection, sqlTrans);
                comm.ExecuteNonQuery();
            }
            catch (Exception )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the name in sysindexes for the current database. The match is on name alone
        /// across all tables, so an index with this name on any table counts as existing. Any
        /// exception also yields false.
        /// </summary>
        public bool DoesIndexExist(SqlTransaction sqlTrans, string sIndexName)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            string sqlCmd = "SELECT name FROM sysindexes WHERE name = @name";
            bool bIndexExist = false;
            try
            {
                SqlCommand comm = new SqlCommand(sqlCmd, sqlTrans.Connection, sqlTrans);
                comm.Parameters.AddWithValue("@name", sIndexName ?? string.Empty);
                object o = comm.ExecuteScalar();
                // ExecuteScalar returns null, not DBNull, when no row matches, so this branch is
                // taken anyway. The query then runs a second time, and Convert.ToString(null)
                // yields "", which leaves the flag false.
                if (o != DBNull.Value)
                {
                    string result = Convert.ToString(comm.ExecuteScalar());
                    if (!string.IsNullOrEmpty(result))
                        bIndexExist = true;
                }
            }
            catch (Exception )
            {
                bIndexExist = false;
            }
            return bIndexExist;
        }

        /// <summary>
        /// Runs the statement and discards the value; it returns true or lets the rethrown
        /// exception reach the caller.
        /// </summary>
        public bool GetIntScalar(SqlTransaction sqlTrans, string sSqlStatement)
        {
            int dummy=0;
            return GetIntScalar(sqlTrans, sSqlStatement, ref dummy);
        }

        /// <summary>
        /// Sets the output to 0 first. When there is no row, ExecuteScalar gives null and
        /// Convert.ToInt32(null) gives 0; a NULL column is skipped and stays 0. Errors are logged
        /// together with the statement text and rethrown, so a return always means true.
        /// </summary>
        public bool GetIntScalar(SqlTransaction sqlTrans, string sSqlStatement, ref int nScalarValue)
        {
            nScalarValue = 0;

            try
            {
                SqlCommand comm = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                object o = comm.ExecuteScalar();
                if (o != DBNull.Value)
                    nScalarValue = Convert.ToInt32(o);
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                _log.WriteMessage("Error", "Statement: " + sSqlStatement);
                // A bare throw rethrows with the original stack trace, so the caller sees the
                // database error itself.
                throw;
            }
            return true;
        }

        /// <summary>
        /// Same flow as GetIntScalar with an unsigned result; a negative value makes
        /// Convert.ToUInt32 throw OverflowException, which is logged and rethrown.
        /// </summary>
        public bool GetUIntScalar(SqlTransaction sqlTrans, string sSqlStatement, ref uint nScalarValue)
        {
            nScalarValue = 0;

            try
            {
                SqlCommand comm = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                object o = comm.ExecuteScalar();
                if (o != DBNull.Value)
                    nScalarValue = Convert.ToUInt32(o);
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                _log.WriteMessage("Error", "Statement: " + sSqlStatement);
                throw;
            }
            return true;
        }

        /// <summary>
        /// sScalar must be non-null on entry, even though it is overwritten at once; callers pass
        /// string.Empty. Both no row and NULL leave "", because Convert.ToString(null) returns the
        /// empty string.
        /// </summary>
        public bool GetStringScalar(SqlTransaction sqlTrans, string sSqlStatement, ref string sScalar)
        {
            if (sScalar == null) throw new ArgumentNullException("sScalar");
            sScalar = string.Empty;

            try
            {
                SqlCommand comm = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                object o = comm.ExecuteScalar();
                if (o != DBNull.Value)
                    sScalar = Convert.ToString(o);
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                _log.WriteMessage("Error", "Statement: " + sSqlStatement);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Runs a non-query inside the transaction; it returns true or logs the statement and
        /// rethrows, which lets callers tell failure apart only by catching.
        /// </summary>
        public bool ExecuteDatabaseStatement(SqlTransaction sqlTrans, string sSqlStatement)
        {
            try
            {
                SqlCommand comm = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                _log.WriteMessage("Error", "Statement: " + sSqlStatement);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Reads MAX(sFieldName) from sTableName inside the transaction. Example: values 3, 7 and
        /// 12 give nMax = 12, while an empty table yields NULL and so 0. Errors are logged and
        /// rethrown, but unlike the sibling methods the statement text is not logged.
        /// </summary>
        public bool GetStdMaxIncrement(SqlTransaction sqlTrans, string sTableName, string sFieldName, ref uint nMax)
        {
            string sqlCmd = "SELECT Max(" + sFieldName + ") From " + sTableName;
            nMax = 0;
            try
            {
                SqlCommand comm = new SqlCommand(sqlCmd, sqlTrans.Connection, sqlTrans);
                object o = comm.ExecuteScalar();
                nMax = (o!=DBNull.Value) ? Convert.ToUInt32(o) : 0;
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Same query as the overload above, but errors are logged and 0 is returned, so a failure
        /// looks the same as an empty table.
        /// </summary>
        public int GetStdMaxIncrement(SqlTransaction sqlTrans, string sTableName, string sFieldName)
        {
            var sqlCmd = "SELECT Max(" + sFieldName + ") From " + sTableName;
            try
            {
                var comm = new SqlCommand(sqlCmd, sqlTrans.Connection, sqlTrans);
                var o = comm.ExecuteScalar();
                return (o != DBNull.Value) ? Convert.ToInt32(o) : 0;
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return 0;
            }
        }

        /// <summary>
        /// OLE DB version of the int overload, with the same 0 for an empty table, a NULL maximum
        /// or an error.
        /// </summary>
        public int GetStdMaxIncrement(OleDbTransaction oleTrans, string sTableName, string sFieldName)
        {
            var sqlCmd = "SELECT Max(" + sFieldName + ") From " + sTableName;
            try
            {
                var comm = new OleDbCommand(sqlCmd, oleTrans.Connection, oleTrans);
                var o = comm.ExecuteScalar();
                return (o != DBNull.Value) ? Convert.ToInt32(o) : 0;
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return 0;
            }
        }

        /// <summary>
        /// Binds the statement to the transaction's connection and fills a fresh DataSet through
        /// the command-based overload.
        /// </summary>
        public DataTable GetStatementResultDataTableFromSql(SqlTransaction sqlTrans, string sSqlStatement)
        {
            DataSet ds = new DataSet();
            var cmd = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
            return GetStatementResultDataTableFromSql(cmd, ds);
        }

        public DataTable GetStatementResultDataTableFromSql(string sConnectionString, string sSqlStatement)
        {
            DataSet ds = new DataSet();
            return GetStatementResultDataTableFromSql(sConnectionString, ds, sSqlStatement);
        }

        /// <summary>
        /// Fills ds from the statement on its own connection and returns the new table, or null
        /// after logging on failure. The table stays in ds under its GUID name, so a DataSet reused
        /// across calls collects one table per call.
        /// </summary>
        public DataTable GetStatementResultDataTableFromSql(string sConnectionString, DataSet ds, string sSqlStatement)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            SqlDataAdapter da = new SqlDataAdapter();
            SqlConnection conn = null;
            DataTable dt;
            string sTableName = GetUniqueTempTableName();
            try
            {
                conn = new SqlConnection(sConnectionString);
                conn.Open();
                SqlCommand comm = new SqlCommand(sSqlStatement, conn);
                da.SelectCommand = comm;
                // Because the connection is already open, Fill leaves it open; the finally block
                // closes it.
                da.Fill(ds, sTableName);
                dt = ds.Tables[sTableName];
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return null;
            }
            finally
            {
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }

            return dt;
        }

        /// <summary>
        /// cmd must already have its Connection set. Fill opens a closed connection and closes it
        /// again, but leaves an already open one open.
        /// </summary>
        public DataTable GetStatementResultDataTableFromSql(SqlCommand cmd)
        {
            DataSet ds = new DataSet();
            return GetStatementResultDataTableFromSql(cmd, ds);
        }

        /// <summary>
        /// Shared by the transaction and command overloads: it fills ds under a unique table name
        /// and returns that table, or null after logging.
        /// </summary>
        public DataTable GetStatementResultDataTableFromSql(SqlCommand cmd, DataSet ds)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            SqlDataAdapter da = new SqlDataAdapter();
            DataTable dt;
            string sTableName = GetUniqueTempTableName();
            try
            {
                da.SelectCommand = cmd;
                da.Fill(ds, sTableName);
                dt = ds.Tables[sTableName];
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return null;
            }
            return dt;
        }
        /// <summary>
        /// OLE DB counterpart of the connection-string overload, using a fresh DataSet.
        /// </summary>
        public DataTable GetStatementResultDataTableFromOleDB(string  sConnectionString, string sSqlStatement)
        {
            DataSet ds = new DataSet();
            return GetStatementResultDataTableFromOleDB(sConnectionString, ds, sSqlStatement);
        }

        /// <summary>
        /// Same open, fill, return-table-or-null and close sequence as the SqlClient version,
        /// through OleDbConnection and OleDbDataAdapter.
        /// </summary>
        public DataTable GetStatementResultDataTableFromOleDB(string  sConnectionString, DataSet ds, string sSqlStatement)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            OleDbDataAdapter da = new OleDbDataAdapter();
            OleDbConnection conn = null;
            DataTable dt;
            string sTableName = GetUniqueTempTableName();
            try
            {
                conn = new OleDbConnection(sConnectionString);
                conn.Open();
                OleDbCommand comm = new OleDbCommand(sSqlStatement, conn);
                da.SelectCommand = comm;
                da.Fill(ds, sTableName);
                dt = ds.Tables[sTableName];
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return null;
            }
            finally
            {
                if(conn!=null && conn.State== ConnectionState.Open)
                    conn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Fills a fresh DataSet from a prepared OLE DB command, whose connection the caller
        /// supplies.
        /// </summary>
        public DataTable GetStatementResultDataTableFromOleDB(OleDbCommand cmd)
        {
            DataSet ds = new DataSet();
            return GetStatementResultDataTableFromOleDB(cmd, ds);
        }

        /// <summary>
        /// OLE DB counterpart of the command-based SqlClient fill; it returns null after logging on
        /// failure.
        /// </summary>
        public DataTable GetStatementResultDataTableFromOleDB(OleDbCommand cmd, DataSet ds)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            OleDbDataAdapter da = new OleDbDataAdapter();
            DataTable dt;
            string sTableName = GetUniqueTempTableName();
            try
            {
                da.SelectCommand = cmd;
                da.Fill(ds, sTableName);
                dt = ds.Tables[sTableName];
            }
            catch (Exception e)
            {
                LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Produces "T_TMP_Table" followed by a 36-character hyphenated GUID, so each call yields a
        /// name not already in a DataSet.
        /// </summary>
        public string GetUniqueTempTableName()
        {
            return TempTableName + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Uses "C000" as the column whose values are collected.
        /// </summary>
        public string GetPrimaryKeyFilterForAllDataSets(DataTable dtExport, string sTableName)
        {
            return GetPrimaryKeyFilterForAllDataSets(dtExport, sTableName, "C000");
        }
        
        /// <summary>
        /// Builds a SELECT that fetches from sTableName the rows whose C000 value appears in column
        /// sFilterField of dtExport.
        /// </summary>
        public string GetPrimaryKeyFilterForAllDataSets(DataTable dtExport, string sTableName, string sFilterField)
        {
            LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

            // Appends each row's value as ToString text, unquoted, followed by a comma; rows with
            // 3, 7 and 12 give "3,7,12,".
            string sWhereClause = dtExport.Rows.Cast<DataRow>().Aggregate("", (current, dr) => current + (dr[sFilterField].ToString() + ","));
            // Removes the trailing comma, giving "3,7,12". An empty dtExport gives "NULL", which
            // matches no row.
            sWhereClause = sWhereClause.Length > 0 ? sWhereClause.Substring(0, sWhereClause.Length - 1) : "NULL";

            // Example: table "Orders" with the values above gives Select * from Orders Where C000
            // IN (3,7,12).
            return "Select * from " + sTableName + " Where C000 IN (" + sWhereClause + ")";
        }

        /// <summary>
        /// Writes three Error lines: the executing assembly name and version, the failing class and
        /// method, and the exception message with its stack trace. Inner exceptions are not
        /// written.
        /// </summary>
        private void LogException(Type classtype, string methodname, Exception e)
        {
            _log.WriteMessage("Error", string.Format("Assembly={0} version={1}", Assembly.GetExecutingAssembly().GetName(), Assembly.GetExecutingAssembly().GetName().Version));
            _log.WriteMessage("Error", classtype != null ? string.Format("Exception in {0}.{1}", classtype, methodname) : string.Format("Exception in {0}", methodname));
            _log.WriteMessage("Error", string.Format("Report: {0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace));
        }

        /// <summary>
        /// Writes a Debug line such as "Enter GarneVo.Basic.SQLHelper.CreateNewSqlDatabase"; the
        /// Type is formatted by its full name, and a null type leaves just the method name.
        /// </summary>
        public void LogMethodEnter(Type classtype, string methodname)
        {
            _log.WriteMessage("Debug", classtype != null ? string.Format("Enter {0}.{1}", classtype, methodname) : string.Format("Enter {0}", methodname));
        }
    }
}
