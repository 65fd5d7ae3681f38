/*
 * Estimates image sharpness from one channel of a camera frame. Execute masks the frame to a fixed
 * window chosen by SelectedOptic. It then smooths and thresholds that window to find the largest
 * bright regions, merges them into one rotated box and turns the box into an upright rectangle.
 * CalculateFocusValue splits the pixels inside that rectangle at intensity 100, reports the gap
 * between the dark and bright means as FocusValue, and stores both halves as OutputBackgroundImage
 * and OutputForegroundImage. The intermediate images live in fields but are freed at the end of
 * every Execute, together with the caller's InputRedImage.
 */
using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Device.CalnoMex;
using log4net;
using System.Drawing;
using OpenCvSharp;
using System.Windows;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    public class FocusFindingAlgorithm : IFocusFindingAlgorithm, IPridanexIPAlgorithmBase, ICalnoMexBase, IDisposable
    {
        #region ICalnoMexBase Members

       public AlgorithmStatusType AlgStatus
        {
            get; set;
        }

        /// <summary>
        /// Result of the last Execute: the gap between the dark and bright means, or 0 when no
        /// rectangle is found or the statistics fail. It is left unchanged when InputRedImage is
        /// null.
        /// </summary>
        public double FocusValue { get;  set; }



        /// <summary>
        /// Execute disposes this bitmap when it finishes, so a new one must be assigned before each
        /// call.
        /// </summary>
        public Bitmap InputRedImage { get; set;
        }

        /// <summary>
        /// Set by CalculateFocusValue to the quarter-size, smoothed rectangle crop with pixels
        /// above 100 zeroed.
        /// </summary>
        public Bitmap OutputBackgroundImage { get; set;
        }

        /// <summary>
        /// Set by CalculateFocusValue to the quarter-size, smoothed rectangle crop with pixels at
        /// or below 100 zeroed.
        /// </summary>
        public Bitmap OutputForegroundImage { get; set;
        }



        /// <summary>
        /// Chooses the analysis window in Execute; any value other than WideAngleOptic uses the
        /// larger window.
        /// </summary>
        public Optic SelectedOptic { get; set;
        }

        /// <summary>
        /// Applies OpenCV's 2x3 rotation matrix at scale 1 to the homogeneous point (x, y, 1). With
        /// y pointing down, positive angles turn counter-clockwise on screen, so (10, 0) rotated
        /// about (0, 0) by 90 becomes about (0, -10).
        /// </summary>
        public static CvPoint2D32f RotatePoint(CvPoint2D32f p, CvPoint2D32f center, double angleInDegrees)
        {
            CvMat transformationMatrix = Cv.GetRotationMatrix2D(center, angleInDegrees, 1);
            CvMat originalPoint = new CvMat(3, 1, MatrixType.F32C1);
            originalPoint.SetReal2D(0, 0, p.X);
            originalPoint.SetReal2D(1, 0, p.Y);
            originalPoint.SetReal2D(2, 0, 1);
            CvMat rotatedPoint = new CvMat(2, 1, MatrixType.F32C1);
            Cv.MatMul(transformationMatrix, originalPoint, rotatedPoint);
            return new CvPoint2D32f(rotatedPoint.GetReal2D(0, 0), rotatedPoint.GetReal2D(1, 0));

        }
        
        public void Dispose()
        {
        }

        /// <summary>
        /// Frees both the native image fields and the bitmap properties, but the properties still
        /// hold their references afterwards, so they must be reassigned before reuse.
        /// </summary>
        public void DisposeAllImages()
        {
            _inputRedImage?.Dispose();
            InputRedImage?.Dispose();
            _outputBackgroundImage?.Dispose();
            OutputBackgroundImage?.Dispose();
            _outputForegroundImage?.Dispose();
            OutputForegroundImage?.Dispose();
        }

        public void Execute()
        {
            try
            {
                CvRect roiRect;
                // The wide-angle window reaches x = 998 + 645 = 1643 and y = 677 + 576 = 1253; the
                // other window reaches 2158 by 1741, so the input must be at least that large.
                if (SelectedOptic == Optic.WideAngleOptic)
                {
                    roiRect = new OpenCvSharp.CvRect(998, 677, 645, 576);
                }
                else
                {
                    roiRect = new OpenCvSharp.CvRect(476, 258, 1682, 1483);
                }

                // Returning here still runs the finally block, which disposes whatever the fields
                // hold from an earlier call.
                if (InputRedImage == null)
                {
                    return;
                }
                _inputRedImage = BitmapConverter.ToIplImage(InputRedImage);
                _inputImageReduced = Cv.CreateImage(_inputRedImage.Size, _inputRedImage.Depth,
                   _inputRedImage.NChannels);
                // Only the window is copied in below, so the rest is cleared first.
                _inputImageReduced.SetZero();
               
               
                // Setting the same ROI on both images makes the copy transfer only the window, and
                // resetting both ROIs afterwards lets later steps see the full frames.
                _inputRedImage.SetROI(roiRect);
                _inputImageReduced.SetROI(roiRect);
                _inputRedImage.Copy(_inputImageReduced);
                _inputRedImage.ResetROI();
                _inputImageReduced.ResetROI();
                _inputRedImageReduced = new IplImage(_inputImageReduced.Size, _inputImageReduced.Depth, 1);
                // Only the third channel is kept, which is red in OpenCV's BGR layout; this
                // single-channel copy later becomes the mask.
                _inputImageReduced.Split(null, null, _inputRedImageReduced, null);
                // Halving and then doubling the image back acts as a pyramid blur, suppressing
                // small noise before thresholding.
                using (IplImage temp = new IplImage(new CvSize(_inputRedImageReduced.Width / 2, _inputRedImageReduced.Height / 2),
                    _inputRedImageReduced.Depth, _inputRedImageReduced.NChannels))
                {
                    _inputRedImageReduced.PyrDown(temp);           
                    temp.PyrUp(_inputRedImageReduced);
                }
               // Same-size buffers, so Resize between them is a plain copy; the resized one later
               // receives the annotated mask.
               _redImageReducedComponentROI = new IplImage(_inputRedImageReduced.Size, _inputRedImageReduced.Depth,
                   _inputRedImageReduced.NChannels);
               _redImageReducedComponentROIResized = new IplImage(new CvSize(_inputRedImageReduced.Width, _inputRedImageReduced.Height),
                   _inputRedImageReduced.Depth,
                  _inputRedImageReduced.NChannels);
               _inputRedImageReduced.Copy(_redImageReducedComponentROI);
               _redImageReducedComponentROI.Resize(_redImageReducedComponentROIResized);
                // Equalizing first makes the cut-off at 250 keep roughly the brightest few percent
                // of pixels, whatever the exposure.
                _inputRedImageReduced.EqualizeHist(_inputRedImageReduced);
                Cv.Threshold(_inputRedImageReduced, _inputRedImageReduced, 250, 255, ThresholdType.Binary);
                CvBox2D componentBox;
                CvPoint2D32f[] box = new CvPoint2D32f[4];
                // This modifies the mask in place. If no contour qualifies, componentBox stays the zero
                // box at the origin and componentRect ends up empty at (0, 0).
                FindPrintBigContour(_inputRedImageReduced, out componentBox);
                CvPoint2D32f[] boxVertices = componentBox.BoxPoints();
                // Angles below -45 are shifted by 90, so -80 becomes 10, and the smaller of the
                // two equivalent turns is used.
                double angle = componentBox.Angle;
                if (angle < -45)
                    angle += 90;
                // Each corner is turned about the box centre by that angle, so the box can be
                // measured from plain coordinate differences.
                box[0] = RotatePoint(new CvPoint2D32f(boxVertices[0].X,
                    boxVertices[0].Y),
                    componentBox.Center,angle);
                box[1] = RotatePoint(new CvPoint2D32f(boxVertices[1].X,
                    boxVertices[1].Y), componentBox.Center, angle);
                box[2] = RotatePoint(new CvPoint2D32f(boxVertices[2].X,
                    boxVertices[2].Y), componentBox.Center, angle);
                box[3] = RotatePoint(new CvPoint2D32f(boxVertices[3].X,
                    boxVertices[3].Y), componentBox.Center, angle);
                CvRect componentRect = new CvRect();

                // A nonzero rounded row difference between corners 0 and 1 means edge 0-1 gives
                // the height and edge 0-3 the width; otherwise edge 1-2 gives the height and edge
                // 0-1 the width.
                if (Math.Abs(Convert.ToInt32(box[1].Y - box[0].Y)) != 0)
                {
                    componentRect.Height = Math.Abs(Convert.ToInt32(box[1].Y) - Convert.ToInt32(box[0].Y));
                    componentRect.Width = Math.Abs(Convert.ToInt32(box[3].X) - Convert.ToInt32(box[0].X));
                }
                else
                {
                    componentRect.Height = Math.Abs(Convert.ToInt32(box[2].Y) - Convert.ToInt32(box[1].Y));
                    componentRect.Width = Math.Abs(Convert.ToInt32(box[0].X) - Convert.ToInt32(box[1].X));
                }
                // Width / 2 is integer division done before the float subtraction: a centre x of
                // 500.6 and a width of 101 give 500.6 - 50 = 450.6, which rounds to 451.
                componentRect.X = Convert.ToInt32(componentBox.Center.X - componentRect.Width / 2);
                componentRect.Y = Convert.ToInt32(componentBox.Center.Y - componentRect.Height / 2);
                // The rectangle is measured on the unsmoothed, unthresholded third channel of the
                // windowed copy, not on the mask.
                _imageReducedComponentROI = new IplImage(_inputRedImageReduced.Size, _inputRedImageReduced.Depth, 1);
                _inputImageReduced.Split(null, null, _imageReducedComponentROI, null);
                // An empty rectangle, including the zero box returned when nothing is found, gives
                // FocusValue 0 without any calculation.
                if (componentRect.Width > 0 && componentRect.Height > 0)
                {
                    _imageReducedComponentROI.SetROI(componentRect);
                    FocusValue = CalculateFocusValue(_imageReducedComponentROI);
                    _imageReducedComponentROI.ResetROI();
                }
                else
                {
                    FocusValue = 0;
                }
                // Draws the rectangle in white onto the mask and copies the result into the
                // same-size buffer.
                _inputRedImageReduced.DrawRect(componentRect, new CvScalar(255, 255, 255));
                _inputRedImageReduced.Resize(_redImageReducedComponentROIResized);





            }
            finally
            {
                // Every intermediate is released on each exit path, including exceptions.
                _inputRedImageReduced?.Dispose();
                _redImageReducedComponentROI?.Dispose();
                _redImageReducedComponentROIResized?.Dispose();
                _imageReducedComponentROI?.Dispose();
                _inputImageReduced?.Dispose();
                _inputRedImage?.Dispose();
                InputRedImage?.Dispose();
            }
        }

        #endregion

        #region Private member variables...
        
        /// <summary>
        /// Native images that hold intermediate results only for the duration of one Execute call.
        /// </summary>
        IplImage _imageReducedComponentROI;
        IplImage _inputImageReduced;
        IplImage _inputRedImage;
        IplImage _inputRedImageReduced;
        IplImage _outputBackgroundImage;
        IplImage _outputForegroundImage;

        IplImage _redImageReducedComponentROI;
        IplImage _redImageReducedComponentROIResized;

       

        #endregion
        #region private methods
       
        /// <summary>
        /// Copies the full bitmap area with the same pixel format.
        /// </summary>
        static Bitmap CloneBitmap(Bitmap bitmap)
        {           
            return bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), bitmap.PixelFormat);
        }

        /// <summary>
        /// Pushes the four integer-rounded corners of every box into one point sequence and returns
        /// the minimum-area rotated rectangle around all of them, so two boxes give eight points
        /// and one enclosing box. The storage can be released first because CvBox2D is a value
        /// type.
        /// </summary>
        static CvBox2D CombineBoxes(List<CvBox2D> boxes)
        {
            CvMemStorage storage = new CvMemStorage();
            CvSeq<CvPoint> seq = new CvSeq<CvPoint>(SeqType.Polygon, storage);     
             for (int i = 0; i < boxes.Count; i++)
            {
                CvPoint2D32f[] points = boxes[i].BoxPoints();
                seq.Push(new CvPoint(Convert.ToInt32(points[0].X), (Convert.ToInt32(points[0].Y))));
                seq.Push(new CvPoint(Convert.ToInt32(points[1].X), (Convert.ToInt32(points[1].Y))));
                seq.Push(new CvPoint(Convert.ToInt32(points[2].X), (Convert.ToInt32(points[2].Y))));
                seq.Push(new CvPoint(Convert.ToInt32(points[3].X), (Convert.ToInt32(points[3].Y))));
            }
            CvBox2D combined = seq.MinAreaRect2();
            Cv.ReleaseMemStorage(storage);
            return combined;
        }
        /// <summary>
        /// Linear scan for the smallest entry: ties keep the first index, and an empty array
        /// returns -1.
        /// </summary>
        static int GetIndexWithSmallestValue(float[] values)
        {
            int index = -1;
            double val = double.MaxValue;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] < val)
                {
                    val = values[i];
                    index = i;
                }
            }
            return index;
        }
        /// <summary>
        /// Works on the ROI set by Execute. It shrinks that region to a quarter in each dimension,
        /// smooths it with a pyramid down/up pass and compares the two sides of intensity 100.
        /// </summary>
        double CalculateFocusValue( IplImage pOrgImage)
        {
            double focusValue = 0;
            using (IplImage tempGray = new IplImage(new CvSize(pOrgImage.Width / 4, pOrgImage.Height / 4) ,
                pOrgImage.Depth, pOrgImage.NChannels))
            {
                pOrgImage.Resize(tempGray);
                using (IplImage temp = new IplImage(new CvSize(tempGray.Width / 2, tempGray.Height / 2), tempGray.Depth, tempGray.NChannels))
                {
                    tempGray.PyrDown(temp);
                    temp.PyrUp(tempGray);
                }
                using (IplImage tempOrig = tempGray.Clone())
                using (IplImage tempGrayCopyUpperPart = tempOrig.Clone())
                using (IplImage tempGrayCopyLowerPart = tempOrig.Clone())
                {
                    try
                    {
                        const int thresholdValue = 100;
                        // ToZeroInv zeroes pixels above 100 and keeps the rest, so this copy holds
                        // the dark side; the zeroed pixels land in bin 0 and count toward its
                        // mean.
                        tempGrayCopyUpperPart.Threshold(tempGrayCopyUpperPart, thresholdValue, 255, ThresholdType.ToZeroInv);
                        double meanUpperPart, standardDeviationUpperPart;
                        long iWeightedSumUpper = 0; ;
                        CalculateHistogramMeanAndSdvValues(tempGrayCopyUpperPart, 
                            out meanUpperPart,
                            out standardDeviationUpperPart,
                            thresholdValue, false
                            , out iWeightedSumUpper
                            );
                        // ToZero zeroes pixels at or below 100, and the upward histogram scan
                        // starts at 100, so those zeros stay out of the bright mean.
                        tempGrayCopyLowerPart.Threshold(tempGrayCopyLowerPart, thresholdValue, 255, ThresholdType.ToZero);
                        double meanLowerPart, standardDeviationLowerPart;
                        CalculateHistogramMeanAndSdvValues(tempGrayCopyLowerPart,
                            out meanLowerPart,
                            out standardDeviationLowerPart,
                            thresholdValue, true , out iWeightedSumUpper);
                        // For example, a dark mean of 40 and a bright mean of 180 give 140.
                        focusValue = Math.Abs(meanLowerPart - meanUpperPart);
                        // The !(x > 0) form also catches NaN, which appears when a side has no
                        // counted pixels and its mean is 0/0; only the dark side's deviation is
                        // tested.
                        if (!(standardDeviationUpperPart > 0) || !(meanLowerPart > 0) || !(meanUpperPart > 0))
                        {
                            focusValue = 0;
                            return focusValue;
                        }

                        focusValue = Math.Abs(meanLowerPart - meanUpperPart);
                    }
                    finally
                    {
                        // Both halves are published even when the early return above is taken.
                        OutputForegroundImage = tempGrayCopyLowerPart.ToBitmap();
                        OutputBackgroundImage = tempGrayCopyUpperPart.ToBitmap();
                    }

                }
            }
            return focusValue;
        }
        /// <summary>
        /// Builds a 256-bin histogram over [0, 256) and computes the count-weighted mean and
        /// deviation over bins iThreshold..255 when bUpDirection is true, or 0..iThreshold-1
        /// otherwise. The variance output ends as its square root, and iWeightedSum is the sum of
        /// level times count before division. Example: 3 pixels at 120 and 1 at 200 give sum 560,
        /// mean 140, variance (3*400 + 3600)/4 = 1200 and deviation about 34.6.
        /// </summary>
        void CalculateHistogramMeanAndSdvValues(IplImage pImage, out double MeanBackGround, out double VarianceBackGround, int iThreshold, bool bUpDirection, out long iWeightedSum)
        {
            double dCountPixel = 0;
            MeanBackGround = 0;
            VarianceBackGround = 0;
            int intensity = 256;
            int[] nbins = { intensity };
            float[][] ranges = { new [] {0f, intensity } };
            using (CvHistogram histogram = new OpenCvSharp.CvHistogram(nbins, HistogramFormat.Array, ranges, true))
            using (CvMat pt0 = Cv.CreateMat(intensity, 2, MatrixType.F32C1))
            {
                histogram.Calc(pImage, false);
                if (bUpDirection)
                {
                    for (int i = iThreshold; i < 256; i++)
                    {
                        dCountPixel += Cv.QueryHistValue_1D(histogram, i);
                        MeanBackGround += i * Cv.QueryHistValue_1D(histogram, i);
                    }
                    iWeightedSum = Convert.ToInt64(MeanBackGround);
                    // With no pixels in range this is 0/0 and yields NaN, which
                    // CalculateFocusValue turns into a focus of 0.
                    MeanBackGround = MeanBackGround / dCountPixel;
                    for (int i = iThreshold; i < 256; i++)
                    {
                        VarianceBackGround += (MeanBackGround - i) * (MeanBackGround - i) * Cv.QueryHistValue_1D(histogram, i);
                    }
                    VarianceBackGround = Math.Sqrt(VarianceBackGround / dCountPixel);

                }
                else
                {
                    for (int i = iThreshold - 1; i >= 0; i--)
                    {
                        dCountPixel += Cv.QueryHistValue_1D(histogram, i);
                        MeanBackGround += i * Cv.QueryHistValue_1D(histogram, i);
                    }
                    iWeightedSum = Convert.ToInt64(MeanBackGround);
                    MeanBackGround = MeanBackGround / dCountPixel;
                    for (int i = iThreshold - 1; i >= 0; i--)
                    {
                        VarianceBackGround += (MeanBackGround - i) * (MeanBackGround - i) * Cv.QueryHistValue_1D(histogram, i);
                    }
                    VarianceBackGround = Math.Sqrt(VarianceBackGround / dCountPixel);
                }
            }

        }
        /// <summary>
        /// Closes the binary mask in place, finds its contours and keeps up to four rotated boxes
        /// whose width plus height exceed 200, merging them when more than one survives. maxBox
        /// stays the zero box when none qualify, and the return value is always false.
        /// </summary>
        bool FindPrintBigContour(IplImage img, out CvBox2D maxBox)
        {
            bool isObject = false;
            // Forty iterations of 3x3 dilation followed by erosion bridge gaps up to roughly 80
            // pixels, so nearby bright patches form one blob.
            Cv.Dilate(img, img, null, 40);
            Cv.Erode(img, img, null, 40);
            CvMemStorage Capsulestorage = new CvMemStorage();
           
            CvSeq<CvPoint> testContours;
            // FindContours alters img, and the drawing below writes into it only after the
            // contours are taken, so the drawing does not change which contours are found.
            int countCapsulesContour = img.FindContours(Capsulestorage, out testContours, CvContour.SizeOf, ContourRetrieval.CComp);
            if (testContours != null)
            {
            // Douglas-Peucker with tolerance 3 simplifies the whole contour chain that the HNext
            // loop below walks.
            testContours = Cv.ApproxPoly(testContours, CvContour.SizeOf, Capsulestorage, ApproxPolyMethod.DP, 3, true);
          
                Cv.DrawContours(img, testContours, CvColor.White, CvColor.Green, 2, 3, LineType.AntiAlias);

            
            // //Get a rectangle that fits the whole blob
            CvRect capsuleBBX = Cv.BoundingRect(testContours);            
            //Draw a white rectangle around the whole blob to make sure it encapsulate
            Cv.Rectangle(img, capsuleBBX, new CvScalar(255, 255, 255));
            }
            maxBox = new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0);
            CvBox2D[] maxBoxes = new CvBox2D[4];
            float[] maxVals = new float[4];
            for (int i = 0; i < 4; i++)
            {
                maxVals[i] = -1;
                maxBoxes[i] = new CvBox2D(new CvPoint2D32f(0, 0), new CvSize2D32f(0, 0), 0);
            }

            if (countCapsulesContour > 0 && testContours != null)
            {
                // The four slots act as a running top four: starting from [-1, -1, -1, -1], a
                // first value of 300 replaces slot 0, and each later larger value replaces the
                // currently smallest slot.
                for (CvSeq<CvPoint> actualContour = testContours; actualContour != null; actualContour = actualContour.HNext)
                {
                    CvBox2D box = actualContour.MinAreaRect2();
                    float val = box.Size.Width + box.Size.Height;
                    if (val > 200)
                    {
                        int index = GetIndexWithSmallestValue(maxVals);
                        if (val > maxVals[index])
                        {
                            maxVals[index] = val;
                            maxBoxes[index] = box;
                        }
                    }

                }
            }
            Cv.ReleaseMemStorage(Capsulestorage);

            List<CvBox2D> boxes = new List<CvBox2D>();
            //select the biggest
            for (int i = 0; i < 4; i++)
            {
                // Every filled slot already exceeds 200, so this test only drops slots still at
                // -1.
                if (maxVals[i] > 100)
                {
                    boxes.Add(maxBoxes[i]);
                }
            }
            //combine all detected boxes....
            if (boxes.Count ==0)
            {
                return isObject; 
            }
            if (boxes.Count == 1)
            {
                maxBox = boxes[0];
                return isObject;

            }
            maxBox = CombineBoxes(boxes);
            return isObject;

        }
        #endregion





    }


}
