/*
 * Finds where a component image sits in a target image and reports its translation, rotation and
 * correlation. Every run starts with an extended template matcher, and in plain mode its best
 * result is copied out unchanged. In the validation modes, pins are traced along the four sides of
 * the component's box, and for each candidate pose the box is mapped into the target so pads can
 * be found there and compared with the pins. The candidate with the highest validation score wins
 * and may then be refined by a narrow second template match before an overlay image is saved. The
 * arrangement, box points and pin model are shared fields that must be filled in a fixed order
 * within one run.
 */
using System;
using System.Collections.Generic;
using DorviTro.Algorithms;
using DorviTro.Core;
using OpenCvSharp;
namespace HR600Algorithm
{
   public  class MatchTemplateExtendedAlgorithm2 : Algorithm
    {
        #region Fields
        #region Parameter

        /// <summary>
        /// Key strings for the entries of the parameter set; they must match the keys registered in
        /// MatchTemplateExtendedAlgorithm2Parameters, or lookups by these names will miss.
        /// </summary>
        public struct ParameterNames
        {
            public const string ReductionDivisor = "ReductionDivisor";
            public const string RotationToleranceRough = "RotationToleranceRough";
            public const string RotationStepRough = "RotationStepRough";
            public const string RotationToleranceAccurate = "RotationToleranceAccurate";
            public const string RotationStepAccurate = "RotationStepAccurate";
            public const string PositionFoundCorrelationThreshold = "PositionFoundCorrelationThreshold";
            public const string RoiGrowFactor = "RoiGrowFactor";
            public const string RoiGrowFactor2 = "RoiGrowFactor2";
            public const string SubPixelPrecision = "SubPixelPrecision";
        }

        /// <summary>
        /// Single parameter instance, handed to the base class in OnInitInstance and copied into
        /// the inner matcher on every run, so changes take effect on the next Execute.
        /// </summary>
        private readonly MatchTemplateExtendedAlgorithm2Parameters _parameters = new MatchTemplateExtendedAlgorithm2Parameters();
        /// <summary>
        /// Per-component settings that pick the matching method, the weights, the fast/validation
        /// flags and the ROI grow value; replaceable through the public setter between runs.
        /// </summary>
        private ComponentParameters _componentParameters = new ComponentParameters();
        /// <summary>
        /// A zero-sized rectangle by default; passed to the extended matcher as its target ROI and
        /// to the fine matcher as BlackRoi.
        /// </summary>
        private CvRect _targetRoi = new CvRect(0, 0, 0, 0);

        /// <summary>
        /// Inner algorithms are kept for the lifetime of this instance, so their settings persist
        /// between runs unless they are set again here.
        /// </summary>
        private readonly MatchTemplateExtendedAlgorithm  _matchTemplateExtendedAlgorithm = new MatchTemplateExtendedAlgorithm();
        private readonly MatchTemplateAlgorithm _matchTemplateAlgorithm = new MatchTemplateAlgorithm();
        /// <summary>
        /// Traces pins in the component image, while the instance below traces pads in the target
        /// image; both are of the same type but are fed different images.
        /// </summary>
        private readonly FindPadModelAlgorithm _findPinModelAlgorithm = new FindPadModelAlgorithm();
        private readonly FindPadModelAlgorithm _findPadModelAlgorithm = new FindPadModelAlgorithm();
        private readonly MatchingValidationAlgorithm _matchingValidationAlgorithm = new MatchingValidationAlgorithm();

        /// <summary>
        /// Raised by SwitchToNextMatchingMode and cleared at the start of every OnExecute, so it
        /// only reports a switch made since the last run began.
        /// </summary>
        private bool _matchingModeChanged;
        /// <summary>
        /// Four corner points of the component's oriented box, set by DetermineBoxPoints; side i
        /// runs from point i to point (i + 1) % 4.
        /// </summary>
        private CvPoint2D32f[] _pinBoxPoints;
        /// <summary>
        /// Pin model of the component image: four entries per array, one for each box side, filled
        /// by FindPinModel and read by TransformPinPositions and CalculateMeanPinDistance.
        /// </summary>
        private PinModelResultStruct _pinModel;
        private StatisticalPinDetectionAlgorithm.PinArrangementType _pinArrangement;

        private MatchingModeType _matchingMode = MatchingModeType.NormalMatching;

        /// <summary>
        /// Lets a caller see whether the mode was switched since the current or last run started.
        /// </summary>
        public bool MatchingModeChanged
        {
            get { return _matchingModeChanged; }
        }


        /// <summary>
        /// Sets the same path on both inner matchers; reads come from the extended matcher, whose
        /// path is also the prefix for the image written by SaveResultImage.
        /// </summary>
        public string TestImagePath
        {
            set
            {
                _matchTemplateExtendedAlgorithm.TestImagePath = value;
                _matchTemplateAlgorithm.TestImagePath = value;
            }
            get { return _matchTemplateExtendedAlgorithm.TestImagePath; }
        }

        public CvRect TargetRoi
        {
            get { return _targetRoi; }
            set { _targetRoi = value; }
        }

        public bool TransformTargetImage { get; set; }


        #endregion


        public MatchTemplateExtendedAlgorithm2Parameters Parameters
        {
            get { return _parameters; }
        }


