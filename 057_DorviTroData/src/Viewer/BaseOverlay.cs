using System;
using System.Drawing;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// Base of the overlays: visibility, editability and selection. A visible overlay draws itself,
    /// and its handles as well while selected.
    /// </summary>
    public abstract class BaseOverlay<TOverlay, TDrawArgs> : IOverlay<TDrawArgs>
        where TOverlay : class, IOverlay<TDrawArgs>
        where TDrawArgs : DrawArgs
    {
        private bool visible;
        private bool editable;
        private bool selected;

        public bool Visible
        {
            get { return visible; }
            set { visible = value; OnOverlayChanged(); }
        }

        /// <summary>
        /// Whether the mouse may select and change the overlay.
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set { editable = value; }
        }

        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnOverlayChanged(); }
        }

        /// <summary>
        /// True when the point, in document coordinates, lies on the overlay.
        /// </summary>
        public abstract bool HasPoint(Point pt);

        public void Draw(TDrawArgs args)
        {
            if (visible)
            {
                DrawOverlay(args);
                if (selected)
                {
                    DrawSelectedOverlay(args);
                }
            }
        }

        protected abstract void DrawOverlay(TDrawArgs args);

        /// <summary>
        /// Draws what a selected overlay shows on top, e.g. its handles.
        /// </summary>
        protected abstract void DrawSelectedOverlay(TDrawArgs args);

        public event EventHandler OverlayChanged;

        protected virtual void OnOverlayChanged()
        {
            EventHandler handler = OverlayChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
