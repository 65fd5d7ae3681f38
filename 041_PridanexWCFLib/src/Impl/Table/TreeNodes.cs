/*
 * Keeps tree nodes in one table with three bigint columns: C000 is the node key, C001 the node
 * type and C002 the id of the object the node refers to. InsertNode assigns a key to a type/object
 * pair. GetTreeNodeId maps such a pair back to its key, GetObjectId maps a key and type to the
 * object id, and GetTreeNodeFromId loads a whole row. All statements run in the caller's
 * SqlTransaction. The two id lookups log and rethrow exceptions, while the other data methods log
 * and return 0, null or false.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class TreeNodes : PridanexTableBase
    {
        #region Members

        private const string _tableName = "T_PRO_TreeNodes";
        
        LogWriter _logger = LoggerService.Instance.GetLogger();
        SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

        #endregion

        #region	Constructors and Initialization
        public TreeNodes()
            : base("T_PRO_TreeNodes")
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
            sSqlString += "C001 bigint NOT NULL,";
            sSqlString += "C002 bigint NOT NULL ";
            sSqlString += ")";

            return sSqlString;
        }

        /// <summary>
        /// Returns the new node key, or 0 on failure. All three values are uints written into the
        /// statement text as decimal literals.
        /// </summary>
        public uint InsertNode(SqlTransaction sqlTrans, uint type, uint objectId)
        {
            uint uiId = 0;

            try
            {
                _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref uiId);
                // The key is one above whatever the helper writes into uiId, so 99 becomes 100.
                // The read and the insert share the transaction.
                uiId += 1;

                string sSql = "Insert Into " + TableName;
                sSql += " (C000, C001, C002) Values (";
                sSql += Convert.ToString(uiId) + ",";
                sSql += Convert.ToString(type) + ",";
                sSql += Convert.ToString(objectId) + ")";

                _helper.ExecuteDatabaseStatement(sqlTrans, sSql);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }

            return uiId;
        }

        public uint GetTreeNodeId(SqlTransaction sqlTrans, uint type, uint objectId)
        {

            string sSql = string.Format("SELECT C000 From {0} where C001 = {1} and C002 = {2}", TableName, Convert.ToString(type), Convert.ToString(objectId));
            uint uiId;

            try
            {
                var request = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                
                object currId = request.ExecuteScalar();
                // A missing row and a NULL C000 both end as 0. ExecuteScalar yields null when the
                // query returns no row, and Convert.ToUInt32 turns null into 0, while the explicit
                // check handles DBNull. If several rows share the pair, the first one returned is
                // used.
                uiId = currId != DBNull.Value ? Convert.ToUInt32(currId) : 0;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other methods here, this rethrows after logging, so callers see the
                // failure instead of a 0 result.
                throw;
            }

            return uiId;
        }

        public uint GetObjectId(SqlTransaction sqlTrans, uint type, uint nodeId)
        {

            // The type must match as well as the key. Asking for node 5 with a type other than the
            // stored one gives 0, the same result as a missing node.
            string sSql = string.Format("SELECT C002 From {0} where C001 = {1} and C000 = {2}", TableName, Convert.ToString(type), Convert.ToString(nodeId));
            uint uiId;

            try
            {
                var request = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);

                object currId = request.ExecuteScalar();
                uiId = currId != DBNull.Value ? Convert.ToUInt32(currId) : 0;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }

            return uiId;
        }

        public TreeNode GetTreeNodeFromId(SqlTransaction sqlTrans, uint nodeId)
        {
            string sSql = string.Format("SELECT * From {0} where C000 = {1}", TableName, Convert.ToString(nodeId));

            // Returned as constructed when no row matches, so callers get a node object rather
            // than null. Only an exception returns null.
            var node = new TreeNode(0, nodeId);
 
            SqlDataReader sqlReader = null;
            try
            {
                var request = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                request.Parameters.AddWithValue("@parent_tree_node", Convert.ToString(node.TreeNodeId));

                sqlReader = request.ExecuteReader();

                // Only the first row is read; C000 is the primary key.
                if (sqlReader.Read())
                {
                    node.TreeNodeType = Convert.ToUInt32(sqlReader["C001"]);
                    node.ObjectId = Convert.ToUInt32(sqlReader["C002"]);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            finally
            {
                // The reader is closed in finally because it is not in a using block. An open
                // reader would block further commands on the same connection within the
                // transaction.
                if (sqlReader != null && !sqlReader.IsClosed) sqlReader.Close();
            }

            return node;
        }

        public bool DeleteTreeNodesByIds(SqlTransaction sqlTrans, string ids)
        {
            // ids goes verbatim into IN (...), so it must be a comma-separated key list such as
            // "4,9". A list that matches no rows still returns true.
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
