using System;
using System.ComponentModel;
using System.Drawing;
using DorviTro.Core.Utils;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// A layer of an ImageView: it holds named data and renders it from document coordinates into the
    /// view bounds.
    /// </summary>
    public interface IBaseVisualizer : INotifyPropertyChanged, INotifyPropertyChanging, ICloneable
    {
        string Name { get; set; }

        VisualizerParameters VisualizerPrperties { get; }

        RectangleF DocumentRectangle { get; set; }

        RectangleF ViewBounds { get; set; }

        /// <summary>
        /// The data in the layer's own form, e.g. { names, values }.
        /// </summary>
        object[] Data { get; set; }

        FeaturesCollection DataCollection { get; }

        int CountValues { get; }

        /// <summary>
        /// Recomputes the scale from DocumentRectangle and ViewBounds.
        /// </summary>
        void UpdateScale();

        void Render(Graphics g);

        void ClearData();

        void AddValue(string name, object data);

        void SetValue(string name, object data);
    }
}
