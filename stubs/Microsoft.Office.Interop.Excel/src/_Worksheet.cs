// Stands in for Excel's _Worksheet interface (the members of a worksheet the project calls).
namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        Range Cells { get; }
    }
}
