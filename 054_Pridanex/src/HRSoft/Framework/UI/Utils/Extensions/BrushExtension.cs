/*
 * Picks black or white as a contrast color for a gradient brush. It averages the red, green and
 * blue of the gradient stops and passes that average color to the Color contrast extension.
 */
using System.Windows.Media;

namespace Pridanex.HRSoft.Framework.UI.Utils.Extensions
{
    public static class BrushExtension
    {
        /// <summary>
        ///     Gets the contrast.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns>Contrast color</returns>
        public static Color GetContrast(this GradientBrush c)
        {
            double greenSum = 0;
            double redSum = 0;
            double blueSum = 0;
            foreach (var gs in c.GradientStops)
            {
                greenSum += gs.Color.G;
                redSum += gs.Color.R;
                blueSum += gs.Color.B;
            } 
            // Averages are truncated. One white stop and one black stop give 127 per channel, a
            // brightness of 127, and therefore White.
            return new Color()
                {
                    R = (byte)(redSum / c.GradientStops.Count),
                    G = (byte)(greenSum / c.GradientStops.Count),
                    B = (byte)(blueSum / c.GradientStops.Count)
                }.GetContrast();
        }
    }
}
