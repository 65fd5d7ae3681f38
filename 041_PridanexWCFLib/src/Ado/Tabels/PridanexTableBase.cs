/*
 * Base for table wrappers that keeps a table name, builds a default index on column C000, and runs
 * SQL inside a SqlTransaction that the caller supplies. Subclasses describe extra indexes by
 * overriding GetIndexCount together with the two GetIndex…ByIndex methods, which are numbered from
 * 1. The execution helpers catch exceptions, log them through LoggerService and return a plain
 * value (false, 0, empty string or null) instead of throwing, so callers must check results.
 * Primary ids are read from column C000 and new ones are taken as its maximum plus one.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class PridanexTableBase
    {
        /// <summary>
        /// Put straight into every statement text without quoting, so it must be a plain table
        /// name.
        /// </summary>
        protected readonly string TableName = string.Empty;
        /// <summary>
        /// Stays 1 with the one-argument constructor, matching the single default index below.
        /// </summary>
        private readonly int _indexCount = 1;

        protected PridanexTableBase(string tableName)
        {
            TableName = tableName;
        }

        public PridanexTableBase(string tableName, int indexCount)
        {
            TableName = tableName;
            _indexCount = indexCount;
        }

        public string GetTableName()
        {
            return TableName;
        }

        public virtual int GetIndexCount()
        {
            return _indexCount;
        }

        /// <summary>
        /// For TableName "Archiv" this gives "IDX_ARCHIV_C000".
        /// </summary>
        public string GetDefaultTableIndexName()
        {
            return @"IDX_" + TableName.ToUpper() + "_C000";
        }

        public string GetDeafaultIndexString()
        {
            // For TableName "Archiv" this gives "CREATE INDEX IDX_ARCHIV_C000 on Archiv (C000)".
            return @"CREATE INDEX " + GetDefaultTableIndexName() + " on " + TableName + @" (C000)";
        }

        /// <summary>
        /// Only number 1 is known here; any other number gives an empty string unless a subclass
        /// overrides this.
        /// </summary>
        public virtual string GetIndexNameByIndex(int nIndex)
        {
            var sIdx = string.Empty;

            switch (nIndex)
            {
                case 1:
                    sIdx = GetDefaultTableIndexName();
                    break;
            }

            return sIdx;
        }

        public virtual string GetIndexStringByIndex(int nIndex)
        {
            var sIdx = string.Empty;

            switch (nIndex)
            {
                case 1:
                    sIdx = GetDeafaultIndexString();
                    break;
            }

            return sIdx;
        }

        /// <summary>
        /// Returns true even when no row has that id, because the affected-row count is not
        /// checked; false only when execution fails.
        /// </summary>
        public bool DeleteById(SqlTransaction sqlTrans, uint nId)
        {
            var sql = "DELETE From " + TableName + @" Where C000 = " + Convert.ToString(nId);
            try
            {
                if (!ExecuteDatabaseStatement(sqlTrans, sql))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }

        public string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Loads every row whose GUID is null, gives each a new GUID and writes the changed rows
        /// back. With no such rows it returns true without changing anything.
        /// </summary>
        public bool GenerateMissingGuids(SqlTransaction sqlTrans)
        {
            var sql = string.Format("SELECT * From {0} Where GUID is null", TableName);

            try
            {
                var cmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
                var dap = new SqlDataAdapter(cmd);
                var cb = new SqlCommandBuilder();
                var tableToFill = new DataTable(TableName);

                dap.Fill(tableToFill);

                foreach (DataRow row in tableToFill.Rows)
                {
                    row.BeginEdit();
                    row["GUID"] = GetGuid();
                    row.EndEdit();
                }

                // The builder gets the UPDATE command from the adapter's SELECT, so that query
                // must return the table's key column for Update to work.
                cb.DataAdapter = dap;
                dap.Update(tableToFill);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }

        #region protected functions

        // execute a sql statement
        protected bool ExecuteDatabaseStatement(SqlTransaction sqlTrans, string sSqlStatement)
        {
            try
            {
                // The affected-row count from ExecuteNonQuery is discarded; only an exception
                // makes this return false.
                var cmd = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }

        // returns last row id
        protected uint GetLastPrimaryId(SqlTransaction sqlTrans)
        {
            // MAX on an empty table gives NULL, which GetUIntScalar turns into 0.
            string sqlstr = "Select Max(C000) From " + TableName;
            return GetUIntScalar(sqlTrans, sqlstr);
        }

        // return last row id + 1
        protected uint GetNextPrimaryId(SqlTransaction sqlTrans)
        {
            // With a highest C000 of 41 this returns 42; an empty table or a failed query gives 0
            // and so returns 1.
            return GetLastPrimaryId(sqlTrans) + 1;
        }

        /// <summary>
        /// Gives 0 for DBNull, for no result row (Convert.ToUInt32(null) is 0) and for any
        /// exception, including a negative value that does not fit a uint, so 0 cannot tell these
        /// cases apart.
        /// </summary>
        protected uint GetUIntScalar(SqlTransaction sqlTrans, string sSqlStatement)
        {
            uint nScalar = 0;

            try
            {
                var cmd = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                object oScalar = cmd.ExecuteScalar();
                if(oScalar != System.DBNull.Value)
                {
                    nScalar = Convert.ToUInt32(oScalar);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return 0;
            }

            return nScalar;
        }

        /// <summary>
        /// An empty string stands for DBNull, no row (Convert.ToString(null) is empty) and any
        /// error alike.
        /// </summary>
        protected string GetStringScalar(SqlTransaction sqlTrans, string sSqlStatement)
        {
            var sScalar = string.Empty;

            try
            {
                var cmd = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                object oScalar = cmd.ExecuteScalar();
                if (oScalar != System.DBNull.Value)
                {
                    sScalar = Convert.ToString(oScalar);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return string.Empty;
            }

            return sScalar;
        }

        /// <summary>
        /// Same as GetUIntScalar but keeps negative values; 0 again stands for null, no row or an
        /// error.
        /// </summary>
        protected int GetIntScalar(SqlTransaction sqlTrans, string sSqlStatement)
        {
            int nScalar = 0;

            try
            {
                var cmd = new SqlCommand(sSqlStatement, sqlTrans.Connection, sqlTrans);
                object oScalar = cmd.ExecuteScalar();
                if (oScalar != DBNull.Value)
                {
                    nScalar = Convert.ToInt32(oScalar);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return 0;
            }

            return nScalar;
        }

        /// <summary>
        /// Returns null on error but an empty table when the query matches no rows; the table is
        /// named after TableName.
        /// </summary>
        protected DataTable GetDataTableFromSqlStatement(SqlTransaction sqlTrans, string sql)
        {
            var tableToFill = new DataTable(TableName);

            try
            {
                var cmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
                var sqlAdap = new SqlDataAdapter(cmd);
                sqlAdap.Fill(tableToFill);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }

            return tableToFill;
        }

        #endregion
    }
}
