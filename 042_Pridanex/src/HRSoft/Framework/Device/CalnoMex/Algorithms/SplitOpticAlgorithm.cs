/*
 * Builds a 2x2 mosaic from four rectangular regions of an input image. Each region is cropped,
 * scaled to one grid cell of the input frame size and pasted into its cell of the output, and then
 * a white crosshair is drawn along the cell borders. SetSplitOpticRectangles loads the regions and
 * fixes the grid at 2x2. Execute sorts the regions by image corner so that each tile lands in the
 * matching cell. With any region count other than four, Execute hands the input image through as
 * the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using OpenCvSharp;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    internal class SplitOpticAlgorithm : ISplitOpticAlgorithm
    {
        #region Fields

        /// <summary>
        /// Reused for each tile: _roi is the source rectangle in InputImage, and _targetRoi is the
        /// destination cell in OutputImage.
        /// </summary>
        private CvRect _roi;
        private CvRect _targetRoi;

        #endregion

        #region Constructors

        public SplitOpticAlgorithm()
        {
            Regions = new List<Rect>();
        }

        /// <summary>
        /// Copies the grid settings and builds a new list of the same Rect values, so later edits
        /// to either object's list don't affect the other.
        /// </summary>
        public SplitOpticAlgorithm(ISplitOpticAlgorithm splitOpticAlgorithm)
        {
            BorderThickness = splitOpticAlgorithm.BorderThickness;
            Columns = splitOpticAlgorithm.Columns;
            Rows = splitOpticAlgorithm.Rows;
            Regions = new List<Rect>();
            for (int i = 0; i < splitOpticAlgorithm.Regions.Count; i++)
            {
                Regions.Add(splitOpticAlgorithm.Regions[i]);
            }
        }

        #endregion

        #region Properties

        public AlgorithmStatusType AlgStatus { get; set; }
        public int BorderThickness { get; set; }
        public int Columns { get; set; }
        public IplImage InputImage { get; set; }
        public IplImage OutputImage { get; set; }
        public List<Rect> Regions { get; set; }
        public int Rows { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the index of the minimum value in the list. This method doesn't handle NaN values.
        /// </summary>
        /// <param name="self">The list to search.</param>
        /// <returns>Index of the minimum value.</returns>
        public static int IndexOfMin(List<double> self)
        {
            // Does a linear scan where only a strictly smaller value replaces the minimum, so ties
            // keep the first index: [3, 1, 1] returns 1.
            if (self == null)
            {
                throw new ArgumentNullException("self");
            }

            if (self.Count == 0)
            {
                throw new ArgumentException("List is empty.", "self");
            }

            double min = self[0];
            int minIndex = 0;

            for (int i = 1; i < self.Count; i++)
            {
                if (self[i] < min)
                {
                    min = self[i];
                    minIndex = i;
                }
            }

            return minIndex;
        }

        /// <summary>
        /// Empties the existing list in place rather than replacing it, and leaves BorderThickness
        /// unchanged.
        /// </summary>
        public void ClearParameters()
        {
            Rows = 0;
            Columns = 0;
            if (Regions != null)
            {
                while (Regions.Count > 0)
                {
                    Regions.RemoveAt(Regions.Count - 1);
                }
            }
        }

        public void Dispose()
        {
            ClearParameters();
        }

        /// <summary>
        /// Needs exactly four regions, plus InputImage and OutputImage set by the caller. Index i
        /// advances in row-major order, so the sorted order top-left, top-right, bottom-left,
        /// bottom-right fills cells (0,0), (0,1), (1,0), (1,1).
        /// </summary>
        public void Execute()
        {
            if (Regions.Count == 4)
            {
                SortRegions();

                OutputImage.Zero();
                int i = 0;

                for (int j = 0; j < Rows; j++)
                {
                    for (int k = 0; k < Columns; k++)
                    {
                        // Region coordinates are doubles and are rounded to whole pixels here.
                        _roi.X = Convert.ToInt32(Regions[i].X);
                        _roi.Y = Convert.ToInt32(Regions[i].Y);
                        _roi.Width = Convert.ToInt32(Regions[i].Width);
                        _roi.Height = Convert.ToInt32(Regions[i].Height);

                        IplImage roiImage = new IplImage(new CvSize(_roi.Width, _roi.Height), InputImage.Depth, InputImage.NChannels);

                        // The ROI limits the copy to the region; resetting it lets later tiles and
                        // callers see the full image again.
                        InputImage.SetROI(_roi);
                        Cv.Copy(InputImage, roiImage);
                        InputImage.ResetROI();

                        // Integer division drops the remainder. For a 641x480 input each cell is
                        // 320x240, so the last pixel column of the output stays zero.
                        int newWidth = InputImage.Width / Columns;
                        int newHeight = InputImage.Height / Rows;
                        IplImage resizedImage = new IplImage(new CvSize(newWidth, newHeight), InputImage.Depth, InputImage.NChannels);

                        try
                        {
                            // Stretches the crop to the cell size, so a region whose aspect ratio
                            // differs from the cell's is distorted.
                            roiImage.Resize(resizedImage);

                            _targetRoi.X = k * newWidth;
                            _targetRoi.Y = j * newHeight;
                            _targetRoi.Width = newWidth;
                            _targetRoi.Height = newHeight;
                            OutputImage.SetROI(_targetRoi);
                            Cv.Copy(resizedImage, OutputImage);
                            OutputImage.ResetROI();
                            // If a copy throws, the exception propagates after the finally block
                            // disposes both temporary images.
                            i++;
                        }
                        finally
                        {
                            resizedImage?.Dispose();
                            roiImage?.Dispose();
                        }
                    }
                }
                //Now draw a crosshair over the final image
                IplImage outImage = OutputImage;
                DrawCrosshair(ref outImage);
            }
            else
            {
                // Assigns the same image object rather than a copy, so OutputImage and InputImage
                // refer to one image afterwards.
                OutputImage = InputImage;
            }
        }

        /// <summary>
        /// Null input throws and an empty sequence clears everything. Any other count is stored,
        /// but Execute only tiles when there are exactly four regions.
        /// </summary>
        public void SetSplitOpticRectangles(IEnumerable<Rect> rectangles)
        {
            if (rectangles == null)
            {
                throw new ArgumentNullException("rectangles", "No rectangles for split optic available!");
            }

            List<Rect> storedRectangles = rectangles.ToList();
            if (storedRectangles.Count == 0)
            {
                ClearParameters();
                return;
            }

            ClearParameters();
            Rows = 2;
            Columns = 2;
            BorderThickness = 5;

            foreach (Rect r in storedRectangles)
            {
                // Each rectangle is rebuilt from its top-left and bottom-right corners.
                Regions.Add(new Rect(new Point(r.Left, r.Top), new Point(r.Right, r.Bottom)));
            }
        }

        private void DrawCrosshair(ref IplImage m_pImage)
        {
            if (m_pImage != null)
            {
                m_pImage.DrawLine(new CvPoint(0, m_pImage.Height / 2), new CvPoint(m_pImage.Width - 1, m_pImage.Height / 2), new CvColor(255, 255, 255), 3);
                m_pImage.DrawLine(new CvPoint(m_pImage.Width / 2, 0), new CvPoint(m_pImage.Width / 2, m_pImage.Height - 1), new CvColor(255, 255, 255), 3);
            }
        }

        /// <summary>
        /// For each image corner, picks the region whose top-left point is nearest that corner. If
        /// InputImage is null, the order is left unchanged.
        /// </summary>
        private void SortRegions()
        {
            if (InputImage != null)
            {
                List<Rect> sortedList = new List<Rect>();
                List<double> distanceToCornerTopLeft = new List<double>();
                List<double> distanceToCornerTopRight = new List<double>();
                List<double> distanceToCornerBottomLeft = new List<double>();
                List<double> distanceToCornerBottomRight = new List<double>();
                // The corners lie at the full width and height, one past the last pixel.
                CvPoint cornerTopLeft = new CvPoint2D32f(0, 0);
                CvPoint cornerTopRight = new CvPoint2D32f(InputImage.Width, 0);
                CvPoint cornerBottomLeft = new CvPoint2D32f(0, InputImage.Height);
                CvPoint cornerBottomRight = new CvPoint2D32f(InputImage.Width, InputImage.Height);

                //Calculate distance from regions to corners
                for (int i = 0; i < Regions.Count; i++)
                {
                    // Measures from the region's top-left point, truncated to integers. For a
                    // 640x480 image, a region at (330, 10) is about 310.2 from the top-right
                    // corner (640, 0) and about 330.2 from the top-left corner.
                    distanceToCornerTopLeft.Add(cornerTopLeft.DistanceTo(new CvPoint((int)Regions[i].X, (int)Regions[i].Y)));
                    distanceToCornerTopRight.Add(cornerTopRight.DistanceTo(new CvPoint((int)Regions[i].X, (int)Regions[i].Y)));
                    distanceToCornerBottomLeft.Add(cornerBottomLeft.DistanceTo(new CvPoint((int)Regions[i].X, (int)Regions[i].Y)));
                    distanceToCornerBottomRight.Add(cornerBottomRight.DistanceTo(new CvPoint((int)Regions[i].X, (int)Regions[i].Y)));
                }

                // Selection is made per corner. A region that is nearest to two corners is added
                // twice, and some other region is then dropped.
                Rect r1 = Regions[IndexOfMin(distanceToCornerTopLeft)];
                sortedList.Add(new Rect(r1.X, r1.Y, r1.Width, r1.Height));
                Rect r2 = Regions[IndexOfMin(distanceToCornerTopRight)];
                sortedList.Add(new Rect(r2.X, r2.Y, r2.Width, r2.Height));
                Rect r3 = Regions[IndexOfMin(distanceToCornerBottomLeft)];
                sortedList.Add(new Rect(r3.X, r3.Y, r3.Width, r3.Height));
                Rect r4 = Regions[IndexOfMin(distanceToCornerBottomRight)];
                sortedList.Add(new Rect(r4.X, r4.Y, r4.Width, r4.Height));

                // ClearParameters zeroes Rows and Columns, so they are set back to 2 here because
                // Execute's loops depend on them.
                ClearParameters();
                Rows = 2;
                Columns = 2;
                for (int i = 0; i < Rows * Columns; i++)
                {
                    Regions.Add(new Rect(sortedList[i].X, sortedList[i].Y, sortedList[i].Width, sortedList[i].Height));
                }
            }
        }

        #endregion
    }
}
