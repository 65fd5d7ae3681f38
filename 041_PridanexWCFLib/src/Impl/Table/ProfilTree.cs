/*
 * Stores a tree as flat rows, each holding its own key (C000), a parent id (C001), the id of the
 * node or profile placed there (C002) and a one-bit kind flag (C003). Every method runs on the
 * caller's SqlTransaction, so inserts, parent moves and deletions commit or roll back with the
 * caller's other work. The write methods log and return false on failure, while the key lookup
 * logs and rethrows.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class ProfilTree : PridanexTableBase
	{
		private const string _tableName = "T_PRO_ProfilTree";
		private readonly LogWriter _logger = LoggerService.Instance.GetLogger();
		private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

		public ProfilTree() : base("T_PRO_ProfilTree")	{	}

		public string GetCreationString()
		{
			string tableCreationString = "CREATE TABLE " + TableName + " (";

			tableCreationString += "C000 bigint PRIMARY KEY,"; // ID
			tableCreationString += "C001 bigint NOT NULL, "; // Parent id
			tableCreationString += "C002 bigint NOT NULL, "; // Node id or Profil Id
			tableCreationString += "C003 bit NOT NULL "; // Node typ, node or profil

			tableCreationString += ")";

			return tableCreationString;
		}	

		public bool InsertNewTreeNode(SqlTransaction sqlTrans, TreeNode node)
		{
			try
			{
				uint nId = 0;
				// ersten freien Index holen und 1 erhoehen
				_helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref nId);
				// The helper fills nId for column C000, and the new row's key is one higher; for
				// example, 41 becomes 42.
				nId++;

				string sql = "Insert Into " + TableName;
				sql += " (C000, C001, C002, C003) Values (";
				sql += Convert.ToString(nId) + ",";
				sql += Convert.ToString(node.ParentId) + ",";
				sql += Convert.ToString(node.TreeNodeId) + ",";
				// Only a node type of exactly 1 stores bit 1; every other value, such as 2, is
				// stored as 0.
				sql += node.TreeNodeType == 1 ? "1" : "0";
				sql += ")";
				_helper.ExecuteDatabaseStatement(sqlTrans, sql);
			}
			catch (Exception e)
			{
				_logger.WriteMessage("Error", "Exception: Table " + TableName);
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// When no row matches, ExecuteScalar yields null and Convert.ToUInt32(null) gives 0, and a
		/// NULL value also maps to 0, so 0 means not found. With several matches the first row
		/// returned wins.
		/// </summary>
		public uint GetProfilTreeIdFromNode(SqlTransaction sqlTrans, uint nodeId)
		{
			string sql = String.Format("SELECT C000 From {0} where C002 = {1}", TableName, Convert.ToString(nodeId));
			uint queryResult;
			try
			{
				SqlCommand sqlcmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
				
				var retVal = sqlcmd.ExecuteScalar();

                queryResult = retVal != DBNull.Value ? Convert.ToUInt32(retVal) : 0;
			}

			catch (Exception e)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
				throw;
			}
			return queryResult;
		}

		public bool UpdateParentId(SqlTransaction sqlTrans, uint nodeId, uint parentId)
		{
			// Moves every row placing nodeId under parentId; if no row matches, the statement
			// still succeeds and the method returns true.
			string sql = "Update " + TableName + " Set C001 = " + Convert.ToString(parentId) + " Where C002 = " + Convert.ToString(nodeId);
			try
			{
				_helper.ExecuteDatabaseStatement(sqlTrans, sql);
			}
			catch (Exception e)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
				return false;
			}
			return true;
		}

		public bool DeleteTreeProfilEntriesByIds(SqlTransaction sqlTrans, string ids)
		{
			// ids is a comma-separated key list placed verbatim inside IN (...); an empty string
			// yields IN (), which the server rejects, so the method logs and returns false.
			string sql = "DELETE From " + TableName + " Where C000 in (" + ids + ")";
			try
			{
				_helper.ExecuteDatabaseStatement(sqlTrans, sql);
			}
			catch (Exception e)
			{
				_logger.WriteMessage("Error", "Exception: Table " + TableName);
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
				return false;
			}
			return true;
		}

		public bool DeleteTreeProfilEntriesByNodeIds(SqlTransaction sqlTrans, string ids)
		{
			// Matching both columns removes the rows placing the listed nodes and the rows
			// directly beneath them; for example, "7" deletes the row with C002 = 7 and every row
			// with C001 = 7, but deeper descendants stay.
			string sql = "DELETE From " + TableName + " Where C001 in (" + ids + ") or C002 in (" + ids + ")";
			try
			{
				_helper.ExecuteDatabaseStatement(sqlTrans, sql);
			}
			catch (Exception e)
			{
				_logger.WriteMessage("Error", "Exception: Table " + TableName);
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
				return false;
			}
			return true;
		}
	}
}
