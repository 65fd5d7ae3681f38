// Stand-in for OpenCvSharp 2.x's CvHistogram (dense histograms of the C API), computed by OpenCvSharp4's Cv2.CalcHist.
extern alias cv4;
using System;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>A dense histogram; without ranges the bins divide [0, 256) evenly.</summary>
    public class CvHistogram : IDisposable
    {
        static CvHistogram()
        {
            NativeLibrary.Preload();
        }

        private readonly int[] sizes;
        private readonly float[][] ranges;
        private readonly bool uniform;
        private readonly CvMat bins;

        public CvHistogram(int[] sizes, HistogramFormat type, float[][] ranges = null, bool uniform = true)
        {
            this.sizes = (int[])sizes.Clone();
            this.uniform = uniform;
            if (ranges == null)
            {
                ranges = new float[sizes.Length][];
                for (int i = 0; i < sizes.Length; i++)
                {
                    ranges[i] = new float[] { 0, 256 };
                }
            }
            this.ranges = ranges;
            bins = new CvMat(new Cv4.Mat(sizes, Cv4.MatType.CV_32FC1, new Cv4.Scalar(0)));
        }

        /// <summary>The bin counts.</summary>
        public CvArr Bins
        {
            get { return bins; }
        }

        /// <summary>Counts the pixels of the image (one channel per histogram dimension); accumulate adds to the counts.</summary>
        public void Calc(IplImage image, bool accumulate = false)
        {
            CalcArr(image, accumulate);
        }

        /// <summary>Counts the values of arr (one channel per histogram dimension); accumulate adds to the counts.</summary>
        public void CalcArr(CvArr arr, bool accumulate = false)
        {
            var channels = new int[sizes.Length];
            for (int i = 0; i < channels.Length; i++)
            {
                channels[i] = i;
            }
            Cv4.Cv2.CalcHist(new[] { arr.Arr }, channels, null, bins.Arr, sizes.Length, sizes, ranges, uniform, accumulate);
        }

        /// <summary>Count of bin idx0 of a one-dimensional histogram.</summary>
        public float QueryValue1D(int idx0)
        {
            return bins.Arr.At<float>(idx0);
        }

        /// <summary>The smallest and largest bin count.</summary>
        public void GetMinMaxValue(out float minValue, out float maxValue)
        {
            double min, max;
            Cv4.Cv2.MinMaxIdx(bins.Arr, out min, out max);
            minValue = (float)min;
            maxValue = (float)max;
        }

        public void Dispose()
        {
            bins.Dispose();
        }
    }
}