        public ComponentParameters ComponentParameters
        {
            get { return _componentParameters; }
            set { _componentParameters = value; }
        }

        /// <summary>
        /// Casts the integer with no range check; for example, 0 selects
        /// UseModeFromComponentParameters and 2 selects MatchingWithValidationFast. A value outside
        /// 0 to 3 matches no named mode, so OnExecute treats it like NormalMatching.
        /// </summary>
        public void SetMatchingMode(int initMode)
        {
            _matchingMode = (MatchingModeType)initMode;
        }

        /// <summary>
        ///     Change to the next MatchingModeType
        /// </summary>
        public void SwitchToNextMatchingMode()
        {
            // Steps through the enum order and wraps back to NormalMatching, so
            // UseModeFromComponentParameters is never reached by switching: 1 → 2 → 3, then 4 is
            // out of range and becomes 1, and a start value of 0 also becomes 1.
            var n = (int)_matchingMode;
            n++;
            if (n < (int)MatchingModeType.NormalMatching || n > (int)MatchingModeType.MatchingWithValidationComplete)
                n = (int)MatchingModeType.NormalMatching;

            _matchingMode = (MatchingModeType)n;
            _matchingModeChanged = true;
        }

        /// <summary>
        ///     Reset the MatchingModeType to its defaul value
        /// </summary>
        public void ResetMatchingMode()
        {
            // Leaves MatchingModeChanged untouched; only SwitchToNextMatchingMode raises it.
            _matchingMode = MatchingModeType.NormalMatching;
        }

        #region Input / Output

        /// <summary>
        /// Input and output accessors read and write the named DataItem slots registered in
        /// OnInitInstance; accessing one before registration fails on the dictionary lookup.
        /// </summary>
        public IplImage InputTargetImage
        {
            get { return Data.Inputs["InputTargetImage"].Item as IplImage; }
            set { Data.Inputs["InputTargetImage"].Item = value; }
        }

        public IplImage InputComponentImage
        {
            get { return Data.Inputs["InputComponentImage"].Item as IplImage; }
            set { Data.Inputs["InputComponentImage"].Item = value; }
        }

        public CvBox2D InputComponentOBB
        {
            // Unboxing casts: if the slot's Item is still null, casting to a value type throws a
            // NullReferenceException, so these inputs must be set before Execute.
            get { return (CvBox2D)Data.Inputs["InputComponentOBB"].Item; }
            set { Data.Inputs["InputComponentOBB"].Item = value; }
        }

        public float InputPinHeight
        {
            get { return (float)Data.Inputs["InputPinHeight"].Item; }
            set { Data.Inputs["InputPinHeight"].Item = value; }
        }

        public string InputComponentType
        {
            get { return (string)Data.Inputs["InputComponentType"].Item; }
            set { Data.Inputs["InputComponentType"].Item = value; }
        }

        public List<CvPoint2D32f> InputComponentPoints
        {
            get { return Data.Inputs["InputComponentPoints"].Item as List<CvPoint2D32f>; }
            set { Data.Inputs["InputComponentPoints"].Item = value; }
        }

        public List<CvPoint2D32f> InputTargetPoints
        {
            get { return Data.Inputs["InputTargetPoints"].Item as List<CvPoint2D32f>; }
            set { Data.Inputs["InputTargetPoints"].Item = value; }
        }

        /// <summary>
        /// Outputs have private setters; OnExecute resets all four to zero first, so a run that
        /// finds no accepted candidate reports zeros.
        /// </summary>
        public float OutputTranslationX
        {
            get { return (float)Data.Outputs["OutputTranslationX"].Item; }
            private set { Data.Outputs["OutputTranslationX"].Item = value; }
        }

        public float OutputTranslationY
        {
            get { return (float)Data.Outputs["OutputTranslationY"].Item; }
            private set { Data.Outputs["OutputTranslationY"].Item = value; }
        }

        public float OutputRotation
        {
            get { return (float)Data.Outputs["OutputRotation"].Item; }
            private set { Data.Outputs["OutputRotation"].Item = value; }
        }

        public double OutputCorrelation
        {
            // Unlike the float outputs, this getter returns 0 when nothing has been written yet,
            // instead of failing on the unboxing cast.
            get
            {
                if (Data.Outputs["OutputCorrelation"].Item == null)
                    return 0;

                return (double)Data.Outputs["OutputCorrelation"].Item;
            }
            private set { Data.Outputs["OutputCorrelation"].Item = value; }
        }

        /// <summary>
        /// Same strings as the slot keys used by the accessors and OnInitInstance; keep them in
        /// step when renaming a slot.
        /// </summary>
        public struct DataNames
        {
            public const string InputTargetImage = "InputTargetImage";
            public const string InputComponentImage = "InputComponentImage";
            public const string InputComponentOBB = "InputComponentOBB";
            public const string InputPinHeight = "InputPinHeight";
            public const string InputComponentType = "InputComponentType";
            public const string InputComponentPoints = "InputComponentPoints";
            public const string InputTargetPoints = "InputTargetPoints";
            public const string OutputTranslationX = "OutputTranslationX";
            public const string OutputTranslationY = "OutputTranslationY";
            public const string OutputRotation = "OutputRotation";
            public const string OutputCorrelation = "OutputCorrelation";
        }

