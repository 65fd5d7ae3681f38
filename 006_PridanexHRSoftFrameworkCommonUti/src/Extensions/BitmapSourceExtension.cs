/*
 * Writes a WPF bitmap to disk as a single-frame JPEG, creating the file at the given path or
 * overwriting one that is already there.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Pridanex.HRSoft.Framework.Common.Utils.Extensions
{
    public static class BitmapSourceExtension
    {
        public static void Save(this BitmapSource bmp, string path)
        {
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                new JpegBitmapEncoder {Frames = {BitmapFrame.Create(bmp)}}.Save(fileStream);
            }
        }
    }
}
