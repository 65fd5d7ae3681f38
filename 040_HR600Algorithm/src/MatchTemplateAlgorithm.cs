/*
 * Finds where, and at what angle, a component image best matches inside a target image. It rotates
 * a cropped template through a range of angles and runs OpenCV template matching for each one.
 * OnExecute clones the target and restricts it to a region, which is either a caller-given
 * rectangle or a square centered on the image. FindBestMatchWithRotationTolerance then builds and
 * scores one template per angle, either in a loop or spread over worker threads that fill shared
 * per-thread result arrays. The winning angle and match position become the rotation and
 * translation outputs relative to the InputComponentOBB center. OnInitInstance must register the
 * data items before the typed input properties are set and OnExecute runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;

using OpenCvSharp;


namespace HR600Algorithm
{
    /// <summary>
    /// Algorithm for rotation and translation correction (calculate new position) after automatic rework with HR600 rework machine.
    /// </summary>
    public class MatchTemplateAlgorithm : Algorithm
    {
         // Names for data at algorithm interface
        private struct DataNames
        { 
            // inputs
            public const string InputTargetImage = "InputTargetImage";
            /// <summary>
            /// These keys index Data.Inputs and Data.Outputs. OnInitInstance registers each key
            /// with its item type, and the typed properties below read and write through the same
            /// keys, so a renamed key must change in all three places.
            /// </summary>
            public const string InputComponentImage = "InputComponentImage";
            public const string InputComponentOBB = "InputComponentOBB";

            // outputs
            public const string OutputTranslationX = "OutputTranslationX";
            public const string OutputTranslationY = "OutputTranslationY";
            public const string OutputRotation = "OutputRotation";
            public const string OutputMatchingSucceeded = "OutputMatchingSucceeded";
            public const string OutputComponentImage = "OutputComponentImage";
        };

        // Names for algorithm parameters at algorithm interface
        struct ParameterNames
        {
            /// <summary>
            /// Keys for the parameter dictionary filled in the MatchTemplateAlgorithmParameters
            /// constructor; each typed property there reads and updates by the same key.
            /// </summary>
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
        };

        /// <summary>
        /// Handed to the base class as algorithmParameters in OnInitInstance, so the base class and
        /// the Parameters property share this one instance.
        /// </summary>
        private readonly MatchTemplateAlgorithmParameters _parameters = new MatchTemplateAlgorithmParameters();
        /// <summary>
        /// Matching method of the current run. OnExecute copies PreferredMatchingMethod into it,
        /// and it decides whether the lowest or the highest score wins.
        /// </summary>
        MatchTemplateMethod _matchingMethod = MatchTemplateMethod.CCoeff;

        // Local variable for calcualtion
        IplImage _targetImage;
        /// <summary>
        /// Top-left corner of the winning template in full-image coordinates, used to draw the
        /// positioning image.
        /// </summary>
        CvPoint _bestLocation;
        /// <summary>
        /// Computed from InputComponentOBB.Angle in FindBestMatchWithRotationTolerance and then set
        /// to zero there, so in the current flow it adds nothing to template rotation or to
        /// OutputRotation.
        /// </summary>
        float _componentCorrectionAngle;
        /// <summary>
        /// Per-thread result slots, indexed [thread][rotation within thread].
        /// InitMatchingResultArrays sizes them, each worker writes only its own row, and
        /// MatchTemplateMultiThreaded concatenates the rows in thread order.
        /// </summary>
        double[][] _matchingResultValues;
        CvPoint[][] _matchingResultLocations;
        /// <summary>
        /// Allocated only when KeepDataForExtendedAlgorithm is true; workers write to it under the
        /// same condition.
        /// </summary>
        IplImage[][] _matchingResultImages;
        IplImage[][] _matchingResultRotatedTemplates;
        /// <summary>
        /// Start angle of each worker thread, indexed by thread.
        /// </summary>
        float[] _startRotations;
        /// <summary>
        /// Set true for each thread before it starts and cleared by the worker when its loop ends;
        /// the waiting loop polls these flags to learn when all workers are done.
        /// </summary>
        bool[] _threadRunning;
        /// <summary>
        /// Guards the workers' copying of shared inputs, so they clone the target, the component
        /// image and the settings one at a time.
        /// </summary>
        readonly object _inputDataLock = new object();
        readonly object _threadStatusLock = new object();

        // Constructor.
        public MatchTemplateAlgorithm()
        {
            // Defaults: test images are written relative to the parent directory, a caller-given
            // TargetRoi is used as the matching region rather than the whole image, templates are
            // grown by 10 pixels, and every run saves PNG test images.
            TestImagePath = @"..\";
            PreferredMatchingMethod = MatchTemplateMethod.CCoeff;
            BlackenEverythingButRoi = false;
            SubRegionGrowValue = 10;
            SaveTestImages = true;
            BestCorrelation = 0;
        }

        /// <summary>
        /// Only the pixels inside this rectangle survive PaintBorderAroundRoiBlack. It is applied
        /// only on the caller-ROI branch of OnExecute, and only when both of its sides are
        /// positive.
        /// </summary>
        public CvRect BlackRoi { get; set; }
        public MatchTemplateMethod PreferredMatchingMethod { get; set; }
        /// <summary>
        /// When true and the caller-ROI branch is taken, matching runs over the whole image after
        /// blackening instead of inside TargetRoi.
        /// </summary>
        public bool BlackenEverythingButRoi { get; set; }
        /// <summary>
        /// Score image of the winning rotation. It is set only when KeepDataForExtendedAlgorithm is
        /// true and is reset to null at the start of each run.
        /// </summary>
        public IplImage BestResultImage { get; set; }
        /// <summary>
        /// Pixels added around a template crop. Twice this value is also added to the side of the
        /// component-box region.
        /// </summary>
        public float SubRegionGrowValue { get; set; }
        public bool SaveTestImages { get; set; }

        // The output fields.
        public CvPoint2D32f BestLocationCenterInTargetImage { get; private set; }
        /// <summary>
        /// Winning score of the last run, or zero when no match was found. Its scale depends on the
        /// matching method and on any shift applied in MatchTemplateToTarget.
        /// </summary>
        public double BestCorrelation { get; private set; }
        /// <summary>
        /// Clone of the target with the winning template added at the match position, built by
        /// CreatePositioningImage.
        /// </summary>
        public IplImage PositioningImage { get; set; }
        /// <summary>
        /// Winning rotated template of the last successful run.
        /// </summary>
        public IplImage ResizedTemplateImage { get; set; }
        public string TestImagePath { get; set; }
        /// <summary>
        /// Per-rotation score images and templates in angle order, stored only when
        /// KeepDataForExtendedAlgorithm is true; the Dispose methods below free them.
        /// </summary>
        public IplImage[] AllResultImages { get; private set; }
        public IplImage[] AllRotatedTemplates { get; private set; }
        /// <summary>
        /// Matching region. A caller value with a positive Left or Top is used when
        /// CreateRoiFromComponentBox is false, and OnExecute overwrites it with the region it
        /// actually used.
        /// </summary>
        public CvRect TargetRoi { get; set; }

        /// <summary>
        /// Inputs are stored as objects in Data.Inputs. The image getters use "as", so a non-image
        /// value yields null, while the InputComponentOBB getter unboxes and throws if the item is
        /// unset.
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
        /// The getter casts to CvBox2D, so a missing value throws instead of returning a default
        /// box.
        /// </summary>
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
        /// Output getters unbox the stored object, so reading them before a run has set them
        /// throws. The setters are private because only OnExecute and
        /// EndAlgorithmWithStandardOutput produce outputs.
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
        /// False when no rotation produced a usable match; the translation and rotation outputs are
        /// then zero.
        /// </summary>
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

        /// <summary>
        /// Holds a clone of InputComponentImage on both the success path and the failure path.
        /// </summary>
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

        public MatchTemplateAlgorithmParameters Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// Skips null entries, which occur for rotations that produced no score image.
        /// </summary>
        public void DisposeAllResultImages()
        {
            foreach (var tmp in AllResultImages)
            {
                if (tmp != null)
                    tmp.Dispose();
            }
        }

        /// <summary>
        /// Frees the native memory of every stored rotated template.
        /// </summary>
        public void DisposeAllRotatedTemplates()
        {
            foreach (var tmp in AllRotatedTemplates)
            {
                tmp.Dispose();
            }
        }

        /// <summary>
        /// Registers the input and output items with their types and hands the parameter object to
        /// the base class; the typed properties rely on these keys existing.
        /// </summary>
        protected override void OnInitInstance()
        {
            // Define the input/output signals of the algorithm.
            Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputComponentImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputComponentOBB, new DataItem(typeof(CvBox2D)));

            Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputMatchingSucceeded, new DataItem(typeof(bool)));
            Outputs.Add(DataNames.OutputComponentImage, new DataItem(typeof(IplImage)));

            // Define the algorithm parameters
            base.algorithmParameters = _parameters;
        }

        /// <summary>
        /// Runs one search. It picks and applies the matching region on a clone of the target,
        /// searches all rotations, then turns the winning location into translation and rotation
        /// outputs relative to InputComponentOBB.
        /// </summary>
        protected override void OnExecute()
        {
            // Works on a clone, so blackening and ROI changes leave the caller's input image as it
            // was.
            _targetImage = InputTargetImage.Clone();

            // Clears the results of a previous run, so a failed run reports zero correlation and
            // no result image.
            BestCorrelation = 0;
            BestLocationCenterInTargetImage = new CvPoint2D32f(0, 0);
            BestResultImage = null;

            bool roiSetted = false;
            _matchingMethod = PreferredMatchingMethod;

            // The caller-ROI branch is taken only when CreateRoiFromComponentBox is false and
            // TargetRoi has a positive Left or Top. A TargetRoi at the origin therefore always
            // falls back to the centered region.
            if ((!_parameters.CreateRoiFromComponentBox) && (TargetRoi.Left > 0 || TargetRoi.Top > 0))
            {
                // An unset (empty) BlackRoi would paint the whole target black.
                if (BlackRoi.Width > 0 && BlackRoi.Height > 0)
                {
                    PaintBorderAroundRoiBlack();
                }
                // The whole image becomes the region, so only the earlier blackening limits where
                // matches can land.
                if (BlackenEverythingButRoi == true)
                {
                    TargetRoi = new CvRect(0, 0, _targetImage.Width, _targetImage.Height);
                    roiSetted = true;
                }
                else
                {
                    // SetTargetRoi may enlarge TargetRoi when it is too small for the template.
                    SetTargetRoi();
                    roiSetted = true;
                }
            }
            else
            {
                // Default branch: a square centered on the image center, sized from the component
                // box diagonal.
                TargetRoi = CreateRoiAccordingToComponentBox();
                _targetImage.SetROI(TargetRoi);
                roiSetted = true;
            }

            // Shows the region that matching will search.
            if (SaveTestImages == true)
            {
                _targetImage.SaveImage(TestImagePath + "targetImageROI.png");
            }

            float bestRotationOffset;
            IplImage bestTemplate;
            CvPoint bestLocation;
            double bestCorrelation;
            // This call never uses the extra 90-degree offset.
            OutputMatchingSucceeded = FindBestMatchWithRotationTolerance(false, out bestRotationOffset, out bestTemplate, out bestLocation, out bestCorrelation);

            // The failure path zeroes the outputs and resets the ROI before returning.
            if (OutputMatchingSucceeded == false)
            {
                EndAlgorithmWithStandardOutput();

                return;
            }

            Trace.WriteInfo("Rotation offset: " + bestRotationOffset);

            ResizedTemplateImage = bestTemplate;
            _bestLocation = bestLocation;

            // Converts the template's top-left match to the template center; for example, a match
            // at (300, 200) with a 60x60 template gives (330, 230).
            BestLocationCenterInTargetImage = CalculateTargetCenterLocationFromResultLocation(bestLocation, bestTemplate);
            BestCorrelation = bestCorrelation;

            // Must run after ResizedTemplateImage is set, because it uses that image's size and
            // pixels.
            CreatePositioningImage(_bestLocation);

            if (SaveTestImages == true)
            {
                ResizedTemplateImage.SaveImage(TestImagePath + "templateImage.png");
                _targetImage.SaveImage(TestImagePath + "targetImage.png");
                PositioningImage.SaveImage(TestImagePath + "targetImageWithPinOverlay.png");
            }

            // Because the correction angle is zero, this equals the angle by which the winning
            // template was rotated: StartRotation plus the offset within the sweep.
            OutputRotation = _componentCorrectionAngle + _parameters.StartRotation + bestRotationOffset;
            // Translation is the matched center minus the box center; for example, 330 - 320 gives
            // 10 pixels in X.
            OutputTranslationX = BestLocationCenterInTargetImage.X - InputComponentOBB.Center.X;
            OutputTranslationY = BestLocationCenterInTargetImage.Y - InputComponentOBB.Center.Y;

            OutputComponentImage = InputComponentImage.Clone();

            // roiSetted is true on every branch above, so the clone's ROI is always cleared here.
            if (roiSetted == true)
                _targetImage.ResetROI();
        }

        /// <summary>
        /// Builds a mask that is 255 everywhere except for a filled zero rectangle at BlackRoi. It
        /// then sets the target to zero wherever the mask is nonzero, which leaves only BlackRoi's
        /// pixels.
        /// </summary>
        private void PaintBorderAroundRoiBlack()
        {
            IplImage mask = new IplImage(_targetImage.Size, BitDepth.U8, 1);
            mask.Set(new CvScalar(255));
            mask.Rectangle(BlackRoi, new CvScalar(0), -1);
            _targetImage.Set(new CvScalar(0, 0, 0), mask);
        }

        /// <summary>
        /// Uses TargetRoi directly when both its sides exceed the box diagonal plus 4 pixels.
        /// Otherwise it blackens everything outside TargetRoi and widens the region by the
        /// shortfall.
        /// </summary>
        private void SetTargetRoi()
        {
            float xComponentSize = InputComponentOBB.Size.Width * InputComponentOBB.Size.Width;
            float yComponentSize = InputComponentOBB.Size.Height * InputComponentOBB.Size.Height;
            // For a 30x40 box the diagonal is 50, so the region must exceed 54 pixels in each
            // direction.
            int templateDiameter = Convert.ToInt32(Math.Sqrt(xComponentSize + yComponentSize)) + 4;

            if (TargetRoi.Width > templateDiameter && TargetRoi.Height > templateDiameter)
            {
                _targetImage.SetROI(TargetRoi);
                return;
            }

            // black everything outside ROI
            IplImage mask = new IplImage(_targetImage.Size, BitDepth.U8, 1);
            mask.Set(new CvScalar(255));
            mask.Rectangle(TargetRoi, new CvScalar(0), -1);
            _targetImage.Set(new CvScalar(0), mask);

            // Shortfall per axis. For example, a 40x60 TargetRoi at X=100 measured against 54
            // gives a width shortfall of 14 and a height shortfall of 0, so X moves to 86 and the
            // new size is 68 by 54.
            int width = Math.Max(templateDiameter - TargetRoi.Width, 0);
            int height = Math.Max(templateDiameter - TargetRoi.Height, 0);
            int roiX = Math.Max(TargetRoi.X - width, 0);
            int roiY = Math.Max(TargetRoi.Y - width, 0);
            // Sizes are capped at one less than the image's width or height.
            int roiWidth = Math.Min(templateDiameter + width, _targetImage.Width - 1);
            int roiHeight = Math.Min(templateDiameter + height, _targetImage.Height - 1);
            TargetRoi = new CvRect(roiX, roiY, roiWidth, roiHeight);
            _targetImage.SetROI(TargetRoi);
        }

        /// <summary>
        /// Returns a square centered on the image center, not on the component box. Its side is the
        /// box diagonal times RoiGrowFactor plus twice SubRegionGrowValue.
        /// </summary>
        private CvRect CreateRoiAccordingToComponentBox()
        {
            float xComponentSize = InputComponentOBB.Size.Width * InputComponentOBB.Size.Width;
            float yComponentSize = InputComponentOBB.Size.Height * InputComponentOBB.Size.Height;

            float templateDiameter = (float)Math.Sqrt(xComponentSize + yComponentSize);

            float growFactor = 1.0f;
            // Grow factors of 1 or less are ignored, so the side is at least the diagonal plus the
            // padding.
            if (_parameters.RoiGrowFactor > 1)
            {
                growFactor = _parameters.RoiGrowFactor;
            }

            // For example, a 30x40 box (diagonal 50) with factor 1.5 and grow value 10 gives 75 +
            // 20 = 95 pixels.
            int roiWidth = Convert.ToInt32(templateDiameter * growFactor + 2 * SubRegionGrowValue);

            int halfWidth = roiWidth / 2;

            // On a 640x480 target, a 95-pixel square (half-width 47) starts at (273, 193).
            int roiLeft = _targetImage.Width / 2 - halfWidth;
            int roiTop = _targetImage.Height / 2 - halfWidth;

            // Upper size limits measured from the computed origin; for the example, 640 - 1 - 273
            // = 366, so the width stays 95.
            int roiMaxX = _targetImage.Width - 1 - roiLeft;
            int roiMaxY = _targetImage.Height - 1 - roiTop;

            var roi = new CvRect
                          {
                              X = Math.Max(0, roiLeft),
                              Y = Math.Max(0, roiTop),
                              Width = Math.Min(roiMaxX, roiWidth),
                              Height = Math.Min(roiMaxY, roiWidth)
                          };


            return roi;
        }

        /// <summary>
        /// Failure outputs are zero translation, zero rotation and a clone of the component image.
        /// OutputMatchingSucceeded is already false when this runs, and the clone's ROI is cleared.
        /// </summary>
        private void EndAlgorithmWithStandardOutput()
        {
            OutputComponentImage = InputComponentImage.Clone();
            OutputRotation = 0.0f;
            OutputTranslationX = 0.0f;
            OutputTranslationY = 0.0f;

            Trace.Write(TraceTypes.Info, "No Matching target position was found.");
            _targetImage.ResetROI();
        }

        /// <summary>
        /// Sweeps the template over evenly spaced angles around StartRotation, scores each angle,
        /// and returns the best angle offset, location, template and score. It returns false when
        /// the single-threaded loop hits a failed match or when no angle produced a valid score.
        /// </summary>
        private bool FindBestMatchWithRotationTolerance(bool rotate90Degress, out float bestRotationOffset, out IplImage bestTemplate, out CvPoint bestLocation, out double bestCorrelation)
        {
            // Counts the angles including both ends. For example, tolerance 2 and step 0.25 give 4
            // / 0.25 + 1 = 17 angles, and tolerance 0 gives one. A zero step makes the float
            // quotient infinite, and Convert.ToInt32 then throws an OverflowException.
            int numberOfRotations = Convert.ToInt32(Math.Abs(2 * _parameters.RotationTolerance) / Math.Abs(_parameters.RotationToleranceStep)) + 1;

            bestTemplate = null;

            Trace.WriteInfo("InputComponentOBB.Angle: " + InputComponentOBB.Angle);
            // Only logged; the next assignment replaces the computed angle with zero before any
            // template is built.
            _componentCorrectionAngle = CalculateSmallestRotationAngle(InputComponentOBB.Angle);
            Trace.WriteInfo("componentAngle: " + _componentCorrectionAngle);
            _componentCorrectionAngle = 0.0f;
            float rotationTemp;
            double[] values;
            CvPoint[] locations;
            IplImage[] rotatedTemplates, resultImages;
            // With one angle the sweep starts and stays at StartRotation; otherwise it starts at
            // StartRotation minus the tolerance.
            if (numberOfRotations == 1)
            {
                rotationTemp = _parameters.StartRotation;
            }
            else
            {
                rotationTemp = _parameters.StartRotation - (_parameters.RotationTolerance);
            }

            // Shifts the whole sweep by 90 degrees; bestRotationOffset gets the same shift at the
            // end.
            if (rotate90Degress == true)
            {
                rotationTemp += 90.0f;
            }

            if (_parameters.UseMultiThreading == true)
            {
                MatchTemplateMultiThreaded(rotationTemp, numberOfRotations, out values, out locations, out rotatedTemplates, out resultImages);
            }
            else
            {
                values = new double[numberOfRotations];
                locations = new CvPoint[numberOfRotations];
                rotatedTemplates = new IplImage[numberOfRotations];
                resultImages = new IplImage[numberOfRotations];

                // A template that cannot be built is recorded as score -1 at (-1, -1) so that the
                // selection below skips it, but a failed match aborts the whole search.
                for (int i = 0; i < numberOfRotations; i++)
                {
                    rotatedTemplates[i] = CreateTemplateImageFromComponentImage(InputComponentImage, InputComponentOBB, InputTargetImage.Height, _componentCorrectionAngle, rotationTemp, SubRegionGrowValue);
                    if (rotatedTemplates[i] == null)
                    {
                        values[i] = -1;
                        locations[i] = new CvPoint(-1, -1);
                    }
                    else
                    {
                        var matchSucceeded = MatchTemplateToTarget(rotatedTemplates[i], _targetImage, _matchingMethod, out values[i], out locations[i], out resultImages[i]);

                        if (!matchSucceeded)
                        {
                            bestRotationOffset = 0;
                            bestLocation = new CvPoint(0, 0);
                            bestCorrelation = 0;
                            return false;
                        }
                    }

                    // The angle advances after each rotation, so slot i holds the template at
                    // start + i * step.
                    rotationTemp += _parameters.RotationToleranceStep;
                }
            }

            // The arrays are handed out whole, so AllResultImages and AllRotatedTemplates are in
            // angle order.
            if (_parameters.KeepDataForExtendedAlgorithm == true)
            {
                AllResultImages = resultImages;
                AllRotatedTemplates = rotatedTemplates;
            }

            int index;
            double value;
            // Squared-difference methods keep the lowest non-negative score and skip the -1
            // markers. The other methods keep the highest score above -1, so markers never win.
            // With strict comparisons, a tie keeps the earlier angle.
            if (_matchingMethod == MatchTemplateMethod.SqDiff || _matchingMethod == MatchTemplateMethod.SqDiffNormed)
            {
                index = int.MaxValue;
                value = double.MaxValue;

                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] >= 0 && values[i] < value)
                    {
                        value = values[i];
                        index = i;
                    }
                }
            }
            else
            {
                index = -1;
                value = -1;

                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > value)
                    {
                        value = values[i];
                        index = i;
                    }
                }
            }

            // When no score is valid, index keeps its start value (int.MaxValue or -1), which
            // counts as no match.
            if (index < 0 || index >= numberOfRotations)
            {
                bestRotationOffset = 0;
                bestLocation = new CvPoint(0, 0);
                bestCorrelation = 0;
                return false;
            }

            bestLocation = locations[index];
            bestCorrelation = value;
            bestTemplate = rotatedTemplates[index];

            if (_parameters.KeepDataForExtendedAlgorithm == true)
            {
                BestResultImage = resultImages[index];
            }

            // resultImages is null on the multithreaded path when KeepDataForExtendedAlgorithm is
            // false, hence the check.
            if (SaveTestImages == true && resultImages != null && resultImages[index] != null)
            {
                BaseFunctions.FloatToByteImg(resultImages[index]).SaveImage(TestImagePath + "targetMatchResult.png");
            }

            if (numberOfRotations == 1)
            {
                bestRotationOffset = 0;
            }
            else
            {
                // Offset of the winning slot from StartRotation; for example, index 10 gives -2 +
                // 10 * 0.25 = 0.5 degrees.
                bestRotationOffset = (-_parameters.RotationTolerance) + (index * _parameters.RotationToleranceStep);
            }

            if (rotate90Degress == true)
            {
                bestRotationOffset = bestRotationOffset + 90.0f;
            }

            return true;
        }

        /// <summary>
        /// Splits the angle sweep across worker threads and polls until every worker clears its
        /// running flag. It then concatenates the per-thread rows in thread order, which is also
        /// angle order.
        /// </summary>
        private void MatchTemplateMultiThreaded(float startAngle, int numberOfRotations, out double[] values, out CvPoint[] locations, out IplImage[] rotatedTemplates, out IplImage[] resultImages)
        {
            int n = GetNumberOfThreads();

            InitMatchingResultArrays(n, numberOfRotations, startAngle);

            var threads = new Thread[n];
            _threadRunning = new bool[n];
            for (int i = 0; i < n; i++)
            {
                _threadRunning[i] = true;
                threads[i] = new Thread(MatchTemplateTask);
                threads[i].Start(i);
            }

            // Polls every 100 ms and throws after 500000 ms of waiting; the worker threads are not
            // stopped.
            int timer = 0;
            while (!AreAllThreadsFinished())
            {
                Thread.Sleep(100);
                timer += 100;
                if (timer > 500000)
                {
                    var ex = new Exception("MatchTemplateMultiThreaded: Timeout while waiting for threads to finish");
                    Trace.Write(ex);
                    throw ex;
                }
            }

            values = new double[numberOfRotations];
            locations = new CvPoint[numberOfRotations];
            rotatedTemplates = new IplImage[numberOfRotations];
            // Score images are returned only when they are kept; otherwise the caller gets null.
            resultImages = (_parameters.KeepDataForExtendedAlgorithm == true) ? new IplImage[numberOfRotations] : null;

            int start = 0;
            for (int threadIndex = 0; threadIndex < n; threadIndex++)
            {
                _matchingResultValues[threadIndex].CopyTo(values, start);
                _matchingResultLocations[threadIndex].CopyTo(locations, start);
                _matchingResultRotatedTemplates[threadIndex].CopyTo(rotatedTemplates, start);
                if (_parameters.KeepDataForExtendedAlgorithm == true)
                {
                    _matchingResultImages[threadIndex].CopyTo(resultImages, start);
                }
                // Each row's own length sets the next offset, so the last thread's possibly longer
                // row fits at the end.
                start += _matchingResultValues[threadIndex].Length;
            }

            // Clears the shared per-run state, so the next run starts from freshly sized arrays.
            _matchingResultValues = null;
            _matchingResultLocations = null;
            _matchingResultImages = null;
            _startRotations = null;
            _threadRunning = null;
        }

        /// <summary>
        /// True once every worker has set its flag to false.
        /// </summary>
        private bool AreAllThreadsFinished()
        {
            return _threadRunning.All(t => t == false);
        }

        /// <summary>
        /// Gives each thread except the last numberOfRotations / numberOfThreads angles, and the
        /// last thread the rest. Each thread starts where the previous one ended; for example, 17
        /// angles on 4 threads with step 0.25 give rows of 4, 4, 4 and 5 starting at -2, -1, 0 and
        /// 1 degrees.
        /// </summary>
        private void InitMatchingResultArrays(int numberOfThreads, int numberOfRotations, float startAngle)
        {
            // When threads outnumber angles this is 0, so every row except the last is empty and
            // the last thread does the whole sweep.
            int rotationsPerThread = numberOfRotations / numberOfThreads;

            _matchingResultValues = new double[numberOfThreads][];
            _matchingResultLocations = new CvPoint[numberOfThreads][];
            // Sized to at least the thread count, because every thread, even one with an empty
            // row, gets a start angle.
            _startRotations = new float[Math.Max(numberOfRotations, numberOfThreads)];
            _matchingResultRotatedTemplates = new IplImage[numberOfThreads][];
            if (_parameters.KeepDataForExtendedAlgorithm == true)
            {
                _matchingResultImages = new IplImage[numberOfThreads][];
            }

            // fill arrays for all threads besides the last one
            float threadStart = startAngle;
            float rotationPerThread = rotationsPerThread * _parameters.RotationToleranceStep;
            for (int i = 0; i < numberOfThreads - 1; i++)
            {
                _matchingResultValues[i] = new double[rotationsPerThread];
                _matchingResultLocations[i] = new CvPoint[rotationsPerThread];
                _startRotations[i] = threadStart;
                _matchingResultRotatedTemplates[i] = new IplImage[rotationsPerThread];
                if (_parameters.KeepDataForExtendedAlgorithm == true)
                {
                    _matchingResultImages[i] = new IplImage[rotationsPerThread];
                }
                threadStart += rotationPerThread;
            }

            // and fil the last one
            int numberOfRotationsForLastThread = numberOfRotations - (numberOfThreads - 1) * rotationsPerThread;

            _matchingResultValues[numberOfThreads - 1] = new double[numberOfRotationsForLastThread];
            _matchingResultLocations[numberOfThreads - 1] = new CvPoint[numberOfRotationsForLastThread];
            _startRotations[numberOfThreads - 1] = threadStart;
            _matchingResultRotatedTemplates[numberOfThreads - 1] = new IplImage[numberOfRotationsForLastThread];
            if (_parameters.KeepDataForExtendedAlgorithm == true)
            {
                _matchingResultImages[numberOfThreads - 1] = new IplImage[numberOfRotationsForLastThread];
            }
        }

        /// <summary>
        /// Worker body. It copies the shared inputs under a lock, then builds and scores each of
        /// its angles, writing only to its own row of the result arrays, and finally clears its
        /// running flag.
        /// </summary>
        private void MatchTemplateTask(object threadIndexObj)
        {
            int threadIndex = (int)threadIndexObj;

            IplImage targetClone;
            IplImage componentImageClone;
            CvBox2D componentOBB;
            float componentCorrectionAngle;
            float subRegionGrowValue;
            MatchTemplateMethod matchingMethod;
            float rotationToleranceStep;
            bool keepDataForExtendedAlgorithm;

            // Each worker gets its own clones of the target and component images, so no image
            // object is shared between threads during matching.
            lock (_inputDataLock)
            {
                targetClone = _targetImage.Clone();
                componentImageClone = InputComponentImage.Clone();
                componentOBB = new CvBox2D(InputComponentOBB.Center, InputComponentOBB.Size, InputComponentOBB.Angle);
                componentCorrectionAngle = _componentCorrectionAngle;
                subRegionGrowValue = SubRegionGrowValue;
                matchingMethod = _matchingMethod;
                rotationToleranceStep = _parameters.RotationToleranceStep;
                keepDataForExtendedAlgorithm = _parameters.KeepDataForExtendedAlgorithm;
            }

            float currentRotation = _startRotations[threadIndex];
            int numberOfRotations = _matchingResultValues[threadIndex].Length;
            for (int i = 0; i < numberOfRotations; i++)
            {
                var templateImage = CreateTemplateImageFromComponentImage(componentImageClone, componentOBB,
                                                                          targetClone.Height, componentCorrectionAngle,
                                                                          currentRotation, subRegionGrowValue);
                if (templateImage == null)
                {
                    _matchingResultValues[threadIndex][i] = -1;
                    _matchingResultLocations[threadIndex][i] = new CvPoint(-1, -1);
                }
                else
                {
                    // Unlike the single-threaded loop, a failed match here is not fatal: its -1
                    // score and (-1, -1) location stay in the row, and the selection skips them.
                    MatchTemplateToTarget(templateImage, targetClone, matchingMethod,
                                          out _matchingResultValues[threadIndex][i],
                                          out _matchingResultLocations[threadIndex][i],
                                          out IplImage resultImg);

                    _matchingResultRotatedTemplates[threadIndex][i] = templateImage;
                    if (keepDataForExtendedAlgorithm == true)
                    {
                        _matchingResultImages[threadIndex][i] = resultImg;
                    }
                }
                currentRotation += rotationToleranceStep;
                // Forces a collection and waits for finalizers after each angle, so that images no
                // longer referenced are released before the next template is built.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Signals completion to AreAllThreadsFinished.
            _threadRunning[threadIndex] = false;
        }

        /// <summary>
        /// Scores the template at every position in the target's ROI and returns the best score and
        /// its top-left corner in full-image coordinates. It returns false with -1 markers when the
        /// result map would be smaller than 2x2 or not smaller than the whole target.
        /// </summary>
        static bool MatchTemplateToTarget(IplImage template, IplImage target, MatchTemplateMethod matchingMethod, out double matchValue, out CvPoint matchLocation, out IplImage resultImage)
        {
            var roi = target.GetROI();
            // The result map has one cell per template placement; for example, a 95x95 ROI and a
            // 60x60 template give 36x36.
            int resultWidth = roi.Width - template.Width + 1;
            int resultHeight = roi.Height - template.Height + 1;
            if (resultHeight < 2 || resultWidth < 2 || resultHeight >= target.Height || resultWidth >= target.Width)
            {
                matchValue = -1;
                matchLocation = new CvPoint(-1, -1);
                resultImage = null;
                return false;
            }

            resultImage = new IplImage(resultWidth, resultHeight, BitDepth.F32, 1);
            target.MatchTemplate(template, resultImage, matchingMethod);
            resultImage.MinMaxLoc(out double minVal, out matchValue, out CvPoint minLoc, out matchLocation);
            // When the map holds negative values, every cell is shifted up by the most negative
            // one. This keeps all scores non-negative, so they never collide with the -1 failure
            // marker.
            if (minVal < 0 || matchValue < 0)
            {
                var shift = -Math.Min(minVal, matchValue);
                resultImage.AddS(new CvScalar(shift), resultImage);
                resultImage.MinMaxLoc(out minVal, out matchValue, out minLoc, out matchLocation);
            }
            // Squared-difference methods score best at the minimum, so the minimum and its
            // location replace the maximum.
            if (matchingMethod == MatchTemplateMethod.SqDiff || matchingMethod == MatchTemplateMethod.SqDiffNormed)
            {
                matchValue = minVal;
                matchLocation = minLoc;
            }
            // Match locations are relative to the ROI; adding the ROI origin gives full-image
            // coordinates.
            matchLocation.X = matchLocation.X + roi.X;
            matchLocation.Y = matchLocation.Y + roi.Y;
            return true;
        }

        /// <summary>
        /// Adds the winning template's pixels onto a clone of the target over the matched
        /// rectangle. Both images get the same ROI so that their sizes agree. Both ROIs are reset
        /// afterwards, which leaves _targetImage without a ROI.
        /// </summary>
        private void CreatePositioningImage(CvPoint matchLocation)
        {
            PositioningImage = _targetImage.Clone();
            CvRect roi = new CvRect(matchLocation.X, matchLocation.Y, ResizedTemplateImage.Width, ResizedTemplateImage.Height);
            PositioningImage.SetROI(roi);
            _targetImage.SetROI(roi);
            _targetImage.Add(ResizedTemplateImage, PositioningImage);

            PositioningImage.ResetROI();
            _targetImage.ResetROI();
        }

        /// <summary>
        /// Rotates the whole component image about the box center by the component angle plus the
        /// sweep angle, then crops the template. When CheckDiagonal passes, the crop is a square of
        /// side box diagonal plus grow value around the center. Otherwise it is the rectangle that
        /// BaseFunctions.AABBfromOBB returns for the box turned by the sweep angle, grown by
        /// GetRectSubImage.
        /// </summary>
        static IplImage CreateTemplateImageFromComponentImage(IplImage componentImage, CvBox2D componentBox, int targetHeight, float componentAngle, float additionalRotation, float subRegionGrowValue)
        {
            float totalRotation = componentAngle + additionalRotation;

            CvMat rotationMatrix = Cv.GetRotationMatrix2D(componentBox.Center, totalRotation, 1);
            IplImage rotatedComponent = new IplImage(componentImage.Size, componentImage.Depth, componentImage.NChannels);
            // Pixels rotated in from outside the image are filled with zero.
            Cv.WarpAffine(componentImage, rotatedComponent, rotationMatrix, Interpolation.Linear, CvScalar.ScalarAll(0));

            float diagonalLength = CalculateTemplateDiagonal(componentBox.Size, subRegionGrowValue);

            bool diagCheckIsGreater = CheckDiagonal(diagonalLength, componentBox.Size.Height, targetHeight);

            IplImage rotatedSubComponent;

            if (diagCheckIsGreater == true)
            {
                rotatedSubComponent = GetRectSubImageFromCenter(rotatedComponent, componentBox.Center, diagonalLength);
            }
            else
            {
                CvBox2D rotatedBox = new CvBox2D(componentBox.Center, componentBox.Size, componentBox.Angle + additionalRotation);
                CvRect rect = BaseFunctions.AABBfromOBB(rotatedBox);
                rotatedSubComponent = GetRectSubImage(rotatedComponent, rect, subRegionGrowValue);
            }

            // Keeps the rotated image and the matrix from being collected before this point.
            GC.KeepAlive(rotatedComponent);
            GC.KeepAlive(rotationMatrix);

            return rotatedSubComponent;
        }

        /// <summary>
        /// Returns the image unchanged when the target ROI is larger on both sides. Otherwise it
        /// cuts from it a rectangle near the image center that is 4 pixels smaller than the ROI in
        /// each dimension.
        /// </summary>
        IplImage ClipImageWithTargetRoi(IplImage img)
        {
            var roi = _targetImage.GetROI();
            if (roi.Width > img.Width && roi.Height > img.Height)
                return img;

            int centerWidth = Convert.ToInt32(img.Width * 0.5f);
            int centerHeight = Convert.ToInt32(img.Height * 0.5f);
            int x = centerWidth - roi.Width / 2 - 2;
            int y = centerHeight - roi.Height / 2 - 2;
            int w = roi.Width - 4;
            int h = roi.Height - 4;

            CvRect clipRect = new CvRect(x, y, w, h);
            return img.GetSubImage(clipRect);
        }

        static CvPoint2D32f CalculateTargetCenterLocationFromResultLocation(CvPoint resultLocation, IplImage template)
        {
            float templateCenterInWidth = template.Width * 0.5f;
            float templateCenterInHeight = template.Height * 0.5f;
            CvPoint2D32f center;
            center.X = resultLocation.X + templateCenterInWidth;
            center.Y = resultLocation.Y + templateCenterInHeight;

            return center;
        }


        /// <summary>
        /// Box diagonal plus the grow value; for example, 30x40 with 10 gives 60.
        /// </summary>
        static float CalculateTemplateDiagonal(CvSize2D32f cmpBoxSize, float subRegionGrowValue)
        {
            float xComponentSize = cmpBoxSize.Width * cmpBoxSize.Width;
            float yComponentSize = cmpBoxSize.Height * cmpBoxSize.Height;

            float templateDiameter = (float)Math.Sqrt(xComponentSize + yComponentSize);

            templateDiameter += subRegionGrowValue;

            return templateDiameter;
        }

        /// <summary>
        /// True when the target height plus the box height exceeds twice the diagonal; for example,
        /// 480 + 40 &gt; 120. Boxes that are large relative to the target fail it.
        /// </summary>
        static bool CheckDiagonal(float diagonalLength, float componentBoxHeight, float targetHeight)
        {
            return (targetHeight + componentBoxHeight > 2 * diagonalLength); // Fall 1: groesser
        }

        /// <summary>
        /// Crops a square of side diagonalLength centered on the point; for example, center (100,
        /// 100) with 60 gives origin (70, 70) and size 60x60. The origin is clamped to 0, and the
        /// size is cut where it would reach the right or bottom edge.
        /// </summary>
        static IplImage GetRectSubImageFromCenter(IplImage src, CvPoint2D32f centerPoint, float diagonalLength)
        {

            int x = Convert.ToInt32(centerPoint.X - diagonalLength * 0.5f);
            int y = Convert.ToInt32(centerPoint.Y - diagonalLength * 0.5f);

            int roiWidth = Convert.ToInt32(diagonalLength);
            int roiHeight = roiWidth;

            x = Math.Max(x, 0);
            y = Math.Max(y, 0);

            if (x + roiWidth >= src.Width)
            {
                roiWidth = src.Width - x;
            }

            if (y + roiHeight >= src.Height)
            {
                roiHeight = src.Height - y;
            }

            CvRect rect = new CvRect(x, y, roiWidth, roiHeight);
            return src.GetSubImage(rect);
        }

        static IplImage GetRectSubImage(IplImage src, CvRect rect, float subRegionGrowValue)
        {
            // Half the grow value, rounded, is subtracted from Left and Top, and twice that amount
            // is added to Right and Bottom; grow 10 gives 5 and 10. All edges are then clamped
            // inside the image.
            int additionalSubRegionGrow = Convert.ToInt32(subRegionGrowValue * 0.5f);

            rect.Left = rect.Left - additionalSubRegionGrow;
            rect.Right = rect.Right + 2 * additionalSubRegionGrow;
            rect.Top = rect.Top - additionalSubRegionGrow;
            rect.Bottom = rect.Bottom + 2 * additionalSubRegionGrow;

            rect.Left = Math.Max(rect.Left, 0);
            rect.Right = Math.Min(rect.Right, src.Width - 1);
            rect.Top = Math.Max(rect.Top, 0);
            rect.Bottom = Math.Min(rect.Bottom, src.Height - 1);

            return src.GetSubImage(rect);
        }

        /// <summary>
        /// Draws the winning template on a black image of the target's size, centered on the
        /// component box center, then rotates the result back by the component correction angle
        /// around that center.
        /// </summary>
        IplImage CreateOutputImageWithScaledOverlay()
        {
            var img = new IplImage(_targetImage.Size, _targetImage.Depth, _targetImage.NChannels);
            img.SetZero();
            var roi = new CvRect(Convert.ToInt32(InputComponentOBB.Center.X - 0.5f * ResizedTemplateImage.Width),
                                 Convert.ToInt32(InputComponentOBB.Center.Y - 0.5f * ResizedTemplateImage.Height),
                                 ResizedTemplateImage.Width, ResizedTemplateImage.Height);
            img.SetROI(roi);
            ResizedTemplateImage.Copy(img);
            img.ResetROI();
            var rotationMatrix = Cv.GetRotationMatrix2D(InputComponentOBB.Center, -_componentCorrectionAngle, 1);
            var rotatedImg = new IplImage(img.Size, img.Depth, img.NChannels);
            Cv.WarpAffine(img, rotatedImg, rotationMatrix, Interpolation.Linear,
                          CvScalar.ScalarAll(0));
            return rotatedImg;
        }

        /// <summary>
        /// Folds an angle into about -45 to 45 degrees by removing multiples of 90. For example,
        /// 100 gives 10, 80 gives -10, -100 gives -10 and -80 gives 10. Exactly 90 gives 0, and 0
        /// takes the negative branch and stays 0.
        /// </summary>
        public static float CalculateSmallestRotationAngle(float angle)
        {
            var tmpAngle = angle;

            if (tmpAngle > 0)
            {
                while (tmpAngle > 90)
                {
                    tmpAngle -= 90;
                }

                if (tmpAngle < 45)
                {
                    return tmpAngle;
                }

                return tmpAngle - 90;
            }

            while (tmpAngle < -90)
            {
                tmpAngle += 90;
            }

            if (tmpAngle > -45)
            {
                return tmpAngle;
            }

            return 90 + tmpAngle;
        }

        /// <summary>
        /// Returns the processor count minus NumberOfThreadsLeftForOtherOperations, but at least 1.
        /// A negative reserve would exceed the processor count and is capped to it; for example, 8
        /// processors with a reserve of 1 give 7.
        /// </summary>
        private int GetNumberOfThreads()
        {
            if (_parameters.UseMultiThreading == false)
            {
                return 1;
            }

            int threadsToUse = Environment.ProcessorCount - _parameters.NumberOfThreadsLeftForOtherOperations;

            if (threadsToUse < 1)
            {
                return 1;
            }

            if (threadsToUse > Environment.ProcessorCount)
            {
                return Environment.ProcessorCount;
            }

            return threadsToUse;
        }

        /// <summary>
        /// Typed view over the base parameter dictionary. The defaults give 17 angles from -2 to +2
        /// degrees in 0.25 steps, grow factor 1.5 and the centered region. They also enable
        /// multithreading with one processor left free and keep the per-rotation data.
        /// </summary>
        public class MatchTemplateAlgorithmParameters : AlgorithmParameters
        {
            public MatchTemplateAlgorithmParameters()
            {
                // The default literals carry the exact types the getters cast to (0.3 is a double,
                // 0.0f a float, 20 an int), because unboxing a stored object needs the exact type.
                Parameters.Add(ParameterNames.PositionFoundCorrelationThreshold, 0.3);

                Parameters.Add(ParameterNames.StartRotation, 0.0f);
                Parameters.Add(ParameterNames.RotationTolerance, 2.0f);
                Parameters.Add(ParameterNames.RotationToleranceStep, 0.25f);

                Parameters.Add(ParameterNames.TargetRoiGrowValue, 20);
                Parameters.Add(ParameterNames.RoiGrowFactor, 1.50f);
                Parameters.Add(ParameterNames.CreateRoiFromComponentBox, true);

                Parameters.Add(ParameterNames.UseMultiThreading, true);
                Parameters.Add(ParameterNames.NumberOfThreadsLeftForOtherOperations, 1);

                Parameters.Add(ParameterNames.KeepDataForExtendedAlgorithm, true);
            }

            /// <summary>
            /// Getters unbox the stored value directly, so a value stored under a different numeric
            /// type throws an InvalidCastException.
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

            public float StartRotation
            {
                get
                {
                    return (float)Parameters[ParameterNames.StartRotation];
                }
                set
                {
                    UpdateParameter(ParameterNames.StartRotation, value);
                }
            }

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

            public float RotationToleranceStep
            {
                get
                {
                    return (float)Parameters[ParameterNames.RotationToleranceStep];
                }
                set
                {
                    UpdateParameter(ParameterNames.RotationToleranceStep, value);
                }
            }

            public int TargetRoiGrowValue
            {
                get
                {
                    return (int)Parameters[ParameterNames.TargetRoiGrowValue];
                }
                set
                {
                    UpdateParameter(ParameterNames.TargetRoiGrowValue, value);
                }
            }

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

            public bool CreateRoiFromComponentBox
            {
                get
                {
                    return (bool)Parameters[ParameterNames.CreateRoiFromComponentBox];
                }
                set
                {
                    UpdateParameter(ParameterNames.CreateRoiFromComponentBox, value);
                }
            }

            public bool UseMultiThreading
            {
                get
                {
                    return (bool)Parameters[ParameterNames.UseMultiThreading];
                }
                set
                {
                    UpdateParameter(ParameterNames.UseMultiThreading, value);
                }
            }

            public int NumberOfThreadsLeftForOtherOperations
            {
                get
                {
                    return (int)Parameters[ParameterNames.NumberOfThreadsLeftForOtherOperations];
                }
                set
                {
                    UpdateParameter(ParameterNames.NumberOfThreadsLeftForOtherOperations, value);
                }
            }

            public bool KeepDataForExtendedAlgorithm
            {
                get
                {
                    return (bool)Parameters[ParameterNames.KeepDataForExtendedAlgorithm];
                }
                set
                {
                    UpdateParameter(ParameterNames.KeepDataForExtendedAlgorithm, value);
                }
            }
        }
    }
}
