/*
 * Declares three client-side contracts over a database: one for solder profiles, their tree of
 * containers and nodes, and templates; one for opening and closing transactions and writing error
 * log entries; and one for reading and writing settings by code. Most profile and settings methods
 * take an Int32 transaction id, the same type that GetNewTransactionId returns and that
 * CommitAndCloseTransactionId or RollbackAndCloseTransactionId take back. Results are plain types,
 * DataTable, or data objects from LanreRia.DataObjects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LanreRia.DataObjects;

namespace Pridanex.Database.Client.ComInterface
{
    public interface IDbClientProfilManagerInterface
    {
        /// <summary>
        /// These two members, the two existence checks below them, and the tree count and index
        /// reads take no transaction id, unlike most members here.
        /// </summary>
        bool ExportProfilById(UInt32 nId, string outpath);
        UInt32 ImportProfilFromFile(UInt32 parentId, string file);

        UInt32 InsertNewProfil(Int32 nTransActionId, ProfilDataObj data, UInt32 parentId);
        bool CheckImportExistance(string file);
        bool CheckProfilGuidExistance(string guid);
        ProfilDataObj GetProfilById(Int32 nTransActionId, UInt32 nId);
        bool UpdateProfil(Int32 nTransActionId, ProfilDataObj data);
        bool DeleteProfil(Int32 nTransActionId, UInt32 nId);
        bool UpdateProfilDocId(Int32 nTransActionId, UInt32 nId, UInt32 nDocId);
        bool UpdateProfilImageId(Int32 nTransActionId, UInt32 nId, UInt32 nImageId);
        bool UpdatePrintPosition(Int32 nTransActionId, UInt32 nId, Int32 nPosX, Int32 nPosY);
        bool UpdateTargetPosition(Int32 nTransActionId, UInt32 nId, Int32 nPosX, Int32 nPosY);
        bool UpdatePlacePosition(Int32 nTransActionId, UInt32 nId, Int32 nPosition);

        HeaterConfigDataObj GetHeaterConfigById(Int32 nTransActionId, UInt32 nId);
        PlacerDataObj GetPositionBySolderId(Int32 nTransActionId, UInt32 nId);

        DataTable GetSolderProfilQueryFromMultipleParam(Int32 nTransActionId, ProfilDataObj data, string profilIdFilter, int nSearchType);
        DataTable GetSolderProfilQueryFromProfilIdToken(Int32 nTransActionId, string profilIdToken);
        DataTable GetSolderProfilQuery(Int32 nTransActionId, string whereStatement);

        UInt32 AddTreeContainer(Int32 nTransActionId, string name, UInt32 parentId);
        bool RemoveTreeContainer(Int32 nTransActionId, UInt32 nodeId);
        bool RenameContainer(Int32 nTransActionId, UInt32 nodeId, string newName);
        /// <summary>
        /// The reads from here to GetBranchNodeByIndex return an int count or a String chosen by
        /// int index, not a collection, so their results cross the interface as plain types.
        /// </summary>
        int GetRootUserNodesCount(UInt32 userId, Boolean includeTreeUser);
        int GetUserContainerBranch(UInt32 nodeId);
        int GetUserCompleteBranch(UInt32 nodeId);
        int GetNodeFollowers(UInt32 nodeId);
        String GetUserNodeByIndex(int index);
        Boolean IsNodeUserNode(UInt32 nodeId);
        String GetBranchNodeByIndex(int index);

        Boolean RemoveTreeSolderNode(Int32 nTransActionId, UInt32 nodeId);

        Boolean MoveTreeNodeToNewParent(Int32 nTransActionId, UInt32 nodeId, UInt32 newParentId);
        UInt32 CopyTreeNodeToNewParent(Int32 nTransActionId, UInt32 nodeId, UInt32 newParentId);

        string GetSolderProfilIdFilterFromContainerNode(Int32 nTransActionId, UInt32 nodeId);

        /// <summary>
        /// Each batch tree operation takes a List&lt;TreeNode&gt; and returns a single Boolean for
        /// the whole list.
        /// </summary>
        Boolean RemoveTreeSolderNodes(Int32 nTransActionId, List<TreeNode> nodes);
        Boolean MoveTreeSolderNodesToNewParent(Int32 nTransActionId, List<TreeNode> nodes, UInt32 newParentId);
        Boolean CopyTreeSolderNodesToNewParent(Int32 nTransActionId, List<TreeNode> nodes, UInt32 newParentId);
        String GetUserSolderProfilFilter(UInt32 userId);

        DataTable GetProfilTemplates(Int32 nTransActionId, string language);
        ProfilDataObj GetTemplateProfilById(Int32 nTransActionId, UInt32 nId);
    }

    
    public interface IDbClientTransactionInterface
    {
        /// <summary>
        /// Transaction ids are signed Int32, while the record and node ids elsewhere in this file
        /// are UInt32.
        /// </summary>
        Int32 GetNewTransactionId();
        bool CommitAndCloseTransactionId(Int32 nTransActionId);
        bool RollbackAndCloseTransactionId(Int32 nTransActionId);

        void MakeErrorLogEntry(string sEntry);
    }

    public interface ISettingsManagerBase
    {
        /// <summary>
        /// Settings are read by a string code, while WriteSettingsByCode takes only the
        /// SettingsObj.
        /// </summary>
        SettingsObj GetSettingsFromCode(Int32 nTransActionId, string settingcode);
        bool WriteSettingsByCode(Int32 nTransActionId, SettingsObj data);
    }
}
