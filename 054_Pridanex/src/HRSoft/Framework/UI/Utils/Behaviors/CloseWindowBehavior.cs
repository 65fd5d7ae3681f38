/*
 * Closes the attached window once the bindable CloseTrigger becomes true; the static change
 * callback passes control to the instance method, which reads the new value.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    public class CloseWindowBehavior : Behavior<Window>
    {
        public readonly static DependencyProperty CloseTriggerProperty =
            DependencyProperty.Register("CloseTrigger", typeof(bool),
            typeof(CloseWindowBehavior), new PropertyMetadata(false, OnCloseTriggerChanged));

        public bool CloseTrigger
        {
            get { return (bool)GetValue(CloseTriggerProperty); }
            set { SetValue(CloseTriggerProperty, value); }
        }

        private static void OnCloseTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CloseWindowBehavior)?.OnCloseTriggerChanged();
        }

        private void OnCloseTriggerChanged()
        {
            // Only a change to true closes the window; changing back to false does nothing, and
            // setting true again raises no change callback.
            if (CloseTrigger)
                AssociatedObject.Close();
        }
    }
}
