/*
 * A visualizer layer that draws its stored images, either System.Drawing images or the library's
 * own Image type, stretched into one rectangle. Its document rectangle is derived from the largest
 * width and height in the data. Render maps that rectangle through the scale matrix and draws
 * every image into the result. Data exposes the contents as a pair of names and values, which
 * ImageView.GetInfo reads.
 */
namespace DorviTro.Data.Imaging
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.InteropServices;

    using DorviTro.Core.Utils;

    public class ImageVisualizer : BaseVisualizer<ImageVisualizer.ImageVisualizerParameters>
    {
        [ComVisible(true)]
        public class ImageVisualizerParameters : VisualizerParameters
        {
            #region Constructors

            public ImageVisualizerParameters()
                : base()
            {
            }

            #endregion

            #region ICloneable Members

            /// <summary>
            /// Copies the base option values into a fresh parameters object through CloneFrom.
            /// </summary>
            override public object Clone()
            {
                ImageVisualizerParameters op = new ImageVisualizerParameters();
                op.CloneFrom(this);
                return op;
            }
            #endregion
        }

        public ImageVisualizer()
            : base()
        {
            name = "ImageVisualizer";
        }

        #region BaseVisualizer<ImageVisualizerParameters> Members

        public override string DefaultName
        {
            get { return "ImageVisualizer"; }
        }

        protected override void options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.options_PropertyChanged(sender, e);
        }

        public override RectangleF DocumentRectangle
        {
            get
            {
                // The getter always recomputes from the data, so a value stored through the setter
                // lasts only until the next read; with no data the result is Empty.
                documentRectangle = RectangleF.Empty;
                if (data != null && data.Count > 0)
                {
                    float maxWidth = 0F;
                    float maxHeigth = 0F;
                    data.ForEach(delegate(Feature f)
                    {
                        // Width and height maxima are taken separately, and the origin is always
                        // 0,0: images of 100x300 and 200x50 give 0,0,200x300. A value that is neither
                        // a System.Drawing.Image nor an Image, such as null, is skipped, as in Render.
                        if (f.Value is System.Drawing.Image)
                            maxWidth = Math.Max(maxWidth, (f.Value as System.Drawing.Image).Width);
                        else if (f.Value is DorviTro.Data.Imaging.Image)
                            maxWidth = Math.Max(maxWidth, (f.Value as DorviTro.Data.Imaging.Image).Width);

                    }
                    );

                    data.ForEach(delegate(Feature f)
                    {
                        if (f.Value is System.Drawing.Image)
                            maxHeigth = Math.Max(maxHeigth, (f.Value as System.Drawing.Image).Height);
                        else if (f.Value is DorviTro.Data.Imaging.Image)
                            maxHeigth = Math.Max(maxHeigth, (f.Value as DorviTro.Data.Imaging.Image).Height);
                    }
                        );

                    documentRectangle = new RectangleF(0, 0, maxWidth, maxHeigth);
                }
                return documentRectangle;
            }
            set
            {
                documentRectangle = value;
            }
        }

        #endregion

        #region IBaseVisualizer Members

        public override object[] Data
        {
            get
            {
                // Returns a two-element array, names first and values second; the setter and
                // ImageView.GetInfo expect this layout.
                string[] names = new string[data.Count];
                data.GetNames().CopyTo(names, 0);

                object[] arrValues = data.GetOnlyValues();
                
                return new object[] { names, arrValues };
            }
            set
            {
                // Input that is null, not of length two, or has a null entry is ignored, and the
                // data is left unchanged.
                if (value != null && value.Length == 2 && value[0] != null && value[1] != null)
                {
                    string[] names = value[0] as string[];
                    object[] arrValues = value[1] as object[];
                    data.SetFromArrays(names, arrValues);
                }
            }
        }

        public override void Render(Graphics g)
        {
            // The document corners are mapped into view space, so every image is drawn stretched
            // to the whole transformed document rectangle.
            PointF[] corners = { documentRectangle.Location, new PointF(documentRectangle.Right, documentRectangle.Bottom) };
            Matrix m = scaleMatrix;
            if (options.KeepAspectRatio)
            {
                float scaleX = 1F;
                float scaleY = 1F;

                float dpiX = g.DpiX;
                float dpiY = g.DpiY;
                float scale = Math.Min(scaleX / dpiX, scaleY / dpiY);
                scaleX = dpiX * scale;
                scaleY = dpiY * scale;
                m.Scale(scaleX, scaleY);
            }

            m.TransformPoints(corners);
            RectangleF r = RectangleF.FromLTRB(corners[0].X, corners[0].Y, corners[1].X, corners[1].Y);

            // Images are drawn in data order into the same rectangle, so later ones cover earlier
            // ones.
            data.ForEach(delegate(Feature f)
            {
                if (f.Value != null && f.Value is System.Drawing.Image)
                    g.DrawImage(f.Value as System.Drawing.Image, r);
                else if (f.Value != null && f.Value is DorviTro.Data.Imaging.Image)
                {
                    // The converted bitmap exists only for this draw and is disposed right after
                    // it.
                    using (System.Drawing.Image bmp = (f.Value as DorviTro.Data.Imaging.Image).ToBitmap())
                        g.DrawImage(bmp, r);
                }
            }
            );
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// CloneFrom with true builds a copy that includes this layer's state.
        /// </summary>
        override public object Clone()
        {
            ImageVisualizer visualizer = new ImageVisualizer();
            visualizer.CloneFrom(this, true);
            return visualizer;
        }
        #endregion
    }
}
