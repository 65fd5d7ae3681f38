/*
 * Finds a dark, roughly circular object of a configured diameter in a color image and reports its
 * center. OnExecute clones the input, FindPossiblePickerContours collects candidate ellipses from
 * the contours of an inverted threshold of that clone, and ChoseBestMatchingEllipse keeps the one
 * whose axes are closest to equal. Results go into named Data outputs, and a failed search reports
 * (-1, -1). The properties index Data by the names that OnInitInstance registers, so that
 * registration must come first.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using DorviTro.Algorithms;

namespace HR600Algorithm
{
    /// <summary>
    /// Algorithm to find the picker in an image.
    /// </summary>
	public class FindPickerAlgorithm : Algorithm
	{
		#region Properties

        public FindPickerAlgorithmParameters Parameters
		{
			get { return parameters; }
		}

        public IplImage InputImage
        {
            get { return Data.Inputs[DataNames.InputImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputImage].Item = value; }
        }

        public IplImage OutputOverlayImage
        {
            get { return Data.Outputs[DataNames.OutputOverlayImage].Item as IplImage; }
            private set { Data.Outputs[DataNames.OutputOverlayImage].Item = value; }
        }

        public CvPoint2D32f OutputPickerPosition
        {
            // The unboxing cast throws if the stored item is not a CvPoint2D32f.
            get { return (CvPoint2D32f)Data.Outputs[DataNames.OutputPickerPosition].Item; }
            private set { Data.Outputs[DataNames.OutputPickerPosition].Item = value; }
        }

		#endregion Properties

		#region Fields

        private FindPickerAlgorithmParameters parameters = new FindPickerAlgorithmParameters();

        private List<CvBox2D> foundEllipses = new List<CvBox2D>();

        private IplImage image;

        /// <summary>
        /// The box chosen by the latest execution.
        /// </summary>
        private CvBox2D picker;

        /// <summary>
        /// When false, a successful run leaves OutputOverlayImage untouched and does not draw on
        /// the clone.
        /// </summary>
        private bool drawOverlayImage = true;

        public void SetDrawingOfOverlayImage(bool val)
        {
            drawOverlayImage = val;
        }

		#endregion Fields

		#region Methods

        /// <summary>
        /// Called on initialization of the instance. You need to set the <see cref="Algorithm.Data"/> property up.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputImage, new DataItem(typeof(IplImage)));

            Outputs.Add(DataNames.OutputOverlayImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputPickerPosition, new DataItem(typeof(CvPoint2D32f)));

            // Hands the base class this same instance, so values set through Parameters are the
            // ones it sees.
            algorithmParameters = parameters;
        }

        /// <summary>
        /// Called when algorithm shall be executed. You need to implement your own behavior here.
        /// </summary>
        protected override void OnExecute()
		{
			// Candidates from an earlier run must not compete with this image's contours.
			foundEllipses.Clear();

            // Working on a clone keeps the caller's input image free of overlay drawing; the clone
            // also becomes the overlay output.
            image = InputImage.Clone();

            FindPossiblePickerContours();

            if (foundEllipses.Count > 0)
            {
                picker = ChoseBestMatchingEllipse();

                // Rejects a box whose center lies on or outside the top or left edge, such as the
                // (-1, -1) placeholder ChoseBestMatchingEllipse starts with.
                if (picker.Center.X > 0 && picker.Center.Y > 0)
                {
                    if (drawOverlayImage)
                    {
                        DrawEllipseToImage(picker);
                        OutputOverlayImage = image;
                    }
                    OutputPickerPosition = picker.Center;
                    return;
                }
            }

            // When nothing matches, the unannotated clone is still published so the overlay output
            // always refers to this run's image.
            OutputPickerPosition = new CvPoint2D32f(-1f, -1f);
            OutputOverlayImage = image;
		}

        /// <summary>
        /// Accepts axes within 10 % of equal: 50 and 52 give |50/52 - 1| ≈ 0.038, so true. It also
        /// prints the circularity to the console.
        /// </summary>
        private bool IsCircle(double radius1, double radius2)
        {
            Console.WriteLine("Circularity: " + CalculateEllipseCircularity(radius1, radius2).ToString());
            if (CalculateEllipseCircularity(radius1, radius2) < 0.1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a square white image of side radius + 10 with a filled black circle at its
        /// middle; Convert.ToInt32 rounds half to even, so side 25 puts the center at 12.
        /// </summary>
        private IplImage CreateTemplateCircleImage(int radius)
        {
            int size = radius + 10;
            int centerCoordinate = Convert.ToInt32(size * 0.5);
            IplImage templateCircle = new IplImage(size, size, BitDepth.U8, 1);
            templateCircle.Set(new CvScalar(255));
            templateCircle.Circle(centerCoordinate, centerCoordinate, radius, new CvScalar(0), -1);
            return templateCircle;
        }

        private void FindPossiblePickerContours()
        {
            IplImage grayImage = new IplImage(image.Size, BitDepth.U8, 1);
            image.CvtColor(grayImage, ColorConversion.BgrToGray);

            IplImage binaryImage = new IplImage(image.Size, BitDepth.U8, 1);
            // BinaryInv turns pixels at or below Threshold (default 110) into 255 and the rest
            // into 0, so dark regions become the contours' foreground.
            grayImage.Threshold(binaryImage, parameters.Threshold, byte.MaxValue, ThresholdType.BinaryInv);

            // The mask restricts Avg to one contour's hull; it is cleared and refilled for each
            // contour.
            IplImage mask = new IplImage(image.Width, image.Height, image.Depth, 1);

            CvMemStorage storage = new CvMemStorage();
            CvSeq<CvPoint> firstContour;

            // List retrieval returns every contour as one flat sequence linked by HNext, without a
            // hierarchy.
            int totalCount = binaryImage.FindContours(storage, out firstContour, CvContour.SizeOf, ContourRetrieval.List);

            if (firstContour != null && totalCount > 0)
            {
                for (CvSeq<CvPoint> contour = firstContour; contour != null; contour = contour.HNext)
                {
                    CvSeq<CvPoint> currentContour = contour.Clone();
                    // FitEllipse2 needs at least five points; this guard only fits contours with
                    // seven or more.
                    if (currentContour.Total > 6)
                    {
                        bool calculateMinEllipse = false;

                        // The color test runs only for a threshold strictly between 0 and 255; any
                        // other value lets every contour through to the size checks.
                        if (parameters.AverageColorThreshold > 0 && parameters.AverageColorThreshold < 255)
                        {
                            CvPoint[] hull;
                            currentContour.ConvexHull2(out hull, ConvexHullOrientation.Clockwise);
                            mask.SetZero();
                            mask.FillConvexPoly(hull, new CvScalar(1));
                            CvScalar average = image.Avg(mask);
                            // Keeps contours whose mean image value inside the convex hull is
                            // below AverageColorThreshold (default 150), i.e. dark regions.
                            if ((double)average < parameters.AverageColorThreshold)
                            {
                                calculateMinEllipse = true;
                            }
                        }
                        else
                        {
                            calculateMinEllipse = true;
                        }

                        if (calculateMinEllipse)
                        {
                            CvBox2D cont = currentContour.MinAreaRect2();
                            // The rotated bounding rectangle is checked first, and the fitted
                            // ellipse must pass the same size test before it is kept.
                            if (CheckCircleSize(cont.Size.Width, cont.Size.Height))
                            {
                                CvBox2D ell = Cv.FitEllipse2(currentContour);
                                if (CheckCircleSize(ell.Size.Width, ell.Size.Height))
                                {
                                    foundEllipses.Add(ell);
                                }
                            }
                        }
                    }
                    // Keeps the cloned sequence's managed wrapper reachable until its native data
                    // has been used.
                    GC.KeepAlive(currentContour);

                    if (contour.HNext == null)
                        break;
                }
            }
            GC.KeepAlive(firstContour);
            // Frees the native storage only after every contour from it has been read.
            Cv.ReleaseMemStorage(storage);
        }

        /// <summary>
        /// A single candidate is returned without any circularity comparison. Otherwise 48x50
        /// (0.04) beats 45x55 (≈0.18); strict less-than keeps the earlier of two equal scores.
        /// </summary>
        private CvBox2D ChoseBestMatchingEllipse()
        {
            if (foundEllipses.Count == 1)
            {
                return foundEllipses[0];
            }

            double minCircularity = double.MaxValue;
            CvPoint2D32f initPoint = new CvPoint2D32f(-1f, -1f);
            CvSize2D32f initSize = new CvSize2D32f(0f, 0f);
            CvBox2D picker = new CvBox2D(initPoint, initSize, 0f);


            foreach (var ellipse in foundEllipses)
            {
                double circularity = CalculateEllipseCircularity(ellipse.Size.Width, ellipse.Size.Height);
                if (circularity < minCircularity)
                {
                    minCircularity = circularity;
                    picker = ellipse;
                }
            }

            return picker;
        }

        private static double CalculateEllipseCircularity(double diameter1, double diameter2)
        {
            // Zero for equal axes. The ratio is not symmetric: 40/50 gives 0.2 but 50/40 gives
            // 0.25.
            return Math.Abs(((diameter1 / diameter2)) - 1);
        }

        private bool CheckCircleSize(double diameter1, double diameter2)
        {
            // Both axes must lie strictly within the deviation of Diameter; with defaults 47 and
            // 10, each must be between 37 and 57 exclusive.
            if (Math.Abs(diameter1 - parameters.Diameter) < parameters.DiameterDeviationThreshold &&
                Math.Abs(diameter2 - parameters.Diameter) < parameters.DiameterDeviationThreshold)
            {
                return true;
            }

            return false;
        }

        private void DrawEllipseToImage(CvBox2D ell)
        {
            // CvBox2D stores full axis lengths while Ellipse takes half-axes, hence the halving;
            // the outline is drawn red (BGR order), 3 pixels thick.
            CvSize2D32f size = new CvSize2D32f(ell.Size.Width * 0.5f, ell.Size.Height * 0.5f);
            image.Ellipse((CvPoint)ell.Center, (CvSize)size, (double)ell.Angle, 0, 360, new CvScalar(0, 0, 255), 3);
        }

		#endregion Methods

        #region Types

        /// <summary>
        /// Keys into the parameter dictionary, shared by the defaults and the typed accessors.
        /// </summary>
        public struct ParameterNames
        {
            public const string Threshold = "Threshold";
            public const string Diameter = "Diameter";
            public const string DiameterDeviationThreshold = "DiameterDeviationThreshold";
            public const string AverageColorThreshold = "AverageColorThreshold";
        }

        /// <summary>
        /// Keys into Data.Inputs and Data.Outputs used by OnInitInstance and the properties.
        /// </summary>
        protected struct DataNames
        {
            public const string InputImage = "InputImage";
            public const string OutputPickerPosition = "OutputPickerPosition";
            public const string OutputOverlayImage = "OutputOverlayImage";
        }

        /// <summary>
        /// Stores the four settings as boxed doubles under ParameterNames keys; the getters unbox
        /// to double, so each value must be written as a double.
        /// </summary>
        public class FindPickerAlgorithmParameters : AlgorithmParameters
        {
            public FindPickerAlgorithmParameters()
            {
                Parameters.Add(ParameterNames.Threshold, 110.0);
                Parameters.Add(ParameterNames.Diameter, 47.0);
                Parameters.Add(ParameterNames.DiameterDeviationThreshold, 10.0);
                Parameters.Add(ParameterNames.AverageColorThreshold, 150.0);
            }

            public double Threshold
            {
                get { return (double)Parameters[ParameterNames.Threshold]; }
                set { UpdateParameter(ParameterNames.Threshold, value); }
            }

            public double Diameter
            {
                get { return (double)Parameters[ParameterNames.Diameter]; }
                set { UpdateParameter(ParameterNames.Diameter, value); }
            }

            public double DiameterDeviationThreshold
            {
                get { return (double)Parameters[ParameterNames.DiameterDeviationThreshold]; }
                set { UpdateParameter(ParameterNames.DiameterDeviationThreshold, value); }
            }

            public double AverageColorThreshold
            {
                get { return (double)Parameters[ParameterNames.AverageColorThreshold]; }
                set { UpdateParameter(ParameterNames.AverageColorThreshold, value); }
            }
        }
        #endregion Types

	}
}
