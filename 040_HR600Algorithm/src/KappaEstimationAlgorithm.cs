using System;

using System.Collections.Generic;
using System.Linq;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;
using OpenCvSharp;

namespace HR600Algorithm
{
    /// <summary>
    /// Estimates a single radial kappa and a distortion centre from rows of points that should be
    /// straight. It minimises the summed squared distance of the undistorted points to their fitted
    /// lines.
    /// </summary>
    public class   KappaEstimationAlgorithm: Algorithm
   
    {
        /// <summary>
        /// Each key added here has a typed property that unboxes it, and a matching constant in
        /// ParameterNames.
        /// </summary>
        public class KappaEstimationAlgorithmParameters : AlgorithmParameters
        {
            public KappaEstimationAlgorithmParameters()
            {
                // The getters unbox with (double) or (int), so each default must be added with the
                // matching literal type. Writing 100 instead of 100.0 would make the getter throw
                // an InvalidCastException.
                Parameters.Add("SimpleOptimizationLowerBoundary", -0.000001);
                Parameters.Add("SimpleOptimizationUpperBoundary", 0.000001);
                Parameters.Add("MaxNrOfOptimizationIterations", 150);
                Parameters.Add("MinNumberOfPointsPerLine", 8);
                Parameters.Add("MinNumberOfLines", 8);
               
                Parameters.Add("DistortionCenterSearchWidth", 100.0);
                Parameters.Add("DistortionCenterSearchHeight", 100.0);
                Parameters.Add("DistortionCenterSearchPrecisionInPixels", 0.01);
            }

            public double SimpleOptimizationLowerBoundary
            {
                get
                {
                    return (double)(this["SimpleOptimizationLowerBoundary"]);
                }
                set
                {
                    UpdateParameter("SimpleOptimizationLowerBoundary", value);
                }
            }
            public double SimpleOptimizationUpperBoundary
            {
                get
                {
                    return (double)(this["SimpleOptimizationUpperBoundary"]);
                }
                set
                {
                    UpdateParameter("SimpleOptimizationUpperBoundary", value);
                }
            }
            public int MaxNrOfOptimizationIterations
            {
                get
                {
                    return (int)(this["MaxNrOfOptimizationIterations"]);
                }
                set
                {
                    UpdateParameter("MaxNrOfOptimizationIterations", value);
                }
            }
            public int MinNumberOfPointsPerLine
            {
                get
                {
                    return (int)(this["MinNumberOfPointsPerLine"]);
                }
                set
                {
                    UpdateParameter("MinNumberOfPointsPerLine", value);
                }
            }
            public int MinNumberOfLines
            {
                get
                {
                    return (int)(this["MinNumberOfLines"]);
                }
                set
                {
                    UpdateParameter("MinNumberOfLines", value);
                }
            }
            public double DistortionCenterSearchWidth
            {
                get
                {
                    return (double)(this["DistortionCenterSearchWidth"]);
                }
                set
                {
                    UpdateParameter("DistortionCenterSearchWidth", value);
                }
            }
            public double DistortionCenterSearchHeight
            {
                get
                {
                    return (double)(this["DistortionCenterSearchHeight"]);
                }
                set
                {
                    UpdateParameter("DistortionCenterSearchHeight", value);
                }
            }
            public double DistortionCenterSearchPrecisionInPixels
            {
                get
                {
                    return (double)(this["DistortionCenterSearchPrecisionInPixels"]);
                }
                set
                {
                    UpdateParameter("DistortionCenterSearchPrecisionInPixels", value);
                }
            }
        }

        /// <summary>
        /// Keys for the DataItems registered in OnInitInstance; the property getters look these up.
        /// </summary>
        protected struct DataNames
        {
            public const string InputLines = "InputLines";
            public const string Kappa = "Kappa";
            public const string OutputDistortionCenterX = "OutputDistortionCenterX";
            public const string OutputDistortionCenterY = "OutputDistortionCenterY";
            public const string OutputAlgorithmSucceeded = "OutputAlgorithmSucceeded";
        }

        /// <summary>
        /// Each string must equal a key added in the KappaEstimationAlgorithmParameters
        /// constructor.
        /// </summary>
        public struct ParameterNames
        {
            public const string SimpleOptimizationLowerBoundary = "SimpleOptimizationLowerBoundary";
            public const string SimpleOptimizationUpperBoundary = "SimpleOptimizationUpperBoundary";
            public const string MaxNrOfOptimizationIterations = "MaxNrOfOptimizationIterations";
            public const string MinNumberOfPointsPerLine = "MinNumberOfPointsPerLine";
            public const string MinNumberOfLines = "MinNumberOfLines";
            public const string DistortionCenterSearchWidth = "DistortionCenterSearchWidth";
            public const string DistortionCenterSearchHeight = "DistortionCenterSearchHeight";
            public const string DistortionCenterSearchPrecisionInPixels = "DistortionCenterSearchPrecisionInPixels";
        }

        KappaEstimationAlgorithmParameters parameters = new KappaEstimationAlgorithmParameters();
        
        const int CircleRadius = 4; // in pixel
        const int FilledThickness = -1; // a negative thickness fills the circle

        double outlierDistanceThreshold = -1;
        double maxMeasuredDistance = -1;
        double meanDistance = -1;
        double percentageOfPointsBelowMeanDistance = -1; // Prozentsatz der Punkte, deren Abstand zur Fitline kleiner als der mittlere Abstand ist
        double meanOfPointsBelowMeanDistance = -1; // Mittelwert aller Abständen die jeweils kleiner als der mittlere Abstand sind 

        CvPoint2D64f[][] distortedLines;
        /// <summary>
        /// Rewritten by every FindKappaWithMinimalError call. It is read by
        /// UndistortPointsOfEachTranslatedLine.
        /// </summary>
        CvPoint2D64f[][] distortedLinesTranslatedToDistortionCenter;
        /// <summary>
        /// One distance per undistorted point, indexed like distortedLines. It is filled after the
        /// final fit.
        /// </summary>
        double[][] distancesOfUndistortedLines;

        int totalNumberOfPoints;
        int imageWidth=1280;
        int imageHeight=1024;

        double errorOfOptimization = -1;

        string testImagePath = @"..\";
        bool saveTestImages = true;
        


