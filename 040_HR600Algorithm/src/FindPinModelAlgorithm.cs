using System;
using System.Collections.Generic;
using System.Linq;
using DorviTro.Algorithms;
using OpenCvSharp;
using EvdeNo.MotionControl;

namespace HR600Algorithm
{

	/// <summary>
	/// Finds a row of pins along a drawn line. It samples a profile along a slightly extended line
	/// and takes the peaks as pins. It then estimates the pitch robustly, drops peaks that are off
	/// the pitch grid, and reports the first and last pin with an evenly spaced row between them.
	/// </summary>
	public class FindPinModelAlgorithm : Algorithm
	{

		#region definition of data names

		public struct DataNames
		{
			public const string InputImage = "InputImage";
			public const string InputStartX = "InputStartX";
			public const string InputStartY = "InputStartY";
			public const string InputEndX = "InputEndX";
			public const string InputEndY = "InputEndY";
			public const string OutputStartPointX = "OutputStartPointX";
			public const string OutputStartPointY = "OutputStartPointY";
			public const string OutputEndPointX = "OutputEndPointX";
			public const string OutputEndPointY = "OutputEndPointY";
			public const string OutputNumberOfPins = "OutputNumberOfPins";
			public const string OutputDistance = "OutputDistance";
			public const string OutputSuccess = "OutputSuccess";
			public const string OutputPinPositions = "OutputPinPositions";
		}

		#endregion

		#region definition of parameter names

		public struct ParameterNames
		{
			public const string SubpixelPrecisionOfLineProfiles = "SubpixelPrecisionOfLineProfiles";
			public const string LineExtensionFactor = "LineExtensionFactor";
			public const string OutlierPercentageForMeanDistance = "OutlierPercentageForMeanDistance";
			public const string CuttingMode = "CuttingMode";
			public const string LocalMeanWindowWidth = "LocalMeanWindowWidth";
		}

		#endregion

		public class FindPinModelAlgorithmParameters : AlgorithmParameters
		{
			public FindPinModelAlgorithmParameters()
			{
				// The getters unbox with exact types, so stored values must stay double, float,
				// double, CuttingModeType and int. The f on 0.07f is required.
				this.Parameters.Add(ParameterNames.SubpixelPrecisionOfLineProfiles, 8.0);
				this.Parameters.Add(ParameterNames.LineExtensionFactor, 0.07f);
				this.Parameters.Add(ParameterNames.OutlierPercentageForMeanDistance, 20.0);
				this.Parameters.Add(ParameterNames.CuttingMode, CuttingModeType.GlobalMean);
				this.Parameters.Add(ParameterNames.LocalMeanWindowWidth, 10);
			}

			public double SubpixelPrecisionOfLineProfiles
			{
				get { return (double)(this.Parameters[ParameterNames.SubpixelPrecisionOfLineProfiles]); }
				set { this.UpdateParameter(ParameterNames.SubpixelPrecisionOfLineProfiles, value); }
			}

			public float LineExtensionFactor
			{
				get { return (float)(this.Parameters[ParameterNames.LineExtensionFactor]); }
				set { this.UpdateParameter(ParameterNames.LineExtensionFactor, value); }
			}

			public double OutlierPercentageForMeanDistance
			{
				get { return (double)(this.Parameters[ParameterNames.OutlierPercentageForMeanDistance]); }
				set { this.UpdateParameter(ParameterNames.OutlierPercentageForMeanDistance, value); }
			}

			public CuttingModeType CuttingMode
			{
				get { return (CuttingModeType)(this.Parameters[ParameterNames.CuttingMode]); }
				set { this.UpdateParameter(ParameterNames.CuttingMode, value); }
			}

			public int LocalMeanWindowWidth
			{
				get { return (int)(this.Parameters[ParameterNames.LocalMeanWindowWidth]); }
				set { this.UpdateParameter(ParameterNames.LocalMeanWindowWidth, value); }
			}

		}

		public enum CuttingModeType { GlobalMean, LocalMean };

		#region fields

		private int localMeanWindowWidth;
		private FindPinModelAlgorithmParameters parameters = new FindPinModelAlgorithmParameters();

		#endregion

		#region parameter

		public FindPinModelAlgorithmParameters Parameters
		{
			get { return this.parameters; }
		}

		#endregion

		#region inputs and outputs

