/*
 * Draws the stored series of a Plotter as dots. Render maps each point from document coordinates
 * into the view through the layer's ScaleMatrix and fills a circle of PointSize pixels around it,
 * using the colour and opacity from PlotterPointsParameters. Unlike PlotterLines, rows with a
 * single point are drawn too.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Draws every point of every series as a small filled circle.
    /// </summary>
    public class PlotterPoints : Plotter<PlotterPoints.PlotterPointsParameters>
    {
        /// <summary>
        /// Diameter of a point in pixels.
        /// </summary>
        private const float PointSize = 4;

        public PlotterPoints()
        {
            Name = "Points Plotter";
        }

        public override string DefaultName
        {
            get { return "Points Plotter"; }
        }

        public override void Render(Graphics g)
        {
            Matrix transform = this.ScaleMatrix;
            // The circle's box starts half a diameter left of and above the point, so the dot is
            // centred on it: a point mapped to (10, 10) fills the box from (8, 8) with size 4 by
            // 4, whatever the zoom.
            float radius = PointSize / 2f;
            using (Brush brush = new SolidBrush(Color.FromArgb(options.Alpha, options.PointColor)))
            {
                foreach (Array series in pointsToPlot.Values)
                {
                    // A jagged series is drawn row by row; any other series is taken as one flat
                    // row.
                    PointF[][] rows = series as PointF[][] ?? new PointF[][] { (PointF[])series };
                    foreach (PointF[] row in rows)
                    {
                        // Copied because TransformPoints overwrites its argument, and the stored
                        // points must stay in document coordinates.
                        PointF[] points = (PointF[])row.Clone();
                        transform.TransformPoints(points);
                        foreach (PointF p in points)
                        {
                            g.FillEllipse(brush, p.X - radius, p.Y - radius, PointSize, PointSize);
                        }
                    }
                }
            }
        }

        public override object Clone()
        {
            PlotterPoints r = new PlotterPoints();
            r.CloneFrom(this, true);
            return r;
        }

        [ComVisible(true)]
        public class PlotterPointsParameters : VisualizerParameters
        {
            private Color pointColor = Color.Blue;

            public Color PointColor
            {
                get { return pointColor; }
                set
                {
                    pointColor = value;
                    OnChanged("PointColor");
                }
            }

            public override object Clone()
            {
                PlotterPointsParameters r = new PlotterPointsParameters();
                r.CloneFrom(this);
                r.pointColor = pointColor;
                return r;
            }
        }
    }
}
