// Stands in for Excel's Application object (Microsoft.Office.Interop.Excel): a hidden Excel with no window and no process of its own.
namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        private readonly Workbooks _workbooks = new Workbooks();

        public bool Visible { get; set; }

        public bool UserControl { get; set; }

        /// <summary>
        /// The stand-in opens no window, so there is no window handle.
        /// </summary>
        public int Hwnd
        {
            get { return 0; }
        }

        public Workbooks Workbooks
        {
            get { return _workbooks; }
        }

        /// <summary>
        /// Closes every open workbook without saving it, as Excel does once its workbooks were
        /// saved or the alerts are off.
        /// </summary>
        public void Quit()
        {
            _workbooks.CloseAll();
        }
    }
}
