/*
 * A tool strip that drives one ZoomControl. Its buttons and drop-down items either set the
 * control's zoom type or call its zoom-in and zoom-out methods. It also listens to the control so
 * that its own enabled state and check marks stay in step. A control is attached through the
 * ZoomControl property, which first unhooks every handler from the previous control and then hooks
 * them onto the new one, so at most one control is driven at a time. Until a control is attached,
 * no click handlers are wired, and the buttons do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DorviTro.Core.Windows.Forms
{
    public class ToolStripZoom : ToolStrip
    {
        /// <summary>
        /// The control currently driven by the strip, or null when none is attached.
        /// </summary>
        private ZoomControl zoomControl;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripButton toolStripButtonZoomIn;
        private System.Windows.Forms.ToolStripButton toolStripButtonZoomOut;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonFitToWindow;
        private System.Windows.Forms.ToolStripButton toolStripButtonOriginalSize;
        private System.Windows.Forms.ToolStripButton toolStripButtonFitSize;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonZoomType;
        private ToolStripMenuItem noneToolStripMenuItem;
        private ToolStripMenuItem fitToWindowToolStripMenuItem;
        private ToolStripMenuItem customToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem zoomToRectangleToolStripMenuItem;

        public ToolStripZoom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the handlers are detached while the
        /// field still holds the old control, then the field changes, then they are attached to the
        /// new one. Assigning null leaves the strip detached with all handlers removed.
        /// </summary>
        public ZoomControl ZoomControl
        {
            get { return zoomControl; }
            set
            {
                if (zoomControl != value)
                {
                    OnZoomControlChanging();
                    zoomControl = value;
                    OnZoomControlChangend();
                }
            }
        }

        /// <summary>
        /// Wires both directions: control events update the strip, and item clicks call into the
        /// control. The direct call at the end sets Enabled from the new control's document at
        /// once, instead of waiting for its next DocumentRectangleChanged. Check marks are
        /// refreshed only when ZoomTypeChanged next fires.
        /// </summary>
        private void OnZoomControlChangend()
        {
            if (zoomControl != null)
            {
                zoomControl.DocumentRectangleChanged += zoomControl_DocumentRectangleChanged;
                zoomControl.ZoomTypeChanged += zoomControl_ZoomTypeChanged;

                toolStripButtonZoomIn.Click += toolStripButtonZoomIn_Click;
                toolStripButtonZoomOut.Click += toolStripButtonZoomOut_Click;
                toolStripButtonFitToWindow.Click += toolStripButtonFitToWindow_Click;
                toolStripButtonOriginalSize.Click += toolStripButtonOriginalSize_Click;
                toolStripButtonFitSize.Click += toolStripButtonFitSize_Click;

                noneToolStripMenuItem.Click += noneToolStripMenuItem_Click;
                fitToWindowToolStripMenuItem.Click += fitToWindowToolStripMenuItem_Click;
                customToolStripMenuItem.Click += customToolStripMenuItem_Click;
                zoomToRectangleToolStripMenuItem.Click += zoomToRectangleToolStripMenuItem_Click;

                zoomControl_DocumentRectangleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mirrors OnZoomControlChangend handler for handler. Any subscription added there has to
        /// be removed here, or a replaced control would keep calling into this strip and clicks
        /// would run twice after reattaching.
        /// </summary>
        private void OnZoomControlChanging()
        {
            if (zoomControl != null)
            {
                zoomControl.DocumentRectangleChanged -= zoomControl_DocumentRectangleChanged;
                zoomControl.ZoomTypeChanged -= zoomControl_ZoomTypeChanged;

                toolStripButtonZoomIn.Click -= toolStripButtonZoomIn_Click;
                toolStripButtonZoomOut.Click -= toolStripButtonZoomOut_Click;
                toolStripButtonFitToWindow.Click -= toolStripButtonFitToWindow_Click;
                toolStripButtonOriginalSize.Click -= toolStripButtonOriginalSize_Click;
                toolStripButtonFitSize.Click -= toolStripButtonFitSize_Click;

                noneToolStripMenuItem.Click -= noneToolStripMenuItem_Click;
                fitToWindowToolStripMenuItem.Click -= fitToWindowToolStripMenuItem_Click;
                customToolStripMenuItem.Click -= customToolStripMenuItem_Click;
                zoomToRectangleToolStripMenuItem.Click -= zoomToRectangleToolStripMenuItem_Click;
            }
        }

        private void zoomControl_DocumentRectangleChanged(object sender, EventArgs e)
        {
            // The whole strip is disabled while the document has zero or negative width or height;
            // for example, a 0x512 document greys out every button.
            Enabled = zoomControl.DocumentRectangle.Width > 0 && zoomControl.DocumentRectangle.Height > 0;
        }

        private void zoomToRectangleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The item has CheckOnClick set, so its Checked state has already been toggled when
            // Click fires, and the control receives the new value.
            zoomControl.ZoomToRectange = zoomToRectangleToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Every check mark is derived from the control's current zoom type, so the menu items and
        /// the matching buttons agree. CustomUnproportional clears all of them, and DocumentFit has
        /// a button but no menu item.
        /// </summary>
        private void zoomControl_ZoomTypeChanged(object sender, EventArgs e)
        {
            noneToolStripMenuItem.Checked = zoomControl.Zoom == ZoomControl.ZoomType.None;
            fitToWindowToolStripMenuItem.Checked = zoomControl.Zoom == ZoomControl.ZoomType.FitToWindow;
            customToolStripMenuItem.Checked = zoomControl.Zoom == ZoomControl.ZoomType.Custom;

            toolStripButtonFitToWindow.Checked = fitToWindowToolStripMenuItem.Checked;
            toolStripButtonOriginalSize.Checked = noneToolStripMenuItem.Checked;
            toolStripButtonFitSize.Checked = zoomControl.Zoom == ZoomControl.ZoomType.DocumentFit;
        }


        /// <summary>
        /// Zoom in and zoom out step the control's factor; the control switches itself to Custom
        /// when needed.
        /// </summary>
        private void toolStripButtonZoomIn_Click(object sender, EventArgs e)
        {
            zoomControl.ZoomIn();
        }

        private void toolStripButtonZoomOut_Click(object sender, EventArgs e)
        {
            zoomControl.ZoomOut();
        }

        /// <summary>
        /// The Fit to Window button and menu item set the same zoom type; setting a type the
        /// control already has raises no ZoomTypeChanged.
        /// </summary>
        private void toolStripButtonFitToWindow_Click(object sender, EventArgs e)
        {
            zoomControl.Zoom = ZoomControl.ZoomType.FitToWindow;
        }

        private void toolStripButtonOriginalSize_Click(object sender, EventArgs e)
        {
            zoomControl.Zoom = ZoomControl.ZoomType.None;
        }

        private void toolStripButtonFitSize_Click(object sender, EventArgs e)
        {
            zoomControl.Zoom = ZoomControl.ZoomType.DocumentFit;
        }

        private void noneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            zoomControl.Zoom = ZoomControl.ZoomType.None;
        }

        private void fitToWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            zoomControl.Zoom = ZoomControl.ZoomType.FitToWindow;
        }

        private void customToolStripMenuItem_Click(object sender, EventArgs e)
        {
            zoomControl.Zoom = ZoomControl.ZoomType.Custom;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the items with images taken from this type's resources. The order passed to
        /// Items.AddRange is the left-to-right order on the strip. The split button shows neither
        /// image nor text, leaving only its drop-down arrow for the None, Fit to Window, Custom and
        /// Zoom to rectangle entries.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolStripZoom));
            this.toolStripButtonZoomIn = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonZoomOut = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonFitToWindow = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonOriginalSize = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonFitSize = new System.Windows.Forms.ToolStripButton();
            this.toolStripSplitButtonZoomType = new System.Windows.Forms.ToolStripSplitButton();
            this.noneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fitToWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.customToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.zoomToRectangleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // toolStripButtonZoomIn
            // 
            this.toolStripButtonZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonZoomIn.Image")));
            this.toolStripButtonZoomIn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButtonZoomIn.Name = "toolStripButtonZoomIn";
            this.toolStripButtonZoomIn.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonZoomIn.Text = "Zoom In";
            // 
            // toolStripButtonZoomOut
            // 
            this.toolStripButtonZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonZoomOut.Image")));
            this.toolStripButtonZoomOut.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButtonZoomOut.Name = "toolStripButtonZoomOut";
            this.toolStripButtonZoomOut.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonZoomOut.Text = "Zoom Out";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonFitToWindow
            // 
            this.toolStripButtonFitToWindow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonFitToWindow.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonFitToWindow.Image")));
            this.toolStripButtonFitToWindow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonFitToWindow.Name = "toolStripButtonFitToWindow";
            this.toolStripButtonFitToWindow.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonFitToWindow.Text = "toolStripButton1";
            this.toolStripButtonFitToWindow.ToolTipText = "Fit to Window";
            // 
            // toolStripButtonOriginalSize
            // 
            this.toolStripButtonOriginalSize.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonOriginalSize.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonOriginalSize.Image")));
            this.toolStripButtonOriginalSize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonOriginalSize.Name = "toolStripButtonOriginalSize";
            this.toolStripButtonOriginalSize.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonOriginalSize.Text = "Original Size";
            // 
            // toolStripButtonFitSize
            // 
            this.toolStripButtonFitSize.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonFitSize.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonFitSize.Image")));
            this.toolStripButtonFitSize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonFitSize.Name = "toolStripButtonFitSize";
            this.toolStripButtonFitSize.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonFitSize.Text = "Fit Size";
            // 
            // toolStripSplitButtonZoomType
            // 
            this.toolStripSplitButtonZoomType.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.toolStripSplitButtonZoomType.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem,
            this.fitToWindowToolStripMenuItem,
            this.customToolStripMenuItem,
            this.toolStripSeparator2,
            this.zoomToRectangleToolStripMenuItem});
            this.toolStripSplitButtonZoomType.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButtonZoomType.Image")));
            this.toolStripSplitButtonZoomType.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButtonZoomType.Name = "toolStripSplitButtonZoomType";
            this.toolStripSplitButtonZoomType.Size = new System.Drawing.Size(16, 22);
            this.toolStripSplitButtonZoomType.Text = "toolStripSplitButtonZoomType";
            // 
            // noneToolStripMenuItem
            // 
            this.noneToolStripMenuItem.Name = "noneToolStripMenuItem";
            this.noneToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.noneToolStripMenuItem.Text = "None";
            this.noneToolStripMenuItem.ToolTipText = "1:1";
            // 
            // fitToWindowToolStripMenuItem
            // 
            this.fitToWindowToolStripMenuItem.Name = "fitToWindowToolStripMenuItem";
            this.fitToWindowToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.fitToWindowToolStripMenuItem.Text = "Fit to Window";
            this.fitToWindowToolStripMenuItem.ToolTipText = "Fit to Window";
            // 
            // customToolStripMenuItem
            // 
            this.customToolStripMenuItem.Name = "customToolStripMenuItem";
            this.customToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.customToolStripMenuItem.Text = "Custom";
            this.customToolStripMenuItem.ToolTipText = "Scale";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(169, 6);
            // 
            // zoomToRectangleToolStripMenuItem
            // 
            this.zoomToRectangleToolStripMenuItem.CheckOnClick = true;
            this.zoomToRectangleToolStripMenuItem.Name = "zoomToRectangleToolStripMenuItem";
            this.zoomToRectangleToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.zoomToRectangleToolStripMenuItem.Text = "Zoom to rectangle";
            this.zoomToRectangleToolStripMenuItem.ToolTipText = "Zoom to rectangle";
            // 
            // ToolStripZoom
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonZoomIn,
            this.toolStripButtonZoomOut,
            this.toolStripSeparator1,
            this.toolStripButtonFitToWindow,
            this.toolStripButtonOriginalSize,
            this.toolStripButtonFitSize,
            this.toolStripSplitButtonZoomType});
            this.ResumeLayout(false);

        }
    }
}
