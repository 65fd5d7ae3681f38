/*
 * Records database schema versions as rows in one table, with C000 as the key, C001 the version
 * number, C002 a description and C003 the time the row was written. SetNewDbVersion appends a row
 * and GetCurrentDbVersion reads the highest version number, both inside the caller's
 * SqlTransaction. No row is updated or deleted here, so the table keeps a history of every version
 * set.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class VersionTable : PridanexTableBase
    {
        #region Members

        private const string _tableName = "T_PRO_Version";
        
        SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

        #endregion
        #region	Constructors and Initialization

        public VersionTable() : base("T_PRO_Version")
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
            string sSqlString = "CREATE TABLE " + TableName + " (";
            sSqlString += "C000 bigint PRIMARY KEY,";
            sSqlString += "C001 int NULL DEFAULT (0),";
            sSqlString += "C002 varchar(255) NULL,";
            sSqlString += "C003 datetime NULL";
            sSqlString += ")";

            return sSqlString;
        }


        /// <summary>
        /// Takes MAX(C001), so the highest version wins even if a lower one was inserted later.
        /// </summary>
        public int GetCurrentDbVersion(SqlTransaction sqlTrans)
        {
            string sSql = "Select Max(C001) From " + TableName;

            var version = 0;
            try
            {
                _helper.GetIntScalar(sqlTrans, sSql, ref version);

                // If the helper leaves version at 0, the database is reported as version 1. A
                // return of 0 therefore only ever means the query threw.
                if (version == 0)
                {
                    version = 1;
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }

            return version;
        }

        /// <summary>
        /// Appends a row whose key is one above the helper's value (3 gives 4), with the
        /// description passed as a parameter and C003 set by GETDATE() to the server time. Returns
        /// false if any step throws.
        /// </summary>
        public bool SetNewDbVersion(SqlTransaction sqlTrans, string sDescription, int nNewVersion)
        {
            try
            {
                uint uiId = 0;

                _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref uiId);
                uiId += 1;

                string sSql = "Insert Into " + TableName;
                sSql += " (C000, C001, C002, C003) Values (";
                sSql += Convert.ToString(uiId) + ",";
                sSql += Convert.ToString(nNewVersion) + ",";
                sSql += "@description,";
                sSql += "GETDATE())";

                var request = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                request.Parameters.AddWithValue("@description", sDescription ?? string.Empty);
                request.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }
        #endregion
    }
}
