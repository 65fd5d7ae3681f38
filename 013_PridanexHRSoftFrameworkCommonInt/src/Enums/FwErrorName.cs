namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// The name of a firmware error as stored with an error log entry.
    /// </summary>
    public enum FwErrorName
    {
    }
}
