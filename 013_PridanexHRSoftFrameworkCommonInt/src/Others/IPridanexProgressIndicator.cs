namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    /// <summary>
    /// The <see cref="IPridanexProgressIndicator"/> interface definition.
    /// </summary>
    public interface IPridanexProgressIndicator
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the actual action.
        /// </summary>
        string ActionName { get; set; }

        /// <summary>
        /// Gets or sets the Percentage.
        /// </summary>
        int Percentage { get; set; }

        /// <summary>
        /// Gets or sets the ProcessedData and must be in Bytes.
        /// </summary>
        long ProcessedData { get; set; }

        /// <summary>
        /// Gets or sets the TotalDeta and must be in Bytes
        /// </summary>
        long TotalData { get; set; }

        #endregion
    }
}
