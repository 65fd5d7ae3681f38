/*
 * Formats strings with the invariant culture, so numbers and dates come out the same whatever the
 * thread's current culture.
 */
using System.Globalization;

namespace DorviTro.Core.ExtensionMethods
{
    public static class StringExtensions
    {
        /// <summary>
        /// string.Format with the invariant culture.
        /// </summary>
        public static string FormatInvariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
