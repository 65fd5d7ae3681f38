using System.Drawing;
using System.Drawing.Drawing2D;
using DorviTro.Data.Imaging;

namespace DorviTro.Data.Overlays {
    /// <summary>
    /// Draws a polygon as a line through its points, in document coordinates. It is hit and edited
    /// through its bounding box.
    /// </summary>
    public class PolygonOverlay : BaseGraphicsOverlay {
        protected Polygon polygon;
        protected Color color = Color.Red;
        protected float lineWidth = 1f;

        /// <summary>
        /// Red, line width 1, visible and editable.
        /// </summary>
        public PolygonOverlay(Polygon polygon) {
            this.polygon = polygon;
            Visible = true;
            Editable = true;
        }

        #region Private Meths

        protected override double GetSmallestRectangle(out double x, out double angle, out double length1, out double length2) {
            angle = 0;
            length1 = polygon.Length1;
            length2 = polygon.Length2;
            return polygon.Center(out x);
        }

        protected override void DrawOverlay(GraphicsDrawArgs args) {
            PointF[] pts = polygon.Points;
            // DrawLines needs at least two points.
            if(pts.Length > 1) {
                args.Transform.TransformPoints(pts);
                using(Pen p = new Pen(color, this.lineWidth)) {
                    args.DrawParam.DrawLines(p, pts);
                }
            }
        }

        protected override void DrawSelectedOverlay(GraphicsDrawArgs args) {
            DrawHandles(args);
        }
        #endregion

        public override bool HasPoint(Point pt) {
            return polygon.HasPoint(pt);
        }

        protected override double GetCenter(out double x) {
            return polygon.Center(out x);
        }

        protected override void OnSizeChanged(double dx, double dy) {
            // The half lengths change by dx, dy, the centre stays.
            double x, y = polygon.Center(out x);
            Matrix m = new Matrix();
            m.Translate((float)-x, (float)-y);
            m.Scale(polygon.Length1 > 0 ? (float)((polygon.Length1 + dx) / polygon.Length1) : 1f,
                    polygon.Length2 > 0 ? (float)((polygon.Length2 + dy) / polygon.Length2) : 1f, MatrixOrder.Append);
            m.Translate((float)x, (float)y, MatrixOrder.Append);
            polygon.Transform(m);
            base.OnSizeChanged(dx, dy);
        }

        protected override void OnLocationChanged(double dx, double dy) {
            Matrix m = new Matrix();
            m.Translate((float)dx, (float)dy);
            polygon.Transform(m);
            base.OnLocationChanged(dx, dy);
        }

        protected override void OnRotationChanged(double dx) {
            // As with RectangleOverlay, a positive delta turns the shape back by dx radians.
            double x, y = polygon.Center(out x);
            Matrix m = new Matrix();
            m.RotateAt((float)(-dx * radToDeg), new PointF((float)x, (float)y));
            polygon.Transform(m);
            base.OnRotationChanged(dx);
        }
    }
}
