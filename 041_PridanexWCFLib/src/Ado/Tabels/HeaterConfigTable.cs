/*
 * Maps heater configuration rows, one per zone of a solder profile, between a SQL Server table and
 * HeaterConfigDataObj objects. Every data method runs inside a SqlTransaction supplied by the
 * caller and uses its connection, so the caller decides whether to commit or roll back. Inserts
 * and updates go through a SqlDataAdapter whose write command a SqlCommandBuilder derives from the
 * SELECT. Reads use a SqlDataReader and share GetDataFromReader for the column mapping. Failures
 * are logged through LoggerService and returned as 0, false, null or a partial list rather than
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class HeaterConfigTable : PridanexTableBase
    {
        /// <summary>
        /// Lets a caller put the same column layout under another table name; the parameterless
        /// constructor uses T_PRO_HeaterConfig.
        /// </summary>
        public HeaterConfigTable(string tablename)
            : base(tablename)
        { }


        public HeaterConfigTable()
            : base("T_PRO_HeaterConfig")
        { }

        /// <summary>
        /// Returns the CREATE TABLE statement for TableName. The columns keep the generic names
        /// C000 to C013, and their meaning is found only in the trailing comments and in the field
        /// mapping below. The last column has no comma, so the closing parenthesis forms valid SQL.
        /// </summary>
        public string GetCreationString()
        {
            string sSql = "CREATE TABLE " + this.TableName + " (";

            sSql += "C000 bigint PRIMARY KEY,"; //Primärschlüssel
            sSql += "C001 bigint,"; //ID des Lotprofils
            sSql += "C002 bigint,"; //Zone
            sSql += "C003 bit,"; //bTopHeater1Enable
            sSql += "C004 bit,"; //bTopHeater2Enable
            sSql += "C005 bit,"; //bBotHeater1Enable
            sSql += "C006 bit,"; //bBotHeater2Enable
            sSql += "C007 bit,"; //bBotHeater3Enable
            sSql += "C008 bigint,"; //nBoostBotHeater1
            sSql += "C009 bigint,"; //nBoostBotHeater2
            sSql += "C010 bigint,"; //nBoostBotHeater3
            sSql += "C011 bigint,"; //nControlMode
            sSql += "C012 bigint,"; //nFanSpeed
            sSql += "C013 bigint"; //nBalance
            sSql += ")";
            return sSql;
        }

        /// <summary>
        /// Adds one heater configuration for a profile and returns its new primary key, or 0 when
        /// anything throws, so 0 is the failure marker callers must check. The key comes from the
        /// base class method GetNextPrimaryId and is written explicitly into C000.
        /// </summary>
        public uint InsertNewConfig(SqlTransaction sqlTrans, uint nSolderProfilId, LanreRia.DataObjects.HeaterConfigDataObj data)
        {
            uint nID = 0;
            try
            {
                nID = this.GetNextPrimaryId(sqlTrans);

                // Fill loads the rows whose key is above the reserved ID, together with the column
                // schema; the SqlCommandBuilder derives the INSERT from this same SELECT.
                string sSql = "SELECT * From " + this.TableName;
                sSql += " Where C000 > " + Convert.ToString(nID);

                SqlCommand command = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                SqlCommandBuilder builder = new SqlCommandBuilder(dataAdapter);

                DataTable table = new DataTable(this.TableName);
                // AddWithKey also copies the primary key and column types onto the DataTable
                // before NewRow builds a row from that schema.
                dataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                dataAdapter.Fill(table);

                DataRow newRow = table.NewRow();
                newRow["C000"] = nID;
                newRow["C001"] = nSolderProfilId;
                newRow["C002"] = data.nZone;
                newRow["C003"] = data.bTopHeater1Enable;
                newRow["C004"] = data.bTopHeater2Enable;
                newRow["C005"] = data.bBotHeater1Enable;
                newRow["C006"] = data.bBotHeater2Enable;
                newRow["C007"] = data.bBotHeater3Enable;
                newRow["C008"] = data.nBoostBotHeater1;
                newRow["C009"] = data.nBoostBotHeater2;
                newRow["C010"] = data.nBoostBotHeater3;
                newRow["C011"] = data.nControlMode;
                newRow["C012"] = data.nFanSpeed;
                newRow["C013"] = data.nBalance;
                // Update sends an INSERT only for rows in the Added state, so only this new row is
                // written and the filled rows stay untouched.
                table.Rows.Add(newRow);

                dataAdapter.Update(table);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }

            return nID;
        }

        /// <summary>
        /// Reads the single row whose primary key equals nId and returns it, or null when no row
        /// matches or the query throws.
        /// </summary>
        public LanreRia.DataObjects.HeaterConfigDataObj GetHeaterConfigById(SqlTransaction sqlTrans, uint nId)
        {
            LanreRia.DataObjects.HeaterConfigDataObj data = null;
            SqlDataReader reader = null;
            try
            {
                string sql = "SELECT * From " + this.TableName;
                sql += " Where C000 = " + Convert.ToString(nId) + " order by C002";

                SqlCommand command = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
                reader = command.ExecuteReader();
                // Only the first row is read; since C000 is the primary key, at most one row can
                // match.
                if (reader.Read())
                {
                    data = GetDataFromReader(reader);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // The reader is closed in finally because it holds the transaction's connection;
                // while it stays open, further commands on that connection typically fail unless
                // multiple active result sets are enabled.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return data;
        }

        /// <summary>
        /// Returns every zone row of one profile, sorted by zone (C002). The list is never null. It
        /// is empty when nothing matches, and if reading throws partway it holds the rows read
        /// before the failure.
        /// </summary>
        public List<LanreRia.DataObjects.HeaterConfigDataObj> GetHeaterConfigBySolderProfilId(SqlTransaction sqlTrans, uint nSolderProfilId)
        {
            List<LanreRia.DataObjects.HeaterConfigDataObj> data = new List<LanreRia.DataObjects.HeaterConfigDataObj>();
            SqlDataReader reader = null;
            try
            {
                string sql = String.Format("SELECT * From {0} Where C001 = {1} order by C002", this.TableName, Convert.ToString(nSolderProfilId));

                SqlCommand command = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    data.Add(GetDataFromReader(reader));
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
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
        /// Holds the row-to-object mapping shared by both read methods, and does not copy C001, the
        /// profile ID. A NULL column or a bigint outside the uint range makes Convert throw, and
        /// the calling method catches and logs that.
        /// </summary>
        private LanreRia.DataObjects.HeaterConfigDataObj GetDataFromReader(SqlDataReader reader)
        {
            LanreRia.DataObjects.HeaterConfigDataObj data = new LanreRia.DataObjects.HeaterConfigDataObj();
            data.nConfigID = Convert.ToUInt32(reader["C000"]);
            data.nZone = Convert.ToUInt32(reader["C002"]);
            data.bTopHeater1Enable = Convert.ToBoolean(reader["C003"]);
            data.bTopHeater2Enable = Convert.ToBoolean(reader["C004"]);
            data.bBotHeater1Enable = Convert.ToBoolean(reader["C005"]);
            data.bBotHeater2Enable = Convert.ToBoolean(reader["C006"]);
            data.bBotHeater3Enable = Convert.ToBoolean(reader["C007"]);
            data.nBoostBotHeater1 = Convert.ToUInt32(reader["C008"]);
            data.nBoostBotHeater2 = Convert.ToUInt32(reader["C009"]);
            data.nBoostBotHeater3 = Convert.ToUInt32(reader["C010"]);
            data.nControlMode = Convert.ToUInt32(reader["C011"]);
            data.nFanSpeed = Convert.ToUInt32(reader["C012"]);
            data.nBalance = Convert.ToUInt32(reader["C013"]);

            return data;
        }

        /// <summary>
        /// Overwrites the settings of an existing zone row, found by profile ID in C001 and zone in
        /// C002 rather than by primary key. The key, profile and zone columns stay unchanged, and
        /// only the first matching row is edited.
        /// </summary>
        public bool UpdateConfigById(SqlTransaction sqlTrans, uint nSolderProfilId, LanreRia.DataObjects.HeaterConfigDataObj data)
        {
            string sSql = "SELECT * From " + this.TableName;
            sSql += " Where C001 = " + Convert.ToString(nSolderProfilId) + " and C002 = " + Convert.ToString(data.nZone);

            try
            {
                SqlCommand command = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                SqlCommandBuilder builder = new SqlCommandBuilder(dataAdapter);

                DataTable table = new DataTable(this.TableName);
                dataAdapter.Fill(table);

                if (table.Rows.Count > 0)
                {
                    DataRow row = table.Rows[0];
                    row.BeginEdit();
                    row["C003"] = data.bTopHeater1Enable;
                    row["C004"] = data.bTopHeater2Enable;
                    row["C005"] = data.bBotHeater1Enable;
                    row["C006"] = data.bBotHeater2Enable;
                    row["C007"] = data.bBotHeater3Enable;
                    row["C008"] = data.nBoostBotHeater1;
                    row["C009"] = data.nBoostBotHeater2;
                    row["C010"] = data.nBoostBotHeater3;
                    row["C011"] = data.nControlMode;
                    row["C012"] = data.nFanSpeed;
                    row["C013"] = data.nBalance;
                    row.EndEdit();
                }

                // When no row matched, the table holds no changes, Update writes nothing and the
                // method still returns true; false comes only from an exception.
                dataAdapter.Update(table);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Deletes all zone rows of one profile by C001 in a single statement; false means
        /// ExecuteDatabaseStatement reported failure or the call threw.
        /// </summary>
        public bool DeleteConfigBySolderId(SqlTransaction sqlTrans, uint nId)
        {
            string sql = "DELETE From " + this.TableName;
            sql += " Where C001 = " + Convert.ToString(nId);

            try
            {
                if (!this.ExecuteDatabaseStatement(sqlTrans, sql)) return false;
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
