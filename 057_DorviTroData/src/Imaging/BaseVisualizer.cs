using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using DorviTro.Core.Utils;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Base of the layers: named data in a FeaturesCollection, the display options, and the mapping of
    /// documentRectangle onto viewBounds. A change of the options is passed on as PropertyChanged.
    /// </summary>
    public abstract class BaseVisualizer<TParameters> : IBaseVisualizer
        where TParameters : VisualizerParameters, new()
    {
        protected string name;
        protected TParameters options = new TParameters();
        protected FeaturesCollection data = new FeaturesCollection();
        protected RectangleF documentRectangle = RectangleF.Empty;
        protected RectangleF viewBounds = RectangleF.Empty;
        /// <summary>
        /// The mapping from document to view coordinates, rebuilt by UpdateScale.
        /// </summary>
        protected Matrix scaleMatrix = new Matrix();

        protected BaseVisualizer()
        {
            name = DefaultName;
            options.PropertyChanged += new PropertyChangedEventHandler(options_PropertyChanged);
        }

        public abstract string DefaultName { get; }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public VisualizerParameters VisualizerPrperties
        {
            get { return options; }
            set
            {
                options.PropertyChanged -= new PropertyChangedEventHandler(options_PropertyChanged);
                options = (TParameters)value;
                options.PropertyChanged += new PropertyChangedEventHandler(options_PropertyChanged);
                OnChanged("VisualizerPrperties");
            }
        }

        public virtual RectangleF DocumentRectangle
        {
            get { return documentRectangle; }
            set { documentRectangle = value; }
        }

        public virtual RectangleF ViewBounds
        {
            get { return viewBounds; }
            set { viewBounds = value; }
        }

        public abstract object[] Data { get; set; }

        public FeaturesCollection DataCollection
        {
            get { return data; }
        }

        public virtual int CountValues
        {
            get { return data.Count; }
        }

        /// <summary>
        /// Maps documentRectangle onto viewBounds; with OriginOnTop false the document's top goes to the
        /// bottom of the view. An empty document gives the identity.
        /// </summary>
        public virtual Matrix ScaleMatrix
        {
            get
            {
                Matrix m = new Matrix();
                if (!documentRectangle.IsEmpty)
                {
                    if (options.OriginOnTop)
                    {
                        m = new Matrix(documentRectangle, new PointF[] {
                            new PointF(viewBounds.Left, viewBounds.Top),
                            new PointF(viewBounds.Right, viewBounds.Top),
                            new PointF(viewBounds.Left, viewBounds.Bottom) });
                    }
                    else
                    {
                        m = new Matrix(documentRectangle, new PointF[] {
                            new PointF(viewBounds.Left, viewBounds.Bottom),
                            new PointF(viewBounds.Right, viewBounds.Bottom),
                            new PointF(viewBounds.Left, viewBounds.Top) });
                    }
                }
                return m;
            }
        }

        /// <summary>
        /// A 16x16 picture of the layer drawn into its own bitmap.
        /// </summary>
        public virtual Bitmap Thumbnail
        {
            get
            {
                Bitmap thumbnail = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
                RectangleF bounds = ViewBounds;
                ViewBounds = new RectangleF(0, 0, 16, 16);
                UpdateScale();
                using (Graphics g = Graphics.FromImage(thumbnail))
                {
                    Render(g);
                }
                ViewBounds = bounds;
                UpdateScale();
                return thumbnail;
            }
        }

        /// <summary>
        /// The scale factors are view pixels per document unit; documents without area keep the old ones.
        /// </summary>
        public virtual void UpdateScale()
        {
            RectangleF document = DocumentRectangle;
            if (document.Width > 0 && document.Height > 0)
            {
                options.XScaleFactor = viewBounds.Width / document.Width;
                options.YScaleFactor = viewBounds.Height / document.Height;
            }
            scaleMatrix = ScaleMatrix;
        }

        public abstract void Render(Graphics g);

        public virtual void ClearData()
        {
            data.Clear();
        }

        public virtual bool ContainsValue(string dataName)
        {
            return data.Contains(dataName);
        }

        public virtual bool ContainsName(string name)
        {
            return data.Contains(name);
        }

        public virtual void AddValue(string name, object value)
        {
            data.Add(new Feature(name, value));
        }

        /// <summary>
        /// Replaces the value of the feature name, or adds the feature when there is none.
        /// </summary>
        public virtual void SetValue(string name, object value)
        {
            if (data.Contains(name))
            {
                data[name].Value = value;
            }
            else
            {
                AddValue(name, value);
            }
        }

        public virtual void DeleteValue(string name)
        {
            data.Remove(name);
        }

        public abstract object Clone();

        /// <summary>
        /// Copies name, options and bounds of source, and with cloneData its features.
        /// </summary>
        protected void CloneFrom(BaseVisualizer<TParameters> source, bool cloneData)
        {
            name = source.name;
            VisualizerPrperties = (TParameters)source.options.Clone();
            documentRectangle = source.documentRectangle;
            viewBounds = source.viewBounds;
            if (cloneData)
            {
                data.Clear();
                foreach (Feature f in source.data)
                {
                    data.Add(new Feature(f.Name, f.Value, f.FeatureDescription));
                }
            }
        }

        protected virtual void options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnChanged(e.PropertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnChanged(string option)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(option));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
    }
}
