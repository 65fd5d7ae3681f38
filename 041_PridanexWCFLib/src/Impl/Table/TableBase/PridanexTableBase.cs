using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Impl.Table.TableBase
{
    public class PridanexTableBase
    {
        protected readonly string TableName = string.Empty;
        private readonly int _indexCount = 1;

        protected PridanexTableBase(string tableName)
        {
            TableName = tableName;
        }

        public PridanexTableBase(string tableName, int indexCount)
        {
            TableName = tableName;
            _indexCount = indexCount;
        }

        private readonly LogWriter _logger = LoggerService.Instance.GetLogger();
        private readonly SQLHelper _helper = SqlHelperService.Instance.GetSqlHelper();

        /// <summary>
        /// Get the table name
        /// </summary>
        /// <returns>table name</returns>
        public string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// Get the number of available indexes
        /// </summary>
        /// <returns>the number of indexes</returns>
        public virtual int GetIndexCount()
        {
            return _indexCount;
        }
        /// <summary>
        /// Fetch the default index
        /// </summary>
        /// <returns>the name of the default index</returns>
        public string GetDefaultTableIndexName()
        {
            return "IDX_" + TableName.ToUpper() + "_C000";
        }

        /// <summary>
        /// get default index string from table name and column name index 
        /// </summary>
        /// <returns>creation string for index</returns>
        public string GetDeafaultIndexString()
        {
            return "CREATE INDEX " + GetDefaultTableIndexName() + " on " + TableName + " (C000)";
        }
        /// <summary>
        /// get the index name by the given index base 0
        /// </summary>
        /// <param name="nIndex">natural number index base 0</param>
        /// <returns>the index name or an empty string</returns>
        public virtual string GetIndexNameByIndex(int nIndex)
        {
            var sResult = string.Empty;
            switch (nIndex)
            {
                case 1:
                    sResult = GetDefaultTableIndexName();
                    break;
            }
            return sResult;
        }
        /// <summary>
        /// get the index sql creation string by the given index base 0
        /// </summary>
        /// <param name="nIndex">natural number index base 0</param>
        /// <returns>the index creation string or an empty string</returns>
        public virtual string GetIndexStringByIndex(int nIndex)
        {
            var sResult = string.Empty;
            switch (nIndex)
            {
                case 1:
                    sResult = GetDeafaultIndexString();
                    break;
            }
            return sResult;
        }
        /// <summary>
        /// Delete an entry with the given id from the corresponding table
        /// </summary>
        /// <param name="sqlTrans">the transaction to use</param>
        /// <param name="nId">the id of the entry to delete</param>
        /// <returns>true on success</returns>
        public bool DeleteById(SqlTransaction sqlTrans, uint nId)
        {
            var sql = "DELETE From " + TableName + " Where C000 = " + Convert.ToString(nId);
            try
            {
                _helper.ExecuteDatabaseStatement(sqlTrans, sql);
            }
            catch (Exception x)
            {
                _logger.WriteMessage("Error", "Exception: Table " + TableName);
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                    MethodInfo.GetCurrentMethod().Name, x);
                return false;
            }
            return true;
        }

        /// <summary>
        /// generates a new database wide uniqe guid
        /// </summary>
        /// <returns>a new guid as string</returns>
        public string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Generates missing guids
        /// </summary>
        /// <param name="sqlTrans">the transaction to use</param>
        /// <returns>true if everything ok</returns>
        public bool GenerateMissingGuids(SqlTransaction sqlTrans)
        {
            //first string to query the colum
            var selectString = String.Format("SELECT * From {0} Where GUID is null", TableName);
            var sTempTableName = _helper.GetUniqueTempTableName();
            try
            {
                //Create Command to start query
                var cmd = new SqlCommand(selectString, sqlTrans.Connection, sqlTrans);
                var adapter = new SqlDataAdapter(cmd);
                var builder = new SqlCommandBuilder();
                var dset = new DataSet(sTempTableName);
                //Fill data set with sql query using unique table name for data transfer
                adapter.Fill(dset, sTempTableName);
                //set a new guid for every row without one
                foreach (DataRow row in dset.Tables[sTempTableName].Rows)
                {
                    row.BeginEdit();
                    row["GUID"] = GetGuid();
                    row.EndEdit();
                }

                builder.DataAdapter = adapter;
                adapter.Update(dset, sTempTableName);
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType,
                    MethodInfo.GetCurrentMethod().Name, e);
                return false;
            }
            return true;
        }
    }
}
