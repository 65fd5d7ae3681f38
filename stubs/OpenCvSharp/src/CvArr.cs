// Stand-in for OpenCvSharp 2.x's CvArr: the operations of the C API on images and matrices, done by OpenCvSharp4 (Cv2) on the array's Mat.
extern alias cv4;
using System;
using System.Collections.Generic;
using System.Linq;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>Base of IplImage, CvMat and CvSeq. Each operation works on <see cref="Arr"/>, which for an image is its region of interest.</summary>
    public abstract class CvArr : IDisposable
    {
        /// <summary>The OpenCvSharp4 array the C API calls act on.</summary>
        internal abstract Cv4.Mat Arr { get; }

        public abstract void Dispose();

        #region Elements

        public CvScalar Get1D(int idx0)
        {
            Cv4.Mat m = Arr;
            return Interop.GetElem(m, idx0 / m.Cols, idx0 % m.Cols);
        }

        public CvScalar Get2D(int idx0, int idx1)
        {
            return Interop.GetElem(Arr, idx0, idx1);
        }

        public double GetReal1D(int idx0)
        {
            Cv4.Mat m = Arr;
            return Interop.GetReal(m, idx0 / m.Cols, idx0 % m.Cols);
        }

        public double GetReal2D(int idx0, int idx1)
        {
            return Interop.GetReal(Arr, idx0, idx1);
        }

        public void Set1D(int idx0, CvScalar value)
        {
            Cv4.Mat m = Arr;
            Interop.SetElem(m, idx0 / m.Cols, idx0 % m.Cols, value);
        }

        public void Set2D(int idx0, int idx1, CvScalar value)
        {
            Interop.SetElem(Arr, idx0, idx1, value);
        }

        public void SetReal1D(int idx0, double value)
        {
            Cv4.Mat m = Arr;
            Interop.SetReal(m, idx0 / m.Cols, idx0 % m.Cols, value);
        }

        public void SetReal2D(int idx0, int idx1, double value)
        {
            Interop.SetReal(Arr, idx0, idx1, value);
        }

        /// <summary>Number of elements along a dimension (0 = rows, 1 = columns).</summary>
        public int GetDimSize(int index)
        {
            return Arr.Size(index);
        }

        #endregion

        #region Arithmetic and logic

        /// <summary>dst = |this|</summary>
        public void Abs(CvArr dst)
        {
            Cv4.Cv2.Absdiff(Arr, Cv4.InputArray.Create(new Cv4.Scalar(0)), dst.Arr);
        }

        /// <summary>dst = |this - src2|</summary>
        public void AbsDiff(CvArr src2, CvArr dst)
        {
            Cv4.Cv2.Absdiff(Arr, src2.Arr, dst.Arr);
        }

        /// <summary>dst = this + src2 (where mask is set)</summary>
        public void Add(CvArr src2, CvArr dst, CvArr mask = null)
        {
            Cv4.Cv2.Add(Arr, src2.Arr, dst.Arr, Interop.In(mask));
        }

        /// <summary>dst = this + value (where mask is set)</summary>
        public void AddS(CvScalar value, CvArr dst, CvArr mask = null)
        {
            Cv4.Cv2.Add(Arr, Cv4.InputArray.Create(value.ToCv4()), dst.Arr, Interop.In(mask));
        }

        /// <summary>dst = alpha * this + beta * src2 + gamma, in the depth of dst.</summary>
        public void AddWeighted(double alpha, CvArr src2, double beta, double gamma, CvArr dst)
        {
            Cv4.Cv2.AddWeighted(Arr, alpha, src2.Arr, beta, gamma, dst.Arr, dst.Arr.Depth());
        }

        /// <summary>dst = this &amp; src2 (bitwise)</summary>
        public void And(CvArr src2, CvArr dst, CvArr mask = null)
        {
            Cv4.Cv2.BitwiseAnd(Arr, src2.Arr, dst.Arr, Interop.In(mask));
        }

        /// <summary>dst = ~this (bitwise)</summary>
        public void Not(CvArr dst)
        {
            Cv4.Cv2.BitwiseNot(Arr, dst.Arr);
        }

        /// <summary>dst = scale * this * src2 (per element), in the depth of dst.</summary>
        public void Mul(CvArr src2, CvArr dst, double scale = 1)
        {
            Cv4.Cv2.Multiply(Arr, src2.Arr, dst.Arr, scale, dst.Arr.Depth());
        }

        /// <summary>dst = this - src2 (where mask is set)</summary>
        public void Sub(CvArr src2, CvArr dst, CvArr mask = null)
        {
            Cv4.Cv2.Subtract(Arr, src2.Arr, dst.Arr, Interop.In(mask));
        }

        /// <summary>dst = this * scale + shift, converted to the type of dst.</summary>
        public void ConvertScale(CvArr dst, double scale = 1, double shift = 0)
        {
            Arr.ConvertTo(dst.Arr, dst.Arr.Type(), scale, shift);
        }

        /// <summary>Same as ConvertScale.</summary>
        public void Scale(CvArr dst, double scale = 1, double shift = 0)
        {
            ConvertScale(dst, scale, shift);
        }

        /// <summary>dst = |this * scale + shift| as 8-bit.</summary>
        public void ConvertScaleAbs(CvArr dst, double scale = 1, double shift = 0)
        {
            Cv4.Cv2.ConvertScaleAbs(Arr, dst.Arr, scale, shift);
        }

        /// <summary>dst = this ^ power</summary>
        public void Pow(CvArr dst, double power)
        {
            Cv4.Cv2.Pow(Arr, power, dst.Arr);
        }

        /// <summary>dst = 255 where (this cmpOp value), else 0.</summary>
        public void CmpS(double value, CvArr dst, ArrComparison cmpOp)
        {
            Cv4.Cv2.Compare(Arr, Cv4.InputArray.Create(value), dst.Arr, (Cv4.CmpTypes)(int)cmpOp);
        }

        /// <summary>Mean of each channel (where mask is set).</summary>
        public CvScalar Avg(CvArr mask = null)
        {
            return CvScalar.From(Cv4.Cv2.Mean(Arr, Interop.In(mask)));
        }

        public int CountNonZero()
        {
            return Cv4.Cv2.CountNonZero(Arr);
        }

        public void MinMaxLoc(out double minVal, out double maxVal)
        {
            Cv4.Cv2.MinMaxLoc(Arr, out minVal, out maxVal);
        }

        public void MinMaxLoc(out double minVal, out double maxVal, CvArr mask)
        {
            Cv4.Point min, max;
            Cv4.Cv2.MinMaxLoc(Arr, out minVal, out maxVal, out min, out max, Interop.In(mask));
        }

        public void MinMaxLoc(out double minVal, out double maxVal, out CvPoint minLoc, out CvPoint maxLoc, CvArr mask = null)
        {
            Cv4.Point min, max;
            Cv4.Cv2.MinMaxLoc(Arr, out minVal, out maxVal, out min, out max, Interop.In(mask));
            minLoc = CvPoint.From(min);
            maxLoc = CvPoint.From(max);
        }

        /// <summary>Sets every element (where mask is set) to value.</summary>
        public void Set(CvScalar value, CvArr mask = null)
        {
            Arr.SetTo(value.ToCv4(), Interop.Mat(mask));
        }

        public void SetZero()
        {
            Arr.SetTo(new Cv4.Scalar(0));
        }

        public void Zero()
        {
            SetZero();
        }

        /// <summary>Copies this into dst (where mask is set).</summary>
        public void Copy(CvArr dst, CvArr mask = null)
        {
            Arr.CopyTo(dst.Arr, Interop.In(mask));
        }

        /// <summary>Puts the single-channel sources into the channels of this array; a null source leaves its channel out.</summary>
        public void Merge(CvArr src0, CvArr src1, CvArr src2, CvArr src3)
        {
            CvArr[] srcs = { src0, src1, src2, src3 };
            Cv4.Mat[] planes = srcs.Where(p => p != null).Select(p => p.Arr).ToArray();
            if (planes.Length == Arr.Channels()) { Cv4.Cv2.Merge(planes, Arr); return; }
            var pairs = new System.Collections.Generic.List<int>();
            for (int i = 0, j = 0; i < 4; i++) if (srcs[i] != null) { pairs.Add(j++); pairs.Add(i); }
            Cv4.Cv2.MixChannels(planes, new[] { Arr }, pairs.ToArray());
        }

        /// <summary>Copies the channels of this array into the single-channel destinations; a null destination skips its channel.</summary>
        public void Split(CvArr dst0, CvArr dst1, CvArr dst2, CvArr dst3)
        {
            CvArr[] dsts = { dst0, dst1, dst2, dst3 };
            Cv4.Mat[] planes = Cv4.Cv2.Split(Arr);
            for (int i = 0; i < planes.Length; i++)
            {
                if (i < dsts.Length && dsts[i] != null)
                {
                    planes[i].CopyTo(dsts[i].Arr);
                }
                planes[i].Dispose();
            }
        }

        public void Flip(CvArr dst, FlipMode flipMode)
        {
            Cv4.Cv2.Flip(Arr, (dst ?? this).Arr, (Cv4.FlipMode)(int)flipMode);
        }

        public void Transpose(CvArr dst)
        {
            Cv4.Cv2.Transpose(Arr, dst.Arr);
        }

        #endregion

        #region Image processing

        public double Threshold(CvArr dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            return Cv4.Cv2.Threshold(Arr, dst.Arr, threshold, maxValue, (Cv4.ThresholdTypes)(int)thresholdType);
        }

        public void AdaptiveThreshold(CvArr dst, double maxValue, AdaptiveThresholdType adaptiveMethod = AdaptiveThresholdType.MeanC,
            ThresholdType thresholdType = ThresholdType.Binary, int blockSize = 3, double param1 = 5)
        {
            Cv4.Cv2.AdaptiveThreshold(Arr, dst.Arr, maxValue, (Cv4.AdaptiveThresholdTypes)(int)adaptiveMethod,
                (Cv4.ThresholdTypes)(int)thresholdType, blockSize, param1);
        }

        public void Canny(CvArr edges, double threshold1, double threshold2, ApertureSize apertureSize = ApertureSize.Size3)
        {
            Cv4.Cv2.Canny(Arr, edges.Arr, threshold1, threshold2, (int)apertureSize);
        }

        /// <summary>Sobel derivative; the result has the depth of dst.</summary>
        public void Sobel(CvArr dst, int xorder, int yorder, ApertureSize apertureSize = ApertureSize.Size3)
        {
            Cv4.Cv2.Sobel(Arr, dst.Arr, dst.Arr.Depth(), xorder, yorder, (int)apertureSize);
        }

        public void CvtColor(CvArr dst, ColorConversion code)
        {
            Cv4.Cv2.CvtColor(Arr, dst.Arr, (Cv4.ColorConversionCodes)(int)code);
        }

        /// <summary>Dilation with element (null: 3x3 rectangle), iterations times.</summary>
        public void Dilate(CvArr dst, IplConvKernel element = null, int iterations = 1)
        {
            Cv4.Cv2.Dilate(Arr, dst.Arr, element == null ? null : Cv4.InputArray.Create(element.Kernel), null, iterations);
        }

        /// <summary>Erosion with element (null: 3x3 rectangle), iterations times.</summary>
        public void Erode(CvArr dst, IplConvKernel element = null, int iterations = 1)
        {
            Cv4.Cv2.Erode(Arr, dst.Arr, element == null ? null : Cv4.InputArray.Create(element.Kernel), null, iterations);
        }

        public void EqualizeHist(CvArr dst)
        {
            Cv4.Cv2.EqualizeHist(Arr, dst.Arr);
        }

        /// <summary>cvSmooth: param1/param2 are the aperture (param2 = 0: same as param1), param3/param4 the sigmas.</summary>
        public void Smooth(CvArr dst, SmoothType smoothType = SmoothType.Gaussian, int param1 = 3, int param2 = 0, double param3 = 0, double param4 = 0)
        {
            var ksize = new Cv4.Size(param1, param2 == 0 ? param1 : param2);
            switch (smoothType)
            {
                case SmoothType.BlurNoScale:
                    Cv4.Cv2.BoxFilter(Arr, dst.Arr, dst.Arr.Depth(), ksize, null, false);
                    break;
                case SmoothType.Blur:
                    Cv4.Cv2.Blur(Arr, dst.Arr, ksize);
                    break;
                case SmoothType.Gaussian:
                    Cv4.Cv2.GaussianBlur(Arr, dst.Arr, ksize, param3, param4);
                    break;
                case SmoothType.Median:
                    Cv4.Cv2.MedianBlur(Arr, dst.Arr, param1);
                    break;
                case SmoothType.Bilateral:
                    Cv4.Cv2.BilateralFilter(Arr, dst.Arr, param1, param3, param4);
                    break;
                default:
                    throw new OpenCvSharpException("Unknown smooth type " + smoothType);
            }
        }

        /// <summary>Gaussian pyramid step down to the size of dst.</summary>
        public void PyrDown(CvArr dst)
        {
            Cv4.Cv2.PyrDown(Arr, dst.Arr, dst.Arr.Size());
        }

        /// <summary>Gaussian pyramid step up to the size of dst.</summary>
        public void PyrUp(CvArr dst)
        {
            Cv4.Cv2.PyrUp(Arr, dst.Arr, dst.Arr.Size());
        }

        /// <summary>Resizes this to the size of dst.</summary>
        public void Resize(CvArr dst, Interpolation interpolation = Interpolation.Linear)
        {
            Cv4.Cv2.Resize(Arr, dst.Arr, dst.Arr.Size(), 0, 0, Interop.InterFlags(interpolation));
        }

        /// <summary>dst(x, y) = this(mapx(x, y), mapy(x, y))</summary>
        public void Remap(CvArr dst, CvArr mapx, CvArr mapy, Interpolation flags = Interpolation.Linear | Interpolation.FillOutliers,
            CvScalar fillval = default(CvScalar))
        {
            Interop.Run(() => Cv4.Cv2.Remap(Arr, dst.Arr, mapx.Arr, mapy.Arr, Interop.InterFlags(flags), Interop.WarpBorder(flags), fillval.ToCv4()));
        }

        /// <summary>Perspective warp of this into dst by the 3x3 mapMatrix.</summary>
        public void WarpPerspective(CvArr dst, CvMat mapMatrix, Interpolation flags = Interpolation.Linear | Interpolation.FillOutliers,
            CvScalar fillval = default(CvScalar))
        {
            Cv4.Cv2.WarpPerspective(Arr, dst.Arr, mapMatrix.Arr, dst.Arr.Size(), Interop.InterFlags(flags), Interop.WarpBorder(flags), fillval.ToCv4());
        }

        /// <summary>Compares templ with every position of this; result is a 32-bit float map of (W-w+1) x (H-h+1).</summary>
        public void MatchTemplate(CvArr templ, CvArr result, MatchTemplateMethod method)
        {
            Interop.Run(() => Cv4.Cv2.MatchTemplate(Arr, templ.Arr, result.Arr, (Cv4.TemplateMatchModes)(int)method));
        }

        /// <summary>Fills the connected region around seedPoint with newVal.</summary>
        public void FloodFill(CvPoint seedPoint, CvScalar newVal)
        {
            Cv4.Cv2.FloodFill(Arr, seedPoint.ToCv4(), newVal.ToCv4());
        }

        /// <summary>
        /// Finds the contours of the binary image (non-zero pixels are 1). The first top-level contour is returned;
        /// HNext links the contours of one level and VNext leads to the contours inside.
        /// </summary>
        public int FindContours(CvMemStorage storage, out CvSeq<CvPoint> firstContour, int headerSize = 0,
            ContourRetrieval mode = ContourRetrieval.List, ContourChain method = ContourChain.ApproxSimple, CvPoint offset = default(CvPoint))
        {
            Cv4.Point[][] contours;
            Cv4.HierarchyIndex[] hierarchy;
            Cv4.Cv2.FindContours(Arr, out contours, out hierarchy, (Cv4.RetrievalModes)(int)mode,
                (Cv4.ContourApproximationModes)(int)method, offset.ToCv4());
            firstContour = CvSeq.FromContours(contours, hierarchy, storage);
            return contours.Length;
        }

        public CvSeq<CvCircleSegment> HoughCircles(CvMemStorage storage, HoughCirclesMethod method, double dp, double minDist,
            double param1 = 100, double param2 = 100, int minRadius = 0, int maxRadius = 0)
        {
            Cv4.CircleSegment[] circles = Cv4.Cv2.HoughCircles(Arr, (Cv4.HoughModes)(int)method, dp, minDist, param1, param2, minRadius, maxRadius);
            var seq = new CvSeq<CvCircleSegment>(SeqType.EltypePointXY32F, storage);
            foreach (Cv4.CircleSegment c in circles)
            {
                seq.Push(new CvCircleSegment(CvPoint2D32f.From(c.Center), c.Radius));
            }
            return seq;
        }

        public CvLineSegmentPoint[] HoughLinesProbabilistic(double rho, double theta, int threshold, double minLineLength, double maxLineGap)
        {
            return Cv4.Cv2.HoughLinesP(Arr, rho, theta, threshold, minLineLength, maxLineGap)
                .Select(l => new CvLineSegmentPoint(CvPoint.From(l.P1), CvPoint.From(l.P2))).ToArray();
        }

        #endregion

        #region Drawing

        public void Circle(int x, int y, int radius, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Circle(new CvPoint(x, y), radius, color, thickness, lineType, shift);
        }

        public void Circle(CvPoint center, int radius, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Cv4.Cv2.Circle(Arr, center.ToCv4(), radius, color.ToCv4(), thickness, Interop.Line(lineType), shift);
        }

        public void DrawCircle(int x, int y, int radius, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Circle(new CvPoint(x, y), radius, color, thickness, lineType, shift);
        }

        public void DrawCircle(CvPoint center, int radius, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Circle(center, radius, color, thickness, lineType, shift);
        }

        public void Line(int x1, int y1, int x2, int y2, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Line(new CvPoint(x1, y1), new CvPoint(x2, y2), color, thickness, lineType, shift);
        }

        public void Line(CvPoint pt1, CvPoint pt2, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Cv4.Cv2.Line(Arr, pt1.ToCv4(), pt2.ToCv4(), color.ToCv4(), thickness, Interop.Line(lineType), shift);
        }

        public void DrawLine(CvPoint pt1, CvPoint pt2, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Line(pt1, pt2, color, thickness, lineType, shift);
        }

        /// <summary>Draws the rectangle; its last column and row are X + Width - 1 and Y + Height - 1. Thickness -1 fills it.</summary>
        public void Rectangle(CvRect rect, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Cv4.Cv2.Rectangle(Arr, rect.ToCv4(), color.ToCv4(), thickness, Interop.Line(lineType), shift);
        }

        public void Rectangle(CvPoint pt1, CvPoint pt2, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Cv4.Cv2.Rectangle(Arr, pt1.ToCv4(), pt2.ToCv4(), color.ToCv4(), thickness, Interop.Line(lineType), shift);
        }

        public void DrawRect(CvRect rect, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Rectangle(rect, color, thickness, lineType, shift);
        }

        public void DrawRect(CvPoint pt1, CvPoint pt2, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Rectangle(pt1, pt2, color, thickness, lineType, shift);
        }

        public void Ellipse(CvPoint center, CvSize axes, double angle, double startAngle, double endAngle, CvScalar color,
            int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Cv4.Cv2.Ellipse(Arr, center.ToCv4(), axes.ToCv4(), angle, startAngle, endAngle, color.ToCv4(), thickness, Interop.Line(lineType), shift);
        }

        public void DrawEllipse(CvPoint center, CvSize axes, double angle, double startAngle, double endAngle, CvScalar color,
            int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Ellipse(center, axes, angle, startAngle, endAngle, color, thickness, lineType, shift);
        }

        public void FillConvexPoly(CvPoint[] pts, CvScalar color, LineType lineType = LineType.Link8, int shift = 0)
        {
            Cv4.Cv2.FillConvexPoly(Arr, pts.Select(p => p.ToCv4()), color.ToCv4(), Interop.Line(lineType), shift);
        }

        public void FillPoly(CvPoint[][] pts, CvScalar color, LineType lineType = LineType.Link8, int shift = 0)
        {
            Cv4.Cv2.FillPoly(Arr, pts.Select(poly => poly.Select(p => p.ToCv4())), color.ToCv4(), Interop.Line(lineType), shift);
        }

        public void DrawPolyLine(CvPoint[][] pts, bool isClosed, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            Cv4.Cv2.Polylines(Arr, pts.Select(poly => poly.Select(p => p.ToCv4())), isClosed, color.ToCv4(), thickness, Interop.Line(lineType), shift);
        }

        /// <summary>Marks (x, y) with a marker of the given style, size pixels wide and high.</summary>
        public void DrawMarker(int x, int y, CvScalar color, MarkerStyle markerStyle = MarkerStyle.Cross, int size = 10)
        {
            Cv4.Cv2.DrawMarker(Arr, new Cv4.Point(x, y), color.ToCv4(), (Cv4.MarkerTypes)(int)markerStyle, size);
        }

        public void PutText(string text, CvPoint org, CvFont font, CvScalar color)
        {
            Cv4.Cv2.PutText(Arr, text, org.ToCv4(), (Cv4.HersheyFonts)(int)font.FontFace, font.HScale, color.ToCv4(), font.Thickness, Interop.Line(font.LineType));
        }

        /// <summary>
        /// Draws contour and, depending on maxLevel, its neighbours and children: 0 only contour, 1 contour and the contours
        /// after it on its level, 2 also their holes, and so on; a negative maxLevel draws contour and its children up to
        /// |maxLevel| - 1 levels down. Outer contours get externalColor, holes holeColor.
        /// </summary>
        public void DrawContours(CvSeq<CvPoint> contour, CvScalar externalColor, CvScalar holeColor, int maxLevel,
            int thickness = 1, LineType lineType = LineType.Link8)
        {
            if (contour == null)
            {
                return;
            }
            if (maxLevel < 0)
            {
                DrawContourTree(contour, false, 0, -maxLevel - 1, externalColor, holeColor, thickness, lineType);
            }
            else
            {
                DrawContourTree(contour, maxLevel > 0, 0, maxLevel - 1, externalColor, holeColor, thickness, lineType);
            }
        }

        private void DrawContourTree(CvSeq<CvPoint> first, bool wholeLevel, int depth, int maxDepth, CvScalar externalColor,
            CvScalar holeColor, int thickness, LineType lineType)
        {
            for (CvSeq<CvPoint> c = first; c != null; c = wholeLevel ? c.HNext : null)
            {
                Cv4.Point[] pts = c.IntPoints();
                Cv4.Scalar color = (c.IsHole ? holeColor : externalColor).ToCv4();
                Cv4.Cv2.DrawContours(Arr, new[] { pts }, 0, color, thickness, Interop.Line(lineType));
                if (depth < maxDepth && c.VNext != null)
                {
                    DrawContourTree(c.VNext, true, depth + 1, maxDepth, externalColor, holeColor, thickness, lineType);
                }
            }
        }

        #endregion

        /// <summary>Writes the array to an image file; the format follows the file extension.</summary>
        public void SaveImage(string fileName)
        {
            Cv4.Cv2.ImWrite(Interop.NativePath(fileName), Arr);
        }
    }
}
