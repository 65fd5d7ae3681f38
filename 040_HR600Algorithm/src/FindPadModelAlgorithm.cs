/*
 * Reads an image and a start and end point, averages several parallel grey-value line profiles
 * along that line, and fits an evenly spaced row of pad positions to it. OnExecute extends the
 * line and measures the averaged profile. It turns the crossings found in that profile into
 * candidate positions, derives the median spacing, drops outlying positions and measures again
 * between the remaining end points. It then scores three pad counts against the new profile and
 * publishes the best one through the Output properties. Inputs must be set after OnInitInstance
 * has registered the data items, and the parameter object is shared with the base class.
 */
using DorviTro.Algorithms;
using OpenCvSharp;
using System;
using System.Collections.Generic;
namespace HR600Algorithm
{
    /// <summary>
    /// The base Algorithm drives the life cycle: OnInitInstance registers every data item the typed
    /// properties read, and OnExecute then fills the outputs in one pass.
    /// </summary>
    public class FindPadModelAlgorithm : Algorithm
    {
        /// <summary>
        /// Returns the same instance that OnInitInstance hands to the base class as
        /// algorithmParameters, so changes made here affect the next OnExecute.
        /// </summary>
        public FindPadModelAlgorithmParameters Parameters
        {
            get
            {
                return parameters;
            }
        }

        #region Algorithm In- and Outputs

        /// <summary>
        /// String keys used both by OnInitInstance to register the data items and by the typed
        /// properties to look them up, so a key changed in one place must stay the same in the
        /// other.
        /// </summary>
        public struct DataNames
        {
            // Search Coordinates
            public const string InputImage = "InputImage";
            public const string InputStartX = "InputStartX";
            public const string InputStartY = "InputStartY";
            public const string InputEndX = "InputEndX";
            public const string InputEndY = "InputEndY";
            public const string InputPinHeight = "InputPinHeight";

            // Search Results
            public const string OutputStartPointX = "OutputStartPointX";
            public const string OutputStartPointY = "OutputStartPointY";
            public const string OutputEndPointX = "OutputEndPointX";
            public const string OutputEndPointY = "OutputEndPointY";
            public const string OutputNumberOfPads = "OutputNumberOfPads";
            public const string OutputDistance = "OutputDistance";
            public const string OutputSuccess = "OutputSuccess";
            public const string OutputPadPositions = "OutputPadPositions";
        }

        /// <summary>
        /// Yields null rather than throwing when the stored item is not an IplImage, because of the
        /// as cast.
        /// </summary>
        public IplImage InputImage
        {
            get { return Data.Inputs[DataNames.InputImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputImage].Item = value; }
        }

        /// <summary>
        /// The item must hold a boxed float: unboxing a boxed double or int throws
        /// InvalidCastException, and an item that was never set throws when unboxed.
        /// </summary>
        public float InputStartX
        {
            get { return (float)(Data.Inputs[DataNames.InputStartX].Item); }
            set { Data.Inputs[DataNames.InputStartX].Item = value; }
        }

        public float InputStartY
        {
            get { return (float)(Data.Inputs[DataNames.InputStartY].Item); }
            set { Data.Inputs[DataNames.InputStartY].Item = value; }
        }

        public float InputEndX
        {
            get { return (float)(Data.Inputs[DataNames.InputEndX].Item); }
            set { Data.Inputs[DataNames.InputEndX].Item = value; }
        }

        public float InputEndY
        {
            get { return (float)(Data.Inputs[DataNames.InputEndY].Item); }
            set { Data.Inputs[DataNames.InputEndY].Item = value; }
        }

        public float InputPinHeight
        {
            get { return (float)(Data.Inputs[DataNames.InputPinHeight].Item); }
            set { Data.Inputs[DataNames.InputPinHeight].Item = value; }
        }

        /// <summary>
        /// Output setters are private, so only OnExecute writes results; reading an output before a
        /// successful run unboxes whatever the item holds, which may be unset.
        /// </summary>
        public float OutputStartPointX
        {
            get { return (float)(Data.Outputs[DataNames.OutputStartPointX].Item); }
            private set { Data.Outputs[DataNames.OutputStartPointX].Item = value; }
        }

