/*
 * Combines a View with a tool panel above it and a status strip below it, and extends both
 * whenever a renderer is added to the view. The constructor wires the zoom tool bar to the view
 * and subscribes to RendererAdded. The handler reads the renderer's control and status item
 * attributes, creates one instance per attribute, places it and hands it to the renderer's Bind.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// A <see cref="View"/> with a tool bar (zoom buttons and the controls its renderers name) and a
    /// status bar (the items its renderers name).
    /// </summary>
    public class ViewControl : UserControl
    {
        private readonly View view = new View();
        private readonly FlowLayoutPanel tools = new FlowLayoutPanel();
        private readonly ToolStripZoom toolStripZoom = new ToolStripZoom();
        private readonly StatusStrip status = new StatusStrip();
        private bool showStatus = true;
        private bool showTools = true;

        public ViewControl()
        {
            view.Dock = DockStyle.Fill;
            tools.Dock = DockStyle.Top;
            tools.AutoSize = true;
            tools.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tools.Controls.Add(toolStripZoom);
            toolStripZoom.ZoomControl = view;
            status.Dock = DockStyle.Bottom;
            // The fill-docked view is added first. WinForms lays out docked controls from the end
            // of the collection, so the top panel and bottom strip claim their edges before the
            // view fills what is left.
            Controls.Add(view);
            Controls.Add(tools);
            Controls.Add(status);
            view.RendererAdded += new Action<BaseRenderer>(view_RendererAdded);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public View View
        {
            get { return view; }
        }

        [DefaultValue(true)]
        public bool ShowStatus
        {
            get { return showStatus; }
            // The flag is stored separately because a control's Visible getter also reads false
            // while its parent is hidden.
            set { showStatus = value; status.Visible = value; }
        }

        [DefaultValue(true)]
        public bool ShowTools
        {
            get { return showTools; }
            set { showTools = value; tools.Visible = value; }
        }

        /// <summary>
        /// Creates the tool bar controls and status items the renderer's attributes name, adds them and
        /// binds them to the renderer.
        /// </summary>
        private void view_RendererAdded(BaseRenderer renderer)
        {
            // With inherit true, attributes declared on base renderer classes are returned as
            // well. A renderer carrying neither attribute gets nothing added.
            foreach (RendererControlAttribute attribute in renderer.GetType().GetCustomAttributes(typeof(RendererControlAttribute), true))
            {
                // The named type needs a public parameterless constructor and must derive from
                // Control for this cast.
                Control control = (Control)Activator.CreateInstance(attribute.ControlType);
                control.Name = attribute.Name;
                tools.Controls.Add(control);
                // The control is passed as an IComponent. BaseRenderer's default Bind ignores it,
                // so only overriding renderers use it.
                renderer.Bind(control);
            }
            foreach (RendererStatusStripItemAttribute attribute in renderer.GetType().GetCustomAttributes(typeof(RendererStatusStripItemAttribute), true))
            {
                ToolStripItem item = (ToolStripItem)Activator.CreateInstance(attribute.ItemType);
                item.Name = attribute.Name;
                // Math.Min clamps the position to the current count. For example, Index 5 on a
                // strip holding two items inserts at 2, appending instead of throwing.
                status.Items.Insert(Math.Min(attribute.Index, status.Items.Count), item);
                renderer.Bind(item);
            }
        }
    }
}
