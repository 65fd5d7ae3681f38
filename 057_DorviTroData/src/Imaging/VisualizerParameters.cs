using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using DorviTro.Core.Windows.Forms;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Display options of a layer. Changes are reported through PropertyChanged, except the scale
    /// factors, which the layer recomputes on every view update.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class VisualizerParameters : INotifyPropertyChanged, ICloneable
    {
        private bool show = true;
        private bool keepAspectRatio;
        private bool originOnTop = true;
        private int alpha = 255;
        private Font font = SystemFonts.DefaultFont;
        private ZoomControl.ZoomType zoomMode = ZoomControl.ZoomType.FitToWindow;
        private SizeF customZoom = new SizeF(1, 1);

        /// <summary>
        /// Whether the layer is drawn.
        /// </summary>
        public bool Show
        {
            get { return show; }
            set { show = value; OnChanged("Show"); }
        }

        /// <summary>
        /// Whether the device's DPI ratio is applied when drawing.
        /// </summary>
        public bool KeepAspectRatio
        {
            get { return keepAspectRatio; }
            set { keepAspectRatio = value; OnChanged("KeepAspectRatio"); }
        }

        /// <summary>
        /// True puts the document's top at the top of the view (images); false at the bottom (graphs).
        /// </summary>
        public bool OriginOnTop
        {
            get { return originOnTop; }
            set { originOnTop = value; OnChanged("OriginOnTop"); }
        }

        /// <summary>
        /// Opacity of the drawn colours, 0 to 255.
        /// </summary>
        public int Alpha
        {
            get { return alpha; }
            set { alpha = value; OnChanged("Alpha"); }
        }

        [XmlIgnore]
        public Font Font
        {
            get { return font; }
            set { font = value; OnChanged("Font"); }
        }

        /// <summary>
        /// The zoom of the view the layer is drawn in; set by the view.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public ZoomControl.ZoomType ZoomMode
        {
            get { return zoomMode; }
            set { zoomMode = value; OnChanged("ZoomMode"); }
        }

        /// <summary>
        /// Zoom factors of the Custom zoom; set by the view.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public SizeF CustomZoom
        {
            get { return customZoom; }
            set { customZoom = value; OnChanged("CustomZoom"); }
        }

        /// <summary>
        /// View pixels per document unit along X, from the last UpdateScale.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public double XScaleFactor { get; set; }

        /// <summary>
        /// View pixels per document unit along Y, from the last UpdateScale.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public double YScaleFactor { get; set; }

        public abstract object Clone();

        /// <summary>
        /// Copies the common options of source into this instance.
        /// </summary>
        protected void CloneFrom(VisualizerParameters source)
        {
            show = source.show;
            keepAspectRatio = source.keepAspectRatio;
            originOnTop = source.originOnTop;
            alpha = source.alpha;
            font = source.font;
            zoomMode = source.zoomMode;
            customZoom = source.customZoom;
            XScaleFactor = source.XScaleFactor;
            YScaleFactor = source.YScaleFactor;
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
    }
}