        /// <summary>
        /// Registers every input and output slot with its expected type; the accessors above depend
        /// on these exact keys.
        /// </summary>
        protected override void OnInitInstance()
        {
            //
            // Input Image
            //
            Inputs.Add("InputTargetImage", new DataItem(typeof(IplImage)));
            Inputs.Add("InputComponentImage", new DataItem(typeof(IplImage)));
            Inputs.Add("InputComponentOBB", new DataItem(typeof(CvBox2D)));
            Inputs.Add("InputPinHeight", new DataItem(typeof(float)));
            Inputs.Add("InputComponentType", new DataItem(typeof(string)));
            Inputs.Add("InputComponentPoints", new DataItem(typeof(List<CvPoint2D32f>)));
            Inputs.Add("InputTargetPoints", new DataItem(typeof(List<CvPoint2D32f>)));

            Outputs.Add("OutputTranslationX", new DataItem(typeof(float)));
            Outputs.Add("OutputTranslationY", new DataItem(typeof(float)));
            Outputs.Add("OutputRotation", new DataItem(typeof(float)));
            Outputs.Add("OutputCorrelation", new DataItem(typeof(double)));

            // Binds this instance's parameter set to the base-class field so both refer to the
            // same object.
            algorithmParameters = _parameters;
        }

        #endregion


