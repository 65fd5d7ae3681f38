/*
 * Picks, from a list of images of one component, the first one where the component area shows a
 * clear peak of fully saturated pixels, and reports that image, its index and a light value
 * derived from the index. OnExecute gets a single-channel mask from CreateMask, which uses the
 * supplied InputMask or else fills the InputRoi box. It then runs EvaluateHistogram on each image
 * in list order and stops at the first one that passes. EvaluateHistogram blanks everything
 * outside the mask, takes a 256-bin grey histogram, smooths it and checks whether the
 * highest-intensity local maximum sits at 255 with enough weight. Inputs and outputs are named
 * data items on the base class, so OnInitInstance must register them before the typed properties
 * are read.
 */
using System;
using System.Collections.Generic;
using DorviTro.Algorithms;
using OpenCvSharp;

namespace HR600Algorithm
{
    public class FindBestIlluminatedComponentImageAlgorithm : Algorithm
    {
        /// <summary>
        /// Defaults are stored in the base dictionary under the same keys as ParameterNames. The
        /// getters unbox with direct casts, so a stored value must keep its registered type (bool
        /// or int), or reading it throws.
        /// </summary>
        public class FindBestIlluminatedComponentImageAlgorithmParameters : AlgorithmParameters
        {
            public FindBestIlluminatedComponentImageAlgorithmParameters()
            {
                Parameters.Add("Activated", true);
                Parameters.Add("StartLightValue", 1);
                Parameters.Add("EndLightValue", 10);
                Parameters.Add("MinimumNumberOfOverexposedPixels", 10);
                Parameters.Add("SmoothingNeighbors", 4);
                Parameters.Add("SmoothingIterations", 3);
            }

            public bool Activated
            {
                get { return (bool)Parameters["Activated"]; }
                set { UpdateParameter("Activated", value); }
            }

            public int StartLightValue
            {
                get { return (int)Parameters["StartLightValue"]; }
                set { UpdateParameter("StartLightValue", value); }
            }

            public int EndLightValue
            {
                get { return (int)Parameters["EndLightValue"]; }
                set { UpdateParameter("EndLightValue", value); }
            }

            public int MinimumNumberOfOverexposedPixels
            {
                get { return (int)Parameters["MinimumNumberOfOverexposedPixels"]; }
                set { UpdateParameter("MinimumNumberOfOverexposedPixels", value); }
            }

            public int SmoothingNeighbors
            {
                get { return (int)Parameters["SmoothingNeighbors"]; }
                set { UpdateParameter("SmoothingNeighbors", value); }
            }

            public int SmoothingIterations
            {
                get { return (int)Parameters["SmoothingIterations"]; }
                set { UpdateParameter("SmoothingIterations", value); }
            }
        }

        /// <summary>
        /// These keys both register the data items in OnInitInstance and look them up in the
        /// properties below, so both uses must stay identical.
        /// </summary>
        protected struct DataNames
        {
            public const string InputImages = "InputImages";
            public const string InputRoi = "InputRoi";
            public const string InputMask = "InputMask";
            public const string OutputBestImageIndex = "OutputBestImageIndex";
            public const string OutputBestImage = "OutputBestImage";
            public const string OutputBestLightValue = "OutputBestLightValue";
        }

        public struct ParameterNames
        {
            public const string Activated = "Activated";
            public const string StartLightValue = "StartLightValue";
            public const string EndLightValue = "EndLightValue";
            public const string MinimumNumberOfOverexposedPixels = "MinimumNumberOfOverexposedPixels";
            public const string SmoothingNeighbors = "SmoothingNeighbors";
            public const string SmoothingIterations = "SmoothingIterations";
        }


        public FindBestIlluminatedComponentImageAlgorithmParameters Parameters { get { return parameters; } }

        private FindBestIlluminatedComponentImageAlgorithmParameters parameters = new FindBestIlluminatedComponentImageAlgorithmParameters();

        public List<IplImage> InputImages
        {
            // The `as` cast yields null instead of throwing if the stored item is not a
            // List<IplImage>.
            get { return Data.Inputs[DataNames.InputImages].Item as List<IplImage>; }
            set { Data.Inputs[DataNames.InputImages].Item = value; }
        }

        public CvBox2D InputRoi
        {
            get { return (CvBox2D)Data.Inputs[DataNames.InputRoi].Item; }
            set { Data.Inputs[DataNames.InputRoi].Item = value; }
        }


        public IplImage InputMask
        {
            get { return (IplImage)Data.Inputs[DataNames.InputMask].Item; }
            set { Data.Inputs[DataNames.InputMask].Item = value; }
        }



        public int OutputBestImageIndex
        {
            get { return (int)Data.Outputs[DataNames.OutputBestImageIndex].Item; }
            private set { Data.Outputs[DataNames.OutputBestImageIndex].Item = value; }
        }