        #region Properties       
        public KappaEstimationAlgorithmParameters Parameters
        {
            get { return parameters; }
        }
        /// <summary>
        /// Gets and sets the path for the test image.
        /// </summary>
        public string TestImagePath
        {
            get { return testImagePath; }
            set { testImagePath = value; }
        }
        /// <summary>
        /// Gets and sets the lines for the algorithm to work on..
        /// </summary>
        public CvPoint2D64f[][] InputLines
        {
            get { return (Data.Inputs[DataNames.InputLines].Item as CvPoint2D64f[][]); }
            set { Data.Inputs[DataNames.InputLines].Item = value; }
        }
        /// <summary>
        /// Gets the estimated kappa.
        /// </summary>
        public double OutputKappa
        {
            get { return (double)Data.Outputs[DataNames.Kappa].Item; }
            private set { Data.Outputs[DataNames.Kappa].Item = value; }
        }
        public double OutputDistortionCenterX
        {
            get { return (double)Data.Outputs[DataNames.OutputDistortionCenterX].Item; }
            private set { Data.Outputs[DataNames.OutputDistortionCenterX].Item = value; }
        }
        public double OutputDistortionCenterY
        {
            get { return (double)Data.Outputs[DataNames.OutputDistortionCenterY].Item; }
            private set { Data.Outputs[DataNames.OutputDistortionCenterY].Item = value; }
        }
        public bool OutputAlgorithmSucceeded
        {
            get { return (bool)Data.Outputs[DataNames.OutputAlgorithmSucceeded].Item; }
            private set { Data.Outputs[DataNames.OutputAlgorithmSucceeded].Item = value; }
        }
        public double MeanDistance
        {
            get { return meanDistance; }
        }
        public double ErrorOfOptimization
        {
            get { return errorOfOptimization; }
        }
        public double PercentageOfPointsBelowMeanDistance
        {
            get { return percentageOfPointsBelowMeanDistance; }
        }
        #endregion
    
        // For each line we fit a line using CVs fitLine function.
        // The output is a tensor of floats [[floats[4]], ...], where floats[4] are the fitted parameters as specified by CVs fitLine().
        public static void FitEachLine(ref CvPoint2D64f[][] lines, out float[][] fittedLines)
        {
            int numberOfLines = lines.GetLength(0);
            fittedLines = null;
            fittedLines = new float[numberOfLines][];

            for (int i = 0; i < numberOfLines; i++)
            {
                fittedLines[i] = new float[4];
                
                int numberOfPointsInLine = lines[i].Length;
                CvMat mat_points32f;
                mat_points32f = new CvMat(1, numberOfPointsInLine, MatrixType.F32C2);
                for (int j = 0; j < numberOfPointsInLine; j++)
                {
                    mat_points32f.Set2D(0, j, new CvScalar(lines[i][j].X, lines[i][j].Y));
                }
                // FitLine is called on a one-row, two-channel 32-bit float matrix, so the points
                // are narrowed to float. DistanceType.Fair weights distant points less than least
                // squares does. Each output float[4] is (vx, vy, x0, y0): a unit direction and a
                // point on the line.
                mat_points32f.FitLine(DistanceType.Fair, 0.0, 0.001, 0.001, fittedLines[i]);
                // Note that the output parameters of fitLine() are stored 
                // in the 3rd dimension of fittedLines as a float[4].
            }
        }

        /// <summary>
        /// Calculates the sum of the distances between the line points and the nearest point on the best-fit line.
        /// </summary>
        /// <param name="lines"> The line points from the corner detection.</param>
        /// <param name="fittedLines"> The best-fit lines.</param>
        /// <returns></returns>
        public static double SumOfSquareDistancesBetweenEachLineAndFittedLine (ref CvPoint2D64f[][] lines, ref float[][] fittedLines)
        {
            double totalError=0;
            int   numberOfLines = lines.GetLength(0);
            for(int i=0; i<numberOfLines; i++)
            {
              totalError += SquareDistanceBetweenLineAndFittedLine(ref lines[i], ref fittedLines[i]);
            }            
            return totalError;
        }
        #region Utilities
        // Converts a double to Int32. If it's out of range, the closest Integer is returned.
        public static Int32 ConvertDoubleToInt32Clamped(double d)
        {
            // NaN maps to Int32.MaxValue. In-range values round to nearest with ties to even, so
            // 2.5 gives 2 and 3.5 gives 4.
            if (d > Int32.MaxValue || Double.IsNaN(d))
            {
                return Int32.MaxValue;
            }
            if (d < Int32.MinValue)
            {
                return Int32.MinValue;
            }
            return Convert.ToInt32(d);
        }
        // Converts a float to Int32. If it's out of range, the closest Integer is returned.
        public static Int32 ConvertFloatToInt32Clamped(float f)
        {
            // NaN maps to Int32.MaxValue, as in the double version.
            if (f > Int32.MaxValue || Single.IsNaN(f))
            {
                return Int32.MaxValue;
            }
            if (f < Int32.MinValue)
            {
                return Int32.MinValue;
            }
            return Convert.ToInt32(f);
        }
        // Computes the nearest point to "point" on the fitted line.
        public static CvPoint2D64f GetNearestPointOnFittedLine(CvPoint2D64f point, ref float[] fittedLine)
        {
            // From closest point on line to point
            double a = fittedLine[0];
            double b = fittedLine[1];
            double lpx = fittedLine[2];
            double lpy = fittedLine[3];

            // For a unit direction from FitLine the denominator is 1. Dividing keeps the
            // projection correct for any nonzero direction. Example: direction (1,0) through (0,5)
            // and point (3,8) give factor 3, nearest point (3,5) and square distance 9.
            double denominator = a * a + b * b;
            double factor = ((point.X - lpx) * a + (point.Y - lpy) * b) / denominator;

            CvPoint2D64f result;
            result.X = lpx + factor * a;
            result.Y = lpy + factor * b;

            return result;
        }
        #endregion

        public double GetMaxDistance()
        {
            return maxMeasuredDistance;
        }
        public double GetMeanOfPointsBelowMeanDistance()
        {
            return meanOfPointsBelowMeanDistance;
        }
        #region Key Algorithm Steps