		public IplImage InputImage
		{
			get { return ((DataItem)this.Data.Inputs[DataNames.InputImage]).Item as IplImage; }
			set { ((DataItem)this.Data.Inputs[DataNames.InputImage]).Item = value; }
		}
		public float InputStartX
		{
			get { return (float)((DataItem)this.Data.Inputs[DataNames.InputStartX]).Item; }
			set { ((DataItem)this.Data.Inputs[DataNames.InputStartX]).Item = value; }
		}
		public float InputStartY
		{
			get { return (float)((DataItem)this.Data.Inputs[DataNames.InputStartY]).Item; }
			set { ((DataItem)this.Data.Inputs[DataNames.InputStartY]).Item = value; }
		}
		public float InputEndX
		{
			get { return (float)((DataItem)this.Data.Inputs[DataNames.InputEndX]).Item; }
			set { ((DataItem)this.Data.Inputs[DataNames.InputEndX]).Item = value; }
		}
		public float InputEndY
		{
			get { return (float)((DataItem)this.Data.Inputs[DataNames.InputEndY]).Item; }
			set { ((DataItem)this.Data.Inputs[DataNames.InputEndY]).Item = value; }
		}

		public float OutputStartPointX
		{
			get { return (float)((DataItem)this.Data.Outputs[DataNames.OutputStartPointX]).Item; }
			private set { ((DataItem)this.Data.Outputs[DataNames.OutputStartPointX]).Item = value; }
		}
		public float OutputStartPointY
		{
			get { return (float)((DataItem)this.Data.Outputs[DataNames.OutputStartPointY]).Item; }
			private set { ((DataItem)this.Data.Outputs[DataNames.OutputStartPointY]).Item = value; }
		}
		public float OutputEndPointX
		{
			get { return (float)((DataItem)this.Data.Outputs[DataNames.OutputEndPointX]).Item; }
			private set { ((DataItem)this.Data.Outputs[DataNames.OutputEndPointX]).Item = value; }
		}
		public float OutputEndPointY
		{
			get { return (float)((DataItem)this.Data.Outputs[DataNames.OutputEndPointY]).Item; }
			private set { ((DataItem)this.Data.Outputs[DataNames.OutputEndPointY]).Item = value; }
		}
		public int OutputNumberOfPins
		{
			get { return (int)((DataItem)this.Data.Outputs[DataNames.OutputNumberOfPins]).Item; }
			private set { ((DataItem)this.Data.Outputs[DataNames.OutputNumberOfPins]).Item = value; }
		}
		public double OutputDistance
		{
			get { return (double)((DataItem)this.Data.Outputs[DataNames.OutputDistance]).Item; }
			private set { ((DataItem)this.Data.Outputs[DataNames.OutputDistance]).Item = value; }
		}
		public bool OutputSuccess
		{
			get { return (bool)((DataItem)this.Data.Outputs[DataNames.OutputSuccess]).Item; }
			private set { ((DataItem)this.Data.Outputs[DataNames.OutputSuccess]).Item = value; }
		}
		public List<CvPoint2D32f> OutputPinPositions
		{
			get { return ((DataItem)this.Data.Outputs[DataNames.OutputPinPositions]).Item as List<CvPoint2D32f>; }
			private set { ((DataItem)this.Data.Outputs[DataNames.OutputPinPositions]).Item = value; }
		}

		#endregion

		#region initialisation

		/// <summary>
		/// The input and output accessors index these names, so this must run before they are used.
		/// </summary>
		protected override void OnInitInstance()
		{
			this.Inputs.Add(DataNames.InputImage, new DataItem(typeof(IplImage)));
			this.Inputs.Add(DataNames.InputStartX, new DataItem(typeof(float)));
			this.Inputs.Add(DataNames.InputStartY, new DataItem(typeof(float)));
			this.Inputs.Add(DataNames.InputEndX, new DataItem(typeof(float)));
			this.Inputs.Add(DataNames.InputEndY, new DataItem(typeof(float)));
			this.Outputs.Add(DataNames.OutputStartPointX, new DataItem(typeof(float)));
			this.Outputs.Add(DataNames.OutputStartPointY, new DataItem(typeof(float)));
			this.Outputs.Add(DataNames.OutputEndPointX, new DataItem(typeof(float)));
			this.Outputs.Add(DataNames.OutputEndPointY, new DataItem(typeof(float)));
			this.Outputs.Add(DataNames.OutputNumberOfPins, new DataItem(typeof(int)));
			this.Outputs.Add(DataNames.OutputDistance, new DataItem(typeof(double)));
			this.Outputs.Add(DataNames.OutputSuccess, new DataItem(typeof(bool)));
			this.Outputs.Add(DataNames.OutputPinPositions, new DataItem(typeof(List<CvPoint2D32f>)));
			this.algorithmParameters = this.parameters;
		}

		#endregion

		#region execution

