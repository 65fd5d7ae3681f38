using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// Zooming view painted by its renderers.
    /// </summary>
    public class View : ZoomControl
    {
        private readonly List<BaseRenderer> renderers = new List<BaseRenderer>();

        /// <summary>
        /// Raised on every paint; the renderers draw in it.
        /// </summary>
        public event PaintEventHandler RenderView;

        /// <summary>
        /// Raised after a renderer was added, so that its controls can be created.
        /// </summary>
        public event Action<BaseRenderer> RendererAdded;

        public void AddRenderer(BaseRenderer renderer)
        {
            renderers.Add(renderer);
            renderer.View = this;
            Action<BaseRenderer> handler = RendererAdded;
            if (handler != null)
            {
                handler(renderer);
            }
            RequestRefresh();
        }

        /// <summary>
        /// Repaints the view; may be called from any thread.
        /// </summary>
        public void RequestRefresh()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(RequestRefresh));
                return;
            }
            Invalidate(true);
        }

        protected override void PaintView(PaintEventArgs e)
        {
            PaintEventHandler handler = RenderView;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