        static double SquareDistanceBetweenLineAndFittedLine(ref CvPoint2D64f[] line, ref float[] fittedLine)
        {
            // Squared distances are summed, so a point 2 px off its line adds 4 and far points
            // dominate the error.
            double error=0;
            int numberOfPointsInLine = line.Length;
            for (int j = 0; j < numberOfPointsInLine; j++)
            {
                CvPoint2D64f newPoint = GetNearestPointOnFittedLine(line[j], ref fittedLine);
                double squareDistance = BaseFunctions.SquareDistance(line[j], newPoint);
                error += squareDistance;    
            }
            return error;
        }
        
        /// <summary>
        /// Translates all line points with the translationX and translationY parameters.
        /// </summary>
        /// <param name="lines"> point of all lines to be translated</param>
        /// <param name="translatedLines"> translated points of all lines</param>
        /// <param name="translationX"> value for the x translation component</param>
        /// <param name="translationY"> value for the y translation component</param>
        static void TranslateAllLinePoints(ref CvPoint2D64f[][] lines, out CvPoint2D64f[][] translatedLines, double translationX, double translationY)
        {
            int numberOfLines = lines.GetLength(0);
            // Builds new arrays and leaves the input lines untouched, so distortedLines keeps its
            // original coordinates for every centre tried.
            translatedLines = new CvPoint2D64f[numberOfLines][];                  
            for (int i = 0; i < numberOfLines; i++)
            {
                int numberOfPointsInLine = lines[i].Length;
                translatedLines[i] = new CvPoint2D64f[numberOfPointsInLine];
            }
            for (int i = 0; i < numberOfLines; i++)
            {
                int numberOfPointsInLine = lines[i].Length;
                for (int j = 0; j < numberOfPointsInLine; j++)
                {
                    translatedLines[i][j] = TranslatePoint(lines[i][j], translationX, translationY);

                }
            }
        }

        /// <summary>
        /// Translates a point with the translationX and translationY parameters. 
        /// </summary>
        /// <param name="point"> point to be translated</param>
        /// <param name="translationX"> value for the x translation component</param>
        /// <param name="translationY"> value for the y translation component</param>
        /// <returns></returns>
        static CvPoint2D64f TranslatePoint(CvPoint2D64f point, double translationX, double translationY)
        {
            CvPoint2D64f translatedPoint;
            translatedPoint.X = point.X + translationX;
            translatedPoint.Y = point.Y + translationY;
            return translatedPoint;
        }

        /// <summary>
        /// Calculates the two mid points on opposite sides and the mid point between them on the basis of the four corners given.
        /// </summary>
        /// <param name="corners"> The four corners</param>
        /// <param name="sideMids"> The two mid points located on opposite sides between the corners</param>
        /// <param name="mid"> The mid point between the side mids</param>
        static void CalculateOptimizationPointsFromFourCorners(ref CvPoint2D64f[] corners, out CvPoint2D64f[] sideMids, out CvPoint2D64f mid)
        {
            // The mid point is the point between the two points in between two corners
            sideMids = new CvPoint2D64f[4];
            sideMids[0] = CreateMidPoint(corners[0], corners[1]);   // top
            sideMids[1] = CreateMidPoint(corners[1], corners[2]);   // right
            sideMids[2] = CreateMidPoint(corners[2], corners[3]);   // bottom
            sideMids[3] = CreateMidPoint(corners[3], corners[0]);   // left
            // For the axis-aligned windows built here, this is the window centre.
            mid = CreateMidPoint(sideMids[0], sideMids[2]);         // top mid to bottom mid
        }

        /// <summary>
        /// Finds the mid point between the two given points.
        /// </summary>
        /// <param name="p1"> The first point</param>
        /// <param name="p2"> The second point</param>
        /// <returns></returns>
        static CvPoint2D64f CreateMidPoint(CvPoint2D64f p1, CvPoint2D64f p2)
        {
            CvPoint2D64f midPoint = new CvPoint2D64f(0, 0);
            midPoint.X = (p1.X + p2.X) * 0.5;
            midPoint.Y = (p1.Y + p2.Y) * 0.5;
            return midPoint;
        }
        /// <summary>
        /// Selects rectangle that has the smallest accumulated error, which is calculated by summing the two adjacent side mid errors and the error on the corner between these side mids.
        /// </summary>
        /// <param name="cornerErrors">The errors at the corners for the current iteration</param>
        /// <param name="sideMidErrors">The errors on the side mids for the current iteration</param>
        /// <returns></returns>
        static int FindMinimumErrorRectangle(ref   double[] cornerErrors, ref double[] sideMidErrors)
        {
            double[] accumulatedErrors = new double[4];
            // Quadrant i is the one touching corner i. Its sum therefore takes corner i and the
            // side mids on either side of it (i-1 wrapping to 3, and i). The centre error is
            // common to all four quadrants. It is left out because it cannot change which sum is
            // smallest.
            accumulatedErrors[0] = sideMidErrors[3] + cornerErrors[0] + sideMidErrors[0];
            accumulatedErrors[1] = sideMidErrors[0] + cornerErrors[1] + sideMidErrors[1];
            accumulatedErrors[2] = sideMidErrors[1] + cornerErrors[2] + sideMidErrors[2];
            accumulatedErrors[3] = sideMidErrors[2] + cornerErrors[3] + sideMidErrors[3];
            // Ties go to the lower index. bestMatch stays -1 only when no sum is below
            // Double.MaxValue, for example when all are NaN.
            double minError = Double.MaxValue;
            int bestMatch = -1;
            for (int i = 0; i < 4; i++)
            {
                if (accumulatedErrors[i] < minError)
                {
                    minError = accumulatedErrors[i];
                    bestMatch = i;
                }
            }

            return bestMatch;
        }