		protected override void OnExecute()
		{
			// Outputs start as the input line and as failure, so an early return still leaves them
			// defined.
			this.OutputStartPointX = this.InputStartX;
			this.OutputStartPointY = this.InputStartY;
			this.OutputEndPointX = this.InputEndX;
			this.OutputEndPointY = this.InputEndY;
			OutputSuccess = false;

			// extend search direction
			float startX;
			float startY;
			float endX;
			float endY;
			StartAndEndPointExtension(InputStartX, InputStartY, InputEndX, InputEndY, out startX, out startY, out endX, out endY);

			double[] profile = PadRowAnalysisAlgorithm.GetLineProfile2(this.InputImage, startX, startY, endX, endY, this.parameters.SubpixelPrecisionOfLineProfiles);

			// calculate extremals (threshold: mean value)	
			List<double> localMaxima;
			double mean;
			switch (this.parameters.CuttingMode)
			{
				case CuttingModeType.GlobalMean:
					localMaxima = FindLocalMaximaOfProfile(profile, this.parameters.SubpixelPrecisionOfLineProfiles, out mean);
					break;
				case CuttingModeType.LocalMean:
					localMaxima = FindLocalMaximaOfProfileLocalMean(profile);
					break;
				default:
					localMaxima = new List<double>();
					break;
			}

			// calculate possible start, end and center positions (subpixel)
			List<CvPoint2D32f> positions = CalculatePositionsOfLocalMaxima(localMaxima, startX, startY, endX, endY, profile.Length, this.parameters.SubpixelPrecisionOfLineProfiles);

			// With fewer than two peaks there is no spacing, and pin count and positions are not
			// written.
			if (positions.Count < 2)
			{
				OutputSuccess = false;
				return;
			}
			// Success is set before steps that can throw; the throw below resets it first.
			OutputSuccess = true;

			// calculate mean distance
			double meanDistance = this.CalculateMeanDistance2(positions);
			// delete outliers
			List<CvPoint2D32f> usedPositions = DeleteGridOutliers(positions, meanDistance);

			CvPoint2D32f startPoint;
			CvPoint2D32f endPoint;
			FindStartAndEndPoint(usedPositions, meanDistance, out startPoint, out endPoint);
			// Catches the (-1, -1) marker left by FindStartAndEndPoint.
			if (startPoint.X < 0 || startPoint.Y < 0 || endPoint.X < 0 || endPoint.Y < 0)
			{
				this.OutputSuccess = false;
				throw new Exception("Start or end point is not valid");
			}

			int numberOfPins;
			double distance;
			RecalculateDistanceAndNumberOfPins(startPoint, endPoint, meanDistance, out distance, out numberOfPins);

			this.OutputStartPointX = startPoint.X;
			this.OutputStartPointY = startPoint.Y;
			this.OutputEndPointX = endPoint.X;
			this.OutputEndPointY = endPoint.Y;

			this.OutputNumberOfPins = numberOfPins;
			this.OutputDistance = distance;
			this.OutputPinPositions = RecalculatePinPositions(startPoint, endPoint, distance, numberOfPins);
		}

