using System;
using System.Collections.Generic;
using System.Linq;

namespace Pridanex.HRSoft.Framework.Common.Utils
{
    /// <summary>
    /// Readable forms of byte buffers for log output.
    /// </summary>
    public static class ByteArrayHelper
    {
        /// <summary>
        /// Two hex digits per byte, separated by spaces, e.g. "01 0A FF".
        /// </summary>
        public static string ByteToHex(IList<byte> data)
        {
            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Two hex digits per byte, separated by dashes, e.g. "01-0A-FF".
        /// </summary>
        public static string GetByteArrayToString(byte[] data)
        {
            return BitConverter.ToString(data);
        }
    }
}
