using System.Collections.Generic;
using System.Drawing;

namespace ImageProcessingControl.Interfaces
{
    /// <summary>
    /// Interface for using and parsing camera specific parameters.
    /// </summary>
    public interface ICameraParameter
    {
        /// <summary>
        /// Sets the cameraport.
        /// </summary>
        int Port { get; set; }
        /// <summary>
        /// settings files name.
        /// </summary>
        string SettingsFileName { get; set; }
        /// <summary>
        /// Sets the camera framerate
        /// </summary>
        double FrameRate { get; set; }
        /// <summary>
        /// Sets the camera exposure.
        /// </summary>
        double Exposure { get; set; }
        /// <summary>
        /// Sets the camera format.
        /// </summary>
        IImageFormat Format { get; set; }
        /// <summary>
        /// Sets the camera whitebalance.
        /// </summary>
        Color WhiteBalance { get; set; }
        /// <summary>
        /// Get a collection of all possible framerates.
        /// </summary>
        IEnumerable<double> PossibleFramerates { get; }
        /// <summary>
        /// Get all possible formats.
        /// </summary>
        IEnumerable<IImageFormat> PossibleFormats { get; }
    }
}
