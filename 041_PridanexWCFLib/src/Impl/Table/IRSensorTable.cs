/*
 * Builds the creation DDL for the infrared sensor parameter table and reads its rows for one
 * device type through the shared SQL helper. Both methods use the base class's TableName, so
 * creation and lookup target the same table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class IRSensorTable : PridanexTableBase
    {
        #region Private Member
        private const string _tableName = "T_PRO_IRSensor";
        private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();
        #endregion

        #region C-Tor / D-Tor
        public IRSensorTable()
            : base(_tableName)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Defines nine columns with C000 as the primary key. C006 is the only column allowed to be
        /// NULL, which matters for the lookup below.
        /// </summary>
        public string GetCreationString()
        {
            string retString = "CREATE TABLE " + this.TableName + " (";
            retString += "C000 bigint PRIMARY KEY,";
            retString += "C001 bigint NOT NULL,";
            retString += "C002 double precision NOT NULL,";
            retString += "C003 double precision NOT NULL,";
            retString += "C004 double precision NOT NULL,";
            retString += "C005 double precision NOT NULL,";
            retString += "C006 bigint NULL,";
            retString += "C007 varchar(255) NOT NULL,";
            retString += "C008 varchar(255) NOT NULL ";
            retString += ")";

            return retString;
        }

        public DataTable GetAvailableIRSParameter(SqlTransaction sqlTrans, uint nDeviceTyp)
        {
            // Filters on C006, so rows whose C006 is NULL never match any device type. nDeviceTyp
            // is a uint, so its text is always a plain non-negative number.
            string SQLStmt = "SELECT * From " + TableName + " Where C006 = " + Convert.ToString(nDeviceTyp);
            SqlCommand sqlCommand = new SqlCommand(SQLStmt, sqlTrans.Connection, sqlTrans);
            return _helper.GetStatementResultDataTableFromSql(sqlCommand);
        }
        #endregion
    }
}
