/*
 * Paints an image and its overlays into a viewer and reports pixel information. Setting Image
 * sizes the document rectangle to the image and requests a refresh. Each paint draws the image
 * scaled to the view bounds, then draws every overlay on top while holding the overlay
 * collection's lock. Point queries read the pixel values under a document point, either as a
 * status string or as a coordinate pair. Bind wires a tool-strip overlay control or a status label
 * to this renderer, and Unbind undoes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DorviTro.Core.Windows.Forms.Viewer;
using DorviTro.Data.Overlays;

namespace DorviTro.Data.Imaging.Renderer {
    [RendererControl(typeof(ToolStripOverlay), "Position")]
    [RendererStatusStripItem(typeof(RendererStatusLabel), 0, "Info")]
    public class ImageRenderer : Base2DRenderer<IOverlay<GraphicsDrawArgs>, GraphicsDrawArgs>, IOverlayControl {

        private Image image = null;

        public Image Image {
            get { return image; }
            set {
                // Only a different reference triggers the resize and refresh; assigning the same
                // image again does nothing.
                if (image != value) {
                    image = value;
                    OnImageChanged(image);
                }
            }
        }

        private void OnImageChanged(Image image) {
            // A null image collapses the document to Rectangle.Empty; otherwise the document spans
            // from (0,0) to the image size.
            if (image != null) {
                Rectangle docRect;
                // Reads Size while holding the image's lock, which excludes any other code that
                // locks the same image.
                lock(image) {
                    docRect = new Rectangle(new Point(), image.Size);
                }
                SetDocumentRectangle(docRect);
            } else
                SetDocumentRectangle(Rectangle.Empty);
            view.RequestRefresh();
        }

        protected override void PaintViewEvent(object sender, PaintEventArgs e) {
            // The image is painted first so that the overlays end up on top of it.
            DrawImage(e);
            DrawOverlays(e);
        }

        private void DrawOverlays(PaintEventArgs e) {
            // Enumerates under the collection's SyncRoot, so code that changes Overlays under the
            // same lock cannot modify it while foreach runs.
            lock(((System.Collections.ICollection)Overlays).SyncRoot) {
                if (Overlays.Count > 0) {
                    double handleWidth;
                    // GetHandleSize returns the height and passes the width out; one
                    // GraphicsDrawArgs is shared by all overlays in this paint.
                    double handleHeight = base.GetHandleSize(out handleWidth);
                    GraphicsDrawArgs args = new GraphicsDrawArgs(e.Graphics, view.ViewBounds, view.DocumentRectangle.Size, handleHeight, handleWidth);
                    foreach (IOverlay<GraphicsDrawArgs> overlay in Overlays) {
                        overlay.Draw(args);
                    }
                }
            }
        }

        private void DrawImage(PaintEventArgs e) {
            if (image != null) {
                // A new bitmap is made and disposed on every paint; it is shifted by the scroll
                // position and stretched to the full view bounds.
                using (Bitmap img = image.ToBitmap())
                    e.Graphics.DrawImage(img, -view.ScrollBarPosition.X, -view.ScrollBarPosition.Y, view.ViewBounds.Width, view.ViewBounds.Height);
            }
        }

        protected override string GetInfo(Point pt) {
            string info = string.Empty;
            Image img = Image;
            // Only the width and height are compared here; a point at or beyond either one yields
            // just the point text.
            if (img != null && img.Width > pt.X && img.Height > pt.Y) {
                object[] array = img.GetPixel(pt.X, pt.Y);
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(info, info.Length + 256);
                strBuilder.Append(" {");
                int length = array.Length;
                int maxIndex = length - 1;
                // Joins the pixel's values with ';' and no trailing separator, so values 10, 20,
                // 30 become " {10;20;30}", including the leading space.
                for(int i = 0; i < length; i++) {
                    strBuilder.Append(array[i].ToString());
                    if(i != maxIndex)
                        strBuilder.Append(";");
                }
                strBuilder.Append("}");

                // The result is the size text, the point text, then the bracketed values, for
                // example "{Width=640, Height=480}{X=3,Y=4}[ {10;20;30}]".
                info = string.Format("{0}{1}[{2}]", img.Size.ToString(), pt.ToString(), strBuilder.ToString());
            } else {
                info = pt.ToString();
            }
            return info;
        }

        public Point GetPointInImageCoordinates(Point pt) {
            // (-1, -1) is returned when there is no image, when the point lies beyond it, or when
            // the pixel does not hold exactly two values.
            var returnPoint = new Point(-1, -1);
            Image img = Image;
            if(img != null && img.Width > pt.X && img.Height > pt.Y) {
                var arrayOfObjects = img.GetPixel(pt.X, pt.Y);
                // Should return an Int-point
                if(arrayOfObjects.Length == 2) {
                    // These are unboxing casts, so each value must be a boxed int or an
                    // InvalidCastException is thrown.
                    returnPoint.X = (int)arrayOfObjects[0];
                    returnPoint.Y = (int)arrayOfObjects[1];
                }
            }
            return returnPoint;
        }

        #region IOverlayControl Implementation

        public event Action<bool> EditOverlaySelected;

        protected override void OnEditOverlaySelected(bool edit) {
            base.OnEditOverlaySelected(edit);
            // Copied to a local so that a handler removed between the check and the call cannot
            // cause a null invocation.
            var ev = EditOverlaySelected;
            if(ev != null)
                ev(edit);
        }

        #endregion

        #region IBindable Members

        /// <summary>
        /// Binds the specified control.
        /// </summary>
        /// <param name="component">The control.</param>
        public override void Bind(IComponent component) {
            base.Bind(component);
            // Each helper gets null unless the component is of its type, and ignores null, so a
            // component binds only the part that matches it.
            BindToolStripOverlay(component as ToolStripOverlay);
            BindToolStripStatus(component as RendererStatusLabel);
        }

        /// <summary>
        /// Binds the info status.
        /// </summary>
        /// <param name="rendererStatusLabel">The renderer status label.</param>
        private void BindToolStripStatus(RendererStatusLabel rendererStatusLabel) {
            if(rendererStatusLabel != null) {
                // Each Bind adds one more subscription, and each Unbind removes one.
                this.StatusInfoChanged += rendererStatusLabel.Preform;
            }
        }

        /// <summary>
        /// Unbinds the specified control.
        /// </summary>
        /// <param name="component">The control.</param>
        public override void Unbind(IComponent component) {
            base.Unbind(component);
            UnBindToolStripOverlay(component as ToolStripOverlay);
            RendererStatusLabel rendererStatusLabel = component as RendererStatusLabel;
            if(rendererStatusLabel != null)
                this.StatusInfoChanged -= rendererStatusLabel.Preform;
        }

        /// <summary>
        /// Unbinds the tool strip overlay.
        /// </summary>
        /// <param name="toolStripOverlay">The tool strip overlay.</param>
        private void UnBindToolStripOverlay(ToolStripOverlay toolStripOverlay) {
            if(toolStripOverlay != null) {
                toolStripOverlay.Unbind(this);
            }
        }

        /// <summary>
        /// Binds the tool strip overlay.
        /// </summary>
        /// <param name="toolStripOverlay">The tool strip overlay.</param>
        private void BindToolStripOverlay(ToolStripOverlay toolStripOverlay) {
            if(toolStripOverlay != null) {
                toolStripOverlay.Bind(this);
            }
        }
        #endregion
    }
}