        protected override void OnExecute()
        {
            // Cleared on each run, so MatchingModeChanged reflects only switches made after this
            // point.
            _matchingModeChanged = false;

            // Reset before any branch so that every early return or rejected candidate still
            // leaves defined outputs.
            OutputTranslationX = 0;
            OutputTranslationY = 0;
            OutputRotation = 0;
            OutputCorrelation = 0;

            // The segmented image is written back into the input slot, so every later read of
            // InputTargetImage in this run, including the inner matchers, pad search and saved
            // overlay, sees the segmented version.
            if (TransformTargetImage)
                InputTargetImage = BaseFunctions.SegmentGreenBackground(InputTargetImage);

            //
            //  Fullfill the input of the extended matching algorithm
            //
            SetMatchTemplateInput();

            //
            //  Execute the extended matching algorithm
            //
            _matchTemplateExtendedAlgorithm.Execute();

            // Takes over the inner matcher's overlay scale and then clears the inner value to a
            // zero point.
            ScalingOverlay = _matchTemplateExtendedAlgorithm.ScalingOverlay;
            _matchTemplateExtendedAlgorithm.ScalingOverlay = (CvPoint2D64f)default(CvPoint2D32f);

            // The mode decides whether candidates are validated: from the component parameters
            // when in UseModeFromComponentParameters, always for the two validation modes, and
            // never for NormalMatching.
            var matchingWithValidation = false;
            if ((int)_matchingMode == (int)MatchingModeType.UseModeFromComponentParameters)
            {
                //
                //  We need to read the matching mode from component parameter
                //
                matchingWithValidation = _componentParameters.UseValidation;
            }
            else
            if (_matchingMode == MatchingModeType.MatchingWithValidationFast || _matchingMode == MatchingModeType.MatchingWithValidationComplete)
            {
                matchingWithValidation = true;
            }

            // Plain mode ends here with the inner matcher's single best pose and raw
            // BestCorrelation; no pin/pad search runs and no overlay image is saved.
            if (!matchingWithValidation)
            {
                //
                //  copy the output of the extended matching algorithm
                //
                OutputTranslationX = _matchTemplateExtendedAlgorithm.OutputTranslationX;
                OutputTranslationY = _matchTemplateExtendedAlgorithm.OutputTranslationY;
                OutputRotation = _matchTemplateExtendedAlgorithm.OutputRotation;
                OutputCorrelation = _matchTemplateExtendedAlgorithm.BestCorrelation;
                return;
            }

            //
            //  get all translation/rotation values with which a match was found
            //
            var translations = _matchTemplateExtendedAlgorithm.OutputBestTranslations;
            var rotations = _matchTemplateExtendedAlgorithm.OutputBestRotations;
            var correlations = _matchTemplateExtendedAlgorithm.OutputBestCorrelations;

            //
            //  calculate the value of correlation a perfect match have
            //
            var fullCorrelation = CalculateMaxCorrelation(InputComponentImage);

            //
            //  normalize the matching results
            //
            var normalizationDivisor = fullCorrelation / (_parameters.ReductionDivisor * _parameters.ReductionDivisor);
            var normalizedCorrelations = BaseFunctions.Normalize(correlations, normalizationDivisor);


            // Both line-profile searches use the same sub-pixel setting, so component pins and
            // target pads are measured with equal precision.
            _findPinModelAlgorithm.Parameters.SubpixelPrecisionOfLineProfiles = _parameters.SubPixelPrecision;
            _findPadModelAlgorithm.Parameters.SubpixelPrecisionOfLineProfiles = _parameters.SubPixelPrecision;

            //
            //  analyze the pin arrangement of the input composant
            //
            DeterminePinArrangement();

            //
            //  determine the pin positions of the input component image
            //
            DetermineBoxPoints();

            //
            //  find the circles near the box points of the input input component image
            //
            FindPinModel();

            //
            //  setup the validation algorithm with informations of the components pin model (former pad model)
            //
            _matchingValidationAlgorithm.InputPinNumbers = _pinModel.NumberOfPins;
            _matchingValidationAlgorithm.InputPinDistances = _pinModel.MeanDistances;

            //
            //  setup the algorithm for circle search in the target image
            //
            SetPadModelInput();

            // Weights are copied from the component parameters once per run, before any candidate
            // is scored.
            SetValidationParamters();

            //
            //  find the best matching position described by its validation result
            //
            var bestValidationValue = 0.0;

            for (var i = 0; i < translations.Count; i++)
            {
                //
                //  calculate the pin positions of the input component image with the current (translation / rotation) parameters
                //
                var transformationMatrix = BaseFunctions.GetTranslationRotationMatrix(translations[i].X , translations[i].Y, InputComponentOBB.Center, rotations[i] );

                OpenCvSharp.CvPoint2D32f[] pinsStart;
                OpenCvSharp.CvPoint2D32f[] pinsEnd;

                // Sides whose pin ends were not found keep default points in these arrays.
                TransformPinPositions(transformationMatrix, out pinsStart, out pinsEnd);

                //
                //  setup the validation algorithm - pin positions
                //
                _matchingValidationAlgorithm.InputPinStartPositions = pinsStart;
                _matchingValidationAlgorithm.InputPinEndPositions = pinsEnd;

                //
                //  find the circles in the target image
                //
                var targetPadModel = FindPadModel( transformationMatrix);

                //
                //  setup the validation algorithm - circle results
                //
                _matchingValidationAlgorithm.InputPadStartPositions = targetPadModel.StartPositions;
                _matchingValidationAlgorithm.InputPadEndPositions = targetPadModel.EndPositions;
                _matchingValidationAlgorithm.InputPadNumbers = targetPadModel.NumberOfPins;
                _matchingValidationAlgorithm.InputPadDistances = targetPadModel.MeanDistances;

                // The validation step combines the normalized correlation of this candidate with
                // the pin/pad comparison using the weights set above.
                _matchingValidationAlgorithm.InputCorrelation = normalizedCorrelations[i];

                //
                //  perform the validation: find the best match between my and target
                //
                _matchingValidationAlgorithm.Execute();

                // Candidates that do not beat the best score so far leave the outputs untouched.
                if (_matchingValidationAlgorithm.OutputResult <= bestValidationValue)
                    continue;

                bestValidationValue = _matchingValidationAlgorithm.OutputResult;

                OutputTranslationX = translations[i].X;
                OutputTranslationY = translations[i].Y;
                OutputRotation = rotations[i];
                OutputCorrelation = normalizedCorrelations[i];
            }

            //
            //  Only perform matching on fine scale when:
            //  1: FastMode is selected
            //  1.1: or the current matching mode is set to MatchingWithValidationFast
            //
            var doFasterMatching = false;
            if ((int)_matchingMode == (int)MatchingModeType.UseModeFromComponentParameters)
            {
                doFasterMatching = _componentParameters.FastMode;
            }
            else if (_matchingMode == MatchingModeType.MatchingWithValidationFast)
            {
                doFasterMatching = true;
            }

            if (doFasterMatching)
            {
                float resultTranslationX;
                float resultTranslationY;
                float resultRotation;
                double resultCorrelation;

                // The best validated pose is the starting point; the template argument is passed
                // as null and FineMatching does not read it.
                FineMatching(null, OutputTranslationX, OutputTranslationY,OutputRotation,OutputCorrelation, out resultTranslationX, out resultTranslationY, out resultRotation, out resultCorrelation);

                OutputTranslationX = resultTranslationX;
                OutputTranslationY = resultTranslationY;
                OutputRotation = resultRotation;
                // Here the fine correlation is divided by fullCorrelation alone, without the
                // reduction-divisor factor used for the candidate correlations above.
                OutputCorrelation = resultCorrelation / fullCorrelation;
            }

            // Reached only on the validation path, since plain mode returned earlier.
            SaveResultImage();
        }

        /// <summary>
        /// Overlay scale copied from the extended matcher during OnExecute.
        /// </summary>
        public CvPoint2D64f ScalingOverlay { get; set; }

