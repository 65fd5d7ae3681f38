// Stands in for Excel's _Workbook interface (the members of a workbook the project calls).
namespace Microsoft.Office.Interop.Excel
{
    public interface _Workbook
    {
        Sheets Sheets { get; }

        void Save();

        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }
}
