using System.Drawing;

namespace ImageProcessingControl.Interfaces
{
    /// <summary>
    /// Size and Color come from System.Drawing, not Geometry. Rectangle is therefore an integer
    /// System.Drawing.Size, not a Geometry.Rectangle. Top, Left, Bottom and Right are integer
    /// offsets.
    /// </summary>
    public interface ISplitOpticParameter
    {
        /// <summary>
        /// Sets the zoomfactor of the threshold result.
        /// </summary>
        double ZoomFactor { get; set; }
        /// <summary>
        /// Sets the croprect for thresholding.
        /// </summary>
        Size Rectangle { get; set; }
        /// <summary>
        ///  If true the filter-border-area debug mode will activated.
        /// </summary>
        bool UseDebugMode { get; set; }
        /// <summary>
        /// sets a margin increasement for the input images.
        /// </summary>
        Size Margin{ get; set; }

        /// <summary>
        /// <see cref="Color"/> of margin.
        /// </summary>
        Color MarginColor { get; set; }
        /// <summary>
        /// Sets the offset form boundary from top edge of image.
        /// </summary>
        int Top { get; set; }
        /// <summary>
        /// Sets the offset from boundary edge of image.
        /// </summary>
        int Left { get; set; }
        /// <summary>
        /// Sets the offset from boundary edge of image.
        /// </summary>
        int Bottom { get; set; }
        /// <summary>
        /// Sets the offset from boundary edge of image.
        /// </summary>
        int Right { get; set; }

    }
}
