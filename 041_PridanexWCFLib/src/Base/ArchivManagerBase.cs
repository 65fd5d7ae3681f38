using System;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using Pridanex.WCF.Lib.Interfaces;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Impl.Table;

namespace Pridanex.WCF.Lib.Base
{
    /// <summary>
    /// The archive manager base
    /// </summary>
    public class ArchivManagerBase : AuthentificationMangerBase, IArchivManagerBase
    {
        #region members
        private ProfilArchivTable _tableArchiv;
        #endregion

        #region constructor (private default constructor)

        /// <summary>
        /// Initializes the archive table and the base manager
        /// </summary>
        protected void Initialize(string sSqlConnectionString)
        {
            _tableArchiv = new ProfilArchivTable();
            base.Initialize(sSqlConnectionString);
        }
        #endregion

        #region table methods

        #region private member methods

        /// <summary>
        /// inserts a new item in the archiv table
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="data">the new entry</param>
        /// <returns>The id of the new inserted archiv entry</returns>
        private uint InsertNewArchivEntry(SqlTransaction sqlTrans, ArchiveObj data)
        {
            return _tableArchiv.InsertNewArchivEntry(sqlTrans, data);
        }

        /// <summary>
        /// retrieves the archiv entry of the given id
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="nId">the archiv entry of the given id</param>
        /// <returns>the archiv objecy</returns>
        private ArchiveObj GetArchivEntry(SqlTransaction sqlTrans, uint nId)
        {
            return _tableArchiv.GetArchivEntry(sqlTrans, nId);
        }


        /// <summary>
        /// Retrieves a datatable containing the results to the given query.
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="sWhereStatement">the where condition</param>
        /// <returns>the datatable with all results</returns>
        private DataTable GetArchivQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
        {
            return _tableArchiv.GetArchivQueryResult(sqlTrans, sWhereStatement);
        }

        /// <summary>
        /// Retrieves a datatable containing the user tracking results to the given query.
        /// </summary>
        /// <param name="sqlTrans">the transactiona that owns the command</param>
        /// <param name="sWhereStatement">the where condition</param>
        /// <returns>the datatable with all results</returns>
        private DataTable GetUserTrackingQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
        {
            return _tableArchiv.GetUserTrackingQueryResult(sqlTrans, sWhereStatement);
        }

        #endregion

        #region public member methods

        /// <summary>
        /// inserts a new item in the archiv table
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="data">the new entry</param>
        /// <returns>The id of the new inserted archiv entry</returns>
        public uint InsertNewArchivEntry(int nTransActionId, ArchiveObj data)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            //create stream outside transaction scope --> handled it as temporary file in the file system (big blobs)
            Stream imageStream = null;
            var sImageName = string.Empty;
            if (!String.IsNullOrEmpty(data.ImageFileName))
            {
                imageStream = GetStreamFormImagePath(data.ImageFileName);
                var file = new FileInfo(data.ImageFileName);
                sImageName = file.Name;
            }

            var archivId = (uint)0;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                //insert images first
                if (!String.IsNullOrEmpty(data.ProfilCsvFile))
                {
                    data.CsvId = InsertNewDocument(sqlTrans, "", data.ProfilCsvFile);
                }
                else
                {
                    data.CsvId = 0;
                }

                if (imageStream != null)
                {
                    data.ImageId = InsertImageByStream(sqlTrans, imageStream, sImageName, "");
                }
                else
                {
                    data.ImageId = 0;
                }

                archivId = InsertNewArchivEntry(sqlTrans, data);
            }
            if (bManageTransaction)
            {
                if (archivId > 0)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }
            return archivId;
        }

        /// <summary>
        /// retrieves an archiv entry by the given id
        /// </summary>
        /// <param name="nTransActionId">the transaction id to use (0 = new transaction)</param>
        /// <param name="nId">the archiv id</param>
        /// <returns>the archiv entry or null if not found</returns>
        public ArchiveObj GetArchivEntry(int nTransActionId, uint nId)
        {
            var bManageTransaction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bManageTransaction = true;
            }
            ArchiveObj archiv = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                archiv = GetArchivEntry(sqlTrans, nId);
            }
            if (bManageTransaction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }
            return archiv;
        }

        /// <summary>
        /// retrieves the datatable with the archiv query result
        /// </summary>
        /// <param name="sWhereStatement">the where condition to query with</param>
        /// <returns>the datatable with the archiv query results</returns>
        public DataTable GetArchivQueryResult(String sWhereStatement)
        {
            DataTable archivTable = null;
            var sqlTrans = StartReadOnlyTransaction();
            if (sqlTrans != null)
            {
                archivTable = GetArchivQueryResult(sqlTrans, sWhereStatement);
                CommitAndCloseTransaction(sqlTrans);
            }
            return archivTable;
        }

        /// <summary>
        /// retrieves the datatable with the user tracking query result
        /// </summary>
        /// <param name="sWhereStatement">the where condition to query with</param>
        /// <returns>the datatable with the user tracking query results</returns>
        public DataTable GetUserTrackingResult(String sWhereStatement)
        {
            DataTable trackingTable = null;
            var sqlTrans = StartReadOnlyTransaction();
            if (sqlTrans != null)
            {
                trackingTable = GetUserTrackingQueryResult(sqlTrans, sWhereStatement);
                CommitAndCloseTransaction(sqlTrans);
            }
            return trackingTable;
        }
        #endregion
        #endregion
    }
}
