/*
 * Reuses the profile row mapping for the template table T_PRO_ProfilTemplate. That table has the
 * same C000–C029 and GUID columns in another order, plus a C100 text column that
 * GetProfilTemplates filters by language. Its static helpers hide those of SolderProfilTable with
 * new, so which statement a caller gets depends on the type named in the call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using Pridanex.WCF.Lib.Services;
using LanreRia;

namespace Pridanex.WCF.Lib.Ado.Tabels
{
	public class SolderProfilTemplateTable : SolderProfilTable
	{
		public SolderProfilTemplateTable() : base("T_PRO_ProfilTemplate")
		{
		}

		/// <summary>
		/// Overrides the virtual base layout, with GUID and C100 placed last; the inherited insert
		/// and update methods never set C100.
		/// </summary>
		public override string GetCreationString()
		{
			string statement = "CREATE TABLE " + TableName + " (";
			statement += "C000 bigint PRIMARY KEY,";
			statement += "C001 varchar(255) NULL,";
			statement += "C002 varchar(255) NULL,";
			statement += "C003 varchar(255) NULL,";
			statement += "C004 bigint,";
			statement += "C005 bigint,";
			statement += "C006 bigint,";
			statement += "C007 bigint,";
			statement += "C008 bigint,";
			statement += "C009 bigint,";
			statement += "C010 bigint,";
			statement += "C011 bigint,";
			statement += "C012 bigint,";
			statement += "C013 bigint,";
			statement += "C014 bigint,";
			statement += "C015 bigint,";
			statement += "C016 bigint,";
			statement += "C017 bigint,";
			statement += "C018 bigint,";
			statement += "C019 bigint,";
			statement += "C020 bigint,";
			statement += "C021 bigint,";
			statement += "C022 bigint,";
			statement += "C023 bigint,";
			statement += "C024 varchar(20),";
			statement += "C025 varchar(20),";
			statement += "C026 bigint,";
			statement += "C027 bigint,";
			statement += "C028 bigint,";
			statement += "C029 bigint,";
			statement += "GUID varchar(36),";
			statement += "C100 varchar(20)";
			statement += ")";

			return statement;
		}

		/// <summary>
		/// Hides rather than overrides the base method, so a call made through SolderProfilTable
		/// yields ALTERs for T_PRO_Profil, not for this table. Versions 1 and 2 share one result.
		/// </summary>
		public static new string GetTableAlterString(int version)
		{
			string addTable = string.Empty;

			switch (version)
			{
			case 1:
			case 2:
				addTable = "C026 varchar(20)";
				break;
			case 6:
				addTable = "GUID varchar(36)";
				break;
			case 7:
				addTable = "C026 bigint, C027 bigint, C028 bigint";
				break;
			case 8:
				addTable = "C029 bigint";
				break;
			default:
				//Do nothing;
				break;
			}

			if (String.IsNullOrEmpty(addTable))
				return string.Empty;

			return string.Format("ALTER table T_PRO_ProfilTemplate add {0}", addTable);
		}

		/// <summary>
		/// Applies the same range reset as the base class, aimed at the template table's C004.
		/// </summary>
		public static new string GetCheckCalibrationRangesStatement()
		{
			LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

			return String.Format(@"UPDATE T_PRO_ProfilTemplate Set C004 = {0} Where C004 < {1} or C004 > {2}", Convert.ToString(PridanexConstants.DefaultCalibrationValue), Convert.ToString(PridanexConstants.MinCalibrationValue), Convert.ToString(PridanexConstants.MaxCalibrationValue));
		}

		public DataTable GetProfilTemplates(SqlTransaction sqlTrans, string language)
		{
			// Single quotes in the language are doubled so the value stays inside the literal,
			// e.g. it's becomes 'it''s'. A null language matches only rows whose C100 is the empty
			// string.
			string statement = string.Format("Select * From {0} where C100 = '{1}'", TableName, (language ?? string.Empty).Replace("'", "''"));

			return GetDataTableFromSqlStatement(sqlTrans, statement);
		}
	}
}
