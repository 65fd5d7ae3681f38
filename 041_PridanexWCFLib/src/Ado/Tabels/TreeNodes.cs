/*
 * Links a tree node id to a pair of type and object id in T_PRO_TreeNodes, and resolves that link
 * in both directions. It goes from type and object to node id, from type and node id back to
 * object id, and from node id to a filled TreeNode. Inserts and batch deletes log errors and
 * report 0 or false, while the two scalar lookups log and rethrow, so their callers must handle
 * exceptions. All commands run on the caller's transaction connection.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Ado.Tabels
{
    // Die einzelnen Eintraege in den Eigenschaftenbaum -> würden sonst den Baum aufblähen
    public class TreeNodes : PridanexTableBase
    {
        public TreeNodes()
            : base("T_PRO_TreeNodes")
        { }

        /// <summary>
        /// All three columns are bigint NOT NULL. Nothing in the schema makes a type and object id
        /// pair unique, so GetTreeNodeId returns the first matching row the server delivers.
        /// </summary>
        public string GetCreationString()
        {
            string str = "CREATE TABLE " + TableName + " (";
            str += "C000 bigint PRIMARY KEY,";		// -> id
            str += "C001 bigint NOT NULL,";			// -> type
            str += "C002 bigint NOT NULL ";	    	// -> object id
            str += ")";
            return str;
        }

        public uint InsertNode(SqlTransaction sqlTrans, uint type, uint objectId)
        {
            uint nId = 0;

            try
            {
                // The id is taken from the base class, then all three values go into the statement
                // as literals; 0 is returned both when ExecuteDatabaseStatement reports failure
                // and on an exception.
                nId = GetNextPrimaryId(sqlTrans);
                // fill the insert string
                string sqlStr = "Insert Into " + TableName;
                sqlStr += " (C000, C001, C002) Values (";
                sqlStr += Convert.ToString(nId) + ",";
                sqlStr += Convert.ToString(type) + ",";
                sqlStr += Convert.ToString(objectId) + ")";
                if (!ExecuteDatabaseStatement(sqlTrans, sqlStr)) return 0;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }
            // Alles erfolgreich
            return nId;
        }

        public uint GetTreeNodeId(SqlTransaction sqlTrans, uint type, uint objectId)
        {
            string sqlStr = string.Format("SELECT C000 From {0} where C001 = {1} and C002 = {2}", TableName,
                                            Convert.ToString(type), Convert.ToString(objectId));
            uint nId;
            try
            {
                // fill the select command
                SqlCommand sqlCmd = new SqlCommand(sqlStr, sqlTrans.Connection, sqlTrans);
                var val = sqlCmd.ExecuteScalar();
                // With no matching row, ExecuteScalar returns null rather than DBNull, and
                // Convert.ToUInt32(null) yields 0, so a missing node also gives 0. A stored value
                // outside the uint range throws OverflowException, which is logged and rethrown
                // below.
                nId = (val != DBNull.Value) ? Convert.ToUInt32(val) : 0;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
            return nId;
        }

        public uint GetObjectId(SqlTransaction sqlTrans, uint type, uint nodeId)
        {
            // Both type and node id must match, so a node that exists with a different type gives
            // 0 just like a missing one.
            string sqlStr = string.Format("SELECT C002 From {0} where C001 = {1} and C000 = {2}", TableName,
                                            Convert.ToString(type), Convert.ToString(nodeId));
            uint nId;
            try
            {
                // fill the select command
                SqlCommand sqlCmd = new SqlCommand(sqlStr, sqlTrans.Connection, sqlTrans);
                var val = sqlCmd.ExecuteScalar();
                nId = (val != DBNull.Value) ? Convert.ToUInt32(val) : 0;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
            return nId;
        }

        public TreeNode GetTreeNodeFromId(SqlTransaction sqlTrans, uint nodeId)
        {
            string sqlStr = string.Format("SELECT * From {0} where C000 = {1}", TableName,
                                            Convert.ToString(nodeId));

            // If no row matches, this node is returned with only the values given to its
            // constructor; null is returned only when the query fails.
            var node = new TreeNode(0, nodeId);
            SqlDataReader dr = null;
            try
            {
                SqlCommand sqlCmd = new SqlCommand(sqlStr, sqlTrans.Connection, sqlTrans);
                sqlCmd.Parameters.AddWithValue("@parent_tree_node", Convert.ToString(node.TreeNodeId));
                dr = sqlCmd.ExecuteReader();
                if (dr.Read())
                {
                    // The bigint columns are narrowed to uint; an out of range value throws and
                    // the method returns null.
                    node.TreeNodeType = Convert.ToUInt32(dr["C001"]);
                    node.ObjectId = Convert.ToUInt32(dr["C002"]);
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
            return node;
        }

        public bool DeleteTreeNodesByIds(SqlTransaction sqlTrans, string ids)
        {
            // Same batch form as in TreeContainer: ids is a comma separated list placed in the IN
            // clause. Only node rows are removed; the objects they refer to are not touched here.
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
