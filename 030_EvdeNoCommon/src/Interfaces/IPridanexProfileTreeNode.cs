using System.Collections.Generic;
using EvdeNo.Common.Enums;

namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Interface für einen Knoten im Profilbaum.
    /// </summary>
    public interface IPridanexProfileTreeNode
    {
        /// <summary>
        /// Untergeordnete Knoten.
        /// </summary>
        List<IPridanexProfileTreeNode> ChildNodes { get; }

        /// <summary>
        /// Typ des Knotens.
        /// </summary>
        PridanexProfileTreeNodeType NodeType { get; set; }

        /// <summary>
        /// Daten des Knotens.
        /// </summary>
        object Data { get; set; }

        /// <summary>
        /// Übergeordneter Knoten.
        /// </summary>
        IPridanexProfileTreeNode Parent { get; set; }

        /// <summary>
        /// gibt an ob die Instanz valide ist (für DB-Übertragung geeignet)
        /// </summary>
        bool HasValidData { get; }

        /// <summary>
        /// Erzeugt das Deep-Clone des Objektes.
        /// </summary>
        /// <returns>Das geklonte Objekt.</returns>
        IPridanexProfileTreeNode Clone(IDataManager dataManager);
    }
}
