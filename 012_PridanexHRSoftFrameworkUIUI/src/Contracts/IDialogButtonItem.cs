/*
 * Describes one dialog button: its caption, the command it runs, the dialog result it yields, and
 * whether it acts as the default or cancel button.
 */
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.UI.UI.Contracts
{
    /// <summary>Dialog button item.</summary>
    public interface IDialogButtonItem
    {
        #region Properties

        ICommand Command { get; }

        bool DialogResult { get; }

        bool IsCancel { get; }

        bool IsDefault { get; }

        string Label { get; }

        #endregion
    }
}
