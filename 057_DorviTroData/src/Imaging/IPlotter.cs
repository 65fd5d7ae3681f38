using DorviTro.Core.Utils;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// A layer that takes its data as axis values.
    /// </summary>
    public interface IPlotter
    {
        void AddDataAxisValues(Feature data);

        void SetDataAxisValues(Feature data);
    }
}