        /// <summary>
        /// Pushes this run's parameters, component settings and inputs into the extended matcher;
        /// it must be called before that matcher's Execute.
        /// </summary>
        private void SetMatchTemplateInput()
        {
            _matchTemplateExtendedAlgorithm.Parameters.ReductionDivisor = _parameters.ReductionDivisor;
            _matchTemplateExtendedAlgorithm.Parameters.RotationToleranceRough = _parameters.RotationToleranceRough;
            _matchTemplateExtendedAlgorithm.Parameters.RotationStepRough = _parameters.RotationStepRough;
            _matchTemplateExtendedAlgorithm.Parameters.RotationToleranceAccurate = _parameters.RotationToleranceAccurate;
            _matchTemplateExtendedAlgorithm.Parameters.RotationStepAccurate = _parameters.RotationStepAccurate;
            _matchTemplateExtendedAlgorithm.Parameters.PositionFoundCorrelationThreshold = _parameters.PositionFoundCorrelationThreshold;
            _matchTemplateExtendedAlgorithm.Parameters.RoiGrowFactor = _parameters.RoiGrowFactor;
            _matchTemplateExtendedAlgorithm.Parameters.RoiGrowFactor2 = _parameters.RoiGrowFactor2;

            _matchTemplateExtendedAlgorithm.SetPreferredMatchTemplateMethod(_componentParameters.GetMatchTemplateMethod());
            _matchTemplateExtendedAlgorithm.Parameters.NumberOfBestLocationsPerImage = _componentParameters.NumberOfBestLocationsPerImage;
            _matchTemplateExtendedAlgorithm.Parameters.NumberOfBestMatchesToRecheck = _componentParameters.NumberOfBestMatchesToRecheck;

            // FullAlgo starts as true and is turned off only for fast validation: component
            // parameters with both FastMode and UseValidation set, or the
            // MatchingWithValidationFast mode.
            _matchTemplateExtendedAlgorithm.FullAlgo = true;

            if ((int)_matchingMode == (int)MatchingModeType.UseModeFromComponentParameters)
            {
                if (_componentParameters.FastMode && _componentParameters.UseValidation)
                {
                    _matchTemplateExtendedAlgorithm.FullAlgo = false;
                }
            }
            else
            {
                if (_matchingMode == MatchingModeType.MatchingWithValidationFast)
                {
                    _matchTemplateExtendedAlgorithm.FullAlgo = false;
                }
            }

            // Test images are always requested from the extended matcher, whatever the mode.
            _matchTemplateExtendedAlgorithm.SaveTestImages = true;
            _matchTemplateExtendedAlgorithm.SubRegionGrowValue = _componentParameters.SubRegionGrowValue;
            _matchTemplateExtendedAlgorithm.TargetRoi = _targetRoi;
            _matchTemplateExtendedAlgorithm.InputTargetImage = InputTargetImage;
            _matchTemplateExtendedAlgorithm.InputComponentImage = InputComponentImage;
            _matchTemplateExtendedAlgorithm.InputComponentOBB = InputComponentOBB;
            _matchTemplateExtendedAlgorithm.InputComponentPoints = InputComponentPoints;
            _matchTemplateExtendedAlgorithm.InputTargetPoints = InputTargetPoints;
        }


        /// <summary>
        /// Runs the plain template matcher in a small window around the given pose and returns its
        /// result; the outputs are first set to the inputs so they are always assigned.
        /// </summary>
        private void FineMatching(IplImage rotatedTemplate, float translationX, float translationY, float rotation, double correlation, out float resultTranslationX, out float resultTranslationY, out float resultRotation, out double resultCorrelation  )
        {
            //
            //  Initialize the output data with the input data
            //
            resultTranslationX = translationX;
            resultTranslationY = translationY;
            resultRotation = rotation;
            resultCorrelation = correlation;

            // Rotation search is limited to the accurate tolerance and step, starting at the given
            // rotation, for example ±1° in steps of 0.1° with the defaults.
            _matchTemplateAlgorithm.BlackRoi = _targetRoi;
            _matchTemplateAlgorithm.Parameters.RotationTolerance =  _parameters.RotationToleranceAccurate;
            _matchTemplateAlgorithm.Parameters.RotationToleranceStep = _parameters.RotationStepAccurate;

            // The ROI below is set explicitly, so the matcher is told not to build its own from
            // the component box.
            _matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = false;
            
            var preferredMatchingMethod = _componentParameters.GetMatchTemplateMethod();
            _matchTemplateAlgorithm.PreferredMatchingMethod = preferredMatchingMethod;

            // Window anchor: box center plus translation, shifted by the reduction divisor and
            // rounded to the nearest integer. For a center (200, 150), translation (10, −5) and
            // divisor 4, this gives (206, 141).
            var x = Convert.ToInt32(InputComponentOBB.Center.X + translationX - _parameters.ReductionDivisor);
            var y = Convert.ToInt32(InputComponentOBB.Center.Y + translationY - _parameters.ReductionDivisor);

            // Negative anchors are clamped to 0 before the half size is subtracted below.
            if (x < 0)
                x = 0;

            if (y < 0)
                y = 0;

            //
            //  get the diagonal of the componet boundingbox
            //
            var rad = Convert.ToInt32(Math.Sqrt(InputComponentOBB.Size.Width * InputComponentOBB.Size.Width + InputComponentOBB.Size.Height * InputComponentOBB.Size.Height));

            var halfSize = rad / 2;

            // Continuing the example: halfSize 25 gives an origin of (181, 116) and a side of 50 +
            // 2 × 4 = 58.
            var roi = new CvRect(x - halfSize, y - halfSize, rad + 2 * _parameters.ReductionDivisor, rad + 2 * _parameters.ReductionDivisor);
            _matchTemplateAlgorithm.TargetRoi = roi;
            _matchTemplateAlgorithm.Parameters.StartRotation = rotation;

            _matchTemplateAlgorithm.InputTargetImage = InputTargetImage;
            _matchTemplateAlgorithm.InputComponentImage = InputComponentImage;
            _matchTemplateAlgorithm.InputComponentOBB = InputComponentOBB;
            _matchTemplateAlgorithm.SubRegionGrowValue = _componentParameters.SubRegionGrowValue;

            _matchTemplateAlgorithm.Execute();

            resultTranslationX = _matchTemplateAlgorithm.OutputTranslationX;
            resultTranslationY = _matchTemplateAlgorithm.OutputTranslationY;
            resultRotation = _matchTemplateAlgorithm.OutputRotation;
            resultCorrelation = _matchTemplateAlgorithm.BestCorrelation;
        }


