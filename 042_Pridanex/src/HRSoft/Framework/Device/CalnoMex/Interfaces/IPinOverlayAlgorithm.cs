namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces {
    using System;
    using OpenCvSharp;

    /// <summary>
    /// Defines the <see cref="IPinOverlayAlgorithm" />.
    /// </summary>
    public interface IPinOverlayAlgorithm : IPridanexIPAlgorithmBase, ICalnoMexBase, IDisposable {
        #region Public Properties

        /// <summary>
        /// Gets or sets the ComponentCenter.
        /// </summary>
        CvPoint2D32f ComponentCenter { get; set; }

        /// <summary>
        /// Gets or sets the ContourFound.
        /// </summary>
        int ContourFound { get; set; }

        /// <summary>
        /// Gets or sets the DetectedContours.
        /// </summary>
        CvSeq<CvPoint> DetectedContours { get; set; }

        /// <summary>
        /// Gets or sets the InputImage.
        /// </summary>
        IplImage InputImage { get; set; }

        /// <summary>
        /// Gets or sets the OutputImage.
        /// </summary>
        IplImage OutputImage { get; set; }

        /// <summary>
        /// Gets or sets the OverlayImage.
        /// </summary>
        IplImage OverlayImage { get; set; }

        /// <summary>
        /// Gets or sets the PinDisplayColor.
        /// </summary>
        CvScalar PinDisplayColor { get; set; }

        /// <summary>
        /// Gets or sets the RotationAngle.
        /// </summary>
        float RotationAngle { get; set; }

        /// <summary>
        /// Gets or sets the TranslationX.
        /// </summary>
        float TranslationX { get; set; }

        /// <summary>
        /// Gets or sets the TranslationY.
        /// </summary>
        float TranslationY { get; set; }

        #endregion
    }
}
