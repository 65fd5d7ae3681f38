// Stand-in for OpenCvSharp 2.x's IplImage (the C API image with its region of interest), holding an OpenCvSharp4 Mat.
extern alias cv4;
using System;
using System.Drawing;
using System.Linq;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>
    /// An image: width x height pixels of NChannels channels of one BitDepth. While a region of interest is set,
    /// the operations work on that region only; Width, Height and Size stay those of the whole image.
    /// </summary>
    public class IplImage : CvArr
    {
        static IplImage()
        {
            NativeLibrary.Preload();
        }

        private readonly Cv4.Mat mat;
        private CvRect? roi;
        private Cv4.Mat roiMat;

        internal IplImage(Cv4.Mat mat)
        {
            this.mat = mat;
        }

        /// <summary>An image without pixels.</summary>
        public IplImage()
            : this(new Cv4.Mat())
        {
        }

        /// <summary>Loads an image file as a 3-channel 8-bit image.</summary>
        public IplImage(string fileName)
            : this(Load(fileName))
        {
        }

        /// <summary>A new image, all pixels 0.</summary>
        public IplImage(CvSize size, BitDepth depth, int channels)
            : this(size.Width, size.Height, depth, channels)
        {
        }

        /// <summary>A new image, all pixels 0.</summary>
        public IplImage(int width, int height, BitDepth depth, int channels)
            : this(new Cv4.Mat(height, width, Interop.ImageType(depth, channels), new Cv4.Scalar(0)))
        {
        }

        private static Cv4.Mat Load(string fileName)
        {
            Cv4.Mat m = Cv4.Cv2.ImRead(Interop.NativePath(fileName), Cv4.ImreadModes.Color);
            if (m.Empty())
            {
                m.Dispose();
                throw new OpenCvSharpException("Failed to create IplImage: cannot read " + fileName);
            }
            return m;
        }

        internal override Cv4.Mat Arr
        {
            get
            {
                if (roi == null)
                {
                    return mat;
                }
                return roiMat ?? (roiMat = new Cv4.Mat(mat, roi.Value.ToCv4()));
            }
        }

        public int Width
        {
            get { return mat.Cols; }
        }

        public int Height
        {
            get { return mat.Rows; }
        }

        /// <summary>Size of the whole image.</summary>
        public CvSize Size
        {
            get { return new CvSize(mat.Cols, mat.Rows); }
        }

        public BitDepth Depth
        {
            get { return Interop.ToBitDepth(mat.Depth()); }
        }

        public int NChannels
        {
            get { return mat.Channels(); }
        }

        /// <summary>Bits of one channel value.</summary>
        public int Bpp
        {
            get { return (int)Depth & 0xFF; }
        }

        /// <summary>Bytes from one row to the next.</summary>
        public int WidthStep
        {
            get { return (int)mat.Step(); }
        }

        /// <summary>Bytes of all pixel rows.</summary>
        public int ImageSize
        {
            get { return WidthStep * mat.Rows; }
        }

        public unsafe byte* ImageDataPtr
        {
            get { return (byte*)mat.Data.ToPointer(); }
        }

        /// <summary>Copies ImageSize bytes from data into the pixel buffer.</summary>
        public unsafe void CopyPixelData(IntPtr data)
        {
            Buffer.MemoryCopy(data.ToPointer(), mat.Data.ToPointer(), ImageSize, ImageSize);
        }

        /// <summary>Size of the region the operations work on (the ROI, or the whole image).</summary>
        public CvSize GetSize()
        {
            Cv4.Mat a = Arr;
            return new CvSize(a.Cols, a.Rows);
        }

        #region Region of interest

        public CvRect ROI
        {
            get { return GetROI(); }
            set { SetROI(value); }
        }

        public CvRect GetROI()
        {
            return roi ?? new CvRect(0, 0, Width, Height);
        }

        /// <summary>Sets the region of interest, clipped to the image.</summary>
        public void SetROI(CvRect rect)
        {
            int x = Math.Max(rect.X, 0);
            int y = Math.Max(rect.Y, 0);
            int right = Math.Min(rect.X + rect.Width, Width);
            int bottom = Math.Min(rect.Y + rect.Height, Height);
            DropRoiMat();
            roi = new CvRect(x, y, Math.Max(right - x, 0), Math.Max(bottom - y, 0));
        }

        public void ResetROI()
        {
            DropRoiMat();
            roi = null;
        }

        private void DropRoiMat()
        {
            if (roiMat != null)
            {
                roiMat.Dispose();
                roiMat = null;
            }
        }

        #endregion

        /// <summary>A deep copy, with the same region of interest.</summary>
        public IplImage Clone()
        {
            return new IplImage(mat.Clone()) { roi = roi };
        }

        /// <summary>A new image holding a copy of rect (in whole-image coordinates).</summary>
        public IplImage GetSubImage(CvRect rect)
        {
            return Interop.Run(() =>
            {
                using (var part = new Cv4.Mat(mat, rect.ToCv4()))
                {
                    return new IplImage(part.Clone());
                }
            });
        }

        /// <summary>The channels of the region of interest as single-channel images.</summary>
        public IplImage[] Split()
        {
            return Cv4.Cv2.Split(Arr).Select(m => new IplImage(m)).ToArray();
        }

        public Bitmap ToBitmap()
        {
            return BitmapConverter.ToBitmap(this);
        }

        /// <summary>Frees the pixels; the image is then empty.</summary>
        public void ReleaseData()
        {
            DropRoiMat();
            roi = null;
            mat.Release();
        }

        public override void Dispose()
        {
            DropRoiMat();
            mat.Dispose();
        }
    }
}
