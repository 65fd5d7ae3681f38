/*
 * Stores a hierarchy of users, containers and solder profiles in SQL tables. A node row pairs a
 * type with an object id, and a tree entry links a node to its parent node. Most public methods
 * take a transaction id: with 0 they open their own transaction, do the work through the table
 * wrappers or inline SQL, then commit on success or roll back; with any other id the caller keeps
 * control. Branch removal, copying and reading start from a recursive query that collects every
 * tree entry below a node. That query's result is turned into comma-separated id filters for the
 * later SQL. Initialize must run before any other member, because it creates the table wrappers
 * that all database work goes through.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using GarneVo.Basic;
using Pridanex.WCF.Lib.Ado.Tabels;
using Pridanex.WCF.Lib.Services;
using LanreRia.DataObjects;
using Pridanex.WCF.Lib.Interfaces;

namespace Pridanex.WCF.Lib.Ado.Layer
{
    /// <summary>
    /// Base class for contracts for solder tree, containing basic definition of the complete database handling for the tree entity
    /// </summary>
    public class SolderTreeManagerBase : SettingsManagerBase, ISolderManagerTree
    {
        #region Private fields

        /// <summary>
        /// Table wrappers created by Initialize. Each private helper below only forwards to one of
        /// them, so until Initialize has run any tree operation fails on a null field.
        /// </summary>
        private ProfilTree _tableTree;
        private TreeContainer _tableContainer;
        private TreeNodes _tableNodes;
        private HeaterConfigTable _tableHeaterConfig;
        private SolderProfilTable _tableSolderProfil;
        private PlacerPositionTable _tableProfilPosition;
        private DocumentTable _tableDocuments;
        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the tables for the solder profile handlings
        /// </summary>
        /// <param name="sSqlConnectionString"></param>
        protected void Initialize(string sSqlConnectionString)
        {
            // A fresh wrapper is created for every table, so calling Initialize again replaces all
            // seven. The connection string goes only to the base class, which owns the
            // transactions that these wrappers later receive.
            _tableTree = new ProfilTree();
            _tableContainer = new TreeContainer();
            _tableNodes = new TreeNodes();
            _tableHeaterConfig = new HeaterConfigTable();
            _tableSolderProfil = new SolderProfilTable();
            _tableProfilPosition = new PlacerPositionTable();
            _tableDocuments = new DocumentTable();
            base.Initialize(sSqlConnectionString);
        }

		#endregion

		#region Base functions for container handling

		/// <summary>
		/// Inserts a new container element
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private uint InsertNewContainerName(SqlTransaction sqlTrans, string name)
		{
			// Returns the id of the new container row, which callers store as the node's ObjectId
			// for type 3 nodes.
			return _tableContainer.InsertNewContainerName(sqlTrans, name);
		}

		/// <summary>
		/// returns the name of the container from the id
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		private string GetContainerNameFromId(SqlTransaction sqlTrans, uint id)
		{
			// Used by cloning to copy a container's name into a new row.
			return _tableContainer.GetContainerNameFromId(sqlTrans, id);
		}

		/// <summary>
		/// Deletes a container from a id filter
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="ids"></param>
		/// <returns></returns>
		private bool DeleteContainerByIds(SqlTransaction sqlTrans, string ids)
		{
			// The ids argument is a comma-separated list such as the one GetObjectIdFilterToken
			// builds, so one call removes many container rows.
			return _tableContainer.DeleteContainerByIds(sqlTrans, ids);
		}

		/// <summary>
		/// Renames a tree container element
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="nId"></param>
		/// <param name="newName"></param>
		/// <returns></returns>
		private bool RenameContainer(SqlTransaction sqlTrans, uint nId, string newName)
		{
			// nId is the container row id (a node's ObjectId), not the tree node id; the public
			// overload resolves it from the node first.
			return _tableContainer.RenameContainer(sqlTrans, nId, newName);
		}

		/// <summary>
		/// Clones the container node
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		private uint CloneContainerById(SqlTransaction sqlTrans, uint id)
		{
			// A container clone copies only the name into a new row and returns the new row id. It
			// does not copy any children; CloneTreeNodesToParent handles those separately.
			var name = GetContainerNameFromId(sqlTrans, id);
			return InsertNewContainerName(sqlTrans, name);
		}

		#endregion

		#region Base function of the tree node handling

		/// <summary>
		/// Inserts a new node
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="type"></param>
		/// <param name="objectId"></param>
		/// <returns></returns>
		private uint InsertNode(SqlTransaction sqlTrans, uint type, uint objectId)
		{
			// Creates the node row that pairs the type with the object id and returns its new id.
			// The tree entry that places the node under a parent is written separately by
			// InsertNewTreeNode.
			return _tableNodes.InsertNode(sqlTrans, type, objectId);
		}

		/// <summary>
		/// Returns the node id
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="type"></param>
		/// <param name="objectId"></param>
		/// <returns></returns>
		private uint GetTreeNodeId(SqlTransaction sqlTrans, uint type, uint objectId)
		{
			// Reverse lookup from type and object id to node id. Callers treat 0 as "no node
			// exists yet".
			return _tableNodes.GetTreeNodeId(sqlTrans, type, objectId);
		}

		/// <summary>
		/// Returns the object id
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="type"></param>
		/// <param name="nodeId"></param>
		/// <returns></returns>
		private uint GetObjectId(SqlTransaction sqlTrans, uint type, uint nodeId)
		{
			// Resolves the object id behind a node of the given type.
			return _tableNodes.GetObjectId(sqlTrans, type, nodeId);
		}

		/// <summary>
		/// Returns a node definition from its id
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="nodeId"></param>
		/// <returns></returns>
		private TreeNode GetTreeNodeFromId(SqlTransaction sqlTrans, uint nodeId)
		{
			// Loads one node by its id; the callers here read its ObjectId or pass it on to the
			// follower query.
			return _tableNodes.GetTreeNodeFromId(sqlTrans, nodeId);
		}

		/// <summary>
		/// Deletes nodes from its ids
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="ids"></param>
		/// <returns></returns>
		private bool DeleteTreeNodesByIds(SqlTransaction sqlTrans, string ids)
		{
			// Removes node rows listed in a comma-separated id string.
			return _tableNodes.DeleteTreeNodesByIds(sqlTrans, ids);
		}

		/// <summary>
		/// Inserts a new treeprofil node
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		private bool InsertNewTreeNode(SqlTransaction sqlTrans, TreeNode node)
		{
			// Writes the tree entry that links node.TreeNodeId to node.ParentId. Callers set
			// TreeNodeId from InsertNode first, so the node row always exists before its entry.
			return _tableTree.InsertNewTreeNode(sqlTrans, node);
		}

        /// <summary>
        /// gets the parent id from a tree node id
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
		private uint GetProfilTreeIdFromNode(SqlTransaction sqlTrans, uint nodeId)
		{
			// Returns the tree entry id for a node. AddUserToProfilTable reads 0 as "node row
			// exists but has no tree entry".
			return _tableTree.GetProfilTreeIdFromNode(sqlTrans, nodeId);
		}

		/// <summary>
		/// Deletes profil tree entry
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="ids"></param>
		/// <returns></returns>
		private bool DeleteTreeProfilEntriesByIds(SqlTransaction sqlTrans, string ids)
		{
			// Removes tree entries by their own entry ids.
			return _tableTree.DeleteTreeProfilEntriesByIds(sqlTrans, ids);
		}

        /// <summary>
        /// Deletes profil tree entries from the nodeis
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
		private bool DeleteTreeProfilEntriesByNodeIds(SqlTransaction sqlTrans, string ids)
		{
			// Removes tree entries by the node ids they point to. This is the form used
			// throughout, because the callers hold node ids, not entry ids.
			return _tableTree.DeleteTreeProfilEntriesByNodeIds(sqlTrans, ids);
		}

		/// <summary>
		/// Updates a parents is of a tree profil node
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="nodeId"></param>
		/// <param name="parentId"></param>
		/// <returns></returns>
		private bool UpdateParentId(SqlTransaction sqlTrans, uint nodeId, uint parentId)
		{
			// Changes only the parent reference of the node's tree entry. Entries below the node
			// point at its node id, so the whole branch moves with it.
			return _tableTree.UpdateParentId(sqlTrans, nodeId, parentId);
		}
        #endregion

		#region Functions for the solderprofil cloning

        /// <summary>
        /// Clones a solder profil by its id
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="solderProfilId"></param>
        /// <returns></returns>
        public uint CloneSolderProfil(SqlTransaction sqlTrans, uint solderProfilId)
		{
			// Clones the profile, its placer position, its heater configs and copies of its
			// document and image rows into new records, all within sqlTrans. It returns the new
			// profile id, or 0 at the first failure. Earlier inserts are left in the transaction
			// for the caller's rollback.
			var orgProf = new ProfilDataObj();
			// An unknown profile id yields 0 before anything is written.
			if (_tableSolderProfil.GetProfilById(sqlTrans, solderProfilId, ref orgProf) == false)
			{
				return 0;
			}
			
			var placer = new PlacerDataObj();
			// The return value is ignored. If no position row is found, placer keeps its freshly
			// constructed values, and those values are written for the clone further down.
			_tableProfilPosition.GetPositionById(sqlTrans, solderProfilId, ref placer);

            var heatConfigs =
            _tableHeaterConfig.GetHeaterConfigBySolderProfilId(sqlTrans, solderProfilId);
			
        
			// A profile without any heater config is not cloned. The method returns 0 here, before
			// any insert has happened.
			if (heatConfigs.Count == 0)
			{
				return 0;
			}

            // The document is duplicated so that the clone owns a separate row. orgProf is only
            // the in-memory copy that is about to be inserted, so the original profile row keeps
            // its id. When the loaded object has no Document, nDocID is not changed and the clone
            // refers to the original id.
            if (orgProf.nDocID > 0)
            {
                var docObj = _tableDocuments.GetDocumentObjectById(sqlTrans, orgProf.nDocID);

                if (docObj.Document != null)
                {
                    orgProf.nDocID = _tableDocuments.InsertDocumetObj(sqlTrans, docObj);
                }
            }

            // The image is handled like the document: it gets a new row only when content is
            // present, and otherwise the original id is kept.
            if (orgProf.nImageID > 0)
            {
                var imgObj = _tableDocuments.GetDocumentObjectById(sqlTrans, orgProf.nImageID);

                if (imgObj.Document != null)
                {
                    orgProf.nImageID = _tableDocuments.InsertDocumetObj(sqlTrans, imgObj);
                }
            }


		    // Inserts the profile with the possibly replaced document and image ids. 0 signals
		    // that the insert failed.
		    var newsolderId = _tableSolderProfil.InsertNewProfil(sqlTrans, orgProf);

			if (newsolderId == 0)
			{
				return 0;
			}

		    // The position is stored under the new profile id, using the values read from the
		    // original.
		    if (_tableProfilPosition.InsertUpdatePosition(sqlTrans, newsolderId, placer) == false)
			{
				return 0;
			}

            // Any stops at the first config whose insert returns 0. Configs already inserted stay
            // in the transaction, and the method reports failure so the caller can roll back.
            if (heatConfigs.Any(heaterConfigDataObj => _tableHeaterConfig.InsertNewConfig(sqlTrans, newsolderId, heaterConfigDataObj) == 0))
            {
                return 0;
            }

            return newsolderId;
        }

        /// <summary>
        /// Clones a solder profil from its solderProfilId with a complete new transaction handling included
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="profilId"></param>
        /// <returns></returns>
        public uint CloneSolderProfil(int nTransActionId, uint profilId)
        {
            // A zero profile id returns 0 at once, without opening a transaction.
            if (profilId == 0)
            {
                return 0;
            }

            var isNewTrans = false;
            // Transaction pattern used by the public methods: a zero id means this call owns a new
            // transaction. Replacing nTransActionId here lets any nested call that receives it
            // reuse this transaction instead of opening another.
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            uint newId = 0;
            // If the id maps to no transaction, no cloning runs and newId stays 0, which leads to
            // a rollback when the transaction is owned here.
            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                newId = CloneSolderProfil(sqlTran, profilId);
            }

            // Only a transaction opened by this call is finished here. For a caller-supplied id,
            // the caller commits or rolls back.
            if (isNewTrans)
            {
                if (newId > 0)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return newId;
        }
        #endregion

		#region Filter token creation for eg. delete purposes

		/// <summary>
		/// Creates filter for various ids
		/// </summary>
		/// <param name="ids"></param>
		/// <returns></returns>
		private string GetFilterTokenFromList(IEnumerable<uint> ids)
		{
			// Joins ids with a trailing comma and then trims it. For example, {4, 7, 9} gives
			// "4,7,9," and then "4,7,9", ready for an SQL IN (...) list.
			var filter = ids.Aggregate(string.Empty,
										(current, id) =>
										current + string.Format("{0},", Convert.ToString(id)));

			// The input must hold at least one id, since trimming needs the trailing comma.
			// Callers check Count > 0 before calling.
			filter = filter.Substring(0, filter.Length - 1);

			return filter;
		}

		/// <summary>
		/// Creates id filter from an object list
		/// </summary>
		/// <param name="nodes"></param>
		/// <returns></returns>
		private string GetTreeNodeIdFilterToken(IEnumerable<TreeNode> nodes)
		{
			// Same joining as GetFilterTokenFromList, but over each node's TreeNodeId. The
			// sequence must not be empty.
			var filter = nodes.Aggregate(string.Empty,
										  (current, treeNode) =>
										  current + string.Format("{0},", Convert.ToString(treeNode.TreeNodeId)));

			filter = filter.Substring(0, filter.Length - 1);

			return filter;
		}

		/// <summary>
		/// Creates filter from the list
		/// </summary>
		/// <param name="nodes"></param>
		/// <returns></returns>
		private string GetObjectIdFilterToken(IEnumerable<TreeNode> nodes)
		{
			// Same joining over each node's ObjectId, giving container or profile row ids. The
			// sequence must not be empty.
			var filter = nodes.Aggregate(string.Empty,
										 (current, treeNode) =>
										 current + string.Format("{0},", Convert.ToString(treeNode.ObjectId)));

			filter = filter.Substring(0, filter.Length - 1);

			return filter;
		}

		#endregion

        #region Profile tree methods

        /// <summary>
        /// Adds a root node for every user
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="users"></param>
        /// <returns></returns>
        protected bool CheckUserToProfilTreeConsistence(SqlTransaction sqlTrans, IEnumerable<AppUser> users)
        {
            // The non-short-circuit & makes every user go through AddUserToProfilTable even after
            // one fails. The result is true only if all of them succeeded.
            return users.Aggregate(true, (current, appUser) => current & AddUserToProfilTable(sqlTrans, appUser));
        }


        /// <summary>
        /// Adds a new user to the profil tree
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="appUser"></param>
        /// <returns></returns>
        protected bool AddUserToProfilTable(SqlTransaction sqlTrans, AppUser appUser)
        {
            var res = true;
            // A user node is built from the user's id, and no ParentId is assigned.
            var node = new TreeNode(0, 1, appUser.nUserId);

            node.TreeNodeId = GetTreeNodeId(sqlTrans, node.TreeNodeType, node.ObjectId);

            // Three cases: no node row, so both the node and its tree entry are created; a node
            // row without a tree entry, so only the entry is added; or both exist, so nothing is
            // written and res stays true.
            if (node.TreeNodeId == 0)
            {
                node.TreeNodeId = InsertNode(sqlTrans, node.TreeNodeType, node.ObjectId);
                res &= InsertNewTreeNode(sqlTrans, node);
            }
			else if(GetProfilTreeIdFromNode(sqlTrans, node.TreeNodeId) == 0)
			{
				res &= InsertNewTreeNode(sqlTrans, node);
			}
            return res;
        }

        /// <summary>
        /// Adds a new container node as a child of the parent
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="name"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public uint AddTreeContainer(int nTransActionId, string name, uint parentId)
        {
            // A container needs a parent, so 0 is rejected before any transaction is opened.
            if (parentId == 0)
            {
                return 0;
            }

            var isNewTrans = false;
            if(nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var res = true;
            // A type 3 node, whose object id is filled in after the container row is inserted.
            var node = new TreeNode(0, 3, 0) {ParentId = parentId};

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                // Order matters: the container row supplies ObjectId, the node row supplies
                // TreeNodeId, and only then can the tree entry link the node to its parent.
                node.ObjectId = InsertNewContainerName(sqlTran, name);
                node.TreeNodeId = InsertNode(sqlTran, node.TreeNodeType, node.ObjectId);
                res &= InsertNewTreeNode(sqlTran, node);
            }

            if(isNewTrans)
            {
                if(res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            // Returns the new node id. It stays 0 if no transaction was found, because the inserts
            // never ran.
            return node.TreeNodeId;
        }

        /// <summary>
        /// renames a container in the complete tree
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodeId"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public bool RenameContainer(int nTransActionId, uint nodeId, string newName)
        {
            // A zero node id fails at once, before any transaction is opened.
            if (nodeId == 0)
            {
                return false;
            }

            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var res = true;

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                // The node id is translated to its ObjectId, which is the container row that holds
                // the name.
                var node = GetTreeNodeFromId(sqlTran, nodeId);
                res = RenameContainer(sqlTran, node.ObjectId, newName);
            }

            if (isNewTrans)
            {
                if (res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }
            return res;
        }

        /// <summary>
        /// Removes as "tree container" node from the complete tree
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public bool RemoveTreeContainer(int nTransActionId, uint nodeId)
        {
            // There is no zero-id check here. The node is loaded inside the transaction, and the
            // follower query is driven by its TreeNodeId.
            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var res = true;

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                var node = GetTreeNodeFromId(sqlTran, nodeId);
                // Collects every tree entry below the container, at any depth, but not the
                // container itself.
                var followerIds = GetNodeFollowerProfilTreeIds(sqlTran, node);
                var followingNodes = new List<TreeNode>();
                var followingProfilNodes = new List<TreeNode>();

                if (followerIds.Count > 0)
                {
                    var idFilter = GetFilterTokenFromList(followerIds);

                    // Both helpers append to their lists, splitting the descendants into container
                    // nodes and solder profile nodes. Other node types found below the container
                    // are not collected.
                    GetContainerNodes(sqlTran, idFilter, ref followingNodes);
                    GetSolderProfilNodes(sqlTran, idFilter, ref followingProfilNodes);
                }
                // The container itself joins the container list, so its entry, node row and
                // container row are removed together with its descendants.
                followingNodes.Add(node);

                // For containers, tree entries are removed first, then node rows, then the
                // container rows, using the ObjectIds taken from the same list.
                var deletefollowingTreeNodes = GetTreeNodeIdFilterToken(followingNodes);
                res &= DeleteTreeProfilEntriesByNodeIds(sqlTran, deletefollowingTreeNodes);
                res &= DeleteTreeNodesByIds(sqlTran, deletefollowingTreeNodes);

                var deletefollowingObjects = GetObjectIdFilterToken(followingNodes);
                res &= DeleteContainerByIds(sqlTran, deletefollowingObjects);

                // For profile nodes, only the tree entries and node rows are deleted. The solder
                // profile records themselves are not touched here.
                if (followingProfilNodes.Count > 0)
                {
                    deletefollowingTreeNodes = GetTreeNodeIdFilterToken(followingProfilNodes);
                    res &= DeleteTreeProfilEntriesByNodeIds(sqlTran, deletefollowingTreeNodes);
                    res &= DeleteTreeNodesByIds(sqlTran, deletefollowingTreeNodes);
                }
            }

            if (isNewTrans)
            {
                if (res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return res;
        }


        /// <summary>
        /// Moves a tree node to a new parent. Is a simple .ParentId modification in the db.
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodeId"></param>
        /// <param name="newParentId"></param>
        /// <returns></returns>
        public bool MoveTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId)
        {
            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var res = true;

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                // Only the moved node's parent reference changes. Its descendants still point at
                // its node id, so the whole branch moves.
                res = UpdateParentId(sqlTran, nodeId, newParentId);
            }

            if (isNewTrans)
            {
                if (res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return res;
        }

        /// <summary>
        /// Clones a whole branch of the tree to a new parent. The new parent will follow the cloned nodes
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodeId"></param>
        /// <param name="newParentId"></param>
        /// <returns></returns>
        public uint CopyTreeNodeToNewParent(int nTransActionId, uint nodeId, uint newParentId)
        {
            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            uint newId = 0;

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                var node = GetTreeNodeFromId(sqlTran, nodeId);
                // Lists the entry ids of all descendants, so the whole branch can be loaded and
                // rebuilt under the new parent.
                var followerIds = GetNodeFollowerProfilTreeIds(sqlTran, node);

                // followingNodes stays null when there are no descendants, and
                // GetAllFollowerTreeNodes also returns null after a query error.
                // CloneTreeNodesToParent then clones only the root node.
                List<TreeNode> followingNodes = null;

                if (followerIds.Count > 0)
                {
                    var idFilter = GetFilterTokenFromList(followerIds);

                    followingNodes = GetAllFollowerTreeNodes(sqlTran, idFilter);
                }

                // Returns the id of the cloned root node, or 0 when any clone in the branch
                // failed. That 0 triggers the rollback below when the transaction is owned here.
                newId = CloneTreeNodesToParent(sqlTran, node, followingNodes, newParentId);
            }

            if (isNewTrans)
            {
                if (newId > 0)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return newId;
        }

        /// <summary>
        /// Clones nodes to the new parent
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="firstNode"></param>
        /// <param name="followers"></param>
        /// <param name="newParentId"></param>
        /// <returns></returns>
        private uint CloneTreeNodesToParent(SqlTransaction sqlTrans, TreeNode firstNode, ICollection<TreeNode> followers, uint newParentId)
        {
            // Example: root 10 has children 11 and 12, and 11 has child 13. The root is cloned
            // under newParentId as 50. The children of 10 are then cloned under 50 (11 becomes
            // 51), and the call for 11 clones 13 under 51. The result is 50.
            var newNode = CloneTreeNode(sqlTrans, firstNode, newParentId);
            
            if ((newNode == null))
            {
                return 0;
            }

            // With no follower list, the copy consists of the single cloned node.
            if ((followers == null) || (followers.Count == 0))
            {
                return (newNode.TreeNodeId);
            }

            // Children are matched against the original node id, because the follower list still
            // carries the original ParentIds.
            var oldParentId = firstNode.TreeNodeId;
            var childs = GetTreeNodeChilds(oldParentId, followers);

            if ((childs.Count == 0))
            {
                return (newNode.TreeNodeId);
            }

            // Copies the branch depth first. When a child cannot be cloned, its remaining siblings
            // are skipped, and this level returns 0 so the caller rolls back.
            foreach (var child in childs)
            {
                if (CloneTreeNodesToParent(sqlTrans, child, followers, newNode.TreeNodeId) == 0)
                {
                    return 0;
                }
            }

            return (newNode.TreeNodeId);
        }

        /// <summary>
        /// Gets the child of the node
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="followers"></param>
        /// <returns></returns>
        private List<TreeNode> GetTreeNodeChilds(uint parentId, IEnumerable<TreeNode> followers)
        {
            // Filters the flat follower list by parent. Example: followers with ParentIds 10, 10
            // and 11 give two children for parentId 10.
            return followers.Where(node => (node.ParentId == parentId)).ToList();
        }

        /// <summary>
        /// Clones a node
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="orignode"></param>
        /// <param name="newParentId"></param>
        /// <returns></returns>
        private TreeNode CloneTreeNode(SqlTransaction sqlTrans, TreeNode orignode, uint newParentId)
        {
            // The clone takes the original's type and is placed under newParentId. Its object is
            // copied below according to that type.
            var newNode = new TreeNode(newParentId, 0) {TreeNodeType = orignode.TreeNodeType};

            // Type 3 nodes get a new container row with the same name.
            if (newNode.TreeNodeType == 3)
            {
                newNode.ObjectId = CloneContainerById(sqlTrans, orignode.ObjectId);
            }

            // Type 2 nodes get a full profile clone. A failed clone returns 0 and ends the copy
            // with null.
            if (newNode.TreeNodeType == 2)
            {
                newNode.ObjectId = CloneSolderProfil(sqlTrans, orignode.ObjectId);
            }

            // Only types 3 and 2 are given a copied object. For any node left with ObjectId 0, no
            // rows are written and null is returned.
            if (newNode.ObjectId == 0)
            {
                return null;
            }

            // The node row is written first, so its id can be linked to the new parent by the tree
            // entry.
            newNode.TreeNodeId = InsertNode(sqlTrans, newNode.TreeNodeType, newNode.ObjectId);
            if (InsertNewTreeNode(sqlTrans, newNode))
            {
                return newNode;
            }
            return null;
        }

        /// <summary>
        /// Adds a solder profil node to the parent node in the tree
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="solderprofilId"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        protected bool AddSolderProfilNode(SqlTransaction sqlTrans, uint solderprofilId, uint parentId)
        {
            // A profile node needs a parent, so a zero parentId returns false.
            if (parentId == 0)
            {
                return false;
            }

            var res = true;
            // A type 2 node whose object id is the solder profile id, placed under parentId.
            var node = new TreeNode(0, 2, solderprofilId) {ParentId = parentId};

            // With a null transaction nothing is inserted, and the method returns true.
            if (sqlTrans != null)
            {
                node.TreeNodeId = InsertNode(sqlTrans, node.TreeNodeType, node.ObjectId);
                res &= InsertNewTreeNode(sqlTrans, node);
            }
            return res;
        }

        /// <summary>
        /// Returns the filter token for one parent node
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public string GetSolderProfilIdFilterFromContainerNode(int nTransActionId, uint nodeId)
        {
            // A zero node id returns an empty string without opening a transaction.
            if (nodeId == 0)
            {
                return string.Empty;
            }

            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var idFilter = string.Empty;

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                var node = GetTreeNodeFromId(sqlTran, nodeId);
                // The object ids of these type 2 nodes are the solder profile ids, so the result
                // is a comma-separated profile id list.
                var followingProfilNodes = GetSolderProfilNodesOnContainerNode(sqlTran, node);

                if (followingProfilNodes.Count > 0)
                {
                    idFilter = GetObjectIdFilterToken(followingProfilNodes);
                }
            }

            // The work only reads, so an owned transaction is always committed. The result is an
            // empty string when the container has no direct profiles.
            if (isNewTrans)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }

            return idFilter;
        }

        /// <summary>
        /// Removes an array of nodes
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public bool RemoveTreeSolderNodes(int nTransActionId, TreeNode[] nodes)
        {
            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var res = true;

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                var nodeList = nodes.ToList();
                // nTransActionId is already non-zero at this point, so the helper reuses this
                // transaction instead of opening and committing its own.
                CheckAndAddTreeNodeId(nTransActionId, ref nodeList);
                // The array must hold at least one node, because the filter token needs a
                // non-empty list. The profile records are kept; only tree entries and node rows
                // are deleted.
                var deletefollowingTreeNodes = GetTreeNodeIdFilterToken(nodeList);
                res &= DeleteTreeProfilEntriesByNodeIds(sqlTran, deletefollowingTreeNodes);
                res &= DeleteTreeNodesByIds(sqlTran, deletefollowingTreeNodes);
            }

            if (isNewTrans)
            {
                if (res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return res;
        }

        /// <summary>
        /// Moves the nodes in the array to a new parent
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodes"></param>
        /// <param name="newParentId"></param>
        /// <returns></returns>
        public bool MoveTreeSolderNodesToNewParent(int nTransActionId, TreeNode[] nodes, uint newParentId)
        {
            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var res = true;

            var nodeList = nodes.ToList();
            // This runs before and independently of any transaction lookup. Node ids are resolved
            // inside the transaction chosen above.
            CheckAndAddTreeNodeId(nTransActionId, ref nodeList);
            foreach (var node in nodeList)
            {
                // Each move passes the same non-zero id, so MoveTreeNodeToNewParent neither
                // commits nor rolls back. &= keeps looping after a failure, and the rollback
                // happens once below.
                res &= MoveTreeNodeToNewParent(nTransActionId, node.TreeNodeId, newParentId);
            }

            if (isNewTrans)
            {
                if (res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return res;
        }

        /// <summary>
        /// Copies the nodes int the array to a new parent. For every node to be copied, a new id will be generated
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodes"></param>
        /// <param name="newParentId"></param>
        /// <returns></returns>
        public bool CopyTreeSolderNodesToNewParent(int nTransActionId, TreeNode[] nodes, uint newParentId)
        {
            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var res = true;

            var nodeList = nodes.ToList();
            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                CheckAndAddTreeNodeId(nTransActionId, ref nodeList);
                foreach (var node in nodeList)
                {
                    // CloneTreeNode copies only the listed node, not its descendants. Failures are
                    // combined with &=, the loop continues, and an owned transaction is rolled
                    // back at the end.
                    res &= (CloneTreeNode(sqlTran, node, newParentId) != null);
                }
            }

            if (isNewTrans)
            {
                if (res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return res;
        }


        /// <summary>
        /// Removes one solder profil node
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public bool RemoveTreeSolderNode(int nTransActionId, uint nodeId)
        {
            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var res = true;

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                // A single id is already a valid filter token for the delete helpers.
                var toDelete = Convert.ToString(nodeId);
                res &= DeleteTreeProfilEntriesByNodeIds(sqlTran, toDelete);
                res &= DeleteTreeNodesByIds(sqlTran, toDelete);
            }

            if (isNewTrans)
            {
                if (res)
                {
                    CommitAndCloseTransactionId(nTransActionId);
                }
                else
                {
                    RollbackAndCloseTransactionId(nTransActionId);
                }
            }

            return res;
        }

        /// <summary>
        /// Removes a solder profil node with the solder profil id
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="solderprofilId"></param>
        /// <returns></returns>
        protected bool RemoveSolderProfilNode(SqlTransaction sqlTrans, uint solderprofilId)
        {
            if(solderprofilId == 0)
            {
                return false;
            }
            var res = true;
            // The node is looked up as a type 2 node for this profile id. A missing node returns
            // false, and nothing is deleted.
            var id = GetTreeNodeId(sqlTrans, 2, solderprofilId);
            if(id == 0)
            {
                return false;
            }

            var toDelete = Convert.ToString(id);
            res &= DeleteTreeProfilEntriesByNodeIds(sqlTrans, toDelete);
            res &= DeleteTreeNodesByIds(sqlTrans, toDelete);

            return res;
        }

        /// <summary>
        /// Checks and fixes a the TreeNode id, if is only the object id is set
        /// </summary>
        /// <param name="nTransActionId"></param>
        /// <param name="nodes"></param>
        private void CheckAndAddTreeNodeId(int nTransActionId, ref List<TreeNode> nodes)
        {
            // When called with 0 this helper owns a short transaction. Otherwise it only reads
            // within the caller's transaction.
            var isNewTrans = false;
            if (nTransActionId == 0)
            {
                nTransActionId = GetNewTransactionId();
                isNewTrans = true;
            }

            var sqlTran = GetTransactionFromDictionary(nTransActionId);
            if (sqlTran != null)
            {
                foreach (var node in nodes)
                {
                    // Only nodes that lack a TreeNodeId but carry an ObjectId are resolved, and
                    // always as type 2 profile nodes. A lookup that finds nothing leaves
                    // TreeNodeId at 0.
                    if ((node.TreeNodeId == 0) && (node.ObjectId > 0))
                    {
                        node.TreeNodeId = GetTreeNodeId(sqlTran, 2, node.ObjectId);
                    }
                }
            }

            // The helper only reads, so an owned transaction is committed.
            if (isNewTrans)
            {
                CommitAndCloseTransactionId(nTransActionId);
            }
        }
        #endregion

        #region Get methods

        /// <summary>
        /// Get root user nodes as array
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="includeTreeUser"></param>
        /// <returns></returns>
        public TreeNode[] GetRootUserNodesAsArray(uint userId, bool includeTreeUser)
        {
            // A null list from a query error and an empty result both give null.
            var list = GetTreeEntryNodes(userId, includeTreeUser);
            if (list == null || list.Count == 0)
            {
                return null;
            }

            return list.ToArray();
        }

        /// <summary>
        /// Get root user nodes as stream
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="includeTreeUser"></param>
        /// <returns></returns>
        public Stream GetRootUserNodesAsStream(uint userId, bool includeTreeUser)
        {
            var list = GetTreeEntryNodes(userId, includeTreeUser);
            if (list == null || list.Count == 0)
            {
                return null;
            }

            // The serialized list is written into memory, and the position is reset to 0 so the
            // receiver reads from the start.
            var resultStream = new MemoryStream();
            list.SerializeTo(resultStream);
            resultStream.Flush();
            resultStream.Seek(0, SeekOrigin.Begin);

            return resultStream;
        }

        /// <summary>
        /// Returns a list available user nodes
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="includeTreeUser"></param>
        /// <returns></returns>
        private List<TreeNode> GetTreeEntryNodes(uint userId, bool includeTreeUser)
        {
            // Always opens its own transaction. The finally block commits it on every path,
            // including after an error.
            var id = GetNewTransactionId();
            var sqlTrans = GetTransactionFromDictionary(id);
            if (sqlTrans == null)
            {
                return null;
            }

            var list = new List<TreeNode>();
            SqlDataReader reader = null;

            try
            {
                // Selects tree entries whose parent column C001 is 0 and whose C003 is 1, joined
                // through the node row to a T_PRO_User row.
                var cmd = "SELECT T_PRO_ProfilTree.C001, T_PRO_TreeNodes.C000 as C100, T_PRO_TreeNodes.C001 AS C101, T_PRO_TreeNodes.C002 AS C102, T_PRO_User.C001 AS C201 ";
                cmd += "FROM T_PRO_ProfilTree INNER JOIN T_PRO_TreeNodes ON T_PRO_ProfilTree.C002 = T_PRO_TreeNodes.C000 INNER JOIN T_PRO_User ON T_PRO_TreeNodes.C002 = T_PRO_User.C000 ";
                cmd += "WHERE(T_PRO_ProfilTree.C003 = 1) AND (T_PRO_ProfilTree.C001 = 0) ";
                // A non-zero userId limits the result to that user, and only when that user's C012
                // is 0.
                if (userId > 0)
                {
                    cmd += "and (T_PRO_User.C000 = " + Convert.ToString(userId) + " and T_PRO_User.C012 = 0) ";
                }

                if (includeTreeUser == false)
                {
                    // When tree users are excluded, rows whose C004 equals 4 are left out, and
                    // C012 must again be 0.
                    cmd += "and not (T_PRO_User.C004 = " + Convert.ToString(4) + ") and (T_PRO_User.C012 = 0) ";
                }

				var command = new SqlCommand(cmd, sqlTrans.Connection, sqlTrans);
                reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Each row becomes a node from the node row's id (C100), type (C101) and
                        // object id (C102), the entry's parent column C001, and the joined user
                        // text C201.
                        list.Add(new TreeNode(Convert.ToUInt32(reader["C100"]),
                                        Convert.ToUInt32(reader["C101"]),
                                        Convert.ToUInt32(reader["C102"]),
                                        Convert.ToUInt32(reader["C001"]),
                                        Convert.ToString(reader["C201"])));
                    }
                }
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                // After logging, null is returned. The finally block still closes the reader and
                // commits the transaction.
                return null;
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
                CommitAndCloseTransactionId(id);
            }

            return list;
        }

        /// <summary>
        /// Get complete branch as array
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public TreeNode[] GetCompleteBranchAsArray(TreeNode node)
        {
            // An empty branch gives null rather than an empty array.
            var list = CreateCompleteBranch(node);
            if (list.Count == 0)
            {
                return null;
            }

            return list.ToArray();
        }

        /// <summary>
        /// Get complete branch as stream
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public Stream GetCompleteBranchAsStream(TreeNode node)
        {
            var list = CreateCompleteBranch(node);
            if (list.Count == 0)
            {
                return null;
            }
            var resultStream = new MemoryStream();
            list.SerializeTo(resultStream);
            resultStream.Flush();
            resultStream.Seek(0, SeekOrigin.Begin);

            return resultStream;
        }

        /// <summary>
        /// Returns all available nodes
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private List<TreeNode> CreateCompleteBranch(TreeNode node)
        {
            // Returns the start node's descendants, not the node itself: all container nodes
            // first, then all profile nodes, not in tree order. The list is empty when no
            // transaction is available.
            var id = GetNewTransactionId();
            var sqlTrans = GetTransactionFromDictionary(id);
            var list = new List<TreeNode>();
            if (sqlTrans != null)
            {
                var followingIds = GetNodeFollowerProfilTreeIds(sqlTrans, node);
                if (followingIds.Count > 0)
                {
                    var idFilter = GetFilterTokenFromList(followingIds);

                    GetContainerNodes(sqlTrans, idFilter, ref list);
                    GetSolderProfilNodes(sqlTrans, idFilter, ref list);
                }
                CommitAndCloseTransactionId(id);
            }

            return list;
        }

        /// <summary>
        /// Get container branch as array
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public TreeNode[] GetContainerBranchAsArray(TreeNode node)
        {
            var list = CreateContainerFollowers(node);
            if (list.Count == 0)
            {
                return null;
            }

            return list.ToArray();
        }

        /// <summary>
        /// Get container branch as stram
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public Stream GetContainerBranchAsStream(TreeNode node)
        {
            var list = CreateContainerFollowers(node);
            if (list.Count == 0)
            {
                return null;
            }

            var resultStream = new MemoryStream();
            list.SerializeTo(resultStream);
            resultStream.Flush();
            resultStream.Seek(0, SeekOrigin.Begin);

            return resultStream;
        }

        /// <summary>
        /// Returns a list of container nodes
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private List<TreeNode> CreateContainerFollowers(TreeNode node)
        {
            // Like CreateCompleteBranch, but it collects only the container nodes below the start
            // node.
            var id = GetNewTransactionId();
            var sqlTrans = GetTransactionFromDictionary(id);
            var list = new List<TreeNode>();
            if (sqlTrans != null)
            {
                var followingIds = GetNodeFollowerProfilTreeIds(sqlTrans, node);
                if (followingIds.Count > 0)
                {
                    var idFilter = GetFilterTokenFromList(followingIds);

                    GetContainerNodes(sqlTrans, idFilter, ref list);
                }
                CommitAndCloseTransactionId(id);
            }

            return list;
        }

        /// <summary>
        /// returns the filter token for all solder tree nodes that are accessible to the userId
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string GetUserSolderProfilFilter(uint userId)
        {
            var list = CreateSolderProfilFollowers(userId);
            if (list.Count == 0)
            {
                // No accessible profile gives "0" rather than an empty string, so the returned id
                // list is never empty.
                return "0";
            }

            return GetObjectIdFilterToken(list);
        }

        /// <summary>
        /// Get solder profil branch all available nodes
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public TreeNode[] GetSolderProfilBranchAsArray(uint userId)
        {
            var list = CreateSolderProfilFollowers(userId);
            if (list.Count == 0)
            {
                return null;
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns a list of available nodes
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private List<TreeNode> CreateSolderProfilFollowers(uint userId)
        {
            var id = GetNewTransactionId();
            var sqlTrans = GetTransactionFromDictionary(id);
            var list = new List<TreeNode>();
            if (sqlTrans != null)
            {
                // The user's own node is found by type 1 and the user id, and profiles are
                // searched below it.
                var userNode = new TreeNode(0, 1, userId);
                userNode.TreeNodeId = GetTreeNodeId(sqlTrans, userNode.TreeNodeType, userNode.ObjectId);
                // A user without a node gets an empty list, and the recursive query is skipped.
                var followingIds = userNode.TreeNodeId > 0 ? GetNodeFollowerProfilTreeIds(sqlTrans, userNode) : new List<uint>();
                if (followingIds.Count > 0)
                {
                    var idFilter = GetFilterTokenFromList(followingIds);

                    GetSolderProfilNodes(sqlTrans, idFilter, ref list);
                }
                CommitAndCloseTransactionId(id);
            }

            return list;
        }

        #endregion

        #region profile tree sql handling

        /// <summary>
        /// returns a list of ProfileTreeId,  followers of the treenode
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        private List<uint> GetNodeFollowerProfilTreeIds(SqlTransaction sqlTrans, TreeNode node)
        {
            // The recursive query starts with the entries whose parent equals this node id, then
            // repeatedly adds entries whose parent is the node column (C002) of an entry already
            // found. Example: node 10 with children 11 and 12, where 11 has child 13, yields the
            // entries of 11, 12 and 13.
            var list = new List<uint>();
            SqlDataReader reader = null;

            try
            {
                var cmd = "WITH Hierachy(C000, C001, C002, C003) AS (SELECT C000, C001, C002, C003 FROM T_PRO_ProfilTree AS c WHERE (C001 = @parent_tree_node) ";
                cmd += "UNION ALL SELECT c.C000, c.C001, c.C002, c.C003 FROM T_PRO_ProfilTree AS c INNER JOIN Hierachy AS ch ON c.C001 = ch.C002) ";
                cmd += "SELECT C000, C001, C002, C003 FROM Hierachy AS Hierachy_1";

                var command = new SqlCommand(cmd, sqlTrans.Connection, sqlTrans);
                command.Parameters.AddWithValue("@parent_tree_node", Convert.ToString(node.TreeNodeId));

                reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Returns tree entry ids (C000), not node ids. The callers use them as
                        // filters on T_PRO_ProfilTree.C000.
                        list.Add(Convert.ToUInt32(reader["C000"]));
                    }
                }
            }
            catch (Exception e)
            {
                // On any database error the exception is logged and passed on to the caller.
                // Callers read Count on the result directly.
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns a list of complete nodes from the ids defined by the filter
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="filter"></param>
        /// <param name="list"></param>
        private void GetContainerNodes(SqlTransaction sqlTrans, string filter, ref List<TreeNode> list)
        {
            // Appends to the caller's list without clearing it, so container and profile results
            // can be gathered into one list.
            SqlDataReader reader = null;

            try
            {
                var cmd = "SELECT T_PRO_ProfilTree.C001, T_PRO_TreeNodes.C000 as C100, T_PRO_TreeNodes.C001 AS C101, T_PRO_TreeNodes.C002 AS C102, T_PRO_TreeContainer.C001 AS C201 ";
                cmd += "FROM T_PRO_ProfilTree INNER JOIN T_PRO_TreeNodes ON T_PRO_ProfilTree.C002 = T_PRO_TreeNodes.C000 INNER JOIN T_PRO_TreeContainer ON T_PRO_TreeNodes.C002 = T_PRO_TreeContainer.C000 ";
                // Keeps only type 3 nodes among the filtered entries. Because of the inner join, a
                // node without a matching container row is skipped.
                cmd += "WHERE T_PRO_ProfilTree.C000 in (" + filter + ") and T_PRO_TreeNodes.C001 = " + Convert.ToString(3);

				var command = new SqlCommand(cmd, sqlTrans.Connection, sqlTrans);

                reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        list.Add(new TreeNode(Convert.ToUInt32(reader["C100"]),
                                        Convert.ToUInt32(reader["C101"]),
                                        Convert.ToUInt32(reader["C102"]),
                                        Convert.ToUInt32(reader["C001"]),
                                        Convert.ToString(reader["C201"])));
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown. The list keeps any rows added before the
                // failure.
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Returns a list of complete nodes from the ids defined by the filter
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="filter"></param>
        /// <param name="list"></param>
        private void GetSolderProfilNodes(SqlTransaction sqlTrans, string filter, ref List<TreeNode> list)
        {
            SqlDataReader reader = null;

            try
            {
                var cmd = "SELECT T_PRO_ProfilTree.C001, T_PRO_TreeNodes.C000 as C100, T_PRO_TreeNodes.C001 AS C101, T_PRO_TreeNodes.C002 AS C102, T_PRO_Profil.C001 AS C201 ";
                cmd += "FROM T_PRO_ProfilTree INNER JOIN T_PRO_TreeNodes ON T_PRO_ProfilTree.C002 = T_PRO_TreeNodes.C000 INNER JOIN T_PRO_Profil ON T_PRO_TreeNodes.C002 = T_PRO_Profil.C000 ";
                // Keeps only type 2 nodes whose object id matches a T_PRO_Profil row. Results are
                // appended to the caller's list.
                cmd += "WHERE T_PRO_ProfilTree.C000 in (" + filter + ") and T_PRO_TreeNodes.C001 = " + Convert.ToString(2);

				var command = new SqlCommand(cmd, sqlTrans.Connection, sqlTrans);

                reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        list.Add(new TreeNode(Convert.ToUInt32(reader["C100"]),
                                        Convert.ToUInt32(reader["C101"]),
                                        Convert.ToUInt32(reader["C102"]),
                                        Convert.ToUInt32(reader["C001"]),
                                        Convert.ToString(reader["C201"])));
                    }
                }
            }
            catch (Exception e)
            {
                // As with containers, errors are logged and swallowed, so a failed read looks like
                // fewer nodes.
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Returns all tree nodes in a tree branch
        /// </summary>
        /// <param name="sqlTrans"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private List<TreeNode> GetAllFollowerTreeNodes(SqlTransaction sqlTrans, string filter)
        {
            SqlDataReader reader = null;
            var list = new List<TreeNode>();

            try
            {
                // There is no type filter and no join to an object table, so nodes of every type
                // in the branch are returned, each with an empty text.
                var cmd = "SELECT T_PRO_ProfilTree.C001, T_PRO_TreeNodes.C000 as C100, T_PRO_TreeNodes.C001 AS C101, T_PRO_TreeNodes.C002 AS C102 ";
                cmd += "FROM T_PRO_ProfilTree INNER JOIN T_PRO_TreeNodes ON T_PRO_ProfilTree.C002 = T_PRO_TreeNodes.C000 ";
                cmd += "WHERE T_PRO_ProfilTree.C000 in (" + filter + ")";

                var command = new SqlCommand(cmd, sqlTrans.Connection, sqlTrans);

                reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        list.Add(new TreeNode(Convert.ToUInt32(reader["C100"]),
                                        Convert.ToUInt32(reader["C101"]),
                                        Convert.ToUInt32(reader["C102"]),
                                        Convert.ToUInt32(reader["C001"]),
                                        ""));
                    }
                }
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                // On error the caller receives null instead of a partial list.
                // CloneTreeNodesToParent treats null as "no children".
                return null;
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }

            return list;
        }

		/// <summary>
		/// Returns all available solder profil tree nodes on a container node
		/// </summary>
		/// <param name="sqlTrans"></param>
		/// <param name="containerNode"></param>
		/// <returns></returns>
		private List<TreeNode> GetSolderProfilNodesOnContainerNode(SqlTransaction sqlTrans, TreeNode containerNode)
		{
			SqlDataReader reader = null;
			// Builds a new list rather than appending to one supplied by the caller.
			var list = new List<TreeNode>();

			try
			{
                var cmd = "SELECT T_PRO_ProfilTree.C001, T_PRO_TreeNodes.C000 as C100, T_PRO_TreeNodes.C001 AS C101, T_PRO_TreeNodes.C002 AS C102 ";
                cmd += "FROM T_PRO_ProfilTree INNER JOIN T_PRO_TreeNodes ON T_PRO_ProfilTree.C002 = T_PRO_TreeNodes.C000 ";
                // Only direct children of the container (parent equals its node id) are returned,
                // not profiles in nested containers. Errors are logged and passed on to the caller.
                cmd += "WHERE T_PRO_ProfilTree.C001 = " + containerNode.TreeNodeId + " and T_PRO_TreeNodes.C001 = " + Convert.ToString(2);

				var command = new SqlCommand(cmd, sqlTrans.Connection, sqlTrans);

				reader = command.ExecuteReader();
				if (reader.HasRows)
				{
					while (reader.Read())
					{
						list.Add(new TreeNode(Convert.ToUInt32(reader["C100"]),
								Convert.ToUInt32(reader["C101"]),
								Convert.ToUInt32(reader["C102"]),
								Convert.ToUInt32(reader["C001"]),
								""));
					}
				}
			}
			catch (Exception e)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
												MethodBase.GetCurrentMethod().Name, e);
				throw;
			}
			finally
			{
				if (reader != null)
				{
					if (!reader.IsClosed)
					{
						reader.Close();
					}
				}
			}

			// An empty list means the container has no direct profile children.
			return list;
		}
        #endregion
    }
}
