using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Pridanex.WCF.Lib.Ado.Tabels;
using Pridanex.WCF.Lib.Services;
using Pridanex.WCF.Lib.Interfaces;
using GarneVo.Basic;

namespace Pridanex.WCF.Lib.Ado.Layer
{
    public class DocumentManagerBase : SolderTreeManagerBase ,IDocumentManagerInterface
    {
        #region private members
        private DocumentTable _tableDocs;
        private ImageUtil _imageUtil;
        #endregion

        #region initialize
        protected void Initialize(string sConnectionString)
        {
            if (_tableDocs == null)
            {
                _tableDocs = new DocumentTable();
            }
            _imageUtil = new ImageUtil();
            base.Initialize(sConnectionString);
        }
        #endregion

        #region document table access

        protected uint InsertNewDocument(System.Data.SqlClient.SqlTransaction sqlTrans, string sDescription, string sDocPath)
        {
            return _tableDocs.InsertNewDocument(sqlTrans, sDescription, sDocPath);
        }

        protected bool ReplaceDocument(System.Data.SqlClient.SqlTransaction sqlTrans, uint nId, string sDocPath)
        {
            return _tableDocs.ReplaceDocument(sqlTrans, nId, sDocPath);
        }


        protected string GetDocumentById(System.Data.SqlClient.SqlTransaction sqlTrans
            , string sOutputPath, uint nId)
        {
            return _tableDocs.GetDocumentById(sqlTrans,sOutputPath, nId);
        }

        protected uint InsertImageByStream(System.Data.SqlClient.SqlTransaction sqlTrans
            , Stream image, string sName, string sDescription)
        {
            return _tableDocs.InsertImageByStream(sqlTrans, image, sName, sDescription);
        }


        protected bool ReplaceImageByStream(System.Data.SqlClient.SqlTransaction sqlTrans
            , uint nId, Stream stream, string docname)
        {
            return _tableDocs.ReplaceImageByStream(sqlTrans,nId,stream,docname);
        }

        protected Stream GetDocumentStreamById(System.Data.SqlClient.SqlTransaction sqlTrans
                    , uint nId)
        {
            return _tableDocs.GetDocumentStreamById(sqlTrans,nId);
        }

        protected string GetDocumentDescription(System.Data.SqlClient.SqlTransaction sqlTrans
                    , uint nId)
        {
            return _tableDocs.GetDocumentDescription(sqlTrans, nId);
        }

        protected bool UpdateDocumentDescription(System.Data.SqlClient.SqlTransaction sqlTrans
                    , uint nId, string sDescription)
        {
            return _tableDocs.UpdateDocumentDescription(sqlTrans, nId, sDescription);
        }

        protected bool DeleteDocumentById(System.Data.SqlClient.SqlTransaction sqlTrans
                    , uint nId)
        {
            return _tableDocs.DeleteById(sqlTrans, nId);
        }

        #endregion

        #region IDocumentManagerInterface Members
        /// <summary>
        /// Insert a new document to database.This is used when you open a new connection to the service. 
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="sDocPath">The path of the doc on disk. The file must exists.</param>
        /// <returns>return the id on success.Error value is 0</returns> 
        public uint InsertNewDocument(int nTransActionId, string sDescription, string sDocPath)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            uint nNewDocumentId = 0;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                nNewDocumentId = InsertNewDocument(sqlTrans, sDescription, sDocPath);
            }

            if (bCreateOwnTransAction)
            {
                if (nNewDocumentId > 0)
                    CommitAndCloseTransactionId(nTransActionId);
                else
                    RollbackAndCloseTransactionId(nTransActionId);
            }

