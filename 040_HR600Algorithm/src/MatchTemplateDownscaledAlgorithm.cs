/*
 * Finds a component template's position and rotation in a target image by handing the work to a
 * MatchTemplateExtendedAlgorithm with a fixed configuration. Callers set the images, the oriented
 * box, the point lists, TargetRoi and four tunable parameters. OnExecute optionally segments the
 * target image's green background, copies these values and several constants into a new extended
 * matcher, runs it, and copies its translation, rotation and ScalingOverlay back. OnInitInstance
 * must register the input and output data items before the data-backed properties are used.
 */
using System.Collections.Generic;
using DorviTro.Algorithms;
using OpenCvSharp;

namespace HR600Algorithm
{
    public class MatchTemplateDownscaledAlgorithm : Algorithm
    {
        /// <summary>
        /// Keys used by OnInitInstance to register data items and by the data-backed properties to
        /// look them up, so each key must stay identical in both places.
        /// </summary>
        public struct DataNames
        {
            public const string InputTargetImage = "InputTargetImage";
            public const string InputComponentImage = "InputComponentImage";
            public const string InputComponentOBB = "InputComponentOBB";
            public const string InputComponentPoints = "InputComponentPoints";
            public const string InputTargetPoints = "InputTargetPoints";
            public const string OutputTranslationX = "OutputTranslationX";
            public const string OutputTranslationY = "OutputTranslationY";
            public const string OutputRotation = "OutputRotation";
        }

        /// <summary>
        /// Keys into the parameter dictionary that the parameters constructor fills with defaults.
        /// </summary>
        public struct ParameterNames
        {
            public const string ReductionDivisor = "ReductionDivisor";
            public const string RotationTolerance = "RotationTolerance";
            public const string RotationStep = "RotationStep";
            public const string RoiGrowFactor = "RoiGrowFactor";
        }

        public class MatchTemplateDownscaledAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>
            /// Seeds every parameter so the getters below find an entry. The getters unbox with
            /// (int) and (float), and unboxing needs the exact stored type, so storing 50.0 as a
            /// double instead of 50.0f would make the RotationTolerance getter throw
            /// InvalidCastException.
            /// </summary>
            public MatchTemplateDownscaledAlgorithmParameters()
            {
                Parameters.Add(ParameterNames.ReductionDivisor, 4);
                Parameters.Add(ParameterNames.RotationTolerance, 50.0f);
                Parameters.Add(ParameterNames.RotationStep, 1.0F);
                Parameters.Add(ParameterNames.RoiGrowFactor, 1.1F);
            }

            /// <summary>
            /// Forwarded unchanged to the extended matcher's ReductionDivisor on each run, with a
            /// default of 4.
            /// </summary>
            public int ReductionDivisor
            {
                get
                {
                    return (int)Parameters[ParameterNames.ReductionDivisor];
                }
                set
                {
                    base.UpdateParameter(ParameterNames.ReductionDivisor, value);
                }
            }

            /// <summary>
            /// Forwarded as RotationToleranceRough, with a default of 50.
            /// </summary>
            public float RotationTolerance
            {
                get
                {
                    return (float)Parameters[ParameterNames.RotationTolerance];
                }
                set
                {
                    UpdateParameter(ParameterNames.RotationTolerance, value);
                }
            }

            /// <summary>
            /// Forwarded as RotationStepRough, with a default of 1.
            /// </summary>
            public float RotationStep
            {
                get
                {
                    return (float)Parameters[ParameterNames.RotationStep];
                }
                set
                {
                    UpdateParameter(ParameterNames.RotationStep, value);
                }
            }

            /// <summary>
            /// Forwarded as the matcher's RoiGrowFactor, while RoiGrowFactor2 is fixed at 2 in
            /// OnExecute.
            /// </summary>
            public float RoiGrowFactor
            {
                get
                {
                    return (float)Parameters[ParameterNames.RoiGrowFactor];
                }
                set
                {
                    UpdateParameter(ParameterNames.RoiGrowFactor, value);
                }
            }
        }

        /// <summary>
        /// Passed to the extended matcher as is, so if it is never set, the zero-size rectangle is
        /// what the matcher receives.
        /// </summary>
        private OpenCvSharp.CvRect _targetRoi = new CvRect(0, 0, 0, 0);

        /// <summary>
        /// One instance for this algorithm's lifetime, which OnInitInstance also gives to the base
        /// class, so both refer to the same values.
        /// </summary>
        private readonly MatchTemplateDownscaledAlgorithmParameters _parameters =
            new MatchTemplateDownscaledAlgorithmParameters();

        #region Public Properties

        public CvRect TargetRoi
        {
            get
            {
                return _targetRoi;
            }
            set
            {
                _targetRoi = value;
            }
        }

        /// <summary>
        /// When true, OnExecute writes the segmented image back into the InputTargetImage slot,
        /// replacing the caller's image, and a second Execute would segment the already segmented
        /// image.
        /// </summary>
        public bool TransformTargetImage { get; set; }

        public MatchTemplateDownscaledAlgorithmParameters Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// Reads with as, so an item of another type yields null instead of throwing.
        /// </summary>
        public IplImage InputTargetImage
        {
            get
            {
                return Data.Inputs[DataNames.InputTargetImage].Item as IplImage;
            }
            set
            {
                Data.Inputs[DataNames.InputTargetImage].Item = value;
            }
        }

