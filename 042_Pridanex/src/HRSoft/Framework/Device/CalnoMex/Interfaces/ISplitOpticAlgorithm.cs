namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using OpenCvSharp;

    /// <summary>
    /// Defines the <see cref="ISplitOpticAlgorithm" />.
    /// </summary>
    public interface ISplitOpticAlgorithm : IPridanexIPAlgorithmBase, ICalnoMexBase, IDisposable {
        #region Public Properties

        /// <summary>
        /// Gets or sets the BorderThickness.
        /// </summary>
        int BorderThickness { get; set; }

        /// <summary>
        /// Gets or sets the Columns.
        /// </summary>
        int Columns { get; set; }

        /// <summary>
        /// Gets or sets the InputImage.
        /// </summary>
        IplImage InputImage { get; set; }

        /// <summary>
        /// Gets or sets the OutputImage.
        /// </summary>
        IplImage OutputImage { get; set; }

        /// <summary>
        /// Gets or sets the Regions.
        /// </summary>
        List<Rect> Regions { get; set; }

        /// <summary>
        /// Gets or sets the Rows.
        /// </summary>
        int Rows { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The ClearParameters.
        /// </summary>
        void ClearParameters();

        /// <summary>
        /// The SetSplitOpticRectangles.
        /// </summary>
        /// <param name="rectangles">The rectangles<see cref="IEnumerable{Rect}"/>.</param>
        void SetSplitOpticRectangles(IEnumerable<Rect> rectangles);

        #endregion
    }
}
