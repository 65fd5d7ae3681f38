using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DorviTro.Data.Imaging
{
	/// <summary>
	/// A rotated rectangle: centre X, Y, the angle of its first axis in radians and the half lengths
	/// Length1 (along that axis) and Length2 (across it).
	/// </summary>
	public class Rectangle2
	{
		private double x;
		private double y;
		private double angle;
		private double length1;
		private double length2;

		/// <summary>
		/// Corners are cached until OnDataChanged clears this flag.
		/// </summary>
		private bool cornersEnable = false;
		private PointF[] corners = new PointF[5];

		/// <summary>
		/// Create a new instance of the Rectangle2 class using the centre, the angle in radians and the half lengths
		/// </summary>
		public Rectangle2(double x, double y, double angle, double length1, double length2)
		{
			this.x = x;
			this.y = y;
			this.angle = angle;
			this.length1 = length1;
			this.length2 = length2;
		}

		/// <summary>
		/// Create a new instance of the Rectangle2 class using another rectangle to set the parameters.
		/// </summary>
		public Rectangle2(Rectangle2 src)
			: this(src.x, src.y, src.angle, src.length1, src.length2)
		{
		}

		public double X
		{
			get { return x; }
			set { x = value; OnDataChanged(); }
		}

		public double Y
		{
			get { return y; }
			set { y = value; OnDataChanged(); }
		}

		/// <summary>
		/// Angle of the first axis in radians.
		/// </summary>
		public double Angle
		{
			get { return angle; }
			set { angle = value; OnDataChanged(); }
		}

		/// <summary>
		/// Angle of the first axis in degrees.
		/// </summary>
		public double AngleInGrad
		{
			get { return angle * 180.0 / Math.PI; }
		}

		public double Length1
		{
			get { return length1; }
			set { length1 = value; OnDataChanged(); }
		}

		public double Length2
		{
			get { return length2; }
			set { length2 = value; OnDataChanged(); }
		}

		/// <summary>
		/// The four corners, starting at (-Length1, -Length2), with the first repeated at the end so that
		/// DrawLines closes the outline.
		/// </summary>
		public PointF[] Corners
		{
			get
			{
				if (!cornersEnable)
				{
					corners[0] = new PointF(-(float) length1, -(float) length2);
					corners[1] = new PointF((float) length1, -(float) length2);
					corners[2] = new PointF((float) length1, (float) length2);
					corners[3] = new PointF(-(float) length1, (float) length2);
					corners[4] = corners[0];
					var matrix = new Matrix();
					matrix.Rotate((float) AngleInGrad);
					matrix.Translate((float) x, (float) y, MatrixOrder.Append);
					matrix.TransformPoints(corners);
					cornersEnable = true;
				}
				return corners.Clone() as PointF[];
			}
		}

		/// <summary>
		/// True when the point lies inside the rectangle or on its edge.
		/// </summary>
		public bool HasPoint(Point pt)
		{
			var matrix = new Matrix();
			matrix.Translate(-(float) x, -(float) y);
			matrix.Rotate(-(float) AngleInGrad, MatrixOrder.Append);
			PointF[] points = new PointF[] { new PointF(pt.X, pt.Y) };
			matrix.TransformPoints(points);
			return Math.Abs(points[0].X) <= length1 && Math.Abs(points[0].Y) <= length2;
		}

		/// <summary>
		/// Called after any change of the rectangle's values.
		/// </summary>
		protected virtual void OnDataChanged()
		{
			cornersEnable = false;
		}
	}
}
