/*
 * Wraps a remote host (MyHost) for solder profiles, profile tree nodes and templates, and adds
 * export and import of a single profile file. Nearly every public method checks IsHostAvailable,
 * returns 0, null, false or an empty string when the host is missing, and otherwise forwards its
 * arguments unchanged. Export and import open their own transaction with GetNewTransactionId, call
 * the per-transaction methods inside it, and close it in a finally block; import rolls back unless
 * a nonzero profile id survives every step. The tree methods keep state between calls: a count or
 * branch call fills a cached list, and the matching index getter then reads that list one node at
 * a time as a delimited string token, so the fill call must come first.
 */
#region Using Directives

using GarneVo.Basic;
using LanreRia;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

using Pridanex.Database.Client.ComInterface;
using Pridanex.Database.Client.ExIm;
using System.IO;

#endregion Using Directives

namespace Pridanex.Database.Client.Base
{
    /// <summary>
    /// Members used here but not declared, such as GetNewTransactionId,
    /// CommitAndCloseTransactionId, GetDocumentById, InsertNewDocument, IsHostAvailable and MyHost,
    /// are inherited; the transaction id they pass around is an Int32 where 0 means no transaction
    /// was opened.
    /// </summary>
    public class CBClientProfilManagerBase : DBClientDocumentManagerBase, IDbClientProfilManagerInterface
    {
        #region Members

        /// <summary>
        /// Most methods log their parameters at debug level on entry, so the log shows each host
        /// call with its arguments.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Root tree nodes for one user, refilled by GetRootUserNodesCount and read by
        /// GetUserNodeByIndex, IsNodeUserNode, GetUserContainerBranch and GetUserCompleteBranch;
        /// null until the first fill, and left as is when the host is unavailable.
        /// </summary>
        private List<TreeNode> _rootUserTreeNodes;
        /// <summary>
        /// Result of the most recent branch call, either GetContainerBranch or GetCompleteBranch;
        /// each call overwrites it, and GetBranchNodeByIndex reads whichever one ran last.
        /// </summary>
        private List<TreeNode> _userBranch;
        /// <summary>
        /// Flat, unordered node array from the host, kept only as input for BringBranchInOrder
        /// while it builds _userBranch.
        /// </summary>
        private List<TreeNode> _plainBranch;

        #endregion Members