        #endregion

        #region Pad (Circle) search

        /// <summary>
        /// Feeds the target image to the pad search; it must run after FindPinModel because the
        /// line extension factor is derived from the component's pin model.
        /// </summary>
        private void SetPadModelInput()
        {
            _findPadModelAlgorithm.InputImage = InputTargetImage;
            _findPadModelAlgorithm.InputPinHeight = InputPinHeight;

            // The mean pin spacing over the sides that found pins is used as the extension factor,
            // so with no pins found anywhere it becomes 0.
            _findPadModelAlgorithm.Parameters.LineExtensionFactor = (float)CalculateMeanPinDistance();

            // "QFP" and "MLF" use a pin height factor of 3, all other types use 1; a null
            // component type throws here when CompareTo is called on it.
            if (InputComponentType.CompareTo("QFP") == 0 || InputComponentType.CompareTo("MLF") == 0)
                _findPadModelAlgorithm.Parameters.PinHeightFactor = 3.0f;
            else
            {
                _findPadModelAlgorithm.Parameters.PinHeightFactor = 1.0f;
            }
        }

        /// <summary>
        /// Copies the four weights that the validation step uses to combine symmetry, end
        /// positions, counts and correlation.
        /// </summary>
        private void SetValidationParamters()
        {
            _matchingValidationAlgorithm.Parameters.SymmetryWeight = _componentParameters.SymmetryWeight;
            _matchingValidationAlgorithm.Parameters.EndPositionsWeight = _componentParameters.EndPositionsWeight;
            _matchingValidationAlgorithm.Parameters.NumbersWeight = _componentParameters.NumbersWeight;
            _matchingValidationAlgorithm.Parameters.CorrelationWeight = _componentParameters.CorrelationWeight;
        }

        #endregion

        #region Pin search

        /// <summary>
        /// Only "BGA" is fixed to an array arrangement here; every other type is passed on as
        /// Unknown so the box fitting decides.
        /// </summary>
        private void DeterminePinArrangement()
        {
            _pinArrangement = StatisticalPinDetectionAlgorithm.PinArrangementType.Unknown;

            //
            //  handle BGA here, other types will be determined in the StatisticalPinDetectionAlgorithm
            //
            if (InputComponentType.CompareTo("BGA") == 0)
                _pinArrangement = StatisticalPinDetectionAlgorithm.PinArrangementType.Array;
        }

        /// <summary>
        /// Fits an oriented box to the component points, using the arrangement set just before, and
        /// keeps its four corners for the side-by-side searches.
        /// </summary>
        private void DetermineBoxPoints()
        {
            //
            //  Compute the start-/endpoints of the component's image pins
            //
            var box = BaseFunctions.CreateOrientedBoundingBoxUsingLineFits(InputComponentPoints, _pinArrangement);

            _pinBoxPoints = box.BoxPoints();
        }

        /// <summary>
        /// Builds a four-side model with (−1, −1) points and zero counts and distances in the local
        /// parameter copy.
        /// </summary>
        private void InitPinModel(PinModelResultStruct pinModel)
        {
            pinModel = new PinModelResultStruct();

            pinModel.StartPositions = new CvPoint2D32f[4];
            pinModel.EndPositions = new CvPoint2D32f[4];
            pinModel.NumberOfPins = new int[4];
            pinModel.MeanDistances = new double[4];

            for (var i = 0; i < 4; i++)
            {
                pinModel.StartPositions[i] = new CvPoint2D32f(-1, -1);
                pinModel.EndPositions[i] = new CvPoint2D32f(-1, -1);
                pinModel.NumberOfPins[i] = 0;
                pinModel.MeanDistances[i] = 0;
            }
        }

        /// <summary>
        /// Traces each box side of the component image in turn and stores the results in the shared
        /// pin model.
        /// </summary>
        private void FindPinModel()
        {
            InitPinModel(_pinModel);

            _findPinModelAlgorithm.InputImage = InputComponentImage;
            _findPinModelAlgorithm.InputPinHeight = InputPinHeight;

            var padListArray = new List<CvPoint2D32f>[4];
            var nPads = new int[4];
            var startPositions = new CvPoint2D32f[4];
            var endPositions = new CvPoint2D32f[4];
            var distances = new double[4];

            for (var side = 0; side < 4; side++)
            {
                // Side 3 runs from point 3 back to point 0, closing the box.
                var start = side;
                var end = (side + 1) % 4;

                _findPinModelAlgorithm.InputStartX = _pinBoxPoints[start].X;
                _findPinModelAlgorithm.InputStartY = _pinBoxPoints[start].Y;
                _findPinModelAlgorithm.InputEndX = _pinBoxPoints[end].X;
                _findPinModelAlgorithm.InputEndY = _pinBoxPoints[end].Y;

                _findPinModelAlgorithm.Execute();

                // On failure the count and distance are set to 0, which later excludes that side
                // from the mean pin spacing.
                if (_findPinModelAlgorithm.OutputSuccess)
                {
                    padListArray[side] = _findPinModelAlgorithm.OutputPadPositions;
                    nPads[side] = _findPinModelAlgorithm.OutputNumberOfPads;
                    distances[side] = _findPinModelAlgorithm.OutputDistance;
                }
                else
                {
                    padListArray[side] = new List<CvPoint2D32f>();
                    nPads[side] = 0;
                    distances[side] = 0;
                }

                // Start and end points are taken from the search outputs whether or not it
                // succeeded; TransformPinPositions skips sides whose points are not positive.
                startPositions[side] = new CvPoint2D32f(_findPinModelAlgorithm.OutputStartPointX,
                    _findPinModelAlgorithm.OutputStartPointY);

                endPositions[side] = new CvPoint2D32f(_findPinModelAlgorithm.OutputEndPointX,
                    _findPinModelAlgorithm.OutputEndPointY);
            }

            _pinModel.StartPositions = startPositions;
            _pinModel.EndPositions = endPositions;
            _pinModel.NumberOfPins = nPads;
            _pinModel.MeanDistances = distances;
        }

