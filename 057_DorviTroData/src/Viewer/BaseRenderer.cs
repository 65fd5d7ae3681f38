using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// Draws a document into a <see cref="View"/>. The view paints its renderers in the order they were
    /// added; an inactive renderer neither paints nor edits.
    /// </summary>
    public abstract class BaseRenderer
    {
        /// <summary>
        /// Size of an overlay handle on the screen, in pixels.
        /// </summary>
        private const double HandlePixels = 8;

        protected View view;
        private bool active = true;

        public View View
        {
            get { return view; }
            set
            {
                if (view != value)
                {
                    OnViewChanging();
                    view = value;
                    OnViewChanged();
                }
            }
        }

        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                RequestRefresh();
            }
        }

        /// <summary>
        /// Called before the view is replaced; detaches from the old one.
        /// </summary>
        protected virtual void OnViewChanging()
        {
            if (view != null)
            {
                view.RenderView -= new PaintEventHandler(view_RenderView);
            }
        }

        /// <summary>
        /// Called after the view was replaced; attaches to the new one.
        /// </summary>
        protected virtual void OnViewChanged()
        {
            if (view != null)
            {
                view.RenderView += new PaintEventHandler(view_RenderView);
            }
        }

        private void view_RenderView(object sender, PaintEventArgs e)
        {
            if (active)
            {
                PaintViewEvent(sender, e);
            }
        }

        /// <summary>
        /// Paints the renderer's document into the view.
        /// </summary>
        protected abstract void PaintViewEvent(object sender, PaintEventArgs e);

        /// <summary>
        /// Binds a control the view created for this renderer (see <see cref="RendererControlAttribute"/>);
        /// renderers that use controls override it.
        /// </summary>
        public virtual void Bind(IComponent component)
        {
        }

        public virtual void Unbind(IComponent component)
        {
        }

        /// <summary>
        /// Repaints the view, if there is one.
        /// </summary>
        public void RequestRefresh()
        {
            if (view != null)
            {
                view.RequestRefresh();
            }
        }

        protected void SetDocumentRectangle(Rectangle documentRectangle)
        {
            view.DocumentRectangle = documentRectangle;
        }

        /// <summary>
        /// The size of a handle in document units: the height is returned, the width passed out.
        /// </summary>
        protected double GetHandleSize(out double handleWidth)
        {
            Rectangle viewBounds = view.ViewBounds;
            Rectangle document = view.DocumentRectangle;
            handleWidth = viewBounds.Width > 0 ? HandlePixels * document.Width / viewBounds.Width : HandlePixels;
            return viewBounds.Height > 0 ? HandlePixels * document.Height / viewBounds.Height : HandlePixels;
        }
    }
}
