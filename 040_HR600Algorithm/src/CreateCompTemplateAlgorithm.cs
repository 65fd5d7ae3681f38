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
    /// Create a template from the image of the first component using the box found in the 
    /// component, given as InputBox.
    /// </summary>
    public class CreateCompTemplateAlgorithm : Algorithm
    {
        #region PARAMETERS

        /// <summary>
        /// Represents the parameters of the algorithm.
        /// </summary>
        public class CreateCompTemplateAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>
            /// Constructor which initializes the algorithm parameters with default values.
            /// </summary>
            public CreateCompTemplateAlgorithmParameters()
            {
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

        private CreateCompTemplateAlgorithmParameters parameters =
            new CreateCompTemplateAlgorithmParameters();

        public CreateCompTemplateAlgorithmParameters Parameters
        {
            get { return parameters; }
        }

        #endregion PARAMETERS

        /// <summary>
        /// Keys under which the pipeline stores this step's inputs and output. The properties below
        /// go through these names.
        /// </summary>
        public struct DataNames
        {
            public const string InputSavePath = "InputSavePath";
            public const string InputBox = "InputBox";
            public const string InputComponentImage = "InputComponentImage";
            public const string InputLightIdx = "InputLightIdx";
            public const string OriginalComponentImage = "OriginalComponentImage";
            public const string OutputComponentTemplate = "OutputComponentTemplate";
        }

        public string InputSavePath
        {
            get { return (string)Data.Inputs[DataNames.InputSavePath].Item; }
            set { Data.Inputs[DataNames.InputSavePath].Item = value; }
        }

        /// <summary>
        /// Only the box's size and centre are used. Its angle is not read.
        /// </summary>
        public CvBox2D InputBox
        {
            get { return (CvBox2D)Data.Inputs[DataNames.InputBox].Item; }
            set { Data.Inputs[DataNames.InputBox].Item = value; }
        }

        public IplImage InputComponentImage
        {
            get { return Data.Inputs[DataNames.InputComponentImage].Item as IplImage; }
            set { Data.Inputs[DataNames.InputComponentImage].Item = value; }
        }

        public Int32 InputLightIdx
        {
            get { return (Int32)Data.Inputs[DataNames.InputLightIdx].Item; }
            set { Data.Inputs[DataNames.InputLightIdx].Item = value; }
        }

        public IplImage OriginalComponentImage
        {
            get { return Data.Inputs[DataNames.OriginalComponentImage].Item as IplImage; }
            set { Data.Inputs[DataNames.OriginalComponentImage].Item = value; }
        }

        public IplImage OutputComponentTemplate
        {
            get { return Data.Outputs[DataNames.OutputComponentTemplate].Item as IplImage; }
            private set { Data.Outputs[DataNames.OutputComponentTemplate].Item = value; }
        }

        protected override void OnInitInstance()
        {
            // Create the internal data structure of the algorithm.
            Inputs.Add(DataNames.InputSavePath, new DataItem(typeof(string)));
            Inputs.Add(DataNames.InputComponentImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.OriginalComponentImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputBox, new DataItem(typeof(CvBox2D)));
            Inputs.Add(DataNames.InputLightIdx, new DataItem(typeof(Int32)));
            Outputs.Add(DataNames.OutputComponentTemplate, new DataItem(typeof(IplImage)));

            // initialize the parameters
            algorithmParameters = Parameters;
        }

        /// <summary>
        /// Crops the component image and the original image with the same square. It saves
        /// componentTemplate.png, componentOrig.png and componentTemplate.xml, and sets the cropped
        /// component image as the output.
        /// </summary>
        protected override void OnExecute()
        {
            // Determine the size of the target image from the given information
            CvRect rect = CreateTargetRoi();

            // SetROI limits Copy to the square, and the ROI stays set on both input images
            // afterwards.
            InputComponentImage.SetROI(rect);
            IplImage newCompImage = new IplImage(rect.Width, rect.Height, 
                InputComponentImage.Depth, InputComponentImage.NChannels);

            InputComponentImage.Copy(newCompImage);

            // Bounds are checked only against OriginalComponentImage, so the component image is
            // expected to have the same size.
            OriginalComponentImage.SetROI(rect);
            IplImage compOrigImage = new IplImage(rect.Width, rect.Height, 
                OriginalComponentImage.Depth, OriginalComponentImage.NChannels);
            OriginalComponentImage.Copy(compOrigImage);

            DirectoryInfo dir = new DirectoryInfo(InputSavePath);
            newCompImage.SaveImage(dir.FullName + "\\componentTemplate.png");
            compOrigImage.SaveImage(dir.FullName + "\\componentOrig.png");

            TemplateParameters tParams = new TemplateParameters();
            tParams.X = rect.Left;
            tParams.Y = rect.Top;
            tParams.Width = rect.Width;
            tParams.Height = rect.Height;
            // LightIdx is written only when the input slot exists. OnInitInstance adds it.
            if (Data.Inputs.ContainsKey(DataNames.InputLightIdx))
            {
                tParams.LightIdx = InputLightIdx;
            }
            tParams.Save(dir.FullName + "\\componentTemplate.xml");

            OutputComponentTemplate = newCompImage;
        }

        /// <summary>
        /// The square's side equals the scaled diagonal of the box, so the box fits at any angle
        /// about its centre. Scaling and the 80-pixel cap work as in the target step.
        /// </summary>
        private CvRect CreateTargetRoi()
        {
            // compute the diagonal of the source component
            double width = Math.Ceiling(InputBox.Size.Width);
            // Fractional box sizes are rounded up, so 99.2 x 60.1 becomes 100 x 61 and the
            // diagonal is not underestimated.
            double height = Math.Ceiling(InputBox.Size.Height);
            double diagonalBefore = Math.Sqrt(
                width * width +
                height * height);

            // enlarge the target window a bit from the original size... 
            // otherwise the lead can go toward the very edge of the target...
            double diagonalAfter = diagonalBefore * Parameters.ScaleFactor;

            // prevent way too excessive a target growth from occurring
            if ((diagonalAfter - diagonalBefore) > parameters.MaxGrowthSize)
            {
                // Example: a 400 x 300 box gives a diagonal of 500, scaled to 600. The growth of
                // 100 exceeds 80, so the diagonal becomes 580.
                diagonalAfter = diagonalBefore + parameters.MaxGrowthSize;
            }

            // round the size and calculate the upperleft (x,y) 
            // of the estimated center
            int size = Convert.ToInt32(diagonalAfter);
            int halfSize = size / 2;
            // The cast truncates toward zero, so a centre at 120.9 gives 120, and the window can
            // sit up to a pixel left or up of the true centre.
            int x = (int)InputBox.Center.X - halfSize;
            int y = (int)InputBox.Center.Y - halfSize;

            // and clip the dimensions so that it doesn't go out outside the original image
            if (x < 0) { x = 0; }
            if (y < 0) { y = 0; }
            // Clamping x and y shifts the window to the edge without shrinking it.
            int width_ = size, height_ = size;
            if (x + width_ >= OriginalComponentImage.Width)
            {
                // Example: a 640-wide image with x = 0 and size 700 gives a width of 640, the room
                // left from x.
                width_ = OriginalComponentImage.Width - x;
            }

            if (y + height_ >= OriginalComponentImage.Height)
            {
                height_ = OriginalComponentImage.Height - y;
            }

            return new CvRect(x, y, width_, height_);
        }
    }
}
