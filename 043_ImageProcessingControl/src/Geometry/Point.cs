using System;

namespace ImageProcessingControl.Geometry
{
    /// <summary>
    /// a struct to definee a 2 dimensional point.
    /// </summary>
    public struct Point : IEquatable<Point>
    {
        private readonly double _x;
        private readonly double _y;

        public Point(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Gets the x-coordinate of this point.
        /// </summary>
        public double X
        {
            get { return _x; }
        }

        /// <summary>
        /// Gets the y-coordinate of this point.
        /// </summary>
        public double Y
        {
            get { return _y; }
        }
        

        /// <summary>
        /// Equalitymethod just compair the actual values with a tolerance of 0.01 percent. 
        /// NOT the memory space!
        /// </summary>
        public bool Equals(Point other)
        {
            // Tolerance is 0.01 percent of the larger magnitude per axis. For example, 10000 and
            // 10000.5 give a tolerance of 1.0, so they are equal. At 0 the tolerance is 0, so only
            // an exact 0 matches.
            var absoluteToleranceX = Math.Max(Math.Abs(_x), Math.Abs(other._x))*0.0001;
            var absoluteToleranceY = Math.Max(Math.Abs(_y), Math.Abs(other._y))*0.0001;
            return ((Math.Abs(_x - other._x) <= absoluteToleranceX) && (Math.Abs(_y - other._y) <= absoluteToleranceY));
        }
    }
}
