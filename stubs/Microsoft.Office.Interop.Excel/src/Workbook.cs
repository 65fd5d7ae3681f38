// Stands in for Excel's Workbook: sheets held in memory, loaded from and saved to one CSV file per sheet ("<workbook path without extension>.<sheet number>.csv").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The workbook at C:/data/Book.xlsx keeps sheet 5 in C:/data/Book.5.csv: comma-separated
    /// rows, numbers in invariant culture, text quoted where it holds a comma, quote or line
    /// break. Opening reads every such file; Save writes every sheet that holds a cell.
    /// </summary>
    public class Workbook : _Workbook
    {
        private readonly string _path;
        private readonly Workbooks _owner;
        private readonly Sheets _sheets = new Sheets();
        private bool _closed;

        private Workbook(string path, Workbooks owner)
        {
            _path = path;
            _owner = owner;
        }

        public Sheets Sheets
        {
            get { return _sheets; }
        }

        public void Save()
        {
            if (_closed)
            {
                throw new InvalidOperationException("The workbook " + _path + " is closed.");
            }

            foreach (var sheet in _sheets.All)
            {
                if (sheet.HasCells)
                {
                    File.WriteAllText(SheetPath(_path, sheet.Index), sheet.ToCsv(), Encoding.UTF8);
                }
            }
        }

        /// <summary>
        /// Saves first only when SaveChanges is true; a missing or false SaveChanges closes
        /// without saving.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (_closed)
            {
                return;
            }

            if (SaveChanges is bool && (bool)SaveChanges)
            {
                Save();
            }

            _closed = true;
            _owner.Remove(this);
        }

        internal static Workbook Load(string path, Workbooks owner)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            string prefix = Path.GetFileNameWithoutExtension(path) + ".";
            var sheetFiles = new List<string>();
            if (Directory.Exists(directory))
            {
                sheetFiles.AddRange(Directory.GetFiles(directory, prefix + "*.csv"));
            }

            if (!File.Exists(path) && sheetFiles.Count == 0)
            {
                throw new FileNotFoundException("The workbook " + path + " does not exist.", path);
            }

            var workbook = new Workbook(path, owner);
            foreach (string file in sheetFiles)
            {
                string number = Path.GetFileNameWithoutExtension(file).Substring(prefix.Length);
                int index;
                if (int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index > 0)
                {
                    workbook._sheets.Get(index).LoadCsv(File.ReadAllText(file, Encoding.UTF8));
                }
            }

            return workbook;
        }

        private static string SheetPath(string path, int index)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            return Path.Combine(directory, Path.GetFileNameWithoutExtension(path) + "." + index.ToString(CultureInfo.InvariantCulture) + ".csv");
        }
    }
}