        /// <summary>
        /// Returns the chosen quadrant's corners in the same top-left, top-right, bottom-right,
        /// bottom-left order as the input. This keeps the side labels in
        /// CalculateOptimizationPointsFromFourCorners valid for the next pass. The carried errors
        /// are only read after the last pass, because every pass recomputes its corner errors.
        /// </summary>
        static void GetNewRectangleCornersAndErrors(ref CvPoint2D64f[] corners, ref CvPoint2D64f[] sideMids, CvPoint2D64f mid, ref double[] cornerErrors, ref double[] sideMidErrors, double midError, int bestRectangle, out CvPoint2D64f[] newCorners, out double[] newCornerErrors)
        {
            newCorners = new CvPoint2D64f[4];
            newCornerErrors = new double[4];

            if (bestRectangle == 0) // The rectangle to the top left
            {
                newCorners[0] = corners[0];
                newCorners[1] = sideMids[0];
                newCorners[2] = mid;
                newCorners[3] = sideMids[3];

                newCornerErrors[0] = cornerErrors[0];
                newCornerErrors[1] = sideMidErrors[0];
                newCornerErrors[2] = midError;
                newCornerErrors[3] = sideMidErrors[3];
            }
            else if (bestRectangle == 1) // The rectangle to the top right
            {
                newCorners[0] = sideMids[0];
                newCorners[1] = corners[1];
                newCorners[2] = sideMids[1];
                newCorners[3] = mid;

                newCornerErrors[0] = sideMidErrors[0];
                newCornerErrors[1] = cornerErrors[1];
                newCornerErrors[2] = sideMidErrors[1];
                newCornerErrors[3] = midError;
            }
            else if (bestRectangle == 2) // The rectangle to the bottom right
            {
                newCorners[0] = mid;
                newCorners[1] = sideMids[1];
                newCorners[2] = corners[2];
                newCorners[3] = sideMids[2];

                newCornerErrors[0] = midError;
                newCornerErrors[1] = sideMidErrors[1];
                newCornerErrors[2] = cornerErrors[2];
                newCornerErrors[3] = sideMidErrors[2];
            }
            else // The rectangle to the bottom left
            {
                newCorners[0] = sideMids[3];
                newCorners[1] = mid;
                newCorners[2] = sideMids[2];
                newCorners[3] = corners[3];

                newCornerErrors[0] = sideMidErrors[3];
                newCornerErrors[1] = midError;
                newCornerErrors[2] = sideMidErrors[2];
                newCornerErrors[3] = cornerErrors[3];
            }
        }
        #endregion
        #region Helper Methods
        private void PrintStatistics()
        {
            Trace.WriteInfo("----------------------Kappa Estimation Statistics---------------------------");
            Trace.WriteInfo("Estimated kappa:   " + OutputKappa.ToString());
            Trace.WriteInfo("Number of lines:   " + distortedLines.Length.ToString());
            Trace.WriteInfo("Total number of points:   " + totalNumberOfPoints);
            Trace.WriteInfo("Mean distance:   " + Math.Round(meanDistance, 4).ToString());
            Trace.WriteInfo("Max distance:   " + Math.Round(GetMaxDistance(), 4).ToString());
            double percentageOfPoints = Math.Round(percentageOfPointsBelowMeanDistance, 4);
            // Computed as 100 minus the share below the mean, so it includes points exactly at the
            // mean.
            double percentageOfOutliers = 100.0 - percentageOfPoints;
            Trace.WriteInfo("Number of points below mean distance:   " + percentageOfPoints.ToString() + " %");
            Trace.WriteInfo("Number of points above mean distance:   " + percentageOfOutliers.ToString() + " %");
            Trace.WriteInfo("Mean distance of points below mean distance:   " + Math.Round(GetMeanOfPointsBelowMeanDistance(), 4).ToString());
            Trace.WriteInfo("----------------------------------------------------------------------------");
        }

