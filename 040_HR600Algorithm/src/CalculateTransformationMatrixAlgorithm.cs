/*
 * Fits a least-squares polynomial that maps each point of InputPoints to the point at the same
 * index in InputWorldPoints. It uses either a quadratic model in x and y, with six coefficients
 * per axis, or a linear one with three. OnExecute builds the normal-equation matrix M and
 * right-hand sides xw and yw from sums over the point pairs, solves for the coefficient vectors a
 * and b by inverting M, fills per-pixel lookup maps and publishes a and b. A reprojection check
 * then sets OutputSuccess. TransformPoint and UndistortImage read the fields from the last run, so
 * they need a completed execution with the same UseLinearModel setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;

namespace HR600Algorithm
{
    public class CalculateTransformationMatrixAlgorithm : Algorithm
    {
        public CalculateTransformationMatrixAlgorithm()
        {
        }

        /// <summary>
        /// Created with its defaults at construction and handed to the base class in
        /// OnInitInstance, so threshold changes made through Parameters reach the same object the
        /// reprojection check reads.
        /// </summary>
        private CalculateTransformationMatrixAlgorithmParameters parameters = new CalculateTransformationMatrixAlgorithmParameters();

#region AlgorithmData

        public struct DataNames
        {
            public const string InputPoints = "InputPoints";
            public const string InputWorldPoints = "InputWorldPoints";
            public const string OutputTransformationMapX = "OutputTransformationMapX";
            public const string OutputTransformationMapY = "OutputTransformationMapY";
            public const string OutputPolynomialCoefficientsX = "OutputPolynomialCoefficientsX";
            public const string OutputPolynomialCoefficientsY = "OutputPolynomialCoefficientsY";
            public const string OutputSuccess = "OutputSuccess";
        }

        public struct ParameterNames
        {
            public const string MaxReprojectionErrorThreshold = "MaxReprojectionErrorThreshold";
            public const string MeanReprojectionErrorThreshold = "MeanReprojectionErrorThreshold";
        }


        /// <summary>
        /// Stores both thresholds in the base Parameters dictionary under the ParameterNames keys.
        /// The getters unbox with a double cast, so each stored value must stay a boxed double.
        /// </summary>
        public class CalculateTransformationMatrixAlgorithmParameters : AlgorithmParameters
        {
            public CalculateTransformationMatrixAlgorithmParameters()
                : base()
            {
                // Default thresholds are in the units of InputWorldPoints and are compared with
                // the deviations computed in CalculateReprojectionError.
                Parameters.Add(ParameterNames.MaxReprojectionErrorThreshold, 6.0);
                Parameters.Add(ParameterNames.MeanReprojectionErrorThreshold, 3.0);

            }

            public double MaxReprojectionErrorThreshold
            {
                get { return (double)Parameters[ParameterNames.MaxReprojectionErrorThreshold]; }
                set { base.UpdateParameter(ParameterNames.MaxReprojectionErrorThreshold, value); }
            }

            public double MeanReprojectionErrorThreshold
            {
                get { return (double)Parameters[ParameterNames.MeanReprojectionErrorThreshold]; }
                set { base.UpdateParameter(ParameterNames.MeanReprojectionErrorThreshold, value); }
            }
        }
#endregion AlgorithmData

        /// <summary>
        /// M is the square normal matrix, xw and yw are the right-hand sides for world X and Y, and
        /// a and b hold the solved coefficients. All five are reallocated on every execution, 6
        /// rows for the quadratic model and 3 for the linear one.
        /// </summary>
        CvMat M, a, b, xw, yw;
        int numberOfPoints;
        /// <summary>
        /// Size used by OnExecute for the lookup maps; SetImageDimensions must be called before
        /// execution to take effect.
        /// </summary>
        int imageWidth = 1280;
        int imageHeight = 1024;
        public void SetImageDimensions(int width, int height)
        {
            imageWidth = width;
            imageHeight = height;
        }

        CvMat transformationMapX, transformationMapY;
        /// <summary>
        /// Chooses the model for fitting, map building and TransformPoint alike. Changing it after
        /// a run, without running again, makes evaluation read coefficient vectors of the wrong
        /// length.
        /// </summary>
        bool useLinearModel = false;

        public bool UseLinearModel
        {
            get { return useLinearModel; }
            set { useLinearModel = value; }
        }

        public CalculateTransformationMatrixAlgorithmParameters Parameters
        {
            get { return parameters; }
        }

        public List<CvPoint2D64f> InputPoints
        {
            // Uses the literal key, which equals DataNames.InputPoints; both lists must be set
            // before execution.
            get { return (List<CvPoint2D64f>)Data.Inputs["InputPoints"].Item; }
            set { Data.Inputs["InputPoints"].Item = value; }
        }

        public List<CvPoint2D64f> InputWorldPoints
        {
            get { return (List<CvPoint2D64f>)Data.Inputs["InputWorldPoints"].Item; }
            set { Data.Inputs["InputWorldPoints"].Item = value; }
        }

        public CvMat OutputPolynomialCoefficientsX
        {
            get { return Data.Outputs["OutputPolynomialCoefficientsX"].Item as CvMat; }
            private set { Data.Outputs["OutputPolynomialCoefficientsX"].Item = value; }
        }

        public CvMat OutputPolynomialCoefficientsY
        {
            get { return Data.Outputs["OutputPolynomialCoefficientsY"].Item as CvMat; }
            private set { Data.Outputs["OutputPolynomialCoefficientsY"].Item = value; }
        }

        public bool OutputSuccess
        {
            get { return (bool)Data.Outputs["OutputSuccess"].Item; }
            private set { Data.Outputs["OutputSuccess"].Item = value; }
        }

        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputPoints, new DataItem(typeof(List<CvPoint2D64f>)));
            Inputs.Add(DataNames.InputWorldPoints, new DataItem(typeof(List<CvPoint2D64f>)));
            Outputs.Add(DataNames.OutputPolynomialCoefficientsX, new DataItem(typeof(CvMat)));
            Outputs.Add(DataNames.OutputPolynomialCoefficientsY, new DataItem(typeof(CvMat)));
            Outputs.Add(DataNames.OutputSuccess, new DataItem(typeof(bool)));
            // Exposes this instance's parameter set to the base class.
            this.algorithmParameters = parameters;
        }

        protected override void OnExecute()
        {
            numberOfPoints = InputPoints.Count;

            // With unequal counts the method returns before any output is written, so the outputs
            // keep whatever they held before.
            if (numberOfPoints != InputWorldPoints.Count)
                return;

            // Each branch must call its own init, fill and print methods together, because the
            // fill and print methods assume the matrix sizes that the matching init method
            // allocates.
            if (useLinearModel)
            {
                InitMatrices2();
                FillMatrices2();
                CalculateCoefficients();
                PrintCoeffs2();
                
            }
            else
            {
                InitMatrices();
                FillMatrices();
                CalculateCoefficients();
                PrintCoeffs();
               
            }

            ComputeTransformationMaps(imageWidth, imageHeight);
            
            // Coefficients are published before the error check, so they are available even when
            // OutputSuccess ends up false.
            OutputPolynomialCoefficientsX = a;
            OutputPolynomialCoefficientsY = b;

            // A threshold breach is raised as an exception by CalculateReprojectionError and
            // turned into OutputSuccess = false here.
            try
            {
                CalculateReprojectionError();
                OutputSuccess = true;
            }
            catch (Exception e)
            {
                Trace.Write(e);
                OutputSuccess = false;
            }
        }

        void PrintCoeffs()
        {
            Trace.WriteInfo("a0: " + a.GetReal1D(0));
            Trace.WriteInfo("a1: " + a.GetReal1D(1));
            Trace.WriteInfo("a2: " + a.GetReal1D(2));
            Trace.WriteInfo("a3: " + a.GetReal1D(3));
            Trace.WriteInfo("a4: " + a.GetReal1D(4));
            Trace.WriteInfo("a5: " + a.GetReal1D(5));
            Trace.WriteInfo("b0: " + b.GetReal1D(0));
            Trace.WriteInfo("b1: " + b.GetReal1D(1));
            Trace.WriteInfo("b2: " + b.GetReal1D(2));
            Trace.WriteInfo("b3: " + b.GetReal1D(3));
            Trace.WriteInfo("b4: " + b.GetReal1D(4));
            Trace.WriteInfo("b5: " + b.GetReal1D(5));
        }

        void PrintCoeffs2()
        {
            Trace.WriteInfo("a0: " + a.GetReal1D(0));
            Trace.WriteInfo("a1: " + a.GetReal1D(1));
            Trace.WriteInfo("a2: " + a.GetReal1D(2));
            Trace.WriteInfo("b0: " + b.GetReal1D(0));
            Trace.WriteInfo("b1: " + b.GetReal1D(1));
            Trace.WriteInfo("b2: " + b.GetReal1D(2));
        }
        void InitMatrices()
        {
            M = new CvMat(6, 6, MatrixType.F64C1);
            a = new CvMat(6, 1, MatrixType.F64C1);
            b = new CvMat(6, 1, MatrixType.F64C1);
            xw = new CvMat(6, 1, MatrixType.F64C1);
            yw = new CvMat(6, 1, MatrixType.F64C1);
        }

        /// <summary>
        /// Linear-model storage: three basis terms 1, x, y, so M is 3×3 and each coefficient vector
        /// has three entries.
        /// </summary>
        void InitMatrices2()
        {
            M = new CvMat(3, 3, MatrixType.F64C1);
            a = new CvMat(3, 1, MatrixType.F64C1);
            b = new CvMat(3, 1, MatrixType.F64C1);
            xw = new CvMat(3, 1, MatrixType.F64C1);
            yw = new CvMat(3, 1, MatrixType.F64C1);
        }

        /// <summary>
        /// Builds the normal equations for X = a0 + a1·x + a2·y, and the same for Y. Entry M[i][j]
        /// is the sum of basis term i times basis term j, with basis 1, x, y, and entry i of xw or
        /// yw is the sum of world X or Y times basis term i. Three points that do not lie on one
        /// line are needed for M to be invertible.
        /// </summary>
        void FillMatrices2()
        {
            double sx = 0, sxx = 0, sy = 0, syy = 0, sxy = 0;
            double sxw = 0, sxxw = 0, sxyw = 0;
            double syw = 0, sxyw2 = 0, syyw = 0;
            for (int i=0; i<numberOfPoints; i++)
            {
                double x = InputPoints[i].X;                
                double xx = x * x;

                double y = InputPoints[i].Y;                
                double yy = y * y;

                double xy = x * y;                

                sx += x;
                sxx += xx;

                sy += y;
                syy += yy;

                sxy += xy;

                sxw += InputWorldPoints[i].X;
                sxxw += InputWorldPoints[i].X * x;
                sxyw += InputWorldPoints[i].X * y;

                syw += InputWorldPoints[i].Y;
                sxyw2 += InputWorldPoints[i].Y * x;
                syyw += InputWorldPoints[i].Y * y;
            }

            // Row and column 0 belong to the constant term, so the sum of 1·1 is the point count.
            M.SetReal2D(0, 0, numberOfPoints);
            M.SetReal2D(0, 1, sx);
            M.SetReal2D(0, 2, sy);

            M.SetReal2D(1, 0, sx);
            M.SetReal2D(1, 1, sxx);
            M.SetReal2D(1, 2, sxy);

            M.SetReal2D(2, 0, sy);
            M.SetReal2D(2, 1, sxy);
            M.SetReal2D(2, 2, syy);

            xw.SetReal1D(0, sxw);
            xw.SetReal1D(1, sxxw);
            xw.SetReal1D(2, sxyw);

            yw.SetReal1D(0, syw);
            yw.SetReal1D(1, sxyw2);
            yw.SetReal1D(2, syyw);
        }

        /// <summary>
        /// Builds the normal equations for the quadratic basis 1, x, y, x², xy, y², in that order,
        /// which must match the coefficient order used in TransformPointQuadraticModel. M[i][j] is
        /// the sum of basis i times basis j, so M is symmetric. At least six suitably spread points
        /// are needed for it to be invertible.
        /// </summary>
        void FillMatrices()
        {
            double sx = 0, sxx = 0, sxxx = 0, sxxxx = 0, sy = 0, syy = 0, syyy = 0;
            double syyyy = 0, sxy = 0, sxxy = 0, sxyy = 0, sx3y = 0, sxy3 = 0;
            double sxx2y2 = 0;
            double sxw = 0, sxxw = 0, sxyw = 0, sxxxw = 0, sxxyw = 0, sxyyw = 0;
            // Accumulators for world Y, filled in the same basis order as the world X sums: Y
            // times 1, x, y, x², xy, y².
            double syw = 0, sxyw2 = 0, syyw = 0, syyyw = 0, sxxyw2 = 0, sxyyw2 = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                double x = InputPoints[i].X;
                double x2 = x * x;
                double x3 = x2 * x;
                double x4 = x3 * x;

                double y = InputPoints[i].Y;
                double y2 = y * y;
                double y3 = y2 * y;
                double y4 = y3 * y;

                double xy = x * y;
                double x2y = x2 * y;
                double xy2 = x * y2;

                double x3y = x3 * y;
                double xy3 = x * y3;
                double x2y2 = x2 * y2;

                sx += x;
                sxx += x2;
                sxxx += x3;
                sxxxx += x4;

                sy += y;
                syy += y2;
                syyy += y3;
                syyyy += y4;

                sxy += xy;
                sxxy += x2y;
                sxyy += xy2;

                sx3y += x3y;
                sxy3 += xy3;
                sxx2y2 += x2y2;

                sxw += InputWorldPoints[i].X;
                sxxw += InputWorldPoints[i].X * x;
                sxyw += InputWorldPoints[i].X * y;
                sxxxw += InputWorldPoints[i].X * x2;
                sxxyw += InputWorldPoints[i].X * xy;
                sxyyw += InputWorldPoints[i].X * y2;

                syw += InputWorldPoints[i].Y;
                sxyw2 += InputWorldPoints[i].Y * x;
                syyw += InputWorldPoints[i].Y * y;
                syyyw += InputWorldPoints[i].Y * x2;
                sxxyw2 += InputWorldPoints[i].Y * xy;
                sxyyw2 += InputWorldPoints[i].Y * y2;
            }

            M.SetReal2D(0, 0, numberOfPoints);
            M.SetReal2D(0, 1, sx);
            M.SetReal2D(0, 2, sy);
            M.SetReal2D(0, 3, sxx);
            M.SetReal2D(0, 4, sxy);
            M.SetReal2D(0, 5, syy);

            M.SetReal2D(1, 0, sx);
            M.SetReal2D(1, 1, sxx);
            M.SetReal2D(1, 2, sxy);
            M.SetReal2D(1, 3, sxxx);
            M.SetReal2D(1, 4, sxxy);
            M.SetReal2D(1, 5, sxyy);

            M.SetReal2D(2, 0, sy);
            M.SetReal2D(2, 1, sxy);
            M.SetReal2D(2, 2, syy);
            M.SetReal2D(2, 3, sxxy);
            M.SetReal2D(2, 4, sxyy);
            M.SetReal2D(2, 5, syyy);

            // Row 3 is basis x² times each basis term: x², x³, x²y, x⁴, x³y, x²y².
            M.SetReal2D(3, 0, sxx);
            M.SetReal2D(3, 1, sxxx);
            M.SetReal2D(3, 2, sxxy);
            M.SetReal2D(3, 3, sxxxx);
            M.SetReal2D(3, 4, sx3y);
            M.SetReal2D(3, 5, sxx2y2);

            M.SetReal2D(4, 0, sxy);
            M.SetReal2D(4, 1, sxxy);
            M.SetReal2D(4, 2, sxyy);
            M.SetReal2D(4, 3, sx3y);
            M.SetReal2D(4, 4, sxx2y2);
            M.SetReal2D(4, 5, sxy3);

            // Row 5 is basis y² times each basis term, mirroring row 3 with x and y swapped.
            M.SetReal2D(5, 0, syy);
            M.SetReal2D(5, 1, sxyy);
            M.SetReal2D(5, 2, syyy);
            M.SetReal2D(5, 3, sxx2y2);
            M.SetReal2D(5, 4, sxy3);
            M.SetReal2D(5, 5, syyyy);
            
            xw.SetReal1D(0, sxw);
            xw.SetReal1D(1, sxxw);
            xw.SetReal1D(2, sxyw);
            xw.SetReal1D(3, sxxxw);
            xw.SetReal1D(4, sxxyw);
            xw.SetReal1D(5, sxyyw);

            yw.SetReal1D(0, syw);
            yw.SetReal1D(1, sxyw2);
            yw.SetReal1D(2, syyw);
            yw.SetReal1D(3, syyyw);
            yw.SetReal1D(4, sxxyw2);
            yw.SetReal1D(5, sxyyw2);
        }

        /// <summary>
        /// Solves M·a = xw and M·b = yw by multiplying with the explicit inverse of M; the sizes of
        /// a and b come from the init method called before it.
        /// </summary>
        void CalculateCoefficients()
        {
            CvMat inverseM = new CvMat(M.Cols, M.Rows, MatrixType.F64C1);
            M.Inv(inverseM);
            Cv.MatMul(inverseM, xw, a);
            Cv.MatMul(inverseM, yw, b);
        }

        /// <summary>
        /// Evaluates the fitted model chosen by useLinearModel; valid only after an execution has
        /// filled a and b.
        /// </summary>
        public CvPoint2D64f TransformPoint(CvPoint2D64f p)
        {
            if (useLinearModel)
            {
                return TransformPointLinearModel(p);
            }

            return TransformPointQuadraticModel(p);
        }

        /// <summary>
        /// Evaluates a0 + a1·x + a2·y + a3·x² + a4·xy + a5·y² for X, and the same with b for Y.
        /// Example: with a = (10, 1, 0, 0, 0, 0), the point (5, 7) gets X = 10 + 5 = 15.
        /// </summary>
        public CvPoint2D64f TransformPointQuadraticModel(CvPoint2D64f p)
        {
            double xx = p.X * p.X;
            double yy = p.Y * p.Y;
            double xy = p.X * p.Y;

            return new CvPoint2D64f
            {
                X = a.GetReal1D(0) + a.GetReal1D(1) * p.X + a.GetReal1D(2) * p.Y + a.GetReal1D(3) * xx + a.GetReal1D(4) * xy + a.GetReal1D(5) * yy,
                Y = b.GetReal1D(0) + b.GetReal1D(1) * p.X + b.GetReal1D(2) * p.Y + b.GetReal1D(3) * xx + b.GetReal1D(4) * xy + b.GetReal1D(5) * yy
            };
        }

        /// <summary>
        /// Example: with a = (2, 0.5, 0) and b = (3, 0, 0.5), the point (100, 40) maps to X = 2 +
        /// 50 = 52 and Y = 3 + 20 = 23.
        /// </summary>
        public CvPoint2D64f TransformPointLinearModel(CvPoint2D64f p)
        {
            return new CvPoint2D64f
            {
                X = a.GetReal1D(0) + a.GetReal1D(1) * p.X + a.GetReal1D(2) * p.Y,
                Y = b.GetReal1D(0) + b.GetReal1D(1) * p.X + b.GetReal1D(2) * p.Y
            };
        }

        /// <summary>
        /// For each destination pixel (u, v), stores the model output at row v and column u as
        /// 32-bit floats. In the remap, this is the source position sampled for that pixel. The
        /// loops make width × height model evaluations.
        /// </summary>
        public void ComputeTransformationMaps(int width, int height)
        {
            transformationMapX = new CvMat(height, width, MatrixType.F32C1);
            transformationMapY = new CvMat(height, width, MatrixType.F32C1);

            if (useLinearModel)
            {
                for (int u = 0; u < width; u++)
                {
                    for (int v = 0; v < height; v++)
                    {
                        CvPoint2D64f p = new CvPoint2D64f(u, v);
                        CvPoint2D64f pTransformed = TransformPointLinearModel(p);

                        transformationMapX.SetReal2D(v, u, pTransformed.X);
                        transformationMapY.SetReal2D(v, u, pTransformed.Y);
                    }
                }
            }
            else
            {
                for (int u = 0; u < width; u++)
                {
                    for (int v = 0; v < height; v++)
                    {
                        CvPoint2D64f p = new CvPoint2D64f(u, v);
                        CvPoint2D64f pTransformed = TransformPointQuadraticModel(p);

                        transformationMapX.SetReal2D(v, u, pTransformed.X);
                        transformationMapY.SetReal2D(v, u, pTransformed.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Needs maps from ComputeTransformationMaps; the destination has the source's size, depth
        /// and channel count. If Remap throws, the error is traced and the allocated destination is
        /// returned without the remap result.
        /// </summary>
        public void UndistortImage(IplImage sourceImage, out IplImage destinationImage)
        {
            destinationImage = new IplImage(sourceImage.Width, sourceImage.Height, sourceImage.Depth, sourceImage.NChannels);
            try
            {
                sourceImage.Remap(destinationImage, transformationMapX, transformationMapY);
            }
            catch (OpenCvSharpException e)
            {
                Trace.Write(e);
            }
        }

        /// <summary>
        /// Saves the per-pixel absolute difference of the two images; path is concatenated directly
        /// with the file name, so it must end with a separator to name a folder. Both images must
        /// match in size, depth and channel count for AbsDiff.
        /// </summary>
        public void CreateOverlayImage(IplImage top, IplImage bottomTransformed, string path)
        {
            IplImage difference = new IplImage(top.Size, top.Depth, top.NChannels);
            top.AbsDiff(bottomTransformed, difference);

            difference.SaveImage(path + "TestOverlay.png");
            // Keeps difference reachable until after SaveImage has finished.
            GC.KeepAlive(difference);
        }

        /// <summary>
        /// Sends each InputPoints entry through TransformPoint and measures its distance to the
        /// paired world point with BaseFunctions.Distance. It logs the mean and maximum and throws
        /// if either exceeds its threshold, the mean being checked first.
        /// </summary>
        public void CalculateReprojectionError()
        {
            double meanDeviation = 0.0;
            // Starting below zero lets the first deviation, which is never negative, become the
            // maximum.
            double maxDeviation = -1.0f;
            for (int i=0; i<InputWorldPoints.Count; i++)
            {
                CvPoint2D64f worldPoint = InputWorldPoints[i];
                CvPoint2D64f reprojPoint = TransformPoint(InputPoints[i]);

                double deviation = BaseFunctions.Distance(reprojPoint, worldPoint);
                meanDeviation += deviation;

                if (deviation > maxDeviation)
                    maxDeviation = deviation;
            }

            // With no points this is 0/0, giving NaN. NaN compared with a threshold is false, so
            // neither check below throws.
            meanDeviation /= InputWorldPoints.Count;

            Trace.WriteInfo("Mean Reprojection Deviation:  " + meanDeviation.ToString());
            Trace.WriteInfo("Max Reprojection Deviation:  " + maxDeviation.ToString());

            if (meanDeviation > parameters.MeanReprojectionErrorThreshold)
            {
                throw new Exception("Mean Reprojection Deviation is too high. Calibration went wrong. Transformation from bottom to top camera will not work properly.");
            }

            if (maxDeviation > parameters.MaxReprojectionErrorThreshold)
            {
                throw new Exception("Max Reprojection Deviation is too high. Calibration went wrong. Transformation from bottom to top camera will not work properly.");
            }
        }
    }
}
