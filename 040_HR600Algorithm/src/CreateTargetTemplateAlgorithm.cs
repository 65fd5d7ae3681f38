#region USING DIRECTIVES
using System;
using System.Linq;
using System.IO;

using OpenCvSharp;
using DorviTro.Algorithms;

#endregion USING DIRECTIVES

namespace HR600Algorithm
{
    /// <summary>
    /// Create a target from the component image by scaling the target area and cutting it out.
    /// </summary>
    public class CreateTargetTemplateAlgorithm : Algorithm
    {
        #region PARAMETERS

        /// <summary>
        /// Represents the parameters of the algorithm.
        /// </summary>
        public class CreateTargetTemplateAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>
            /// Constructor which initializes the algorithm parameters with default values.
            /// </summary>
            public CreateTargetTemplateAlgorithmParameters()
            {
                // Defaults: the diagonal is scaled by 1.2, and the window grows by at most 80
                // pixels of diagonal.
                Parameters.Add(ParameterNames.ScaleFactor, 1.2);
                Parameters.Add(ParameterNames.MaxGrowthSize, 80.0);
            }

            public double ScaleFactor
            {
                get { return (double)Parameters[ParameterNames.ScaleFactor]; }
                set { UpdateParameter(ParameterNames.ScaleFactor, value); }
            }

            public double MaxGrowthSize
            {
                get { return (double)Parameters[ParameterNames.MaxGrowthSize]; }
                set { UpdateParameter(ParameterNames.MaxGrowthSize, value); }

            }
        }

        /// <summary>
        /// Holds the names of the different parameters
        /// </summary>
        public struct ParameterNames
        {
            public const string ScaleFactor = "ScaleFactor";
            public const string MaxGrowthSize = "MaxGrowthSize";
        }

        /// <summary>
        /// The field and the Parameters property are the same object, and CreateTargetRoi reads
        /// through both.
        /// </summary>
        private CreateTargetTemplateAlgorithmParameters parameters =
            new CreateTargetTemplateAlgorithmParameters();

        public CreateTargetTemplateAlgorithmParameters Parameters
        {
            get { return parameters; }
        }

        #endregion PARAMETERS
  
        public struct DataNames
        {
            public const string InputSavePath = "InputSavePath";
            public const string InputComponentWidth = "InputComponentWidth";
            public const string InputComponentHeight = "InputComponentHeight";
            public const string InputTargetImage = "InputTargetImage";
            public const string InputPosition = "InputPosition";
            public const string InputLightIndex = "InputLightIndex";
        }

        public string InputSavePath
        {
            get { return (string)Data.Inputs[DataNames.InputSavePath].Item; }
            set { Data.Inputs[DataNames.InputSavePath].Item = value; }
        }

        public int InputLightIndex
        {
            get { return (int)Data.Inputs[DataNames.InputLightIndex].Item; }
            set { Data.Inputs[DataNames.InputLightIndex].Item = value; }
        }

        public int InputComponentWidth
        {
            get { return (int)Data.Inputs[DataNames.InputComponentWidth].Item; }
            set { Data.Inputs[DataNames.InputComponentWidth].Item = value; }
        }

        public int InputComponentHeight
        {
            get { return (int)Data.Inputs[DataNames.InputComponentHeight].Item; }
            set { Data.Inputs[DataNames.InputComponentHeight].Item = value; }
        }

        /// <summary>
        /// Image from the center of the target.
        /// </summary>
        public IplImage InputTargetImage
        {
            get { return Data.Inputs[DataNames.InputTargetImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputTargetImage].Item = value; }
        }

        /// <summary>
        /// Center position of the target (in pixels)
        /// </summary>
        public CvPoint2D32f InputPosition
        {
            get { return (CvPoint2D32f)Data.Inputs[DataNames.InputPosition].Item; }
            set { Data.Inputs[DataNames.InputPosition].Item = value; }
        }