        /// <summary>
        /// Finds the distortion center and the kappa with the minimal error.
        /// </summary>
        /// <param name="kappa">The kappa found at the best distortion center</param>
        private void FindKappaAndDistortionCenterWithMinimalError(
            out double kappa, out double distortionCenterX, out double distortionCenterY, out double error)
        {
            double centerX = 0.5 * imageWidth;
            double centerY = 0.5 * imageHeight;

            // Any of these settings turns the window search off and fits kappa at the image centre
            // only. That centre is 0.5 * width, so an odd width gives a half-pixel centre.
            if (parameters.DistortionCenterSearchWidth <= 0 || parameters.DistortionCenterSearchHeight <= 0
                || parameters.DistortionCenterSearchWidth >= imageWidth
                || parameters.DistortionCenterSearchHeight >= imageHeight
                || parameters.DistortionCenterSearchPrecisionInPixels <= 0
                || parameters.DistortionCenterSearchPrecisionInPixels >= parameters.DistortionCenterSearchWidth
                || parameters.DistortionCenterSearchPrecisionInPixels >= parameters.DistortionCenterSearchHeight)
            {
                // Search is off. Just use the image center as distortion center.
                kappa = FindKappaWithMinimalError(centerX, centerY, out error);
                distortionCenterX = centerX;
                distortionCenterY = centerY;
                return;
            }

            // Idea: A search window is centered at the image center.
            // For its four corners and the mids of its sides the kappa with the minimal error is searched,
            // where the error is the sum of the square distances of the line points to the fit lines.
            // The quarter of the window with the smallest accumulated error becomes the next search window.
            // This is repeated until the window is as small as the requested precision.

            int numberOfIterations = 0;
            double searchWidthHeight = Math.Min(parameters.DistortionCenterSearchWidth, parameters.DistortionCenterSearchHeight);
            // The window side is halved each pass, so the pass count is log base 0.5 of precision
            // over the smaller search size. Example: 0.01 / 100 gives 13.29, which Convert.ToInt32
            // rounds to 13. Corners sit at centre ± size, so the first window is 200 wide and ends
            // about 200 / 8192 ≈ 0.024 px wide.
            double iterationsUnrounded = Math.Log(parameters.DistortionCenterSearchPrecisionInPixels / searchWidthHeight, 0.5);

            numberOfIterations = Convert.ToInt32(iterationsUnrounded);
            Console.WriteLine("numberOfIterations: " + numberOfIterations.ToString());

            // The earlier check keeps precision below the search size, so the log is positive. It
            // still rounds to zero when precision exceeds about 0.707 of the size, for example 80
            // against 100.
            if (numberOfIterations <= 0)
            {
                kappa = FindKappaWithMinimalError(centerX, centerY, out error);
                distortionCenterX = centerX;
                distortionCenterY = centerY;
                return;
            }

            // Find the four initial corners of our search window.
            CvPoint2D64f[] cornerPoints = new CvPoint2D64f[4];
            CvPoint2D64f[] midPoints = new CvPoint2D64f[4];
            CvPoint2D64f midPoint = new CvPoint2D64f();

            double[] cornerErrors = new double[4];
            double[] midErrors    = new double[4];
            double midError;

            double[] kappaCorners = new double[4];
            double[] kappaMids    = new double[4];

            cornerPoints[0] = new CvPoint2D64f(centerX - parameters.DistortionCenterSearchWidth, centerY - parameters.DistortionCenterSearchHeight);
            cornerPoints[1] = new CvPoint2D64f(centerX + parameters.DistortionCenterSearchWidth, centerY - parameters.DistortionCenterSearchHeight);
            cornerPoints[2] = new CvPoint2D64f(centerX + parameters.DistortionCenterSearchWidth, centerY + parameters.DistortionCenterSearchHeight);
            cornerPoints[3] = new CvPoint2D64f(centerX - parameters.DistortionCenterSearchWidth, centerY + parameters.DistortionCenterSearchHeight);

            // For each window, do the minimal error search
            int i, j;           
            // Each pass runs nine kappa searches: four corners, four side mids and the centre.
            // Each search fits every line up to 2 + 2 × MaxNrOfOptimizationIterations times.
            for(i=0; i<numberOfIterations; i++)
            {
                Console.WriteLine("iteration: " + i.ToString());
                CalculateOptimizationPointsFromFourCorners(ref cornerPoints, out midPoints, out midPoint);
                for (j = 0; j < 4; j++)
                {
                    kappaCorners[j] = FindKappaWithMinimalError(cornerPoints[j], out cornerErrors[j]);
                    kappaMids[j] = FindKappaWithMinimalError(midPoints[j], out midErrors[j]);
                }
                // Only the error at the centre is used; its kappa is discarded.
                FindKappaWithMinimalError(midPoint, out midError);

                // Here, we have 4 small rectangles. 
                // We want to find out which rectangle is closest to the distortion center, so we choose the smallest error.
                int bestRectangle = FindMinimumErrorRectangle(ref cornerErrors, ref midErrors);

                // Break when wrong value
                if (bestRectangle < 0 || bestRectangle > 3)
                    break;

                // Update the next top four corners of our search.
                CvPoint2D64f[] newCorners;
                double[] newCornerErrors;
                GetNewRectangleCornersAndErrors(ref cornerPoints, ref midPoints, midPoint, ref cornerErrors, ref midErrors, midError, bestRectangle, out newCorners, out newCornerErrors);

                cornerPoints = newCorners;
                cornerErrors = newCornerErrors;
            }
            
            // The final centre is the best corner of the last window, using the errors from that
            // pass. Ties go to the lower index.
            double minOuterError = Double.MaxValue;
            int bestRectangleReturn = -1;
            for (int m=0; m<4; m++)
            {
                if (cornerErrors[m] < minOuterError)
                {
                    minOuterError = cornerErrors[m];
                    bestRectangleReturn = m;
                }
            }

            // Find optimal kappa at best-fit distortion center point.
            kappa = FindKappaWithMinimalError(cornerPoints[bestRectangleReturn], out error);

            distortionCenterX = cornerPoints[bestRectangleReturn].X;
            distortionCenterY = cornerPoints[bestRectangleReturn].Y;
        }
        
        /// <summary>
        /// Counts total number of points.
        /// </summary>
        void CountTotalNumberOfPoints()
        {
            int numberOfLines = distortedLines.GetLength(0);
            for (int i = 0; i < numberOfLines; i++)
            {
                // Adds onto the field's existing value.
                totalNumberOfPoints += distortedLines[i].Length;
            }
        }
        
        void SaveOnlyValidLines(ref CvPoint2D64f[][] tempLines)
        {
            int numberOfLines = tempLines.GetLength(0);
            int numberOfValidLines = 0;
            bool[] matchValid = new bool[numberOfLines];
            for (int i = 0; i < numberOfLines; i++)
            {
                // Drops lines shorter than MinNumberOfPointsPerLine. The remaining lines keep
                // their order and are written into new arrays in distortedLines.
                if (tempLines[i].Length >= parameters.MinNumberOfPointsPerLine)
                {
                    matchValid[i] = true;
                    numberOfValidLines++;
                }
                else
                {
                    matchValid[i] = false;
                }
            }

            distortedLines = new CvPoint2D64f[numberOfValidLines][];
            int counter = 0;
            for (int i = 0; i < numberOfLines; i++)
            {
                // Counter only advances for kept lines, so distortedLines has no gaps.
                if (matchValid[i] == true)
                {
                    int numberOfPoints = tempLines[i].Length;
                    distortedLines[counter] = new CvPoint2D64f[numberOfPoints];
                    tempLines[i].CopyTo(distortedLines[counter], 0);
                    counter++;
                }
            }
        }

