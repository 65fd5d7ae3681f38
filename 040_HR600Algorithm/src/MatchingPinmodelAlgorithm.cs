namespace HR600Algorithm
{
    using System;
    using DorviTro.Algorithms;
    using DorviTro.Core.Parameters;
    using OpenCvSharp;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>This class represents the algorithm that matches a component to a positioning target.</summary>
    public class MatchingPinmodelAlgorithm : Algorithm
    {
        #region Static Fields and Constants
        /// <summary>Defines the names of all input and output data (i.e. images, etc).</summary>
        private struct DataNames
        {
            public const string InputComponentCenter = "InputComponentCenter";
            public const string InputTargetPoints = "InputTargetPoints";
            public const string InputComponentPoints = "InputComponentPoints";
            public const string InputTargetImage = "InputComponentImage";
            public const string OutputTranslationX = "OutputTranslationX";
            public const string OutputTranslationY = "OutputTranslationY";
            public const string OutputComponentScalingX = "OutputComponentScalingX";
            public const string OutputComponentScalingY = "OutputComponentScalingY";
            public const string OutputRotation = "OutputRotation";
            public const string OutputPositioningImage = "OutputPositioningImage";
        }

        /// <summary>Defines the names of all parameters.</summary>
        private struct ParameterNames
        {
            /// <summary>just a dummy.</summary>
            public const string Dummy = "Dummy";
        }
        #endregion Static Fields and Constants

        #region Fields
        /// <summary>The algorithms parameters.</summary>
        private readonly MatchingPinmodelAlgorithmParameters _parameters = 
            new MatchingPinmodelAlgorithmParameters();
        #endregion Fields

        #region Constructors and Destructors
        public MatchingPinmodelAlgorithm()
        {
            this.SaveResultImages = false;
            this.SaveImagePath = @"..\";
        }
        #endregion

        #region Public Properties

        public string SaveImagePath { get; set; }

        public bool SaveResultImages { get; set; }

        /// <summary>Set/Get the list of pin model points to match.</summary>
        public List<CvPoint2D32f> InputTargetPoints
        {
            get { return this.Data.Inputs[DataNames.InputTargetPoints].Item as List<CvPoint2D32f>; }
            set { this.Data.Inputs[DataNames.InputTargetPoints].Item = value; }
        }

        /// <summary>Gets or sets the list of pin points of the component.</summary>
        public List<CvPoint2D32f> InputComponentPoints
        {
            get { return this.Data.Inputs[DataNames.InputComponentPoints].Item as List<CvPoint2D32f>; }
            set { this.Data.Inputs[DataNames.InputComponentPoints].Item = value; }
        }

        /// <summary>Gets or sets the pin model image.</summary>
        /// <value>The image to match against.</value>
        public IplImage InputTargetImage
        {
            get { return this.Data.Inputs[DataNames.InputTargetImage].Item as IplImage; }
            set { this.Data.Inputs[DataNames.InputTargetImage].Item = value; }
        }

        /// <summary>Set/Get the center of the component.</summary>
        public CvPoint2D32f InputComponentCenter
        {
            // The cast unboxes the stored item, so a center must be assigned before it is read;
            // OnExecute reads it throughout.
            get { return (CvPoint2D32f)this.Data.Inputs[DataNames.InputComponentCenter].Item; }
            set { this.Data.Inputs[DataNames.InputComponentCenter].Item = value; }
        }

        /// <summary>Set/Get the positioning image</summary>
        public IplImage OutputPositioningImage
        {
            get { return this.Data.Outputs[DataNames.OutputPositioningImage].Item as IplImage; }
            set { this.Data.Outputs[DataNames.OutputPositioningImage].Item = value; }
        }

        /// <summary>Gets or sets the output translation vector.</summary>
        public float OutputTranslationX
        {
            get { return (float)this.Data.Outputs[DataNames.OutputTranslationX].Item; }
            set { this.Data.Outputs[DataNames.OutputTranslationX].Item = value; }
        }

        /// <summary>Gets or sets the output translation vector.</summary>
        public float OutputTranslationY
        {
            get { return (float)this.Data.Outputs[DataNames.OutputTranslationY].Item; }
            set { this.Data.Outputs[DataNames.OutputTranslationY].Item = value; }
        }

        public double OutputComponentScalingX
        {
            get { return (double)this.Data.Outputs[DataNames.OutputComponentScalingX].Item; }
            set { this.Data.Outputs[DataNames.OutputComponentScalingX].Item = value; }
        }

        public double OutputComponentScalingY
        {
            get { return (double)this.Data.Outputs[DataNames.OutputComponentScalingY].Item; }
            set { this.Data.Outputs[DataNames.OutputComponentScalingY].Item = value; }
        }

        /// <summary>Gets or sets the output rotation in degree.</summary>
        public float OutputRotation
        {
            get { return (float)this.Data.Outputs[DataNames.OutputRotation].Item; }
            set { this.Data.Outputs[DataNames.OutputRotation].Item = value; }
        }
            
        /// <summary>Gets the parameters.</summary>
        /// <value>The parameters.</value>
        public MatchingPinmodelAlgorithmParameters Parameters
        {
            get { return this._parameters; }
        }
        #endregion Public Properties

        #region Methods
        /// <summary>This methods adds all inputs, outputs and parameter to the 'data' object and 'parameter'
        /// object.</summary>
        protected override void OnInitInstance()
        {
            // register all inputs
            this.Inputs.Add(DataNames.InputComponentCenter, new DataItem(typeof(CvPoint2D32f)));
            this.Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof(IplImage)));
            this.Inputs.Add(DataNames.InputComponentPoints, new DataItem(typeof(List<CvPoint2D32f>)));
            this.Inputs.Add(DataNames.InputTargetPoints, new DataItem(typeof(List<CvPoint2D32f>)));

            // register all outputs
            this.Outputs.Add(DataNames.OutputPositioningImage, new DataItem(typeof(IplImage)));
            this.Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
            this.Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
            this.Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(float)));
            this.Outputs.Add(DataNames.OutputComponentScalingX, new DataItem(typeof(double)));
            this.Outputs.Add(DataNames.OutputComponentScalingY, new DataItem(typeof(double)));

            // set parameters
            this.algorithmParameters = this._parameters;
        }

        /// <summary>Does the actual processing.</summary>
        protected override void OnExecute()
        {
            // check number of points in list
            int numPinsInModel = this.InputComponentPoints.Count;
            int numPinsFound = this.InputTargetPoints.Count;

            // Only the first min(n, m) pins of each list are used for estimation; extra pins at
            // the end of the longer list are ignored.
            if (numPinsFound != numPinsInModel)
            {
                // use only as many pins as both lists hold
                numPinsFound = Math.Min(numPinsFound, numPinsInModel);
            }

            
            // calculate!
            CvMat resultMat = this.EstimateRelativeTransformationMatrix(numPinsFound);

            // get the x and y translation (these are simply the values 02 and 12 from the transformation matrix)
            var transX = resultMat.Get2D(0, 2).Val0;
            var transY = resultMat.Get2D(1, 2).Val0;

            // get the angle; the angle is defined by the values 00 to 11, but as the values are cos and sin functions
            // each contains the angle information, both must be decoded
            var a = resultMat.Get2D(0, 0).Val0;
            var b = resultMat.Get2D(0, 1).Val0;

            // Example: a = 0.866, b = 0.5 gives atan2 = 30 degrees and a scale of sqrt(0.75 +
            // 0.25) = 1.0.
            var rotation = Math.Atan2(b, a) * 180.0 / Math.PI;

            // extract the scalingX and scalingY values
            var c = (double)resultMat.Get2D(1, 0);
            var d = (double)resultMat.Get2D(1, 1);

            // The 2x3 matrix is read before it is extended below, so these indices refer to the
            // 2x3 layout.
            var fScalingX = Math.Sign(a) * Math.Sqrt(a * a + b * b);
            var fScalingY = Math.Sign(d) * Math.Sqrt(c * c + d * d);

            // extend to 3x3
            resultMat = BaseFunctions.Transform2X3Into3X3Matrix(resultMat);

            // transform the component points....
            var matchingResults = 
                new List<CvPoint2D32f>(numPinsInModel);

            // ...and move to middle of the image
            var translationTowardsMiddlePosition = 
                this.InputComponentPoints.Select(p => new CvPoint2D32f(p.X - this.InputComponentCenter.X, p.Y - this.InputComponentCenter.Y));

            // All component points are transformed, including those beyond the count used for
            // estimation. They are shifted by the same center as in the estimate, so the matrix
            // applies.
            matchingResults.AddRange(translationTowardsMiddlePosition.Select(point => BaseFunctions.TransformPoint(point, resultMat)));

            matchingResults = matchingResults.Select(p => new CvPoint2D32f(p.X + this.InputComponentCenter.X, p.Y + this.InputComponentCenter.Y)).ToList();

            // paint result image
            IplImage resultImage = this.InputTargetImage.Clone();
            BaseFunctions.PrintCircles(resultImage, matchingResults, 3, CvColor.Red, -1);

            // set outputs
            this.OutputPositioningImage = resultImage;
            // Reduces the angle to the range -45 to 45. For example, 130 becomes 40, 170 becomes
            // -10 and -100 becomes -10; exactly 45 returns -45 and -45 returns 45.
            this.OutputRotation = (float)CalculateSmallestRotationAngle(rotation);
            this.OutputTranslationX = (float)transX;
            this.OutputTranslationY = (float)transY;
            // Abs makes both scaling outputs non-negative whatever sign the Math.Sign factor gave.
            this.OutputComponentScalingX = Math.Abs(fScalingX);
            this.OutputComponentScalingY = Math.Abs(fScalingY);
        }

        /// <summary>Calculates the smallest rotation angle (deviation from 0 in clockwise or counterclockwise direction)</summary>
        /// <param name="angle">Angle in degree</param>
        /// <returns>Rotation angle between -45° and +45°</returns>
        private static double CalculateSmallestRotationAngle(double angle)
        {
            // Both branches step in 90-degree units, so the result differs from the input by a
            // multiple of 90. An input of 0 takes the negative branch and returns 0.
            if (angle > 0)
            {
                while (angle > 90)
                {
                    angle -= 90;
                }

                if (angle < 45)
                    return angle;

                return angle - 90;
            }

            while (angle < -90)
            {
                angle += 90;
            }

            if (angle > -45)
                return angle;

            return 90 + angle;
        }

        /// <summary>
        /// Estimates rotation, uniform scale and translation from component pins to target pins,
        /// both taken relative to InputComponentCenter. Rotation and scale therefore act about that
        /// center, and the translation is what remains after them.
        /// </summary>
        private CvMat EstimateRelativeTransformationMatrix(int numPoints)
        {
            var matrix = new CvMat(2, 3, MatrixType.F32C1);
            // This gives the matrix a defined starting content before the estimate writes into it.
            matrix.SetIdentity();

            var from = new CvMat(numPoints, 1, MatrixType.F32C2);
            var to = new CvMat(numPoints, 1, MatrixType.F32C2);
            for (int i = 0; i < numPoints; i++)
            {
                to.Set1D(i, new CvScalar(this.InputTargetPoints[i].X - this.InputComponentCenter.X, this.InputTargetPoints[i].Y - this.InputComponentCenter.Y));
                from.Set1D(i, new CvScalar(this.InputComponentPoints[i].X - this.InputComponentCenter.X, this.InputComponentPoints[i].Y - this.InputComponentCenter.Y));
            }

            // With fullAffine false, OpenCV fits a similarity transform, so the scale is the same
            // along both axes.
            if (!Cv.EstimateRigidTransform(from, to, matrix, false))
            {
                throw new InvalidOperationException("The transformation between component pins and target pins could not be estimated.");
            }

            return matrix;
        }

        #endregion Methods

        /// <summary>Parameter class of the pin model matching algorithm.</summary>
        public class MatchingPinmodelAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>Default constructor</summary>
            public MatchingPinmodelAlgorithmParameters()
            {
                this.Parameters.Add(ParameterNames.Dummy, 1);
            }

            /// <summary>Gets or sets the dummy value.</summary>
            public int Dummy
            {
                get { return (int)this.Parameters[ParameterNames.Dummy]; }
                set { this.UpdateParameter(ParameterNames.Dummy, value); }
            }
        }
    }
}