        public float OutputStartPointY
        {
            get { return (float)(Data.Outputs[DataNames.OutputStartPointY].Item); }
            private set { Data.Outputs[DataNames.OutputStartPointY].Item = value; }
        }

        public float OutputEndPointX
        {
            get { return (float)(Data.Outputs[DataNames.OutputEndPointX].Item); }
            private set { Data.Outputs[DataNames.OutputEndPointX].Item = value; }
        }

        public float OutputEndPointY
        {
            get { return (float)(Data.Outputs[DataNames.OutputEndPointY].Item); }
            private set { Data.Outputs[DataNames.OutputEndPointY].Item = value; }
        }

        public int OutputNumberOfPads
        {
            get { return (int)(Data.Outputs[DataNames.OutputNumberOfPads].Item); }
            private set { Data.Outputs[DataNames.OutputNumberOfPads].Item = value; }
        }

        public double OutputDistance
        {
            get { return (double)(Data.Outputs[DataNames.OutputDistance].Item); }
            private set { Data.Outputs[DataNames.OutputDistance].Item = value; }
        }

        public bool OutputSuccess
        {
            get { return (bool)(Data.Outputs[DataNames.OutputSuccess].Item); }
            private set { Data.Outputs[DataNames.OutputSuccess].Item = value; }
        }

