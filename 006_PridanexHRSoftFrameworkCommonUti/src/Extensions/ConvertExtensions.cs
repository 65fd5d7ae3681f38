/*
 * Converts between bytes and strings with the ASCII encoding in both directions; the list
 * overloads copy their bytes into an array before decoding them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pridanex.HRSoft.Framework.Common.Utils.Extensions
{
    public static class ConvertExtensions
    {
        public static string ToAscii(this byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }

        public static string ToAscii(this List<byte> data)
        {
            return Encoding.ASCII.GetString(data.ToArray());
        }

        public static string ToAscii(this IList<byte> data)
        {
            return Encoding.ASCII.GetString(data.ToArray());
        }

        /// <summary>
        /// Characters outside ASCII are encoded as '?', and the result is a plain byte array typed
        /// as IList&lt;byte&gt;.
        /// </summary>
        public static IList<byte> ToBytes(this string data)
        {
            return Encoding.ASCII.GetBytes(data);
        }
    }
}
