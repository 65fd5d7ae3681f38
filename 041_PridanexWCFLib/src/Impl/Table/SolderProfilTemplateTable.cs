/*
 * Keeps profile templates in a table of their own and reuses every instance method of the profile
 * table by passing this table's name to the base constructor. The layout adds a language column
 * C100 and places GUID last, and templates are read back filtered by that language. The static
 * statement builders here use this table's name, and because static members are hidden rather than
 * overridden, callers must name this class to reach them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Services;
using LanreRia;

namespace Pridanex.WCF.Lib.Impl.Table
{
	public class SolderProfilTemplateTable : SolderProfilTable
	{
		#region Construct and Destruct

		private const string _tableName = "T_PRO_ProfilTemplate";
		/// <summary>
		/// A field of its own, since the base class's _helper is private; only GetProfilTemplates
		/// uses it.
		/// </summary>
		private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

		public SolderProfilTemplateTable() : base("T_PRO_ProfilTemplate")
		{
		}

		#endregion

		/// <summary>
		/// C000 to C029 match the profile table by number, but here C022 and C023 are bigint print
		/// positions, and GUID and C100 come last.
		/// </summary>
		public override string GetCreationString()
		{
			string tableCreationString = "CREATE TABLE " + TableName + " (";

			tableCreationString += "C000 bigint PRIMARY KEY,";     // ID
			tableCreationString += "C001 varchar(255) NULL,";      // Profilname
			tableCreationString += "C002 varchar(255) NULL,";      // Boardname
			tableCreationString += "C003 varchar(255) NULL,";      // Component

			tableCreationString += "C004 bigint,";     // Calibration value
			tableCreationString += "C005 bigint,";     // time 1
			tableCreationString += "C006 bigint,";     // time 2
			tableCreationString += "C007 bigint,";     // time 3
			tableCreationString += "C008 bigint,";     // time 4

			tableCreationString += "C009 bigint,";     // temp init
			tableCreationString += "C010 bigint,";     // temp 1
			tableCreationString += "C011 bigint,";     // temp 2
			tableCreationString += "C012 bigint,";     // temp 3
			tableCreationString += "C013 bigint,";     // temp liquid

			tableCreationString += "C014 bigint,";     // Orientetion Res ID
			tableCreationString += "C015 bigint,";     // Sensor
			tableCreationString += "C016 bigint,";     // Adapter ResId
			tableCreationString += "C017 bigint,";     // Head Pos; 0 for index finger
			tableCreationString += "C018 bigint,";     // Profile Typ; 0 = heat, 

			tableCreationString += "C019 bigint,";     // Image Id
			tableCreationString += "C020 bigint,";     // Doc Id

			tableCreationString += "C021 bigint,";     // Tool Typ
			tableCreationString += "C022 bigint,";     // Print X position of ID
			tableCreationString += "C023 bigint,";     // Print Y posiiton of ID

			tableCreationString += "C024 varchar(20),";     // Reserved 
			tableCreationString += "C025 varchar(20),";     // Reserved 
			tableCreationString += "C026 bigint,";          // New Temp3 in desolder
			tableCreationString += "C027 bigint,";          // New temp pipette
			tableCreationString += "C028 bigint,";          // New time4 in desolder
			tableCreationString += "C029 bigint,";          // New automation  

			tableCreationString += "GUID varchar(36),";
		  tableCreationString += "C100 varchar(20)"; // Language

			tableCreationString += ")";

			return tableCreationString;
		}

		/// <summary>
		/// Versions 1 and 2 yield the same statement. No update builder is declared here, so
		/// GetTableUpdateString reached through this class is the base one and targets
		/// T_PRO_Profil.
		/// </summary>
		public static string GetTableAlterString(int version)
		{
			string alterString = string.Empty;
			string alterStatement = string.Empty;

			switch (version)
			{
				case 1: // altere T_PRO_Profil_ table appropriately
            case 2: // for MA-Versioun
					alterString = "C026 varchar(20)"; // reserved
					break;
				case 6:
					alterString = "GUID varchar(36)";
					break;
				case 7:
					alterString = "C026 bigint, C027 bigint, C028 bigint"; // columns have origin T_PRO_ProfilTemplate
					break;
			    case 8:
			        alterString = "C029 bigint"; // columns have origin T_PRO_ProfilTemplate
			        break;
			}

			if (string.IsNullOrEmpty(alterString))
				return string.Empty;

			alterStatement = string.Format("ALTER table {0} add {1}", _tableName, alterString);

			return alterStatement;
		}

		/// <summary>
		/// Same range reset as the profile table, applied to the template table.
		/// </summary>
		public static string GetCheckCalibrationRangesStatement()
		{
			LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType,
				MethodBase.GetCurrentMethod().Name);

			return string.Format("UPDATE {0} Set C004 = {1} Where C004 < {2} or C004 > {3}",
				_tableName,
				Convert.ToString(PridanexConstants.DefaultCalibrationValue),
				Convert.ToString(PridanexConstants.MinCalibrationValue),
				Convert.ToString(PridanexConstants.MaxCalibrationValue));
		}

		public DataTable GetProfilTemplates(SqlTransaction sqlTrans, string language)
		{
			string sql = string.Format("Select * From {0} where C100 = @language", TableName);
			SqlCommand sqlcmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
			// A null language is sent as an empty string, so it matches rows whose C100 is '' and
			// never rows where C100 is NULL.
			sqlcmd.Parameters.AddWithValue("@language", language ?? string.Empty);
			return _helper.GetStatementResultDataTableFromSql(sqlcmd);
		}
	}
}
