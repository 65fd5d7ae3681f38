using System;

namespace ImageProcessingControl.Enums
{
    /// <summary>
    /// Flagged Enum to define the ordering definitions of a zoom panel.
    /// </summary>
    [Flags]
    public enum ZoomPanelOrdering
    {
        /// <summary>
        /// No any ordering definition.
        /// </summary>
        None                = 0,
        /// <summary>
        /// Ordering 50/50%.
        /// </summary>
        Uniform             = 1 << 0x00,
        /// <summary>
        /// Ordering just the first <see cref="IImage"/> as centered image.
        /// </summary>
        CenterSingleImage   = 1 << 0x01,
        /// <summary>
        /// Ordering by <see cref="IZoomParameter"/>.<see cref="IZoomParameter.Boundary"/>.
        /// </summary>
        Sort                = 1 << 0x02,
    }
}
