/*
 * Corrects lens distortion in images by precomputing per-pixel lookup maps and resampling each
 * incoming image through them with OpenCV remap. The parameter object holds the chosen distortion
 * model and its coefficients, and every setter raises a change flag. The Execute step reads that
 * flag to decide whether the maps must be rebuilt before the image is resampled. The map builders
 * differ only in how they send an output pixel to a source coordinate: through the one-coefficient
 * kappa model, OpenCV's intrinsic and coefficient model, a fitted polynomial, or chains of these
 * with a homography. Static point helpers apply the same kappa and radial-tangential formulas to
 * single points.
 */
using System;
using DorviTro.Algorithms;
using DorviTro.Core;
using DorviTro.Core.Diagnostics;
using OpenCvSharp;

namespace HR600Algorithm
{
    public class UndistortionAlgorithm : Algorithm
    {
        /// <summary>
        /// Selects which map builder OnExecute runs; any value outside the handled cases makes
        /// OnExecute pass the input image through unchanged.
        /// </summary>
        public enum DistortionModelType
        {
            Kappa,
            Parametric,
            Polynomial,
            KappaPlusPolynomial,
            KappaPlusPolynomialScaled
        }

        protected struct DataNames
        {
            public const string DistortedImage = "DistortedImage";
            public const string UndistortedImage = "UndistortedImage";
        }

        public struct ParameterNames
        {
            public const string Kappa = "Kappa";
            public const string DistortionCenterX = "DistortionCenterX";
            public const string DistortionCenterY = "DistortionCenterY";
            public const string IntrinsicMatrix = "IntrinsicMatrix";
            public const string DistortionCoeffs = "DistortionCoeffs";
            public const string DistortionModel = "DistortionModel";
            public const string PolynomialCoefficientsX = "PolynomialCoefficientsX";
            public const string PolynomialCoefficientsY = "PolynomialCoefficientsY";
            public const string Homography = "Homography";
        }

        #region Algorithm Parameters Class
        /// <summary>
        /// Parameter set stored in the base class dictionary, with typed accessors and a dirty flag
        /// that tells the algorithm its cached maps are stale.
        /// </summary>
        public class UndistortionAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>
            /// Starts true so that the first Execute always builds maps.
            /// </summary>
            private bool parametersHaveChanged;

            public UndistortionAlgorithmParameters()
            {
                Parameters.Add(ParameterNames.DistortionModel, DistortionModelType.Kappa);
                Parameters.Add(ParameterNames.Kappa, 0.0);
                // The default centre is half of the default 1280 by 1024 image size held by the
                // algorithm.
                Parameters.Add(ParameterNames.DistortionCenterX, 640.0);
                Parameters.Add(ParameterNames.DistortionCenterY, 512.0);
                Parameters.Add(ParameterNames.IntrinsicMatrix, new CvMat(3, 3, MatrixType.F64C1));
                Parameters.Add(ParameterNames.DistortionCoeffs, new CvMat(1, 4, MatrixType.F64C1));
                // Six rows select the quadratic polynomial model by default; three rows would
                // select the linear model instead.
                Parameters.Add(ParameterNames.PolynomialCoefficientsX, new CvMat(6, 1, MatrixType.F64C1));
                Parameters.Add(ParameterNames.PolynomialCoefficientsY, new CvMat(6, 1, MatrixType.F64C1));
                Parameters.Add(ParameterNames.Homography, new CvMat(3, 3, MatrixType.F64C1));

                parametersHaveChanged = true;
            }

            /// <summary>
            /// Only the property setters raise this flag; changing a returned CvMat in place, for
            /// example with SetReal2D on IntrinsicMatrix, leaves it false and the old maps stay in
            /// use.
            /// </summary>
            public bool ParametersHaveChanged
            {
                get { return parametersHaveChanged; }
                set { parametersHaveChanged = value; }
            }

            public DistortionModelType DistortionModel
            {
                get { return (DistortionModelType)Parameters[ParameterNames.DistortionModel]; }
                set { UpdateParameter(ParameterNames.DistortionModel, value); parametersHaveChanged = true; }
            }

            public double Kappa
            {
                get { return (double)this[ParameterNames.Kappa]; }
                set { UpdateParameter(ParameterNames.Kappa, value); parametersHaveChanged = true; }
            }

