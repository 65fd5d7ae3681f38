using System;
using System.Collections.Generic;
using System.Threading;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;
using OpenCvSharp;

namespace HR600Algorithm
{
/// <summary>
/// Positions component with straight comparison (template matching) using OpenCV.
/// </summary>
    public class MatchTemplateSimpleAlgorithm : Algorithm
    {
        #region Constants

        /// <summary>
        /// Values are stored boxed in the inherited Parameters dictionary under the ParameterNames
        /// keys. Each getter unboxes to exactly one type, so a value stored with another type, such
        /// as an int for a float parameter, throws InvalidCastException on read.
        /// </summary>
        public class MatchTemplateSimpleAlgorithmParameters : AlgorithmParameters
            {
                /// <summary>
                /// Default constructor for MatchTemplateSimpleAlgorithmParameters class.
                /// Initializes all parameters with default values.
                /// </summary>
                public MatchTemplateSimpleAlgorithmParameters()
                {
                    // Literal types matter here: 0.3 is a double, the f suffixes make floats, and
                    // 20 and 1 are ints, matching the casts in the getters.
                    Parameters.Add(ParameterNames.PositionFoundCorrelationThreshold, 0.3);
                    Parameters.Add(ParameterNames.StartRotation, 0.0f);
                    Parameters.Add(ParameterNames.RotationTolerance, 2.0f);
                    Parameters.Add(ParameterNames.RotationToleranceStep, 0.25f);
                    Parameters.Add(ParameterNames.TargetRoiGrowValue, 20);
                    Parameters.Add(ParameterNames.RoiGrowFactor, 1.5f);
                    Parameters.Add(ParameterNames.CreateRoiFromComponentBox, true);
                    Parameters.Add(ParameterNames.UseMultiThreading, true);
                    Parameters.Add(ParameterNames.NumberOfThreadsLeftForOtherOperations, 1);
                    Parameters.Add(ParameterNames.KeepDataForExtendedAlgorithm, true);
                }

                /// <summary>
                /// The correlation threshold value may be used to qualify a position
                /// as 'found' or 'not found'. Default value is 0.3. This parameter is not used in the
                /// current version.
                /// </summary>
                public double PositionFoundCorrelationThreshold
                {
                    get
                    {
                        return (double)Parameters[ParameterNames.PositionFoundCorrelationThreshold];
                    }
                    set
                    {
                        UpdateParameter(ParameterNames.PositionFoundCorrelationThreshold, value);
                    }
                }
        
                /// <summary>
                /// Start rotation for the first template to match.
                /// </summary>
                public float StartRotation
                {
                    get { return (float)Parameters[ParameterNames.StartRotation]; }
                    set { UpdateParameter(ParameterNames.StartRotation, value); }
                }

                /// <summary>
                /// Rotation tolerance or rotation interval to try template matching.
                /// If the rotation tolerance is, for example, 2, then there will be 17 tries with a step size of 0.25 to match the
                /// rotated template with its optimal rotation - from -2 to +2 with stepsize 'RotationToleranceStep'.
                /// The position with the best match result is returned.
                /// </summary>
                public float RotationTolerance
                {
                    get { return (float)Parameters[ParameterNames.RotationTolerance]; }
                    set { UpdateParameter(ParameterNames.RotationTolerance, value); }
                }

                /// <summary>
                /// Rotation interval to try one matching after the other. From -RotationTolerance to RotationTolerance.
                /// </summary>
                public float RotationToleranceStep
                {
                    get { return (float)Parameters[ParameterNames.RotationToleranceStep]; }
                    set { UpdateParameter(ParameterNames.RotationToleranceStep, value); }
                }

                /// <summary>
                /// Additional pixels added around the roi in the target image.
                /// </summary>
                public int TargetRoiGrowValue
                {
                    get { return (int)Parameters[ParameterNames.TargetRoiGrowValue]; }
                    set { UpdateParameter(ParameterNames.TargetRoiGrowValue, value); }
                }

        /// <summary>
        /// If RoiGrowFactor is greater than 1, the ROI is created using the diagonal
        /// of the component box and then multiplied by the factor.
        /// </summary>
                public float RoiGrowFactor
                {
                    get { return (float)Parameters[ParameterNames.RoiGrowFactor]; }
                    set { UpdateParameter(ParameterNames.RoiGrowFactor, value); }
                }

                /// <summary>
                /// Is the target image ROI to be created using the component box (true) or not (false).
                /// </summary>
                public bool CreateRoiFromComponentBox
                {
                    get { return (bool)Parameters[ParameterNames.CreateRoiFromComponentBox]; }
                    set { UpdateParameter(ParameterNames.CreateRoiFromComponentBox, value); }
                }

                /// <summary>
                /// Enable multithreading. If true, the number of cores will be detected and a
                /// matching thread will be started for each core (minus the number of cores left for other operations).
                /// </summary>
                public bool UseMultiThreading
                {
                    get { return (bool)Parameters[ParameterNames.UseMultiThreading]; }
                    set { UpdateParameter(ParameterNames.UseMultiThreading, value); }
                }
                
                /// <summary>
                /// With multiple threads, one core is left for other threads. 
                /// This option lets you configure the number of cores left when 
                /// starting the matching threads.
                /// </summary>
                public int NumberOfThreadsLeftForOtherOperations
                {
                    get { return (int)Parameters[ParameterNames.NumberOfThreadsLeftForOtherOperations]; }
                    set { UpdateParameter(ParameterNames.NumberOfThreadsLeftForOtherOperations, value); }
                }

                /// <summary>
                /// If set to true, the result images and rotated templates of all matchings are kept.
                /// </summary>
                public bool KeepDataForExtendedAlgorithm
                {
                    get { return (bool)Parameters[ParameterNames.KeepDataForExtendedAlgorithm]; }
                    set { UpdateParameter(ParameterNames.KeepDataForExtendedAlgorithm, value); }
                }
            }
            #endregion 
            
            #region Member variables
            
            /// <summary>
            /// These strings are the keys registered in OnInitInstance and read by the data
            /// accessors; a key changed in only one place breaks the lookup.
            /// </summary>
            protected struct DataNames
            {
                public const string InputTargetImage="InputTargetImage";
                public const string InputComponentImage="InputComponentImage";
                public const string InputComponentOBB="InputComponentOBB";

