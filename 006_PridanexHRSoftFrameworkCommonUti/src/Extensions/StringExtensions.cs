/*
 * Adds a string extension that passes the string to Converter.StringToByteArray and returns that
 * call's byte array as is.
 */
using Pridanex.HRSoft.Framework.Common.Utils.Conversion.BufferToString;

namespace Pridanex.HRSoft.Framework.Common.Utils.Extensions
{
    public static class StringExtensions
    {
        public static byte[] ConvertToByteArray(this string stringToConvert)
        {
            return Converter.StringToByteArray(stringToConvert);
        }
    }
}
