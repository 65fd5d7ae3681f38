/*
 * Represents one node of a profile tree: it holds a type, a data object and a parent link, and
 * keeps a child list that is sorted each time it is read. CompareTo sets that sort order, so
 * ChildNodes returns nodes grouped by type, with each group ordered by name or string data. Clone
 * copies a whole subtree through the data manager's node factory. Equality and the hash code use
 * only NodeType and Data, never the children or the parent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.Common
{
  public class PridanexProfileTreeNode : IPridanexProfileTreeNode, IComparable
  {
    #region Variables

    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly List<IPridanexProfileTreeNode> _childNodes = new List<IPridanexProfileTreeNode>();

    /// <summary>
    /// Subknoten
    /// </summary>
    public List<IPridanexProfileTreeNode> ChildNodes
    {
      get
      {
        // The list is sorted in place on every read, so anything added through the returned list
        // appears in order only on the next read.
        _childNodes.Sort();
        return _childNodes;
      }
    }

    /// <summary>
    /// Eltern-Knoten
    /// </summary>
    public virtual IPridanexProfileTreeNode Parent { get; set; }

    /// <summary>
    /// Knotentyp
    /// </summary>
    public PridanexProfileTreeNodeType NodeType { get; set; }

    /// <summary>
    /// Knotendaten
    /// </summary>
    public virtual object Data { get; set; }
    #endregion

    #region IPridanexProfileTreeNode
    #region IComparable
    /// <summary>
    /// Orders by node type descending, then by name. Null or unrelated objects make this node sort
    /// first; among nodes of one type, the node missing data sorts first.
    /// </summary>
    public int CompareTo(object obj)
    {
      var other = obj as IPridanexProfileTreeNode;
      if (other == null)
        return -1;

      // Enum values compare by their underlying numbers, so higher types come first: if this node
      // is 1 and the other is 2, the result is positive and this node sorts after.
      if (other.NodeType != NodeType)
        return other.NodeType.CompareTo(NodeType);

      if (NodeType == PridanexProfileTreeNodeType.ProfileNode)
      {
        var myData = Data as IPridanexProfile;
        var otherData = other.Data as IPridanexProfile;
        if (myData == null || otherData == null)
          return (myData == null ? 0 : 1) - (otherData == null ? 0 : 1);
        return String.Compare(myData.Name, otherData.Name, StringComparison.Ordinal);
      }
      if (NodeType == PridanexProfileTreeNodeType.ContainerNode)
      {
        var myData = Data as string;
        var otherData = other.Data as string;
        if (myData == null || otherData == null)
          return (myData == null ? 0 : 1) - (otherData == null ? 0 : 1);
        return String.Compare(myData, otherData, StringComparison.Ordinal);
      }
      if (NodeType == PridanexProfileTreeNodeType.UserNameNode)
      {
        var myData = Data as string;
        var otherData = other.Data as string;
        if (myData == null || otherData == null)
          return (myData == null ? 0 : 1) - (otherData == null ? 0 : 1);
        return String.Compare(myData, otherData, StringComparison.Ordinal);
      }

      // Nodes of any other type, including Undefine, compare as equal to each other.
      return 0;
    }
    #endregion

    public bool HasValidData
    {
      // Only the type is checked, so a node with null Data still counts as valid.
      get { return (NodeType != PridanexProfileTreeNodeType.Undefine); }
    }

    public IPridanexProfileTreeNode Clone(IDataManager dataManager)
    {
      if (dataManager == null)
      {
        _logger.Error("Parameter IDataManager was null");
        return null;
      }

      var newImpl = dataManager.NewProfileTreeNode;
      newImpl.NodeType = NodeType;
      newImpl.Data = Data;
      // The copied root takes the original's parent and points to the same Data object, so the
      // data is shared rather than copied.
      newImpl.Parent = Parent;

      foreach (var child in ChildNodes)
      {
        var newChild = child.Clone(dataManager);
        // Each copied child is attached to the new parent, so the copied subtree does not link
        // back into the original tree below its root.
        newChild.Parent = newImpl;
        newImpl.ChildNodes.Add(newChild);
      }
      return newImpl;
    }

    #endregion

    #region Comparisons
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Exact runtime types must match, so a subclass instance never equals a base instance
      // through this overload.
      if (obj.GetType() != GetType()) return false;
      return Equals((IPridanexProfileTreeNode) obj);
    }

    protected internal virtual bool Equals(IPridanexProfileTreeNode other)
    {
      return other != null && Equals(NodeType, other.NodeType) &&
        (Data == null && other.Data == null || (Data != null && Data.Equals(other.Data)));
    }

    public override int GetHashCode()
    {
      // This agrees with Equals: equal nodes have the same type and equal data, so they also get
      // the same hash.
      return NodeType.GetHashCode() + ((Data != null) ? Data.GetHashCode() : 0);
    }

    public static bool operator ==(PridanexProfileTreeNode leftObject, IPridanexProfileTreeNode rightObject)
    {
      if (ReferenceEquals(leftObject, rightObject))
        return true;
      if (ReferenceEquals(leftObject, null) || rightObject == null)
        return false;
      // This calls the overload that takes IPridanexProfileTreeNode, which skips the runtime type
      // check done in Equals(object).
      return leftObject.Equals(rightObject);
    }

    public static bool operator !=(PridanexProfileTreeNode leftObject, IPridanexProfileTreeNode rightObject)
    {
      return !(leftObject == rightObject); //No validation needed...
    }
    #endregion

    public override string ToString()
    {
      // When Data is null, the text shows "null", for example "ContainerNode(null)".
      return NodeType + "(" + (Data ?? "null") + ")";
    }
  }
}
