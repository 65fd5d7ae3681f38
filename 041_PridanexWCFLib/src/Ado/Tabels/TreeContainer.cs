/*
 * Keeps container names under numeric ids in the table T_PRO_TreeContainer. The table is created
 * from GetCreationString, and names are then inserted to obtain a new id, read back by id,
 * renamed, or deleted in batches. Every command runs on the connection of the SqlTransaction the
 * caller passes in. Failures are logged and reported through the return value (null, 0 or false)
 * instead of an exception.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Services;


namespace Pridanex.WCF.Lib.Ado.Tabels
{
    // Diese hier dient nur dazu die ganzen Container aus der Baumansicht zu speichern
    public class TreeContainer : PridanexTableBase
    {
        public TreeContainer()
            : base("T_PRO_TreeContainer")
        { }

        /// <summary>
        /// Only builds the statement; the caller executes it. C000 is the bigint key and C001 a
        /// name of at most 255 characters that may not be NULL.
        /// </summary>
        public string GetCreationString()
        {
            string str = "CREATE TABLE " + TableName + " (";
            str += "C000 bigint PRIMARY KEY,";		// -> id
            str += "C001 varchar(255) NOT NULL";	// -> container name
            str += ")";
            return str;
        }
        public string GetContainerNameFromId(SqlTransaction sqlTrans, uint id)
        {
            // Stays empty when no row has the id, while a failed query returns null, so a caller
            // can tell "not found" from an error.
            string strName = string.Empty;
            SqlDataReader dr = null;
            try
            {
                string sqlStatement = "SELECT C001 From " + TableName +
                                    " Where C000 = @container_id";
                SqlCommand sqlCmd = new SqlCommand(sqlStatement, sqlTrans.Connection, sqlTrans);
                sqlCmd.Parameters.AddWithValue("@container_id", Convert.ToString(id));
                dr = sqlCmd.ExecuteReader();
                // C000 is the primary key, so at most one row can match and a single Read
                // suffices.
                if (dr.Read())
                {
                    strName = Convert.ToString(dr["C001"]);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            finally
            {
                if ((dr != null) && (!dr.IsClosed))
                    dr.Close();
            }
            return strName;
        }
        public uint InsertNewContainerName(SqlTransaction sqlTrans, string name)
        {
            uint nId = 0;

            try
            {
                // The id comes from the base class before the insert and is written into the
                // statement as a literal; a return of 0 is reserved for failure.
                nId = GetNextPrimaryId(sqlTrans);
                // fill the insert string
                string sqlStr = "Insert Into " + TableName;
                sqlStr += " (C000, C001) Values (";
                sqlStr += Convert.ToString(nId) + ",";
                sqlStr += "@container_name)";
                SqlCommand sqlCmd = new SqlCommand(sqlStr, sqlTrans.Connection, sqlTrans);
                // Null becomes an empty string because C001 is declared NOT NULL.
                sqlCmd.Parameters.AddWithValue("@container_name", name ?? string.Empty);
                sqlCmd.ExecuteNonQuery();
        	}
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
            // Alles erfolgreich
            return nId;
        }
        public bool RenameContainer(SqlTransaction sqlTrans, uint nId, string newName)
        {
            string sqlStr = "Update " + TableName + " Set C001 = @container_name" +
                            " Where C000 = " + Convert.ToString(nId);
            try
            {
                SqlCommand sqlCmd = new SqlCommand(sqlStr, sqlTrans.Connection, sqlTrans);
                sqlCmd.Parameters.AddWithValue("@container_name", newName ?? string.Empty);
                // The affected row count is ignored, so an id with no row still yields true.
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // Alles ok
            return true;
        }
        public bool DeleteContainerByIds(SqlTransaction sqlTrans, string ids)
        {
            // ids is placed into the IN list as is and must be a comma separated list of numbers;
            // "3,7,12" gives "Where C000 in (3,7,12)".
            string sqlStr = "DELETE From " + TableName +
                            " Where C000 in (" + ids + ")";
            try
            {
                if (!ExecuteDatabaseStatement(sqlTrans, sqlStr)) return false;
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
