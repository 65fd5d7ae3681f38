using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// What an overlay needs to draw itself: the mapping from document to view coordinates and the
    /// size of its handles in document units.
    /// </summary>
    public abstract class DrawArgs : EventArgs
    {
        private readonly Matrix transform = new Matrix();
        private readonly double handleHeight;
        private readonly double handleWidth;

        /// <summary>
        /// The document of documentSize is shown in viewBounds.
        /// </summary>
        protected DrawArgs(Rectangle viewBounds, Size documentSize, double handleHeight, double handleWidth)
        {
            if (documentSize.Width > 0 && documentSize.Height > 0)
            {
                transform.Translate(viewBounds.X, viewBounds.Y);
                transform.Scale((float)viewBounds.Width / documentSize.Width, (float)viewBounds.Height / documentSize.Height);
            }
            this.handleHeight = handleHeight;
            this.handleWidth = handleWidth;
        }

        /// <summary>
        /// Maps document coordinates to view coordinates.
        /// </summary>
        public Matrix Transform
        {
            get { return transform; }
        }

        public double HandleHeight
        {
            get { return handleHeight; }
        }

        public double HandleWidth
        {
            get { return handleWidth; }
        }
    }
}
