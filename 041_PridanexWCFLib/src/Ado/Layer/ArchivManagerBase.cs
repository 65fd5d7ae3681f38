/*
 * Stores and reads archive entries by forwarding to a ProfilArchivTable held in one field, with
 * transaction handling inherited from the base manager. Initialize creates that table object, so
 * it must run before any public call. The insert and single-entry read take a transaction id: 0
 * makes the method open its own transaction and commit or roll it back before returning, while any
 * other id reuses the caller's transaction and leaves it open. The two query methods instead open
 * a read-only transaction and commit it after reading. Inserting first stores an optional CSV
 * document and image, then saves the entry with their ids.
 */
using System.Data.SqlClient;
using System.IO;
using Pridanex.WCF.Lib.Ado.Tabels;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Interfaces;
using System.Data;

namespace Pridanex.WCF.Lib.Ado.Layer
{
    public class ArchivManagerBase : AuthentificationMangerBase, IArchivManagerBase
    {
        #region datamember

        // table constructs
        private ProfilArchivTable _tableArchiv;

        #endregion

        /// <summary>
        /// Builds the table object that every private overload uses, then runs the base
        /// initialization with the same connection string.
        /// </summary>
        protected void Initialize(string sSqlConnectionString)
        {
            _tableArchiv = new ProfilArchivTable();
            base.Initialize(sSqlConnectionString);
        }

        private uint InsertNewArchivEntry(SqlTransaction sqlTrans, ArchiveObj data)
        {
            return _tableArchiv.InsertNewArchivEntry(sqlTrans, data);
        }

        private ArchiveObj GetArchivEntry(SqlTransaction sqlTrans, uint nId)
        {
            return _tableArchiv.GetArchivEntry(sqlTrans, nId);
        }

        private DataTable GetArchivQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
        {
            return _tableArchiv.GetArchivQueryResult(sqlTrans, sWhereStatement);
        }

        private DataTable GetUserTrackingQueryResult(SqlTransaction sqlTrans, string sWhereStatement)
        {
            return _tableArchiv.GetUserTrackingQueryResult(sqlTrans, sWhereStatement);
        }

        #region public functions

        /// <summary>
        /// Returns the new archive id, or 0 when no transaction is found for the id. The passed
        /// object is changed: CsvId and ImageId are overwritten before the row is written.
        /// </summary>
        public uint InsertNewArchivEntry(int nTransActionId, ArchiveObj data)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            uint nNewId = 0;
            try
            {
            Stream strm = null;
            var sImageFilename = string.Empty;
            // Only the name part of the path is stored with the image, so a path ending in
            // "\scans\a.png" stores "a.png".
            if(!string.IsNullOrEmpty(data.ImageFileName))
            {
                strm = GetStreamFormImagePath(data.ImageFileName);
                var finfo = new FileInfo(data.ImageFileName);
                sImageFilename = finfo.Name;
            }

            // A null transaction skips every insert, leaving nNewId at 0, which rolls back a
            // self-opened transaction below.
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                if(!string.IsNullOrEmpty(data.ProfilCsvFile))
                {
                    // The CSV is stored as a document in the same transaction, so a later failure
                    // can roll it back with the entry.
                    data.CsvId = InsertNewDocument(sqlTrans, string.Empty, data.ProfilCsvFile);    
                }
                else
                {
                    // 0 marks an entry with no CSV; ImageId uses the same convention below.
                    data.CsvId = 0;
                }

                if(strm != null)
                {
                    data.ImageId = InsertImageByStream(sqlTrans, strm, sImageFilename, string.Empty);    
                }
                else
                {
                    data.ImageId = 0;
                }

                nNewId = InsertNewArchivEntry(sqlTrans, data);
            }
            }
            catch
            {
                // Only a self-opened transaction is rolled back here; a caller's transaction is
                // left for the caller to end. The exception is rethrown either way.
                if (newTrans)
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
                throw;
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                // A new id of 0 counts as failure, so the document and image written above are
                // discarded with the transaction.
                if (nNewId > 0)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return nNewId;
        }

        /// <summary>
        /// Returns null when no transaction is found. A self-opened transaction is committed
        /// whether or not an entry was read, and there is no catch, so an exception here leaves it
        /// open.
        /// </summary>
        public ArchiveObj GetArchivEntry(int nTransActionId, uint nId)
        {
            bool newTrans = false;
            if (nTransActionId == 0)
            {
                // if transaction id is 0 then create new transaction and remember ... new trans -> rember
                nTransActionId = GetNewTransactionId();
                newTrans = true;
            }

            ArchiveObj data = null;
            var sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                data = GetArchivEntry(sqlTrans, nId);
            }

            // if transaction was no t provided by parameter commit and clean completly
            if (newTrans)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return data;
        }

        /// <summary>
        /// The where text goes unchanged to the table object. Returns null when no read-only
        /// transaction could be started.
        /// </summary>
        public DataTable GetArchivQueryResult(string sWhereStatement)
        {
            DataTable resultTable = null;
            var sqlTrans = StartReadOnlyTransaction();
            if (sqlTrans != null)
            {
                resultTable = GetArchivQueryResult(sqlTrans, sWhereStatement);
                CommitAndCloseTransaction(sqlTrans);
            }

            return resultTable;
        }

        public DataTable GetUserTrackingResult(string sWhereStatement)
        {
            DataTable resultTable = null;
            var sqlTrans = StartReadOnlyTransaction();
            if (sqlTrans != null)
            {
                resultTable = GetUserTrackingQueryResult(sqlTrans, sWhereStatement);
                CommitAndCloseTransaction(sqlTrans);
            }

            return resultTable;
        }

        #endregion
    }
}
