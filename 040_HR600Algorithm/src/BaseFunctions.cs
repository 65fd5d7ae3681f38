/*
 * Static helpers for image processing with the legacy OpenCvSharp IplImage/CvMat API: they warp
 * images (scale, rotate), draw boxes and overlays, do 2D geometry on points and lines, compute
 * small array statistics and fit bounding boxes around detected pin positions. Transforms are
 * built as 3x3 homogeneous matrices (GetScalingMatrix, GetTranslationMatrix, GetRotationMatrix
 * through Transform2X3Into3X3Matrix), so they can be multiplied together and then passed to
 * WarpPerspective or TransformPoint. CreateOrientedBoundingBoxUsingLineFits chains the most steps.
 * It starts from CreateOrientedBoundingBox and, for array layouts, filters pins with
 * FindOuterArrayPins, which relies on CalculateMeanPinDistance and the point-to-line Distance. It
 * then refits each box edge with FitLine and GetNearestPointOnLine. The class holds no state
 * besides the RAD2DEG constant; drawing methods change the image passed in, while the conversion
 * helpers may hand back their input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using DorviTro.Core.Diagnostics;
using System.IO;

namespace HR600Algorithm
{
    /// <summary>
    /// Helper class that contains all basic functions
    /// </summary>
    public class BaseFunctions
    {
        /// <summary>
        /// Resize image with given scale factor
        /// </summary>
        /// <param name="image">image to scale</param>
        /// <param name="scale">scale factor</param>
        /// <returns>scaled image</returns>
        public static IplImage ScaleImage(IplImage image, double scale)
        {
            // Scaling happens about the image center, so the middle pixel stays fixed and content
            // grows or shrinks evenly on all sides; the output keeps the input size, so with a
            // scale above 1 the outer part is cut off.
            double centerX = image.Size.Width * 0.5;
            double centerY = image.Size.Height * 0.5;

            CvPoint2D64f center = new CvPoint2D64f(centerX, centerY);
            
            // GetScalingMatrix returns a 3x3 homogeneous matrix, which is the form WarpPerspective
            // expects; its bottom row 0 0 1 makes the warp a plain affine scale.
            CvMat scaleMat = GetScalingMatrix(scale, center);
            // The destination copies size, depth and channel count from the source, so the warp
            // never changes the image format.
            IplImage resize_img = new IplImage(image.Size, image.Depth, image.NChannels);

            image.WarpPerspective(resize_img, scaleMat);


            return resize_img;
        }

        /// <summary>
        /// Scale image into X and Y direction
        /// </summary>
        /// <param name="image">image to scale</param>
        /// <param name="scale">scale factor for x and y</param>
        /// <param name="center">center around which we should scale</param>
        /// <returns>scaled image</returns>
        public static IplImage ScaleImage(IplImage image, CvPoint2D64f scale, CvPoint2D64f center)
        {
            // Per-axis variant: scale.X and scale.Y are applied separately, e.g. (2, 1) stretches
            // horizontally only, and the caller picks the fixed center instead of the image
            // middle.
            CvMat scaleMat = GetScalingMatrix(scale, center);
            IplImage resize_img = new IplImage(image.Size, image.Depth, image.NChannels);

            image.WarpPerspective(resize_img, scaleMat);


            return resize_img;
        }

        /// <summary>
        /// Builds a square image whose side is the rounded-up diagonal of the input, large enough
        /// to hold the input at any rotation; this is the only instance method here, and both out
        /// offsets are set to 0.
        /// </summary>
        public IplImage ExpandImageDiag(IplImage image, out int xoffset, out int yoffset)
        {
            CvSize size = image.Size;

            // Example: a 400x300 image has diagonal sqrt(300*300 + 400*400) = 500, so the result
            // is 500x500.
            double diagonal = Math.Sqrt(size.Height * size.Height + size.Width * size.Width);
            int intOfWidth = (int)Math.Ceiling(diagonal);

            // The new image keeps depth and channel count; its pixels are not filled from the
            // input here.
            IplImage dst = new IplImage(new CvSize(intOfWidth,intOfWidth), image.Depth, image.NChannels);

            xoffset = 0;
            yoffset = 0;

            return dst;
        }

        public static IplImage RotateImage(IplImage image, float angle)
        {
            // Dividing by 2d keeps the half-pixel center for odd sizes, e.g. width 5 gives 2.5
            // rather than 2.
            CvPoint2D32f center = new CvPoint2D32f(image.Size.Width / 2d, image.Size.Height / 2d);
            // GetRotationMatrix2D returns a 2x3 affine matrix with scale 1; in OpenCV a positive
            // angle (degrees) turns the content counterclockwise on screen.
            CvMat affineMatrix = Cv.GetRotationMatrix2D(center, angle, 1);

            IplImage result = new IplImage(image.Size, image.Depth, image.NChannels);
            // Pre-filling with 0 together with the fill value of WarpAffine leaves areas not
            // covered by the rotated source black.
            result.Set(0);


            // The output keeps the input size, so corners of the rotated content that fall outside
            // it are cropped; linear interpolation smooths the resampled pixels.
            Cv.WarpAffine(image, result, affineMatrix, Interpolation.Linear, new CvScalar(0));

            return result;

        }

        public static IplImage FloatToByteImg(IplImage floatImg)
        {
            // The output is always 8-bit and single channel, whatever depth the input has.
            IplImage visualFloat = new IplImage(floatImg.Size, BitDepth.U8, 1);
            double minVal, maxVal; CvPoint minLoc, maxLoc;
            // The global minimum and maximum of the input define the linear stretch to 0..255.
            floatImg.MinMaxLoc(out minVal, out maxVal, out minLoc, out maxLoc);
            
            for (int col = 0; col < floatImg.Width; ++col)
            {
                for (int row = 0; row < floatImg.Height; ++row)
                {
                    // A constant image would give a zero divisor; after this check resets the
                    // range to 0..1, the condition stays false for the remaining pixels.
                    if (maxVal == minVal)
                    {
                        minVal = 0;
                        maxVal = 1;
                    }
                    // Each value maps as (v - min) / (max - min) * 255 and the cast truncates;
                    // e.g. min 2, max 6, v 4 gives 127.5, stored as 127, and v 6 gives 255.
                    visualFloat.Set2D(row, col, (byte)(((double)floatImg.Get2D(row, col) - minVal) / (maxVal - minVal) * 255));
                }
            }

            return visualFloat;
        }

        /// <summary>
        /// Create Affine Transformation Matrix to scale Image
        /// </summary>
        /// <param name="scale">Scaling factor</param>
        /// <param name="center">Center of Image</param>
        /// <returns></returns>
        public static CvMat GetScalingMatrix(double scale, CvPoint2D64f center)
        {
            // First factor: moves the center to the origin, so the scaling that follows leaves the
            // center fixed.
            CvMat transformCenterMatToOrigin = new CvMat(3, 3, MatrixType.F32C1);
            transformCenterMatToOrigin.SetIdentity();
            transformCenterMatToOrigin.SetReal2D(0, 2, -center.X);
            transformCenterMatToOrigin.SetReal2D(1, 2, -center.Y);

            // Second factor: uniform scale on the diagonal; translation stays zero.
            CvMat scaleMat = new CvMat(3, 3, MatrixType.F32C1);
            scaleMat.SetIdentity();
            scaleMat.SetReal2D(0, 0, scale);
            scaleMat.SetReal2D(1, 1, scale);

            // Third factor: moves the origin back to the center.
            CvMat transformOriginBackToCenter = new CvMat(3, 3, MatrixType.F32C1);
            transformOriginBackToCenter.SetIdentity();
            transformOriginBackToCenter.SetReal2D(0, 2, center.X);
            transformOriginBackToCenter.SetReal2D(1, 2, center.Y);

            CvMat resultScale0 = new CvMat(3, 3, MatrixType.F32C1);
            CvMat resultScale1 = new CvMat(3, 3, MatrixType.F32C1);

            // The product is Back * Scale * ToOrigin, applied right to left; e.g. scale 2 about
            // (50, 50) maps (60, 50) to (10, 0), then (20, 0), then (70, 50).
            Cv.MatMul(transformOriginBackToCenter, scaleMat, resultScale0);
            Cv.MatMul(resultScale0, transformCenterMatToOrigin, resultScale1);


            return resultScale1;
        }

        /// <summary>
        /// Create Affine Transformation Matrix to scale Image in X and Y direction
        /// </summary>
        /// <param name="scale">Scaling factor</param>
        /// <param name="center">Center of Image</param>
        /// <returns></returns>
        public static CvMat GetScalingMatrix(CvPoint2D64f scale, CvPoint2D64f center)
        {
            // Same three-factor construction as the uniform overload, with separate factors on the
            // two diagonal entries.
            CvMat transformCenterMatToOrigin = new CvMat(3, 3, MatrixType.F32C1);
            transformCenterMatToOrigin.SetIdentity();
            transformCenterMatToOrigin.SetReal2D(0, 2, -center.X);
            transformCenterMatToOrigin.SetReal2D(1, 2, -center.Y);

            CvMat scaleMat = new CvMat(3, 3, MatrixType.F32C1);
            scaleMat.SetIdentity();
            scaleMat.SetReal2D(0, 0, scale.X);
            scaleMat.SetReal2D(1, 1, scale.Y);

            CvMat transformOriginBackToCenter = new CvMat(3, 3, MatrixType.F32C1);
            transformOriginBackToCenter.SetIdentity();
            transformOriginBackToCenter.SetReal2D(0, 2, center.X);
            transformOriginBackToCenter.SetReal2D(1, 2, center.Y);

            CvMat resultScale0 = new CvMat(3, 3, MatrixType.F32C1);
            CvMat resultScale1 = new CvMat(3, 3, MatrixType.F32C1);

            // Example: scale (2, 0.5) about (50, 50) maps (60, 60) to (10, 10), then (20, 5), then
            // (70, 55).
            Cv.MatMul(transformOriginBackToCenter, scaleMat, resultScale0);
            Cv.MatMul(resultScale0, transformCenterMatToOrigin, resultScale1);


            return resultScale1;
        }

        public static void PrintMatrix(CvMat mat)
        {

            // Writes one trace line for each value of w, joining the entries GetReal2D(w, h) for
            // all h, separated by three spaces.
            for (int w = 0; w < mat.Width; ++w)
            {
                string matString = "";
                for (int h = 0; h < mat.Height; ++h)
                {
                    matString += mat.GetReal2D(w, h) + "   ";
                }
                Trace.WriteInfo(matString);

            }

        }

        private static void PrintMatrix2(CvMat mat)
        {

            // Writes one trace line per element in row-major order, formatted as "[r, c] = value".
            for (int r = 0; r < mat.Rows; r++)
            {
                for (int c = 0; c < mat.Cols; c++)
                {
                    Trace.WriteInfo("[" + r + ", " + c + "] = " + mat.GetReal2D(r, c));
                }

            }

        }

        #region Distances

        /// <summary>
        /// Euclidean distance in double precision, e.g. (0, 0) to (3, 4) gives 5.
        /// </summary>
        public static double Distance(CvPoint2D64f p1, CvPoint2D64f p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        public static double Distance(CvPoint2D32f p1, CvPoint2D32f p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// Manhattan distance: (0, 0) to (3, 4) gives 3 + 4 = 7, while the Euclidean distance is 5.
        /// </summary>
        public static double DistanceL1(CvPoint2D32f p1, CvPoint2D32f p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            return Math.Abs(dx) + Math.Abs(dy);
        }

        /// <summary>
        /// The integer coordinate differences are stored in doubles before squaring, so the squares
        /// are summed in floating point.
        /// </summary>
        public static double Distance(CvPoint p1, CvPoint p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        #endregion

        #region Drawing

        public static void DrawFilledBox(IplImage image, CvBox2D box, CvScalar color)
        {
            // BoxPoints yields the four corners of the rotated rectangle in order, and
            // Convert.ToInt32 rounds each to the nearest pixel (ties to even).
            CvPoint2D32f[] points = box.BoxPoints();
            CvPoint[] Polygon = new CvPoint[4];
            Polygon[0].X = Convert.ToInt32(points[0].X);
            Polygon[0].Y = Convert.ToInt32(points[0].Y);
            Polygon[1].X = Convert.ToInt32(points[1].X);
            Polygon[1].Y = Convert.ToInt32(points[1].Y);
            Polygon[2].X = Convert.ToInt32(points[2].X);
            Polygon[2].Y = Convert.ToInt32(points[2].Y);
            Polygon[3].X = Convert.ToInt32(points[3].X);
            Polygon[3].Y = Convert.ToInt32(points[3].Y);
            // A rotated rectangle is always convex, so FillConvexPoly can fill it in one pass; the
            // image is changed in place.
            image.FillConvexPoly(Polygon, color);
        }

        /// <summary>
        /// Paint Black around roi, but inside this roi is the Image
        /// </summary>
        /// <param name="image">Input image</param>
        /// <param name="roi">Region of Interest</param>
        /// <returns></returns>
        public static IplImage PaintAroundRoiBlack(IplImage image, CvRect roi)
        {
            // The mask starts at 255 everywhere, marking every pixel for blackening.
            IplImage imgMask = new IplImage(image.Size, BitDepth.U8, 1);
            imgMask.Set(new CvScalar(255));
            // Thickness -1 fills the rectangle, setting the mask to 0 inside the roi so those
            // pixels keep their values.
            imgMask.Rectangle(roi, new CvScalar(0), -1);

            if (image.NChannels == 1)
            {
                CvScalar black1 = new CvScalar(0);
            }
            if (image.NChannels == 3)
            {
                CvScalar black3 = new CvScalar(0, 0, 0);
            }
            if (image.NChannels == 4)
            {
                CvScalar black4 = new CvScalar(0, 0, 0, 0);
            }

            // The input image is cloned, so it stays unchanged and the caller receives a separate
            // image.
            IplImage imgBlack = image.Clone();

            // Set with a mask writes only where the mask is nonzero, i.e. outside the roi.
            imgBlack.Set(new CvScalar(0, 0, 0), imgMask);

            return imgBlack;
        }

        public static void DrawBox(IplImage image, CvBox2D box, CvScalar color)
        {
            // Outline variant of DrawFilledBox: the same rounded corners are joined with four
            // lines, the last closing back to the first corner.
            CvPoint2D32f[] points = box.BoxPoints();
            CvPoint[] Polygon = new CvPoint[4];
            Polygon[0].X = Convert.ToInt32(points[0].X);
            Polygon[0].Y = Convert.ToInt32(points[0].Y);
            Polygon[1].X = Convert.ToInt32(points[1].X);
            Polygon[1].Y = Convert.ToInt32(points[1].Y);
            Polygon[2].X = Convert.ToInt32(points[2].X);
            Polygon[2].Y = Convert.ToInt32(points[2].Y);
            Polygon[3].X = Convert.ToInt32(points[3].X);
            Polygon[3].Y = Convert.ToInt32(points[3].Y);
            image.DrawLine(Polygon[0], Polygon[1], color);
            image.DrawLine(Polygon[1], Polygon[2], color);
            image.DrawLine(Polygon[2], Polygon[3], color);
            image.DrawLine(Polygon[3], Polygon[0], color);
        }
        
        public static void OverlayImage(IplImage image, IplImage drawImg, int channel, CvPoint pos)
        {
            // Copies the first channel of drawImg into one channel of image, with drawImg's
            // top-left at pos; the other channels of each target pixel are kept and the image is
            // changed in place.
            for (int width = 0; width < drawImg.Width; width++)
            {
                for (int height = 0; height < drawImg.Height; height++)
                {
                    // Only targets with x in 1..Width-1 and y in 1..Height-1 are written; pixels
                    // of drawImg that fall elsewhere are skipped one by one, so pos may be
                    // negative or overhang.
                    if ((pos.X + width <= 0))
                        continue;
                    if ((pos.X + width >= image.Width))
                        continue;
                    if (pos.Y + height <= 0)
                        continue;
                    if (pos.Y + height >= image.Height)
                        continue;

                    CvScalar pixel = image.Get2D(pos.Y + height, pos.X + width);

                    // channel indexes the target pixel's scalar and must be below the image's
                    // channel count.
                    pixel[channel] = drawImg.Get2D(height, width).Val0;

                    image.Set2D(pos.Y + height, pos.X + width, pixel);
                }
            }


        }

        public static IplImage MeanSubImg(IplImage img, int smoothSize, bool invert)
        {
            // Box-blurs the image with a smoothSize x smoothSize kernel to get the local mean at
            // each pixel.
            IplImage imgDestSmooth = new IplImage(img.Size, img.Depth, img.NChannels);
            img.Smooth(imgDestSmooth, SmoothType.Blur, smoothSize, smoothSize);
            IplImage imgDest2 = new IplImage(img.Size, img.Depth, img.NChannels);
            if (invert)
            {
                // Order of subtraction selects polarity: with invert the result is mean minus
                // pixel, otherwise pixel minus mean; for 8-bit images negative results saturate to
                // 0, so one mode keeps pixels brighter than their surroundings and the other keeps
                // darker ones.
                imgDestSmooth.Sub(img, imgDest2);
            }
            else
            {
                img.Sub(imgDestSmooth, imgDest2);
            }
            return imgDest2;
        }

        /// <summary>
        /// Same as the other DrawBox, but with the given line thickness for all four edges.
        /// </summary>
        public static void DrawBox(IplImage image, CvBox2D box, CvScalar color, int thickness)
        {
            CvPoint2D32f[] points = box.BoxPoints();
            CvPoint[] Polygon = new CvPoint[4];
            Polygon[0].X = Convert.ToInt32(points[0].X);
            Polygon[0].Y = Convert.ToInt32(points[0].Y);
            Polygon[1].X = Convert.ToInt32(points[1].X);
            Polygon[1].Y = Convert.ToInt32(points[1].Y);
            Polygon[2].X = Convert.ToInt32(points[2].X);
            Polygon[2].Y = Convert.ToInt32(points[2].Y);
            Polygon[3].X = Convert.ToInt32(points[3].X);
            Polygon[3].Y = Convert.ToInt32(points[3].Y);
            image.DrawLine(Polygon[0], Polygon[1], color, thickness);
            image.DrawLine(Polygon[1], Polygon[2], color, thickness);
            image.DrawLine(Polygon[2], Polygon[3], color, thickness);
            image.DrawLine(Polygon[3], Polygon[0], color, thickness);
        }

        public static void DrawBoxWithCenterMarker(IplImage image, CvBox2D box, CvScalar boxColor, CvScalar markerColor)
        {
            // Draws the outline first, then a marker at the box center rounded to whole pixels.
            DrawBox(image, box, boxColor);
            int X = Convert.ToInt32(box.Center.X);
            int Y = Convert.ToInt32(box.Center.Y);
            image.DrawMarker(X, Y, markerColor);
        }

        public static void DrawBoxWithCenterMarker(IplImage image, CvBox2D box, CvScalar boxColor, CvScalar markerColor, int thickness)
        {
            // Passes thickness only to the outline; the center marker uses its default size.
            DrawBox(image, box, boxColor, thickness);
            int X = Convert.ToInt32(box.Center.X);
            int Y = Convert.ToInt32(box.Center.Y);
            image.DrawMarker(X, Y, markerColor);
        }

        #endregion

        #region Transformations

        public static CvRect AABBfromOBB(CvBox2D box)
        {
            // Builds the axis-aligned rectangle that encloses the rotated box from the extremes of
            // its four corners.
            CvPoint2D32f[] corners = new CvPoint2D32f[4];
            corners = box.BoxPoints();
            // Minima start at float.MaxValue and maxima at 0, so any corner coordinate lowers or
            // raises them.
            float xmin = float.MaxValue;
            float xmax = 0;
            float ymin = float.MaxValue;
            float ymax = 0;
            int i;
            for (i = 0; i < 4; ++i)
            {
                xmin = Math.Min(xmin, corners[i].X);
                xmax = Math.Max(xmax, corners[i].X);
                ymin = Math.Min(ymin, corners[i].Y);
                ymax = Math.Max(ymax, corners[i].Y);
            }
            // Corner extremes are rounded to ints; e.g. a box centered at (10, 10) of size 4x2 at
            // angle 0 has x 8..12 and y 9..11, giving the rectangle (8, 9, 4, 2).
            int xminInt = Convert.ToInt32(xmin);
            int yminInt = Convert.ToInt32(ymin);
            int widthInt = Convert.ToInt32(xmax - xmin);
            int heigthInt = Convert.ToInt32(ymax - ymin);
            return new CvRect(xminInt, yminInt, widthInt, heigthInt);

        }

        public static CvPoint ConvertPoint(CvPoint2D32f pf)
        {
            // Convert.ToInt32 rounds to nearest with ties to even: 2.5 becomes 2 and 3.5 becomes
            // 4, unlike a plain cast, which truncates.
            return new CvPoint(Convert.ToInt32(pf.X), Convert.ToInt32(pf.Y));
        }

        /// <summary>
        /// Keeps the order and length of the input; an empty array gives an empty array.
        /// </summary>
        public static CvPoint[] ConvertPoints(CvPoint2D32f[] pf)
        {
            int size = pf.Length;
            CvPoint[] cvPoints = new CvPoint[size];

            for (int i = 0; i < size; i++)
            {
                cvPoints[i] = ConvertPoint(pf[i]);
            }
            return cvPoints;
        }

        public static CvBox2D ScaleBox(CvBox2D box, float scale)
        {
            // Center and angle are kept, so the box grows or shrinks about its own center; e.g.
            // scale 0.5 turns 10x4 into 5x2.
            CvSize2D32f scaledSize = new CvSize2D32f(box.Size.Width * scale, box.Size.Height * scale);
            return new CvBox2D(box.Center, scaledSize, box.Angle);
        }

        /// <summary>
        /// Get Translation Rotation matrix with OpenCV ( 2x3 Matrix to 3x3 matrix)
        /// </summary>
        /// <param name="translationX">translation in x-direction</param>
        /// <param name="translationY">translation in y-direction</param>
        /// <param name="center">rotation center</param>
        /// <param name="rotationAngle">rotation angle</param>
        /// <returns>3x3 CvMat</returns>
        public static CvMat GetTranslationRotationMatrix(float translationX, float translationY, CvPoint2D32f center, double rotationAngle)
        {
            CvMat result = new CvMat(3, 3, MatrixType.F32C1);
            // Product Translation * Rotation, applied to points right to left: the rotation about
            // center comes first, then the shift.
            Cv.MatMul(BaseFunctions.GetTranslationMatrix(translationX, translationY), BaseFunctions.GetRotationMatrix(center, rotationAngle), result);
            return result;
        }

        public static CvMat GetTranslationMatrix(float translationX, float translationY)
        {
            // Identity with the shift in the third column, so a homogeneous point (x, y, 1)
            // becomes (x + translationX, y + translationY, 1).
            CvMat translation = new CvMat(3, 3, MatrixType.F32C1);
            translation.SetIdentity();
            translation.SetReal2D(0, 2, translationX);
            translation.SetReal2D(1, 2, translationY);

            return translation;
        }

        public static CvMat GetRotationMatrix(CvPoint2D32f center, double rotationAngle)
        {
            if (rotationAngle == 0)
            {
                //return identity matrix, otherwise result is like a different translation
                CvMat result = new CvMat(3, 3, MatrixType.F32C1);
                result.SetIdentity();
                return result;
            }
            // Affine Transformation Matrix
            CvMat transformation = Cv.GetRotationMatrix2D(center, rotationAngle, 1d);
            // The 2x3 affine matrix from OpenCV gets a bottom row so it can be multiplied with the
            // other 3x3 matrices here.
            return Transform2X3Into3X3Matrix(transformation);
        }

        public static CvMat Transform2X3Into3X3Matrix(CvMat mat2X3)
        {
            // The result takes the element type of the input matrix, so it matches the values
            // being copied.
            CvMat result = new CvMat(3, 3, mat2X3.ElemType);
            result.Set2D(0, 0, mat2X3.Get2D(0, 0));
            result.Set2D(0, 1, mat2X3.Get2D(0, 1));
            result.Set2D(0, 2, mat2X3.Get2D(0, 2));
            result.Set2D(1, 0, mat2X3.Get2D(1, 0));
            result.Set2D(1, 1, mat2X3.Get2D(1, 1));
            result.Set2D(1, 2, mat2X3.Get2D(1, 2));
            // Row 0 0 1 keeps the homogeneous coordinate at 1, so chained products stay affine.
            result.Set2D(2, 0, 0d);
            result.Set2D(2, 1, 0d);
            result.Set2D(2, 2, 1d);

            return result;

        }

        #endregion

        #region Angles

        /// <summary>
        /// Arc cosine clamped to the range between 0 and pi
        /// </summary>
        /// <param name="cosAlpha"></param>
        /// <returns></returns>
        public static double AcosWithClamp(double cosAlpha)
        {
            double result;

            // Rounding can push a computed cosine slightly beyond [-1, 1], where Math.Acos returns
            // NaN; e.g. 1.0000001 gives 0 here. A NaN input fails both tests and reaches
            // Math.Acos, so it stays NaN.
            if (cosAlpha >= 1)
            {
                result = 0;
            }
            else if (cosAlpha <= -1)
            {
                result = Math.PI;
            }
            else
            {
                result = Math.Acos(cosAlpha);
            }
            return result;
        }

        /// <summary>
        /// Angle between vec1 und vec2 in radiants
        /// </summary>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <returns>angle in radiants</returns>
        public static double AngleBetweenVectors(CvPoint2D32f vec1, CvPoint2D32f vec2)
        {
            // Angle = acos(dot / (|vec1| * |vec2|)), always in [0, pi]; it carries no sign, so
            // turning left or right gives the same value.
            double dotProdukt = vec1.X * vec2.X + vec1.Y * vec2.Y;//scalar product between vectors 
            double len1_ = VectorLength(vec1);
            double len2_ = VectorLength(vec2);

            // Example: (1, 0) and (0, 2) give 0 / (1 * 2) = 0, so the angle is pi/2; a zero-length
            // vector gives 0/0 = NaN, and the result is NaN.
            double divider = dotProdukt / (len1_ * len2_);
            return AcosWithClamp(divider);
        }

        /// <summary>
        /// Length of Vector
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public static double VectorLength(CvPoint2D32f vec)
        {
            // Euclidean norm, e.g. (3, 4) gives 5.
            return Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y);
        }

        /// <summary>
        /// Degrees per radian, about 57.2958.
        /// </summary>
        public const double RAD2DEG = (180.0 / Math.PI);

        public static double RadToDeg(double rad)
        {
            // Example: pi/2 radians gives 90 degrees.
            return rad * RAD2DEG;
        }

        /// <summary>
        ///  Rotation of the translational vector vec with given angle
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="angleInDegrees"></param>
        /// <returns></returns>
        public static CvPoint2D32f RotateVector(CvPoint2D32f vec, double angleInDegrees)
        {
            // With center (0, 0) the OpenCV rotation matrix has no translation, so only the
            // direction of vec turns.
            CvMat rot = Cv.GetRotationMatrix2D(new CvPoint2D32f(0, 0), angleInDegrees, 1.0);
            CvMat b = new CvMat(3, 1, MatrixType.F32C1);
            b.SetReal2D(0, 0, vec.X);
            b.SetReal2D(1, 0, vec.Y);
            // The third component 0 would cancel the translation column in any case, which is how
            // a direction vector is treated, unlike a point.
            b.SetReal2D(2, 0, 0);

            CvMat res = new CvMat(2, 1, MatrixType.F32C1);
            // The 2x3 times 3x1 product gives a 2x1 result; e.g. (1, 0) at 90 degrees becomes (0,
            // -1), which points up in image coordinates where y grows downward.
            Cv.MatMul(rot, b, res);
            return new CvPoint2D32f(res.GetReal2D(0, 0), res.GetReal2D(1, 0));
        }

        /// <summary>
        ///  Rotation of the point p with rotation matrix around center with angle
        /// </summary>
        /// <param name="p"></param>
        /// <param name="center"></param>
        /// <param name="angleInDegrees"></param>
        public static CvPoint2D32f RotatePoint(CvPoint2D32f p, CvPoint2D32f center, double angleInDegrees)
        {
            // Rotation about center, so the matrix carries a translation that keeps center fixed.
            CvMat rot = Cv.GetRotationMatrix2D(center, angleInDegrees, 1.0);
            CvMat b = new CvMat(3, 1, MatrixType.F32C1);
            b.SetReal2D(0, 0, p.X);
            b.SetReal2D(1, 0, p.Y);
            // The third component 1 applies that translation; e.g. p (11, 10) about (10, 10) at 90
            // degrees becomes (10, 9).
            b.SetReal2D(2, 0, 1);

            CvMat res = new CvMat(2, 1, MatrixType.F32C1);
            Cv.MatMul(rot, b, res);
            return new CvPoint2D32f(res.GetReal2D(0, 0), res.GetReal2D(1, 0));
        }

        /// <summary>
        /// Rotates point using calculated rotation matrix
        /// </summary>
        /// <param name="p">posint to rotate</param>
        /// <param name="rotationMatrix">matrix for rotation</param>
        /// <returns>rotated point</returns>
        public static CvPoint2D32f RotatePoint(CvPoint2D32f p, CvMat rotationMatrix)
        {
            // rotationMatrix must be 2x3, as from GetRotationMatrix2D, so that its product with
            // the 3x1 homogeneous point fits the 2x1 result.
            CvMat b = new CvMat(3, 1, MatrixType.F32C1);
            b.SetReal2D(0, 0, p.X);
            b.SetReal2D(1, 0, p.Y);
            b.SetReal2D(2, 0, 1);

            CvMat res = new CvMat(2, 1, MatrixType.F32C1);
            Cv.MatMul(rotationMatrix, b, res);
            return new CvPoint2D32f(res.GetReal2D(0, 0), res.GetReal2D(1, 0));
        }

        /// <summary>
        /// Transform a point using one matrix
        /// </summary>
        /// <param name="point">point that is to be transformed</param>
        /// <param name="transformationMatrix">3x3 matrix that contains transformation</param>
        /// <returns></returns>
        public static CvPoint2D32f TransformPoint(CvPoint2D32f point, CvMat transformationMatrix)
        {
            // The point is made homogeneous with w = 1, so the third column of the matrix acts as
            // translation.
            CvMat b = new CvMat(3, 1, MatrixType.F32C1);
            b.SetReal2D(0, 0, point.X);
            b.SetReal2D(1, 0, point.Y);
            b.SetReal2D(2, 0, 1);
            // Only rows 0 and 1 of the product are read and there is no division by the third row,
            // so this fits affine matrices; for a projective one use PerspectiveTransformPoint.
            CvMat res = transformationMatrix * b;
            return new CvPoint2D32f(res.GetReal2D(0, 0), res.GetReal2D(1, 0));
        }

        public static CvPoint2D32f TransformPoint(CvPoint2D64f point, CvMat transformationMatrix)
        {
            // Double-precision input vector; the matrix element type has to match it for the
            // product.
            CvMat b = new CvMat(3, 1, MatrixType.F64C1);
            b.SetReal2D(0, 0, point.X);
            b.SetReal2D(1, 0, point.Y);
            b.SetReal2D(2, 0, 1d);

            CvMat res = transformationMatrix * b;
            CvPoint2D64f result = new CvPoint2D64f(res.GetReal2D(0, 0), res.GetReal2D(1, 0));
            // The double result is narrowed to float coordinates on return.
            return (CvPoint2D32f)result;
        }

        public static CvPoint2D32f PerspectiveTransformPoint(CvPoint2D32f point, CvMat transformationMatrix)
        {
            // Same homogeneous setup as TransformPoint, but the whole 3-row result is used.
            CvMat b = new CvMat(3, 1, MatrixType.F32C1);
            b.SetReal2D(0, 0, point.X);
            b.SetReal2D(1, 0, point.Y);
            b.SetReal2D(2, 0, 1);

            CvMat res = transformationMatrix * b;

            // Division by the third component w performs the projective step; e.g. (6, 4, 2)
            // becomes (3, 2), and w = 0 gives infinite coordinates.
            return new CvPoint2D32f(res.GetReal2D(0, 0) / res.GetReal2D(2, 0), res.GetReal2D(1, 0) / res.GetReal2D(2, 0));
        }

        public static CvPoint2D64f PerspectiveTransformPoint(CvPoint2D64f point, CvMat transformationMatrix)
        {
            CvMat b = new CvMat(3, 1, MatrixType.F64C1);
            b.SetReal2D(0, 0, point.X);
            b.SetReal2D(1, 0, point.Y);
            b.SetReal2D(2, 0, 1d);

            CvMat res = transformationMatrix * b;

            // Double-precision counterpart; unlike TransformPoint's 64-bit overload, it returns
            // double coordinates.
            return new CvPoint2D64f(res.GetReal2D(0, 0) / res.GetReal2D(2, 0), res.GetReal2D(1, 0) / res.GetReal2D(2, 0));
        }

        #endregion

        #region math tools
        /// <summary>
        /// line holds [vx, vy, x0, y0], a direction and a point on the line, as FitLine produces in
        /// 2D; the result is the foot of the perpendicular from point onto that line.
        /// </summary>
        public static CvPoint2D32f PerpendicularPoint(CvPoint2D32f point, float[] line)
        {
            // Formula at http://mathworld.wolfram.com/Point-LineDistance2-Dimensional.html
            float dx = -line[1];
            // (dx, dy) is the direction rotated by 90 degrees, i.e. a normal of the line.
            float dy = line[0];
            
            float x3 = point.X - line[2];
            float y3 = point.Y - line[3];

            // dist2 / dd is the offset of the point from (x0, y0) measured along the normal in
            // units of the normal's length; subtracting that multiple of the normal lands on the
            // line.
            float dist2 = x3 * dx + y3 * dy;

            float dd = dx * dx + dy * dy;
            float scale = dist2 / dd;

            // Example: line [1, 0, 0, 0] (the x axis) and point (3, 5): normal (0, 1), scale 5,
            // result (3, 0); a zero direction gives 0/0 and NaN coordinates.
            return new CvPoint2D32f((point.X - scale * dx), (point.Y - scale * dy));
        }

        /// <summary>
        /// Perpendicular distance from point to the infinite line through linePoint1 and
        /// linePoint2, found as the length of the point's offset projected onto the line's normal.
        /// </summary>
        public static double Distance(CvPoint2D32f point, CvPoint2D32f linePoint1, CvPoint2D32f linePoint2)
        {
            // http://www.softwareandfinance.com/Visual_CPP/Distance_Line_Point.html

            float dx = -(linePoint2.Y - linePoint1.Y);
            // (dx, dy) is the segment direction rotated by 90 degrees, so it is normal to the
            // line.
            float dy = (linePoint2.X - linePoint1.X);
            
            float x3 = point.X - linePoint1.X;
            float y3 = point.Y - linePoint1.Y;

            float dist2 = (x3 * dx + y3 * dy);
            float dd = dx * dx + dy * dy;
            float scale = dist2 / dd;

            float xm = (scale * dx);
            float ym = (scale * dy);

            // Example: line (0, 0)-(10, 0) and point (3, 4): normal (0, 10), scale 40 / 100 = 0.4,
            // offset (0, 4), distance 4; identical line points give NaN.
            return Math.Sqrt(xm * xm + ym * ym);
        }

        /// <summary>
        /// Linear scan over all neighbors; an empty array returns Double.MaxValue with index -1.
        /// </summary>
        public static double DistanceToNearestNeighbor(CvPoint2D32f point, CvPoint2D32f[] neighbors, out int index)
        {
            double bestResult = Double.MaxValue;
            index = -1;
            for (int i = 0; i < neighbors.Length; i++)
            {
                double dist = BaseFunctions.Distance(point, neighbors[i]);
                // Strict less-than keeps the first of several equally near neighbors.
                if (dist < bestResult)
                {
                    bestResult = dist;
                    index = i;
                }
            }
            return bestResult;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Input with one channel is returned as the same instance, not a copy, so changes to the
        /// result affect the input.
        /// </summary>
        public static IplImage ConvertToGrayImage(IplImage image)
        {
            if (image.NChannels == 1)
            {
                return image;
            }
            IplImage greyScaleImage = new IplImage(image.Size, image.Depth, 1);
            // The input is read as BGR; the grey image keeps the input depth.
            image.CvtColor(greyScaleImage, ColorConversion.BgrToGray);
            return greyScaleImage;
        }

        /// <summary>
        /// Three-channel input is returned as the same instance; any other input is expanded into a
        /// new 3-channel image of the same depth.
        /// </summary>
        public static IplImage ConvertToColorImage(IplImage image)
        {
            if (image.NChannels == 3)
            {
                return image;
            }
            IplImage colorImage = new IplImage(image.Size, image.Depth, 3);
            // A single grey value goes into all three channels, so the result looks unchanged.
            image.CvtColor(colorImage, ColorConversion.GrayToRgb);
            return colorImage;
        }

        #endregion



        #region Statistics

        /// <summary>
        /// Moving average with a window of 2*neighbors+1 values; near both ends the window is cut
        /// at the array border, so fewer values are averaged there.
        /// </summary>
        public static double[] Smooth(double[] values, int neighbors)
        {
            // Zero or negative neighbors return the input array itself, not a copy.
            if (neighbors < 1)
            {
                return values;
            }

            int numberOfNeighbors = 2*neighbors + 1;

            // When the array is shorter than one full window, it is also returned unchanged.
            if (values.Length < numberOfNeighbors)
            {
                return values;
            }
            
            double[] result = new double[values.Length];

            int i;
            // Left border: index i averages values 0..i+neighbors; e.g. neighbors 1 gives
            // result[0] = mean(values[0], values[1]).
            for (i = 0; i < neighbors; i++)
            {
                result[i] = Mean(values, 0, i + neighbors + 1);
            }

            int start = values.Length - neighbors;

            // Right border: index j averages values j-neighbors to the last; e.g. length 5 with
            // neighbors 1 gives result[4] = mean(values[3], values[4]).
            for (int j = values.Length - 1; j >= start; j--)
            {
                int neighborsInDirectionZeroToN = j - neighbors;
                result[j] = Mean(values, neighborsInDirectionZeroToN, (values.Length - neighborsInDirectionZeroToN));
            }

            // Interior: a full centered window; with neighbors 1, result[2] = mean(values[1..3]).
            for (int j = neighbors; j < start; j++)
            {
                result[j] = Mean(values, j - neighbors, numberOfNeighbors);
            }

            return result;
        }

        /// <summary>
        /// Calculate mean of some values in line
        /// </summary>
        /// <param name="values"></param>
        /// <param name="start"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public static double Mean(double[] values, int start, int number)
        {
            double sum = 0;
            int end = start + number;
            for (int i = start; i < end; i++)
            {
                sum += values[i];
            }
            // number 0 gives 0/0, i.e. NaN; start + number must not exceed the array length.
            return sum / number;
        }

        public static double Mean(double[] values)
        {
            // An empty array gives 0 / 0.0, i.e. NaN.
            double sum = values.Sum();
            return sum / (double)values.Length;
        }


        /// <summary>
        /// Maximum within values
        /// </summary>
        /// <param name="values">array of double values</param>
        /// <param name="maxIndex">index where maximum is realized</param>
        /// <returns>maximum</returns>
        public static double Max(double[] values, out int maxIndex)
        {
            // An empty array returns Double.MinValue with index -1; strict greater-than keeps the
            // first index of equal maxima, and NaN entries are never picked.
            double maximum = Double.MinValue;
            maxIndex = -1;

            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] > maximum)
                {
                    maximum = values[i];
                    maxIndex = i;
                }
            }
            return maximum;
        }

        /// <summary>
        /// Maximum within values
        /// </summary>
        /// <param name="values">array of double values</param>
        /// <param name="start">the first index for maximum search </param>
        /// <param name="end">the last index for maximum search </param>
        /// <param name="maxIndex">index where maximum is realized</param>
        /// <returns></returns>
        public static double Max(double[] values, int start, int end, out int maxIndex)
        {
            // Both start and end are inclusive; e.g. start 2, end 4 checks indices 2, 3 and 4. If
            // end is below start, the result is Double.MinValue with index -1.
            double maximum = Double.MinValue;
            maxIndex = -1;

            for (int i = start; i <= end; i++)
            {
                if (values[i] > maximum)
                {
                    maximum = values[i];
                    maxIndex = i;
                }
            }
            return maximum;
        }



        #endregion

        #region Nearest Point

        /// <summary>
        /// Projects point onto the infinite line through the two points; u is not clamped, so the
        /// result can lie outside the segment.
        /// </summary>
        public static CvPoint2D32f GetNearestPointOnLine(CvPoint2D32f point, CvPoint2D32f linePoint1, CvPoint2D32f linePoint2)
        {
            float L2p1p2_x = linePoint2.X - linePoint1.X;
            float L2p1p2_y = linePoint2.Y - linePoint1.Y;
            float L1pt1_x = linePoint1.X;
            float L1pt1_y = linePoint1.Y;
            float mag = (L2p1p2_x) * (L2p1p2_x) + (L2p1p2_y) * (L2p1p2_y);
            // u is the projection parameter along linePoint1->linePoint2; e.g. line (0, 0)-(10, 0)
            // and point (15, 3) give u = 1.5 and the result (15, 0). Identical line points give
            // 0/0 and NaN.
            float u = ((point.X - L1pt1_x) * L2p1p2_x + (point.Y - L1pt1_y) * L2p1p2_y) / mag;

            CvPoint2D32f nearest;

            nearest.X = L1pt1_x + u * L2p1p2_x;
            nearest.Y = L1pt1_y + u * L2p1p2_y;

            return nearest;
        }

        /// <summary>
        /// Element-wise product; the length comes from a, so b must be at least as long.
        /// </summary>
        public static double[] Mult(double[] a, double[] b)
        {
            double[] result = new double[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                result[i] = a[i] * b[i];
            }
            return result;
        }

        #endregion





        /// <summary>
        /// Computes the same orthogonal projection onto the infinite line as GetNearestPointOnLine.
        /// </summary>
        public static CvPoint2D32f ProjectPointOntoLine(CvPoint2D32f p, CvPoint2D32f linePoint1, CvPoint2D32f linePoint2)
        {
            // http://stackoverflow.com/questions/1811549/perpendicular-on-a-line-from-a-given-point

            float px = linePoint2.X - linePoint1.X;
            float py = linePoint2.Y - linePoint1.Y;

            float slope = -px / py;

            // yIntercept holds the projection parameter along the line direction, dot(p -
            // linePoint1, direction) / |direction|^2.
            float yIntercept = ((p.X - linePoint1.X) * px + (p.Y - linePoint1.Y) * py) / (px * px + py * py);

            float x = linePoint1.X + yIntercept * px;
            float y = linePoint1.Y + yIntercept * py;

            return new CvPoint2D32f(x, y);
        }



        /// <summary>
        /// Element-wise difference a - b; the length comes from a, so b must be at least as long.
        /// </summary>
        public static int[] Subtract(int[] a, int[] b)
        {
            int[] result = new int[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                result[i] = a[i] - b[i];
            }
            return result;
        }

        public static int Sum(int[] a)
        {
            return a.Sum();
        }

        /// <summary>
        /// Replaces each element by its absolute value in place; int.MinValue makes Math.Abs throw
        /// OverflowException.
        /// </summary>
        public static void Abs(ref int[] a)
        {
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = Math.Abs(a[i]);
            }
        }

        /// <summary>
        /// Pairwise Euclidean distances a[i] to b[i]; the length comes from a.
        /// </summary>
        public static double[] Distance(CvPoint2D32f[] a, CvPoint2D32f[] b)
        {
            double[] result = new double[a.Length];

            for (int i = 0; i < a.Length; i++)
            {
                result[i] = Distance(a[i], b[i]);
            }
            return result;
        }

        /// <summary>
        /// Min-max rescaling to [0, 1]; e.g. [2, 4, 6] becomes [0, 0.5, 1]. An empty list makes Min
        /// throw InvalidOperationException.
        /// </summary>
        public static List<double> Normalize(List<double> values)
        {
            double min = values.Min();
            double max = values.Max();
            // When all values are equal, max - min is 0, fac becomes infinity, and each result is
            // 0 * infinity = NaN.
            double fac = 1 / (max - min);

            return (from d in values select (d - min) * fac).ToList();
        }

        public static List<double> Normalize(List<double> values, double max)
        {
            // Divides every value by max, e.g. max 4 turns [2, 4] into [0.5, 1]; max 0 gives
            // infinities or NaN.
            double fac = 1 / max;

            return (from d in values select d * fac).ToList();
        }

        /// <summary>
        /// Creates a bounding box out of given  points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static CvBox2D CreateOrientedBoundingBox(List<CvPoint2D32f> points)
        {
            // An empty point list returns a fixed upright box instead of calling MinAreaRect2.
            if (points.Count == 0)
            {
                return new CvBox2D(new CvPoint2D32f(640,512), new CvSize2D32f(1280,1024), 0);
            }

            // The sequence stores its points in native memory owned by this storage.
            CvMemStorage cvMemStorage = new CvMemStorage();
            CvSeq<CvPoint2D32f> cvSeq = new CvSeq<CvPoint2D32f>((SeqType)MatrixType.F32C2, cvMemStorage);
            cvSeq.PushMulti(points.ToArray(), InsertPosition.Back);
            // MinAreaRect2 returns the smallest-area rotated rectangle that encloses all points.
            CvBox2D result = cvSeq.MinAreaRect2();

            // KeepAlive keeps the storage and sequence reachable until MinAreaRect2 has returned,
            // so the garbage collector cannot release their native memory during the call.
            GC.KeepAlive(cvMemStorage);
            GC.KeepAlive(cvSeq);

            return result;
        }

        /// <summary>
        /// Creates a bounding box out of given  points
        /// </summary>
        /// <param name="initialPoints"></param>
        /// <param name="arrangement"></param>
        /// <returns></returns>
        public static CvBox2D CreateOrientedBoundingBoxUsingLineFits(List<CvPoint2D32f> initialPoints, StatisticalPinDetectionAlgorithm.PinArrangementType arrangement)
        {
            // Starts from the minimal-area box of all points and then tries to refine each of its
            // four edges by fitting a line to the pins that lie along it.
            CvBox2D startBounding = CreateOrientedBoundingBox(initialPoints);

            // With fewer than 4 points no edge can get more than 3 candidates, so the initial box
            // is returned as is.
            if (initialPoints.Count < 4)
            {
                return startBounding;
            }


            List<CvPoint2D32f> pins;

             // For array layouts only pins near an edge of the initial box take part, so inner
             // pins do not bend the fitted edges; other layouts use every pin.
             if (arrangement == StatisticalPinDetectionAlgorithm.PinArrangementType.Array)
            {
                pins = FindOuterArrayPins(initialPoints, startBounding);
            }
            else
            {
                pins = initialPoints;
            }

            // determine points in each corner
            CvPoint2D32f[] cornerPoints = startBounding.BoxPoints();
            // Working copy of the corners; each fitted edge moves its two ends, while cornerPoints
            // stays as the reference for picking candidates.
            CvPoint2D32f[] resultPoints = new CvPoint2D32f[4];
            resultPoints[0] = cornerPoints[0];
            resultPoints[1] = cornerPoints[1];
            resultPoints[2] = cornerPoints[2];
            resultPoints[3] = cornerPoints[3];

            // Marks pins already given to an edge, so a pin supports at most one edge, the first
            // whose triangle accepts it.
            bool[] used = new bool[pins.Count];
            used.Initialize();

            // Edge cornerNum runs from corner cornerNum to the next one; the modulo wraps corner 3
            // back to 0.
            for (int cornerNum = 0; cornerNum < 4; cornerNum++)
            {
                int nextCornerIndex = (cornerNum + 1) % 4;
                List<CvPoint2D32f> lineCandidates = new List<CvPoint2D32f>();

                for (int pinIndex = 0; pinIndex < pins.Count; pinIndex++)
                {
                    if (!used[pinIndex])
                    {
                        float alpha, beta, gamma;

                        // The triangle is spanned by the two edge corners and the box center; pins
                        // that CheckBarycentricCoordinates accepts for it count as candidates for
                        // this edge.
                        ImageToMotorConversionAlgorithm.CalculateBarycentricCoordinates(pins[pinIndex], cornerPoints[cornerNum], cornerPoints[nextCornerIndex], startBounding.Center, out alpha, out beta, out gamma);

                        if (ImageToMotorConversionAlgorithm.CheckBarycentricCoordinates(alpha, beta, gamma))
                        {
                            lineCandidates.Add(pins[pinIndex]);
                            used[pinIndex] = true;
                        }
                    }
                }

                // At least 4 candidates are needed before an edge is refitted; edges with fewer
                // keep their corners from the initial box.
                if (lineCandidates.Count > 3)
                {
                    // create matrix frm points
                    CvMat points = new CvMat(1, lineCandidates.Count, MatrixType.F32C2);

                    for (int k = 0; k < lineCandidates.Count; k++)
                    {
                        points.Set2D(0, k, new CvScalar(lineCandidates[k].X, lineCandidates[k].Y));
                    }

                    // do the line fitting
                    float[] line = new float[4];
                    // Robust line fit with the Fair distance; parameter 0 selects the default
                    // constant, and 0.001 sets the accuracy for radius and angle. The output line
                    // holds [vx, vy, x0, y0] with a unit direction.
                    points.FitLine(DistanceType.Fair, 0, 0.001, 0.001, line);

                    // set two points on line to find their projection points on the initial bounding box
                    CvPoint2D32f pointProj1 = new CvPoint2D32f(line[2] - 1000 * line[0], line[3] - 1000 * line[1]);
                    // Two points 1000 units either side of the fitted point along the direction
                    // define the line for GetNearestPointOnLine; since that projects onto the
                    // infinite line, the exact spread does not change the result.
                    CvPoint2D32f pointProj2 = new CvPoint2D32f(line[2] + 1000 * line[0], line[3] + 1000 * line[1]);

                    // Both ends of the edge are projected onto the fitted line; the shared corner
                    // is projected again by the next edge, so edge 3 finally moves corners 3 and
                    // 0, after edge 0 has moved corner 0 first.
                    CvPoint2D32f newCornerPoint = GetNearestPointOnLine(resultPoints[cornerNum], pointProj1, pointProj2);
                    CvPoint2D32f nextCornerPoint = GetNearestPointOnLine(resultPoints[nextCornerIndex], pointProj1, pointProj2);

                    resultPoints[cornerNum] = newCornerPoint;
                    resultPoints[nextCornerIndex] = nextCornerPoint;
                }
            }

            CvMemStorage cvMemStorage = new CvMemStorage();
            CvSeq<CvPoint2D32f> cvSeq = new CvSeq<CvPoint2D32f>((SeqType)MatrixType.F32C2, cvMemStorage);
            // Fits a minimal-area rectangle to the four adjusted corners, so the result is still a
            // true rectangle even when the refitted edges are not exactly perpendicular.
            cvSeq.PushMulti(resultPoints, InsertPosition.Back);
            CvBox2D result = cvSeq.MinAreaRect2();

            GC.KeepAlive(cvMemStorage);
            GC.KeepAlive(cvSeq);

            return result;
        }

        /// <summary>
        /// Keeps pins whose distance to the infinite line through any edge of the initial box is
        /// below 1.5 times the mean pin spacing; each pin is added at most once.
        /// </summary>
        private static List<CvPoint2D32f> FindOuterArrayPins(List<CvPoint2D32f> points, CvBox2D initialBox)
        {
            List<CvPoint2D32f> outerPoints = new List<CvPoint2D32f>();
            CvPoint2D32f[] cornerPoints = initialBox.BoxPoints();
            double meanPinDist = CalculateMeanPinDistance(points);
            // The threshold scales with the pin spacing, e.g. a mean spacing of 10 px accepts pins
            // closer than 15 px to an edge line.
            double maxDist = meanPinDist * 1.5;

            for (int pinIndex = 0; pinIndex < points.Count; pinIndex++)
            {
                for (int cornerNum = 0; cornerNum < 4; cornerNum++)
                {
                    int nextCornerIndex = (cornerNum + 1) % 4;

                    double dist = Distance(points[pinIndex], cornerPoints[cornerNum], cornerPoints[nextCornerIndex]);
                    if (dist < maxDist)
                    {
                        outerPoints.Add(points[pinIndex]);
                        // break stops checking the remaining edges once one matches, so a pin near
                        // a corner is not added twice.
                        break;
                    }
                }
            }

            return outerPoints;
        }

        /// <summary>
        /// Averages, over all pins, the distances to each pin's two nearest other pins.
        /// </summary>
        private static double CalculateMeanPinDistance(List<CvPoint2D32f> points)
        {
            double meanDist = 0;
            int numberOfSamples = 0;

            float max = Single.MaxValue;

            for (int i = 0; i < points.Count; i++)
            {
                float dist1 = max;
                float dist2 = max;
                CvPoint2D32f pin = points[i];

                // Splitting the scan into j < i and j > i skips the pin itself without a
                // comparison inside the loop.
                for (int j = 0; j < i; j++)
                {
                    float d = SquareDistance(pin, points[j]);

                    // Keeps the two smallest squared distances: a new minimum moves the old one
                    // into second place.
                    if (d < dist1)
                    {
                        dist2 = dist1;
                        dist1 = d;
                    }
                    else if (d < dist2)
                    {
                        dist2 = d;
                    }
                }

                for (int j = i + 1; j < points.Count; j++)
                {
                    float d = SquareDistance(pin, points[j]);

                    if (d < dist1)
                    {
                        dist2 = dist1;
                        dist1 = d;
                    }
                    else if (d < dist2)
                    {
                        dist2 = d;
                    }
                }

                // Pins with fewer than two other points are left out of the mean.
                if (dist1 < max && dist2 < max)
                {
                    meanDist += Math.Sqrt(dist1) + Math.Sqrt(dist2);
                    numberOfSamples += 2;
                }
            }
            // Example: three pins in a row 10 apart give 10 + 20, 10 + 10 and 10 + 20, i.e. 80 / 6
            // = 13.33; fewer than three points give 0/0 = NaN.
            return meanDist / numberOfSamples;
        }

        /// <summary>
        /// Squared distance avoids the square root; it ranks points in the same order as the true
        /// distance.
        /// </summary>
        public static double SquareDistance(CvPoint2D64f p1, CvPoint2D64f p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            return dx * dx + dy * dy;
        }

        public static float SquareDistance(CvPoint2D32f p1, CvPoint2D32f p2)
        {
            float dx = p1.X - p2.X;
            float dy = p1.Y - p2.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Find all first local maxizma in an array. Indices are returned in int list. Means, that for example array should contain at least 3 values
        /// [1,4,4] with one local maximum (index 1) and not [4,4,1] with two local maxima (index: 1;2). Plateaus will not create local maximum
        /// </summary>
        /// <param name="values"></param>
        /// <returns>Index list with local first found maxima</returns>
        public static List<int> LocalMaxima(double[] values)
        {
            // mark is true while values are not falling; the first drop after that records the
            // previous index as a maximum, so a plateau before a drop reports its last index, e.g.
            // [1, 4, 4, 2] gives 2.
            List<int> result = new List<int>();
            bool mark = true;

            for (int i = 1; i < values.Length; i++)
			{
                // Further drops in a falling run only keep mark false, so one peak is reported
                // once.
                if (values[i] < values[i-1])
                {
                    if (mark)
                    {
                        result.Add(i - 1);
                    }
                    mark = false;
                }
                else
                {
                    mark = true;
                }
			}

            // A strictly rising last step adds the final index; e.g. [1, 2, 3] gives [2]. The
            // array needs at least two values, otherwise indexing before the start throws
            // IndexOutOfRangeException.
            if (values[values.Length-1] > values[values.Length-2])
            {
                result.Add(values.Length-1);
            }
           
            return result;

        }

        /// <summary>
        /// Create a CvImage with one color
        /// </summary>
        /// <param name="size">Size of the image</param>
        /// <param name="color">Used color</param>
        /// <param name="channels">Number of channels of the image</param>
        /// <returns>Image in one color</returns>
        public static IplImage CreateColorImage(CvSize size, CvColor color, int channels)
        {
            // Always 8-bit depth; Set fills every pixel with the color, with one color component
            // per channel.
            IplImage image = new IplImage(size, BitDepth.U8, channels);
            image.Set(color);
            return image;
        }

        /// <summary>
        /// Create a black CvImage with one channel
        /// </summary>
        /// <param name="size">Size of the image</param>
        /// <returns>Image in one color</returns>
        public static IplImage CreateBlackImage(CvSize size)
        {
            // Single-channel 8-bit image filled with 0.
            return CreateColorImage(size, new CvColor(0, 0, 0), 1);
        }

        public static double CalcSegmentAngle(CvLineSegmentPoint p)
        {
            // Degrees of the direction from P2 to P1, moved into [0, 360); e.g. P1 (0, 0), P2 (10,
            // 0) gives atan2(0, -10) = 180, and P1 (0, 10), P2 (0, 0) gives 90.
            double angleToZero = (Math.Atan2(p.P1.Y - p.P2.Y, (p.P1.X - p.P2.X)) * RAD2DEG);

            if (angleToZero < 0.0)
            {
                angleToZero += 360.0;
            }

            return angleToZero;
        }

        /// <summary>
        /// Gibt den approximierten Winkel des Liniensegments zurueck
        /// </summary>
        /// <param name="p">Liniensegment</param>
        /// <param name="approxfactor">Wert in Grad in welchen Schritten approximiert werden soll (5 --> 5Grad-Schritte</param>
        public static int CalcSegmentAngleApproximation(CvLineSegmentPoint p, int approxfactor)
        {
            double angleToZero = CalcSegmentAngle(p);
            // Rounds down to a multiple of approxfactor, e.g. 47 degrees with factor 5 becomes 45.
            return (int)(Math.Floor(angleToZero / approxfactor) * approxfactor);
        }

        public static CvPoint CalcMiddleOfLineSegment(CvLineSegmentPoint p)
        {
            // Integer division truncates, so (1, 1)-(2, 2) gives (1, 1).
            return new CvPoint((p.P1.X + p.P2.X) / 2, (p.P1.Y + p.P2.Y) / 2);
        }

        public static float Median(List<float> xs)
        {
            // Sorting a copy leaves the input list unchanged.
            var sorted = xs.OrderBy(x => x).ToList();
            double i = (sorted.Count - 1) / 2.0;
            // The two indices meet at the middle for odd counts and straddle it for even ones;
            // e.g. 4 values use indices 1 and 2, and 5 values use index 2 twice. An empty list
            // throws ArgumentOutOfRangeException.
            return (sorted[(int)i] + sorted[(int)(i + 0.5)]) / 2.0f;
        }

        public static double Median(List<double> xs)
        {
            var sorted = xs.OrderBy(x => x).ToList();
            double i = (sorted.Count - 1) / 2.0;
            // Double counterpart with the same index logic.
            return (sorted[(int)i] + sorted[(int)(i + 0.5)]) / 2.0;
        }

        #region OpenCV Debug
        public static void WriteIplImagetoTmp(IplImage input, string filename)
        {
            // Joins a fixed directory with filename plus ".png"; SaveImage picks the PNG encoder
            // from that extension.
            Cv.SaveImage(System.IO.Path.Combine(@"D:\bin\" , filename + ".png"), input);
        }

        public static void PrintCircles(IplImage inputImage, List<CvPoint2D32f> pointList, int radius, CvColor color, int thickness)
        {
            foreach (var item in pointList)
            {
                // Draws one circle per point onto inputImage in place, with the same radius, color
                // and thickness for all.
                inputImage.Circle((CvPoint)item, radius, color, thickness);
            }           
        }

        /// <summary>
        /// Segments the green background area by weighting the red channel against the green channel
        /// </summary>
        /// <param name="image">Input color image with green background area</param>
        /// <returns>Color hash image</returns>
        public static IplImage SegmentGreenBackground(IplImage image)
        {

            // Split yields one single-channel image per channel, in BGR order, so index 2 is red
            // and index 1 is green.
            IplImage[] splitImages = image.Clone().Split(); //Blue, Green, Red
            IplImage weightedDifference = CreateBlackImage(image.Size);
            // Computes 2*R - G per pixel, saturated to 0..255 in the 8-bit result: a green pixel
            // with R 40, G 200 gives -120, stored as 0, while a grey pixel with R = G = 100 stays
            // 100, so the green background turns dark.
            Cv.AddWeighted(splitImages[2], 2, splitImages[1], -1, 0, weightedDifference);
            // The single-channel difference is copied into three channels so callers get a color
            // image.
            return ConvertToColorImage(weightedDifference);
        }


        #endregion
    }
}
