/*
 * Picks, from a series of images taken at successive light values, the one best suited for later
 * processing, and reports its index, the image itself and its light value. By default each image
 * is converted to gray, cropped to a region of interest, gamma-adjusted and reduced in a Gaussian
 * pyramid. The score is the weighted sum of the average local contrast over the pyramid levels,
 * and the highest score wins. When SelectInverted is set, the image whose 32-bin gray histogram
 * has the lowest peak is chosen instead. OnExecute sets the shared fields roi,
 * numberOfResolutions, weightingFactors and roiMaskPyramid in that order before scoring, since
 * each later step reads the earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using DorviTro.Core;
using DorviTro.Algorithms;
using EvdeNo.MotionControl;
using OpenCvSharp;

namespace HR600Algorithm
{
    /// <summary>
    /// Reads its inputs from, and writes its outputs to, the Data dictionaries registered in
    /// OnInitInstance; the working fields below are recomputed in each OnExecute and describe only
    /// the latest run.
    /// </summary>
    public class FindBestContrastImageAlgorithm : Algorithm
    {
        #region Private data

        /// <summary>
        /// Prefix that is simply concatenated with file names, so it must end with a path
        /// separator; the diagnosis images add their own backslash.
        /// </summary>
        private string testImagePath = @"..\";  // "..\\" is for debug version (from bin/debug/).
        /// <summary>
        /// Defaults to true, so unless it is turned off every OnExecute writes one PNG per input
        /// image before any other check.
        /// </summary>
        private bool saveTestImages = true;

        /// <summary>
        /// Count of pyramid levels, derived from the smaller RoI side and MinResolution; it sizes
        /// the weighting factors and both pyramids.
        /// </summary>
        private int numberOfResolutions;

        /// <summary>
        /// One weight per pyramid level, with index 0 for the full-resolution level.
        /// </summary>
        private double[] weightingFactors;

        /// <summary>
        /// Mask pyramid built once per execute and shared by all images; its levels match the image
        /// levels in size because both start from an image of the RoI size.
        /// </summary>
        private IplImage[] roiMaskPyramid;

        /// <summary>
        /// Axis-aligned crop rectangle used for the mask and for every image; it is the whole frame
        /// when an InputMask is supplied.
        /// </summary>
        private CvRect roi;

        /// <summary>
        /// When true, CalculateGcf writes every pyramid level of every image to disk.
        /// </summary>
        private bool saveDiagnosisImages;

        #endregion // Private data

        #region Parameters and input data/output data

        private FindBestContrastImageAlgorithmParameters parameters = new FindBestContrastImageAlgorithmParameters();
        /// <summary>
        /// Each typed property unboxes the stored object, so a value placed in the dictionary with
        /// another type makes the getter throw.
        /// </summary>
        public class FindBestContrastImageAlgorithmParameters : AlgorithmParameters
        {
            public FindBestContrastImageAlgorithmParameters()
            {
                // The defaults describe a sweep of light values 1 to 10, a smallest pyramid side
                // of 8 pixels, gamma 2.2 and the three polynomial coefficients used by
                // CalculateWeightingFactors.
                this.Parameters.Add(ParameterNames.Activated, true);
                this.Parameters.Add(ParameterNames.SelectInverted, false);
                this.Parameters.Add(ParameterNames.StartLightValue, 1);
                this.Parameters.Add(ParameterNames.EndLightValue, 10);
                this.Parameters.Add(ParameterNames.LightSwitchingWaitTime, 10);
                this.Parameters.Add(ParameterNames.DesiredNumberOfResolutions, 5);
                this.Parameters.Add(ParameterNames.MinResolution, 8);
                this.Parameters.Add(ParameterNames.Gamma, 2.2);
                this.Parameters.Add(ParameterNames.WeightingConst1, -0.406385);
                this.Parameters.Add(ParameterNames.WeightingConst2, 0.334573);
                this.Parameters.Add(ParameterNames.WeightingConst3, 0.0877526);
            }
            
            /// <summary>
            /// When true, OnExecute skips contrast scoring and uses FindBestImage instead.
            /// </summary>
            public bool SelectInverted
            {
                get { return (bool)this.Parameters[ParameterNames.SelectInverted]; }
                set { this.UpdateParameter(ParameterNames.SelectInverted, value); }
            }

            public bool Activated
            {
                get { return (bool)this.Parameters[ParameterNames.Activated]; }
                set { this.UpdateParameter(ParameterNames.Activated, value); }
            }
            /// <summary>
            /// Light value of the first input image; each following image is taken to be one step
            /// higher, which is how index and light value are converted into each other.
            /// </summary>
            public int StartLightValue
            {
                get { return (int)this.Parameters[ParameterNames.StartLightValue];}
                set { this.UpdateParameter(ParameterNames.StartLightValue, value); }
            }
            /// <summary>
            /// In the code shown it is read only by GetBestVisualizationLightning.
            /// </summary>
            public int EndLightValue
            {
                get { return (int)this.Parameters[ParameterNames.EndLightValue]; }
                set { this.UpdateParameter(ParameterNames.EndLightValue, value); }
            }

            public int LightSwitchingWaitTime
            {
                get { return (int)this.Parameters[ParameterNames.LightSwitchingWaitTime]; }
                set { this.UpdateParameter(ParameterNames.LightSwitchingWaitTime, value); }
            }

            public int DesiredNumberOfResolutions
            {
                get { return (int)this.Parameters[ParameterNames.DesiredNumberOfResolutions]; }
                set { this.UpdateParameter(ParameterNames.DesiredNumberOfResolutions, value); }
            }
            /// <summary>
            /// Smallest RoI side, in pixels, that the coarsest pyramid level may shrink to; see
            /// CalculateNumberOfResolutions.
            /// </summary>
            public int MinResolution
            {
                get { return (int)this.Parameters[ParameterNames.MinResolution]; }
                set { this.UpdateParameter(ParameterNames.MinResolution, value); }
            }

            /// <summary>
            /// Pixels are raised to half of this value, so the default of 2.2 gives an exponent of
            /// 1.1.
            /// </summary>
            public double Gamma
            {
                get { return (double)this.Parameters[ParameterNames.Gamma]; }
                set { this.UpdateParameter(ParameterNames.Gamma, value); }
            }
            /// <summary>
            /// Coefficients of the quadratic in i/n that CalculateWeightingFactors evaluates for
            /// each level.
            /// </summary>
            public double WeightingConst1
            {
                get { return (double)this.Parameters[ParameterNames.WeightingConst1]; }
                set { this.UpdateParameter(ParameterNames.WeightingConst1, value); }
            }
            public double WeightingConst2
            {
                get { return (double)this.Parameters[ParameterNames.WeightingConst2]; }
                set { this.UpdateParameter(ParameterNames.WeightingConst2, value); }
            }
            public double WeightingConst3
            {
                get { return (double)this.Parameters[ParameterNames.WeightingConst3]; }
                set { this.UpdateParameter(ParameterNames.WeightingConst3, value); }
            }

        }

        /// <summary>
        /// Keys into the parameter dictionary; each one must match a key added in the constructor.
        /// </summary>
        public struct ParameterNames
        {
            public const string Activated = "Activated";
            public const string SelectInverted = "SelectInverted";
            public const string StartLightValue = "StartLightValue";
            public const string EndLightValue = "EndLightValue";
            public const string LightSwitchingWaitTime = "LightSwitchingWaitTime";
            public const string DesiredNumberOfResolutions = "DesiredNumberOfResolutions";
            public const string MinResolution = "MinResolution";
            public const string Gamma = "Gamma";
            public const string WeightingConst1 = "WeightingConst1";
            public const string WeightingConst2 = "WeightingConst2";
            public const string WeightingConst3 = "WeightingConst3";
        }

        public FindBestContrastImageAlgorithmParameters Parameters
        {
            get { return this.parameters; }
        }

        public string TestImagePath 
        {
            get { return this.testImagePath; }
            set { this.testImagePath = value; }
        }

        public bool SaveTestImages
        {
            get { return saveTestImages; }
            set { this.saveTestImages = value; }
        }

        public bool SaveDiagnosisImages
        {
            get { return this.saveDiagnosisImages; }
            set { this.saveDiagnosisImages = value; }
        }

        /// <summary>
        /// Keys into the Data input and output dictionaries, registered in OnInitInstance.
        /// </summary>
        protected struct DataNames
        {
            // Input data.
            public const string InputImages = "InputImages";
            public const string InputRoi = "InputRoi";
            public const string InputMask = "InputMask";
            public const string InputTemplateIdx = "InputTemplateIdx";
            // Outputdata.
            public const string OutputContrasts = "OutputContrasts";
            public const string OutputBestImageIndex = "OutputBestImageIndex";
            public const string OutputBestImage = "OutputBestImage";
            public const string OutputBestLightValue = "OutputBestLightValue";
        }
        /// <summary>
        /// Read with as, so a stored object of another type reads as null rather than throwing; it
        /// is set to null at the end of a contrast or inverted run.
        /// </summary>
        public List<IplImage> InputImages
        {
            get { return this.Data.Inputs[DataNames.InputImages].Item as List<IplImage>; }
            set { this.Data.Inputs[DataNames.InputImages].Item = value; }
        }
        /// <summary>
        /// Rotated RoI box; it is used only when InputMask is null.
        /// </summary>
        public CvBox2D InputRoi
        {
            get { return (CvBox2D)this.Data.Inputs[DataNames.InputRoi].Item; }
            set { this.Data.Inputs[DataNames.InputRoi].Item = value; }
        }

        /// <summary>
        /// A value of zero or more replaces the computed choice with that image; a negative value
        /// keeps the computed choice.
        /// </summary>
        public int InputTemplateIdx
        {
            get { return (int)this.Data.Inputs[DataNames.InputTemplateIdx].Item; }
            set { this.Data.Inputs[DataNames.InputTemplateIdx].Item = value; }
        }

        /// <summary>
        /// Optional irregular RoI mask; it must have the size of the input images, because the RoI
        /// then becomes the full frame and the mask is used without cropping.
        /// </summary>
        public IplImage InputMask
        {
            get { return (IplImage)this.Data.Inputs[DataNames.InputMask].Item; }
            set { this.Data.Inputs[DataNames.InputMask].Item = value; }
        }

        /// <summary>
        /// Filled only on the contrast path, with one score per input image in input order.
        /// </summary>
        public List<Double> OutputContrasts
        {
            get { return this.Data.Outputs[DataNames.OutputContrasts].Item as List<double>; }
            private set { this.Data.Outputs[DataNames.OutputContrasts].Item = value; }
        }
        public int OutputBestImageIndex
        {
            get { return (int)this.Data.Outputs[DataNames.OutputBestImageIndex].Item; }
            private set { this.Data.Outputs[DataNames.OutputBestImageIndex].Item = value; }
        }
        public IplImage OutputBestImage
        {
            get { return (IplImage)this.Data.Outputs[DataNames.OutputBestImage].Item; }
            private set { this.Data.Outputs[DataNames.OutputBestImage].Item = value; }
        }
        /// <summary>
        /// StartLightValue plus the chosen index, except on the single-image and template paths,
        /// which set it to 0.
        /// </summary>
        public int OutputBestLightValue
        {
            get { return (int)this.Data.Outputs[DataNames.OutputBestLightValue].Item; }
            private set { this.Data.Outputs[DataNames.OutputBestLightValue].Item = value; }
        }

        #endregion // Parameters and input data/output data

        /// <summary>
        /// Registers every input and output with its expected type; the typed properties above
        /// index these entries, so they can only work after this has run.
        /// </summary>
        protected override void OnInitInstance()
        {
            // Add input data.
            this.Inputs.Add(DataNames.InputImages, new DataItem(typeof(List<IplImage>)));
            this.Inputs.Add(DataNames.InputRoi, new DataItem(typeof(CvBox2D)));
            this.Inputs.Add(DataNames.InputMask, new DataItem(typeof(IplImage)));
            this.Inputs.Add(DataNames.InputTemplateIdx, new DataItem(typeof(int)));
            
            // Add output data.
            this.Outputs.Add(DataNames.OutputContrasts, new DataItem(typeof(List<Double>)));
            this.Outputs.Add(DataNames.OutputBestImageIndex, new DataItem(typeof(int)));
            this.Outputs.Add(DataNames.OutputBestImage, new DataItem(typeof(IplImage)));
            this.Outputs.Add(DataNames.OutputBestLightValue, new DataItem(typeof(int)));
                       
            // Hands the same parameter object to the base field, so values set through Parameters
            // are the ones the base holds.
            this.algorithmParameters = this.parameters;
        }

        /// <summary>
        /// Callers must set InputImages, InputRoi or InputMask, and InputTemplateIdx before each
        /// call, because a contrast or inverted run clears InputImages at its end.
        /// </summary>
        protected override void OnExecute()
        {
            #region Save test images.

            if (saveTestImages == true)
            {
                for (int i = 0; i < InputImages.Count; ++i)
                {
                    // Example: with StartLightValue 1, the third image (i = 2) is saved as
                    // img3.png.
                    int lightValue = parameters.StartLightValue + i;
                    InputImages[i].SaveImage(testImagePath + "img" + lightValue + ".png");
                }
            }

            #endregion // Save test images.


            if (InputImages.Count == 0)
            {
                throw new Exception("List of input images is empty, no contrast can be calculated");
            }
            // There is no need for contrast calculations with one iamge only. This image has the highest contrast.
            if (InputImages.Count == 1)
            {
                // Returns early, so OutputContrasts is not set, the template override below is not
                // applied, InputImages is kept and the light value is reported as 0.
                OutputBestImageIndex = 0;
                OutputBestImage = InputImages[0];
                OutputBestLightValue = 0;
                return;
            }


            // Find the best image based on contrast calculations only.
            if (Parameters.SelectInverted == false)
            {
                IplImage mask = null;
                // Calculate the bounding box of the RoI. The calculation is based on area.
                if (InputMask == null)
                {
                    // The axis-aligned bounding box of the rotated box sets the crop, and the mask
                    // then marks the box inside that crop.
                    roi = BaseFunctions.AABBfromOBB(InputRoi);                    
                    // Create the mask with white filled RoI.
                    mask = CreateRoiMask();
                }
                // If an ROI mask is present don't calculate the AABB of the RoI. It is in this case an irregular shape.
                else
                {
                    roi = new CvRect(0, 0, InputImages[0].Width, InputImages[0].Height);
                    mask = InputMask;
                }

                #region Make pyramids
                
                // The order matters: the level count needs roi, the weights need the level count,
                // and GaussPyramid sizes its array from that count.
                CalculateNumberOfResolutions();

                CalculateWeightingFactors();

                // Create a list for ROI masks.
                roiMaskPyramid = GaussPyramid(mask);

                #endregion // Make pyramids

                #region Create visualization results from input images and RoI

                OutputContrasts = new List<double>();
                // Because the maximum starts at 0 and the comparison is strict, ties keep the
                // earlier image, and if no score is positive, index 0 is chosen.
                double maxCon = 0;
                int bestIdx = 0;

                for (int i = 0; i < InputImages.Count; ++i) 
                {
                    double gcf = CalculateGcf(InputImages[i], i);
                    OutputContrasts.Add(gcf);
                    if (gcf > maxCon)
                    {
                        maxCon = gcf;
                        bestIdx = i;
                    }
                }
                
                OutputBestImageIndex = bestIdx;
                OutputBestImage = InputImages[bestIdx];
                // Example: StartLightValue 1 and a best index of 3 give a light value of 4.
                OutputBestLightValue = bestIdx + parameters.StartLightValue;
                
                #endregion // Create visualization results from input images and RoI
            }
            // Select by minimum gray value => select inverted image.
            else
            {
                int bestImageIndex = 0;
                float bestValue = 0;
                // Picks the image whose tallest histogram bin is lowest; see FindBestImage.
                OutputBestImage = FindBestImage(out bestImageIndex, out bestValue);
                OutputBestImageIndex = bestImageIndex;
                OutputBestLightValue = bestImageIndex + parameters.StartLightValue;
            }
            // Check if some template to use.
            if (InputTemplateIdx >= 0)
            {
                // Applied after either path, so it replaces their choice but leaves
                // OutputContrasts as computed; the index must lie within InputImages.
                OutputBestImage = InputImages[InputTemplateIdx];
                OutputBestImageIndex = InputTemplateIdx;
                OutputBestLightValue = 0;
            }
            #region Release memory
               
             // Drops the list reference, so a later execute needs a new list; the chosen image is
             // still held by OutputBestImage.
             InputImages = null;
            
            #endregion
        }

        /// <summary>
        /// Finds an image with darkest background, meaning low gray values. Return minimum value of the histogramm
        /// over all images.
        /// </summary>
        /// <param name="bestIdx">Indes of image with smallest gray value</param>
        /// <param name="bestValue">Value of the gray value.</param>
        /// <returns></returns>
        public IplImage FindBestImage(out int bestIdx, out float bestValue)
        {
                        
            // Placeholder that the first image overwrites, since any finite bin count is below
            // float.MaxValue.
            IplImage bestImage = new IplImage();
            bestIdx = 0;
            bestValue = 0;

            float minMin = float.MaxValue;
            // Reads InputImages, so it only works while the list is set, for example inside
            // OnExecute before the list is cleared.
            for (int i = 0; i < InputImages.Count; ++i)
            {
                IplImage image = InputImages[i];
                IplImage gray = BaseFunctions.ConvertToGrayImage(image);
                // Uses 32 bins over the gray range. GetMinMaxValue returns the smallest and
                // largest bin counts, and only the largest is compared, so the winner is the image
                // whose most populated bin holds the fewest pixels.
                CvHistogram hist = new CvHistogram(new int[] { 32 }, HistogramFormat.Array);
                Cv.CalcHist(gray, hist);
                float min = 0, max = 0;
                hist.GetMinMaxValue(out min, out max);
                // The strict comparison keeps the earlier image on ties.
                if (max < minMin)
                {
                    bestImage = image;
                    minMin = max;
                    bestIdx = i;
                    bestValue = max;
                }

            }
            return bestImage;
        }

        /// <summary>
        /// Clamps a preferred light value of 6 into the StartLightValue to EndLightValue range:
        /// 1..10 gives 6, 1..4 gives 4 and 8..10 gives 8.
        /// </summary>
        public int GetBestVisualizationLightning()
        {
            int golden = 6;
            int start = Parameters.StartLightValue;
            int end = Parameters.EndLightValue;
            // Is golden value within start and end range?
            if (start <= golden && end >= golden)
            {
                return golden;
            }
            else if(end <= golden)
            {
                return end;
            }
            else if (start >= golden)
            {
                return start;
            } 	
            return golden;
        }
        
        #region Private help methods


        /// <summary>
        /// Calculates the number of images in the Gaussian pyramid.
        /// </summary>
        private void CalculateNumberOfResolutions()
        {
            // Example: a 200 x 300 RoI with MinResolution 8 gives a factor of 8/200 = 0.04 and n =
            // log2(25) ≈ 4.64, so 5 levels with smaller sides of 200, 100, 50, 25 and 13.
            double minSize = Math.Min(this.roi.Width, this.roi.Height);
            double downSampleFactor = this.parameters.MinResolution / minSize;

            // downSampleFactor = 0.5 ^ numberOfResolutions - 1
            double n = Math.Log(downSampleFactor, 0.5);

            // The smaller RoI side must be at least MinResolution; otherwise n is negative and the
            // count falls to 0 or below, leaving no level for GaussPyramid to fill.
            this.numberOfResolutions = (int)Math.Floor(n) + 1;
        }

        /// <summary>
        /// Calculates all the weighting factors used for the GCF.
        /// </summary>
        private void CalculateWeightingFactors()
        {
            //  ui = (wc1* i/n + wc2) * i/n + wc3
            this.weightingFactors = new double[this.numberOfResolutions];

            // Example with the default constants and n = 5: the weights are about 0.138, 0.157,
            // 0.142, 0.095 and 0.016 for levels 0 to 4, so the coarsest level counts least.
            double n = this.numberOfResolutions;
            for (int i = 1; i <= n; i++)
            {
                double c = i / n;
                this.weightingFactors[i - 1] = (this.parameters.WeightingConst1 * c + this.parameters.WeightingConst2) * c + this.parameters.WeightingConst3;
            }
        }

        /// <summary>
        /// Calculate GCF for one given image.
        /// </summary>
        /// <param name="image">Input image of file type "IplImage"</param>
        /// <returns>Returns result of the GCF</returns>
        private double CalculateGcf(IplImage image, int index)
        {
            // The perceived luminance Y shall be calculated from the image.
            IplImage gray = new IplImage(image.Size, image.Depth, 1);
            // The gray image has the input depth and one channel. A single-channel input is used
            // directly, so the crop below briefly sets, and then clears, the ROI on the caller's
            // image.
            if (image.NChannels == 1)
            {
                gray = image;
            }
            else 
            {
                image.CvtColor(gray, ColorConversion.BgrToGray);
            }

            // Cropped with the same roi as the mask, so each pyramid level here matches
            // roiMaskPyramid in size.
            IplImage roiImage = CropImage(gray, roi);
            
            IplImage pyrTemp = PerceptualLuminanceImage(roiImage);
            IplImage[] imagePyramid = GaussPyramid(pyrTemp);

            // Saving of diagnosis images.     
            if (saveDiagnosisImages)
            {
                // Files are named Contrast_<image index>_<level>.png.
                string start = testImagePath + "\\Contrast_" + index + "_";
                for (int i = 0; i < imagePyramid.Length; ++i)
                {
                    string fullpath = start + i + ".png";
                    imagePyramid[i].SaveImage(fullpath);
                }
            }

            double result = 0;
            // Sums each level's masked average local contrast times that level's weight; both
            // pyramids must hold numberOfResolutions levels.
            for (int i = 0; i < this.numberOfResolutions; ++i)
            {
                double avgLc = AverageLocalContrast(imagePyramid[i], roiMaskPyramid[i]);
                result += avgLc * weightingFactors[i];
            }

            return result;
        }

        /// <summary>
        /// Creates an image mask where only the RoI is white (255).
        /// </summary>
        /// <returns>Returns an image of type 8 bit</returns>
        private IplImage CreateRoiMask()
        {            
            // Same size and depth as the first input with one channel, so the crop below yields a
            // mask exactly the size of each cropped image.
            IplImage mask = new IplImage(InputImages[0].Size, InputImages[0].Depth, 1);
            
            // Init the mask as black.
            mask.SetZero();
            // The rotated box is filled with 255 on the zero background.
            BaseFunctions.DrawFilledBox(mask, InputRoi, new CvScalar(255));

            return CropImage(mask, roi);
        }

        /// <summary>
        /// Sets ROI on the image and then copies the image in a new IplImage and returns the new IplImage. Based on the
        /// image size of the ROI. Then resets the ROI in the original image.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="roi"></param>
        /// <returns></returns>
        private static IplImage CropImage(IplImage image, CvRect roi)
        {
            // The source is changed during the copy, and ResetROI clears any ROI it had before the
            // call instead of restoring it; the rectangle must lie inside the image.
            image.SetROI(roi);
            IplImage cropped = new IplImage(roi.Size, image.Depth, image.NChannels);
            image.Copy(cropped);
            image.ResetROI();
            return cropped;
        }

        /// <summary>
        /// Calculate perceived luminance from input image.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private IplImage PerceptualLuminanceImage(IplImage image)
        {
            // Example with gamma 2.2: a value of 128 becomes 128/255 ≈ 0.502, which raised to 1.1
            // is ≈ 0.4685 and scales back to about 119; 0 and 255 stay unchanged.
            double scale = 255.0;
            // A float intermediate keeps the fractional values that the power on the 0..1 range
            // needs.
            IplImage floatImage = new IplImage(image.Size, BitDepth.F32, image.NChannels);
            image.ConvertScale(floatImage, 1.0 / scale);
            double pow = this.parameters.Gamma * 0.5;
            floatImage.Pow(floatImage, pow);
            
            // Converted back to the input depth, so the pyramid and AbsDiff later work on the
            // original pixel type.
            IplImage returnImg = new IplImage(image.Size, image.Depth, image.NChannels);
            floatImage.ConvertScale(returnImg, scale);

            return returnImg;
        }
        
        /// <summary>
        /// Make Gaussian pyramid out of input image.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private IplImage[] GaussPyramid(IplImage image)
        {
            // Level 0 is the given image itself, not a copy.
            IplImage[] imagePyramid = new IplImage[this.numberOfResolutions];
            imagePyramid[0] = image;
            
            // Preset for width and height of Gauss pyramid.
            int width = image.Width;
            int height = image.Height;
            
            // Create pyramid of images by half size reduction each time.
            for (int i = 1; i < this.numberOfResolutions; ++i)
            {
                // Rounding up gives the destination size PyrDown expects, for example 25 becoming
                // 13.
                width = (width + 1) / 2;
                
                height = (height + 1) / 2;
                
                imagePyramid[i] = new IplImage(width, height, image.Depth, image.NChannels);
                // Each level blurs and halves the previous one. For the mask this softens the box
                // edges, and Avg later counts every nonzero mask pixel.
                imagePyramid[i-1].PyrDown(imagePyramid[i]);
            }
            return imagePyramid;
        }
               
        /// <summary>
        /// Calculate local averaga contrast LC(x,y)
        /// Calculates every local contrast by mask and returns average LC value over whole image.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        private double AverageLocalContrast(IplImage image, IplImage mask)
        {
            // Remove 2 pixel from the right and bottom to avoid problems with rounding and size.
            int w = image.Width - 2;
            // Needs an image of at least 3 x 3 pixels so that the windows have a positive size.
            int h = image.Height - 2;
            
            // Five windows of equal size: the center one starts at (1,1) and the others are
            // shifted by one pixel up, down or sideways, so the aligned pixels in them are a pixel
            // and its four neighbours.
            CvRect centerRect = new CvRect(1, 1, w, h);
            CvRect upperRect = new CvRect(1, 0, w, h);
            CvRect lowerRect = new CvRect(1, 2, w, h);
            CvRect rightRect = new CvRect(0, 1, w, h);
            CvRect leftRect = new CvRect(2, 1, w, h);

            // Get images for calculation.
            IplImage imageCenter = CropImage(image, centerRect);
            // The mask is cropped with the same window, so the final average only covers pixels
            // whose mask value is nonzero.
            IplImage maskCenter = CropImage(mask, centerRect);

            IplImage imageUp = CropImage(image, upperRect);
            IplImage imageDown = CropImage(image, lowerRect);
            IplImage imageRight = CropImage(image, rightRect);
            IplImage imageLeft = CropImage(image, leftRect);

            IplImage diffUpDown = new IplImage(imageCenter.Size, imageCenter.Depth, imageCenter.NChannels);
            IplImage diffRightLeft = new IplImage(imageCenter.Size, imageCenter.Depth, imageCenter.NChannels);
            IplImage diffUpRightDownLeft = new IplImage(imageCenter.Size, imageCenter.Depth, imageCenter.NChannels);
            IplImage diffDownLeftUpRight = new IplImage(imageCenter.Size, imageCenter.Depth, imageCenter.NChannels);

            imageCenter.AbsDiff(imageUp, diffUpDown);
            imageCenter.AbsDiff(imageDown, diffRightLeft);
            imageCenter.AbsDiff(imageRight, diffUpRightDownLeft);
            imageCenter.AbsDiff(imageLeft, diffDownLeftUpRight);
            

            IplImage addTemp1 = new IplImage(imageCenter.Size, imageCenter.Depth, imageCenter.NChannels);
            IplImage addTemp2 = new IplImage(imageCenter.Size, imageCenter.Depth, imageCenter.NChannels);
            IplImage result = new IplImage(imageCenter.Size, imageCenter.Depth, imageCenter.NChannels);

            // The three half-weighted sums give the mean of the four differences, rounded at each
            // step in the image depth. Example: differences of 10, 10, 0 and 30 give 10 and 15,
            // then 12.5 before rounding.
            diffUpDown.AddWeighted(0.5, diffRightLeft, 0.5, 0.0, addTemp1);
            diffUpRightDownLeft.AddWeighted(0.5, diffDownLeftUpRight, 0.5, 0.0, addTemp2);
            addTemp1.AddWeighted(0.5, addTemp2, 0.5, 0.0, result);

            // Calculate average with given ROI.
            return result.Avg(maskCenter).Val0;
        }
        

        #endregion // Private help methods
    }
}
