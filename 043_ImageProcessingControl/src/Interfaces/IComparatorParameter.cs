using System.Drawing;

namespace ImageProcessingControl.Interfaces
{
    /// <summary>
    /// Interface for using and parsing comparator algorithm specific parameters.
    /// </summary>
    public interface IComparatorParameter
    {
        /// <summary>
        /// Sets the comparator color.
        /// </summary>
        Color ComparatorColor { get; set; }
        /// <summary>
        /// Sets the offset of the registeration algorithm if one be used.
        /// </summary>
        Point OffsetGreen { get; set; }
    }
}
