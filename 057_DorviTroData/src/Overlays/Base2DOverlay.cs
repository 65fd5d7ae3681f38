/*
 * Base for two-dimensional overlays that are moved, rotated and resized by dragging. Subclasses
 * supply the center, the smallest enclosing rectangle (center, angle and two lengths) and the hit
 * testing of handles. This class turns pointer positions into a resize cursor, an angle change, or
 * size and center changes measured in the rectangle's own rotated frame. The Perform methods pass
 * such changes to virtual hooks whose base versions only raise OnOverlayChanged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DorviTro.Core.Windows.Forms;
using DorviTro.Core.Windows.Forms.Viewer;
using DorviTro.Data.Imaging.Renderer;

namespace DorviTro.Data.Overlays {
    public abstract class Base2DOverlay<TOverlay, TDrawArgs> : BaseOverlay<TOverlay, TDrawArgs>
        where TOverlay : class, IOverlay<TDrawArgs>
        where TDrawArgs : DrawArgs {

        /// <summary>
        /// All angles are in radians: 90°, 360° and 270°. The offset is 22.5°, and the levels at
        /// 45°, 90° and 135° split the half turn into four cursor sectors.
        /// </summary>
        protected const double PI1_2 = Math.PI / 2;
        protected const double PI2 = Math.PI * 2;
        protected const double PI3_2 = PI1_2 * 3;
        protected const double offset = PI1_2 / 4;
        protected const double level1 = PI1_2 / 2;
        protected const double level2 = PI1_2;
        protected const double level3 = PI1_2 * 3 / 2;
        protected const double radToDeg = 180.0 / Math.PI;

        /// <summary>
        /// Set by subclasses through the protected setter; BaseGraphicsOverlay sets it on every
        /// HandleType call.
        /// </summary>
        private HandleTypes lastHandleType;

        /// <summary>
        /// Определяем, в какой точке объект
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public abstract HandleTypes HandleType(Point pt, double handleWidth, double handleHeight);

        /// <summary>
        /// Gets the smallest rectangle.
        /// </summary>
        /// <returns></returns>
        protected abstract double GetSmallestRectangle(out double x, out double angle, out double length1, out double length2);

        /// <summary>
        /// Gets the center.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns></returns>
        protected abstract double GetCenter(out double x);

        public void PerformLocationChange(double dx, double dy) {
            OnLocationChanged(dx, dy);
        }

        public void PerformRotationChange(double dx) {
            OnRotationChanged(dx);
        }

        public void PerformSizeChange(double dx, double dy) {
            OnSizeChanged(dx, dy);
        }

        /// <summary>
        /// The base versions only notify, so an override that applies the change but skips the base
        /// call raises no OnOverlayChanged.
        /// </summary>
        protected virtual void OnLocationChanged(double dx, double dy) {
            OnOverlayChanged();
        }

        protected virtual void OnRotationChanged(double dx) {
            OnOverlayChanged();
        }

        protected virtual void OnSizeChanged(double dx, double dy) {
            OnOverlayChanged();
        }

        public bool HasHandlePoint(Point pf, double handleWidth, double handleHeight) {
            // In BaseGraphicsOverlay, this also updates LastHandleType, as a side effect of
            // HandleType.
            return (HandleType(pf, handleWidth, handleHeight) != HandleTypes.None);
        }

        public HandleTypes LastHandleType {
            get { return lastHandleType; }
            protected set { lastHandleType = value; }
        }

        private double GetAngle(PointF ptCenter, Point pt) {
            double dx = pt.X - ptCenter.X;
            // Y is flipped because screen y grows downward, so the angle runs counterclockwise
            // from the +x axis as seen on screen; negative Atan2 results are shifted into [0, 2π).
            double dy = ptCenter.Y - pt.Y;
            double theta = Math.Atan2(dy, dx);
            if(theta < 0) theta += PI2;
            return theta;
        }
        /// <summary>
        /// Gets the cursor.
        /// </summary>
        /// <param name="pf">The pf.</param>
        /// <returns></returns>
        internal Cursor GetCursor(Point pf) {
            var y = GetCenter(out double x);
            var angle = GetAngle(new PointF((float)x, (float)y), pf);
            // Adding 22.5° and then folding modulo 180° makes opposite directions share a cursor
            // and centers each sector on its axis. For example, a point straight above the center
            // gives 90°, plus 22.5° is 112.5°, which is past 90° but within 135°, so the cursor is
            // SizeNS.
            angle += Base2DOverlay<TOverlay, TDrawArgs>.offset;
            angle %= Math.PI;

            if(Base2DOverlay<TOverlay, TDrawArgs>.level1 >= angle)
                return Cursors.SizeWE;
            if(Base2DOverlay<TOverlay, TDrawArgs>.level2 >= angle)
                return Cursors.SizeNESW;
            if(Base2DOverlay<TOverlay, TDrawArgs>.level3 >= angle)
                return Cursors.SizeNS;
            return Cursors.SizeNWSE;
        }

        public double GetAngleDelta(Point pt1, Point pt2) {
            var y = GetCenter(out double x);
            PointF ptCenter = new PointF((float)x, (float)y);
            // This is a plain difference in radians and is not wrapped, so points at 10° and 350°
            // give about -340° expressed in radians rather than 20°.
            return GetAngle(ptCenter, pt1) - GetAngle(ptCenter, pt2);
        }

        public double GetSizeDelta(Point pt1, Point pt2, out double dx) {
            var wp = new[] { new PointF(pt1.X, pt1.Y), new PointF(pt2.X, pt2.Y) };

            var y = GetSmallestRectangle(out double x, out double angle, out double length1, out double length2);
            Matrix matrix = new Matrix();
            // Translating to the rectangle's center and then rotating by minus its angle
            // (converted to degrees for Matrix) puts the points in the rectangle's frame, with its
            // axes along x and y.
            matrix.Translate((float)-x, (float)-y);
            matrix.Rotate((float)-(angle * radToDeg), MatrixOrder.Append);
            matrix.TransformPoints(wp);

            // Absolute values measure distance from the center, so either side of the rectangle
            // gives the same sign. For example, angle 0, center (10,10), pt1 (16,10) and pt2
            // (14,10) give dx = 6 - 4 = 2 and a return value of 0.
            dx = Math.Abs(wp[0].X) - Math.Abs(wp[1].X);
            return Math.Abs(wp[0].Y) - Math.Abs(wp[1].Y);
        }

        /// <summary>
        /// Gets the size delta.
        /// </summary>
        /// <param name="changeSizeType">The change size type.</param>
        /// <param name="pt1">The PT1.</param>
        /// <param name="pt2">The PT2.</param>
        /// <param name="centerDelta">The center delta.</param>
        /// <returns></returns>
        internal PointF GetSizeAndCenterDelta(UpdateOverlayTypes changeSizeType, Point pt1, Point pt2, out PointF centerDelta) {

            PointF[] wp = new[] { new PointF(pt1.X, pt1.Y), new PointF(pt2.X, pt2.Y) };
            double x, angle, length1, length2;
            double y = GetSmallestRectangle(out x, out angle, out length1, out length2);
            Matrix matrix = new Matrix(); // in current GDI, otherwise angle can be regarded ok but it wil be tilted around a top-left axis
            matrix.Translate((float)-x, (float)-y);
            matrix.Rotate((float)-(angle * radToDeg), MatrixOrder.Append);
            matrix.TransformPoints(wp);

            // Half of the change in distance from the center along each axis.
            double dx = (Math.Abs(wp[0].X) - Math.Abs(wp[1].X)) / 2;
            double dy = (Math.Abs(wp[0].Y) - Math.Abs(wp[1].Y)) / 2;

            // Half of the raw local displacement becomes the center shift. With pt1 at local
            // (10,0), pt2 at (6,0) and Width, the size delta is (2,0) and the center moves by 2. A
            // side at ±length1 grown by 2 around a center moved by 2 therefore keeps the opposite
            // side where it was.
            var origPoint = new PointF[] { new PointF(((wp[0].X - wp[1].X) / 2), ((wp[0].Y - wp[1].Y) / 2)) };
            // Height keeps only the y parts and Width keeps only the x parts; any other type keeps
            // both.
            switch(changeSizeType) {
                case UpdateOverlayTypes.Height:
                    dx = 0;
                    origPoint[0].X = 0;
                    break;
                case UpdateOverlayTypes.Width:
                    dy = 0;
                    origPoint[0].Y = 0;
                    break;
            }
            var returnDifference = new PointF((float)dx, (float)dy);

            matrix.Reset();
            // Rotation only, with no translation, because centerDelta is a direction vector turned
            // back from the rectangle's frame into document axes.
            matrix.Rotate((float)(angle * radToDeg));
            matrix.TransformPoints(origPoint);
            centerDelta = origPoint[0];

            return returnDifference;
        }
    }
}
