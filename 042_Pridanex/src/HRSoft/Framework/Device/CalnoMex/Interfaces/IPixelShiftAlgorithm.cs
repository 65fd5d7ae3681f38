namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces {
    using System;
    using System.Drawing;
    using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;

    /// <summary>
    /// Defines the <see cref="IPixelShiftAlgorithm" />.
    /// </summary>
    public interface IPixelShiftAlgorithm : IPridanexIPAlgorithmBase, ICalnoMexBase, IDisposable {
        #region Public Properties

        /// <summary>
        /// Gets or sets the GreenThreshold.
        /// </summary>
        int GreenThreshold { get; set; }

        /// <summary>
        /// Gets or sets the InputGreenImage.
        /// </summary>
        Bitmap InputGreenImage { get; set; }

        /// <summary>
        /// Gets or sets the InputRedImage.
        /// </summary>
        Bitmap InputRedImage { get; set; }

        /// <summary>
        /// Gets the OutputGreenImage.
        /// </summary>
        Bitmap OutputGreenImage { get; }

        /// <summary>
        /// Gets the OutputRedImage.
        /// </summary>
        Bitmap OutputRedImage { get; }

        /// <summary>
        /// Gets or sets the PixelOffsetX.
        /// </summary>
        double PixelOffsetX { get; set; }

        /// <summary>
        /// Gets or sets the PixelOffsetY.
        /// </summary>
        double PixelOffsetY { get; set; }

        /// <summary>
        /// Gets or sets the RedThreshold.
        /// </summary>
        int RedThreshold { get; set; }

        /// <summary>
        /// Gets or sets the SelectedOptic.
        /// </summary>
        Optic SelectedOptic { get; set; }

        /// <summary>
        /// Gets or sets the ThresholdGreenImage.
        /// </summary>
        Bitmap ThresholdGreenImage { get; set; }

        /// <summary>
        /// Gets or sets the ThresholdRedImage.
        /// </summary>
        Bitmap ThresholdRedImage { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The DisposeAllImages.
        /// </summary>
        void DisposeAllImages();

        #endregion
    }
}
