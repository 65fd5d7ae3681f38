/*
 * Estimates the vertical displacement between two images of equal size. Strong corners found in
 * the first image inside a region of interest become short vertical lines. Each line's intensity
 * profile is matched against a profile taken from the second image at the same column, moved down
 * by the rounded initial shift. OnExecute runs the steps in order: it builds or reuses the ROI,
 * finds and filters corners, places lines, draws a debug image, then adds the trimmed mean of the
 * subpixel matches to the rounded initial shift. The ROI, the rounded shift and the parameters
 * live in fields that every helper reads, so _imageRoi and _initialShiftInt must be set before
 * FindCorners and the later steps run.
 */
using System;
using System.Collections.Generic;
using DorviTro.Algorithms;
using OpenCvSharp;

namespace HR600Algorithm
{
    public class CalculateImageShiftAlgorithm3 : Algorithm
    {
        string _testImagePath = @"..\";
        bool _saveTestImages = true;
        /// <summary>
        /// CalculateLinePositions uses this fixed height to keep shifted lines inside the second
        /// image; it is not taken from the input images.
        /// </summary>
        const int _imageHeight = 1024;

        readonly CalculateImageShiftAlgorithm3Parameters _parameters = new CalculateImageShiftAlgorithm3Parameters();

        /// <summary>
        /// Expected displacement of InputImage2 content relative to InputImage1. It is rounded to
        /// an int on each execution, and the measured residual is added back to it.
        /// </summary>
        double _initialShift = 160;
        int _initialShiftInt;

        /// <summary>
        /// When both X and Y are ≤ 0, OnExecute replaces this with a square centred on the image.
        /// The computed value stays in the field, so later executions reuse it while its X or Y is
        /// positive.
        /// </summary>
        CvRect _imageRoi;


        public struct DataNames
        {
            public const string InputImage1 = "InputImage1";
            public const string InputImage2 = "InputImage2";
            public const string InputComponentOBB = "InputComponentOBB";
            public const string OutputShift = "OutputShift";
            public const string OutputTargetImageWithRoi = "OutputTargetImageWithRoi";
        }

        public struct ParameterNames
        {
            public const string RoiGrowFactor = "RoiGrowFactor";
            public const string TargetRoiGrowValue = "TargetRoiGrowValue";
            public const string LineDistanceFromBorder = "LineDistanceFromBorder";
            public const string LineShrink = "LineShrink";
            public const string SubpixelPrecision = "SubpixelPrecision";
            public const string LineLength = "LineLength";
        }

        public class CalculateImageShiftAlgorithm3Parameters : AlgorithmParameters
        {
            public CalculateImageShiftAlgorithm3Parameters()
            {
                // The getters unbox with exact casts, so each entry must keep exactly these types:
                // float, float, int, int, double, int. The default RoiGrowFactor of 0.9 has no
                // effect, because only factors above 1 are applied.
                Parameters.Add(ParameterNames.RoiGrowFactor, 0.9f);
                Parameters.Add(ParameterNames.TargetRoiGrowValue, 20f);
                Parameters.Add(ParameterNames.LineDistanceFromBorder, 22);
                Parameters.Add(ParameterNames.LineShrink, 5);
                // Used twice: rounded to an int for the half-pixel acceptance margin, and as a
                // double divisor that turns profile offsets into pixels.
                Parameters.Add(ParameterNames.SubpixelPrecision, 8.0);
                Parameters.Add(ParameterNames.LineLength, 40);
            }

            public float RoiGrowFactor
            {
                get { return (float) Parameters[ParameterNames.RoiGrowFactor]; }
                set { UpdateParameter(ParameterNames.RoiGrowFactor, value); }
            }

            public float TargetRoiGrowValue
            {
                get { return (float)Parameters[ParameterNames.TargetRoiGrowValue]; }
                set { UpdateParameter(ParameterNames.TargetRoiGrowValue, value); }
            }

            public int LineDistanceFromBorder
            {
                get { return (int) Parameters[ParameterNames.LineDistanceFromBorder]; }
                set { UpdateParameter(ParameterNames.LineDistanceFromBorder, value); }
            }

