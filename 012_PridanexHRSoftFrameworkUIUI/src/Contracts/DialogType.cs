namespace Pridanex.HRSoft.Framework.UI.UI.Contracts
{
    /// <summary>
    ///     Kind of Dialog
    /// </summary>
    public enum DialogType
    {
        /// <summary>
        /// Numbering starts at 1, so default(DialogType), zero, matches no member.
        /// </summary>
        Warning = 1,
        Exception,
        Confirmation
    }
}
