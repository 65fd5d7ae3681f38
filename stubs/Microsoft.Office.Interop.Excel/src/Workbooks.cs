// Stands in for Excel's Workbooks collection: opens workbooks whose sheets are kept as CSV files beside the workbook's path.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbooks
    {
        private readonly List<Workbook> _open = new List<Workbook>();

        internal Workbooks()
        {
        }

        /// <summary>
        /// Only the file name counts; the other arguments of Excel's Open are accepted and not
        /// used. Throws FileNotFoundException when neither the workbook file nor a sheet file of
        /// it exists (see <see cref="Workbook"/>).
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            var workbook = Workbook.Load(Filename, this);
            lock (_open)
            {
                _open.Add(workbook);
            }

            return workbook;
        }

        internal void Remove(Workbook workbook)
        {
            lock (_open)
            {
                _open.Remove(workbook);
            }
        }

        internal void CloseAll()
        {
            Workbook[] open;
            lock (_open)
            {
                open = _open.ToArray();
            }

            foreach (var workbook in open)
            {
                workbook.Close(false);
            }
        }
    }
}
