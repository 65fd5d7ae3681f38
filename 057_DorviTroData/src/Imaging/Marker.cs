/*
 * Describes a drawable marker shape (line, rhomb, rectangle, circle, triangle or cross) by colour,
 * size, line width and a fill flag, and renders it into a 32-bit ARGB bitmap. Rendering also
 * records the drawn outline as a GraphicsPath and the painted pixels as a Region, which are
 * refreshed only when a ToBitmap overload runs. Property setters raise PropertyChanging and
 * PropertyChanged through lock-free event accessors, and a PropertyChanging handler that throws
 * can veto a new Name. MarkerInfoTypeConverter lets designer serialization rebuild a Marker
 * through its six-argument constructor. Overlay adds a location, angle and selection state, lays
 * out 10x10 drag handles and moves or resizes itself from pointer deltas.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;

using DorviTro.Util.Serialization;

namespace DorviTro.Data.Imaging
{
	[Serializable, ComVisible(true), TypeConverter(typeof(MarkerInfoTypeConverter))]
	public class Marker : INotifyPropertyChanged, INotifyPropertyChanging
	{
		/// <summary>
		/// Each value selects one path-building branch in ToBitmap and one handle layout in
		/// Overlay.GetHandles.
		/// </summary>
		public enum MarkerShape {
			Line=0,
			Rhomb=1,
			Rectangle=2,
			Circle=3,
			Triangle=4,
			Cross=5
		};
		/// <summary>
		/// When true, CreateShapeData paints the interior as well as the stroke band; when false,
		/// only the band around the outline is painted.
		/// </summary>
		private bool fillUp;

		private PropertyChangedEventHandler propertyChanged;
		private PropertyChangingEventHandler propertyChanging;
		private string name = string.Empty;
		private string oldName = string.Empty;
		private Color color = Color.Red;
		private MarkerShape shape = MarkerShape.Circle;
		/// <summary>
		/// The constructors that take no Size keep this 32x32 default.
		/// </summary>
		private Size size = new Size(32, 32);
		private int lineWidth = 1;
		/// <summary>
		/// Until the first ToBitmap call these hold the objects created here; CreateShapeData
		/// replaces both on every render.
		/// </summary>
		private Region shapeRegion = new Region();
		private GraphicsPath shapePath = new GraphicsPath();
		/// <summary>
		/// Assigns sz directly, so the lineWidth clamp in the Size setter is skipped, and no change
		/// events are raised.
		/// </summary>
		public Marker(string name, Color color, MarkerShape shape, Size sz, int line, bool fillUp) {
			this.name = name;
			this.shape = shape;
			size = sz;
			lineWidth = line;
			this.color = color;
			this.fillUp = fillUp;
		}
		public Marker(string name, Color color, MarkerShape shape, int line, bool fillUp) {
			this.name = name;
			this.shape = shape;
			lineWidth = line;
			this.color = color;
			this.fillUp = fillUp;
		}
		public Marker(string name, Color color, MarkerShape shape, bool fillUp) {
			this.name = name;
			this.shape = shape;
			this.color = color;
			this.fillUp = fillUp;
		}
		public Marker() {}
		/// <summary>
		/// Chains to the four-argument constructor with fillUp false, so the size stays 32x32 and
		/// the line width stays 1.
		/// </summary>
		public Marker(string name, Color color, MarkerShape shape) : this(name, color, shape, false) {}
		[XmlIgnore]
		public string OldName { get { return oldName; } }
		[XmlIgnore]
		public Color ShapeColor {
			get { return color; }
			// Changing is raised before the assignment and Changed after it.
			set { OnChanging("ShapeColor"); color = value; OnChanged("ShapeColor"); }
		}
		/// <summary>
		/// ShapeColor is excluded from XML, so the colour travels as a string under the element
		/// name ShapeColor; the setter goes through ShapeColor, so deserializing raises both
		/// events.
		/// </summary>
		[XmlElement("ShapeColor"), Browsable(false)]
		public string XmlShapeColor {
			get { return XmlColor.Serialize(color); }
			set { ShapeColor = XmlColor.Deserialize(value); }
		}
		public bool FillUp {
			get { return fillUp; }
			set { OnChanging("FillUp"); fillUp = value; OnChanged("FillUp"); }
		}
		public string Name
		{
			get { return name; }
			// The new name is stored before PropertyChanging fires, so handlers reading the sender
			// see it; if a handler throws, the previous name is restored and the exception
			// rethrown, so no PropertyChanged follows.
			set { 
				string oldName = name;
				name = value;
				try { OnChanging("Name"); }
				catch (Exception e) { name = oldName; throw e; }
				OnChanged("Name");
			}
		}
		public Size Size
		{
			get { return size; }
			// Each dimension is clamped to at least lineWidth; for example 0x50 with lineWidth 3
			// becomes 3x50. Only PropertyChanged is raised.
			set {
				size = value;
				size.Width = Math.Max(lineWidth, size.Width);
				size.Height = Math.Max(lineWidth, size.Height);
				OnChanged("Size"); 
			}
		}
		/// <summary>
		/// Neither LineWidth nor Shape raises events or re-applies the Size clamp; the new value
		/// takes effect at the next ToBitmap.
		/// </summary>
		public int LineWidth
		{
			get { return lineWidth; }
			set { lineWidth = value; }
		}
		public MarkerShape Shape { 
			get { return shape; }
			set { shape = value; }
		}
		/// <summary>
		/// Holds the region filled by the last render, in that bitmap's pixel coordinates.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public Region ShapeRegion {
			get { return shapeRegion; }
		}

		[Browsable(false), XmlIgnore]
		public GraphicsPath ShapePath {
			get { return shapePath; }
		}
		/// <summary>
		/// The shape is laid out in a box of Size minus lineWidth; for a 32x32 marker with line
		/// width 1 the box is 31x31 and the centre is (15.5, 15.5).
		/// </summary>
		public Bitmap ToBitmap()
		{
			// IsEmpty holds only when both dimensions are zero; a 1x1 bitmap is returned, and
			// ShapePath and ShapeRegion are left as they were.
			if (size.IsEmpty) {
				return new Bitmap(1, 1, PixelFormat.Format32bppArgb);
			}
			Bitmap im = new Bitmap (size.Width, size.Height, PixelFormat.Format32bppArgb);

			float width = (float)(size.Width - lineWidth);
			float height = (float) (size.Height - lineWidth);
			float centerX = width / 2.0f;
			float centerY = height / 2.0f;

			// The region is cleared before drawing, then replaced in CreateShapeData.
			shapeRegion.MakeEmpty();
			using (Graphics g = Graphics.FromImage(im))
			{
				using (Pen p = new Pen (color, lineWidth))
					using (Brush br = new SolidBrush(color))
						using (GraphicsPath path = new GraphicsPath())
							using (Pen penWiden = new Pen (color, lineWidth)) {
								switch (shape) {
									case MarkerShape.Line:
									// A horizontal segment across the full box width at its
									// vertical centre.
									path.AddLine(0, centerY, width, centerY);
										path.CloseFigure();
										break;
									case MarkerShape.Rhomb:
										// The vertices are the midpoints of the left, bottom,
										// right and top edges of the box.
										PointF[] rhombPoints = {	new PointF(0, centerY), new PointF(centerX, height), 
														   new PointF(width, centerY), new PointF(centerX, 0)
													   };
										path.AddPolygon(rhombPoints);
										path.CloseFigure();
										break;
									case MarkerShape.Rectangle:
					                    RectangleF rect = new RectangleF(0, 0, width, height);
										path.AddRectangle(rect);
										path.CloseFigure();
										break;
									case MarkerShape.Circle:
										RectangleF rcEllipse = new RectangleF(0, 0, width, height);
										path.AddEllipse(rcEllipse);
										path.CloseFigure();
										break;
									case MarkerShape.Triangle:
										// The apex is at the top centre and the base runs along
										// the bottom edge.
										PointF[] trianglePoints = {	new PointF(0, height), new PointF(centerX, 0), 
														    new PointF(width, height)
													   };
										path.AddPolygon(trianglePoints);
										path.CloseFigure();
										break;
									case MarkerShape.Cross:
										// Each diagonal is closed as its own figure, so the two
										// strokes are not joined into one polyline.
										PointF[] crossPoints = {	new PointF(0, 0), new PointF(width, height), 
														    new PointF(width, 0), new PointF(0, height)
														 };
										path.AddLine(crossPoints[0],crossPoints[1]);
										path.CloseFigure();
										path.AddLine(crossPoints[2],crossPoints[3]);
										path.CloseFigure();
										break;
								}
								CreateShapeData (g, br, path, penWiden);
							}
			}
			return im;
		}
		/// <summary>
		/// Draws the same shapes at an explicit size without changing the Size property. There is
		/// no empty check, so a zero dimension makes the Bitmap constructor throw; ShapeRegion
		/// afterwards matches this size.
		/// </summary>
		public Bitmap ToBitmap(Size sz) {

			Bitmap im = new Bitmap (sz.Width, sz.Height, PixelFormat.Format32bppArgb);

			float width = (float)(sz.Width - lineWidth);
			float height = (float) (sz.Height - lineWidth);
			float centerX = width / 2.0f;
			float centerY = height / 2.0f;
			
			shapeRegion.MakeEmpty();
			using (Graphics g = Graphics.FromImage(im))
			{
				using (Pen p = new Pen (color, lineWidth))
					using (Brush br = new SolidBrush(color))
						using (Pen penWiden = new Pen (color, lineWidth))
							using (GraphicsPath path = new GraphicsPath()) {
								switch (shape) {
									case MarkerShape.Line:
										path.AddLine(0, centerY, width, centerY);
										path.CloseFigure();
										break;
									case MarkerShape.Rhomb:
										PointF[] rhombPoints = {	new PointF(0, centerY), new PointF(centerX, height), 
															   new PointF(width, centerY), new PointF(centerX, 0)
														   };
										path.AddPolygon(rhombPoints);
										path.CloseFigure();
										break;
									case MarkerShape.Rectangle:
					                    RectangleF rect = new RectangleF(0, 0, width, height);
										path.AddRectangle(rect);
										path.CloseFigure();
										break;
									case MarkerShape.Circle:
										RectangleF rcEllipse = new RectangleF(0, 0, width, height);
										path.AddEllipse(rcEllipse);
										path.CloseFigure();
										break;
									case MarkerShape.Triangle:
										PointF[] trianglePoints = {	new PointF(0, height), new PointF(centerX, 0), 
															   new PointF(width, height)
														   };
										path.AddPolygon(trianglePoints);
										path.CloseFigure();
										break;
									case MarkerShape.Cross:
										PointF[] crossPoints = {	new PointF(0, 0), new PointF(width, height), 
															    new PointF(width, 0), new PointF(0, height)
														 };
										path.AddLine(crossPoints[0],crossPoints[1]);
										path.CloseFigure();
										path.AddLine(crossPoints[2],crossPoints[3]);
										path.CloseFigure();
										break;
								}
								CreateShapeData (g, br, path, penWiden);
							}
			}
			return im;
		}

		/// <summary>
		/// ShapePath gets a copy of the raw outline, and a second copy is widened by the pen to
		/// form the stroke band. If Widen throws, the band falls back to the raw outline. The
		/// painted region is also stored as ShapeRegion.
		/// </summary>
		private void CreateShapeData(Graphics g, Brush brush, GraphicsPath pathShape, Pen penWiden) {
			shapePath = (GraphicsPath) pathShape.Clone();
			using (GraphicsPath pathCroped = (GraphicsPath)pathShape.Clone()) {
				try { pathCroped.Widen(penWiden); }
				catch { 
					pathCroped.Reset();
					pathCroped.AddPath(pathShape, true);
				}
				Region rg  = new Region(pathCroped);
				if (fillUp) {
					// With fill enabled, ShapePath holds both the outline and the widened band,
					// and the painted region is the band united with the shape interior.
					shapePath.AddPath(pathCroped, true);
					Region filledRegion = rg.Clone();
					filledRegion.Union(pathShape);
					// Clipping to the same region keeps the fill inside it.
					g.SetClip(filledRegion, CombineMode.Replace);
					g.FillRegion (brush, filledRegion);
					shapeRegion = filledRegion.Clone();
				} else {
					g.SetClip(rg, CombineMode.Replace);
					g.FillRegion (brush, rg);
					shapeRegion = rg.Clone();
				}
			}
		}

		/// <summary>
		/// Copies the six constructor values but not the event subscribers, then renders once so
		/// the copy's ShapePath and ShapeRegion are populated; the bitmap is discarded.
		/// </summary>
		public Marker Clone() {
			Marker marker = new Marker (name, color, shape, size,  lineWidth, fillUp);
			marker.ToBitmap();
			return marker; 
		}
		public event PropertyChangedEventHandler PropertyChanged {
			// Reads the current delegate, combines it, and publishes the result with
			// CompareExchange. If another thread changed the field in between, it retries, so
			// concurrent subscriptions are not lost.
			add { PropertyChangedEventHandler onEvent;
				do { onEvent = propertyChanged;
					PropertyChangedEventHandler newValue = (PropertyChangedEventHandler) Delegate.Combine(onEvent, value);
					if (Interlocked.CompareExchange(ref propertyChanged, newValue, onEvent) == onEvent) break;} while (true); }
			remove { PropertyChangedEventHandler onEvent;
				do { onEvent = propertyChanged;
					PropertyChangedEventHandler newValue = (PropertyChangedEventHandler) Delegate.Remove(onEvent, value);
					if (Interlocked.CompareExchange(ref propertyChanged, newValue, onEvent) == onEvent) break;} while (true);}
		}
		protected void OnChanged(PropertyChangedEventArgs e) {
			// Copying to a local means an unsubscribe between the null check and the call cannot
			// turn the call into a null invocation.
			PropertyChangedEventHandler onEvent = propertyChanged;
			if (onEvent != null) onEvent(this, e);
		}
		protected void OnChanged(string changes) {
			PropertyChangedEventArgs e = new PropertyChangedEventArgs (changes);
			PropertyChangedEventHandler onEvent = propertyChanged;
			if (onEvent != null) onEvent(this, e);
		}
		public event PropertyChangingEventHandler PropertyChanging {
			add {
				PropertyChangingEventHandler onEvent;
				do {
					onEvent = propertyChanging;
					PropertyChangingEventHandler newValue = (PropertyChangingEventHandler) Delegate.Combine(onEvent, value);
					if (Interlocked.CompareExchange(ref propertyChanging, newValue, onEvent) == onEvent) break;} while (true); }
			remove { 
				PropertyChangingEventHandler onEvent;
				do { onEvent = propertyChanging;
					PropertyChangingEventHandler newValue = (PropertyChangingEventHandler) Delegate.Remove(onEvent, value);
					if (Interlocked.CompareExchange(ref propertyChanging, newValue, onEvent) == onEvent) break;} while (true);}
		}
		/// <summary>
		/// Exceptions from handlers propagate into the calling setter; the Name setter relies on
		/// this to roll back.
		/// </summary>
		protected void OnChanging(string changes) {
			PropertyChangingEventHandler onEvent = propertyChanging;
			if (onEvent != null) onEvent(this, new PropertyChangingEventArgs(changes));
		}
	}
	[ComVisible(true)]
	public class MarkerInfoTypeConverter : ExpandableObjectConverter {
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return base.CanConvertFrom(context, sourceType);
		}
			
		/// <summary>
		/// Claiming InstanceDescriptor support lets designer code serialization emit a constructor
		/// call for a Marker.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			if (destinationType == typeof(InstanceDescriptor)) {
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
			if (value is Marker && destinationType == typeof(InstanceDescriptor) ) {
				Marker marker = (Marker)value;
				// The arguments are listed in the same order as the constructor's parameters; if
				// the constructor is not found, the base conversion is used.
				ConstructorInfo ci = typeof(Marker).GetConstructor(new System.Type[] {typeof(string), typeof(Color), typeof(Marker.MarkerShape), typeof(Size), typeof(int), typeof(bool)});
				if (ci != null) {
					return new InstanceDescriptor(ci, new object[] {marker.Name, marker.ShapeColor, marker.Shape, marker.Size, marker.LineWidth, marker.FillUp});
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	[TypeConverter(typeof (ExpandableObjectConverter))]
	public class Overlay : Marker	{
		
		/// <summary>
		/// Holds handle rectangles in the coordinates produced by the matrix passed to GetHandles.
		/// </summary>
		public struct ActiveOverlay {
			public RectangleF Center;
			public RectangleF LeftTop;
			public RectangleF RightBottom;
			public RectangleF Rotate;
			public RectangleF RectBounds;
		}

		/// <summary>
		/// Only Center, LeftTop and RightBottom are handled by UpdateOverlay; any other value
		/// leaves the overlay unchanged.
		/// </summary>
		public enum EActiveHandle { Center, LeftTop, RightBottom, Rotaite, WhidthLeft, WhidthRight, HeightTop, HeightBottom, RectBounds, Unknown	}
		private bool active;
		private bool selected;
		private double angle;
		private Point location = Point.Empty;
		private Color lineColor = Color.Red;
		public Overlay() {}
		public Overlay(string name, Color color, MarkerShape shape, Size sz, int line, bool fillUp) : base (name, color, shape, sz, line, fillUp) { }
		public ActiveOverlay GetHandles () {
			return GetHandles(new Matrix());
		}
		
		/// <summary>
		/// Transforms the Location corner and the Location+Size corner, then centres 10x10 handles
		/// on points of the resulting rectangle. With the identity matrix, Location (10,20) and
		/// Size 40x30 give r=(10,20,40,30), a centre handle at (25,30), LeftTop at (5,15) and
		/// RightBottom at (45,45), each centred on its point.
		/// </summary>
		public ActiveOverlay GetHandles(Matrix m) {
			ActiveOverlay overlay = new ActiveOverlay();
			PointF start = Location; PointF end = PointF.Add(Location, Size);
			PointF[] pts = new PointF[] {start, end};
			m.TransformPoints(pts);
			RectangleF r = RectangleF.FromLTRB(pts[0].X, pts[0].Y, pts[1].X, pts[1].Y);
			switch (Shape) {
				case MarkerShape.Line:
					PointF lineCenter = PointF.Add(r.Location, new SizeF(r.Width / 2 - 5, r.Height / 2 - 5));
					RectangleF lineHandle = new RectangleF(lineCenter, new SizeF(10, 10));
					overlay.Center = lineHandle;
					// For lines the end handles shift only horizontally, so they sit on the
					// middles of the left and right edges; with the example above that is (5,30)
					// and (45,30).
					lineHandle.Offset(-r.Width / 2, 0);
					overlay.LeftTop = lineHandle;
					lineHandle.Offset(r.Width, 0);
					overlay.RightBottom = lineHandle;
					overlay.RectBounds  = r;
					break;
				case MarkerShape.Rhomb:
				case MarkerShape.Rectangle:
				case MarkerShape.Circle:
				case MarkerShape.Triangle:
				case MarkerShape.Cross:
					PointF center = PointF.Add(r.Location, new SizeF(r.Width / 2 - 5, r.Height / 2 - 5));
					RectangleF handle = new RectangleF(center, new SizeF(10, 10));
					overlay.Center = handle;
					handle.Offset(-r.Width / 2, -r.Height / 2);
					overlay.LeftTop = handle;
					handle.Offset(r.Width,	r.Height);
					overlay.RightBottom = handle;
					overlay.RectBounds  = r;					
					break;
			}
			// Re-renders so ShapePath and ShapeRegion match the current state; the bitmap itself
			// is discarded.
			ToBitmap();
			return overlay;
		}

		/// <summary>
		/// The delta is pt2 minus pt1. Center moves the location. LeftTop moves the location and
		/// shrinks the size by the same delta, so the bottom-right corner stays put: Location
		/// (10,20), Size 40x30, dragged by (5,-5), gives (15,15) and 35x35, with the corner still
		/// at (50,50). If the lineWidth clamp raises the size, that corner moves. RightBottom only
		/// grows the size.
		/// </summary>
		public void UpdateOverlay(Point pt1, Point pt2, EActiveHandle overlayAction) {
			Size delta = new Size(pt2.X - pt1.X, pt2.Y - pt1.Y);
			switch (overlayAction) {
				case EActiveHandle.Center:
					Location = Point.Add(Location, delta);
					break;
				case EActiveHandle.LeftTop:
					Location = Point.Add(Location, new Size(pt2.X - pt1.X, pt2.Y - pt1.Y));
					Size = Size.Subtract(Size, delta);
					break;
				case EActiveHandle.RightBottom:
					Size = Size.Add(Size, delta);
					break;
			}
		}
		public double Angle {
			get { return angle; }
			set { angle = value; OnChanged("Angle"); }
		}
		public Point Location {
			get { return location; }
			set { location = value; OnChanged("Location"); }
		}
		[Browsable(false), XmlIgnore]
		public bool Active {
			get { return active; }
			set { active = value; OnChanged("Active"); }
		}
		[XmlIgnore]
		public Color LineColor {
			get { return lineColor;}
			set { lineColor = value; OnChanged("LineColor"); }
		}

		/// <summary>
		/// LineColor is excluded from XML, so it is written as a string under the element name
		/// LineColor; deserializing goes through the setter and raises PropertyChanged.
		/// </summary>
		[Browsable(false), XmlElement("LineColor")]
		public string XmlLineColor {
			get { return XmlColor.Serialize(lineColor); }
			set { LineColor = XmlColor.Deserialize(value); }
		}

		[ReadOnly(true), Browsable(false), XmlIgnore]
		public bool Selected {
			get { return selected; }
			set { selected = value; OnChanged("Selected"); }
		}
	}
}
