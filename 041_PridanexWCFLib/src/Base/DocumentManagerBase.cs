/*
 * Stores and retrieves documents and images through a DocumentTable, with each public method
 * either joining a caller's transaction by id or opening its own. Passing transaction id 0 makes a
 * method open a transaction through the inherited tree manager and end it itself. Writes commit on
 * success and roll back on failure, while reads always commit. The protected overloads that take a
 * SqlTransaction forward straight to the table, so derived managers can combine them with other
 * work in one transaction. Images are read from a file path, re-encoded as JPEG into memory and
 * stored as a stream. Initialize must run first, because it creates the table and the image
 * helper.
 */
namespace Pridanex.WCF.Lib.Base
{
    using GarneVo.Basic;
    using Pridanex.WCF.Lib.Impl.Table;
    using Pridanex.WCF.Lib.Interfaces;
    using Pridanex.WCF.Lib.Services;

    using System;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;

    public class DocumentManagerBase : SolderTreeManagerBase, IDocumentManagerInterface
    {
        #region Attributes

        /// <summary>
        /// Logger taken once per instance from the shared LoggerService; it records the image path
        /// that failed to load, next to the exception logged by LoggerService.
        /// </summary>
        private readonly LogWriter _logger = LoggerService.Instance.GetLogger();

        /// <summary>
        /// Backing table for every document and image row; it stays null until Initialize runs, so
        /// each method here depends on Initialize having been called.
        /// </summary>
        private DocumentTable _tableDocs;

        /// <summary>
        /// Image helper used only by GetStreamFormImagePath; a new one is created on every
        /// Initialize call.
        /// </summary>
        private ImageUtil _imageUtil;
        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates the document table only when none exists yet, so repeat calls keep the same
        /// table, then passes the connection string on to the tree manager base. ProfilManagerBase
        /// reaches this method through its own base.Initialize call.
        /// </summary>
        protected void Initialize(string sConnectionString)
        {
            if (_tableDocs == null)
            {
                _tableDocs = new DocumentTable();
            }

            _imageUtil = new ImageUtil();
            base.Initialize(sConnectionString);
        }

        /// <summary>
        /// The SqlTransaction overloads below forward to DocumentTable without opening, committing
        /// or rolling back anything; whoever holds the transaction owns its outcome.
        /// </summary>
        protected uint InsertNewDocument(SqlTransaction sqlTrans, string sDescription, string sDocPath)
        {
            return _tableDocs.InsertNewDocument(sqlTrans, sDescription, sDocPath);
        }

        protected bool ReplaceDocument(SqlTransaction sqlTrans, uint nId, string sDocPath)
        {
            return _tableDocs.ReplaceDocument(sqlTrans, nId, sDocPath);
        }

        protected string GetDocumentById(SqlTransaction sqlTrans, string sOutputPath, uint nId)
        {
            return _tableDocs.GetDocumentById(sqlTrans, sOutputPath, nId);
        }

        protected uint InsertImageByStream(SqlTransaction sqlTrans, Stream image, string sName, string sDescription)
        {
            return _tableDocs.InsertImageByStream(sqlTrans, image, sName, sDescription);
        }

        protected bool ReplaceImageByStream(SqlTransaction sqlTrans, uint nId, Stream stream)
        {
            return _tableDocs.ReplaceImageByStream(sqlTrans, nId, stream);
        }

        protected Stream GetDocumentStreamById(SqlTransaction sqlTrans, uint nId)
        {
            return _tableDocs.GetDocumentStreamById(sqlTrans, nId);
        }

        protected string GetDocumentDescription(SqlTransaction sqlTrans, uint nId)
        {
            return _tableDocs.GetDocumentDescription(sqlTrans, nId);
        }

        protected bool UpdateDocumentDescription(SqlTransaction sqlTrans, uint nId, string sDescription)
        {
            return _tableDocs.UpdateDocumentDescription(sqlTrans, nId, sDescription);
        }

        protected bool DeleteDocumentById(SqlTransaction sqlTrans, uint nId)
        {
            return _tableDocs.DeleteById(sqlTrans, nId);
        }

        #endregion

        #region IDocumentManagerInterface

        /// <summary>
        /// Transaction id 0 means the caller has no transaction, so a new one is opened and marked
        /// internal. Example: id 0 with a table returning 17 commits and returns 17, while a table
        /// returning 0 rolls back and returns 0. A nonzero id joins the caller's transaction and
        /// leaves it open.
        /// </summary>
        public uint InsertNewDocument(int nTransActionId, string sDescription, string sDocPath)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            uint nRetValue = 0;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            // When no transaction is registered under the id, nothing is inserted and the result
            // stays 0.
            if (transaction != null)
            {
                nRetValue = InsertNewDocument(transaction, sDescription, sDocPath);
            }