            public int LineShrink
            {
                get { return (int)Parameters[ParameterNames.LineShrink]; }
                set { UpdateParameter(ParameterNames.LineShrink, value); }
            }

            public double SubpixelPrecision
            {
                get { return (double)Parameters[ParameterNames.SubpixelPrecision]; }
                set { UpdateParameter(ParameterNames.SubpixelPrecision, value); }
            }

            public int LineLength
            {
                get { return (int)Parameters[ParameterNames.LineLength]; }
                set { UpdateParameter(ParameterNames.LineLength, value); }
            }

        }

        public CalculateImageShiftAlgorithm3Parameters Parameters
        {
            get
            {
                return _parameters;
            }
        }
        public CvRect ImageRoi
        {
            get
            {
                return _imageRoi;
            }
            set
            {
                _imageRoi = value;
            }
        }
        public double InitialShift
        {
            get { return _initialShift; }
            set { _initialShift = value; }
        }
        public string TestImagePath
        {
            get { return _testImagePath; }
            set { _testImagePath = value; }
        }
        public bool SaveTestImages{
            get { return _saveTestImages; }
            set { _saveTestImages = value; }
        }
        public IplImage InputImage1
        {
            get { return Data.Inputs[DataNames.InputImage1].Item as IplImage; }
            set { Data.Inputs[DataNames.InputImage1].Item = value; }
        }
        public IplImage InputImage2
        {
            get { return Data.Inputs[DataNames.InputImage2].Item as IplImage; }
            set { Data.Inputs[DataNames.InputImage2].Item = value; }
        }
        public CvBox2D InputComponentOBB
        {
            get { return (CvBox2D)Data.Inputs[DataNames.InputComponentOBB].Item; }
            set { Data.Inputs[DataNames.InputComponentOBB].Item = value; }
        }

        public double OutputShift
        {
            get { return (double)Data.Outputs[DataNames.OutputShift].Item; }
            private set { Data.Outputs[DataNames.OutputShift].Item = value; }
        }
        public IplImage OutputTargetImageWithRoi
        {
            get { return Data.Outputs[DataNames.OutputTargetImageWithRoi].Item as IplImage; }
            set { Data.Outputs[DataNames.OutputTargetImageWithRoi].Item = value; }
        }


        protected override void OnInitInstance()
        {
            // Registers the typed slots that the input and output properties above read and write.
            // algorithmParameters receives the same instance that Parameters returns.
            Inputs.Add(DataNames.InputImage1, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputImage2, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputComponentOBB, new DataItem(typeof(CvBox2D)));
            Outputs.Add(DataNames.OutputShift, new DataItem(typeof(double)));
            Outputs.Add(DataNames.OutputTargetImageWithRoi, new DataItem(typeof(IplImage)));

            algorithmParameters = _parameters;
        }

        protected override void OnExecute()
        {
            // A size mismatch ends the run with shift 0 before any field is touched.
            if (InputImage1.Size.Width != InputImage2.Size.Width || InputImage1.Size.Height != InputImage2.Size.Height)
            {
                OutputShift = 0;
                return;
            }

            // Convert.ToInt32 rounds half to even, so 160.5 becomes 160 and 161.5 becomes 162.
            // Matching then measures only the residual relative to this integer.
            _initialShiftInt = Convert.ToInt32(_initialShift);
            OutputShift = 0;
            if (_imageRoi.X <= 0 && _imageRoi.Y <= 0)
            {
                _imageRoi = CreateRoiAccordingToComponentBox();
            }
            CvPoint2D32f[] corners = FindCorners();

            //delete all bad corners
            List<CvPoint2D32f> newCorners = DeleteInvalidCorners(corners);

            if (newCorners.Count == 0)
            {
                OutputShift = 0;
                return;
            }

            List<CvPoint> startPoints;
            List<CvPoint> endPoints;
            // Lines whose shifted end falls too low are dropped here, so the lists may be empty;
            // SubpixelMatching then returns false.
            CalculateLinePositions(newCorners, out startPoints, out endPoints);

            // Runs before matching, so OutputTargetImageWithRoi is produced even when matching
            // fails.
            SaveTargetLineImage(startPoints, endPoints);

            double shift;
            bool success = SubpixelMatching(startPoints, endPoints, out shift);
            if (success)
            {
                // For example, an initial shift of 160 and a residual of 1.25 give 161.25.
                OutputShift = _initialShiftInt + shift;
            }
            else
            {
                OutputShift = 0;
            }
        }

