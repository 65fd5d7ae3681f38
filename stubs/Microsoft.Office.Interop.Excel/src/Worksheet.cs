// Stands in for Excel's Worksheet: cells held in memory by row and column, read from and written as CSV.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet : _Worksheet
    {
        private readonly Dictionary<long, object> _cells = new Dictionary<long, object>();

        internal Worksheet(int index)
        {
            Index = index;
        }

        internal int Index { get; private set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1); }
        }

        internal bool HasCells
        {
            get { return _cells.Count > 0; }
        }

        internal object GetValue(int row, int column)
        {
            object value;
            return _cells.TryGetValue(Key(row, column), out value) ? value : null;
        }

        internal void SetValue(int row, int column, object value)
        {
            if (value == null || (value is string && ((string)value).Length == 0))
            {
                _cells.Remove(Key(row, column));
            }
            else
            {
                _cells[Key(row, column)] = value;
            }
        }

        internal string ToCsv()
        {
            int rows = _cells.Keys.Max(k => (int)(k >> 32));
            int columns = _cells.Keys.Max(k => (int)(k & 0xFFFFFFFF));
            var csv = new StringBuilder();
            for (int row = 1; row <= rows; row++)
            {
                for (int column = 1; column <= columns; column++)
                {
                    if (column > 1)
                    {
                        csv.Append(',');
                    }

                    csv.Append(CsvField(GetValue(row, column)));
                }

                csv.Append("\r\n");
            }

            return csv.ToString();
        }

        /// <summary>
        /// A field that reads as an invariant-culture number becomes a double, any other
        /// non-empty field a string.
        /// </summary>
        internal void LoadCsv(string csv)
        {
            int row = 1, column = 1, i = 0;
            var field = new StringBuilder();
            bool quoted = false, wasQuoted = false;
            while (i <= csv.Length)
            {
                char c = i < csv.Length ? csv[i] : '\n';
                if (quoted)
                {
                    if (c == '"' && i + 1 < csv.Length && csv[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                    wasQuoted = true;
                }
                else if (c == ',' || c == '\n')
                {
                    SetValue(row, column, FieldValue(field.ToString(), wasQuoted));
                    field.Clear();
                    wasQuoted = false;
                    if (c == ',')
                    {
                        column++;
                    }
                    else
                    {
                        row++;
                        column = 1;
                    }
                }
                else if (c != '\r')
                {
                    field.Append(c);
                }

                i++;
            }
        }

        private static object FieldValue(string text, bool quoted)
        {
            double number;
            if (!quoted && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }

            return text;
        }

        /// <summary>
        /// Text is quoted where it holds a comma, quote or line break, or where it would read
        /// back as a number.
        /// </summary>
        private static string CsvField(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            double number;
            bool quote = text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ||
                         (value is string && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number));
            return quote ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
        }

        private static long Key(int row, int column)
        {
            // Row or column indices below 1 throw ArgumentOutOfRangeException here, where Excel
            // raises a COMException. Rows past 1,048,576 and columns past 16,384 are accepted
            // here, though Excel rejects them.
            if (row < 1 || column < 1)
            {
                throw new ArgumentOutOfRangeException(row < 1 ? "RowIndex" : "ColumnIndex", "Rows and columns start at 1.");
            }

            return ((long)row << 32) | (uint)column;
        }
    }
}
