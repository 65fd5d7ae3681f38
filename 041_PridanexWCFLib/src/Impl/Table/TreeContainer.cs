/*
 * Stores container names under numeric keys in one table, with C000 as the bigint key and C001 as
 * the name. Every data method runs inside the caller's SqlTransaction, so the caller owns the
 * connection, the commit and the rollback. A new key is the value the shared SQL helper writes
 * plus one. Failures in the data methods are logged through LoggerService and turned into sentinel
 * results (null, 0 or false) instead of exceptions.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class TreeContainer : PridanexTableBase
    {
    #region Members

        private const string _tableName = "T_PRO_TreeContainer";
       
        LogWriter _logger = LoggerService.Instance.GetLogger();
        SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

    #endregion


    #region	Constructors and Initialization
        public TreeContainer()
            : base("T_PRO_TreeContainer")
        {

        }

    #endregion

    #region Public Methods
        
        
        /// <summary>
        /// Returns SQl Statement to create Table
        /// </summary>
        /// <returns></returns>
        public string GetCreationString()
        {
            // Only builds the DDL text; running it is up to the caller. C001 is NOT NULL, and the
            // insert and rename methods send an empty string in place of a null name, so they
            // never write NULL there.
            string sSqlString = "CREATE TABLE " + TableName + " (";
            sSqlString += "C000 bigint PRIMARY KEY,";
            sSqlString += "C001 varchar(255) NOT NULL";
            sSqlString += ")";

            return sSqlString;
        }

        public string GetContainerNameFromId(SqlTransaction sqlTrans, uint id)
        {
            // Stays empty when no row has the key. An unknown id therefore gives an empty string,
            // while a failed query gives null, and callers can tell the two apart.
            string sName = string.Empty;

            try
            {
                string sSql = "SELECT C001 From " + TableName + " Where C000 = @container_id";
                SqlCommand request = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                request.Parameters.AddWithValue("@container_id", Convert.ToString(id));

                using (SqlDataReader sqlReader = request.ExecuteReader())
                {
                    // Only the first row is read; C000 is the primary key, so at most one row can
                    // match.
                    if (sqlReader.Read())
                    {
                        sName = Convert.ToString(sqlReader["C001"]);
                    }
                    if (sqlReader != null && !sqlReader.IsClosed) sqlReader.Close();
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

            return sName;
        }

        /// <summary>
        /// Returns the new key, or 0 if any step throws, so 0 means no row was written.
        /// </summary>
        public uint InsertNewContainerName(SqlTransaction sqlTrans, string name)
        {
            uint uiId = 0;

            try
            {
                _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref uiId);
                // The new key is one above the value the helper writes into uiId; for example, 41
                // from the helper gives key 42. The helper call and the insert run in the same
                // transaction.
                uiId += 1;

                string sSql = "Insert Into " + TableName;
                sSql += " (C000, C001) Values (";
                sSql += Convert.ToString(uiId) + ", @name)";

                var request = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                request.Parameters.AddWithValue("@name", name ?? string.Empty);
                request.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }

            return uiId;
        }

        /// <summary>
        /// Returns true even when no row has nId, because the row count from ExecuteNonQuery is not
        /// checked. False only means the statement threw.
        /// </summary>
        public bool RenameContainer(SqlTransaction sqlTrans, uint nId, string newName)
        {
            string sSql = "Update " + TableName + " Set C001 = @name Where C000 = " + Convert.ToString(nId);

            try
            {
                var request = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                request.Parameters.AddWithValue("@name", newName ?? string.Empty);
                request.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }

        public bool DeleteContainerByIds(SqlTransaction sqlTrans, string ids)
        {
            // ids is placed verbatim between the parentheses, so it must already be a
            // comma-separated list of key values such as "3,7,12". As in RenameContainer, a list
            // that matches no rows still returns true.
            string sSql = "DELETE From " + TableName + " Where C000 in (" + ids + ")";
            try
            {
                _helper.ExecuteDatabaseStatement(sqlTrans, sSql);
            }
            catch (Exception ex)
            {
                _logger.WriteMessage("Error", "Exception: Table " + TableName);
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }


    #endregion
    }
}
