using System;
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.Utils.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>
        ///     Gets the brightness.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns>Brightness as int</returns>
        public static int GetBrightness(this Color c)
        {
            // Weighted perceived brightness. The weights sum to 1, so a grey of value v gives v
            // and the result stays within 0 to 255.
            return (int)Math.Sqrt(c.R * c.R * .241 + c.G * c.G * .691 + c.B * c.B * .068);
        }

        /// <summary>
        ///     Gets the contrast.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns>Contrast color</returns>
        public static Color GetContrast(this Color c)
        {
            // Brightness above 130 gets black, and 130 or below gets white.
            return c.GetBrightness() > 130 ? Colors.Black : Colors.White;
        }
    }
}
