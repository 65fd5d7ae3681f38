namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces {
    using System;
    using OpenCvSharp;

    /// <summary>
    /// Defines the <see cref="IPixelShiftCorrectionAlgorithm" />.
    /// </summary>
    public interface IPixelShiftCorrectionAlgorithm : IPridanexIPAlgorithmBase, ICalnoMexBase, IDisposable {
        #region Public Properties

        /// <summary>
        /// Gets or sets the InputImage.
        /// </summary>
        IplImage InputImage { get; set; }

        /// <summary>
        /// Gets or sets the OutputImage.
        /// </summary>
        IplImage OutputImage { get; set; }

        /// <summary>
        /// Gets or sets the PixelOffsetX.
        /// </summary>
        double PixelOffsetX { get; set; }

        /// <summary>
        /// Gets or sets the PixelOffsetY.
        /// </summary>
        double PixelOffsetY { get; set; }

        #endregion
    }
}
