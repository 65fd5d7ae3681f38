using System;
using System.Drawing;

namespace ImageProcessingControl.Interfaces
{
    /// <summary>
    /// Interface for using ImageProcess specific images.
    /// </summary>
    public interface IImage : IDisposable
    {
        /// <summary>
        /// Sets the Image name.
        /// </summary>
        string ImageName { get; set; }

        #region Properties
        /// <summary>
        /// Get the <see cref="IImage"/> type.
        /// </summary>
        Type ImageType { get; }
        /// <summary>
        /// Get the <see cref="IImage"/> size.
        /// </summary>
        Size Size { get; }
        /// <summary>
        /// Get the <see cref="IImage"/> width.
        /// </summary>
        int Width { get; }
        /// <summary>
        /// Get the image widthstep.
        /// </summary>
        int WidthStep { get; }
        /// <summary>
        /// Get the <see cref="IImage"/> height.
        /// </summary>
        int Height { get; }
        /// <summary>
        /// Get the number of bits
        /// </summary>
        int BitsPerChannel { get; }
        /// <summary>
        /// Get the <see cref="IImage"/> channels.
        /// </summary>
        int Channels { get; }
        /// <summary>
        /// Gets the interleaved flag, if true indicate the memory layout is BGRA, BGRA, BGRA,...
        /// </summary>
        bool ChannelsInterleaved { get; }
        /// <summary>
        /// Gets the bytes per channel.
        /// </summary>
        int BytesPerChannel { get; }
        
        /// <summary>
        /// Get the <see cref="IImage"/> length.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Pointer to image storage.
        /// </summary>
        IntPtr Data { get; }

        #endregion

        /// <summary>
        /// Converts the <see cref="IImage"/> to a <see cref="Bitmap"/>.
        /// </summary>
        Bitmap ToBitmap();

        /// <summary>
        /// Converts the <see cref="IImage"/> to a <see cref="Bitmap"/>.
        /// </summary>
        /// <param name="lut">Lookup table.</param>
        Bitmap ToBitmap(Color[] lut);

        /// <summary>
        /// Saves <see cref="IImage"/> to file.
        /// </summary>
        /// <param name="fileName">indicate full path with image name and extention.</param>
        void SaveImage(string fileName);

        /// <summary>
        /// Creates a new <see cref="IImage"/> instance of the actual instance.
        /// </summary>
        IImage Clone();
    }

}