        public IplImage OutputBestImage
        {
            get { return (IplImage)Data.Outputs[DataNames.OutputBestImage].Item; }
            private set { Data.Outputs[DataNames.OutputBestImage].Item = value; }
        }

        public int OutputBestLightValue
        {
            get { return (int)Data.Outputs[DataNames.OutputBestLightValue].Item; }
            private set { Data.Outputs[DataNames.OutputBestLightValue].Item = value; }
        }

        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputImages, new DataItem(typeof(List<IplImage>)));
            Inputs.Add(DataNames.InputRoi, new DataItem(typeof(CvBox2D)));
            Inputs.Add(DataNames.InputMask, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputBestImageIndex, new DataItem(typeof(Int32)));
            Outputs.Add(DataNames.OutputBestImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputBestLightValue, new DataItem(typeof(Int32)));
            // Hands the base class this same parameters instance, so changes made through
            // Parameters are what it sees.
            algorithmParameters = parameters;

        }

        protected override void OnExecute()
        {
            IplImage mask = CreateMask();

            // Starting value used when no image passes the histogram test.
            OutputBestImageIndex = 5;
            for (int i = 0; i < InputImages.Count; i++)
            {
                // Images are tested in list order and the loop breaks on the first pass, so a
                // passing image later in the list is never chosen over an earlier one.
                bool allOk = EvaluateHistogram(InputImages[i], mask);
                if (allOk)
                {
                    OutputBestImageIndex = i;
                    break;
                }
            }
            OutputBestImage = InputImages[OutputBestImageIndex];
            // Image i is treated as taken at light value StartLightValue + i; for example,
            // StartLightValue 1 and chosen index 2 give 3.
            OutputBestLightValue = parameters.StartLightValue + OutputBestImageIndex;

            // Clears the references to the inputs once the outputs are set, so they must be
            // assigned again before the next run.
            InputImages = null;
            InputMask = null;
        }

        private IplImage CreateMask()
        {
            // The cast to object compares the reference itself, bypassing any == operator the
            // image type may define.
            if ((object)InputMask == null)
            {
                // The mask is sized from the first image, so the other images are assumed to share
                // that size when the mask is applied to them.
                IplImage mask = new IplImage(InputImages[0].Size, OpenCvSharp.BitDepth.U8, 1);
                BaseFunctions.DrawFilledBox(mask, InputRoi, new CvScalar(255));
                return mask;
            }
            else
            {
                return InputMask;
            }
        }
        private bool EvaluateHistogram(IplImage image, IplImage mask)
        {

            IplImage imageGrey;
            if (image.NChannels == 1)
            {
                imageGrey = image.Clone();
            }
            else
            {
                imageGrey = new IplImage(image.Size, image.Depth, 1);
                image.CvtColor(imageGrey, OpenCvSharp.ColorConversion.BgrToGray);
            }
            // The inverted mask is 255 outside the region, so Set writes 0 only to pixels outside
            // it. Those pixels all land in bin 0 and leave the bin 255 count unchanged.
            IplImage inverseMask = new IplImage(image.Size, BitDepth.U8, 1);
            mask.Not(inverseMask);
            imageGrey.Set(new CvScalar(0), inverseMask);
            // One bin per 8-bit grey level, so bin 255 counts fully saturated pixels.
            CvHistogram hist = new CvHistogram(new int[] { 256 }, OpenCvSharp.HistogramFormat.Array);
            Cv.CalcHist(imageGrey, hist);
            double[] data = new double[256];

            int i;

            for (i = 0; i < 256; i++)
            {
                data[i] = hist.QueryValue1D(i);
            }
            hist.Dispose();
            inverseMask.Dispose();
            imageGrey.Dispose();

            // Smoothing runs SmoothingIterations times, each over SmoothingNeighbors neighbours.
            // The value later compared with the threshold is therefore the smoothed bin 255 value,
            // not the raw pixel count.
            for (int p = 0; p < parameters.SmoothingIterations; p++)
            {
                data = BaseFunctions.Smooth(data, parameters.SmoothingNeighbors);
            }

            // Only the last local maximum in the list is tested. It passes only if that maximum is
            // at bin 255 and its smoothed value is strictly greater than
            // MinimumNumberOfOverexposedPixels. With the default of 10, a smoothed value of
            // exactly 10 fails.
            List<int> maxima = BaseFunctions.LocalMaxima(data);
            int lastMaxIndex = maxima[maxima.Count - 1];
            if (lastMaxIndex == 255 && data[lastMaxIndex] > parameters.MinimumNumberOfOverexposedPixels)
            {
                return true;
            }
            return false;
        }

    }
}