            public double DistortionCenterX
            {
                get { return (double)this[ParameterNames.DistortionCenterX]; }
                set { UpdateParameter(ParameterNames.DistortionCenterX, value); parametersHaveChanged = true; }
            }

            public double DistortionCenterY
            {
                get { return (double)this[ParameterNames.DistortionCenterY]; }
                set { UpdateParameter(ParameterNames.DistortionCenterY, value); parametersHaveChanged = true; }
            }

            public CvMat IntrinsicMatrix
            {
                get { return (CvMat)this[ParameterNames.IntrinsicMatrix]; }
                set { UpdateParameter(ParameterNames.IntrinsicMatrix, value); parametersHaveChanged = true; }
            }

            public CvMat DistortionCoeffs
            {
                get { return (CvMat)this[ParameterNames.DistortionCoeffs]; }
                set { UpdateParameter(ParameterNames.DistortionCoeffs, value); parametersHaveChanged = true; }
            }

            public CvMat PolynomialCoefficientsX
            {
                get { return (CvMat)this[ParameterNames.PolynomialCoefficientsX]; }
                set { UpdateParameter(ParameterNames.PolynomialCoefficientsX, value); parametersHaveChanged = true; }
            }

            public CvMat PolynomialCoefficientsY
            {
                get { return (CvMat)this[ParameterNames.PolynomialCoefficientsY]; }
                set { UpdateParameter(ParameterNames.PolynomialCoefficientsY, value); parametersHaveChanged = true; }
            }

            public CvMat Homography
            {
                get { return (CvMat)this[ParameterNames.Homography]; }
                set { UpdateParameter(ParameterNames.Homography, value); parametersHaveChanged = true; }
            }

        }
        #endregion

        #region Private Variables
        /// <summary>
        /// One parameter instance per algorithm; OnInitInstance hands it to the base class, so
        /// external edits through Parameters reach OnExecute directly.
        /// </summary>
        private UndistortionAlgorithmParameters parameters = new UndistortionAlgorithmParameters();

        /// <summary>
        /// Cached remap lookup tables of size imageHeight by imageWidth; entry (row j, column i)
        /// holds the source coordinate sampled for output pixel (i, j).
        /// </summary>
        private CvMat undistortionMapX;
        private CvMat undistortionMapY;

        /// <summary>
        /// These sizes set the map and output dimensions, not the incoming image, so they must
        /// match the input for the result to cover it.
        /// </summary>
        private int imageWidth = 1280;
        private int imageHeight = 1024;
        #endregion
        #region Public Properties
        public UndistortionAlgorithmParameters Parameters
        {
            get { return parameters; }
        }
        
		/// <summary>
		/// Flags a parameter change, so the maps are rebuilt at the new size on the next Execute.
		/// </summary>
		public void SetImageDimensions(int width, int height)
		{
			// UndistortImage, CreateScaleMaps and the on-image test in UndistortImagePoints also
			// read these values.
			imageWidth = width;
			imageHeight = height;
			parameters.ParametersHaveChanged = true;
		}

        /// <summary>
        /// The DistortedImage input slot is created in OnInitInstance, so this property only works
        /// after initialisation.
        /// </summary>
        public IplImage InputDistortedImage
        {
            set { Data.Inputs[DataNames.DistortedImage].Item = value; }
            get { return Data.Inputs[DataNames.DistortedImage].Item as IplImage; }
        }

