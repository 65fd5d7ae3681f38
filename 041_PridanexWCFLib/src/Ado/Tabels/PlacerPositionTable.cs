/*
 * Keeps one placer row per solder profile, keyed by the profile ID in C000. Each row holds the
 * target and placer positions, scale factors, image inversion flags, automation and filter
 * settings. Reads and writes run inside the caller's SqlTransaction. InsertUpdatePosition works as
 * an upsert through a SqlDataAdapter, while the other writers send direct UPDATE statements
 * through the base class. The static version methods return ALTER and UPDATE statements that bring
 * an older table up to the current columns; for a given version the ALTER must run before the
 * UPDATE, because the UPDATE sets the added column. Errors are logged and reported as false.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Services;


namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class PlacerPositionTable : PridanexTableBase
    {
        /// <summary>
        /// Used by PlacerPositionTemplateTable to reuse the whole layout and all data methods under
        /// its own table name.
        /// </summary>
        public PlacerPositionTable(string tablename)
            : base(tablename)
        { }


        public PlacerPositionTable()
            : base("T_PRO_PlacerPosition")
        { }

        /// <summary>
        /// Builds the CREATE TABLE statement for a fresh table, which already contains the C009 and
        /// C010 columns that the versioned ALTER strings add to older tables.
        /// </summary>
        public string GetCreationString()
        {
            string sSql = "CREATE TABLE " + this.TableName + " (";

            sSql += "C000 bigint PRIMARY KEY,"; //ID des Lotprofils
            sSql += "C001 bigint,"; //Target position x
            sSql += "C002 bigint,"; //Target position y
            sSql += "C003 bigint,"; //Placer position z
            sSql += "C004 bigint,"; //Placemode
            sSql += "C005 bigint,"; //XScale Factor
            sSql += "C006 bigint,"; //YScale Factor
            sSql += "C007 bit,"; //Invert target operator
            sSql += "C008 bit, "; //Invert component operator
            sSql += "C009 bigint, "; //Automation
            sSql += "C010 bigint "; //Filter value
            sSql += ")";
            return sSql;
        }

        /// <summary>
        /// Returns the column to add for a schema version: version 1 adds C009, version 7 adds
        /// C010, and any other version returns an empty string, which the caller must treat as
        /// nothing to run. Because the method is static, it names T_PRO_PlacerPosition directly and
        /// ignores any table name passed to the constructor. PlacerPositionTemplateTable declares
        /// its own method with this signature, which hides this one.
        /// </summary>
        public static string GetTableAlterString(int version)
        {
            string sAlter = string.Empty;
            switch (version)
            {
                case 1:
                    sAlter = "C009 bigint"; //Automation
                    break;
                case 7:
                    sAlter = "C010 bigint"; //Filter value
                    break;
            }

            if (string.IsNullOrEmpty(sAlter))
            {
                return string.Empty;
            }

            return string.Format("ALTER table T_PRO_PlacerPosition add {0}", sAlter);
        }

        /// <summary>
        /// Fills existing rows after GetTableAlterString has added a column. For version 1 it
        /// zeroes C007 and C008 as well as the new C009, and for version 7 it zeroes C010. The
        /// statement has no WHERE clause, so it touches every row.
        /// </summary>
        public static string GetTableUpdateString(int version)
        {
            string sUpdate = string.Empty;
            switch (version)
            {
                case 1:
                    sUpdate = "C007 = 0, C008 = 0, C009 = 0"; //Automation
                    break;
                case 7:
                    sUpdate = "C010 = 0"; //Filter value
                    break;
            }

            if (string.IsNullOrEmpty(sUpdate))
            {
                return string.Empty;
            }

            return string.Format("UPDATE T_PRO_PlacerPosition Set {0}", sUpdate);
        }

        /// <summary>
        /// Inserts the row for the profile if none exists, otherwise overwrites every column except
        /// the key. It then writes with one Update call, which issues the INSERT or UPDATE that the
        /// SqlCommandBuilder generated.
        /// </summary>
        public bool InsertUpdatePosition(SqlTransaction sqlTrans, uint nSolderProfilId, PlacerDataObj data)
        {
            try
            {
                string sSql = string.Format("SELECT * From {0} Where C000 = {1}", this.TableName, Convert.ToString(nSolderProfilId));

                SqlCommand command = new SqlCommand(sSql, sqlTrans.Connection, sqlTrans);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                SqlCommandBuilder builder = new SqlCommandBuilder(dataAdapter);

                DataTable table = new DataTable(this.TableName);
                // AddWithKey gives the DataTable the primary key and column types that NewRow
                // needs in the insert branch.
                dataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                dataAdapter.Fill(table);

                if (table.Rows.Count == 0)
                {
                    DataRow newRow = table.NewRow();
                    newRow["C000"] = nSolderProfilId;
                    newRow["C001"] = data.nTargetPosX;
                    newRow["C002"] = data.nTargetPosY;
                    newRow["C003"] = data.nPlacerPosZ;
                    newRow["C004"] = data.nPlaceMode;
                    newRow["C005"] = data.nScaleX;
                    newRow["C006"] = data.nScaleY;
                    newRow["C007"] = data.nInvertTargetImageOperator;
                    newRow["C008"] = data.nInvertComponentImageOperator;
                    newRow["C009"] = data.nAutomation;
                    newRow["C010"] = data.nFilterValue;
                    table.Rows.Add(newRow);
                }
                else
                {
                    DataRow row = table.Rows[0];
                    row.BeginEdit();

                    row["C001"] = data.nTargetPosX;
                    row["C002"] = data.nTargetPosY;
                    row["C003"] = data.nPlacerPosZ;
                    row["C004"] = data.nPlaceMode;
                    row["C005"] = data.nScaleX;
                    row["C006"] = data.nScaleY;
                    row["C007"] = data.nInvertTargetImageOperator;
                    row["C008"] = data.nInvertComponentImageOperator;
                    row["C009"] = data.nAutomation;
                    row["C010"] = data.nFilterValue;
                    row.EndEdit();
                }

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
        /// Copies the stored row into the caller's object. It also returns true when no row exists,
        /// leaving data with its incoming values, so true alone does not prove that a row was
        /// found. False means an exception, for example a stored value outside the int range.
        /// </summary>
        public bool GetPositionById(SqlTransaction sqlTrans, uint nSolderProfilId, ref PlacerDataObj data)
        {
            SqlDataReader reader = null;
            try
            {
                string sql = string.Format("SELECT * From {0} Where C000 = {1}", this.TableName, Convert.ToString(nSolderProfilId));

                SqlCommand command = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
                reader = command.ExecuteReader();
                if (reader.Read())
                {
                    data.nTargetPosX = Convert.ToInt32(reader["C001"]);
                    data.nTargetPosY = Convert.ToInt32(reader["C002"]);
                    data.nPlacerPosZ = Convert.ToInt32(reader["C003"]);
                    data.nPlaceMode = Convert.ToInt32(reader["C004"]);
                    data.nScaleX = Convert.ToInt32(reader["C005"]);
                    data.nScaleY = Convert.ToInt32(reader["C006"]);
                    // C007 and C008 are bit columns and map to booleans despite the n prefix; C010
                    // is read as unsigned, and the other numbers are read as int.
                    data.nInvertTargetImageOperator = Convert.ToBoolean(reader["C007"]);
                    data.nInvertComponentImageOperator = Convert.ToBoolean(reader["C008"]);
                    data.nAutomation = Convert.ToInt32(reader["C009"]);
                    data.nFilterValue = Convert.ToUInt32(reader["C010"]);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return true;
        }


        /// <summary>
        /// Changes only the target X and Y of an existing row and does not create a missing one. An
        /// UPDATE that matches no row changes nothing, so InsertUpdatePosition must have run first
        /// for the change to persist.
        /// </summary>
        public bool UpdateTargetPosition(SqlTransaction sqlTrans, uint nSolderProfilId, int nPosX, int nPosY)
        {
            string sql = string.Format("Update {0} Set C001 = {1}, C002 = {2} Where C000 = {3}", this.TableName, Convert.ToString(nPosX), Convert.ToString(nPosY), Convert.ToString(nSolderProfilId));

            try
            {
                if (!this.ExecuteDatabaseStatement(sqlTrans, sql))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Changes only the placer Z position in C003, using the same direct UPDATE pattern as
        /// UpdateTargetPosition.
        /// </summary>
        public bool UpdatePlacerPosition(SqlTransaction sqlTrans, uint nSolderProfilId, int nPosition)
        {
            string sql = string.Format("Update {0} Set C003 = {1} Where C000 = {2}", this.TableName, Convert.ToString(nPosition), Convert.ToString(nSolderProfilId));

            try
            {
                if (!this.ExecuteDatabaseStatement(sqlTrans, sql))
                {
                    return false;
                }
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
