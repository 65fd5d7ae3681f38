// Stand-in for OpenCvSharp 2.x's BitmapConverter: copies pixels between System.Drawing bitmaps and IplImage.
extern alias cv4;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    public static class BitmapConverter
    {
        static BitmapConverter()
        {
            NativeLibrary.Preload();
        }

        /// <summary>
        /// An 8-bit image of the bitmap: 24 bpp and 32 bpp without alpha give 3 channels (B, G, R), 32 bpp with alpha 4 channels
        /// (B, G, R, A), 8 bpp indexed and 1 bpp one channel (the palette's gray value).
        /// </summary>
        public static IplImage ToIplImage(Bitmap src)
        {
            int width = src.Width, height = src.Height;
            var rect = new Rectangle(0, 0, width, height);
            switch (src.PixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                    return CopyRows(src, rect, PixelFormat.Format24bppRgb, 3, 3);
                case PixelFormat.Format32bppRgb:
                    return CopyRows(src, rect, PixelFormat.Format32bppRgb, 4, 3);
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                    return CopyRows(src, rect, PixelFormat.Format32bppArgb, 4, 4);
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format1bppIndexed:
                {
                    var image = new IplImage(width, height, BitDepth.U8, 1);
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            Color c = src.GetPixel(x, y);
                            image.Set2D(y, x, new CvScalar((c.R + c.G + c.B) / 3.0));
                        }
                    }
                    return image;
                }
                default:
                    using (Bitmap converted = To24Bpp(src))
                    {
                        return CopyRows(converted, rect, PixelFormat.Format24bppRgb, 3, 3);
                    }
            }
        }

        /// <summary>A bitmap of an 8-bit image (its region of interest): 1 channel gives 8 bpp gray, 3 channels 24 bpp, 4 channels 32 bpp ARGB.</summary>
        public static Bitmap ToBitmap(IplImage src)
        {
            Cv4.Mat m = src.Arr;
            if (m.Depth() != Cv4.MatType.CV_8U)
            {
                throw new ArgumentException("Only 8-bit images can be converted to a Bitmap");
            }
            PixelFormat format;
            switch (m.Channels())
            {
                case 1: format = PixelFormat.Format8bppIndexed; break;
                case 3: format = PixelFormat.Format24bppRgb; break;
                case 4: format = PixelFormat.Format32bppArgb; break;
                default: throw new ArgumentException("Images with " + m.Channels() + " channels cannot be converted to a Bitmap");
            }
            var bitmap = new Bitmap(m.Cols, m.Rows, format);
            if (format == PixelFormat.Format8bppIndexed)
            {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                bitmap.Palette = palette;
            }
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, m.Cols, m.Rows), ImageLockMode.WriteOnly, format);
            try
            {
                int rowBytes = m.Cols * m.Channels();
                int rows = m.Rows;
                unsafe
                {
                    for (int y = 0; y < rows; y++)
                    {
                        Buffer.MemoryCopy(m.Ptr(y).ToPointer(), (byte*)data.Scan0.ToPointer() + (long)y * data.Stride, rowBytes, rowBytes);
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        private static IplImage CopyRows(Bitmap src, Rectangle rect, PixelFormat lockFormat, int srcBytesPerPixel, int channels)
        {
            var image = new IplImage(rect.Width, rect.Height, BitDepth.U8, channels);
            Cv4.Mat m = image.Arr;
            BitmapData data = src.LockBits(rect, ImageLockMode.ReadOnly, lockFormat);
            try
            {
                unsafe
                {
                    for (int y = 0; y < rect.Height; y++)
                    {
                        byte* s = (byte*)data.Scan0.ToPointer() + (long)y * data.Stride;
                        byte* d = (byte*)m.Ptr(y).ToPointer();
                        if (srcBytesPerPixel == channels)
                        {
                            Buffer.MemoryCopy(s, d, rect.Width * channels, rect.Width * channels);
                        }
                        else
                        {
                            for (int x = 0; x < rect.Width; x++)
                            {
                                d[x * 3] = s[x * 4];
                                d[x * 3 + 1] = s[x * 4 + 1];
                                d[x * 3 + 2] = s[x * 4 + 2];
                            }
                        }
                    }
                }
            }
            finally
            {
                src.UnlockBits(data);
            }
            return image;
        }

        private static Bitmap To24Bpp(Bitmap src)
        {
            var copy = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(copy))
            {
                g.DrawImage(src, new Rectangle(0, 0, src.Width, src.Height));
            }
            return copy;
        }
    }
}