        /// <summary>
        /// Receives the list chosen from the three pad-count candidates in OnExecute, holding one
        /// point per pad.
        /// </summary>
        public List<CvPoint2D32f> OutputPadPositions
        {
            get { return Data.Outputs[DataNames.OutputPadPositions].Item as List<CvPoint2D32f>; }
            private set { Data.Outputs[DataNames.OutputPadPositions].Item = value; }
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Keys into the parameter dictionary, shared by the constructor below and the typed
        /// accessors.
        /// </summary>
        public struct ParameterNames
        {
            public const string SubpixelPrecisionOfLineProfiles = "SubpixelPrecisionOfLineProfiles";
            public const string LineExtensionFactor = "LineExtensionFactor";
            public const string PinHeightFactor = "PinHeightFactor";
        }

        public class FindPadModelAlgorithmParameters : AlgorithmParameters
        {
            public FindPadModelAlgorithmParameters()
            {
                // The default types matter: the getters unbox to exactly double, float and float,
                // so a value of another numeric type stored under a key makes its getter throw
                // InvalidCastException.
                Parameters.Add(ParameterNames.SubpixelPrecisionOfLineProfiles, 8.0);
                Parameters.Add(ParameterNames.LineExtensionFactor, 9.22f);
                Parameters.Add(ParameterNames.PinHeightFactor, 3.0f);
            }
            /// <summary>
            /// Used as the number of profile samples per unit of line length: positions are turned
            /// into profile indices by multiplying by it, and the pad check window spans this many
            /// samples on either side.
            /// </summary>
            public double SubpixelPrecisionOfLineProfiles
            {
                get { return (double)Parameters[ParameterNames.SubpixelPrecisionOfLineProfiles]; }
                set { UpdateParameter(ParameterNames.SubpixelPrecisionOfLineProfiles, value); }
            }

            public float LineExtensionFactor
            {
                get { return (float)Parameters[ParameterNames.LineExtensionFactor]; }
                set { UpdateParameter(ParameterNames.LineExtensionFactor, value); }
            }

            public float PinHeightFactor
            {
                get { return (float)Parameters[ParameterNames.PinHeightFactor]; }
                set { UpdateParameter(ParameterNames.PinHeightFactor, value); }
            }
        }

        #endregion


        #region Intern Fields

        /// <summary>
        /// A single instance lives for the whole algorithm; OnInitInstance passes it to the base
        /// class and the Parameters property exposes it.
        /// </summary>
        FindPadModelAlgorithmParameters parameters = new FindPadModelAlgorithmParameters();

        /// <summary>
        /// temporarily values
        /// </summary>
		float deltaX, deltaY;
		float length;

        /// <summary>
        /// temporarily values
        /// </summary>
        float deltaXNormed, deltaYNormed;
        #endregion

        #region Life Cycle

        /// <summary>
        /// Standard constructor
        /// </summary>
        public FindPadModelAlgorithm() : base()
        {
        }

        #endregion


        #region IAlgorithm implementations

        /// <summary>
        /// Intialisation of all DataItems
        /// </summary>
        protected override void OnInitInstance()
        {
            // Add Algorithm Inputs
            Inputs.Add(DataNames.InputImage, new DataItem(typeof(IplImage)));
            // Each registered type matches the cast used in the corresponding property, so a
            // mismatch here would only show up as a cast failure when the property is read.
            Inputs.Add(DataNames.InputStartX, new DataItem(typeof(float)));
            Inputs.Add(DataNames.InputStartY, new DataItem(typeof(float)));
            Inputs.Add(DataNames.InputEndX, new DataItem(typeof(float)));
            Inputs.Add(DataNames.InputEndY, new DataItem(typeof(float)));
            Inputs.Add(DataNames.InputPinHeight, new DataItem(typeof(float)));

            // Add Algorithm Outputs
            Outputs.Add(DataNames.OutputStartPointX, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputStartPointY, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputEndPointX, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputEndPointY, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputNumberOfPads, new DataItem(typeof(int)));
            Outputs.Add(DataNames.OutputDistance, new DataItem(typeof(double)));
            Outputs.Add(DataNames.OutputSuccess, new DataItem(typeof(bool)));
            Outputs.Add(DataNames.OutputPadPositions, new DataItem(typeof(List<CvPoint2D32f>)));

            // Initializing parameters
            // These parameters must be initialized when you implement your own algorithm
            this.algorithmParameters = parameters;
        }

        /// <summary>
        /// General Implementation
        /// </summary>
        protected override void OnExecute()
        {
			// Cleared first so that any exception thrown later in the run leaves the success flag
			// false.
			OutputSuccess = false;

            // Extend the line to ensure that the whole row is included
            float extStartX, extStartY, extEndX, extEndY;
            // Each end moves outward by LineExtensionFactor units along the line, so pads at or
            // just beyond the given end points still lie inside the measured profile.
            ExtendLine(InputStartX, InputStartY, InputEndX, InputEndY, out extStartX, out extStartY, out extEndX, out extEndY);

            // Measure grayscale profile with half the width of a pin
            float halfWidth = InputPinHeight * parameters.PinHeightFactor * 0.25f;
			// The band half-width is InputPinHeight × PinHeightFactor × 0.25; for example a pin
			// height of 4 with the default factor 3 gives 3.0.
			double[] profile = MeasureProjection(extStartX, extStartY, extEndX, extEndY, halfWidth);

            // Find the crossings of the profile with its mean
			bool condition;
			double mean;
			// The mean returned here is the reference level for all later interval checks, and the
			// crossings are treated as profile indices by the helpers below.
			List<double> crossings = FindPinModelAlgorithm.FindCrossings(profile, out condition, out mean);

            // Apply backwards check to remove some erroneous crossings
			List<double> recheckedCrossings = RecheckCrossings(profile, crossings, mean);

            // Should the computation be started at a different index?
			int startIndex = GetStartIndex(profile, recheckedCrossings, mean);
			// Replaces the flag from FindCrossings with the result of the first-interval test, so
			// only GetStartIndex decides what CalculateLocalMaximaOutOfCrossings receives.
			condition = startIndex > 0;

            // Calculate local maxima
            List<double> localMaxima = FindPinModelAlgorithm.CalculateLocalMaximaOutOfCrossings(recheckedCrossings, condition, parameters.SubpixelPrecisionOfLineProfiles);

            // Calculate the positions of the maxima. These positions are the found positions of pads
			List<CvPoint2D32f> positions = FindPinModelAlgorithm.CalculatePositionsOfLocalMaxima(localMaxima, extStartX, extStartY, extEndX, extEndY, profile.Length, parameters.SubpixelPrecisionOfLineProfiles);

            // Calculate the distances between the positions of the pads and find the median
            List<double> padDistances = CalculateDistances(positions);
            // The median spacing is used rather than the mean so that a single missing or spurious
            // pad barely changes it.
            double median = BaseFunctions.Median(padDistances);

            // Delete outliers
            List<CvPoint2D32f> cleanedPositions = DeleteOutliersByDistance(median, padDistances, positions);

            // And repeat for the case without outliers
            padDistances = CalculateDistances(cleanedPositions);
            // Recomputed from the cleaned list so that removed positions no longer affect the
            // spacing; the code indexes cleanedPositions[0] and assumes at least one position
            // survived cleaning.
            median = BaseFunctions.Median(padDistances);
            int lastIndex = cleanedPositions.Count - 1;
            // The straight-line span from the first to the last kept pad; divided by the median
            // spacing it gives the number of intervals between pads.
            double length = BaseFunctions.Distance(cleanedPositions[0],cleanedPositions[lastIndex]);

            // Repeat measurement with "cleaned" endpoints - just in case the points of termination have changed
            profile = MeasureProjection(cleanedPositions[0].X, cleanedPositions[0].Y, cleanedPositions[lastIndex].X, cleanedPositions[lastIndex].Y, halfWidth);

            // Recheck the determined positions against the local grayscale profile
            int[] numberOfPads = new int[3];
            // Index 0 holds the rounded pad count, index 1 one interval more and index 2 one
            // interval less, matching the offsets 0, 1 and −1 passed below.
            double[] meanDistance = new double[3];
            List<CvPoint2D32f>[] padPositions = new List<CvPoint2D32f>[3];
            double[] means = new double[3];
            // Each call fits an evenly spaced row between the cleaned end points and returns how
            // much profile brightness falls under that row, which makes the three candidates
            // comparable.
            means[0] = RecheckPadsAgainstGrayProfile(median, length, profile, 0, cleanedPositions[0], cleanedPositions[lastIndex], out numberOfPads[0], out meanDistance[0], out padPositions[0]);
            means[1] = RecheckPadsAgainstGrayProfile(median, length, profile, 1, cleanedPositions[0], cleanedPositions[lastIndex], out numberOfPads[1], out meanDistance[1], out padPositions[1]);
            means[2] = RecheckPadsAgainstGrayProfile(median, length, profile, -1, cleanedPositions[0], cleanedPositions[lastIndex], out numberOfPads[2], out meanDistance[2], out padPositions[2]);
            // The strict comparison keeps the earlier index on ties, so the unchanged count wins
            // over +1 and −1; since max starts at 0, index 0 is also chosen when every score is
            // zero or below.
            double max = 0;
            int maxIndex = 0;
            for(int i=0; i<means.Length;i++)
            {
                if(means[i] > max)
                {
                    max = means[i];
                    maxIndex = i;
                }
            }

			// The end points come from the cleaned positions, not from the fitted row, so they
			// stay the same whichever count wins.
			OutputStartPointX = cleanedPositions[0].X;
			OutputStartPointY = cleanedPositions[0].Y;
			OutputEndPointX = cleanedPositions[lastIndex].X;
			OutputEndPointY = cleanedPositions[lastIndex].Y;

			// All three result outputs come from the same winning index, keeping the count,
			// spacing and position list consistent with one another.
			OutputNumberOfPads = numberOfPads[maxIndex];
			OutputDistance = meanDistance[maxIndex];
			OutputPadPositions = padPositions[maxIndex];

			OutputSuccess = true;
		}

        #endregion

        #region Intern algorithms

        /// <summary>
        /// Measure projection profile. Calculates a mean profile from several parallel measurements
        /// </summary>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        /// <param name="halfWidth"></param>
        /// <returns></returns>
        private double[] MeasureProjection(float startX, float startY, float endX, float endY, float halfWidth)
        {
            // Convert.ToInt32 rounds half to even, so a half-width of 2.5 becomes 2 and 3.5
            // becomes 4.
            int w = Convert.ToInt32(halfWidth);

            // Special case, if width equals 0
            if (w <= 0)
            {
                // With no band, a single centre profile is returned and no averaging takes place.
                return PadRowAnalysisAlgorithm.GetLineProfile2(InputImage, startX, startY, endX, endY, parameters.SubpixelPrecisionOfLineProfiles);
            }

            // Calculate the orthogonal vector for the upper and lower lines
            CvPoint2D32f startPoint = new CvPoint2D32f(startX, startY);
            CvPoint2D32f endPoint = new CvPoint2D32f(endX, endY);
            CvPoint2D32f orth = endPoint - startPoint;
            // Half the distance is used as the divisor, so the perpendicular step computed below
            // is two units long rather than one.
            float length = (float)BaseFunctions.Distance(startPoint, endPoint) * 0.5f;
            float orthVectorX = orth.X / length;
            float orthVectorY = orth.Y / length;
            // Rotating the direction (x, y) to (−y, x) gives the perpendicular, so lines are
            // shifted sideways and never along the line.
            CvPoint2D32f orthVector = new CvPoint2D32f(-orthVectorY, orthVectorX);

            // Calculate the number of lines
            int numberOfLines = 2 * w + 2;
            // For w = 3 there are 8 slots; the pairs fill slots 0–7 with up lines at 1–4 steps and
            // down lines at 1–4 steps, and the last slot is then overwritten with the centre line.
            CvPoint2D32f[] startPoints = new CvPoint2D32f[numberOfLines];
            CvPoint2D32f[] endPoints = new CvPoint2D32f[numberOfLines];

            CvPoint2D32f upStart = startPoint;
            CvPoint2D32f upEnd = endPoint;
            CvPoint2D32f downStart = startPoint;
            CvPoint2D32f downEnd = endPoint;

            // Shifts accumulate, so the k-th pair lies k steps to each side of the centre line.
            for (int i = 0; i < numberOfLines - 1; i += 2)
            {
                upStart += orthVector;
                upEnd += orthVector;
                startPoints[i] = upStart;
                endPoints[i] = upEnd;

                downStart -= orthVector;
                downEnd -= orthVector;
                startPoints[i+1] = downStart;
                endPoints[i+1] = downEnd;   
            }
            startPoints[numberOfLines - 1] = startPoint;
            endPoints[numberOfLines - 1] = endPoint;

            double[] profile = new double[] { 0 };
            for (int i = 0; i < startPoints.Length; i++)
            {
                double[] p = PadRowAnalysisAlgorithm.GetLineProfile2(InputImage, startPoints[i].X, startPoints[i].Y, endPoints[i].X, endPoints[i].Y, parameters.SubpixelPrecisionOfLineProfiles);
                // The first profile fixes the output length and every later profile is cut or
                // zero-padded to it, because Add only writes as many elements as the second array
                // holds.
                if (i == 0)
                {
                    profile = new double[p.Length];
                }
                else
                {
                    // Line profiles can differ in length by a sample or so after rounding, and
                    // trailing samples are dropped to match.
                    if (p.Length > profile.Length)
                    {
                        int delta = p.Length - profile.Length;
                        List<double> list = new List<double>(p);
                        for (int j = 0; j < delta; j++)
                        {
                            list.RemoveAt(list.Count - 1);
                        }
                        p = list.ToArray();
                    }
                    else if (p.Length < profile.Length)
                    {
                        int delta = profile.Length - p.Length;
                        List<double> list = new List<double>(p);
                        for (int j = 0; j < delta; j++)
                        {
                            list.Add(0);
                        }
                        p = list.ToArray();
                    }
                }
                Add(ref profile, p);
            }

            // Dividing by the slot count gives the plain average over all lines, zero-padded tails
            // included.
            double fac = 1.0 / numberOfLines;
            for (int i = 0; i < profile.Length; i++)
            {
                profile[i] *= fac;
            }

            return profile;
        }
        /// <summary>
        /// Adds b into a element by element over b's length; a must be at least as long as b, which
        /// MeasureProjection ensures by equalising lengths first.
        /// </summary>
        private void Add(ref double[] a, double[] b)
        {
            for (int i = 0; i < b.Length; i++)
            {
                a[i] += b[i];
            }
        }
        /// <summary>
        /// The algorithm extends the line on both sides by the repeated linear extension laws
        /// </summary>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        /// <param name="extStartX"></param>
        /// <param name="extStartY"></param>
        /// <param name="extEndX"></param>
        /// <param name="extEndY"></param>
        private void ExtendLine(float startX, float startY, float endX, float endY, out float extStartX, out float extStartY, out float extEndX, out float extEndY)
        {
            // delta values
            float deltaX = endX - startX;
            float deltaY = endY - startY;

            // line length
            float length = (float)BaseFunctions.Distance(new CvPoint2D32f(startX, startY), new CvPoint2D32f(endX, endY));

            // calculate normed deltas
            float deltaXNormed = deltaX * parameters.LineExtensionFactor / length;
            // The direction vector is scaled to a length of LineExtensionFactor; for example a
            // line from (0,0) to (30,40) of length 50 with factor 9.22 gives a shift of (5.532,
            // 7.376) at each end. If start and end coincide, 0/0 makes every result NaN.
            float deltaYNormed = deltaY * parameters.LineExtensionFactor / length;

            // The start moves backwards and the end forwards by the same vector, so the midpoint
            // of the line stays where it was.
            extStartX = startX - deltaXNormed;
            extStartY = startY - deltaYNormed;
            extEndX = endX + deltaXNormed;
            extEndY = endY + deltaYNormed;
        }

        /// <summary>
        /// Recheck the crossings with regard to the mean on the intervals.
        /// If the mean is decreasing, then the interval-starting crossing is left out.
        /// If it is increasing, the interval-ending crossing is deleted.
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="mean"></param>
        /// <param name="crossings"></param>
        /// <returns></returns>
        private List<double> RecheckCrossings(double[] profile, List<double> crossings, double mean)
        {
            // With no crossings an empty list is returned, and the later steps then have no
            // positions to work with.
            List<double> ret = new List<double>();
            if (crossings.Count == 0)
            {
                return ret;
            }
            bool above = false;
            // Crossings are rounded to profile indices; the interval mean covers both end samples
            // inclusively, so crossings at 4 and 9 average six samples.
            int startIndex = Convert.ToInt32(crossings[0]);
            int endIndex = Convert.ToInt32(crossings[1]);
            int count = endIndex - startIndex+1;
            double intervalMean = BaseFunctions.Mean(profile, startIndex, count);
            if (intervalMean > mean)
            {
                above = true;
            }
            ret.Add(crossings[0]);
            // Each interval between crossings[i−1] and crossings[i] is compared with the overall
            // mean, and the flag remembers whether the previous interval lay above it, which
            // changes what is appended when two above-mean intervals meet.
            for (int i = 2; i < crossings.Count; i++)
            {
                startIndex = Convert.ToInt32(crossings[i - 1]);
                endIndex = Convert.ToInt32(crossings[i]);
                count = endIndex - startIndex + 1;
                intervalMean = BaseFunctions.Mean(profile, startIndex, count);
                if (intervalMean > mean)
                {
                    if (above == true) // Both intervals are above
                    {
                        ret.Add(crossings[i - 1]);
                        above = true;
                    }
                    else
                    {
                        above = true;
                    }
                }
                else
                {
                    // Interval below mean
                    above = false;
                }
                ret.Add(crossings[i - 1]);
            }
            // The first and last crossings are always kept whatever their intervals look like.
            ret.Add(crossings[crossings.Count - 1]);

            return ret;
        }

        /// <summary>
        /// Get begin Index
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="crossings"></param>
        /// <param name="mean"></param>
        /// <returns></returns>
        private int GetStartIndex(double[] profile, List<double> crossings, double mean)
        {
            // Returns 1 only when there are more than two crossings and the first interval
            // averages below the profile mean; otherwise it returns 0.
            int startIndex = 0;
            if (crossings.Count > 2)
            {
                int i = Convert.ToInt32(crossings[0]);
                int j = Convert.ToInt32(crossings[1]);
                int count = j - i + 1;
                double intervalMean = BaseFunctions.Mean(profile, i, count);
                if (intervalMean < mean)
                {
                    startIndex = 1;
                }
            }
            return startIndex;
        }

        /// <summary>
        /// Calculate a distance list of the crossing list. Consider the pixel subsample factor.
        /// </summary>
        /// <param name="crossings"></param>
        /// <param name="startIndex"></param>
        /// <returns>distance list</returns>
        private List<double> CalculateDistances(List<double> crossings, int startIndex)
        {
            List<double> distanceList = new List<double>();
            // Takes every second gap starting after startIndex and multiplies it by the precision;
            // crossings [2, 5, 9, 12] with start index 0 and precision 8 give 24 and 24.
            for (int i = startIndex + 1; i < crossings.Count; i += 2)
            {
                double dist = (crossings[i] - crossings[i - 1]) * parameters.SubpixelPrecisionOfLineProfiles;
                distanceList.Add(dist);
            }
            return distanceList;
        }
        /// <summary>
        /// Returns the Euclidean gaps between consecutive positions, so n positions give n−1
        /// distances, and fewer than two positions give an empty list.
        /// </summary>
        private List<double> CalculateDistances(List<CvPoint2D32f> positions)
        {
            List<double> ret = new List<double>();
            for (int i = 1; i < positions.Count; i++)
            {
                double dist = BaseFunctions.Distance(positions[i], positions[i - 1]);
                ret.Add(dist);
            }
            return ret;
        }

        /// <summary>
        /// Clean outliers in the calculated distances.
		/// Maximum possible deviation above the median is 10 %.
        /// </summary>
        /// <param name="median"></param>
        /// <param name="padDistances"></param>
        /// <param name="positions"></param>
        /// <returns>cleaned Positions</returns>
        private List<CvPoint2D32f> DeleteOutliersByDistance(double median, List<double> padDistances, List<CvPoint2D32f> positions)
        {
            List<CvPoint2D32f> cleanedPositions = new List<CvPoint2D32f>();
            // A distance is kept when it lies strictly between 10 % and 110 % of the median; for a
            // median of 20 that is above 2 and below 22.
            double min = 0.1 * median;
            double max = 1.1 * median;
            cleanedPositions = new List<CvPoint2D32f>();
            List<bool> keep = new List<bool>();
            foreach (double t in padDistances)
            {
                double d = (double)t;
                if (d > min && d < max)
                {
                    keep.Add(true);
                }
                else
                {
                    keep.Add(false);
                }
            }
            // Position i is kept when either neighbouring distance, i−1 or i, is kept. With
            // distances [20, 30, 35, 20] the flags are [T, F, F, T], so only position 2 is
            // dropped, because both of its distances fail.
            if (keep[0] == true)
            {
                cleanedPositions.Add(positions[0]);
            }

            for (int i = 1; i < padDistances.Count; i++)
            {
                if (keep[i] == true || keep[i - 1] == true)
                {
                    cleanedPositions.Add(positions[i]);
                }
            }
            // The last position has only the final distance as a neighbour, so it is kept exactly
            // when that distance is kept.
            if (keep[padDistances.Count - 1] == true)
            {
                cleanedPositions.Add(positions[padDistances.Count]);
            }
            return cleanedPositions;
        }

        /// <summary>
        /// Recheck the pads against the centered grayscale profile
        /// - i.e. the grayscale variation along the vector connecting the two end points
        /// Consider additionally the profile subsample precision
        /// The profile is weighted with ranges around the calculated pad positions and averaged
        /// </summary>
        /// <param name="median"></param>
        /// <param name="length"></param>
        /// <param name="profile"></param>
        /// <param name="padNumberOffset"></param>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="numberOfPads"></param>
        /// <param name="meanDistance"></param>
        /// <param name="padPositions"></param>
        private double RecheckPadsAgainstGrayProfile(double median, double length, double[] profile, int padNumberOffset, CvPoint2D32f startPoint, CvPoint2D32f endPoint, out int numberOfPads, out double meanDistance, out List<CvPoint2D32f> padPositions)
        {
            // The pad count and spacing are fitted first, and the evenly spaced row is then built
            // from startPoint towards endPoint.
            CalculateNumberOfPadsAndMeanDistance(median, length, padNumberOffset, out numberOfPads, out meanDistance);
            padPositions = CalculatePadPositions(meanDistance, length, numberOfPads, startPoint, endPoint);


            // The mask starts at zero and becomes 255 in a window around each fitted pad, so the
            // score counts only profile samples near the pads.
            double[] compareProfile = new double[profile.Length];
            for (int i = 0; i < padPositions.Count; i++)
            {
                double dist = BaseFunctions.Distance(padPositions[i], startPoint);
                // Distance from the start times the precision gives the profile index: with
                // precision 8 a pad 12.5 units from the start maps to index 100 and covers indices
                // 92 to 108.
                int pos = Convert.ToInt32(dist * parameters.SubpixelPrecisionOfLineProfiles);
                int delta = (int)parameters.SubpixelPrecisionOfLineProfiles;
                int s = pos - delta;
                int e = pos + delta;
                // Clamping keeps the window inside the profile; a pad lying entirely past the end
                // leaves s above e, so the loop writes nothing.
                if (s < 0)
                {
                    s = 0;
                }
                if (e > profile.Length - 1)
                {
                    e = profile.Length - 1;
                }
                for (int j = s; j <= e; j++)
                {
                    compareProfile[j] = 255;
                }
            }

            // The mean of profile × mask is larger when bright samples coincide with the fitted
            // pads, and this value is what OnExecute compares across the three offsets.
            return BaseFunctions.Mean(BaseFunctions.Mult(profile, compareProfile));
        }
        /// <summary>
        /// For length 100 and median 20 the rounded ratio is 5 intervals; offset 0 gives 6 pads at
        /// 20, +1 gives 7 pads at about 16.67, and −1 gives 5 pads at 25.
        /// </summary>
        private void CalculateNumberOfPadsAndMeanDistance(double median, double length, int numberOffset, out int numberOfPads, out double meanDistance)
        {
            meanDistance = 0;
            numberOfPads = 0;

            // A non-positive median leaves zero pads and zero distance, which later produces an
            // empty position list.
            if (median <= 0)
            {
                return;
            }

            // Convert.ToInt32 rounds half to even, so a ratio of 4.5 gives 4 intervals before the
            // offset is added.
            double temp = length / median;
            numberOfPads = Convert.ToInt32(temp) + numberOffset;

            temp = numberOfPads;
            if (temp <= 0)
            {
                numberOfPads = 0;
                return;
            }
            // The spacing divides the whole length evenly by the interval count, and one is added
            // afterwards because n intervals need n+1 pads.
            meanDistance = length / temp;
            numberOfPads = numberOfPads + 1;
        }
        private List<CvPoint2D32f> CalculatePadPositions(double meanDistance, double length, int numberOfPads, CvPoint2D32f startPoint, CvPoint2D32f endPoint)
        {
            // Each step is meanDistance/length of the full start-to-end vector, so after
            // numberOfPads−1 steps the last pad lands on endPoint whenever meanDistance ×
            // intervals equals length.
            float normedLength = (float)(meanDistance / length);
            float deltaX = (endPoint.X - startPoint.X) * normedLength;
            float deltaY = (endPoint.Y - startPoint.Y) * normedLength;

            List<CvPoint2D32f> padPositions = new List<CvPoint2D32f>();
            CvPoint2D32f pos = startPoint;
            // The first pad is placed at startPoint itself, and a count of zero returns an empty
            // list.
            for (int i = 0; i < numberOfPads; i++)
            {
                padPositions.Add(pos);
                pos.X += deltaX;
                pos.Y += deltaY;
            }
            return padPositions;
        }
        #endregion
    }
}