                public const string OutputTranslationX="OutputTranslationX";
                public const string OutputTranslationY="OutputTranslationY";
                public const string OutputRotation="OutputRotation";
                public const string OutputMatchingSucceeded="OutputMatchingSucceeded";
                public const string OutputComponentImage = "OutputComponentImage";  
            }
 
            public struct ParameterNames
            {
                public const string PositionFoundCorrelationThreshold = "PositionFoundCorrelationThreshold";
                public const string StartRotation = "StartRotation";
                public const string RotationTolerance = "RotationTolerance";
                public const string RotationToleranceStep = "RotationToleranceStep";
                public const string TargetRoiGrowValue = "TargetRoiGrowValue";
                public const string RoiGrowFactor = "RoiGrowFactor";
                public const string CreateRoiFromComponentBox = "CreateRoiFromComponentBox";
                public const string UseMultiThreading = "UseMultiThreading";
                public const string NumberOfThreadsLeftForOtherOperations = "NumberOfThreadsLeftForOtherOperations";
                public const string KeepDataForExtendedAlgorithm = "KeepDataForExtendedAlgorithm";
            }

            private MatchTemplateSimpleAlgorithmParameters parameters = new MatchTemplateSimpleAlgorithmParameters();
            private string testImagePath = "..\\";
            private const double DEG2RAD = 0.017453292519943295;

            private bool saveTestImages = true;

            /// <summary>
            /// In some cases the target image is bigger than excepted and the
            /// image processing operations may be see black areas around the template 
            /// image rotated.
            /// </summary>
            private bool blackenEverythingButRoi = false;

            /// <summary>
            /// Roi used, if the variable blackenEverythingButRoi is set.
            /// </summary>
            private CvRect blackRoi;

            // input and resulting data
            private IplImage targetImage;
            private IplImage resizedTemplateImage;
            private CvPoint2D32f bestLocationCenterInTargetImage;
            private CvPoint bestLocation;
            private double bestCorrelation;
            private IplImage positioningImage;

            // image contents of the matching calls
            private IplImage bestResultImage;
            private double[][] matchingResultValues;
            private CvPoint[][] matchingResultLocations;
            private IplImage[][] matchingResultImages;
            private IplImage[][] matchingResultRotatedTemplates;
            private float[] startRotations;
            private IplImage[] allResultImages;
            private IplImage[] allRotatedTemplates;

            private CvRect targetRoi;

            // the subRegionGrowValue is added to the template image, 
            // because painting it rotated may overlap the image boundaries
            private float subRegionGrowValue = 10f; 

            private float componentCorrectionAngle;

            // template and result images. only for debugging purposes.
            public IplImage BestResultImage
            {
                get { return bestResultImage; }
                set { bestResultImage = value; }
            }

            // add a border in pixels around the roi subimage
            public float SubRegionGrowValue
            {
                get { return subRegionGrowValue; }
                set { subRegionGrowValue = value; }
            }

            // output results to the test image folder
            public bool SaveTestImages
            {
                get { return saveTestImages; }
                set { saveTestImages = value; }
            }

            /// <summary>
            /// Matching method.
            /// </summary>
            private MatchTemplateMethod matchingMethod = MatchTemplateMethod.CCoeff;
            private MatchTemplateMethod preferredMatchingMethod = MatchTemplateMethod.CCoeff;

            public CvPoint2D32f BestLocationCenterInTargetImage
            {
                get { return bestLocationCenterInTargetImage; }
                private set { bestLocationCenterInTargetImage = value; }
            }

            public double BestCorrelation
            {
                get { return bestCorrelation; }
                private set { bestCorrelation = value; }
            }
            
            public IplImage PositioningImage
            {
                get { return positioningImage; }
                set { positioningImage = value; }
            }

            public IplImage ResizedTemplateImage
            {
                get { return resizedTemplateImage; }
                set { resizedTemplateImage = value; }
            }

            public string TestImagePath
            {
                get { return testImagePath; }
                set { testImagePath = value; }
            }
            
            public IplImage[] AllResultImages
            {
                get { return allResultImages; }
            }

            public IplImage[] AllRotatedTemplates
            {
                get { return allRotatedTemplates; }
            }

            public CvRect TargetRoi
            {
                get { return targetRoi; }
                set { targetRoi = value; }
            }

            public MatchTemplateMethod PreferredMatchingMethod
            {
                get { return preferredMatchingMethod; }
                set { preferredMatchingMethod = value; }
            }

            public bool BlackenEverythingButRoi
            {
                get { return blackenEverythingButRoi; }
                set { blackenEverythingButRoi = value; }
            }

            public CvRect BlackRoi
            {
                get { return blackRoi; }
                set { blackRoi = value; }
            }

            #endregion

            #region Data access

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

            public CvBox2D InputComponentOBB
            {
                get
                {
                    return (CvBox2D)Data.Inputs[DataNames.InputComponentOBB].Item;
                }
                set
                {
                    Data.Inputs[DataNames.InputComponentOBB].Item = value;
                }
            }

            /// <summary>
            /// The item must hold a boxed float; anything else fails on the cast.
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

            public bool OutputMatchingSucceeded
            {
                get
                {
                    return (bool)Data.Outputs[DataNames.OutputMatchingSucceeded].Item;
                }
                private set
                {
                    Data.Outputs[DataNames.OutputMatchingSucceeded].Item = value;
                }
            }

            public IplImage OutputComponentImage
            {
                get
                {
                    return Data.Outputs[DataNames.OutputComponentImage].Item as IplImage;
                }
                private set
                {
                    Data.Outputs[DataNames.OutputComponentImage].Item = value;
                }
            }

            public MatchTemplateSimpleAlgorithmParameters Parameters
            {
                get { return parameters; }
            }

            #endregion Data access

            #region Public methods

            public CvPoint2D32f GetBestLocationCenterInTargetImage()
            {
                return bestLocationCenterInTargetImage;
            }

            /// <summary>
            /// Expects allResultImages from a run with KeepDataForExtendedAlgorithm set.
            /// BestResultImage refers to one of these images and is disposed along with them.
            /// </summary>
            public void DisposeAllResultImages()
            {
                int numberOfImages = allResultImages.Length;
                for (int i = 0; i < numberOfImages; ++i)
                {
                    if (allResultImages[i] != null)
                    {
                        allResultImages[i].Dispose();
                    }
                }
            }

