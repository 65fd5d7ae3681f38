using System.Drawing;
using DorviTro.Core.Windows.Forms.Viewer;

namespace DorviTro.Data.Overlays
{
    /// <summary>
    /// Draw arguments for overlays painted with GDI+.
    /// </summary>
    public class GraphicsDrawArgs : DrawArgs
    {
        private readonly Graphics graphics;

        public GraphicsDrawArgs(Graphics graphics, Rectangle viewBounds, Size documentSize, double handleHeight, double handleWidth)
            : base(viewBounds, documentSize, handleHeight, handleWidth)
        {
            this.graphics = graphics;
        }

        /// <summary>
        /// The surface to draw on, in view coordinates.
        /// </summary>
        public Graphics DrawParam
        {
            get { return graphics; }
        }
    }
}
