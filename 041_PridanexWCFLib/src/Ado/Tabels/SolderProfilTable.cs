/*
 * Maps ProfilDataObj records onto the columns C000 to C029 plus GUID of a profile table, by
 * default T_PRO_Profil, and supplies the SQL used to create and upgrade it. Static helpers return
 * schema and data upgrade statements keyed by a version number, and they name T_PRO_Profil
 * directly. Instance methods run on the caller's SqlTransaction. Single-column updates execute a
 * built statement. Inserts and full updates go through a SqlDataAdapter with a SqlCommandBuilder,
 * so changes are made to a DataTable in memory and written by one Update call. Failures are logged
 * and returned as false, or as 0 from InsertNewProfil.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using System.Reflection; // Für das Logging

using Pridanex.WCF.Lib.Services; // Für die Logging-Class
using LanreRia;
using LanreRia.DataObjects; // Für ProfilDataObj

namespace Pridanex.WCF.Lib.Ado.Tabels
{
	public class SolderProfilTable : PridanexTableBase
	{
		/// <summary>
		/// Lets a derived class reuse all the row mapping against another table with the same
		/// columns.
		/// </summary>
		public SolderProfilTable(string tablename) : base(tablename)
		{
		}
		public SolderProfilTable() : base("T_PRO_Profil")
		{
		}

		/// <summary>
		/// Virtual so the template table can supply its own column layout. The instance methods
		/// never read or write C023; only the version 1 data update sets it.
		/// </summary>
		public virtual string GetCreationString()
		{
			string statement = "CREATE TABLE " + TableName + " (";
			statement += "C000 bigint PRIMARY KEY,";
			statement += "GUID varchar(36),";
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
			statement += "C029 bigint";
			statement += ")";

			return statement;
		}

		/// <summary>
		/// Returns the ALTER statement for one schema version, or an empty string when that version
		/// adds no column, so callers can skip empty results. Version 7, for instance, yields
		/// "ALTER table T_PRO_Profil add C026 bigint, C027 bigint, C028 bigint".
		/// </summary>
		public static string GetTableAlterString(int version)
		{
			string addTable = string.Empty;

			switch (version)
			{
			case 1:
				addTable = "C024 varchar(20), C025 varchar(20)";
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

			return string.Format("ALTER table T_PRO_Profil add {0}", addTable);
		}

		/// <summary>
		/// Returns the data fix-up for one version, or an empty string. The UPDATE has no WHERE
		/// clause, so it rewrites these columns in every row; version 4, for example, resets every
		/// calibration value in C004 to the default.
		/// </summary>
		public static string GetTableUpdateString(int version)
		{
			string updateTableValues = string.Empty;

			switch (version)
			{
			case 1:
				updateTableValues = @"C017 = 0, C022 = 0, C023 = 0, C024 = '±0', C025 = '±0'";
				break;

			case 4:
				updateTableValues = string.Format(@"C004 = {0}", Convert.ToString(PridanexConstants.DefaultCalibrationValue));
				break;

			default:
				// do nothing
				break;
			}

			if (String.IsNullOrEmpty(updateTableValues))
				return string.Empty;

			return string.Format("UPDATE T_PRO_Profil Set {0}", updateTableValues);
		}

		/// <summary>
		/// Builds a statement that puts every calibration value outside
		/// MinCalibrationValue..MaxCalibrationValue back to the default; values equal to either
		/// bound are kept. Only the method entry is logged, since nothing is executed here.
		/// </summary>
		public static string GetCheckCalibrationRangesStatement()
		{
			LoggerService.Instance.LogMethodEnter(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

			return String.Format(@"UPDATE T_PRO_Profil Set C004 = {0} Where C004 < {1} or C004 > {2}", Convert.ToString(PridanexConstants.DefaultCalibrationValue), Convert.ToString(PridanexConstants.MinCalibrationValue), Convert.ToString(PridanexConstants.MaxCalibrationValue));
		}

		public uint InsertNewProfil(SqlTransaction sqlTrans, ProfilDataObj data)
		{
			uint nNewIndex;
			try
			{
				nNewIndex = GetNextPrimaryId(sqlTrans);

				// Selects only keys above the new one, so the fill mostly loads the column schema.
				// AddWithKey also brings in the primary key. The command builder attaches to the
				// adapter and generates the INSERT that Update runs.
				string statement = "SELECT * From " + TableName + " Where C000 > " + Convert.ToString(nNewIndex);
				SqlCommand cmd = new SqlCommand(statement, sqlTrans.Connection, sqlTrans);
				SqlDataAdapter ad = new SqlDataAdapter(cmd);
				new SqlCommandBuilder(ad);

				DataTable dt = new DataTable(TableName);
				ad.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				ad.Fill(dt);
				DataRow dr = dt.NewRow();

				dr["C000"] = nNewIndex;
				dr["GUID"] = GetGuid();
				// Empty or null names leave the column DBNull rather than storing an empty string.
				if (!String.IsNullOrEmpty(data.sProfilName))
					dr["C001"] = data.sProfilName;
				if (!String.IsNullOrEmpty(data.sBoardName))
					dr["C002"] = data.sBoardName;
				if (!String.IsNullOrEmpty(data.sComponent))
					dr["C003"] = data.sComponent;

				dr["C004"] = data.nCalibrationValue;
				dr["C005"] = data.nTime1;
				dr["C006"] = data.nTime2;
				dr["C007"] = data.nTime3;
				dr["C008"] = data.nTime4;
				dr["C009"] = data.nTempInit;
				dr["C010"] = data.nTemp1;
				dr["C011"] = data.nTemp2;
				dr["C012"] = data.nTemp3;
				dr["C013"] = data.nTempLiquid;

				dr["C014"] = data.nOrientationResID;
				dr["C015"] = data.nSensor;
				dr["C016"] = data.nAdapterResID;
				dr["C017"] = data.nHeadPos;
				dr["C018"] = data.nProfilType;
				dr["C019"] = data.nImageID;
				dr["C020"] = data.nDocID;
				dr["C021"] = data.nDeviceType;

				dr["C022"] = data.nSynchronisation;
				dr["C024"] = data.sPrintPosX;
				dr["C025"] = data.sPrintPosY;
				dr["C026"] = data.nTemp3Desolder;
				dr["C027"] = data.nTempPipette;
				dr["C028"] = data.nTime4Desolder;
				dr["C029"] = data.nAutomation;

				// Nothing reaches the database until Update sends the added row through the
				// generated INSERT.
				dt.Rows.Add(dr);
				ad.Update(dt);
			}
			catch (Exception exc)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);

				// Returns 0 on any failure, including one raised by GetNextPrimaryId.
				return 0;
			}
			return nNewIndex;
		}

		/// <summary>
		/// Fills the caller's object in place. It returns true even when no row has id nId, and
		/// leaves data untouched in that case; false means only that an exception occurred. Only
		/// C022 tolerates NULL: a NULL in any other numeric column makes Convert.ToUInt32 throw,
		/// which ends in false with data partly filled.
		/// </summary>
		public bool GetProfilById(SqlTransaction sqlTrans, uint nId, ref ProfilDataObj data)
		{
			SqlDataReader sqlReader = null;
			try
			{
				string statement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId);
				SqlCommand cmd = new SqlCommand(statement, sqlTrans.Connection, sqlTrans);

				sqlReader = cmd.ExecuteReader();

				if (sqlReader.Read())
				{
					data.nProfilID = Convert.ToUInt32(sqlReader["C000"]);
					data.Guid = Convert.ToString(sqlReader["GUID"]);
					data.sProfilName = Convert.ToString(sqlReader["C001"]);
					data.sBoardName = Convert.ToString(sqlReader["C002"]);
					data.sComponent = Convert.ToString(sqlReader["C003"]);

					data.nCalibrationValue = Convert.ToUInt32(sqlReader["C004"]);
					data.nTime1 = Convert.ToUInt32(sqlReader["C005"]);
					data.nTime2 = Convert.ToUInt32(sqlReader["C006"]);
					data.nTime3 = Convert.ToUInt32(sqlReader["C007"]);
					data.nTime4 = Convert.ToUInt32(sqlReader["C008"]);
					data.nTempInit = Convert.ToUInt32(sqlReader["C009"]);
					data.nTemp1 = Convert.ToUInt32(sqlReader["C010"]);
					data.nTemp2 = Convert.ToUInt32(sqlReader["C011"]);
					data.nTemp3 = Convert.ToUInt32(sqlReader["C012"]);
					data.nTempLiquid = Convert.ToUInt32(sqlReader["C013"]);

					data.nOrientationResID = Convert.ToUInt32(sqlReader["C014"]);
					data.nSensor = Convert.ToUInt32(sqlReader["C015"]);
					data.nAdapterResID = Convert.ToUInt32(sqlReader["C016"]);
					data.nHeadPos = Convert.ToUInt32(sqlReader["C017"]);
					data.nProfilType = Convert.ToUInt32(sqlReader["C018"]);
					data.nImageID = Convert.ToUInt32(sqlReader["C019"]);
					data.nDocID = Convert.ToUInt32(sqlReader["C020"]);
					data.nDeviceType = Convert.ToUInt32(sqlReader["C021"]);
					data.nSynchronisation = sqlReader["C022"] != DBNull.Value ? Convert.ToUInt32(sqlReader["C022"]) : 0;
					data.sPrintPosX = Convert.ToString(sqlReader["C024"]);
					data.sPrintPosY = Convert.ToString(sqlReader["C025"]);
					data.nTemp3Desolder = Convert.ToUInt32(sqlReader["C026"]);
					data.nTempPipette = Convert.ToUInt32(sqlReader["C027"]);
					data.nTime4Desolder = Convert.ToUInt32(sqlReader["C028"]);
					data.nAutomation = Convert.ToUInt32(sqlReader["C029"]);
				}
			}
			catch (Exception exc)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);

				return false;
			}
			finally
			{
				// Closes the reader on every path, including after an exception.
				if (sqlReader != null)
				{
					if (!sqlReader.IsClosed)
						sqlReader.Close();
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the row by data.nProfilID, overwrites it in memory and writes it back through the
		/// builder's UPDATE. C004 and C021 stay as stored, so calibration changes go through
		/// UpdateCalibrationValue instead. When no row matches, Update has nothing to send and the
		/// method still returns true.
		/// </summary>
		public bool UpdateProfilById(SqlTransaction sqlTrans, ProfilDataObj data)
		{
			string statement = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(data.nProfilID);

			try
			{
				SqlCommand cmd = new SqlCommand(statement, sqlTrans.Connection, sqlTrans);
				SqlDataAdapter ad = new SqlDataAdapter(cmd);
				new SqlCommandBuilder(ad);

				DataTable dt = new DataTable(TableName);
				ad.Fill(dt);

				if (dt.Rows.Count > 0)
				{
					DataRow dr = dt.Rows[0];

					if (dr != null)
					{
						dr.BeginEdit();

						// An empty name keeps the stored value, so a name cannot be cleared
						// through this method.
						if (!String.IsNullOrEmpty(data.sProfilName))
							dr["C001"] = data.sProfilName;
						if (!String.IsNullOrEmpty(data.sBoardName))
							dr["C002"] = data.sBoardName;
						if (!String.IsNullOrEmpty(data.sComponent))
							dr["C003"] = data.sComponent;

						dr["C005"] = data.nTime1;
						dr["C006"] = data.nTime2;
						dr["C007"] = data.nTime3;
						dr["C008"] = data.nTime4;
						dr["C009"] = data.nTempInit;
						dr["C010"] = data.nTemp1;
						dr["C011"] = data.nTemp2;
						dr["C012"] = data.nTemp3;
						dr["C013"] = data.nTempLiquid;

						dr["C014"] = data.nOrientationResID;
						dr["C015"] = data.nSensor;
						dr["C016"] = data.nAdapterResID;
						dr["C017"] = data.nHeadPos;
						dr["C018"] = data.nProfilType;
						dr["C019"] = data.nImageID;
						dr["C020"] = data.nDocID;
						dr["C022"] = data.nSynchronisation;
						dr["C024"] = data.sPrintPosX;
						dr["C025"] = data.sPrintPosY;
						dr["C026"] = data.nTemp3Desolder;
						dr["C027"] = data.nTempPipette;
						dr["C028"] = data.nTime4Desolder;
						dr["C029"] = data.nAutomation;
						dr.EndEdit();
					}
				}
				ad.Update(dt);
			}
			catch (Exception exc)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exc);

				return false;
			}
			return true;
		}

		public bool UpdateProfilDocID(SqlTransaction sqlTrans, uint nId, uint nDocId)
		{
			string statement = "Update " + TableName + " Set C020 = " + Convert.ToString(nDocId) + " Where C000 = " + Convert.ToString(nId);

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

		public bool UpdateProfilImageID(SqlTransaction sqlTrans, uint nId, uint nImageId)
		{
			string statement = "Update " + TableName + " Set C019 = " + Convert.ToString(nImageId) + " Where C000 = " + Convert.ToString(nId);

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

		public bool UpdatePrintPosition(SqlTransaction sqlTrans, uint nId, int nPosX, int nPosY)
		{
			// C024 and C025 are varchar columns, and the integers are written as unquoted numbers:
			// -5 and 12 give "Set C024 = -5, C025 = 12" and are stored as their text.
			string statement = "Update " + TableName + " Set C024 = " + Convert.ToString(nPosX) + ", C025 = " + Convert.ToString(nPosY) + "  Where C000 = " + Convert.ToString(nId);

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

		public bool UpdateCalibrationValue(SqlTransaction sqlTrans, uint nId, uint nCalValue)
		{
			string statement = "Update " + TableName + " Set C004 = " + Convert.ToString(nCalValue) + " Where C000 = " + Convert.ToString(nId);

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
		/// The caller's condition is inserted as given, so it must be a complete SQL predicate such
		/// as "C018 = 1". Rows come back sorted by C001, C002 and C003.
		/// </summary>
		public DataTable GetQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
		{
			string statement = String.Format(@"Select * From {0} Where {1} order by C001, C002, C003", TableName, sWhereStatement);

			return this.GetDataTableFromSqlStatement(sqlTrans, statement);
		}

		/// <summary>
		/// Migrates every row for the automation column in one pass and writes all changes with a
		/// single Update. A failure on any row, such as a NULL in C018 that Convert.ToUInt32
		/// rejects, therefore leaves the table unchanged by this method.
		/// </summary>
		public bool UpdateTableValuesForNewAutomation(SqlTransaction sqlTrans)
		{
			string statement = String.Format(@"SELECT * From {0}", TableName);

			try
			{
				SqlCommand cmd = new SqlCommand(statement, sqlTrans.Connection, sqlTrans);
				SqlDataAdapter ad = new SqlDataAdapter(cmd);
				new SqlCommandBuilder(ad);

				DataTable dt = new DataTable(TableName);
				ad.Fill(dt);

				foreach (DataRow dr in dt.Rows)
				{
					uint nProfilType = Convert.ToUInt32(dr["C018"]);

					dr.BeginEdit();
					// Profile type 0 maps to the SolderAutomationSolder constant; any other type
					// is copied as the automation value, so type 2 gives C029 = 2.
					if (nProfilType == 0)
						dr["C029"] = ProfilDataObj.SolderAutomationSolder;
					else
						dr["C029"] = nProfilType;

					dr["C022"] = 0;
					// Desolder and pipette values that are still NULL start from their soldering
					// counterparts: C026 from C012, C027 from C013 and C028 from C008. Values
					// already present are kept.
					if (dr["C026"] == DBNull.Value)
						dr["C026"] = dr["C012"];
					if (dr["C027"] == DBNull.Value)
						dr["C027"] = dr["C013"];
					if (dr["C028"] == DBNull.Value)
						dr["C028"] = dr["C008"];

					dr.EndEdit();
				}

				ad.Update(dt);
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
