// Stand-in for the value types of OpenCvSharp 2.x (CvPoint, CvPoint2D32f/64f, CvPoint3D32f, CvSize, CvSize2D32f, CvRect, CvBox2D, CvScalar, CvColor, CvMoments, CvLineSegmentPoint, CvCircleSegment).
extern alias cv4;
using System;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>Integer point (x, y).</summary>
    [Serializable]
    public struct CvPoint
    {
        public int X;
        public int Y;

        public CvPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>Euclidean distance to another point.</summary>
        public double DistanceTo(CvPoint p)
        {
            double dx = X - p.X, dy = Y - p.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static CvPoint operator +(CvPoint a, CvPoint b)
        {
            return new CvPoint(a.X + b.X, a.Y + b.Y);
        }

        public static CvPoint operator -(CvPoint a, CvPoint b)
        {
            return new CvPoint(a.X - b.X, a.Y - b.Y);
        }

        public static bool operator ==(CvPoint a, CvPoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(CvPoint a, CvPoint b)
        {
            return !(a == b);
        }

        /// <summary>Rounds to the nearest pixel, as cvPointFrom32f does.</summary>
        public static implicit operator CvPoint(CvPoint2D32f p)
        {
            return new CvPoint(Interop.Round(p.X), Interop.Round(p.Y));
        }

        public override bool Equals(object obj)
        {
            return obj is CvPoint && this == (CvPoint)obj;
        }

        public override int GetHashCode()
        {
            return X ^ (Y << 16);
        }

        public override string ToString()
        {
            return string.Format("CvPoint (x:{0} y:{1})", X, Y);
        }

        internal Cv4.Point ToCv4()
        {
            return new Cv4.Point(X, Y);
        }

        internal static CvPoint From(Cv4.Point p)
        {
            return new CvPoint(p.X, p.Y);
        }
    }

    /// <summary>Single precision point (x, y).</summary>
    [Serializable]
    public struct CvPoint2D32f
    {
        public float X;
        public float Y;

        public CvPoint2D32f(double x, double y)
        {
            X = (float)x;
            Y = (float)y;
        }

        public static explicit operator CvPoint2D32f(CvPoint2D64f p)
        {
            return new CvPoint2D32f(p.X, p.Y);
        }

        public static CvPoint2D32f operator +(CvPoint2D32f a, CvPoint2D32f b)
        {
            return new CvPoint2D32f(a.X + b.X, a.Y + b.Y);
        }

        public static CvPoint2D32f operator -(CvPoint2D32f a, CvPoint2D32f b)
        {
            return new CvPoint2D32f(a.X - b.X, a.Y - b.Y);
        }

        public static CvPoint2D32f operator *(CvPoint2D32f p, float scale)
        {
            return new CvPoint2D32f(p.X * scale, p.Y * scale);
        }

        public static bool operator ==(CvPoint2D32f a, CvPoint2D32f b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(CvPoint2D32f a, CvPoint2D32f b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is CvPoint2D32f && this == (CvPoint2D32f)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 7);
        }

        public override string ToString()
        {
            return string.Format("CvPoint2D32f (x:{0} y:{1})", X, Y);
        }

        internal Cv4.Point2f ToCv4()
        {
            return new Cv4.Point2f(X, Y);
        }

        internal static CvPoint2D32f From(Cv4.Point2f p)
        {
            return new CvPoint2D32f(p.X, p.Y);
        }
    }

    /// <summary>Double precision point (x, y).</summary>
    [Serializable]
    public struct CvPoint2D64f
    {
        public double X;
        public double Y;

        public CvPoint2D64f(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator CvPoint2D64f(CvPoint2D32f p)
        {
            return new CvPoint2D64f(p.X, p.Y);
        }

        public static bool operator ==(CvPoint2D64f a, CvPoint2D64f b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(CvPoint2D64f a, CvPoint2D64f b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is CvPoint2D64f && this == (CvPoint2D64f)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 7);
        }

        public override string ToString()
        {
            return string.Format("CvPoint2D64f (x:{0} y:{1})", X, Y);
        }
    }

    /// <summary>Single precision 3D point.</summary>
    [Serializable]
    public struct CvPoint3D32f
    {
        /// <summary>
        /// This stub declares no constructor, unlike OpenCvSharp 2.x, whose CvPoint3D32f has one
        /// taking x, y and z. Here the only way to set a point is to assign the fields or use an
        /// object initialiser, and a default value is (0, 0, 0).
        /// </summary>
        public float X;
        public float Y;
        public float Z;

    }

    /// <summary>Integer size.</summary>
    [Serializable]
    public struct CvSize
    {
        public int Width;
        public int Height;

        public CvSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Rounds to whole pixels.</summary>
        public static implicit operator CvSize(CvSize2D32f s)
        {
            return new CvSize(Interop.Round(s.Width), Interop.Round(s.Height));
        }

        public static bool operator ==(CvSize a, CvSize b)
        {
            return a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(CvSize a, CvSize b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is CvSize && this == (CvSize)obj;
        }

        public override int GetHashCode()
        {
            return Width ^ (Height << 16);
        }

        public override string ToString()
        {
            return string.Format("CvSize (width:{0} height:{1})", Width, Height);
        }

        internal Cv4.Size ToCv4()
        {
            return new Cv4.Size(Width, Height);
        }
    }

    /// <summary>Single precision size.</summary>
    [Serializable]
    public struct CvSize2D32f
    {
        public float Width;
        public float Height;

        public CvSize2D32f(double width, double height)
        {
            Width = (float)width;
            Height = (float)height;
        }

        public static implicit operator CvSize2D32f(CvSize s)
        {
            return new CvSize2D32f(s.Width, s.Height);
        }

        public override string ToString()
        {
            return string.Format("CvSize2D32f (width:{0} height:{1})", Width, Height);
        }
    }

    /// <summary>
    /// Integer rectangle. Left and Top move the rectangle (they are X and Y); Right and Bottom are the
    /// last column and row inside it, and setting them changes Width and Height.
    /// </summary>
    [Serializable]
    public struct CvRect
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public CvRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public CvRect(CvPoint location, CvSize size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public int Left
        {
            get { return X; }
            set { X = value; }
        }

        public int Top
        {
            get { return Y; }
            set { Y = value; }
        }

        public int Right
        {
            get { return X + Width - 1; }
            set { Width = value - X + 1; }
        }

        public int Bottom
        {
            get { return Y + Height - 1; }
            set { Height = value - Y + 1; }
        }

        public CvSize Size
        {
            get { return new CvSize(Width, Height); }
        }

        public CvPoint TopLeft
        {
            get { return new CvPoint(X, Y); }
        }

        public static bool operator ==(CvRect a, CvRect b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(CvRect a, CvRect b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is CvRect && this == (CvRect)obj;
        }

        public override int GetHashCode()
        {
            return X ^ (Y << 8) ^ (Width << 16) ^ (Height << 24);
        }

        public override string ToString()
        {
            return string.Format("CvRect (x:{0} y:{1} width:{2} height:{3})", X, Y, Width, Height);
        }

        internal Cv4.Rect ToCv4()
        {
            return new Cv4.Rect(X, Y, Width, Height);
        }

        internal static CvRect From(Cv4.Rect r)
        {
            return new CvRect(r.X, r.Y, r.Width, r.Height);
        }
    }

    /// <summary>Rotated rectangle: centre, size and angle in degrees.</summary>
    [Serializable]
    public struct CvBox2D
    {
        public CvPoint2D32f Center;
        public CvSize2D32f Size;
        public float Angle;

        public CvBox2D(CvPoint2D32f center, CvSize2D32f size, float angle)
        {
            Center = center;
            Size = size;
            Angle = angle;
        }

        /// <summary>The four corners, in the order of cvBoxPoints.</summary>
        public CvPoint2D32f[] BoxPoints()
        {
            Cv4.Point2f[] pts = ToCv4().Points();
            var result = new CvPoint2D32f[pts.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                result[i] = CvPoint2D32f.From(pts[i]);
            }
            return result;
        }

        public override string ToString()
        {
            return string.Format("CvBox2D (Center:{0} Size:{1} Angle:{2})", Center, Size, Angle);
        }

        internal Cv4.RotatedRect ToCv4()
        {
            return new Cv4.RotatedRect(Center.ToCv4(), new Cv4.Size2f(Size.Width, Size.Height), Angle);
        }

        internal static CvBox2D From(Cv4.RotatedRect r)
        {
            return new CvBox2D(CvPoint2D32f.From(r.Center), new CvSize2D32f(r.Size.Width, r.Size.Height), r.Angle);
        }

        /// <summary>
        /// A minimum-area box as the C API gave it: angle in [-90, 0). OpenCV 4 reports (0, 90];
        /// the same box turned by -90 degrees with width and height swapped.
        /// </summary>
        internal static CvBox2D FromMinAreaRect(Cv4.RotatedRect r)
        {
            CvBox2D box = From(r);
            while (box.Angle >= 0)
            {
                box.Angle -= 90;
                box.Size = new CvSize2D32f(box.Size.Height, box.Size.Width);
            }
            return box;
        }
    }

    /// <summary>Up to four double values (channel values, or a colour in B, G, R order).</summary>
    [Serializable]
    public struct CvScalar
    {
        public double Val0;
        public double Val1;
        public double Val2;
        public double Val3;

        public CvScalar(double val0, double val1 = 0, double val2 = 0, double val3 = 0)
        {
            Val0 = val0;
            Val1 = val1;
            Val2 = val2;
            Val3 = val3;
        }

        public static CvScalar ScalarAll(double val)
        {
            return new CvScalar(val, val, val, val);
        }

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return Val0;
                    case 1: return Val1;
                    case 2: return Val2;
                    case 3: return Val3;
                    default: throw new ArgumentOutOfRangeException("index");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Val0 = value; break;
                    case 1: Val1 = value; break;
                    case 2: Val2 = value; break;
                    case 3: Val3 = value; break;
                    default: throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        public static implicit operator CvScalar(double val)
        {
            return new CvScalar(val);
        }

        public static explicit operator double(CvScalar s)
        {
            return s.Val0;
        }

        public override string ToString()
        {
            return string.Format("CvScalar ({0} {1} {2} {3})", Val0, Val1, Val2, Val3);
        }

        internal Cv4.Scalar ToCv4()
        {
            return new Cv4.Scalar(Val0, Val1, Val2, Val3);
        }

        internal static CvScalar From(Cv4.Scalar s)
        {
            return new CvScalar(s.Val0, s.Val1, s.Val2, s.Val3);
        }
    }

    /// <summary>An RGB colour; as a CvScalar it is (B, G, R), the channel order of the images.</summary>
    [Serializable]
    public struct CvColor
    {
        public byte R;
        public byte G;
        public byte B;

        public CvColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public static CvColor Black
        {
            get { return new CvColor(0, 0, 0); }
        }

        public static CvColor White
        {
            get { return new CvColor(255, 255, 255); }
        }

        public static CvColor Red
        {
            get { return new CvColor(255, 0, 0); }
        }

        public static CvColor Green
        {
            get { return new CvColor(0, 128, 0); }
        }

        public static implicit operator CvScalar(CvColor c)
        {
            return new CvScalar(c.B, c.G, c.R);
        }
    }

    /// <summary>Spatial moments m00 ... m03 of a contour or image.</summary>
    [Serializable]
    public struct CvMoments
    {
        public double M00, M10, M01, M20, M11, M02, M30, M21, M12, M03;
        private double Mu20, Mu11, Mu02, Mu30, Mu21, Mu12, Mu03;

        internal CvMoments(Cv4.Moments m)
        {
            M00 = m.M00;
            M10 = m.M10;
            M01 = m.M01;
            M20 = m.M20;
            M11 = m.M11;
            M02 = m.M02;
            M30 = m.M30;
            M21 = m.M21;
            M12 = m.M12;
            M03 = m.M03;
            Mu20 = m.Mu20;
            Mu11 = m.Mu11;
            Mu02 = m.Mu02;
            Mu30 = m.Mu30;
            Mu21 = m.Mu21;
            Mu12 = m.Mu12;
            Mu03 = m.Mu03;
        }

        /// <summary>m(x_order, y_order), x_order + y_order &lt;= 3.</summary>
        public double GetSpatialMoment(int xOrder, int yOrder)
        {
            switch (xOrder * 10 + yOrder)
            {
                case 0: return M00;
                case 10: return M10;
                case 1: return M01;
                case 20: return M20;
                case 11: return M11;
                case 2: return M02;
                case 30: return M30;
                case 21: return M21;
                case 12: return M12;
                case 3: return M03;
                default: throw new OpenCVException("GetSpatialMoment: x_order + y_order must be at most 3");
            }
        }

        /// <summary>Central moment mu(x_order, y_order), x_order + y_order &lt;= 3 (mu00 = m00, mu10 = mu01 = 0).</summary>
        public double GetCentralMoment(int xOrder, int yOrder)
        {
            switch (xOrder * 10 + yOrder)
            {
                case 0: return M00;
                case 10: return 0;
                case 1: return 0;
                case 20: return Mu20;
                case 11: return Mu11;
                case 2: return Mu02;
                case 30: return Mu30;
                case 21: return Mu21;
                case 12: return Mu12;
                case 3: return Mu03;
                default: throw new OpenCVException("GetCentralMoment: x_order + y_order must be at most 3");
            }
        }
    }

    /// <summary>A line segment given by its two end points (probabilistic Hough transform).</summary>
    [Serializable]
    public struct CvLineSegmentPoint
    {
        public CvPoint P1;
        public CvPoint P2;

        internal CvLineSegmentPoint(CvPoint p1, CvPoint p2)
        {
            P1 = p1;
            P2 = p2;
        }
    }

    /// <summary>A circle found by the Hough transform.</summary>
    [Serializable]
    public struct CvCircleSegment
    {
        public CvPoint2D32f Center;
        public float Radius;

        internal CvCircleSegment(CvPoint2D32f center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }
}