            /// <summary>
            /// ResizedTemplateImage is one of these templates and is disposed along with them.
            /// </summary>
            public void DisposeAllRotatedTemplates()
            {
                int numberOfImages = allRotatedTemplates.Length;
                for (int i = 0; i < numberOfImages; ++i)
                {
                    allRotatedTemplates[i].Dispose();
                }
            }

            #endregion

            #region Protected methods

            /// <summary>
            /// Registers the input and output data items and the parameters.
            /// </summary>
            protected override void OnInitInstance()
            {
                // add input data members to the Inputs Dictionary, define type and name
                Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof(IplImage)));
                Inputs.Add(DataNames.InputComponentImage, new DataItem(typeof(IplImage)));
                Inputs.Add(DataNames.InputComponentOBB, new DataItem(typeof(CvBox2D)));

                // add output data members to the Outputs dictionary, define type and name
                Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
                Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
                Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(float)));
                Outputs.Add(DataNames.OutputMatchingSucceeded, new DataItem(typeof(bool)));
                Outputs.Add(DataNames.OutputComponentImage, new DataItem(typeof(IplImage)));

                // algorithmParameters and Parameters refer to the same object.
                algorithmParameters = parameters;
            }

            #endregion Protected methods

            #region Algorithm

            /// <summary>
            /// Executes the algorithm.
            /// Takes the target image and the component image as input and
            /// calculates the transformation between both images.
            /// The result images are not resized - both images are expected
            /// to have the same size. The roi may be set to differ from the image
            /// size.
            /// </summary>
            protected override void OnExecute()
            {
                // clone the target image, because ROIs will be changed
                targetImage = InputTargetImage.Clone();

                // init output values
                bestCorrelation = 0.0;
                // Reset so a failed run reports correlation 0 and centre (0, 0) instead of the
                // previous run's values.
                bestLocationCenterInTargetImage = new CvPoint2D32f(0, 0);
                bestResultImage = null;

                bool imageRoiChanged = false;
                // Copied once per run. The worker threads read this field, so changing
                // PreferredMatchingMethod during a run takes effect only on the next run.
                matchingMethod = PreferredMatchingMethod;

                if (parameters.CreateRoiFromComponentBox)
                {
                    // The ROI is a square centred on the image centre, not on the component box.
                    // Without this step, the search covers whatever ROI the cloned image reports.
                    targetRoi = CreateRoiAccordingToComponentBox();
                    targetImage.SetROI(targetRoi);
                    imageRoiChanged = true;
                }

                // create a template image and try matching
                float rotationOffsetOfMatchingResult;
                IplImage bestTemplate;
                CvPoint matchLocation;
                double matchCorrelation;

                // Sets OutputMatchingSucceeded before the failure path below, so every output is
                // written even on early return.
                OutputMatchingSucceeded = FindBestMatchWithRotationTolerance(false, out rotationOffsetOfMatchingResult, out bestTemplate, out matchLocation, out matchCorrelation);

                if (!OutputMatchingSucceeded)
                {
                    EndAlgorithmWithStandardOutput();
                    return;
                }

                Trace.WriteInfo("Rotation offset: " + rotationOffsetOfMatchingResult.ToString());

                resizedTemplateImage = bestTemplate;
                bestLocation = matchLocation;

                // calculate target center location
                bestLocationCenterInTargetImage = CalculateTargetCenterLocationFromResultLocation(matchLocation, bestTemplate);
                bestCorrelation = matchCorrelation;
                // CreatePositioningImage resets the ROI of targetImage, so the images saved below
                // show the whole image.
                CreatePositioningImage(bestLocation);

                if (saveTestImages)
                {
                    resizedTemplateImage.SaveImage(testImagePath + "templateImage.png");
                    targetImage.SaveImage(testImagePath + "targetImage.png");
                    positioningImage.SaveImage(testImagePath + "targetImageWithPinOverlay.png");
                }

                // create the transformation data values: rotation (in degrees) and translation (in pixels)
                OutputRotation = componentCorrectionAngle + parameters.StartRotation + rotationOffsetOfMatchingResult;
                // Translation is the matched centre minus the box centre, both in full-image
                // pixels. Match corner (100, 80) with a 40 x 30 template gives centre (120, 95);
                // with a box centre of (118, 97) the result is (2, -2).
                OutputTranslationX = bestLocationCenterInTargetImage.X - InputComponentOBB.Center.X;
                OutputTranslationY = bestLocationCenterInTargetImage.Y - InputComponentOBB.Center.Y;
                
                // copy the input image to output image
                OutputComponentImage = InputComponentImage.Clone();

                // reset the target image roi - not needed for output image
                if (imageRoiChanged)
                {
                    targetImage.ResetROI();
                }
            }

            private void PaintBorderAroundRoiBlack()
            {
                IplImage mask = new IplImage(targetImage.Size, BitDepth.U8, 1);
                mask.Set(new CvScalar(255));
                mask.Rectangle(blackRoi, new CvScalar(0), -1);

                targetImage.Set(new CvScalar(0, 0, 0), mask);
            }

            private void SetTargetRoi()
            {
                const int targetAreaPixelSafety = 2;
                float width = InputComponentOBB.Size.Width * InputComponentOBB.Size.Width;
                float height = InputComponentOBB.Size.Height * InputComponentOBB.Size.Height;
                int diagonal = Convert.ToInt32(Math.Sqrt(width + height)) + 2 * targetAreaPixelSafety;

                if (targetRoi.Width > diagonal && targetRoi.Height > diagonal)
                {
                    targetImage.SetROI(targetRoi);
                }
                else
                {
                    IplImage mask = new IplImage(targetImage.Size, BitDepth.U8, 1);
                    mask.Set(new CvScalar(255));
                    mask.Rectangle(targetRoi, new CvScalar(0), -1);

                    // write all gray values to black - in overlapping areas with the targetROI, the gray values will be retained.
                    targetImage.Set(new CvScalar(0x00), mask);

                    // calculate the difference
                    int widthDifference = Math.Max(diagonal - targetRoi.Width, 0);
                    int heightDifference = Math.Max(diagonal - targetRoi.Height, 0);

                    // calculate the new x and y - take care of the image boundaries
                    int newX = Math.Max(targetRoi.X - widthDifference, 0);
                    int newY = Math.Max(targetRoi.Y - widthDifference, 0);

                    // calculate the new height and width
                    int newWidth = Math.Min(diagonal + widthDifference, targetImage.Width - 1);
                    int newHeight = Math.Min(diagonal + heightDifference, targetImage.Height - 1);

                    targetRoi = new CvRect(newX, newY, newWidth, newHeight);
                    targetImage.SetROI(targetRoi);
                }
            }

            /// <summary>
            /// Box 30 x 40 gives diagonal 50; factor 1.5 and grow value 10 give a side of 50 * 1.5
            /// + 2 * 10 = 95. In a 640 x 480 image, the half side of 47 puts the ROI at (273, 193),
            /// 95 wide and 95 high. A RoiGrowFactor of 1 or less counts as 1.
            /// </summary>
            private CvRect CreateRoiAccordingToComponentBox()
            {
                float width = InputComponentOBB.Size.Width * InputComponentOBB.Size.Width;
                float height = InputComponentOBB.Size.Height * InputComponentOBB.Size.Height;
                float diagonal = (float)Math.Sqrt(width + height);

                float factor = 1;
                if (parameters.RoiGrowFactor > 1)
                {
                    factor = parameters.RoiGrowFactor;
                }

                int roiSide = Convert.ToInt32(diagonal * factor + 2 * subRegionGrowValue);
                int dist2ImageBoundarySide = roiSide / 2;  // just say half the roi side to be on the safe side
                int dist2ImageBoundaryLeft = targetImage.Width / 2 - dist2ImageBoundarySide;
                int dist2ImageBoundaryTop = targetImage.Height / 2 - dist2ImageBoundarySide;
                int dist2ImageBoundaryRight = targetImage.Width - 1 - dist2ImageBoundaryLeft; // minus 1 - because index from 0 to width
                int dist2ImageBoundaryBottom = targetImage.Height - 1 - dist2ImageBoundaryTop; // minus 1 - because index from 0 to height

                return new CvRect
                {
                    X = Math.Max(0, dist2ImageBoundaryLeft), // max() because the roi must not be located outside the image boundaries - besides Exception
                    Y = Math.Max(0, dist2ImageBoundaryTop),
                    Width = Math.Min(dist2ImageBoundaryRight, roiSide),  // min() because rois must not exceed image boundaries - besides exception
                    Height = Math.Min(dist2ImageBoundaryBottom, roiSide)     
                };
            }
         
            /// <summary>
            /// Failure outputs are zero rotation, zero translation and a copy of the component
            /// image. BestCorrelation and BestLocationCenterInTargetImage keep the values reset at
            /// the start of OnExecute.
            /// </summary>
            private void EndAlgorithmWithStandardOutput()
            {
                OutputComponentImage = InputComponentImage.Clone();
                OutputRotation = 0;
                OutputTranslationX = 0;
                OutputTranslationY = 0;

                Trace.Write(TraceTypes.Warning, "No Matching target position was found.");
                targetImage.ResetROI();
            }

            /// <summary>
            /// Executes the algorithm and consider the rotation tolerance parameter.
            /// </summary>
            /// <returns>True for success or false if there is an error.</returns>
            private bool FindBestMatchWithRotationTolerance(bool rotate90Degress, out float bestRotationOffset, out IplImage bestTemplate, out CvPoint bestLocation, out double bestCorrelation)
            {
                // calculate the number of rotation model
                int numberOfRotations = Convert.ToInt32(Math.Abs(2 * parameters.RotationTolerance) / Math.Abs(parameters.RotationToleranceStep)) + 1;

                // init out values
                bestTemplate = null;

                // numberOfRotations above is |2 * RotationTolerance| / |RotationToleranceStep|,
                // rounded to the nearest integer, plus one. Tolerance 2 and step 0.25 give 16 + 1
                // = 17 angles from -2 to +2. Step 0.3 gives 13.33, which rounds to 13, so there
                // are 14 angles and the last one is 1.9 rather than 2. A step of zero makes the
                // quotient infinite or NaN, and Convert.ToInt32 then throws OverflowException.
                double[] bestCorrelationValues;
                CvPoint[] bestCorrelationLocations;
                IplImage[] bestRotatedTemplates;
                IplImage[] resultImages;
                
                Trace.WriteInfo("InputComponentOBB.Angle: " + InputComponentOBB.Angle);
                // Maps the box angle into (-45, 45]; see CalculateSmallestRotationAngle.
                componentCorrectionAngle = CalculateSmallestRotationAngle(InputComponentOBB.Angle);
                Trace.WriteInfo("componentAngle: " + componentCorrectionAngle);

                // convert, if the target image or the component image is not gray scale - color images do not work properly.
                if (targetImage.NChannels == 3)
                {
                    // The ROI is lifted for the conversion and reapplied to the new image returned
                    // by ConvertToGrayImage. targetImage is a clone, so InputTargetImage keeps its
                    // channels.
                    CvRect roi = targetImage.GetROI();
                    targetImage.ResetROI();

                    targetImage = BaseFunctions.ConvertToGrayImage(targetImage);
                    targetImage.SetROI(roi);
                }

                if (InputComponentImage.NChannels == 3)
                {
                    CvRect roi = InputComponentImage.GetROI();
                    InputComponentImage.ResetROI();

                    // Writes the gray copy back into the InputComponentImage data item. The
                    // caller's input is therefore replaced, and OutputComponentImage later clones
                    // the gray image. The ROI is lifted so the whole image is converted, then
                    // applied to the new image.
                    InputComponentImage = BaseFunctions.ConvertToGrayImage(InputComponentImage);
                    InputComponentImage.SetROI(roi);
                }

                componentCorrectionAngle = 0;

                // set start rotation depending on the number of rotation tolerance steps
                float startRotation;
                // With a single angle, the template is rotated by StartRotation alone, and the
                // offset computed below is 0.
                if (numberOfRotations == 1)
                {
                    // find exact angle without error on n*90 degrees
                    startRotation = parameters.StartRotation;
                }
                else
                {
                    // First angle of the sweep, with each slot adding RotationToleranceStep:
                    // StartRotation 0 and tolerance 2 start at -2.
                    startRotation = parameters.StartRotation - parameters.RotationTolerance;
                }
                
                if (rotate90Degress)
                {
                    startRotation += 90;
                }

                if (parameters.UseMultiThreading)
                {
                    MatchTemplateMultiThreaded(startRotation, numberOfRotations, out bestCorrelationValues, out bestCorrelationLocations, out bestRotatedTemplates, out resultImages);
                
                }
                else
                {
                    // Single-threaded layout: slot i holds angle startRotation + i *
                    // RotationToleranceStep, the same order the threads produce.
                    bestCorrelationValues = new double[numberOfRotations];
                    bestCorrelationLocations = new CvPoint[numberOfRotations];
                    bestRotatedTemplates = new IplImage[numberOfRotations];
                    resultImages = new IplImage[numberOfRotations];

                    for (int i = 0; i < numberOfRotations; ++i)
                    {
                        // create a template image with appropriate rotation
                        IplImage template = CreateTemplateImageFromComponentImage(InputComponentImage, InputComponentOBB, InputTargetImage.Height, componentCorrectionAngle, startRotation, subRegionGrowValue);
                        bestRotatedTemplates[i] = template;
                        // A null template is recorded as value -1 at (-1, -1), and the loop goes
                        // on with the next angle.
                        if (template == null)
                        {
                            bestCorrelationValues[i] = -1.0;
                            bestCorrelationLocations[i] = new CvPoint(-1, -1);
                        }
                        else
                        {
                            // match template and write data in corresponding array field
                            bool success = MatchTemplateToTarget(template, targetImage, matchingMethod, out bestCorrelationValues[i], out bestCorrelationLocations[i], out resultImages[i]);
                            // A failed match at any angle ends the whole search with false, and
                            // the angles already matched are not used.
                            if (!success)
                            {
                                bestRotationOffset = 0.0f;
                                bestLocation = new CvPoint(0, 0);
                                bestCorrelation = 0.0;
                                return false;
                            }
                        }

                        // increment rotation by Tolerance Step
                        startRotation += parameters.RotationToleranceStep;
                    }
                }

                // if desired, save images for later use
                if (parameters.KeepDataForExtendedAlgorithm)
                {
                    // Stores references, not copies. DisposeAllResultImages and
                    // DisposeAllRotatedTemplates dispose these same images.
                    allResultImages = resultImages;
                    allRotatedTemplates = bestRotatedTemplates;
                }

                // find best matching result location
                int bestMatchIndex;
                double bestMatchValue;

                if (matchingMethod == MatchTemplateMethod.SqDiffNormed || matchingMethod == MatchTemplateMethod.SqDiff)
                {
                    // find minimum
                    bestMatchIndex = int.MaxValue;
                    // If no value is below double.MaxValue, the index stays int.MaxValue and the
                    // range check below returns false; ties keep the lowest angle.
                    bestMatchValue = double.MaxValue;
                    for (int i = 0; i < numberOfRotations; ++i)
                    {
                        if (bestCorrelationLocations[i].X >= 0 && bestCorrelationValues[i] < bestMatchValue)
                        {
                            bestMatchValue = bestCorrelationValues[i];
                            bestMatchIndex = i;
                        }
                    }
                }
                else
                {
                    // find maximum
                    bestMatchIndex = -1;
                    // Failed slots sit at location (-1, -1) and are skipped, and the
                    // comparison below is strict. So failed slots never win, ties keep the
                    // lowest angle, and if every slot failed the index stays -1 and the range
                    // check returns false.
                    bestMatchValue = double.MinValue;
                    for (int i = 0; i < numberOfRotations; ++i)
                    {
                        if (bestCorrelationLocations[i].X >= 0 && bestCorrelationValues[i] > bestMatchValue)
                        {
                            bestMatchValue = bestCorrelationValues[i];
                            bestMatchIndex = i;
                        }
                    }
                }  

                // make sure value is inside valid range
                if (bestMatchIndex < 0 || bestMatchIndex >= numberOfRotations)
                {
                    bestRotationOffset = 0.0f;
                    bestLocation = new CvPoint(0, 0);
                    bestCorrelation = 0.0;
                    return false;
                }

                // write best matching result values into out variables
                bestLocation = bestCorrelationLocations[bestMatchIndex];
                bestCorrelation = bestMatchValue;
                bestTemplate = bestRotatedTemplates[bestMatchIndex];

                if (parameters.KeepDataForExtendedAlgorithm)
                {
                    bestResultImage = resultImages[bestMatchIndex];
                }
                
                // convert best matching index value into rotation off set
                if (numberOfRotations == 1)
                {
                    // find exact angle without error on n*90 degrees
                    bestRotationOffset = 0f;
                }
                else
                {
                    // Turns the winning slot back into an angle relative to StartRotation: slot 9
                    // with tolerance 2 and step 0.25 gives -2 + 9 * 0.25 = 0.25. This holds only
                    // because the slots list the angles in sweep order, one step apart, starting
                    // at StartRotation - RotationTolerance. Both the single-threaded and the
                    // multi-threaded paths keep that layout.
                    bestRotationOffset = -parameters.RotationTolerance + bestMatchIndex * parameters.RotationToleranceStep;
                }
                
                if (rotate90Degress)
                {
                    bestRotationOffset += 90;
                }

                return true;
            }

            /// <summary>
            /// Runs the sweep on GetNumberOfThreads threads, blocks until all are done, and joins
            /// the results into one slot per angle. resultImages is null unless
            /// KeepDataForExtendedAlgorithm is set.
            /// </summary>
            private void MatchTemplateMultiThreaded(float startAngle, int numberOfRotations, out double[] values, out CvPoint[] locations, out IplImage[] rotatedTemplates, out IplImage[] resultImages)
            {
                // number of threads to distribute the area of NUmberOfRotations to
                int numberOfThreads = GetNumberOfThreads();

                // distribute the NumberOfRotations to numberOfThreads
                InitMatchingResultArrays(numberOfThreads, numberOfRotations, startAngle);

                // create threads
                Thread[] matchingThreads = new Thread[numberOfThreads];
                // Polled by AreAllThreadsFinished; each worker clears only its own flag.
                threadRunning = new bool[numberOfThreads];

                // start threads
                for (int i = 0; i < numberOfThreads; ++i)
                {
                    // The flag is set before Start. A thread that finishes at once therefore
                    // cannot have its false overwritten, which would keep the wait loop below
                    // polling until the timeout.
                    threadRunning[i] = true;
                    matchingThreads[i] = new Thread(new ParameterizedThreadStart(MatchTemplateTask));
                    matchingThreads[i].Start(i);
                }

                // wait for all matching threads to finish
                // use a timeout in case a thread deadlocks
                int totalSleep = 0;
                while (!AreAllThreadsFinished())
                {
                    Thread.Sleep(100);
                    totalSleep += 100;

                    // if no result after several seconds, abort
                    if (totalSleep > 500000)
                    {
                        // Reached after more than 500000 ms of polling in 100 ms steps, about 8.3
                        // minutes. Throwing here does not stop the worker threads.
                        Exception exc = new Exception("MatchTemplateMultiThreaded: Timeout while waiting for threads to finish");
                        Trace.Write(exc);
                        throw exc;
                    }
                }

                // copy the matching result arrays into continuous arrays again
                values = new double[numberOfRotations];
                locations = new CvPoint[numberOfRotations];
                rotatedTemplates = new IplImage[numberOfRotations];

                if (parameters.KeepDataForExtendedAlgorithm)
                {
                    resultImages = new IplImage[numberOfRotations];
                }
                else
                {
                    resultImages = null;
                }

                // join together the results
                int startIndex = 0;
                // Rows are copied in thread order, and startIndex advances by each row's length.
                // So slot i of the joined arrays is the same angle as iteration i of the
                // single-threaded loop, which the offset calculation in
                // FindBestMatchWithRotationTolerance relies on.
                for (int i = 0; i < numberOfThreads; ++i)
                {
                    matchingResultValues[i].CopyTo(values, startIndex);
                    matchingResultLocations[i].CopyTo(locations, startIndex);
                    matchingResultRotatedTemplates[i].CopyTo(rotatedTemplates, startIndex);

                    if (parameters.KeepDataForExtendedAlgorithm)
                    {
                        matchingResultImages[i].CopyTo(resultImages, startIndex);
                    }

                    // increment the start index
                    startIndex += matchingResultValues[i].Length;
                }

                // delete temporary result data members
                matchingResultValues = null;
                matchingResultLocations = null;
                matchingResultImages = null;
                startRotations = null;
                threadRunning = null;
            }

            private bool AreAllThreadsFinished()
            {
                for (int i = 0; i < threadRunning.Length; i++)
                {
                    if (threadRunning[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Splits the angles into contiguous runs. Each of the first numberOfThreads - 1
            /// threads gets numberOfRotations / numberOfThreads angles (integer division), and the
            /// last thread takes the rest. 17 angles on 3 threads give runs of 5, 5 and 7. With
            /// start -2 and step 0.25, those runs begin at -2, -0.75 and 0.5. With more threads
            /// than angles, the first threads get empty arrays and the last thread does all the
            /// work: 1 angle on 4 threads gives 0, 0, 0 and 1.
            /// </summary>
            private void InitMatchingResultArrays(int numberOfThreads, int numberOfRotations, float startAngle)
            {
                // divide the number of rotation evenly to the threads (first n-1 threads will get NumberOfRotation/NumberOfThreads rotations)
                int numberOfRotationsPerThread = numberOfRotations / numberOfThreads;

                // init result arrays for one thread
                matchingResultValues = new double[numberOfThreads][];
                matchingResultLocations = new CvPoint[numberOfThreads][];
                startRotations = new float[numberOfThreads];
                matchingResultRotatedTemplates = new IplImage[numberOfThreads][];
                if (parameters.KeepDataForExtendedAlgorithm)
                {
                    matchingResultImages = new IplImage[numberOfThreads][];
                }

                // fill in all finit result fields
                float startRotation = startAngle;
                // Angle span of one run: 5 angles at step 0.25 span 1.25.
                float rotationRange = numberOfRotationsPerThread * parameters.RotationToleranceStep;

                for (int i = 0; i < numberOfThreads - 1; ++i)
                {
                    matchingResultValues[i] = new double[numberOfRotationsPerThread];
                    matchingResultLocations[i] = new CvPoint[numberOfRotationsPerThread];
                    startRotations[i] = startRotation;
                    matchingResultRotatedTemplates[i] = new IplImage[numberOfRotationsPerThread];
                    if (parameters.KeepDataForExtendedAlgorithm)
                    {
                        matchingResultImages[i] = new IplImage[numberOfRotationsPerThread];
                    }

                    startRotation += rotationRange;
                }

                // fill in the arrays of the last thread
                int numberOfLastRotations = numberOfRotations - (numberOfThreads - 1) * numberOfRotationsPerThread;
                matchingResultValues[numberOfThreads - 1] = new double[numberOfLastRotations];
                matchingResultLocations[numberOfThreads - 1] = new CvPoint[numberOfLastRotations];
                startRotations[numberOfThreads - 1] = startRotation;
                matchingResultRotatedTemplates[numberOfThreads - 1] = new IplImage[numberOfLastRotations];
                if (parameters.KeepDataForExtendedAlgorithm)
                {
                    matchingResultImages[numberOfThreads - 1] = new IplImage[numberOfLastRotations];
                }
            }

            /// <summary>
            /// Runs on a worker thread for one contiguous run of angles. Each thread writes only
            /// its own row, threadIndex, of the shared result arrays. The shared inputs are read
            /// once under inputDataLock, and the images are cloned so each thread matches on its
            /// own IplImage copies.
            /// </summary>
            private void MatchTemplateTask(object threadIndexObj)
            {
                int threadIndex = (int)threadIndexObj;

                // get necessary input data under a lock
                IplImage target;
                IplImage componentImage;
                CvBox2D componentOobb;
                float componentCorrectionAngle;
                float subRegionGrowValue;
                MatchTemplateMethod matchingMethod;
                float rotationToleranceStep;
                bool keepDataForExtendedAlgorithm;

                lock (inputDataLock)
                {
                    target = targetImage.Clone();
                    componentImage = InputComponentImage.Clone();
                    componentOobb = new CvBox2D(InputComponentOBB.Center, InputComponentOBB.Size, InputComponentOBB.Angle);
                    componentCorrectionAngle = this.componentCorrectionAngle;
                    subRegionGrowValue = this.subRegionGrowValue;
                    matchingMethod = this.matchingMethod;
                    rotationToleranceStep = parameters.RotationToleranceStep;
                    keepDataForExtendedAlgorithm = parameters.KeepDataForExtendedAlgorithm;
                }

                // calculate the matching
                float rotationAngle = startRotations[threadIndex];
                // Row length comes from InitMatchingResultArrays; an empty row makes this thread
                // finish without matching anything.
                int numberOfImages = matchingResultValues[threadIndex].Length;
                for (int i = 0; i < numberOfImages; ++i)
                {
                    // create a template image with appropriate rotation
                    IplImage template = CreateTemplateImageFromComponentImage(componentImage, componentOobb, target.Height, componentCorrectionAngle, rotationAngle, subRegionGrowValue);
                    if (template == null)
                    {
                        matchingResultValues[threadIndex][i] = -1.0;
                        matchingResultLocations[threadIndex][i] = new CvPoint(-1, -1);
                    }
                    else
                    {
                        IplImage resultImage;
                        // A failed match leaves -1 and (-1, -1) in the slot, and the remaining
                        // angles still run. The single-threaded loop instead ends the whole search
                        // with false.
                        MatchTemplateToTarget(template, target, matchingMethod, out matchingResultValues[threadIndex][i], out matchingResultLocations[threadIndex][i], out resultImage);
                        matchingResultRotatedTemplates[threadIndex][i] = template;
                        if (keepDataForExtendedAlgorithm)
                        {
                            matchingResultImages[threadIndex][i] = resultImage;
                        }
                    }

                    // increment rotation by Tolerance Step
                    rotationAngle += rotationToleranceStep;
                    
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // indicate thread end
                threadRunning[threadIndex] = false;
            }

            /// <summary>
            /// Matches one template against the ROI of target. It returns false, with -1 and (-1,
            /// -1), when the sizes do not leave at least a 2 x 2 result. The location returned is
            /// the upper-left corner of the best match in full-image pixels, not ROI pixels, which
            /// is what CreatePositioningImage and the translation in OnExecute expect.
            /// </summary>
            private bool MatchTemplateToTarget(IplImage template, IplImage target, MatchTemplateMethod matchingMethod, out double maxValue, out CvPoint maxLocation, out IplImage resultImage)
            {
                CvRect targetRoi = target.GetROI();

                // create a result image with the appropriate size, see OpenCv documentation for MatchTemplate function for explanation
                int width = targetRoi.Width - template.Width + 1;
                int height = targetRoi.Height - template.Height + 1;
                // The result size is the ROI size minus the template size plus one: a 95 x 95 ROI
                // and a 60 x 40 template give 36 x 56. At least 2 is required in each direction,
                // so the ROI must exceed the template by at least one pixel on each axis. A result
                // as large as the full image is also refused.
                if (height < 2 || width < 2 || height >= target.Height || width >= target.Width) // keep in mind that the Height index starts at 0, so for Height=480, the value will be 479
                {
                    maxValue = -1;
                    maxLocation = new CvPoint(-1, -1);
                    resultImage = null;
                    return false;
                }

                // MatchTemplate writes into a single-channel 32-bit float result of exactly this
                // size.
                resultImage = new IplImage(width, height, BitDepth.F32, 1);

                // match the template against the target
                target.MatchTemplate(template, resultImage, matchingMethod);

                double minValue;
                CvPoint minLocation;

                // The out arguments are, in order, the min value, max value, min location and max
                // location.
                resultImage.MinMaxLoc(out minValue, out maxValue, out minLocation, out maxLocation);

                if (minValue < 0 || maxValue < 0)
                {
                    // Shifts the whole result so its minimum becomes 0: min -0.4 and max 0.9
                    // become 0 and 1.3. Locations do not move, and the values reported are
                    // taken back to the unshifted scale so angles stay comparable.
                    double absoluteMinus = -Math.Min(minValue, maxValue);
                    resultImage.AddS(new CvScalar(absoluteMinus), resultImage);
                    resultImage.MinMaxLoc(out minValue, out maxValue, out minLocation, out maxLocation);
                    minValue -= absoluteMinus;
                    maxValue -= absoluteMinus;
                }

                if (matchingMethod == MatchTemplateMethod.SqDiffNormed || matchingMethod == MatchTemplateMethod.SqDiff)
                {
                    // SqDiff and SqDiffNormed select the best result at the minimum position
                    maxValue = minValue;
                    maxLocation = minLocation;
                }

                // convert from the matching roi coordinate system to the target image coordinate system
                maxLocation.X = maxLocation.X + targetRoi.X;
                maxLocation.Y = maxLocation.Y + targetRoi.Y;

                return true;
            }

            /// <summary>
            /// Builds the overlay: a clone of targetImage with the template pixels added inside the
            /// matched rectangle. That rectangle lies inside the ROI used for matching, since the
            /// result size leaves room for the whole template. The template must have the same
            /// depth and channel count as targetImage.
            /// </summary>
            private void CreatePositioningImage(CvPoint maxLocation)
            {
                // create an image comparing the result location with the target image
                positioningImage = targetImage.Clone();

                CvRect roi = new CvRect(maxLocation.X, maxLocation.Y, resizedTemplateImage.Width, resizedTemplateImage.Height);
                positioningImage.SetROI(roi);
                targetImage.SetROI(roi);

                // Sum is written into positioningImage's ROI; 8-bit sums above 255 saturate at
                // 255.
                targetImage.Add(resizedTemplateImage, positioningImage);
                positioningImage.ResetROI();
                targetImage.ResetROI();
            }

            /// <summary>
            /// The template is the component image rotated by additionalRotation. Callers treat a
            /// null return as a failed slot.
            /// </summary>
            private static IplImage CreateTemplateImageFromComponentImage(
                IplImage componentImage,
                CvBox2D componentBox,
                int targetHeight,
                float angle,
                float additionalRotation,
                float subRegionGrowValue)
            {
                // create template image
                return BaseFunctions.RotateImage(componentImage, additionalRotation);
            }

            /// <summary>
            /// cut the middle area of the image away. the resulting image has the size of the target image roi
            /// </summary>
            private IplImage ClipImageWithTargetRoi(IplImage img)
            {
                CvRect targetRoi = targetImage.GetROI();

                if (targetRoi.Width > img.Width && targetRoi.Height > img.Height)
                {
                    return img; // no need to clip the image
                }

                // calculate the center of the template image
                int x0 = Convert.ToInt32(img.Width * 0.5f);
                int y0 = Convert.ToInt32(img.Height * 0.5f);

                // calculate the roi to clip from template image
                int trX = x0 - targetRoi.Width / 2 - 2;
                int trY = y0 - targetRoi.Height / 2 - 2;
                int trW = targetRoi.Width - 4;
                int trH = targetRoi.Height - 4;
                CvRect myTargetRoi = new CvRect(trX, trY, trW, trH);

                return img.GetSubImage(myTargetRoi);
            }

            /// <summary>
            /// The matching result location points to the upper left corner of the matched rectangle - this function
            /// calculates the location of the image center.
            /// </summary>
            private CvPoint2D32f CalculateTargetCenterLocationFromResultLocation(CvPoint resultLocation, IplImage template)
            {
                // Half sizes are kept as floats so odd sizes keep the .5: a 41 x 30 template at
                // (100, 80) gives centre (120.5, 95).
                float width2 = (float)template.Width * 0.5f;
                float height2 = (float)template.Height * 0.5f;

                CvPoint2D32f center;
                center.X = (float)resultLocation.X + width2;
                center.Y = (float)resultLocation.Y + height2;
                return center;
            }
            
            private static float CalculateTemplateDiagonal(CvSize2D32f size, float subRegionGrowValue)
            {
                float width = size.Width * size.Width;
                float height = size.Height * size.Height;
                float diag = (float)Math.Sqrt(width + height);

                diag += subRegionGrowValue;
                return diag;
            }

            private static bool CheckDiagonal(float diagonal, float componentHeight, float imageHeight)
            {
                // check whether the diagonal is too large
                if (imageHeight + componentHeight > 2 * diagonal)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Returns a square sub part of the source image.
            /// </summary>
            /// <param name="src">Source image.</param>
            /// <param name="center">Center of the area.</param>
            /// <param name="diagonal">Size of the square's side.</param>
            /// <returns>New image that contains the square area.</returns>
            public static IplImage GetRectSubImage(IplImage src, CvPoint2D32f center, float diagonal)
            {
                // The side is the rounded diagonal. Clamping the corner to 0 does not shrink the
                // side, so near the left or top edge the square reaches further right or down:
                // centre x 10 and side 40 give x 0 to 39. At the right or bottom edge the side is
                // cut to the image: centre x 630 and side 40 in a 640-wide image give x 610 with
                // width 30.
                int newX = Convert.ToInt32((center.X - diagonal * 0.5f));
                int newY = Convert.ToInt32((center.Y - diagonal * 0.5f));
                int width = Convert.ToInt32(diagonal);
                int height = width;

                newX = Math.Max(newX, 0);
                newY = Math.Max(newY, 0);
                if (newX + width >= src.Width)
                {
                    width = src.Width - newX;
                }
                if (newY + height >= src.Height)
                {
                    height = src.Height - newY;
                }

                CvRect roi = new CvRect(newX, newY, width, height);
                return src.GetSubImage(roi);
            }

            /// <summary>
            /// CvRect is a struct passed by value, so the caller's rectangle is not changed. x is
            /// half the grow value, rounded: grow 10 gives 5.
            /// </summary>
            public static IplImage GetRectSubImage(IplImage src, CvRect rect, float subRegionGrowValue)
            {
                // calculate the new rectangle corner coordinates - make the sub region a little bigger than the component box
                int x = Convert.ToInt32(subRegionGrowValue * 0.5f);
                rect.Left -= x;
                rect.Right += 2 * x;
                rect.Top -= x;
                rect.Bottom += 2 * x;

                // image boundary check
                rect.Left = Math.Max(rect.Left, 0);
                rect.Right = Math.Min(rect.Right, src.Width - 1); // index between 0 and width
                rect.Top = Math.Max(rect.Top, 0);
                rect.Bottom = Math.Min(rect.Bottom, src.Height - 1); // index between 0 and width

                return src.GetSubImage(rect);
            }

            private IplImage CreateOutputImageWithScaledOverlay()
            {
                // create a mask image and paste the template image into it
                IplImage resultImage = new IplImage(targetImage.Size, targetImage.Depth, targetImage.NChannels);
                resultImage.SetZero();

                CvRect roi = new CvRect(Convert.ToInt32(InputComponentOBB.Center.X - 0.5f * resizedTemplateImage.Width), Convert.ToInt32(InputComponentOBB.Center.Y - 0.5f * resizedTemplateImage.Height), resizedTemplateImage.Width, resizedTemplateImage.Height);
                resultImage.SetROI(roi);
                resizedTemplateImage.Copy(resultImage);
                resultImage.ResetROI();

                // rotate the image back
                CvMat map_matrix = Cv.GetRotationMatrix2D(InputComponentOBB.Center, -componentCorrectionAngle, 1);
                IplImage rotatedImage = new IplImage(resultImage.Size, resultImage.Depth, resultImage.NChannels);
                Cv.WarpAffine(resultImage, rotatedImage, map_matrix, Interpolation.Linear, CvScalar.ScalarAll(0));

                return rotatedImage;
            }
       
            /// <summary>
            /// Calculates the smallest rotation angle to the componentAngle.
            /// </summary>
            public static float CalculateSmallestRotationAngle(float angle)
            {
                // The result lies in (-45, 45], measured from the nearest multiple of 90. For
                // example, 100 gives 10, 60 gives 30, -100 gives -10, -60 gives 30, exactly 45 or
                // -45 gives 45, and 0, 90 and 180 give 0.
                float componentAngle = angle;
                if (componentAngle > 0)
                {
                    while (componentAngle > 90)
                    {
                        componentAngle -= 90;
                    }

                    if (componentAngle < 45)
                    {
                        // do not flip component image around
                        return componentAngle;
                    }
                    else
                    {
                        // rotate 90 degrees and flip component around
                        return 90 - componentAngle;
                    }
                }
                else
                {
                    while (componentAngle < -90)
                    {
                        componentAngle += 90;
                    }

                    if (componentAngle > -45)
                    {
                        return componentAngle;
                    }
                    else
                    {
                        return 90 + componentAngle;
                    }
                }
            }

            /// <summary>
            /// Calculates the number of processor cores depending on the parameters
            /// NumberOfThreadsLeftForOtherOperations and UseMultiThreading.
            /// </summary>
            private int GetNumberOfThreads()
            {
                // ProcessorCount minus NumberOfThreadsLeftForOtherOperations, clamped to
                // 1..ProcessorCount. With 8 cores, 1 left gives 7, 8 or more left give 1, and a
                // negative count gives 8.
                if (parameters.UseMultiThreading)
                {
                    int numberOfThreads = Environment.ProcessorCount - parameters.NumberOfThreadsLeftForOtherOperations;
                    if (numberOfThreads < 1)
                    {
                        return 1;
                    }

                    if (numberOfThreads > Environment.ProcessorCount)
                    {
                        return Environment.ProcessorCount;
                    }

                    return numberOfThreads;
                }

                return 1; // no multi threading
            }

            #endregion Algorithm 

            readonly object inputDataLock = new object();
            readonly object threadStatusLock = new object();

            // multi thread status values
            private bool[] threadRunning;

        }
}
