using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.UI.Utils.Commands
{
    /// <summary>
    /// Command that runs an asynchronous delegate. The command parameter is handed only to the
    /// canExecute delegate.
    /// </summary>
    public class RelayCommandAsync : ICommand
    {
        #region Fields

        private readonly Func<Task> _execute;
        private readonly Predicate<object> _canExecute;

        #endregion

        #region Constructors

        public RelayCommandAsync(Func<Task> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Tied to CommandManager.RequerySuggested, like <see cref="RelayCommand{T}"/>.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Starts the delegate; the part up to its first await runs before this returns.
        /// </summary>
        public async void Execute(object parameter)
        {
            await _execute();
        }

        #endregion
    }
}
