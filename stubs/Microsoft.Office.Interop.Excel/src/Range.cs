// Stands in for Excel's Range: a cell of a worksheet, reached through Cells[row, column], whose Value is read and written.
using System;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly int _row;
        private readonly int _column;

        internal Range(Worksheet sheet, int row, int column)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
        }

        /// <summary>
        /// Reading gives the cell of this range at the 1-based row and column; writing sets that
        /// cell's value, as Excel's default property does.
        /// </summary>
        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(_sheet, _row + Convert.ToInt32(RowIndex) - 1, _column + Convert.ToInt32(ColumnIndex) - 1); }
            set { _sheet.SetValue(_row + Convert.ToInt32(RowIndex) - 1, _column + Convert.ToInt32(ColumnIndex) - 1, (object)value); }
        }

        /// <summary>
        /// The cell's value: a double for a number, a string for text, null for an empty cell.
        /// </summary>
        public dynamic Value
        {
            get { return _sheet.GetValue(_row, _column); }
            set { _sheet.SetValue(_row, _column, (object)value); }
        }
    }
}
