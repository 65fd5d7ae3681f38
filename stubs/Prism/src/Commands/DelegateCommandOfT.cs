// Stand-in for Prism 5's Microsoft.Practices.Prism.Commands.DelegateCommand<T>.
using System;
using System.Threading.Tasks;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// A command whose parameter is handed to its delegates as <typeparamref name="T"/>.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, o => true)
        {
        }

        /// <summary>
        /// Null delegates are accepted here without a check, unlike Prism, which throws
        /// ArgumentNullException. A non-nullable value type T is not refused either.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(o => { executeMethod((T)o); return Task.FromResult(true); }, o => canExecuteMethod((T)o))
        {
        }

        private DelegateCommand(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod)
            : base(o => executeMethod((T)o), o => canExecuteMethod((T)o))
        {
        }

        public static DelegateCommand<T> FromAsyncHandler(Func<T, Task> executeMethod)
        {
            return new DelegateCommand<T>(executeMethod, o => true);
        }

        public static DelegateCommand<T> FromAsyncHandler(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod)
        {
            return new DelegateCommand<T>(executeMethod, canExecuteMethod);
        }

        public virtual Task Execute(T parameter)
        {
            return base.Execute(parameter);
        }

        public virtual bool CanExecute(T parameter)
        {
            return base.CanExecute(parameter);
        }
    }
}