        public IplImage OutputUndistortedImage
        {
            get { return Data.Outputs[DataNames.UndistortedImage].Item as IplImage; }
            private set { Data.Outputs[DataNames.UndistortedImage].Item = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Kappa division model about the origin: the point is divided by 1 plus kappa times its
        /// squared radius; r here is already squared.
        /// </summary>
        public static CvPoint2D64f UndistortPoint(CvPoint2D64f distortedPoint, double kappa)
        {
            double r = (distortedPoint.X * distortedPoint.X) + (distortedPoint.Y * distortedPoint.Y);
            double divisor = 1.0 / (1.0 + (kappa * r));
            CvPoint2D64f undistortedPoint;
            undistortedPoint.X = distortedPoint.X * divisor;
            undistortedPoint.Y = distortedPoint.Y * divisor;
            return undistortedPoint;
        }

        /// <summary>
        /// For example kappa 1e-7 and centre (640, 512) take (1050.53, 819.90) to centred (410.53,
        /// 307.90), squared radius 263337, factor 1/1.02633 = 0.97434, giving (1040, 812).
        /// </summary>
        public static CvPoint2D64f UndistortPoint(CvPoint2D64f distortedPoint, double kappa, double distortionCenterX, double distortionCenterY)
        {
            CvPoint2D64f centeredDistortedPoint = new CvPoint2D64f(distortedPoint.X - distortionCenterX, distortedPoint.Y - distortionCenterY);

            double r = (centeredDistortedPoint.X * centeredDistortedPoint.X) + (centeredDistortedPoint.Y * centeredDistortedPoint.Y);
            double divisor = 1.0 / (1.0 + (kappa * r));
            CvPoint2D64f centeredUndistortedPoint;
            centeredUndistortedPoint.X = centeredDistortedPoint.X * divisor;
            centeredUndistortedPoint.Y = centeredDistortedPoint.Y * divisor;

            CvPoint2D64f undistortedPoint;
            undistortedPoint.X = centeredUndistortedPoint.X + distortionCenterX;
            undistortedPoint.Y = centeredUndistortedPoint.Y + distortionCenterY;
            return undistortedPoint;
        }

        /// <summary>
        /// Exact inverse of the centred UndistortPoint: solving kappa*r*s*s - s + 1 = 0 for the
        /// scale s gives s = 2/(1 + sqrt(1 - 4*kappa*r)), where r is the squared radius of the
        /// undistorted point.
        /// </summary>
        public static CvPoint2D64f DistortPoint(CvPoint2D64f undistortedPoint, double kappa, double distortionCenterX, double distortionCenterY)
        {
            CvPoint2D64f centeredUndistortedPoint = new CvPoint2D64f(undistortedPoint.X - distortionCenterX, undistortedPoint.Y - distortionCenterY);

            double r = (centeredUndistortedPoint.X * centeredUndistortedPoint.X) + (centeredUndistortedPoint.Y * centeredUndistortedPoint.Y);

            // Example: kappa 1e-7 and centred point (400, 300) give r = 250000, 1 - 0.1 = 0.9,
            // sqrt 0.94868, factor 1.02633, so the point lands at centred (410.53, 307.90); kappa
            // zero gives factor 1.
            double divisor = 1.0 - (4.0 * kappa * r);
            double distortionFactor;
            // A negative discriminant has no real root; the factor is held at 2, its value when
            // the discriminant is exactly zero.
            if (divisor < 0.0)
            {
                distortionFactor = 2.0;
            }
            else
            {
                distortionFactor = 2.0 / (1.0 + Math.Sqrt(divisor));
            }

            CvPoint2D64f centeredDistortedPoint;
            centeredDistortedPoint.X = centeredUndistortedPoint.X * distortionFactor;
            centeredDistortedPoint.Y = centeredUndistortedPoint.Y * distortionFactor;

            CvPoint2D64f distortedPoint;
            distortedPoint.X = centeredDistortedPoint.X + distortionCenterX;
            distortedPoint.Y = centeredDistortedPoint.Y + distortionCenterY;
            return distortedPoint;
        }

        /// <summary>
        /// Distorts the given distorted point by using the distortion parameters given.
        /// </summary>
        /// <param name="undistortedPoint"> Point to be distorted</param>
        /// <param name="fx"> focus distance in x</param>
        /// <param name="fy"> focus distance in y</param>
        /// <param name="cx"> principal point in x</param>
        /// <param name="cy"> principal point in y</param>
        /// <param name="k1"> First order distortion coefficient</param>
        /// <param name="k2"> Second order distortion coefficient</param>
        /// <param name="p1"> First order tangential distortion coefficient </param>
        /// <param name="p2"> Second order tangential distortion coefficient </param>
        /// <returns> Distorted point</returns>
        public static CvPoint2D64f DistortPoint(CvPoint2D64f undistortedPoint, double fx, double fy, double cx, double cy, double k1, double k2, double p1, double p2)
        {
            // Follows OpenCV's radial and tangential lens model: the pixel is normalised by the
            // principal point and focal lengths, distorted, then projected back with the same
            // values.
            CvPoint2D64f normPoint = new CvPoint2D64f((undistortedPoint.X - cx)/fx, (undistortedPoint.Y - cy)/fy);
            double r2 = normPoint.X*normPoint.X + normPoint.Y*normPoint.Y;

            double _2xy = 2*normPoint.X*normPoint.Y;
            // The radial term 1 + k1*r2 + k2*r2*r2 scales the point; the p1 and p2 terms add the
            // tangential offset.
            double kr = 1 + k1*r2 + k2*r2*r2;
            double x = normPoint.X*kr + p1*_2xy + p2*(r2 + 2*normPoint.X*normPoint.X);
            double y = normPoint.Y*kr + p1*(r2 + 2*normPoint.Y*normPoint.Y) + p2*_2xy;
           
            CvPoint2D64f distortedPoint;
            distortedPoint.X = fx*x + cx;
            distortedPoint.Y = fy*y + cy;
            return distortedPoint;
        }

        #endregion
        #region Protected Methods
        /// <summary>
        /// Registers the single image input and output slots, which the InputDistortedImage and
        /// OutputUndistortedImage properties rely on.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.DistortedImage, new DataItem(typeof (IplImage)));
            Outputs.Add(DataNames.UndistortedImage, new DataItem(typeof (IplImage)));
            algorithmParameters = parameters;

        }
        protected override void OnExecute()
        {
            // The clone keeps the caller's input apart from the output, which in the passthrough
            // cases is this same clone.
            IplImage inputImage = InputDistortedImage.Clone();

            // Exact zero kappa with the kappa model is the identity, so the image is passed
            // through without building maps and without clearing the change flag.
            if ((parameters.DistortionModel == DistortionModelType.Kappa) && (parameters.Kappa == 0.0))
            {
                OutputUndistortedImage = inputImage;
                return;
            }

            // Maps are rebuilt when parameters or dimensions changed, or when a previous build
            // left them null.
            if (parameters.ParametersHaveChanged || undistortionMapX == null || undistortionMapY == null)
            {
                // Clearing first means that if the default case returns, the maps stay null and
                // the next Execute tries again.
                undistortionMapX = null;
                undistortionMapY = null;

                //Select the correct method to create the undistortion maps
                switch (parameters.DistortionModel)
                {
                    case DistortionModelType.Kappa:
                        ComputeUndistortionMaps();
                        break;
                    case DistortionModelType.Parametric:
                        ComputeParametricUndistortionMaps();
                        break;
                    case DistortionModelType.Polynomial:
                        ComputeTransformationMapsPolynomial();
                        break;
                    case DistortionModelType.KappaPlusPolynomial:
                        ComputeCombinedUndistortionAndTransformationMaps();
                        break;
                    case DistortionModelType.KappaPlusPolynomialScaled:
                        ComputeKappaPolynomialScaledMaps();
                        break;
                    default:
                        OutputUndistortedImage = inputImage;
                        return;
                }

                // Cleared only after a builder ran, so later Executes reuse the cached maps until
                // a setter or SetImageDimensions raises the flag again.
                parameters.ParametersHaveChanged = false;
            }

            IplImage outputImage;
            UndistortImage(inputImage, out outputImage);
            OutputUndistortedImage = outputImage;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Fills the maps with the fitted polynomial, sending each output pixel (i, j) straight to
        /// the source coordinate it samples.
        /// </summary>
        private void ComputeTransformationMapsPolynomial()
        {
            undistortionMapX = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);
            undistortionMapY = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);

            // Coefficient shape picks the model: 3 by 1 vectors use the linear model, 6 by 1
            // vectors the quadratic; any other shape runs neither loop and the maps keep their
            // freshly allocated contents.
            if ((parameters.PolynomialCoefficientsX.Rows == 3) && (parameters.PolynomialCoefficientsX.Cols == 1) && (parameters.PolynomialCoefficientsY.Rows == 3) && (parameters.PolynomialCoefficientsY.Cols == 1))
            {
                for (int i = 0; i < imageWidth; i++)
                {
                    for (int j = 0; j < imageHeight; j++)
                    {
                        CvPoint2D64f p = new CvPoint2D64f(i, j);
                        CvPoint2D64f p1 = (TransformPointLinearModel(p));
                        // Row is j (the y coordinate) and column is i, matching the layout remap
                        // expects.
                        undistortionMapX.SetReal2D(j, i, p1.X);
                        undistortionMapY.SetReal2D(j, i, p1.Y);
                    }
                }
            }
            else if ((parameters.PolynomialCoefficientsX.Rows == 6) && (parameters.PolynomialCoefficientsX.Cols == 1) && (parameters.PolynomialCoefficientsY.Rows == 6) && (parameters.PolynomialCoefficientsY.Cols == 1))
            {
                for (int i = 0; i < imageWidth; i++)
                {
                    for (int j = 0; j < imageHeight; j++)
                    {
                        CvPoint2D64f p = new CvPoint2D64f(i, j);
                        CvPoint2D64f p1 = (TransformPointQuadraticModel(p));
                        undistortionMapX.SetReal2D(j, i, p1.X);
                        undistortionMapY.SetReal2D(j, i, p1.Y);
                    }
                }
            }
        }
        
