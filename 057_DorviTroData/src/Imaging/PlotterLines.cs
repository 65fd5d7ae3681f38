/*
 * Draws the stored series of a Plotter as polylines. Render maps each series' points from document
 * coordinates into the view through the layer's ScaleMatrix, then joins them with a one-pixel pen
 * whose colour and opacity come from PlotterLinesParameters.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Draws every series as a line through its points.
    /// </summary>
    public class PlotterLines : Plotter<PlotterLines.PlotterLinesParameters>
    {
        public PlotterLines()
        {
            Name = "Lines Plotter";
        }

        public override string DefaultName
        {
            get { return "Lines Plotter"; }
        }

        public override void Render(Graphics g)
        {
            Matrix transform = this.ScaleMatrix;
            // The pen width of 1 is in view pixels, because the points are transformed before
            // drawing rather than the Graphics.
            using (Pen pen = new Pen(Color.FromArgb(options.Alpha, options.LineColor), 1))
            {
                foreach (Array series in pointsToPlot.Values)
                {
                    // A rank 2 series is one line per row.
                    PointF[][] lines = series as PointF[][] ?? new PointF[][] { (PointF[])series };
                    foreach (PointF[] line in lines)
                    {
                        // DrawLines needs at least two points, so rows of zero or one point are
                        // skipped and draw nothing.
                        if (line.Length > 1)
                        {
                            // TransformPoints rewrites the array in place; the copy keeps the
                            // stored series in document coordinates for the next render.
                            PointF[] points = (PointF[])line.Clone();
                            transform.TransformPoints(points);
                            g.DrawLines(pen, points);
                        }
                    }
                }
            }
        }

        public override object Clone()
        {
            PlotterLines r = new PlotterLines();
            r.CloneFrom(this, true);
            return r;
        }

        [ComVisible(true)]
        public class PlotterLinesParameters : VisualizerParameters
        {
            private Color lineColor = Color.Blue;

            public Color LineColor
            {
                get { return lineColor; }
                set
                {
                    lineColor = value;
                    OnChanged("LineColor");
                }
            }

            public override object Clone()
            {
                PlotterLinesParameters r = new PlotterLinesParameters();
                r.CloneFrom(this);
                // The field is set directly, so the copy raises no PropertyChanged event.
                r.lineColor = lineColor;
                return r;
            }
        }
    }
}
