/*
 * Draws a set of overlay shapes held as named features and handles their mouse selection, editing
 * and persistence. Each feature value is used as an Overlay. Render moves each shape to its
 * overlay location, applies the visualizer's scale matrix and draws handles on selected overlays.
 * Hit testing and rectangle selection work on translated clones of the shapes, so the stored
 * shapes are not changed. A selected overlay also counts its handle rectangles as part of its
 * area. Load and Save map each overlay to a child configuration node named after the overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DorviTro.Core;
using DorviTro.Core.Utils;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Шаблон для визуализации оверлеев
    /// </summary>
    public class OverlaysVisualizer :
        BaseVisualizer<OverlaysVisualizer.OverlaysVisualizerParameters>, IStorable
    {
        /// <summary>
        /// Парметры шаблона визуализации OverlaysVisualizer
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public class OverlaysVisualizerParameters :
            VisualizerParameters
        {
            /// <summary>
            /// Создание клона пармаметров для визуализации оверлеев
            /// </summary>
            /// <returns></returns>
            public override object Clone()
            {
                // Copies the base parameters into a new instance; this class adds no fields of its
                // own.
                OverlaysVisualizerParameters p = new OverlaysVisualizerParameters();
                p.CloneFrom(this);
                return p;
            }
        }

        /// <summary>
        /// Конструктор шаблона для визуализации оверлеев
        /// </summary>
        public OverlaysVisualizer()
        {
        }

        /// <summary>
        /// Имя по умолчанию
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "OverlaysVisualizer";
            }
        }

        /// <summary>
        /// Размеры описываемого документа
        /// </summary>
        public override RectangleF DocumentRectangle
        {
            get
            {
                // The rectangle is rebuilt on every read as the union of all overlay bounds. It is
                // also written to the shared field that Render reads, so calling this getter
                // refreshes that field.
                documentRectangle = RectangleF.Empty;
                if ((data != null) && (data.Count > 0))
                {
                    // Starting from the first overlay instead of Empty keeps the origin out of the
                    // union when the overlays lie away from it.
                    documentRectangle = new RectangleF(
                        (data[0].Value as Overlay).Location, (data[0].Value as Overlay).Size);
                    data.ForEach(delegate(Feature f)
                    {
                        documentRectangle = RectangleF.Union(
                            documentRectangle, 
                            new RectangleF(
                                (f.Value as Overlay).Location, (f.Value as Overlay).Size));
                    });
                }
                return documentRectangle; 
            }
            set
            {
                // A value set here lasts only until the getter runs again and overwrites it.
                documentRectangle = value;
            }
        }

        /// <summary>
        /// Привязка к набору данных
        /// </summary>
        public override object[] Data
        {
            get
            {
                // Returns two elements, the names array and then the values array, in the shape
                // the setter accepts.
                string[] names = new string[data.Count];
                data.GetNames().CopyTo(names, 0);
                object[] vals = data.GetOnlyValues();
                return new object[] { names, vals };
            }
            set
            {
                // Anything other than two non-null elements is ignored and the current data is
                // kept.
                if ((value != null) && (value.Length == 2) &&
                    (value[0] != null) && (value[1] != null))
                {
                    data.SetFromArrays(
                        value[0] as string[], value[1] as object[]);
                }
            }
        }

        /// <summary>
        /// Визуализация оверлеев
        /// </summary>
        /// <param name="g">Контекст визуализации</param>
        public override void Render(Graphics g)
        {
            // Each overlay shape is mapped with this matrix after it has been moved to its
            // location.
            Matrix stretch = scaleMatrix;
            PointF leftTop = documentRectangle.Location;
            PointF rightBottom = new PointF(
                documentRectangle.Right, documentRectangle.Bottom);

            // сохраняем пропорции на экране (при выводе на принтер или в 
            // буфер задана независимость от масштаба)
            // учитываем логическое разрешение устройства вывода
            if (options.KeepAspectRatio)
            {
                // realZoom takes the smaller of 1/DpiX and 1/DpiY, so the axis with the higher DPI
                // gets factor 1 and the other shrinks by the DPI ratio. Example: DpiX 96 and DpiY
                // 120 give realZoom 1/120, so X is scaled by 0.8 and Y by 1.
                float realWidthInInches = 1;
                float realHeightInInches = 1;
                float realZoom = Math.Min(
                    realWidthInInches / g.DpiX, realHeightInInches / g.DpiY);
                realWidthInInches = g.DpiX * realZoom;
                realHeightInInches = g.DpiY * realZoom;
                stretch.Scale(realWidthInInches, realHeightInInches);
            }

            foreach (Feature f in data)
            {
                // Features whose value is not an Overlay are skipped when drawing.
                if (f.Value is Overlay)
                {
                    Overlay overlay = f.Value as Overlay;

                    // Fill and border combine the options alpha with the overlay's own colors. The
                    // path and region are clones, so the transforms below leave the stored shape
                    // untouched.
                    using (
                        Brush shapeBrush = new SolidBrush(
                        Color.FromArgb(options.Alpha, overlay.LineColor)))
                    using (
                        Pen borderPen = new Pen(
                        shapeBrush, overlay.LineWidth))
                    using (Matrix m = new Matrix())
                    using (GraphicsPath borderPath = overlay.ShapePath.Clone() as GraphicsPath)
                    using (Region borderFillRegion = overlay.ShapeRegion.Clone() as Region)
                    using (Brush brushFillRegion = new SolidBrush(Color.FromArgb(options.Alpha, overlay.ShapeColor)))
                    {
                        // The order matters: the shape is first moved from its local origin to the
                        // overlay location, and only then mapped by the scale matrix.
                        m.Translate(overlay.Location.X, overlay.Location.Y);
                        borderFillRegion.Transform(m);
                        borderPath.Transform(m);
                        borderFillRegion.Transform(stretch);
                        borderPath.Transform(stretch);
                        g.FillRegion(brushFillRegion, borderFillRegion);
                        g.DrawPath(borderPen, borderPath);
                        if (overlay.Selected)
                        {
                            // Handles are computed through the same matrix, so they line up with
                            // the drawn shape.
                            Overlay.ActiveOverlay ao = overlay.GetHandles(stretch);
                            ControlPaint.DrawVisualStyleBorder(
                                g, Rectangle.Round(ao.RectBounds));
                            ControlPaint.DrawGrabHandle(g, 
                                Rectangle.Round(ao.LeftTop), false, true);
                            ControlPaint.DrawGrabHandle(g, 
                                Rectangle.Round(ao.RightBottom), false, true);
                            ControlPaint.DrawGrabHandle(g, 
                                Rectangle.Round(ao.Center), false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Определяет номер хэндла под указателем мыши
        /// </summary>
        public Overlay.EActiveHandle IsMouseOverTheHandle(Point pt)
        {
            // Returns the handle of the first selected overlay, in collection order, whose handle
            // rectangle contains the point. It returns Unknown when no handle does.
            Overlay.EActiveHandle res = Overlay.EActiveHandle.Unknown;

            PointF p = new PointF(pt.X, pt.Y);

            foreach (Feature f in data)
            {
                Overlay overlay = f.Value as Overlay;

                if (overlay.Selected)
                {
                    // Handles are taken here without the scale matrix, unlike in Render, so the
                    // point is compared in the overlays' unscaled coordinates.
                    Overlay.ActiveOverlay ao = overlay.GetHandles();
                    // Handles are checked in a fixed order, so where rectangles overlap the
                    // earlier one wins. Each break leaves the whole loop.
                    if (ao.LeftTop.Contains(p))
                    {
                        res = Overlay.EActiveHandle.LeftTop;
                        break;
                    }
                    if (ao.RightBottom.Contains(p))
                    {
                        res = Overlay.EActiveHandle.RightBottom;
                        break;
                    }
                    if (ao.Center.Contains(p))
                    {
                        res = Overlay.EActiveHandle.Center;
                        break;
                    }
                    if (ao.Rotate.Contains(p))
                    {
                        res = Overlay.EActiveHandle.Rotaite;
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Удаляет выделение со всех оверлеев
        /// </summary>
        public void DeselectAll()
        {
            foreach (Feature f in data)
            {
                Overlay overlay = f.Value as Overlay;
                overlay.Selected = false;
            }
        }

        /// <summary>
        /// Определяет попал ли указатель мыши в какой либо оверлей
        /// </summary>
        /// <param name="point">Указатель мыши</param>
        /// <param name="select">Выделение оверлея, если он попал в него</param>
        /// <param name="onlySelected">Только выделенного</param>
        /// <returns>Найденный оверлей или null</returns>
        private Overlay OverlaysHittest(Point point, bool select, bool onlySelected, bool selectAll)
        {
            // This method has two modes. With onlySelected true it returns the first overlay whose
            // area contains the point and changes nothing. With onlySelected false it returns null
            // and sets Selected on every overlay to (Selected && selectAll) || (hit && select).
            // Example: select true with selectAll false selects exactly the hit overlays.
            Overlay result = null;

            foreach (Feature f in data)
            {
                Overlay overlay = f.Value as Overlay;

                // A clone with FillUp set and ToBitmap called supplies the region for the test,
                // leaving the overlay itself as it is.
                Marker shape = (f.Value as Overlay).Clone();
                shape.FillUp = true;
                shape.ToBitmap();
                using (Matrix m = new Matrix())
                {
                    // The region is moved from local to document coordinates before testing; the
                    // scale matrix is not applied.
                    m.Translate(overlay.Location.X, overlay.Location.Y);
                    shape.ShapeRegion.Transform(m);
                    Rectangle oRect = Rectangle.Round(
                        new RectangleF(overlay.Location, overlay.Size));

                    // A selected overlay's handles are added to its area, so a click on a handle
                    // outside the shape still counts as a hit on that overlay.
                    if (overlay.Selected)
                    {
                        Overlay.ActiveOverlay ao = overlay.GetHandles();
                        
                        shape.ShapeRegion.Union(ao.Center);
                        shape.ShapeRegion.Union(ao.LeftTop);
                        shape.ShapeRegion.Union(ao.RightBottom);
                        shape.ShapeRegion.Union(ao.Rotate);
                    }

                    // result stays null in selection mode, so every overlay is processed. In find
                    // mode the first hit ends the loop.
                    if (result == null)
                    {
                        // проверка на принадлежность указателя мыши рамке оверлея
                        bool hit = shape.ShapeRegion.IsVisible(point);
                        if (!onlySelected)
                        {
                            overlay.Selected =
                                overlay.Selected && selectAll || (hit && select);
                        }
                        else if (hit)
                        {
                            result = overlay;
                            break;
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Выделяет оверлей, в который попал указатель мыши. Если указатель не попадает 
        /// в какой либо оверлей, то выделение убирается у всех оверлеев. 
        /// </summary>
        /// <param name="point">Указатель мыши</param>
        /// <returns>Если оверлей выделен, то - true, иначе - false</returns>
        public bool SelectOverlay(Point point, bool selectAll)
        {
            // The find pass runs first, so the answer uses the current selection, whose handles
            // enlarge the hit areas. The second pass then updates the selection. The result is
            // true when the point falls in any overlay's area.
            bool result = null != OverlaysHittest(point, false, true, selectAll);
            OverlaysHittest(point, true, false, selectAll);

            return result;
        }

        /// <summary>
        /// Выделяет оверлеи, в которые попадает прямоугольник выделения.
        /// </summary>
        /// <param name="rect">Прямоугольник выделения</param>
        /// <returns>Если оверлей выделен, то - true, иначе - false</returns>
        public bool SelectOverlay(Rectangle rect, bool selectAll)
        {
            bool result = false;

            // An empty rectangle returns at once and leaves the selection as it was.
            if (rect.IsEmpty)
                return false;

            foreach (Feature f in data)
            {
                Overlay overlay = f.Value as Overlay;

                Marker shape = (f.Value as Overlay).Clone();
                shape.FillUp = true;
                shape.ToBitmap();
                using (Matrix m = new Matrix())
                {
                    m.Translate(overlay.Location.X, overlay.Location.Y);
                    
                    shape.ShapeRegion.Transform(m);
                    Rectangle oRect = Rectangle.Round(
                        new RectangleF(overlay.Location, overlay.Size));

                    // IsVisible with a rectangle is true when any part of the rectangle meets the
                    // region, so a partial overlap is enough to select the overlay.
                    bool visible = shape.ShapeRegion.IsVisible(rect);
                    result |= visible;
                    // Operator precedence reads this as (Selected && selectAll) ? true : visible.
                    // With selectAll, existing selections stay and intersected overlays are added.
                    // Without it, the selection becomes exactly the intersected overlays.
                    overlay.Selected = overlay.Selected && selectAll == true ? true : visible;
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// With onlySelected true this returns the first overlay under the point. With false, the
        /// hit test runs in selection mode with select false and selectAll true, which keeps every
        /// Selected flag unchanged and returns null.
        /// </summary>
        public Overlay GetSelectedOverlayUnderTheMouse(Point point, bool onlySelected)
        {
            return OverlaysHittest(
                point, false, onlySelected, true);
        }

        /// <summary>
        /// Изменяют у выделенного оверлея заанные settings в заданную координату
        /// </summary>
        public void UpdateOverlay(Point pt1, Point pt2, 
            Overlay.EActiveHandle overlayAction)
        {
            // Passes the same point pair and handle to every selected overlay, so all overlays in
            // a multi-selection get the same edit.
            foreach (Feature f in data)
            {
                Overlay overlay = f.Value as Overlay;

                if (overlay.Selected)
                {
                    overlay.UpdateOverlay(pt1, pt2, overlayAction);
                }
            }
        }
        #region ICloneable Members

        public override object Clone()
        {
            // Builds a new visualizer and copies this one's state into it through the base
            // CloneFrom.
            OverlaysVisualizer cloned = new OverlaysVisualizer();
            cloned.CloneFrom(this, true);
            return cloned;
        }

        #endregion
        #region IStorable Members

        public void Load(CfgNode node)
        {
            // Each child element of the node is read as one overlay, found through the element's
            // name.
            System.Xml.XmlNodeList xmlNodeList = node.Item.ChildNodes;
            CfgNode current_node;
            Overlay overlay;
            StorableProperties sp;

            foreach (System.Xml.XmlNode x in xmlNodeList)
            {
                current_node = node.GetNode(x.Name);
                overlay = new Overlay();
                sp = new StorableProperties();
                // Properties are filled from the configuration, and ToBitmap is called before the
                // overlay is added, as the hit-test code does on its clones.
                sp.Load(current_node, overlay);
                overlay.ToBitmap();
                // Overlays whose name is already present are skipped, so loading the same
                // configuration twice does not duplicate them.
                if (!data.Contains(overlay.Name))
                    AddValue(overlay.Name, overlay);
            }
        }

        public void Save(CfgNode node)
        {
            // Writes one child node per overlay under that overlay's name, which Load later reads
            // back as the element name.
            foreach (Feature f in data)
            {
                Overlay overlay = f.Value as Overlay;
                CfgNode current_node = node.GetNode(overlay.Name);
                StorableProperties sp = new StorableProperties();
                sp.Save(current_node, overlay);
            }
        }
        #endregion
    }
}
