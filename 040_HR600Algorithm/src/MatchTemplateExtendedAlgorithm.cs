/*
 * Estimates the rotation and translation that place a component model onto a target image. When
 * component and target point lists are both set and have equal counts, a pin-model matcher
 * computes the pose directly. Otherwise both images are shrunk by ReductionDivisor and a coarse
 * rotation sweep runs through one shared MatchTemplateAlgorithm instance. The top peaks of each
 * rotation's result image are then either scaled back as the answer, turned into candidate lists,
 * or, when FullAlgo is set, each rematched at full resolution in a small window so the highest
 * correlation wins. The shared matcher keeps its parameters and ROIs between runs, so every stage
 * overwrites what it needs before calling Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorviTro.Algorithms;
using OpenCvSharp;

namespace HR600Algorithm
{
    /// <summary>
    /// Use template matching to find rotation and translation to match a target image to a known component
    /// model.
    /// </summary>
    public class MatchTemplateExtendedAlgorithm : Algorithm
    {
        #region Algorithm parameters

        /// <summary>
        /// Holds the tunable values in the base Parameters dictionary, keyed by ParameterNames. The
        /// default literals are typed to match the unboxing casts in the getters (int, float or
        /// double), because unboxing a value of a different numeric type throws.
        /// </summary>
        public class MatchTemplateExtendedAlgorithmParameters : AlgorithmParameters
        {
            public MatchTemplateExtendedAlgorithmParameters()
            {
                // Used as an integer divisor for image sizes and the ROI, and as a multiplier to
                // bring reduced coordinates back to full size. It must be positive: for example, a
                // 1600x1200 target becomes 400x300 with the default of 4.
                Parameters.Add(ParameterNames.ReductionDivisor, 4);
                // Together with RotationStepRough, this sets the coarse sweep to StartRotation ±
                // 45 degrees in 1 degree steps. The same two values turn a result image index back
                // into an angle.
                Parameters.Add(ParameterNames.RotationToleranceRough, 45.0f);
                Parameters.Add(ParameterNames.RotationStepRough, 1.0f);
                // A value of zero or less skips the refinement stage entirely, and OnExecute
                // returns the scaled coarse result.
                Parameters.Add(ParameterNames.RotationToleranceAccurate, 0.5f);
                Parameters.Add(ParameterNames.RotationStepAccurate, 0.1f);
                // The number of peaks taken from each rotation's result image, which also sets the
                // inner length of the jagged peak arrays.
                Parameters.Add(ParameterNames.NumberOfBestLocationsPerImage, 5);
                // The number of strongest peaks, pooled over all rotations, used to place the
                // acceptance threshold in FindTheBestLocationsOfAllMatchingResults.
                Parameters.Add(ParameterNames.NumberOfBestMatchesToRecheck, 5);
                // This threshold is handed to the shared matcher for the coarse run only.
                Parameters.Add(ParameterNames.PositionFoundCorrelationThreshold, 0.1);
                Parameters.Add(ParameterNames.RoiGrowFactor, 1.1f);
                Parameters.Add(ParameterNames.RoiGrowFactor2, 2);
            }

            /// <summary>
            /// Influence size reduction of input images to speed up template matching
            /// </summary>
            public int ReductionDivisor
            {
                // Unboxes the stored object, so it only works while the dictionary holds a boxed
                // int under this key.
                get { return (int)Parameters[ParameterNames.ReductionDivisor]; }
                set { UpdateParameter(ParameterNames.ReductionDivisor, value); }
            }

            /// <summary>
            /// Tolerance (+/-) for rotation of template while matching
            /// </summary>
            public float RotationToleranceRough
            {
                get { return (float)Parameters[ParameterNames.RotationToleranceRough]; }
                set { UpdateParameter(ParameterNames.RotationToleranceRough, value); }
            }

            /// <summary>
            /// Matching is run for every value between start and end value using this step width
            /// </summary>
            public float RotationStepRough
            {
                get { return (float)Parameters[ParameterNames.RotationStepRough]; }
                set { UpdateParameter(ParameterNames.RotationStepRough, value); }
            }

            /// <summary>
            /// Tolerance (+/-) for rotation of template while matching
            /// </summary>
            public float RotationToleranceAccurate
            {
                get { return (float)Parameters[ParameterNames.RotationToleranceAccurate]; }
                set { UpdateParameter(ParameterNames.RotationToleranceAccurate, value); }
            }

            /// <summary>
            /// Matching is run for every value between start and end value using this step width
            /// </summary>
            public float RotationStepAccurate
            {
                get { return (float)Parameters[ParameterNames.RotationStepAccurate]; }
                set { UpdateParameter(ParameterNames.RotationStepAccurate, value); }
            }

            /// <summary>
            /// Number of best location per rotation image used for rechecking best positions
            /// </summary>
            public int NumberOfBestLocationsPerImage
            {
                get { return (int)Parameters[ParameterNames.NumberOfBestLocationsPerImage]; }
                set { UpdateParameter(ParameterNames.NumberOfBestLocationsPerImage, value); }
            }

            /// <summary>
            /// Number of best overall matches for each reduced set which get rechecked in the full resolution
            /// </summary>
            public int NumberOfBestMatchesToRecheck
            {
                get { return (int)Parameters[ParameterNames.NumberOfBestMatchesToRecheck]; }
                set { UpdateParameter(ParameterNames.NumberOfBestMatchesToRecheck, value); }
            }

            /// <summary>
            /// Minimum correlation value of first matching step which will trigger a second matching
            /// round in full resolution near best position
            /// </summary>
            public double PositionFoundCorrelationThreshold
            {
                get { return (double)Parameters[ParameterNames.PositionFoundCorrelationThreshold]; }
                set { UpdateParameter(ParameterNames.PositionFoundCorrelationThreshold, value); }
            }

            /// <summary>
            /// Size of subregion which is used for the calculation of the best matching position
            /// Will be grown automatically if rotation angle searches extend outside the defined subregion
            /// </summary>
            public float RoiGrowFactor
            {
                get { return (float)Parameters[ParameterNames.RoiGrowFactor]; }
                set { UpdateParameter(ParameterNames.RoiGrowFactor, value); }
            }

            /// <summary>
            /// Size of subregion which is used for the second (precise) stage calculation of the best matching position
            /// Will be grown automatically if rotation angle searches extend outside the defined subregion
            /// </summary>
            public int RoiGrowFactor2
            {
                get { return (int)Parameters[ParameterNames.RoiGrowFactor2]; }
                set { UpdateParameter(ParameterNames.RoiGrowFactor2, value); }
            }
        }

        #endregion

        #region Data names

        /// <summary>
        /// Keys for the data slots. Each one is registered once in OnInitInstance and read back by
        /// the typed properties, so the two must use identical strings.
        /// </summary>
        private struct DataNames
        {
            public const string InputComponentPoints = "InputComponentPoints";
            public const string InputTargetPoints = "InputTargetPoints";
            public const string InputTargetImage = "InputTargetImage";
            public const string InputComponentImage = "InputComponentImage";
            public const string InputComponentOBB = "InputComponentOBB";

            public const string OutputTranslationX = "OutputTranslationX";
            public const string OutputTranslationY = "OutputTranslationY";
            public const string OutputRotation = "OutputRotation";

            public const string OutputBestTranslations = "OutputBestTranslations";
            public const string OutputBestRotations = "OutputBestRotations";
            public const string OutputBestCorrelations = "OutputBestCorrelations";
        }

        #endregion

        #region Fields

        /// <summary>
        /// Chooses between rematching the candidates at full resolution (true) and returning them
        /// only as lists with a zero pose (false).
        /// </summary>
        public bool FullAlgo { get; set; }
        private readonly MatchTemplateExtendedAlgorithmParameters _parameters = new MatchTemplateExtendedAlgorithmParameters();
        /// <summary>
        /// One matcher instance serves the coarse sweep and every full-resolution recheck. Its
        /// Parameters, TargetRoi and BlackRoi persist between Execute calls.
        /// </summary>
        private readonly MatchTemplateAlgorithm _matchTemplateAlgorithm = new MatchTemplateAlgorithm();
        /// <summary>
        /// Replaced with a fresh instance on every pin-model run, so no state carries over between
        /// runs.
        /// </summary>
        private MatchingPinmodelAlgorithm _matchingPinmodelAlgorithm = new MatchingPinmodelAlgorithm();
        /// <summary>
        /// Written only during the recheck stage, when a strictly higher correlation is found.
        /// </summary>
        private CvPoint2D32f _bestLocationCenterInTargetImage;
        private double _bestCorrelation;
        private IplImage _bestTemplate;
        /// <summary>
        /// Filled either by the pin-model result or by the best recheck, and cleared at the end of
        /// the template path.
        /// </summary>
        private IplImage _positioningImage;
        private IplImage _pinOverlay;
        /// <summary>
        /// Measured in full-resolution pixels and divided by ReductionDivisor for the coarse stage;
        /// the default 10 becomes 2.5 with a divisor of 4.
        /// </summary>
        private float _subRegionGrowValue = 10;
        /// <summary>
        /// Concatenated directly with fixed file names, so it needs a trailing separator.
        /// </summary>
        private string _testImagePath = @"..\";
        private bool _saveTestImages = true;
        private float _startRotation;
        /// <summary>
        /// An all-zero rectangle, like any ROI whose left and top are not positive, is treated as
        /// "no ROI" by IsTargetRoiSet.
        /// </summary>
        private CvRect _targetRoi = new CvRect(0,0,0,0);

        #endregion

        #region Constructor
        /// <summary>
        /// FullAlgo starts false, so when refinement is enabled, Execute returns candidate lists
        /// instead of a single refined pose unless the caller opts in.
        /// </summary>
        public MatchTemplateExtendedAlgorithm()
        {
            FullAlgo = false;
        }

        /// <summary>
        /// Sets the start rotation of the first matching
        /// </summary>
        public float StartRotation
        {
            get { return _startRotation; }
            set { _startRotation = value; }
        }

        /// <summary>
        /// Barely pass this flag along to the first algorithm, don't use at all in the extended
        /// </summary>
        public bool CreateRoiFromComponentBox
        {
            // Forwards directly to the shared matcher. RunTemplateMatchingOnResizedData overwrites
            // it on every coarse run, and the accurate stage sets it to false, so a value set here
            // does not survive Execute.
            get { return _matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox; }
            set { _matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = value; }
        }

        /// <summary>
        /// Optional ROI of target image which restricts the area for checking
        /// </summary>
        public CvRect TargetRoi
        {
            // Given in full-resolution coordinates. It is scaled down for the coarse search and
            // used unscaled as BlackRoi for the rechecks.
            get { return _targetRoi; }
            set { _targetRoi = value; }
        }

        /// <summary>
        /// File path for saving test output images
        /// </summary>
        public string TestImagePath
        {
            get { return _testImagePath; }
            set { _testImagePath = value; }
        }

        /// <summary>
        /// Save test images to disk
        /// </summary>
        public bool SaveTestImages
        {
            get { return _saveTestImages; }
            set { _saveTestImages = value; }
        }

        /// <summary>
        /// Added to ROI area in the matching area of the algorithm. Is used to grow the ROI area for the second 
        /// part of the algorithm
        /// </summary>
        public float SubRegionGrowValue
        {
            get { return _subRegionGrowValue; }
            set { _subRegionGrowValue = value; }
        }

        /// <summary>
        /// Position of component center in target image as calculated in the algorithm
        /// </summary>
        public CvPoint2D32f BestLocationCenterInTargetImage
        {
            get { return _bestLocationCenterInTargetImage; }
            private set { _bestLocationCenterInTargetImage = value; }
        }

        /// <summary>
        /// Final best correlation value retrieved from template matching
        /// </summary>
        public double BestCorrelation
        {
            get { return _bestCorrelation; }
            private set { _bestCorrelation = value; }
        }

        /// <summary>
        /// Sets the OpenCV template matching method which this algorithm shall by try to use first
        /// </summary>
        public void SetPreferredMatchTemplateMethod(MatchTemplateMethod method)
        {
            // Because the same matcher instance runs both stages, the preferred method applies to
            // the coarse sweep and to every recheck.
            _matchTemplateAlgorithm.PreferredMatchingMethod = method;
        }

        #endregion

        #region Algorithm override methods

        /// <summary>
        /// Hides the base property with the typed object. OnInitInstance hands this same instance
        /// to the base through algorithmParameters.
        /// </summary>
        public new MatchTemplateExtendedAlgorithmParameters Parameters
        {
            get { return _parameters; }
        }
        /// <summary>
        /// An "as" cast, so a missing or differently typed item reads as null. OnExecute relies on
        /// this null check to choose the pin-model path.
        /// </summary>
        public List<CvPoint2D32f> InputComponentPoints
        {
            get { return Data.Inputs[DataNames.InputComponentPoints].Item as List<CvPoint2D32f>; }
            set { Data.Inputs[DataNames.InputComponentPoints].Item = value; }
        }

        public List<CvPoint2D32f> InputTargetPoints
        {
            get { return Data.Inputs[DataNames.InputTargetPoints].Item as List<CvPoint2D32f>; }
            set { Data.Inputs[DataNames.InputTargetPoints].Item = value; }
        }

        public IplImage InputTargetImage
        {
            get { return Data.Inputs[DataNames.InputTargetImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputTargetImage].Item = value; }
        }

        public IplImage InputComponentImage
        {
            get { return Data.Inputs[DataNames.InputComponentImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputComponentImage].Item = value; }
        }

        /// <summary>
        /// An unboxing cast of a struct, so this input must be set before Execute; a null item
        /// throws instead of giving a default box.
        /// </summary>
        public CvBox2D InputComponentOBB
        {
            get { return (CvBox2D)Data.Inputs[DataNames.InputComponentOBB].Item; }
            set { Data.Inputs[DataNames.InputComponentOBB].Item = value; }
        }

        /// <summary>
        /// Written only by this class. Each path of OnExecute that produces a result sets all three
        /// pose outputs.
        /// </summary>
        public float OutputTranslationX
        {
            get { return (float)Data.Outputs[DataNames.OutputTranslationX].Item; }
            private set { Data.Outputs[DataNames.OutputTranslationX].Item = value; }
        }

        public float OutputTranslationY
        {
            get { return (float)Data.Outputs[DataNames.OutputTranslationY].Item; }
            private set { Data.Outputs[DataNames.OutputTranslationY].Item = value; }
        }

        public float OutputRotation
        {
            get { return (float)Data.Outputs[DataNames.OutputRotation].Item; }
            private set { Data.Outputs[DataNames.OutputRotation].Item = value; }
        }

        /// <summary>
        /// Filled only when refinement runs: by the recheck when FullAlgo is true, otherwise by
        /// CreateOutputPositions.
        /// </summary>
        public List<CvPoint2D32f> OutputBestTranslations
        {
            get { return Data.Outputs[DataNames.OutputBestTranslations].Item as List<CvPoint2D32f>; }
            private set { Data.Outputs[DataNames.OutputBestTranslations].Item = value; }
        }

        public List<float> OutputBestRotations
        {
            get { return Data.Outputs[DataNames.OutputBestRotations].Item as List<float>; }
            private set { Data.Outputs[DataNames.OutputBestRotations].Item = value; }
        }

        public List<double> OutputBestCorrelations
        {
            get { return Data.Outputs[DataNames.OutputBestCorrelations].Item as List<double>; }
            private set { Data.Outputs[DataNames.OutputBestCorrelations].Item = value; }
        }

        /// <summary>
        /// Enscaped strings of parameter names
        /// </summary>
        public struct ParameterNames
        {
            public const string ReductionDivisor = "ReductionDivisor";
            public const string RotationToleranceRough = "RotationToleranceRough";
            public const string RotationStepRough = "RotationStepRough";
            public const string RotationToleranceAccurate = "RotationToleranceAccurate";
            public const string RotationStepAccurate = "RotationStepAccurate";
            public const string NumberOfBestLocationsPerImage = "NumberOfBestLocationsPerImage";
            public const string NumberOfBestMatchesToRecheck = "NumberOfBestMatchesToRecheck";
            public const string PositionFoundCorrelationThreshold = "PositionFoundCorrelationThreshold";
            public const string RoiGrowFactor = "RoiGrowFactor";
            public const string RoiGrowFactor2 = "RoiGrowFactor2";
        }

        /// <summary>
        /// Registers every input and output slot with its expected type, then points the base
        /// algorithmParameters at the typed parameter object so both refer to one instance.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputComponentPoints, new DataItem(typeof(List<CvPoint2D32f>)));
            Inputs.Add(DataNames.InputTargetPoints, new DataItem(typeof(List<CvPoint2D32f>)));
            Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputComponentImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputComponentOBB, new DataItem(typeof(CvBox2D)));

            Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(float)));

            Outputs.Add(DataNames.OutputBestTranslations, new DataItem(typeof(List<CvPoint2D32f>)));
            Outputs.Add(DataNames.OutputBestRotations, new DataItem(typeof(List<float>)));
            Outputs.Add(DataNames.OutputBestCorrelations, new DataItem(typeof(List<double>)));

            algorithmParameters = Parameters;
        }
        #endregion

        /// <summary>
        /// Runs either the pin-model path or the template path, writing the pose outputs and,
        /// during refinement, the candidate lists. The template path runs the coarse sweep on
        /// reduced images first, then extracts its peaks, then reconfigures the shared matcher for
        /// accurate angles before any recheck.
        /// </summary>
        protected override void OnExecute()
        {
            // Both lists must be non-null and equal in length; two empty lists also take this
            // path.
            if (InputComponentPoints != null && InputTargetPoints != null && InputComponentPoints.Count - InputTargetPoints.Count == 0)
            {
                _matchingPinmodelAlgorithm = new MatchingPinmodelAlgorithm
                {
                    InputComponentPoints = InputComponentPoints,
                    InputTargetPoints = InputTargetPoints,
                    InputTargetImage = InputTargetImage,
                    InputComponentCenter = InputComponentOBB.Center
                };
                _matchingPinmodelAlgorithm.Execute();
                _positioningImage = _matchingPinmodelAlgorithm.OutputPositioningImage;
                OutputRotation = _matchingPinmodelAlgorithm.OutputRotation;
                OutputTranslationX = _matchingPinmodelAlgorithm.OutputTranslationX;
                OutputTranslationY = _matchingPinmodelAlgorithm.OutputTranslationY;
                // ScalingOverlay is only updated here, so the template path leaves whatever value
                // was set before.
                ScalingOverlay = new CvPoint2D64f(_matchingPinmodelAlgorithm.OutputComponentScalingX, _matchingPinmodelAlgorithm.OutputComponentScalingY);
                // The fixed file name is overwritten on every run.
                if (SaveTestImages && _positioningImage != null)
                    _positioningImage.SaveImage(TestImagePath + @"targetImageWithPinOverlay.png");
            }
            else
            {
                _pinOverlay = new IplImage(InputTargetImage.Size, BitDepth.U8, 1);
                // A component image with neither one nor three channels ends Execute here, with no
                // outputs written.
                if (InputComponentImage.NChannels == 1)
                    _pinOverlay = InputComponentImage;
                else if (InputComponentImage.NChannels == 3)
                    InputComponentImage.CvtColor(_pinOverlay, ColorConversion.BgrToGray);
                else
                    return;
                IplImage resizedTargetImage;
                IplImage resizedComponentImage;
                // Both reduced images take the target's reduced size, so the component image is
                // scaled to that size as well. With equal input sizes this is a plain shrink by
                // 1/ReductionDivisor.
                ResizeTargetAndComponentImage(out resizedTargetImage, out resizedComponentImage);
                // The coarse settings must be in place before RunTemplateMatchingOnResizedData
                // calls Execute on the shared matcher.
                _matchTemplateAlgorithm.Parameters.StartRotation = _startRotation;
                _matchTemplateAlgorithm.Parameters.RotationTolerance = _parameters.RotationToleranceRough;
                _matchTemplateAlgorithm.Parameters.RotationToleranceStep = _parameters.RotationStepRough;
                _matchTemplateAlgorithm.Parameters.PositionFoundCorrelationThreshold = _parameters.PositionFoundCorrelationThreshold;
                _matchTemplateAlgorithm.Parameters.RoiGrowFactor = _parameters.RoiGrowFactor;
                _matchTemplateAlgorithm.SaveTestImages = false;
                // Enabled only for the coarse run and reset right after it, so the full-resolution
                // rechecks do not inherit it.
                _matchTemplateAlgorithm.BlackenEverythingButRoi = true;
                IplImage[] rotatedTemplates;
                RunTemplateMatchingOnResizedData(resizedTargetImage, resizedComponentImage, out rotatedTemplates);
                _matchTemplateAlgorithm.BlackenEverythingButRoi = false;
                // Coarse-only result: translations are scaled back by the divisor, while the
                // rotation is kept as is. For example, a reduced shift of 25 with a divisor of 4
                // becomes 100.
                if (_parameters.RotationToleranceAccurate <= 0)
                {
                    OutputTranslationX = _matchTemplateAlgorithm.OutputTranslationX * _parameters.ReductionDivisor;
                    OutputTranslationY = _matchTemplateAlgorithm.OutputTranslationY * _parameters.ReductionDivisor;
                    OutputRotation = _matchTemplateAlgorithm.OutputRotation;
                }
                else
                {
                    CvPoint[][] bestLocations;
                    double[][] bestValues;
                    double bestValueThreshold;
                    // Must run before DisposeAllResultImages, because it reads the coarse result
                    // images and zeroes their peak pixels.
                    FindTheBestLocationsOfAllMatchingResults(out bestLocations, out bestValues, out bestValueThreshold);
                    _matchTemplateAlgorithm.DisposeAllResultImages();
                    // The rechecks blacken against the unscaled ROI, since they work on the
                    // full-resolution target.
                    _matchTemplateAlgorithm.BlackRoi = _targetRoi;
                    _matchTemplateAlgorithm.Parameters.RotationTolerance = _parameters.RotationToleranceAccurate;
                    _matchTemplateAlgorithm.Parameters.RotationToleranceStep = _parameters.RotationStepAccurate;
                    // Set to false so each recheck searches the small window that
                    // TemplateMatchingWithFullResolution assigns to TargetRoi.
                    _matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = false;
                    if (FullAlgo)
                    {
                        float bestLocationX;
                        float bestLocationY;
                        float bestRotation;
                        List<CvPoint2D32f> recheckedTranslations;
                        List<float> recheckedRotations;
                        List<double> recheckedCorrelations;
                        RecheckBestPositionsInFullResolution(rotatedTemplates, bestLocations, bestValues, bestValueThreshold,
                                                             out bestLocationX, out bestLocationY, out bestRotation,
                                                             out _bestCorrelation, out recheckedTranslations, out recheckedRotations,
                                                             out recheckedCorrelations);
                        // Saves only the template and the positioning image captured at the
                        // highest recheck correlation.
                        if (_saveTestImages)
                        {
                            if (_bestTemplate != null)
                                _bestTemplate.SaveImage(TestImagePath + @"templateImage.png");
                            if (_positioningImage != null)
                                _positioningImage.SaveImage(TestImagePath + @"targetImageWithPinOverlay.png");
                        }
                        OutputTranslationX = bestLocationX;
                        OutputTranslationY = bestLocationY;
                        OutputRotation = bestRotation;
                        OutputBestTranslations = recheckedTranslations;
                        OutputBestRotations = recheckedRotations;
                        OutputBestCorrelations = recheckedCorrelations;
                    }
                    else
                    {
                        // No single pose is computed on this path; the candidates are available
                        // only in the output lists.
                        OutputTranslationX = 0;
                        OutputTranslationY = 0;
                        OutputRotation = 0;
                        // The size of the first rotated template sets the center offset for every
                        // candidate.
                        CreateOutputPositions(bestLocations, bestValues, bestValueThreshold, rotatedTemplates[0].Width, rotatedTemplates[0].Height);
                    }
                }
                // Dropping these references keeps a later run from saving or reusing images from
                // this one.
                _bestTemplate = null;
                _positioningImage = null;
            }
        }

        /// <summary>
        /// Holds the pin-model scaling in X and Y; only the pin-model path assigns it.
        /// </summary>
        public CvPoint2D64f ScalingOverlay
        {
            get; set;
        }
        
        /// <summary>
        /// Converts the reduced-image peaks that pass the threshold into full-resolution
        /// translations, each paired with its coarse angle and correlation. Each row is scanned in
        /// stored order and stops at the first value below the threshold, which is valid because
        /// the values in each row never increase.
        /// </summary>
        private void CreateOutputPositions(CvPoint[][] bestLocations, double[][] bestValues, double bestValueThreshold,
                                           int templateWidth, int templateHeight)
        {
            OutputBestTranslations = new List<CvPoint2D32f>();
            OutputBestRotations = new List<float>();
            OutputBestCorrelations = new List<double>();
            // For a jagged array this is the number of rows, which is one per result image.
            int imageCount = bestLocations.GetLength(0);
            float templateCenterX = templateWidth * _parameters.ReductionDivisor * 0.5f;
            float templateCenterY = templateHeight * _parameters.ReductionDivisor * 0.5f;
            // Example: a 50x40 reduced template with a divisor of 4 has its center at (100,80).
            // With the box center at (120,90), delta is (-20,-10), so a peak at (30,25) maps to
            // (100,90).
            float deltaX = templateCenterX - InputComponentOBB.Center.X;
            float deltaY = templateCenterY - InputComponentOBB.Center.Y;
            for (int i = 0; i < imageCount; ++i)
            {
                // Image i belongs to the coarse sweep angle StartRotation - RotationToleranceRough
                // + i * RotationStepRough. With the defaults, i = 0 gives -45, i = 45 gives 0 and
                // i = 90 gives +45. This relies on the matcher producing one result image per step in
                // that order.
                float rotation = _startRotation - _parameters.RotationToleranceRough + i * _parameters.RotationStepRough;
                for (int j = 0; j < _parameters.NumberOfBestLocationsPerImage; ++j)
                {
                    double bestValue = bestValues[i][j];
                    if (bestValue < bestValueThreshold)
                        break;
                    float locationX = bestLocations[i][j].X * _parameters.ReductionDivisor + deltaX;
                    float locationY = bestLocations[i][j].Y * _parameters.ReductionDivisor + deltaY;
                    CvPoint2D32f location = new CvPoint2D32f(locationX, locationY);
                    OutputBestTranslations.Add(location);
                    OutputBestRotations.Add(rotation);
                    OutputBestCorrelations.Add(bestValue);
                }
            }
        }

        /// <summary>
        /// Creates reduced copies of the target and component images with the source depth and
        /// channels. Integer division truncates the size, so a width of 1001 becomes 250 with a
        /// divisor of 4.
        /// </summary>
        private void ResizeTargetAndComponentImage(out IplImage targetImageResized,
                                                   out IplImage componentImageResized)
        {
            int resizedWidth = InputTargetImage.Width / _parameters.ReductionDivisor;
            int resizedHeight = InputTargetImage.Height / _parameters.ReductionDivisor;
            targetImageResized = new IplImage(resizedWidth, resizedHeight, InputTargetImage.Depth,
                                              InputTargetImage.NChannels);
            componentImageResized = new IplImage(resizedWidth, resizedHeight, InputComponentImage.Depth,
                                                 InputComponentImage.NChannels);
            InputTargetImage.Resize(targetImageResized);
            InputComponentImage.Resize(componentImageResized);
        }

        /// <summary>
        /// Scales the component box's center and size by 1/ReductionDivisor and keeps its angle.
        /// Example: center (400,300) and size (80,40) with a divisor of 4 become (100,75) and
        /// (20,10).
        /// </summary>
        private CvBox2D ResizeComponentBox()
        {
            float scale = 1.0f / _parameters.ReductionDivisor;
            CvSize2D32f resizedSize = new CvSize2D32f(InputComponentOBB.Size.Width * scale,
                                                      InputComponentOBB.Size.Height * scale);
            CvPoint2D32f resizedCenter = new CvPoint2D32f(InputComponentOBB.Center.X * scale,
                                                          InputComponentOBB.Center.Y * scale);
            return new CvBox2D(resizedCenter, resizedSize, InputComponentOBB.Angle);
        }

        /// <summary>
        /// Scales the full-resolution ROI to the reduced image. Convert.ToInt32 rounds halves to
        /// even, so a left of 10/4 = 2.5 becomes 2, while 14/4 = 3.5 becomes 4.
        /// </summary>
        private CvRect ResizeTargetRoi()
        {
            double scale = 1.0d / _parameters.ReductionDivisor;
            double top = _targetRoi.Top * scale;
            double left = _targetRoi.Left * scale;
            double width = _targetRoi.Width * scale;
            double height = _targetRoi.Height * scale;
            return new CvRect(Convert.ToInt32(left), Convert.ToInt32(top), Convert.ToInt32(width), Convert.ToInt32(height));
        }

        /// <summary>
        /// The ROI counts as set only when its left or top is positive. A ROI anchored at (0,0)
        /// therefore counts as unset, whatever its size.
        /// </summary>
        private bool IsTargetRoiSet()
        {
            if (_targetRoi.Left <= 0 && _targetRoi.Top <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// Puts the shared matcher into ROI or box mode, feeds it the reduced inputs and runs the
        /// coarse sweep. The rotated templates are cloned before the matcher's own copies are
        /// disposed, so the caller's array stays valid.
        /// </summary>
        private void RunTemplateMatchingOnResizedData(IplImage targetImageResized, IplImage componentImageResized, out IplImage[] rotatedTemplates)
        {
            CvRect newTargetRoi;
            if (IsTargetRoiSet())
            {
                // do not grow target Roi
                _matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = false;
                newTargetRoi = ResizeTargetRoi();
                // The same reduced rectangle serves as both the search window and the blackening
                // area.
                _matchTemplateAlgorithm.TargetRoi = newTargetRoi;
                _matchTemplateAlgorithm.BlackRoi = newTargetRoi;
            }
            else
                _matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = true;

            CvBox2D resizedBox = ResizeComponentBox();
            _matchTemplateAlgorithm.InputTargetImage = targetImageResized;
            _matchTemplateAlgorithm.InputComponentImage = componentImageResized;
            _matchTemplateAlgorithm.InputComponentOBB = resizedBox;
            // The grow value is given in full-resolution pixels, so it is divided here: 10 becomes
            // 2.5 with a divisor of 4.
            _matchTemplateAlgorithm.SubRegionGrowValue = _subRegionGrowValue / _parameters.ReductionDivisor;
            _matchTemplateAlgorithm.Execute();
            int templateCount = _matchTemplateAlgorithm.AllRotatedTemplates.Length;
            rotatedTemplates = new IplImage[templateCount];
            // Cloning is required because DisposeAllRotatedTemplates on the next line releases the
            // matcher's images.
            for (int i = 0; i < templateCount; ++i)
                rotatedTemplates[i] = _matchTemplateAlgorithm.AllRotatedTemplates[i].Clone();
            _matchTemplateAlgorithm.DisposeAllRotatedTemplates();
        }

        /// <summary>
        /// For each result image, repeatedly takes the maximum and then zeroes that single pixel,
        /// collecting NumberOfBestLocationsPerImage peaks with values that never increase. The
        /// threshold is then the (NumberOfBestMatchesToRecheck+1)-th largest value overall.
        /// Example: 91 images with 5 peaks each gives 455 values, and K=5 picks index 449. When the
        /// pool is small, the index clamps to 0 so every peak passes. At least one result image is
        /// required.
        /// </summary>
        private void FindTheBestLocationsOfAllMatchingResults(out CvPoint[][] bestLocations, out double[][] bestValues,
                                                              out double bestValueThreshold)
        {
            bestLocations = new CvPoint[_matchTemplateAlgorithm.AllResultImages.Length][];
            bestValues = new double[_matchTemplateAlgorithm.AllResultImages.Length][];
            List<double> valuesList = new List<double>();
            for (int i = 0; i < _matchTemplateAlgorithm.AllResultImages.Length; ++i)
            {
                bestLocations[i] = new CvPoint[_parameters.NumberOfBestLocationsPerImage];
                bestValues[i] = new double[_parameters.NumberOfBestLocationsPerImage];
                for (int j = 0; j < _parameters.NumberOfBestLocationsPerImage; ++j)
                {
                    double minval;
                    double maxval;
                    CvPoint minloc;
                    CvPoint maxloc;
                    _matchTemplateAlgorithm.AllResultImages[i].MinMaxLoc(out minval, out maxval, out minloc, out maxloc);

                    // Adds the matcher's TargetRoi offset to turn the ROI-relative position into
                    // reduced target coordinates.
                    CvPoint bestLocation = new CvPoint(maxloc.X + _matchTemplateAlgorithm.TargetRoi.X,
                                                       maxloc.Y + _matchTemplateAlgorithm.TargetRoi.Y);
                    bestLocations[i][j] = bestLocation;
                    bestValues[i][j] = maxval;

                    // Only the peak pixel itself is cleared, so the next peak may be a neighboring
                    // pixel of the same blob.
                    _matchTemplateAlgorithm.AllResultImages[i].Set2D(maxloc.Y, maxloc.X, new CvScalar(0));
                    valuesList.Add(maxval);
                }
            }
            valuesList.Sort();
            int thresholdIndex = valuesList.Count - 1 - Parameters.NumberOfBestMatchesToRecheck;
            if (thresholdIndex < 0)
                thresholdIndex = 0;
            bestValueThreshold = valuesList[thresholdIndex];
        }

        private void FindBestLocationOfAllMatchingResults(out CvPoint bestLocation, out float bestRotation)
        {
            bestLocation = new CvPoint(0, 0);
            bestRotation = 0;
            double bestValue = 0;
            for (int i = 0; i < _matchTemplateAlgorithm.AllResultImages.Length; ++i)
            {
                double minval;
                double maxval;
                CvPoint minloc;
                CvPoint maxloc;
                _matchTemplateAlgorithm.AllResultImages[i].MinMaxLoc(out minval, out maxval, out minloc, out maxloc);
                if (bestValue > maxval)
                {
                    bestRotation = -_parameters.RotationToleranceRough + (i * _parameters.RotationStepRough);
                    CvPoint maxPosition = new CvPoint(maxloc.X + _matchTemplateAlgorithm.TargetRoi.X,
                                                      maxloc.Y + _matchTemplateAlgorithm.TargetRoi.Y);
                    bestLocation = maxPosition;
                }
            }
        }

        private void FindLocalMaxima(IplImage img, int nrOfMaxima, out List<CvPoint> locations, out List<double> correlation)
        {
            locations = new List<CvPoint>();
            correlation = new List<double>();
            int i = 0;
            IplImage countedImage = new IplImage(img.Size, BitDepth.U8, 1);
            countedImage.Set(new CvScalar(255));
            IplImage tmpImage = new IplImage(img.Size, BitDepth.U8, 1);
            while(i < nrOfMaxima)
            {
                double minval, maxval;
                CvPoint minloc, maxloc;
                img.MinMaxLoc(out minval, out maxval, out minloc, out maxloc, countedImage);
                locations.Add(new CvPoint(maxloc.X + _matchTemplateAlgorithm.TargetRoi.X, maxloc.Y + _matchTemplateAlgorithm.TargetRoi.Y));
                correlation.Add(maxval);
                ++i;
                if(maxval <= 0)
                    return;
                countedImage.SetReal2D(maxloc.Y, maxloc.X, 0);
                CvPoint rectStart = maxloc;
                CvPoint rectEnd = maxloc;
                double oldMaxval = maxval;
                for (int j = 0; j < 10; ++j )
                {
                    rectStart.X = rectStart.X - 1;
                    rectStart.Y = rectStart.Y - 1;
                    rectEnd.X = rectEnd.X + 1;
                    rectEnd.Y = rectEnd.Y + 1;
                    if (rectStart.X < 0 || rectStart.Y < 0 || rectEnd.X >= img.Width || rectEnd.Y >= img.Height)
                    {
                        break;
                    }
                    tmpImage.SetZero();
                    tmpImage.Rectangle(rectStart, rectEnd, new CvScalar(255), 1, LineType.Link4);
                    double minActual, maxActual;
                    img.MinMaxLoc(out minActual, out maxActual, tmpImage);
                    if (maxActual <= oldMaxval)
                    {
                        countedImage.Set(new CvScalar(0), tmpImage);
                        oldMaxval = maxActual;
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Rematches every coarse peak at or above the threshold at full resolution around its
        /// location and starting angle. Every success is recorded in the output lists, and the
        /// pose, center, template and positioning image of the strictly highest correlation are
        /// kept. If no recheck succeeds, all outputs stay zero and the lists stay empty.
        /// </summary>
        private void RecheckBestPositionsInFullResolution(IplImage[] rotatedTemplates, CvPoint[][] bestLocations, double[][] bestValues,
                                                          double bestValueThreshold,
                                                          out float bestTranslationX, out float bestTranslationY, out float bestRotation,
                                                          out double bestCorrelation, out List<CvPoint2D32f> recheckedTranslations,
                                                          out List<float> recheckedRotations, out List<double> recheckedCorrelations)
        {
            bestCorrelation = 0;
            bestTranslationX = 0;
            bestTranslationY = 0;
            bestRotation = 0;
            recheckedTranslations = new List<CvPoint2D32f>();
            recheckedRotations = new List<float>();
            recheckedCorrelations = new List<double>();
            for (int i = 0; i < rotatedTemplates.Length; ++i)
            {
                for (int j = 0; j < _parameters.NumberOfBestLocationsPerImage; ++j)
                {
                    // Because each row never increases, the first value below the threshold ends
                    // that row.
                    if (bestValues[i][j] < bestValueThreshold)
                        break;
                    float translationX;
                    float translationY;
                    float rotation;
                    double correlation;
                    // The starting angle is derived from the image index in the same way as in
                    // CreateOutputPositions.
                    bool recheckSucceeded = TemplateMatchingWithFullResolution(
                        rotatedTemplates[i], _startRotation - _parameters.RotationToleranceRough + i*_parameters.RotationStepRough, bestLocations[i][j],
                        out translationX, out translationY, out rotation, out correlation);

                    if (recheckSucceeded)
                    {
                        recheckedTranslations.Add(new CvPoint2D32f(translationX, translationY));
                        recheckedRotations.Add(rotation);
                        recheckedCorrelations.Add(correlation);
                        // A strict comparison keeps the first of tied correlations. Starting from
                        // 0, a correlation of zero or less never becomes the best.
                        if (correlation > bestCorrelation)
                        {
                            bestCorrelation = correlation;
                            bestTranslationX = translationX;
                            bestTranslationY = translationY;
                            bestRotation = rotation;
                            // Read from the matcher right after the successful Execute and before
                            // the disposal calls below.
                            _bestLocationCenterInTargetImage =
                                new CvPoint2D32f(_matchTemplateAlgorithm.BestLocationCenterInTargetImage.X,
                                                 _matchTemplateAlgorithm.BestLocationCenterInTargetImage.Y);
                            // These are clones, so the disposal below does not release the kept
                            // best images.
                            _bestTemplate = _matchTemplateAlgorithm.ResizedTemplateImage.Clone();
                            _positioningImage = _matchTemplateAlgorithm.PositioningImage.Clone();
                            IplImage bestResultImage = _matchTemplateAlgorithm.BestResultImage.Clone();
                        }
                    }
                    // Runs after every recheck, whether or not it succeeded.
                    _matchTemplateAlgorithm.DisposeAllResultImages();
                    _matchTemplateAlgorithm.DisposeAllRotatedTemplates();
                }
                // Forces a collection and waits for finalizers after each rotation's rechecks, so
                // images released in the loop are reclaimed before the next rotation.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Maps a reduced peak to a full-resolution window padded by one divisor on each side, then
        /// runs the accurate sweep there. Example: peak (30,25), divisor 4 and a 50x40 template
        /// give x=116, y=96 and a window of 208x168. Returns false with zero outputs when the
        /// matcher reports no match.
        /// </summary>
        private bool TemplateMatchingWithFullResolution(IplImage rotatedTemplate, float rotation, CvPoint locationInReducedImage,
                                                        out float outputTranslationX, out float outputTranslationY,
                                                        out float outputRotation, out double correlation)
        {
            IplImage rotatedTmpl = rotatedTemplate;
            IplImage targetImage = InputTargetImage;
            int reductionDivisor = _parameters.ReductionDivisor;
            int x = locationInReducedImage.X * _parameters.ReductionDivisor - reductionDivisor;
            if (x < 0)
                x = 0;
            int y = locationInReducedImage.Y * _parameters.ReductionDivisor - reductionDivisor;
            if (y < 0)
                y = 0;
            CvRect newRoi = new CvRect(x, y, rotatedTmpl.Width * _parameters.ReductionDivisor + 2 * reductionDivisor, 
                rotatedTmpl.Height * _parameters.ReductionDivisor + 2 * reductionDivisor);
            _matchTemplateAlgorithm.TargetRoi = newRoi;
            // The tolerance and step were already set to the accurate values, so the matcher
            // sweeps ± RotationToleranceAccurate around this coarse angle.
            _matchTemplateAlgorithm.Parameters.StartRotation = rotation;
            _matchTemplateAlgorithm.InputTargetImage = targetImage;
            _matchTemplateAlgorithm.InputComponentImage = InputComponentImage;
            // The full-resolution originals are used here, not the reduced copies.
            _matchTemplateAlgorithm.InputComponentOBB = InputComponentOBB;
            // Passed unscaled because this run works at full resolution.
            _matchTemplateAlgorithm.SubRegionGrowValue = _subRegionGrowValue;
            _matchTemplateAlgorithm.Execute();
            if (_matchTemplateAlgorithm.OutputMatchingSucceeded)
            {
                outputTranslationX = _matchTemplateAlgorithm.OutputTranslationX;
                outputTranslationY = _matchTemplateAlgorithm.OutputTranslationY;
                outputRotation = _matchTemplateAlgorithm.OutputRotation;
                correlation = _matchTemplateAlgorithm.BestCorrelation;
                return true;
            }
            outputTranslationX = 0;
            outputTranslationY = 0;
            outputRotation = 0;
            correlation = 0;
            return false;
        }
    }
}