        void DeleteInvalidPoints(ref CvPoint2D64f[][] lines, out CvPoint2D64f[][] cleanedLines)
        {
            int numberOfLines = lines.GetLength(0);
            cleanedLines = null;
            cleanedLines = new CvPoint2D64f[numberOfLines][];
            for (int i = 0; i < numberOfLines; i++)
            {
                int numberOfPointsInLine = lines[i].Length;
                int numberOfValidPoints = 0;
                bool[] matchValid = new bool[numberOfPointsInLine];
                for (int j = 0; j < numberOfPointsInLine; j++)
                {
                    // Only points within the image region are considered valid, and not NaN
                    if (lines[i][j].X >= 0 && lines[i][j].X < imageWidth && lines[i][j].Y >= 0 && lines[i][j].Y < imageHeight
                        && !Double.IsNaN(lines[i][j].X) && !Double.IsNaN(lines[i][j].Y))
                    {
                        matchValid[j] = true;
                        numberOfValidPoints++;
                    }
                    else
                    {
                        matchValid[j] = false;
                    }
                }

                cleanedLines[i] = new CvPoint2D64f[numberOfValidPoints];
                int counter = 0;
                for (int j = 0; j < numberOfPointsInLine; j++)
                {
                    if (matchValid[j] == true) // The point is valid
                    {
                        cleanedLines[i][counter] = lines[i][j];
                        counter++;
                    }
                }
            }
        }
        private void CalculateStatistics(double factorForAverageDistance)
        {
            if (distancesOfUndistortedLines == null)
            {
                outlierDistanceThreshold = -1;
                return;
            }

            int numberOfLines = distancesOfUndistortedLines.GetLength(0);

            // NOTE: Mean distance is computed in the undistorted space, center is top left
            double summedDistances = 0;

            for (int i = 0; i < numberOfLines; ++i)
            {
                int numberOfPoints = distancesOfUndistortedLines[i].Length;
                
                for (int j = 0; j < numberOfPoints; ++j)
                {
                    if (distancesOfUndistortedLines[i][j] > maxMeasuredDistance)
                    {
                        maxMeasuredDistance = distancesOfUndistortedLines[i][j];
                    }
                    summedDistances += distancesOfUndistortedLines[i][j];
                }
            }
            
            // This is the mean of plain distances, not of the squared distances the search
            // minimises. Example: a sum of 40 over 200 points gives 0.2 px, and with factor 6 the
            // outlier threshold is 1.2 px.
            meanDistance = summedDistances / totalNumberOfPoints;
            outlierDistanceThreshold = factorForAverageDistance * meanDistance;
        }
        private void CalculatePercentageOfPointsBelowMeanDistance()
        {
            int numberOfLines = distancesOfUndistortedLines.GetLength(0);
            int counterPointsBelowMeanDistance = 0;
            meanOfPointsBelowMeanDistance = 0;
            
            for (int i = 0; i < numberOfLines; i++)
            {
                int numberOfPoints = distancesOfUndistortedLines[i].Length;
                
                for (int j = 0; j < numberOfPoints; j++)
                {
                    // Strict less-than, so points exactly at the mean are counted as above it in
                    // PrintStatistics.
                    if (distancesOfUndistortedLines[i][j] < meanDistance)
                    {
                        meanOfPointsBelowMeanDistance += distancesOfUndistortedLines[i][j];
                        counterPointsBelowMeanDistance++;
                    }
                }
            }
            
            percentageOfPointsBelowMeanDistance = ((double)counterPointsBelowMeanDistance / (double)totalNumberOfPoints) * 100.0;
            meanOfPointsBelowMeanDistance = meanOfPointsBelowMeanDistance / counterPointsBelowMeanDistance;
        }
        void CalculateDistancesOfAllPointsToFittedLines(ref CvPoint2D64f[][] undistortedLines, ref float[][] fittedLines)
        {
            int numberOfLines = undistortedLines.GetLength(0);

            distancesOfUndistortedLines = null;
            distancesOfUndistortedLines = new double[numberOfLines][];
            for (int i = 0; i < numberOfLines; i++)
            {
                int numberOfPoints = undistortedLines[i].Length;
                distancesOfUndistortedLines[i] = new double[numberOfPoints];

                for (int j = 0; j < numberOfPoints; j++)
                {
                    CvPoint2D64f nearestPoint = GetNearestPointOnFittedLine(undistortedLines[i][j], ref fittedLines[i]);
                    double squareDistance = BaseFunctions.SquareDistance(undistortedLines[i][j], nearestPoint);
                    distancesOfUndistortedLines[i][j] = Math.Sqrt(squareDistance);
                }
            }
        }
        /// <summary>
        /// Undistorts points of each line that are already translated to the distortion center, 
        /// with the same specific kappa value.  (after distortedlines have been translated to the distortioncenter of the image)
        /// </summary>
        /// <param name="kappa"> the same specific kappa value</param>
        /// <param name="undistortedLines">the undistorted points</param>
        void UndistortPointsOfEachTranslatedLine(double kappa, out CvPoint2D64f[][] undistortedLines)
        {
            int numberOfLines = distortedLinesTranslatedToDistortionCenter.GetLength(0);

            undistortedLines = new CvPoint2D64f[numberOfLines][];
            for (int i = 0; i < numberOfLines; i++)
            {
                int numberOfPointsInLine = distortedLinesTranslatedToDistortionCenter[i].Length;
                undistortedLines[i] = new CvPoint2D64f[numberOfPointsInLine];
            }
            for (int i = 0; i < numberOfLines; i++)
            {
                int numberOfPointsInLine = distortedLinesTranslatedToDistortionCenter[i].Length;
                for (int j = 0; j < numberOfPointsInLine; j++)
                {
                    undistortedLines[i][j] = UndistortionAlgorithm.UndistortPoint(distortedLinesTranslatedToDistortionCenter[i][j], kappa);
                }
            }
        }

        /// <summary>
        /// Undistorts the points of each distorted-line already translated to the distortion center, 
        /// with the same specific kappa value and finds line fits for these undistorted lines.
        /// </summary>
        /// <param name="kappa"> the same specific kappa value</param>
        /// <param name="fittedLines"> the lines approximations obtained from a line fitting method with the undistorted points as parameters</param>
        private void UndistortAlreadyTranslatedLinesWithSpecificKappaAndComputeLineFits(double kappa, out float[][] fittedLines, out CvPoint2D64f[][] undistortedLines, double distortionCenterX, double distortionCenterY)
        {
            CvPoint2D64f[][] tempUndistortedLines;
            UndistortPointsOfEachTranslatedLine(kappa, out tempUndistortedLines);
            // Shifts the undistorted points back by the centre. Fits, errors and the drawn image
            // are then all in image coordinates, whichever centre is being tried.
            TranslateAllLinePoints(ref tempUndistortedLines, out undistortedLines, distortionCenterX, distortionCenterY);
            tempUndistortedLines = null;
            FitEachLine(ref undistortedLines, out fittedLines);
        }

        /// <summary>
        /// Undistorts the points of each distorted-line already translated to the distortion center, 
        /// with the same specific kappa value and finds the distance of each undistorted poin to the closest fit line.
        /// </summary>
        /// <param name="kappa">the same specific kappa value</param>
        /// <returns> the distance of each undistorted poin to the closest fit line</returns>
        private double UndistortAlreadyTranslatedLinesWithSpecificKappaAndComputeDistanceToLineFits(double kappa, double distortionCenterX, double distortionCenterY)
        {
            // Undistort all points with kappa
            float[][] fittedLines;
            CvPoint2D64f[][] undistortedLines;
            UndistortAlreadyTranslatedLinesWithSpecificKappaAndComputeLineFits(kappa, out fittedLines, out undistortedLines, distortionCenterX, distortionCenterY);
            // NOTE: Delta error is measured in the undistorted space.
            double deltaError = SumOfSquareDistancesBetweenEachLineAndFittedLine(ref undistortedLines, ref fittedLines);
            fittedLines = null;
            undistortedLines = null;

            return deltaError;
        }

