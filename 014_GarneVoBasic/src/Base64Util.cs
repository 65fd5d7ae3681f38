/*
 * Converts whole files to and from Base64 text, holding the full content in memory in both
 * directions.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace GarneVo.Basic {
  public static class Base64Util {
    public static string FileToBase64(string filepath) {
      var imageArray = File.ReadAllBytes(filepath);
      return Convert.ToBase64String(imageArray);
    }

    /// <summary>
    /// Invalid Base64 throws before the output file is opened; an existing file is overwritten, and
    /// true is returned whenever no exception occurs.
    /// </summary>
    public static bool Base64ToFile(string base64String, string outfile) {
      var bytes = Convert.FromBase64String(base64String);
      var ms = new MemoryStream(bytes, 0, bytes.Length);
      using (var fs = new FileStream(outfile , FileMode.Create, FileAccess.Write)) {
        var blob = new byte[ms.Length];
        ms.Read(blob, 0, (int)ms.Length);
        fs.Write(blob, 0, blob.Length);
        ms.Close();
      }
      return true;
    }
  }
}