            // Only a transaction opened by this call is ended here, and any id above 0 counts as
            // success.
            if (bIntern)
            {
                if (nRetValue > 0)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return nRetValue;
        }

        /// <summary>
        /// Returns a rewound JPEG MemoryStream built from the image file, or null after logging
        /// when loading or encoding throws.
        /// </summary>
        protected Stream GetStreamFormImagePath(string sImagePath)
        {
            Stream image = null;
            Bitmap bmp = null;
            try
            {
                // The values 640 and 480 are passed to ImageUtil exactly as given.
                bmp = _imageUtil.LoadBitmapFromFile(sImagePath, 640, 480);
                image = new MemoryStream();
                bmp.Save(image, ImageFormat.Jpeg);
                // The stream is rewound after Save, because otherwise the table would start
                // reading at the end of the stream and find no bytes.
                image.Position = 0;
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                _logger.WriteMessage("Error", "Image: " + sImagePath);
                // A null result tells InsertNewImage and ReplaceImage to return 0 or false before
                // any transaction is opened.
                return null;
            }

            return image;
        }

        public uint InsertNewImage(int nTransActionId, string sDescription, string sImagePath)
        {
            // The image is loaded before any transaction exists, so an unreadable path returns 0
            // without opening one.
            Stream image = GetStreamFormImagePath(sImagePath);
            if (image == null)
            {
                return 0;
            }

            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            uint nRetValue = 0;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // Only the file name part of the path is stored, so C:\img\board.png is stored as
                // board.png.
                FileInfo fi = new FileInfo(sImagePath);
                nRetValue = InsertImageByStream(transaction, image, fi.Name, sDescription);
            }

            if (bIntern)
            {
                if (nRetValue > 0)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return nRetValue;
        }

        public bool ReplaceDocument(int nTransActionId, uint nId, string sDocPath)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bReplace = false;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                // The table's bool decides the outcome: true commits an internal transaction and
                // false rolls it back.
                bReplace = ReplaceDocument(transaction, nId, sDocPath);
            }

            if (bIntern)
            {
                if (bReplace)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bReplace;
        }

        public bool ReplaceImage(int nTransActionId, uint nId, string sImagePath)
        {
            // Same order as InsertNewImage: the image is loaded first and the transaction opened
            // second, and the commit happens only when the table reports a successful replacement.
            Stream image = GetStreamFormImagePath(sImagePath);
            if (image == null)
            {
                return false;
            }

            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bReplace = false;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                bReplace = ReplaceImageByStream(transaction, nId, image);
            }

            if (bIntern)
            {
                if (bReplace)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bReplace;
        }

        public string GetDocumentById(int nTransActionId, string sOutputPath, uint nId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            // An empty string is returned when no transaction matches the id; otherwise the result
            // is whatever the table returns for the output path.
            string sRetValue = string.Empty;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                sRetValue = GetDocumentById(transaction, sOutputPath, nId);
            }

            if (bIntern)
            {
                // This is a read, so an internal transaction is committed even when the lookup
                // found nothing.
                CommitAndCloseTransactionId(nTransActionId);
            }

            return sRetValue;
        }

        public Stream GetDocumentStreamById(int nTransActionId, uint nId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            // Stays null when no transaction matches the id; a read-only call, so an internal
            // transaction is always committed.
            Stream retValue = null;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                retValue = GetDocumentStreamById(transaction, nId);
            }

            if (bIntern)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return retValue;
        }

        public string GetDocumentDescription(int nTransActionId, uint nId)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            // Empty string when no transaction matches the id; the internal transaction is
            // committed without checking the result.
            string retValue = string.Empty;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                retValue = GetDocumentDescription(transaction, nId);
            }

            if (bIntern)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return retValue;
        }

        public bool UpdateDocumentDescription(int nTransActionId, uint nId, string sDescription)
        {
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            // The description update commits only on true from the table, so a false result undoes
            // it within an internal transaction.
            bool bReplace = false;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                bReplace = UpdateDocumentDescription(transaction, nId, sDescription);
            }

            if (bIntern)
            {
                if (bReplace)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bReplace;
        }

        public bool DeleteDocumentById(int nTransActionId, uint nId)
        {
            // Delete follows the write pattern: an internal transaction commits on true and rolls
            // back on false, and a caller's transaction is left for the caller to end.
            bool bIntern = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bIntern = true;
            }

            bool bReplace = false;
            var transaction = GetTransactionFromDictionary(nTransActionId);
            if (transaction != null)
            {
                bReplace = DeleteDocumentById(transaction, nId);
            }

            if (bIntern)
            {
                if (bReplace)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bReplace;
        }
        #endregion
    }
}
