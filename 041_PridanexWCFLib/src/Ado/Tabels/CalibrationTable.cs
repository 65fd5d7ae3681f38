/*
 * Maps calibration records to the T_PRO_Calibration table: it supplies the creation statement,
 * reads the newest record and inserts new ones. The newest record is the one with the highest
 * C000, found through the base class's Max query, and a new row takes that maximum plus one. Every
 * method runs on the connection of the SqlTransaction it is given and, on an exception, logs it
 * and returns an empty string, null or false instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class CalibrationTable : PridanexTableBase
    {
        public CalibrationTable()
            : base("T_PRO_Calibration")
        {
        }

        /// <summary>
        /// Column layout the readers below rely on: C000 id, C001 user name of up to 50 characters,
        /// C002 timestamp, C003 to C006 the two offset and gain pairs; every column except the key
        /// allows NULL.
        /// </summary>
        public string GetCreationString()
        {
            string s = "CREATE TABLE " + TableName + " (";
            s += "C000 bigint PRIMARY KEY,";
            s += "C001 varchar(50) NULL,";
            s += "C002 datetime NULL,";
            s += "C003 DOUBLE PRECISION NULL,";
            s += "C004 DOUBLE PRECISION NULL,";
            s += "C005 DOUBLE PRECISION NULL,";
            s += "C006 DOUBLE PRECISION NULL";
            s += ")";
            return s;
        }

        /// <summary>
        /// Builds "&lt;date in the culture's full date/time pattern&gt; / &lt;C001 user&gt;" from
        /// the newest row. An empty table, where the max id is 0, or any error gives an empty
        /// string.
        /// </summary>
        public string GetLastCalibrationSignature(SqlTransaction sqlTrans)
        {
            uint lastId = GetLastPrimaryId(sqlTrans);
            if(0 == lastId)
            {
                return string.Empty;
            }

            string calMsg = string.Empty;
            SqlDataReader dr = null;

            try
            {
                string sSQL = "SELECT * From " + TableName + " Where C000 = @maxid";
                var cmd = new SqlCommand(sSQL, sqlTrans.Connection, sqlTrans);
                cmd.Parameters.AddWithValue("@maxid", Convert.ToString(lastId));
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // at last instead of id print user / date / time !!!!
                    var date = Convert.ToDateTime(dr["C002"]);
                    calMsg = string.Format("{0} / {1}", string.Format("{0:F}", date), dr["C001"]);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
            finally
            {
                // The reader is closed in finally so the shared transaction connection is free for
                // the next command on every exit path, including the early return from catch.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return calMsg;
        }

        public CalibrationObj GetLastCalibrationObj(SqlTransaction sqlTrans)
        {
            uint lastId = GetLastPrimaryId(sqlTrans);
            if (0 == lastId)
            {
                return null;
            }

            var calObj = new CalibrationObj();

            SqlDataReader dr = null;
            try
            {
                string sSQL = "SELECT * From " + TableName + " Where C000 = @maxid";
                var cmd = new SqlCommand(sSQL, sqlTrans.Connection, sqlTrans);
                cmd.Parameters.AddWithValue("@maxid", Convert.ToString(lastId));
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    calObj.User = Convert.ToString(dr["C001"]);
                    calObj.CalDate = Convert.ToDateTime(dr["C002"]);
                    calObj.OffsetTe1 = Convert.ToDouble(dr["C003"]);
                    calObj.GainTe1 = Convert.ToDouble(dr["C004"]);
                    calObj.OffsetTe2 = Convert.ToDouble(dr["C005"]);
                    calObj.GainTe2 = Convert.ToDouble(dr["C006"]);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return calObj;
        }

        /// <summary>
        /// Inserts one row with the next id; C002 always gets the local time of this process from
        /// DateTime.Now, not obj.CalDate.
        /// </summary>
        public bool AddNewCalibration(SqlTransaction sqlTrans, CalibrationObj obj)
        {
            if (null == obj)
            {
                LoggerService.Instance.LogMethodError(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, "No valid user object");
                return false;
            }

            // Selecting C000 = 0 fetches the column schema with no rows, since ids start at 1; the
            // SqlCommandBuilder then derives the INSERT that dap.Update runs for the single added
            // row.
            var sql = string.Format("SELECT * From {0} Where C000 = 0", TableName);
            DataRow drToAdd;
            uint nNewId;

            try
            {
                var cmd = new SqlCommand(sql, sqlTrans.Connection, sqlTrans);
                var dap = new SqlDataAdapter(cmd);
                var cb = new SqlCommandBuilder(dap);
                var tableToFill = new DataTable(TableName);

                dap.Fill(tableToFill);

                nNewId = GetNextPrimaryId(sqlTrans);
                drToAdd = tableToFill.NewRow();
                drToAdd["C000"] = nNewId;
                drToAdd["C001"] = obj.User;
                drToAdd["C002"] = DateTime.Now;
                drToAdd["C003"] = obj.OffsetTe1;
                drToAdd["C004"] = obj.GainTe1;
                drToAdd["C005"] = obj.OffsetTe2;
                drToAdd["C006"] = obj.GainTe2;
                tableToFill.Rows.Add(drToAdd);

                dap.Update(tableToFill);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }

            // Ids come from max plus one, so 0 appears only if the uint sum wraps past
            // uint.MaxValue; every other completed insert reports true.
            return (nNewId > 0) ? true : false;
        }
    }
}
