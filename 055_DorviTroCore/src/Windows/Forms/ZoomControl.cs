/*
 * Maps a document rectangle onto an on-screen view rectangle (ViewBounds) according to a zoom
 * mode, and keeps the zoom factor, scroll bars and repainting in step with it. Changes to the zoom
 * mode, document rectangle or control size go through OnViewChanged, which computes new view
 * bounds. The ViewBounds setter then recomputes zoomFactor and calls UpdateView, which clamps the
 * scroll offset and invalidates. Wheel, key and scroll-bar input turn scroll values into negative
 * view offsets through the same setter. Painting of DoubleBuffer is forwarded to the virtual
 * PaintView, and ClientPointToDocument maps client points back into document coordinates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;

namespace DorviTro.Core.Windows.Forms
{
    public class ZoomControl : ScrollableControl
    {
        #region Fields

        /// <summary>
        /// Where the document is drawn, in client coordinates; X and Y become negative as the view
        /// is scrolled, so the scroll position is the negated location.
        /// </summary>
        protected Rectangle viewBounds;
        /// <summary>
        /// The document's own coordinate space; its width and height are the divisors for every
        /// zoom factor and for ClientPointToDocument.
        /// </summary>
        protected Rectangle documentRectangle;

        protected ZoomType zoomType = ZoomType.FitToWindow;
        /// <summary>
        /// Average of the horizontal and vertical view-to-document scale, kept in step by
        /// ResetZoomFactor whenever ViewBounds changes.
        /// </summary>
        protected float zoomFactor = 1.0f;

        /// <summary>
        /// Lower and upper limits enforced by CheckZoom after ZoomIn and ZoomOut.
        /// </summary>
        protected float minZoomFactor = 0.01f;
        protected float maxZoomFactor = 1000f;
        protected float stepZoomFactor = 0.2f;

        /// <summary>
        /// Gates scroll bar display, mouse-wheel scrolling and keyboard scrolling.
        /// </summary>
        protected bool scrollable;
        private bool zoomToRectange;
        #endregion

        #region Properties

        /// <summary>
        /// When false, ZoomToRectangle changes nothing and only returns the current factor.
        /// </summary>
        public bool ZoomToRectange
        {
            get { return zoomToRectange; }
            set { zoomToRectange = value; }
        }

        #endregion

        #region Ctors

        /// <summary>
        /// The field starts as an empty rectangle, so assigning 512x512 counts as a change and runs
        /// OnViewChanged(true) under the default FitToWindow mode.
        /// </summary>
        public ZoomControl()
        {
            this.DoubleBuffer.DoubleBufferPaint += this.OnPaintView;
            this.DocumentRectangle = new Rectangle(0, 0, 512, 512);
        }

        #endregion

        #region OnPaintView

        /// <summary>
        /// Forwards DoubleBuffer's paint event so subclasses only need to override PaintView.
        /// </summary>
        private void OnPaintView(object sender, PaintEventArgs e)
        {
            this.PaintView(e);
        }

        #endregion

        #region Events

        public event EventHandler ZoomTypeChanged;
        public event EventHandler DocumentRectangleChanged;

        #endregion

        /// <summary>
        /// The view is recomputed before the event is raised, so ZoomTypeChanged handlers already
        /// see the new bounds.
        /// </summary>
        private void OnZoomTypeChanged()
        {
            this.OnViewChanged(false);
            if (this.ZoomTypeChanged != null)
            {
                this.ZoomTypeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// updateDocument is true when the document or zoom mode changed; None and Custom then
        /// re-anchor the view at the document location, while false keeps the current scroll
        /// offset. CustomUnproportional falls to the default branch and leaves the view unchanged.
        /// </summary>
        private void OnViewChanged(bool updateDocument)
        {
            switch (zoomType)
            {
                default:
                    break;

                // Draws the document at 1:1; the else branch calls UpdateView directly because the
                // setter does nothing when the bounds are unchanged.
                case ZoomType.None:
                    if (updateDocument)
                    {
                        this.ViewBounds = this.DocumentRectangle;
                    }
                    else
                    {
                        this.UpdateView();
                    }
                    break;

                // Stretches the document over the whole client area without keeping its aspect
                // ratio. Client 800x400 with a 512x512 document gives (1.5625 + 0.78125) / 2 =
                // 1.171875.
                case ZoomType.FitToWindow:
                    this.HorizontalScroll.Visible = false;
                    this.VerticalScroll.Visible = false;

                    this.ViewBounds = this.DoubleBuffer.ClientRectangle;

                    // Recomputed here because the ViewBounds setter skips ResetZoomFactor when the
                    // bounds did not change.
                    this.zoomFactor = ((float)this.ViewBounds.Width / this.DocumentRectangle.Size.Width +
                    (float)this.ViewBounds.Height / this.DocumentRectangle.Size.Height) * 0.5f;
                    break;

                // Keeps the aspect ratio by applying the smaller axis scale to both sides,
                // anchored at the client origin. Client 800x400 with 512x512 gives scaleX 1.5625
                // and scaleY 0.78125, so the width shrinks to 400 and the view is 400x400 with
                // factor 0.78125.
                case ZoomType.DocumentFit:
                    this.HorizontalScroll.Visible = false;
                    this.VerticalScroll.Visible = false;

                    Rectangle viewBounds = this.DoubleBuffer.ClientRectangle;
                    Double scaleX = (Double)viewBounds.Width / (Double)this.DocumentRectangle.Width;
                    Double scaleY = (Double)viewBounds.Height / (Double)this.DocumentRectangle.Height;

                    if (scaleX < scaleY)
                    {
                        viewBounds.Height = (int)(scaleX * this.DocumentRectangle.Height);
                    }
                    else
                    {
                        viewBounds.Width = (int)(scaleY * this.DocumentRectangle.Width);
                    }

                    this.ViewBounds = viewBounds;

                    this.zoomFactor = ((float)this.ViewBounds.Width / this.DocumentRectangle.Size.Width +
                    (float)this.ViewBounds.Height / this.DocumentRectangle.Size.Height) * 0.5f;
                    break;

                // Size comes from zoomFactor with a floor of 3 pixels per side. Because the setter
                // then recomputes the factor from the truncated size, 512 * 1.1 = 563.2 becomes
                // 563, and the stored factor becomes 563/512, about 1.0996.
                case ZoomType.Custom:
                    Size size = new Size(Math.Max(3, (int)(this.DocumentRectangle.Size.Width * this.zoomFactor)),
                    Math.Max(3, (int)(this.DocumentRectangle.Size.Height * this.zoomFactor)));
                    if (updateDocument)
                    {
                        this.ViewBounds = new Rectangle(this.DocumentRectangle.Location, size);
                    }
                    else
                    {
                        this.ViewBounds = new Rectangle(new Point(this.ViewBounds.Location.X, this.ViewBounds.Location.Y), size);
                    }
                    break;
            }
        }

        /// <summary>
        /// Invalidate(true) repaints child controls as well.
        /// </summary>
        private void UpdateView()
        {
            this.UpdateScroll();
            
            this.Invalidate(true);
        }

        /// <summary>
        /// Bars appear only when Scrollable is set and the view exceeds the client area on that
        /// axis. The offset is clamped by writing the field directly, so the setter, and with it
        /// UpdateView, is not re-entered.
        /// </summary>
        private void UpdateScroll()
        {
            bool vertScrollVisible = Scrollable && this.ViewBounds.Height > this.DoubleBuffer.ClientSize.Height;
            bool horzScrollVisible = Scrollable && this.ViewBounds.Width > this.DoubleBuffer.ClientSize.Width;

            if (vertScrollVisible || horzScrollVisible)
            {
                switch (zoomType)
                {
                    case ZoomType.None:
                    case ZoomType.Custom:
                        // The view's left edge may not start to the right of the document origin,
                        // for example after scrolling past the start.
                        if (viewBounds.X > DocumentRectangle.X)
                        {
                            viewBounds.X = DocumentRectangle.X;
                        }

                        // Removes a gap at the right edge. With client width 500 and a view 800
                        // wide at X = -400, Right is 400, so X moves by 100 to -300 and Right
                        // becomes 500.
                        if (viewBounds.Right < this.DoubleBuffer.ClientSize.Width)
                        {
                            if (horzScrollVisible)
                            {
                                viewBounds.X += this.DoubleBuffer.ClientSize.Width - viewBounds.Right;
                            }
                            else
                            {
                                viewBounds.X = 0;
                            }
                        }

                        if (viewBounds.Y > DocumentRectangle.Y)
                        {
                            viewBounds.Y = DocumentRectangle.Y;
                        }

                        if (viewBounds.Bottom < this.DoubleBuffer.ClientSize.Height)
                        {
                            if (vertScrollVisible)
                            {
                                viewBounds.Y += this.DoubleBuffer.ClientSize.Height - viewBounds.Bottom;
                            }
                            else
                            {
                                viewBounds.Y = 0;
                            }
                        }
                        break;
                }

                AdjustFormScrollbars(viewBounds.Size);

                // The scroll position is the negated view offset.
                ScrollBarPosition = new Point(-this.ViewBounds.Left, -this.ViewBounds.Top);
            }
            else
            {
                // When nothing overflows, or Scrollable is false, the view is pinned to the
                // top-left corner.
                this.viewBounds.Y = 0;
                this.viewBounds.X = 0;
            }

            this.VerticalScroll.Visible = vertScrollVisible;
            this.HorizontalScroll.Visible = horzScrollVisible;
        }

        /// <summary>
        /// Turns a scroll value into a negative offset and applies it through the setter, so
        /// UpdateView re-clamps it. Wheel-up at the top gives NewValue -120, Y = +120, which
        /// UpdateScroll pulls back to the document's Y.
        /// </summary>
        private void UpdateScroll(ScrollEventArgs e)
        {
            Rectangle viewBounds = this.ViewBounds;
            switch (e.ScrollOrientation)
            {
                case ScrollOrientation.HorizontalScroll:
                    viewBounds.X = -e.NewValue;
                    break;
                case ScrollOrientation.VerticalScroll:
                    viewBounds.Y = -e.NewValue;
                    break;
            }
            this.ViewBounds = viewBounds;
        }

        /// <summary>
        /// The default drawing is a green ellipse inset 20 pixels; the 40-pixel check keeps the
        /// inflated rectangle from collapsing to zero or negative size.
        /// </summary>
        protected virtual void PaintView(PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(Color.Green))
            {
                Rectangle bounds = this.ViewBounds;
                if ((bounds.Width > 40) &&
                    (bounds.Height > 40))
                {
                    bounds.Inflate(-20, -20);
                    e.Graphics.FillEllipse(brush, bounds);
                }
            }
        }

        /// <summary>
        /// UpdateView is called explicitly because modes like Custom yield the same bounds after a
        /// resize, and the setter would then skip the repaint and the scroll-bar update.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.OnViewChanged(false);
            this.UpdateView();
        }

        #region View

        /// <summary>
        /// Setter is private; assigning an equal value does nothing, and does not repaint.
        /// </summary>
        public Rectangle ViewBounds
        {
            get { return this.viewBounds; }
            private set
            {
                if (this.viewBounds != value)
                {
                    this.viewBounds = value;
                    this.ResetZoomFactor();
                    this.UpdateView();
                }
            }
        }

        /// <summary>
        /// None always forces 1.0; every other mode averages the two axis scales. No min/max clamp
        /// is applied here.
        /// </summary>
        private void ResetZoomFactor()
        {
            switch (zoomType)
            {
                case ZoomType.None:
                    this.zoomFactor = 1.0f;
                    break;

                default:
                    this.zoomFactor = ((float)this.ViewBounds.Size.Width / this.DocumentRectangle.Size.Width +
                                       (float)this.ViewBounds.Size.Height / this.DocumentRectangle.Size.Height) * 0.5f;
                    break;
            }
        }

        /// <summary>
        /// Arrow keys are claimed as input keys so they reach OnKeyDown instead of moving focus.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        /// <summary>
        /// Shift turns the wheel into horizontal scrolling. A positive Delta moves toward the
        /// start, so with vert 200 and Delta 120 the new value is 80. The event is marked handled
        /// so a parent does not scroll as well.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (this.Scrollable && !((HandledMouseEventArgs)e).Handled)
            {
                int vert = this.VerticalScroll.Value;
                int horz = this.HorizontalScroll.Value;
                int newValue, oldValue;
                ScrollOrientation scroll;
                if ((ModifierKeys & Keys.Shift) != 0)
                {
                    scroll = ScrollOrientation.HorizontalScroll;
                    newValue = horz - e.Delta;
                    oldValue = horz;
                }
                else
                {
                    scroll = ScrollOrientation.VerticalScroll;
                    newValue = vert - e.Delta;
                    oldValue = vert;
                }
                this.UpdateScroll(new ScrollEventArgs(ScrollEventType.ThumbPosition, oldValue, newValue, scroll));
                if (e is HandledMouseEventArgs)
                {
                    ((HandledMouseEventArgs)e).Handled = true;
                }
            }
        }

        /// <summary>
        /// Home and End jump to the vertical minimum and maximum; Page keys move by LargeChange and
        /// arrow keys by SmallChange. Other keys reset Handled to false and cause no scroll.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (this.Scrollable && !e.Handled)
            {
                int vert = this.VerticalScroll.Value;
                int horz = this.HorizontalScroll.Value;
                int newValue = 0, oldValue = 0;
                ScrollOrientation scroll = ScrollOrientation.VerticalScroll;
                e.Handled = true;

                switch (e.KeyCode)
                {
                    case Keys.Home:
                        scroll = ScrollOrientation.VerticalScroll;
                        newValue = this.VerticalScroll.Minimum;
                        oldValue = vert;
                        e.Handled = true;
                        break;
                    case Keys.End:
                        scroll = ScrollOrientation.VerticalScroll;
                        newValue = this.VerticalScroll.Maximum;
                        oldValue = vert;
                        e.Handled = true;
                        break;
                    case Keys.PageUp:
                        scroll = ScrollOrientation.VerticalScroll;
                        newValue = vert - this.VerticalScroll.LargeChange;
                        oldValue = vert;
                        e.Handled = true;
                        break;
                    case Keys.PageDown:
                        scroll = ScrollOrientation.VerticalScroll;
                        newValue = vert + this.VerticalScroll.LargeChange;
                        oldValue = vert;
                        e.Handled = true;
                        break;
                    case Keys.Up:
                        scroll = ScrollOrientation.VerticalScroll;
                        newValue = vert - this.VerticalScroll.SmallChange;
                        oldValue = vert;
                        e.Handled = true;
                        break;
                    case Keys.Down:
                        scroll = ScrollOrientation.VerticalScroll;
                        newValue = vert + this.VerticalScroll.SmallChange;
                        oldValue = vert;
                        e.Handled = true;
                        break;
                    case Keys.Left:
                        scroll = ScrollOrientation.HorizontalScroll;
                        newValue = horz - this.HorizontalScroll.SmallChange;
                        oldValue = horz;
                        e.Handled = true;
                        break;
                    case Keys.Right:
                        scroll = ScrollOrientation.HorizontalScroll;
                        newValue = horz + this.HorizontalScroll.SmallChange;
                        oldValue = horz;
                        e.Handled = true;
                        break;
                    default:
                        e.Handled = false;
                        break;
                }
                if (e.Handled)
                {
                    ScrollEventArgs scrollEventArgs = new ScrollEventArgs(ScrollEventType.ThumbPosition, oldValue, newValue, scroll);
                    this.UpdateScroll(scrollEventArgs);
                    // OnScroll applies the same value again; the second pass finds equal bounds
                    // and only the Scroll event is raised.
                    this.OnScroll(scrollEventArgs);
                }
            }
        }

        protected virtual void OnScrollableChanged(EventArgs e)
        {
            this.UpdateScroll();
        }

        /// <summary>
        /// The view is updated before base raises Scroll, so Scroll handlers see the new
        /// ViewBounds.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs e)
        {
            this.UpdateScroll(e);
            base.OnScroll(e);
        }

        /// <summary>
        /// Takes focus on click so keyboard scrolling works afterwards.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!this.Focused && this.CanFocus)
            {
                this.Select();
            }
        }

        [DefaultValue(false)]
        public bool Scrollable
        {
            get { return scrollable; }
            set
            {
                if (scrollable == value)
                    return;
                scrollable = value;
                this.OnScrollableChanged(EventArgs.Empty);
            }
        }
        #endregion

        #region Zooming

        /// <summary>
        /// CustomUnproportional has no branch in OnViewChanged, so switching to it leaves the
        /// current view in place.
        /// </summary>
        public enum ZoomType
        {
            None,
            FitToWindow,
            DocumentFit,
            Custom,
            CustomUnproportional
        }

        /// <summary>
        /// The first pass, inside OnZoomTypeChanged, keeps the current offset and raises the event;
        /// the second pass then re-anchors None and Custom at the document location.
        /// </summary>
        [DefaultValue(ZoomType.FitToWindow)]
        public ZoomType Zoom
        {
            get { return this.zoomType; }
            set
            {
                if (zoomType != value)
                {
                    zoomType = value;
                    OnZoomTypeChanged();
                    this.OnViewChanged(true);
                }
            }
        }

        /// <summary>
        /// rectZoom is in client coordinates and is ignored unless its top-left maps inside the
        /// document. Each axis is scaled on its own so the selection fills the client area. With
        /// client and view both 600x400 at the origin, the selection (150,100,300,200) gives scale
        /// 2, size 1200x800 and offset (-300,-200). A zero width or height keeps scale 1 on that
        /// axis. If Scrollable is false, UpdateScroll resets the offset to the top-left.
        /// </summary>
        public virtual float ZoomToRectangle(Rectangle rectZoom)
        {
            if (ZoomToRectange)
            {
                Point oldPoint = rectZoom.Location;
                if (ClientPointToDocument(ref oldPoint))
                {
                    Point newPoint = rectZoom.Location;
                    newPoint.Offset(-ViewBounds.X, -ViewBounds.Y);

                    Rectangle cr = DoubleBuffer.ClientRectangle;
                    float scaleX = rectZoom.Width > 0 ? (float)cr.Width / rectZoom.Width : 1;
                    float scaleY = rectZoom.Height > 0 ? (float)cr.Height / rectZoom.Height : 1;

                    newPoint.X = (int)(newPoint.X * scaleX);
                    newPoint.Y = (int)(newPoint.Y * scaleY);

                    Size newZoomedSize = new Size(Math.Max(3, (int)(ViewBounds.Size.Width * scaleX)),
                    Math.Max(3, (int)(ViewBounds.Size.Height * scaleY)));

                    // Switching to Custom first rebuilds the view from the current factor; the
                    // next line then overwrites it with the zoomed bounds.
                    Zoom = ZoomType.Custom;
                    ViewBounds = new Rectangle(new Point(-newPoint.X, -newPoint.Y), newZoomedSize);
                    this.zoomFactor = ((float)this.ViewBounds.Width / this.DocumentRectangle.Size.Width +
                    (float)this.ViewBounds.Height / this.DocumentRectangle.Size.Height) * 0.5f;
                    UpdateView();
                }
            }
            // Returned in every case, including when no zoom took place.
            return this.zoomFactor;
        }

        private void CheckZoom()
        {
            this.zoomFactor = Math.Min(this.maxZoomFactor, Math.Max(this.minZoomFactor, this.zoomFactor));
        }

        /// <summary>
        /// Steps the factor up by 10%, so 1.0 becomes 1.1. Entering Custom mode recomputes the view
        /// through the Zoom setter; otherwise OnViewChanged is called directly. ResetZoomFactor
        /// then replaces the factor with the value from the truncated size, so repeated steps are
        /// not exact.
        /// </summary>
        public virtual float ZoomIn()
        {
            this.zoomFactor *= 1.1f;
            this.CheckZoom();
            if (Zoom != ZoomType.Custom)
            {
                Zoom = ZoomType.Custom;
            }
            else
            {
                this.OnViewChanged(false);
            }
            return this.zoomFactor;
        }

        /// <summary>
        /// Inverse of ZoomIn: the factor is divided by 1.1, so 1.1 returns to 1.0 before
        /// truncation.
        /// </summary>
        public virtual float ZoomOut()
        {
            this.zoomFactor /= 1.1f;
            this.CheckZoom();
            if (Zoom != ZoomType.Custom)
            {
                Zoom = ZoomType.Custom;
            }
            else
            {
                this.OnViewChanged(false);
            }
            return this.zoomFactor;
        }

        #endregion

        #region Document

        /// <summary>
        /// Hidden from designer serialization, XML serialization and the property grid.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore()]
        [Browsable(false)]
        public Rectangle DocumentRectangle
        {
            get { return this.documentRectangle; }
            set
            {
                // A changed rectangle recomputes the view before DocumentRectangleChanged is
                // raised. Assigning an equal rectangle only forces a scroll update and repaint.
                if (!this.documentRectangle.Equals(value))
                {
                    this.documentRectangle = value;
                    this.OnViewChanged(true);
                    if (DocumentRectangleChanged != null)
                    {
                        DocumentRectangleChanged(this, EventArgs.Empty);
                    }
                }
                else
                {
                    UpdateView();
                }
            }
        }

        #endregion

        #region Point

        /// <summary>
        /// pt is modified in place even when the result is false, but stays unchanged when the view
        /// has no area. With the view at (-100,0) sized 1024x1024 and a 512x512 document, (50,50)
        /// is shifted to (150,50), scaled by 0.5 to (75,25), and reported as inside.
        /// </summary>
        public virtual bool ClientPointToDocument(ref Point pt)
        {
            bool inside = false;
            if (this.ViewBounds.Width > 0 &&
            this.ViewBounds.Height > 0)
            {
                double scaleX = (double)this.DocumentRectangle.Width / (double)this.ViewBounds.Width;
                double scaleY = (double)this.DocumentRectangle.Height / (double)this.ViewBounds.Height;
                pt.Offset(-this.ViewBounds.X, -this.ViewBounds.Y);
                pt = new Point((int)(pt.X * scaleX), (int)(pt.Y * scaleY));
                if (this.DocumentRectangle.Contains(pt))
                {
                    inside = true;
                }
            }
            return inside;
        }

        #endregion

        /// <summary>
        /// Virtual so subclasses can describe a point; the default is only the point's text.
        /// </summary>
        public virtual string GetInfo(Point pt)
        {
            return pt.ToString();
        }
    }
}