        /// <summary>
        /// Detects at most ROI width / 10 corners in a grayscale copy of InputImage1, limited by
        /// the mask to the ROI minus a band of LineDistanceFromBorder at its top and bottom.
        /// </summary>
        CvPoint2D32f[] FindCorners()
        {
            IplImage eigImage = new IplImage(InputImage1.Size, BitDepth.F32, 1);
            IplImage tempImage = new IplImage(InputImage1.Size, BitDepth.F32, 1);
            IplImage maskImage = CreateMaskImage();
            CvPoint2D32f[] corners;

            // Example: an ROI width of 200 gives cornerCount 20, halfMinDistance 10 and
            // minDistance 200/13 = 15. The division is integer division, done before widening to
            // double.
            int cornerCount=_imageRoi.Width/10;
            int halfMinDistance = cornerCount / 2;
            double minDistance = _imageRoi.Width / (3+halfMinDistance);

            IplImage grayscaleImage = new IplImage(InputImage1.Size, InputImage1.Depth, 1);
            // BgrToGray expects InputImage1 to be a 3-channel BGR image.
            InputImage1.CvtColor(grayscaleImage, ColorConversion.BgrToGray);

            // cornerCount is the maximum on entry and the number found on return. 0.01 is the
            // quality level relative to the strongest corner response.
            Cv.GoodFeaturesToTrack(grayscaleImage, eigImage, tempImage, out corners, ref cornerCount, 0.01, minDistance, maskImage);

            eigImage.Dispose();
            tempImage.Dispose();
            maskImage.Dispose();
            grayscaleImage.Dispose();

            return corners;
        }

        /// <summary>
        /// Delete all points that have a nuumerical problem.
        /// </summary>
        List<CvPoint2D32f> DeleteInvalidCorners(CvPoint2D32f[] corners)
        {
            List<CvPoint2D32f> newCorners = new List<CvPoint2D32f>();
            foreach (CvPoint2D32f corner in corners)
            {
                // A coordinate of exactly 0 is rejected as well as negative, NaN and infinite
                // ones.
                if (CheckCornerCoordinate(corner.X) && CheckCornerCoordinate(corner.Y))
                {
                    newCorners.Add(corner);
                }
            }
            return newCorners;
        }

        static bool CheckCornerCoordinate(float x)
        {
            if (Single.IsNaN(x) || Single.IsInfinity(x) || x <= 0)
            {
                return false;
            }
            return true;
        }

        IplImage CreateMaskImage()
        {
            IplImage maskImage = new IplImage(InputImage1.Size, BitDepth.U8, 1);
            maskImage.SetZero();
            // Full ROI width, with LineDistanceFromBorder trimmed from the top and bottom.
            // Thickness −1 fills the rectangle with 255 so the detector accepts pixels inside it.
            var rect = new CvRect(_imageRoi.Left, _imageRoi.Top + _parameters.LineDistanceFromBorder,
                                          _imageRoi.Width, _imageRoi.Height - 2 * _parameters.LineDistanceFromBorder);
            maskImage.Rectangle(rect, new CvScalar(255), -1);
            return maskImage;
        }