        #region public function
        /// <summary>
        /// Reads the profile, and for a document id or image id above 0 writes that file to the
        /// temp folder, then stores its bare file name, its description and its Base64 content in
        /// the export object. Returns false when no transaction is opened or on any exception. If
        /// GetProfilById returns null, reading nDocID throws and is caught, so the result is false.
        /// </summary>
        public Boolean ExportProfilById(UInt32 nId, String outpath)
        {
            Int32 nTransActionId = 0;
            try
            {
                // A return from inside try still runs finally, where the check for an id above 0
                // skips the commit when no transaction was opened.
                nTransActionId = GetNewTransactionId();
                if (nTransActionId == 0)
                    return false;

                ExImpObj impObj = new ExImpObj();

                impObj.ProfilData = GetProfilById(nTransActionId, nId);

                //Add Document
                if (impObj.ProfilData.nDocID > 0)
                {
                    String srcPath = SpecialFolder.GetMyTempDir();
                    // The returned path is used both for the file name and for the Base64 read.
                    // Only FileInfo.Name is exported, so the import side rebuilds the path under
                    // its own temp folder.
                    String fullName = GetDocumentById(nTransActionId, srcPath, impObj.ProfilData.nDocID);
                    FileInfo fSrc = new FileInfo(fullName);
                    impObj.DocumentName = fSrc.Name;
                    impObj.DocumentDescription = GetDocumentDescription(nTransActionId, impObj.ProfilData.nDocID);
                    impObj.DocumentBase = Base64Util.FileToBase64(fullName);
                }

                //Add Image - Same as Document;
                if (impObj.ProfilData.nImageID > 0)
                {
                    String srcPath = SpecialFolder.GetMyTempDir();
                    String fullName = GetDocumentById(nTransActionId, srcPath, impObj.ProfilData.nImageID);
                    FileInfo fSrc = new FileInfo(fullName);
                    impObj.ImageName = fSrc.Name;
                    impObj.ImageDescription = GetDocumentDescription(nTransActionId, impObj.ProfilData.nImageID);
                    impObj.ImageBase = Base64Util.FileToBase64(fullName);
                }

                // The export object is written to outpath only after both optional attachments are
                // filled; an exception at any earlier step means no file is written.
                ExImpManager.SaveExportFile(outpath, impObj);
            }
            catch (Exception ex)
            {
                MakeErrorLogEntry(String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
                MakeErrorLogEntry(ex.Message);
                return false;
            }
            finally
            {
                // The export makes no inserts or updates through this transaction, so it is
                // committed, not rolled back, even after a caught failure.
                if (nTransActionId > 0)
                    CommitAndCloseTransactionId(nTransActionId);
            }
            return true;
        }
        /// <summary>
        /// Will check existance before 
        /// </summary>
        public Boolean CheckImportExistance(String file)
        {
            _logger.Debug("Parameter: file=" + file);

            // Returns false both when the file cannot be loaded and when no profile with the
            // file's GUID exists, so the caller cannot tell these cases apart.
            ExImpObj impObj = ExtractImportObjectFromFile(file);

            if (impObj == null)
                return false;

            return CheckProfilGuidExistance(impObj.ProfilData.Guid);
        }
        /// <summary>
        /// Looks up a profile by GUID in its own short transaction and returns true only when the
        /// query gives at least one row. Returns false on a zero transaction id, an exception, or a
        /// null table, which GetSolderProfilQuery returns when the host is unavailable.
        /// </summary>
        public Boolean CheckProfilGuidExistance(String guid)
        {
            _logger.Debug("Parameter: guid=" + guid);
           
            Int32 nTransActionId = 0;
            DataTable dataTable;

            try
            {
                nTransActionId = GetNewTransactionId();
                if (nTransActionId == 0)
                    return false;

                // A null guid becomes an empty string, and each single quote is doubled so the
                // value stays inside the SQL literal; for example, a'b becomes GUID='a''b'.
                String where = String.Format("GUID='{0}'", (guid ?? String.Empty).Replace("'", "''"));

                // The where text is passed to the host unchanged, so this escaping is the only
                // quoting the value gets.
                dataTable = GetSolderProfilQuery(nTransActionId, where);
            }
            catch (Exception ex)
            {
                MakeErrorLogEntry(String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
                MakeErrorLogEntry(ex.Message);
                return false;
            }
            finally
            {
                if (nTransActionId > 0)
                    CommitAndCloseTransactionId(nTransActionId);
            }

            // dataTable is always assigned when this line is reached, because every earlier path
            // that skips the assignment has already returned.
            if (dataTable != null)
                return dataTable.Rows.Count > 0;

            return false;
        }
        /// <summary>
        /// Returns the new profile id, or 0 on failure. The file is parsed before a transaction is
        /// opened, so an unreadable file never opens a transaction. The profile is inserted under
        /// parentId, then the optional document and image are each written from Base64 to a temp
        /// file, inserted, and linked to the profile. A failed link sets nId to 0, which makes
        /// finally roll back the whole transaction. If Base64ToFile returns false, that attachment
        /// is skipped and the profile is still committed without it.
        /// </summary>
        public UInt32 ImportProfilFromFile(UInt32 parentId, String file)
        {
            _logger.Debug("Parameter: parentId=" + parentId + ", file=" + file);

            UInt32 nId = 0;
            Int32 nTransActionId = 0;
            ExImpObj impObj;

            try
            {
                impObj = ExtractImportObjectFromFile(file);

                if (impObj == null)
                    return 0;

                nTransActionId = GetNewTransactionId();
                if (nTransActionId == 0)
                    return 0;

                //Insert Base
                nId = InsertNewProfil(nTransActionId, impObj.ProfilData, parentId);

                //2. Insert Document
                if (!String.IsNullOrWhiteSpace(impObj.DocumentBase))
                {
                    // Path.GetFileName keeps only the last name part of the stored name, so the
                    // file lands directly in the temp folder; for example, sub\a.pdf becomes
                    // a.pdf.
                    String fullName = Path.Combine(SpecialFolder.GetMyTempDir(), Path.GetFileName(impObj.DocumentName));
                    if (Base64Util.Base64ToFile(impObj.DocumentBase, fullName))
                    {
                        // The new document id is linked to the profile inside the same
                        // transaction, so a rollback also removes the inserted document.
                        UInt32 nDocId = InsertNewDocument(nTransActionId, impObj.DocumentDescription, fullName);

                        //Update Document reference
                        if (!UpdateProfilDocId(nTransActionId, nId, nDocId))
                            nId = 0;
                    }
                }

                //3. Insert Image
                if (!String.IsNullOrWhiteSpace(impObj.ImageBase))
                {
                    // Same name handling as for the document, so a stored name with folders cannot
                    // place the file outside the temp folder.
                    String fullName = Path.Combine(SpecialFolder.GetMyTempDir(), Path.GetFileName(impObj.ImageName));
                    if (Base64Util.Base64ToFile(impObj.ImageBase, fullName))
                    {
                        // As with the document, a failed image link zeroes nId and causes the
                        // whole import to be rolled back.
                        UInt32 nImageId = InsertNewImage(nTransActionId, impObj.ImageDescription, fullName);

                        //Update Image reference
                        if (!UpdateProfilImageId(nTransActionId, nId, nImageId))
                            nId = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                MakeErrorLogEntry(String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
                MakeErrorLogEntry(ex.Message);
                // nId is set to 0 before returning so that finally, which runs after this return
                // value is fixed, sees 0 and rolls back.
                nId = 0;
                return nId;
            }
            finally
            {
                // Commit happens only when nId is above 0. A zero from a failed insert, a failed
                // link or an exception rolls back every insert made in this transaction.
                if (nTransActionId > 0)
                {
                    if (nId > 0)
                        CommitAndCloseTransactionId(nTransActionId);
                    else
                        RollbackAndCloseTransactionId(nTransActionId);
                }
            }
            return nId;
        }
        /// <summary>
        /// Turns any exception from ExImpManager.LoadImportFile into a logged error and a null
        /// result. Both callers check for null before reading ProfilData.
        /// </summary>
        private ExImpObj ExtractImportObjectFromFile(String file)
        {
            _logger.Debug("Parameter: file=" + file);
            
            ExImpObj impObj;
            try
            {
                impObj = ExImpManager.LoadImportFile(file);
            }
            catch (Exception ex)
            {
                MakeErrorLogEntry(String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
                MakeErrorLogEntry(ex.Message);
                return null;
            }

            return impObj;
        }
        #endregion

        #region Profil
        /// <summary>
        /// Returns the new profile id from the host, or 0 when the host is unavailable.
        /// ImportProfilFromFile treats 0 as failure.
        /// </summary>
        public UInt32 InsertNewProfil(Int32 nTransActionId, ProfilDataObj data, UInt32 parentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", data=" + data + ", parentId=" + parentId);
            
            if (IsHostAvailable() == false)
                return 0;

            return MyHost.InsertNewProfil(nTransActionId, data, parentId);
        }

        /// <summary>
        /// Returns null when the host is unavailable, so callers that read fields of the result
        /// must handle null; ExportProfilById does this only through its catch block.
        /// </summary>
        public ProfilDataObj GetProfilById(Int32 nTransActionId, UInt32 nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetProfilById(nTransActionId, nId);
        }

        public Boolean UpdateProfil(Int32 nTransActionId, ProfilDataObj data)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", data=" + data);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.UpdateProfil(nTransActionId, data);
        }

        public Boolean DeleteProfil(Int32 nTransActionId, UInt32 nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.DeleteProfil(nTransActionId, nId);
        }

        public Boolean UpdateProfilDocId(Int32 nTransActionId, UInt32 nId, UInt32 nDocId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nDocId=" + nDocId);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.UpdateProfilDocId(nTransActionId, nId, nDocId);
        }

        public Boolean UpdateCalibrationValue(Int32 nTransActionId, UInt32 nId, UInt32 nCalValue)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nCalValue=" + nCalValue);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.UpdateCalibrationValue(nTransActionId, nId, nCalValue);
        }

        /// <summary>
        /// There is no separate reset call on the host: it writes
        /// PridanexConstants.DefaultCalibrationValue through the same UpdateCalibrationValue host
        /// call.
        /// </summary>
        public Boolean ResetCalibrationValue(Int32 nTransActionId, UInt32 nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.UpdateCalibrationValue(nTransActionId, nId, PridanexConstants.DefaultCalibrationValue);
        }

        public Boolean UpdateProfilImageId(Int32 nTransActionId, UInt32 nId, UInt32 nImageId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nImageId=" + nImageId);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.UpdateProfilImageId(nTransActionId, nId, nImageId);
        }

        public HeaterConfigDataObj GetHeaterConfigById(Int32 nTransActionId, UInt32 nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetHeaterConfigById(nTransActionId, nId);
        }
        public PlacerDataObj GetPositionBySolderId(Int32 nTransActionId, UInt32 nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetPositionBySolderId(nTransActionId, nId);
        }
        /// <summary>
        /// profilIdFilter and nSearchType are forwarded unchanged; no values are checked or escaped
        /// here.
        /// </summary>
        public DataTable GetSolderProfilQueryFromMultipleParam(Int32 nTransActionId, ProfilDataObj data, String profilIdFilter, Int32 nSearchType)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", data=" + data + ", profilIdFilter=" + profilIdFilter + ", nSearchType=" + nSearchType);
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetSolderProfilQueryFromMultipleParam(nTransActionId, data, profilIdFilter, nSearchType);
        }
        public DataTable GetSolderProfilQueryFromProfilIdToken(Int32 nTransActionId, String profilIdToken)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", profilIdToken=" + profilIdToken);
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetSolderProfilQueryFromProfilIdToken(nTransActionId, profilIdToken);
        }
        /// <summary>
        /// whereStatement goes to the host as raw text, so callers must escape any values they put
        /// in it, as CheckProfilGuidExistance does for single quotes.
        /// </summary>
        public DataTable GetSolderProfilQuery(Int32 nTransActionId, String whereStatement)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", whereStatement=" + whereStatement);
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetSolderProfilQuery(nTransActionId, whereStatement);
        }
        public Boolean UpdatePrintPosition(Int32 nTransActionId, UInt32 nId, Int32 nPosX, Int32 nPosY)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nPosX=" + nPosX + ", nPosY=" + nPosY);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.UpdatePrintPosition(nTransActionId, nId, nPosX, nPosY);
        }
        public Boolean UpdateTargetPosition(Int32 nTransActionId, UInt32 nId, Int32 nPosX, Int32 nPosY)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nPosX=" + nPosX + ", nPosY=" + nPosY);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.UpdateTargetPosition(nTransActionId, nId, nPosX, nPosY);
        }
        /// <summary>
        /// Forwards to the host's UpdatePlacerPosition, whose name differs from this method's.
        /// </summary>
        public Boolean UpdatePlacePosition(Int32 nTransActionId, UInt32 nId, Int32 nPosition)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId + ", nPosition=" + nPosition);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.UpdatePlacerPosition(nTransActionId, nId, nPosition);
        }
        #endregion

        #region Tree
        /// <summary>
        /// Returns the new container id from the host, or 0 when the host is unavailable.
        /// </summary>
        public UInt32 AddTreeContainer(Int32 nTransActionId, String name, UInt32 parentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", name=" + name + ", parentId=" + parentId);
            if (IsHostAvailable() == false)
                return 0;

            return MyHost.AddTreeContainer(nTransActionId, name, parentId);
        }

        public Boolean RemoveTreeContainer(Int32 nTransActionId, UInt32 nodeId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.RemoveTreeContainer(nTransActionId, nodeId);
        }

        public Boolean RenameContainer(Int32 nTransActionId, UInt32 nodeId, String newName)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId + ", newName=" + newName);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.RenameContainer(nTransActionId, nodeId, newName);
        }

        public Boolean RemoveTreeSolderNode(Int32 nTransActionId, UInt32 nodeId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.RemoveTreeSolderNode(nTransActionId, nodeId);
        }

        public Boolean MoveTreeNodeToNewParent(Int32 nTransActionId, UInt32 nodeId, UInt32 newParentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId + ", newParentId=" + newParentId);
            if (IsHostAvailable() == false)
                return false;

            return MyHost.MoveTreeNodeToNewParent(nTransActionId, nodeId, newParentId);
        }

        /// <summary>
        /// Returns the id the host gives back for the copy, or 0 when the host is unavailable.
        /// </summary>
        public UInt32 CopyTreeNodeToNewParent(Int32 nTransActionId, UInt32 nodeId, UInt32 newParentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId + ", newParentId=" + newParentId);
            if (IsHostAvailable() == false)
                return 0;

            return MyHost.CopyTreeNodeToNewParent(nTransActionId, nodeId, newParentId);
        }

        /// <summary>
        /// Returns String.Empty, not null, when the host is unavailable.
        /// </summary>
        public String GetSolderProfilIdFilterFromContainerNode(Int32 nTransActionId, UInt32 nodeId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodeId=" + nodeId);

            if (IsHostAvailable() == false)
                return String.Empty;

            return MyHost.GetSolderProfilIdFilterFromContainerNode(nTransActionId, nodeId);
        }

        /// <summary>
        /// Refills the root node cache for userId and returns its size. When the host is
        /// unavailable, it returns 0 without touching the cache, so nodes cached earlier stay
        /// readable by the index getters.
        /// </summary>
        public Int32 GetRootUserNodesCount(UInt32 userId, Boolean includeTreeUser)
        {
            _logger.Debug("Parameter: userId=" + userId + ", includeTreeUser=" + includeTreeUser);

            if (IsHostAvailable() == false)
                return 0;

            try
            {
                if (_rootUserTreeNodes == null)
                {
                    _logger.Debug("_rootUserTreeNodes = new List<TreeNode>()");
                    _rootUserTreeNodes = new List<TreeNode>();
                }

                // The cache is cleared before the host call, so if the host returns null the count
                // is 0 and no nodes from a previous user remain.
                _rootUserTreeNodes.Clear();

                TreeNode[] array = MyHost.GetRootUserNodesAsArray(userId, includeTreeUser);

                if (array != null)
                {
                    _logger.Debug("_rootUserTreeNodes = array.ToList()");
                    _rootUserTreeNodes = array.ToList();

                    // The guard skips the per-node loop when debug logging is off.
                    if (_logger.IsDebugEnabled)
                    {
                        foreach (TreeNode treeNode in _rootUserTreeNodes)
                        {
                            _logger.Debug("treeNode.Name=" + treeNode.Name);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return 0;
            }

            return _rootUserTreeNodes == null ? 0 : _rootUserTreeNodes.Count;
        }

        /// <summary>
        /// Reads from the cache filled by GetRootUserNodesCount. With 3 cached nodes, indexes 0 to
        /// 2 return tokens and index 3 returns String.Empty.
        /// </summary>
        public String GetUserNodeByIndex(Int32 index)
        {
            _logger.Debug("Parameter: index=" + index);
            
            if (_rootUserTreeNodes == null || _rootUserTreeNodes.Count == 0)
                return String.Empty;

            if (index >= _rootUserTreeNodes.Count)
                return String.Empty;

            TreeNode node = _rootUserTreeNodes[index];

            return ConvertTreeNodeToStringToken(node);
        }

        /// <summary>
        /// Checks only the cached root nodes, with no host call, so it returns false before
        /// GetRootUserNodesCount has run.
        /// </summary>
        public Boolean IsNodeUserNode(UInt32 nodeId)
        {
            _logger.Debug("Parameter: nodeId=" + nodeId);
            
            if (_rootUserTreeNodes == null || _rootUserTreeNodes.Count == 0)
                return false;

            return _rootUserTreeNodes.Any(node => node.TreeNodeId == nodeId);
        }

        /// <summary>
        /// Wraps nodeId in a new TreeNode so that a node which is not in the root cache can also
        /// have its branch loaded into _userBranch.
        /// </summary>
        public Int32 GetNodeFollowers(UInt32 nodeId)
        {
            _logger.Debug("Parameter: nodeId=" + nodeId);
            
            TreeNode node = new TreeNode(0, nodeId);

            return GetContainerBranch(node);
        }

        /// <summary>
        /// Loads a branch only for an id present in the root cache; for any other id it returns 0
        /// and leaves _userBranch unchanged.
        /// </summary>
        public Int32 GetUserContainerBranch(UInt32 nodeId)
        {
            _logger.Debug("Parameter: nodeId=" + nodeId);
            
            if (_rootUserTreeNodes == null || _rootUserTreeNodes.Count == 0)
                return 0;
            
            foreach (TreeNode treeNode in _rootUserTreeNodes)
            {
                if (treeNode.TreeNodeId == nodeId)
                {
                    return GetContainerBranch(treeNode);
                }
            }

            return 0;
        }

        /// <summary>
        /// Clears _userBranch, fetches the flat branch from the host into _plainBranch, and then
        /// orders it into _userBranch, starting from the given node's TreeNodeId as parent. Only
        /// nodes reached through ParentId links from that id are added, so the count excludes
        /// unrelated nodes. Any exception returns 0.
        /// </summary>
        private Int32 GetContainerBranch(TreeNode node)
        {
            _logger.Debug("Parameter: node=" + node);

            try
            {
                if (_userBranch == null)
                {
                    _userBranch = new List<TreeNode>();
                }
                _userBranch.Clear();

                TreeNode[] array = MyHost.GetContainerBranchAsArray(node);

                if (array != null)
                {
                    // If the host returns null, _plainBranch keeps the previous array and
                    // _userBranch stays empty, so the count is 0.
                    _plainBranch = array.ToList();
                    if (_plainBranch.Count > 0)
                        BringBranchInOrder(node.TreeNodeId);
                }

            }
            catch (Exception)
            {
                return 0;
            }
            if (_userBranch == null)
                return 0;

            return _userBranch.Count;
        }

        /// <summary>
        /// Using _plainBranch 
        /// </summary>
        private void BringBranchInOrder(UInt32 parentId)
        {
            // Appends all direct children of parentId first, then recurses into each child in
            // turn. For root R with children A and B, where A has A1 and B has B1, the order is A,
            // B, A1, B1. The ParentId links must not form a cycle, or the recursion never ends.
            _logger.Debug("Parameter: parentId=" + parentId);

            List<TreeNode> lList = _plainBranch.Where(treeNode => treeNode.ParentId == parentId).ToList();

            if (lList.Count == 0)
                return;

            foreach (TreeNode node in lList)
            {
                _userBranch.Add(node);
            }

            foreach (TreeNode node in lList)
            {
                BringBranchInOrder(node.TreeNodeId);
            }
        }
        /// <summary>
        /// Reads _userBranch, which holds whichever branch was loaded last by GetContainerBranch or
        /// GetCompleteBranch; an index at or past the count returns String.Empty.
        /// </summary>
        public String GetBranchNodeByIndex(Int32 index)
        {
            _logger.Debug("Parameter: index=" + index);
            
            if (_userBranch == null || _userBranch.Count == 0)
                return String.Empty;

            if (index >= _userBranch.Count)
                return String.Empty;

            TreeNode node = _userBranch[index];

            return ConvertTreeNodeToStringToken(node);
        }

        /// <summary>
        /// Uses only the first root node with a matching id. Because Select is lazy,
        /// GetCompleteBranch runs just for that node; with no match, FirstOrDefault gives 0.
        /// </summary>
        public Int32 GetUserCompleteBranch(UInt32 nodeId)
        {
            _logger.Debug("Parameter: nodeId=" + nodeId);
            
            if (_rootUserTreeNodes == null || _rootUserTreeNodes.Count == 0)
                return 0;
            
            return _rootUserTreeNodes.Where(node => node.TreeNodeId == nodeId).Select(node => GetCompleteBranch(node)).FirstOrDefault();
        }

        /// <summary>
        /// Unlike GetContainerBranch, the host array becomes _userBranch as is, without reordering,
        /// and _plainBranch is not touched. On an exception or a null array the count is 0.
        /// </summary>
        private Int32 GetCompleteBranch(TreeNode node)
        {
            _logger.Debug("Parameter: node.Name=" + node.Name);
            
            if (IsHostAvailable() == false)
                return 0;

            try
            {
                if (_userBranch == null)
                {
                    _userBranch = new List<TreeNode>();
                }
                _userBranch.Clear();

                TreeNode[] array = MyHost.GetCompleteBranchAsArray(node);

                if (array != null)
                {
                    _userBranch = array.ToList();
                }
            }
            catch (Exception)
            {
                return 0;
            }

            return _userBranch == null ? 0 : _userBranch.Count;
        }

        /// <summary>
        /// Added for easier client access for programmers. Use by Client only;
        /// Tostring seperated by ';'
        /// </summary>
        private String ConvertTreeNodeToStringToken(TreeNode node)
        {
            // Produces five fields in order: node id, node type, object id, parent id and name.
            // Each number that is not above 0 becomes "0", and a null or empty name becomes a
            // single space so the last field is never empty. For example, id 5, type 2, object 0,
            // parent 1 and name Box give the parts 5, 2, 0, 1 and Box.
            _logger.Debug("Parameter: node.Name=" + node.Name);
            
            List<String> list = new List<String>()
                {
                    node.TreeNodeId > 0 ? Convert.ToString(node.TreeNodeId) : "0",
                    node.TreeNodeType > 0 ? Convert.ToString(node.TreeNodeType) : "0",
                    node.ObjectId > 0 ? Convert.ToString(node.ObjectId) : "0",
                    node.ParentId > 0 ? Convert.ToString(node.ParentId) : "0",
                    !String.IsNullOrEmpty(node.Name) ? node.Name : " "          
                };

            return InterfaceFunctions.GetParameterArray(list);
        }

        /// <summary>
        /// nodes must not be null, because nodes.Count is read for the log before the host check.
        /// </summary>
        public Boolean RemoveTreeSolderNodes(Int32 nTransActionId, List<TreeNode> nodes)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodes.Count=" + nodes.Count);

            if (IsHostAvailable() == false)
                return false;

            return MyHost.RemoveTreeSolderNodes(nTransActionId, nodes.ToArray());
        }

        /// <summary>
        /// As with removal, nodes must be non-null; the list is copied to an array for the host
        /// call.
        /// </summary>
        public Boolean MoveTreeSolderNodesToNewParent(Int32 nTransActionId, List<TreeNode> nodes, UInt32 newParentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodes.Count=" + nodes.Count + ", newParentId=" + newParentId);

            if (IsHostAvailable() == false)
                return false;

            return MyHost.MoveTreeSolderNodesToNewParent(nTransActionId, nodes.ToArray(), newParentId);
        }

        public Boolean CopyTreeSolderNodesToNewParent(Int32 nTransActionId, List<TreeNode> nodes, UInt32 newParentId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nodes.Count=" + nodes.Count + ", newParentId=" + newParentId);

            if (IsHostAvailable() == false)
                return false;

            return MyHost.CopyTreeSolderNodesToNewParent(nTransActionId, nodes.ToArray(), newParentId);
        }

        /// <summary>
        /// When the host is unavailable this returns the text "0", not String.Empty like the other
        /// string methods.
        /// </summary>
        public String GetUserSolderProfilFilter(UInt32 userId)
        {
            _logger.Debug("Parameter: userId=" + userId);
            
            if (IsHostAvailable() == false)
                return "0";//Important;

            return MyHost.GetUserSolderProfilFilter(userId);
        }
        #endregion

        #region Template
        /// <summary>
        /// Returns null when the host is unavailable; otherwise returns the host's template profile
        /// for nId.
        /// </summary>
        public ProfilDataObj GetTemplateProfilById(Int32 nTransActionId, UInt32 nId)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", nId=" + nId);
            
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetTemplateProfilById(nTransActionId, nId);
        }

        /// <summary>
        /// The language text is forwarded unchanged; the result is null when the host is
        /// unavailable.
        /// </summary>
        public DataTable GetProfilTemplates(Int32 nTransActionId, String language)
        {
            _logger.Debug("Parameter: nTransActionId=" + nTransActionId + ", language=" + language);
            
            if (IsHostAvailable() == false)
                return null;

            return MyHost.GetProfilTemplates(nTransActionId, language);
        }
        #endregion
    }
}
