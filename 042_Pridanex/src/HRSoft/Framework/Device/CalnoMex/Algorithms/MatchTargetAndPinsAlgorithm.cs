using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using OpenCvSharp;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    /// <summary>
    /// Class MatchTargetAndPinsAlgorithm.
    /// Implements the <see cref="Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces.IMatchTargetAndPinsAlgorithm" />
    /// </summary>
    /// <seealso cref="Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces.IMatchTargetAndPinsAlgorithm" />
    public class MatchTargetAndPinsAlgorithm : IMatchTargetAndPinsAlgorithm
    {
        #region Auto-generated properties

        /// <summary>
        /// Gets or sets the component search rotations.
        /// </summary>
        /// <value>The component search rotations.</value>
        public int ComponentSearchRotations { get; set; } = 21;

        /// <summary>
        /// Gets or sets the match method.
        /// </summary>
        /// <value>The match method.</value>
        public MatchMethodType MatchMethod { get; set; } = MatchMethodType.CCoeff;

        /// <summary>
        /// Gets or sets the target segmentation.
        /// </summary>
        /// <value>The target segmentation.</value>
        public TargetSegmentationType TargetSegmentation { get; set; } = TargetSegmentationType.NoSeg;

        #endregion Auto-generated properties

        #region IMatchTargetAndPinsAlgorithm Implementation

        #region Properties

        /// <summary>
        /// Gets or sets the status of the algorithm.
        /// </summary>
        /// <value>The alg status.</value>
        public AlgorithmStatusType AlgStatus { get; set; }

        /// <summary>
        /// Gets or sets the component bounding box.
        /// </summary>
        /// <value>The component bounding box.</value>
        public CvBox2D ComponentBoundingBox { get; set; }

        /// <summary>
        /// Gets or sets the component image.
        /// </summary>
        /// <value>The component image.</value>
        public IplImage ComponentImage { get; set; }

        /// <summary>
        /// Gets or sets the component region of interest of the target size.
        /// </summary>
        /// <value>The component ROI size.</value>
        public CvSize ComponentROISize { get; set; }

        /// <summary>
        /// In degrees. Execute sets it to the sum of the rough and fine pass angles.
        /// </summary>
        public float RotationAngle { get; set; }

        /// <summary>
        /// Gets or sets the target image.
        /// </summary>
        /// <value>The target image.</value>
        public IplImage TargetImage { get; set; }

        /// <summary>
        /// Gets or sets the target region of interest.
        /// </summary>
        /// <value>The target ROI.</value>
        public CvRect TargetROI { get; set; }

        /// <summary>
        /// Gets or sets the target search center.
        /// </summary>
        /// <value>The target search center.</value>
        public CvPoint TargetSearchCenter { get; set; }

        /// <summary>
        /// Gets or sets the translation x.
        /// </summary>
        /// <value>The translation x.</value>
        public float TranslationX { get; set; }

        /// <summary>
        /// Gets or sets the translation y.
        /// </summary>
        /// <value>The translation y.</value>
        public float TranslationY { get; set; }

        #endregion Properties

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Executes the target and pins matching algorithm based on the input values.
        /// Output is done via the output variables.
        /// </summary>
        public void Execute()
        {
            // With no target image nothing runs, and all outputs keep their previous values.
            if (TargetImage != null)
            {
                //Convert image to single channel gray image
                var targetGray = new IplImage(TargetImage.Size, TargetImage.Depth, 1);
                if (TargetImage.NChannels == 1)
                {
                    TargetImage.Copy(targetGray); //Copy single channel image to gray single channel image
                }
                else if (TargetImage.NChannels == 3)
                {
                    TargetImage.CvtColor(targetGray, ColorConversion.BgrToGray); //Convert BGR image to single channel gray image
                }

                //Prepare the search region for the target, templates are searched for in this region
                PrepareTargetROI();
                //Now prepare the image for the target. This means at the moment TargetROI is used.
                targetGray.SetROI(TargetROI);

                //Special threshold for smaller components
                if (TargetSegmentation == TargetSegmentationType.AutoSeg)
                {
                    // Otsu ignores the threshold of 0 and picks its own from the histogram of the
                    // ROI only.
                    targetGray.Threshold(targetGray, 0, 255, ThresholdType.Otsu);
                }
                else if (TargetSegmentation == TargetSegmentationType.SmallComponentsSeg01005)
                {
                    // After Otsu, the centroids of the found blobs are joined by lines as wide as
                    // a contour, merging separate pads into one connected white shape.
                    targetGray.Threshold(targetGray, 0, 255, ThresholdType.Otsu);


                    var storage = new CvMemStorage();
                    CvSeq<CvPoint> contours;
                    CvPoint[] closePoints;

                    //Find image contours
                    int contourFoundCount = Cv.FindContours(targetGray, storage, out contours, CvContour.SizeOf,
                        ContourRetrieval.Tree, ContourChain.ApproxSimple, new CvPoint(0, 0));
                    closePoints = new CvPoint[contourFoundCount];

                    int i = 0;
                    var lineWidth = 1;
                    // Only top-level contours are walked via HNext, while the count from
                    // FindContours also includes nested ones in Tree mode. lineWidth ends as the
                    // width of the last contour walked.
                    for (var c = contours; c != null; c = c.HNext)
                    {
                        CvMoments moment = c.Moments(true);
                        closePoints[i].X = (int)(moment.M10 / moment.M00);
                        closePoints[i].Y = (int)(moment.M01 / moment.M00);
                        i++;
                        lineWidth = c.BoundingRect().Width;
                    }
                    Array.Resize(ref closePoints, i);

                    if (closePoints.Length > 1)
                    {
                        //Draw lines through the contours
                        for (var j = 0; j < closePoints.Length - 1; j++)
                        {
                            // The lines follow contour order, not position, and are drawn inside
                            // the ROI.
                            Cv.Line(targetGray, closePoints[j], closePoints[j + 1], CvColor.White, lineWidth);
                        }
                    }
                }
                else if (TargetSegmentation == TargetSegmentationType.StandardSeg)
                {
                    targetGray.EqualizeHist(targetGray);
                    // Binary keeps only pixels above 245 after equalization, setting them to 255;
                    // everything else becomes 0.
                    targetGray.Threshold(targetGray, 245, 255, ThresholdType.Binary);
                }
                // This re-applies the same TargetROI. Both the result size and the offset added to
                // match locations come from this ROI.
                targetGray.ResetROI();
                targetGray.SetROI(TargetROI);

                //Identify starting rotation from component search rotations
                var iStartRotation = -(ComponentSearchRotations / 2);
                var iFactor = 1;
                //Perform rough estimation of the rotation from the component image and the target image.
                EstimateTargetComponentTransformation(ComponentImage, targetGray, ComponentBoundingBox,
                    TargetImage.Height, ComponentSearchRotations, iStartRotation, iFactor,
                    out var template, out var rotation, out var translationX, out var translationY);

                // These are the rough-pass results. The translation is replaced after the fine
                // pass, and the fine angle is added to this one.
                RotationAngle = rotation;
                TranslationX = translationX;
                TranslationY = translationY;

                //Detailed estimation of the rotation from the best template of the rough estimation
                iFactor = 10;
                // Fine pass: the best rough template is rotated again with the same indices
                // divided by 10. With 21 rotations it tries -1.0 to 1.0 degrees in 0.1 steps, and
                // its angle is added to the rough one below.
                EstimateTargetComponentTransformation(template, targetGray, ComponentBoundingBox, TargetImage.Height,
                    ComponentSearchRotations, iStartRotation, iFactor, out var template2, out rotation, out translationX,
                    out translationY);

                targetGray.ResetROI();

                //Store Attributes
                RotationAngle += rotation;
                TranslationX = translationX;
                TranslationY = translationY;

                targetGray?.Dispose();
            }
        }
        #endregion IMatchTargetAndPinsAlgorithm Implementation

        #region Other Public Methods
        /// <summary>
        /// Calculates the AABB from the given OBB.
        /// </summary>
        /// <param name="box">The OBB to convert.</param>
        /// <returns>CvRect.</returns>
        public static CvRect AABBfromOBB(CvBox2D box)
        {
            // The corner extremes give the axis-aligned box, e.g. x from 10.4 to 30.6 gives X 10
            // and width 20, since Convert.ToInt32 rounds 20.2 to 20. The maxima start at 0, so
            // corners are expected at non-negative coordinates.
            CvPoint2D32f[] points = box.BoxPoints();
            var x = float.MaxValue;
            var maxx = 0.0f;
            var y = float.MaxValue;
            var maxy = 0f;

            for (var i = 0; i < 4; i++)
            {
                x = Math.Min(x, points[i].X);
                maxx = Math.Max(maxx, points[i].X);
                y = Math.Min(y, points[i].Y);
                maxy = Math.Max(maxy, points[i].Y);
            }

            var fRoiX = Convert.ToInt32(x);
            var fRoiY = Convert.ToInt32(y);
            var fRoiW = Convert.ToInt32(maxx - x);
            var fRoiH = Convert.ToInt32(maxy - y);

            return new CvRect(fRoiX, fRoiY, fRoiW, fRoiH);
        }

        /// <summary>
        /// Calculates the rotated CvPoint.
        /// </summary>
        /// <param name="p">The CvPoint to rotate.</param>
        /// <param name="center">The point to rotate around.</param>
        /// <param name="angleInDegrees">The angle in degrees to rotate around.</param>
        /// <returns>The rotated CvPoint.</returns>
        public static CvPoint2D32f RotatePoint(CvPoint2D32f p, CvPoint2D32f center, double angleInDegrees)
        {
            // Calculate Rotation Matrix
            CvMat rotMat = Cv.GetRotationMatrix2D(center, angleInDegrees, 1);
            // The 2x3 rotation matrix times the homogeneous column (x, y, 1) gives the rotated
            // point. With OpenCV's matrix, (10,0) turned 90 degrees about (0,0) becomes (0,-10).
            CvMat column = new CvMat(3, 1, MatrixType.F32C1); // Column Vector

            column.SetReal2D(0, 0, p.X);
            column.SetReal2D(1, 0, p.Y);
            column.SetReal2D(2, 0, 1);
            CvMat res = new CvMat(2, 1, MatrixType.F32C1); // Result Vector
            // Calculate rotated point vector
            Cv.MatMul(rotMat, column, res);
            // Output as Point
            return new CvPoint2D32f(res.GetReal2D(0, 0), res.GetReal2D(1, 0));
        }
        #endregion Other Public Methods

        #region Private Methods

        /// <summary>
        /// Gets the rectangle sub image from the source image.
        /// </summary>
        /// <param name="src">The source image.</param>
        /// <param name="rect">The image part to copy.</param>
        /// <param name="subRegionGrowValue">The region that the region should be increased in percentage. Value of 0.2 is a 20% increase.</param>
        /// <returns>IplImage.</returns>
        private static IplImage GetRectSubImage(IplImage src, CvRect rect, float subRegionGrowValue)
        {
            //Increase the search area of the target component
            var size = Convert.ToInt32(subRegionGrowValue * 0.5f);
            // The grow value is halved and rounded to whole pixels. With 0, as
            // EstimateTargetComponentTransformation passes, the rect is only clamped to the image
            // below.
            rect.Left -= size;
            rect.Right += 2 * size;
            rect.Top -= size;
            rect.Bottom += 2 * size;

            //Restrict the search area to the image size
            rect.Left = Math.Max(rect.Left, 0);
            rect.Right = Math.Min(rect.Right, src.Width - 1);
            rect.Top = Math.Max(rect.Top, 0);
            rect.Bottom = Math.Min(rect.Bottom, src.Height - 1);
            return src.GetSubImage(rect);
        }

        private static IplImage GetRectSubImageFromCenter(IplImage src, CvPoint2D32f centerPoint, float diagonalLength)
        {
            // This is a square of side diagonalLength centered on centerPoint, e.g. center (50,40)
            // and length 30 give (35,25,30,30). Clamping the corner does not shrink the size, so
            // near the left or top edge the square shifts inward. Width and height are trimmed
            // only at the right and bottom.
            var leftTopX = Convert.ToInt32(centerPoint.X - (diagonalLength) * 0.5f);
            var leftTopY = Convert.ToInt32(centerPoint.Y - (diagonalLength) * 0.5f);
            var width = Convert.ToInt32(diagonalLength);
            var height = Convert.ToInt32(diagonalLength);

            leftTopX = Math.Max(leftTopX, 0);
            leftTopY = Math.Max(leftTopY, 0);

            if (leftTopX + width >= src.Width)
            {
                width = src.Width - leftTopX;
            }

            if (leftTopY + height >= src.Height)
            {
                height = src.Height - leftTopY;
            }

            return src.GetSubImage(new CvRect(leftTopX, leftTopY, width, height));
        }

        /// <summary>
        /// Matches the template to target.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="target">The target.</param>
        /// <param name="matchingMethod">The matching method.</param>
        /// <param name="matchValue">The match value.</param>
        /// <param name="matchLocation">The match location.</param>
        /// <param name="resultImage">The result image.</param>
        private static bool MatchTemplateToTarget(IplImage template, IplImage target, MatchTemplateMethod matchingMethod,
            out double matchValue, out CvPoint matchLocation, out IplImage resultImage)
        {
            var oldRect = target.GetROI();
            var iResultWidth = oldRect.Width - template.Width + 1;
            var iResultHeight = oldRect.Height - template.Height + 1;

            // The result size is ROI size minus template size plus one, e.g. a 120x100 ROI and a
            // 60x50 template give 61x51 positions. Matching is refused when fewer than two
            // positions remain in either direction, or when the result would be as large as the
            // whole image.
            if (iResultHeight < 2 || iResultWidth < 2 || iResultHeight >= target.Height || iResultWidth >= target.Width)
            {
                matchValue = -1;
                matchLocation = new CvPoint(-1, -1);
                resultImage = null;
                return false;
            }

            resultImage = new IplImage(iResultWidth, iResultHeight, BitDepth.F32, 1);

            target.MatchTemplate(template, resultImage, matchingMethod);

            // Values
            resultImage.MinMaxLoc(out var dMinVal, out matchValue, out var dLocMin, out matchLocation);

            // Shift negative values into the positive range
            if (dMinVal < 0 || matchValue < 0)
            {
                var dminValue = -Math.Min(dMinVal, matchValue);
                resultImage.AddS(new CvScalar(dminValue), resultImage);

                // Find the locations of min and max of the template match; the unshifted values are kept
                resultImage.MinMaxLoc(out _, out _, out dLocMin, out matchLocation);
            }

            // For SqDiff and SqDiffNormed the minimum correlation value is the correct best match
            if (matchingMethod == MatchTemplateMethod.SqDiff || matchingMethod == MatchTemplateMethod.SqDiffNormed)
            {
                // For the square-difference methods the lowest score marks the best position, so
                // it replaces the maximum.
                matchValue = dMinVal;
                matchLocation = dLocMin;
            }

            // MatchTemplate works inside the ROI, so the ROI origin is added to give the
            // template's top-left corner in full image coordinates.
            matchLocation.X += oldRect.X;
            matchLocation.Y += oldRect.Y;
            return true;
        }
        /// <summary>
        /// Calculates the template diagonal.
        /// </summary>
        /// <param name="componentROISize">The region of interest of the component.</param>
        /// <param name="subRegionGrowValue">The region that the region should be increased in percentage. Value of 0.2 is a 20% increase.</param>
        /// <returns>The diagonal of the template.</returns>
        private float CalculateTemplateDiagonal(CvSize2D32f componentROISize, float subRegionGrowValue)
        {
            // This is the box diagonal plus the grow value in pixels, e.g. a 30x40 box gives 50.
            var widthSquared = componentROISize.Width * componentROISize.Width;
            var heightSquared = componentROISize.Height * componentROISize.Height;
            return (float)Math.Sqrt(widthSquared + heightSquared) + subRegionGrowValue;
        }

        /// <summary>
        /// Checks if the diagonal will fit into the target
        /// </summary>
        /// <param name="diagonalLength">Calculated diagonal length of the template.</param>
        /// <param name="height">Height of the template.</param>
        /// <param name="targetHeight">The height of the target.</param>
        /// <returns><c>true</c> if the double the diagonal fits into the target, <c>false</c> otherwise.</returns>
        private bool CheckDiagonal(float diagonalLength, float height, int targetHeight)
        {
            // Example: a diagonal of 50 and a height of 40 need a target height above 60.
            return (targetHeight + height) > (2 * diagonalLength);
        }

        /// <summary>
        /// Creates the template image based on the template image and additional rotation.
        /// </summary>
        /// <param name="componentImage">The component image.</param>
        /// <param name="componentBoundingBox">The component bounding box.</param>
        /// <param name="targetHeight">Height of the target.</param>
        /// <param name="additionalRotation">The additional rotation.</param>
        /// <param name="subRegionGrowValue">The region that the region should be increased in percentage. Value of 0.2 is a 20% increase.</param>
        /// <returns>IplImage.</returns>
        private IplImage CreateTemplateImageFromComponentImage(IplImage componentImage, CvBox2D componentBoundingBox,
            int targetHeight, float additionalRotation, float subRegionGrowValue)
        {
            //Rotate the rectangle to consider the angle
            // Rotates the whole component image about the bounding box center onto a canvas of the
            // same size; uncovered pixels become 0.
            var rotationMatrix = Cv.GetRotationMatrix2D(componentBoundingBox.Center, additionalRotation, 1);
            var rotatedImage = new IplImage(componentImage.Size, componentImage.Depth, componentImage.NChannels);
            Cv.WarpAffine(componentImage, rotatedImage, rotationMatrix, Interpolation.Linear, CvScalar.ScalarAll(0));

            var diagonal = CalculateTemplateDiagonal(componentBoundingBox.Size, subRegionGrowValue);

            IplImage template;
            // A square crop of side diagonal holds the box at any rotation. It is used only when
            // the target height plus the box height exceeds twice the diagonal; otherwise the
            // axis-aligned box of the rotated rectangle is cut out.
            if (CheckDiagonal(diagonal, componentBoundingBox.Size.Height, targetHeight))
            {
                template = GetRectSubImageFromCenter(rotatedImage, componentBoundingBox.Center, diagonal);
            }
            else
            {
                //Get the AABB from the OBB for the perfor mance enhancement
                var rect = AABBfromOBB(new CvBox2D(componentBoundingBox.Center, componentBoundingBox.Size,
                    additionalRotation));

                //Get the rectangle shape from the component bounding box. This means the subimage of the ROI is taken.
                template = GetRectSubImage(rotatedImage, rect, subRegionGrowValue);
            }

            return template;
        }

        /// <summary>
        /// Estimates the target component transformation.
        /// </summary>
        /// <param name="componentImage">The component image.</param>
        /// <param name="targetImageSingleChannel">The target image is a single channel image.</param>
        /// <param name="componentBoundingBox">The component bounding box.</param>
        /// <param name="targetImageHeight">Height of the target image.</param>
        /// <param name="componentSearchRotations">The component search rotations.</param>
        /// <param name="iStartRotation">The rotation to start the search.</param>
        /// <param name="iFactor">Defines in how many steps the space between two rotations is splited.
        /// Backwork: rotation/iFactor results in a rotation factor.</param>
        /// <param name="bestTemplate">The best template identified.</param>
        /// <param name="rotation">The rotation angle of the best template.</param>
        /// <param name="translationX">The translation x axis value.</param>
        /// <param name="translationY">The translation y axis value.</param>
        private void EstimateTargetComponentTransformation(IplImage componentImage, IplImage targetImageSingleChannel,
           CvBox2D componentBoundingBox, int targetImageHeight,
           int componentSearchRotations, int iStartRotation, int iFactor,
            out IplImage bestTemplate, out float rotation, out float translationX, out float translationY)
        {
            const float fSubRegionGrowValue = 0.0f; //No explicit region grow anymore

            // These arrays are sized from the ComponentSearchRotations property, while the loop
            // runs up to the componentSearchRotations parameter. Both must hold the same value;
            // Execute passes the property.
            var matchValues = new double[ComponentSearchRotations];
            var matchLocations = new CvPoint[ComponentSearchRotations];
            var rotatedTemplates = new IplImage[ComponentSearchRotations];
            var resultImages = new IplImage[ComponentSearchRotations];
            var matchRotations = new float[ComponentSearchRotations];

            var bestLocation = new CvPoint(0, 0);
            var bestRotationOffset = 0.0f;
            double iBestCorrelation = 0;

            //--------------------------------------------------------
            Parallel.For(0, componentSearchRotations, i =>
           {
               //Rotate the rectangle to consider the angle
               matchRotations[i] = (float)(i + iStartRotation) / iFactor;
               // The angle for index i is (i + iStartRotation) / iFactor, e.g. index 0, start -10
               // and factor 10 give -1.0 degrees.
               rotatedTemplates[i] = CreateTemplateImageFromComponentImage(componentImage, componentBoundingBox,
                   targetImageHeight, matchRotations[i], fSubRegionGrowValue);
               if (rotatedTemplates[i] == null)
               {
                   // This is marked with -1, and its result image stays null, so the selection
                   // loop never picks it.
                   matchValues[i] = -1;
                   matchLocations[i] = new CvPoint(-1, -1);
                   return;
               }
               // Only one rotation at a time matches against the shared target image, whose ROI
               // MatchTemplateToTarget reads. Template creation above runs in parallel outside the
               // lock.
               lock (targetImageSingleChannel)
               {
                   // Any MatchMethod value not listed below falls back to CCoeff.
                   var matchTemplateMethod = MatchTemplateMethod.CCoeff;
                   switch (MatchMethod)
                   {
                       case MatchMethodType.CCorr:
                           matchTemplateMethod = MatchTemplateMethod.CCorr;
                           break;

                       case MatchMethodType.CCoeff:
                           matchTemplateMethod = MatchTemplateMethod.CCoeff;
                           break;

                       case MatchMethodType.CCoeffNormed:
                           matchTemplateMethod = MatchTemplateMethod.CCoeffNormed;
                           break;

                       case MatchMethodType.CCorrNormed:
                           matchTemplateMethod = MatchTemplateMethod.CCorrNormed;
                           break;

                       case MatchMethodType.SqDiff:
                           matchTemplateMethod = MatchTemplateMethod.SqDiff;
                           break;

                       case MatchMethodType.SqDiffNormed:
                           matchTemplateMethod = MatchTemplateMethod.SqDiffNormed;
                           break;
                   }

                   // A failed match leaves matchValues[i] at -1, as set by MatchTemplateToTarget.
                   if (!MatchTemplateToTarget(rotatedTemplates[i], targetImageSingleChannel, matchTemplateMethod,
                       out matchValues[i], out matchLocations[i], out resultImages[i]))
                   {
                       bestRotationOffset = 0;
                       bestLocation = new CvPoint(0, 0);
                       iBestCorrelation = 0;
                   }
               }
           });
            //--------------------------------------------------------
            var iMaxIndex = -1;
            double iMaxValue = -1;
            var iIndex = 0;
            var iIterRot = iStartRotation;
            // Square-difference scores are best when lowest.
            var lowerIsBetter = MatchMethod == MatchMethodType.SqDiff || MatchMethod == MatchMethodType.SqDiffNormed;
            while (iIndex < matchValues.Length)
            {
                // The strict comparison keeps the first of equal scores, which is the lowest
                // rotation.
                if (resultImages[iIndex] != null && (iMaxIndex < 0 ||
                    (lowerIsBetter ? matchValues[iIndex] < iMaxValue : matchValues[iIndex] > iMaxValue)))
                {
                    iMaxValue = matchValues[iIndex];
                    iMaxIndex = iIndex;
                }

                iIndex++;
                iIterRot++;
            }

            if (iMaxIndex < 0)
            {
                // No rotation matched, so the unrotated template is kept with no rotation or offset.
                bestTemplate = rotatedTemplates[-iStartRotation]?.Clone();
                rotation = bestRotationOffset;
                translationX = bestLocation.X;
                translationY = bestLocation.Y;
                return;
            }

            bestLocation = matchLocations[iMaxIndex];
            iBestCorrelation = iMaxValue;

            // The template is cloned so the caller gets its own image, apart from the per-rotation
            // templates.
            bestTemplate = rotatedTemplates[iMaxIndex].Clone();

            rotation = matchRotations[iMaxIndex];
            // The translation is the template's top-left corner in full image coordinates, not the
            // component center.
            translationX = bestLocation.X;
            translationY = bestLocation.Y;
        }

        /// <summary>
        /// Prepares the debug visualization for the transformation.
        /// </summary>
        private void PrepareDebugInformation()
        {
            var rectPoints = ComponentBoundingBox.BoxPoints();
            var rectPointsRaw = new CvPoint2D32f[5];

            rectPointsRaw[0].X = rectPoints[0].X + Convert.ToInt32(TranslationX);
            rectPointsRaw[1].X = rectPoints[1].X + Convert.ToInt32(TranslationX);
            rectPointsRaw[2].X = rectPoints[2].X + Convert.ToInt32(TranslationX);
            rectPointsRaw[3].X = rectPoints[3].X + Convert.ToInt32(TranslationX);
            rectPointsRaw[4].X = ComponentBoundingBox.Center.X + Convert.ToInt32(TranslationX);

            rectPointsRaw[0].Y = rectPoints[0].Y + Convert.ToInt32(TranslationY);
            rectPointsRaw[1].Y = rectPoints[1].Y + Convert.ToInt32(TranslationY);
            rectPointsRaw[2].Y = rectPoints[2].Y + Convert.ToInt32(TranslationY);
            rectPointsRaw[3].Y = rectPoints[3].Y + Convert.ToInt32(TranslationY);
            rectPointsRaw[4].Y = ComponentBoundingBox.Center.Y - Convert.ToInt32(TranslationY);

            rectPointsRaw[0] = RotatePoint(new CvPoint2D32f(rectPointsRaw[0].X, rectPointsRaw[0].Y), rectPointsRaw[4], -RotationAngle);
            rectPointsRaw[1] = RotatePoint(new CvPoint2D32f(rectPointsRaw[1].X, rectPointsRaw[1].Y), rectPointsRaw[4], -RotationAngle);
            rectPointsRaw[2] = RotatePoint(new CvPoint2D32f(rectPointsRaw[2].X, rectPointsRaw[2].Y), rectPointsRaw[4], -RotationAngle);
            rectPointsRaw[3] = RotatePoint(new CvPoint2D32f(rectPointsRaw[3].X, rectPointsRaw[3].Y), rectPointsRaw[4], -RotationAngle);

            TargetImage.Line(new CvPoint(Convert.ToInt32(rectPointsRaw[0].X), Convert.ToInt32(rectPointsRaw[0].Y)),
            new CvPoint(Convert.ToInt32(rectPointsRaw[1].X), Convert.ToInt32(rectPointsRaw[1].Y)),
            new CvScalar(255, 0, 0), 2);
            TargetImage.Line(new CvPoint(Convert.ToInt32(rectPointsRaw[1].X), Convert.ToInt32(rectPointsRaw[1].Y)),
                new CvPoint(Convert.ToInt32(rectPointsRaw[2].X), Convert.ToInt32(rectPointsRaw[2].Y)),
                new CvScalar(255, 0, 0), 2);
            TargetImage.Line(new CvPoint(Convert.ToInt32(rectPointsRaw[2].X), Convert.ToInt32(rectPointsRaw[2].Y)),
                new CvPoint(Convert.ToInt32(rectPointsRaw[3].X), Convert.ToInt32(rectPointsRaw[3].Y)),
                new CvScalar(255, 0, 0), 2);
            TargetImage.Line(new CvPoint(Convert.ToInt32(rectPointsRaw[3].X), Convert.ToInt32(rectPointsRaw[3].Y)),
                new CvPoint(Convert.ToInt32(rectPointsRaw[0].X), Convert.ToInt32(rectPointsRaw[0].Y)),
                new CvScalar(255, 0, 0), 2);
        }

        /// <summary>
        /// Prepares the target region of interest.
        /// Increases the region of interest from the component.
        /// </summary>
        private void PrepareTargetROI()
        {
            double dGrow = 0.2;
            switch (TargetSegmentation)
            {
                // Small components use a grow of 1, which doubles each side of the search area.
                case TargetSegmentationType.SmallComponentsSeg01005:
                    dGrow = 1;
                    break;

                default:
                    dGrow = 0.2;
                    break;
            }

            //Adapt the new target search region for the search area of the target, template matching is executed only
            //in this region, so no complete target search is done..
            var leftTop = new CvPoint(TargetSearchCenter.X - (int)(ComponentROISize.Width + dGrow * ComponentROISize.Width) / 2,
                TargetSearchCenter.Y - (int)(ComponentROISize.Height + dGrow * ComponentROISize.Height) / 2);
            // The search area is the component size grown by dGrow and centered on
            // TargetSearchCenter. For example, size 100x50 at (400,300) with 0.2 gives
            // (340,270,120,60).
            TargetROI = new CvRect(leftTop, new CvSize((int)(ComponentROISize.Width + dGrow * ComponentROISize.Width),
                (int)(ComponentROISize.Height + dGrow * ComponentROISize.Height)));
        }
        #endregion Private Methods
    }
}