        /// <summary>
        /// Returns false when no line yields an interior match. Otherwise shift is the residual in
        /// pixels relative to _initialShiftInt.
        /// </summary>
        bool SubpixelMatching(List<CvPoint> startPoints, List<CvPoint> endPoints, out double shift)
        {
            shift = 0;
            int subpixelPrecision = Convert.ToInt32(_parameters.SubpixelPrecision);
            int subpixelPrecisionHalf = subpixelPrecision / 2;

            List<int> subpixelMatches = new List<int>();
            for (int i = 0; i < startPoints.Count; i++)
            {
                // The template is the line minus LineShrink pixels at each end, while the
                // InputImage2 window is the full line moved down by _initialShiftInt. A zero
                // residual therefore appears as an offset of LineShrink pixels, which is
                // subtracted at the end.
                int y1 = startPoints[i].Y + _parameters.LineShrink;
                int y2 = endPoints[i].Y - _parameters.LineShrink;
                int y1a = startPoints[i].Y + _initialShiftInt;
                int y2a = endPoints[i].Y + _initialShiftInt;

                // The final division treats profile indices as steps of 1/SubpixelPrecision pixel.
                double[] profile1 = PadRowAnalysisAlgorithm.GetLineProfile2(InputImage1, startPoints[i].X, y1, startPoints[i].X, y2, _parameters.SubpixelPrecision);
                double[] profile2 = PadRowAnalysisAlgorithm.GetLineProfile2(InputImage2, startPoints[i].X, y1a, startPoints[i].X, y2a, _parameters.SubpixelPrecision);

                int maxShift;
                int subpixelMatch = MatchProfiles(profile1, profile2, out maxShift);

                // Offsets within subpixelPrecisionHalf samples of either end of the search range
                // are discarded. With precision 8 only offsets 5 through maxShift − 5 pass. This
                // also drops the 0 that MatchProfiles returns when no score is positive.
                if (subpixelMatch > subpixelPrecisionHalf && subpixelMatch < maxShift - subpixelPrecisionHalf)
                {
                    subpixelMatches.Add(subpixelMatch);
                }
            }

            if (subpixelMatches.Count == 0)
            {
                return false;
            }

            List<int> newSubpixelMatches = new List<int>();

            subpixelMatches.Sort();

            // Trims 20% from each end of the sorted list. With 10 matches, removeCount is 2 and
            // indices 2..7 are kept; fewer than 5 matches trim nothing.
            int removeCount = subpixelMatches.Count * 20 / 100;
            for (int i = removeCount; i < subpixelMatches.Count - removeCount; i++)
            {
                newSubpixelMatches.Add(subpixelMatches[i]);
            }
            if (newSubpixelMatches.Count == 0)
            {
                return false;
            }
            double tmpShift = 0;
            foreach (var item in newSubpixelMatches)
            {
                tmpShift += item;
            }
            tmpShift = tmpShift / newSubpixelMatches.Count;

            // Example: a mean of 41 with precision 8 and LineShrink 5 gives 41/8 − 5 = 0.125
            // pixel.
            shift = tmpShift / _parameters.SubpixelPrecision - _parameters.LineShrink;
            return true;
        }

        /// <summary>
        /// Each corner becomes a vertical segment of LineLength centred on its rounded position.
        /// </summary>
        void CalculateLinePositions(List<CvPoint2D32f> corners, out List<CvPoint> startPoints, out List<CvPoint> endPoints)
        {
            startPoints = new List<CvPoint>();
            endPoints = new List<CvPoint>();
            int lineLengthHalf = _parameters.LineLength / 2;


            for (int i = 0; i < corners.Count; i++)
            {
                int cornerY = Convert.ToInt32(corners[i].Y);
                int lineStartY = cornerY - lineLengthHalf;
                int lineEndY = cornerY + lineLengthHalf;

                // Example: corner y 300, LineLength 40, border 22 and initial shift 160 give an
                // end of 320, and 1024 − 1 − 22 − 320 − 160 = 521 > 0, so the line is kept. A line
                // is dropped once its shifted end reaches within LineDistanceFromBorder + 1 rows
                // of row 1023.
                int canidateCornerY = _imageHeight - 1 - _parameters.LineDistanceFromBorder - lineEndY - _initialShiftInt;
                if (canidateCornerY > 0)
                {
                    int cornerX = Convert.ToInt32(corners[i].X);
                    startPoints.Add(new CvPoint(cornerX, lineStartY));
                    endPoints.Add(new CvPoint(cornerX, lineEndY));
                }
            }
        }