        #endregion

        #region Pad search

        /// <summary>
        ///     Uses the given pin model to find the pads(circles) in the given target image anad creates a pad model from this. The
        ///     used pin model will be returned as struct
        /// </summary>
        /// <param name="transformationMatrix">
        ///     The transformation matrix used for rotation/translating the pins of the input to
        ///     the target image
        /// </param>
        private PinModelResultStruct FindPadModel(CvMat transformationMatrix)
        {
            // Maps the component box corners into the target with the candidate's matrix, so the
            // pad search walks the same four sides as the pin search, now at the candidate pose.
            var tsfPinPointsStart = new CvPoint2D32f[4];

            for (var i = 0; i < 4; i++)
                tsfPinPointsStart[i] = BaseFunctions.TransformPoint(_pinBoxPoints[i], transformationMatrix);

            var pinModel = new PinModelResultStruct();
            InitPinModel(pinModel);

            // Sides whose search fails keep the array defaults: zero count, zero distance and (0,
            // 0) end points.
            var nPads = new int[4];
            var startPositions = new CvPoint2D32f[4];
            var endPositions = new CvPoint2D32f[4];
            var distances = new double[4];

            for (var side = 0; side < 4; side++)
            {
                var start = side;
                var end = (side + 1) % 4;

                _findPadModelAlgorithm.InputStartX = tsfPinPointsStart[start].X;
                _findPadModelAlgorithm.InputStartY = tsfPinPointsStart[start].Y;

                _findPadModelAlgorithm.InputEndX = tsfPinPointsStart[end].X;
                _findPadModelAlgorithm.InputEndY = tsfPinPointsStart[end].Y;

                _findPadModelAlgorithm.Execute();

                if (!_findPadModelAlgorithm.OutputSuccess) continue;

                nPads[side] = _findPadModelAlgorithm.OutputNumberOfPads;
                startPositions[side] = new CvPoint2D32f(_findPadModelAlgorithm.OutputStartPointX,
                    _findPadModelAlgorithm.OutputStartPointY);
                endPositions[side] = new CvPoint2D32f(_findPadModelAlgorithm.OutputEndPointX,
                    _findPadModelAlgorithm.OutputEndPointY);
                distances[side] = _findPadModelAlgorithm.OutputDistance;
            }

            pinModel.StartPositions = startPositions;
            pinModel.EndPositions = endPositions;
            pinModel.NumberOfPins = nPads;
            pinModel.MeanDistances = distances;

            return pinModel;
        }
        #endregion

        #region Common 

        /// <summary>
        /// Per-side results of a pin or pad search; each array is expected to hold four entries,
        /// index i being the side from box point i to point (i + 1) % 4.
        /// </summary>
        public struct PinModelResultStruct
        {
            public CvPoint2D32f[] StartPositions;
            public CvPoint2D32f[] EndPositions;
            public int[] NumberOfPins;
            public double[] MeanDistances;
        }

        /// <summary>
        /// Maps the component's pin ends through the candidate matrix, one side at a time.
        /// </summary>
        private void TransformPinPositions(CvMat transformationMatrix, out CvPoint2D32f[] startPositions,
            out CvPoint2D32f[] endPositions)
        {
            startPositions = new CvPoint2D32f[4];
            endPositions = new CvPoint2D32f[4];

            for (var sides = 0; sides < 4; sides++)
            {
                // A side is skipped when any coordinate of its start or end is zero or negative,
                // leaving (0, 0) entries for that side in both output arrays.
                if (_pinModel.StartPositions[sides].X <= 0 || _pinModel.StartPositions[sides].Y <= 0 ||
                    _pinModel.EndPositions[sides].X <= 0 || _pinModel.EndPositions[sides].Y <= 0)
                    continue;

                startPositions[sides] = BaseFunctions.TransformPoint(_pinModel.StartPositions[sides],
                    transformationMatrix);

                endPositions[sides] = BaseFunctions.TransformPoint(_pinModel.EndPositions[sides], transformationMatrix);
            }
        }

