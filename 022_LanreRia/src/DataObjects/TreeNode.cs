/*
 * Represents one tree node as a data contract: its id, parent id, a numeric node type, the id of
 * the object it stands for and a name. Three constructors cover a node known only by parent and
 * id, a node with type and object but parent 0, and a fully specified node. GetObjectData and the
 * matching constructor write and read the same five named entries.
 */
namespace LanreRia.DataObjects
{
    using System;
    using System.Runtime.Serialization;
    using LanreRia;

    [DataContract]
    [Serializable]
    public class TreeNode
    {
        #region Properties
        [DataMember]
        public uint ParentId {get; set;}
        [DataMember]
        public uint TreeNodeId { get; set; }
        [DataMember]
        public uint TreeNodeType { get; set; }
        [DataMember]
        public uint ObjectId { get; set; }
        [DataMember]
        public string Name { get; set; }
        #endregion properties

        /// <summary>
        /// Type and object stay 0; since TreeNodeTypes starts at 1, a node built this way matches
        /// no named type until TreeNodeType is set.
        /// </summary>
        public TreeNode(uint parentId, uint treeNodeId)
        {
            ParentId = parentId;
            TreeNodeId = treeNodeId;
            TreeNodeType = 0;
            ObjectId = 0;
            Name = string.Empty;
        }
        /// <summary>
        /// ParentId is 0 here, and in both shorter constructors Name is empty rather than null.
        /// </summary>
        public TreeNode(uint treeNodeId, uint treeNodeType, uint objectId)
        {
            ParentId = 0;
            TreeNodeId = treeNodeId;
            TreeNodeType = treeNodeType;
            ObjectId = objectId;
            Name = string.Empty;
        }
        public TreeNode(uint treeNodeId, uint treeNodeType, uint objectId, uint parentId, string name)
        {
            ParentId = parentId;
            TreeNodeId = treeNodeId;
            TreeNodeType = treeNodeType;
            ObjectId = objectId;
            Name = name;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TreeNodeId", TreeNodeId);
            info.AddValue("TreeNodeType", TreeNodeType);
            info.AddValue("ObjectId", ObjectId);
            info.AddValue("ParentId", ParentId);
            info.AddValue("Name", Name);
        }

        /// <summary>
        /// Keys must match those in GetObjectData; GetValue throws when one is missing.
        /// </summary>
        public TreeNode(SerializationInfo info, StreamingContext ctxt)
        {
            //Get the values from info and assign them to the appropriate properties
            TreeNodeId = (uint)info.GetValue("TreeNodeId", typeof(uint));
            TreeNodeType = (uint)info.GetValue("TreeNodeType", typeof(uint));
            ObjectId = (uint)info.GetValue("ObjectId", typeof(uint));
            ParentId = (uint)info.GetValue("ParentId", typeof(uint));
            Name = (string)info.GetValue("Name", typeof(string));
        }
    }
}
