/*
 * Draws a rotated rectangle, filled or outlined, and edits it in place. Location, size and
 * rotation changes update the stored rectangle before the base raises the change notification.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DorviTro.Data.Overlays {
    public class RectangleOverlay : BaseGraphicsOverlay {
        /// <summary>
        /// Holds the center, angle and half-lengths of the shape; every edit, hit test and draw
        /// reads this one value.
        /// </summary>
        protected DorviTro.Data.Imaging.Rectangle2 rect;
        protected bool filled;

        public RectangleOverlay(double x, double y, double angle, double length1, double length2)
            : this(new DorviTro.Data.Imaging.Rectangle2(x, y, angle, length1, length2), Color.Red, 1, true) {
            Visible = true;
            Editable = true;
        }

        public RectangleOverlay(DorviTro.Data.Imaging.Rectangle2 rect, Color color, float lineWidth, bool filled) {
            Visible = true;
            this.rect = rect;
            this.color = color;
            this.lineWidth = lineWidth;
            this.filled = filled;
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public RectangleOverlay()
            : this(0, 0, 0, 0, 0) {
        }

        protected Color color = Color.Red;
        protected float lineWidth = 1f;

        #region Private Meths

        protected override double GetSmallestRectangle(out double x, out double angle, out double length1, out double length2) {
            // The stored rectangle is its own smallest rectangle; its y goes out as the return
            // value.
            x = rect.X;
            angle = rect.Angle;
            length1 = rect.Length1;
            length2 = rect.Length2;

            return rect.Y;
        }

        protected override void DrawOverlay(GraphicsDrawArgs args) {
            PointF[] pts = rect.Corners;
            // Corners are mapped through the view transform before drawing.
            args.Transform.TransformPoints(pts);
            if(filled) {
                using(SolidBrush s = new SolidBrush(color))
                    args.DrawParam.FillPolygon(s, pts);
            } else {
                using(Pen p = new Pen(color, this.lineWidth)) {
                    args.DrawParam.DrawLines(p, pts);

                }
            }
        }

        protected override void DrawSelectedOverlay(GraphicsDrawArgs args) {
            // Selection draws only the handles, which include the rectangle outline at index 9.
            DrawHandles(args);
        }
        #endregion

        public override bool HasPoint(Point pt) {
            // Hit testing uses the full rectangle, not the handles.
            return (rect.HasPoint(pt));
        }

        protected override double GetCenter(out double x) {
            x = rect.X;
            return rect.Y;
        }

        protected override void OnSizeChanged(double dx, double dy) {
            // Lengths never fall below 0.5; for example, Length1 2 with dx -5 gives 0.5.
            rect.Length1 = System.Math.Max(0.5, rect.Length1 + dx);
            rect.Length2 = System.Math.Max(0.5, rect.Length2 + dy);
            base.OnSizeChanged(dx, dy);
        }

        protected override void OnLocationChanged(double dx, double dy) {
            rect.X = rect.X + dx;
            rect.Y = rect.Y + dy;
            base.OnLocationChanged(dx, dy);
        }

        protected override void OnRotationChanged(double dx) {
            rect.Angle -= dx;
            base.OnRotationChanged(dx);
        }
    }
}
