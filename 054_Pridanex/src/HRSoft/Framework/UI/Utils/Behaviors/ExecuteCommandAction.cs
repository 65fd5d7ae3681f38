namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using log4net;

    /// <summary>
    /// Trigger action that executes a command of the data context, looked up by name.
    /// </summary>
    public class ExecuteCommandAction : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// Shared logger for all the sub classes.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public string Command { get; set; }

        /// <summary>
        /// Invokes the action.
        /// </summary>
        /// <param name="o">The parameter to use when executing command</param>
        protected override void Invoke(object o)
        {
            // A null Command or a null data context does nothing.
            if (this.Command != null)
            {
                object dataContext = this.AssociatedObject.DataContext;
                if (dataContext != null)
                {
                    // Command names a public instance property of the data context's runtime type.
                    // A missing property or a value that is not an ICommand gives null, and nothing
                    // runs.
                    var command = dataContext.GetType().GetProperty(this.Command)?.GetValue(dataContext, null) as ICommand;
                    if (command != null)
                    {
                        // CanExecute is honoured before executing.
                        if (command.CanExecute(o))
                        {
                            command.Execute(o);
                        }
                    }

                    // This is logged whenever a data context is present, including when no command
                    // ran.
                    if (Logger.IsDebugEnabled)
                        Logger.Debug($"Command'{command}' is executed by triggered action instead of button click.");
                }
            }
        }
    }
}