        /// <summary>
        /// ROI is created from input component OBB.
        /// </summary>
        CvRect CreateRoiAccordingToComponentBox()
        {
            // Example: an OBB of 100×80 with the default grow value 20 gives a side of 120. On a
            // 1280×1024 image that yields left 580, top 452 and width min(699, 120) = 120.
            float boxSideLength = Math.Max(InputComponentOBB.Size.Width, InputComponentOBB.Size.Height);
            float tmpFactor = 1.0f;
            if (_parameters.RoiGrowFactor > 1)
            {
                tmpFactor = _parameters.RoiGrowFactor;
            }
            int roiSideLength = Convert.ToInt32((boxSideLength + _parameters.TargetRoiGrowValue) * tmpFactor);
            int roiSideLengthHalf = roiSideLength / 2;
            int roiLeft = InputImage1.Width / 2 - roiSideLengthHalf;
            int roiTop = InputImage1.Height / 2 - roiSideLengthHalf;
            // Width and height are capped by the distance from the unclamped left and top edges to
            // the last column and row.
            int maxRoiLeft = InputImage1.Width - 1 - roiLeft;
            int maxRoiTop = InputImage1.Height - 1 - roiTop;

            return new CvRect
                        {
                            X = Math.Max(0, roiLeft),
                            Y = Math.Max(0, roiTop),
                            Width = Math.Min(maxRoiLeft, roiSideLength),
                            Height = Math.Min(maxRoiTop, roiSideLength)
                        };
        }



        /// <summary>
        /// Draws the lines in (255,0,0) and the ROI in (0,255,0) on a clone of InputImage1. The
        /// clone is handed out as OutputTargetImageWithRoi, so it is not disposed here.
        /// </summary>
        void SaveTargetLineImage(List<CvPoint> startPoints, List<CvPoint> endPoints)
        {
            IplImage targetImage = InputImage1.Clone();

            for (int i = 0; i < startPoints.Count; i++)
            {
                targetImage.Line(startPoints[i], endPoints[i], new CvScalar(255, 0, 0), 2, LineType.Link4, 0);
            }
            CvBox2D roiBox = new CvBox2D(
                new CvPoint2D32f { X = _imageRoi.Left + _imageRoi.Size.Width * 0.5f, Y = _imageRoi.Top + _imageRoi.Size.Height * 0.5f },
                _imageRoi.Size, 0);
            BaseFunctions.DrawBox(targetImage, roiBox, new CvScalar(0, 255, 0), 2);
            if (_saveTestImages)
            {
                targetImage.SaveImage(_testImagePath + "targetLines.png");
            }
            OutputTargetImageWithRoi = targetImage;
        }

        /// <summary>
        /// Returns the offset from 0 to maxShift − 1 with the highest normalised cross-correlation,
        /// computed without mean subtraction. It returns 0 when no score exceeds 0, including
        /// windows with zero energy, whose NaN score never compares greater.
        /// </summary>
        public static int MatchProfiles(double[] templateProfile, double[] targetProfile, out int maxShift)
        {
            maxShift = targetProfile.Length - templateProfile.Length;

            double max = 0;
            int maxPos = 0;
            double targetSum = 0;

            // calc effective target length
            for (int i = 0; i < templateProfile.Length; i++)
            {
                targetSum += templateProfile[i] * templateProfile[i];
            }

            // Squares are precomputed so effM can sum the energy of each candidate window.
            double[] tmpTargProfile = new double[targetProfile.Length];
            for (int i = 0; i < targetProfile.Length; i++)
            {
                tmpTargProfile[i] = targetProfile[i] * targetProfile[i];
            }

            // matching
            for (int j = 0; j < maxShift; j++)
            {
                double res = 0;
                double effM = 0;

                for (int i = 0; i < templateProfile.Length; i++)
                {
                    res += templateProfile[i] * targetProfile[i + j];
                    effM += tmpTargProfile[i + j];
                }

                double normalizeValue = Math.Sqrt(targetSum * effM);
                res /= normalizeValue;
                if (res > max)
                {
                    max = res;
                    maxPos = j;
                }
            }

            return maxPos;
        }
    }
}