            return nNewDocumentId;

        }

        protected Stream GetStreamFormImagePath(string sImagePath)
        {
            Stream stream;
            try
            {
                Bitmap bitmap = _imageUtil.LoadBitmapFromFile(sImagePath, 640, 480);

                stream = new MemoryStream();
                bitmap.Save(stream, ImageFormat.Jpeg);
                stream.Position = 0;
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType
                                        , System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                LoggerService.Instance.GetLogger().WriteMessage("Error", "Image: " + sImagePath);
                return null;
            }

            return stream;
        }

        public uint InsertNewImage(int nTransActionId, string sDescription, string sImagePath)
        {
            Stream stream = GetStreamFormImagePath(sImagePath);

            if (stream == null)
            {
                return 0;
            }
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            uint nNewImageId = 0;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                FileInfo fileInfo = new FileInfo(sImagePath);
                nNewImageId = InsertImageByStream(sqlTrans, stream, fileInfo.Name, sDescription);
            }

            if (bCreateOwnTransAction)
            {
                if (nNewImageId > 0)
                    CommitAndCloseTransactionId(nTransActionId);
                else
                    RollbackAndCloseTransactionId(nTransActionId);
            }

            return nNewImageId;

        }

        /// <summary>
        /// Replace a document to database.This is used when want to update the document on database.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="sDocPath">The path of the doc on disk. The file must exists.</param>
        /// <returns>Return true=> ok , false => fail</returns> 
        public bool ReplaceDocument(int nTransActionId, uint nId, string sDocPath)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = false;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = ReplaceDocument(sqlTrans, nId, sDocPath);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;

        }


        public bool ReplaceImage(int nTransActionId, uint nId, string sImagePath)
        {
            Stream stream = GetStreamFormImagePath(sImagePath);

            if (stream == null)
            {
                return false;
            }

            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = false;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = ReplaceImageByStream(sqlTrans, nId, stream, sImagePath);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;

        }

        /// <summary>
        /// Get a document from database by Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="sOutputPath">The path to save the document.</param>
        /// <param name="nId">The document id.</param>
        /// <returns>Return the patch of the saved document or empty if fail</returns> 
        public string GetDocumentById(int nTransActionId, string sOutputPath, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            string sDocPath = string.Empty;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                sDocPath = GetDocumentById(sqlTrans, sOutputPath, nId);
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return sDocPath;

        }


        /// <summary>
        /// Get a document  as a stream by Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param> 
        /// <param name="nId">The document id.</param>
        /// <returns>Return the stream of the document or null if fail</returns> 
        public Stream GetDocumentStreamById(int nTransActionId, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            Stream stream = null;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                stream = GetDocumentStreamById(sqlTrans, nId);
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return stream;

        }

        /// <summary>
        /// Get a document description by Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param> 
        /// <param name="nId">The document id.</param>
        /// <returns>Return the description of the document or empty string if fail</returns> 
        public string GetDocumentDescription(int nTransActionId, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            string sDocDescription = string.Empty;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                sDocDescription = GetDocumentDescription(sqlTrans, nId);
            }

            if (bCreateOwnTransAction)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return sDocDescription;

        }

        /// <summary>
        /// Updates a document description by Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param> 
        /// <param name="nId">The document id.</param>
        /// <param name="sDescription">The new Description</param>
        /// <returns>Return true=> ok , false => fail</returns>
        public bool UpdateDocumentDescription(int nTransActionId, uint nId, string sDescription)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = false;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = UpdateDocumentDescription(sqlTrans, nId, sDescription);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;

        }


        /// <summary>
        /// Delete a document from database by Id.
        /// </summary>
        /// <param name="nTransActionId">The  id of the transaction.If it is 0 then a new transaction is created and
        ///                              a commit is done after insert the document(or a rollback on fail).If it<br></br>
        ///                              is not 0. Only after CommitTransAction the insert operation have affect.</param>
        /// <param name="nId">The document id.</param>
        /// <returns>Return true=> ok , false => fail</returns> 
        public bool DeleteDocumentById(int nTransActionId, uint nId)
        {
            bool bCreateOwnTransAction = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                bCreateOwnTransAction = true;
            }

            bool bRet = false;

            System.Data.SqlClient.SqlTransaction sqlTrans = GetTransactionFromDictionary(nTransActionId);
            if (sqlTrans != null)
            {
                bRet = DeleteDocumentById(sqlTrans, nId);
            }

            if (bCreateOwnTransAction)
            {
                if (bRet)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return bRet;

        }

        #endregion
    }
}
