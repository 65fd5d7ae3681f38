/*
 * Converts bound series data into double arrays for one chart axis and tracks the range of those
 * values. AxisData accepts 1-D or 2-D arrays of numbers or DateTime and converts them to a double
 * array of the same shape. It records the element kind and the point count, then recomputes its
 * min/max bounds. Every constructor that takes a value and every Value assignment goes through
 * that same path. For 2-D input the second dimension is the point count and each row is a separate
 * series. AxisDataCollection keys axes by name, keeps a combined range over all of them and raises
 * a change event on insert and when values are cleared.
 */
using System;
using DorviTro.Core.Utils;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Границы данных на графике
    /// </summary>
    public class AxisDataBound
    {
        #region Данные
        private double min;
        private double max;
        #endregion
        /// <summary>
        /// Конструктор для установки гаринц
        /// </summary>
        /// <param name="minVal">Минимальное значение координаты</param>
        /// <param name="maxVal">Максимальное значение координаты</param>
        public AxisDataBound(double minVal, double maxVal)
        {
            min = minVal;
            max = maxVal;
        }
        /// <summary>
        /// Минимальное значение координаты
        /// </summary>
        public double Min { get { return min; } }
        /// <summary>
        /// Максимальное значение координаты
        /// </summary>
        public double Max { get { return max; } }
        /// <summary>
        /// Объем данных с учетом минмальных и максимальных значений
        /// </summary>
        public double Bound { get { return max - min; } }
    }

    /// <summary>
    /// Данные одной из осей на графике
    /// </summary>
    [ComVisible(true)]
    public class AxisData : Feature
    {
        #region Данные
        /// <summary>
        /// Kind of data last converted. It stays Unknown when the value was null or its element
        /// type is not one of those handled in UpdateData.
        /// </summary>
        private EAxisDataType axisDataType;
        /// <summary>
        /// Points per series: the array length for 1-D input, or the column count for 2-D input. It
        /// is zero after null input.
        /// </summary>
        private long dataLength;
        /// <summary>
        /// Min/max of the converted values, rebuilt after every conversion. It stays (0,0) until a
        /// typed array has been converted.
        /// </summary>
        private AxisDataBound documentBounds = new AxisDataBound(0, 0);
        private double scaleFactor = 1.0d;
        #endregion

        /// <summary>
        /// Copies name, value and description from an existing feature, then passes the inherited
        /// value field to UpdateData. That call replaces the field with the converted double array.
        /// </summary>
        public AxisData(Feature f) : base(f.Name, f.Value, f.FeatureDescription)
        {
            UpdateData(value);
        }

        /// <summary>
        /// Конструктор для задания названия
        /// </summary>
        /// <param name="featureName">Имя</param>
        public AxisData(string featureName) : base(featureName)
        {
        }

        /// <summary>
        /// As with the feature constructor, the value handed to the base is converted at once, so
        /// bounds and length are ready after construction.
        /// </summary>
        public AxisData(string featureName, object val) : base(featureName, val)
        {
            UpdateData(value);
        }

        /// <summary>
        /// Formats one axis value for labels according to DataType. Real uses two decimals, Integer
        /// and Unknown use a whole number, and DateTime reads the value as ticks and prints the
        /// date and time on two lines. Example: 2.345 gives 2.35 on a Real axis and 2 on an Integer
        /// axis.
        /// </summary>
        public string GetFormatedString(double val)
        {
            string format = "0";

            switch (DataType)
            {
                case EAxisDataType.Real:
                    format = "0.00";
                    break;
                case EAxisDataType.DateTime:
                    format = "yyyy.MM.dd\r\nHH:mm:ss";
                    // UpdateData stores a DateTime axis as tick counts, so casting back to long
                    // rebuilds the original instant.
                    return new System.DateTime((long)val).ToString(format);
            }

            return val.ToString(format);
        }
        #region Свойства
        /// <summary>
        /// Тип данных
        /// </summary>
        public EAxisDataType DataType
        {
            get { return axisDataType; }
            set { axisDataType = value; }
        }
        /// <summary>
        /// Длина данных
        /// </summary>
        public long DataLength
        {
            get { return dataLength; }
        }

        /// <summary>
        /// Коэффициент масштаба
        /// </summary>
        public double ScaleFactor
        {
            get { return scaleFactor; }
            set { scaleFactor = value; }
        }

        /// <summary>
        /// Границы данных
        /// </summary>
        public AxisDataBound DocumentBounds
        {
            get { return documentBounds; }
        }

        /// <summary>
        /// Обновление данных
        /// </summary>
        public override object Value
        {
            set
            {
                // The `value` passed below is the setter argument, not the field. The field is
                // cleared first, and UpdateData then rebuilds it from the argument as a converted
                // double array.
                this.value = null;
                UpdateData(value);
            }
        }
        #endregion
        #region Методы
        /// <summary>
        /// Обновление данных в оси из данных для привязки
        /// 
        /// заполняет axisDataType и dataLength
        /// </summary>
        /// <param name="val">Данные для привязки</param>
        /// <returns>Удачно ли было обновление</returns>
        private bool UpdateData(object val)
        {
            // Результат операции по умолчанию
            bool ret = false;
            // тип данных отсутствует
            axisDataType = EAxisDataType.Unknown;
            // длина данных нулевая
            dataLength = 0;
            // данные пусты
            value = null;

            // Null input stops here with type Unknown, zero length and a null value, so the bounds
            // computed below become (0,0).
            if (val != null)
            {
                // получим "возможные" размеры массивов
                Array arr = val as Array;
                Array destArr = null;

                // For a 2-D array the columns are points and the rows are separate series.
                // Example: a 3x100 array gives maxLength 100.
                long maxLength = arr.Rank == 1 ? arr.Length : arr.GetLength(1);

                if (arr.Rank == 1)
                {
                    destArr = new double[maxLength];
                }
                else if (arr.Rank == 2)
                {
                    // A 2-D source gets a 2-D double target with the same number of rows and
                    // columns.
                    destArr = new double[arr.GetLength(0), arr.GetLength(1)];
                }

                // DateTime values are stored as their tick counts; SetValue widens each long into
                // its double slot.
                if (val is System.DateTime[])
                {
                    axisDataType = EAxisDataType.DateTime;
                    for (long i = 0; i < maxLength; i++)
                    {
                        destArr.SetValue(
                            ((System.DateTime[])val)[i].Ticks, i);
                    }
                }
                else if (val is System.DateTime[,])
                {
                    axisDataType = EAxisDataType.DateTime;
                    for (long i = 0; i < arr.GetLength(0); i++)
                    {
                        for (long j = 0; j < maxLength; j++)
                        {
                            destArr.SetValue(
                                ((System.DateTime[,])val)[i, j].Ticks, i, j);
                        }
                    }
                }
                else
                {
                    // process marks the supported numeric element types. Any other array leaves
                    // the type Unknown, while value still becomes the zero-filled double target of
                    // the same shape.
                    bool process = false;
                    if (val is double[] || val is double[,] ||
                        val is float[] || val is float[,] ||
                        val is decimal[] || val is decimal[,])
                    {
                        axisDataType = EAxisDataType.Real;
                        process = true;
                    }
                    else if (val is byte[] || val is byte[,] ||
                        val is Int16[] || val is Int16[,] ||
                        val is Int32[] || val is Int32 [,] ||
                        val is Int64[] || val is Int64[,])
                    {
                        axisDataType = EAxisDataType.Integer;
                        process = true;
                    }

                    if (process)
                    {
                        // Array.Copy does not convert decimal to double, so decimal elements are
                        // cast one by one.
                        if (val is decimal[] || val is decimal[,])
                        {
                            long k = 0;
                            // foreach walks a 2-D array row by row, so the running index k maps to
                            // row k / maxLength and column k % maxLength. With 3 columns, k = 4
                            // lands at row 1, column 1.
                            foreach (decimal d in arr)
                            {
                                if (arr.Rank == 1)
                                    destArr.SetValue((double)d, k);
                                else
                                    destArr.SetValue((double)d, k / maxLength, k % maxLength);
                                k++;
                            }
                        }
                        else
                        {
                            // Array.Copy widens float and integer elements to double. It treats
                            // both arrays as flat sequences, so a 2-D source keeps its row-major
                            // layout.
                            Array.Copy(arr, destArr, arr.Length);
                        }
                    }
                }

                value = destArr;
                dataLength = maxLength;
            }
            // обновляем границы данных
            UpdateDocumentBounds();

            return ret;
        }

        /// <summary>
        /// Reads one converted value by index: one index for 1-D data, or row and column for 2-D
        /// data. It returns NaN when there is no value or the axis is not Real or Integer, so a
        /// DateTime axis also gives NaN.
        /// </summary>
        public double FromData(long[] ids)
        {
            double val = double.NaN;
            
            if ((value != null) &&
                (axisDataType == EAxisDataType.Real ||
                axisDataType == EAxisDataType.Integer))
            {
                val = (double)(value as Array).GetValue(ids);
            }

            return val;
        }
        /// <summary>
        /// Обновляет границы данных display
        /// </summary>
        private void UpdateDocumentBounds()
        {
            // Bounds default to (0,0), which is kept for Unknown data and for an empty array.
            double min = 0;
            double max = 0;

            switch (axisDataType)
            {
                case EAxisDataType.Real:
                case EAxisDataType.Integer:
                case EAxisDataType.DateTime:
                    Array arr = value as Array;
                    // Seeding min and max with the first element lets one comparison chain find
                    // both ends. Example: for [3, 1, 5] both start at 3, then 1 lowers min and 5
                    // raises max, giving (1, 5).
                    if (arr.Length > 0)
                    {
                        max = min =
                            arr.Rank == 1 ?
                            (double)(arr.GetValue(0)) :
                            (double)(arr.GetValue(0, 0));
                    }
                    // Each element is unboxed as double, which holds because UpdateData stores
                    // only double arrays.
                    foreach (double d in value as Array)
                    {
                        if (d > max)
                            max = d;
                        else if (d < min)
                            min = d;
                    }
                    break;
            }
            
            // A new bound object is created each time, so references read earlier through
            // DocumentBounds keep the old range.
            documentBounds = new AxisDataBound(min, max);
        }
        #endregion
        
    }

    /// <summary>
    /// Коллекция данных осей
    /// </summary>
    public class AxisDataCollection : KeyedCollection<string, AxisData>
    {
        /// <summary>
        /// Axes are keyed by feature name, so two axes with the same name cannot coexist; adding a
        /// duplicate name throws from the base collection.
        /// </summary>
        protected override string GetKeyForItem(AxisData item)
        {
            return item.Name;
        }

        /// <summary>
        /// Every insertion passes through here, including those made by Add and Set. The combined
        /// bounds therefore include the new axis before the Insert event is raised.
        /// </summary>
        protected override void InsertItem(int index, AxisData item)
        {
            base.InsertItem(index, item);
            UpdateBounds();
            OnChanged(new FeaturesCollection.EventFeaturesCollectionChanged(
                item, FeaturesCollection.EventFeaturesCollectionChanged.EReason.Insert));
        }

        /// <summary>
        /// Wraps the feature in an AxisData, whose constructor converts the feature's value.
        /// </summary>
        public void Add(Feature f)
        {
            base.Add(new AxisData(f));
            OnChanged(new FeaturesCollection.EventFeaturesCollectionChanged(
                f, FeaturesCollection.EventFeaturesCollectionChanged.EReason.Insert));
        }

        /// <summary>
        /// Replaces any axis with the same name instead of throwing, and appends the new axis at
        /// the end.
        /// </summary>
        public void Set(Feature f)
        {
            if (Contains(f.Name))
            {
                Remove(f.Name);
            }
            base.Add(new AxisData(f));
            OnChanged(new FeaturesCollection.EventFeaturesCollectionChanged(
                f, FeaturesCollection.EventFeaturesCollectionChanged.EReason.Insert));
        }

        public void ClearValues()
        {
            foreach (AxisData f in this)
            {
                // Null resets each axis to Unknown with length 0 and bounds (0,0). The Set
                // event carries no item.
                this[f.Name].Value = null;
            }
            // The combined range is recomputed after the loop because assigning Value to an axis
            // does not update the collection's range.
            UpdateBounds();
            OnChanged(new FeaturesCollection.EventFeaturesCollectionChanged(
                null, FeaturesCollection.EventFeaturesCollectionChanged.EReason.Set));
        }

        #region Данные
        /// <summary>
        /// Combined range of all axes. It changes only in UpdateBounds, which runs on insert and in
        /// ClearValues.
        /// </summary>
        private AxisDataBound documentBounds = new AxisDataBound(0, 0);
        #endregion
        #region События
        private event EventHandler<FeaturesCollection.EventFeaturesCollectionChanged> featureChanged;
        public event EventHandler<FeaturesCollection.EventFeaturesCollectionChanged>
            FeatureChangedEvent
        {
            // Subscriptions go straight to the private delegate that OnChanged invokes.
            add { featureChanged += value; }
            remove { featureChanged -= value; }
        }
        private void OnChanged(FeaturesCollection.EventFeaturesCollectionChanged e)
        {
            // Raising is skipped when there are no subscribers.
            if (featureChanged != null)
                featureChanged(this, e);
        }
        #endregion
        #region Свойства

        public AxisDataBound DocumentBounds
        {
            get { return documentBounds; }
        }

        #endregion
        #region Методы
        private void UpdateBounds()
        {
            // Seeding from the first axis instead of zero keeps zero out of the range when all
            // axes lie above or below it. Example: axes (2,5) and (-1,3) give (-1,5). An empty
            // collection gives (0,0).
            double min = this.Count > 0 ? this[0].DocumentBounds.Min : 0;
            double max = this.Count > 0 ? this[0].DocumentBounds.Max : 0;
            foreach (AxisData data  in this)
            {
                min = Math.Min(min, data.DocumentBounds.Min);
                max = Math.Max(max, data.DocumentBounds.Max);
            }
            documentBounds = new AxisDataBound(min, max);
        }
        #endregion
    }
}
