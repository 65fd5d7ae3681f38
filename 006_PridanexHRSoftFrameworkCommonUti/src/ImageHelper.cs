/*
 * Converts images between WPF BitmapSource or BitmapImage objects, GDI+ Bitmaps and byte arrays,
 * and also builds thumbnails and saves images to disk. Every conversion goes through an in-memory
 * encoding. The GDI+ conversions use BMP, and serialisation, thumbnails and saving use PNG;
 * SerializeImage is the shared PNG encoder that CreateThumbnail(BitmapImage) and SaveImageAsync
 * call. Decoded WPF images use BitmapCacheOption.OnLoad so their source stream can be disposed
 * straight away, and are frozen where possible.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using log4net;

namespace Pridanex.HRSoft.Framework.Common.Utils
{
    public static class ImageHelper
    {
        private static readonly ILog Logger =
         LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Encodes the source as a single-frame BMP and loads those bytes through GDI+, so the
        /// result holds its own System.Drawing copy of the pixels.
        /// </summary>
        public static System.Drawing.Bitmap BitmapFromSource(this BitmapSource bitmapsource)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating Bitmap from Bitmapsource");
            }

            System.Drawing.Bitmap bitmap;

            using (var outStream = new MemoryStream())
            {
                var bitmapEncoder = new BmpBitmapEncoder();
                bitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapsource));
                bitmapEncoder.Save(outStream);
                // GDI+ reads from the stream for the bitmap's whole life, so it gets its own copy that stays open.
                bitmap = new System.Drawing.Bitmap(new MemoryStream(outStream.ToArray()));
            }

            return bitmap;
        }

        /// <summary>
        /// Copies the full rectangle from 0,0 to Width by Height, keeping the source's pixel
        /// format.
        /// </summary>
        public static System.Drawing.Bitmap CloneBitmap(System.Drawing.Bitmap bitmap)
        {
            return bitmap.Clone(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), bitmap.PixelFormat);
        }

        /// <summary>
        /// Saves the GDI+ bitmap as BMP in memory and decodes it as a WPF BitmapImage. A null
        /// bitmap throws, while running out of memory or a GDI+ ExternalException is logged and
        /// returns null.
        /// </summary>
        public static BitmapSource CreateBitmapSourceFromBitmap(this System.Drawing.Bitmap bitmap)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating Bitmapsource from Bitmap");
            }

            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap", "Bitmap to convert must not be null");
            }

            var bitmapSource = new BitmapImage();

            using (var ms = new MemoryStream())
            {
                try
                {
                    bitmap.Save(ms, ImageFormat.Bmp);

                    bitmapSource.BeginInit();
                    // Save leaves the stream at its end, so it is rewound before the image reads
                    // it.
                    ms.Seek(0, SeekOrigin.Begin);
                    bitmapSource.StreamSource = ms;
                    // OnLoad makes EndInit read the whole stream now, which is required because
                    // the using block disposes the stream right after.
                    bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapSource.EndInit();

                    // A frozen image is read-only and can be used from threads other than the one
                    // that created it.
                    if (bitmapSource.CanFreeze)
                    {
                        bitmapSource.Freeze();
                    }
    
                    return bitmapSource;
                }
                catch (OutOfMemoryException e)
                {
                    if(Logger.IsErrorEnabled)
                    {
                        Logger.Error("Calling GC.COllect() cause the there is no Memory left", e);
                    }
                    // Forces a collection to release memory before reporting the failure to the
                    // caller as null.
                    GC.Collect();
                    return null;
                }
                catch (System.Runtime.InteropServices.ExternalException e)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error(e);
                    }
                    return null;
                }
            }
        }

        public static BitmapSource CreateThumbnail(BitmapImage image, int width = 100, int height = 100)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating Thumbnail from Bitmap (100x100)");
            }

            if (image == null)
            {
                return null;
            }

            // Only an InvalidOperationException from initialising the thumbnail becomes null; other
            // exceptions propagate.
            var bitmapSource = new BitmapImage();

            try
            {
                bitmapSource.BeginInit();
                bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                // The source is re-encoded to PNG bytes and decoded again, so the thumbnail does
                // not depend on the source's own stream.
                bitmapSource.StreamSource = new MemoryStream(SerializeImage(image));
                // With both decode sizes set, the image is scaled to exactly width by height and
                // its aspect ratio is not kept.
                bitmapSource.DecodePixelWidth = width;
                bitmapSource.DecodePixelHeight = height;
                bitmapSource.EndInit();
                if (bitmapSource.CanFreeze)
                {
                    bitmapSource.Freeze();
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }

            return bitmapSource;
        }

        /// <summary>
        /// Uses the same re-encode and decode steps as the BitmapImage overload, with a default of
        /// 300 by 200. Nothing is caught here, so encoding or decoding failures propagate to the
        /// caller.
        /// </summary>
        public static BitmapSource CreateThumbnail(BitmapFrame image, int width = 300, int height = 200)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating Thumbnail from Bitmap (300x200)");
            }

            var bitmapSource = new BitmapImage();
            var pngBitmapEncoder = new PngBitmapEncoder();
            pngBitmapEncoder.Frames.Add(image);
            using (var ms = new MemoryStream())
            {
                pngBitmapEncoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);

                // Decoding finishes inside the using block because OnLoad reads the stream during
                // EndInit, before ms is disposed.
                bitmapSource.BeginInit();
                bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                bitmapSource.StreamSource = ms;
                bitmapSource.DecodePixelWidth = width;
                bitmapSource.DecodePixelHeight = height;
                bitmapSource.EndInit();
            }

            if (bitmapSource.CanFreeze)
            {
                bitmapSource.Freeze();
            }

            return bitmapSource;
        }

        /// <summary>
        /// Decodes a byte array into a frozen BitmapImage. An InvalidOperationException while
        /// decoding gives null, and other exceptions propagate.
        /// </summary>
        public static BitmapImage DeserializeImage(byte[] serializedImage)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Deserializing BitmapImage");
            }

            BitmapImage image;

            try
            {
                using (var ms = new MemoryStream(serializedImage))
                {
                    ms.Position = 0;
                    image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = ms;
                    image.EndInit();
                }

                if (image.CanFreeze)
                {
                    image.Freeze();
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }

            return image;
        }

        /// <summary>
        /// Writes the image as PNG bytes to path combined with imageName, creating the folder if
        /// needed and overwriting any existing file. Returns false without writing when the image
        /// is null or either string is null or whitespace.
        /// </summary>
        public static async Task<bool> SaveImageAsync(BitmapSource image, string path, string imageName)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Saving image: '" + imageName + "' to path: '" + path + "'");
            }

            if (image == null || string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(imageName))
            {
                return false;
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Freezes the caller's own image in place. Freeze throws InvalidOperationException for
            // an image that cannot be frozen, and that exception reaches the caller.
            image.Freeze();
            // The static type is BitmapSource, so this calls the BitmapSource overload even when a
            // BitmapImage is passed in.
            var imageAsByteArray = SerializeImage(image);

            using (var fileStream = new FileStream(Path.Combine(path, imageName), FileMode.Create))
            {
                // ConfigureAwait(false) lets the method finish without returning to the caller's
                // context, such as the UI thread.
                await fileStream.WriteAsync(imageAsByteArray, 0, imageAsByteArray.Length).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Returns single-frame PNG bytes, or null for a null image. This overload is chosen
        /// whenever the argument's static type is BitmapImage, and it encodes the same way as the
        /// BitmapSource overload.
        /// </summary>
        public static byte[] SerializeImage(BitmapImage image)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Serializing BitmapImage");
            }

            if (image == null)
            {
                return null;
            }

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            byte[] serializedImage;

            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
                serializedImage = ms.ToArray();
            }

            return serializedImage;
        }

        public static byte[] SerializeImage(BitmapSource image)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Serializing BitmapSource");
            }

            if (image == null)
            {
                return null;
            }

            var encoder = new PngBitmapEncoder();
            byte[] serializedImage = null;
            encoder.Frames.Add(BitmapFrame.Create(image));

            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
                serializedImage = ms.ToArray();
            }

            return serializedImage;
        }
    }
}
