/*
 * Service contract for a tree of named containers and solder nodes. Containers are added under a
 * parent id, and nodes can be renamed, removed, moved or copied, either one by one or as TreeNode
 * arrays. Reads return a user's root nodes or a whole branch, either as a TreeNode array or as a
 * Stream, and take no transaction id.
 */
using System.ServiceModel;
using System.IO;
using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Interfaces
{
    [ServiceContract]
    public interface ISolderManagerTree
    {
        [OperationContract]
        uint AddTreeContainer(int nTransActionId, string name, uint parentId);

        [OperationContract]
        bool RemoveTreeContainer(int nTransActionId, uint nodeId);

        [OperationContract]
        bool RenameContainer(int nTransActionId, uint nodeId, string newName);

        [OperationContract]
        bool RemoveTreeSolderNode(int nTransActionId, uint nodeId);

        [OperationContract]
        bool MoveTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId);

        /// <summary>
        /// Returns a uint, as AddTreeContainer does, where the move only returns bool.
        /// </summary>
        [OperationContract]
        uint CopyTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId);

        [OperationContract]
        string GetSolderProfilIdFilterFromContainerNode(int nTransActionId, uint nodeId);

        [OperationContract]
        TreeNode[] GetRootUserNodesAsArray(uint userId, bool includeTreeUser);
        
        /// <summary>
        /// As the only reply value, the Stream forms the whole reply body, so the binding's
        /// transfer mode decides whether it is streamed.
        /// </summary>
        [OperationContract]
        Stream GetRootUserNodesAsStream(uint userId, bool includeTreeUser);

        [OperationContract]
        TreeNode[] GetCompleteBranchAsArray(TreeNode node);

        [OperationContract]
        Stream GetCompleteBranchAsStream(TreeNode node);

        
        [OperationContract]
        TreeNode[] GetContainerBranchAsArray(TreeNode node);

        [OperationContract]
        Stream GetContainerBranchAsStream(TreeNode node);
        

        [OperationContract]
        bool RemoveTreeSolderNodes(int nTransActionId, TreeNode[] nodes);

        [OperationContract]
        bool MoveTreeSolderNodesToNewParent(int nTransActionId, TreeNode[] nodes, uint newParentId);

        [OperationContract]
        bool CopyTreeSolderNodesToNewParent(int nTransActionId, TreeNode[] nodes, uint newParentId);

        [OperationContract]
        string GetUserSolderProfilFilter(uint userId);
        [OperationContract]
        TreeNode[] GetSolderProfilBranchAsArray(uint userId);
    }
}
