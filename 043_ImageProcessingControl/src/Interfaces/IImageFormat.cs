using System.Drawing;
using ImageProcessingControl.Enums;

namespace ImageProcessingControl.Interfaces
{
    /// <summary>
    /// Interface to define which image type and size.
    /// </summary>
    public interface IImageFormat 
    {
        /// <summary>
        /// Get the <see cref="ImageTypes"/>.
        /// </summary>
        ImageTypes Type { get; }
        /// <summary>
        /// Get the <see cref="Size"/>.
        /// </summary>
        Size Size { get; }
        /// <summary>
        /// Sets the <see cref="IImageFormat"/> as <see cref="string"/>.
        /// </summary>
        string AsString {get; set;}

    }
}
