/*
 * Maps profile records to table rows and back, and builds the statements that create and upgrade
 * the table. Instance methods build SQL from the inherited TableName, and the constructor taking a
 * name lets a subclass point them at its own table. The static builders cannot see TableName, so
 * they format with the fixed _tableName. Inserts and full-row updates fill a DataSet through a
 * SqlDataAdapter and let a SqlCommandBuilder derive the write, while single-column changes send a
 * plain UPDATE through the shared helper, all on the caller's SqlTransaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;
using LanreRia;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class SolderProfilTable : PridanexTableBase
    {
        private const string _tableName = "T_PRO_Profil";
        private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

        /// <summary>
        /// Used by the template table so that every instance method here works against that table.
        /// </summary>
        public SolderProfilTable(string tablename)
            : base(tablename)
        {
        }

        public SolderProfilTable()
            : base("T_PRO_Profil")
        {
        }

        /// <summary>
        /// Virtual so that a derived table can declare its own layout; here GUID sits second,
        /// C024/C025 hold print positions as text, and C022/C023 are reserved.
        /// </summary>
        public virtual string GetCreationString()
        {
            string tableCreationString = "CREATE TABLE " + TableName + " (";

            tableCreationString += "C000 bigint PRIMARY KEY,";     // ID
            tableCreationString += "GUID varchar(36),";            // UUID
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
            tableCreationString += "C022 bigint,";     // Reserved
            tableCreationString += "C023 bigint,";     // Reserved

            tableCreationString += "C024 varchar(20),";     // Print X position of ID
            tableCreationString += "C025 varchar(20),";     // Print Y position of ID
            tableCreationString += "C026 bigint,";          // column has origin T_PRO_ProfilTemplate; temp 3 desoldering 
            tableCreationString += "C027 bigint,";          // column has origin T_PRO_ProfilTemplate; temp pipette 
            tableCreationString += "C028 bigint,";          // column has origin T_PRO_ProfilTemplate; time 4 desoldering 
            tableCreationString += "C029 bigint";          // column has origin T_PRO_ProfilTemplate; Automation 

            tableCreationString += ")";

            return tableCreationString;
        }

        /// <summary>
        /// Returns the ALTER that adds the columns introduced at a schema version, or an empty
        /// string for versions with no change (2 to 5, and above 8). For example, version 8 gives
        /// "ALTER table T_PRO_Profil add C029 bigint".
        /// </summary>
        public static string GetTableAlterString(int version)
        {
            string alterString = string.Empty;
            string alterStatement = string.Empty;

            switch (version)
            {
                case 1: // altere T_PRO_Profil_ table appropriately
                    alterString = "C024 varchar(20), C025 varchar(20)"; // reserved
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
        /// Only versions 1 and 4 produce a statement. It has no WHERE clause, so it rewrites every
        /// row; for example, version 4 resets all calibration values to the default.
        /// </summary>
        public static string GetTableUpdateString(int version)
        {
            string updateString = string.Empty;
            string updateStatement = string.Empty;

            switch (version)
            {
                case 1: // set default value for print position
                    updateString = "C017 = 0, C022 = 0, C023 = 0, C024 = '±0', C025 = '±0'"; // reserved
                    break;
                case 4:
                    updateString = string.Format("C004 = {0}", Convert.ToString(PridanexConstants.DefaultCalibrationValue)); // Calibration value
                    break;
            }

            if (string.IsNullOrEmpty(updateString))
                return string.Empty;

            updateStatement = string.Format("UPDATE {0} Set {1}", _tableName, updateString);

            return updateStatement;
        }

        /// <summary>
        /// Resets C004 only when it lies strictly outside the bounds, so values equal to a bound
        /// are kept. A NULL C004 satisfies neither comparison and is left as is.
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

        /// <summary>
        /// Returns the new key, or 0 when any step fails, so callers test for 0 instead of
        /// catching.
        /// </summary>
        public uint InsertNewProfil(SqlTransaction sqlTrans, ProfilDataObj data)
        {
            uint nId = 0;
            string tempTableName = _helper.GetUniqueTempTableName();
            try
            {
                // ersten freien Index holen und 1 erhoehen
                _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref nId);
                nId++;

                // Only this result's column layout is needed. Filled rows stay Unchanged, so
                // Update inserts just the row added below.
                string sql = "SELECT * From " + TableName + " Where C000 > " +
                             Convert.ToString(nId);
                SqlCommand cmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                // The builder attaches itself to the adapter when constructed, so Update can
                // generate the INSERT even though the reference is discarded.
                new SqlCommandBuilder(adapter);

                DataSet dataSet = new DataSet(tempTableName);

                // AddWithKey loads the primary key into the DataTable schema along with the
                // columns.
                adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                adapter.Fill(dataSet, tempTableName);

                DataRow dr = dataSet.Tables[tempTableName].NewRow();

                dr["C000"] = nId;
                dr["GUID"] = GetGuid();

                // A null or empty name leaves the column unset, so the row stores NULL rather than
                // an empty string.
                if (!string.IsNullOrEmpty(data.sProfilName))
                    dr["C001"] = data.sProfilName;

                if (!string.IsNullOrEmpty(data.sBoardName))
                    dr["C002"] = data.sBoardName;

                if (!string.IsNullOrEmpty(data.sComponent))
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

                // C022 and C023 are never assigned, so new rows get NULL there.
                dr["C024"] = data.sPrintPosX;
                dr["C025"] = data.sPrintPosY;

                dr["C026"] = data.nTemp3Desolder;
                dr["C027"] = data.nTempPipette;
                dr["C028"] = data.nTime4Desolder;

                dr["C029"] = data.nAutomation;

                // Adding marks the row as Added, which is the state adapter.Update turns into an
                // INSERT.
                dataSet.Tables[tempTableName].Rows.Add(dr);

                // update record
                adapter.Update(dataSet, tempTableName);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, e);
                return 0;
            }
            return nId;
        }

        /// <summary>
        /// Copies the row with key nId into data and returns true; when no row matches, data is
        /// untouched and the result is still true. A NULL in any numeric column makes
        /// Convert.ToUInt32 throw, so the method returns false with data partly filled. NULL text
        /// columns become empty strings.
        /// </summary>
        public bool GetProfilById(SqlTransaction sqlTrans, uint nId, ref ProfilDataObj data)
        {
            SqlDataReader reader = null;
            try
            {
                string sql = "SELECT * From " + TableName + " Where C000 = " +
                             Convert.ToString(nId);
                SqlCommand cmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    data.nProfilID = Convert.ToUInt32(reader["C000"]);
                    data.Guid = Convert.ToString(reader["GUID"]);
                    data.sProfilName = Convert.ToString(reader["C001"]);
                    data.sBoardName = Convert.ToString(reader["C002"]);
                    data.sComponent = Convert.ToString(reader["C003"]);
                    data.nCalibrationValue = Convert.ToUInt32(reader["C004"]);
                    data.nTime1 = Convert.ToUInt32(reader["C005"]);
                    data.nTime2 = Convert.ToUInt32(reader["C006"]);
                    data.nTime3 = Convert.ToUInt32(reader["C007"]);
                    data.nTime4 = Convert.ToUInt32(reader["C008"]);

                    data.nTempInit = Convert.ToUInt32(reader["C009"]);
                    data.nTemp1 = Convert.ToUInt32(reader["C010"]);
                    data.nTemp2 = Convert.ToUInt32(reader["C011"]);
                    data.nTemp3 = Convert.ToUInt32(reader["C012"]);
                    data.nTempLiquid = Convert.ToUInt32(reader["C013"]);

                    data.nOrientationResID = Convert.ToUInt32(reader["C014"]);
                    data.nSensor = Convert.ToUInt32(reader["C015"]);
                    data.nAdapterResID = Convert.ToUInt32(reader["C016"]);
                    data.nHeadPos = Convert.ToUInt32(reader["C017"]);
                    data.nProfilType = Convert.ToUInt32(reader["C018"]);

                    data.nImageID = Convert.ToUInt32(reader["C019"]);
                    data.nDocID = Convert.ToUInt32(reader["C020"]);
                    data.nDeviceType = Convert.ToUInt32(reader["C021"]);

                    data.sPrintPosX = Convert.ToString(reader["C024"]);
                    data.sPrintPosY = Convert.ToString(reader["C025"]);

                    data.nTemp3Desolder = Convert.ToUInt32(reader["C026"]);
                    data.nTempPipette = Convert.ToUInt32(reader["C027"]);
                    data.nTime4Desolder = Convert.ToUInt32(reader["C028"]);

                    data.nAutomation = Convert.ToUInt32(reader["C029"]);
                }
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, e);

                return false;
            }
            finally
            {
                // Closing in finally frees the transaction's connection, which cannot run another
                // command while a reader is open on it.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Overwrites the row keyed by data.nProfilID but leaves C004, C021, C022, C023 and GUID as
        /// stored; calibration changes go through UpdateCalibrationValue. If no row matches, Update
        /// has nothing to send and the method still returns true.
        /// </summary>
        public bool UpdateProfilById(SqlTransaction sqlTrans, ProfilDataObj data)
        {
            string sql = "SELECT * From " + TableName + " Where C000 = " +
                         Convert.ToString(data.nProfilID);
            string tempTableName = _helper.GetUniqueTempTableName();
            try
            {
                SqlCommand cmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                SqlCommandBuilder builder = new SqlCommandBuilder();

                DataSet dataSet = new DataSet(tempTableName);

                adapter.Fill(dataSet, tempTableName);

                if (dataSet.Tables[tempTableName].Rows.Count > 0)
                {
                    DataRow dr = dataSet.Tables[tempTableName].Rows[0];

                    if (dr != null)
                    {
                        dr.BeginEdit();

                        // As on insert, empty names keep the stored text instead of clearing it.
                        if (!string.IsNullOrEmpty(data.sProfilName))
                            dr["C001"] = data.sProfilName;

                        if (!string.IsNullOrEmpty(data.sBoardName))
                            dr["C002"] = data.sBoardName;

                        if (!string.IsNullOrEmpty(data.sComponent))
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

                        dr["C024"] = data.sPrintPosX;
                        dr["C025"] = data.sPrintPosY;

                        dr["C026"] = data.nTemp3Desolder;
                        dr["C027"] = data.nTempPipette;
                        dr["C028"] = data.nTime4Desolder;

                        dr["C029"] = data.nAutomation;

                        dr.EndEdit();
                    }
                }

                // Attaching the adapter before Update lets the builder derive the UPDATE command
                // from the selected columns and the table's key.
                builder.DataAdapter = adapter;
                adapter.Update(dataSet, tempTableName);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, e);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Changes one column of one profile; a missing row is not an error and still returns true,
        /// as in the image, print-position and calibration updates below.
        /// </summary>
        public bool UpdateProfilDocID(SqlTransaction sqlTrans, uint nId, uint nDocId)
        {
            string sql = "Update " + TableName + " Set C020 = " + Convert.ToString(nDocId) +
                         " Where C000 = " + Convert.ToString(nId);
            try
            {
                _helper.ExecuteDatabaseStatement(sqlTrans, sql);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            return true;
        }

        public bool UpdateProfilImageID(SqlTransaction sqlTrans, uint nId, uint nImageId)
        {
            string sql = "Update " + TableName + " Set C019 = " +
                         Convert.ToString(nImageId) + " Where C000 = " + Convert.ToString(nId);
            try
            {
                _helper.ExecuteDatabaseStatement(sqlTrans, sql);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            return true;
        }

        public bool UpdatePrintPosition(SqlTransaction sqlTrans, uint nId, int nPosX, int nPosY)
        {
            // The integers go unquoted into varchar columns and the server converts them to text;
            // for example, nPosX = -5 stores '-5', not the '±0' form set by the version 1 update.
            string sql = "Update " + TableName + " Set C024 = " + Convert.ToString(nPosX) +
                         ", C025 = " + Convert.ToString(nPosY) + "  Where C000 = " + Convert.ToString(nId);
            try
            {
                _helper.ExecuteDatabaseStatement(sqlTrans, sql);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            return true;
        }

        public bool UpdateCalibrationValue(SqlTransaction sqlTrans, uint nId, uint nCalValue)
        {
            string sql = "Update " + TableName + " Set C004 = " + Convert.ToString(nCalValue) +
                         " Where C000 = " + Convert.ToString(nId);
            try
            {
                _helper.ExecuteDatabaseStatement(sqlTrans, sql);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// sWhereStatement must be a complete SQL condition and is inserted verbatim after WHERE;
        /// rows come back sorted by profile, board and component name.
        /// </summary>
        public DataTable GetQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
        {
            string sql = String.Format("Select * From {0} Where {1} order by C001, C002, C003", TableName,
                sWhereStatement);
            SqlCommand sqlcmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
            return _helper.GetStatementResultDataTableFromSql(sqlcmd);
        }

        /// <summary>
        /// For every row, profile type 0 gets SolderAutomationSolder in C029, and any other type is
        /// copied into C029 unchanged. C026, C027 and C028 are filled from temp 3, temp liquid and
        /// time 4 only where still NULL, so a rerun keeps values set since, but C029 is rewritten
        /// each time. Example: C018 = 2, C012 = 350 and C026 NULL give C029 = 2 and C026 = 350.
        /// </summary>
        public bool UpdateTableValuesForNewAutomation(SqlTransaction sqlTrans)
        {
            string sql = String.Format("SELECT * From {0}", TableName);
            string tempTableName = _helper.GetUniqueTempTableName();

            try
            {
                SqlCommand cmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                SqlCommandBuilder builder = new SqlCommandBuilder();

                DataSet dataSet = new DataSet(tempTableName);

                adapter.Fill(dataSet, tempTableName);

                foreach (DataRow dataRow in dataSet.Tables[tempTableName].Rows)
                {
                    // A NULL profile type throws here, which abandons the whole pass before
                    // anything is written and returns false.
                    uint profileType = Convert.ToUInt32(dataRow["C018"]);
                    dataRow.BeginEdit();

                    if (profileType == 0)
                    {
                        dataRow["C029"] = ProfilDataObj.SolderAutomationSolder;
                    }
                    else
                    {
                        dataRow["C029"] = profileType; // For combo and desolder profiles
                    }

                    if (dataRow["C026"] == DBNull.Value)
                    {
                        dataRow["C026"] = dataRow["C012"];
                    }

                    if (dataRow["C027"] == DBNull.Value)
                    {
                        dataRow["C027"] = dataRow["C013"];
                    }

                    if (dataRow["C028"] == DBNull.Value)
                    {
                        dataRow["C028"] = dataRow["C008"];
                    }

                    dataRow.EndEdit();
                }

                // The builder is attached only now; it still derives the UPDATE from the filled
                // schema when Update runs.
                builder.DataAdapter = adapter;
                adapter.Update(dataSet, tempTableName);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, e);
                return false;
            }

            return true;
        }
    }
}
