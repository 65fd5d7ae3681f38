/*
 * Stores the profile tree as parent/child link rows in table T_PRO_ProfilTree and builds the SQL
 * for each operation on it. Each row has its own key in C000 taken from GetNextPrimaryId, the
 * parent id in C001, the node id in C002 and a bit in C003 set from the node type. Every method
 * runs on the caller's SqlTransaction, so commit and rollback stay with the caller. Most methods
 * report failure by logging and returning false, while GetProfilTreeIdFromNode logs and rethrows.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;

using System.Reflection; // Für das Logging
using Pridanex.WCF.Lib.Services; // Für die Logging-Class
using LanreRia.DataObjects; // Für die Node-Class

namespace Pridanex.WCF.Lib.Ado.Tabels
{
	public class ProfilTree : PridanexTableBase
	{
		public ProfilTree() : base("T_PRO_ProfilTree")
		{
		}

		/// <summary>
		/// Returns DDL only and the caller executes it; C000 is the only key, so nothing in the
		/// table stops several rows from carrying the same node id in C002.
		/// </summary>
		public string GetCreationString()
		{
			string statement = "CREATE TABLE " + TableName + " (";
			statement += "C000 bigint PRIMARY KEY,";
			statement += "C001 bigint NOT NULL, ";
			statement += "C002 bigint NOT NULL, ";
			statement += "C003 bit NOT NULL ";
			statement += ")";

			return statement;
		}

		public bool InsertNewTreeNode(SqlTransaction sqlTrans, TreeNode node)
		{
			try
			{
				// The new key is fetched on the same transaction as the insert that uses it.
				uint nNewIndex = GetNextPrimaryId(sqlTrans);

				string statement = @"Insert Into " + TableName;
				statement += " (C000, C001, C002, C003) Values (";
				statement += Convert.ToString(nNewIndex) + "," + Convert.ToString(node.ParentId) + "," + Convert.ToString(node.TreeNodeId) + ",";
				// Only a node type of exactly 1 stores bit 1; every other type value is stored as
				// 0.
				if (node.TreeNodeType == 1u)
					statement += "1";
				else
					statement += "0";
				statement += ")";

				if (!this.ExecuteDatabaseStatement(sqlTrans, statement)) return false;
			}
			catch (Exception exc)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);

				return false;
			}
			return true;
		}

		public uint GetProfilTreeIdFromNode(SqlTransaction sqlTrans, uint nodeId)
		{
			string statement = String.Format(@"SELECT C000 From {0} where C002 = {1}", TableName, Convert.ToString(nodeId));

			uint retId;

			try
			{
				SqlCommand cmd = new SqlCommand(statement, sqlTrans.Connection, sqlTrans);
				// ExecuteScalar yields null when no row matches and DBNull when C000 is null;
				// Convert.ToUInt32 turns null into 0 and the DBNull check gives 0 too, so 0 means
				// no entry. With several matching rows, the key from the first row returned is
				// used.
				object dbVal = cmd.ExecuteScalar();

				retId = dbVal != DBNull.Value ? Convert.ToUInt32(dbVal) : 0;
			}
			catch (Exception exc)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);

				// Rethrown after logging, so the exception reaches the caller instead of becoming
				// a return value.
				throw;
			}

			return retId;
		}

		public bool UpdateParentId(SqlTransaction sqlTrans, uint nodeId, uint parentId)
		{
			// Changes the parent of every row whose node id matches, not just one row.
			string statement = "Update " + TableName + " Set C001 = " + Convert.ToString(parentId) + " Where C002 = " + Convert.ToString(nodeId);

			try
			{
				if (!this.ExecuteDatabaseStatement(sqlTrans, statement)) return false;
			}
			catch (Exception exc)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);

				return false;
			}
			return true;
		}

		/// <summary>
		/// Normalises a comma-separated id list by parsing each part as a long and writing it back
		/// invariantly, e.g. " 3, 17" becomes "3,17". Null or empty input, an empty part as in
		/// "3,,4", or a non-number makes long.Parse throw, which the delete methods catch and turn
		/// into false.
		/// </summary>
		private static string ToIdList(string ids)
		{
			string[] parts = (ids ?? string.Empty).Split(',');
			for (int i = 0; i < parts.Length; i++)
				parts[i] = Convert.ToString(long.Parse(parts[i].Trim(), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			return string.Join(",", parts);
		}

		public bool DeleteTreeProfilEntriesByIds(SqlTransaction sqlTrans, string ids)
		{
			try
			{
				string statement = "DELETE From " + TableName + " Where C000 in (" + ToIdList(ids) + ")";

				if (!this.ExecuteDatabaseStatement(sqlTrans, statement)) return false;
			}
			catch (Exception exc)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);

				return false;
			}
			return true;
		}

		public bool DeleteTreeProfilEntriesByNodeIds(SqlTransaction sqlTrans, string ids)
		{
			try
			{
				string idList = ToIdList(ids);
				// Removes every link that touches a listed node from either side: for ids "5", the
				// rows whose parent is 5 go, and so does the row that places node 5 under its
				// parent. Here the ids are node ids, while DeleteTreeProfilEntriesByIds matches
				// the row keys in C000.
				string statement = "DELETE From " + TableName + " Where C001 in (" + idList + ") or C002 in (" + idList + ")";

				if (!this.ExecuteDatabaseStatement(sqlTrans, statement)) return false;
			}
			catch (Exception exc)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);

				return false;
			}
			return true;
		}
	}
}
