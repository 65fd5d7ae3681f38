// Stand-in for Prism 5's Microsoft.Practices.Prism.Commands.DelegateCommandBase.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// An <see cref="ICommand"/> that runs a delegate and asks another one whether it can run.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly Func<object, Task> _executeMethod;
        private readonly Func<object, bool> _canExecuteMethod;

        protected DelegateCommandBase(Func<object, Task> executeMethod, Func<object, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>Tells the bound controls to ask CanExecute again.</summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        async void ICommand.Execute(object parameter)
        {
            await Execute(parameter);
        }

        protected bool CanExecute(object parameter)
        {
            return _canExecuteMethod(parameter);
        }

        protected async Task Execute(object parameter)
        {
            await _executeMethod(parameter);
        }
    }
}
