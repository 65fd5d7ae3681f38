/*
 * Backs a simple yes/no window. The constructor stores the message and button texts and builds two
 * commands. Each command records the choice in Result and then requests closing through the
 * inherited CloseWindow.
 */
using System.Windows.Input;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow;
using Microsoft.Practices.Prism.Commands;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel
{
    public class ConfirmationViewModel : StandardWindowViewModelBase
    {
        public ConfirmationViewModel(string message, string confirmButtonText, string cancelButtonText)
        {
            Message = message;
            CancelButtonText = cancelButtonText;
            ConfirmButtonText = confirmButtonText;
            CancelCommand = new DelegateCommand(() =>
            {
                Result = false;
                CloseWindow = true;
            });
            ConfirmCommand = new DelegateCommand(() =>
            {
                Result = true;
                CloseWindow = true;
            });
        }

        public string CancelButtonText { get; }
        public ICommand CancelCommand { get; set; }
        public string ConfirmButtonText { get; }
        public ICommand ConfirmCommand { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Stays false until ConfirmCommand runs, so a window closed any other way reads as a
        /// cancel.
        /// </summary>
        public bool Result { get; private set; }
    }
}