        /// <summary>
        /// Draws one or more fit lines that the points'distances were calculated to.
        /// </summary>
        /// <param name="img">The resulting image object used for drawing</param>
        /// <param name="lines">The line points produced by the corner detection algorithm</param>
        /// <param name="fittedLines">The generated fit lines</param>
        private void DrawLinePointsAndFittedLines(out IplImage img, ref CvPoint2D64f[][] lines, ref float[][] fittedLines)
        {
            img = new IplImage(imageWidth, imageHeight, BitDepth.U8, 3);

            // Display colors
            CvColor colorBlue   = new CvColor(0, 255, 255);
            CvColor colorPurple = new CvColor(255, 0, 255);

            //Outlier color
            CvColor colorRed = new CvColor(255, 0, 0);

            // The points will be drawn in an alternating color from blue to purple, so the image doesn't become blue or purple
            int numberOfLines = lines.GetLength(0);
            int numberOfGradedLines = 3;
            byte colorChange = 255;
            colorChange *= Convert.ToByte(numberOfGradedLines / numberOfLines);
            bool currentColorIsBlue = true;
            CvColor currentColor = colorBlue;

            // Draws only every third line (0, 3, 6, ...) together with its fit.
            for (int i = 0; i < numberOfLines; i += numberOfGradedLines)
            {
                int numberOfPointsInLine = lines[i].Length;

                for (int j = 0; j < numberOfPointsInLine; j++)
                {
                    CvPoint2D64f centerPoint = lines[i][j];

                    // Outlier colouring applies only once CalculateStatistics has set a positive
                    // threshold. Before that every point takes the line colour.
                    if (outlierDistanceThreshold > 0 && distancesOfUndistortedLines != null)
                    {
                      if (distancesOfUndistortedLines[i][j] > outlierDistanceThreshold)
                      {
                          img.Circle(ConvertDoubleToInt32Clamped(centerPoint.X), ConvertDoubleToInt32Clamped(centerPoint.Y),
                                    CircleRadius, colorRed, FilledThickness);
                      }
                      else
                      {
                          img.Circle(ConvertDoubleToInt32Clamped(centerPoint.X), ConvertDoubleToInt32Clamped(centerPoint.Y),
                                    CircleRadius, currentColor, FilledThickness);
                      }
                    }
                    else
                    {
                        img.Circle(ConvertDoubleToInt32Clamped(centerPoint.X), ConvertDoubleToInt32Clamped(centerPoint.Y),
                                    CircleRadius, currentColor, FilledThickness);
                    }
                } // end for points
                
                // Draws the fitted line in the image
                float[] line = fittedLines[i];
                // The segment runs 1000 px either side of the fitted point along the unit
                // direction, 2000 px in total. Drawing clips it at the image border.
                float linevx = 1000 * line[0];
                float linevy = 1000 * line[1];

                Int32 startX = ConvertFloatToInt32Clamped(line[2] - linevx);
                Int32 startY = ConvertFloatToInt32Clamped(line[3] - linevy);
                Int32 endX = ConvertFloatToInt32Clamped(line[2] + linevx);
                Int32 endY = ConvertFloatToInt32Clamped(line[3] + linevy);

                img.Line(startX, startY, endX, endY, currentColor);

                if (currentColorIsBlue == true) // If the color is currently blue
                {
                    colorBlue.B += colorChange;
                    currentColor = colorPurple;
                    currentColorIsBlue = false;
                }
                else
                {
                    colorPurple.G += colorChange;
                    currentColor = colorBlue;
                    currentColorIsBlue = true;
                }
            } // end for every line
        }
        #endregion
        #region KappaCalculationMethods

