/*
 * Content for the system status window. Its CloseCommand only sets the inherited CloseWindow flag
 * to true, so closing is signalled solely through that property's change notification.
 */
using System.Windows.Input;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow;
using Microsoft.Practices.Prism.Commands;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.SystemStatus
{
    public class SystemStatusViewModel : StandardWindowViewModelBase
    {
        public SystemStatusViewModel()
        {
            CloseWindow = false;
            CloseCommand = new DelegateCommand(ExecuteCloseCommand);
        }

        public ICommand CloseCommand { get; }

        private void ExecuteCloseCommand()
        {
            CloseWindow = true;
        }
    }
}
