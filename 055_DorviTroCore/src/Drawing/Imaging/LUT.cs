/*
 * Builds three 256-entry colour tables once, in the static constructor, for mapping byte
 * intensities to colours: a gray ramp, a temperature scale and a rainbow.
 */
using System;
using System.Drawing;

namespace DorviTro.Core.Drawing.Imaging
{
    public static class LUT
    {
        private static Color[] gray = new Color[256];
        private static Color[] temperature = new Color[256];
        private static Color[] rainbow = new Color[256];

        /// <summary>
        /// Temperature ramps red over 0 to 85, then green, then blue, at three steps per index. For
        /// example, i = 100 gives (255, 45, 0).
        /// </summary>
        static LUT()
        {
            // create LUTs
            for (int i = 0; i < gray.Length; i++)
            {
                gray[i] = Color.FromArgb(i, i, i);

                int r = Math.Min(3 * i, 255);
                int g = Math.Min(Math.Max(0, 3 * (i - 85)), 255);
                int b = Math.Min(Math.Max(0, 3 * (i - 170)), 255);
                temperature[i] = Color.FromArgb(r, g, b);

                // Splits the range into bands of 51. For example, i = 60 is in band 1 and gives r
                // = 5*(102-60) = 210 with green at 255. i = 255 falls into the default case and
                // gives (255, 0, 255).
                switch (i / 51)
                {
                    case 0:
                        r = 255;
                        g = Math.Min(5 * i, 255);
                        b = 0;
                        break;
                    case 1:
                        r = Math.Min(5 * (102 - i), 255);
                        g = 255;
                        b = 0;
                        break;
                    case 2:
                        r = 0;
                        g = 255;
                        b = Math.Min(5 * (i - 102), 255);
                        break;
                    case 3:
                        r = 0;
                        g = Math.Min(5 * (204 - i), 255);
                        b = 255;
                        break;
                    default:
                        r = Math.Min(5 * (i - 204), 255);
                        g = 0;
                        b = 255;
                        break;
                }
                rainbow[i] = Color.FromArgb(r, g, b);
            }
        }

        /// <summary>
        /// Returns the shared array itself, so a caller that writes into it changes the table for
        /// every user.
        /// </summary>
        public static Color[] Gray
        {
            get
            {
                return gray;
            }
        }

        public static Color[] Temperature
        {
            get
            {
                return temperature;
            }
        }

        public static Color[] Rainbow
        {
            get
            {
                return rainbow;
            }
        }
    }
}
