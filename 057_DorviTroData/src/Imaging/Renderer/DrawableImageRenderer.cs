/*
 * Lets the user trace a polygon over the image and shows it as an overlay. Pressing Return turns
 * on drawing mode. Each left click is converted to document coordinates and appended to the shared
 * point list, and every append rebuilds and redraws the polygon overlay. Pressing Space closes the
 * shape by appending the first point again and ends drawing mode. The key and mouse handlers are
 * moved from the old view to the new one whenever the view changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DorviTro.Core.Windows.Forms;
using DorviTro.Data.Overlays;

namespace DorviTro.Data.Imaging.Renderer {

    public class DrawableImageRenderer : ImageRenderer {

        #region Field(s)
        /// <summary>
        /// Live point list shared by the handlers and returned by GetArray; nothing in this class
        /// ever clears it.
        /// </summary>
        private List<PointF> pointF = new List<PointF>();
        /// <summary>
        /// Starts true and is cleared by the first click in drawing mode, so Return can turn on
        /// drawing only before any point exists.
        /// </summary>
        private bool checkFirstPoint = true;
        private bool drawingMode;
        private Polygon polygon;
        private PolygonOverlay polyOverlay;
        #endregion

        #region Events Metods

        /// <param name="pointF">The coordinates</param>
        public void RenderOverlay(List<System.Drawing.PointF> pointF) {
            // Every call replaces the overlay added by the previous call.
            if(polyOverlay != null) {
                Overlays.Remove(polyOverlay);
            }
            polygon = new Polygon(pointF.ToArray());
            polyOverlay = new PolygonOverlay(polygon);
            Overlays.Add(polyOverlay);
            view.RequestRefresh();
        }

        /// <param name="polyOverlay">The polyOverlay</param>
        public void RenderOverlay(PolygonOverlay polyOverlay) {
            Overlays.Add(polyOverlay);
            view.RequestRefresh();
        }

        #endregion

        #region Polygon Settered and Gett
        /// <summary>
        /// Returns the live list, not a copy; RenderOverlay then copies it into the polygon with
        /// ToArray.
        /// </summary>
        public List<PointF> GetArray() {
            return pointF;
        }

        protected void FillArray(PointF point) {
            this.pointF.Add(point);
        }

        protected void addFirstPoint(float x, float y) {
            this.pointF.Add(new PointF(x, y));
        }

        #endregion

        #region Mouse Action Events        
        /// <summary>
        /// Called when [view changing].
        /// </summary>
        protected override void OnViewChanging() {
            base.OnViewChanging();
            if(view != null) {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                view.MouseDown -= new MouseEventHandler(view_MouseDown);
                view.KeyDown -= new KeyEventHandler(view_KeyDown);
            }
        }

        /// <summary>
        /// Called when [view changed].
        /// </summary>
        protected override void OnViewChanged() {
            base.OnViewChanged();
            if(view != null) {
                view.MouseDown += new MouseEventHandler(view_MouseDown);
                view.KeyDown += new KeyEventHandler(view_KeyDown);
            }
        }

        private void view_KeyDown(object sender, KeyEventArgs e) {
            if(e.KeyCode == Keys.Return && checkFirstPoint) {
                drawingMode = true;
            }
            if(e.KeyCode == Keys.Space && pointF.Count > 0) {
                // Closes the ring: for points A, B, C the list becomes A, B, C, A before the
                // redraw.
                pointF.Add(pointF.ElementAt(0));
                RenderOverlay(GetArray());
                drawingMode = false;
            }
        }

        private void view_MouseDown(object sender, MouseEventArgs e) {
            if(drawingMode) {
                Point xy = e.Location;
                View.ClientPointToDocument(ref xy);

                // On the first click, addFirstPoint stores the point whatever the button is, and a
                // left click then appends the same point once more below.
                if(checkFirstPoint) {
                    addFirstPoint(xy.X, xy.Y);
                    checkFirstPoint = false;
                }

                if(e.Button == MouseButtons.Left) {
                    FillArray((PointF)xy);
                    RenderOverlay(GetArray());
                }
            }
        }
        #endregion
    }
}