		/// <summary>
		/// extends the pad model search line in both directions
		/// </summary>
		/// <param name="startX"></param>
		/// <param name="startY"></param>
		/// <param name="endX"></param>
		/// <param name="endY"></param>
		/// <param name="extStartX"></param>
		/// <param name="extStartY"></param>
		/// <param name="extEndX"></param>
		/// <param name="extEndY"></param>
		private void StartAndEndPointExtension(float startX, float startY, float endX, float endY, out float extStartX, out float extStartY, out float extEndX, out float extEndY)
		{
			// calculate extension vector (vec1 = vec0 * parameters.LineExtensionFactor)
			float deltaX = endX - startX;
			float deltaY = endY - startY;
			// Half the factor goes to each end, so the line grows by LineExtensionFactor in total:
			// a 100 px line at 0.07 gains 3.5 px per side.
			float plusX = deltaX * this.parameters.LineExtensionFactor * 0.5f;
			float plusY = deltaY * this.parameters.LineExtensionFactor * 0.5f;
			if (parameters.CuttingMode == CuttingModeType.LocalMean)
			{
				// calculate plus vec for local mean values
				float deltaVecLength = (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
				if (deltaVecLength > 0)
				{
					// Local-mean mode leaves out localMeanWindowWidth pixels at each profile end,
					// so each end is pushed out a further (LocalMeanWindowWidth + 1) pixels along
					// the unit direction. With the default 10 that is 11 px per side. The length
					// check avoids dividing by zero for a point-like line.
					plusX = plusX + (deltaX) * (parameters.LocalMeanWindowWidth + 1) / deltaVecLength;
					plusY = plusY + (deltaY) * (parameters.LocalMeanWindowWidth + 1) / deltaVecLength;
				}
			}
			extStartX = startX - plusX;
			extStartY = startY - plusY;
			extEndX = endX + plusX;
			extEndY = endY + plusY;
		}


		/// <summary>
		/// calculates the mean distance between all pin positions, given in positions, after having sorted out all outliers (on both sides of the distance distribution)
		/// </summary>
		/// <param name="positions"></param>
		/// <returns></returns>
		private double CalculateMeanDistance(List<CvPoint2D32f> positions)
		{
			List<double> distances = new List<double>();
			for (int i = 1; i < positions.Count; i++)
			{
				double offset = BaseFunctions.Distance(positions[i], positions[i - 1]);
				distances.Add(offset);
			}
			distances.Sort();

			// delete x outliers on both sides of the distribution
			int numberLeft = System.Convert.ToInt32(distances.Count * this.parameters.OutlierPercentageForMeanDistance / 200);
			int numberRight = distances.Count - numberLeft;
			double cumDist = 0;
			int numberIncluded = 0;
			for (int i = numberLeft; i < numberRight; i++)
			{
				cumDist += distances[i];
				numberIncluded++;
			}

			// An empty trimmed range gives 0 / 0, which is NaN.
			return cumDist / numberIncluded;
		}

		/// <summary>
		/// calculates mean distance
		/// </summary>
		/// <param name="positions">contain positions</param>
		/// <returns></returns>
		private double CalculateMeanDistance2(List<CvPoint2D32f> positions)
		{
			List<double> distances = new List<double>();
			for (int i = 1; i < positions.Count; i++)
			{
				double offset = BaseFunctions.Distance(positions[i], positions[i - 1]);
				distances.Add(offset);
			}

			// Positions are in profile order, so these are neighbour gaps. At least one exists
			// because OnExecute needs two peaks.
			return this.CalculateBestMean(distances);
		}

		/// <summary>
		/// writes image with red points on calculated locations
		/// </summary>
		/// <param name="path"></param>
		/// <param name="positions"></param>
		private void WriteTestImage(string path, List<CvPoint2D32f> positions)
		{
			IplImage image = this.InputImage.Clone();
			// OpenCV scalars are in BGR order, so (0, 0, 255) is red.
			CvScalar red = new CvScalar(0, 0, 255);
			for (int i = 0; i < positions.Count; i++)
			{
				int x = Convert.ToInt32(positions[i].X);
				int y = Convert.ToInt32(positions[i].Y);
				image.DrawMarker(x, y, red);
			}
			// The file name is appended to path as given, so a folder path needs a trailing
			// separator.
			image.SaveImage(path + @"PinModelTest.bmp");
			GC.KeepAlive(image);
		}

		/// <summary>
		/// calculates the maximum value and the mean value of the given value vector profil
		/// </summary>
		/// <param name="profil"></param>
		/// <param name="max"></param>
		/// <param name="mean"></param>
		private static void CalculateMaxAndMeanValueOfProfile(double[] profile, out double max, out double mean)
		{
			// max starts at 0, so an all-negative profile reports 0. An empty profile gives a NaN
			// mean.
			max = 0;
			mean = 0;
			for (int i = 0; i < profile.Length; i++)
			{
				if (profile[i] > max)
				{
					max = profile[i];
				}
				mean = mean + profile[i];
			}
			mean = mean / profile.Length;
		}

		/// <summary>
		/// calculates the local mean t(i) values for i in [localMeanWindowWidth, length - localMeanWindowWidth] and stores them in target vector localMean
		/// with t(i) = (1/(2*localMeanWindowWidth + 1))*(SUM k=i-localMeanWindowWidth to i+localMeanWindowWidth): v(k)
		/// attention: size of localMean matrix is shorter than values (2 * localMeanWindowWidth) to avoid boundary problems!
		/// </summary>
		/// <param name="values"></param>
		/// <param name="localMean"></param>
		private void CalculateLocalMeanValues(double[] values, out double[] localMean)
		{
			// calculate localMean values
			localMean = new double[values.Length - 2 * this.localMeanWindowWidth];
			// localMean[k] averages values[k .. k + 2W], the window centred on values[k + W], so
			// the result is 2W shorter. 10 values with W 2 give 6 means, the first covering
			// values[0..4]. Fewer than 2W values make the allocation throw.
			int counter = 0;
			int windowWidth = 2 * this.localMeanWindowWidth + 1;
			int boundaryRight = values.Length - this.localMeanWindowWidth;
			for (int i = this.localMeanWindowWidth; i < boundaryRight; i++)	// most secure way, if windowwidth has to be calculated new
			{
				// calc local Mean
				int j = i + this.localMeanWindowWidth;
				double mean = 0;
				for (int k = i - this.localMeanWindowWidth; k <= j; k++)
				{
					mean += values[k];
				}
				localMean[counter] = mean / windowWidth;
				counter++;
			}
		}

		/// <summary>
		/// calculates All local (subpixel) Maxima positions of given profil
		/// </summary>
		/// <param name="profil"></param>
		/// <returns></returns>
		public static List<double> FindLocalMaximaOfProfile(double[] profile, double subPixelPrecision, out double mean)
		{
			bool ignoreFirst;
			// find all points crossing mean value
			List<double> crossings = FindCrossings(profile, out ignoreFirst, out mean);

			// calculate all local maxima
			return CalculateLocalMaximaOutOfCrossings(crossings, ignoreFirst, subPixelPrecision);
		}

		/// <summary>
		/// calculates all crossings with local positions
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="ignoreFirst"></param>
		/// <returns></returns>
		public static List<double> FindCrossings(double[] profile, out bool ignoreFirst, out double mean)
		{
			mean = 0;
			List<double> crossings = new List<double>();
			bool last = false;
			ignoreFirst = false;
			// Fewer than two samples give no crossings and a mean of 0.
			if (profile.Length < 2)
			{
				return crossings;
			}

			double max;
			CalculateMaxAndMeanValueOfProfile(profile, out max, out mean);
			// The multiplier 0 makes the threshold exactly the mean. A crossing is placed halfway
			// between the two samples that straddle it, and a sample equal to the threshold never
			// switches state.
			double threshold = mean + (max - mean) * 0;
			// A profile starting above the threshold makes the first crossing a falling edge with
			// no rising partner, and ignoreFirst tells the pairing step to skip it.
			if (profile[0] > threshold)
			{
				last = true;
				ignoreFirst = true;
			}

			// calculate all local maxima
			for (int i = 1; i < profile.Length; i++)
			{
				if (last)
				{
					if (profile[i] < threshold)
					{
						crossings.Add(i - 0.5);
						last = false;
					}
				}
				else
				{
					if (profile[i] > threshold)
					{
						crossings.Add(i - 0.5);
						last = true;
					}
				}
			}
			return crossings;
		}


		/// <summary>
		/// calculates All local (subpixel) Maxima positions of given profil
		/// </summary>
		/// <param name="profil"></param>
		/// <returns></returns>
		private List<double> FindLocalMaximaOfProfileLocalMean(double[] profile)
		{
			List<double> crossings = new List<double>();
			bool last = false;
			bool ignoreFirst = false;

			// The window is set in pixels but applied to profile samples: 10 px at precision 8
			// gives 80 samples. CalculateLocalMeanValues reads this field, so it must be set
			// first.
			this.localMeanWindowWidth = Convert.ToInt32(this.parameters.LocalMeanWindowWidth * this.parameters.SubpixelPrecisionOfLineProfiles);

			// A profile shorter than one full window (161 samples with the defaults) yields no
			// peaks.
			if (profile.Length < 2 * this.localMeanWindowWidth + 1)
			{
				return new List<double>();
			}

			double[] localMean;
			this.CalculateLocalMeanValues(profile, out localMean);

			// calculate range
			int from = this.localMeanWindowWidth;
			int to = profile.Length - this.localMeanWindowWidth;

			// localMean[k] belongs to profile[k + localMeanWindowWidth], hence the offset index
			// here and in the loop. Crossings stay in full-profile indices, so they map to the
			// image with the same start point as the global path.
			if (profile[from] > localMean[0])
			{
				last = true;
				ignoreFirst = true;
			}

			// calculate all local maxima
			for (int i = from + 1; i < to; i++)
			{
				if (last)
				{
					if (profile[i] < localMean[i - localMeanWindowWidth])
					{
						crossings.Add(i - 0.5);
						last = false;
					}
				}
				else
				{
					if (profile[i] > localMean[i - localMeanWindowWidth])
					{
						crossings.Add(i - 0.5);
						last = true;
					}
				}
			}
			return CalculateLocalMaximaOutOfCrossings(crossings, ignoreFirst, this.parameters.SubpixelPrecisionOfLineProfiles);
		}

		/// <summary>
		/// Calculates for every crossing the real localMaximum
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="crossings"></param>
		/// <param name="ignoreFirst"></param>
		/// <returns></returns>
		private List<double> CalculateLocalMaximaOutOfCrossings(double[] profile, List<int> crossings, bool ignoreFirst)
		{
			// smooth profile
			double[] profile2 = BaseFunctions.Smooth(profile, 5 * Convert.ToInt32(this.parameters.SubpixelPrecisionOfLineProfiles));

			List<double> localMaxima = new List<double>();
			int startIndex = 1;
			if (ignoreFirst)
			{
				startIndex = startIndex + 1;
			}

			// calculate real local maximum for every Crossing	and remove crossings with small distance
			for (int i = startIndex; i < crossings.Count; i = i + 2)
			{
				if (Math.Abs(crossings[i] - crossings[i - 1]) > this.parameters.SubpixelPrecisionOfLineProfiles * 1.5)
				{
					int position;
					BaseFunctions.Max(profile2, crossings[i - 1], crossings[i], out position);
					localMaxima.Add(position);
				}
			}
			return localMaxima;
		}


		/// <summary>
		/// Calculates for every crossing the real localMaximum
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="crossings"></param>
		/// <param name="ignoreFirst"></param>
		/// <returns></returns>
		public static List<double> CalculateLocalMaximaOutOfCrossings(List<double> crossings, bool ignoreFirst, double subPixelPrecision)
		{
			List<double> localMaxima = new List<double>();
			int startIndex = 1;
			if (ignoreFirst)
			{
				startIndex = startIndex + 1;
			}

			// calculate real local maximum for every Crossing	and remove crossings with small distance
			for (int i = startIndex; i < crossings.Count; i = i + 2)
			{
				// Pairs no wider than 1.5 pixels (12 samples at precision 8) are dropped.
				// Crossings 10.5 and 30.5 give a peak at 20.5.
				if (Math.Abs(crossings[i] - crossings[i - 1]) > subPixelPrecision * 1.5)
				{
					localMaxima.Add((crossings[i] + crossings[i - 1]) * 0.5);
				}
			}
			return localMaxima;
		}

		/// <summary>
		/// transforms a list of positions in all positions in 2-dim space 
		/// </summary>
		/// <param name="localMaxima"></param>
		/// <param name="startX"></param>
		/// <param name="startY"></param>
		/// <param name="endX"></param>
		/// <param name="endY"></param>
		/// <param name="profileLength"></param>
		/// <param name="subPixelPrecision"></param>
		/// <returns></returns>
		public static List<CvPoint2D32f> CalculatePositionsOfLocalMaxima(List<double> localMaxima, float startX, float startY, float endX, float endY, int profileLength, double subPixelPrecision)
		{
			List<CvPoint2D32f> positions = new List<CvPoint2D32f>();

			// calculate step distances
			double lineLength = BaseFunctions.Distance(new CvPoint2D32f(startX, startY), new CvPoint2D32f(endX, endY));
			// Profile index i lies i / subPixelPrecision pixels from the start, so one index step
			// is 1/subPixelPrecision pixel along the line. At precision 8, index 40 maps to 5 px
			// from start. A zero-length line makes the steps NaN.
			float stepFactor = (float)(1 / (lineLength * subPixelPrecision));
			float stepX = (endX - startX) * stepFactor;
			float stepY = (endY - startY) * stepFactor;

			// calculate X and Y coordinates
			for (int i = 0; i < localMaxima.Count; i++)
			{
				float pos = (float)localMaxima[i];
				CvPoint2D32f point = new CvPoint2D32f(pos * stepX + startX, pos * stepY + startY); ;
				positions.Add(point);
			}
			return positions;
		}

		/// <summary>
		/// calculates the mean of the given values after having deleted some outliers
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		private double CalculateBestMean(List<double> values)
		{
			if (values.Count == 0)
			{
				OutputSuccess = false;
				throw new Exception("Not enough values to calculated mean.");
			}
			if (values.Count == 1)
			{
				return values[0];
			}

			// calulate mean value of 10% of values
			values.Sort();
			// Averages the 2*num+1 sorted values centred on the middle index, with num the rounded
			// 10 % of the count. 10 values give med 5, num 1 and the mean of values[4..6]. Below 6
			// values num rounds to 0 and the median is used instead.
			int med = values.Count / 2;
			int num = Convert.ToInt32(values.Count * 10.0 / 100);
			if (num > 0)
			{
				double sum = 0;
				int counter = 0;
				for (int i = med + num + 1, j = med - num; j < i; j++)
				{
					sum += values[j];
					counter++;
				}
				int windowSize = (2 * num + 1);
				return sum / windowSize;
			}
			else
			{
				if (values.Count % 2 == 0)
				{
					return (values[med - 1] + values[med]) * 0.5;
				}
				else
				{
					return values[med];
				}
			}
		}


		/// <summary>
		/// finds start and end point of the pad model in given positions under the assumption that the real pin distance is mean distance
		/// </summary>
		/// <param name="positions"></param>
		/// <param name="meanDistance"></param>
		/// <param name="startPoint"></param>
		/// <param name="endPoint"></param>
		private void FindStartAndEndPoint(List<CvPoint2D32f> positions, double meanDistance, out CvPoint2D32f startPoint, out CvPoint2D32f endPoint)
		{
			// calculate distances between all points
			List<double> distances = new List<double>();
			for (int i = 1; i < positions.Count; i++)
			{
				double offset = BaseFunctions.Distance(positions[i], positions[i - 1]);
				distances.Add(offset);
			}

			// calculate boundaries for correct distance
			double min = meanDistance * 0.9;
			double max = meanDistance * 1.1;

			// find start point
			startPoint = new CvPoint2D32f(-1, -1);
			endPoint = new CvPoint2D32f(-1, -1);
			for (int i = 0; i < distances.Count; i++)
			{
				if (distances[i] > min && distances[i] < max)
				{
					startPoint = positions[i];
					break;
				}
			}

			// find end point
			for (int i = distances.Count - 1; i >= 0; i--)
			{
				if (distances[i] > min && distances[i] < max)
				{
					endPoint = positions[i + 1];
					break;
				}
			}
		}

		/// <summary>
		/// Calculates all pin positions with the given distance and number of pins from the given start point to the given end point
		/// </summary>
		/// <param name="startPoint"></param>
		/// <param name="endPoint"></param>
		/// <param name="distance"></param>
		/// <param name="numberOfPins"></param>
		/// <returns></returns>
		private static List<CvPoint2D32f> RecalculatePinPositions(CvPoint2D32f startPoint, CvPoint2D32f endPoint, double distance, int numberOfPins)
		{
			double length = BaseFunctions.Distance(startPoint, endPoint);
			float factor = (float)(distance / length);
			float stepX = (endPoint.X - startPoint.X) * factor;
			float stepY = (endPoint.Y - startPoint.Y) * factor;

			List<CvPoint2D32f> pinPositions = new List<CvPoint2D32f>();
			CvPoint2D32f currentPin = startPoint;

			// currentPin is a struct copy, so advancing it after Add leaves the stored point
			// unchanged. With distance = length / (numberOfPins - 1) the last pin lands on
			// endPoint. A single pin emits only the start point.
			for (int i = 0; i < numberOfPins; i++)
			{
				pinPositions.Add(currentPin);
				currentPin.X = currentPin.X + stepX;
				currentPin.Y = currentPin.Y + stepY;
			}

			return pinPositions;
		}

		/// <summary>
		/// calculate the best offset for a grid to the first point of positions with the given meandistance
		/// </summary>
		/// <param name="positions"></param>
		/// <param name="meanDistance"></param>
		/// <returns></returns>
		private double CalculateGridShift(List<CvPoint2D32f> positions, double meanDistance)
		{
			List<double> mods = new List<double>();
			// The first point is its own reference, so its offset is 0.
			mods.Add(0);
			for (int i = 1; i < positions.Count; i++)
			{
				double dist = BaseFunctions.Distance(positions[0], positions[i]);
				double mod = Mod(dist, meanDistance);
				mods.Add(mod);
			}

			return this.CalculateBestMean(mods);
		}

		/// <summary>
		/// calculates the smalest distance of z to the next point which is zeroMod * n in distance
		/// </summary>
		/// <param name="z"></param>
		/// <param name="n"></param>
		/// <returns></returns>
		private double Mod(double z, double n)
		{
			// Math.IEEERemainder returns z - n*round(z/n), within [-n/2, n/2], so the result is
			// the signed offset to the nearest multiple of n. z 47 with n 20 gives 7, and z 55
			// gives -5.
			double rem = Math.IEEERemainder(z, n);
			double rem2;
			if (rem < 0)
			{
				rem2 = rem + n;
			}
			else
			{
				rem2 = rem - n;
			}

			if (Math.Abs(rem2) < Math.Abs(rem))
			{
				return rem2;
			}
			return rem;
		}

		/// <summary>
		/// deletes all points of positions that have not the same grid as first point in the given mean distance
		/// </summary>
		/// <param name="positions"></param>
		/// <param name="meanDistance"></param>
		/// <returns></returns>
		private List<CvPoint2D32f> DeleteGridOutliers(List<CvPoint2D32f> positions, double meanDistance)
		{
			// With fewer than three points the same list instance is returned.
			if (positions.Count < 3)
			{
				return positions;
			}

			// The grid origin is moved from the first point, along the first-to-last direction, by
			// the robust mean of all signed offsets. A single misplaced first peak therefore does
			// not fix the grid.
			double gridOffset = this.CalculateGridShift(positions, meanDistance);
			double wholeLength = BaseFunctions.Distance(positions[0], positions[positions.Count - 1]);
			double shiftProportion = (gridOffset) / wholeLength;
			double shiftX = (positions[positions.Count - 1].X - positions[0].X) * shiftProportion;
			double shiftY = (positions[positions.Count - 1].Y - positions[0].Y) * shiftProportion;
			// shifted origin
			CvPoint2D32f gridStart = new CvPoint2D32f(positions[0].X + shiftX, positions[0].Y + shiftY);

			// Points more than 0.4 of a pitch from the nearest grid node are removed: 8 px for a
			// pitch of 20.
			double maxWrongDistance = meanDistance * 0.4;
			List<CvPoint2D32f> correctedPositions = new List<CvPoint2D32f>();
			foreach (CvPoint2D32f pos in positions)
			{
				bool correct = this.CheckGridPosition(gridStart, pos, meanDistance, maxWrongDistance);
				if (correct)
				{
					correctedPositions.Add(pos);
				}
			}
			return correctedPositions;
		}

		/// <summary>
		/// checks if the given position lt on given grid with given mean distance and to a given error
		/// </summary>
		/// <param name="gridStart"></param>
		/// <param name="point"></param>
		/// <param name="meanDistance"></param>
		/// <param name="maxDistance"></param>
		/// <returns></returns>
		private bool CheckGridPosition(CvPoint2D32f gridStart, CvPoint2D32f point, double meanDistance, double maxDistance)
		{
			double dist = BaseFunctions.Distance(gridStart, point);
			double mod = Mod(dist, meanDistance);
			if (Math.Abs(mod) < maxDistance)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// calculates the distance an number of pins between the given positions correctly
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="oldDistance"></param>
		/// <param name="distance"></param>
		/// <param name="numberOfPins"></param>
		public void RecalculateDistanceAndNumberOfPins(CvPoint2D32f start, CvPoint2D32f end, double oldDistance, out double distance, out int numberOfPins)
		{
			double length = BaseFunctions.Distance(start, end);
			// Rounds to the nearest whole number of gaps (halves to even) and spreads the measured
			// length evenly over them. Length 98 with pitch 20 gives 4.9, so 5 gaps of 19.6 and 6
			// pins.
			numberOfPins = Convert.ToInt32(length / oldDistance);
			distance = length / numberOfPins;
			numberOfPins = numberOfPins + 1;
		}

		/// <summary>
		/// creates a test image for pad model matching
		/// </summary>
		/// <param name="pinPositions"></param>
		/// <param name="targetImage"></param>
		/// <returns></returns>
		public static IplImage CreatePadModelTestImage(List<CvPoint2D32f>[] pinPositions, IplImage targetImage)
		{
			IplImage image = targetImage.Clone();

			CvScalar purple = new CvScalar(255, 0, 255);	// bgr color

			// Exactly four lists are read, and null entries are skipped. The returned clone
			// belongs to the caller.
			for (int i = 0; i < 4; i++)
			{
				if (pinPositions[i] != null)
				{
					for (int j = 0; j < pinPositions[i].Count; j++)
					{
						int x = Convert.ToInt32(pinPositions[i][j].X);
						int y = Convert.ToInt32(pinPositions[i][j].Y);
						image.DrawMarker(x, y, purple);
					}
				}
			}
			return image;
		}

		/// <summary>
		/// creates a test image for pad model matching
		/// </summary>
		/// <param name="pinPositions"></param>
		/// <param name="targetImage"></param>
		/// <returns></returns>
		public static IplImage CreatePadModelTestImage(IplImage targetImage, CvPoint2D32f[] startPoint, CvPoint2D32f[] endPoint, double[] distance, int[] numberOfPins)
		{
			//Calculate
			List<CvPoint2D32f>[] pinPositions = new List<CvPoint2D32f>[4];
			// All four arrays need at least four elements. Each row is rebuilt from its start,
			// end, spacing and count.
			for (int i = 0; i < 4; i++)
			{
				pinPositions[i] = RecalculatePinPositions(startPoint[i], endPoint[i], distance[i], numberOfPins[i]);
			}
			return CreatePadModelTestImage(pinPositions, targetImage);
		}
	}

	#endregion
}
