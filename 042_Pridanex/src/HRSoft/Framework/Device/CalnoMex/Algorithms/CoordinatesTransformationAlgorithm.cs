/*
 * Calibrates mappings between four frames: the bottom camera image in its glas and pin-detection
 * settings, the top camera image and motor coordinates. It estimates 3x3 homographies from matched
 * point sets. Image/motor pairs are gathered one call at a time by the two Prepare...Pair methods,
 * each locating a blob inside a fixed search box. Grid fiducials on both cameras are found in
 * small boxes laid around a rectangle's perimeter. Execute detects both fiducial sets, fits the
 * direct homographies with RANSAC and derives the rest by products and inverses, so the pairs must
 * be collected first. The Calculate...Coordinates methods then push stored points through these
 * matrices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using OpenCvSharp;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    /// <summary>
    /// Keeps every point list, search box and homography as instance state. The detection and
    /// Prepare...Pair methods fill the lists, Execute turns them into the homography fields, and
    /// the Calculate...Coordinates methods only read those fields, so calls must follow that order.
    /// </summary>
    public class CoordinatesTransformationAlgorithm : ICoordinatesTransformationAlgorithm
    {
        #region private variables
        #region fiducial detection
        /// <summary>
        /// Fiducial search boxes for the bottom image, in the perimeter order built by
        /// DefineFiducialROIs; _imagePointsBottom and _imagePointsBottomDetected receive exactly
        /// one entry per box at the same index.
        /// </summary>
        private readonly List<CvRect> _fiducialROIsBottom = new List<CvRect>();
        private readonly List<CvRect> _fiducialROIsTop = new List<CvRect>();
        private readonly List<CvPoint2D32f> _imagePointsBottom = new List<CvPoint2D32f>();
        private readonly List<bool> _imagePointsBottomDetected = new List<bool>();
        /// <summary>
        /// Copy of _imagePointsBottom with every index not found on both cameras removed; index i
        /// here pairs with index i of _imagePointsTopDetectedCommon.
        /// </summary>
        private readonly List<CvPoint2D32f> _imagePointsBottomDetectedCommon = new List<CvPoint2D32f>();
        private readonly List<CvPoint2D32f> _imagePointsTop = new List<CvPoint2D32f>();
        private readonly List<bool> _imagePointsTopDetected = new List<bool>();
        private readonly List<CvPoint2D32f> _imagePointsTopDetectedCommon = new List<CvPoint2D32f>();
        /// <summary>
        /// Blob centres found by PrepareBottomGlasImageMotorCoordinatesPair, paired by index with
        /// the motor positions in _motorPtsGlas; the pair resets after five entries, so both hold
        /// at most five.
        /// </summary>
        private readonly List<CvPoint2D32f> _imagePtsBottomGlas = new List<CvPoint2D32f>();
        /// <summary>
        /// Same pairing for the pin-detection setting, matched by index with _motorPtsPinDetection.
        /// </summary>
        private readonly List<CvPoint2D32f> _imagePtsBottomPinDetection = new List<CvPoint2D32f>();
        private readonly List<CvPoint2D32f> _motorPtsGlas = new List<CvPoint2D32f>();
        private readonly List<CvPoint2D32f> _motorPtsPinDetection = new List<CvPoint2D32f>();
        /// <summary>
        /// Each fiducial box is 40x40 pixels centred on the nominal grid position, so a nominal
        /// centre at (100,100) gives a box starting at (80,80).
        /// </summary>
        private readonly int _roiHeight = 40;
        private readonly int _roiWidth = 40;
        /// <summary>
        /// Search boxes for the glas setting, loaded by PrepareBottomGlasSearchROIsInformation at
        /// the start of each series of pairs.
        /// </summary>
        private CvRect _bottomGlasBottomLeftRect;
        private CvRect _bottomGlasBottomRightRect;
        private CvRect _bottomGlasCenterRect;
        private CvRect _bottomGlasTopLeftRect;
        private CvRect _bottomGlasTopRightRect;
        /// <summary>
        /// Search boxes for the pin-detection setting, loaded when a new pin-detection series
        /// starts.
        /// </summary>
        private CvRect _bottomPinDetectionBottomLeftRect;
        private CvRect _bottomPinDetectionBottomRightRect;
        private CvRect _bottomPinDetectionCenterRect;
        private CvRect _bottomPinDetectionTopLeftRect;
        private CvRect _bottomPinDetectionTopRightRect;
        /// <summary>
        /// Each homography is a 3x3 double matrix named source-to-destination; MapPoint reads its
        /// nine entries row-major.
        /// </summary>
        private CvMat _homographyBottomGlasToMotor;
        private CvMat _homographyBottomGlasToPinDetection;
        private CvMat _homographyBottomGlasToTopGlas;
        private CvMat _homographyBottomPinDetectionToBottomGlas;
        private CvMat _homographyBottomPinDetectionToMotor;
        private CvMat _homographyBottomPinDetectionToTopGlas;
        private CvMat _homographyMotorToBottomGlas;
        private CvMat _homographyTopGlasToBottomGlas;
        private CvMat _homographyTopGlasToBottomPinDetection;
        private CvMat _homographyTopGlasToMotor;

        /// <summary>
        /// Images from the last fiducial detection on each camera; they are disposed when the next
        /// detection on that camera begins.
        /// </summary>
        private IplImage _inputImageBottom;
        private IplImage _inputImageTop;
        private IplImage _outputImageBottom;
        private IplImage _outputImageTop;
        #endregion
        private double ransacReprojThreshold;
        /// <summary>
        /// Picks the pin-detection boxes (true) or the glas boxes (false) in
        /// DetectFiducialFromPipette; each Prepare...Pair method sets it just before that call.
        /// </summary>
        private bool _searchPinDetectionRects;
        #endregion

        #region Properties
        public AlgorithmStatusType AlgStatus { get; set; }
        public Bitmap BottomCamGlasBitmap { get; set; }
        public Point FiducialsBottomEndPoint { get; set; }
        public Point FiducialsBottomStartPoint { get; set; }
        public Point FiducialsTopEndPoint { get; set; }
        public Point FiducialsTopStartPoint { get; set; }

        /// <summary>
        /// With the default 11 by 11, DefineFiducialROIs lays out 40 boxes around the grid's
        /// perimeter, with each corner appearing once.
        /// </summary>
        public int NumberofFiducialsinColumn { get; set; } = 11;
        public int NumberofFiducialsinRow { get; set; } = 11;
        public Bitmap TopCamGlasBitmap { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Maps the bottom common fiducials into pin-detection pixels using the homography set by
        /// Execute, then marks them on an image converted from processBitmap.
        /// </summary>
        public void CalculateBottomGlasCoordinatesToBottomPinDetectionCoordinates(Bitmap processBitmap)
        {
            List<CvPoint2D32f> pts;
            TransformPointsWithHomography(_homographyBottomGlasToPinDetection, _imagePointsBottomDetectedCommon,
                out pts);
            WriteInformationToLog("BottomGlas -----> PinDetection", pts);
            DrawImagePoints("BottomGlas -----> PinDetection", processBitmap, pts, new CvColor(0, 0, 0));
        }

        /// <summary>
        /// Motor coordinates corresponding to bottom glas points
        /// </summary>
        public void CalculateBottomGlasCoordinatesToMotorCoordinates()
        {
            List<CvPoint2D32f> pts;
            // Sends the collected glas blob centres through the fitted mapping; with a good fit
            // they land near the motor positions they were paired with.
            TransformPointsWithHomography(_homographyBottomGlasToMotor, _imagePtsBottomGlas, out pts);
            WriteInformationToLog("BottomGlas -----> Motor", pts);
            // TransformPointsWithHomography allocates a fresh list on each call, so this only
            // empties the first result before the out parameter replaces it.
            pts.Clear();

            TransformPointsWithHomography(_homographyBottomGlasToMotor, _imagePointsBottomDetectedCommon, out pts);
            WriteInformationToLog("BottomGlas Common -----> Motor", pts);
        }

        /// <summary>
        /// Uses the pruned bottom list, so each mapped point corresponds to the same index in the
        /// top common list.
        /// </summary>
        public void CalculateBottomGlasCoordinatesToTopGlasCoordinates(Bitmap processBitmap)
        {
            List<CvPoint2D32f> pts;
            TransformPointsWithHomography(_homographyBottomGlasToTopGlas, _imagePointsBottomDetectedCommon, out pts);
            WriteInformationToLog("BottomGlas -----> PinDetection", pts);
            DrawImagePoints("BottomGlas -----> TopGlas", processBitmap, pts, new CvColor(0, 0, 0));
        }

        /// <summary>
        /// Maps the collected pin-detection blob centres back into glas pixels.
        /// </summary>
        public void CalculateBottomPinDetectionCoordinatesToBottomGlasCoordinates(Bitmap processBitmap)
        {
            List<CvPoint2D32f> pts;
            TransformPointsWithHomography(_homographyBottomPinDetectionToBottomGlas, _imagePtsBottomPinDetection,
                out pts);
            WriteInformationToLog("BottomPinDetection -----> BottomGlas", pts);
            DrawImagePoints("BottomPinDetection -----> BottomGlas", processBitmap, pts, new CvColor(0, 0, 0));
        }

        /// <summary>
        /// Maps the pin-detection blob centres straight to motor coordinates with the homography
        /// fitted on their own pairs.
        /// </summary>
        public void CalculateBottomPinDetectionCoordinatesToMotorCoordinates()
        {
            List<CvPoint2D32f> pts;
            TransformPointsWithHomography(_homographyBottomPinDetectionToMotor, _imagePtsBottomPinDetection, out pts);
            WriteInformationToLog("BottomPinDetection -----> Motor", pts);
        }

        /// <summary>
        /// Chains two mappings: pin-detection points go to top-glas pixels, and those results then
        /// pass through the top-glas-to-motor homography, which is itself derived from the
        /// bottom-glas fits.
        /// </summary>
        public void CalculateBottomPinDetectionCoordinatesToTopImageCoordinates(Bitmap processBitmap)
        {
            List<CvPoint2D32f> pts;
            //BottomPinDetection-------> BottomGlas-------> TopGlas
            TransformPointsWithHomography(_homographyBottomPinDetectionToTopGlas, _imagePtsBottomPinDetection, out pts);
            WriteInformationToLog("BottomPinDetection -----> TopGlas", pts);
            DrawImagePoints("BottomPinDetection -----> TopGlas", processBitmap, pts, new CvColor(0, 0, 0));
            List<CvPoint2D32f> transformedPts;
            //TopPinDetection------------------------------>Motor
            TransformPointsWithHomography(_homographyTopGlasToMotor, pts, out transformedPts);
            WriteInformationToLog("TopPinDetection -----> Motor", transformedPts);
        }

        /// <summary>
        /// Uses the pruned top list, so result index i corresponds to index i of the bottom common
        /// list.
        /// </summary>
        public void CalculateTopGlasCoordinatesToBottomGlasCoordinates(Bitmap processBitmap)
        {
            List<CvPoint2D32f> pts;
            TransformPointsWithHomography(_homographyTopGlasToBottomGlas, _imagePointsTopDetectedCommon, out pts);
            WriteInformationToLog("BottomGlas -----> BottomGlas", pts);
            DrawImagePoints("BottomGlas -----> BottomGlas", processBitmap, pts, new CvColor(0, 0, 0));
        }

        /// <summary>
        /// Relies on the inverse built in CalculateBottomPinDetectionAndTopGlasHomographies; no
        /// direct top/pin-detection pairs are fitted.
        /// </summary>
        public void CalculateTopGlasCoordinatesToBottomPinDetectionCoordinates(Bitmap processBitmap)
        {
            List<CvPoint2D32f> pts;
            TransformPointsWithHomography(_homographyTopGlasToBottomPinDetection, _imagePointsTopDetectedCommon, out pts);
            WriteInformationToLog("TopGlas -----> BottomPinDetection", pts);
            DrawImagePoints("TopGlas -----> BottomPinDetection", processBitmap, pts, new CvColor(0, 0, 0));
        }

        /// <summary>
        /// Motor positions of the common top fiducials via the composed top-to-bottom-to-motor
        /// matrix.
        /// </summary>
        public void CalculateTopGlasCoordinatesToMotorCoordinates()
        {
            List<CvPoint2D32f> pts;
            TransformPointsWithHomography(_homographyTopGlasToMotor, _imagePointsTopDetectedCommon, out pts);
            WriteInformationToLog("TopGlas Common -----> Motor", pts);
        }

        /// <summary>
        /// Detecting Bottom Fiducial Points
        /// </summary>
        public void DetectBottomFiducials()
        {
            // Disposes the previous images and empties every bottom list, including the common
            // list that CalculateBottomGlasAndTopGlasHomographies later appends to.
            ClearGlasFiducialsInformation(_inputImageBottom, _outputImageBottom, _fiducialROIsBottom, _imagePointsBottom
                , _imagePointsBottomDetected, _imagePointsBottomDetectedCommon);
            ////Copy the input image.
            _inputImageBottom = BitmapConverter.ToIplImage(BottomCamGlasBitmap);
            // Single-channel 8-bit buffer of the input's size; it is thresholded box by box and
            // then searched for contours.
            var grayImage = new IplImage(_inputImageBottom.Size, BitDepth.U8, 1);
            _outputImageBottom = _inputImageBottom.Clone();
            // Boxes are built before drawing and thresholding, which both iterate over them.
            DefineFiducialROIs(_fiducialROIsBottom, FiducialsBottomStartPoint, FiducialsBottomEndPoint);
            DrawFiducials(_outputImageBottom, _fiducialROIsBottom);
            Cv.CvtColor(_inputImageBottom, grayImage, ColorConversion.BgrToGray);

            for (var fidIndex = 0; fidIndex < _fiducialROIsBottom.Count; fidIndex++)
            {
                grayImage.SetROI(_fiducialROIsBottom[fidIndex]);
                // With Otsu the passed level 0 is ignored and a level is chosen per box from its
                // own histogram, so lighting differences across the glas are handled box by box;
                // pixels outside the boxes stay grayscale but are never searched.
                grayImage.Threshold(grayImage, 0, 255, ThresholdType.Otsu);
                grayImage.ResetROI();
            }
            // Must follow thresholding: it searches only inside the same boxes and appends one
            // point and one flag per box.
            GetFiducialPositions(grayImage, _outputImageBottom, _fiducialROIsBottom, _imagePointsBottom,
                _imagePointsBottomDetected);
            //Clean up resources
            grayImage.Dispose();
        }

        public void DetectTopFiducials()
        {
            ClearGlasFiducialsInformation(_inputImageTop, _outputImageTop, _fiducialROIsTop, _imagePointsTop,
                _imagePointsTopDetected, _imagePointsTopDetectedCommon);
            ////Copy the input image.
            _inputImageTop = BitmapConverter.ToIplImage(TopCamGlasBitmap);
            // Same flow as the bottom camera; only the threshold rule differs.
            var grayImage = new IplImage(_inputImageTop.Size, BitDepth.U8, 1);
            _outputImageTop = _inputImageTop.Clone();

            DefineFiducialROIs(_fiducialROIsTop, FiducialsTopStartPoint, FiducialsTopEndPoint);
            DrawFiducials(_outputImageTop, _fiducialROIsTop);

            Cv.CvtColor(_inputImageTop, grayImage, ColorConversion.BgrToGray);

            for (var fidIndex = 0; fidIndex < _fiducialROIsTop.Count; fidIndex++)
            {
                grayImage.SetROI(_fiducialROIsTop[fidIndex]);
                // The top image uses a fixed level: pixels at or below 124 become 255 and brighter
                // ones 0, so dark fiducials become the white foreground that the contour search
                // follows.
                grayImage.Threshold(grayImage, 124, 255, ThresholdType.BinaryInv);
                grayImage.ResetROI();
            }
            GetFiducialPositions(grayImage, _outputImageTop, _fiducialROIsTop, _imagePointsTop, _imagePointsTopDetected);
            //Clean up resources
            grayImage.Dispose();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Order matters: both fiducial sets must exist before the top/bottom fit. The last two
        /// calls combine matrices set by the earlier ones. The glas and pin-detection pair lists
        /// must already hold points from the Prepare...Pair methods.
        /// </summary>
        public void Execute()
        {
            DetectBottomFiducials();
            DetectTopFiducials();

            CalculateBottomGlasAndTopGlasHomographies();
            CalculateBottomGlasAndMotorHomographies();
            CalculateBottomGlasAndBottomPinDetectionHomographies();
            CalculateBottomPinDetectionAndMotorHomographies();
            // Needs BottomGlasToTopGlas and BottomPinDetectionToBottomGlas, so it must come after
            // the first and third fits.
            CalculateBottomPinDetectionAndTopGlasHomographies();
            CalculateMotorAndTopGlasHomographies();
        }

        /// <summary>
        /// Adds one image/motor pair per call. The index order of calls is the pairing used by
        /// every homography built from these lists.
        /// </summary>
        public void PrepareBottomGlasImageMotorCoordinatesPair(Bitmap processBitmap, PointF motorPos,
            MotorPositionsOnGlasType motorPosType)
        {
            // On the sixth call the finished series of five is dropped before this pair is added,
            // starting a new series.
            if (_motorPtsGlas.Count == 5)
            {
                ClearImageMotorCoordinatesPair(_imagePtsBottomGlas, _motorPtsGlas);
            }
            if (_motorPtsGlas.Count == 0)
            {
                // A new series reloads the fixed search boxes before any detection uses them.
                PrepareBottomGlasSearchROIsInformation();
            }
            var processImage = BitmapConverter.ToIplImage(processBitmap);
            CvPoint2D32f fiducialPoint;
            float fiducialRadius;
            CvRect rect;
            CvBox2D ellipse;

            // Selects the glas boxes for DetectFiducialFromPipette.
            _searchPinDetectionRects = false;
            DetectFiducialFromPipette(processImage, motorPosType, out fiducialPoint, out fiducialRadius, out rect,
                out ellipse, 30);
            // The centre is in full-image pixels. When no blob passes the size check,
            // DrawContourImage's fallback centre is still added, so a pair is stored either way.
            _imagePtsBottomGlas.Add(ellipse.Center);
            _motorPtsGlas.Add(new CvPoint2D32f(motorPos.X, motorPos.Y));
        }

        public void PrepareBottomPinDetectionImageMotorCoordinatesPair(Bitmap processBitmap, PointF motorPos,
            MotorPositionsOnGlasType motorPosType)
        {
            // Same five-pair cycle as the glas method, on the pin-detection lists.
            if (_motorPtsPinDetection.Count == 5)
            {
                ClearImageMotorCoordinatesPair(_imagePtsBottomPinDetection, _motorPtsPinDetection);
            }
            if (_motorPtsPinDetection.Count == 0)
            {
                PrepareBottomPinDetectionSearchROIsInformation();
            }
            var processImage = BitmapConverter.ToIplImage(processBitmap);
            CvPoint2D32f fiducialPoint;
            float fiducialRadius;
            CvRect rect;
            CvBox2D ellipse;

            // Selects the pin-detection boxes for DetectFiducialFromPipette.
            _searchPinDetectionRects = true;
            DetectFiducialFromPipette(processImage, motorPosType, out fiducialPoint, out fiducialRadius, out rect,
                out ellipse, 30);
            _imagePtsBottomPinDetection.Add(ellipse.Center);
            _motorPtsPinDetection.Add(new CvPoint2D32f(motorPos.X, motorPos.Y));
        }

        /// <summary>
        /// Both lists are matched by call order, so the i-th glas centre and the i-th pin-detection
        /// centre must come from the same motorPosType. OpenCV's FindHomography needs at least four
        /// pairs.
        /// </summary>
        private void CalculateBottomGlasAndBottomPinDetectionHomographies()
        {
            //Bottom glass
            var src_mat = new CvMat(1, _imagePtsBottomGlas.Count, MatrixType.F32C2, _imagePtsBottomGlas.ToArray());
            //Bottom Pin Detection
            var dst_mat = new CvMat(1, _imagePtsBottomPinDetection.Count, MatrixType.F32C2,
                _imagePtsBottomPinDetection.ToArray());

            _homographyBottomGlasToPinDetection = new CvMat(3, 3, MatrixType.F64C1);
            //Bottom Glass to Bottom Pin Detection
            Cv.FindHomography(src_mat, dst_mat, _homographyBottomGlasToPinDetection, HomographyMethod.Ransac,
                ransacReprojThreshold);

            // The reverse direction is fitted separately from the same pairs rather than taken as
            // an inverse.
            _homographyBottomPinDetectionToBottomGlas = new CvMat(3, 3, MatrixType.F64C1);
            //Bottom Pin Detection to Bottom Glass
            Cv.FindHomography(dst_mat, src_mat, _homographyBottomPinDetectionToBottomGlas, HomographyMethod.Ransac,
                ransacReprojThreshold);
        }

        private void CalculateBottomGlasAndMotorHomographies()
        {
            //Bottom glass
            var src_mat = new CvMat(1, _imagePtsBottomGlas.Count, MatrixType.F32C2, _imagePtsBottomGlas.ToArray());
            //Motor
            var dst_mat = new CvMat(1, _motorPtsGlas.Count, MatrixType.F32C2, _motorPtsGlas.ToArray());
            // Fits image pixels to motor positions from the glas pairs.
            _homographyBottomGlasToMotor = new CvMat(3, 3, MatrixType.F64C1);

            Cv.FindHomography(src_mat, dst_mat, _homographyBottomGlasToMotor, HomographyMethod.Ransac,
                ransacReprojThreshold);
        }

        /// <summary>
        /// Copies every detected position, including boxes where nothing passed the size check,
        /// then prunes both lists using the detected flags.
        /// </summary>
        private void CalculateBottomGlasAndTopGlasHomographies()
        {
            //Keep only points detected on both glasses
            for (var i = 0; i < _imagePointsTop.Count; i++)
            {
                _imagePointsTopDetectedCommon.Add(_imagePointsTop[i]);
            }
            for (var i = 0; i < _imagePointsBottom.Count; i++)
            {
                _imagePointsBottomDetectedCommon.Add(_imagePointsBottom[i]);
            }
            RemoveUnmatchedPointsFromTopBottom();
            //Top glass
            var srcMat = new CvMat(1, _imagePointsTopDetectedCommon.Count, MatrixType.F32C2,
                _imagePointsTopDetectedCommon.ToArray());
            //Bottom glass
            var dstMat = new CvMat(1, _imagePointsBottomDetectedCommon.Count, MatrixType.F32C2,
                _imagePointsBottomDetectedCommon.ToArray());
            // dstMat holds the bottom points, so passing it first yields the bottom-to-top
            // mapping.
            _homographyBottomGlasToTopGlas = new CvMat(3, 3, MatrixType.F64C1);
            //Bottom glass To Top Glas

            Cv.FindHomography(dstMat, srcMat, _homographyBottomGlasToTopGlas, HomographyMethod.Ransac,
                ransacReprojThreshold);

            _homographyTopGlasToBottomGlas = new CvMat(3, 3, MatrixType.F64C1);
            //Top Glass To Bottom Glass

            Cv.FindHomography(srcMat, dstMat, _homographyTopGlasToBottomGlas, HomographyMethod.Ransac,
                ransacReprojThreshold);
        }

        /// <summary>
        /// Fits pin-detection pixels to motor positions from that series' pairs.
        /// </summary>
        private void CalculateBottomPinDetectionAndMotorHomographies()
        {
            var srcMat = new CvMat(1, _imagePtsBottomPinDetection.Count, MatrixType.F32C2,
                _imagePtsBottomPinDetection.ToArray());
            var dstMat = new CvMat(1, _motorPtsPinDetection.Count, MatrixType.F32C2, _motorPtsPinDetection.ToArray());
            _homographyBottomPinDetectionToMotor = new CvMat(3, 3, MatrixType.F64C1);
            Cv.FindHomography(srcMat, dstMat, _homographyBottomPinDetectionToMotor, HomographyMethod.Ransac,
                ransacReprojThreshold);
        }

        private void CalculateBottomPinDetectionAndTopGlasHomographies()
        {
            _homographyBottomPinDetectionToTopGlas = new CvMat(3, 3, MatrixType.F64C1);
            _homographyTopGlasToBottomPinDetection = new CvMat(3, 3, MatrixType.F64C1);
            // Homographies act on column vectors, so the rightmost factor applies first: a
            // pin-detection point goes to bottom glas, then to top glas.
            _homographyBottomPinDetectionToTopGlas = _homographyBottomGlasToTopGlas * _homographyBottomPinDetectionToBottomGlas;
            // The inverse of the combined mapping gives the top-to-pin-detection direction without
            // another fit.
            _homographyBottomPinDetectionToTopGlas.Inv(_homographyTopGlasToBottomPinDetection);
        }

        private void CalculateMotorAndTopGlasHomographies()
        {
            _homographyTopGlasToMotor = new CvMat(3, 3, MatrixType.F64C1);
            _homographyMotorToBottomGlas = new CvMat(3, 3, MatrixType.F64C1);
            // Inverse of the bottom-glas-to-motor fit, stored for the motor-to-bottom direction.
            _homographyBottomGlasToMotor.Inv(_homographyMotorToBottomGlas);
            // Top pixels go first to bottom glas, then to motor, so no direct top/motor pairs are
            // needed.
            _homographyTopGlasToMotor = _homographyBottomGlasToMotor * _homographyTopGlasToBottomGlas;
        }

        /// <summary>
        /// Receives the image fields by value, so it disposes the objects they refer to, and the
        /// caller reassigns the fields right after. Lists are emptied by removing from the end
        /// until none remain.
        /// </summary>
        private void ClearGlasFiducialsInformation(IplImage processImage, IplImage outputImage,
                    List<CvRect> fiducialROIs, List<CvPoint2D32f> imagePoints,
                    List<bool> imagePointsDetected, List<CvPoint2D32f> imagePointsDetectedCommon)
        {
            processImage?.Dispose();
            outputImage?.Dispose();
            while (fiducialROIs.Count > 0)
            {
                fiducialROIs.RemoveAt(fiducialROIs.Count - 1);
            }

            while (imagePoints.Count > 0)
            {
                imagePoints.RemoveAt(imagePoints.Count - 1);
            }
            while (imagePointsDetected.Count > 0)
            {
                imagePointsDetected.RemoveAt(imagePointsDetected.Count - 1);
            }
            while (imagePointsDetectedCommon.Count > 0)
            {
                imagePointsDetectedCommon.RemoveAt(imagePointsDetectedCommon.Count - 1);
            }
        }

        /// <summary>
        /// Empties both halves of a pair series together so their indices stay aligned.
        /// </summary>
        private void ClearImageMotorCoordinatesPair(List<CvPoint2D32f> imagePts, List<CvPoint2D32f> motorPts)
        {
            while (imagePts.Count > 0)
            {
                imagePts.RemoveAt(imagePts.Count - 1);
            }

            while (motorPts.Count > 0)
            {
                motorPts.RemoveAt(motorPts.Count - 1);
            }
        }

        /// <summary>
        /// Spacing uses integer division. Start (100,100) and end (1100,900) with 11 per row and
        /// column give horSpacing 100 and verSpacing 80. Spacing is added to the start point, so
        /// start is taken as the upper-left corner. A count of 1 makes the integer division throw
        /// DivideByZeroException.
        /// </summary>
        private void DefineFiducialROIs(List<CvRect> fiducialROIs, Point fiducialsStartPoint,
            Point fiducialsEndPoint)
        {
            var horSpacing = Math.Abs(fiducialsStartPoint.X - fiducialsEndPoint.X) / (NumberofFiducialsinRow - 1);
            var verSpacing =
                Math.Abs(fiducialsStartPoint.Y - fiducialsEndPoint.Y) / (NumberofFiducialsinColumn - 1);
            // Top edge, indices 0 to 9 with the defaults: from the start corner rightwards,
            // stopping one short of the top-right corner.
            for (var i = 0; i < NumberofFiducialsinRow - 1; i++)
            {
                var roiRectTop = new CvRect(fiducialsStartPoint.X - _roiWidth / 2 + i * horSpacing,
                    fiducialsStartPoint.Y - _roiHeight / 2, _roiWidth, _roiHeight);
                fiducialROIs.Add(roiRectTop);
            }
            // Left edge going down, skipping the start corner and ending at the bottom-left
            // corner.
            for (var i = 1; i < NumberofFiducialsinColumn; i++)
            {
                var roiRectLeft = new CvRect(fiducialsStartPoint.X - _roiWidth / 2,
                    fiducialsStartPoint.Y - _roiHeight / 2 + i * verSpacing, _roiWidth, _roiHeight);
                fiducialROIs.Add(roiRectLeft);
            }
            // Bottom edge from the second column to the bottom-right corner, placed at start X
            // plus i*horSpacing. With end X 1105 and start 100 the spacing is 100, so this corner
            // sits at 1100 while the right edge uses 1105.
            for (var i = 1; i < NumberofFiducialsinRow; i++)
            {
                var roiRectBottom = new CvRect(
                    fiducialsStartPoint.X - _roiWidth / 2 + i * horSpacing,
                    fiducialsEndPoint.Y - _roiHeight / 2, _roiWidth, _roiHeight);
                fiducialROIs.Add(roiRectBottom);
            }
            // Right edge from the top-right corner downward, stopping above the bottom-right
            // corner already added.
            for (var i = 0; i < NumberofFiducialsinColumn - 1; i++)
            {
                var roiRectRight = new CvRect(fiducialsEndPoint.X - _roiWidth / 2,
                    fiducialsStartPoint.Y - _roiHeight / 2 + i * verSpacing, _roiWidth, _roiHeight);
                fiducialROIs.Add(roiRectRight);
            }
        }

        /// <summary>
        /// Finds one dark blob inside the search box chosen by motorPosType and
        /// _searchPinDetectionRects; a motorPosType not listed leaves an empty rectangle. The gray
        /// image is zeroed and only the box is converted and thresholded, so the whole-image
        /// contour search sees nothing outside the box and returns full-image coordinates.
        /// </summary>
        private void DetectFiducialFromPipette(IplImage processImage, MotorPositionsOnGlasType motorPosType,
            out CvPoint2D32f fiducialPos, out float radius, out CvRect rect, out CvBox2D ellipse, int i)
        {
            var grayImage = new IplImage(processImage.Size, BitDepth.U8, 1);
            grayImage.SetZero();
            var testROIRect = new CvRect();
            if (motorPosType == MotorPositionsOnGlasType.TopRight)
            {
                testROIRect = _searchPinDetectionRects ? _bottomPinDetectionTopRightRect : _bottomGlasTopRightRect;
            }
            else if (motorPosType == MotorPositionsOnGlasType.TopLeft)
            {
                testROIRect = _searchPinDetectionRects ? _bottomPinDetectionTopLeftRect : _bottomGlasTopLeftRect;
            }
            else if (motorPosType == MotorPositionsOnGlasType.Center)
            {
                testROIRect = _searchPinDetectionRects ? _bottomPinDetectionCenterRect : _bottomGlasCenterRect;
            }
            else if (motorPosType == MotorPositionsOnGlasType.BottomRight)
            {
                testROIRect = _searchPinDetectionRects ? _bottomPinDetectionBottomRightRect : _bottomGlasBottomRightRect;
            }
            else if (motorPosType == MotorPositionsOnGlasType.BottomLeft)
            {
                testROIRect = _searchPinDetectionRects ? _bottomPinDetectionBottomLeftRect : _bottomGlasBottomLeftRect;
            }
            grayImage.SetROI(testROIRect);
            processImage.SetROI(testROIRect);
            // Three-channel input is converted as BGR; any other channel count is copied
            // unchanged.
            if (processImage.NChannels == 3) //if color images
            {
                Cv.CvtColor(processImage, grayImage, ColorConversion.BgrToGray);
            }
            else
            {
                processImage.Copy(grayImage);
            }
            grayImage.ResetROI();
            processImage.ResetROI();
            grayImage.SetROI(testROIRect);
            // Pixels at or below 180 become 255, so dark blobs form the foreground.
            grayImage.Threshold(grayImage, 180, 255, ThresholdType.BinaryInv);
            grayImage.ResetROI();
            // Width limit 30: a blob must be wider than 30 pixels by both its bounding box and its
            // fitted ellipse.
            if (DrawContourImage(grayImage, out fiducialPos, out radius, out rect, out ellipse, 30))
            {
                // FitEllipse2 reports full axis lengths, halved here because DrawEllipse takes
                // half-axes.
                Cv.DrawEllipse(processImage, (CvPoint)ellipse.Center,
                    new CvSize((int)(ellipse.Size.Width / 2), (int)(ellipse.Size.Height / 2)), ellipse.Angle, 0, 360,
                    new CvScalar(0, 0, 255));
            }
            // Outlines the search box so the searched area is visible in the drawn image.
            processImage.DrawRect(testROIRect, new CvScalar(255, 255, 255));
            grayImage.Dispose();
        }

        /// <summary>
        /// Walks the top-level contours in order and keeps the first whose bounding box and fitted
        /// ellipse are both wider than thresholdFiducialWidth. With 30, a contour 25 wide is
        /// skipped and one 40 wide fitting an ellipse 38 wide is accepted. Returns false if none
        /// qualifies; center, radius and rect keep their start or last-seen values.
        /// </summary>
        private bool DrawContourImage(IplImage segmentedImage, out CvPoint2D32f center, out float radius,
            out CvRect rect, out CvBox2D ellipse, int thresholdFiducialWidth)
        {
            var returnStatus = false;
            var foundValidFiducial = false;
            //Find the contours
            var storage = new CvMemStorage();
            center.X = 0;
            center.Y = 0;
            radius = 1;
            rect.X = 0;
            rect.Y = 0;
            rect.Width = 0;
            rect.Height = 0;
            ellipse = new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0);
            CvSeq<CvPoint> contour;
            if (Cv.FindContours(segmentedImage, storage, out contour, CvContour.SizeOf, ContourRetrieval.Tree,
                    ContourChain.ApproxSimple, new CvPoint(0, 0)) > 0)
            {
                if (contour != null)
                {
                    // HNext visits siblings at the outermost level only, so holes and nested
                    // contours are never tried.
                    for (var c = contour; c != null; c = c.HNext)
                    {
                        rect = Cv.BoundingRect(c);
                        if (rect.Width <= thresholdFiducialWidth)
                        {
                            continue;
                        }
                        returnStatus = false;
                        ellipse.Center.X = rect.X + (rect.Width / 2);
                        ellipse.Center.Y = rect.Y + (rect.Height / 2);
                        ellipse.Angle = 0;
                        ellipse.Size.Width = rect.Size.Width / 2;
                        ellipse.Size.Height = rect.Size.Height / 2;

                        try
                        {
                            // FitEllipse2 throws on contours with too few points (OpenCV needs
                            // five); the empty catch moves on to the next contour.
                            ellipse = Cv.FitEllipse2(c);
                            if (ellipse.Size.Width > thresholdFiducialWidth)
                            {
                                returnStatus = true;
                                foundValidFiducial = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // Fallback: a centre and size taken from the segmented image's dimensions, so callers
            // still get a point alongside the false result.
            if (foundValidFiducial == false)
            {
                ellipse.Size = (CvSize2D32f)segmentedImage.Size;
                ellipse.Center.X = segmentedImage.Width / 2;
                ellipse.Center.Y = segmentedImage.Height / 2;
                ellipse.Angle = 0;
                returnStatus = false;
            }
            if (storage != null)
            {
                // Frees the contour storage, which holds every contour found above.
                Cv.ReleaseMemStorage(storage);
            }
            return returnStatus;
        }

        private void DrawFiducials(IplImage processImage, List<CvRect> fiducialRoIs)
        {
            for (var fidIndex = 0; fidIndex < fiducialRoIs.Count; fidIndex++)
            {
                processImage.DrawRect(fiducialRoIs[fidIndex], new CvScalar(0, 0, 255));
            }
        }

        /// <summary>
        /// A null bitmap draws nothing. Each point is rounded to whole pixels by the CvPoint cast
        /// and drawn as a circle of radius 2.
        /// </summary>
        private void DrawImagePoints(string windowName, Bitmap processBitmap, List<CvPoint2D32f> ptsTobeDrawn,
            CvScalar color)
        {
            if (processBitmap != null)
            {
                var inputImage = BitmapConverter.ToIplImage(processBitmap);
                for (var ptIndex = 0; ptIndex < ptsTobeDrawn.Count; ptIndex++)
                {
                    Cv.DrawCircle(inputImage, (CvPoint)ptsTobeDrawn[ptIndex], 2, color);
                }
            }
        }

        /// <summary>
        /// Every box gets exactly one point and one flag, found or not, so index i stays tied to
        /// box i; RemoveUnmatchedPointsFromTopBottom depends on this. Width limit 5 here accepts
        /// far smaller blobs than the 30 used for pipette detection.
        /// </summary>
        private void GetFiducialPositions(IplImage segmentedImage, IplImage outputImage, List<CvRect> fiducialROIs,
            List<CvPoint2D32f> imagePoints, List<bool> imagePointsDetected)
        {
            for (var i = 0; i < fiducialROIs.Count; i++)
            {
                segmentedImage.SetROI(fiducialROIs[i]);
                outputImage.SetROI(fiducialROIs[i]);
                CvPoint2D32f imagePt;
                float fiducialRadius;
                CvRect rect;
                CvBox2D ellipse;

                if (DrawContourImage(segmentedImage, out imagePt, out fiducialRadius, out rect, out ellipse, 5))
                {
                    imagePointsDetected.Add(true);
                }
                else
                {
                    imagePointsDetected.Add(false);
                }
                // Contours are found inside the box, so the ellipse centre is box-relative; adding
                // the box origin gives full-image pixels. A centre (18.5,21) in a box at (180,80)
                // becomes (198.5,101).
                imagePoints.Add(new CvPoint2D32f(ellipse.Center.X + fiducialROIs[i].X,
                    ellipse.Center.Y + fiducialROIs[i].Y));

                // Drawing happens while the output ROI is still set, so the box-relative centre
                // puts the markers on the fiducial.
                outputImage.DrawCircle((CvPoint)ellipse.Center, 2, new CvScalar(0, 0, 255));
                outputImage.DrawEllipse((CvPoint)ellipse.Center, (CvSize)new CvSize2D32f(ellipse.Size.Width / 2, ellipse.Size.Height / 2),
                    ellipse.Angle, 0, 360, new CvScalar(0, 0, 255));
                outputImage.PutText(i.ToString(), (CvPoint)ellipse.Center, new CvFont(FontFace.HersheyComplex, 1, 1, 1), new CvScalar(0, 255));

                // Both ROIs are reset so the next box starts from the full images.
                segmentedImage.ResetROI();
                outputImage.ResetROI();
            }
        }

        /// <summary>
        /// Projective mapping with h read row-major: x' = (h0 x + h1 y + h2)/(h6 x + h7 y + h8),
        /// and y' likewise with h3 to h5. The identity with h2 = 10 maps (5,5) to (15,5). A zero
        /// denominator gives infinities in double arithmetic rather than an exception.
        /// </summary>
        private void MapPoint(CvMat hMat, CvPoint2D32f pt, out CvPoint2D32f transformedPt)
        {
            transformedPt = new CvPoint2D32f(pt.X, pt.Y);
            double ix = pt.X;
            double iy = pt.Y;
            var p = 1 / ((double)hMat[2 * 3 + 0] * ix + (double)hMat[2 * 3 + 1] * iy + (double)hMat[2 * 3 + 2]);
            transformedPt.X = (float)(((double)hMat[0 * 3 + 0] * ix + (double)hMat[0 * 3 + 1] * iy + (double)hMat[0 * 3 + 2]) * p);
            transformedPt.Y = (float)(((double)hMat[1 * 3 + 0] * ix + (double)hMat[1 * 3 + 1] * iy + (double)hMat[1 * 3 + 2]) * p);
        }
        /// <summary>
        /// Fixed 108x100 pixel search boxes for the glas setting, one per handled
        /// MotorPositionsOnGlasType.
        /// </summary>
        private void PrepareBottomGlasSearchROIsInformation()
        {
            _bottomGlasTopRightRect = new CvRect(957, 77, 108, 100);
            _bottomGlasTopLeftRect = new CvRect(204, 85, 108, 100);
            _bottomGlasCenterRect = new CvRect(589, 481, 108, 100);
            _bottomGlasBottomRightRect = new CvRect(967, 866, 108, 100);
            _bottomGlasBottomLeftRect = new CvRect(205, 869, 108, 100);
        }

        /// <summary>
        /// Fixed 108x100 pixel search boxes for the pin-detection setting, one per handled
        /// MotorPositionsOnGlasType.
        /// </summary>
        private void PrepareBottomPinDetectionSearchROIsInformation()
        {
            _bottomPinDetectionTopRightRect = new CvRect(971, 86, 108, 100);
            _bottomPinDetectionTopLeftRect = new CvRect(206, 93, 108, 100);
            _bottomPinDetectionCenterRect = new CvRect(594, 474, 108, 100);
            _bottomPinDetectionBottomRightRect = new CvRect(971, 869, 108, 100);
            _bottomPinDetectionBottomLeftRect = new CvRect(204, 872, 108, 100);
        }

        /// <summary>
        /// Marks each index where either camera failed detection, then removes those indices from
        /// both common lists from the highest down so earlier indices stay valid. Bottom flags
        /// [T,F,T,T] with top [T,T,F,T] mark 1 and 2; removing 2 then 1 keeps points 0 and 3 in
        /// both lists. The top flag list must be at least as long as the bottom one.
        /// </summary>
        private void RemoveUnmatchedPointsFromTopBottom()
        {
            var unmatchedIndices = new List<int>();
            for (var i = 0; i < _imagePointsBottomDetected.Count - 1; i++)
            {
                if (_imagePointsBottomDetected[i] && _imagePointsTopDetected[i])
                {
                    continue;
                }
                unmatchedIndices.Add(i);
            }
            for (int i = unmatchedIndices.Count - 1; i >= 0; i--)
            {
                _imagePointsTopDetectedCommon.RemoveAt(unmatchedIndices[i]);
                _imagePointsBottomDetectedCommon.RemoveAt(unmatchedIndices[i]);
            }
        }

        /// <summary>
        /// Returns a new list with the same length and order as imagePoints, each point mapped by
        /// MapPoint.
        /// </summary>
        private void TransformPointsWithHomography(CvMat hMat, List<CvPoint2D32f> imagePoints,
            out List<CvPoint2D32f> transformedPts)
        {
            transformedPts = new List<CvPoint2D32f>();
            for (var i = 0; i < imagePoints.Count; i++)
            {
                CvPoint2D32f tPt;
                MapPoint(hMat, imagePoints[i], out tPt);
                transformedPts.Add(tPt);
            }
        }
        private void WriteInformationToLog(string sKey, List<CvPoint2D32f> transformedPts)
        {
            
        }
        #endregion
    }
}
