using System;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// A graphic drawn over the document of a view; OverlayChanged tells the view to repaint.
    /// </summary>
    public interface IOverlay
    {
        event EventHandler OverlayChanged;
    }

    /// <summary>
    /// An overlay drawn with arguments of type TDrawArgs.
    /// </summary>
    public interface IOverlay<TDrawArgs> : IOverlay where TDrawArgs : DrawArgs
    {
        void Draw(TDrawArgs args);
    }
}
