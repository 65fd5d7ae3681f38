/*
 * Stores one placer position record per key C000 and produces the creation, schema-migration and
 * default-value statements for that table. Instance methods run inside a SqlTransaction supplied
 * by the caller. InsertUpdatePosition writes a whole PlacerDataObj as an insert or an update,
 * GetPositionById copies a stored row back into one, and two narrower methods change only
 * C001/C002 or only C003. These four methods log failures and return false instead of throwing,
 * and leave commit or rollback to the caller. The static alter and update builders always name
 * T_PRO_PlacerPosition, whatever table name an instance was given.
 */
using LanreRia.DataObjects;
using System;
using System.Data;
using System.Data.SqlClient;
using Pridanex.WCF.Lib.Services;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class PlacerPositionTable : PridanexTableBase
    {
        #region Private Member

        private const string _tableName = "T_PRO_PlacerPosition";
        private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

        #endregion

        #region C-Tor / D-Tor

        /// <summary>
        /// Lets a subclass run every instance method against another table with the same column
        /// layout, as PlacerPositionTemplateTable does.
        /// </summary>
        public PlacerPositionTable(string tablename)
            : base(tablename)
        {
        }

        public PlacerPositionTable()
            : base(_tableName)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This layout already contains C009 and C010. A table created from it must not receive the
        /// version 1 or version 7 alter below, because SQL Server rejects adding a column that
        /// already exists.
        /// </summary>
        public string GetCreationString()
        {
            string retString = "CREATE TABLE " + this.TableName + " (";
            retString += "C000 bigint PRIMARY KEY,";
            retString += "C001 bigint,";
            retString += "C002 bigint,";
            retString += "C003 bigint,";
            retString += "C004 bigint,";
            retString += "C005 bigint,"; // X - Scale
            retString += "C006 bigint,"; // Y - Scale
            retString += "C007 bit,";
            retString += "C008 bit, ";
            retString += "C009 bigint, ";
            retString += "C010 bigint "; //FilterValue
            retString += ")";
            
            return retString;
        }

        /// <summary>
        /// Maps a schema version to the column that version introduces: 1 adds C009, 7 adds C010,
        /// and any other version yields an empty string. For version 7 the result is "ALTER table
        /// T_PRO_PlacerPosition add C010 bigint".
        /// </summary>
        public static string GetTableAlterString(int version)
        {
            string statement = string.Empty;

            switch (version)
            {
                case 1:
                    statement = "C009 bigint";
                    break;
                case 7:
                    statement = "C010 bigint";
                    break;
            }
            
            if (string.IsNullOrEmpty(statement))
            {
                return string.Empty;
            }
            return string.Format("ALTER table {0} add {1}", _tableName, statement);
        }

        /// <summary>
        /// Sets the columns of a version to 0 in every row, since the statement has no WHERE
        /// clause. Version 1 also zeroes C007 and C008. It writes columns that the matching alter
        /// adds, so it must run after that alter.
        /// </summary>
        public static string GetTableUpdateString(int version)
        {
            string statement = string.Empty;

            switch (version)
            {
                case 1:
                    statement = "C007 = 0, C008 = 0, C009 = 0";
                    break;
                case 7:
                    statement = "C010 = 0";
                    break;
            }

            if (string.IsNullOrEmpty(statement))
            {
                return string.Empty;
            }
            return string.Format("UPDATE {0} Set {1}", _tableName, statement);
        }

        /// <summary>
        /// Schreibt die im Parameter übergebenen Positionen in die DB
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="nSolderProfilId"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool InsertUpdatePosition(SqlTransaction sqlTrans, uint nSolderProfilId, PlacerDataObj data)
        {
            // The temp name only labels the in-memory DataSet and its filled DataTable; no
            // database table is created from it.
            string tableTempName = _helper.GetUniqueTempTableName();

            try
            {
                string SQLStmt = string.Format("SELECT * From {0} Where C000 = {1}", TableName, Convert.ToString(nSolderProfilId));
                SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                DataSet sqlDataSet = new DataSet(tableTempName);
                // AddWithKey loads the primary key on C000 into the filled table, which
                // SqlCommandBuilder needs to generate the UPDATE command for an existing row.
                adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                adapter.Fill(sqlDataSet, tableTempName);

                // An empty result means a new record. C007 and C008 are never assigned, so an
                // insert leaves them at the row's default and an update keeps their stored values.
                if (sqlDataSet.Tables[tableTempName].Rows.Count == 0)
                {
                    DataRow row = sqlDataSet.Tables[tableTempName].NewRow();

                    row["C000"] = nSolderProfilId;
                    row["C001"] = data.nTargetPosX;
                    row["C002"] = data.nTargetPosY;
                    row["C003"] = data.nPlacerPosZ;
                    row["C004"] = data.nPlaceMode;
                    row["C005"] = data.nScaleX;
                    row["C006"] = data.nScaleY;
                    row["C009"] = data.nAutomation;
                    row["C010"] = data.nFilterValue;

                    sqlDataSet.Tables[tableTempName].Rows.Add(row);
                }
                else
                {
                    // C000 is the primary key, so at most one row comes back and only Rows[0] is
                    // edited.
                    DataRow modifiedRow = sqlDataSet.Tables[tableTempName].Rows[0];

                    if (modifiedRow != null)
                    {
                        modifiedRow.BeginEdit();

                        modifiedRow["C001"] = data.nTargetPosX;
                        modifiedRow["C002"] = data.nTargetPosY;
                        modifiedRow["C003"] = data.nPlacerPosZ;
                        modifiedRow["C004"] = data.nPlaceMode;
                        modifiedRow["C005"] = data.nScaleX;
                        modifiedRow["C006"] = data.nScaleY;
                        modifiedRow["C009"] = data.nAutomation;
                        modifiedRow["C010"] = data.nFilterValue;

                        modifiedRow.EndEdit();
                    }
                }
                
                // Writes the added or modified row back through the builder-generated command. An
                // exception from any step above is logged and turns into false.
                adapter.Update(sqlDataSet, tableTempName);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Position mit SolderProfillId als key suchen
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="nSolderProfilId"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetPositionById(SqlTransaction sqlTrans, uint nSolderProfilId, ref PlacerDataObj data)
        {

            SqlDataReader sqlDataReader = null;
            try
            {
                string SQLStmt = string.Format("SELECT * From {0} Where C000 = {1}", TableName, Convert.ToString(nSolderProfilId));
                SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);

                sqlDataReader = sqlCommand.ExecuteReader();

                // A missing row leaves data untouched and the method still returns true, so true
                // alone does not prove the key exists.
                if (sqlDataReader.Read())
                {
                    // Convert.ToInt32 throws on a NULL column or on a bigint outside the int
                    // range, and Convert.ToUInt32 throws on a negative C010. Each case ends in the
                    // catch with false, possibly after some fields of data were already
                    // overwritten.
                    data.nTargetPosX = Convert.ToInt32(sqlDataReader["C001"]);
                    data.nTargetPosY = Convert.ToInt32(sqlDataReader["C002"]);
                    data.nPlacerPosZ = Convert.ToInt32(sqlDataReader["C003"]);
                    data.nPlaceMode = Convert.ToInt32(sqlDataReader["C004"]);
                    data.nScaleX = Convert.ToInt32(sqlDataReader["C005"]);
                    data.nScaleY = Convert.ToInt32(sqlDataReader["C006"]);
                    data.nAutomation = Convert.ToInt32(sqlDataReader["C009"]);
                    data.nFilterValue = Convert.ToUInt32(sqlDataReader["C010"]);
                }
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                return false;
            }
            finally
            {
                // The reader stays null if building or executing the command threw, hence the
                // check. Closing it frees the shared connection for further commands in the same
                // transaction.
                if (sqlDataReader != null && sqlDataReader.IsClosed == false)
                {
                    sqlDataReader.Close();
                }
            }

            return true;
        }

        public bool UpdateTargetPosition(SqlTransaction sqlTrans, uint nSolderProfilId, int nPosX, int nPosY)
        {
            // Only C001 and C002 change; the new values and the key are written as plain integers
            // into the statement text.
            string SQLStmt = string.Format("Update {0} Set C001 = {1}, C002 = {2} Where C000 = {3}", TableName, Convert.ToString(nPosX), Convert.ToString(nPosY), Convert.ToString(nSolderProfilId));

            try
            {
                // The helper's result is not inspected, so true means nothing threw, not that a
                // row with this key was changed.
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

        public bool UpdatePlacerPosition(SqlTransaction sqlTrans, uint nSolderProfilId, int nPosition)
        {
            string SQLStmt = string.Format("Update {0} Set C003 = {1} Where C000 = {2}", TableName, Convert.ToString(nPosition), Convert.ToString(nSolderProfilId));

            try
            {
                // As above, only C003 changes, and a key with no row still yields true.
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