        /// <summary>
        /// Linear model for point transformation.
        /// 
        /// Remember that when using polynomials you are ALWAYS
        /// transforming points, NOT images.
        /// </summary>
        public CvPoint2D64f TransformPointLinearModel(CvPoint2D64f p)
        {
            CvPoint2D64f temp = new CvPoint2D64f();
            // Coefficient order is constant, x, y for each output axis, read as a flat vector.
            temp.X = parameters.PolynomialCoefficientsX.GetReal1D(0) +
                     parameters.PolynomialCoefficientsX.GetReal1D(1)*p.X +
                     parameters.PolynomialCoefficientsX.GetReal1D(2)*p.Y;
            temp.Y = parameters.PolynomialCoefficientsY.GetReal1D(0) +
                     parameters.PolynomialCoefficientsY.GetReal1D(1)*p.X +
                     parameters.PolynomialCoefficientsY.GetReal1D(2)*p.Y;
            return temp;
        }

        /// <summary>
        /// Quadratic model with coefficients in the order 1, x, y, x squared, xy, y squared; for
        /// example X coefficients (2, 1, 0, 0, 0, 0) shift every point right by 2 pixels.
        /// </summary>
        public CvPoint2D64f TransformPointQuadraticModel(CvPoint2D64f p)
        {
            double x2 = p.X*p.X;
            double xy = p.X*p.Y;
            double y2 = p.Y*p.Y;
            CvPoint2D64f temp = new CvPoint2D64f();
            temp.X = parameters.PolynomialCoefficientsX.GetReal1D(0) +
                     parameters.PolynomialCoefficientsX.GetReal1D(1)*p.X +
                     parameters.PolynomialCoefficientsX.GetReal1D(2)*p.Y +
                     parameters.PolynomialCoefficientsX.GetReal1D(3)*x2 +
                     parameters.PolynomialCoefficientsX.GetReal1D(4)*xy +
                     parameters.PolynomialCoefficientsX.GetReal1D(5)*y2;
            temp.Y = parameters.PolynomialCoefficientsY.GetReal1D(0) +
                     parameters.PolynomialCoefficientsY.GetReal1D(1)*p.X +
                     parameters.PolynomialCoefficientsY.GetReal1D(2)*p.Y +
                     parameters.PolynomialCoefficientsY.GetReal1D(3)*x2 +
                     parameters.PolynomialCoefficientsY.GetReal1D(4)*xy +
                     parameters.PolynomialCoefficientsY.GetReal1D(5)*y2;
            return temp;
        }

