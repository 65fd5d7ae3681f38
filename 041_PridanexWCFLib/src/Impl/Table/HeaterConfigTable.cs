/*
 * Stores per-zone heater settings. Each row is keyed by a bigint id in C000, linked to a solder
 * profile through C001, and holds its zone in C002. To insert, the code takes the next id from the
 * SQL helper, adds a row to a DataSet that has only been filled for its schema, and writes it back
 * through an SqlDataAdapter whose commands come from an SqlCommandBuilder. Rows are read by id or
 * as all rows of one profile in zone order, updated by profile and zone, and deleted per profile.
 * The data methods run inside the caller's SqlTransaction; they log exceptions and report failure
 * as 0, false or a default result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
    /// <summary>
    /// The table name is held by the base class, so every method here acts on whichever table the
    /// constructor named.
    /// </summary>
    public class HeaterConfigTable : PridanexTableBase
    {
        #region Private Member

        /// <summary>
        /// Used only by the parameterless constructor; HeaterConfigTemplateTable passes its own
        /// name through the other constructor.
        /// </summary>
        private const string _tableName = "T_PRO_HeaterConfig";
        /// <summary>
        /// Taken once per instance from the shared service and used for new ids, temporary
        /// DataTable names and plain statement execution.
        /// </summary>
        private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

        #endregion

        #region C-Tor / D-Tor

        /// <summary>
        /// Lets a table with the same column layout but another name reuse all methods below, as
        /// HeaterConfigTemplateTable does.
        /// </summary>
        public HeaterConfigTable(string tablename)
            : base(tablename)
        {
        }

        public HeaterConfigTable()
            : base(_tableName)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The column order and types here must stay in line with the field mappings in the insert,
        /// read and update methods: C001 takes the profile id, C002 the zone, C003 to C007 the
        /// enable flags as bit, and C008 to C013 the numeric values as bigint.
        /// </summary>
        public string GetCreationString()
        {
            string retString = "CREATE TABLE " + this.TableName + " (";
            retString += "C000 bigint PRIMARY KEY,";
            retString += "C001 bigint,";
            retString += "C002 bigint,";
            retString += "C003 bit,";
            retString += "C004 bit,";
            retString += "C005 bit,";
            retString += "C006 bit,";
            retString += "C007 bit,";
            retString += "C008 bigint,";
            retString += "C009 bigint,";
            retString += "C010 bigint,";
            retString += "C011 bigint,";
            retString += "C012 bigint,";
            retString += "C013 bigint";
            retString += ")";

            return retString;
        }

        public uint InsertNewConfig(SqlTransaction sqlTrans, uint nSolderProfilId, HeaterConfigDataObj data)
        {
            // Passed by ref to the helper, which sets it before the increment below.
            uint uId = 0;
            string tableTempName = _helper.GetUniqueTempTableName();

            try
            {
                // The value the helper puts into uId is raised by one to form the new key; for
                // example 41 becomes 42.
                _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref uId);
                uId++;

                // With uId just above the stored maximum, this filter is normally matched by no
                // row, so Fill yields an empty table that still carries every column needed for
                // NewRow.
                string SQLStmt = "SELECT * From " + this.TableName + " Where C000 > " + Convert.ToString(uId);
                SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                // The builder, bound to the adapter, generates the INSERT command that Update
                // uses; without it Update has no command for the added row.
                SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                DataSet sqlDataSet = new DataSet(tableTempName);
                // AddWithKey also loads the primary key of C000 into the DataTable, so a duplicate
                // key would already be rejected in memory.
                adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                adapter.Fill(sqlDataSet, tableTempName);

                // The row exists only in the DataSet until Update is called.
                DataRow row = sqlDataSet.Tables[tableTempName].NewRow();
                row["C000"] = uId;
                row["C001"] = nSolderProfilId;
                row["C002"] = data.nZone;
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

                sqlDataSet.Tables[tableTempName].Rows.Add(row);
                // Sends the one added row to the database as an INSERT on the caller's
                // transaction.
                adapter.Update(sqlDataSet, tableTempName);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                // Any exception gives 0, so callers treat 0 as failure; the cause is only in the
                // log.
                return 0;
            }

            return uId;
        }

        /// <summary>
        /// Lese aus der Tabelle T_PRO_HeaterConfig in der DB alle Paramter aus der Zeile mit der übergebenen ID
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="nId"></param>
        /// <returns></returns>
        public HeaterConfigDataObj GetHeaterConfigById(SqlTransaction sqlTrans, uint nId)
        {
            // Bereite Datenobject für Ergebnis vor
            HeaterConfigDataObj result = new HeaterConfigDataObj();
            // Declared outside the try block so the finally block can close it even after an
            // exception.
            SqlDataReader sqlDataReader = null;

            try
            {
                // C000 is the primary key, so at most one row matches and the ORDER BY does not
                // change which row is read.
                string SQLStmt = "SELECT * From " + TableName + " Where C000 = " + Convert.ToString(nId) + " order by C002";
                SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);

                sqlDataReader = sqlCommand.ExecuteReader();

                // If no row matches, the freshly constructed object is returned unchanged, so
                // callers cannot tell "not found" from an error by the return value.
                if (sqlDataReader.Read())
                {
                    // C001, the profile id, is not copied into the result.
                    result.nConfigID = Convert.ToUInt32(sqlDataReader["C000"]);
                    result.nZone = Convert.ToUInt32(sqlDataReader["C002"]);
                    result.bTopHeater1Enable = Convert.ToBoolean(sqlDataReader["C003"]);
                    result.bTopHeater2Enable = Convert.ToBoolean(sqlDataReader["C004"]);
                    result.bBotHeater1Enable = Convert.ToBoolean(sqlDataReader["C005"]);
                    result.bBotHeater2Enable = Convert.ToBoolean(sqlDataReader["C006"]);
                    result.bBotHeater3Enable = Convert.ToBoolean(sqlDataReader["C007"]);
                    result.nBoostBotHeater1 = Convert.ToUInt32(sqlDataReader["C008"]);
                    result.nBoostBotHeater2 = Convert.ToUInt32(sqlDataReader["C009"]);
                    result.nBoostBotHeater3 = Convert.ToUInt32(sqlDataReader["C010"]);
                    result.nControlMode = Convert.ToUInt32(sqlDataReader["C011"]);
                    result.nFanSpeed = Convert.ToUInt32(sqlDataReader["C012"]);
                    result.nBalance = Convert.ToUInt32(sqlDataReader["C013"]);
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed, and the object is returned with whatever fields were
                // set before it.
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
            finally
            {
                // The reader must be closed before another command can read on the same connection
                // in this transaction.
                if (sqlDataReader != null && sqlDataReader.IsClosed == false)
                {
                    sqlDataReader.Close();
                }
            }

            return result;
        }
        /// <summary>
        /// Returns every zone row of one profile in ascending zone order, and an empty list if
        /// there are none or the query fails.
        /// </summary>
        public List<HeaterConfigDataObj> GetHeaterConfigBySolderProfilId(SqlTransaction sqlTrans, uint nSolderProfilId)
        {
            string SQLStmt = string.Format("SELECT * From {0} Where C001 = {1} order by C002", TableName, Convert.ToString(nSolderProfilId));
            // The name only labels the DataTable inside the DataSet; no command builder is needed
            // because nothing is written back.
            string tableTempName = _helper.GetUniqueTempTableName();

            List<HeaterConfigDataObj> heaterConfigList = new List<HeaterConfigDataObj>();
            try
            {
                SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                DataSet sqlDataSet = new DataSet(tableTempName);
                // All rows are loaded into memory before any conversion, so a conversion error
                // affects only the mapping loop.
                adapter.Fill(sqlDataSet, tableTempName);

                // Bereite Datenobject für Ergebnis vor
                HeaterConfigDataObj result;
                foreach (DataRow row in sqlDataSet.Tables[tableTempName].Rows)
                {
                    // The DDL allows NULLs in these columns; Convert throws on a NULL, which ends
                    // the loop and returns the list with only the rows converted so far.
                    result = new HeaterConfigDataObj()
                    {
                        nConfigID = Convert.ToUInt32(row["C000"]),
                        nZone = Convert.ToUInt32(row["C002"]),
                        bTopHeater1Enable = Convert.ToBoolean(row["C003"]),
                        bTopHeater2Enable = Convert.ToBoolean(row["C004"]),
                        bBotHeater1Enable = Convert.ToBoolean(row["C005"]),
                        bBotHeater2Enable = Convert.ToBoolean(row["C006"]),
                        bBotHeater3Enable = Convert.ToBoolean(row["C007"]),
                        nBoostBotHeater1 = Convert.ToUInt32(row["C008"]),
                        nBoostBotHeater2 = Convert.ToUInt32(row["C009"]),
                        nBoostBotHeater3 = Convert.ToUInt32(row["C010"]),
                        nControlMode = Convert.ToUInt32(row["C011"]),
                        nFanSpeed = Convert.ToUInt32(row["C012"]),
                        nBalance = Convert.ToUInt32(row["C013"])
                    };
                    heaterConfigList.Add(result);
                }
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
            
            return heaterConfigList;
        }

        /// <summary>
        /// Finds the row by profile id and zone, not by C000, and changes only the first match;
        /// C000 to C002 are left as they are. It returns true even when no row matches.
        /// </summary>
        public bool UpdateConfigById(SqlTransaction sqlTrans, uint nSolderProfilId, HeaterConfigDataObj data)
        {

            string SQLStmt = "SELECT * From " + this.TableName + " Where C001 = " + Convert.ToString(nSolderProfilId) +
                " and C002 = " + Convert.ToString(data.nZone); 
            string tableTempName = _helper.GetUniqueTempTableName();

            try
            {
                SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                // Created without an adapter here; it is bound at the step before Update, which is
                // when it supplies the UPDATE command.
                SqlCommandBuilder builder = new SqlCommandBuilder();
                DataSet sqlDataSet = new DataSet(tableTempName);
                adapter.Fill(sqlDataSet, tableTempName);

                // With no match nothing is marked modified, so the later Update writes nothing and
                // the method still returns true.
                if (sqlDataSet.Tables[tableTempName].Rows.Count > 0)
                {
                    DataRow modifiedRow = sqlDataSet.Tables[tableTempName].Rows[0];

                    if (modifiedRow != null)
                    {
                        // BeginEdit and EndEdit commit the eleven assignments as one change to the
                        // row's state.
                        modifiedRow.BeginEdit();
						
                        modifiedRow["C003"] = data.bTopHeater1Enable;
                        modifiedRow["C004"] = data.bTopHeater2Enable;
                        modifiedRow["C005"] = data.bBotHeater1Enable;
                        modifiedRow["C006"] = data.bBotHeater2Enable;
                        modifiedRow["C007"] = data.bBotHeater3Enable;
                        modifiedRow["C008"] = data.nBoostBotHeater1;
                        modifiedRow["C009"] = data.nBoostBotHeater2;
                        modifiedRow["C010"] = data.nBoostBotHeater3;
                        modifiedRow["C011"] = data.nControlMode;
                        modifiedRow["C012"] = data.nFanSpeed;
                        modifiedRow["C013"] = data.nBalance;

                        modifiedRow.EndEdit();
                    }
                }

                // Binding must come before Update, or the adapter has no UPDATE command for the
                // modified row.
                builder.DataAdapter = adapter;
                // Only rows whose state is Modified are sent, so at most the single edited row.
                adapter.Update(sqlDataSet, tableTempName);

            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                // Any failure, including one raised by Update, reports false after logging.
                return false;
            }

            return true;
        }
        /// <summary>
        /// Löscht die zum Profil gehörenden Konfigurationen
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="nId">SolderProfilId</param>
        /// <returns></returns>
        public bool DeleteConfigBySolderId(SqlTransaction sqlTrans, uint nId)
        {
            // Removes every config row of the profile in one statement; when no row matches, the
            // method still returns true.
            string SQLStmt = "DELETE From " + TableName + " Where C001 = " + Convert.ToString(nId);

            try
            {
                // Runs on the caller's transaction, so a rollback there also undoes the delete.
                _helper.ExecuteDatabaseStatement(sqlTrans, SQLStmt);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                return false;
            }

            return true;
        }
        #endregion
    }
}
