namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces {
    using System;
    using OpenCvSharp;

    /// <summary>
    /// Defines the Interface <see cref="IPinAnalysisAlgorithm" />.
    /// </summary>
    public interface IPinAnalysisAlgorithm : IPridanexIPAlgorithmBase, ICalnoMexBase, IDisposable {
        #region Public Properties

        /// <summary>
        /// Gets or sets the ComponentBoundingBox.
        /// </summary>
        CvBox2D ComponentBoundingBox { get; set; }

        /// <summary>
        /// Gets or sets the ComponentROI.
        /// </summary>
        CvRect ComponentROI { get; set; }

        /// <summary>
        /// Gets or sets the ComponentSearchROIImage.
        /// </summary>
        IplImage ComponentSearchROIImage { get; set; }

        /// <summary>
        /// Gets or sets the ContourFound.
        /// </summary>
        int ContourFound { get; set; }

        /// <summary>
        /// Gets or sets the DetectedContours.
        /// </summary>
        CvSeq<CvPoint> DetectedContours { get; set; }

        /// <summary>
        /// Gets or sets the DetectedContoursMemory.
        /// </summary>
        CvMemStorage DetectedContoursMemory { get; set; }

        /// <summary>
        /// Gets or sets the InputImage.
        /// </summary>
        IplImage InputImage { get; set; }

        #endregion
    }
}
