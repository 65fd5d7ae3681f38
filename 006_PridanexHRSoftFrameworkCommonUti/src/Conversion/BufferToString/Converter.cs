using System;
using System.Text;

namespace Pridanex.HRSoft.Framework.Common.Utils.Conversion.BufferToString
{
    /// <summary>
    /// Text goes to bytes as UTF-8; a byte buffer (e.g. a password hash) goes to a Base64 string,
    /// which keeps every byte and stores as plain ASCII text.
    /// </summary>
    public static class Converter
    {
        public static byte[] StringToByteArray(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public static string ByteArrayToString(byte[] buffer)
        {
            return Convert.ToBase64String(buffer);
        }
    }
}
