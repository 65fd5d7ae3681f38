/*
 * Immutable two-dimensional size whose equality uses a relative tolerance instead of exact double
 * comparison.
 */
using System;

namespace ImageProcessingControl.Geometry
{
    public struct Size : IEquatable<Size>
    {
        private readonly double _width;
        private readonly double _height;

        public Size(double width, double height)
        {
            _width = width;
            _height = height;
        }

        public double Width
        {
            get { return _width; }
        }

        public double Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Each dimension may differ by 0.01 percent of the larger magnitude: 100 and 100.005 match
        /// (tolerance 0.0100005), but 0 only matches exactly 0, since the tolerance is then zero.
        /// </summary>
        public bool Equals(Size other)
        {
            var absoluteToleranceWidth = Math.Max(Math.Abs(_width), Math.Abs(other._width))*0.0001;
            var absoluteToleranceHeight = Math.Max(Math.Abs(_height), Math.Abs(other._height))*0.0001;
            return ((Math.Abs(_width - other._width) <= absoluteToleranceWidth) && (Math.Abs(_height - other._height) <= absoluteToleranceHeight));
        }
    }
}
