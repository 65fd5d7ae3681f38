/*
 * Tool bar of eight buttons that send fixed move, turn and resize steps to the one IOverlayControl
 * it is bound to. Bind subscribes to that control's EditOverlaySelected, so the bar is enabled
 * only while the control reports an overlay being edited. Unbind drops the subscription and
 * disables the bar. Each click builds an OverlayControlEventArgs from the mode and step fixed when
 * its button was made.
 */
using System;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// Tool bar that moves, turns and resizes the overlay a renderer is editing, one document unit (or
    /// one degree) per click. It is enabled while an overlay is selected.
    /// </summary>
    public class ToolStripOverlay : ToolStrip
    {
        /// <summary>
        /// This is one degree in radians, about 0.01745. An Angle step carries its rotation in Dx.
        /// </summary>
        private const double OneDegree = Math.PI / 180;

        private IOverlayControl overlayControl;

        public ToolStripOverlay()
        {
            AddButton("<", "Move left", EditModes.Move, -1, 0);
            AddButton(">", "Move right", EditModes.Move, 1, 0);
            AddButton("^", "Move up", EditModes.Move, 0, -1);
            AddButton("v", "Move down", EditModes.Move, 0, 1);
            AddButton("(-", "Turn left", EditModes.Angle, -OneDegree, 0);
            AddButton("-)", "Turn right", EditModes.Angle, OneDegree, 0);
            AddButton("+", "Enlarge", EditModes.Resize, 1, 1);
            AddButton("-", "Reduce", EditModes.Resize, -1, -1);
            // The bar stays disabled until a bound control raises EditOverlaySelected with true.
            Enabled = false;
        }

        public void Bind(IOverlayControl control)
        {
            // Releasing the previous control first means only one control drives the bar at a
            // time. On the first Bind, the null field makes Unbind do nothing.
            Unbind(overlayControl);
            overlayControl = control;
            overlayControl.EditOverlaySelected += new Action<bool>(overlayControl_EditOverlaySelected);
        }

        public void Unbind(IOverlayControl control)
        {
            // Only the currently bound control is released. Passing any other control leaves the
            // binding and the enabled state unchanged.
            if (control != null && control == overlayControl)
            {
                overlayControl.EditOverlaySelected -= new Action<bool>(overlayControl_EditOverlaySelected);
                overlayControl = null;
                Enabled = false;
            }
        }

        private void overlayControl_EditOverlaySelected(bool edit)
        {
            Enabled = edit;
        }

        private void AddButton(string text, string toolTip, EditModes mode, double dx, double dy)
        {
            ToolStripButton button = new ToolStripButton(text);
            button.ToolTipText = toolTip;
            // Each handler captures its own mode, dx and dy. For example, "Move up" always sends
            // Move with (0, -1). A click while nothing is bound is ignored.
            button.Click += delegate
            {
                if (overlayControl != null)
                {
                    overlayControl.Perform(this, new OverlayControlEventArgs(mode, dx, dy));
                }
            };
            Items.Add(button);
        }
    }
}
