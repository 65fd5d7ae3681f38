using System.Drawing;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms
{
    /// <summary>
    /// Base of the zooming views: a double-buffered control whose scroll bars are driven by the
    /// derived class (AutoScroll stays off) through <see cref="AdjustFormScrollbars(Size)"/> and
    /// <see cref="ScrollBarPosition"/>.
    /// </summary>
    public class ScrollableControl : System.Windows.Forms.ScrollableControl
    {
        private readonly DoubleBuffer doubleBuffer;
        private Point scrollBarPosition;

        public ScrollableControl()
        {
            this.doubleBuffer = new DoubleBuffer(this);
            this.SetStyle(ControlStyles.UserPaint
                        | ControlStyles.AllPaintingInWmPaint
                        | ControlStyles.OptimizedDoubleBuffer
                        | ControlStyles.ResizeRedraw
                        | ControlStyles.Selectable, true);
        }

        public DoubleBuffer DoubleBuffer
        {
            get { return this.doubleBuffer; }
        }

        /// <summary>
        /// Scroll bar values; equals the negated offset of the scrolled view.
        /// </summary>
        public Point ScrollBarPosition
        {
            get { return this.scrollBarPosition; }
            set
            {
                this.scrollBarPosition = value;
                this.HorizontalScroll.Value = Clamp(value.X, this.HorizontalScroll);
                this.VerticalScroll.Value = Clamp(value.Y, this.VerticalScroll);
            }
        }

        /// <summary>
        /// Sets the scroll ranges for a view of the given size shown in the client area.
        /// </summary>
        protected void AdjustFormScrollbars(Size displaySize)
        {
            Size client = this.doubleBuffer.ClientSize;
            SetRange(this.HorizontalScroll, displaySize.Width, client.Width);
            SetRange(this.VerticalScroll, displaySize.Height, client.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            this.doubleBuffer.Paint(e);
            base.OnPaint(e);
        }

        private static void SetRange(ScrollProperties scroll, int displayLength, int clientLength)
        {
            scroll.Minimum = 0;
            scroll.Maximum = System.Math.Max(0, displayLength - 1);
            scroll.LargeChange = System.Math.Max(1, clientLength);
            scroll.SmallChange = System.Math.Max(1, clientLength / 10);
        }

        private static int Clamp(int value, ScrollProperties scroll)
        {
            return System.Math.Min(System.Math.Max(value, scroll.Minimum), scroll.Maximum);
        }
    }
}
