namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces {
    using System;
    using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
    using OpenCvSharp;

    /// <summary>
    /// Defines the <see cref="IPinDetectionAlgorithm" />.
    /// </summary>
    public interface IPinDetectionAlgorithm : IPridanexIPAlgorithmBase, ICalnoMexBase, IDisposable {
        #region Public Properties

        /// <summary>
        /// Gets or sets the ComponentFilter.
        /// </summary>
        ComponentSegmentationType ComponentFilter { get; set; }

        /// <summary>
        /// Gets or sets the ComponentROI.
        /// </summary>
        CvRect ComponentROI { get; set; }

        /// <summary>
        /// Gets or sets the ContrastSegThreshold.
        /// </summary>
        int ContrastSegThreshold { get; set; }

        /// <summary>
        /// Gets or sets the DistanceBtwPins.
        /// </summary>
        int DistanceBtwPins { get; set; }

        /// <summary>
        /// Gets or sets the InputImage.
        /// </summary>
        IplImage InputImage { get; set; }

        /// <summary>
        /// Gets or sets the MaxPinRadius.
        /// </summary>
        int MaxPinRadius { get; set; }

        /// <summary>
        /// Gets or sets the MinPinRadius.
        /// </summary>
        int MinPinRadius { get; set; }

        /// <summary>
        /// Gets or sets the OutputImage.
        /// </summary>
        IplImage OutputImage { get; set; }

        /// <summary>
        /// Gets or sets the PinAnalysisAlg.
        /// </summary>
        IPinAnalysisAlgorithm PinAnalysisAlg { get; set; }

        /// <summary>
        /// Gets or sets the VotingCandidatesThreshold.
        /// </summary>
        int VotingCandidatesThreshold { get; set; }

        #endregion
    }
}
