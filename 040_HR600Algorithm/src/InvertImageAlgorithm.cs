/*
 * Produces the inverse of an input image, each channel value subtracted from 255, and can then
 * keep the result only inside a mask, leaving everything else black. OnInitInstance declares the
 * typed input and output slots and hands the parameter object to the base class. OnExecute then
 * reads those slots through the properties and chooses between passing the input through,
 * returning the plain inversion, or returning a masked copy. The mask may first be shrunk by
 * erosion, controlled by the MaskErosion parameter.
 */
using OpenCvSharp;

using DorviTro.Algorithms;
using DorviTro.Core;

namespace HR600Algorithm
{
    public class InvertImageAlgorithm : Algorithm
    {
        #region Fields

        /// <summary>
        /// OnInitInstance assigns this same instance to algorithmParameters, so changes made
        /// through Parameters are visible to the base class.
        /// </summary>
        InvertImageAlgorithmParameters parameters = new InvertImageAlgorithmParameters();

        #endregion

        #region Properties

        public InvertImageAlgorithmParameters Parameters
        {
            get { return parameters; }
        }

        public IplImage InputImage
        {
            get { return (IplImage)Data.Inputs[DataNames.InputImage].Item; }
            set { Data.Inputs[DataNames.InputImage].Item = value; }
        }

        public IplImage InputMask
        {
            get { return (IplImage)Data.Inputs[DataNames.InputMask].Item; }
            set { Data.Inputs[DataNames.InputMask].Item = value; }
        }

        public IplImage OutputImage
        {
            get { return (IplImage)Data.Outputs[DataNames.OutputImage].Item; }
            private set { Data.Outputs[DataNames.OutputImage].Item = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Declares both image inputs and the output under the DataNames keys the properties look
        /// up, each typed as IplImage.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputMask, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputImage, new DataItem(typeof(IplImage)));
            algorithmParameters = parameters;
        }

        protected override void OnExecute()
        {
            // When deactivated, the output is the same object as the input, not a copy.
            if (!parameters.Activated)
            {
                OutputImage = InputImage;
                return;
            }

            // Invert image
            IplImage invertedImage = InvertImage(InputImage);

            // A missing mask means the whole inverted image is returned unmasked.
            if (InputMask == null)
            {
                OutputImage = invertedImage;
                return;
            }

            OutputImage = CreateMaskedImage(invertedImage);
        }

        /// <summary>
        /// Builds an all-white image of the same size, depth and channel count, then subtracts the
        /// input from it. For example, an 8-bit pixel of 200 becomes 55, and 0 becomes 255.
        /// </summary>
        private IplImage InvertImage(IplImage image)
        {
            IplImage whiteImage = new IplImage(image.Size, image.Depth, image.NChannels);
            whiteImage.Set(new CvScalar(255, 255, 255));

            IplImage out_image = new IplImage(image.Size, image.Depth, image.NChannels);
            whiteImage.Sub(image, out_image);
            return out_image;
        }

        private IplImage CreateMaskedImage(IplImage image)
        {
            // Erode the image mask:
            IplImage mask = null;

            // Erosion with a null element uses OpenCV's default 3x3 kernel, repeated MaskErosion
            // times. Each pass shrinks the mask's nonzero area, so more pixels near its border end
            // up black. A value of zero or less uses the mask unchanged.
            if (parameters.MaskErosion > 0)
            {
                mask = new IplImage(InputMask.Size, InputMask.Depth, InputMask.NChannels);
                InputMask.Erode(mask, null, parameters.MaskErosion);
            }
            else
            {
                mask = InputMask;
            }

            // Create the masked image
            IplImage masked_image = new IplImage(image.Size, image.Depth, image.NChannels);
            // Zeroing first ensures that pixels outside the mask stay black after the masked copy.
            masked_image.Set(new CvScalar(0, 0, 0));
            
            // Only pixels where the mask is nonzero are copied from the inverted image.
            image.Copy(masked_image, mask);

            return masked_image;
        }

        #endregion

        #region Parameters Class

        public class InvertImageAlgorithmParameters : AlgorithmParameters
        {
            #region Constructors

            /// <summary>
            /// The defaults leave the step switched off and apply no mask erosion.
            /// </summary>
            public InvertImageAlgorithmParameters()
            {
                Parameters.Add(ParameterNames.Activated, false);
                Parameters.Add(ParameterNames.MaskErosion, 0);
                Parameters.Add(ParameterNames.EliminateOuterSaturatedRegions, false);
            }

            #endregion

            #region Properties

            public bool Activated
            {
                get { return (bool)Parameters[ParameterNames.Activated]; }
                set { UpdateParameter(ParameterNames.Activated, value); }
            }

            public int MaskErosion
            {
                get { return (int)Parameters[ParameterNames.MaskErosion]; }
                set { UpdateParameter(ParameterNames.MaskErosion, value); }
            }

            public bool EliminateOuterSaturatedRegions
            {
                get { return (bool)Parameters[ParameterNames.EliminateOuterSaturatedRegions]; }
                set { UpdateParameter(ParameterNames.EliminateOuterSaturatedRegions, value); }
            }

            #endregion
        }

        #endregion

        #region Nested Types

        protected struct DataNames
        {
            public const string InputImage = "InputImage";
            public const string InputMask = "InputMask";
            public const string OutputImage = "OutputImage";
        }

        public struct ParameterNames
        {
            public const string Activated = "Activated";
            public const string MaskErosion = "MaskErosion";
            public const string EliminateOuterSaturatedRegions = "EliminateOuterSaturatedRegions";
        }

        #endregion
    }
}
