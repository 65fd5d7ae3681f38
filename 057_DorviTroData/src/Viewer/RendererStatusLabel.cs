using System;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// Status bar label showing the status text of a renderer.
    /// </summary>
    public class RendererStatusLabel : ToolStripStatusLabel
    {
        /// <summary>
        /// Shows the text; a call from another thread is passed to the status bar's thread.
        /// </summary>
        public void Preform(object sender, StatusLabelEventArgs e)
        {
            ToolStrip owner = Owner;
            if (owner != null && owner.InvokeRequired)
            {
                owner.BeginInvoke(new EventHandler<StatusLabelEventArgs>(Preform), sender, e);
                return;
            }
            Text = e.Text;
        }
    }
}
