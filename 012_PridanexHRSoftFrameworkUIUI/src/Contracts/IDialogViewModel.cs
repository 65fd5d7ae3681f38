/*
 * Contract a dialog view binds to: title, message, the dialog kind from DialogType, and the set of
 * buttons built from IDialogButtonItem entries.
 */
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.UI.UI.Contracts
{
    public interface IDialogViewModel
    {
        #region Properties

        IEnumerable<IDialogButtonItem> DialogButtons { get; }
        DialogType DialogType { get; }
        string Message { get; }
        string Title { get; }

        #endregion
    }
}
