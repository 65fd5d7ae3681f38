/*
 * Measures the pixel offset between the same round target as seen in a green image and in a red
 * image. Execute converts both input Bitmaps to IplImages and runs FindCircleComponent on each
 * one. That step copies a fixed region of interest that depends on the optic, smooths it with a
 * pyramid down-and-up pass, and binarizes it with Otsu; it then searches for a large contour whose
 * fitted ellipse gives the target center. The offset is the red center minus the green center, and
 * the annotated and binary images are returned as Bitmaps. Execute disposes and clears the input
 * Bitmaps at its end, so each run needs new inputs, while the result images live until
 * DisposeAllImages.
 */
using System;
using System.Drawing;
#pragma warning disable 618

using OpenCvSharp;

using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;

using log4net;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    /// <summary>
    /// Class for pixel Shift calculation between images of two components
    /// </summary>
    public class PixelShiftAlgorithm : IPixelShiftAlgorithm
    {
        #region Member Data
        /// <summary>
        /// Native copies of the Bitmaps; the input copies are disposed at the end of Execute, and
        /// the threshold and output copies stay until DisposeAllImages.
        /// </summary>
        private IplImage _inputGreenImage;

        private IplImage _inputRedImage;

        private IplImage _outputGreenImage;

        private IplImage _outputRedImage;

        private IplImage _thresholdGreenImage;

        private IplImage _thresholdRedImage;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PixelShiftAlgorithm" /> class.
        /// </summary>
        public PixelShiftAlgorithm()
        {
            GreenThreshold = 0;
            PixelOffsetX = 0;
            PixelOffsetY = 0;
            RedThreshold = 0;
            // The wide-angle optic selects the smaller ROI and the 180-pixel width limit.
            SelectedOptic = Optic.WideAngleOptic;
        }

        /// <summary>
        /// Constructor for cloning
        /// </summary>
        /// <param name="pixelShiftAlgorithm"></param>
        public PixelShiftAlgorithm(IPixelShiftAlgorithm pixelShiftAlgorithm)
        {
            // Copies the scalar settings and makes an independent copy of every Bitmap, so the
            // clone can dispose its images without affecting the source; null images stay null.
            GreenThreshold = pixelShiftAlgorithm.GreenThreshold;
            InputRedImage = pixelShiftAlgorithm.InputRedImage == null ? null : CloneBitmap(pixelShiftAlgorithm.InputRedImage);
            InputGreenImage = pixelShiftAlgorithm.InputGreenImage == null ? null : CloneBitmap(pixelShiftAlgorithm.InputGreenImage);
            AlgStatus = pixelShiftAlgorithm.AlgStatus;
            OutputGreenImage = pixelShiftAlgorithm.OutputGreenImage == null ? null : CloneBitmap(pixelShiftAlgorithm.OutputGreenImage);
            OutputRedImage = pixelShiftAlgorithm.OutputRedImage == null ? null : CloneBitmap(pixelShiftAlgorithm.OutputRedImage);
            PixelOffsetX = pixelShiftAlgorithm.PixelOffsetX;
            PixelOffsetY = pixelShiftAlgorithm.PixelOffsetY;
            RedThreshold = pixelShiftAlgorithm.RedThreshold;
            SelectedOptic = pixelShiftAlgorithm.SelectedOptic;
            ThresholdGreenImage = pixelShiftAlgorithm.ThresholdGreenImage == null ? null : CloneBitmap(pixelShiftAlgorithm.ThresholdGreenImage);
            ThresholdRedImage = pixelShiftAlgorithm.ThresholdRedImage == null ? null : CloneBitmap(pixelShiftAlgorithm.ThresholdRedImage);
        }
        #endregion Constructors

        #region IIPBase Members
        /// <summary>
        /// Get or set the status of the instantiated algorithm
        /// </summary>
        public AlgorithmStatusType AlgStatus { get; set; }
        #endregion


        public int GreenThreshold
        {
            get;
            set;
        }

        public Bitmap InputGreenImage { get; set; }

        public Bitmap InputRedImage { get; set; }

        public Bitmap OutputGreenImage { get; set; }

        public Bitmap OutputRedImage { get; set; }

        /// <summary>
        /// Red center minus green center in pixels; Execute writes it.
        /// </summary>
        public double PixelOffsetX { get; set; }

        public double PixelOffsetY { get; set; }

        public int RedThreshold
        {
            get;
            set;
        }

        public Optic SelectedOptic { get; set; }

        public Bitmap ThresholdGreenImage { get; set; }

        public Bitmap ThresholdRedImage { get; set; }

        #region Public Methods
        public void Dispose()
        {
            // Releases both the Bitmap and the native form of every image.
            DisposeAllImages();
        }

        public void DisposeAllImages()
        {
            #region Dispose all images
            // Each reference is set to null after disposal, so repeated calls do nothing more.
            if (InputRedImage != null)
            {
                InputRedImage.Dispose();
            }

            if (_inputRedImage != null)
            {
                _inputRedImage.Dispose();
            }
            _inputRedImage = null;
            InputRedImage = null;

            if (InputGreenImage != null)
            {
                InputGreenImage.Dispose();
            }
            if (_inputGreenImage != null)
            {
                _inputGreenImage.Dispose();
            }

            InputGreenImage = null;
            _inputGreenImage = null;

            if (ThresholdRedImage != null)
            {
                ThresholdRedImage.Dispose();
            }
            if (_thresholdRedImage != null)
            {
                _thresholdRedImage.Dispose();
            }

            ThresholdRedImage = null;
            _thresholdRedImage = null;

            if (ThresholdGreenImage != null)
            {
                ThresholdGreenImage.Dispose();
            }
            if (_thresholdGreenImage != null)
            {
                _thresholdGreenImage.Dispose();
            }

            ThresholdGreenImage = null;
            _thresholdGreenImage = null;

            if (OutputRedImage != null)
            {
                OutputRedImage.Dispose();
            }
            if (_outputRedImage != null)
            {
                _outputRedImage.Dispose();
            }

            OutputRedImage = null;
            _outputRedImage = null;

            if (OutputGreenImage != null)
            {
                OutputGreenImage.Dispose();
            }
            if (_outputGreenImage != null)
            {
                _outputGreenImage.Dispose();
            }

            OutputGreenImage = null;
            _outputGreenImage = null;
            #endregion
        }

        public void Execute()
        {
            CvPoint2D32f centerRed = new CvPoint2D32f();
            CvPoint2D32f centerGreen = new CvPoint2D32f();

            float radiusRed = 0;
            float radiusGreen = 0;
            var rectContourRed = new CvRect(0, 0, 0, 0);
            var rectContourGreen = new CvRect(0, 0, 0, 0);

            CvBox2D ellipseRed;
            CvBox2D ellipseGreen;
            // If either image is missing, nothing is computed and the previous offsets and outputs
            // remain.
            if (InputGreenImage == null || InputRedImage == null)
            {
                return;
            }
            // Convert Bitmap images to IplImage
            _inputGreenImage = BitmapConverter.ToIplImage(InputGreenImage);
            _inputRedImage = BitmapConverter.ToIplImage(InputRedImage);

            // Threshold images are single-channel binary masks, while output images copy the input
            // layout so an ellipse can be drawn on them.
            _thresholdGreenImage = new IplImage(_inputGreenImage.Size, _inputGreenImage.Depth, 1);
            _outputGreenImage = new IplImage(_inputGreenImage.Size, _inputGreenImage.Depth, _inputGreenImage.NChannels);

            _thresholdRedImage = new IplImage(_inputRedImage.Size, _inputRedImage.Depth, 1);
            _outputRedImage = new IplImage(_inputRedImage.Size, _inputRedImage.Depth, _inputRedImage.NChannels);


            // The two calls share only SelectedOptic; the green image is processed first.
            FindCircleComponent(SelectedOptic, _inputGreenImage, GreenThreshold, ref _thresholdGreenImage, ref _outputGreenImage,
                out centerGreen, out radiusGreen, out rectContourGreen, out ellipseGreen);

            FindCircleComponent(SelectedOptic, _inputRedImage, RedThreshold, ref _thresholdRedImage, ref _outputRedImage,
                out centerRed, out radiusRed, out rectContourRed, out ellipseRed);

            // Example: a red center of (1320.5, 965) and a green center of (1310, 960) give
            // offsets of 10.5 and 5. If no contour passes the width test the ellipse stays at (0,
            // 0), so a missing red target yields the negated green center.
            PixelOffsetX = ellipseRed.Center.X - ellipseGreen.Center.X;
            PixelOffsetY = ellipseRed.Center.Y - ellipseGreen.Center.Y;

            // Bitmap copies for callers; the native images remain in the fields.
            OutputGreenImage = _outputGreenImage.ToBitmap();
            OutputRedImage = _outputRedImage.ToBitmap();

            ThresholdGreenImage = _thresholdGreenImage.ToBitmap();
            ThresholdRedImage = _thresholdRedImage.ToBitmap();

            // The inputs are released and cleared, so another Execute returns early until new
            // images are assigned.
            _inputRedImage?.Dispose();
            InputRedImage?.Dispose();
            InputRedImage = null;

            _inputGreenImage?.Dispose();
            InputGreenImage?.Dispose();
            InputGreenImage = null;
        }
        #endregion


        #region Private methods

        private static Bitmap CloneBitmap(Bitmap bitmap)
        {
            // A full-size clone with the same pixel format gives an independent Bitmap.
            return bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), bitmap.PixelFormat);
        }

        private bool DrawContourImage(IplImage imgThreshold, out CvPoint2D32f center, out float iRadius, out CvRect rect, out CvBox2D ellipse)
        {
            bool bContoursFound = false;
            // The bounding box of a contour must be wider than this: 180 pixels for the wide-angle
            // optic and 570 otherwise; the initial 100 is always replaced.
            int irectDetectorHeightMin = 100;

            if (SelectedOptic == Optic.WideAngleOptic)
            {
                irectDetectorHeightMin = 180;
            }
            else
            {
                irectDetectorHeightMin = 570;
            }

            var memStorage = new CvMemStorage();

            // Defaults when nothing qualifies: center (0, 0), radius 1, an empty rect and a zero
            // ellipse. Center and radius keep these values in every case.
            center.X = 0;
            center.Y = 0;
            iRadius = 1;
            rect.X = 0;
            rect.Y = 0;
            rect.Width = 0;
            rect.Height = 0;
            ellipse = new CvBox2D(new CvPoint2D32f(0.0f, 0.0f), new CvSize2D32f(0.0f, 0.0f), 0.0f);

            CvSeq<CvPoint> contours;
            // Contours are retrieved as a tree, and following HNext visits only the top-level
            // contours, so holes and inner shapes are not examined. FindContours alters its input
            // image, which is why the caller passes a clone.
            if (Cv.FindContours(imgThreshold, memStorage, out contours, CvContour.SizeOf,
                                ContourRetrieval.Tree, ContourChain.ApproxSimple, new CvPoint(0, 0)) > 0
                && contours != null)
            {
                for (CvSeq<CvPoint> item = contours; item != null; item = item.HNext)
                {
                    // Overwritten on each step, so rect ends up as the bounding box of the last
                    // contour examined.
                    rect = Cv.BoundingRect(item);

                    if (rect.Width > irectDetectorHeightMin)
                    {
                        bContoursFound = true;
                        // Fallback estimate from the bounding box, kept if fitting throws. For
                        // example, x 1000, y 700, width 400 and height 380 give a center of (1200,
                        // 890) and a size of 200 x 190.
                        ellipse.Center.X = (rect.X + (rect.Width / 2));
                        ellipse.Center.Y = (rect.Y + (rect.Height / 2));
                        ellipse.Angle = 0;
                        ellipse.Size.Width = rect.Size.Width / 2;
                        ellipse.Size.Height = rect.Size.Height / 2;
                        try
                        {
                            // The fitted ellipse replaces the estimate. If its width is not above
                            // the limit, the loop moves on to the next contour but keeps this
                            // result and the found flag.
                            ellipse = Cv.FitEllipse2(item);
                            if (ellipse.Size.Width > irectDetectorHeightMin)
                            {
                                bContoursFound = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            // When fitting fails, for instance because the contour has too few
                            // points, the search moves on and keeps the bounding-box estimate.
                            continue;
                        }
                    }
                }
            }
            if (memStorage != null)
            {
                // Frees every contour sequence; only copied values leave this method.
                Cv.ReleaseMemStorage(memStorage);
            }

            return bContoursFound;
        }

        private void FindCircleComponent(Optic visionBoxOptic, IplImage inputImage, int threshold, ref IplImage thresholdImage, ref IplImage outputImage,
            out CvPoint2D32f center, out float radius, out CvRect rect, out CvBox2D ellipse)
        {
            CvRect rectROI;
            // A fixed ROI per optic in pixel coordinates; the wide-angle region spans x 998..1642
            // and y 677..1252.
            if (visionBoxOptic == Optic.WideAngleOptic)
            {
                #region Values for ALVB01
                rectROI = new CvRect(998, 677, 645, 576);
                #endregion Values for ALVB01
            }
            else
            {
                #region Values for DVML
                rectROI = new CvRect(476, 258, 1682, 1483);
                #endregion Values for DVML
            }

            #region Variable declarations and initializations
            IplImage imgGrayLevel = null;
            IplImage imgThresholdClone = null;
            IplImage imgCanny = null;

            // Half-size buffer for the pyramid pass; its size comes from integer division.
            var down = new IplImage(new CvSize(inputImage.Width / 2, inputImage.Height / 2), inputImage.Depth, 1);
            #endregion Variable declarations and initializations

            #region Create and Process ImageCanny
            try
            {
                #region Create Grayscale and Canny images

                imgGrayLevel = new IplImage(inputImage.Size, inputImage.Depth, 1);
                // Expects three-channel BGR input.
                inputImage.CvtColor(imgGrayLevel, ColorConversion.BgrToGray);

                imgCanny = new IplImage(inputImage.Size, inputImage.Depth, 1);
                // Zeroed so only the ROI carries image content and everything outside it is black.
                imgCanny.SetZero();
                imgGrayLevel.SetROI(rectROI);
                imgCanny.SetROI(rectROI);
                imgGrayLevel.Copy(imgCanny);
                imgGrayLevel.ResetROI();
                imgCanny.ResetROI();

                #endregion Create Grayscale and Canny images

                #region Filter for formated contour of detector structure
                // Going down to half resolution and back up blurs the ROI and removes fine texture
                // before thresholding.
                imgCanny.PyrDown(down);
                down.PyrUp(imgCanny);

                imgCanny.SetROI(rectROI);
                // The caller's mask is zeroed so pixels outside the ROI stay 0.
                thresholdImage.SetZero();
                thresholdImage.SetROI(rectROI);
                // Otsu takes its level from the ROI histogram; the 0 passed here is ignored.
                imgCanny.Threshold(thresholdImage, 0, 255, ThresholdType.Otsu);
                thresholdImage.ResetROI();
                imgCanny.ResetROI();
                #endregion Filter for formated contour of detector structure

                #region Clone threshold image
                // The contour search modifies its input, so it works on a clone and thresholdImage
                // keeps the full mask for the caller.
                imgThresholdClone = thresholdImage.Clone();
                #endregion Clone threshold image

                #region Create image to display results
                // The output starts as a copy of the input, and Execute creates it with the
                // input's size and channels.
                inputImage.Copy(outputImage);
                #endregion Create image to display results

                #region Get Contour position and plot circle, Get centre position
                if (DrawContourImage(imgThresholdClone, out center, out radius, out rect, out ellipse))
                {
                    // CvBox2D holds full axis lengths while Ellipse expects half axes, hence the
                    // halving; the ellipse is drawn as a full white outline 1 pixel wide.
                    Cv.Ellipse(outputImage, ellipse.Center, new CvSize2D32f(ellipse.Size.Width / 2f, ellipse.Size.Height / 2f), ellipse.Angle, 0, 360, new CvScalar(255, 255, 255), 1);
                }
                #endregion Get Contour
            }
            finally
            {

                // Clean up
                if (imgGrayLevel != null)
                {
                    // Only the temporaries are freed here; thresholdImage and outputImage belong
                    // to the caller.
                    imgGrayLevel.Dispose();
                }

                if (imgCanny != null)
                {
                    imgCanny.Dispose();
                }

                if (imgThresholdClone != null)
                {
                    imgThresholdClone.Dispose();
                }

                if(down!=null)
                {
                    down.Dispose();
                }
            }
            #endregion
        }

        #endregion Private methods
    }
}
