using System;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// A renderer whose edited overlay can be changed from a control such as <see cref="ToolStripOverlay"/>.
    /// </summary>
    public interface IOverlayControl
    {
        /// <summary>
        /// Raised with true when an overlay is selected for editing, with false when none is.
        /// </summary>
        event Action<bool> EditOverlaySelected;

        void Perform(object sender, OverlayControlEventArgs e);
    }
}
