using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DorviTro.Data.Imaging
{
	/// <summary>
	/// Polygon class for creating the polygon regions
	/// </summary>
	public class Polygon
	{
		/// <summary>
		/// creates the polygon
		/// </summary>
		/// <param name="points">the points</param>
		public Polygon(PointF[] points)
		{
			// The array is kept by reference, so Transform also changes the caller's array.
			this.points = points;
			length1	= length2 = x = y = 0;
		}

		/// <summary>
		/// gets the clone of the points
		/// </summary>
		public PointF[] Points
		{
			// Returning a copy means the points can only change through Transform, which marks the
			// bounds stale.
			get
			{
				//a protected copy
				return points.Clone() as PointF[];
			}
		}

		/// <summary>
		/// transforms the polygon via a matrix
		/// </summary>
		/// <param name="matrix">the matrix</param>
		public void Transform(Matrix matrix)
		{
			matrix.TransformPoints(points);
			// Bounds and center are recomputed lazily on the next read.
			newData = true;
		}


		/// <summary>
		/// required rebuild after transformation of the points
		/// </summary>
		private void Rebuild()
		{
			// With no points nothing is computed, and center and half-lengths stay 0.
			if (newData && points.Length > 0)
			{
				double xMin = 0;
				double xMax = xMin;
				double yMin = xMin;
				double yMax = yMin;

				bool first = true;
				foreach (PointF pt in points) 
				{
					if (first)
					{
						first = false;
						xMin = xMax = pt.X;
						yMin = yMax = pt.Y;
					}
					else 
					{
						xMin = Math.Min(xMin, pt.X);
						xMax = Math.Max(xMax, pt.X);
						yMin = Math.Min(yMin, pt.Y);
						yMax = Math.Max(yMax, pt.Y);
					}
				}

				
				// This gives the center and half extents of the axis-aligned bounding box. For
				// example, X from 2 to 10 gives center 6 and length1 4.
				x = (xMin + xMax) / 2;
				y = (yMin + yMax) / 2;
				
				length1	= (xMax - xMin) / 2;
				length2 = (yMax - yMin) / 2;
				newData = false;
			}
		}


		/// <summary>
		/// Gets the length in X orientation
		/// </summary>
		/// <value>length in X orientation</value>
		public double Length1
		{
			get
			{
				Rebuild();
				return length1;
			}
		}


		/// <summary>
		/// Gets the length in Y orientation
		/// </summary>
		public double Length2
		{
			get
			{
				Rebuild();
				return length2;
			}
		}

		/// <summary>
		/// Gets the center of the polygon
		/// </summary>
		/// <param name="x">the x value</param>
		/// <returns>the y value</returns>
		public double Center(out double x)
		{
			// Y is the return value; X comes back through the out parameter.
			Rebuild();
			x = this.x;
			return y;
		}

		/// <summary>
		/// returns true when the point is inside the polygon
		/// </summary>
		/// <param name="pt">the point to test</param>
		public virtual bool HasPoint(Point pt)
		{
			Matrix matrix = new Matrix();
			// move into rectangle coordinate system    

			Rebuild();
			// Shifting to the box center makes the test |X| <= length1 and |Y| <= length2, edges
			// included. Only the bounding box is tested, not the outline.
			matrix.Translate((float)(-x), (float)(-y));
			PointF[] resultPoints = new PointF[] {new PointF(pt.X, pt.Y)};
			matrix.TransformPoints(resultPoints);
			PointF result = resultPoints[0];

			return (!(length1 < result.X)) && 
				(!(result.X < -length1)) &&
				(!(length2 < result.Y)) && 
				(!(result.Y < -length2));
		}

		#region Private data declarations
		/// <summary>
		/// the points protected
		/// </summary>
		private PointF[] points;
		/// <summary>
		/// center X
		/// </summary>
		private double x;
		/// <summary>
		/// center Y 
		/// </summary>
		private double y;
		/// <summary>
		/// length 1 in X direction
		/// </summary>
		private double length1;
		/// <summary>
		/// length 2 in Y direction
		/// </summary>
		private double length2;
		/// <summary>
		/// flag for rebuild the data structure
		/// </summary>
		private bool newData = true;
		#endregion
	}

}
