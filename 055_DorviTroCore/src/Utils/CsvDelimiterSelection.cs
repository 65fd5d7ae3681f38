namespace DorviTro.Core.Utils
{
    /// <summary>
    /// How a <see cref="CsvFile"/> picks its delimiter: the default ';' or detected from the file.
    /// </summary>
    public enum CsvDelimiterSelection
    {
        Default,
        AutoDetect
    }
}
