using System;
using System.Drawing;
using System.Windows.Forms;


namespace DorviTro.Data.Imaging.Renderer
{
	using DorviTro.Core.Windows.Forms.Viewer;
	using VO = DorviTro.Data.Overlays;


	/// <summary>
	/// This class builds an overlay renderer based on the basic renderer. It
	/// is then used by the <see cref="OverlayControl"/> to render an image including
	/// loads of overlay type graphics (that work on a 2D surface). All what needs to
	/// be done is to derive a class from this base class and implement at least an own
	/// render method.<br/>
	/// This base renderer uses also some 2D overlays (including all needed methods) in its
	/// overlay collection. <see cref="OverlayCollection{TOverlay}"/>.<br/>
	/// This also means, that an own Viewer class that deals only with overlays does not need
	/// to implement an custom overlay collection in this case.
	/// </summary>
	public abstract class Base2DRenderer<TOverlay,TDrawArgs> : BaseRenderer where TOverlay:class,IOverlay<TDrawArgs> 
		where TDrawArgs:DrawArgs
	{
	#region inherited methods for dealing with the events	
		private void view_MouseMove(object sender, MouseEventArgs e) 
		{
			Point pt = e.Location;
			// pt is in document coordinates, while lastPoint is stored in client coordinates and
			// converted on each use.
			view.ClientPointToDocument(ref pt);
			
			StatusInfo = GetInfo(pt);

			if(view.Capture && IsOverlayEdit) 
			{
				
				Point previous = lastPoint;
				lastPoint = e.Location;
				view.ClientPointToDocument(ref previous);

				// No movement in document space means no edit call, so no zero-sized changes are
				// sent.
				if(pt == previous) 
				{// No change
					return;
				}

				switch(editOverlay.LastHandleType) 
				{
					case VO.HandleTypes.Angle:
						editOverlay.PerformRotationChange(editOverlay.GetAngleDelta(pt,previous));
						break;
					case VO.HandleTypes.Center:
						editOverlay.PerformLocationChange(pt.X - previous.X, pt.Y - previous.Y);
						break;
					case VO.HandleTypes.LeftTop:
					case VO.HandleTypes.LeftBottom:
					case VO.HandleTypes.RightBottom:
					case VO.HandleTypes.RightTop:						
						// The test is exact equality, so Ctrl with Shift takes the else branch.
						// With Ctrl only a size change is applied; otherwise OnOverlayUpdate
						// applies both a size and a location change.
						if (Control.ModifierKeys == Keys.Control)
						{
							double deltaW, deltaH = editOverlay.GetSizeDelta(pt,previous, out deltaW);
							editOverlay.PerformSizeChange(deltaW,deltaH);
						}
						else
						{
							OnOverlayUpdate(editOverlay, UpdateOverlayTypes.Both,pt,previous);
						}
						break;
					case VO.HandleTypes.Left:
					case VO.HandleTypes.Right:
						if ((Control.ModifierKeys == Keys.Control) )
						{
							double deltaW;
							editOverlay.GetSizeDelta(pt,previous, out deltaW);
							editOverlay.PerformSizeChange(deltaW,0);
						}
						else
						{
							OnOverlayUpdate(editOverlay, UpdateOverlayTypes.Width,pt,previous);
						}
						break;
					case VO.HandleTypes.Bottom:
					case VO.HandleTypes.Top:
						if ((Control.ModifierKeys == Keys.Control) )
						{
							double deltaW, deltaH = editOverlay.GetSizeDelta(pt,previous, out deltaW);
							editOverlay.PerformSizeChange(0,deltaH);
						}
						else
						{
							OnOverlayUpdate(editOverlay, UpdateOverlayTypes.Height,pt,previous);
						}
						break;
				}
			} 
			else if(IsOverlayEdit) 
			{// Test overlay for handle
				// GetHandleSize returns handleHeight and passes handleWidth through the out
				// parameter.
				double handleWidth,handleHeight = this.GetHandleSize(out handleWidth);
				switch(editOverlay.HandleType(pt, handleHeight, handleWidth)) 
				{
					case VO.HandleTypes.None:
						break;
					case VO.HandleTypes.Center:
						view.Cursor = Cursors.SizeAll;
						break;
					case VO.HandleTypes.Angle:
						view.Cursor = Cursors.Hand;
						break;
					default:
						view.Cursor = editOverlay.GetCursor(pt);
						break;
				}
			}
			else if(view.Capture && view.ZoomToRectange) 
			{
				Color backColor = view.BackColor;

				// A reversible frame is XOR-drawn, so drawing the previous one again erases it.
				// Width 0 means no frame has been drawn yet.
				if(lastRect.Width != 0)			
					// draw backwards
					ControlPaint.DrawReversibleFrame(lastRect, backColor, FrameStyle.Dashed);
				
				// draw new
				Rectangle rect = new Rectangle(
					Math.Min(lastPoint.X, e.Location.X), 
					Math.Min(lastPoint.Y, e.Location.Y), 
					Math.Abs(lastPoint.X - e.Location.X), 
					Math.Abs(lastPoint.Y - e.Location.Y)
					);
				// DrawReversibleFrame works in screen coordinates.
				rect.Location = view.PointToScreen(rect.Location);
				ControlPaint.DrawReversibleFrame(rect, backColor, FrameStyle.Dashed);
				lastRect = rect;
			} 
			else 
			{
				view.Cursor = Cursors.Arrow;
			}
		}
		private void view_MouseUp(object sender, MouseEventArgs e) 
		{
			if(view.Capture) 
			{
				Point start = e.Location;
				Point end = lastPoint;
				// The drag rectangle is normalized so dragging in any direction gives a positive
				// size.
				Point newStart = new Point(Math.Min(start.X,end.X),Math.Min(start.Y,end.Y));
				int deltaX = Math.Abs(start.X - end.X);
				int deltaY = Math.Abs(start.Y - end.Y);

				if(!IsOverlayEdit) 
				{
					// A click, or a drag along a single axis, gives zero width or height and does
					// not zoom.
					if(deltaX > 0 && deltaY > 0)
					{
						view.ZoomToRectangle(new Rectangle(newStart,new Size(deltaX,deltaY)));
					}
				}
				view.Capture = false;
				// This resets the frame so the next drag does not erase a stale one.
				lastRect = new Rectangle();
			}
		}
		private void view_MouseDown(object sender, MouseEventArgs e) 
		{
			Point pt = new Point(e.X, e.Y);
			view.ClientPointToDocument(ref pt);
			
			// Capture keeps move and release events coming even when the mouse leaves the control.
			view.Capture = true;
			lastPoint = e.Location;
			

			// If the Overlay is not edited we will find it and
			// change it to the edit mode. If not, we just check for the
			// handle and quit
			for(int i=0;i<2;i++)
			{	
				// Two passes: if the selected overlay is hit away from its handles, it is
				// deselected, and the second pass looks again for an overlay under the point.
				if(!IsOverlayEdit) 
				{
					editOverlay = FindOverlay(pt);
					if(editOverlay != null) 
					{
						SetEditOverlay(true);
						view.Cursor = Cursors.SizeAll;
					}
				}

				if(IsOverlayEdit) 
				{
					double handleWidth;
					double handleHeight = this.GetHandleSize(out handleWidth);
					// A handle hit keeps the selection and leaves the mouse drag to MouseMove.
					if(editOverlay.HasHandlePoint(pt, handleHeight, handleWidth)) 	
					{
						return;
					}
					SetEditOverlay(false);
				}
			}
		}


		/// <summary>
		/// Prepares an event before the new view is assigned - to avoid mem leaks
		/// </summary>
		protected override void OnViewChanging()
		{
			base.OnViewChanging ();

			
			if(view != null) 
			{
				// The handlers are detached from the old view so it no longer holds this renderer
				// through them.
				view.MouseMove -= new MouseEventHandler(this.view_MouseMove);
				view.MouseDown -= new MouseEventHandler(this.view_MouseDown);
				view.MouseUp -= new MouseEventHandler(this.view_MouseUp);
			}
		}
		/// <summary>
		/// Reacts if the view is finally changed
		/// </summary>
		protected override void OnViewChanged()
		{
			if(view != null) 
			{
				// The handlers are attached only once the new view is set.
				view.MouseUp += new MouseEventHandler(this.view_MouseUp);
				view.MouseDown += new MouseEventHandler(this.view_MouseDown);
				view.MouseMove += new MouseEventHandler(this.view_MouseMove);
			}
			base.OnViewChanged ();
		}
		#endregion

		#region some other methods

		#region overlay management calls
		private void OnOverlayUpdate(VO.Base2DOverlay<TOverlay,TDrawArgs> editOverlay, UpdateOverlayTypes updateOverlayTypes, Point pt1, Point pt2)
		{
			PointF moveDelta = PointF.Empty;
			PointF sizeDelta = editOverlay.GetSizeAndCenterDelta(updateOverlayTypes, pt1, pt2, out moveDelta);

			editOverlay.PerformSizeChange(sizeDelta.X,sizeDelta.Y);
			editOverlay.PerformLocationChange(moveDelta.X,moveDelta.Y);
		}
		#endregion

		#region Overlay Selection handling
		private void SetEditOverlay(bool edit) 
		{
			if(editOverlay != null) 
			{ // Not null
				// Deselecting also drops the reference. OnEditOverlaySelected is raised even when
				// there was no overlay.
				editOverlay.Selected = edit; 
				if(!edit) 
				{ 
					editOverlay = null; 
				} 
			}
			OnEditOverlaySelected(edit);
		}
		
		/// <summary>
		/// Event if the overlay selection has changed.
		/// </summary>
		/// <param name="edit">the new edit status selected state.</param>
		protected virtual void OnEditOverlaySelected(bool edit)
		{}
		/// <summary>
		/// Gets if true if an overlay was found and can be edit with the mouse.
		/// </summary>
		private bool IsOverlayEdit	
		{ 
			get 
			{ 
				// An overlay whose Selected flag is cleared elsewhere stops being edited.
				return (editOverlay != null) && (editOverlay.Selected);
			}
		}
		/// <summary>
		/// Finds the overlay under the point pf.
		/// </summary>
		/// <param name="pf">the point to find the overlay.</param>
		/// <returns>the selected overlay or null</returns>
		private Overlays.Base2DOverlay<TOverlay,TDrawArgs> FindOverlay(Point pf) 
		{
			if(Active) 
			{
				// The search holds the collection's SyncRoot. The first visible, editable match in
				// collection order wins.
				lock(((System.Collections.ICollection)overlays).SyncRoot) 
				{
					for(int i=0;i<overlays.Count;i++) 
					{
						Overlays.Base2DOverlay<TOverlay,TDrawArgs> overlay = overlays[i] ;
						if(overlay.Visible && overlay.Editable && overlay.HasPoint(pf)) 	
						{
							return overlay;
						}
					}
				}
			}
			return null;
		}
		#endregion
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor. Creates the renderer and builds an empty overlay collection.
		/// </summary>
		public Base2DRenderer()
		{
			overlays = new OverlayCollection<VO.Base2DOverlay<TOverlay,TDrawArgs>>(this);
			editOverlay = null;
		}
		#endregion

		#region Overlay control interface implementation
		/// <summary>
		/// This method performs the result the <see cref="OverlayControl.Perform"/> will raise.
		/// </summary>
		public void Perform(object sender, OverlayControlEventArgs e)
		{
			if(Active) 
			{
				// A call from another thread is run again on the view's thread, and Invoke waits
				// until it finishes.
				if(view.InvokeRequired) 
				{
					view.Invoke(new EventHandler<OverlayControlEventArgs>(((IOverlayControl)this).Perform),new object[] {sender, e});
					return;
				}
				if(editOverlay != null) 
				{
					switch(e.EditMode) 
					{
						case(EditModes.Move):
							// Move and resize deltas are truncated to int; rotation passes Dx
							// unchanged.
							editOverlay.PerformLocationChange((int)e.Dx,(int)e.Dy);
							break;
						case (EditModes.Angle):
							editOverlay.PerformRotationChange(e.Dx);
							break;
						case (EditModes.Resize):
							editOverlay.PerformSizeChange((int)e.Dx,(int)e.Dy);
							break;
					}
				}
			}
		}
		#endregion
		#region Member variables

		private Point lastPoint;
		private Rectangle lastRect = new Rectangle();
		private VO.Base2DOverlay<TOverlay,TDrawArgs> editOverlay;
		private OverlayCollection<VO.Base2DOverlay<TOverlay,TDrawArgs>> overlays;

		#endregion
		#region Status info
		/// <summary>
		/// Event if the status text of the text has changed.
		/// </summary>
		public event System.EventHandler<StatusLabelEventArgs> StatusInfoChanged;
		/// <summary>
		/// Gets an optional text to display e.g. in the status bar of the framework. 
		/// </summary>
		public string StatusInfo
		{
			get
			{
				return statusInfo;
			}
			private set
			{
				// Every set raises the event, even with the same text, so each mouse move raises
				// it.
				statusInfo = value;
				OnStatusInfoChanged();
			}
		}

		/// <summary>
		/// Processes the <see cref="StatusInfoChanged"/> event.
		/// </summary>
		private void OnStatusInfoChanged()
		{
			// A local copy keeps the handler from becoming null between the check and the call.
			System.EventHandler<StatusLabelEventArgs> handler = StatusInfoChanged;
			if (handler != null)
			{
				handler(this, new StatusLabelEventArgs(StatusInfo));
			}
		}
		private string statusInfo = string.Empty;
		#endregion

		/// <summary>
		/// Gets the overlay collection of this renderer instance.
		/// </summary>
		public OverlayCollection<VO.Base2DOverlay<TOverlay,TDrawArgs>> Overlays
		{
			get
			{
				return overlays;
			}
		}

		/// <summary>
		/// Must be overridden when the info text changes. This method is called when mouse move
		/// occurs.
		/// </summary>
		/// <param name="pt">the point (in document coordinates already).</param>
		/// <returns>the new string.</returns>
		protected abstract string GetInfo(Point pt);
	}
}
