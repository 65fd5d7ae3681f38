/*
 * Draws grouped bar charts: each series in pointsToPlot becomes a row of rectangles in document
 * units, one slot per X position, which Render maps through ScaleMatrix into view coordinates and
 * fills and outlines as one path. A series is either a flat PointF array or an array of PointF
 * arrays; the inner arrays of the latter share one bar width. ScaleMatrix widens the document by
 * one unit so the bars of the last slot fit. The nested parameters class holds fill and line
 * colours and raises change notices for them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace DorviTro.Data.Imaging
{
    public class PlotterBar : Plotter<PlotterBar.PlotterBarParameters>
    {
        public PlotterBar()
        {
            Name = "Bar Plotter";
        }
        
        /// <summary>
        /// Builds all bars, maps them at once with the path transform, and strokes the outline over
        /// the fill. Any exception while doing so is written to trace, and a message is drawn at
        /// (100, 100) in place of the bars.
        /// </summary>
        public override void Render(Graphics g)
        {
            Matrix transform = this.ScaleMatrix;
            Color colorToBrush = this.options.FillColor;
            Color colorToPen = this.options.LineColor;

            using (GraphicsPath path = new GraphicsPath())
            {
                using (Pen pen = new Pen(Color.FromArgb(options.Alpha, colorToPen), 1))
                {
                    using (Brush brush = new SolidBrush(Color.FromArgb(options.Alpha, colorToBrush)))
                    {
                        try
                        {
                            RectangleF[] rect = BarsToPlot();
                            if (rect.Length > 0)
                            {
                                path.AddRectangles(rect);
                                path.Transform(transform);
                                g.FillPath(brush, path);
                                g.DrawPath(pen, path);           
                            }
                        }
                        catch (Exception ex)
                        {
                            g.DrawString("DorviTro.Plot.PlotterBars Can not render garphics",
                               options.Font, new SolidBrush(Color.Blue), new PointF(100, 100));
                            System.Diagnostics.Trace.WriteLine(ex.Message);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Gets the maximal length of the point arrays
        /// </summary>
        /// <returns></returns>
        private long GetMaxArrayLength()
        {
            long cnt = 0;
            // Jagged values count by their longest inner array; values of other array types add
            // nothing.
            foreach (Array ar in pointsToPlot.Values)
            {
                if (ar is PointF[])
                {
                    cnt = Math.Max(cnt, ar.GetLongLength(0));
                }
                else
                    if (ar is PointF[][])
                    {
                        for (int i = 0; i < ar.GetLongLength(0); i++)
                        {
                            PointF[] points = (ar as PointF[][])[i];
                            cnt = Math.Max(cnt, points.Length);
                        }
                    }
            }
            return cnt;
        }

        /// <summary>
        /// Counts series with each inner array of a jagged value as its own series: every jagged
        /// value adds its length minus one to the key count. Example: a flat array plus a 3-element
        /// jagged array give 2 + 2 = 4.
        /// </summary>
        private long CountArrays()
        {
            long cnt = pointsToPlot.Count;
            Array ar;
            foreach (KeyValuePair<string, Array> pair in pointsToPlot)
            {

                ar = pair.Value;
                if (ar is PointF[][])
                {
                    cnt += -1 + ar.GetLongLength(0);
                }
            }
            return cnt;
        }

        /// <summary>
        /// Maps documentRectangle, extended one unit to the right, onto viewBounds; an empty
        /// document gives the identity matrix.
        /// </summary>
        public override Matrix ScaleMatrix
        {
            get
            {
                Matrix matrix = new Matrix();
                if (!this.documentRectangle.IsEmpty)
                {
                    float l = viewBounds.Left;
                    float r = viewBounds.Right;
                    float t = viewBounds.Top;
                    float b = viewBounds.Bottom;
                    // The extra unit gives room to the bars of the last X position, which start
                    // past that X by their offsets. Example: document X from 0 to 9 spreads 10
                    // units across the view.
                    RectangleF rectSrc = System.Drawing.RectangleF.FromLTRB(this.documentRectangle.Left,
                        this.documentRectangle.Top, this.documentRectangle.Right + 1, this.documentRectangle.Bottom);
                    // This Matrix constructor maps the source rectangle's top-left, top-right and
                    // bottom-left corners to the three points; without OriginOnTop the document
                    // top goes to the view bottom, flipping Y so larger values rise.
                    if (options.OriginOnTop)
                    {
                        matrix = new Matrix(rectSrc, new PointF[] { new PointF(l, t), new PointF(r, t), new PointF(l, b)});
                    }
                    else
                    {
                        matrix = new Matrix(rectSrc, new PointF[] { new PointF(l, b), new PointF(r, b), new PointF(l, t) });
                    }
                }
                return matrix;
            }
        }

        /// <summary>
        /// Builds bar rectangles in document units: each X slot is shared among the series keys in
        /// enumeration order, with 5% of the slot left free on each side.
        /// </summary>
        private RectangleF[] BarsToPlot()
        {

            List<RectangleF> listRect = new List<RectangleF>();
            long cntx = GetMaxArrayLength();
            long cnt = this.pointsToPlot.Count;
            if (cntx > 0)
            {
                int i = 0;
                // The slot width assumes the longest series spreads evenly over the document
                // width; with one point per series the slot is one unit.
                float slotWidth = cntx > 1 ? this.DocumentRectangle.Width / (cntx - 1) : 1f;
                // cnt counts dictionary keys, so a jagged value takes one bar width and splits it
                // further below. Example: slot 1 and 2 keys give bars 0.45 wide at offsets 0.05
                // and 0.5.
                float barWidth = (slotWidth * 0.9f) / cnt;
                foreach (KeyValuePair<string, Array> pair in pointsToPlot)
                {
                    Array ar = pair.Value;
                    float barOffset = slotWidth * 0.05f + barWidth * i;
                    if (ar is PointF[])
                    {
                        PointF[] points = ar as PointF[];
                        foreach (PointF p in points)
                        {

                            float x =  p.X + barOffset;
                            // Bars run from zero to the value: a negative Y starts at Y, a
                            // positive one at zero, with height |Y|. Example: point (3, 4) in the
                            // second series above gives a rectangle at X 3.5, Y 0, 0.45 wide and 4
                            // high.
                            float y = p.Y > 0 ? 0 : p.Y;
                            float height = Math.Abs(p.Y);
                            float width = barWidth;

                            listRect.Add(new RectangleF(x, y, width, height));
                        }
                    }
                    else if (ar is PointF[][])
                    {
                        // Inner arrays share the key's bar width equally and sit side by side from
                        // the key's offset.
                        float subBarWidth = barWidth / ar.GetLongLength(0);

                        for (long j = 0; j < ar.GetLongLength(0); j++)
                        {
                            float subBarOffset = barOffset ;
                            PointF[] subar = (ar as PointF[][])[j];
                            subBarOffset += subBarWidth * j;
                            for (int m = 0; m < subar.LongLength; m++)
                            {
                                float x =  subar[m].X + subBarOffset;
                                float y = subar[m].Y > 0 ? 0 : subar[m].Y;
                                float height = Math.Abs(subar[m].Y);
                                float width = subBarWidth;
                                listRect.Add(new RectangleF(x, y, width, height));
                            }
                        }
                    }
                    i++;
                }
            }
            return listRect.ToArray();
        }
        private RectangleF[] Points2Bars(PointF[] points, long cnt)
        {
            RectangleF[] rect = new RectangleF[points.Length];

            return rect;
        }

        public override string DefaultName
        {
            get
            {
                return "Bar Plotter";
            }
        }

        public override Bitmap Thumbnail
        {
            get
            {
                // Builds a 16 by 16 icon: an 8 by 8 rectangle marker in FillColor, filled and
                // outlined with the plotter's alpha.
                Bitmap thumbnail = new Bitmap(16, 16, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                Marker shape = new Marker("line", this.options.FillColor, Marker.MarkerShape.Rectangle,new Size(8,8), 1, true);
                shape.ToBitmap();
                using (Graphics g = Graphics.FromImage(thumbnail))
                {
                    using (Pen pen = new Pen(Color.FromArgb(options.Alpha, options.LineColor), 1))
                    {
                        using (Brush brush = new SolidBrush(Color.FromArgb(options.Alpha, options.FillColor)))
                        {
                            using (Region clippingRegion = shape.ShapeRegion.Clone())
                            {
                                // The marker's path is cloned so the translation below leaves the
                                // marker's own path unchanged.
                                using (GraphicsPath path = (GraphicsPath)shape.ShapePath.Clone())
                                {
                                    Matrix m = new Matrix();
                                    // Shifts by half the line width so the outline is not cut at
                                    // the bitmap edge, and 4 px further down.
                                    m.Translate(shape.LineWidth / 2, 4 + shape.LineWidth / 2);
                                    path.Transform(m);
                                    g.FillPath(brush, path);
                                    g.DrawPath(pen, path);
                                }
                            }
                        }
                    }
                }
                return thumbnail;
            }
        }

        /// <summary>
        /// Creates a new plotter and copies this one's state with CloneFrom.
        /// </summary>
        public override object Clone()
        {
            PlotterBar r = new PlotterBar();
            r.CloneFrom(this, true);
            return r;
        }
        /// <summary>
        /// Colour settings for the bars; both setters raise OnChanged with their property name.
        /// </summary>
        [ComVisible(true)]
        public class PlotterBarParameters : VisualizerParameters
        {
            private Color lineColor = Color.Black;
            private Color fillColor = Color.Brown;
            public Color FillColor
            {
                get { return fillColor; }
                set
                {
                    fillColor = value;
                    OnChanged("FillColor");
                }
            }
            public Color LineColor
            {
                get { return lineColor; }
                set
                {
                    lineColor = value;
                    OnChanged("LineColor");
                }
            }
            /// <summary>
            /// Fresh instance with the settings copied by CloneFrom.
            /// </summary>
            public override object Clone()
            {
                PlotterBarParameters r = new PlotterBarParameters();
                r.CloneFrom(this);
                return r;
            }        
        }

    }
}