        /// <summary>
        ///     Calculate the mean distance of all pins found
        /// </summary>
        private double CalculateMeanPinDistance()
        {
            // Averages only the positive side distances; for example, distances {12, 0, 14, 0}
            // give (12 + 14) / 2 = 13.
            var meanDistance = 0.0;

            var sumOfHits = 0;

            for (var sides = 0; sides < 4; sides++)
            {
                if (_pinModel.MeanDistances[sides] <= 0)
                    continue;

                meanDistance += _pinModel.MeanDistances[sides];
                sumOfHits++;
            }

            // With no side having a positive distance, the result is 0 instead of a division by
            // zero.
            if (sumOfHits == 0)
                return 0;

            return meanDistance / sumOfHits;
        }

        /// <summary>
        ///     Calculate the maximum correlation value by counting all pixels (of the whole template image) which are not 0. These
        ///     values will be multiplied with 255 ( the maximum pixel value) and with the number of channels the image has
        /// </summary>
        private double CalculateMaxCorrelation(IplImage template)
        {
            // For multi-channel templates, only the first channel's non-zero pixels are counted
            // and the count is then scaled by the channel count.
            IplImage image;
            if (template.NChannels == 1)
            {
                image = template;
            }
            else
            {
                var channels = template.Split();
                image = channels[0];
            }

            var numberOfPixel = image.CountNonZero();
            // 255 × 255 is the largest product of two 8-bit pixel values, so this is the score of
            // a template correlated with itself at full intensity.
            return numberOfPixel * 255.0 * 255.0 * template.NChannels;
        }


        /// <summary>
        /// Draws the component image onto the target at the final pose and writes the result.
        /// </summary>
        private void SaveResultImage()
        {
            var virtualOverlay = new VirtualOverlayAlgorithm();
            virtualOverlay.InputTargetImage = InputTargetImage;
            virtualOverlay.InputPinOverlay = InputComponentImage;
            virtualOverlay.InputComponentOBB = InputComponentOBB;
            virtualOverlay.TranslationX = OutputTranslationX;
            virtualOverlay.TranslationY = OutputTranslationY;
            virtualOverlay.RotationAngle = OutputRotation;
            virtualOverlay.Execute();

            // The file name is appended directly to the test image path, so that path needs a
            // trailing separator for the file to land inside a folder.
            virtualOverlay.OutputImageWithTransformedPinOverlay.SaveImage(_matchTemplateExtendedAlgorithm.TestImagePath +
                                                                          "MatchingAndValidation.png");
        }

        #endregion

        /// <summary>
        /// Registers every parameter with its default value; the typed properties cast the stored
        /// objects back, so each default's type must match its property (for example, 4 is an int
        /// and 0.1 is a double).
        /// </summary>
        public class MatchTemplateExtendedAlgorithm2Parameters : AlgorithmParameters
        {
            public MatchTemplateExtendedAlgorithm2Parameters()
            {
                Parameters.Add("ReductionDivisor", 4);
                Parameters.Add("RotationToleranceRough", 45.0f);
                Parameters.Add("RotationStepRough", 1.0f);
                Parameters.Add("RotationToleranceAccurate", 1.0f);
                Parameters.Add("RotationStepAccurate", 0.1f);
                Parameters.Add("PositionFoundCorrelationThreshold", 0.1 );
                Parameters.Add("RoiGrowFactor", 1.1f);
                Parameters.Add("RoiGrowFactor2", 2);
                Parameters.Add("SubPixelPrecision", 1.0);
            }

            public int ReductionDivisor
            {
                get { return (int)Parameters["ReductionDivisor"]; }
                set { UpdateParameter("ReductionDivisor", value); }
            }

            public float RotationToleranceRough
            {
                get { return (float)Parameters["RotationToleranceRough"]; }
                set { UpdateParameter("RotationToleranceRough", value); }
            }

            public float RotationStepRough
            {
                get { return (float)Parameters["RotationStepRough"]; }
                set { UpdateParameter("RotationStepRough", value); }
            }

            public float RotationToleranceAccurate
            {
                get { return (float)Parameters["RotationToleranceAccurate"]; }
                set { UpdateParameter("RotationToleranceAccurate", value); }
            }

            public float RotationStepAccurate
            {
                get { return (float)Parameters["RotationStepAccurate"]; }
                set { UpdateParameter("RotationStepAccurate", value); }
            }

            public double PositionFoundCorrelationThreshold
            {
                get { return (double)Parameters["PositionFoundCorrelationThreshold"]; }
                set { UpdateParameter("PositionFoundCorrelationThreshold", value); }
            }


            public float RoiGrowFactor
            {
                get { return (float)Parameters["RoiGrowFactor"]; }
                set { UpdateParameter("RoiGrowFactor", value); }
            }

            public int RoiGrowFactor2
            {
                get { return (int)Parameters["RoiGrowFactor2"]; }
                set { UpdateParameter("RoiGrowFactor2", value); }
            }
            public double SubPixelPrecision
            {
                get { return (double)Parameters["SubPixelPrecision"]; }
                set { UpdateParameter("SubPixelPrecision", value); }
            }
        }

        /// <summary>
        /// Implicit values 0 to 3; SwitchToNextMatchingMode and the integer comparisons in
        /// OnExecute depend on this order.
        /// </summary>
        private enum MatchingModeType
        {
            UseModeFromComponentParameters,
            NormalMatching,
            MatchingWithValidationFast,
            MatchingWithValidationComplete
        }
    }
}
