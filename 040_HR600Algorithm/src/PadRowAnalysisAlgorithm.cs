/*
 * Refines a component's translation and rotation by matching a pin overlay image against the
 * target image along the four sides of a box fitted to the pin centers. OnExecute fits the box,
 * builds a translation-rotation matrix from the current pose, and warps the overlay with it. It
 * then calls MatchPinsAndPadsFourSides, which corrects the pose with one pair of opposite sides,
 * rebuilds the matrix and overlay, and corrects again with the other pair. Each side is matched by
 * sliding a subpixel profile of the warped overlay along a longer target profile and mapping the
 * best shift back to image coordinates. The matrix, warped overlay, fitted box and current pose
 * are instance fields that each step overwrites, so the matching methods depend on them being set
 * in that order. The summed pose is checked against image bounds and a rotation range before it is
 * published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;
using OpenCvSharp;

namespace HR600Algorithm
{
    /// <summary>
    /// Reads inputs from and writes outputs to the Data.Inputs and Data.Outputs items that
    /// OnInitInstance registers, keyed by the DataNames constants.
    /// </summary>
    public class PadRowAnalysisAlgorithm : Algorithm
    {
        #region DataNames

        /// <summary>
        /// Structur for input and output data names, to make the dll's more stable
        /// if changes if data are nessessary
        /// </summary>
        public struct DataNames
        {
            /// <summary>
            /// Keys under which the data items are registered; the typed properties below read and
            /// write through these strings.
            /// </summary>
            public const string InputTargetImage = "InputTargetImage";
            public const string InputComponentOBB = "InputComponentOBB";
            public const string InputTranslationX = "InputTranslationX";
            public const string InputTranslationY = "InputTranslationY";
            public const string InputRotation = "InputRotation";
            /// <summary>
            /// The stored key differs from the constant's name, so anything wiring this input by
            /// string must use "InputComponentPoints".
            /// </summary>
            public const string InputPinCenters = "InputComponentPoints";
            public const string InputPinOverlay = "InputPinOverlay";

            /// <summary>
            /// The output setters are private and are written only in OnExecute: copied from the
            /// inputs when analysis is disabled, otherwise set after CheckResult accepts the
            /// refined pose.
            /// </summary>
            public const string OutputTranslationX = "OutputTranslationX";
            public const string OutputTranslationY = "OutputTranslationY";
            public const string OutputRotation = "OutputRotation";
        }


        #region ParameterNames

        public struct ParameterNames
        {
            /// <summary>
            /// Keys into the base Parameters dictionary, used by both the constructor defaults and
            /// the typed properties.
            /// </summary>
            public const string PadLineExtensionFactor = "PadLineExtensionFactor";
            public const string ChannelToUse = "ChannelToUse";
            public const string NumberOfAnalysisIterations = "NumberOfAnalysisIterations";
            public const string SubpixelPrecision = "SubpixelPrecision";
        }

        #endregion

        #endregion

        #region PadRowAnalysisAlgorithmParameters

        #region PadRowAnalysisAlgorithmParameters

        /// <summary>
        /// Typed view over the base parameter dictionary; each getter unboxes the stored object, so
        /// a value stored under another numeric type than the getter expects makes the cast throw.
        /// </summary>
        public class PadRowAnalysisAlgorithmParameters : AlgorithmParameters
        {
            public PadRowAnalysisAlgorithmParameters()
                : base()
            {
                // Defaults: an extension of three mean pin spacings, channel 2, two matching
                // passes and four profile samples per pixel.
                this.Parameters.Add(ParameterNames.PadLineExtensionFactor, 3.0);
                this.Parameters.Add(ParameterNames.ChannelToUse, 2);
                this.Parameters.Add(ParameterNames.NumberOfAnalysisIterations, 2);
                this.Parameters.Add(ParameterNames.SubpixelPrecision, 4.0);
            }

            /// <summary>
            /// Multiplier on the mean pin distance in CalculatePadLineExtensionValue, giving how
            /// far each side is extended at both ends before the target profile is sampled.
            /// </summary>
            public double PadLineExtensionFactor
            {
                get { return (double)Parameters[ParameterNames.PadLineExtensionFactor]; }
                set { UpdateParameter(ParameterNames.PadLineExtensionFactor, value); }
            }

            /// <summary>
            /// Used by ConvertScalarProfileToDoubleProfile: 0, 1 or 2 select that channel and any
            /// other value averages the three. Within this class the subpixel path through
            /// GetSubpixelGrayValue reads channel 2 regardless.
            /// </summary>
            public int ChannelToUse
            {
                get { return (int)Parameters[ParameterNames.ChannelToUse]; }
                set { UpdateParameter(ParameterNames.ChannelToUse, value); }
            }

            /// <summary>
            /// Total number of matching passes in OnExecute; values below one skip analysis and
            /// pass the input pose through unchanged.
            /// </summary>
            public int NumberOfAnalysisIterations
            {
                get { return (int)Parameters[ParameterNames.NumberOfAnalysisIterations]; }
                set { UpdateParameter(ParameterNames.NumberOfAnalysisIterations, value); }
            }
            /// <summary>
            /// Samples per pixel along a profile; 4.0 turns a 100 px side into 400 samples spaced
            /// 0.25 px apart. Template and target profiles use the same value so their sample
            /// indices are comparable.
            /// </summary>
            public double SubpixelPrecision
            {
                get { return (double)Parameters[ParameterNames.SubpixelPrecision]; }
                set { UpdateParameter(ParameterNames.SubpixelPrecision, value); }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Assigned to the base algorithmParameters in OnInitInstance, so the framework and the
        /// typed properties work on the same object.
        /// </summary>
        private PadRowAnalysisAlgorithmParameters parameters = new PadRowAnalysisAlgorithmParameters();

        public bool SaveTestImages
        {
            get { return saveTestImages; }
            set { saveTestImages = value; }
        }

        /// <summary>
        /// Prepended by plain string concatenation in SavePositioningImage, so it must end with a
        /// path separator.
        /// </summary>
        public string TestImagePath
        {
            get { return testImagePath; }
            set { testImagePath = value; }
        }

        private string testImagePath = @"..\";
        /// <summary>
        /// Defaults to true, so every run that gets past the early return in OnExecute writes
        /// padRowAnalysis.png unless a caller turns it off.
        /// </summary>
        private bool saveTestImages = true;


        #region Properties

        #region Parameters

        
        public PadRowAnalysisAlgorithmParameters Parameters
        {
            get { return parameters; }
        }

        #endregion

        #region Inputs

        /// <summary>
        /// Image that target profiles are sampled from; its width and height bound the accepted
        /// result in CheckResult.
        /// </summary>
        public IplImage InputTargetImage
        {
            get { return Data.Inputs[DataNames.InputTargetImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputTargetImage].Item = value; }
        }

        /// <summary>
        /// Unboxed from the data item, so reading it before it is set throws. CheckResult adds the
        /// refined pose to its center and angle, while the matching itself uses componentBox fitted
        /// from the pin centers.
        /// </summary>
        public CvBox2D InputComponentOBB
        {
            get { return (CvBox2D)Data.Inputs[DataNames.InputComponentOBB].Item; }
            set { Data.Inputs[DataNames.InputComponentOBB].Item = value; }
        }

        /// <summary>
        /// Starting translation, used for the first transformation matrix and returned unchanged
        /// when analysis is disabled.
        /// </summary>
        public float InputTranslationX
        {
            get { return (float)Data.Inputs[DataNames.InputTranslationX].Item; }
            set { Data.Inputs[DataNames.InputTranslationX].Item = value; }
        }

        public float InputTranslationY
        {
            get { return (float)Data.Inputs[DataNames.InputTranslationY].Item; }
            set { Data.Inputs[DataNames.InputTranslationY].Item = value; }
        }

        public float InputRotation
        {
            get { return (float)Data.Inputs[DataNames.InputRotation].Item; }
            set { Data.Inputs[DataNames.InputRotation].Item = value; }
        }

        /// <summary>
        /// Pin centers used to fit componentBox and, through CalculateMeanPinDistance, to size the
        /// pad line extension.
        /// </summary>
        public List<CvPoint2D32f> InputPinCenters
        {
            get { return Data.Inputs[DataNames.InputPinCenters].Item as List<CvPoint2D32f>; }
            set { Data.Inputs[DataNames.InputPinCenters].Item = value; }
        }

        /// <summary>
        /// Pin image in the component's reference position; it is warped with the current matrix
        /// before each matching round, and the warped copy is the template profile source.
        /// </summary>
        public IplImage InputPinOverlay
        {
            get { return Data.Inputs[DataNames.InputPinOverlay].Item as IplImage; }
            set { Data.Inputs[DataNames.InputPinOverlay].Item = value; }
        }

        #endregion

        #region Outputs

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

        /// <summary>
        /// Double, unlike the float input rotation, because the refined angle comes from double
        /// arithmetic.
        /// </summary>
        public double OutputRotation
        {
            get { return (double)Data.Outputs[DataNames.OutputRotation].Item; }
            private set { Data.Outputs[DataNames.OutputRotation].Item = value; }
        }

        #endregion

        #endregion





        /// <summary>
        /// Registers every input and output with its expected type; the typed properties index
        /// these items, so they must exist before any of them is read or written.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputComponentOBB, new DataItem(typeof(CvBox2D)));
            Inputs.Add(DataNames.InputTranslationX, new DataItem(typeof(float)));
            Inputs.Add(DataNames.InputTranslationY, new DataItem(typeof(float)));
            Inputs.Add(DataNames.InputRotation, new DataItem(typeof(float)));
            Inputs.Add(DataNames.InputPinCenters, new DataItem(typeof(List<CvPoint2D32f>)));
            Inputs.Add(DataNames.InputPinOverlay, new DataItem(typeof(IplImage)));

            Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(double)));

            algorithmParameters = parameters;
        }


        /// <summary>
        /// Per-run working state: the overlay warped by transformationMatrix, read by
        /// MatchPinsAndPadsOneSide, and the 3x3 matrix built from the current pose, used by both
        /// Transform overloads.
        /// </summary>
        IplImage pinOverlay;
        CvMat transformationMatrix;

        /// <summary>
        /// Box fitted to the pin centers in OnExecute; its corners define the four side lines and
        /// its center is the pivot of every rotation matrix.
        /// </summary>
        CvBox2D componentBox;

        /// <summary>
        /// Pose that the current transformationMatrix was built from; MatchPinsAndPadsFourSides
        /// adds its corrections to these values.
        /// </summary>
        float currentTranslationX;
        float currentTranslationY;
        double currentRotation;


        /// <summary>
        /// Runs NumberOfAnalysisIterations matching passes, each starting from the previous pass's
        /// pose, then validates and publishes the final pose or throws.
        /// </summary>
        protected override void OnExecute()
        {
            // With zero or negative passes the input pose is forwarded untouched, with no fitting,
            // no test image and no CheckResult bounds test.
            if (parameters.NumberOfAnalysisIterations < 1)
            {
                OutputTranslationX = InputTranslationX;
                OutputTranslationY = InputTranslationY;
                OutputRotation = InputRotation;
                return;
            }

            // The Rectangle arrangement makes the line fits use all pin centers rather than only
            // the outer array pins.
            componentBox = CreateOrientedBoundingBoxUsingLineFits(InputPinCenters,
                StatisticalPinDetectionAlgorithm.PinArrangementType.Rectangle);

            // The matrix and warped overlay must exist before MatchPinsAndPadsFourSides, which
            // samples pinOverlay and transforms the box corners through this matrix.
            transformationMatrix = BaseFunctions.GetTranslationRotationMatrix(
            InputTranslationX, InputTranslationY, componentBox.Center, InputRotation);

            pinOverlay = Transform(InputPinOverlay);

            float translationX = InputTranslationX;
            float translationY = InputTranslationY;
            double rotation = InputRotation;

            // Corrections are added to the current pose, so it must equal the pose the matrix was
            // just built from.
            currentTranslationX = InputTranslationX;
            currentTranslationY = InputTranslationY;
            currentRotation = InputRotation;

            MatchPinsAndPadsFourSides(out translationX, out translationY, out rotation);

            // Starts at 1 because one pass has already run; with the default of 2 the loop body
            // runs once.
            for (int i = 1; i < parameters.NumberOfAnalysisIterations; i++)
            {
                // Each pass rebuilds the matrix and overlay from the previous result, so its
                // corrections are measured relative to the latest estimate, not the input pose.
                currentTranslationX = translationX;
                currentTranslationY = translationY;
                currentRotation = rotation;

                transformationMatrix = BaseFunctions.GetTranslationRotationMatrix(
                translationX, translationY, componentBox.Center, rotation);

                pinOverlay = Transform(InputPinOverlay);

                MatchPinsAndPadsFourSides(out translationX, out translationY, out rotation);
            }

            // Saving happens before CheckResult, so the image is also written for poses that are
            // then rejected.
            if (saveTestImages)
            {
                SavePositioningImage(translationX, translationY, rotation);
            }

            Trace.WriteInfo("PadRowAnalysis translationX: " + translationX.ToString());
            Trace.WriteInfo("PadRowAnalysis translationY: " + translationY.ToString());
            Trace.WriteInfo("PadRowAnalysis rotation: " + rotation.ToString());

            // A rejected pose throws instead of being written, so the output items keep whatever
            // they held before.
            if (CheckResult(translationX, translationY, rotation))
            {
                OutputTranslationX = translationX;
                OutputTranslationY = translationY;
                OutputRotation = rotation;
            }
            else
            {
                throw new Exception("Pad row analysis result is outside of limits.");
            }
        }

        /// <summary>
        /// Tightens a minimum-area box by moving each side onto a robust line fitted through the
        /// points nearest that side, then takes the minimum-area box of the four moved corners.
        /// </summary>
        public static CvBox2D CreateOrientedBoundingBoxUsingLineFits(List<CvPoint2D32f> initialPoints,
            StatisticalPinDetectionAlgorithm.PinArrangementType arrangement)
        {
            // Returned unchanged for fewer than four points; CreateOrientedBoundingBox also
            // handles the empty list.
            CvBox2D initialBox = CreateOrientedBoundingBox(initialPoints);

            if (initialPoints.Count < 4) // less then four points are too less to find lines
            {
                return initialBox;
            }

            List<CvPoint2D32f> pointsForLines;

            // For array arrangements only pins near the box edges take part, so inner rows cannot
            // pull the fitted side lines inward.
            if (arrangement == StatisticalPinDetectionAlgorithm.PinArrangementType.Array)
            {
                pointsForLines = FindOuterArrayPins(initialPoints, initialBox);
            }
            else
            {
                pointsForLines = initialPoints;
            }

            // The triangle tests below use these original corners, while projections update
            // newCorners, which starts as a copy of them.
            CvPoint2D32f[] corners = initialBox.BoxPoints();

            CvPoint2D32f[] newCorners = new CvPoint2D32f[4];
            newCorners[0] = corners[0];
            newCorners[1] = corners[1];
            newCorners[2] = corners[2];
            newCorners[3] = corners[3];

            // Marks points already assigned to a side so each point feeds at most one line fit.
            bool[] usedPoints = new bool[pointsForLines.Count];
            usedPoints.Initialize(); // all entries are false initialized

            // Side u runs from corner u to the next corner v, wrapping from 3 back to 0.
            for (int u = 0; u < 4; u++)
            {
                int v = (u + 1) % 4;

                List<CvPoint2D32f> pointsToCheck = new List<CvPoint2D32f>();

                for (int i = 0; i < pointsForLines.Count; i++)
                {
                    if (usedPoints[i] == false)
                    {
                        // calculate distance of points to line u - v
                        // use only points that have a small distance

                        float lambda0, lambda1, lambda2;

                        // Each point is tested against the triangle formed by the side's two
                        // corners and the box center; points that CheckBarycentricCoordinates
                        // accepts are assigned to this side.
                        ImageToMotorConversionAlgorithm.CalculateBarycentricCoordinates(pointsForLines[i],
                            corners[u], corners[v], initialBox.Center, out lambda0, out lambda1, out lambda2);

                        if (ImageToMotorConversionAlgorithm.CheckBarycentricCoordinates(lambda0, lambda1, lambda2))
                        {
                            pointsToCheck.Add(pointsForLines[i]);
                            usedPoints[i] = true;
                        }
                    }
                }

                // Sides with three or fewer assigned points keep their previous corners.
                if (pointsToCheck.Count > 3)
                {
                    // at least 4 points are needed to fit a line robustly

                    CvMat points = new CvMat(1, pointsToCheck.Count, MatrixType.F32C2);

                    for (int i = 0; i < pointsToCheck.Count; i++)
                    {
                        // Packs the points into a one-row, two-channel float matrix, the layout
                        // FitLine takes for 2D points.
                        points.Set2D(0, i, new CvScalar(pointsToCheck[i].X, pointsToCheck[i].Y));
                    }

                    // FitLine writes the direction into line[0] and line[1] and a point on the
                    // line into line[2] and line[3]; the Fair distance weights far points down so
                    // outliers pull the fit less.
                    float[] line = new float[4];

                    points.FitLine(DistanceType.Fair, 0.0, 0.001, 0.001, line);

                    // calculate new corners on lines

                    CvPoint2D32f lineStart = new CvPoint2D32f(line[2] - line[0] * 1000, line[3] - line[1] * 1000);
                    // The fitted line becomes a segment reaching 1000 direction lengths each way
                    // from the fit point, which GetNearestPointOnLine projects onto.
                    CvPoint2D32f lineEnd = new CvPoint2D32f(line[2] + line[0] * 1000, line[3] + line[1] * 1000);

                    // Projection starts from newCorners, so a corner already moved by the previous
                    // side is moved again; corner 0 is moved by side 0 and again by side 3.
                    CvPoint2D32f newCornerU = BaseFunctions.GetNearestPointOnLine(
                        newCorners[u], lineStart, lineEnd);

                    CvPoint2D32f newCornerV = BaseFunctions.GetNearestPointOnLine(
                        newCorners[v], lineStart, lineEnd);

                    newCorners[u] = newCornerU;
                    newCorners[v] = newCornerV;
                }
            }

            // The adjusted corners need not form an exact rectangle, so MinAreaRect2 turns them
            // back into a box.
            CvMemStorage storage = new CvMemStorage();
            CvSeq<CvPoint2D32f> seq = new CvSeq<CvPoint2D32f>(SeqType.EltypePointXY32F, storage);

            seq.PushMulti(newCorners, InsertPosition.Back);

            CvBox2D finalBox = seq.MinAreaRect2();

            // Keeps the sequence wrapper reachable until MinAreaRect2 has run and before its
            // storage is released.
            GC.KeepAlive(seq);
            Cv.ReleaseMemStorage(storage);

            return finalBox;
        }


        /// <summary>
        /// Minimum-area rotated rectangle around the points, computed through an OpenCV sequence in
        /// temporary memory storage.
        /// </summary>
        public static CvBox2D CreateOrientedBoundingBox(List<CvPoint2D32f> points)
        {
            // An empty list yields a fixed 1280 by 1024 box centered at (640, 512) with angle 0
            // instead of calling MinAreaRect2.
            if (points.Count == 0)
            {
                return new CvBox2D(new CvPoint2D32f(1280 / 2, 1024 / 2), new CvSize2D32f(1280, 1024), 0);
            }

            CvMemStorage storage = new CvMemStorage();
            CvSeq<CvPoint2D32f> seq = new CvSeq<CvPoint2D32f>(SeqType.EltypePointXY32F, storage);

            seq.PushMulti(points.ToArray(), InsertPosition.Back);

            // compute the bounding box  
            CvBox2D box = seq.MinAreaRect2();

            GC.KeepAlive(seq);
            Cv.ReleaseMemStorage(storage);

            return box;
        }

        /// <summary>
        /// Keeps each point whose distance to any of the four box side lines is below 1.5 times the
        /// mean neighbour spacing; a spacing of 10 gives a tolerance of 15. The break adds a point
        /// at most once even near a corner.
        /// </summary>
        private static List<CvPoint2D32f> FindOuterArrayPins(List<CvPoint2D32f> points, CvBox2D initialBox)
        {
            List<CvPoint2D32f> resultList = new List<CvPoint2D32f>();

            CvPoint2D32f[] corners = initialBox.BoxPoints();

            // calculate the mean distance: meanDist

            double meanDist = CalculateMeanPinDistance(points);

            double distTolerance = meanDist * 1.5;

            for (int u = 0; u < points.Count; u++)
            {
                for (int i = 0; i < 4; i++)
                {
                    int j = (i + 1) % 4;

                    double dist = BaseFunctions.Distance(points[u], corners[i], corners[j]);

                    if (dist < distTolerance)
                    {
                        resultList.Add(points[u]);
                        break;
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Averages, over every point, its distances to its two nearest other points. Squared
        /// distances are compared during the search and only the two winners are rooted.
        /// </summary>
        private static double CalculateMeanPinDistance(List<CvPoint2D32f> points)
        {
            double meanDist = 0;
            int smallDistCounter = 0;
            float maxFloat = float.MaxValue;

            // The two inner loops together visit every other point and skip u itself.
            for (int u = 0; u < points.Count; u++)
            {
                float minDist1 = maxFloat;
                float minDist2 = maxFloat;

                for (int i = 0; i < u; i++)
                {
                    float actDist = BaseFunctions.SquareDistance(points[u], points[i]);

                    // Keeps the two smallest squared distances: a new minimum pushes the old one
                    // into second place.
                    if (actDist < minDist1)
                    {
                        minDist2 = minDist1;
                        minDist1 = actDist;
                    }
                    else if (actDist < minDist2)
                    {
                        minDist2 = actDist;
                    }
                }

                for (int i = u + 1; i < points.Count; i++)
                {
                    float actDist = BaseFunctions.SquareDistance(points[u], points[i]);

                    if (actDist < minDist1)
                    {
                        minDist2 = minDist1;
                        minDist1 = actDist;
                    }
                    else if (actDist < minDist2)
                    {
                        minDist2 = actDist;
                    }
                }

                // A point counts only when it has two neighbours, so fewer than three points add
                // nothing and the final division is 0 by 0, giving NaN. Example: points at x = 0,
                // 10 and 20 on a line give (30 + 20 + 30) / 6, about 13.3.
                if (minDist1 < maxFloat && minDist2 < maxFloat)
                {
                    meanDist += Math.Sqrt(minDist1) + Math.Sqrt(minDist2);

                    smallDistCounter += 2;
                }
            }

            meanDist = meanDist / smallDistCounter;
            return meanDist;
        }



        /// <summary>
        /// Checks if the calculated translation and rotation values are inside of viable limits.
        /// </summary>
        /// <param name="translationX">translation value x.</param>
        /// <param name="translationY">translation value y.</param>
        /// <param name="rotation">rotationvalue.</param>
        /// <returns>True if the calculated values are viable and false if not.</returns>
        private bool CheckResult(float translationX, float translationY, double rotation)
        {
            // Bounds are tested on the input component box center shifted by the refined
            // translation, not on componentBox; positions exactly on an image edge are accepted.
            float resultX = InputComponentOBB.Center.X + translationX;

            if (resultX < 0 || resultX > InputTargetImage.Width)
            {
                return false;
            }

            float resultY = InputComponentOBB.Center.Y + translationY;

            if (resultY < 0 || resultY > InputTargetImage.Height)
            {
                return false;
            }

            // The summed angle is accepted anywhere from -360 to 360 degrees inclusive.
            double resultRotation = InputComponentOBB.Angle + rotation;

            if (Math.Abs(resultRotation) > 360)
            {
                return false;
            }

            return true;
        }

        #region pad row analysis



        /// <summary>
        /// Renders the pin overlay at the given pose over a clone of the target image, so the input
        /// image is not drawn on, and saves it as padRowAnalysis.png under testImagePath.
        /// </summary>
        private void SavePositioningImage(float translationX, float translationY, double rotation)
        {
            VirtualOverlayAlgorithm overlay = new VirtualOverlayAlgorithm();

            overlay.InputPinOverlay = InputPinOverlay;
            overlay.InputTargetImage = InputTargetImage.Clone();
            overlay.InputComponentOBB = InputComponentOBB;

            // Draws only the pin overlay, in white and without the component box, at transparency
            // 0.0.
            overlay.Parameters.PinColor = VirtualOverlayAlgorithm.ColorType.White;
            overlay.Parameters.ShowComponentBox = false;
            overlay.Parameters.DisplayMode = VirtualOverlayAlgorithm.DisplayType.PinOverlay;
            overlay.OverlayTransparency = 0.0;

            overlay.TranslationX = translationX;
            overlay.TranslationY = translationY;
            overlay.RotationAngle = rotation;

            overlay.Execute();

            overlay.OutputImageWithTransformedPinOverlay.SaveImage(testImagePath + @"padRowAnalysis.png");

            GC.KeepAlive(overlay);
        }

        /// <summary>
        /// Bringt alle 4 Seiten des Pad-Rows mit den 4 gefundenen Pin-Rows in eine optimale Übereinstimmung.
        /// </summary>
        private void MatchPinsAndPadsFourSides(out float translationX, out float translationY, out double rotation)
        {
            // Corrects the pose with rows 0 and 1 (one pair of opposite sides), applies that
            // correction by rebuilding the matrix and overlay, then corrects again with rows 2 and
            // 3 relative to the updated pose. The out values are absolute: current pose plus both
            // corrections.
            Trace.WriteInfo("MatchPinsAndPadsFourSides");

            float[,] lines = CreateLinesFromComponentOBB();

            // One extension length is computed per call and used for all four sides.
            float padLineExtension = (float)CalculatePadLineExtensionValue();

            float translationX0, translationY0;
            double rotation0;

            MatchPinsAndPadsTwoSides(lines[0, 0], lines[0, 1], lines[0, 2], lines[0, 3],
                lines[1, 0], lines[1, 1], lines[1, 2], lines[1, 3], padLineExtension,
                out translationX0, out translationY0, out rotation0);

            // The two-sides result is a correction, so the current pose is added to get an
            // absolute pose for the intermediate matrix.
            translationX0 += currentTranslationX;
            translationY0 += currentTranslationY;
            rotation0 += currentRotation;

            Trace.WriteInfo("translationX0: " + translationX0.ToString());
            Trace.WriteInfo("translationY0: " + translationY0.ToString());
            Trace.WriteInfo("rotation0: " + rotation0.ToString());

            // Overwrites the shared matrix; the second pair's lines and template come from it, so
            // this must precede the Transform and CreateLinesFromComponentOBB calls below.
            transformationMatrix = BaseFunctions.GetTranslationRotationMatrix(
                translationX0, translationY0, componentBox.Center, rotation0);

            Trace.WriteInfo("transformationMatrix");

            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    Trace.WriteInfo("[" + row.ToString() + ", " + column.ToString() + "] = " +
                        transformationMatrix.GetReal2D(row, column).ToString());
                }
            }

            // Rewarps the overlay so the second pair's template profiles reflect the intermediate
            // pose.
            pinOverlay = Transform(InputPinOverlay);

            // Lines are rebuilt from the new matrix; only rows 2 and 3 of this second set are
            // used.
            lines = CreateLinesFromComponentOBB();

            MatchPinsAndPadsTwoSides(lines[2, 0], lines[2, 1], lines[2, 2], lines[2, 3],
                lines[3, 0], lines[3, 1], lines[3, 2], lines[3, 3], padLineExtension,
                out translationX, out translationY, out rotation);

            // The second correction is relative to the intermediate pose (translationX0,
            // translationY0, rotation0), so adding them gives the final absolute pose.
            translationX = translationX + translationX0;
            translationY = translationY + translationY0;
            rotation = rotation0 + rotation;

            Trace.WriteInfo("translationX: " + translationX.ToString());
            Trace.WriteInfo("translationY: " + translationY.ToString());
            Trace.WriteInfo("rotation: " + rotation.ToString());
        }

        /// <summary>
        /// Bringt 2 Seiten des Pad-Rows mit den zugehörigen Pin-Rows in eine optimale Übereinstimmung.
        /// </summary>
        private void MatchPinsAndPadsTwoSides(float startX0, float startY0, float endX0, float endY0,
            float startX1, float startY1, float endX1, float endY1, float padLineExtension,
            out float translationX, out float translationY, out double rotation)
        {
            // Matches two parallel sides independently and derives one correction: the rotation is
            // the angle between the vector joining the side starts and the vector joining the
            // matched points. The translation moves the rotated midpoint of the starts onto the
            // midpoint of the matches.
            Trace.WriteInfo("MatchPinsAndPadsTwoSides");

            translationX = 0;
            translationY = 0;
            rotation = 0;

            CvPoint2D32f matchedPoint0 = MatchPinsAndPadsOneSide(startX0, startY0, endX0, endY0,
                padLineExtension);

            CvPoint2D32f matchedPoint1 = MatchPinsAndPadsOneSide(startX1, startY1, endX1, endY1,
                padLineExtension);

            Trace.WriteInfo("matchedPoint0: " + matchedPoint0.X.ToString() +
                " | " + matchedPoint0.Y.ToString());

            Trace.WriteInfo("matchedPoint1: " + matchedPoint1.X.ToString() +
                " | " + matchedPoint1.Y.ToString());

            // Both sides run in the same direction (see CreateLinesFromComponentOBB), so start1
            // minus start0 spans the box across the pair, and the matched points are where those
            // starts land in the target.
            CvPoint2D32f vec = new CvPoint2D32f(startX1 - startX0, startY1 - startY0);
            CvPoint2D32f vecMatch = matchedPoint1 - matchedPoint0;
            double angleInRad = BaseFunctions.AngleBetweenVectors(vec, vecMatch);
            double angleInDeg = BaseFunctions.RadToDeg(angleInRad);

            Trace.WriteInfo("vec: " + vec.X.ToString() + " | " + vec.Y.ToString());
            Trace.WriteInfo("vecMatch: " + vecMatch.X.ToString() + " | " + vecMatch.Y.ToString());
            Trace.WriteInfo("angleInRad: " + angleInRad.ToString());
            Trace.WriteInfo("angleInDeg: " + angleInDeg.ToString());

            // The rotation's sign is chosen by checking whether rotating vec by +angleInDeg brings
            // it closer to vecMatch; otherwise the negated angle is used.
            bool directionCorrect = CheckVectorDirection(vec, vecMatch, angleInDeg);

            Trace.WriteInfo("directionCorrect: " + directionCorrect.ToString());

            if (directionCorrect)
            {
                rotation = angleInDeg;
            }
            else
            {
                rotation = -angleInDeg;
            }

            CvPoint2D32f matchMid = new CvPoint2D32f((matchedPoint0.X + matchedPoint1.X) * 0.5f,
                (matchedPoint0.Y + matchedPoint1.Y) * 0.5f);

            // Midpoint of the two side starts before correction, the counterpart of matchMid.
            CvPoint2D32f mid = new CvPoint2D32f((startX0 + startX1) * 0.5f, (startY0 + startY1) * 0.5f);

            Trace.WriteInfo("matchMid: " + matchMid.X.ToString() + " | " +
                matchMid.Y.ToString());

            Trace.WriteInfo("mid: " + mid.X.ToString() + " | " + mid.Y.ToString());

            Trace.WriteInfo("rotation: " + rotation.ToString());

            // The pivot is the box center under the current matrix, so the correction rotates
            // about where the component currently sits in the image.
            CvPoint2D32f transformedComponentCenter = Transform(componentBox.Center);

            CvPoint2D32f rotatedMid = BaseFunctions.RotatePoint(mid, transformedComponentCenter, rotation);

            Trace.WriteInfo("transformedComponentCenter: " +
                transformedComponentCenter.X.ToString() + " | " +
                transformedComponentCenter.Y.ToString());

            Trace.WriteInfo("rotatedMid: " + rotatedMid.X.ToString() + " | " +
                rotatedMid.Y.ToString());

            // Example: if mid rotates to (100, 50) and matchMid is (102, 49), the correction is
            // (2, -1).
            translationX = matchMid.X - rotatedMid.X;
            translationY = matchMid.Y - rotatedMid.Y;
        }

        /// <summary>
        /// Returns true when rotating vec1 by angleInDeg leaves a smaller angle to vec2 than
        /// angleInDeg itself, meaning the rotation turns toward vec2. Example: at 5 degrees the
        /// right direction leaves about 0 and the wrong one about 10, so only the former returns
        /// true.
        /// </summary>
        private bool CheckVectorDirection(CvPoint2D32f vec1, CvPoint2D32f vec2, double angleInDeg)
        {
            CvPoint2D32f rotatedVector = BaseFunctions.RotateVector(vec1, angleInDeg);

            double angleInRad = BaseFunctions.AngleBetweenVectors(rotatedVector, vec2);
            double angle = BaseFunctions.RadToDeg(angleInRad);

            if (Math.Abs(angle) < Math.Abs(angleInDeg))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Bringt eine Pin-Row und die zugehörige Padrow in eine überlappende Position.
        /// </summary>
        private CvPoint2D32f MatchPinsAndPadsOneSide(float startX, float startY, float endX, float endY,
            float padLineExtension)
        {
            // Finds where the start of a side lands in the target image by sliding the overlay
            // profile along the side over a target profile of the same side extended by
            // padLineExtension at each end, then mapping the best shift back to a point on the
            // extended line.
            Trace.WriteInfo("MatchPinsAndPadsOneSide");

            Trace.WriteInfo("padLineExtension: " + padLineExtension.ToString());

            // The template comes from the warped overlay, so pinOverlay must already match the
            // current matrix.
            double[] templateColors = GetLineProfile2(pinOverlay,
                startX, startY, endX, endY, parameters.SubpixelPrecision);

            CvPoint2D32f start = new CvPoint2D32f(startX, startY);
            CvPoint2D32f end = new CvPoint2D32f(endX, endY);

            float originalLength = (float)BaseFunctions.Distance(start, end);
            // Scales the side's direction so that (diffX, diffY) has length padLineExtension.
            float factor = padLineExtension / originalLength;

            float diffX = (endX - startX) * factor;
            float diffY = (endY - startY) * factor;

            float startXExtended = startX - diffX;
            float startYExtended = startY - diffY;
            float endXExtended = endX + diffX;
            float endYExtended = endY + diffY;

            double[] targetColors = GetLineProfile2(InputTargetImage,
                startXExtended, startYExtended, endXExtended, endYExtended,
                parameters.SubpixelPrecision);

            // maxShift is the number of extra target samples, about 2 * padLineExtension *
            // SubpixelPrecision.
            int maxShift;
            int matchIndex = MatchProfiles(templateColors, targetColors, out maxShift);

            Trace.WriteInfo("matchIndex: " + matchIndex.ToString());

            CvPoint2D32f fittedStart = new CvPoint2D32f(startXExtended, startYExtended);
            CvPoint2D32f fittedEnd = new CvPoint2D32f(endXExtended, endYExtended);

            float fittedLength = (float)BaseFunctions.Distance(fittedStart, fittedEnd);
            // Extra length of the extended line, 2 * padLineExtension.
            float extResultLength = fittedLength - originalLength;
            float subpixScaling = 1 / (float)parameters.SubpixelPrecision;

            // The subpixScaling factors cancel, leaving matchIndex * extResultLength / maxShift.
            // Example: side 100 px, extension 15, precision 4 gives 400 template and 520 target
            // samples and maxShift 120; a match at 60 maps to 15 px, exactly the original start,
            // meaning no shift.
            float scaledMatchIndex = (matchIndex * subpixScaling * extResultLength) /
                (maxShift * subpixScaling);

            // Fraction of the extended line's length from its start, used to interpolate the
            // returned point.
            float shiftFactor = scaledMatchIndex / fittedLength;

            float result_x = startXExtended + (endXExtended - startXExtended) * shiftFactor;
            float result_y = startYExtended + (endYExtended - startYExtended) * shiftFactor;

            return new CvPoint2D32f(result_x, result_y);
        }

        /// <summary>
        /// Vergleicht 2 Graubildprofile miteinander.
        /// </summary>
        /// <param name="templateProfile">Graubildprofil 1.</param>
        /// <param name="targetProfile">Graubildprofil 2.</param>
        /// <param name="maxShift">Größe des freien Bereichs, Differenz zwischen Länge des
        /// Target-Profils und dem Template-Profil.</param>
        /// <returns>Index des besten Matches im Target-Profil.</returns>
        public static int MatchProfiles(double[] templateProfile, double[] targetProfile,
            out int maxShift)
        {
            // Tries shifts 0 through maxShift - 1 and keeps the first with the largest sum of
            // products between template and target samples. The score is not normalised, so bright
            // target regions raise it as well as matching patterns. It returns 0 if no score
            // exceeds 0 or the target is not longer than the template.
            maxShift = targetProfile.Length - templateProfile.Length;

            double maxMatch = 0;
            int resultShift = 0;

            for (int shift = 0; shift < maxShift; shift++)
            {
                double match = 0;

                for (int i = 0; i < templateProfile.Length; i++)
                {
                    match += templateProfile[i] * targetProfile[i + shift];
                }

                if (match > maxMatch)
                {
                    maxMatch = match;
                    resultShift = shift;
                }
            }

            return resultShift;
        }


        /// <summary>
        /// Applies the 3x3 matrix to the point in homogeneous form and returns the first two rows
        /// without dividing by the third.
        /// </summary>
        private CvPoint2D32f Transform(CvPoint2D32f point)
        {
            CvMat vec = new CvMat(3, 1, MatrixType.F32C1);

            vec.SetReal2D(0, 0, point.X);
            vec.SetReal2D(1, 0, point.Y);
            vec.SetReal2D(2, 0, 1.0);

            CvMat result = transformationMatrix * vec;

            return new CvPoint2D32f(result.GetReal2D(0, 0), result.GetReal2D(1, 0));
        }

        /// <summary>
        /// Warps into a new image of the same size, depth and channel count with WarpPerspective
        /// using the current matrix.
        /// </summary>
        private IplImage Transform(IplImage image)
        {
            IplImage imageResult = new IplImage(image.Size, image.Depth, image.NChannels);

            image.WarpPerspective(imageResult, transformationMatrix);

            return imageResult;
        }

        /// <summary>
        /// Erzeugt 4 Geraden entlang der Seiten der mit der aktuellen Transformation
        /// verschobenen und rotierten OrientedBoundingBox der eingegebenen Komponente.
        /// </summary>
        /// <returns>4 x 4 Array mit je 2 Koordinaten von 2 Punkten.</returns>
        private float[,] CreateLinesFromComponentOBB()
        {
            // Rows hold start x, start y, end x, end y. Row 0 (p0 to p1) and row 1 (p3 to p2) are
            // opposite sides running the same way, as are row 2 (p1 to p2) and row 3 (p0 to p3);
            // MatchPinsAndPadsTwoSides relies on this pairing and direction.
            float[,] lines = new float[4, 4];

            // Box corners are moved by the current matrix, so the lines follow the latest pose
            // estimate.
            CvPoint2D32f[] points = componentBox.BoxPoints();

            CvPoint2D32f p0 = Transform(points[0]);
            CvPoint2D32f p1 = Transform(points[1]);
            CvPoint2D32f p2 = Transform(points[2]);
            CvPoint2D32f p3 = Transform(points[3]);

            lines[0, 0] = p0.X;
            lines[0, 1] = p0.Y;
            lines[0, 2] = p1.X;
            lines[0, 3] = p1.Y;

            lines[1, 0] = p3.X;
            lines[1, 1] = p3.Y;
            lines[1, 2] = p2.X;
            lines[1, 3] = p2.Y;

            lines[2, 0] = p1.X;
            lines[2, 1] = p1.Y;
            lines[2, 2] = p2.X;
            lines[2, 3] = p2.Y;

            lines[3, 0] = p0.X;
            lines[3, 1] = p0.Y;
            lines[3, 2] = p3.X;
            lines[3, 3] = p3.Y;

            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    Trace.WriteInfo("lines[" + row.ToString() + ", " + column.ToString() + "] = " +
                        lines[row, column].ToString());
                }
            }

            return lines;
        }



        #endregion

        #region old stuff



        /// <summary>
        /// Get the pixel values of a line in a grayscale image.
        /// </summary>
        /// <param name="image">Grayscale image.</param>
        /// <param name="startX">X coordinate of the linestart.</param>
        /// <param name="startY">Y coordinate of the linestart.</param>
        /// <param name="endX">X coordinate of the lineend.</param>
        /// <param name="endY">Y coordinate of the lineend.</param>
        /// <returns>pixel values of the line.</returns>
        private double[] GetLineProfile(IplImage image, float startX, float startY, float endX, float endY)
        {
            // Rounds the end points to whole pixels, walks the 8-connected pixel line between
            // them, and converts the values with ConvertScalarProfileToDoubleProfile, giving one
            // sample per visited pixel.
            Trace.WriteInfo("GetLineProfile");
            Trace.WriteInfo("startX: " + startX.ToString());
            Trace.WriteInfo("startY: " + startY.ToString());
            Trace.WriteInfo("endX: " + endX.ToString());
            Trace.WriteInfo("endY: " + endY.ToString());

            // Convert.ToInt32 rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4.
            int sx = System.Convert.ToInt32(startX);
            int sy = System.Convert.ToInt32(startY);
            int ex = System.Convert.ToInt32(endX);
            int ey = System.Convert.ToInt32(endY);

            CvLineIterator iterator = new CvLineIterator(image, new CvPoint(sx, sy), new CvPoint(ex, ey),
                PixelConnectivity.Connectivity8, false);

            CvScalar[] scalar = new CvScalar[iterator.Count];

            for (int i = 0; i < iterator.Count; i++)
            {
                scalar[i] = iterator.CurrentPoint();

                iterator.NextLinePoint();
            }

            return ConvertScalarProfileToDoubleProfile(scalar);
        }

        /// <summary>
        /// Bestimmt den Grauwerteverlauf im Subpixelbereich
        /// zwischen der Start- und Endkoordinate.
        /// </summary>
        /// <param name="image">Graubild.</param>
        /// <param name="startXf">Startkoordinate X.</param>
        /// <param name="startYf">Startkoordinate Y.</param>
        /// <param name="endXf">Endkoordinate X.</param>
        /// <param name="endYf">Endkoordinate Y.</param>
        /// <returns>Profil im Subpixelbereich.</returns>
        public static double[] GetLineProfile2(IplImage image, float startXf, float startYf,
            float endXf, float endYf, double subpixelPrecision)
        {
            // Steps from the start toward the end in increments of 1 / subpixelPrecision pixels,
            // sampling an interpolated value at each step; the count is length times precision,
            // rounded by Convert.ToInt32. Example: a 100 px line at precision 4 gives 400 samples
            // at 0, 0.25 and so on up to 99.75 px.
            double startX = startXf;
            double startY = startYf;
            double endX = endXf;
            double endY = endYf;

            double diffX = endX - startX;
            double diffY = endY - startY;
            double lineLength = Math.Sqrt(diffX * diffX + diffY * diffY);
            double profileLength = lineLength * subpixelPrecision;
            // Dividing the difference by the sample count makes every step 1 / subpixelPrecision
            // pixels long.
            double lineX = diffX / profileLength;
            double lineY = diffY / profileLength;

            double actualX = startX;
            double actualY = startY;

            int profLengthInt = System.Convert.ToInt32(profileLength);

            double[] profile = new double[profLengthInt];

            for (int i = 0; i < profLengthInt; i++)
            {
                profile[i] = GetSubpixelGrayValue(image, actualX, actualY);

                actualX += lineX;
                actualY += lineY;
            }

            return profile;
        }

        /// <summary>
        /// Bestimmt den Grauwert im Subpixelbereich
        /// </summary>
        /// <param name="image">Graubild.</param>
        /// <param name="x">Position X.</param>
        /// <param name="y">Position Y.</param>
        /// <returns>Grauwert im Subpixelbereich.</returns>
        public static double GetSubpixelGrayValue(IplImage image, double x, double y)
        {
            // get the sub integer coordinates

            double intX = Math.Floor(x);
            double intY = Math.Floor(y);

            // Reads channel 2 only. Whole coordinates read one pixel, one fractional coordinate
            // blends two neighbours linearly, and two fractional coordinates blend four pixels by
            // distance weights below.
            double distanceX = x - intX;
            double distanceY = y - intY;

            // Exact zero tests send on-grid coordinates to simpler reads that need fewer
            // neighbouring pixels.
            if (distanceX == 0)
            {
                if (distanceY == 0)
                {
                    int ix = System.Convert.ToInt32(x);
                    int iy = System.Convert.ToInt32(y);

                    return image.Get2D(iy, ix).Val2;
                }
                else
                {
                    // Vertical case: blends row iy with the row below. Example: y = 20.25 gives
                    // 0.75 of row 20 plus 0.25 of row 21.
                    int ix = System.Convert.ToInt32(x);
                    int iy = System.Convert.ToInt32(intY);

                    double val1 = image.Get2D(iy, ix).Val2;
                    double val2 = image.Get2D(iy + 1, ix).Val2;

                    return val1 * (1.0 - distanceY) + distanceY * val2;
                }

            }
            else if (distanceY == 0)
            {
                // The two reads are horizontal neighbours in the same row.
                int iy = System.Convert.ToInt32(y);
                int ix = System.Convert.ToInt32(intX);

                double val1 = image.Get2D(iy, ix).Val2;
                double val2 = image.Get2D(iy, ix + 1).Val2;

                return val1 * (1.0 - distanceX) + distanceX * val2;
            }

            // calculate the distances to the corners

            double distanceXmax = 1.0 - distanceX;
            double distanceYmax = 1.0 - distanceY;

            // Euclidean distance from the sample to each of the four surrounding grid positions.
            double distanceLeftTop = Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
            double distanceRightTop = Math.Sqrt(distanceX * distanceX + distanceYmax * distanceYmax);
            double distanceLeftBottom = Math.Sqrt(distanceXmax * distanceXmax + distanceY * distanceY);
            double distanceRightBottom = Math.Sqrt(distanceXmax * distanceXmax +
                distanceYmax * distanceYmax);

            // a pixel length is normalized to 1, distance to the pixel diagonal
            // is sqrt(2) = 1.414213562373095

            double colorDistLeftTop = 1.414213562373095 - distanceLeftTop;
            double colorDistRightTop = 1.414213562373095 - distanceRightTop;
            double colorDistLeftBottom = 1.414213562373095 - distanceLeftBottom;
            double colorDistRightBottom = 1.414213562373095 - distanceRightBottom;

            // Clamping keeps the weights non-negative; inside the unit square a distance reaches
            // sqrt(2) only at the far corner, where the weight becomes 0.
            if (colorDistLeftTop < 0)
            {
                colorDistLeftTop = 0;
            }
            if (colorDistRightTop < 0)
            {
                colorDistRightTop = 0;
            }
            if (colorDistLeftBottom < 0)
            {
                colorDistLeftBottom = 0;
            }
            if (colorDistRightBottom < 0)
            {
                colorDistRightBottom = 0;
            }

            // get pixel colors

            int ixOld = Convert.ToInt32(intX);
            int iyOld = Convert.ToInt32(intY);

            // Each read pairs with the distance measured to the same grid position: the RightTop
            // read is row iy+1, column ix, and the LeftBottom read is row iy, column ix+1,
            // matching how those distances were built.
            double colorLeftTop = image.Get2D(iyOld, ixOld).Val2;
            double colorRightTop = image.Get2D(iyOld + 1, ixOld).Val2;
            double colorLeftBottom = image.Get2D(iyOld, ixOld + 1).Val2;
            double colorRightBottom = image.Get2D(iyOld + 1, ixOld + 1).Val2;

            // calculate resultcolor
            // calculate sum of all distances that are important for the color calculation

            double distSum = colorDistLeftTop + colorDistRightTop +
                colorDistLeftBottom + colorDistRightBottom;

            // Example: x = 10.25, y = 20.5 gives weights of about 0.855 for both column-10 pixels
            // and 0.513 for both column-11 pixels, so the nearer column counts about 1.7 times as
            // much.
            double resultColor;

            if (distSum <= 0) // will never happen but in case of rounding problems
            {
                resultColor = (colorLeftTop + colorRightTop +
                colorLeftBottom + colorRightBottom) * 0.25;
            }
            else
            {
                resultColor = (colorLeftTop * colorDistLeftTop +
                    colorRightTop * colorDistRightTop +
                    colorLeftBottom * colorDistLeftBottom +
                    colorRightBottom * colorDistRightBottom) / distSum;
            }

            return resultColor;
        }

        /// <summary>
        /// Converts the output of GetLineProfile to a double array.
        /// The channel is determined by ChannelToUse in the parameters.
        /// </summary>
        /// <param name="scalar">pixel values of the line.</param>
        /// <returns>double array with pixel values of the selected channel.</returns>
        private double[] ConvertScalarProfileToDoubleProfile(CvScalar[] scalar)
        {
            // Picks the channel given by ChannelToUse; any value outside 0 to 2 averages the three
            // channels.
            int values = scalar.Length;
            double[] profile = new double[values];

            if (parameters.ChannelToUse == 0)
            {
                for (int i = 0; i < values; i++)
                {
                    profile[i] = scalar[i].Val0;
                }
            }
            else if (parameters.ChannelToUse == 1)
            {
                for (int i = 0; i < values; i++)
                {
                    profile[i] = scalar[i].Val1;
                }
            }
            else if (parameters.ChannelToUse == 2)
            {
                for (int i = 0; i < values; i++)
                {
                    profile[i] = scalar[i].Val2;
                }
            }
            else
            {
                for (int i = 0; i < values; i++)
                {
                    profile[i] = (scalar[i].Val0 + scalar[i].Val1 + scalar[i].Val2) / 3.0;
                }
            }

            return profile;
        }

        /// <summary>
        /// Calculates the mean distance between the input pin centers and their nearest neighbours.
        /// </summary>
        /// <returns>Avarage distance between all objects.</returns>
        private double CalculateMeanPinDistance()
        {
            // Walks the pins in order; each unflagged pin adds its nearest-neighbour distance and
            // flags that neighbour so it is skipped later and a mutual pair counts once. Example:
            // A and B 10 apart, C 30 from B and farther from A, gives (10 + 30) / 2 = 20.
            bool[] foundFlag = new bool[InputPinCenters.Count];

            for (int i = 0; i < InputPinCenters.Count; i++)
            {
                foundFlag[i] = false;
            }

            int meanCounter = 0;
            double totalDist = 0;


            for (int i = 0; i < InputPinCenters.Count; i++)
            {
                if (foundFlag[i] == false)
                {
                    double minDist = double.MaxValue;
                    // With one pin the search finds nothing and double.MaxValue becomes the mean;
                    // with no pins the division is 0 by 0 and gives NaN.
                    int index = 0;

                    for (int j = 0; j < InputPinCenters.Count; j++)
                    {
                        if (i != j)
                        {
                            double dist = BaseFunctions.Distance(InputPinCenters[i], InputPinCenters[j]);

                            if (dist < minDist)
                            {
                                minDist = dist;
                                index = j;
                            }
                        }
                    }


                    foundFlag[index] = true;
                    totalDist += minDist;
                    meanCounter++;
                }
            }

            return totalDist / meanCounter;
        }

        /// <summary>
        /// Calculates the PadLineExtension value based on the mean pin distance and
        /// the PadLineExtensionFactor.
        /// </summary>
        /// <returns>PadLineExtension value.</returns>
        private double CalculatePadLineExtensionValue()
        {
            // Example: a mean spacing of 12 px with the default factor 3.0 gives an extension of
            // 36 px at each end of every side.
            double meanDist = this.CalculateMeanPinDistance();

            double extension = meanDist * parameters.PadLineExtensionFactor;

            Trace.WriteInfo("Mean pin distance: " + meanDist.ToString());
            Trace.WriteInfo("extension: " + extension.ToString());

            return extension;
        }

        #endregion
    }
}
