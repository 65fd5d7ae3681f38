/*
 * Extends a profile tree node with SQL persistence: a settable data id, a read-only tree-node id,
 * and three parameter binders named for profile tree, tree node and tree container.
 */
using System.Data;

using EvdeNo.Common.Interfaces;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlPridanexProfileTreeNode : ISqlDataObject, IPridanexProfileTreeNode
    {
        long DataId { get; set; }
        long TreeNodeId { get; }

        void SetAllCommandParameterForProfilTree(IDbCommand command);
        void SetAllCommandParameterForTreeNode(IDbCommand command);
        void SetAllCommandParameterForTreeContainer(IDbCommand command);
    }
}