        /// <summary>
        /// The destination takes its size from the stored dimensions and its depth and channels
        /// from the source; the maps must already exist.
        /// </summary>
        public void UndistortImage(IplImage sourceImage, out IplImage destinationImage)
        {
            //Allocate space for the destination image, using information from the sourceImage.
            destinationImage = new IplImage(imageWidth, imageHeight, sourceImage.Depth, sourceImage.NChannels);

            try
            {
                sourceImage.Remap(destinationImage, undistortionMapX, undistortionMapY);
            }
            catch (OpenCvSharpException ex)
            {
                Trace.Write(ex);
                return;
            }
        }

        /// <summary>
        /// Maps run from output to input, so each undistorted output pixel is sent through
        /// DistortPoint to find where to sample the distorted input.
        /// </summary>
        public void ComputeUndistortionMaps()
        {
            undistortionMapX = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);
            undistortionMapY = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);

            for (int i = 0; i < imageWidth; i++)
            {
                for (int j = 0; j < imageHeight; j++)
                {
                    CvPoint2D64f p = new CvPoint2D64f(i, j);

                    CvPoint2D64f q = DistortPoint(p);

                    undistortionMapX.SetReal2D(j, i, q.X);
                    undistortionMapY.SetReal2D(j, i, q.Y);
                }
            }
        }

        /// <summary>
        /// Hands the intrinsic matrix and distortion coefficients to OpenCV, which fills both maps
        /// for the same output-to-source lookup.
        /// </summary>
        public void ComputeParametricUndistortionMaps()
        {
            undistortionMapX = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);

            undistortionMapY = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);

            Cv.InitUndistortMap(parameters.IntrinsicMatrix, parameters.DistortionCoeffs, undistortionMapX, undistortionMapY);
        }

        /// <summary>
        /// Replaces each point in the array with its undistorted pixel position, using the
        /// intrinsic and coefficient parameters rather than kappa.
        /// </summary>
        public void UndistortImagePoints(ref CvPoint2D64f[] ip)
        {
            int n = ip.Length;

            //Convert the array of input points to a CvMat set of points
            CvMat ipMat = new CvMat(n, 1, MatrixType.F64C2);
            for (int i = 0; i < n; i++)
            {
                CvScalar p = new CvScalar();
                p.Val0 = ip[i].X;
                p.Val1 = ip[i].Y;
                ipMat.Set1D(i, p);
            }

            //Get the set of points on the image
            bool[] isOnImage = new bool[n];
            for (int i = 0; i < n; i++)
            {
                CvScalar p = ipMat.Get1D(i);
                // The test uses the distorted input position; anything outside 0..width-1 by
                // 0..height-1 is marked off-image.
                if ((p.Val0 < 0.0) || (p.Val0 >= imageWidth) || (p.Val1 < 0.0) || (p.Val1 >= imageHeight))
                {
                    isOnImage[i] = false;
                }
                else
                {
                    isOnImage[i] = true;
                }
            }

            //Perform undistortion
            CvMat opPoints = new CvMat(n, 1, MatrixType.F32C2);
            // With no rectification or new projection matrix the output is in normalised camera
            // units, and it is stored as 32-bit floats.
            ipMat.UndistortPoints(opPoints, parameters.IntrinsicMatrix, parameters.DistortionCoeffs, null, null);
            //opPoints now has undistorted points in normalized units.

            //Convert undistorted points into image pixel units
            for (int i = 0; i < n; i++)
            {
                if (isOnImage[i])
                {
                    CvScalar p = opPoints.Get1D(i);
                    // Reprojects with fx, cx and fy, cy from the intrinsic matrix, ignoring its
                    // skew term.
                    double x = parameters.IntrinsicMatrix.GetReal2D(0, 0) * p.Val0 +
                               parameters.IntrinsicMatrix.GetReal2D(0, 2);
                    double y = parameters.IntrinsicMatrix.GetReal2D(1, 1) * p.Val1 +
                               parameters.IntrinsicMatrix.GetReal2D(1, 2);
                    ip[i] = new CvPoint2D64f(x, y);
                }
                else
                    ip[i] = new CvPoint2D64f(-1.0, -1.0);
            }
        }

        /// <summary>
        /// Chains two mappings per output pixel: the quadratic polynomial first, then the kappa
        /// distortion, so the polynomial works in undistorted space.
        /// </summary>
        public void ComputeCombinedUndistortionAndTransformationMaps()
        {
            //Allocate distortion maps.
            undistortionMapX = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);
            undistortionMapY = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);

            for (int i = 0; i < imageWidth; i++)
            {
                for (int j = 0; j < imageHeight; j++)
                {
                    //Take subpixel x and y and apply the polynomial FIT model. 
                    CvPoint2D64f p = new CvPoint2D64f(i, j);
                    CvPoint2D64f p1 = TransformPointQuadraticModel(p);
                    // DistortPoint reads kappa and the centre from the parameters, so both must be
                    // set as well as the polynomial.
                    CvPoint2D64f q = DistortPoint(p1);
                    undistortionMapX.SetReal2D(j, i, q.X);
                    undistortionMapY.SetReal2D(j, i, q.Y);
                }
            }
        }

		/// <summary>
		/// Like the combined builder but applies the Homography parameter between the polynomial
		/// and kappa steps; it always uses the quadratic model, so both coefficient vectors need at
		/// least six entries.
		/// </summary>
		public void ComputeKappaPolynomialScaledMaps()
		{
			//Allocate distortion maps.
			undistortionMapX = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);
			undistortionMapY = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);

			for (int i = 0; i < imageWidth; i++)
			{
				for (int j = 0; j < imageHeight; j++)
				{
					//Take subpixel x and y and apply the polynomial FIT model. 
					CvPoint2D64f p = new CvPoint2D64f(i, j);
					CvPoint2D64f p1 = TransformPointQuadraticModel(p);
					CvPoint2D64f p3 = BaseFunctions.PerspectiveTransformPoint(p1, parameters.Homography);
					CvPoint2D64f q = DistortPoint(p3);
					undistortionMapX.SetReal2D(j, i, q.X);
					undistortionMapY.SetReal2D(j, i, q.Y);
				}
			}
		}

        /// <summary>
        /// Distorts a point using the parameters of the algorithm.
        /// </summary>
        /// <param name="undistortedPoint"> Point to be distorted</param>
        /// <returns> Distorted point</returns>
        public CvPoint2D64f DistortPoint(CvPoint2D64f undistortedPoint)
        {
            // Instance forms bind the static kappa helpers to the current parameter values at call
            // time.
            return DistortPoint(undistortedPoint, parameters.Kappa, parameters.DistortionCenterX,
                                parameters.DistortionCenterY);
        }

        /// <summary>
        /// Undistorts a point using the parameters of the algorithm.
        /// </summary>
        /// <param name="distortedPoint"> Point to be undistorted</param>
        /// <returns> Undistorted point</returns>
        public CvPoint2D64f UndistortPoint(CvPoint2D64f distortedPoint)
        {
            return UndistortPoint(distortedPoint, parameters.Kappa, parameters.DistortionCenterX,
                                  parameters.DistortionCenterY);
        }

        /// <param name="scalar">How much to scale distortion outwards and inwards. Equal to 0.0 gives original image size. Greater than 0.0 scales outwards. Less than 0.0 scales inwards gradually reducing the resolution out to the edges of the image.</param>
        public void ScaleUndistortionMaps(double scalar)
        {
            double imageCenterX = ((double)imageWidth) * 0.5;
            double imageCenterY = ((double)imageHeight) * 0.5;
            //Create scalar maps
            CvMat scaleMapX;
            CvMat scaleMapY;
            CreateScaleMaps(scalar, imageCenterX, imageCenterY, out scaleMapX, out scaleMapY);

            // Copies are taken because the sums are written back into the live maps.
            CvMat undistortionMapXScaled = undistortionMapX.Clone();
            CvMat undistortionMapYScaled = undistortionMapY.Clone();

            // Each map copy plus its offset map is written back into the live map.
            undistortionMapXScaled.Add(scaleMapX, undistortionMapX);
            undistortionMapYScaled.Add(scaleMapY, undistortionMapY);
        }

        #region Private Methods
        /// <summary>
        /// Offsets grow linearly from zero at the centre to about scalar at the edges; with width
        /// 1280 and scalar 10, column 0 gets -10, column 640 gets 0 and column 1279 gets 9.984.
        /// </summary>
        private void CreateScaleMaps(double scalar, double imageCenterX, double imageCenterY, out CvMat scaleMapX, out CvMat scaleMapY)
        {
            scaleMapX = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);
            scaleMapY = new CvMat(imageHeight, imageWidth, MatrixType.F32C1);

            for (int i = 0; i < imageWidth; i++)
            {
                // The X offset depends only on the column, so it is computed once per column and
                // copied down every row.
                double value = scalar * (((double)i - imageCenterX) / imageCenterX);
                for (int j = 0; j < imageHeight; j++)
                {
                    scaleMapX.SetReal2D(j, i, value);
                }
            }

            for (int j = 0; j < imageHeight; j++)
            {
                // The Y offset depends only on the row in the same way, scaled by half the image
                // height.
                double value = scalar * (((double)j - imageCenterY) / imageCenterY);
                for (int i = 0; i < imageWidth; i++)
                {
                    scaleMapY.SetReal2D(j, i, value);
                }
            }
        }
        #endregion
        #endregion
    }
}
