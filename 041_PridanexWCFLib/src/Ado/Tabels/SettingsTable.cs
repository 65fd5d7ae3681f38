/*
 * Stores groups of up to twelve text settings. Each group is identified by a short code in C001
 * and a numeric key in C000. Reads and writes look the group up by code through a SQL parameter
 * and run in the caller's transaction. WriteSettingsByCode edits the existing row for a code, or
 * creates one with a key from GetNextPrimaryId. GetSettingsFromCode returns the values with
 * database NULLs turned into empty strings.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Services;


namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class SettingsTable : PridanexTableBase
    {
        public SettingsTable()
            : base("T_PRO_Settings")
        { }

        /// <summary>
        /// C001 is limited to three characters and cannot be NULL. The twelve setting columns
        /// accept NULL and up to 255 characters each.
        /// </summary>
        public string GetCreationString()
        {
            string sSql = "CREATE TABLE " + this.TableName + " (";

            sSql += "C000 bigint PRIMARY KEY,"; //ID
            sSql += "C001 varchar(3) not null,"; //SettingCode
            sSql += "C002 varchar(255) NULL,"; //Setting00
            sSql += "C003 varchar(255) NULL,"; //Setting01
            sSql += "C004 varchar(255) NULL,"; //Setting02
            sSql += "C005 varchar(255) NULL,"; //Setting03
            sSql += "C006 varchar(255) NULL,"; //Setting04
            sSql += "C007 varchar(255) NULL,"; //Setting05
            sSql += "C008 varchar(255) NULL,"; //Setting06
            sSql += "C009 varchar(255) NULL,"; //Setting07
            sSql += "C010 varchar(255) NULL,"; //Setting08
            sSql += "C011 varchar(255) NULL,"; //Setting09
            sSql += "C012 varchar(255) NULL,"; //Setting10
            sSql += "C013 varchar(255) NULL"; //Setting11
            sSql += ")";
            return sSql;
        }

        /// <summary>
        /// Returns the settings for a code. A code with no row yields a new, unfilled SettingsObj
        /// rather than null, so null means only that an exception was logged.
        /// </summary>
        public SettingsObj GetSettingsFromCode(SqlTransaction sqlTrans, string settingcode)
        {
            SettingsObj data = new SettingsObj();
            SqlDataReader reader = null;
            try
            {
                string sql = "SELECT * From " + this.TableName + " Where C001 = @settings_code";
                SqlCommand command = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
                // The code goes in as a parameter, so its text never becomes part of the SQL
                // string.
                command.Parameters.AddWithValue("@settings_code", settingcode);
                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    // The row key is exposed as ProfilId on the returned object.
                    data.ProfilId = Convert.ToUInt32(reader["C000"]);
                    data.SettingCode = settingcode;
                    // A NULL column becomes an empty string, so callers never see DBNull in these
                    // fields.
                    data.Setting0 = reader["C002"] != DBNull.Value ? reader["C002"].ToString() : "";
                    data.Setting1 = reader["C003"] != DBNull.Value ? reader["C003"].ToString() : "";
                    data.Setting2 = reader["C004"] != DBNull.Value ? reader["C004"].ToString() : "";
                    data.Setting3 = reader["C005"] != DBNull.Value ? reader["C005"].ToString() : "";
                    data.Setting4 = reader["C006"] != DBNull.Value ? reader["C006"].ToString() : "";
                    data.Setting5 = reader["C007"] != DBNull.Value ? reader["C007"].ToString() : "";
                    data.Setting6 = reader["C008"] != DBNull.Value ? reader["C008"].ToString() : "";
                    data.Setting7 = reader["C009"] != DBNull.Value ? reader["C009"].ToString() : "";
                    data.Setting8 = reader["C010"] != DBNull.Value ? reader["C010"].ToString() : "";
                    data.Setting9 = reader["C011"] != DBNull.Value ? reader["C011"].ToString() : "";
                    data.Setting10 = reader["C012"] != DBNull.Value ? reader["C012"].ToString() : "";
                    data.Setting11 = reader["C013"] != DBNull.Value ? reader["C013"].ToString() : "";
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return data;
        }

        /// <summary>
        /// Saves all twelve settings of data under its code. It returns false before any database
        /// access when the code is null or empty.
        /// </summary>
        public bool WriteSettingsByCode(SqlTransaction sqlTrans, SettingsObj data)
        {
            if (string.IsNullOrEmpty(data.SettingCode))
            {
                return false;
            }

            string sSql = string.Format("SELECT * From {0} Where C001 = @settings_code", this.TableName);

            try
            {
                SqlCommand command = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                command.Parameters.AddWithValue("@settings_code", data.SettingCode);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                SqlCommandBuilder builder = new SqlCommandBuilder(dataAdapter);

                DataTable table = new DataTable(this.TableName);
                // Fill runs without AddWithKey. If several rows carry the same code, all of them
                // are loaded, and only the first one returned is edited below.
                dataAdapter.Fill(table);
                if (table.Rows.Count > 0)
                {
                    DataRow row = table.Rows[0];
                    if(row != null)
                    {
                        row.BeginEdit();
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
                        row.EndEdit();
                    }
                }
                else
                {
                    // A new key is fetched only on this insert path, so updating an existing code
                    // does not request one.
                    uint id = this.GetNextPrimaryId(sqlTrans);

                    DataRow newRow = table.NewRow();
                    newRow["C000"] = id;
                    newRow["C001"] = data.SettingCode;
                    newRow["C002"] = data.Setting0;
                    newRow["C003"] = data.Setting1;
                    newRow["C004"] = data.Setting2;
                    newRow["C005"] = data.Setting3;
                    newRow["C006"] = data.Setting4;
                    newRow["C007"] = data.Setting5;
                    newRow["C008"] = data.Setting6;
                    newRow["C009"] = data.Setting7;
                    newRow["C010"] = data.Setting8;
                    newRow["C011"] = data.Setting9;
                    newRow["C012"] = data.Setting10;
                    newRow["C013"] = data.Setting11;

                    table.Rows.Add(newRow);
                }
                // Update turns the edited row into an UPDATE or the new row into an INSERT. Any
                // server error is logged, and the method returns false.
                dataAdapter.Update(table);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }
    }
}
