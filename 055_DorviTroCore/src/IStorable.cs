using DorviTro.Core.Utils;

namespace DorviTro.Core
{
    /// <summary>
    /// An object that keeps its settings in a node of a configuration document.
    /// </summary>
    public interface IStorable
    {
        void Load(CfgNode node);

        void Save(CfgNode node);
    }
}
