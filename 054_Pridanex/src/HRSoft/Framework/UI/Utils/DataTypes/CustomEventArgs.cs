using System.Windows;

namespace Pridanex.HRSoft.Framework.UI.Utils.DataTypes
{
    /// <summary>
    /// Routed event arguments with one arbitrary payload, fixed at construction and read-only
    /// after.
    /// </summary>
    public class CustomEventArgs: RoutedEventArgs
    {
        public CustomEventArgs(RoutedEvent routedEvent, object source, object parameter)
            : base(routedEvent, source)
        {
            this.Parameter = parameter;
        }

        /// <summary>
        /// The Parameter attached to an custom event.
        /// </summary>
        public object Parameter { get; }
    }
}