        protected override void OnInitInstance()
        {
            // Create the internal data structure of the algorithm.
            Inputs.Add(DataNames.InputSavePath, new DataItem(typeof(string)));
            Inputs.Add(DataNames.InputComponentWidth, new DataItem(typeof(int)));
            Inputs.Add(DataNames.InputComponentHeight, new DataItem(typeof(int)));
            Inputs.Add(DataNames.InputTargetImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputPosition, new DataItem(typeof(CvPoint2D32f)));
            Inputs.Add(DataNames.InputLightIndex, new DataItem(typeof(Int32)));

            // initialize the parameters
            algorithmParameters = Parameters;
        }

        /// <summary>
        /// Cuts a square window from the target image. It saves targetTemplate.png and
        /// targetTemplate.xml with the window's position, size and InputLightIndex. No output item
        /// is set.
        /// </summary>
        protected override void OnExecute()
        {
            // Determine the size of the target image from the given information
            CvRect rect = CreateTargetRoi();

            // Save the image inside the ROI in the save directory
            DirectoryInfo dir = new DirectoryInfo(InputSavePath);
            
            // SetROI limits Copy to the window, and the ROI stays set on InputTargetImage
            // afterwards.
            InputTargetImage.SetROI(rect);
            IplImage newTmpImage = new IplImage(rect.Width, rect.Height, InputTargetImage.Depth, InputTargetImage.NChannels);
            InputTargetImage.Copy(newTmpImage);
            newTmpImage.SaveImage(dir.FullName + "\\targetTemplate.png");

            TemplateParameters tParams = new TemplateParameters();
            tParams.X = rect.Left;
            tParams.Y = rect.Top;
            tParams.Width = rect.Width;
            tParams.Height = rect.Height;
            tParams.LightIdx = InputLightIndex;

            tParams.Save(dir.FullName + "\\targetTemplate.xml");
        }

        /// <summary>
        /// The square's side equals the scaled component diagonal, so a component rotated about the
        /// centre still fits. Example: 100 x 100 gives a diagonal of 141.4, scaled to 169.7. The
        /// growth of 28.3 is under 80, so the side is 170.
        /// </summary>
        private CvRect CreateTargetRoi()
        {
            // compute the diagonal of the source component
            double diagonalBefore = Math.Sqrt(
                InputComponentWidth * InputComponentWidth +
                InputComponentHeight * InputComponentHeight);

            // enlarge the target window a bit from the original size... 
            // otherwise the lead can go toward the very edge of the target...
            double diagonalAfter = diagonalBefore * Parameters.ScaleFactor;

            // prevent way too excessive a target growth from occurring
            if ((diagonalAfter - diagonalBefore) > parameters.MaxGrowthSize)
            {
                // Example: 400 x 300 gives a diagonal of 500, scaled to 600. The growth of 100
                // exceeds 80, so the diagonal becomes 580.
                diagonalAfter = diagonalBefore + parameters.MaxGrowthSize;
            }

            // round the size and calculate the upperleft (x,y) 
            // of the estimated center
            int size = Convert.ToInt32(diagonalAfter);
            // Convert.ToInt32 rounds halves to even, so 170.5 becomes 170. For an odd size such as
            // 171, halfSize is 85, and the window reaches one pixel further right and down.
            int halfSize = size / 2;
            // The window is centred on the middle of the target image.
            int x = InputTargetImage.Width / 2 - halfSize;
            int y = InputTargetImage.Height / 2 - halfSize;
            int width = size;
            int height = size;

            // and clip the dimensions so that it doesn't go out outside 
            // the original image
            if (x < 0)
            {
                // Clamping moves the window to the edge without shrinking it.
                x = 0;
            }
            if (y < 0)
            {
                y = 0;
            }
            if (x + width >= InputTargetImage.Width)
            {
                // When the window reaches the edge, the width becomes the image width minus 10,
                // whatever x is. Example: a 640-wide image with size 700 gives x = -30, clamped to
                // 0, and a width of 630.
                width = InputTargetImage.Width - 10;
            }
            if (y + height >= InputTargetImage.Height)
            {
                height = InputTargetImage.Height - 10;
            }

            return new CvRect(x, y, width, height);
        }
    }
}
