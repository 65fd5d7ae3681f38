using System.Drawing;
using System.Drawing.Drawing2D;
namespace DorviTro.Data.Imaging
{
	/// <summary>
	/// This class represents a 2D cross similarly to the Rectangle2 class (in the same namespace).
	/// </summary>
	public class Cross : Rectangle2
	{
		/// <summary>
		/// Create a new instance of the Cross class using another cross to set the parameters.
		/// </summary>
		/// <param name="src">Cross source</param>
		public Cross(Cross src)
			: base(src)
		{
		}

		/// <summary>
		/// Create a new instance of the Cross class using the X Y coordinates, an angle, and the length of the axes
		/// </summary>
		/// <param name="x">Center X coordinate</param>
		/// <param name="y">Center Y coordinate</param>
		/// <param name="angle">Angle of the main axis</param>
		/// <param name="length1">Length of the main axis</param>
		/// <param name="length2">Length of the second axis</param>
		public Cross(double x, double y, double angle, double length1, double length2)
			:
			base(x, y, angle, length1, length2)
		{
		}

		/// <summary>
		/// Create a new instance of the Cross class using the X Y coordinates, an angle, and a length
		/// </summary>
		/// <param name="x">Center X coordinate</param>
		/// <param name="y">Center Y coordinate</param>
		/// <param name="angle">Angle of the main axis</param>
		/// <param name="size">Length of the  axes</param>
		public Cross(double x, double y, double angle, double size) : this(x, y, angle, size, size)
		{
		}

		/// <summary>
		/// Cached end points stay valid until OnDataChanged clears this flag, so they are computed
		/// at most once per change of the cross data.
		/// </summary>
		private bool crossPointsEnable = false;
		private PointF[] crossPoints = new PointF[4];

		public PointF[] CrossPoints
		{
			get
			{
				if (!crossPointsEnable)
				{
					crossPoints[0] = new PointF(-(float) Length1, 0);
					crossPoints[1] = new PointF((float) Length1, 0);
					crossPoints[2] = new PointF(0, -(float) Length2);
					crossPoints[3] = new PointF(0, (float) Length2);
					// Rotation is applied first about the origin, then the translation is
					// appended, so the cross turns about its own center. Matrix.Rotate takes
					// degrees. Example: Length1 10, angle 90, center (5,5): (10,0) becomes (0,10),
					// then (5,15).
					var matrix = new Matrix();
					matrix.Rotate((float) AngleInGrad);
					matrix.Translate((float) X, (float) Y, MatrixOrder.Append);
					matrix.TransformPoints(crossPoints);
					crossPointsEnable = true;
				}
				// A copy is returned so callers cannot alter the cached points.
				return crossPoints.Clone() as PointF[];
			}
		}

		/// <summary>
		/// Precalculates the points coordinates after any change of values in the rectangle
		/// </summary>
		protected override void OnDataChanged()
		{
			base.OnDataChanged();
			// Forces the next CrossPoints read to recompute from the new values.
			crossPointsEnable = false;
		}
	}
}
