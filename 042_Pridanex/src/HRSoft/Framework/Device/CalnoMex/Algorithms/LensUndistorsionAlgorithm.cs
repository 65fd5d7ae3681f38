/*
 * Calibrates lens distortion from one image of a grid of round fiducials using OpenCV through
 * OpenCvSharp, and separately undistorts images with caller-supplied parameters. Execute runs a
 * fixed pipeline: build object coordinates, lay one search window over each expected fiducial,
 * threshold those windows, fit an ellipse per window, then calibrate. The private fields carry
 * data between steps, so each step depends on fields set by the one before it. The single measured
 * view is copied into three identical views for CalibrateCamera2, and the resulting intrinsic and
 * distortion matrices are written to camera.xml. UndistortImage temporarily swaps in its own
 * matrices, reuses the fiducial positions from the last Execute to mark the result, and then
 * restores the calibrated matrices.
 */
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    public class LensUndistorsionAlgorithm : ILensUndistorsionAlgorithm
    {
        /// <summary>
        /// Search windows in row-major order (row outer, column inner); the index row *
        /// NumberOfFiducialsInRow + col used elsewhere relies on this order.
        /// </summary>
        private readonly List<CvRect> _fiducialROIs = new List<CvRect>();
        /// <summary>
        /// Number of views passed to calibration; each view is a copy of the single detected view.
        /// </summary>
        private readonly int _imagesCount = 3;
        /// <summary>
        /// Spacing between neighbouring fiducials in object units, used for planar object
        /// coordinates whose Z is always 0.
        /// </summary>
        private readonly double _objectPatternHeight = 50;
        private readonly double _objectPatternWidth = 50;
        /// <summary>
        /// Window size; each window starts half a window above and left of its grid point, so it is
        /// centred on the expected fiducial.
        /// </summary>
        private readonly int _roiHeight = 100;
        private readonly int _roiWidth = 100;

        private CvMat _distorsionCamMat;
        private int _fiducialStepHeight;
        private int _fiducialStepWidth;
        /// <summary>
        /// Fiducial centres in full-image pixels, stored as _imagesCount blocks with one point per
        /// ROI; only the first block is measured.
        /// </summary>
        private CvPoint2D32f[] _imagePoints;
        private CvMat _intrinsicCamMat;
        /// <summary>
        /// Indexed [view, row, column]; flattened in that order it lines up point for point with
        /// _imagePoints.
        /// </summary>
        private CvPoint3D32f[,,] _objectPoints;
        private CvSize _roiSize;
        private CvMat _rotationMat;
        private IplImage _segmentedImage;
        private CvMat _translationMat;

        /// <summary>
        /// Native copy of InputImage for the current Execute, disposed when Execute ends.
        /// </summary>
        public IplImage _inputImage { get; set; }
        /// <summary>
        /// Copy of the input annotated with green ROI frames and red ellipses and centre dots.
        /// </summary>
        public IplImage _outputImage { get; set; }
        public AlgorithmStatusType AlgStatus { get; set; }
        public Bitmap InputImage { get; set; }
        /// <summary>
        /// NumberOfFiducialsInRow is the number of columns and NumberOfFiducialsInCol the number of
        /// rows.
        /// </summary>
        public int NumberOfFiducialsInCol { get; set; }
        public int NumberOfFiducialsInRow { get; set; }
        public Bitmap OutputImage { get; set; }
        /// <summary>
        /// Only the absolute X and Y distances between these points set the grid step, so the grid
        /// always extends right and down from PatternStartPoint.
        /// </summary>
        public Point PatternEndPoint { get; set; }
        public Point PatternStartPoint { get; set; }

        public void Dispose()
        {
        }

        public void Execute()
        {
            // Disposes the previous run's OutputImage bitmap, so callers must stop using an
            // earlier OutputImage once Execute is called again.
            DisposeAllObjects();
            if (InputImage != null)
            {
                _inputImage = BitmapConverter.ToIplImage(InputImage);
                _outputImage = _inputImage.Clone();

                // Needs the grid counts only, so it can run before the ROIs exist.
                InitObjectCoordinates();

                // Set before GenerateROIGrid, which builds every window from _roiSize.
                _roiSize = new CvSize(_roiWidth, _roiHeight);
                GenerateROIGrid();

                DrawROIGrid();

                SegmentImageinROIRegions();
                GetFiducialPositions();

                DuplicateImageCoordinates(_imagesCount);

                FindDistorsionParameters();
                OutputImage =_outputImage.ToBitmap();
                // The caller's bitmap is disposed here even though InputImage still refers to it.
                InputImage.Dispose();
                _inputImage.Dispose();
            }
        }

        public void ReadParametersFromCamera()
        {
            throw new NotSupportedException();
        }

        public void StoreParametersOnCamera()
        {
            SaveDistorsionParametersToFile();
        }

        /// <summary>
        /// Returns a new bitmap, or null for null input. It reads _imagePoints and the grid counts,
        /// so Execute must first have run with the same grid size.
        /// </summary>
        public Bitmap UndistortImage(Bitmap distortedImage, double focalLengthXinPix, double focalLengthYinPix,
            double centerOffsetXinPix, double centerOffsetYinPix, double distortionParamK1, double distortionParamK2, double distortionParamK3, double distortionParamK4)
        {
            if (distortedImage != null)
            {
                IplImage comparedImage = BitmapConverter.ToIplImage(distortedImage);
                IplImage undistortedImage = BitmapConverter.ToIplImage(distortedImage);
                // The calibration of the last Execute is put back below for StoreParametersOnCamera.
                CvMat calibratedIntrinsicCamMat = _intrinsicCamMat, calibratedDistorsionCamMat = _distorsionCamMat;
                _intrinsicCamMat = new CvMat(3, 3, MatrixType.F64C1);
                _distorsionCamMat = new CvMat(1, 4, MatrixType.F64C1);

                PrepareCameraMatrices(focalLengthXinPix, focalLengthYinPix, centerOffsetXinPix, centerOffsetYinPix, distortionParamK1, distortionParamK2, distortionParamK3, distortionParamK4);

                // Undistort2 cannot work in place, which is why the bitmap was converted twice to
                // get separate source and destination images.
                Cv.Undistort2(comparedImage, undistortedImage, _intrinsicCamMat, _distorsionCamMat);

                for (int row = 0; row < NumberOfFiducialsInCol; row++)
                {
                    for (int col = 0; col < NumberOfFiducialsInRow; col++)
                    {
                        // The marks are drawn after undistortion at positions measured in the
                        // distorted input. On the returned image, the blue dots therefore show
                        // where each fiducial sat before correction.
                        Cv.DrawCircle(comparedImage,
                                     (CvPoint)new CvPoint2D32f(_imagePoints[row * NumberOfFiducialsInRow + col].X, _imagePoints[row * NumberOfFiducialsInRow + col].Y), 2,
                                     new CvScalar(0, 0, 255), 2);

                        Cv.DrawCircle(undistortedImage,
                                      (CvPoint)new CvPoint2D32f(_imagePoints[row * NumberOfFiducialsInRow + col].X, _imagePoints[row * NumberOfFiducialsInRow + col].Y), 2,
                                      new CvScalar(255, 0, 0), 2);
                    }
                }

                _intrinsicCamMat.Dispose();
                _distorsionCamMat.Dispose();
                // Restores the matrices from Execute so that StoreParametersOnCamera still saves
                // the calibration, not these call-specific values.
                _intrinsicCamMat = calibratedIntrinsicCamMat;
                _distorsionCamMat = calibratedDistorsionCamMat;
                Bitmap result = undistortedImage.ToBitmap();
                comparedImage.Dispose();
                undistortedImage.Dispose();
                return result;
            }
            return null;
        }

        /// <summary>
        /// Point arrays are only dropped, while matrices and images are disposed. Emptying
        /// _fiducialROIs matters because GenerateROIGrid only appends.
        /// </summary>
        private void DisposeAllObjects()
        {
            if (_intrinsicCamMat != null)
            {
                _intrinsicCamMat.Dispose();
            }
            if (_distorsionCamMat != null)
            {
                _distorsionCamMat.Dispose();
            }

            if (OutputImage != null)
            {
                OutputImage.Dispose();
            }

            if (_segmentedImage != null)
            {
                _segmentedImage.Dispose();
            }

            for (int i = _fiducialROIs.Count - 1; i >= 0; i--)
            {
                _fiducialROIs.RemoveAt(i);
            }

            if (_imagePoints != null)
            {
                _imagePoints = null;
            }
            if (_objectPoints != null)
            {
                _objectPoints = null;
            }
        }

        /// <summary>
        /// Searches the thresholded window for top-level contours, walking siblings through HNext.
        /// It takes the first contour whose bounding box and fitted ellipse are both wider than 15
        /// pixels, with coordinates relative to the ROI. center and iRadius only receive fixed
        /// defaults, and rect ends as the last box checked.
        /// </summary>
        private bool DrawContourImage(IplImage segmentedImage, out CvPoint2D32f center, out float iRadius, out CvRect rect, out CvBox2D ellipse)
        {
            bool detetected = false;
            bool ellipseFitted = false;
            int threshold = 15;
            CvMemStorage storage = new CvMemStorage();
            center.X = 0;
            center.Y = 0;
            iRadius = 1;
            rect.X = 0;
            rect.Y = 0;
            rect.Width = 0;
            rect.Height = 0;
            ellipse = new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0);
            CvSeq<CvPoint> contour;
            // Finds contours in the thresholded window.
            if (Cv.FindContours(segmentedImage, storage, out contour, CvContour.SizeOf, ContourRetrieval.Tree, ContourChain.ApproxSimple, new CvPoint(0, 0)) > 0)
            {
                if (contour != null)
                {
                    for (CvSeq<CvPoint> c = contour; c != null; c = c.HNext)
                    {
                        rect = Cv.BoundingRect(c);

                        if (rect.Width > threshold)
                        {
                            detetected = true;
                            ellipse.Center.X = rect.X;
                            ellipse.Center.Y = rect.Y;
                            ellipse.Angle = 0;
                            ellipse.Size = rect.Size;
                            // FitEllipse2 throws for contours with fewer than five points; the
                            // exception is swallowed and the search moves on to the next sibling.
                            try
                            {
                                ellipse = Cv.FitEllipse2(c);
                                if (ellipse.Size.Width > threshold)
                                {
                                    detetected = true;
                                    ellipseFitted = true;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            // With no accepted fit, the ellipse is built from the image's Size and centred at half
            // its Width and Height, and detection is still reported. Because of this, every grid
            // slot receives a point.
            if (!ellipseFitted)
            {
                ellipse.Size = segmentedImage.Size;
                ellipse.Center.X = segmentedImage.Width / 2;
                ellipse.Center.Y = segmentedImage.Height / 2;
                ellipse.Angle = 0;
                detetected = true;
            }
            if (storage != null)
            {
                Cv.ReleaseMemStorage(storage);
            }
            return detetected;
        }

        private void DrawROIGrid()
        {
            for (int i = 0; i < _fiducialROIs.Count; i++)
            {
                Cv.DrawRect(_outputImage, _fiducialROIs[i], new CvScalar(0, 255));
            }
        }

        /// <summary>
        /// Copies block 0 into blocks 1 to imagesCount - 1. For example, with 20 ROIs, index 43
        /// (block 2, i = 3) receives point 3.
        /// </summary>
        private void DuplicateImageCoordinates(int imagesCount)
        {
            for (int num = 1; num < imagesCount; num++)
            {
                for (int i = 0; i < _fiducialROIs.Count; i++)
                {
                    _imagePoints[num * _fiducialROIs.Count + i].X = _imagePoints[i].X;
                    _imagePoints[num * _fiducialROIs.Count + i].Y = _imagePoints[i].Y;
                }
            }
        }

        private void FindDistorsionParameters()
        {
            // Wraps the point arrays as matrices: one two-channel float row per point, and three
            // float columns per object point.
            CvMat imagePoints = new CvMat(_imagesCount * _fiducialROIs.Count, 1, MatrixType.F32C2, _imagePoints);

            // Built from the per-view point count _fiducialROIs.Count for each of the _imagesCount
            // views.
            CvMat pointCounts = new CvMat(_imagesCount, 1, MatrixType.S32C1, _fiducialROIs.Count);

            CvMat objectPoints = new CvMat(_imagesCount * _fiducialROIs.Count, 3, MatrixType.F32C1, _objectPoints);

            _intrinsicCamMat = new CvMat(3, 3, MatrixType.F64C1);
            // OpenCV reads a four-element distortion vector as k1, k2, p1, p2.
            _distorsionCamMat = new CvMat(1, 4, MatrixType.F64C1);

            _rotationMat = new CvMat(_imagesCount, 3, MatrixType.F64C1);
            _translationMat = new CvMat(_imagesCount, 3, MatrixType.F64C1);

            // CalibrationFlag.Zero fixes nothing and supplies no initial guess, so all intrinsics
            // are estimated from the points, using the full input image size.
            Cv.CalibrateCamera2(objectPoints, imagePoints, pointCounts, _inputImage.Size, _intrinsicCamMat, _distorsionCamMat, _rotationMat, _translationMat, CalibrationFlag.Zero);


            // The calibration matrices stay alive until the next Execute, so a later
            // StoreParametersOnCamera writes them again.
            StoreParametersOnCamera();

            imagePoints.Dispose();
            pointCounts.Dispose();
            objectPoints.Dispose();

            // The per-view poses are freed; only the intrinsic and distortion matrices outlive
            // this call.
            _rotationMat.Dispose();
            _translationMat.Dispose();
        }

        private void GenerateROIGrid()
        {
            // The step is the span divided by the gap count, which needs at least two marks. For
            // example, a start X of 100, an end X of 500 and NumberOfFiducialsInRow of 5 give a
            // step of 100.
            _fiducialStepWidth = Math.Abs(PatternEndPoint.X - PatternStartPoint.X);
            // Integer division drops the remainder; for example, a span of 410 with five columns
            // gives a step of 102.
            _fiducialStepWidth /= NumberOfFiducialsInRow - 1;

            _fiducialStepHeight = Math.Abs(PatternStartPoint.Y - PatternEndPoint.Y);

            _fiducialStepHeight /= NumberOfFiducialsInCol - 1;

            for (int row = 0; row < NumberOfFiducialsInCol; row++)
            {
                for (int col = 0; col < NumberOfFiducialsInRow; col++)
                {
                    // For example, a start of (100, 80) with steps 100 and 60 gives, at row 1 and
                    // column 2, a window at (250, 90) centred on (300, 140).
                    CvRect fiducialRect = new CvRect(
                    new CvPoint(PatternStartPoint.X - _roiWidth / 2 + col * _fiducialStepWidth,
                                  PatternStartPoint.Y - _roiHeight / 2 + row * _fiducialStepHeight),
                         _roiSize);

                    _fiducialROIs.Add(fiducialRect);
                }
            }
        }

        private void GetFiducialPositions()
        {
            // Sized for all views, though this loop fills only block 0; DuplicateImageCoordinates
            // fills the rest.
            _imagePoints = new CvPoint2D32f[_imagesCount * _fiducialROIs.Count];

            for (int row = 0; row < NumberOfFiducialsInCol; row++)
            {
                for (int col = 0; col < NumberOfFiducialsInRow; col++)
                {
                    // With the ROI set on both images, the contour search and the drawing are
                    // confined to the window and use window-relative coordinates.
                    _segmentedImage.SetROI(_fiducialROIs[row * NumberOfFiducialsInRow + col]);
                    _outputImage.SetROI(_fiducialROIs[row * NumberOfFiducialsInRow + col]);

                    CvPoint2D32f center;
                    float iRadius;
                    CvRect rect;
                    CvBox2D ellipse;

                    if (DrawContourImage(_segmentedImage, out center, out iRadius, out rect, out ellipse))
                    {
                        // Adds back the window origin with the same formula GenerateROIGrid used.
                        // For example, a window X of 250 and an ellipse centre X of 48.5 give
                        // 298.5.
                        _imagePoints[row * NumberOfFiducialsInRow + col].X = ellipse.Center.X + (PatternStartPoint.X - _roiWidth / 2) + col * _fiducialStepWidth;
                        _imagePoints[row * NumberOfFiducialsInRow + col].Y = ellipse.Center.Y + (PatternStartPoint.Y - _roiHeight / 2) + row * _fiducialStepHeight;
                        // Halves the fitted size because DrawEllipse takes half-axes while
                        // FitEllipse2 returns full axis lengths.
                        _outputImage.DrawEllipse((CvPoint)ellipse.Center, (CvSize)new CvSize2D32f(ellipse.Size.Width / 2, ellipse.Size.Height / 2), ellipse.Angle, 0, 360, new CvScalar(0, 0, 255));
                        _outputImage.DrawCircle((CvPoint)ellipse.Center, 2, new CvScalar(0, 0, 255));
                    }

                    // Resetting lets later whole-image steps such as ToBitmap see the full image.
                    _segmentedImage.ResetROI();
                    _outputImage.ResetROI();
                }
            }
        }

        private void InitObjectCoordinates()
        {
            _objectPoints = new CvPoint3D32f[_imagesCount, NumberOfFiducialsInCol, NumberOfFiducialsInRow];

            for (int image = 0; image < _imagesCount; image++)
            {
                for (int row = 0; row < NumberOfFiducialsInCol; row++)
                {
                    for (int col = 0; col < NumberOfFiducialsInRow; col++)
                    {
                        // X comes from the row index and Y from the column index; for example, row
                        // 2 and column 3 give (100, 150, 0).
                        _objectPoints[image, row, col] = new CvPoint3D32f { X = (float)(row * _objectPatternWidth), Y = (float)(col * _objectPatternHeight), Z = 0 };
                    }
                }
            }
        }

        /// <summary>
        /// SetIdentity leaves the intrinsic matrix with a 1 at (2,2) and zero skew, giving [fx 0
        /// cx; 0 fy cy; 0 0 1]. All four distortion entries are then overwritten.
        /// </summary>
        private void PrepareCameraMatrices(double focalLengthXinPix, double focalLengthYinPix,
            double centerOffsetXinPix, double centerOffsetYinPix, double distortionParamK1, double distortionParamK2, double distortionParamK3, double distortionParamK4)
        {
            _intrinsicCamMat.SetIdentity();
            _distorsionCamMat.SetIdentity();

            _intrinsicCamMat.mSet(0, 0, focalLengthXinPix);
            _intrinsicCamMat.mSet(1, 1, focalLengthYinPix);
            _intrinsicCamMat.mSet(0, 2, centerOffsetXinPix);
            _intrinsicCamMat.mSet(1, 2, centerOffsetYinPix);

            _distorsionCamMat.mSet(0, 0, distortionParamK1);
            _distorsionCamMat.mSet(0, 1, distortionParamK2);
            _distorsionCamMat.mSet(0, 2, distortionParamK3);
            _distorsionCamMat.mSet(0, 3, distortionParamK4);
        }

        private void SaveDistorsionParametersToFile()
        {
            // A relative path, so the file lands in the process working directory and is
            // overwritten on each save.
            using (CvFileStorage fs = new CvFileStorage("camera.xml", null, FileStorageMode.Write))
            {
                fs.Write("intrinsic", _intrinsicCamMat);
                fs.Write("distortion", _distorsionCamMat);
            }
        }

        private void SegmentImageinROIRegions()
        {
            _segmentedImage = new IplImage(_inputImage.Size, BitDepth.U8, 1);
            // Only three-channel input is converted to grey; other input is cloned unchanged,
            // replacing the image allocated above.
            if (_inputImage.NChannels == 3)
            {
                Cv.CvtColor(_inputImage, _segmentedImage, ColorConversion.BgrToGray);
            }
            else
            {
                _segmentedImage = _inputImage.Clone();
            }

            for (int i = 0; i < _fiducialROIs.Count; i++)
            {
                _segmentedImage.SetROI(_fiducialROIs[i]);
                // Otsu chooses its own threshold per window and ignores the 0 passed here. Pixels
                // outside the windows keep their grey values.
                _segmentedImage.Threshold(_segmentedImage, 0, 255, ThresholdType.Otsu);
                _segmentedImage.ResetROI();
            }
          
        }
    }
}
