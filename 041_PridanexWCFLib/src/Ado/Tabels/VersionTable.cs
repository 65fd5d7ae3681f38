/*
 * Records the database schema version as a history of rows in T_PRO_Version, each holding an id, a
 * version number, a description and a timestamp. The current version is the highest number
 * inserted so far. Raising it means adding a row with SetNewDbVersion; existing rows are never
 * updated or deleted here.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class VersionTable : PridanexTableBase
    {
        public VersionTable()
            : base("T_PRO_Version")
        { }

        public string GetCreationString()
        {
            string str = "CREATE TABLE " + TableName + " (";
            str += "C000 bigint PRIMARY KEY,";		// -> id
            str += "C001 int NULL DEFAULT (0),";	// -> Version
            str += "C002 varchar(255) NULL,";	// -> Description
            str += "C003 datetime NULL";        // -> Timestamp
            str += ")";
            return str;
        }

        public int GetCurrentDbVersion(SqlTransaction sqlTrans)
        {
            string sqlstatement = "Select Max(C001) From " + TableName;
            int nVersion;
            try
            {
                // A result of 0 is reported as version 1, so 0 from this method only ever means an
                // exception. For example, rows with versions 1, 2 and 3 give 3.
                nVersion = GetIntScalar(sqlTrans, sqlstatement);
                if (nVersion == 0)
                    nVersion = 1;
            }
            catch(Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
            return nVersion;
        }
        public bool SetNewDbVersion(SqlTransaction sqlTrans, string sDescription, int nNewVersion)
        {
            try
            {
                uint nId = GetNextPrimaryId(sqlTrans);
                // fill the insert string
                string sqlStr = "Insert Into " + TableName;
                sqlStr += " (C000, C001, C002, C003) Values (";
                sqlStr += Convert.ToString(nId) + ",";
                sqlStr += Convert.ToString(nNewVersion) + ",";
                sqlStr += "@description,";
                // The timestamp is the server's GETDATE(). The description goes through a
                // parameter, with null sent as an empty string, and any failure is logged and
                // returns false.
                sqlStr += "GETDATE())";
                SqlCommand sqlCmd = new SqlCommand(sqlStr, sqlTrans.Connection, sqlTrans);
                sqlCmd.Parameters.AddWithValue("@description", sDescription ?? string.Empty);
                sqlCmd.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // Alles erfolgreich
            return true;
        }

    }
}
