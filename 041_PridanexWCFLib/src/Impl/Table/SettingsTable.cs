/*
 * Stores string settings grouped under a settings code of up to three characters, reading and
 * writing one row per code with up to twelve values in C002 to C013. Reading looks up the code
 * with a parameterised query and turns NULL columns into empty strings. Writing updates the row
 * for the code, or inserts one with the next id from the helper if there is none. Both run on the
 * caller's SqlTransaction; a failed read returns null and a failed write returns false, with the
 * exception sent to the logger service.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class SettingsTable : PridanexTableBase
    {
        #region Private Member

        private const string _tableName = "T_PRO_Settings";
        /// <summary>
        /// Used only for the validation messages in WriteSettingsByCode; exceptions go through
        /// LoggerService instead.
        /// </summary>
        private readonly LogWriter _logger = LoggerService.Instance.GetLogger();
        private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

        #endregion

        #region C-Tor / D-Tor
        public SettingsTable()
            : base(_tableName)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// C001 holds the code and is the lookup key for both methods, though the DDL puts no
        /// unique constraint on it. A code longer than three characters does not fit the column.
        /// </summary>
        public string GetCreationString()
        {
            string retString = "CREATE TABLE " + this.TableName + " (";
            retString += "C000 bigint PRIMARY KEY,";
            retString += "C001 varchar(3) not null,";
            retString += "C002 varchar(255) NULL,";
            retString += "C003 varchar(255) NULL,";
            retString += "C004 varchar(255) NULL,";
            retString += "C005 varchar(255) NULL,";
            retString += "C006 varchar(255) NULL,";
            retString += "C007 varchar(255) NULL,";
            retString += "C008 varchar(255) NULL,";
            retString += "C009 varchar(255) NULL,";
            retString += "C010 varchar(255) NULL,";
            retString += "C011 varchar(255) NULL,";
            retString += "C012 varchar(255) NULL,";
            retString += "C013 varchar(255) NULL";
            retString += ")";

            return retString;
        }

        /// <summary>
        /// Bestimmt anhand der Settings Code die darin enthaltenen Settings.
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="settingcode"></param>
        /// <returns></returns>
        public SettingsObj GetSettingsFromCode(SqlTransaction sqlTrans, string settingcode)
        {
            // Bereite Datenobject für Ergebnis vor
            SettingsObj result = new SettingsObj();
            // Declared outside the try block so the finally block can close it after an exception.
            SqlDataReader sqlDataReader = null;

            try
            {
                string SQLStmt = "SELECT * From " + TableName + " Where C001 = @settings_code";
                SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);
                // The code is sent as a parameter, so its value is never joined into the SQL text.
                sqlCommand.Parameters.AddWithValue("@settings_code", settingcode);
                sqlDataReader = sqlCommand.ExecuteReader();

                // Only the first matching row is read. With no match, a default object comes back
                // rather than null, which keeps "not found" apart from the null returned on
                // failure.
                if (sqlDataReader.Read())
                {
                    // ProfilId is filled from the row key C000.
                    result.ProfilId = Convert.ToUInt32(sqlDataReader["C000"]);
                    // Echoes the argument rather than the stored column.
                    result.SettingCode = settingcode;
                    // A NULL column becomes "", so callers never see DBNull or null in the twelve
                    // settings.
                    result.Setting0 = sqlDataReader["C002"] != DBNull.Value ? sqlDataReader["C002"].ToString() : "";
                    result.Setting1 = sqlDataReader["C003"] != DBNull.Value ? sqlDataReader["C003"].ToString() : "";
                    result.Setting2 = sqlDataReader["C004"] != DBNull.Value ? sqlDataReader["C004"].ToString() : "";
                    result.Setting3 = sqlDataReader["C005"] != DBNull.Value ? sqlDataReader["C005"].ToString() : "";
                    result.Setting4 = sqlDataReader["C006"] != DBNull.Value ? sqlDataReader["C006"].ToString() : "";
                    result.Setting5 = sqlDataReader["C007"] != DBNull.Value ? sqlDataReader["C007"].ToString() : "";
                    result.Setting6 = sqlDataReader["C008"] != DBNull.Value ? sqlDataReader["C008"].ToString() : "";
                    result.Setting7 = sqlDataReader["C009"] != DBNull.Value ? sqlDataReader["C009"].ToString() : "";
                    result.Setting8 = sqlDataReader["C010"] != DBNull.Value ? sqlDataReader["C010"].ToString() : "";
                    result.Setting9 = sqlDataReader["C011"] != DBNull.Value ? sqlDataReader["C011"].ToString() : "";
                    result.Setting10 = sqlDataReader["C012"] != DBNull.Value ? sqlDataReader["C012"].ToString() : "";
                    result.Setting11 = sqlDataReader["C013"] != DBNull.Value ? sqlDataReader["C013"].ToString() : "";
                }
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                // Null on an exception, unlike the default object returned when the code is not
                // found.
                return null;
            }
            finally
            {
                // The reader must be closed so later commands on this connection can run.
                if (sqlDataReader != null && sqlDataReader.IsClosed == false)
                {
                    sqlDataReader.Close();
                }
            }

            return result;
        }

        public bool WriteSettingsByCode(SqlTransaction sqlTrans, SettingsObj data)
        {
            // A null or empty code is rejected before any database access; nothing is written and
            // false is returned.
            if (string.IsNullOrEmpty(data.SettingCode))
            {
                _logger.WriteMessage("Error", "Exception: SettingsTable.UpdateSettingsRow");
                _logger.WriteMessage("Error", "No valid settings code");
                return false;
            }

            string SQLStmt = string.Format("SELECT * From {0} Where C001 = @settings_code", TableName);
            string tableTempName = _helper.GetUniqueTempTableName();

            try
            {
                SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);
                // The same parameter binding is used both to fill the DataSet and to build the
                // commands.
                sqlCommand.Parameters.AddWithValue("@settings_code", data.SettingCode);
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                // The bound builder supplies the INSERT or UPDATE command used by the final
                // Update.
                SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                DataSet sqlDataSet = new DataSet(tableTempName);
                adapter.Fill(sqlDataSet, tableTempName);

                // If several rows share the code, only the first one is updated.
                if (sqlDataSet.Tables[tableTempName].Rows.Count > 0)
                {
                    DataRow modifiedRow = sqlDataSet.Tables[tableTempName].Rows[0];

                    if (modifiedRow != null)
                    {
                        modifiedRow.BeginEdit();

                        modifiedRow["C002"] = data.Setting0;
                        modifiedRow["C003"] = data.Setting1;
                        modifiedRow["C004"] = data.Setting2;
                        modifiedRow["C005"] = data.Setting3;
                        modifiedRow["C006"] = data.Setting4;
                        modifiedRow["C007"] = data.Setting5;
                        modifiedRow["C008"] = data.Setting6;
                        modifiedRow["C009"] = data.Setting7;
                        modifiedRow["C010"] = data.Setting8;
                        modifiedRow["C011"] = data.Setting9;
                        modifiedRow["C012"] = data.Setting10;
                        modifiedRow["C013"] = data.Setting11;

                        modifiedRow.EndEdit();
                    }
                }
                else
                {
                    // A new id is taken only on the insert path; for example, if the helper yields
                    // 5 the new row gets 6.
                    uint uId = 0;
                    _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref uId);
                    uId++;

                    DataRow row = sqlDataSet.Tables[tableTempName].NewRow();
                    row["C000"] = uId;
                    row["C001"] = data.SettingCode;
                    row["C002"] = data.Setting0;
                    row["C003"] = data.Setting1;
                    row["C004"] = data.Setting2;
                    row["C005"] = data.Setting3;
                    row["C006"] = data.Setting4;
                    row["C007"] = data.Setting5;
                    row["C008"] = data.Setting6;
                    row["C009"] = data.Setting7;
                    row["C010"] = data.Setting8;
                    row["C011"] = data.Setting9;
                    row["C012"] = data.Setting10;
                    row["C013"] = data.Setting11;

                    sqlDataSet.Tables[tableTempName].Rows.Add(row);
                }

                // Sends either the modified row or the added row in the caller's transaction.
                adapter.Update(sqlDataSet, tableTempName);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                // Any failure, including one raised during Update, returns false after logging.
                return false;
            }

            return true;
        }

        #endregion
    }
}
