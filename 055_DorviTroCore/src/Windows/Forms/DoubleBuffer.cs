using System.Drawing;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms
{
    /// <summary>
    /// Paint surface of a <see cref="ScrollableControl"/>: the owner's client area, painted through
    /// WinForms' double buffer; DoubleBufferPaint is raised for every paint of the owner.
    /// </summary>
    public class DoubleBuffer
    {
        private readonly Control owner;

        public DoubleBuffer(Control owner)
        {
            this.owner = owner;
        }

        public event PaintEventHandler DoubleBufferPaint;

        public Rectangle ClientRectangle
        {
            get { return this.owner.ClientRectangle; }
        }

        public Size ClientSize
        {
            get { return this.owner.ClientRectangle.Size; }
        }

        internal void Paint(PaintEventArgs e)
        {
            PaintEventHandler handler = this.DoubleBufferPaint;
            if (handler != null)
            {
                handler(this.owner, e);
            }
        }
    }
}
