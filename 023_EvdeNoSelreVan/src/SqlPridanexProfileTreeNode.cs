/*
 * Stores profile tree nodes in three SQL Server tables and reads them back: T_PRO_ProfilTree holds
 * each node's key, parent link and start flag, T_PRO_TreeNodes holds its type and object id, and
 * T_PRO_TreeContainer holds container names. The static loaders run SELECT_ALL with a WHERE
 * suffix, build one node per row through the reader constructor, close their connection, and then
 * attach children through LoadChildNodes, which recurses down the subtree. Data and Parent are
 * fetched lazily on first read. To save, Id should be set first, for example by SetMaxIdPlusOne,
 * because the three parameter methods fall back to Id for any key not yet set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan.Interfaces;

using log4net;
using System.Globalization;

namespace EvdeNo.SelreVan
{
    internal class SqlPridanexProfileTreeNode : PridanexProfileTreeNode, ISqlPridanexProfileTreeNode
    {
        #region - Constructors -

        #region - SqlPridanexProfileTreeNode() -

        /// <summary>
        /// Creates an unsaved node. Until Id and the tree-node id are assigned, TreeNodeId reports
        /// -1.
        /// </summary>
        internal SqlPridanexProfileTreeNode()
        {
            Id = -1;
        }

        #endregion

        #region - SqlPridanexProfileTreeNode(IDataReader reader) -

        /// <summary>
        /// Expects the column aliases produced by SELECT_ALL. Each value is unboxed as long, so the
        /// columns must be bigint and non-null, or the cast throws.
        /// </summary>
        internal SqlPridanexProfileTreeNode(IDataReader reader)
        {
            Id = (long)reader["Id"];
            _parentId = (long)reader["ParentId"];
            _treeNodeId = (long)reader["TreeNodeId"];
            var typeId = (long)reader["TypeId"];
            var profileTreeNodeType = (PridanexProfileTreeNodeType)typeId;
            _objectId = (long)reader["ObjectId"];
            // Copying the object id into DataId lets the Data getter load the payload on first
            // access; _data stays null here.
            DataId = _objectId;
            // The numeric cast accepts any value, even one with no named member. LoadObjectNode
            // then throws NotImplementedException for it when Data is read.
            NodeType = profileTreeNodeType;
        }

        #endregion

        #endregion

        #region - private variables -

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region - internal static fields -

        #region - SQL-Statements -

        internal const string TABLE_CONTAINER_NAME = "T_PRO_TreeContainer";
        /// <summary>
        /// Builds an index name from the table name, e.g. "IDX_" + "T_PRO_TREECONTAINER" + "_C000".
        /// The invariant culture keeps the upper-casing independent of the machine's locale.
        /// </summary>
        internal static readonly string _indexContainerName = string.Concat("IDX_", TABLE_CONTAINER_NAME.ToUpper(CultureInfo.InvariantCulture), "_C000");
        /// <summary>
        /// C000 is the primary key column in all three tables.
        /// </summary>
        internal const string INDEX_COLUMN_NAME = "C000";

        internal const string TABLE_NODE_NAME = "T_PRO_TreeNodes";
        internal static readonly string _indexNodeName = string.Concat("IDX_", TABLE_NODE_NAME.ToUpper(CultureInfo.InvariantCulture), "_C000");

        internal const string TABLE_TREE_NAME = "T_PRO_ProfilTree";
        internal static readonly string _indexTreeName = string.Concat("IDX_", TABLE_TREE_NAME.ToUpper(CultureInfo.InvariantCulture), "_C000");

        /// <summary>
        /// C001 is the container name, at most 255 characters. C000 is the same key that a
        /// container node stores as its object id.
        /// </summary>
        internal const string CREATION_STRING_CONTAINER_STATEMENT =
            "CREATE TABLE T_PRO_TreeContainer (C000 bigint PRIMARY KEY," +
                                              "C001 varchar(255) NOT NULL)";

        /// <summary>
        /// C001 is the numeric node type and C002 is the object id. The meaning of the object id
        /// depends on the type.
        /// </summary>
        internal const string CREATION_STRING_NODE_STATEMENT =
            "CREATE TABLE T_PRO_TreeNodes (C000 bigint PRIMARY KEY," +
                                          "C001 bigint NOT NULL," +
                                          "C002 bigint NOT NULL )";

        /// <summary>
        /// C001 is the parent's tree-node id, C002 links to T_PRO_TreeNodes.C000, and C003 is the
        /// start-node flag.
        /// </summary>
        internal const string CREATION_STRING_TREE_STATEMENT =
            "CREATE TABLE T_PRO_ProfilTree (C000 bigint PRIMARY KEY," +
                                           "C001 bigint NOT NULL, " +
                                           "C002 bigint NOT NULL, " +
                                           "C003 bit NOT NULL )";


        /// <summary>
        /// Because of the inner join, a tree row with no matching T_PRO_TreeNodes row is never
        /// returned. The aliases are the column names the reader constructor reads.
        /// </summary>
        private const string SELECT_ALL = "SELECT A.C000 AS Id, A.C001 AS ParentId, A.C002 AS TreeNodeId, B.C001 AS TypeId, B.C002 AS ObjectId " +
                                          "FROM T_PRO_ProfilTree AS A " +
                                          "INNER JOIN T_PRO_TreeNodes AS B " +
                                          "ON A.C002 = B.C000";

        /// <summary>
        /// ISNULL turns an empty table into 0, so SetMaxIdPlusOne then yields 1.
        /// </summary>
        internal const string GET_MAX_ID_STATEMENT = "SELECT ISNULL(MAX(C000), 0) AS MaxId FROM T_PRO_ProfilTree";

        /// <summary>
        /// The parameter names match those added by SetAllCommandParameterForProfilTree.
        /// </summary>
        internal const string INSERT_PROFILE_TREE_STATEMENT = "INSERT INTO T_PRO_ProfilTree (C000,C001,C002,C003) " +
                                                              "VALUES(@Id,@ParentId,@TreeNodeId,@StartNodeFlag)";

        internal const string INSERT_TREE_NODE_STATEMENT = "INSERT INTO T_PRO_TreeNodes (C000,C001,C002) " +
                                                           "VALUES(@Id,@TypeId,@ObjectId)";

        internal const string INSERT_TREE_CONTAINER_STATEMENT = "INSERT INTO T_PRO_TreeContainer (C000,C001) VALUES(@Id,@Name)";

        internal const string DELETE_PROFIL_TREE_BY_ID_STATEMENT = "DELETE FROM T_PRO_ProfilTree WHERE C000=@Id";
        internal const string DELETE_TREE_CONTAINER_BY_ID_STATEMENT = "DELETE FROM T_PRO_TreeContainer WHERE C000=@Id";
        internal const string DELETE_TREE_NODE_BY_ID_STATEMENT = "DELETE FROM T_PRO_TreeNodes WHERE C000=@Id";

        /// <summary>
        /// Uses the same four parameters as the insert, so one parameter method serves both
        /// statements.
        /// </summary>
        internal const string UPDATE_PROFILE_TREE_STATEMENT = "UPDATE T_PRO_ProfilTree SET C001=@ParentId,C002=@TreeNodeId,C003=@StartNodeFlag " +
                                                              " WHERE C000=@Id";
        internal const string UPDATE_TREE_NODE_STATEMENT = "UPDATE T_PRO_TreeNodes SET C001=@TypeId,C002=@ObjectId " +
                                                           " WHERE C000=@Id";
        internal const string UPDATE_TREE_CONTAINER_STATEMENT = "UPDATE T_PRO_TreeContainer SET C001=@Name " +
                                                                " WHERE C000=@Id";

        /// <summary>
        /// These suffixes are appended to SELECT_ALL, with the number concatenated straight after
        /// them.
        /// </summary>
        internal const string WHERE_ID_STATEMENT = " WHERE A.C000=";
        internal const string WHERE_TREE_NODE_ID_STATEMENT = " WHERE A.C002=";
        /// <summary>
        /// A child's C001 holds its parent's TreeNodeId, not the parent's Id. LoadChildNodes
        /// therefore filters with the parent's TreeNodeId.
        /// </summary>
        internal const string WHERE_PARENT_ID_STATEMENT = " WHERE A.C001=";

        /// <summary>
        /// B.C001 is the stored type id. These literals must stay equal to the numeric
        /// PridanexProfileTreeNodeType values written by SetAllCommandParameterForTreeNode.
        /// </summary>
        internal const string WHERE_USER_ID_STATEMENT = " WHERE B.C001=1 AND B.C002=";
        internal const string WHERE_PROFILE_ID_STATEMENT = " WHERE B.C001=2 AND B.C002=";

        #endregion

        #endregion

        #region - internal static methods -

        #region - Common getter methods -

        #region - AllPridanexProfileTreeNodes -

        /// <summary>
        /// Returns one node for every tree row, each with its whole subtree attached. A node that
        /// is a child therefore appears at top level and again, as a separate instance, under its
        /// parent.
        /// </summary>
        internal static List<IPridanexProfileTreeNode> AllPridanexProfileTreeNodes
        {
            get
            {
                var result = new List<IPridanexProfileTreeNode>();

                using (var connection = SqlDataManager.Connection)
                {
                    try
                    {
                        connection.Open();

                        using (var command = SqlDataManager.DbFactory.GetNewCommand(SELECT_ALL, connection))
                        {
                            var reader = command.ExecuteReader();

                            while (reader.Read())
                            {
                                result.Add(new SqlPridanexProfileTreeNode(reader));
                            }

                            reader.Close();
                        }

                        // The connection is closed before children are loaded, because every
                        // LoadChildNodes call opens its own connection.
                        connection.Close();

                        foreach (var node in result)
                        {
                            var sqlNode = node as ISqlPridanexProfileTreeNode;

                            if (sqlNode != null)
                            {
                                sqlNode.ChildNodes.AddRange(LoadChildNodes(sqlNode));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        // A bare throw rethrows after logging and keeps the original stack trace.
                        throw;
                    }
                }

                return result;
            }
        }

        #endregion

        #endregion

        #region - Create - GetById -

        #region - LoadProfilTreeByUserId -

        /// <summary>
        /// Only the first row with the user type and this object id is used. It returns null when
        /// no row matches. Unlike the id-based loaders, it attaches children without first checking
        /// Data.
        /// </summary>
        internal static IPridanexProfileTreeNode LoadProfilTreeByUserId(long userId)
        {
            ISqlPridanexProfileTreeNode sqlTreeNode = null;

            using (var connection = SqlDataManager.Connection)
            {
                _logger.Debug("Try to open connection.");
                connection.Open();

                using (var command = SqlDataManager.DbFactory.GetNewCommand(SELECT_ALL + WHERE_USER_ID_STATEMENT + userId, connection))
                {
                    try
                    {
                        _logger.Debug("Try to execute Sql-Command " + command.CommandText);
                        var reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            sqlTreeNode = new SqlPridanexProfileTreeNode(reader);
                        }

                        reader.Close();
                        _logger.Debug("Connection closed.");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        throw;
                    }
                }

                connection.Close();
            }

            // Children are loaded only after this method's connection has been disposed.
            if (sqlTreeNode != null)
            {
                sqlTreeNode.ChildNodes.AddRange(LoadChildNodes(sqlTreeNode));
            }

            return sqlTreeNode;
        }

        #endregion

        #region - LoadProfilTreeById -

        /// <summary>
        /// Returns null when no tree row has this key. Recursion goes through this method, because
        /// LoadChildNodes loads each child by its row Id.
        /// </summary>
        internal static IPridanexProfileTreeNode LoadProfilTreeById(long id)
        {
            ISqlPridanexProfileTreeNode result = null;

            using (var connection = SqlDataManager.Connection)
            {
                try
                {
                    _logger.Debug("Try to open connection.");
                    connection.Open();

                    using (var command = SqlDataManager.DbFactory.GetNewCommand(SELECT_ALL + WHERE_ID_STATEMENT + id, connection))
                    {
                        _logger.Debug("Try to execute Sql-Command " + command.CommandText);
                        var reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            result = new SqlPridanexProfileTreeNode(reader);
                        }

                        reader.Close();
                    }

                    connection.Close();

                    _logger.Debug("Connection closed.");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }

            // Reading Data here triggers the lazy payload load. A node with no payload, or with
            // DataId <= 0, is still returned, but without children.
            if (result != null && result.Data != null)
            {
                result.ChildNodes.AddRange(LoadChildNodes(result));
            }

            return result;
        }

        #endregion

        #region - LoadProfilTreeByTreeNodeId -

        /// <summary>
        /// Looks a node up by its tree-node id, the value a child stores as ParentId. The Parent
        /// getter resolves a parent this way.
        /// </summary>
        internal static IPridanexProfileTreeNode LoadProfilTreeByTreeNodeId(long id)
        {
            ISqlPridanexProfileTreeNode result = null;

            using (var connection = SqlDataManager.Connection)
            {
                try
                {
                    _logger.Debug("Try to open connection.");
                    connection.Open();

                    using (var command = SqlDataManager.DbFactory.GetNewCommand(SELECT_ALL + WHERE_TREE_NODE_ID_STATEMENT + id, connection))
                    {
                        _logger.Debug("Try to execute Sql-Command " + command.CommandText);
                        var reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            result = new SqlPridanexProfileTreeNode(reader);
                        }

                        reader.Close();
                    }

                    connection.Close();
                    _logger.Debug("Connection closed.");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }

            if (result != null && result.Data != null)
            {
                result.ChildNodes.AddRange(LoadChildNodes(result));
            }

            return result;
        }

        #endregion

        #region - LoadProfilTreeNodesByProfileId -

        /// <summary>
        /// Returns every node of the profile type whose object id equals profilId, each with its
        /// subtree.
        /// </summary>
        internal static List<IPridanexProfileTreeNode> LoadProfilTreeNodesByProfileId(long profilId)
        {
            var treeNodes = new List<IPridanexProfileTreeNode>();

            using (var connection = SqlDataManager.Connection)
            {
                try
                {
                    _logger.Debug("Try to open connection.");
                    connection.Open();

                    using (var command = SqlDataManager.DbFactory.GetNewCommand(SELECT_ALL + WHERE_PROFILE_ID_STATEMENT + profilId, connection))
                    {
                        _logger.Debug("Try to execute Sql-Command " + command.CommandText);
                        var reader = command.ExecuteReader();

                        while (reader.Read())
                        {
                            var node = new SqlPridanexProfileTreeNode(reader);
                            treeNodes.Add(node);
                        }

                        reader.Close();
                    }

                    connection.Close();

                    _logger.Debug("Connection closed.");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }

            foreach (var treeNode in treeNodes)
            {
                var sqlTreeNode = treeNode as ISqlPridanexProfileTreeNode;

                if (sqlTreeNode != null)
                {
                    treeNode.ChildNodes.AddRange(LoadChildNodes(sqlTreeNode));
                }
            }


            return treeNodes;
        }

        #endregion

        #region - LoadChildNodes -

        /// <summary>
        /// Finds rows whose parent column equals parent.TreeNodeId and loads each one fully through
        /// LoadProfilTreeById. That call loads the child's own children in turn, so the whole
        /// subtree is built depth-first. Recursion stops only at nodes with no child rows. While
        /// this reader is still open, each nested load opens a further connection.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<IPridanexProfileTreeNode> LoadChildNodes(ISqlPridanexProfileTreeNode parent)
        {
            var node = parent;
            var childNodes = new List<IPridanexProfileTreeNode>();

            using (var connection = SqlDataManager.Connection)
            {
                try
                {
                    _logger.Debug("Try to open connection.");
                    connection.Open();

                    using (var command = SqlDataManager.DbFactory.GetNewCommand(SELECT_ALL + WHERE_PARENT_ID_STATEMENT + node.TreeNodeId, connection))
                    {
                        _logger.Debug("Try to execute Sql-Command " + command.CommandText);
                        var reader = command.ExecuteReader();

                        while (reader.Read())
                        {
                            var id = (long)reader["Id"];
                            var childNode = LoadProfilTreeById(id);

                            // Children whose payload cannot be loaded are left out of the result.
                            if (childNode != null && childNode.Data != null)
                            {
                                // The Parent setter also stores the parent's TreeNodeId as the
                                // child's _parentId.
                                childNode.Parent = node;
                                childNodes.Add(childNode);
                            }
                        }

                        reader.Close();
                        _logger.Debug("Connection closed.");
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    throw;
                }
            }

            return childNodes;
        }

        #endregion

        #region - GetObjectId(PridanexProfileTreeNodeType type, object data) -

        /// <summary>
        /// For User, data is taken as a user name and resolved to that user's id. For Profile, the
        /// id comes from Data when it is an ISqlPridanexProfile. For Directory, or when no lookup
        /// matches, the loaded _objectId is kept.
        /// </summary>
        private long GetObjectId(PridanexProfileTreeNodeType type, object data)
        {
            // Starts from the loaded object id. For a new node this is the value SetMaxIdPlusOne
            // filled in, equal to Id.
            var objectId = _objectId;

            switch (type)
            {
                case PridanexProfileTreeNodeType.UserNameNode:
                    // The data argument is passed on as a string and turned into that user's id.
                    // If no user is found, the earlier value is kept.
                    var user = SqlPridanexUser.GetUserByName(data as string) as ISqlPridanexUser;

                    if (user != null)
                    {
                        objectId = user.Id;
                    }
                    break;

                case PridanexProfileTreeNodeType.ProfileNode:
                    // Reads the Data property rather than the parameter. The only caller passes
                    // Data, so both hold the same value.
                    var profile = Data as ISqlPridanexProfile;

                    if (profile != null)
                    {
                        objectId = profile.Id;
                    }
                    break;
            }

            return objectId;
        }

        #endregion

        #region - LoadObjectNode(PridanexProfileTreeNodeType type, long objectId) -

        /// <summary>
        /// Loads a node's payload by type. A container yields its name, or null if no row exists. A
        /// user-name node yields the user name, and a profile node yields the profile object. Any
        /// other type throws, so reading Data on such a node throws too.
        /// </summary>
        private static object LoadObjectNode(PridanexProfileTreeNodeType type, long objectId)
        {
            object result = null;

            switch (type)
            {
                case PridanexProfileTreeNodeType.ContainerNode:
                    using (var connection = SqlDataManager.Connection)
                    {
                        _logger.Debug("Try to open connection.");
                        connection.Open();

                        using (var command = SqlDataManager.DbFactory.GetNewCommand("SELECT C001 AS Name FROM T_PRO_TreeContainer WHERE C000=" + objectId, connection))
                        {
                            try
                            {
                                _logger.Debug("Try to execute Sql-Command " + command.CommandText);
                                var reader = command.ExecuteReader();

                                if (reader.Read())
                                {
                                    result = reader["Name"].ToString();
                                }

                                reader.Close();
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex.Message, ex);
                                throw;
                            }
                        }

                        connection.Close();
                        _logger.Debug("Connection closed.");
                    }
                    break;

                case PridanexProfileTreeNodeType.UserNameNode:
                    result = SqlPridanexUser.GetUserNameById(objectId);
                    break;

                case PridanexProfileTreeNodeType.ProfileNode:
                    result = SqlPridanexProfile.GetProfileById(objectId);
                    break;

                default:
                    _logger.Error("Missing implementation for PridanexProfileTreeNodeType " + type);
                    throw new NotImplementedException("Missing implementation for PridanexProfileTreeNodeType " + type);
            }

            return result;
        }

        #endregion

        #endregion

        #endregion

        #region - public members -

        /// <summary>
        /// The key the Data getter loads the payload by. It is also the container row key written
        /// by SetAllCommandParameterForTreeContainer.
        /// </summary>
        public long DataId { get; set; }

        #region - Data -

        public override object Data
        {
            get
            {
                // The payload is loaded once and cached. A load that returns null is tried again
                // on the next read, and nothing is loaded while DataId is 0 or negative.
                if (_data == null && DataId > 0)
                {
                    _logger.Debug("Try to load Data by Id=" + DataId);
                    _data = LoadObjectNode(NodeType, DataId);
                }
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        #endregion

        #region - Parent -

        public override IPridanexProfileTreeNode Parent
        {
            get
            {
                // Neither the default -1 nor 0 for a start node causes a lookup. A positive value
                // is resolved as the parent's tree-node id, which matches what the setter stores.
                if (_parent == null && _parentId > 0)
                {
                    _logger.Debug("Try to load Parent by Id=" + _parentId);
                    _parent = LoadProfilTreeByTreeNodeId(_parentId);
                }

                return _parent;
            }
            set
            {
                // A null parent, or one that is not an ISqlPridanexProfileTreeNode, sets _parentId
                // to 0. The node is then saved with the start flag set.
                _parent = value;
                var sqlNode = _parent as ISqlPridanexProfileTreeNode;
                _parentId = sqlNode != null ? sqlNode.TreeNodeId : 0;
            }
        }

        #endregion

        #region - TreeNodeId -

        public long TreeNodeId
        {
            get
            {
                // Falls back to Id while no tree-node id is set. On a fresh node this reports -1
                // until SetMaxIdPlusOne runs.
                return _treeNodeId <= 0 ? Id : _treeNodeId;
            }
        }

        #endregion

        #region - public method SetAllCommandParameterForProfilTree(IDbCommand command) -

        /// <summary>
        /// Fills the tree-row parameters. Example: Id=8, _treeNodeId=0 and _parentId=3 give
        /// TreeNodeId=8 and StartNodeFlag=false. A new node whose Parent was never set still has
        /// _parentId=-1, so it is saved as a start node.
        /// </summary>
        public void SetAllCommandParameterForProfilTree(IDbCommand command)
        {
            var treeNodeId = _treeNodeId > 0 ? _treeNodeId : Id;
            var startNode = _parentId <= 0;
            command.Parameters.Add(new SqlParameter("Id", Id));
            command.Parameters.Add(new SqlParameter("ParentId", _parentId));
            command.Parameters.Add(new SqlParameter("TreeNodeId", treeNodeId));
            command.Parameters.Add(new SqlParameter("StartNodeFlag", startNode));
            _logger.Debug("Paramer Id=" + Id + ", ParentId=" + _parentId + ", TreeNodeId=" + treeNodeId + ", StartNodeFlag=" + startNode);
        }

        #endregion

        #region - public method SetAllCommandParameterForTreeNode(IDbCommand command) -

        /// <summary>
        /// Writes the node row under the same tree-node id as the tree row, so the SELECT_ALL join
        /// can find it. Reading Data for GetObjectId may trigger a lazy load.
        /// </summary>
        public void SetAllCommandParameterForTreeNode(IDbCommand command)
        {
            var treeNodeId = _treeNodeId > 0 ? _treeNodeId : Id;
            var typeId = (long)NodeType;
            var objectId = GetObjectId(NodeType, Data);
            command.Parameters.Add(new SqlParameter("Id", treeNodeId));
            command.Parameters.Add(new SqlParameter("TypeId", typeId));
            command.Parameters.Add(new SqlParameter("ObjectId", objectId));
            _logger.Debug("Paramer Id=" + treeNodeId + ", TypeId=" + typeId + ", ObjectId=" + objectId);
        }

        #endregion

        #region - public method SetAllCommandParameterForTreeContainer(IDbCommand command) -

        /// <summary>
        /// Example: a new container with Id=8 and DataId=0 takes DataId=8. After SetMaxIdPlusOne
        /// its _objectId is also 8, so the node row's object id and the container key agree. A
        /// non-string Data is stored as an empty name.
        /// </summary>
        public void SetAllCommandParameterForTreeContainer(IDbCommand command)
        {
            var name = (Data as string) ?? string.Empty;

            if (DataId <= 0)
            {
                DataId = Id;
            }

            command.Parameters.Add(new SqlParameter("Id", DataId));
            command.Parameters.Add(new SqlParameter("Name", name));
            _logger.Debug("Parameter Id=" + DataId + ", Name=" + name);
        }

        #endregion

        #endregion

        #region - ISqlDataObject -

        /// <summary>
        /// Key of the tree row, and the fallback for the tree-node and object ids. A value of -1
        /// marks a node that has never been saved or loaded.
        /// </summary>
        public long Id { get; set; }

        #region - public method SetAllCommandParameter(IDbCommand command) -

        /// <summary>
        /// The interface requires this member. The attribute's error flag makes every call a
        /// compile error and points callers to the three specific methods.
        /// </summary>
        [Obsolete("Diese Methode kann nicht verwendet werden, da dieses Objekt zu komplex für eine SQL-Command ist. Bitte die Methoden SetAllCommandParameterForProfilTree(), SetAllCommandParameterForTreeNode() und SetAllCommandParameterForTreeContainer() verwenden.", true)]
        public void SetAllCommandParameter(IDbCommand command)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region - public void SetMaxIdPlusOne(IDataReader reader) -

        /// <summary>
        /// Expects a reader already positioned on the GET_MAX_ID_STATEMENT row. Example: a maximum
        /// of 7 gives Id=8, and an empty table (ISNULL gives 0) gives 1. A NULL value is handled by
        /// the catch and also gives 1.
        /// </summary>
        public void SetMaxIdPlusOne(IDataReader reader)
        {
            try
            {
                Id = reader.GetInt64(0) + 1;
            }
            catch (System.Data.SqlTypes.SqlNullValueException)
            {
                Id = 1;
            }

            // Unset tree-node and object ids take the new Id, so a fresh node uses one number as
            // the key in all three tables.
            if (_treeNodeId <= 0) _treeNodeId = Id;
            if (_objectId <= 0) _objectId = Id;
        }

        #endregion

        #endregion

        #region - Privat fields -

        /// <summary>
        /// Cache for the Data getter. It stays null until Data is set or loaded.
        /// </summary>
        private object _data;
        /// <summary>
        /// -1 means no parent has been set, 0 means a start node, and a positive value is the
        /// parent's TreeNodeId.
        /// </summary>
        private long _parentId = -1;
        /// <summary>
        /// Cache for the Parent getter, filled on first read or by the setter.
        /// </summary>
        private IPridanexProfileTreeNode _parent;
        /// <summary>
        /// Key of the T_PRO_TreeNodes row. It is 0 until it is loaded from the reader or set by
        /// SetMaxIdPlusOne.
        /// </summary>
        private long _treeNodeId;
        /// <summary>
        /// The id of the referenced user, profile or container, depending on NodeType.
        /// </summary>
        private long _objectId;

        #endregion
    }
}
