// Stands in for Excel's Sheets collection: sheets by 1-based number; a number not yet used gives an empty sheet.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Sheets
    {
        private readonly SortedDictionary<int, Worksheet> _sheets = new SortedDictionary<int, Worksheet>();

        internal Sheets()
        {
        }

        /// <summary>
        /// Unlike Excel, which throws for a sheet that does not exist, any number from 1 gives a
        /// sheet, created empty if new.
        /// </summary>
        public Worksheet this[object Index]
        {
            get { return Get(Convert.ToInt32(Index)); }
        }

        internal IEnumerable<Worksheet> All
        {
            get { return _sheets.Values; }
        }

        internal Worksheet Get(int index)
        {
            if (index < 1)
            {
                throw new ArgumentOutOfRangeException("Index", index, "Sheet numbers start at 1.");
            }

            Worksheet sheet;
            if (!_sheets.TryGetValue(index, out sheet))
            {
                sheet = new Worksheet(index);
                _sheets.Add(index, sheet);
            }

            return sheet;
        }
    }
}
