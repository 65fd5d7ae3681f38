using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class CalibrationTable : PridanexTableBase
    {
        private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();
        /// <summary>
        /// contructor
        /// </summary>
        public CalibrationTable() : base("T_PRO_Calibration")
        {
        }

        /// <summary>
        /// get sql creation string for the calibration table
        /// </summary>
        /// <returns>creation string</returns>
        public string GetCreationString()
        {
            var sResult = "CREATE TABLE " + TableName + " (";
            sResult += "C000 bigint PRIMARY KEY,";
            sResult += "C001 varchar(50) NULL,";
            sResult += "C002 datetime NULL,";
            sResult += "C003 DOUBLE PRECISION NULL,";
            sResult += "C004 DOUBLE PRECISION NULL,";
            sResult += "C005 DOUBLE PRECISION NULL,";
            sResult += "C006 DOUBLE PRECISION NULL";
            sResult += ")";
            return sResult;
        }

        /// <summary>
        /// Returns a string result with information from the last calibration entry (user, date)
        /// </summary>
        /// <param name="sqlTrans">the transaction to use</param>
        /// <returns>a string result with the informations</returns>
        public string GetLastCalibrationSignature(SqlTransaction sqlTrans)
        {
            //retrieve the highest index
            var nmaxId = GetLastCalibrationId(sqlTrans);
            //check if empty table
            if (nmaxId == 0)
            {
                return string.Empty;
            }
            var result = string.Empty;
            SqlDataReader reader = null;
            try
            {
                //query the entry with the highest index
                var sqlString = "SELECT * From " + TableName + " Where C000 = @maxid";
                var cmd = new SqlCommand(sqlString, sqlTrans.Connection, sqlTrans);
                cmd.Parameters.AddWithValue("@maxid", Convert.ToString(nmaxId));
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    //CalDate
                    var dt = Convert.ToDateTime(reader["C002"]);
                    result = string.Format("{0} / {1}", string.Format("{0:F}", dt),reader["C001"]);
                }
            }
            catch (Exception x)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                    MethodInfo.GetCurrentMethod().Name, x);
                return string.Empty;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves the last calibration data object
        /// </summary>
        /// <param name="sqlTrans">the transaction to use</param>
        /// <returns>the calibraion data</returns>
        public CalibrationObj GetLastCalibrationObj(SqlTransaction sqlTrans)
        {
            //retrieve the highest index
            var nmaxId = GetLastCalibrationId(sqlTrans);
            //check if empty table
            if (nmaxId == 0)
            {
                return null;
            }
            var obj = new CalibrationObj();
            SqlDataReader reader = null;
            try
            {
                //query the entry with the highest index
                var sqlString = "SELECT * From " + TableName + " Where C000 = @maxid";
                var cmd = new SqlCommand(sqlString, sqlTrans.Connection, sqlTrans);
                cmd.Parameters.AddWithValue("@maxid", Convert.ToString(nmaxId));
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    obj.User = Convert.ToString(reader["C001"]);
                    obj.CalDate = Convert.ToDateTime(reader["C002"]);
                    obj.OffsetTe1 = Convert.ToDouble(reader["C003"]);
                    obj.GainTe1 = Convert.ToDouble(reader["C004"]);
                    obj.OffsetTe2 = Convert.ToDouble(reader["C005"]);
                    obj.GainTe2 = Convert.ToDouble(reader["C006"]);
                }
            }
            catch (Exception x)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                    MethodInfo.GetCurrentMethod().Name, x);
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
            return obj;
        }

        /// <summary>
        /// adds a new calibration
        /// </summary>
        /// <param name="sqlTrans">the transaction</param>
        /// <param name="obj">the calibration object to add</param>
        /// <returns>true if successfull, false otherwise</returns>
        public bool AddNewCalibration(SqlTransaction sqlTrans, CalibrationObj obj)
        {
            if (obj == null)
            {
                LoggerService.Instance.LogMethodError(MethodInfo.GetCurrentMethod().DeclaringType,
                    MethodInfo.GetCurrentMethod().Name,
                    "No valid user object");
                return false;
            }
            var selectString = String.Format("SELECT * From {0} Where C000 = 0", TableName);
            var sTempTableName = _helper.GetUniqueTempTableName();
            var nIndex = (uint)0;
            try
            {
                //Create Command to start query
                var cmd = new SqlCommand(selectString, sqlTrans.Connection, sqlTrans);
                var adapter = new SqlDataAdapter(cmd);
                new SqlCommandBuilder(adapter);
                var dset = new DataSet(sTempTableName);
                //Fill data set with sql query using unique table name for data transfer
                adapter.Fill(dset, sTempTableName);

                //get the new rows index
                _helper.GetStdMaxIncrement(sqlTrans, TableName, "C000", ref nIndex);
                nIndex++;

                //create a new row and fill in the data
                var row = dset.Tables[sTempTableName].NewRow();
                row["C000"] = nIndex;
                row["C001"] = obj.User;
                row["C002"] = DateTime.Now;
                row["C003"] = obj.OffsetTe1;
                row["C004"] = obj.GainTe1;
                row["C005"] = obj.OffsetTe2;
                row["C006"] = obj.GainTe2;

                //and update the dataset
                dset.Tables[sTempTableName].Rows.Add(row);

                adapter.Update(dset, sTempTableName);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                    MethodInfo.GetCurrentMethod().Name, e);
                return false;
            }
            return nIndex != 0;
        }

        #region private methods
        /// <summary>
        /// retrieve the highest index from the calibration table
        /// </summary>
        /// <param name="sqlTrans">the transaction to use</param>
        /// <returns>the highest index from the calibration table as uint</returns>
        private uint GetLastCalibrationId(SqlTransaction sqlTrans)
        {
            var sqlString = "Select Max(C000) From " + TableName;
            var result = (uint)0;
            try
            {
                _helper.GetUIntScalar(sqlTrans, sqlString, ref result);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                    MethodInfo.GetCurrentMethod().Name, e);
                return 0;
            }
            return result;
        }
        #endregion 
    }
}
