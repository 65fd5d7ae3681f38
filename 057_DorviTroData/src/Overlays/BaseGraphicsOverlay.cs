/*
 * Hit-tests and draws the resize handles of overlays painted with GDI+. GetHandles lays out small
 * handle rectangles around the overlay's smallest rectangle, rotated and moved to its center, and
 * adds the rectangle itself. HandleType reports which one a point hits, and DrawHandles outlines
 * them all.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using DorviTro.Core.Windows.Forms;
using DorviTro.Core.Windows.Forms.Viewer;
using DorviTro.Data.Imaging;

namespace DorviTro.Data.Overlays {
    public abstract class BaseGraphicsOverlay : Base2DOverlay<IOverlay<GraphicsDrawArgs>, GraphicsDrawArgs> {

        #region Private Meths

        public override HandleTypes HandleType(Point pt, double handleWidth, double handleHeight) {
            var hs = GetHandles(handleWidth, handleHeight);
            int i = 0;
            for(i = 0; i < hs.Length; i++) {
                if(hs[i].HasPoint(pt)) {
                    // The first hit in array order wins, so a handle is reported before the body
                    // at index 9; index i maps to the enum value i + 1 steps after None.
                    return LastHandleType = HandleTypes.None + (i + 1);
                }
            }
            return LastHandleType = HandleTypes.None;
        }

        protected virtual void DrawHandles(GraphicsDrawArgs args) {
            Rectangle2[] rects = GetHandles(args.HandleWidth, args.HandleHeight);
            foreach(Rectangle2 r in rects) {
                PointF[] pts = r.Corners;
                args.Transform.TransformPoints(pts);
                // A 3-pixel white line with a 1-pixel black line drawn over it gives each outline
                // a white border.
                using(Pen p = new Pen(Color.White, 3f)) {
                    args.DrawParam.DrawLines(p, pts);
                }
                using(Pen p = new Pen(Color.Black, 1f)) {
                    args.DrawParam.DrawLines(p, pts);

                }
            }
        }

        protected virtual Rectangle2[] GetHandles(double handleWidth, double handleHeight) {

            Rectangle2[] rects = new Rectangle2[10];

            var y = GetSmallestRectangle(out double x, out double angle, out double length1, out double length2);
            rects[9] = new Rectangle2(x, y, angle, length1, length2);

            PointF[] points = new PointF[9];
            // Local positions: eight points at the corners and side midpoints at ±length1 and
            // ±length2, and a ninth on the +x axis five handle heights beyond that side.
            points[0] = new PointF(-(float)length1, -(float)length2);
            points[1] = new PointF(-(float)length1, 0);
            points[2] = new PointF(-(float)length1, (float)length2);
            points[3] = new PointF(0, (float)length2);
            points[4] = new PointF((float)length1, (float)length2);
            points[5] = new PointF((float)length1, 0);
            points[6] = new PointF((float)length1, -(float)length2);
            points[7] = new PointF(0, -(float)length2);
            points[8] = new PointF((float)(length1 + handleHeight * 5), 0);

            Matrix matrix = new Matrix();
            // The points are rotated about the origin first and the translation is then appended,
            // so they turn with the rectangle before moving to its center.
            matrix.Rotate((float)(angle * radToDeg));
            matrix.Translate((float)x, (float)y, MatrixOrder.Append);
            matrix.TransformPoints(points);

            for(int i = 0; i < points.Length; i++) {
                // Every handle stays axis-aligned (angle 0) at the given handle size, whatever the
                // rectangle's angle.
                rects[i] = new Rectangle2(points[i].X, points[i].Y, 0, handleWidth, handleHeight);
            }
            return rects;
        }
        #endregion

    }
}
