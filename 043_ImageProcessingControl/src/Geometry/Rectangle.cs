using System;

namespace ImageProcessingControl.Geometry
{
    /// <summary>
    /// definition for a two dimensional rectangle
    /// </summary>
    public struct Rectangle : IEquatable<Rectangle>
    {
        private readonly double _top;
        private readonly double _left;
        private readonly double _bottom;
        private readonly double _right;

        #region Constructors

        /// <summary>
        /// Creates a rectangle from two given points.
        /// </summary>
        /// <param name="firstPoint">first Point</param>
        /// <param name="secondPoint">second Point</param>
        public Rectangle(Point firstPoint, Point secondPoint)
        {
            // Point order does not matter, because Top <= Bottom and Left <= Right always hold.
            // For example, (5,1) and (2,4) give left 2, right 5, top 1 and bottom 4.
            _top = Math.Min(firstPoint.Y, secondPoint.Y);
            _right = Math.Max(firstPoint.X, secondPoint.X);
            _bottom = Math.Max(firstPoint.Y, secondPoint.Y);
            _left = Math.Min(firstPoint.X, secondPoint.X);
        }

        /// <summary>
        /// Creates a rectangle with top-left point at (<paramref name="left"/>, <paramref name="top"/>)
        /// and bottom-right point at (<paramref name="right"/>, <paramref name="bottom"/>)
        /// </summary>
        public Rectangle(double top, double left, double bottom, double right)
        {
            // The argument order is top, left, bottom, right. Swapped pairs are normalized the
            // same way, so Size is never negative.
            _top = Math.Min(top, bottom);
            _left = Math.Min(left, right);
            _bottom = Math.Max(top, bottom);
            _right = Math.Max(left, right);
        }
        
        /// <summary>
        /// Creates a rectangle with center point at (<paramref name="center"/>.X, <paramref name="center"/>.Y)
        /// and size (<paramref name="size"/>.Width, <paramref name="size"/>.Height)
        /// </summary>
        public Rectangle(Point center, Size size) : 
            this(center.Y - 0.5 * size.Height, center.X - 0.5 * size.Width,
                 center.Y + 0.5 * size.Height, center.X + 0.5 * size.Width){}

        #endregion

        /// <summary>
        /// Gets the center <see cref="Point"/> of the <see cref="Rectangle"/>.
        /// </summary>
        public Point Center
        {
            // Halving each edge first keeps the result finite when both edges are near
            // double.MaxValue, where left + right would overflow. For example, left 2 and right 6
            // give x 4.
            get { return new Point(0.5*_left + 0.5*_right, 0.5*_top + 0.5*_bottom); }
        }

        /// <summary>
        /// Get the top-left <see cref="Point"/> of the <see cref="Rectangle"/>.
        /// </summary>
        public Point TopLeft
        {
            get { return new Point(_left, _top); }
        }

        /// <summary>
        /// Get the bottom-right <see cref="Point"/> of the <see cref="Rectangle"/>.
        /// </summary>
        public Point BottomRight
        {
            get { return new Point(_right, _bottom); }
        }

        /// <summary>
        /// Get the top-right <see cref="Point"/> of the <see cref="Rectangle"/>.
        /// </summary>
        public Point TopRight
        {
            get { return new Point(_right, _top);}
        }

        /// <summary>
        /// Get the bottom-left <see cref="Point"/> of the <see cref="Rectangle"/>.
        /// </summary>
        public Point BottomLeft
        {
            get { return new Point(_left, _bottom); }
        }

        /// <summary>
        /// Gets the <see cref="Size"/> of the <see cref="Rectangle"/>
        /// </summary>
        public Size Size
        {
            // Both components are at least 0 because of the normalization. For example, left 2 and
            // right 5 give a width of 3.
            get { return new Size(_right - _left, _bottom - _top); }
        }

        /// <summary>
        /// Gets the y-coordinnate of the top edge of this <see cref="Rectangle"/>.
        /// </summary>
        public double Top
        {
            get { return _top; }
        }

        /// <summary>
        /// Gets the y-coordinnate of the bottom edge of this <see cref="Rectangle"/>.
        /// </summary>
        public double Bottom
        {
            get { return _bottom; }
        }

        /// <summary>
        /// Gets the x-coordinnate of the left edge of this <see cref="Rectangle"/>.
        /// </summary>
        public double Left
        {
            get { return _left; }
        }

        /// <summary>
        /// Gets the x-coordinnate of the right edge of this <see cref="Rectangle"/>.
        /// </summary>
        public double Right
        {
            get { return _right; }
        }

        /// <summary>
        /// Equalitymethod just compair the actual values with a 
        /// tolerance of 0.01 percent. NOT the memory space!
        /// </summary>
        public bool Equals(Rectangle other)
        {
            // Each edge gets its own relative tolerance. Right values of 1000 and 1000.05 are
            // equal (tolerance 0.1), but left values of 0 and 1e-9 are not, since the tolerance
            // there is tiny. Two rectangles can differ in absolute terms mainly at edges near 0.
            var absoluteToleranceTop    = Math.Max(Math.Abs(_top)       ,Math.Abs(other._top    ))*0.0001;
            var absoluteToleranceLeft   = Math.Max(Math.Abs(_left)      ,Math.Abs(other._left   ))*0.0001;
            var absoluteToleranceBottom = Math.Max(Math.Abs(_bottom)    ,Math.Abs(other._bottom ))*0.0001;
            var absoluteToleranceRight  = Math.Max(Math.Abs(_right)     ,Math.Abs(other._right  ))*0.0001;
            return ((Math.Abs(_top - other._top)        <= absoluteToleranceTop)    &&
                    (Math.Abs(_left - other._left)      <= absoluteToleranceLeft )  &&
                    (Math.Abs(_bottom - other._bottom)  <= absoluteToleranceBottom) &&
                    (Math.Abs(_right - other._right)    <= absoluteToleranceRight));
        }
    }
}
