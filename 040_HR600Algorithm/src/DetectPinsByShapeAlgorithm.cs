/*
 * Finds circular pins inside a square region taken from an input rotated box, works out their grid
 * or cross layout, and outputs a rotated bounding box, marked result images and, for the matrix
 * case, the fitted grid points. OnExecute smooths a gray image and runs the circle Hough transform
 * twice; the second pass uses a minimum radius raised from the first pass's radii. It then drops
 * isolated circles and measures the dominant line angle through the pin centers. Copies of the
 * candidates are shifted so their centroid sits on the image center and rotated by that angle,
 * then the matrix or cross branch works in that frame. Results are rotated and shifted back before
 * drawing. OnExecute rewrites the MinCenterDistance, SmoothFactor and MinRadius parameters during
 * a run, and passes the search region to CalculateCircleHoughTransform through _roi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorviTro.Algorithms;
using OpenCvSharp;

namespace HR600Algorithm
{
    /// <summary>
    /// Algorithm step configured through DetectPinsByShapeAlgorithmParameters. OnInitInstance
    /// registers the data items that the typed properties below read and write, and OnExecute does
    /// the detection.
    /// </summary>
    public class DetectPinsByShapeAlgorithm : Algorithm
    {
        /// <summary>
        /// Search region computed at the start of OnExecute and read by
        /// CalculateCircleHoughTransform, so it must be set before any Hough pass runs.
        /// </summary>
        private CvRect _roi;

        /// <summary>
        /// Keys of the input and output data items. The same constants are used in OnInitInstance
        /// and in the property accessors, so registration and access always agree.
        /// </summary>
        private struct DataNames
        {
            public const string OutputOOB = "OutputOOB";
            public const string InputImage = "InputImage";
            public const string InputOOB = "InputOOB";
            public const string OutputResultImage = "OutputResultImage";
            public const string OutputSegmentedCirclesImage = "OutputSegmentedCirclesImage";
            public const string OutputOverlayCirclesImage = "OutputOverlayCirclesImage";
            public const string OutputMatrixImage = "OutputMatrixImage";
            public const string OuputCandidateListString = "OutputCandidateListString";
            public const string OutputPinPoints = "OutputPinPoints";
        }

        /// <summary>
        /// Keys into the parameter dictionary of DetectPinsByShapeAlgorithmParameters.
        /// </summary>
        private struct ParameterNames
        {
            public const string SmoothMethod = "SmoothMethod";
            public const string SmoothFactor = "SmoothFactor";
            public const string MinCenterDistance = "MinCenterDistance";
            public const string AccumulatorResolution = "AccumulatorResolution";
            public const string CannyHighThreshold = "CannyHighThreshold";
            public const string AccumulatorThreshold = "AccumulatorThreshold";
            public const string MinRadius = "MinRadius";
            public const string MaxRadius = "MaxRadius";
        }

        /// <summary>
        /// Typed view over the inherited Parameters dictionary. The getters unbox, so every entry
        /// must hold exactly the type its getter casts to: double for the center distance, Canny
        /// threshold, accumulator threshold and resolution, and int for the two radii and
        /// SmoothFactor.
        /// </summary>
        public class DetectPinsByShapeAlgorithmParameters : AlgorithmParameters
        {
            public DetectPinsByShapeAlgorithmParameters()
            {
                // OnExecute overwrites MinCenterDistance and SmoothFactor before it uses them, so
                // their defaults here do not reach a run. MinRadius is used as given for the first
                // Hough pass.
                Parameters.Add(ParameterNames.MinCenterDistance, 9d);
                Parameters.Add(ParameterNames.CannyHighThreshold, 100d);
                Parameters.Add(ParameterNames.AccumulatorThreshold, 9d);
                Parameters.Add(ParameterNames.AccumulatorResolution, 1d);
                Parameters.Add(ParameterNames.MinRadius, 0);
                Parameters.Add(ParameterNames.MaxRadius, 11);
                Parameters.Add(ParameterNames.SmoothFactor, 9);
                Parameters.Add(ParameterNames.SmoothMethod, SmoothType.Gaussian);
            }

            /// <summary>
            /// Holds a SmoothType value, which OnExecute casts back to SmoothType for Cv.Smooth.
            /// </summary>
            public int SmoothMethod
            {
                get { return (int)Parameters[ParameterNames.SmoothMethod]; }
                set { UpdateParameter(ParameterNames.SmoothMethod, value); }
            }

            /// <summary>
            /// Minimaler Mittelpunktabstand zweier Kreise
            /// </summary>
            public double MinCenterDistance
            {
                get { return (double)Parameters[ParameterNames.MinCenterDistance]; }
                set { UpdateParameter(ParameterNames.MinCenterDistance, value); }
            }

            /// <summary>
            /// Kantenerkennungsschwellwert
            /// </summary>
            public double CannyHighThreshold
            {
                get { return (double)Parameters[ParameterNames.CannyHighThreshold]; }
                set { UpdateParameter(ParameterNames.CannyHighThreshold, value); }
            }

            /// <summary>
            /// Schwellwert der Akkumulator-Matrix
            /// </summary>
            public double AccumulatorThreshold
            {
                get { return (double)Parameters[ParameterNames.AccumulatorThreshold]; }
                set { UpdateParameter(ParameterNames.AccumulatorThreshold, value); }
            }

            /// <summary>
            /// Zuordnung der Pixel im Houghraum
            /// 
            /// Aufloesung von dp Pixel im Bild auf einen Pixel im Houghraum
            /// </summary>
            public double AccumulatorResolution
            {
                get { return (double)Parameters[ParameterNames.AccumulatorResolution]; }
                set { UpdateParameter(ParameterNames.AccumulatorResolution, value); }
            }

            /// <summary>
            /// Minimaler Radius
            /// </summary>
            public int MinRadius
            {
                get { return (int)Parameters[ParameterNames.MinRadius]; }
                set { UpdateParameter(ParameterNames.MinRadius, value); }
            }

            /// <summary>
            /// Maximaler Radius
            /// </summary>
            public int MaxRadius
            {
                get { return (int)Parameters[ParameterNames.MaxRadius]; }
                set { UpdateParameter(ParameterNames.MaxRadius, value); }
            }

            /// <summary>
            /// Aperture passed to Cv.Smooth. OnExecute derives it from MaxRadius before smoothing,
            /// so a value set here directly is replaced.
            /// </summary>
            public int SmoothFactor
            {
                get { return (int)Parameters[ParameterNames.SmoothFactor]; }
                set { UpdateParameter(ParameterNames.SmoothFactor, value); }
            }
        }

        /// <summary>
        /// Result images are not written to disk unless SaveResultImages is set. The path is joined
        /// to the file names as a plain string prefix, so it needs its trailing separator.
        /// </summary>
        public DetectPinsByShapeAlgorithm()
        {
            SaveResultImages = false;
            SaveImagePath = @"..\";
        }

        /// <summary>
        /// Source image. It is cloned before any marker is drawn, so the markers never land on it.
        /// </summary>
        public IplImage InputImage
        {
            get { return (Data.Inputs[DataNames.InputImage].Item as IplImage); }
            set { Data.Inputs[DataNames.InputImage].Item = value; }
        }

        /// <summary>
        /// Rotated box that defines where to search. Only its center and its longer side are used.
        /// </summary>
        public CvBox2D InputOOB
        {
            get { return (CvBox2D)Data.Inputs[DataNames.InputOOB].Item; }
            set { Data.Inputs[DataNames.InputOOB].Item = value; }
        }

        public CvBox2D OutputOOB
        {
            get { return (CvBox2D)Data.Outputs[DataNames.OutputOOB].Item; }
            set { Data.Outputs[DataNames.OutputOOB].Item = value; }
        }

        public IplImage OutputResultImage
        {
            get { return Data.Outputs[DataNames.OutputResultImage].Item as IplImage; }
            set { Data.Outputs[DataNames.OutputResultImage].Item = value; }
        }

        public IplImage OutputMatrixImage
        {
            get { return Data.Outputs[DataNames.OutputMatrixImage].Item as IplImage; }
            set { Data.Outputs[DataNames.OutputMatrixImage].Item = value; }
        }

        public IplImage OutputOverlayCirclesImage
        {
            get { return Data.Outputs[DataNames.OutputOverlayCirclesImage].Item as IplImage; }
            set { Data.Outputs[DataNames.OutputOverlayCirclesImage].Item = value; }
        }

        public IplImage OutputSegmentedCirclesImage
        {
            get { return Data.Outputs[DataNames.OutputSegmentedCirclesImage].Item as IplImage; }
            set { Data.Outputs[DataNames.OutputSegmentedCirclesImage].Item = value; }
        }

        public string OutputCandidateListString
        {
            get { return (string)Data.Outputs[DataNames.OuputCandidateListString].Item; }
            set { Data.Outputs[DataNames.OuputCandidateListString].Item = value; }
        }

        /// <summary>
        /// Centers of the fitted grid in image coordinates. They are assigned only in the matrix
        /// path, and only when the grid has more than one point.
        /// </summary>
        public List<CvPoint2D32f> OutputPinPoints
        {
            get { return Data.Outputs[DataNames.OutputPinPoints].Item as List<CvPoint2D32f>; }
            set { Data.Outputs[DataNames.OutputPinPoints].Item = value; }
        }

        public bool SaveResultImages { get; set; }

        public string SaveImagePath { get; set; }

        /// <summary>
        /// Selects the matrix branch over the cross branch in OnExecute. It also changes the gray
        /// conversion and the first minimum center distance.
        /// </summary>
        public bool IsMatrixType { get; set; }

        public DetectPinsByShapeAlgorithmParameters Parameters
        {
            get { return _parameters;  }
        }

        /// <summary>
        /// Read only in the cross branch. When set, the output box comes from thresholded contours
        /// around the pins rather than from the pin extent.
        /// </summary>
        public bool UseOOBCenter { get; set; }

        private readonly DetectPinsByShapeAlgorithmParameters _parameters = new DetectPinsByShapeAlgorithmParameters();

        /// <summary>
        /// Registers the data items that the property accessors index by key, and hands the
        /// parameter set to the base class through algorithmParameters.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputOOB, new DataItem(typeof(CvBox2D)));
            Outputs.Add(DataNames.OutputMatrixImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputOverlayCirclesImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputResultImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputSegmentedCirclesImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OuputCandidateListString, new DataItem(typeof(string)));
            Outputs.Add(DataNames.OutputPinPoints, new DataItem(typeof(List<CvPoint2D32f>)));
            Outputs.Add(DataNames.OutputOOB, new DataItem(typeof(CvBox2D)));
            algorithmParameters = _parameters;
        }

        /// <summary>
        /// Runs region selection, gray conversion, smoothing, two Hough passes, outlier filtering,
        /// the angle estimate, the matrix or cross branch and then the shared outputs. It throws
        /// AlgorithmAbortedException when a Hough pass finds fewer than two circles, or when no
        /// line segment is found through the centers.
        /// </summary>
        protected override void OnExecute()
        {
            // The region is a square whose side is 1.3 times the box's longer side. Example: a 100
            // x 80 box gives d = 100, dShort = 130 and dHalf = 65.
            float d = Math.Max(InputOOB.Size.Width, InputOOB.Size.Height);
            double dShort = d * 1.3;
            double dHalf = dShort / 2;

            // Left and top edges are clamped to 0 without shrinking the size, so a region near
            // those borders is shifted inward rather than cut. Example: with dHalf 65, center
            // (600, 200) in a 640-wide image gives roiX = 535.
            int roiX = (int)Math.Max(InputOOB.Center.X - dHalf, 0);
            int roiY = (int)Math.Max(InputOOB.Center.Y - dHalf, 0);

            // Right and bottom edges are clipped to the image. Continuing the example, 535 + 130
            // exceeds 640, so the width becomes 640 - 535 = 105.
            double width = dShort;
            if (roiX + dShort - InputImage.Width > 0)
            {
                width = InputImage.Width - roiX;
            }

            double height = dShort;
            if (roiY + dShort - InputImage.Height > 0)
            {
                height = InputImage.Height - roiY;
            }

            _roi = new CvRect(roiX, roiY, (int)width, (int)height);
            // The first pass requires centers at least MaxRadius apart for matrix parts, or 1
            // pixel apart for crosses. This value is replaced by the measured median spacing
            // before the second pass.
            Parameters.MinCenterDistance = IsMatrixType ? Parameters.MaxRadius : 1;

            // This copy receives the drawn markers and becomes OutputResultImage.
            IplImage inputImage = InputImage.Clone();
            IplImage grayImage = BaseFunctions.ConvertToGrayImage(InputImage);

            // For matrix parts the gray image is replaced by twice the third channel minus the
            // second, computed with AddWeighted on a split copy. This requires InputImage to have
            // at least three channels.
            if (IsMatrixType)
            {
                IplImage[] multipleChannelOutputs =
                    (InputImage.Clone()).Split();

                grayImage = BaseFunctions.CreateBlackImage(InputImage.Size);
                multipleChannelOutputs[2].AddWeighted(2.0, multipleChannelOutputs[1], -1d, 0d, grayImage);
            }

            // The clone only supplies a destination with matching size and format, which Cv.Smooth
            // overwrites.
            IplImage outputImageSmoothed = grayImage.Clone();

            // The smoothing aperture follows MaxRadius and must be odd: MaxRadius 11 keeps 11, and
            // MaxRadius 12 gives 11.
            Parameters.SmoothFactor =
                Parameters.MaxRadius % 2 == 1
                    ? Parameters.MaxRadius
                    : Parameters.MaxRadius - 1;    // Parameter muss ungerade sein!


            Cv.Smooth(grayImage, outputImageSmoothed, (SmoothType)Parameters.SmoothMethod, Parameters.SmoothFactor);

            // The first pass uses the configured MinRadius and MaxRadius inside _roi. Its results
            // come back in full-image coordinates.
            List<DetectPinsByShapeAlgorithm.PinModel> candidateList =
                CalculateCircleHoughTransform(outputImageSmoothed);
            // When fewer than two are found, the result image is the unmarked copy.
            if (candidateList.Count < 2)
            {
                OutputResultImage = inputImage;
                throw new AlgorithmAbortedException("Keine Pins gefunden! (Falscher Filter?)");
            }

            // Median of each candidate's distance to its nearest neighbour. MinCvPointDistances
            // needs at least two points, which the check above ensures.
            var distMinMedian = BaseFunctions.Median(
                MinCvPointDistances(candidateList.Select(item => item.Center).ToList()));

            //Damit sich die Pinmodelle nicht überlagern
            Parameters.MinCenterDistance = distMinMedian;

            // Radiusbestimmung punktuell kleinermachen, wenn Circle zwischen pins liegt.
            var radiusMedian = BaseFunctions.Median(candidateList.Select(item => item.Radius).ToList());
            // The second pass raises MinRadius to the median of the radii below the overall
            // median. Example with the usual median: radii 4, 5, 6, 7, 8, 9, 10 give a median of
            // 7; the smaller radii 4, 5, 6 give 5. If no radius is below the median, the median
            // itself is used.
            var radiusEstimate = radiusMedian;
            if (candidateList.Any(item => item.Radius < radiusMedian))
            {
                radiusEstimate = BaseFunctions.Median(candidateList.Where(item => item.Radius < radiusMedian).Select(item => item.Radius).ToList());
            }
            // MinRadius is restored right after the second Hough pass, so the next execution's
            // first pass starts with the configured value. MinCenterDistance is reset at the start
            // of every run.
            int configuredMinRadius = Parameters.MinRadius;
            // Floor keeps the new minimum at or below the estimate, so 5.6 becomes 5.
            Parameters.MinRadius = (int)Math.Floor(radiusEstimate);

            // Mit den veraendernden Radius wird der Hough-Transform wieder ausgefuehrt
            List<DetectPinsByShapeAlgorithm.PinModel> firstCandidateList = candidateList;
            // The second pass runs over the same smoothed image, with the raised MinRadius and the
            // first pass's median spacing as the minimum center distance.
            candidateList =
                CalculateCircleHoughTransform(outputImageSmoothed);
            Parameters.MinRadius = configuredMinRadius;
            // Two circles are again the minimum, because the nearest-neighbour distances that
            // follow need a neighbour for every point.
            if (candidateList.Count < 2)
            {
                // When the second pass fails, the first pass's centers are drawn on the result
                // image before aborting, so the output still shows what was found.
                PrintCircles(firstCandidateList, inputImage, CvColor.Red, -1, 2);
                OutputResultImage = inputImage;
                throw new AlgorithmAbortedException("Keine Pins gefunden!");
            }

            var minPinDistances = MinCvPointDistances(candidateList.Select(item => item.Center).ToList());
            // Candidates whose nearest neighbour is farther than the median spacing plus MaxRadius
            // are dropped. Example: a median of 20 with MaxRadius 11 keeps only candidates that
            // have a neighbour within 31 pixels. The index filter relies on minPinDistances being
            // in the same order as candidateList.
            distMinMedian = BaseFunctions.Median(minPinDistances);

            //Geringe Abweichungen der Modellgruppen kennzeichen
            candidateList = candidateList.Where((m,i) => minPinDistances[i] <= (distMinMedian + Parameters.MaxRadius)).ToList();

            // Rotation aus Hough-Transform, Genauigkeit auf 1 Grad
            double candidateRotationAngle = CalculationRotationAngleWithHough(candidateList);

            // Durchschnittspunkt der Gruppenmodelle
            double candidatesXAverage = candidateList.Average(x => x.Center.X);
            double candidatesYAverage = candidateList.Average(x => x.Center.Y);

            // This shift moves the candidates' centroid onto the image center, using integer
            // halves of the size. The inverse, applied later, rotates back first and then
            // subtracts dX and dY, so forward and inverse mirror each other.
            double dX = (inputImage.Width / 2) - candidatesXAverage;
            double dY = (inputImage.Height / 2) - candidatesYAverage;

            // Both branches rotate about the image center, which the shift above makes the
            // candidates' centroid.
            var centerOfRotation = new CvPoint2D32f((inputImage.Width / 2),
                                                   (inputImage.Height / 2));

            List<DetectPinsByShapeAlgorithm.PinModel> candidateListConverted;

            // Matrixberechnung fuer Matrixmodelle
            if (IsMatrixType)
            {
                // Copies leave candidateList untouched while they are shifted and rotated by the
                // coarse angle, so this branch works on the layout axis by axis.
                List<DetectPinsByShapeAlgorithm.PinModel> transformedCandidateList =
                    new List<DetectPinsByShapeAlgorithm.PinModel>(candidateList.Select(x => new DetectPinsByShapeAlgorithm.PinModel(x)));

                foreach (var item in transformedCandidateList)
                {
                    item.AddToCenterPoint(dX, dY);
                    item.RotateCenterPoint(centerOfRotation, candidateRotationAngle);
                }

                //// Filter herausbekommen, der die Modelle auf die Pins der Matrix reduziert
                List<DetectPinsByShapeAlgorithm.PinModel> matrixModelCandidateList =
                    FilterMatrixCandidatesWithProjection(transformedCandidateList);
                
                // If the projection filter removes every candidate, the transformed list is used
                // unfiltered so the rest of the branch still has points.
                if (matrixModelCandidateList.Count == 0)
                {
                    matrixModelCandidateList = transformedCandidateList;
                }

                // Genaue Rotation bestimmen
                double fineMatrixRotation = CalculationRotationAngleWithHoughFine(matrixModelCandidateList);

                // The total angle undoes both rotations at once later, since the filtered models
                // receive the coarse rotation and then the fine one.
                double rotationOfObject = candidateRotationAngle + fineMatrixRotation;

                // Only the filtered models get the fine rotation; transformedCandidateList keeps
                // only the coarse one.
                foreach (var item in matrixModelCandidateList)
                {
                    item.RotateCenterPoint(centerOfRotation, fineMatrixRotation);
                }

                /* Das Gitter soll nun aufgebaut werden. Es kann im Grunde einfach aufgebaut werden aus
                * der minimalen und maximalen X bzw Y Koordinate. Das jeweils auf die Koordinaten
                * der Pinmodelle auszudehnen ist nicht moeglich, weil es einige Pins im Bild nicht gibt.
                * Die Pins werden dann aber trozdessen als Pin erkannt, was in einer ungleichmaessigen
                * Verteilung der Pins resultiert. Idealerweise sollte das Gitter ohne Ausnahme in sich
                * gleichmaessig verteilt ist sein.
                *
                * Um den Abstand besser bestimmen zu koennen, wird eine L1-Distanz zu jedem anderen Pin bestimmt.
                * Aus den minimalen Distanzen, wird der Abstand mittels Median bestimmt.
                */

                var distances = MinCvPointDistancesL1(matrixModelCandidateList.Select(item => item.Center).ToList());
                // The grid pitch is the median nearest-neighbour L1 distance. For neighbours along
                // an axis, the L1 and Euclidean distances are equal.
                var matrixModelDistance = BaseFunctions.Median(distances);
                // This mean radius is given to every grid point and, further down, to every
                // filtered candidate.
                var matrixModelRadius = matrixModelCandidateList.Average(model => model.Radius);

                // Gitterpunkte vor dem Rotieren des Gitters bearbeiten
                float maxX = matrixModelCandidateList.Max(x => x.Center.X);
                float maxY = matrixModelCandidateList.Max(x => x.Center.Y);
                float minX = matrixModelCandidateList.Min(x => x.Center.X);
                float minY = matrixModelCandidateList.Min(x => x.Center.Y);

                // Each extreme is replaced by the mean of the coordinates within half a pitch of
                // it, so one stray pin does not set the border. Example: X values 300, 298 and 250
                // with pitch 40 give the threshold 280, so maxX becomes 299.
                maxX = matrixModelCandidateList.Where(model => model.Center.X > maxX - matrixModelDistance / 2).Average(m => m.Center.X);
                maxY = matrixModelCandidateList.Where(model => model.Center.Y > maxY - matrixModelDistance / 2).Average(m => m.Center.Y);
                minX = matrixModelCandidateList.Where(model => model.Center.X < minX + matrixModelDistance / 2).Average(m => m.Center.X);
                minY = matrixModelCandidateList.Where(model => model.Center.Y < minY + matrixModelDistance / 2).Average(m => m.Center.Y);

                // Picks the grid whose points lie closest, on average, to the filtered centers.
                // Its points are still in the rotated frame.
                var matrixModelCandidatesCorrected =
                    CreateMatrixModelFromExtrema(minX, minY, maxX, maxY, matrixModelDistance, matrixModelRadius, matrixModelCandidateList);

                // The box center is the middle of the refined extremes. It is taken back to image
                // coordinates by rotating by -rotationOfObject and then undoing the shift. The box
                // size is the extent plus MaxRadius on each side, and its angle is the total
                // rotation.
                CvPoint2D32f ooboxCenter = new CvPoint2D32f((maxX + minX) / 2.0f, (maxY + minY) / 2.0f);
                ooboxCenter = BaseFunctions.RotatePoint(ooboxCenter, centerOfRotation, -rotationOfObject);
                ooboxCenter.X = ooboxCenter.X - (float)dX;
                ooboxCenter.Y = ooboxCenter.Y - (float)dY;

                int radius = Parameters.MaxRadius;
                var ooboxSize = new CvSize2D32f(2 * radius + maxX - minX, 2 * radius + maxY - minY);

                OutputOOB = new CvBox2D(ooboxCenter, ooboxSize, (float)rotationOfObject);

                // Grid points and filtered models return to image coordinates through the same
                // inverse transform as the box center.
                foreach (var item in matrixModelCandidatesCorrected)
                {
                    item.RotateCenterPoint(centerOfRotation, -rotationOfObject);
                    item.AddToCenterPoint(-dX, -dY );
                }

                foreach (var item in matrixModelCandidateList)
                {
                    item.RotateCenterPoint(centerOfRotation, -rotationOfObject);
                    item.AddToCenterPoint(-dX, -dY);
                    item.SetRadius(matrixModelRadius);
                }

                // The common output code below draws the filtered candidates, not the fitted grid.
                candidateListConverted = matrixModelCandidateList;

                // The matrix image and the pin points are assigned only when the grid has more
                // than one point; otherwise this run does not write them.
                if (matrixModelCandidatesCorrected.Count > 1)
                {
                    // Output fuer Matrix nochmal bestimmen
                    IplImage templateImage = BaseFunctions.CreateColorImage(InputImage.Size, CvColor.Black, 3);

                    // White filled discs with the mean radius on black form the matrix image. The
                    // same grid is outlined in black, with thickness 1, on the result image.
                    PrintCirclesFilled(matrixModelCandidatesCorrected, templateImage, CvColor.White);
                    PrintCircles(matrixModelCandidatesCorrected, inputImage, CvColor.Black, 1);

                    OutputMatrixImage = templateImage;

                    // Pin points are the fitted grid points, not the detected circles.
                    OutputPinPoints =
                        matrixModelCandidatesCorrected.Select(model => model.Center).ToList();

                }
            }
            else // Kreuzmarkierungs-Berechnung
            {
                // As in the matrix branch, copies are shifted and rotated by the coarse angle.
                // This branch applies no fine rotation.
                List<DetectPinsByShapeAlgorithm.PinModel> transformedCandidateList =
                    new List<DetectPinsByShapeAlgorithm.PinModel>(candidateList.Select(x => new DetectPinsByShapeAlgorithm.PinModel(x)));

                // Afterwards the interquartile filter keeps the pins that form the cross.
                foreach (var item in transformedCandidateList)
                {
                    item.AddToCenterPoint(dX, dY);
                    item.RotateCenterPoint(centerOfRotation, candidateRotationAngle);
                }

                //// Herausfiltern der Pins eines Kreuzes
                List<DetectPinsByShapeAlgorithm.PinModel> crossCandidateList =
                    FilterCandidatesWithStatisticalProjection(transformedCandidateList);

                //Bestimmung des Rechtecks
                float maxX = crossCandidateList.Max(item => item.Center.X);
                // Extent of the filtered cross pins in the rotated frame. Its middle is mapped
                // back to image coordinates like the matrix box center.
                float maxY = crossCandidateList.Max(item => item.Center.Y);
                float minX = crossCandidateList.Min(item => item.Center.X);
                float minY = crossCandidateList.Min(item => item.Center.Y);
                CvPoint2D32f ooboxCenter = new CvPoint2D32f((maxX + minX) / 2.0f, (maxY + minY) / 2.0f);
                ooboxCenter = BaseFunctions.RotatePoint(ooboxCenter, centerOfRotation, -candidateRotationAngle);

                ooboxCenter.X = ooboxCenter.X - (float)dX;
                ooboxCenter.Y = ooboxCenter.Y - (float)dY;

                // Without UseOOBCenter, the box is the pin extent plus MaxRadius on each side, at
                // the coarse angle.
                int radius = Parameters.MaxRadius;

                if (!UseOOBCenter)
                {
                    OutputOOB = new CvBox2D(ooboxCenter,
                        new CvSize2D32f(2 * radius + maxX - minX, 2 * radius + maxY - minY), (float)candidateRotationAngle);
                }
                else
                {
                    // The minimum contour area is 80 percent of the pin extent's area. Example: a
                    // 60 x 40 extent gives 1920 square pixels.
                    var area = (maxX - minX) * (maxY - minY) * 0.8;
                    // The search box adds 11 radii to each side length of the pin extent.
                    // Everything outside it is blanked before contours are searched.
                    CvBox2D ooboxArea = new CvBox2D(ooboxCenter,
                        new CvSize2D32f(11 * radius + maxX - minX, 11 * radius + maxY - minY), (float)candidateRotationAngle);

                    // The adaptive threshold block size is the mean of the two extents plus the
                    // radius, made odd. Example: extents 60 and 40 with radius 11 give 61, which
                    // is kept; 62 would become 61.
                    var blockSize = (int)(((maxX - minX + (maxY - minY)) / 2.0f) + radius);
                    var bS = blockSize % 2 == 1 ? blockSize : blockSize - 1;// Parameter muss ungerade sein!

                    //Kreuz wird markiert
                    // deshalb wird ein neues Bild erstellt, das ausserhalb des Kreuzbereichs schwarz ist
                    IplImage grayImageForOOB = grayImage.Clone();

                    IplImage coloredImage = new IplImage(grayImageForOOB.Size,
                        grayImageForOOB.Depth, grayImageForOOB.NChannels);

                    // With MeanC and a constant of -25, a pixel turns white only if it exceeds its
                    // block mean by more than 25.
                    Cv.AdaptiveThreshold(grayImageForOOB, coloredImage, 255d, AdaptiveThresholdType.MeanC, ThresholdType.Binary, bS, -25d);

                    // The mask is white outside the search box and black inside it, so Set zeroes
                    // every pixel outside the box.
                    IplImage mask = BaseFunctions.CreateColorImage(InputImage.Size, CvColor.White, 1);
                    BaseFunctions.DrawFilledBox(mask, ooboxArea, CvColor.Black);

                    coloredImage.Set(new CvScalar(0), mask);

                    // Contours whose convex hull exceeds the area limit are filled. The box is the
                    // minimum-area rotated rectangle around all filled contour points, or a
                    // default CvBox2D when none remain.
                    OutputOOB = GetBoundingBox(FindAndFillContours(coloredImage, area));
                }

                // Cross pins return to image coordinates through the inverse of the coarse
                // rotation and the shift, matching the forward transform.
                foreach (var item in crossCandidateList)
                {
                    item.RotateCenterPoint(centerOfRotation, -candidateRotationAngle);
                    item.AddToCenterPoint(-dX, -dY);
                }



                candidateListConverted = crossCandidateList;

            }

            // Filled red dots of radius 2 mark the centers on the result copy. Filled white discs
            // at each model's own radius form the segmentation and overlay images.
            PrintCircles(candidateListConverted, inputImage, CvColor.Red, -1, 2);
            OutputResultImage = inputImage;

            IplImage segmentedTestImage = BaseFunctions.CreateBlackImage(InputImage.Size);
            PrintCirclesFilled(candidateListConverted, segmentedTestImage, CvColor.White);

            OutputSegmentedCirclesImage = segmentedTestImage;


            // The overlay image is built like the segmentation image but is explicitly
            // three-channel.
            IplImage overlayTestImage = BaseFunctions.CreateColorImage(InputImage.Size, CvColor.Black, 3);
            PrintCirclesFilled(candidateListConverted, overlayTestImage, CvColor.White);
            OutputOverlayCirclesImage = overlayTestImage;

            // Only the result and overlay images are saved, under fixed file names.
            if (SaveResultImages)
            {
                inputImage.SaveImage(SaveImagePath + "pinResult.png");
                overlayTestImage.SaveImage(SaveImagePath + "pinOverlay.png");
            }
        }

        /// <summary>
        /// Merges the points of every top-level contour of a binary image into one sequence and
        /// returns the minimum-area rotated rectangle around them. With no contours it returns a
        /// default box.
        /// </summary>
        private CvBox2D GetBoundingBox(IplImage image)
        {
            CvBox2D box = new CvBox2D();



            // Both memory stores are released at the end, after the rectangle has been computed
            // from bigContour, which lives in store2.
            CvMemStorage stor = new CvMemStorage();

            CvSeq<CvPoint> sequence;
            int count = image.FindContours(stor, out sequence,
                                                CvContour.SizeOf, ContourRetrieval.CComp);

            CvMemStorage store2 = new CvMemStorage();
            CvSeq<CvPoint> bigContour = new CvSeq<CvPoint>(SeqType.EltypePoint, store2);
            if (count > 0)
            {
                if (sequence != null)
                {
                    // Walks the HNext chain of top-level contours, appending each contour's points
                    // to bigContour.
                    for (var element = sequence; element != null; element = element.HNext) //traverse the all contours
                    {
                        bigContour.PushMulti(element.ToArray(), InsertPosition.Back);
                        if (element.HNext == null)
                        {
                            break;

                        }
                      
                    }
                }
                
                var angle = bigContour.MinAreaRect2();
                box = angle;
            }

            Cv.ReleaseMemStorage(stor);
            Cv.ReleaseMemStorage(store2);



            return box;

        }

        /// <summary>
        /// Returns a single-channel 8-bit image in which the convex hull of each outer contour of
        /// img is filled with 255, but only when the hull's area exceeds minArea. Sequences chained
        /// through VNext are merged into their contour's hull before the area test.
        /// </summary>
        private IplImage FindAndFillContours(IplImage img, double minArea)
        {
            IplImage newimg = new IplImage(img.Width, img.Height, BitDepth.U8, 1);
            CvMemStorage stor = new CvMemStorage();
            CvMemStorage store2 = new CvMemStorage();

            CvSeq<CvPoint> contour;

            // External retrieval keeps outer contours only, so holes inside a shape do not produce
            // hulls of their own.
            int count = img.FindContours(stor, out contour, CvContour.SizeOf,
                                                ContourRetrieval.External);

            if (count > 0 && contour != null)
            {
                for (var element = contour; element != null; element = element.HNext) //traverse the all contours
                {
                    CvSeq<CvPoint> newContour = element.Clone();                //clone i-th contour

                    //join vertical neibour
                    CvSeq<CvPoint> element2 = element.VNext;
                    for (; element2 != null; element2 = element2.VNext)
                    {
                        newContour.PushMulti(element2.ToArray(), InsertPosition.Back);
                    }

                    CvPoint[] hull;
                    // The hull is copied into a polygon sequence in store2 only to measure its
                    // area. Math.Abs removes the sign that depends on orientation.
                    newContour.ConvexHull2(out hull, ConvexHullOrientation.Clockwise);

                    CvSeq<CvPoint> temp = new CvSeq<CvPoint>(SeqType.Polygon, store2);
                    temp.PushMulti(hull, InsertPosition.Back);


                    var area = Math.Abs(temp.ContourArea());

                    if (area > minArea)
                    {
                        newimg.FillConvexPoly(hull, new CvScalar(255));
                    }




                    // GC.KeepAlive keeps these managed wrappers reachable up to this point, so
                    // their finalizers cannot release native data while it is still in use.
                    GC.KeepAlive(newContour);
                    GC.KeepAlive(element2);
                    if (element.HNext == null)
                    {
                        break;

                    }




                }

            }

            // The first contour wrapper is kept alive in the same way, until the loop over its
            // chain has finished.
            GC.KeepAlive(contour);

            Cv.ReleaseMemStorage(store2);
            Cv.ReleaseMemStorage(stor);

            return newimg;

        }

        /// <summary>
        /// Berechnung des Pinkreisrotationswinkels durch Houghtransformation (1 Grad Genauigkeit)
        /// </summary>
        /// <param name="candidateList">Gefundene Pin-Kandidaten</param>
        /// <returns>Rotationswinkel in Grad.</returns>
        private double CalculationRotationAngleWithHough(List<PinModel> candidateList)
        {
            // Each center is drawn as a filled dot of radius 1 on a black image, then straight
            // segments are searched through the dots. Rho is 1 pixel, theta is 1 degree, the
            // threshold is 15 and the minimum length is MaxRadius. The maximum gap of 300 pixels
            // lets segments bridge the space between pins.
            IplImage testimage = BaseFunctions.CreateBlackImage(InputImage.Size);
            PrintCircles(candidateList, testimage, CvColor.White, -1, 1);

            // Fuer die Berechnung des Winkels nur die Segmente der Pins nutzen
            var segments = testimage.HoughLinesProbabilistic(1d, Math.PI / 180, 15,
                                                           Parameters.MaxRadius, 300);

            // Segments are bucketed by CalcSegmentAngleApproximation with parameter 5. The most
            // populated bucket wins, and its exact segment angles are averaged. With no segments,
            // the run is aborted.
            var lineGroups = segments.GroupBy(point => BaseFunctions.CalcSegmentAngleApproximation(point, 5))
                .Select(group => new { Orientation = group.Key, Occurence = group.Count(), Segments = group.Select(x => x).ToList() })
                .OrderByDescending(group => group.Occurence)
                .ToList();

            double rotation;
            if (lineGroups.Count > 0)
            {
                rotation = lineGroups.First().Segments.Average(segmentPoint => BaseFunctions.CalcSegmentAngle(segmentPoint));
            }
            else
            {
                throw new AlgorithmAbortedException("Error in Pindetection");
            }

            return rotation;
        }

        /// <summary>
        /// Berechnung des Pinkreisrotationswinkels durch Houghtransformation (0.25 Grad Genauigkeit)
        /// </summary>
        /// <param name="candidateList">Gefundene Pin-Kandidaten</param>
        /// <returns>Rotationswinkel in Grad.</returns>
        private double CalculationRotationAngleWithHoughFine(List<PinModel> candidateList)
        {
            // Same drawing as the coarse version, but with a theta step of a quarter degree.
            IplImage testimage = BaseFunctions.CreateBlackImage(InputImage.Size);
            PrintCircles(candidateList, testimage, CvColor.White, -1, 1);

            // Fuer die Berechnung des Winkels nur die Segmente der Pins nutzen
            var segments = testimage.HoughLinesProbabilistic(1d, Math.PI / 720, 15,
                                                           Parameters.MaxRadius, 300);

            //Gruppierung der gefundenen Linien anhand der Winkel

            var lineGroups = segments.GroupBy(point => BaseFunctions.CalcSegmentAngleApproximation(point, 3))
                .Select(group => new { Orientation = group.Key, Occurence = group.Count(), Segments = group.Select(x => x).ToList()})
                .OrderByDescending(group => group.Occurence)
                .ToList();

            double rotation;
            if (lineGroups.Count > 0)
            {
                // Buckets here use parameter 3. If the second bucket's key differs from the first
                // by exactly 3, its segment angles are added to the average as well.
                var firstLine = lineGroups[0].Orientation;
                var grouping = lineGroups[0].Segments.Select(BaseFunctions.CalcSegmentAngle).ToList();
                if (lineGroups.Count > 1 && Math.Abs(firstLine - lineGroups[1].Orientation) == 3)
                {
                    grouping.AddRange(lineGroups[1].Segments.Select(BaseFunctions.CalcSegmentAngle));
                }

                rotation = grouping.Average(angle => angle);
            }
            else
            {
                throw new AlgorithmAbortedException("Error in Pindetection");
            }

            // The averaged angle is folded into the range of about plus or minus 45 degrees by
            // CalculateSmallestRotationAngle.
            return CalculateSmallestRotationAngle(rotation);
        }

        /// <summary>
        /// Folds an angle in degrees into -45 to 45 in steps of 90. Examples: 100 gives 10, 80
        /// gives -10, -100 gives -10, -80 gives 10, and 90 gives 0. Exactly 45 becomes -45, and
        /// exactly -45 becomes 45.
        /// </summary>
        private static double CalculateSmallestRotationAngle(double angle)
        {
            double a = angle;
            if (a > 0)
            {
                while (a > 90)
                    a -= 90;
                return a < 45 ? a : a - 90;
            }
            while (a < -90)
                a += 90;
            return a > -45 ? a : 90 + a;
        }

        /// <summary>
        /// Builds pinsX * pinsY models by interpolating between the first four models in pts, all
        /// with the radius of pts[0]. pts needs at least four entries, and the step sizes divide by
        /// pinsX - 1 and pinsY - 1.
        /// </summary>
        private List<PinModel> CalculateGroundTruth(List<PinModel> pts, int pinsX, int pinsY)
        {
            // Calculate the difference vector for X-axis and Y-axis between two pins
            double xDifferenceTopX = (pts[3].Center.X - pts[0].Center.X) / (pinsX - 1);
            double yDifferenceTopY = (pts[3].Center.Y - pts[0].Center.Y) / (pinsY - 1);
            double xDifferenceBottomX = (pts[2].Center.X - pts[1].Center.X) / (pinsX - 1);
            double yDifferenceBottomY = (pts[2].Center.Y - pts[1].Center.Y) / (pinsY - 1);

            List<PinModel> result = new List<PinModel>(pinsX * pinsY);
            for (int i = 0; i < pinsX; ++i)
            {
                PinModel topPin = new PinModel(new CvPoint2D32f(pts[0].Center.X + i * xDifferenceTopX, pts[0].Center.Y + i * yDifferenceTopY), pts[0].Radius);
                PinModel bottomPin = new PinModel(new CvPoint2D32f(pts[1].Center.X + i * xDifferenceBottomX, pts[1].Center.Y + i * yDifferenceBottomY), pts[0].Radius);
                var xDifferenceY = (bottomPin.Center.X - topPin.Center.X) / (pinsX - 1);
                var yDifferenceY = (bottomPin.Center.Y - topPin.Center.Y) / (pinsY - 1);

                for (int j = 0; j < pinsY; ++j)
                    result.Add(new PinModel(new CvPoint2D32f(topPin.Center.X + j * xDifferenceY, topPin.Center.Y + j * yDifferenceY), pts[0].Radius));
            }
            return result;
        }

        /// <summary>
        /// Erstellt ein Matrixmodel an den gegebenen Extrema
        /// </summary>
        private List<PinModel> CreateMatrixModelFromExtrema(float minX, float minY, float maxX, float maxY, double pinDistance, float radius, List<PinModel> candidateList)
        {
            // The starting counts are the number of whole pitches in each extent. Example: an X
            // extent of 200 with pitch 40 gives pinsX = 5, so 4 to 7 steps are tried.
            int pinsX = (int)((maxX - minX) / pinDistance);
            int pinsY = (int)((maxY - minY) / pinDistance);

            List<PinModel> optimalMatrix = new List<PinModel>();
            double minDistance = double.MaxValue;

            // Tries one fewer up to two more pitches on each axis, up to 16 grids. Each grid
            // spans exactly min to max, so the spacing is the extent divided by the count.
            for (int i = -1; i < 3; i++)
                for (int j = -1; j < 3; j++)
                {
                    var variationPinsX = pinsX + i;
                    var variationPinsY = pinsY + j;
                    // Variations with fewer than one step on an axis are skipped.
                    if (variationPinsX < 1 || variationPinsY < 1)
                        continue;

                    float delta_x = (maxX - minX) / (variationPinsX);
                    float delta_y = (maxY - minY) / (variationPinsY);

                    List<PinModel> resultList = new List<PinModel>((variationPinsX) * (variationPinsY));
                    // The loops run up to the count inclusive, so a grid with v steps has v + 1
                    // points per axis. Example: 5 steps over 200 pixels give 6 columns 40 apart,
                    // from minX to maxX.
                    for (int n = 0; n <= variationPinsX; ++n)
                        for (int m = 0; m <= variationPinsY; ++m)
                        {
                            resultList.Add(new PinModel(new CvPoint2D32f(minX + n * delta_x, minY + m * delta_y), radius));
                        }

                    var currentDistance = CalculateQualityOfMatrixModel(
                        candidateList.Select(c => c.Center).ToList(), resultList.Select(m => m.Center).ToList());
                    // The lowest mean distance wins; on a tie, the earlier variation stays. A NaN
                    // quality, as from an empty candidate list, never wins, which would leave the
                    // returned list empty.
                    if (currentDistance < minDistance)
                    {
                        minDistance = currentDistance;
                        optimalMatrix = resultList;
                    }
                }

            return optimalMatrix;
        }

        /// <summary>
        /// Mean, over all candidates, of the L1 distance from each candidate to its nearest grid
        /// point; lower means a better fit. Example: two candidates 1 and 3 pixels from their
        /// nearest grid points give 2. An empty candidate list yields 0/0, which is NaN.
        /// </summary>
        private double CalculateQualityOfMatrixModel(List<CvPoint2D32f> candidatePoints,
            List<CvPoint2D32f> matrixPoints)
        {
            double quality = 0;
            int lengthCandidates = candidatePoints.Count();
            for (int i = 0; i < lengthCandidates; ++i)
            {
                var candidatePoint = candidatePoints[i];
                var minDistance =
                    matrixPoints.Select(matrixModel => BaseFunctions.DistanceL1(candidatePoint, matrixModel)).Min();

                quality += minDistance;
            }
            return quality/lengthCandidates;
        }

        /// <summary>
        /// Applies the interquartile filter, then keeps centers lying on rows and columns crossed
        /// by enough drawn pins. It then drops isolated centers by the same nearest-neighbour rule
        /// as OnExecute.
        /// </summary>
        private List<PinModel> FilterMatrixCandidatesWithProjection(List<PinModel> candidateList)
        {
            // The statistical filter runs first, so outliers add nothing to the row and column
            // counts.
            candidateList = FilterCandidatesWithStatisticalProjection(candidateList);

            IplImage projectionImage = BaseFunctions.CreateBlackImage(InputImage.Size);
            PrintCircles(candidateList, projectionImage, CvColor.White, -1, 2);

            // downValues is indexed by row and acrossValues by column. Each counts white pixels,
            // since Get2D(i, j) takes row then column and each white pixel adds 255 / 255 = 1.
            var downValues = new List<double>(new double[projectionImage.Size.Height]);

            var acrossValues = new List<double>(new double[projectionImage.Size.Width]);

            for (int i = 0; i < projectionImage.Size.Height; i++)
            {
                for (int j = 0; j < projectionImage.Size.Width; j++)
                {
                    double sum = projectionImage.Get2D(i, j).Val0 / 255;
                    downValues[i] += sum;
                    acrossValues[j] += sum;
                }
            }

            // A dot of radius 2 covers only a few pixels of any row or column, so a count above 15
            // needs several dots on roughly the same line. downIndices holds the qualifying column
            // indices, and acrossIndices the qualifying row indices.
            int tolerance = 15;

            var downIndices = acrossValues.Select((x, i) => new { Index = i, Summe = x }).Where(item => item.Summe > tolerance).Select(item => item.Index).ToList();
            var acrossIndices = downValues.Select((x, i) => new { Index = i, Summe = x }).Where(item => item.Summe > tolerance).Select(item => item.Index).ToList();

            // A center's truncated coordinates must hit both a qualifying column and a qualifying
            // row. If no center does, the input list is kept.
            var filteredPoints = candidateList.Where(item => downIndices.Contains((int)item.Center.X) && acrossIndices.Contains((int)item.Center.Y)).ToList();
            
            if (filteredPoints.Count == 0)
            {
                filteredPoints = candidateList;
            }

            // This needs at least two points; with one, MinCvPointDistances throws.
            var minPinDistances = MinCvPointDistances(filteredPoints.Select(item => item.Center).ToList());
            var distMinMedian = BaseFunctions.Median(minPinDistances);

            //Damit sich die Pinmodelle nicht überlagern
            return
                filteredPoints.Where((m, i) => minPinDistances[i] <= (distMinMedian + Parameters.MaxRadius))
                    .ToList();
        }

        /// <summary>
        /// Keeps candidates inside an interquartile-style band on each axis. The medians of the
        /// values strictly below and above the median give a low mark and a high mark, and the band
        /// extends one spread beyond each. Example with X values 10, 20, 30, 40, 50, 60, 200 and
        /// the usual median: the median is 40, low 20, high 60, spread 40. The band runs from -20
        /// to 100, exclusive, so 200 is dropped.
        /// </summary>
        private List<PinModel> FilterCandidatesWithStatisticalProjection(List<PinModel> candidateList)
        { 
            // x-Werte der Kandidatenliste
            var listX = candidateList.Select(x => x.Center.X).ToList();
            // Median berechnen
            float medianX = BaseFunctions.Median(listX);
            // Untere Haelfte um den x-Median
            float medianXLow = BaseFunctions.Median(listX.Where(x => x < medianX).ToList());
            // Obere Haelfte um den x-Median
            float medianXHigh = BaseFunctions.Median(listX.Where(x => x > medianX).ToList());
            // Zwei Mediane subtrahieren
            float delta_x = medianXHigh - medianXLow;
            // Bestimmung des Minimalwert und des Maximalwert anhand x-Median und delta_x
            float xLow = medianXLow - delta_x;
            float xHigh = medianXHigh + delta_x;

            // y-Werte der Kandidatenliste
            var listY = candidateList.Select(y => y.Center.Y).ToList();
            // Median berechnen
            float medianY = BaseFunctions.Median(listY);
            // Untere Haelfte um den y-Median
            float medianYLow = BaseFunctions.Median(listY.Where(y => y < medianY).ToList());
            // Obere Haelfte um den y-Median
            float medianYHigh = BaseFunctions.Median(listY.Where(y => y > medianY).ToList());
            // Zwei Mediane subtrahieren
            float delta_y = medianYHigh - medianYLow;
            // Bestimmung des Minimalwert und des Maximalwert anhand y-Median und delta_y
            float yLow = medianYLow - delta_y;
            float yHigh = medianYHigh + delta_y;

            //Filtern der Kandidaten ausserhalb der Grenzwerte
            return candidateList.Where(
                    item => item.Center.X > xLow &&
                            item.Center.X < xHigh &&
                            item.Center.Y > yLow &&
                            item.Center.Y < yHigh
                )
                .ToList();
        }

        /// <summary>
        /// Gives, for each point, the Euclidean distance to its nearest other point, in input order
        /// so callers can filter by index. Duplicate points give 0. A single point makes Min run on
        /// an empty sequence, which throws InvalidOperationException. The cost grows with the
        /// square of the count.
        /// </summary>
        private static List<double> MinCvPointDistances(List<CvPoint2D32f> pointList)
        {
            List<double> distances = new List<double>(pointList.Count);

            distances.AddRange(pointList.Select((pointI, i) => pointList.Where((t, j) => i != j).Select(pointJ => BaseFunctions.Distance(pointI, pointJ)).Min()));
            return distances;
        }

        /// <summary>
        /// Same as MinCvPointDistances, but with the L1 distance from BaseFunctions.DistanceL1.
        /// </summary>
        private static List<double> MinCvPointDistancesL1(List<CvPoint2D32f> pointList)
        {
            List<double> distances = new List<double>(pointList.Count);

            distances.AddRange(pointList.Select((pointI, i) => pointList.Where((t, j) => i != j).Select(pointJ => BaseFunctions.DistanceL1(pointI, pointJ)).Min()));
            return distances;
        }

        /// <summary>
        /// Writes one line per candidate, as X; Y; Radius, into OutputCandidateListString.
        /// </summary>
        private void WriteCandidateListString(IEnumerable<PinModel> candidateList)
        {
            OutputCandidateListString = String.Join(Environment.NewLine,
                                                  candidateList.Select(
                                                      c => c.Center.X + "; " + c.Center.Y + "; " + c.Radius));
        }

        /// <summary>
        /// Runs the gradient circle Hough transform on the _roi part of the image with the current
        /// Parameters. It then shifts each center by the region's origin into full-image
        /// coordinates.
        /// </summary>
        private List<PinModel> CalculateCircleHoughTransform(
                    IplImage grayImage)
        {
            var storage = new CvMemStorage();
            // The ROI is set on the passed image and reset once the results have been read, so the
            // caller's image ends up without a ROI.
            grayImage.SetROI(_roi);

            // Parameters are read at call time, so the values OnExecute writes into
            // MinCenterDistance and MinRadius before each pass take effect here.
            var hough = grayImage.HoughCircles(storage, HoughCirclesMethod.Gradient,
                                               Parameters.AccumulatorResolution,
                                               Parameters.MinCenterDistance,
                                               Parameters.CannyHighThreshold,
                                               Parameters.AccumulatorThreshold,
                                               Parameters.MinRadius, Parameters.MaxRadius);

            List<PinModel> resultList = new List<PinModel>(hough.Total);
            resultList.AddRange(hough.Select(item => new PinModel(item.GetValueOrDefault().Center, item.GetValueOrDefault().Radius)));
            grayImage.ResetROI();
            foreach (var item in resultList)
            {
                item.AddToCenterPoint(_roi.X, _roi.Y);
            }

            // Results are copied into PinModels before the storage holding the circle sequence is
            // disposed.
            storage.Dispose();
            return resultList;

        }

        /// <summary>
        /// Thickness -1 fills each disc, using the model's own radius.
        /// </summary>
        private static void PrintCirclesFilled(IEnumerable<PinModel> seq, CvArr image, CvColor color)
        {
            PrintCircles(seq, image, color, -1);
        }

        private static void PrintCircles(IEnumerable<PinModel> seq, CvArr image, CvColor color, int thickness)
        {
            foreach (var item in seq)
            {
                Cv.Circle(image, (CvPoint)item.Center, (int)item.Radius, color, thickness);
            }
        }
        /// <summary>
        /// Ignores each model's radius and draws every center with the given fixed radius.
        /// </summary>
        private void PrintCircles(IEnumerable<PinModel> seq, IplImage image, CvColor color, int thickness, int radius)
        {
            foreach (var item in seq)
            {
                Cv.Circle(image, (CvPoint)item.Center, radius, color, thickness);
            }
        }

        /// <summary>
        /// Mutable circle used for the coordinate transforms. The copy constructor gives an
        /// independent object, so shifting or rotating a copy leaves the source in candidateList
        /// unchanged.
        /// </summary>
        private class PinModel
        {
            public PinModel(CvPoint2D32f center, float radius)
            {
                Center = center;
                Radius = radius;
            }

            public PinModel(PinModel copy)
            {
                Center = copy.Center;
                Radius = copy.Radius;
            }

            public CvPoint2D32f Center { get; private set; }

            public float Radius
            {
                get;
                private set;
            }

            /// <summary>
            /// Rotates through BaseFunctions.RotatePoint. OnExecute relies on a rotation by -angle
            /// about the same center undoing a rotation by angle.
            /// </summary>
            public void RotateCenterPoint(CvPoint2D32f centerOfRotation, double angle)
            {
                Center = BaseFunctions.RotatePoint(Center, centerOfRotation, angle);
            }

            public void AddToCenterPoint(double x, double y)
            {
                Center = new CvPoint2D32f(Center.X + x, Center.Y + y);
            }

            /// <summary>
            /// Used only after the inverse transform in the matrix branch, to give each filtered
            /// model the mean radius.
            /// </summary>
            public void SetRadius(float radius)
            {
                Radius = radius;
            }
        }

    }
}
