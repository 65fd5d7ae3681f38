using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    /// <summary>
    /// The class for Button attached Properties.
    /// It is supposed to be used together with previous Microsoft.Expression.Interactions.dll. But we cannot use the previous DLL now. So just
    /// add this class here.
    /// </summary>
    public static class APButton
    {
        /// <summary>
        /// A constant for PropertyCategory.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer APButton Properties";

        /// <summary>
        /// The DependencyProperty for DialogResult.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(APButton),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// The DependencyProperty for IsCancel.
        /// </summary>
        public static readonly DependencyProperty IsCancelProperty =
            DependencyProperty.RegisterAttached(
                "IsCancel",
                typeof(bool),
                typeof(APButton),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The DependencyProperty for IsDefault.
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.RegisterAttached(
                "IsDefault",
                typeof(bool),
                typeof(APButton),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The DependencyProperty for ShouldFocusBeforeCommand.
        /// </summary>
        public static readonly DependencyProperty ShouldFocusBeforeCommandProperty =
            DependencyProperty.RegisterAttached(
                "ShouldFocusBeforeCommand",
                typeof(bool),
                typeof(APButton),
                    new FrameworkPropertyMetadata(
                        false,
                        new PropertyChangedCallback(OnShouldFocusBeforeCommandPropertyChanged)));

        /// <summary>
        /// Gets the DialogResult.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the DialogResult.")]
        public static bool? GetDialogResult(UIElement element)
        {
            // Defaults to null. This class only stores the value and never reads it.
            return (bool?)element.GetValue(DialogResultProperty);
        }

        /// <summary>
        /// Gets the IsCancel.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the IsCancel.")]
        public static bool GetIsCancel(UIElement element)
        {
            // This value is only stored. OnButtonClick reads the Button's own IsDefault, not this
            // attached value.
            return (bool)element.GetValue(IsCancelProperty);
        }

        /// <summary>
        /// Gets the IsDefault.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the IsDefault.")]
        public static bool GetIsDefault(UIElement element)
        {
            // Defaults to false. It is separate from Button.IsDefault, which is the property that
            // decides the focus round trip in OnButtonClick.
            return (bool)element.GetValue(IsDefaultProperty);
        }

        /// <summary>
        /// Gets the ShouldFocusBeforeCommand.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <returns>The returned value.</returns>
        [Category(PropertyCategory)]
        [Description("Gets the ShouldFocusBeforeCommand.")]
        public static bool? GetShouldFocusBeforeCommand(UIElement element)
        {
            return (bool?)element.GetValue(ShouldFocusBeforeCommandProperty);
        }

        /// <summary>
        /// Sets the DialogResult.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the DialogResult.")]
        public static void SetDialogResult(UIElement element, bool? value)
        {
            element.SetValue(DialogResultProperty, value);
        }

        /// <summary>
        /// Sets the IsCancel.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the IsCancel.")]
        public static void SetIsCancel(UIElement element, bool value)
        {
            element.SetValue(IsCancelProperty, value);
        }

        /// <summary>
        /// Sets the IsDefault.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the IsDefault.")]
        public static void SetIsDefault(UIElement element, bool value)
        {
            element.SetValue(IsDefaultProperty, value);
        }

        /// <summary>
        /// Sets the ShouldFocusBeforeCommand.
        /// </summary>
        /// <param name="element">The specified element.</param>
        /// <param name="value">The value need to be set.</param>
        [Category(PropertyCategory)]
        [Description("Sets the ShouldFocusBeforeCommand.")]
        public static void SetShouldFocusBeforeCommand(UIElement element, bool? value)
        {
            // The change callback hooks or unhooks the click handler. It runs only when the value
            // actually changes, so setting true again never subscribes twice.
            element.SetValue(ShouldFocusBeforeCommandProperty, value);
        }

        /// <summary>
        /// Handles the click of the button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The e.</param>
        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Move the focus back to the button before calls to the executed routed event handlers
            // for commanding scenarios.
            var button = sender as Button;
            // Attachment accepts any ButtonBase, but only a Button has its focus moved. A
            // ToggleButton, for example, returns here.
            if (button == null)
            {
                return;
            }

            // Click is raised before the button executes its Command, so focus changes made here
            // happen before the command runs. Taking focus from an editor makes it lose focus, so
            // bindings that update on LostFocus have already pushed their values when the command
            // runs.
            if (button.IsDefault)
            {
                // Captured before the button takes focus so that focus can be handed back to it.
                var focusedElement = Keyboard.FocusedElement;
                button.Focus();
                if (focusedElement != null)
                {
                    focusedElement.Focus();
                }
            }
            else
            {
                // This runs for non-default buttons, so the button ends up focused
                // if it can take focus. Otherwise Focus() returns false and changes nothing.
                button.Focus();
            }
        }

        /// <summary>
        /// Called when on ShouldFocusBeforeCommandProperty changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShouldFocusBeforeCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements that are not a ButtonBase keep the value but get no click handling.
            var element = d as ButtonBase;
            if (element == null)
            {
                return;
            }

            // True subscribes and false unsubscribes. Removing a handler that was never added has
            // no effect.
            if ((bool)e.NewValue)
            {
                element.Click += OnButtonClick;
            }
            else
            {
                element.Click -= OnButtonClick;
            }
        }
    }
}