        public IplImage InputComponentImage
        {
            get
            {
                return Data.Inputs[DataNames.InputComponentImage].Item as IplImage;
            }
            set
            {
                Data.Inputs[DataNames.InputComponentImage].Item = value;
            }
        }

        /// <summary>
        /// Unboxing cast, so a null item throws NullReferenceException, unlike the image and list
        /// properties that use as.
        /// </summary>
        public OpenCvSharp.CvBox2D InputComponentOBB
        {
            get
            {
                return (OpenCvSharp.CvBox2D)Data.Inputs[DataNames.InputComponentOBB].Item;
            }
            set
            {
                Data.Inputs[DataNames.InputComponentOBB].Item = value;
            }
        }

        /// <summary>
        /// The list is stored and later handed to the extended matcher by reference and is not
        /// copied here.
        /// </summary>
        public List<CvPoint2D32f> InputComponentPoints
        {
            get
            {
                return Data.Inputs[DataNames.InputComponentPoints].Item as List<CvPoint2D32f>;
            }
            set
            {
                Data.Inputs[DataNames.InputComponentPoints].Item = value;
            }
        }

        public List<CvPoint2D32f> InputTargetPoints
        {
            get
            {
                return Data.Inputs[DataNames.InputTargetPoints].Item as List<CvPoint2D32f>;
            }
            set
            {
                Data.Inputs[DataNames.InputTargetPoints].Item = value;
            }
        }

        /// <summary>
        /// Only OnExecute writes this through the private setter, and reading it while the item
        /// holds null throws NullReferenceException because of the unboxing cast.
        /// </summary>
        public float OutputTranslationX
        {
            get
            {
                return (float)Data.Outputs[DataNames.OutputTranslationX].Item;
            }
            private set
            {
                Data.Outputs[DataNames.OutputTranslationX].Item = value;
            }
        }

        public float OutputTranslationY
        {
            get
            {
                return (float)Data.Outputs[DataNames.OutputTranslationY].Item;
            }
            private set
            {
                Data.Outputs[DataNames.OutputTranslationY].Item = value;
            }
        }

        public float OutputRotation
        {
            get
            {
                return (float)Data.Outputs[DataNames.OutputRotation].Item;
            }
            private set
            {
                Data.Outputs[DataNames.OutputRotation].Item = value;
            }
        }

        /// <summary>
        /// A plain property, not a data item, which is overwritten from the extended matcher after
        /// each run.
        /// </summary>
        public CvPoint2D64f ScalingOverlay { get; set; }

        #endregion // Public Properties

        /// <summary>
        /// Registers every input and output with its expected type, under the same keys that the
        /// properties use.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputComponentImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputComponentOBB, new DataItem(typeof(OpenCvSharp.CvBox2D)));
            Inputs.Add(DataNames.InputComponentPoints, new DataItem(typeof(List<CvPoint2D32f>)));
            Inputs.Add(DataNames.InputTargetPoints, new DataItem(typeof(List<CvPoint2D32f>)));
            Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(float)));

            // Gives the base class the same parameter object that is exposed through Parameters.
            algorithmParameters = _parameters;
        }

        protected override void OnExecute()
        {
            // preprocess
            if (TransformTargetImage)
            {
                // Reassigning through the property stores the result in the input item, so the
                // matcher below receives the segmented image.
                InputTargetImage = BaseFunctions.SegmentGreenBackground(InputTargetImage);
            }

            // search
            var matchExtended = new MatchTemplateExtendedAlgorithm();
            matchExtended.TargetRoi = _targetRoi;
            matchExtended.Parameters.ReductionDivisor = _parameters.ReductionDivisor;
            matchExtended.Parameters.RotationToleranceRough = _parameters.RotationTolerance;
            matchExtended.Parameters.RotationStepRough = _parameters.RotationStep;
            // From here on, the accurate-stage, recheck, threshold and second grow settings are
            // constants rather than parameters, so changing them means editing this method.
            matchExtended.Parameters.RotationToleranceAccurate = -1;
            matchExtended.Parameters.RotationStepAccurate = 1.0f;
            matchExtended.Parameters.NumberOfBestLocationsPerImage = 1;
            matchExtended.Parameters.NumberOfBestMatchesToRecheck = 0;
            matchExtended.Parameters.PositionFoundCorrelationThreshold = 0.1;
            matchExtended.Parameters.RoiGrowFactor = _parameters.RoiGrowFactor;
            matchExtended.Parameters.RoiGrowFactor2 = 2;
            matchExtended.SubRegionGrowValue = 5;
            // The inputs are passed by reference, so the matcher works on the same image and list
            // objects that the caller supplied.
            matchExtended.InputTargetImage = InputTargetImage;
            matchExtended.InputComponentImage = InputComponentImage;
            matchExtended.InputComponentOBB = InputComponentOBB;
            matchExtended.InputComponentPoints = InputComponentPoints;
            matchExtended.InputTargetPoints = InputTargetPoints;
            // Runs only after every parameter and input has been set, and its outputs are read
            // only afterwards.
            matchExtended.Execute();

            // get result
            OutputTranslationX = matchExtended.OutputTranslationX;
            // Copied into this algorithm's own output items, so callers read the results through
            // this class and not through the temporary matcher.
            OutputTranslationY = matchExtended.OutputTranslationY;
            OutputRotation = matchExtended.OutputRotation;
            // Copied last so that all results of one run are available together once OnExecute
            // returns.
            ScalingOverlay = matchExtended.ScalingOverlay;
        }
    }
}
