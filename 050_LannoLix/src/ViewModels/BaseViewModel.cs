using System.Windows;
using System.ComponentModel;

namespace LannoLix.ViewModels
{
    /// <summary>
    /// Base Viewmodel for MVVM implementation.
    /// Process only all need interface methods of INotifyPropertyChanged
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Event for Changed object's Property
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised Property Chanded Event in Case of changed property
        /// </summary>
        /// <param name="sPropName">Name of the changed property</param>
        protected void RaisePropertyChanged(string sPropName)
        {
            // PropertyChanged is null until something subscribes, so raising it without this check
            // would throw a NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sPropName));
        }
    }
}
