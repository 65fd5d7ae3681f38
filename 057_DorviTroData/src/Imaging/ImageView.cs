/*
 * Shows images with overlay layers on top in a zoomable, scrollable control, and keeps every
 * layer's zoom, document rectangle and view bounds in step with the control. Data enters through
 * the Image setter or the IDataView methods and lands in named visualizer layers. Each change then
 * runs UpdateView, which recomputes the graph type and the document bounds, pushes them to the
 * background and every layer, and invalidates. PaintView draws the background, then the visible
 * layers, then any focus or zoom rectangle. Scale limits, background, common options and
 * image-layer settings are written to and read from a CfgNode tree, and overlays are saved
 * separately.
 */
namespace DorviTro.Data.Imaging
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Collections.Generic;

    using DorviTro.Core;
    using DorviTro.Core.Drawing.Imaging;
    using DorviTro.Core.Utils;
    using DorviTro.Core.Windows.Forms;
    using DorviTro.Core.Diagnostics;

    public partial class ImageView : ZoomControl, IStorable, IDataView
    {
        /// <summary>
        /// Options shared by the view: whether overlays are fixed and whether they are painted.
        /// Each setter raises PropertyChanging before the store and PropertyChanged after it, even
        /// when the new value equals the old one.
        /// </summary>
        public class ImageViewParameters : INotifyPropertyChanged, INotifyPropertyChanging
        {
            protected bool overlaysFixed = true;
            private bool overlaysVisible = true;

            public bool OverlaysFixed
            {
                get { return overlaysFixed; }
                set
                {
                    OnChanging("OverlaysFixed");
                    overlaysFixed = value;
                    OnChanged("OverlaysFixed");
                }
            }
            public bool OverlaysVisible
            {
                get { return overlaysVisible; }
                set
                {
                    OnChanging("OverlaysVisible");
                    overlaysVisible = value;
                    OnChanged("OverlaysVisible");
                }
            }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnChanged(string option)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(option));
                }
            }

            #endregion

            #region INotifyPropertyChanging Members

            public event PropertyChangingEventHandler PropertyChanging;
            protected void OnChanging(string option)
            {
                if (PropertyChanging != null)
                {
                    PropertyChanging(this, new PropertyChangingEventArgs(option));
                }
            }

            #endregion
        }

        public static readonly string ImageVisualizerName = "ImageLayer";
        public static readonly string OverlayVisualizerName = "OverlaysLayer";

        /// <summary>
        /// Read by PaintView for OverlaysVisible, and stored under the Common node by Load and
        /// Save.
        /// </summary>
        protected ImageViewParameters options = new ImageViewParameters();
        protected PlotterBackground background = new PlotterBackground();
        /// <summary>
        /// Ordered render and lookup list; the constructor puts the image visualizer at index 0,
        /// which GetInfo, ClientPointToDocument and UpdateDocumentBounds read directly.
        /// </summary>
        private VisualizersCollection layers = new VisualizersCollection();
        /// <summary>
        /// Holds only the image visualizer after construction; the overlay layer is added to layers
        /// alone.
        /// </summary>
        protected VisualizersCollection layersAvailable = new VisualizersCollection();
        /// <summary>
        /// Colour table used only by PaintImage when it converts an image to a bitmap.
        /// </summary>
        private Color[] lut = LUT.Gray;
        private Rectangle focusRecangle = Rectangle.Empty;
        private Rectangle zoomRectangle = Rectangle.Empty;
        private ScaleImage scaleImage = new ScaleImage(0, 256, 256);

        /// <summary>
        /// Builds the default layer stack: the image layer first, then the overlay layer. Both are
        /// looked up later by the two static names.
        /// </summary>
        public ImageView()
            : base()
        {
            (background.VisualizerPrperties as PlotterBackground.PlotterBackgroundParameters).DrawAxes = false;
            ImageVisualizer v = new ImageVisualizer();
            v.Name = ImageVisualizerName;
            layersAvailable.Add(v);
            layers.Add(v);

            // Any property change in the layer collection reruns UpdateView, so the bounds and
            // scales follow layer edits.
            layers.PropertyChanged += new PropertyChangedEventHandler(layers_PropertyChanged);

            ZoomTypeChanged += new EventHandler(imageView_ZoomTypeChanged);

            OverlaysVisualizer o = new OverlaysVisualizer();
            o.Name = OverlayVisualizerName;
            layers.Add(o);
        }

        public VisualizersCollection Layers
        {
            get { return layers; }
        }

        /// <summary>
        /// Copies the new zoom mode to the background and to every layer before recomputing the
        /// view, so they all scale the same way.
        /// </summary>
        private void imageView_ZoomTypeChanged(object sender, EventArgs e)
        {
            background.VisualizerPrperties.ZoomMode = Zoom;
            foreach (IBaseVisualizer v in layers)
            {
                v.VisualizerPrperties.ZoomMode = Zoom;
            }
            UpdateView();
            Invalidate(true);
        }

        /// <summary>
        /// The base call changes zoomFactor; the same uniform factor is then set on each layer.
        /// UpdateView also invalidates, so no separate repaint is needed.
        /// </summary>
        public override float ZoomIn()
        {
            base.ZoomIn();
            foreach (IBaseVisualizer v in layers)
            {
                v.VisualizerPrperties.CustomZoom = new SizeF(zoomFactor, zoomFactor);
            }
            UpdateView();
            return zoomFactor;
        }

        public override float ZoomOut()
        {
            base.ZoomOut();
            foreach (IBaseVisualizer v in layers)
            {
                v.VisualizerPrperties.CustomZoom = new SizeF(zoomFactor, zoomFactor);
            }
            UpdateView();
            return zoomFactor;
        }

        /// <summary>
        /// Does nothing unless a zoom rectangle has been set, and returns the factor as it was in
        /// that case. The rectangle is cleared after use so PaintView stops drawing it.
        /// </summary>
        public float ZoomToSelection()
        {
            if (!zoomRectangle.IsEmpty)
            {
                ZoomToRectangle(zoomRectangle);
                zoomRectangle = Rectangle.Empty;
                foreach (IBaseVisualizer v in layers)
                {
                    v.VisualizerPrperties.CustomZoom = new SizeF(zoomFactor, zoomFactor);
                }
                UpdateView();
            }
            return zoomFactor;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            UpdateView();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Exceptions raised while resizing or recomputing are written to the trace and not
        /// rethrown.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            try
            {
                base.OnSizeChanged(e);
                UpdateView();
                Invalidate(true);
            }
            catch (Exception exc)
            {
                Trace.Write(exc);
            }
        }

        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            UpdateView();
        }

        [XmlIgnore]
        public ScaleImage ScaleImage
        {
            get { return scaleImage; }
            set
            {
                scaleImage = value;
                Invalidate(true);
            }
        }

        [XmlIgnore]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Image Image
        {
            // A null value only repaints and leaves the current image in place. Otherwise the
            // image layer is emptied but kept, since the flag is false. The scale maximum is set
            // to 2 to the power of bits per channel, so 8 bits gives 256 and 16 bits gives 65536.
            // The image is then stored under the name "NoName".
            set
            {
                if (value != null)
                {
                    DeleteData(ImageVisualizerName, false);

                    int maxValue = (1 << value.BitsPerChannel);
                    scaleImage = new ScaleImage(scaleImage, maxValue);

                    AddData(ImageVisualizerName, new Feature("NoName", value));
                }

                Invalidate(true);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore]
        [Browsable(false)]
        public Color[] Lut
        {
            set
            {
                lut = value;
                Invalidate(true);
            }
        }

        /// <summary>
        /// Background first, then layers in collection order, so later layers paint over earlier
        /// ones. No layer is drawn until some image layer holds a value, and overlay layers are
        /// skipped while OverlaysVisible is false.
        /// </summary>
        protected override void PaintView(PaintEventArgs e)
        {
            background.Render(e.Graphics);
            Graphics g = e.Graphics;
            if (HasData())
            {
                foreach (IBaseVisualizer v in layers)
                {
                    if (v.VisualizerPrperties.Show)
                    {
                        if (((!(v is OverlaysVisualizer) || options.OverlaysVisible)))
                        {
                            v.Render(g);
                        }
                    }
                }
            }
            // The focus and zoom rectangles are drawn last, so they sit on top of the image and
            // the overlays.
            if (!FocusRecangle.IsEmpty)
            {
                ControlPaint.DrawFocusRectangle(g, focusRecangle, Color.White, Color.Black);
            }
            if (!ZoomRectangle.IsEmpty)
            {
                ControlPaint.DrawFocusRectangle(g, zoomRectangle, Color.White, Color.Black);
            }
        }

        /// <summary>
        /// Resizes the document to the image when the sizes differ, then draws the image stretched
        /// over ViewBounds. The temporary bitmap is disposed in the finally block even if drawing
        /// throws.
        /// </summary>
        protected virtual void PaintImage(PaintEventArgs e, Image img)
        {
            if (img != null)
            {
                Bitmap bmpImage;
                if (DocumentRectangle.Size != img.Size)
                {
                    DocumentRectangle = new Rectangle(0, 0, img.Width, img.Height);
                }

                bmpImage = img.ToBitmap(lut);
                try
                {
                    if (bmpImage != null)
                        e.Graphics.DrawImage(bmpImage, ViewBounds.X, ViewBounds.Y, ViewBounds.Width, ViewBounds.Height);
                }
                finally
                {
                    if (bmpImage != null)
                        bmpImage.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends the pixel under pt to the base info text. The value set comes from layer 0's
        /// Data, whose second entry is the array of stored values. A bitmap is first converted with
        /// Image.FromBitmap.
        /// </summary>
        public override string GetInfo(Point pt)
        {
            string str = base.GetInfo(pt);

            Bitmap bitmapImage = null;
            Image image = null;
            if (layers.Count > 0)
            {
                foreach (IBaseVisualizer v in layers)
                {
                    if (v is ImageVisualizer)
                    {
                        // pt is tested against the layer's document rectangle and then used
                        // directly as the pixel column and row.
                        if (v.DocumentRectangle.Contains(pt))
                        {
                            object[] data_ = layers[0].Data;
                            if (((data_[1] as object[])).Length > 0)
                            {
                                if (((data_[1] as object[])[0]) is Bitmap)
                                {
                                    bitmapImage = (data_[1] as object[])[0] as Bitmap;
                                    image = Image.FromBitmap(bitmapImage);
                                    break;
                                }
                                else
                                {
                                    image = (data_[1] as object[])[0] as Image;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (image != null)
            {
                // Channel values are joined with semicolons, so a three-channel pixel 12, 34, 56
                // is appended as " {12;34;56}".
                object[] pixel = image.GetPixel(pt.X, pt.Y);
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(str, str.Length + 256);
                strBuilder.Append(" {");
                int count = pixel.Length;
                int last = count - 1;
                for (int i = 0; i < count; i++)
                {
                    strBuilder.Append(pixel[i].ToString());
                    if (i != last) strBuilder.Append(";");
                }
                strBuilder.Append("}");
                str = strBuilder.ToString();
            }
            else if (bitmapImage != null)
            {
                Color cl = bitmapImage.GetPixel(pt.X, pt.Y);

                str += " {";
                str += string.Format("{0}, {1}, {2}, {3}", cl.A, cl.R, cl.G, cl.B);
                str += "}";
            }
            return str;
        }

        /// <summary>
        /// Maps a client point through the inverse of the image layer's scale matrix. A clone is
        /// inverted so the layer's own matrix is left unchanged. Returns true only when the mapped
        /// point falls inside DocumentRectangle.
        /// </summary>
        public override bool ClientPointToDocument(ref Point pt)
        {
            bool bRes = false;

            Point[] points = new Point[] { pt };
            Matrix m = (layers[0] as ImageVisualizer).ScaleMatrix.Clone();
            m.Invert();
            m.TransformPoints(points);
            if (DocumentRectangle.Contains(points[0]))
            {
                pt = points[0];
                bRes = true;
            }

            // return not corrected coordinates
            pt = points[0];

            return bRes;
        }

        /// <summary>
        /// Every overlay layer is asked, with no early exit, so each one updates its selection. The
        /// result is true if any of them selected something.
        /// </summary>
        public bool SelectOverlay(Point point, bool selectAll)
        {
            bool bRes = false;
            // get all overlayers
            foreach (IBaseVisualizer v in layers)
            {
                if (v is OverlaysVisualizer)
                {
                    if ((v as OverlaysVisualizer).SelectOverlay(point, selectAll))
                    {
                        bRes = true;
                    }
                }
            }
            UpdateView();
            return bRes;
        }

        /// <summary>
        /// Unlike the point overload, this one uses only the layer named OverlaysLayer.
        /// </summary>
        public bool SelectOverlay(Rectangle rectangle, bool selectAll)
        {
            bool bRes = (Layers[OverlayVisualizerName] as OverlaysVisualizer).SelectOverlay(rectangle, selectAll);

            UpdateView();

            return bRes;
        }

        public Overlay GetSelectedOverlayUnderTheMouse(Point point, bool onlySelected)
        {
            return (Layers[OverlayVisualizerName] as OverlaysVisualizer).GetSelectedOverlayUnderTheMouse(point, onlySelected);
        }

        /// <summary>
        /// The getter copies the overlay layer's stored values into a new typed array, so changing
        /// the array does not change the layer. The setter replaces the layer's contents with the
        /// given array.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Overlay[] Overlays
        {
            get
            {
                Overlay[] rc = new Overlay[0];
                object[] arr = Layers[OverlayVisualizerName].DataCollection.GetOnlyValues();
                rc = new Overlay[arr.Length];
                Array.Copy(arr, rc, arr.Length);
                return rc;
            }
            set
            {
                Layers[OverlayVisualizerName].DataCollection.SetFromArray(value);
            }
        }

        public IDictionary<string, Feature> OverlaysCollection
        {
            get
            {
                return Layers[OverlayVisualizerName].DataCollection.ToDictionary();
            }
        }

        /// <summary>
        /// Returns the first result other than Unknown from the overlay layers, in collection
        /// order.
        /// </summary>
        public Overlay.EActiveHandle IsMouseOverTheHandle(Point pt)
        {
            Overlay.EActiveHandle hitTest = Overlay.EActiveHandle.Unknown;
            foreach (IBaseVisualizer v in layers)
            {
                if (v is OverlaysVisualizer)
                {
                    hitTest = (v as OverlaysVisualizer).IsMouseOverTheHandle(pt);
                    if (Overlay.EActiveHandle.Unknown != hitTest) break;
                }
            }
            return hitTest;
        }

        /// <summary>
        /// Only the first overlay layer in the collection receives the update.
        /// </summary>
        public void UpdateOverlay(Point pt1, Point pt2, Overlay.EActiveHandle overlayAction)
        {
            foreach (IBaseVisualizer v in layers)
            {
                if (v is OverlaysVisualizer)
                {
                    (v as OverlaysVisualizer).UpdateOverlay(pt1, pt2, overlayAction);
                    break;
                }
            }
            Invalidate(true);
        }

        /// <summary>
        /// Mirrors Save: ImageScale holds MinValue and MaxValue, then come Background, Common, and
        /// Visualizers with one child per image layer, keyed by layer name. Missing scale keys keep
        /// the current values, since those are passed as defaults. Node names must match Save.
        /// </summary>
        public void Load(CfgNode node)
        {
            CfgNode ndScale = node.GetNode("ImageScale");
            scaleImage.MinValue = ndScale.GetValue<int>("MinValue", scaleImage.MinValue);
            scaleImage.MaxValue = ndScale.GetValue<int>("MaxValue", scaleImage.MaxValue);

            CfgNode ndBk = node.GetNode("Background");
            StorableProperties opt = new StorableProperties();
            opt.Load(ndBk, background.VisualizerPrperties);

            CfgNode ndCommon = node.GetNode("Common");
            opt = new StorableProperties();
            opt.Load(ndCommon, Options);

            if (layers.Count > 0)
            {
                CfgNode ndVisualizers = node.GetNode("Visualizers");
                foreach (IBaseVisualizer v in layers)
                {
                    if (v is ImageVisualizer)
                    {
                        CfgNode ndTemp = ndVisualizers.GetNode(v.Name);
                        // Reuses the StorableProperties instance created for the Common node.
                        opt.Load(ndTemp, v.VisualizerPrperties);
                    }
                }
            }
        }

        /// <summary>
        /// Overlays are kept apart from the view settings in Load and Save, so they can be stored
        /// in their own node.
        /// </summary>
        public void LoadOverlays(CfgNode node)
        {
            (layers[OverlayVisualizerName] as OverlaysVisualizer).Load(node);
            Invalidate(true);
        }

        public void SaveOverlays(CfgNode node)
        {
            (layers[OverlayVisualizerName] as OverlaysVisualizer).Save(node);
        }

        /// <summary>
        /// Writes the same node layout that Load reads; image-layer settings are stored only for
        /// ImageVisualizer layers.
        /// </summary>
        public void Save(CfgNode node)
        {
            CfgNode ndScale = node.GetNode("ImageScale");
            ndScale.SetValue("MinValue", scaleImage.MinValue);
            ndScale.SetValue("MaxValue", scaleImage.MaxValue);

            CfgNode ndBk = node.GetNode("Background");
            StorableProperties opt = new StorableProperties();
            opt.Save(ndBk, background.VisualizerPrperties);

            CfgNode ndCommon = node.GetNode("Common");
            opt = new StorableProperties();
            opt.Save(ndCommon, Options);

            if (layers.Count > 0)
            {
                CfgNode ndVisualizers = node.GetNode("Visualizers");
                foreach (IBaseVisualizer v in layers)
                {
                    if (v is ImageVisualizer)
                    {
                        CfgNode ndTemp = ndVisualizers.GetNode(v.Name);
                        opt.Save(ndTemp, v.VisualizerPrperties);
                    }
                }
            }
        }

        [Category("Image View Parameters")]
        [DisplayName("Image View Common Parameters")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ImageViewParameters Options
        {
            get { return options; }
            set 
            {
                options = value;
            }
        }

        /// <summary>
        /// Setting this does not invalidate; the rectangle shows on the next paint.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Rectangle FocusRecangle
        {
            get { return focusRecangle; }
            set { focusRecangle = value; }
        }

        /// <summary>
        /// Consumed and cleared by ZoomToSelection; PaintView draws it while it is not empty.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Rectangle ZoomRectangle
        {
            get { return zoomRectangle; }
            set { zoomRectangle = value; }
        }

        private void layers_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateView();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XmlIgnore]
        [Category("Image View Parameters")]
        [DisplayName("Supported Visualizers")]
        public VisualizersCollection LayersAvailable
        {
            get { return layersAvailable; }
            set { layersAvailable = value; }
        }

        #region IDataView Members

        /// <summary>
        /// Does nothing when the layer is not in the collection, and UpdateView is not called then.
        /// The layer is matched by instance and then fetched again by its name. Plotter layers take
        /// axis values; other layers take a name and value pair.
        /// </summary>
        public void AddData(IBaseVisualizer layer, Feature data)
        {
            if (layers.Contains(layer))
            {
                IBaseVisualizer bv = layers[layer.Name];
                if (bv is IPlotter)
                {
                    (layers[layer.Name] as IPlotter).AddDataAxisValues(data);
                }
                else
                {
                    bv.AddValue(data.Name, data.Value);
                }
                UpdateView();
            }
        }

        public void AddData(string layerName, Feature data)
        {
            if (layers.Contains(layerName))
            {
                IBaseVisualizer bv = layers[layerName];
                if (bv is IPlotter)
                {
                    (bv as IPlotter).AddDataAxisValues(data);
                }
                else
                {
                    bv.AddValue(data.Name, data.Value);
                }
                UpdateView();
            }
        }

        public void AddLayer(IBaseVisualizer layer)
        {
            layers.Add(layer);
        }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        [DisplayName("Background")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("Image View Parameters")]
        public virtual PlotterBackground.PlotterBackgroundParameters BackGroundParameter
        {
            get { return background.VisualizerPrperties as PlotterBackground.PlotterBackgroundParameters; }
            set { background.VisualizerPrperties = value; }
        }

        /// <summary>
        /// Clears the layer's data. The layer itself is removed only when the flag is set and no
        /// values remain, and the document bounds are then recomputed at once. UpdateView runs even
        /// when the name is unknown.
        /// </summary>
        public void DeleteData(string layer, bool bRemoveEmptyLayer)
        {
            if (layers.Contains(layer))
            {
                layers[layer].ClearData();
                if (bRemoveEmptyLayer && layers[layer].CountValues == 0)
                {
                    layers.Remove(layer);
                    UpdateDocumentBounds();
                }
            }
            UpdateView();
        }

        /// <summary>
        /// Replaces data rather than adding to it. Returns false for an unknown layer, but still
        /// refreshes the view.
        /// </summary>
        public bool SetData(string layer, Feature data)
        {
            bool bRes = false;
            if ((0 < layers.Count) && layers.Contains(layer))
            {
                if (layers[layer] is IPlotter)
                {
                    (layers[layer] as IPlotter).SetDataAxisValues(data);
                }
                else
                {
                    layers[layer].SetValue(data.Name, data.Value);
                }
                bRes = true;
            }
            UpdateView();
            return bRes;
        }

        #endregion

        /// <summary>
        /// True as soon as any image layer holds at least one value; overlay-only data does not
        /// count.
        /// </summary>
        private bool HasData()
        {
            bool rc = false;
            foreach (IBaseVisualizer v in layers)
            {
                if (v is ImageVisualizer)
                {
                    rc = v.CountValues > 0;
                    if (rc) break;
                }
            }
            return rc;
        }

        /// <summary>
        /// Order matters here: the graph type and document bounds are recomputed first, then the
        /// background computes the shared view bounds. Those bounds and the document rectangle go
        /// to every layer before each layer rebuilds its scale.
        /// </summary>
        protected void UpdateView()
        {
            UpdateGraphType();
            UpdateDocumentBounds();
            RectangleF vb = background.RecalcViewBounds(ViewBounds);
            background.ViewBounds = vb;
            background.DocumentRectangle = documentRectangle;
            foreach (IBaseVisualizer v in layers)
            {
                v.DocumentRectangle = documentRectangle;
                v.ViewBounds = vb;
                v.UpdateScale();
            }
            Invalidate(true);
        }

        /// <summary>
        /// The union of all layers' document rectangles, rounded. For example, 0,0,200x300 and
        /// 10,10,500x50 give 0,0,510x300. The property is assigned only when the rounded value
        /// changes.
        /// </summary>
        protected virtual void UpdateDocumentBounds()
        {
            RectangleF dr = layers.Count > 0 ? layers[0].DocumentRectangle : RectangleF.Empty;
            for (int i = 1; i < layers.Count; i++)
            {
                dr = RectangleF.Union(dr, layers[i].DocumentRectangle);
            }
            if (documentRectangle != Rectangle.Round(dr))
            {
                DocumentRectangle = Rectangle.Round(dr);
            }
        }

        /// <summary>
        /// Unknown for an empty collection. It is the first layer's type when every layer agrees,
        /// and Mixed at the first layer that differs, so a line layer with a bar layer gives Mixed.
        /// </summary>
        private void UpdateGraphType()
        {
            EGraphType res = EGraphType.Unknown;
            IEnumerator<IBaseVisualizer> enumerator = layers.GetEnumerator();
            if (enumerator.MoveNext())
            {
                res = GetLayerType(enumerator.Current);
                while (enumerator.MoveNext())
                {
                    if (res != GetLayerType(enumerator.Current))
                    {
                        res = EGraphType.Mixed;
                        break;
                    }
                }
            }
            background.TypeGraph = res;
        }

        /// <summary>
        /// Lines and points layers count as Diagram and bar layers as Histogram; every other layer,
        /// including the image layer, is Unknown.
        /// </summary>
        private EGraphType GetLayerType(IBaseVisualizer plotter)
        {
            EGraphType rc = EGraphType.Unknown;
            if (plotter is PlotterLines || plotter is PlotterPoints)
            {
                rc = EGraphType.Diagram;
            }
            else if (plotter is PlotterBar)
            {
                rc = EGraphType.Histogram;
            }
            return rc;
        }

    }
}
