using DorviTro.Core.Utils;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// A view that shows data in named layers.
    /// </summary>
    public interface IDataView
    {
        void AddData(IBaseVisualizer layer, Feature data);

        void AddData(string layerName, Feature data);

        void AddLayer(IBaseVisualizer layer);

        void DeleteData(string layer, bool bRemoveEmptyLayer);

        bool SetData(string layer, Feature data);
    }
}
