using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    public class FocusElementBehavior : Behavior<FrameworkElement>
    {
        #region Private Fields
        private const string PropertyCategory = "Focus Element Behavior Properties";
        #endregion
        #region Dependency Properties

        /// <summary>
        /// The element name dependency property
        /// </summary>
        public static readonly DependencyProperty ElementNameProperty =
            DependencyProperty.Register("ElementName", typeof(string), typeof(FocusElementBehavior), new FrameworkPropertyMetadata(string.Empty));

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the ElementName Property.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the ElementName Property.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public string ElementName
        {
            get { return (string)GetValue(ElementNameProperty); }
            set { SetValue(ElementNameProperty, value); }
        }
        #endregion
        #region Protected Method
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Loaded can fire more than once, so the named element is focused each time the
            // associated object is loaded.
            AssociatedObject.Loaded += new RoutedEventHandler(OnAssociatedObjectLoadedEvent);
        }
        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject == null)
                return;
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler added in OnAttached.
            AssociatedObject.Loaded -= new RoutedEventHandler(OnAssociatedObjectLoadedEvent);
        }
        #endregion
        #region Private Method
        /// <summary>
        /// Called when [associated object loaded event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnAssociatedObjectLoadedEvent(object sender, RoutedEventArgs e)
        {
            // With an empty or null name, nothing is focused.
            if (string.IsNullOrEmpty(ElementName))
                return;
            if (AssociatedObject == null)
                return;
            // FindName searches the namescope the associated object belongs to. A missing name, or
            // a match that is not a FrameworkElement, does nothing.
            FrameworkElement elementToFocus = AssociatedObject.FindName(ElementName) as FrameworkElement;
            if (elementToFocus == null)
                return;
            // Background priority runs the focus call after pending layout and render work queued
            // at higher priorities, so the element is laid out when it takes focus.
            AssociatedObject.Dispatcher.BeginInvoke(new Action(() =>
            {
                elementToFocus.Focus();
            }), DispatcherPriority.Background);
        }
        #endregion
    }
}
