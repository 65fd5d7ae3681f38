// Stand-in for OpenCvSharp 2.x's CvLineIterator: the pixels of an image along a line, found by OpenCvSharp4's LineIterator.
extern alias cv4;
using System.Collections.Generic;
using System.Linq;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>Walks the pixels of a line from pt1 to pt2 (clipped to the image); CurrentPoint gives the pixel value.</summary>
    public class CvLineIterator
    {
        static CvLineIterator()
        {
            NativeLibrary.Preload();
        }

        private readonly IplImage image;
        private readonly List<Cv4.Point> positions;
        private int index;

        public CvLineIterator(IplImage image, CvPoint pt1, CvPoint pt2, PixelConnectivity connectivity = PixelConnectivity.Connectivity8,
            bool leftToRight = false)
        {
            this.image = image;
            using (var it = new Cv4.LineIterator(image.Arr, pt1.ToCv4(), pt2.ToCv4(), (Cv4.PixelConnectivity)(int)connectivity, leftToRight))
            {
                positions = it.Select(p => p.Pos).ToList();
            }
        }

        /// <summary>Number of pixels on the line.</summary>
        public int Count
        {
            get { return positions.Count; }
        }

        /// <summary>Value of the pixel the iterator stands on.</summary>
        public CvScalar CurrentPoint()
        {
            Cv4.Point p = positions[index];
            return image.Get2D(p.Y, p.X);
        }

        public void NextLinePoint()
        {
            index++;
        }
    }
}