        /// <summary>
        /// Finds the kappa value such that will produce the smallest error, while only changing the kappa value.
        /// </summary>
        /// <param name="center">Center point of translation for the line points</param>
        /// <param name="error">The minimal error from this search</param>
        /// <returns></returns>
        double FindKappaWithMinimalError(CvPoint2D64f center, out double error)
        {
            return FindKappaWithMinimalError(center.X, center.Y, out error);
        }
        /// <summary>
        /// Overwrites distortedLinesTranslatedToDistortionCenter with the lines shifted by
        /// (-centerX, -centerY). Every later undistortion reads that field, so after this returns
        /// the field belongs to this centre. OnExecute relies on the last call in the centre search
        /// being made at the centre it returns.
        /// </summary>
        double FindKappaWithMinimalError(double centerX, double centerY, out double error)
        {
            // Before we calculate the best-fit value for kappa given the lines,
            // first we translate all the lines by the distortion center and save them for use whilst changing the kappa.
            TranslateAllLinePoints(ref distortedLines, out distortedLinesTranslatedToDistortionCenter, -centerX, -centerY);

            // Implement a section search (inspired by codeproject.com)
            // We split the optimization boundaries into three parts.
            // Then we compute in which two parts the minimum could lay and continue
            // the search on their borders.

            double a;                       // error with lower boundary
            double b;                       // error with upper boundary
            double c;                       // error with 1/3 lower boundary
            double d;                       // error with 1/3 upper boundary

            double lowerBound = parameters.SimpleOptimizationLowerBoundary;
            double upperBound = parameters.SimpleOptimizationUpperBoundary;
            double i3;
            double i4;

            // save the old kappa boundaries
            double oldLowerBound = lowerBound;
            double oldUpperBound = upperBound;

            a = UndistortAlreadyTranslatedLinesWithSpecificKappaAndComputeDistanceToLineFits(lowerBound, centerX, centerY);
            b = UndistortAlreadyTranslatedLinesWithSpecificKappaAndComputeDistanceToLineFits(upperBound, centerX, centerY);

            int i;
            for (i = 0; i < parameters.MaxNrOfOptimizationIterations; i++)
            {
                // Trisection points of the current interval. With the default bounds -1e-6 and
                // 1e-6, the first pass evaluates about -3.33e-7 and 3.33e-7. Each pass keeps one
                // third or two thirds of the interval. This narrows onto the true minimum only if
                // the error has a single minimum between the bounds.
                i3 = (lowerBound * 2 + upperBound) * (1.0 / 3.0);
                i4 = (lowerBound + upperBound * 2) * (1.0 / 3.0);

                c = UndistortAlreadyTranslatedLinesWithSpecificKappaAndComputeDistanceToLineFits(i3, centerX, centerY);
                d = UndistortAlreadyTranslatedLinesWithSpecificKappaAndComputeDistanceToLineFits(i4, centerX, centerY);

                // Comparisons are strict. On a tie none of the first three branches is taken and
                // the search moves to the upper third [i4, upper]. Each branch carries the already
                // known error of the kept boundary into a or b, so only c and d are recomputed per
                // pass.
                if (a < b && a < c && a < d)
                {
                    b = c;
                    upperBound = i3;
                }
                else if (c < b && c < a && c < d)
                {
                    b = d;
                    upperBound = i4;
                }
                else if (d < b && d < a && d < c)
                {
                    a = c;
                    lowerBound = i3;
                }
                else
                {
                    a = d;
                    lowerBound = i4;
                }

                // Break the loop when the boundaries don't change anymore, because we are close enough to the kappa extremum
                if (oldLowerBound == lowerBound && oldUpperBound == upperBound)
                {
                    break;
                }

                oldLowerBound = lowerBound;
                oldUpperBound = upperBound;
            }
            double result = 0.0;
            // Of the two final bounds, the one with the smaller error is returned. On a tie the
            // upper bound wins.
            if (a < b)
            {
                result = lowerBound;
                error = a;
            }
            else
            {
                result = upperBound;
                error = b;
            }

            return result;
        }
        #endregion
        /// <summary>
        /// Sets the width and height of the image the algorithm will work with.
        /// </summary>
        public void SetImageDimensions(int width, int height)
        {
            // These sizes decide point validity, the image centre, the search-window checks and
            // the size of the drawn image. Set them before execution when the images are not
            // 1280×1024.
            imageWidth = width;
            imageHeight = height;
        }

        #region Algorithm Methods
        protected override void OnInitInstance()
        {
            // Registered under the DataNames keys that the Input and Output properties read and
            // write.
            Inputs.Add(DataNames.InputLines, new DataItem(typeof(CvPoint2D64f[][])));
            Outputs.Add(DataNames.Kappa, new DataItem(typeof(double)));
            Outputs.Add(DataNames.OutputDistortionCenterX, new DataItem(typeof(double)));
            Outputs.Add(DataNames.OutputDistortionCenterY, new DataItem(typeof(double)));
            Outputs.Add(DataNames.OutputAlgorithmSucceeded, new DataItem(typeof(bool)));
            
            algorithmParameters = parameters;
        }
        
        protected override void OnExecute()
        {
            // Cleared first, so the early return for too few lines leaves it false.
            OutputAlgorithmSucceeded = false;

            CvPoint2D64f[][] linesCleaned = InputLines;

            CvPoint2D64f[][] newlinesCleaned;
            // Points are cleaned before lines are filtered, so MinNumberOfPointsPerLine counts
            // only points inside the image.
            DeleteInvalidPoints(ref linesCleaned, out newlinesCleaned);
            // Here we use the cleaned points:
            SaveOnlyValidLines(ref newlinesCleaned);
            linesCleaned = null;
            newlinesCleaned = null;

            if (distortedLines.GetLength(0) < parameters.MinNumberOfLines)
            {
              // Return wrong result (identity matrix)
              OutputKappa = 0.0;
              // Fallback centre uses integer division: 1280×1024 gives (640, 512).
              OutputDistortionCenterX = imageWidth / 2;
              OutputDistortionCenterY = imageHeight / 2;
              DorviTro.Core.Diagnostics.Trace.Write(TraceTypes.Error, "Insufficient number of lines! Kappa estimation could not be performed.");
              return;
            }

            // totalNumberOfPoints is the divisor for the mean distance and the percentage below
            // it.
            CountTotalNumberOfPoints();
            
            double kappa;
            double distortionCenterX;
            double distortionCenterY;
            FindKappaAndDistortionCenterWithMinimalError(out kappa, out distortionCenterX, out distortionCenterY, out errorOfOptimization);

            // With the kappa value, we can undistort the points and find the fit line
            CvPoint2D64f[][] undistortedLines;
            float[][] fittedLines;
            // Reads distortedLinesTranslatedToDistortionCenter as the search left it, which was
            // last translated to this same centre. Passing any other centre here would shift back
            // by a different amount than was subtracted.
            UndistortAlreadyTranslatedLinesWithSpecificKappaAndComputeLineFits(kappa, out fittedLines, out undistortedLines, distortionCenterX, distortionCenterY);
            
            // We want to know which point on the fitted line is closes to an undistorted point
            CalculateDistancesOfAllPointsToFittedLines(ref undistortedLines, ref fittedLines);

            // Specific measurements of the resulting undistortion (e.g. error distribution)
            double factorForAverageDistance = 6.0;
            // CalculatePercentageOfPointsBelowMeanDistance depends on the meanDistance set here,
            // so this call comes first.
            CalculateStatistics(factorForAverageDistance);
            CalculatePercentageOfPointsBelowMeanDistance();

            if (saveTestImages)
            {
                IplImage undistortedLinesImg;
                DrawLinePointsAndFittedLines(out undistortedLinesImg, ref undistortedLines, ref fittedLines);
                // The path is concatenated without a separator, so TestImagePath must end in one,
                // as the default "..\" does.
                undistortedLinesImg.SaveImage(TestImagePath + "undistortedLines.png");
                // Keeps the image reachable until SaveImage has returned.
                GC.KeepAlive(undistortedLinesImg);
            }

            OutputKappa = kappa;
            OutputDistortionCenterX = distortionCenterX;
            OutputDistortionCenterY = distortionCenterY;
            OutputAlgorithmSucceeded = true;

            PrintStatistics();            
        }
        #endregion
    }
}
