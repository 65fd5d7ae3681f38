/*
 * Keeps one shared set of image-processing algorithms for a top and a bottom camera, together with
 * their settings, and handles loading, saving and display around them. A single instance is
 * created the first time the type is used. Its constructor names every algorithm, builds the three
 * undistortion models, resolves the parameter-file paths and opens a fresh numbered result folder
 * on disk. The load methods fill fields and algorithm parameter dictionaries, and
 * InitAfterParameterLoading then pushes the image size, the fiducial ROIs and the target ROI into
 * the algorithms. Display changes pass through VisualizationAlgorithm and end in the
 * ImageToDisplayChanged event, while SavePositioningResults and NextPositioning close one
 * positioning run and open the next.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using EvdeNo.Common.FromBase;
using HR600Algorithm;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Parameters;
using DorviTro.Core.Utils;
using OpenCvSharp;
using HR600DemoAppUEye.Processing.Helper;
using GarneVo.Basic;

namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// The InspectionManager class is a container class holding all processing algorithms for:
    /// - defining and calculating fiducial ROIs in the image
    /// - estimating the rotational point
    /// - calculating the transformation matrix from image to motor positions
    /// - calculating a new rotation point per target after setting a new target
    /// - overlaying the target at the defined rotation point
    /// </summary>
    class InspectionManager : IDisposable
    {
        /// <summary>
        /// singleton instance for use in whole application
        /// </summary>
        private static readonly InspectionManager _instance = new InspectionManager();

        /// <summary>
        /// for detailed logs of the algorithms
        /// </summary>
        private bool _extendedAlgorithmLogging = false;

        /// <summary>
        /// for detailed logs about the machine positions during a positioning
        /// </summary>
        private bool _writePositionLogging = false;

        /// <summary>
        /// Root folder for every parameter file and for the numbered positioning-result folders. It
        /// is a fixed subfolder of the machine-wide common application-data folder. All paths below
        /// are built by plain string concatenation onto it, so they rely on the trailing backslash
        /// kept here.
        /// </summary>
        private readonly string _iniPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PRIDANEX GmbH\HRControl\";

        #region ParametersXML - handles reading and changing of the parameters
        /// <summary>
        /// One XML parameter adapter per file; the constructor sets only their file names.
        /// Algorithm parameters are keyed by each algorithm's Name and component parameters by
        /// chip-carrier name. Calibration data also holds the fiducial ROI corners and the last
        /// positioning index. The process adapter is written only through SaveProcessParameters.
        /// </summary>
        private readonly PridanexXmlParameterAdapter _generalParametersXml = new PridanexXmlParameterAdapter();
        private readonly PridanexXmlParameterAdapter _processParametersXml = new PridanexXmlParameterAdapter();
        private readonly PridanexXmlParameterAdapter _algorithmParametersXml = new PridanexXmlParameterAdapter();
        private readonly PridanexXmlParameterAdapter _calibrationDataXml = new PridanexXmlParameterAdapter();
        private readonly PridanexXmlParameterAdapter _componentParametersXml = new PridanexXmlParameterAdapter();

        #endregion
        #region paths for loading, saving and logging
        /// <summary>
        /// These path defaults are replaced during construction. InitParameterFileNamesAndPaths
        /// resets the calibration and template paths under the root folder. NextPositioning and
        /// InitResultsPaths then point the results and BottomToTop paths at the current numbered
        /// result folder.
        /// </summary>
        private string _positioningResultsPath = @"..\results\";
        private string _calibrationDataPath = @"..\";
        private string _bottomToTopTestImagePath = @"..\results\BottomToTop\";
        private string _matchingTemplatesPath = @"..\matchingTemplate\";

        /// <summary>
        /// Target folder of SaveImageToDisplay. LoadInspectionManagerParameters may replace it from
        /// the general parameters and creates the folder if it is missing. File names are appended
        /// directly, so the trailing backslash matters.
        /// </summary>
        private string _imageSavePath = @"C:\temp\";
        #endregion
        #region fields for the positioning log
        /// <summary>
        /// Only the file name is kept here. InitResultsPaths joins it to the current result folder,
        /// so the default full path in the next field is replaced once the first result folder has
        /// been set up.
        /// </summary>
        private string _positionLoggingFileName = "positionLog.csv";
        private string _positionLoggingFile = @"C:\temp\positionLog.csv";
        #endregion

        #region fields to save the positions detected during transformation matrix calibration
        /// <summary>
        /// Start and stop image points picked for the top-camera transformation-matrix calibration,
        /// in original image coordinates. The Save...Fiducial methods set them, and
        /// LoadCalibrationData reads them back with these numbers handed in as the standard values.
        /// The StartXx to StopYy getters expose them, and nothing else in this class reads them.
        /// </summary>
        int _startXx = 16;
        int _startXy = 30;
        int _stopXx = 415;
        int _stopXy = 995;
        int _startYx = 25;
        int _startYy = 25;
        int _stopYx = 1229;
        int _stopYy = 163;
        #endregion
        #region fields for calibration and camera parameters
        /// <summary>
        /// Both values are read from the "calibration top" section of the general parameters and
        /// are exposed only through PointsOnLine and Lines.
        /// </summary>
        private int _pointsOnLine = 50;  //distance between two points on the line
        private int _lines = 10;  //number of lines on the calibration image, odd numbers for symmetry reasons
        /// <summary>
        /// Camera limits read from the "camera parameters" section. This class only stores and
        /// exposes them.
        /// </summary>
        private int _maxPixelClock = 100;
        private int _maxFramerate = 100;
        #endregion
        #region fields for the width and height of the camera image
        /// <summary>
        /// Image size before SetImageDimensions runs. The centers are derived once here as half the
        /// size, 1280 * 0.5 = 640 and 1024 * 0.5 = 512, and SetImageDimensions recomputes them
        /// together with the size.
        /// </summary>
        private double _imageWidth = (double)1280;
        private double _imageHeight = (double)1024;
        private double _imageCenterX = (double)1280 * 0.5;
        private double _imageCenterY = (double)1024 * 0.5;
        #endregion

        #region fields for topCameraRoi
        /// <summary>
        /// Top fiducial ROI given as two corners plus the size of each ROI rectangle, in original
        /// image coordinates. The corners come from calibration data and the rectangle size from
        /// the general parameters. InitFiducialROIs hands all six values to the top overlay
        /// generator.
        /// </summary>
        int _topCameraRoiTopLeftCornerX = 198;
        int _topCameraRoiTopLeftCornerY = 116;
        int _topCameraRoiBottomRightCornerX = 1029;
        int _topCameraRoiBottomRightCornerY = 939;
        int _topCameraRoiRectangleSizeX = 50;
        int _topCameraRoiRectangleSizeY = 50;
        #endregion

        #region fields for bottomCameraRoi
        /// <summary>
        /// Bottom counterpart of the top ROI fields. The corners come from the "fiducial ROI
        /// bottom" section of the calibration data, and the rectangle size from the same section of
        /// the general parameters.
        /// </summary>
        int _bottomCameraRoiTopLeftCornerX = 169;
        int _bottomCameraRoiTopLeftCornerY = 60;
        int _bottomCameraRoiBottomRightCornerX = 1122;
        int _bottomCameraRoiBottomRightCornerY = 998;
        int _bottomCameraRoiRectangleSizeX = 50;
        int _bottomCameraRoiRectangleSizeY = 50;
        #endregion

        /// <summary>
        /// Matching mode passed to MatchTemplateExtendedAlgorithm2.SetMatchingMode at the end of
        /// LoadInspectionManagerParameters. What each value selects is decided inside that
        /// algorithm.
        /// </summary>
        private int _initialBestMatch = 1;



        #region Calibration visualizations
        /// <summary>
        /// Loaded from the general parameters and exposed through properties; this class does not
        /// act on them itself.
        /// </summary>
        private bool _showTopCalibrationVisualizations = true;
        private bool _showBottomCalibrationVisualizations = true;
        #endregion

        #region fields for motor movement parameters
        /// <summary>
        /// Read from the "motor rotation" section of the general parameters, with 1.975 handed in
        /// as the standard value.
        /// </summary>
        private double _rotationTransmissionRatio = 1.975;  //Driving ratio between drehmotor and drehtisch axis
        /// <summary>
        /// The motor shift is read from the general parameters, while the matching pixel shift on
        /// the next line is read from calibration data under the key pixelShift.
        /// </summary>
        private int _scaleEstimationMotorShift = 14000;  //fixed motor shift for zoom estimation
        private double _scaleEstimationPixelShift = 161.5;  //fixed image shift for zoom estimation
        /// <summary>
        /// Both distances are read from the "scale estimation" section of the calibration data and
        /// are only stored and exposed here.
        /// </summary>
        private double _topCameraDistanceToGlassInMm = 200;
        private double _bottomCameraDistanceToGlassInMm = 70;
        #endregion

        /// <summary>
        /// Raised with true after every display refresh in UpdateImageToDisplay, even when the
        /// visualization step threw. Subscribers read IplImageToDisplay to get the image.
        /// </summary>
        public event Action<bool> ImageToDisplayChanged;

        /// <summary>
        /// switch to use optical flow by default, use pixel only as fallback
        /// </summary>
        private bool _useOpticalFlowForTargetScaling = true;

        /// <summary>
        /// Read from the "scale estimation" section of the general parameters with 0.5 handed in as
        /// the standard value; this class only stores and exposes it.
        /// </summary>
        private double _minTargetCorrelationThreshold = 0.5;

        /// <summary>
        /// Read from calibration data under "scale estimation" with 1 handed in as the standard
        /// value.
        /// </summary>
        private double _liftComponentScaleFactor = 1;
        
        // positioning index
        private int _positioningIndex = -1;
        /// <summary>
        /// Upper bound for the positioning index, loaded from calibration data. NextPositioning
        /// wraps to 0 only once the index goes above this bound. With 10, the folders 0 through 10
        /// are reused in turn, eleven in all.
        /// </summary>
        private int _maxNumberOfPositioningResults = 10;

        // chip carrier
        private string _loadedChipCarrierName = "-";
        
        /// <summary>
        /// Private constructor; use the Instance method for creating/retrieving of the InspectionManager's instance.
        /// </summary>
        private InspectionManager()
        {
            // Algorithm names double as XML section names. SaveAlgorithmParameters and
            // LoadAlgorithmParameters store every parameter under algorithm.Name, so renaming any
            // of these strings moves that algorithm's stored parameters to a new section, and
            // existing files are no longer read for it.
            _generateOverlayTopAlgorithm.Name = "GenerateFiducialRoiAlgorithm for top camera";
            _renderOverlayTopAlgorithm.Name = "RenderFiducialRoiAlgorithm for top camera";
            _findFiducialTopAlgorithm.Name = "FindFiducialAlgorithm for top camera";
            
            _generateOverlayBottomAlgorithm.Name = "GenerateFiducialRoiAlgorithm for bottom camera";
            _renderOverlayBottomAlgorithm.Name = "RenderFiducialRoiAlgorithm for bottom camera";
            _findFiducialBottomAlgorithm.Name = "FindFiducialAlgorithm for bottom camera";

            _kappaEstimationAlgorithm.Name = "KappaEstimationAlgorithm";
            // The undistortion algorithms are built here rather than by field initializers because
            // each needs a distortion model and preallocated matrices. These are a 3x3 intrinsic
            // matrix and homography, 4x1 distortion coefficients and two 6x1 polynomial vectors,
            // all 64-bit single-channel. The top camera uses the Parametric model.
            _undistortionAlgorithmTop = new UndistortionAlgorithm();
            _undistortionAlgorithmTop.Parameters.DistortionModel = UndistortionAlgorithm.DistortionModelType.Parametric;
            _undistortionAlgorithmTop.Parameters.IntrinsicMatrix = new CvMat(3, 3, MatrixType.F64C1);
            _undistortionAlgorithmTop.Parameters.DistortionCoeffs = new CvMat(4, 1, MatrixType.F64C1);
            _undistortionAlgorithmTop.Parameters.PolynomialCoefficientsX = new CvMat(6, 1, MatrixType.F64C1);
            _undistortionAlgorithmTop.Parameters.PolynomialCoefficientsY = new CvMat(6, 1, MatrixType.F64C1);
            _undistortionAlgorithmTop.Parameters.Homography = new CvMat(3, 3, MatrixType.F64C1);
            _undistortionAlgorithmTop.Name = "UndistortionAlgorithm for top camera";

            // Same matrix shapes as the top camera, but with the KappaPlusPolynomial model.
            _undistortionAlgorithmBottom = new UndistortionAlgorithm();
            _undistortionAlgorithmBottom.Parameters.DistortionModel = UndistortionAlgorithm.DistortionModelType.KappaPlusPolynomial;
            _undistortionAlgorithmBottom.Parameters.IntrinsicMatrix = new CvMat(3, 3, MatrixType.F64C1);
            _undistortionAlgorithmBottom.Parameters.DistortionCoeffs = new CvMat(4, 1, MatrixType.F64C1);
            _undistortionAlgorithmBottom.Parameters.PolynomialCoefficientsX = new CvMat(6, 1, MatrixType.F64C1);
            _undistortionAlgorithmBottom.Parameters.PolynomialCoefficientsY = new CvMat(6, 1, MatrixType.F64C1);
            _undistortionAlgorithmBottom.Parameters.Homography = new CvMat(3, 3, MatrixType.F64C1);
            _undistortionAlgorithmBottom.Name = "UndistortionAlgorithm for bottom camera";

            // Third undistortion instance using the KappaPlusPolynomialScaled model. Like the
            // other two, its parameters are loaded from the calibration file, not from the
            // algorithm parameter file.
            _undistortionAlgorithmBottomLifted = new UndistortionAlgorithm();
            _undistortionAlgorithmBottomLifted.Parameters.DistortionModel = UndistortionAlgorithm.DistortionModelType.KappaPlusPolynomialScaled;
            _undistortionAlgorithmBottomLifted.Parameters.IntrinsicMatrix = new CvMat(3, 3, MatrixType.F64C1);
            _undistortionAlgorithmBottomLifted.Parameters.DistortionCoeffs = new CvMat(4, 1, MatrixType.F64C1);
            _undistortionAlgorithmBottomLifted.Parameters.PolynomialCoefficientsX = new CvMat(6, 1, MatrixType.F64C1);
            _undistortionAlgorithmBottomLifted.Parameters.PolynomialCoefficientsY = new CvMat(6, 1, MatrixType.F64C1);
            _undistortionAlgorithmBottomLifted.Parameters.Homography = new CvMat(3, 3, MatrixType.F64C1);
            _undistortionAlgorithmBottomLifted.Name = "UndistortionAlgorithm for bottom camera and lifted components";

            _calculateTransformationMatrixAlgorithm.Name = "CalculateTransformationMatrixAlgorithm";
            _virtualOverlayAlgorithm.Name = "Virtual overlay";
            _matchTemplateExtendedAlgorithm2.Name = "MatchTemplateExtended2";
            _matchWithForeknowledgeSubAlgorithm.Name = "MatchWithForeknowledgeSubAlgorithm";
            _createComponentTemplateAlgorithm.Name = "CreateComponentTemplateAlgorithm";
            _createTargetTemplateAlgorithm.Name = "CreateTargetTemplateAlgorithm";
            _findPickerAlgorithm.Name = "FindPickerAlgorithm";
            _imageToMotorConversionAlgorithm.Name = "ImageToMotorConversionAlgorithm";
            _createComponentRoiAlgorithm.Name = "CreateComponentRoiAlgorithm";
            _calculateImageShiftAlgorithm3.Name = "CalculateImageShiftAlgorithm3";
            _visualizationAlgorithm.Name = "VisualizationAlgorithm";
            _padRowAnalysisAlgorithm.Name = "PadRowAnalysisAlgorithm";
            _statisticalPinDetectionAlgorithm.Name = "StatisticalPinDetectionAlgorithm";
            _regionPinDetectionAlgorithm.Name = "FindPinModelRegionAlgorithm";
            _matchTemplateDownscaledAlgorithm.Name = "MatchTemplateDownscaledAlgorithm";
            _findBestBoardContrast.Name = "FindBestBoardContrast";
            _findBestComponentContrast.Name = "FindBestComponentContrast";
            _invertComponentImageAlgorithm.Name = "InvertComponentImageAlgorithm";
            _invertBoardImageAlgorithm.Name = "InvertBoardImageAlgorithm";

            // Gives statistical pin detection the same region detector that
            // RegionPinDetectionAlgorithm exposes and that LoadParametersOfEachAlgorithm loads, so
            // both refer to one instance.
            _statisticalPinDetectionAlgorithm.DetectPinRegionAlgo = _regionPinDetectionAlgorithm;

            //create path and filenames

            InitParameterFileNamesAndPaths();
        }

        /// <summary>
        /// Pushes the stored corner fields into the overlay generators. If it runs before
        /// LoadCalibrationData and LoadInspectionManagerParameters, it uses the field defaults. The
        /// bottom corners reach only the bottom overlay generator.
        /// </summary>
        public void InitFiducialROIs()
        {
            var tl = new CvPoint(_topCameraRoiTopLeftCornerX, _topCameraRoiTopLeftCornerY);
            var br = new CvPoint(_topCameraRoiBottomRightCornerX, _topCameraRoiBottomRightCornerY);
            _generateOverlayTopAlgorithm.InputTopLeftCorner = tl;
            _generateOverlayTopAlgorithm.InputBottomRightCorner = br;
            _generateOverlayTopAlgorithm.InputRoiRectangleSize = new CvSize(_topCameraRoiRectangleSizeX, _topCameraRoiRectangleSizeY);

            // The component ROI algorithm gets only the top corners. The Save...Corner methods do
            // not update it, so a corner changed there reaches it only on the next
            // InitFiducialROIs.
            _createComponentRoiAlgorithm.SetFiducialRoi(tl, br);

            var tlBottom = new CvPoint(_bottomCameraRoiTopLeftCornerX, _bottomCameraRoiTopLeftCornerY);
            var brBottom = new CvPoint(_bottomCameraRoiBottomRightCornerX, _bottomCameraRoiBottomRightCornerY);
            _generateOverlayBottomAlgorithm.InputTopLeftCorner = tlBottom;
            _generateOverlayBottomAlgorithm.InputBottomRightCorner = brBottom;
            _generateOverlayBottomAlgorithm.InputRoiRectangleSize = new CvSize(_bottomCameraRoiRectangleSizeX, _bottomCameraRoiRectangleSizeY);
        }

        /// <summary>
        /// Converts the stored double size to int with Convert.ToInt32, which rounds to the nearest
        /// integer (halves to even), and hands it to every algorithm that takes dimensions.
        /// SetImageDimensions changes only the fields, so this must run afterwards for a new size
        /// to reach the algorithms.
        /// </summary>
        public void InitImageDimensions()
        {
            int width = Convert.ToInt32(_imageWidth);
            int height = Convert.ToInt32(_imageHeight);

            _kappaEstimationAlgorithm.SetImageDimensions(width, height);
            _createComponentRoiAlgorithm.SetImageDimensions(width, height);

            _undistortionAlgorithmBottom.SetImageDimensions(width, height);
            _undistortionAlgorithmTop.SetImageDimensions(width, height);

            _calculateTransformationMatrixAlgorithm.SetImageDimensions(width, height);
            _visualizationAlgorithm.SetImageDimensions(width, height);
        }
        #region save calibration data

        /// <summary>
        /// Maps a display click back to original image coordinates through the visualization's
        /// reverse transform. It then updates the field, the top overlay generator and the
        /// in-memory calibration data under "fiducial ROI top". The three other corner methods
        /// follow the same steps.
        /// </summary>
        public void SaveTopCameraTopLeftCorner(int x, int y)
        {
            var trans = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(x, y);
            _topCameraRoiTopLeftCornerX = trans.X;
            _topCameraRoiTopLeftCornerY = trans.Y;
            _generateOverlayTopAlgorithm.InputTopLeftCorner = trans;
            Trace.WriteInfo("SaveTopCameraTopLeftCorner: " + trans.X + " , " + trans.Y);

            SaveCalibrationParameter("fiducial ROI top", "topCameraRoiTopLeftCornerX", _topCameraRoiTopLeftCornerX);
            SaveCalibrationParameter("fiducial ROI top", "topCameraRoiTopLeftCornerY", _topCameraRoiTopLeftCornerY);
        }
        /// <summary>
        /// Stored independently of the top-left corner; each corner is written under its own
        /// calibration key, so either one can be re-picked alone.
        /// </summary>
        public void SaveTopCameraBottomRightCorner(int x, int y)
        {
            var trans = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(x, y);
            _topCameraRoiBottomRightCornerX = trans.X;
            _topCameraRoiBottomRightCornerY = trans.Y;
            _generateOverlayTopAlgorithm.InputBottomRightCorner = trans;
            Trace.WriteInfo("SaveTopCameraBottomRightCorner: " + trans.X + " , " + trans.Y);


            SaveCalibrationParameter("fiducial ROI top", "topCameraRoiBottomRightCornerX", _topCameraRoiBottomRightCornerX);
            SaveCalibrationParameter("fiducial ROI top", "topCameraRoiBottomRightCornerY", _topCameraRoiBottomRightCornerY);
        }
        /// <summary>
        /// Bottom-camera version of the corner save. It writes to the bottom overlay generator and
        /// to the "fiducial ROI bottom" section.
        /// </summary>
        public void SaveBottomCameraTopLeftCorner(int x, int y)
        {
            var trans = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(x, y);
            _bottomCameraRoiTopLeftCornerX = trans.X;
            _bottomCameraRoiTopLeftCornerY = trans.Y;
            _generateOverlayBottomAlgorithm.InputTopLeftCorner = trans;
            Trace.WriteInfo("SaveBottomCameraTopLeftCorner: " + trans.X + " , " + trans.Y);


            SaveCalibrationParameter("fiducial ROI bottom", "bottomCameraRoiTopLeftCornerX", _bottomCameraRoiTopLeftCornerX);
            SaveCalibrationParameter("fiducial ROI bottom", "bottomCameraRoiTopLeftCornerY", _bottomCameraRoiTopLeftCornerY);
        }
        /// <summary>
        /// Bottom-right counterpart of SaveBottomCameraTopLeftCorner, with the same mapping and the
        /// same section.
        /// </summary>
        public void SaveBottomCameraBottomRightCorner(int x, int y)
        {
            var trans = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(x, y);
            _bottomCameraRoiBottomRightCornerX = trans.X;
            _bottomCameraRoiBottomRightCornerY = trans.Y;
            _generateOverlayBottomAlgorithm.InputBottomRightCorner = trans;
            Trace.WriteInfo("SaveBottomCameraBottomRightCorner: " + trans.X + " , " + trans.Y);


            SaveCalibrationParameter("fiducial ROI bottom", "bottomCameraRoiBottomRightCornerX", _bottomCameraRoiBottomRightCornerX);
            SaveCalibrationParameter("fiducial ROI bottom", "bottomCameraRoiBottomRightCornerY", _bottomCameraRoiBottomRightCornerY);
        }

        /// <summary>
        /// save calibration data
        /// </summary>
        /// <param name="x">x coordinate of start x position</param>
        /// <param name="y">y coordinate of start x position</param>
        public void SaveTopCalibrationStartX_TopLeftFiducial(int x, int y)
        {
            // The point must be in original image space, because LoadCalibrationData restores it
            // as raw numbers and the StartXx getters return it without any display transform.
            var trans = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(x, y);
            _startXx = trans.X;
            _startXy = trans.Y;
            SaveCalibrationParameter("calibration top", "startX_X", _startXx);
            SaveCalibrationParameter("calibration top", "startX_Y", _startXy);
        }

        /// <summary>
        /// save calibration data
        /// </summary>
        /// <param name="x">x coordinate of stop x position</param>
        /// <param name="y">y coordinate of stop x position</param>
        public void SaveTopCalibrationStopX_TopLeftFiducial(int x, int y)
        {
            // Stop point of the first calibration line, stored under stopX_X and stopX_Y in
            // "calibration top".
            var trans = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(x, y);
            _stopXx = trans.X;
            _stopXy = trans.Y;
            SaveCalibrationParameter("calibration top", "stopX_X", _stopXx);
            SaveCalibrationParameter("calibration top", "stopX_Y", _stopXy);
        }

        /// <summary>
        /// save calibration data
        /// </summary>
        /// <param name="x">x coordinate of start y position</param>
        /// <param name="y">y coordinate of start y position</param>
        public void SaveTopCalibrationStartY_TopRightFiducial(int x, int y)
        {
            // Start point of the second calibration line, stored under startY_X and startY_Y.
            var trans = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(x, y);
            _startYx = trans.X;
            _startYy = trans.Y;
            SaveCalibrationParameter("calibration top", "startY_X", _startYx);
            SaveCalibrationParameter("calibration top", "startY_Y", _startYy);
        }

        /// <summary>
        /// save calibration data
        /// </summary>
        /// <param name="x">x coordinate of stop y position</param>
        /// <param name="y">y coordinate of stop y position</param>
        public void SaveTopCalibrationStopY_TopRightFiducial(int x, int y)
        {
            // Stop point of the second calibration line, stored under stopY_X and stopY_Y.
            var trans = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(x, y);
            _stopYx = trans.X;
            _stopYy = trans.Y;
            SaveCalibrationParameter("calibration top", "stopY_X", _stopYx);
            SaveCalibrationParameter("calibration top", "stopY_Y", _stopYy);
        }
        #endregion

        /// <summary>
        /// Dimensions go in before the ROIs, so CreateComponentRoiAlgorithm has both its size and
        /// its fiducial ROI before InitFiducialRect runs. ResetTargetRoi comes last and replaces
        /// any earlier target ROI with the full camera frame.
        /// </summary>
        public void InitAfterParameterLoading()
        {
            InitImageDimensions();
            InitFiducialROIs();

            _createComponentRoiAlgorithm.InitFiducialRect();

            ResetTargetRoi();
        }

        /// <summary>
        /// Converts both display points to original image space and builds a rectangle from them.
        /// For example, if tl maps to (100,50) and br to (300,250), the ROI is at (100,50) with
        /// width 200 and height 200. The second point is expected to map right of and below the
        /// first; otherwise width or height comes out zero or negative.
        /// </summary>
        public void SetTargetRoi(int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
        {
            var tl = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(topLeftX, topLeftY);
            var br = _visualizationAlgorithm.ReverseTransformPointToOriginalImageSpace(bottomRightX, bottomRightY);
            var width = br.X - tl.X;
            var height = br.Y - tl.Y;

            _targetRoi = new CvRect(tl.X, tl.Y, width, height);

            // The same rectangle goes to both template matchers and, as the image ROI, to the
            // shift calculation, and then into the positioning log, so all four stay in step. The
            // TargetRoi property setter does none of this.
            _matchTemplateDownscaledAlgorithm.TargetRoi = _targetRoi;
            _matchTemplateExtendedAlgorithm2.TargetRoi = _targetRoi;
            _calculateImageShiftAlgorithm3.ImageRoi = _targetRoi;

            SaveTargetRoiInPositioningLog();
        }

        public void ResetTargetRoi()
        {
            // The full frame comes from Cam1's configured resolution, not from ImageWidth and
            // ImageHeight, so the two can differ.
            var res = Engine.Instance.Cam1.UEye2Parameter.Resolution;
            _targetRoi = new CvRect(0, 0, res.Width, res.Height);

            _matchTemplateDownscaledAlgorithm.TargetRoi = _targetRoi;
            _matchTemplateExtendedAlgorithm2.TargetRoi = _targetRoi;
            _calculateImageShiftAlgorithm3.ImageRoi = _targetRoi;
            
            SaveTargetRoiInPositioningLog();
        }

        /// <summary>
        /// Copies the current ROI into the current positioning log. NextPositioning replaces the
        /// log with a new object, so the ROI shows up in the new log only after SetTargetRoi or
        /// ResetTargetRoi runs again.
        /// </summary>
        private void SaveTargetRoiInPositioningLog()
        {
            _positioningLog.TargetRoiLeft = _targetRoi.Left;
            _positioningLog.TargetRoiTop = _targetRoi.Top;
            _positioningLog.TargetRoiWidth = _targetRoi.Width;
            _positioningLog.TargetRoiHeight = _targetRoi.Height;
        }

        #region get and set for the needed fields
        /// <summary>
        /// The instance comes from a static readonly initializer and so exists before the type is
        /// first used. Because the constructor reads the positioning index and creates a result
        /// folder, that first use already touches the disk.
        /// </summary>
        public static InspectionManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public string IniPath
        {
            get
            {
                return _iniPath;
            }
        }

        public double ImageWidth
        {
            get
            {
                return _imageWidth;
            }
        }

        public double ImageHeight
        {
            get
            {
                return _imageHeight;
            }
        }

        /// <summary>
        /// Uses the same Convert.ToInt32 rounding as InitImageDimensions, so both give the same
        /// integer size.
        /// </summary>
        public int GetImageWidth()
        {
            return Convert.ToInt32(_imageWidth);
        }

        public int GetImageHeight()
        {
            return Convert.ToInt32(_imageHeight);
        }

        public double ImageCenterX
        {
            get
            {
                return _imageCenterX;
            }
        }

        public double ImageCenterY
        {
            get
            {
                return _imageCenterY;
            }
        }

        public string ImageSavePath
        {
            get
            {
                return _imageSavePath;
            }
        }

        public int PointsOnLine
        {
            get
            {
                return _pointsOnLine;
            }
        }

        public int Lines
        {
            get
            {
                return _lines;
            }
        }

        public int StartXx
        {
            get
            {
                return _startXx;
            }
        }

        public int StartXy
        {
            get
            {
                return _startXy;
            }
        }

        public int StopXx
        {
            get
            {
                return _stopXx;
            }
        }

        public int StopXy
        {
            get
            {
                return _stopXy;
            }
        }

        public int StartYx
        {
            get
            {
                return _startYx;
            }
        }

        public int StartYy
        {
            get
            {
                return _startYy;
            }
        }

        public int StopYx
        {
            get
            {
                return _stopYx;
            }
        }

        public int StopYy
        {
            get
            {
                return _stopYy;
            }
        }

        public string BottomToTopTestImagePath
        {
            get
            {
                return _bottomToTopTestImagePath;
            }

            set
            {
                _bottomToTopTestImagePath = value;
            }
        }

        /// <summary>
        /// The setter only replaces the field; unlike SetTargetRoi, it reaches neither the
        /// matchers, the shift calculation nor the positioning log.
        /// </summary>
        public CvRect TargetRoi
        {
            get { return _targetRoi; }
            set { _targetRoi = value; }
        }

        public FindFiducialAlgorithm FindFiducialTopAlgorithm
        {
            get
            {
                return _findFiducialTopAlgorithm;
            }
        }
        public FindFiducialAlgorithm FindFiducialBottomAlgorithm
        {
            get
            {
                return _findFiducialBottomAlgorithm;
            }
        }

        private readonly RenderFiducialRoiAlgorithm _renderOverlayBottomAlgorithm = new RenderFiducialRoiAlgorithm();
        public RenderFiducialRoiAlgorithm RenderOverlayBottomAlgorithm
        {
            get
            {
                return _renderOverlayBottomAlgorithm;
            }
        }

        private readonly GenerateFiducialRoiAlgorithm _generateOverlayBottomAlgorithm = new GenerateFiducialRoiAlgorithm();
        public GenerateFiducialRoiAlgorithm GenerateOverlayBottomAlgorithm
        {
            get
            {
                return _generateOverlayBottomAlgorithm;
            }
        }

        private readonly RenderFiducialRoiAlgorithm _renderOverlayTopAlgorithm = new RenderFiducialRoiAlgorithm();
        public RenderFiducialRoiAlgorithm RenderOverlayTopAlgorithm
        {
            get
            {
                return _renderOverlayTopAlgorithm;
            }
        }

        private readonly GenerateFiducialRoiAlgorithm _generateOverlayTopAlgorithm = new GenerateFiducialRoiAlgorithm();
        public GenerateFiducialRoiAlgorithm GenerateOverlayTopAlgorithm
        {
            get
            {
                return _generateOverlayTopAlgorithm;
            }
        }

        public CalculateTransformationMatrixAlgorithm CalculateTransformationMatrixAlgorithm
        {
            get
            {
                return _calculateTransformationMatrixAlgorithm;
            }
        }

        public MatchTemplateExtendedAlgorithm2 MatchTemplateExtendedAlgorithm2
        {
            get
            {
                return _matchTemplateExtendedAlgorithm2;
            }
        }
        
        public MatchWithForeknowledgeSubAlgorithm MatchWithForeknowledgeSubAlgorithm
        {
            get
            {
                return _matchWithForeknowledgeSubAlgorithm;
            }
        }

        public CreateTargetTemplateAlgorithm CreateTargetTemplateAlgorithm
        {
            get
            {
                return _createTargetTemplateAlgorithm;
            }
        }

        public CreateCompTemplateAlgorithm CreateComponentTemplateAlgorithm
        {
            get
            {
                return _createComponentTemplateAlgorithm;
            }
        }

        public FindBestContrastImageAlgorithm FindBestComponentContrast
        {
            get
            {
                return _findBestComponentContrast;
            }
        }

        public FindBestContrastImageAlgorithm FindBestBoardContrast
        {
            get
            {
                return _findBestBoardContrast;
            }
        }

        public InvertImageAlgorithm InvertComponentImageAlgorithm
        {
            get
            {
                return _invertComponentImageAlgorithm;
            }
        }

        public InvertImageAlgorithm InvertBoardImageAlgorithm
        {
            get
            {
                return _invertBoardImageAlgorithm;
            }
        }
        #endregion

        /// <summary>
        /// Updates the image in the processing window.
        /// </summary>
        private void UpdateImageToDisplay()
        {
            // A failed render is traced and swallowed. _iplImageToDisplay then keeps its previous
            // output, and the event below is still raised, so the window redraws either way.
            try
            {
                _visualizationAlgorithm.Execute();
                _iplImageToDisplay = _visualizationAlgorithm.OutputImage;
            }
            catch (Exception ex)
            {
                Trace.Write(TraceTypes.Error, "Error occured in VisualizationAlgorithm");
                Trace.Write(ex);
            }
            OnImageToDisplayChanged(true);
        }

        /// <summary>
        /// Sets a new zoom factor for the displayed image.
        /// </summary>
        /// <param name="zoomFactor">New zoom factor.</param>
        public void SetImageToDisplayZoomFactor(float zoomFactor)
        {
            // Re-renders immediately, so the window shows the new zoom without waiting for a new
            // input image.
            _visualizationAlgorithm.ZoomFactor = zoomFactor;
            UpdateImageToDisplay();
        }

        /// <summary>
        /// Sets new display dimensions (called from processing window when it has been resized).
        /// </summary>
        /// <param name="width">New display width.</param>
        /// <param name="height">New display height.</param>
        public void SetImageToDisplayWindowDimensions(int width, int height)
        {
            // Zero or negative sizes are ignored, so the visualization keeps its last window size.
            if (width > 0 && height > 0)
            {
                Trace.WriteInfo("SetImageToDisplayWindowDimensions realWindowWidth: " + width);
                Trace.WriteInfo("SetImageToDisplayWindowDimensions realWindowHeight: " + height);
                
                _visualizationAlgorithm.SetWindowDimensions(width, height);
                UpdateImageToDisplay();
            }
        }

        /// <summary>
        /// Sets the rotation value at which the image shall be displayed.
        /// </summary>
        /// <param name="rotation">Rotation value in 90°.</param>
        public void SetImageToDisplayRotation(int rotation)
        {
            // The requested quarter-turn count is added to RotationOffset before the cast. For
            // example, a request of 1 with an offset of 1 becomes RotationType value 2.
            // LoadInspectionManagerParameters sets the rotation from the offset alone, which
            // equals a request of 0.
            _visualizationAlgorithm.Rotation = (VisualizationAlgorithm.RotationType)(rotation + _rotationOffset);
            UpdateImageToDisplay();
        }

        /// <summary>
        /// Sets the image size values to the size of the first top board image and saves also the center coordinates.
        /// </summary>
        /// <param name="width">Board image's width.</param>
        /// <param name="height">Board image's height.</param>
        public void SetImageDimensions(int width, int height)
        {
            // Only the fields change; InitImageDimensions must follow to hand the new size to the
            // algorithms. For example, 1280 by 1024 gives centers of 640 and 512.
            _imageWidth = width;
            _imageHeight = height;

            _imageCenterX = _imageWidth * 0.5;
            _imageCenterY = _imageHeight * 0.5;
        }

        /// <summary>
        /// The positions of the fiducials of the bottom camera.
        /// </summary>
        public CvPoint2D32f[] FiducialBottomPositions { get; set; }

        /// <summary>
        /// The positions of the fiducials of the top camera.
        /// </summary>
        public CvPoint3D32f[] FiducalTopPositions { get; set; }

        public KappaEstimationAlgorithm KappaEstimationAlgorithm
        {
            get { return _kappaEstimationAlgorithm; }
        }

        public UndistortionAlgorithm UndistortionAlgorithmTop
        {
            get { return _undistortionAlgorithmTop; }
        }

        public UndistortionAlgorithm UndistortionAlgorithmBottom
        {
            get { return _undistortionAlgorithmBottom; }
        }

        public UndistortionAlgorithm UndistortionAlgorithmBottomLifted
        {
            get { return _undistortionAlgorithmBottomLifted; }
        }

        public VirtualOverlayAlgorithm VirtualOverlayAlgorithm
        {
            get { return _virtualOverlayAlgorithm; }
        }

        public CreateComponentRoiAlgorithm CreateComponentRoiAlgorithm
        {
            get { return _createComponentRoiAlgorithm; }
        }

        public VisualizationAlgorithm VisualizationAlgorithm
        {
            get { return _visualizationAlgorithm; }
        }

        public FindPickerAlgorithm FindPickerAlgorithm
        {
            get { return _findPickerAlgorithm; }
        }

        public ImageToMotorConversionAlgorithm ImageToMotorConversionAlgorithm
        {
            get { return _imageToMotorConversionAlgorithm; }
        }

        public CalculateImageShiftAlgorithm3 CalculateImageShiftAlgorithm3
        {
            get { return _calculateImageShiftAlgorithm3; }
        }

        public PadRowAnalysisAlgorithm PadRowAnalysisAlgorithm
        {
            get { return _padRowAnalysisAlgorithm; }
        }

        public StatisticalPinDetectionAlgorithm StatisticalPinDetectionAlgorithm
        {
            get { return _statisticalPinDetectionAlgorithm; }
        }

        public FindPinModelAlgorithmRegion RegionPinDetectionAlgorithm
        {
            get { return _regionPinDetectionAlgorithm; }
        }

        public MatchTemplateDownscaledAlgorithm MatchTemplateDownscaledAlgorithm
        {
            get { return _matchTemplateDownscaledAlgorithm; }
        }

        public int MaxPixelClock
        {
            get { return _maxPixelClock; }
        }

        public int MaxFramerate
        {
            get { return _maxFramerate; }
        }

        public double FactorRotationAngleToMotorPhi { get; set; }

        public double RotationTransmissionRatio
        {
            get { return _rotationTransmissionRatio; }
            set { _rotationTransmissionRatio = value; }
        }

        public PridanexXmlParameter GeneralParametersXml
        {
            get
            {
                return _generalParametersXml.PridanexParameter;
            }
        }

        public PridanexXmlParameter ProcessParametersXml
        {
            get
            {
                return _processParametersXml.PridanexParameter;
            }
        }

        public PridanexXmlParameter CalibrationDataXml
        {
            get
            {
                return _calibrationDataXml.PridanexParameter;
            }
        }

        public bool ShowTopCalibrationVisualizations
        {
            get
            {
                return _showTopCalibrationVisualizations;
            }

            set
            {
                _showTopCalibrationVisualizations = value;
            }
        }

        public bool ShowBottomCalibrationVisualizations
        {
            get
            {
                return _showBottomCalibrationVisualizations;
            }

            set
            {
                _showBottomCalibrationVisualizations = value;
            }
        }

        public int TopCameraRoiTopLeftCornerX
        {
            get
            {
                return _topCameraRoiTopLeftCornerX;
            }

            set
            {
                _topCameraRoiTopLeftCornerX = value;
            }
        }

        public int TopCameraRoiTopLeftCornerY
        {
            get
            {
                return _topCameraRoiTopLeftCornerY;
            }

            set
            {
                _topCameraRoiTopLeftCornerY = value;
            }
        }

        public int TopCameraRoiBottomRightCornerX
        {
            get
            {
                return _topCameraRoiBottomRightCornerX;
            }

            set
            {
                _topCameraRoiBottomRightCornerX = value;
            }
        }

        public int TopCameraRoiBottomRightCornerY
        {
            get
            {
                return _topCameraRoiBottomRightCornerY;
            }

            set
            {
                _topCameraRoiBottomRightCornerY = value;
            }
        }

        public IplImage IplImageToDisplay
        {
            get
            {
                return _iplImageToDisplay;
            }

            set
            {
                // The setter feeds the visualization's input, while the getter returns the
                // rendered output, so reading back gives a different image than was set. A null
                // value is ignored and the previous input stays.
                if (value != null)
                {
                    _visualizationAlgorithm.InputImage = value;
                    UpdateImageToDisplay();
                }
            }
        }

        /// <summary>
        /// the fixeds motor shift used for zoom estimation of the board and the target
        /// </summary>
        public int ScaleEstimationMotorShift
        {
            get
            {
                return _scaleEstimationMotorShift;
            }

            set
            {
                _scaleEstimationMotorShift = value;
            }
        }

        /// <summary>
        /// fixed pixel shift resulting from a fixed motor shift for zoom estimation
        /// </summary>
        public double ScaleEstimationPixelShift
        {
            get
            {
                return _scaleEstimationPixelShift;
            }

            set
            {
                _scaleEstimationPixelShift = value;
            }
        }

        public bool UseOpticalFlowForTargetScaling
        {
            get
            {
                return _useOpticalFlowForTargetScaling;
            }

            set
            {
                _useOpticalFlowForTargetScaling = value;
            }
        }

        /// <summary>
        /// distance from top camera sensor to glass in mm
        /// </summary>
        public double TopCameraDistanceToGlassInMM
        {
            get
            {
                return _topCameraDistanceToGlassInMm;
            }

            set
            {
                _topCameraDistanceToGlassInMm = value;
            }
        }


        /// <summary>
        /// distance from bottom camera sensor to glass in mm
        /// </summary>
        public double BottomCameraDistanceToGlassInMM
        {
            get
            {
                return _bottomCameraDistanceToGlassInMm;
            }

            set
            {
                _bottomCameraDistanceToGlassInMm = value;
            }
        }

        public double TopCamPixelToMotorFactor
        {
            get
            {
                return _topCamPixelToMotorFactor;
            }

            set
            {
                _topCamPixelToMotorFactor = value;
            }
        }

        public double MinTargetCorrelationThreshold
        {
            get
            {
                return _minTargetCorrelationThreshold;
            }

            set
            {
                _minTargetCorrelationThreshold = value;
            }
        }

        /// <summary>
        /// set from the calibration data, a factor to downscale images of lifted components
        /// </summary>
        public double LiftComponentScaleFactor
        {
            get
            {
                return _liftComponentScaleFactor;
            }
            // Read from calibration data by LoadCalibrationData; the setter changes only this
            // field.
            set
            {
                _liftComponentScaleFactor = value;
            }
        }

        public double PickerOnGlassScale
        {
            get
            {
                return _pickerOnGlassScale;
            }

            set
            {
                _pickerOnGlassScale = value;
            }
        }

        public string PositioningResultsPath
        {
            get
            {
                return _positioningResultsPath;
            }

            set
            {
                _positioningResultsPath = value;
            }
        }

        public string CalibrationDataPath
        {
            get
            {
                return _calibrationDataPath;
            }

            set
            {
                _calibrationDataPath = value;
            }
        }

        public string MatchingTemplatesPath
        {
            get
            {
                return _matchingTemplatesPath;
            }

            set
            {
                _matchingTemplatesPath = value;
            }
        }

        public string PositionLogFile
        {
            get
            {
                // Follows the current result folder, because InitResultsPaths rebuilds it at each
                // NextPositioning.
                return _positionLoggingFile;
            }
        }

        public int RotationOffset
        {
            get
            {
                return _rotationOffset;
            }

            // Only stores the value; the display picks it up the next time
            // SetImageToDisplayRotation runs.
            set
            {
                _rotationOffset = value;
            }
        }

        public PositioningLog PositioningLog
        {
            get
            {
                return _positioningLog;
            }
            // Replaces the object that SaveTargetRoiInPositioningLog and SavePositioningLog write
            // to. NextPositioning overwrites it again with a new log.
            set
            {
                _positioningLog = value;
            }
        }

        public string LoadedChipCarrierName
        {
            get
            {
                return _loadedChipCarrierName;
            }

            set
            {
                _loadedChipCarrierName = value;
            }
        }

        /// <summary>
        /// The first value is read from calibration data under "scale estimation", the second is
        /// computed by InitPickerOnGlassScale, and the third comes from the general parameters.
        /// </summary>
        private double _topCamPixelToMotorFactor;
        private double _pickerOnGlassScale;
        private int _rotationOffset;

        /// <summary>
        /// An empty rectangle until ResetTargetRoi or SetTargetRoi runs.
        /// </summary>
        private CvRect _targetRoi;

        /// <summary>
        /// Set at the end of every NextPositioning, the first time during construction.
        /// </summary>
        private PositioningLog _positioningLog;

        /// <summary>
        /// Snapshots of the contrast settings taken in LoadParametersOfEachAlgorithm.
        /// LoadChipCarrierFilter restores from them when a carrier has no override. Before that
        /// first load they are null and nothing is restored.
        /// </summary>
        private FindBestContrastHardwareSettings _findBestComponentContrastSettings;
        private FindBestContrastHardwareSettings _findBestBoardContrastSettings;

        #region algorithms as container elements

        /// <summary>
        /// Instance field initializers run before the constructor body, so these algorithms already
        /// exist when the constructor assigns their names.
        /// </summary>
        private readonly FindFiducialAlgorithm _findFiducialTopAlgorithm = new FindFiducialAlgorithm();
        private readonly FindFiducialAlgorithm _findFiducialBottomAlgorithm = new FindFiducialAlgorithm();
        private readonly KappaEstimationAlgorithm _kappaEstimationAlgorithm = new KappaEstimationAlgorithm();
        private readonly UndistortionAlgorithm _undistortionAlgorithmTop;
        private readonly UndistortionAlgorithm _undistortionAlgorithmBottom;
        private readonly UndistortionAlgorithm _undistortionAlgorithmBottomLifted;
        
        private readonly CalculateTransformationMatrixAlgorithm _calculateTransformationMatrixAlgorithm = new CalculateTransformationMatrixAlgorithm();
        private readonly FindPickerAlgorithm _findPickerAlgorithm = new FindPickerAlgorithm();
        private readonly ImageToMotorConversionAlgorithm _imageToMotorConversionAlgorithm = new ImageToMotorConversionAlgorithm();
        private readonly VirtualOverlayAlgorithm _virtualOverlayAlgorithm = new VirtualOverlayAlgorithm();
        private readonly CreateComponentRoiAlgorithm _createComponentRoiAlgorithm = new CreateComponentRoiAlgorithm();
        private readonly CalculateImageShiftAlgorithm3 _calculateImageShiftAlgorithm3 = new CalculateImageShiftAlgorithm3();
        private readonly MatchTemplateExtendedAlgorithm2 _matchTemplateExtendedAlgorithm2 = new MatchTemplateExtendedAlgorithm2();
        private readonly PadRowAnalysisAlgorithm _padRowAnalysisAlgorithm = new PadRowAnalysisAlgorithm();
        private readonly StatisticalPinDetectionAlgorithm _statisticalPinDetectionAlgorithm = new StatisticalPinDetectionAlgorithm();
        private readonly MatchTemplateDownscaledAlgorithm _matchTemplateDownscaledAlgorithm = new MatchTemplateDownscaledAlgorithm();
        private readonly FindPinModelAlgorithmRegion _regionPinDetectionAlgorithm = new FindPinModelAlgorithmRegion();
        private readonly MatchWithForeknowledgeSubAlgorithm _matchWithForeknowledgeSubAlgorithm = new MatchWithForeknowledgeSubAlgorithm();
        private readonly CreateCompTemplateAlgorithm _createComponentTemplateAlgorithm = new CreateCompTemplateAlgorithm();
        private readonly CreateTargetTemplateAlgorithm _createTargetTemplateAlgorithm = new CreateTargetTemplateAlgorithm();
        private readonly FindBestContrastImageAlgorithm _findBestComponentContrast = new FindBestContrastImageAlgorithm();
        private readonly FindBestContrastImageAlgorithm _findBestBoardContrast = new FindBestContrastImageAlgorithm();
        private readonly InvertImageAlgorithm _invertComponentImageAlgorithm = new InvertImageAlgorithm();
        private readonly InvertImageAlgorithm _invertBoardImageAlgorithm = new InvertImageAlgorithm();

        /// <summary>
        /// Its parameters are not read through the parameter dictionary.
        /// LoadVisualizationAlgorithmParameters loads them property by property.
        /// </summary>
        private readonly VisualizationAlgorithm _visualizationAlgorithm = new VisualizationAlgorithm();

        #endregion

        #region fields

        /// <summary>
        /// Last rendered output, null until the first successful render.
        /// </summary>
        private IplImage _iplImageToDisplay = null;

        #endregion

        #region functions

        /// <summary>
        /// Raises the ImageToDisplayChanged event.
        /// </summary>
        public void OnImageToDisplayChanged(bool b)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value,
            // even if a handler is removed in between.
            Action<bool> handler = this.ImageToDisplayChanged;
            if (handler != null)
            {
                handler(b);
            }
        }

        /// <summary>
        /// save the current image to the folder at image_SavePath
        /// </summary>
        public void SaveImageToDisplay()
        {
            // Takes the original image, not the zoomed or rotated display output. The file name is
            // stamped to the second, so two saves within the same second write to the same name.
            IplImage img = _visualizationAlgorithm.GetOriginalImage();
            img.SaveImage(_imageSavePath + "img" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".bmp");

            if (this.PositioningResultsPath != null)
            {
                // A second copy goes into the MatchTemplate subfolder of the current result
                // folder, which InitResultsPaths creates.
                img.SaveImage(PositioningResultsPath + "/MatchTemplate/img" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".bmp");
            }
            
            // Keeps img reachable until both saves have finished.
            GC.KeepAlive(img);
        }

        /// <summary>
        /// create 2 lists containing matching top and bottom fiducials
        /// </summary>
        /// <param name="ptsBottom">corresponding real world bottom coordinates</param>
        /// <param name="ptsTop">corresponding real world top coordinates</param>
        public void CreateTwoListsOfCorrespondingTopAndBottomFiducials(out List<CvPoint2D64f> ptsBottom, out List<CvPoint2D64f> ptsTop)
        {
            #region initialize
            ptsBottom = new List<CvPoint2D64f>();
            ptsTop = new List<CvPoint2D64f>();
            #endregion

            // Each OutputCenters entry is nullable; a null slot marks a fiducial that was not
            // found.
            int bottomFiducialCount = FindFiducialBottomAlgorithm.OutputCenters.Count;
            int topFiducialCount = FindFiducialTopAlgorithm.OutputCenters.Count;

            // Pairing is limited to the shorter of the two lists.
            int fiducialCount = Math.Min(bottomFiducialCount, topFiducialCount);

            int foundBottomFiducials = 0;
            int foundTopFiducials = 0;

            // This first pass only counts found fiducials for the trace lines below; it does not
            // affect the result.
            for (int i = 0; i < fiducialCount; i++)
            {
                if (FindFiducialBottomAlgorithm.OutputCenters[i] != null)
                {
                    foundBottomFiducials++;
                }

                if (FindFiducialTopAlgorithm.OutputCenters[i] != null)
                {
                    foundTopFiducials++;
                }
            }

            Trace.WriteInfo("Found Fiducials top: " + foundTopFiducials);
            Trace.WriteInfo("Found Fiducials bottom: " + foundBottomFiducials);

            // Example: 4 top centers and 3 bottom centers with bottom slot 1 null give
            // fiducialCount 3. Only indices 0 and 2 are paired, so each list ends with 2 entries.
            for (int topFiducialIndex = 0; topFiducialIndex < fiducialCount; topFiducialIndex++)
            {
                // The bottom index equals the top index, so slot i of one camera pairs with slot i
                // of the other.
                int bottomFiducialIndex = GetCorrespondingBottomFiducialIndex(topFiducialIndex);

                if (// first check if the indices are available
                    topFiducialIndex < topFiducialCount &&
                    bottomFiducialIndex < bottomFiducialCount)
                {
                    if (// now check if the center values exist
                        FindFiducialTopAlgorithm.OutputCenters[topFiducialIndex] != null &&
                        FindFiducialBottomAlgorithm.OutputCenters[bottomFiducialIndex] != null)
                    {
                        // Both points are added in the same branch, so the lists keep the same
                        // length and ptsTop[k] always matches ptsBottom[k].
                        ptsTop.Add(FindFiducialTopAlgorithm.OutputCenters[topFiducialIndex].Value);
                        ptsBottom.Add(FindFiducialBottomAlgorithm.OutputCenters[bottomFiducialIndex].Value);
                    }
                }
            }
        }

        /// <summary>
        /// determine the corresponding bottom fiducial index for the top camera fiducial
        /// </summary>
        /// <param name="topIndex">top camera fiducial index</param>
        /// <returns>bottom camera fiducial index</returns>
        private int GetCorrespondingBottomFiducialIndex(int topIndex)
        {
            // Returns the top index unchanged.
            int bottomIndex = topIndex;
            return bottomIndex;
        }

        public void Dispose()
        {
        }

        #region init
        private void InitParameterFileNamesAndPaths()
        {
            DorviTro.Core.Diagnostics.Trace.WriteInfo("InitParameterFileNamesAndPaths");


            // Parameter files have no extension and sit directly in the root folder, except
            // calibration, which lives in the CalibrationData subfolder. CopyParameterFiles later
            // copies these same file names.
            _algorithmParametersXml.PridanexParameter.Name = _iniPath + "AlgorithmParameters";
            _processParametersXml.PridanexParameter.Name = _iniPath + "ProcessParameters";
            _generalParametersXml.PridanexParameter.Name = _iniPath + "GeneralParameters";
            _componentParametersXml.PridanexParameter.Name = _iniPath + "ComponentParameters";
            _calibrationDataPath = _iniPath + "CalibrationData\\";
            _calibrationDataXml.PridanexParameter.Name = _calibrationDataPath + "Calibration";
            _matchingTemplatesPath = _iniPath + "MatchingTemplates\\";

            // The image-to-motor conversion algorithm is given the calibration folder as its save
            // path.
            _imageToMotorConversionAlgorithm.SavePath = _calibrationDataPath;
            
            // Runs during construction, so the first result folder is opened before any parameters
            // are loaded by callers.
            InitPositioningLoggingSavePath();
        }

        /// <summary>
        /// update the paths for algorithm with test image path
        /// </summary>
        private void InitResultsPaths()
        {
            // Every test-image path is derived from the current result folder. NextPositioning
            // calls this after creating that folder, so each run's images land in its own folder.
            _bottomToTopTestImagePath = _positioningResultsPath + @"BottomToTop\";
            _matchTemplateExtendedAlgorithm2.TestImagePath = _positioningResultsPath + @"MatchTemplate\";

            // Component ROI, statistical pin detection and component contrast all share one
            // DetectPins folder.
            string pinETestImagePath = _positioningResultsPath + @"DetectPins\";
            _createComponentRoiAlgorithm.TestImagePath = pinETestImagePath;
            _statisticalPinDetectionAlgorithm.TestImagePath = pinETestImagePath;
            _findBestComponentContrast.TestImagePath = pinETestImagePath;

            string liftedTestImagePath = _positioningResultsPath + @"DetectPinsLifted\";

            // The shift calculation and board contrast share the Target folder.
            string targetTestImagePath = _positioningResultsPath + @"Target\";

            _calculateImageShiftAlgorithm3.TestImagePath = targetTestImagePath;
            _findBestBoardContrast.TestImagePath = targetTestImagePath;

            // Pad row analysis writes into the same MatchTemplate folder as the extended matcher.
            _padRowAnalysisAlgorithm.TestImagePath = _matchTemplateExtendedAlgorithm2.TestImagePath;

            _matchWithForeknowledgeSubAlgorithm.TestImagePath = _positioningResultsPath;

            // The algorithm data writer and the position log file also point into the current
            // result folder.
            AlgorithmDataWriter.Instance.SavePath = _positioningResultsPath + @"/AlgoIO/";
            _positionLoggingFile = _positioningResultsPath + _positionLoggingFileName;

            // Creates the subfolders listed here.
            CreatePath(_bottomToTopTestImagePath);
            CreatePath(_matchTemplateExtendedAlgorithm2.TestImagePath);
            CreatePath(_statisticalPinDetectionAlgorithm.TestImagePath);
            CreatePath(_matchWithForeknowledgeSubAlgorithm.TestImagePath);
            CreatePath(liftedTestImagePath);
            CreatePath(targetTestImagePath);
        }

        private void CreatePath(string path)
        {
            // DirectoryInfo.Create also creates any missing parent folders.
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                di.Create();
            }
        }

        /// <summary>
        /// reads the positioning index and prepares the result folder of the next positioning
        /// </summary>
        private void InitPositioningLoggingSavePath()
        {
            DorviTro.Core.Diagnostics.Trace.WriteInfo("InitPositioningResultSavePath");

            // Both values are read from calibration data with the current field values handed in
            // as standard values. With the initial index of -1 and no stored entry,
            // NextPositioning moves to folder 0.
            LoadParameter(_calibrationDataXml.PridanexParameter, "PositioningResults", "maxNumberOfPositioningResults", ref _maxNumberOfPositioningResults);
            LoadParameter(_calibrationDataXml.PridanexParameter, "PositioningResults", "lastPositioningIndex", ref _positioningIndex);

            NextPositioning();
        }
        #endregion

        public void NextPositioning()
        {
            Trace.WriteInfo("NextPositioning");

            // Example: a stored index of 4 gives 5. With a maximum of 10, a stored 10 gives 11,
            // which exceeds the bound and wraps to 0.
            _positioningIndex++;

            if (_positioningIndex > _maxNumberOfPositioningResults)
            {
                _positioningIndex = 0;
            }

            // Each run's folder is named only by its index, so a wrapped index reuses an old
            // folder.
            _positioningResultsPath = _iniPath + @"PositioningResults\" + _positioningIndex + @"\";
            
            try
            {//delete exiting directories
                // An existing folder from an earlier cycle is deleted recursively, so old images
                // do not mix with the new run. Delete errors are traced and the run goes on.
                DirectoryInfo dirInfo = new DirectoryInfo(_positioningResultsPath);
                if (dirInfo.Exists)
                {
                    dirInfo.Delete(true);
                    ThreadUtil.WaitParallel(50);
                }
            }
            catch (Exception e)
            {
                Trace.Write(e);
            }

            try
            {
                DirectoryInfo di = new DirectoryInfo(_positioningResultsPath);

                di.Create();
                ThreadUtil.WaitParallel(50);

                // If creating the folder throws, InitResultsPaths is skipped. The algorithm paths
                // then keep pointing at the previous folder, while _positioningResultsPath already
                // names the new one.
                InitResultsPaths();
            }
            catch (Exception e)
            {
                Trace.Write(e);
            }

            // A new log is created whatever happened above; its ROI fields stay unset until
            // SetTargetRoi or ResetTargetRoi.
            _positioningLog = new PositioningLog();
        }

        /// <summary>
        /// Saves positioning log to file
        /// </summary>
        private void SavePositioningLog()
        {
            Trace.WriteInfo("SavePositioningLog");

            // positioning.xml goes into the current result folder.
            var filePath = _positioningResultsPath + @"positioning.xml";
            
            // The document is loaded first, the log writes itself into the root node, and Save
            // writes the result back.
            var doc = new CfgDocument(filePath);
            doc.Load();
            this._positioningLog.Save(doc.RootNode);
            doc.Save();

            // Recording the index lets InitPositioningLoggingSavePath continue after it on the
            // next construction. Here it is only set in the in-memory calibration data.
            SaveCalibrationParameter("PositioningResults", "lastPositioningIndex", _positioningIndex);
        }

        /// <summary>
        /// copy parameter files to positioning folder
        /// </summary>
        private void CopyParameterFiles()
        {
            Trace.WriteInfo("CopyParameterFiles");

            try
            {
                // One try block covers all seven copies, so the first failure skips the remaining
                // ones. Existing copies are overwritten.
                File.Copy(_iniPath + "AlgorithmParameters", _positioningResultsPath + "AlgorithmParameters", true);
                File.Copy(_iniPath + "GeneralParameters", _positioningResultsPath + "GeneralParameters", true);
                File.Copy(_iniPath + "ProcessParameters", _positioningResultsPath + "ProcessParameters", true);
                File.Copy(_iniPath + "ComponentParameters", _positioningResultsPath + "ComponentParameters", true);
                File.Copy(_iniPath + "GeneralControlParameter", _positioningResultsPath + "GeneralControlParameter", true);
                File.Copy(_iniPath + "SpecificControlSettings", _positioningResultsPath + "SpecificControlSettings", true);
                File.Copy(_calibrationDataPath + "Calibration", _positioningResultsPath + "Calibration", true);
            }
            catch (Exception e)
            {
                Trace.Write(e);
            }
        }

        /// <summary>
        /// should call these two functions at the end of a positioning run
        /// </summary>
        public void SavePositioningResults()
        {
            // The log is written before the parameter files are copied into the same folder.
            SavePositioningLog();
            CopyParameterFiles();
        }

        #region saving and loading parameters
        //save the parameters of the currently used algorithm in the AlgorithmParameter
        public void SaveAlgorithmParameters(Algorithm algorithm)
        {
            this.SaveAlgorithmParameters(algorithm, this._algorithmParametersXml.PridanexParameter);
        }

        public void SaveAlgorithmParameters(Algorithm algorithm, PridanexXmlParameter file)
        {
            // Each non-null entry is stored under section algorithm.Name with its dictionary key.
            foreach (KeyValuePair<string, Object> parameter in algorithm.Parameters.ParameterDictionary)
            {
                if (parameter.Value != null)
                {
                    // Types are compared exactly, so only a plain CvMat takes the matrix path.
                    if (parameter.Value.GetType() == typeof(CvMat))
                    {
                        // A matrix is split into rows, cols and one value per cell; see
                        // SaveParameter.
                        SaveParameter(file, algorithm.Name, parameter.Key, (CvMat)parameter.Value);
                    }
                    else if (parameter.Value.GetType().FullName.Contains("System.Collections."))
                    {
                        // Only the two fiducial parameter collections are handled; any other
                        // collection type is not saved.
                        if (parameter.Value.GetType() == typeof(Collection<FindFiducialAlgorithm.CannyParameters>))
                        {
                            SaveCannyParameterCollection(file, algorithm.Name, parameter.Key, (Collection<FindFiducialAlgorithm.CannyParameters>)parameter.Value);
                        }
                        else if (parameter.Value.GetType() == typeof(Collection<FindFiducialAlgorithm.ThresholdParameters>))
                        {
                            SaveThresholdParameterCollection(file, algorithm.Name, parameter.Key, (Collection<FindFiducialAlgorithm.ThresholdParameters>)parameter.Value);
                        }
                    }
                    else
                    {
                        // Every other value is handed to SetValue as an object, and the adapter
                        // decides how to format it.
                        file.SetValue(algorithm.Name, parameter.Key, parameter.Value);
                    }
                }
            }
        }

        public void InitPickerOnGlassScale()
        {
            // Computed by the conversion algorithm from its current state.
            _pickerOnGlassScale = _imageToMotorConversionAlgorithm.CalculatePickerOnGlassScale();
        }

        /// <summary>
        /// loads the parameters of the given algorithm
        /// </summary>
        /// <param name="algorithm">algorithm to load parameter for</param>
        private void LoadAlgorithmParameters(Algorithm algorithm)
        {
            Trace.WriteInfo("Loading parameters of " + algorithm.Name);

            // Uses the algorithm parameter file; LoadCalibrationData calls the overload below with
            // the calibration file instead.
            this.LoadAlgorithmParameters(algorithm, this._algorithmParametersXml.PridanexParameter);
        }

        private void LoadAlgorithmParameters(Algorithm algorithm, PridanexXmlParameter file)
        {
            //create a copy of the keys for the changes in the dictionary
            string[] keys = new string[algorithm.Parameters.ParameterDictionary.Keys.Count];
            // Working on a copy of the keys lets the loop write values back into the dictionary
            // while iterating.
            algorithm.Parameters.ParameterDictionary.Keys.CopyTo(keys, 0);

            foreach (string key in keys)
            {
                // Null entries are skipped because their type cannot be read; they stay null.
                if (algorithm.Parameters.ParameterDictionary.ContainsKey(key) && algorithm.Parameters.ParameterDictionary[key] != null)
                {
                    Type type = algorithm.Parameters.ParameterDictionary[key].GetType();

                    // For simple types, the current value is handed in as the standard value and
                    // the loaded result replaces it.
                    if (type == typeof(double))
                    {
                        double standardValue = (double)algorithm.Parameters.ParameterDictionary[key];
                        algorithm.Parameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterDouble(file, algorithm.Name, key, standardValue);
                    }
                    else if (type == typeof(float))
                    {
                        float standardValue = (float)algorithm.Parameters.ParameterDictionary[key];
                        algorithm.Parameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterFloat(file, algorithm.Name, key, standardValue);
                    }
                    else if (type == typeof(int))
                    {
                        int standardValue = (int)algorithm.Parameters.ParameterDictionary[key];
                        algorithm.Parameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterInt(file, algorithm.Name, key, standardValue);
                    }
                    else if (type == typeof(bool))
                    {
                        bool standardValue = (bool)algorithm.Parameters.ParameterDictionary[key];
                        algorithm.Parameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterBool(file, algorithm.Name, key, standardValue);
                    }
                    else if (type == typeof(string))
                    {
                        string standardValue = (string)algorithm.Parameters.ParameterDictionary[key];
                        algorithm.Parameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterString(file, algorithm.Name, key, standardValue);
                    }
                    else if (type == typeof(CvMat))
                    {
                        // LoadParameterCvMat takes its fallback row and column counts from the
                        // matrix currently stored under this key.
                        algorithm.Parameters.ParameterDictionary[key] = LoadParameterCvMat(file, algorithm.Name, key, algorithm.Parameters.ParameterDictionary[key]);
                    }
                    else if (type.FullName.Contains("System.Collections."))
                    {
                        // Collections are rebuilt from the file alone; their current contents do
                        // not serve as fallback.
                        if (type == typeof(Collection<FindFiducialAlgorithm.CannyParameters>))
                        {
                            algorithm.Parameters.ParameterDictionary[key] = LoadCannyParameterCollection(file, algorithm.Name, key);
                        }
                        else if (type == typeof(Collection<FindFiducialAlgorithm.ThresholdParameters>))
                        {
                            algorithm.Parameters.ParameterDictionary[key] = LoadThresholdParameterCollection(file, algorithm.Name, key);
                        }
                    }
                    else if (type.IsEnum)
                    {
                        // Among enums, only DistortionModelType is loaded; other enum parameters
                        // keep their current values.
                        if (type == typeof(UndistortionAlgorithm.DistortionModelType))
                        {
                            algorithm.Parameters.ParameterDictionary[key] = LoadParameterDistortionModelType(file, algorithm.Name, key, algorithm.Parameters.ParameterDictionary[key]);
                        }
                    }
                }
            }
        }

        public void LoadChipCarrierProfile(string chipCarrierName)
        {
            // The filter loads the carrier's component parameters first; the matcher then gets
            // those parameters and the carrier name as its component type.
            LoadChipCarrierFilter(chipCarrierName);
            _loadedChipCarrierName = chipCarrierName;
            _matchTemplateExtendedAlgorithm2.ComponentParameters = _statisticalPinDetectionAlgorithm.ComponentParameters;
            _matchTemplateExtendedAlgorithm2.InputComponentType = chipCarrierName;
        }

        public void LoadChipCarrierFilter(string chipCarrierName)
        {
            // Any value SetChipCarrier sets becomes the fallback for the loop below, so values
            // found in the file take precedence.
            _statisticalPinDetectionAlgorithm.SetChipCarrier(chipCarrierName);

            // Only the carrier named Kleinbauteil gets these fixed tolerances. For any other name,
            // these parameters keep whatever values they had before this call.
            if (chipCarrierName == "Kleinbauteil")
            {
                _createComponentRoiAlgorithm.Parameters.ContourAreaThresh = 20;
                _matchTemplateExtendedAlgorithm2.Parameters.RotationToleranceRough = 100;
                _matchTemplateExtendedAlgorithm2.Parameters.RotationToleranceAccurate = 25;
                _matchTemplateDownscaledAlgorithm.Parameters.RotationTolerance = 100;
                _matchWithForeknowledgeSubAlgorithm.Parameters.ComponentRotationTolerance = 100;
                _matchWithForeknowledgeSubAlgorithm.Parameters.BoardRotationTolerance = 25;
            }

            // Component parameters are read from the section named after the chip carrier.
            var xml = _componentParametersXml.PridanexParameter;
            string[] keys = new string[_statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary.Keys.Count];
            _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary.Keys.CopyTo(keys, 0);
            foreach (string key in keys)
            {
                if (_statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary.ContainsKey(key))
                {
                    // The type is read only for non-null entries.
                    Type type = _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] != null ? _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key].GetType() : null;
                    if (_statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] != null)
                    {
                        if (type == typeof(double))
                        {
                            double standardValue = (double)_statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key];
                            _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterDouble(xml, chipCarrierName, key, standardValue);
                        }
                        else if (type == typeof(float))
                        {
                            float standardValue = (float)_statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key];
                            _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterFloat(xml, chipCarrierName, key, standardValue);
                        }
                        else if (type == typeof(int))
                        {
                            int standardValue = (int)_statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key];
                            _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterInt(xml, chipCarrierName, key, standardValue);
                        }
                        else if (type == typeof(bool))
                        {
                            var standardValue = (bool)_statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key];
                            // The two override flags always fall back to false, so an override
                            // applies only when the carrier's section sets it explicitly.
                            if (key == "FindBestBoardContrastOverride" || key == "FindBestComponentContrastOverride")
                            {
                                standardValue = false;
                            }
                            _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterBool(xml, chipCarrierName, key, standardValue);
                        }
                        else if (type == typeof(string))
                        {
                            var standardValue = _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] as string;
                            _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterString(xml, chipCarrierName, key, standardValue);
                        }
                    }
                    else if (type == typeof(string))
                    {
                        var standardValue = _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] as string;
                        _statisticalPinDetectionAlgorithm.ComponentParameters.ParameterDictionary[key] = PridanexXmlHelper.LoadParameterString(xml, chipCarrierName, key, standardValue);
                    }
                }
            }

            var componentParameter = _statisticalPinDetectionAlgorithm.ComponentParameters;
            // With an override, the carrier's own contrast values are used; otherwise the snapshot
            // from LoadParametersOfEachAlgorithm restores the general values.
            if (componentParameter.FindBestComponentContrastOverride)
            {
                Trace.WriteInfo(string.Concat("overriding find best component contrast parameter loaded for ", chipCarrierName));

                _findBestComponentContrast.Parameters.Activated = componentParameter.FindBestComponentContrastActivated;
                _findBestComponentContrast.Parameters.StartLightValue = componentParameter.FindBestComponentContrastStartLightValue;
                _findBestComponentContrast.Parameters.EndLightValue = componentParameter.FindBestComponentContrastEndLightValue;
            }
            else if (_findBestComponentContrastSettings != null)
            {
                // Restores the general component contrast values, so an override from an earlier
                // carrier does not carry over.
                Trace.WriteInfo(string.Concat("No find best component contrast were loaded for ", chipCarrierName));
                _findBestComponentContrast.Parameters.Activated = _findBestComponentContrastSettings.Activated;
                _findBestComponentContrast.Parameters.StartLightValue = _findBestComponentContrastSettings.StartLightValue;
                _findBestComponentContrast.Parameters.EndLightValue = _findBestComponentContrastSettings.EndLightValue;
            }

            // Same choice for the board contrast, using the board snapshot.
            if (componentParameter.FindBestBoardContrastOverride)
            {
                Trace.WriteInfo(string.Concat("overriding find best board contrast parameter loaded for ", chipCarrierName));
                _findBestBoardContrast.Parameters.Activated = componentParameter.FindBestBoardContrastActivated;
                _findBestBoardContrast.Parameters.StartLightValue = componentParameter.FindBestBoardContrastStartLightValue;
                _findBestBoardContrast.Parameters.EndLightValue = componentParameter.FindBestBoardContrastEndLightValue;
            }
            else if (_findBestBoardContrastSettings != null)
            {
                Trace.WriteInfo(string.Concat("No find best board contrast were loaded for ", chipCarrierName));
                _findBestBoardContrast.Parameters.Activated = _findBestBoardContrastSettings.Activated;
                _findBestBoardContrast.Parameters.StartLightValue = _findBestBoardContrastSettings.StartLightValue;
                _findBestBoardContrast.Parameters.EndLightValue = _findBestBoardContrastSettings.EndLightValue;
            }
        }
        
        public void LoadParametersOfEachAlgorithm()
        {
            // Each algorithm is loaded from its own section. The undistortion algorithms come from
            // calibration data and the visualization from separate keys, so neither is in this
            // list.
            LoadAlgorithmParameters(_findFiducialTopAlgorithm);
            LoadAlgorithmParameters(_findFiducialBottomAlgorithm);
            LoadAlgorithmParameters(_kappaEstimationAlgorithm);
            LoadAlgorithmParameters(_calculateTransformationMatrixAlgorithm);
            LoadAlgorithmParameters(_findPickerAlgorithm);
            LoadAlgorithmParameters(_imageToMotorConversionAlgorithm);
            LoadAlgorithmParameters(_virtualOverlayAlgorithm);
            LoadAlgorithmParameters(_createComponentRoiAlgorithm);
            LoadAlgorithmParameters(_calculateImageShiftAlgorithm3);
            LoadAlgorithmParameters(_matchTemplateExtendedAlgorithm2);
            LoadAlgorithmParameters(_matchWithForeknowledgeSubAlgorithm);
            LoadAlgorithmParameters(_createComponentTemplateAlgorithm);
            LoadAlgorithmParameters(_createTargetTemplateAlgorithm);
            LoadAlgorithmParameters(_padRowAnalysisAlgorithm);
            LoadAlgorithmParameters(_statisticalPinDetectionAlgorithm);
            LoadAlgorithmParameters(_regionPinDetectionAlgorithm);
            LoadAlgorithmParameters(_matchTemplateDownscaledAlgorithm);
            LoadAlgorithmParameters(_findBestBoardContrast);
            LoadAlgorithmParameters(_findBestComponentContrast);
            LoadAlgorithmParameters(_invertBoardImageAlgorithm);
            LoadAlgorithmParameters(_invertComponentImageAlgorithm);

            // The snapshots are taken after loading and before any carrier profile, so they hold
            // the general values that LoadChipCarrierFilter falls back to.
            _findBestComponentContrastSettings = new FindBestContrastHardwareSettings
            {
                Activated = _findBestComponentContrast.Parameters.Activated,
                StartLightValue = _findBestComponentContrast.Parameters.StartLightValue,
                EndLightValue = _findBestComponentContrast.Parameters.EndLightValue
            };


            _findBestBoardContrastSettings = new FindBestContrastHardwareSettings
            {
                Activated = _findBestBoardContrast.Parameters.Activated,
                StartLightValue = _findBestBoardContrast.Parameters.StartLightValue,
                EndLightValue = _findBestBoardContrast.Parameters.EndLightValue
            };


            Trace.WriteInfo("Load ChipCarrierProfile Unidentified");
            // Starts with the profile named Unidentified, so component parameters and matcher
            // settings are set before any real carrier is chosen.
            LoadChipCarrierProfile("Unidentified");

            Trace.WriteInfo("Load Parameters of visualizationAlgorithm");
            LoadVisualizationAlgorithmParameters();
        }

        private void LoadVisualizationAlgorithmParameters()
        {
            // Each visualization property is read explicitly from the "VisualizationAlgorithm"
            // section, with its current value as the standard value.
            _visualizationAlgorithm.Parameters.DiagonalCrosshairs =
                PridanexXmlHelper.LoadParameterBool(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm",
                    "DiagonalCrosshairs",
                    _visualizationAlgorithm.Parameters.DiagonalCrosshairs);
            _visualizationAlgorithm.Parameters.CrosshairsScale =
                PridanexXmlHelper.LoadParameterDouble(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm",
                    "CrosshairsScale",
                    _visualizationAlgorithm.Parameters.CrosshairsScale);
            _visualizationAlgorithm.Parameters.ShowCircle =
                PridanexXmlHelper.LoadParameterBool(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm",
                    "ShowCircle",
                    _visualizationAlgorithm.Parameters.ShowCircle);
            _visualizationAlgorithm.Parameters.Radius =
                PridanexXmlHelper.LoadParameterInt(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm", "Radius",
                    _visualizationAlgorithm.Parameters.Radius);
            _visualizationAlgorithm.Parameters.ShowRectangle =
                PridanexXmlHelper.LoadParameterBool(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm",
                    "ShowRectangle",
                    _visualizationAlgorithm.Parameters.ShowRectangle);
            _visualizationAlgorithm.Parameters.RectangleWidth =
                PridanexXmlHelper.LoadParameterInt(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm",
                    "RectangleWidth",
                    _visualizationAlgorithm.Parameters.RectangleWidth);
            _visualizationAlgorithm.Parameters.RectangleHeight =
                PridanexXmlHelper.LoadParameterInt(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm",
                    "RectangleHeight",
                    _visualizationAlgorithm.Parameters.RectangleHeight);
            _visualizationAlgorithm.Parameters.LineWidth =
                PridanexXmlHelper.LoadParameterInt(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm",
                    "LineWidth",
                    _visualizationAlgorithm.Parameters.LineWidth);
            _visualizationAlgorithm.Parameters.ColorR =
                PridanexXmlHelper.LoadParameterInt(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm", "ColorR",
                    _visualizationAlgorithm.Parameters.ColorR);
            _visualizationAlgorithm.Parameters.ColorG =
                PridanexXmlHelper.LoadParameterInt(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm", "ColorG",
                    _visualizationAlgorithm.Parameters.ColorG);
            _visualizationAlgorithm.Parameters.ColorB =
                PridanexXmlHelper.LoadParameterInt(_algorithmParametersXml.PridanexParameter, "VisualizationAlgorithm", "ColorB",
                    _visualizationAlgorithm.Parameters.ColorB);
        }

        public void LoadInspectionManagerParameters()
        {
            DorviTro.Core.Diagnostics.Trace.WriteInfo("LoadInspectionManagerParameters");

            // The save folder is read first and created right away if missing, so
            // SaveImageToDisplay can write into it.
            LoadParameter(_generalParametersXml.PridanexParameter, "general", "imageSavePath", ref _imageSavePath);
            DirectoryInfo di = new DirectoryInfo(_imageSavePath);
            if (!di.Exists)
            {
                di.Create();
            }
            LoadParameter(_generalParametersXml.PridanexParameter, "general", "rotationOffset", ref _rotationOffset);
            // The display rotation is set from the offset alone, as if a rotation request of 0 had
            // been made.
            _visualizationAlgorithm.Rotation = (VisualizationAlgorithm.RotationType)_rotationOffset;
            LoadParameter(_generalParametersXml.PridanexParameter, "calibration top", "pointsOnLine", ref _pointsOnLine);
            LoadParameter(_generalParametersXml.PridanexParameter, "calibration top", "lines", ref _lines);
            LoadParameter(_generalParametersXml.PridanexParameter, "calibration top", "showTopCalibrationVisualizations", ref _showTopCalibrationVisualizations);
            LoadParameter(_generalParametersXml.PridanexParameter, "calibration bottom", "showBottomCalibrationVisualizations", ref _showBottomCalibrationVisualizations);
            LoadParameter(_generalParametersXml.PridanexParameter, "camera parameters", "maxPixelClock", ref _maxPixelClock);
            LoadParameter(_generalParametersXml.PridanexParameter, "camera parameters", "maxFramerate", ref _maxFramerate);
            
            LoadParameter(_generalParametersXml.PridanexParameter, "fiducial ROI top",  "topCameraRoiRectangleSizeX",  ref _topCameraRoiRectangleSizeX);
            LoadParameter(_generalParametersXml.PridanexParameter, "fiducial ROI top",  "topCameraRoiRectangleSizeY",  ref _topCameraRoiRectangleSizeY);
            LoadParameter(_generalParametersXml.PridanexParameter, "fiducial ROI bottom", "bottomCameraRoiRectangleSizeX", ref _bottomCameraRoiRectangleSizeX);
            LoadParameter(_generalParametersXml.PridanexParameter, "fiducial ROI bottom", "bottomCameraRoiRectangleSizeY", ref _bottomCameraRoiRectangleSizeY);
            LoadParameter(_generalParametersXml.PridanexParameter, "scale estimation", "scaleEstimationMotorShift", ref _scaleEstimationMotorShift);
            LoadParameter(_generalParametersXml.PridanexParameter, "scale estimation", "minTargetCorrelationThreshold", ref _minTargetCorrelationThreshold);
            LoadParameter(_generalParametersXml.PridanexParameter, "scale estimation", "useOpticalFlowForTargetScaling", ref _useOpticalFlowForTargetScaling);
            LoadParameter(_generalParametersXml.PridanexParameter, "motor rotation", "rotationTransmissionRatio", ref _rotationTransmissionRatio);
            LoadParameter(_generalParametersXml.PridanexParameter, "general", "initialBestMatch", ref _initialBestMatch);
            LoadParameter(_generalParametersXml.PridanexParameter, "general", "extendedAlgorithmLogging", ref _extendedAlgorithmLogging);
            LoadParameter(_generalParametersXml.PridanexParameter, "general", "writePositionLogging", ref _writePositionLogging);

            // The logging flags are pushed into the engine and the algorithm data writer, which
            // act on them.
            Engine.Instance.WritePositionLog = _writePositionLogging;
            AlgorithmDataWriter.Instance.DoSave = _extendedAlgorithmLogging;

            // Applies the loaded matching mode to the extended matcher.
            _matchTemplateExtendedAlgorithm2.SetMatchingMode(_initialBestMatch);
        }

        public void LoadCalibrationData(PridanexXmlParameter calibrationFile)
        {
            // Restores the calibration points that the Save...Fiducial methods stored under
            // "calibration top".
            LoadParameter(calibrationFile, "calibration top", "startX_X", ref _startXx);
            LoadParameter(calibrationFile, "calibration top", "startX_Y", ref _startXy);
            LoadParameter(calibrationFile, "calibration top", "stopX_X", ref _stopXx);
            LoadParameter(calibrationFile, "calibration top", "stopX_Y", ref _stopXy);
            LoadParameter(calibrationFile, "calibration top", "startY_X", ref _startYx);
            LoadParameter(calibrationFile, "calibration top", "startY_Y", ref _startYy);
            LoadParameter(calibrationFile, "calibration top", "stopY_X", ref _stopYx);
            LoadParameter(calibrationFile, "calibration top", "stopY_Y", ref _stopYy);

            // Corner fields only; InitFiducialROIs must run afterwards for them to reach the
            // algorithms.
            LoadParameter(calibrationFile, "fiducial ROI top",  "topCameraRoiTopLeftCornerX",     ref _topCameraRoiTopLeftCornerX);
            LoadParameter(calibrationFile, "fiducial ROI top",  "topCameraRoiTopLeftCornerY",     ref _topCameraRoiTopLeftCornerY);
            LoadParameter(calibrationFile, "fiducial ROI top",  "topCameraRoiBottomRightCornerX", ref _topCameraRoiBottomRightCornerX);
            LoadParameter(calibrationFile, "fiducial ROI top",  "topCameraRoiBottomRightCornerY", ref _topCameraRoiBottomRightCornerY);

            LoadParameter(calibrationFile, "fiducial ROI bottom", "bottomCameraRoiTopLeftCornerX",     ref _bottomCameraRoiTopLeftCornerX);
            LoadParameter(calibrationFile, "fiducial ROI bottom", "bottomCameraRoiTopLeftCornerY",     ref _bottomCameraRoiTopLeftCornerY);
            LoadParameter(calibrationFile, "fiducial ROI bottom", "bottomCameraRoiBottomRightCornerX", ref _bottomCameraRoiBottomRightCornerX);
            LoadParameter(calibrationFile, "fiducial ROI bottom", "bottomCameraRoiBottomRightCornerY", ref _bottomCameraRoiBottomRightCornerY);
            // The pixel-to-motor factor, pixel shift and lift scale are read here, not from the
            // general parameters.
            LoadParameter(calibrationFile, "scale estimation", "topCamPixelToMotorFactor", ref _topCamPixelToMotorFactor);
            LoadParameter(calibrationFile, "scale estimation", "pixelShift", ref _scaleEstimationPixelShift);
            LoadParameter(calibrationFile, "scale estimation", "liftComponentScaleFactor", ref _liftComponentScaleFactor);

            LoadParameter(calibrationFile, "scale estimation", "topCameraDistanceToGlassInMM", ref _topCameraDistanceToGlassInMm);
            LoadParameter(calibrationFile, "scale estimation", "bottomCameraDistanceToGlassInMM", ref _bottomCameraDistanceToGlassInMm);

            // Black hole values go straight into CreateComponentRoiAlgorithm, using its current
            // values as fallback.
            _createComponentRoiAlgorithm.BlackHoleCenterX = PridanexXmlHelper.LoadParameterInt(calibrationFile, "black hole", "centerX", _createComponentRoiAlgorithm.BlackHoleCenterX);
            _createComponentRoiAlgorithm.BlackHoleCenterY = PridanexXmlHelper.LoadParameterInt(calibrationFile, "black hole", "centerY", _createComponentRoiAlgorithm.BlackHoleCenterY);
            _createComponentRoiAlgorithm.BlackHoleRadius = PridanexXmlHelper.LoadParameterInt(calibrationFile, "black hole", "radius", _createComponentRoiAlgorithm.BlackHoleRadius);

            // The undistortion matrices and models come from the calibration file through the
            // generic dictionary loader.
            LoadAlgorithmParameters(_undistortionAlgorithmTop, calibrationFile);
            LoadAlgorithmParameters(_undistortionAlgorithmBottom, calibrationFile);
            LoadAlgorithmParameters(_undistortionAlgorithmBottomLifted, calibrationFile);

            _imageToMotorConversionAlgorithm.LoadTrianglesFromFile();

            // Runs after LoadTrianglesFromFile, so _pickerOnGlassScale reflects the conversion
            // algorithm's state at the end of this load.
            InitPickerOnGlassScale();
        }

        public void SaveGeneralParameter(string section, string entry, Object value)
        {
            // Sets the value on the in-memory parameter object only; nothing in these three
            // methods writes a file.
            _generalParametersXml.PridanexParameter.SetValue(section, entry, value);
        }

        public void SaveProcessParameters(string section, string entry, Object value)
        {
            _processParametersXml.PridanexParameter.SetValue(section, entry, value);
        }

        public void SaveCalibrationParameter(string section, string entry, Object value)
        {
            _calibrationDataXml.PridanexParameter.SetValue(section, entry, value);
        }

        /// <summary>
        /// Passing the field by ref lets one call hand in its current value as the standard value
        /// and store the loaded result back into it.
        /// </summary>
        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref double variable)
        {
            variable = PridanexXmlHelper.LoadParameterDouble(xml, section, entry, variable);
        }

        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref float variable)
        {
            variable = PridanexXmlHelper.LoadParameterFloat(xml, section, entry, variable);
        }

        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref int variable)
        {
            variable = PridanexXmlHelper.LoadParameterInt(xml, section, entry, variable);
        }

        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref string variable)
        {
            variable = PridanexXmlHelper.LoadParameterString(xml, section, entry, variable);
        }

        public static void LoadParameter(PridanexXmlParameter xml, string section, string entry, ref bool variable)
        {
            variable = PridanexXmlHelper.LoadParameterBool(xml, section, entry, variable);
        }

        public static UndistortionAlgorithm.DistortionModelType LoadParameterDistortionModelType(
            PridanexXmlParameter xml, string section, string entry, object standardValue)
        {
            // The enum is round-tripped by name. Enum.Parse throws ArgumentException if the stored
            // text names no member.
            String standardValueString = ((UndistortionAlgorithm.DistortionModelType)standardValue).ToString();
            return (UndistortionAlgorithm.DistortionModelType)Enum.Parse(typeof(UndistortionAlgorithm.DistortionModelType), PridanexXmlHelper.LoadParameterString(xml, section, entry, standardValueString));
        }

        private static void SaveParameter(PridanexXmlParameter xml, string section, string entry, CvMat mat)
        {
            // A null matrix writes nothing.
            if (mat != null)
            {
                // Example: entry M with 2 rows and 3 cols writes "M rows", "M cols" and six keys
                // from "M row0 col0" to "M row1 col2".
                string key = entry + " rows";
                xml.SetValue(section, key, mat.Rows);
                key = entry + " cols";
                xml.SetValue(section, key, mat.Cols);
                for (int rows = 0; rows < mat.Rows; rows++)
                {
                    for (int cols = 0; cols < mat.Cols; cols++)
                    {
                        key = entry + " row" + rows + " col" + cols;
                        double value = mat.GetReal2D(rows, cols);
                        xml.SetValue(section, key, value);
                    }
                }
            }
        }

        private static CvMat LoadParameterCvMat(PridanexXmlParameter xml, string section, string entry, object standardMat)
        {
            CvMat standard = (CvMat)standardMat;
            string key = entry + " rows";
            // Row and column counts fall back to the shape of the current matrix.
            int rows = PridanexXmlHelper.LoadParameterInt(xml, section, key, standard.Rows);
            key = entry + " cols";
            int cols = PridanexXmlHelper.LoadParameterInt(xml, section, key, standard.Cols);
            // The loaded matrix is always 64-bit single-channel, whatever the standard matrix was.
            CvMat load = new CvMat(rows, cols, MatrixType.F64C1);
            for (int rowsCount = 0; rowsCount < load.Rows; rowsCount++)
            {
                for (int colsCount = 0; colsCount < load.Cols; colsCount++)
                {
                    key = entry + " row" + rowsCount + " col" + colsCount;
                    // A missing cell falls back to 0, not to the standard matrix's value.
                    load.SetReal2D(rowsCount, colsCount, PridanexXmlHelper.LoadParameterDouble(xml, section, key, 0));
                }
            }
            return load;
        }

        private static void SaveCannyParameterCollection(PridanexXmlParameter xml, string section, string entry, Collection<FindFiducialAlgorithm.CannyParameters> collection)
        {
            // Example: entry C with two items writes "C count" plus "C0 ResizeFactor" through "C1
            // ThresholdHigh"; there is no space between the entry and the index.
            string key = entry + " count";
            xml.SetValue(section, key, collection.Count);
            for (int i = 0; i < collection.Count; i++)
            {
                key = entry + i;
                xml.SetValue(section, key + " ResizeFactor", collection[i].ResizeFactor);
                xml.SetValue(section, key + " Smoothing", collection[i].Smoothing);
                xml.SetValue(section, key + " ThresholdLow", collection[i].ThresholdLow);
                xml.SetValue(section, key + " ThresholdHigh", collection[i].ThresholdHigh);
            }
        }

        private static Collection<FindFiducialAlgorithm.CannyParameters> LoadCannyParameterCollection(PridanexXmlParameter xml, string section, string entry)
        {
            Collection<FindFiducialAlgorithm.CannyParameters> collection = new Collection<FindFiducialAlgorithm.CannyParameters>();
            string key = entry + " count";
            // With no stored count, one Canny set is built.
            int count = PridanexXmlHelper.LoadParameterInt(xml, section, key, 1);
            for (int i = 0; i < count; i++)
            {
                key = entry + i;
                // Defaults for a missing item are resize 1, smoothing 1, low threshold 10 and high
                // threshold 20.
                double resizeFactor = PridanexXmlHelper.LoadParameterDouble(xml, section, key + " ResizeFactor", 1);
                int smoothing = PridanexXmlHelper.LoadParameterInt(xml, section, key + " Smoothing", 1);
                double thresholdLow = PridanexXmlHelper.LoadParameterDouble(xml, section, key + " ThresholdLow", 10);
                double thresholdHigh = PridanexXmlHelper.LoadParameterDouble(xml, section, key + " ThresholdHigh", 20);
                collection.Add(new FindFiducialAlgorithm.CannyParameters
                {
                    ResizeFactor = resizeFactor,
                    Smoothing = smoothing,
                    ThresholdLow = thresholdLow,
                    ThresholdHigh = thresholdHigh
                });
            }
            return collection;
        }

        private static void SaveThresholdParameterCollection(PridanexXmlParameter xml, string section, string entry, Collection<FindFiducialAlgorithm.ThresholdParameters> collection)
        {
            string key = entry + " count";
            xml.SetValue(section, key, collection.Count);
            for (int i = 0; i < collection.Count; i++)
            {
                key = entry + i;
                xml.SetValue(section, key + " ResizeFactor", collection[i].ResizeFactor);
                xml.SetValue(section, key + " Smoothing", collection[i].Smoothing);
                xml.SetValue(section, key + " Threshold", collection[i].Threshold);
            }
        }

        private static Collection<FindFiducialAlgorithm.ThresholdParameters> LoadThresholdParameterCollection(PridanexXmlParameter xml,
            string section, string entry)
        {
            Collection<FindFiducialAlgorithm.ThresholdParameters> collection = new Collection<FindFiducialAlgorithm.ThresholdParameters>();
            string key = entry + " count";
            // With no stored count, the threshold collection stays empty, unlike the Canny loader.
            int count = PridanexXmlHelper.LoadParameterInt(xml, section, key, 0);
            for (int i = 0; i < count; i++)
            {
                key = entry + i;
                double resizeFactor = PridanexXmlHelper.LoadParameterDouble(xml, section, key + " ResizeFactor", 1);
                int smoothing = PridanexXmlHelper.LoadParameterInt(xml, section, key + " Smoothing", 1);
                // A missing threshold falls back to 10, with resize and smoothing defaulting to 1.
                double threshold = PridanexXmlHelper.LoadParameterDouble(xml, section, key + " Threshold", 10);
                collection.Add(new FindFiducialAlgorithm.ThresholdParameters
                {
                    ResizeFactor = resizeFactor,
                    Smoothing = smoothing,
                    Threshold = threshold
                });
            }
            return collection;
        }

        /// <summary>
        /// Only AlgorithmResults.Success counts as success, and every other result is traced as an
        /// error.
        /// </summary>
        public bool CheckAlgorithmState(Algorithm algorithm)
        {
            // Comparison against the single success value; the trace below names the algorithm by
            // its Name.
            if (algorithm.Result == AlgorithmResults.Success)
            {
                return true;
            }
            Trace.Write(TraceTypes.Error, algorithm.Name + " has not been executed correctly.");
            return false;
        }
        #endregion
        #endregion
    }
}
