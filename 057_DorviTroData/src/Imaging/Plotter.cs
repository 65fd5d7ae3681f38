/*
 * Holds the data model for line charts: one names axis that supplies X values, plus a keyed
 * collection of value axes that AxisData converts to double arrays. Adding, setting or rebinding
 * series first makes sure the names axis exists, generating 0..n-1 while it is empty. It then
 * rebuilds the point arrays of the affected series in pointsToPlot, keyed by series name.
 * DocumentRectangle spans the names range horizontally and the union of all series ranges
 * vertically. ScaleMatrix turns the zoom settings into a transform, and for FitToWindow it fits
 * the stored document rectangle into the view.
 */
using System;
using System.Collections.Generic;
using DorviTro.Core.Utils;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Класс шаблона для вывода графиков
    /// </summary>
    [ComVisible(true)]
    public class Plotter<TParameters> : BaseVisualizer<TParameters>, IPlotter
        where TParameters : VisualizerParameters, new()
    {
        #region Типы
        public enum EOrientation
        {
            Horisontal,
            Vertical
        }
        #endregion

        /// <summary>
        /// Параметры для вывода графиков
        /// </summary>
        [System.ComponentModel.TypeConverter(
            typeof(System.ComponentModel.ExpandableObjectConverter))]
        public class PlotterParameters :
            VisualizerParameters
        {
            #region Данные
            /// <summary>
            /// Defaults are a white background, black axes, light gray borders and a border width
            /// of 1.
            /// </summary>
            private Color backColor = Color.White;
            private Color colorAxisX = Color.Black;
            private Color colorAxisY = Color.Black;
            private Color colorBorder = Color.LightGray;
            private Color colorPlotBorder = Color.LightGray;
            private float borderWidth = 1.0f;
            private EOrientation orientation;
            #endregion
            #region Свойства
            /// <summary>
            /// Цвет фона на графике
            /// </summary>
            public Color BackColor
            {
                get { return backColor; }
                // Only BackColor and BorderWidth raise a change notification; the other setters
                // only store their value.
                set { backColor = value; OnChanged("BackColor"); }
            }
            /// <summary>
            /// Цвет оси X
            /// </summary>
            public Color ColorAxisX
            {
                get { return colorAxisX; }
                set { colorAxisX = value; }
            }
            /// <summary>
            /// Цвет оси Y
            /// </summary>
            public Color ColorAxisY
            {
                get { return colorAxisY; }
                set { colorAxisY = value; }
            }
            /// <summary>
            /// Цвет рамки для окна графика
            /// </summary>
            public Color ColorBorder
            {
                get { return colorBorder; }
                set { colorBorder = value; }
            }
            /// <summary>
            /// Цвет рамки для области графика
            /// </summary>
            public Color ColorPlotBorder
            {
                get { return colorPlotBorder; }
                set { colorPlotBorder = value; }
            }
            /// <summary>
            /// Ширина рамки
            /// </summary>
            public float BorderWidth
            {
                get { return borderWidth; }
                set { borderWidth = value; OnChanged("BackColor"); }
            }
            /// <summary>
            /// Ориентация
            /// </summary>
            public EOrientation Orientation
            {
                get { return orientation; }
                set { orientation = value; }
            }
            #endregion

            /// <summary>
            /// Создание клона параметров для вывода графиков
            /// </summary>
            /// <returns></returns>
            public override object Clone()
            {
                throw new Exception("The method or operation is not implemented.");
            }

        }

        #region Данные
        /// <summary>
        /// X values of the chart. The axis stays empty until it is set or generated by UpdateNames.
        /// </summary>
        protected AxisData dataAxisNames = new AxisData(string.Empty);
        /// <summary>
        /// One axis per series, keyed by series name.
        /// </summary>
        protected AxisDataCollection dataAxisValues = new AxisDataCollection();
        /// <summary>
        /// Maps each series name to a PointF[] for 1-D data, or to a PointF[][] with one row per
        /// data row for 2-D data.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, Array> pointsToPlot = new System.Collections.Generic.Dictionary<string, Array>();
        #endregion
        #region Конструктор
        /// <summary>
        /// Конструктор шаблона для вывода графиков
        /// </summary>
        public Plotter()
        {
            dataAxisValues.FeatureChangedEvent += new EventHandler<FeaturesCollection.EventFeaturesCollectionChanged>(dataAxisValues_FeatureChangedEvent);
        }

        

        #endregion

        private void dataAxisValues_FeatureChangedEvent(object sender, FeaturesCollection.EventFeaturesCollectionChanged e)
        {
        }

        #region Методы
        /// <summary>
        /// Назначает имена для x осей
        /// </summary>
        /// <param name="data">Массив имен осей</param>
        public virtual void SetDataAxisNames(object data)
        {
            // Assigning Value converts the array through AxisData, so the names axis's DataLength
            // and bounds update at once.
            dataAxisNames.Value = data;
        }

        /// <summary>
        /// Добавляет данные для отображения на графике
        /// </summary>
        /// <param name="data"></param>
        public virtual void AddDataAxisValues(Feature data)
        {
            // UpdateNames runs before the points are built so that a missing names axis is
            // generated first. Otherwise ReculcPoints would see zero names and produce an empty
            // point array.
            dataAxisValues.Add(data);
            UpdateNames();
            // ReculcPoints replaces this feature's points and keeps those of other features.
            ReculcPoints(data.Name);
        }

        public virtual void SetDataAxisValues(Feature data)
        {
            // Replaces a series of the same name instead of throwing, then rebuilds its points in
            // the same way as the add path.
            dataAxisValues.Set(data);
            UpdateNames();
            ReculcPoints(data.Name);
        }

        #endregion
        #region Свойства
        #region Свойства IVisualizer Members

        /// <summary>
        /// Получает или задает размер окна в документных координатах
        /// </summary>
        public override System.Drawing.RectangleF DocumentRectangle
        {
            get
            {
                // Example: names 0..9 give x 0 and width 9. Series with ranges (2,5) and (-1,3)
                // then give the union y -1 with height 6. With no series the result stays Empty.
                RectangleF result = RectangleF.Empty;
                float x, dx;
                float y, dy;

                x = (float)dataAxisNames.DocumentBounds.Min;
                y = 0;
                dx = (float)dataAxisNames.DocumentBounds.Bound;
                dy = 0;
                    
                if (dataAxisValues.Count > 0)
                {
                    y = (float)dataAxisValues[0].DocumentBounds.Min;
                    dy = (float)dataAxisValues[0].DocumentBounds.Bound;
                    result = new RectangleF(x, y, dx, dy);
                }
                
                foreach (Feature f in dataAxisValues)
                {
                    y = (float)((AxisData)f).DocumentBounds.Min;
                    dy = (float)((AxisData)f).DocumentBounds.Bound;
                    result = RectangleF.Union(result, 
                        new RectangleF(x, y, dx, dy));
                }
                
                return result;
            }
            set
            {
                // The setter only stores the field that ScaleMatrix uses; the getter above ignores
                // that field and recomputes from the data.
                documentRectangle = value;
            }
        }

        /// <summary>
        /// Привязка данных к шаблону
        /// </summary>
        public override object[] Data
        {
            get
            {
                return new object[] { dataAxisNames, dataAxisValues };
            }
            set
            {
                // метод работает с данными в формате object[2]:
                // первый элемент - AxisData с именами (значениями по оси X)
                // второй элемент - AxisDataCollection со значениями,
                // ассоциированными с именами

                if ((value != null) && (value.Length == 2))
                {
                    // A null first element keeps the current names axis, while the second element
                    // always replaces the series collection.
                    if (value[0] != null)
                        dataAxisNames = value[0] as AxisData;
                    dataAxisValues = value[1] as AxisDataCollection;
                    UpdateNames();
                    // Old points are dropped first, so series missing from the new collection
                    // leave no entries behind.
                    pointsToPlot.Clear();
                    foreach (AxisData d in dataAxisValues)
                    {
                        // Each call adds the points of one axis to pointsToPlot.
                        ReculcPoints(d.Name);
                    }
                }
            }
        }
        protected void UpdateNames()
        {
            // Names are generated only while the names axis is empty, as 0, 1, ... up to the
            // longest series (the column count for 2-D data). Example: series of 5 and 8 points
            // give names 0..7. Later, longer series do not regenerate them.
            if (dataAxisNames.DataLength == 0)
            {
                int length = 0;
                Array arr;
                Feature f;
                foreach (object d in dataAxisValues)
                {
                    f = (Feature)d;
                    if (f.Value is Array)
                    {
                        arr = (Array)(f.Value);
                        if (arr.Rank == 1)
                        {
                            length = Math.Max(length, arr.Length);
                        }
                        else if (arr.Rank == 2)
                        {
                            length = Math.Max(length, arr.GetLength(1));
                        }
                    }
                }
                double[] defaultNames = new double[length];
                for (int j = 0; j < length; j++)
                {
                    defaultNames[j] = j;
                }
                SetDataAxisNames(defaultNames);
            }
        }
        #endregion
        #region Методы IVisualizer Members
        /// <summary>
        /// Отрисовывает графики на заданном устройстве отрисовки
        /// </summary>
        /// <param name="g">Устройство отрисовки</param>
        public override void Render(Graphics g)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Очищает данные, обрабатываемые визуализатором
        /// </summary>
        public override void ClearData()
        {
            // Replacing the names axis with an empty one makes the next UpdateNames generate fresh
            // default names.
            pointsToPlot.Clear();
            dataAxisNames = new AxisData(string.Empty);
            dataAxisValues.Clear();
        }

        public override bool ContainsValue(string dataName)
        {
            return dataAxisValues.Contains(dataName);
        }

        public override void SetValue(string name, object data)
        {
            // The keyed collection throws if no series has this name.
            dataAxisValues[name].Value = data;
            UpdateNames();
        }

        public override bool ContainsName(string name)
        {
            // Only the single names axis is checked; series names are not.
            return dataAxisNames.Name == name;
        }

        public override void AddValue(string name, object data)
        {
            // Wraps the name and data in a feature and uses the same add path as
            // AddDataAxisValues, which converts the data and builds its points.
            AddDataAxisValues(new Feature(name, data));
            UpdateNames();
        }

        public override void DeleteValue(string name)
        {
            // The series and its points are removed together; the names axis is left as it is.
            dataAxisValues.Remove(name);
            pointsToPlot.Remove(name);
            UpdateNames();
        }

        public override int CountValues
        {
            get
            {
                return dataAxisValues.Count;
            }
        }

        #endregion
        #region Свойства IVisualizer Members

        public override string DefaultName
        {
            get 
            {
                // Type.ToString gives the full generic type name, including the type argument.
                return typeof(Plotter<TParameters>).ToString();
            }
        }

        public override Matrix ScaleMatrix
        {
            get
            {
                // Zoom modes not handled below, and FitToWindow with an empty document rectangle,
                // return the identity matrix.
                Matrix m = new Matrix();
                switch (VisualizerPrperties.ZoomMode)
                {
                    case DorviTro.Core.Windows.Forms.ZoomControl.ZoomType.CustomUnproportional:
                        m.Scale(
                            (float)VisualizerPrperties.XScaleFactor,
                            (float)VisualizerPrperties.YScaleFactor);
                        break;

                    case DorviTro.Core.Windows.Forms.ZoomControl.ZoomType.Custom:
                        // Custom multiplies the per-axis factors by the custom zoom size. Example:
                        // factors 2 and 1 with a zoom of 1.5 by 1.5 scale X by 3 and Y by 1.5.
                        m.Scale(
                            (float)VisualizerPrperties.XScaleFactor *
                            VisualizerPrperties.CustomZoom.Width,
                            (float)VisualizerPrperties.YScaleFactor *
                            VisualizerPrperties.CustomZoom.Height
                            );
                        break;
                    
                    case DorviTro.Core.Windows.Forms.ZoomControl.ZoomType.FitToWindow:
                        if (!documentRectangle.IsEmpty)
                        {
                            float left, right;
                            float top, bottom;

                            left = viewBounds.Left;
                            right = viewBounds.Right;
                            top = viewBounds.Top;
                            bottom = viewBounds.Bottom;

                            if (options.OriginOnTop)
                            {
                                // This Matrix constructor maps the rectangle's top-left, top-right
                                // and bottom-left corners to the three points. Here the minimum Y
                                // lands at the top of the view, so Y grows downwards.
                                m = new Matrix(documentRectangle, new PointF[] {
                                    new PointF(left, top),
                                    new PointF(right, top),
                                    new PointF(left, bottom),
                                });
                            }
                            else
                            {
                                // Mapping the minimum Y to the bottom of the view flips the axis,
                                // so larger values are drawn higher.
                                m = new Matrix(documentRectangle, new PointF[] {
                                    new PointF(left, bottom),
                                    new PointF(right, bottom),
                                    new PointF(left, top),
                                });
                            }
                        }
                        break;
                }
                return m;
            }
        }

        protected virtual void ReculcPoints(string featureName)
        {
            Array pointsProjection = null;
            // Old points are removed first, so a missing series simply loses its entry and the Add
            // at the end cannot meet a duplicate key.
            pointsToPlot.Remove(featureName);
            if (dataAxisValues.Contains(featureName))
            {
                AxisData axisData = dataAxisValues[featureName];
                Array arr = axisData.Value as Array;
                // Points are built only where both a name and a value exist. Example: 10 names and
                // a 7-point series give 7 points, and 12 names with the same series still give 7.
                long maxLength = Math.Min(dataAxisNames.DataLength, axisData.DataLength);
                arr.Rank.ToString();
                if (arr.Rank == 1)
                {
                    // 1-D data gives one PointF per point, while 2-D data gives one PointF row per
                    // data row.
                    pointsProjection = new PointF[maxLength];
                }
                else // arr.Rank == 2
                {
                    pointsProjection = new PointF[arr.GetLength(0)][];
                }

                for (long i = 0; i < (arr.Rank == 1 ? maxLength : arr.GetLength(0)); i++)
                {
                    // X comes from the names axis at the same index; FromData gives NaN unless
                    // that axis is Real or Integer.
                    float x = (float)dataAxisNames.FromData(new long[] { i });

                    if (arr.Rank == 1)
                    {
                        // The double unboxing holds because AxisData stores only double arrays.
                        float y = (float)(double)(arr.GetValue(i));

                        pointsProjection.SetValue(
                            new PointF(x, y), i);
                    }
                    else
                    {
                        PointF[] pointsRow = new PointF[maxLength];
                        for (long j = 0; j < maxLength; j++)
                        {
                            // For 2-D data X is taken per column, so every row shares the same X
                            // values.
                            x = (float)dataAxisNames.FromData(new long[] { j });

                            float y = (float)(double)(arr.GetValue(i, j));

                            pointsRow[j] =
                                new PointF(
                                    x, y);
                        }
                        pointsProjection.SetValue(pointsRow, i);
                    }
                }
                pointsToPlot.Add(featureName, pointsProjection);
            }
        }

        #endregion
        #region Методы ICloneable Members
        public override object Clone()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion

        #endregion
    }
}
