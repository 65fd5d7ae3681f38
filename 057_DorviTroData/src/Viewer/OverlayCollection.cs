/*
 * Keeps a renderer's overlays and repaints the renderer's view whenever one of them raises
 * OverlayChanged. Inserting or replacing an item subscribes the collection to the new item.
 * Replacing, removing or clearing unsubscribes the outgoing items first, so an overlay that has
 * left the collection no longer triggers repaints.
 */
using System;
using System.Collections.ObjectModel;

namespace DorviTro.Core.Windows.Forms.Viewer
{
    /// <summary>
    /// The overlays of a renderer. A change of an overlay in it repaints the renderer's view.
    /// </summary>
    public class OverlayCollection<TOverlay> : Collection<TOverlay> where TOverlay : class, IOverlay
    {
        private readonly BaseRenderer owner;

        public OverlayCollection(BaseRenderer owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, TOverlay item)
        {
            base.InsertItem(index, item);
            item.OverlayChanged += new EventHandler(overlay_OverlayChanged);
        }

        protected override void SetItem(int index, TOverlay item)
        {
            // The outgoing item is unsubscribed before the replacement. A fresh EventHandler
            // removes the earlier subscription because delegates compare equal by target and
            // method.
            this[index].OverlayChanged -= new EventHandler(overlay_OverlayChanged);
            base.SetItem(index, item);
            item.OverlayChanged += new EventHandler(overlay_OverlayChanged);
        }

        protected override void RemoveItem(int index)
        {
            this[index].OverlayChanged -= new EventHandler(overlay_OverlayChanged);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // The handlers are removed before the base clear empties the list, while the items can
            // still be enumerated.
            foreach (TOverlay item in this)
            {
                item.OverlayChanged -= new EventHandler(overlay_OverlayChanged);
            }
            base.ClearItems();
        }

        private void overlay_OverlayChanged(object sender, EventArgs e)
        {
            // This calls BaseRenderer.RequestRefresh, which does nothing while the owner has no
            // view.
            owner.RequestRefresh();
        }
    }
}
