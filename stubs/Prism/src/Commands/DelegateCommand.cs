// Stand-in for Prism 5's Microsoft.Practices.Prism.Commands.DelegateCommand (no parameter).
using System;
using System.Threading.Tasks;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// A command without parameter over a synchronous or an asynchronous delegate.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(o => { executeMethod(); return Task.FromResult(true); }, o => canExecuteMethod())
        {
        }

        private DelegateCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), o => canExecuteMethod())
        {
        }

        public static DelegateCommand FromAsyncHandler(Func<Task> executeMethod)
        {
            return new DelegateCommand(executeMethod, () => true);
        }

        public static DelegateCommand FromAsyncHandler(Func<Task> executeMethod, Func<bool> canExecuteMethod)
        {
            return new DelegateCommand(executeMethod, canExecuteMethod);
        }

        /// <summary>Runs the delegate; the task ends when an asynchronous delegate has ended.</summary>
        public virtual Task Execute()
        {
            return Execute(null);
        }

        public virtual bool CanExecute()
        {
            return CanExecute(null);
        }
    }
}
