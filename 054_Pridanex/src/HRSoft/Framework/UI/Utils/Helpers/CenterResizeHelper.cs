/*
 * Lets the user resize a SplitOpticViewerRectangle by dragging its edges or corners, and hands
 * each new size to a callback rather than setting it. While no button is pressed, a mouse move
 * over the element picks an anchor from the border band the pointer is in and sets a matching
 * cursor. A left press captures the mouse and records a start point in the parent's coordinates.
 * Each captured move turns the distance since the last move into a doubled size change for the
 * anchored sides, optionally keeps the aspect ratio, and passes the result on. Attach must run
 * before any event arrives, and Detach undoes all of it.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.UI.Utils.Controls.SplitOpticViewer;
using log4net;

namespace Pridanex.HRSoft.Framework.UI.Utils.Helpers
{
    public class CenterResizeHelper
    {
        #region Static Fields

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        /// <summary>
        /// When true, ComputeTargetSize recomputes one dimension from the other using the target's
        /// current width-to-height ratio.
        /// </summary>
        private readonly bool preserveRatio;

        /// <summary>
        /// Receives each accepted new size; the helper never sets the target's size itself, so
        /// nothing changes unless the callback does it.
        /// </summary>
        private readonly Action<Size> resizeCallback;

        /// <summary>
        /// Width of the band along each border, in the target's coordinates, within which the
        /// pointer selects an anchor.
        /// </summary>
        private readonly double threshold;

        /// <summary>
        /// Chosen while hovering and kept for the whole drag, because the captured branch of
        /// OnMouseMove does not call UpdateAnchorAndCursor.
        /// </summary>
        private Anchor anchor;

        /// <summary>
        /// True only while CaptureMouse succeeded and the button has not been released; it switches
        /// OnMouseMove between resizing and hover tracking.
        /// </summary>
        private bool isMouseCaptured;

        /// <summary>
        /// Pointer position in the parent's coordinates at the previous step; it moves to the
        /// current point after every captured move, so each delta covers only the last move.
        /// </summary>
        private Point startDraggingPoint;

        private SplitOpticViewerRectangle target;
        #endregion

        #region Constructors and Destructors

        public CenterResizeHelper(Action<Size> resizeCallback, double threshold, bool preserveRatio)
        {
            this.resizeCallback = resizeCallback;
            this.threshold = threshold;
            this.preserveRatio = preserveRatio;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Width over height of the target as it is laid out now, so 200 by 100 gives 2; it is read
        /// only after ComputeTargetSize has checked preserveRatio, so the 1 branch is not reached
        /// from there.
        /// </summary>
        private double AspectRatio
        {
            get { return this.preserveRatio ? this.target.ActualWidth / this.target.ActualHeight : 1; }
        }

        #endregion

        #region Public Methods and Operators

        public void Attach(SplitOpticViewerRectangle element)
        {
            this.target = element;
            this.target.MouseMove += this.OnMouseMove;
            this.target.MouseLeave += this.OnMouseLeave;
            this.target.PreviewMouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.target.PreviewMouseLeftButtonUp += this.OnMouseLeftButtonUp;
        }

        /// <summary>
        /// Returns at once when nothing is attached; it resets the cursor, anchor and capture state
        /// before unsubscribing, so a detach in the middle of a drag leaves no captured mouse
        /// behind.
        /// </summary>
        public void Detach()
        {
            if (this.target == null)
            {
                return;
            }
            this.target.Cursor = Cursors.Arrow;
            this.anchor = Anchor.Undefined;
            if (this.target.IsMouseCaptureWithin)
            {
                this.target.ReleaseMouseCapture();
            }
            this.isMouseCaptured = false;

            this.target.MouseMove -= this.OnMouseMove;
            this.target.MouseLeave -= this.OnMouseLeave;
            this.target.PreviewMouseLeftButtonDown -= this.OnMouseLeftButtonDown;
            this.target.PreviewMouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.target = null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deltas are previous minus current pointer position, so moving up or left gives positive
        /// values. They are doubled, so the size changes by twice the pointer's travel: dragging
        /// the top edge up 5 units gives deltaY 5, doubled to 10, and the height grows by 10.
        /// Bottom and right subtract instead, so dragging those edges down or right also grows the
        /// size. With Undefined the size comes back unchanged.
        /// </summary>
        private Vector ComputeTargetSize(Vector size, double deltaX, double deltaY)
        {
            deltaX *= 2.0;
            deltaY *= 2.0;
            switch (anchor)
            {
                case Anchor.Top:
                    size.Y += deltaY;
                    break;
                case Anchor.Bottom:
                    size.Y -= deltaY;
                    break;
                case Anchor.Left:
                    size.X += deltaX;
                    break;
                case Anchor.Right:
                    size.X -= deltaX;
                    break;
                case Anchor.BottomRight:
                    size.Y -= deltaY;
                    size.X -= deltaX;
                    break;
                case Anchor.BottomLeft:
                    size.Y -= deltaY;
                    size.X += deltaX;
                    break;
                case Anchor.TopLeft:
                    size.Y += deltaY;
                    size.X += deltaX;
                    break;
                case Anchor.TopRight:
                    size.Y += deltaY;
                    size.X -= deltaX;
                    break;
                default:
                    return size;
            }

            if (!preserveRatio)
            {
                return size;
            }

            if (anchor == Anchor.BottomRight || anchor == Anchor.BottomLeft || anchor == Anchor.TopLeft || anchor == Anchor.TopRight)
            {
                // For corners the comparison is on the magnitudes of the doubled deltas. When deltaY
                // is larger, the width follows the new height. Otherwise the height follows the new
                // width.
                if (Math.Abs(deltaX) < Math.Abs(deltaY))
                {
                    size.X = size.Y * AspectRatio;
                }
                else
                {
                    size.Y = size.X / AspectRatio;
                }
            }
            else if (anchor == Anchor.Left || anchor == Anchor.Right)
            {
                // Example with ratio 2 from a 200 by 100 target: anchor Right and a pointer moving
                // 5 units right give deltaX -5, doubled to -10, so the width becomes 210 and the
                // height 105.
                size.Y = size.X / AspectRatio;
            }
            else
            {
                // Top and bottom drags let the width follow the new height.
                size.X = size.Y * AspectRatio;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Computed target size: X '{0}',Y '{1}' ", size.X, size.Y));
            }
            return size;
        }

        /// <summary>
        /// Clears the global override cursor, not target.Cursor, and forgets the anchor, so a press
        /// made before the next hover move starts a drag that does not resize.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
            this.anchor = Anchor.Undefined;
        }

        /// <summary>
        /// Runs on the tunnelling preview event; marking it handled keeps the press from reaching
        /// the bubbling MouseLeftButtonDown handlers of the target and its children. Capture is
        /// taken even with an Undefined anchor, and then later moves change nothing until release.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.target.IsMouseOver)
            {
                return;
            }
            e.Handled = true;
            this.isMouseCaptured = this.target.CaptureMouse();
            // The parent's coordinates are used so the start point and later positions do not
            // shift when the target's own size or position changes during the drag.
            this.startDraggingPoint = e.GetPosition(this.target.Parent as UIElement);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.target.IsMouseCaptureWithin)
            {
                this.target.ReleaseMouseCapture();
            }
            // Cleared even when capture was already lost, so the next move goes back to hover
            // tracking.
            this.isMouseCaptured = false;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.isMouseCaptured)
            {
                var currentPosition = e.GetPosition(target.Parent as UIElement);

                TryPerformResize(currentPosition);

                // Updated even when TryPerformResize rejects the step, so travel during a rejected
                // step is not carried into the next one.
                this.startDraggingPoint = currentPosition;
            }
            else
            {
                // Hover positions are relative to the target so they can be compared with its
                // ActualWidth and ActualHeight.
                var currentPosition = e.GetPosition(this.target);
                this.anchor = this.UpdateAnchorAndCursor(currentPosition);
            }
        }

        private void TryPerformResize(Point relativeMousePosition)
        {
            var deltaX = this.startDraggingPoint.X - relativeMousePosition.X;
            var deltaY = this.startDraggingPoint.Y - relativeMousePosition.Y;

            var originalSize = new Vector(this.target.ActualWidth, this.target.ActualHeight);

            Vector resultingSize = this.ComputeTargetSize(originalSize, deltaX, deltaY);
            // The size is computed before these checks; an Undefined anchor already returns it
            // unchanged, and this return keeps that value from reaching the callback.
            if (this.anchor == Anchor.Undefined)
            {
                return;
            }
            if (this.resizeCallback == null)
            {
                return;
            }
            // A step that would make either dimension negative is dropped, not clamped; a zero
            // dimension is still passed on.
            if (resultingSize.X < 0 || resultingSize.Y < 0)
            {
                return;
            }
            this.resizeCallback(new Size(resultingSize.X, resultingSize.Y));
        }

        /// <summary>
        /// Corners are tested before edges, so a point within the threshold of two borders gets the
        /// corner. With threshold 5 on a 200 by 100 target, (3, 97) gives BottomLeft and (198, 50)
        /// gives Right. Right is tested before Left, so on a target narrower than twice the
        /// threshold a point within reach of both sides selects Right.
        /// </summary>
        private Anchor UpdateAnchorAndCursor(Point relativeMousePosition)
        {
            if (relativeMousePosition.X <= threshold && relativeMousePosition.Y <= threshold)
            {
                target.Cursor = Cursors.SizeNWSE;
                return Anchor.TopLeft;
            }

            if (relativeMousePosition.X >= target.ActualWidth - threshold && relativeMousePosition.Y <= threshold)
            {
                target.Cursor = Cursors.SizeNESW;
                return Anchor.TopRight;
            }

            if (relativeMousePosition.X <= threshold && relativeMousePosition.Y >= target.ActualHeight - threshold)
            {
                target.Cursor = Cursors.SizeNESW;
                return Anchor.BottomLeft;
            }

            if (relativeMousePosition.X >= target.ActualWidth - threshold && relativeMousePosition.Y >= target.ActualHeight - threshold)
            {
                target.Cursor = Cursors.SizeNWSE;
                return Anchor.BottomRight;
            }

            if (relativeMousePosition.X >= target.ActualWidth - threshold)
            {
                target.Cursor = Cursors.SizeWE;
                return Anchor.Right;
            }

            if (relativeMousePosition.X <= threshold)
            {
                target.Cursor = Cursors.SizeWE;
                return Anchor.Left;
            }

            if (relativeMousePosition.Y <= threshold)
            {
                target.Cursor = Cursors.SizeNS;
                return Anchor.Top;
            }

            if (relativeMousePosition.Y >= target.ActualHeight - threshold)
            {
                target.Cursor = Cursors.SizeNS;
                return Anchor.Bottom;
            }

            target.Cursor = Cursors.Arrow;
            return Anchor.Undefined;
        }

        #endregion

        private enum Anchor
        {
            Top, 

            TopLeft, 

            TopRight, 

            Left, 

            Right, 

            BottomRight, 

            BottomLeft, 

            Bottom, 

            Undefined, 
        }
    }
}
