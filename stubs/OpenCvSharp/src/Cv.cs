// Stand-in for OpenCvSharp 2.x's static class Cv (the cv* functions of the C API), done by OpenCvSharp4 (Cv2).
extern alias cv4;
using System;
using System.Collections.Generic;
using System.Linq;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    public static class Cv
    {
        static Cv()
        {
            NativeLibrary.Preload();
        }

        #region Memory, arrays, files

        public static IplImage CreateImage(CvSize size, BitDepth depth, int channels)
        {
            return new IplImage(size, depth, channels);
        }

        public static CvMat CreateMat(int rows, int cols, MatrixType type)
        {
            return new CvMat(rows, cols, type);
        }

        public static void ReleaseMemStorage(CvMemStorage storage)
        {
            if (storage != null)
            {
                storage.Dispose();
            }
        }

        public static void Copy(CvArr src, CvArr dst, CvArr mask = null)
        {
            src.Copy(dst, mask);
        }

        public static void Merge(CvArr src0, CvArr src1, CvArr src2, CvArr src3, CvArr dst)
        {
            dst.Merge(src0, src1, src2, src3);
        }

        public static void SaveImage(string fileName, CvArr image)
        {
            image.SaveImage(fileName);
        }

        /// <summary>Version of the OpenCV library and its build information (module name: null for all).</summary>
        public static void GetModuleInfo(string moduleName, out string version, out string loadedAddonPlugins)
        {
            version = "OpenCV " + Cv4.Cv2.GetVersionString();
            loadedAddonPlugins = Cv4.Cv2.GetBuildInformation();
        }

        #endregion

        #region Arithmetic and matrices

        public static void AddWeighted(CvArr src1, double alpha, CvArr src2, double beta, double gamma, CvArr dst)
        {
            src1.AddWeighted(alpha, src2, beta, gamma, dst);
        }

        /// <summary>dst = src1 * src2 (matrix product)</summary>
        public static void MatMul(CvArr src1, CvArr src2, CvArr dst)
        {
            using (var none = new Cv4.Mat())
            {
                Cv4.Cv2.Gemm(src1.Arr, src2.Arr, 1, none, 0, dst.Arr);
            }
        }

        /// <summary>2x3 single precision matrix rotating by angle degrees (counter-clockwise) about center and scaling.</summary>
        public static CvMat GetRotationMatrix2D(CvPoint2D32f center, double angle, double scale)
        {
            var result = new CvMat(2, 3, MatrixType.F32C1);
            using (Cv4.Mat rot = Cv4.Cv2.GetRotationMatrix2D(center.ToCv4(), angle, scale))
            {
                rot.ConvertTo(result.Arr, result.Arr.Type());
            }
            return result;
        }

        /// <summary>
        /// The similarity (fullAffine false) or affine transform that maps the points of a onto those of b, written to m as 2x3.
        /// Returns false when none was found.
        /// </summary>
        public static bool EstimateRigidTransform(CvArr a, CvArr b, CvMat m, bool fullAffine)
        {
            using (Cv4.Mat t = fullAffine ? Cv4.Cv2.EstimateAffine2D(a.Arr, b.Arr) : Cv4.Cv2.EstimateAffinePartial2D(a.Arr, b.Arr))
            {
                if (t == null || t.Empty())
                {
                    return false;
                }
                t.ConvertTo(m.Arr, m.Arr.Type());
                return true;
            }
        }

        /// <summary>The 3x3 perspective transform from the points of src to those of dst, written to homography.</summary>
        public static bool FindHomography(CvMat srcPoints, CvMat dstPoints, CvMat homography, HomographyMethod method = HomographyMethod.Zero,
            double ransacReprojThreshold = 3, CvMat mask = null)
        {
            using (Cv4.Mat h = Cv4.Cv2.FindHomography(srcPoints.Arr, dstPoints.Arr, (Cv4.HomographyMethods)(int)method, ransacReprojThreshold,
                mask == null ? null : Cv4.OutputArray.Create(mask.Arr)))
            {
                if (h.Empty())
                {
                    return false;
                }
                h.ConvertTo(homography.Arr, homography.Arr.Type());
                return true;
            }
        }

        #endregion

        #region Image processing

        public static void CvtColor(CvArr src, CvArr dst, ColorConversion code)
        {
            src.CvtColor(dst, code);
        }

        public static double Threshold(CvArr src, CvArr dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            return src.Threshold(dst, threshold, maxValue, thresholdType);
        }

        public static void AdaptiveThreshold(CvArr src, CvArr dst, double maxValue, AdaptiveThresholdType adaptiveMethod = AdaptiveThresholdType.MeanC,
            ThresholdType thresholdType = ThresholdType.Binary, int blockSize = 3, double param1 = 5)
        {
            src.AdaptiveThreshold(dst, maxValue, adaptiveMethod, thresholdType, blockSize, param1);
        }

        public static void Smooth(CvArr src, CvArr dst, SmoothType smoothType = SmoothType.Gaussian, int param1 = 3, int param2 = 0,
            double param3 = 0, double param4 = 0)
        {
            src.Smooth(dst, smoothType, param1, param2, param3, param4);
        }

        public static void Dilate(CvArr src, CvArr dst, IplConvKernel element = null, int iterations = 1)
        {
            src.Dilate(dst, element, iterations);
        }

        public static void Erode(CvArr src, CvArr dst, IplConvKernel element = null, int iterations = 1)
        {
            src.Erode(dst, element, iterations);
        }

        public static void WarpAffine(CvArr src, CvArr dst, CvMat mapMatrix, Interpolation flags = Interpolation.Linear | Interpolation.FillOutliers,
            CvScalar fillval = default(CvScalar))
        {
            Cv4.Cv2.WarpAffine(src.Arr, dst.Arr, mapMatrix.Arr, dst.Arr.Size(), Interop.InterFlags(flags), Interop.WarpBorder(flags), fillval.ToCv4());
        }

        public static void MatchTemplate(CvArr image, CvArr templ, CvArr result, MatchTemplateMethod method)
        {
            image.MatchTemplate(templ, result, method);
        }

        /// <summary>
        /// Up to cornerCount strong corners of image at least minDistance apart (eigImage and tempImage are the C API's
        /// scratch images and are not needed); cornerCount returns how many were found.
        /// </summary>
        public static void GoodFeaturesToTrack(CvArr image, CvArr eigImage, CvArr tempImage, out CvPoint2D32f[] corners, ref int cornerCount,
            double qualityLevel, double minDistance, CvArr mask = null, int blockSize = 3, bool useHarris = false, double k = 0.04)
        {
            Cv4.Point2f[] found = Cv4.Cv2.GoodFeaturesToTrack(image.Arr, cornerCount, qualityLevel, minDistance, Interop.In(mask), blockSize, useHarris, k);
            corners = found.Select(CvPoint2D32f.From).ToArray();
            cornerCount = corners.Length;
        }

        #endregion

        #region Contours and histograms

        public static int FindContours(CvArr image, CvMemStorage storage, out CvSeq<CvPoint> firstContour, int headerSize = 0,
            ContourRetrieval mode = ContourRetrieval.List, ContourChain method = ContourChain.ApproxSimple, CvPoint offset = default(CvPoint))
        {
            return image.FindContours(storage, out firstContour, headerSize, mode, method, offset);
        }

        public static CvRect BoundingRect(CvSeq points)
        {
            return points.BoundingRect();
        }

        public static CvBox2D FitEllipse2(CvSeq points)
        {
            return points.FitEllipse2();
        }

        public static void ConvexHull2(CvPoint[] points, out CvPoint[] hull, ConvexHullOrientation orientation)
        {
            hull = Cv4.Cv2.ConvexHull(points.Select(p => p.ToCv4()), orientation == ConvexHullOrientation.Clockwise)
                .Select(CvPoint.From).ToArray();
        }

        /// <summary>
        /// Douglas-Peucker approximation of src with accuracy parameter; with parameter2 the contours after src on its
        /// level are approximated too and linked by HNext in the result.
        /// </summary>
        public static CvSeq<CvPoint> ApproxPoly(CvSeq<CvPoint> src, int headerSize, CvMemStorage storage, ApproxPolyMethod method,
            double parameter, bool parameter2 = false)
        {
            CvSeq<CvPoint> first = null, last = null;
            for (CvSeq<CvPoint> c = src; c != null; c = parameter2 ? c.HNext : null)
            {
                var approx = new CvSeq<CvPoint>(SeqType.Polygon, storage) { IsHole = c.IsHole };
                approx.PushMulti(Cv4.Cv2.ApproxPolyDP(c.IntPoints(), parameter, true).Select(CvPoint.From).ToArray());
                if (last == null)
                {
                    first = approx;
                }
                else
                {
                    last.HNext = approx;
                }
                last = approx;
            }
            return first;
        }

        public static void CalcHist(IplImage image, CvHistogram hist, bool accumulate = false)
        {
            hist.Calc(image, accumulate);
        }

        public static double QueryHistValue_1D(CvHistogram hist, int idx0)
        {
            return hist.QueryValue1D(idx0);
        }

        #endregion

        #region Calibration and undistortion

        /// <summary>
        /// Camera calibration from the views: objectPoints (N x 3) and imagePoints (N x 1, 2 channels) hold the points of all
        /// views one after the other, pointCounts how many belong to each view. Fills intrinsicMatrix, distortionCoeffs and,
        /// when given, one row of rotation and translation vectors per view; returns the reprojection error.
        /// </summary>
        public static double CalibrateCamera2(CvMat objectPoints, CvMat imagePoints, CvMat pointCounts, CvSize imageSize, CvMat intrinsicMatrix,
            CvMat distortionCoeffs, CvMat rotationVectors = null, CvMat translationVectors = null, CalibrationFlag flags = CalibrationFlag.Zero)
        {
            var objects = new List<Cv4.Mat>();
            var images = new List<Cv4.Mat>();
            int start = 0;
            for (int v = 0; v < pointCounts.Rows * pointCounts.Cols; v++)
            {
                int n = (int)pointCounts.GetReal1D(v);
                var obj = new Cv4.Mat(n, 1, Cv4.MatType.CV_32FC3);
                var img = new Cv4.Mat(n, 1, Cv4.MatType.CV_32FC2);
                for (int i = 0; i < n; i++)
                {
                    obj.Set(i, 0, new Cv4.Vec3f((float)objectPoints.GetReal2D(start + i, 0), (float)objectPoints.GetReal2D(start + i, 1),
                        (float)objectPoints.GetReal2D(start + i, 2)));
                    CvScalar p = imagePoints.Get1D(start + i);
                    img.Set(i, 0, new Cv4.Vec2f((float)p.Val0, (float)p.Val1));
                }
                objects.Add(obj);
                images.Add(img);
                start += n;
            }

            using (var camera = new Cv4.Mat())
            using (var distortion = new Cv4.Mat())
            {
                Cv4.Mat[] rvecs, tvecs;
                double error = Cv4.Cv2.CalibrateCamera(objects, images, imageSize.ToCv4(), camera, distortion, out rvecs, out tvecs,
                    (Cv4.CalibrationFlags)(int)flags);
                camera.ConvertTo(intrinsicMatrix.Arr, intrinsicMatrix.Arr.Type());
                int coeffs = distortionCoeffs.Rows * distortionCoeffs.Cols;
                for (int i = 0; i < coeffs; i++)
                {
                    distortionCoeffs.SetReal1D(i, i < distortion.Total() ? distortion.At<double>(i) : 0);
                }
                for (int v = 0; v < rvecs.Length; v++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (rotationVectors != null)
                        {
                            rotationVectors.SetReal2D(v, j, rvecs[v].At<double>(j));
                        }
                        if (translationVectors != null)
                        {
                            translationVectors.SetReal2D(v, j, tvecs[v].At<double>(j));
                        }
                    }
                    rvecs[v].Dispose();
                    tvecs[v].Dispose();
                }
                objects.ForEach(m => m.Dispose());
                images.ForEach(m => m.Dispose());
                return error;
            }
        }

        public static void Undistort2(CvArr src, CvArr dst, CvMat intrinsicMatrix, CvMat distortionCoeffs)
        {
            Cv4.Cv2.Undistort(src.Arr, dst.Arr, intrinsicMatrix.Arr, distortionCoeffs.Arr);
        }

        /// <summary>Maps for Remap that undo the lens distortion (same camera matrix before and after).</summary>
        public static void InitUndistortMap(CvMat intrinsicMatrix, CvMat distortionCoeffs, CvArr mapx, CvArr mapy)
        {
            Cv4.Cv2.InitUndistortRectifyMap(intrinsicMatrix.Arr, distortionCoeffs.Arr, new Cv4.Mat(), intrinsicMatrix.Arr, mapx.Arr.Size(),
                mapx.Arr.Type(), mapx.Arr, mapy.Arr);
        }

        #endregion

        #region Drawing

        public static void Circle(CvArr img, CvPoint center, int radius, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            img.Circle(center, radius, color, thickness, lineType, shift);
        }

        public static void DrawCircle(CvArr img, CvPoint center, int radius, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            img.Circle(center, radius, color, thickness, lineType, shift);
        }

        public static void Line(CvArr img, CvPoint pt1, CvPoint pt2, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            img.Line(pt1, pt2, color, thickness, lineType, shift);
        }

        public static void Rectangle(CvArr img, CvRect rect, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            img.Rectangle(rect, color, thickness, lineType, shift);
        }

        public static void DrawRect(CvArr img, CvRect rect, CvScalar color, int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            img.Rectangle(rect, color, thickness, lineType, shift);
        }

        public static void Ellipse(CvArr img, CvPoint center, CvSize axes, double angle, double startAngle, double endAngle, CvScalar color,
            int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            img.Ellipse(center, axes, angle, startAngle, endAngle, color, thickness, lineType, shift);
        }

        public static void DrawEllipse(CvArr img, CvPoint center, CvSize axes, double angle, double startAngle, double endAngle, CvScalar color,
            int thickness = 1, LineType lineType = LineType.Link8, int shift = 0)
        {
            img.Ellipse(center, axes, angle, startAngle, endAngle, color, thickness, lineType, shift);
        }

        public static void DrawContours(CvArr img, CvSeq<CvPoint> contour, CvScalar externalColor, CvScalar holeColor, int maxLevel,
            int thickness = 1, LineType lineType = LineType.Link8)
        {
            img.DrawContours(contour, externalColor, holeColor, maxLevel, thickness, lineType);
        }

        #endregion
    }
}
