/*
 * Holds a value range clamped from above: MaxValue never exceeds Maximum, and MinValue never
 * exceeds MaxValue.
 */
using System;

namespace DorviTro.Data.Imaging {

    public struct ScaleImage {
        public int MaxValue;
        public int MinValue;
        public int Maximum;

        public ScaleImage(int minValue, int maxValue, int maximum) {
            Maximum = maximum;
            MaxValue = Math.Min(Maximum, maxValue);
            // For example, (300, 400, 255) gives MaxValue 255 and MinValue 255; lower bounds are
            // not clamped.
            MinValue = Math.Min(MaxValue, minValue);
        }

        public ScaleImage(ScaleImage scale, int maximum) {
            Maximum = maximum;
            MaxValue = Math.Min(Maximum, scale.MaxValue);
            MinValue = Math.Min(MaxValue, scale.MinValue);
        }
    }
}
