namespace Pridanex.HRSoft.Framework.UI.Utils.Attached
{
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    ///     The selector attached property.
    /// </summary>
    public static class APText
    {
        #region Constants

        /// <summary>
        /// Group name used by the Category attributes below to place these properties in designer
        /// property grids.
        /// </summary>
        private const string PropertyCategory = "Customer Text Properties";

        #endregion Constants

        #region Fields

        /// <summary>
        ///     The Watermark attached property.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", // the name of the property
            typeof(string), // the property type
            typeof(APText), // the owner type
            new FrameworkPropertyMetadata(default(string), WatermarkPropertyChanged)); // property changed callback method

        /// <summary>
        ///     The Text margin attached property.
        /// </summary>
        public static readonly DependencyProperty TextMarginProperty = DependencyProperty.RegisterAttached(
            "TextMargin", // the name of the property
            typeof(Thickness), // the property type
            typeof(APText), // the owner type
            new FrameworkPropertyMetadata(null));

        /// <summary>
        ///     The Watermark template attached property.
        /// </summary>
        public static readonly DependencyProperty WatermarkTemplateProperty = DependencyProperty.RegisterAttached(
            "WatermarkTemplate", // the name of the property
            typeof(DataTemplate), // the property type
            typeof(APText), // the owner type
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The SelectAllOnFocus attached property.
        /// </summary>
        public static readonly DependencyProperty SelectAllOnFocusProperty = DependencyProperty.RegisterAttached(
            "SelectAllOnFocus", // the name of the property
            typeof(bool), // the property type
            typeof(APText), // the owner type
            new FrameworkPropertyMetadata(false, OnSelectAllOnFocusChanged)); // property changed callback method

        /// <summary>
        /// Read-only registration: only code holding this internal key can write the value, while
        /// styles and triggers can still read HasPasswordProperty.
        /// </summary>
        internal static readonly DependencyPropertyKey HasPasswordPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("HasPassword", typeof(bool), typeof(APText), new FrameworkPropertyMetadata(false));

        /// <summary>
        ///     HasPassword attached property, true when the PasswordBox control has a password
        /// </summary>
        public static readonly DependencyProperty HasPasswordProperty = HasPasswordPropertyKey.DependencyProperty;

        /// <summary>
        ///     UpdateSourceOnKey attached property, updates the TextBox binding source on
        ///     specified keystroke
        /// </summary>
        public static readonly DependencyProperty UpdateSourceOnKeyProperty =
            DependencyProperty.RegisterAttached("UpdateSourceOnKey", typeof(Key), typeof(APText),
                                                new FrameworkPropertyMetadata(Key.None, OnUpdateSourceOnKeyChanged));

        /// <summary>
        /// The ValidateRegex attached property.
        /// </summary>
        public static readonly DependencyProperty ValidateRegexProperty = DependencyProperty.RegisterAttached(
            "ValidateRegex", // the name of the property
            typeof(string), // the property type
            typeof(APText), // the owner type
            new FrameworkPropertyMetadata(string.Empty, OnValidateRegexChanged)); // property changed callback method

        /// <summary>
        ///     Clear command.
        /// </summary>
        public static readonly DelegateCommand<DependencyObject> ClearCommand = new DelegateCommand<DependencyObject>(ExecuteClearCommand);

        #endregion Fields

        #region Methods

        /// <summary>
        ///     Gets the HasPassword.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The HasPasswordProperty value.</returns>
        [System.ComponentModel.Description("Gets the HasPassword.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static bool GetHasPassword(UIElement element)
        {
            return (bool)element.GetValue(HasPasswordProperty);
        }

        /// <summary>
        ///     Gets the SelectAllOnFocus.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The SelectAllOnFocusProperty value.</returns>
        [System.ComponentModel.Description("Gets the SelectAllOnFocus.")]
        [System.ComponentModel.Category(PropertyCategory)] [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetSelectAllOnFocus(UIElement element)
        {
            return (bool)element.GetValue(SelectAllOnFocusProperty);
        }

        /// <summary>
        ///     Gets the TextMargin.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The TextMarginProperty value.</returns>
        [System.ComponentModel.Description("Gets the TextMargin.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static Thickness GetTextMargin(UIElement element)
        {
            return (Thickness)element.GetValue(TextMarginProperty);
        }

        /// <summary>
        ///     Gets the GetUpdateSourceOnKey.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The UpdateSourceOnKeyProperty value.</returns>
        [System.ComponentModel.Description("Gets the GetUpdateSourceOnKey.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static Key GetUpdateSourceOnKey(UIElement element)
        {
            return (Key)element.GetValue(UpdateSourceOnKeyProperty);
        }

        /// <summary>
        ///     Gets the ValidateRegex.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The ValidateRegexProperty value.</returns>
        [System.ComponentModel.Description("Gets the ValidateRegex.")]
        [System.ComponentModel.Category(PropertyCategory)] [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static string GetValidateRegex(UIElement element)
        {
            return (string)element.GetValue(ValidateRegexProperty);
        }

        /// <summary>
        ///     Gets the Watermark.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The Watermark value.</returns>
        [System.ComponentModel.Description("Gets the Watermark.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static string GetWatermark(UIElement element)
        {
            return (string)element.GetValue(WatermarkProperty);
        }

        /// <summary>
        ///     Gets the WatermarkTemplate.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <returns>The WatermarkTemplateProperty value.</returns>
        [System.ComponentModel.Description("Gets the WatermarkTemplate.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static DataTemplate GetWatermarkTemplate(UIElement element)
        {
            return (DataTemplate)element.GetValue(WatermarkTemplateProperty);
        }

        /// <summary>
        ///     Sets the SelectAllOnFocus.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="SelectAllOnFocusProperty" /> property.</param>
        [System.ComponentModel.Description("Sets the SelectAllOnFocus.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetSelectAllOnFocus(UIElement element, bool value)
        {
            element.SetValue(SelectAllOnFocusProperty, value);
        }

        /// <summary>
        ///     Sets the TextMargin.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="TextMarginProperty" /> property.</param>
        [System.ComponentModel.Description("Sets the TextMargin.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetTextMargin(UIElement element, Thickness value)
        {
            element.SetValue(TextMarginProperty, value);
        }

        /// <summary>
        ///     Sets the GetUpdateSourceOnKey.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="UpdateSourceOnKeyProperty" /> property.</param>
        [System.ComponentModel.Description("Sets the GetUpdateSourceOnKey.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetUpdateSourceOnKey(UIElement element, Key value)
        {
            element.SetValue(UpdateSourceOnKeyProperty, value);
        }

        /// <summary>
        ///     Sets the ValidateRegex.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="ValidateRegexProperty" /> property.</param>
        [System.ComponentModel.Description("Sets the ValidateRegex.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetValidateRegex(UIElement element, string value)
        {
            element.SetValue(ValidateRegexProperty, value);
        }

        /// <summary>
        ///     Sets the Watermark.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="WatermarkProperty" /> property.</param>
        [System.ComponentModel.Description("Sets the Watermark.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetWatermark(UIElement element, string value)
        {
            element.SetValue(WatermarkProperty, value);
        }

        /// <summary>
        ///     Sets the WatermarkTemplate.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="WatermarkTemplateProperty" /> property.</param>
        [System.ComponentModel.Description("Sets the WatermarkTemplate.")]
        [System.ComponentModel.Category(PropertyCategory)]
        public static void SetWatermarkTemplate(UIElement element, DataTemplate value)
        {
            element.SetValue(WatermarkTemplateProperty, value);
        }

        /// <summary>
        ///     Sets the HasPassword.
        /// </summary>
        /// <param name="element"> <see cref="T:System.Windows.UIElement" /> that "has the property". </param>
        /// <param name="value">The value for the <see cref="HasPasswordProperty" /> property.</param>
        [System.ComponentModel.Description("Sets the HasPassword.")]
        [System.ComponentModel.Category(PropertyCategory)]
        internal static void SetHasPassword(UIElement element, bool value)
        {
            // Writes through the key; SetValue with the public read-only property instead would
            // throw.
            element.SetValue(HasPasswordPropertyKey, value);
        }

        private static void ExecuteClearCommand(DependencyObject obj)
        {
            // A command executed with no parameter does nothing.
            if (obj == null)
            {
                return;
            }
            // The clear is queued at DataBind priority rather than run inline. Code that reads
            // Text straight after Execute still sees the old value.
            obj.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Parameters that are not a TextBox are ignored, so binding the command to other
                // elements clears nothing.
                var box = obj as TextBox;
                if (box != null)
                {
                    box.Clear();
                }
            }), DispatcherPriority.DataBind);
        }

        private static void OnSelectAllOnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handlers attach to any UIElement, but OnTextBoxGotFocus ignores senders that are not
            // a TextBox.
            var tb = d as UIElement;
            if (tb != null)
            {
                if ((bool)e.NewValue)
                {
                    // Both events are needed. Keyboard focus covers tabbing in. The mouse-down
                    // hook covers clicks, where the box's own click handling would otherwise place
                    // the caret and replace the selection.
                    tb.PreviewGotKeyboardFocus += OnTextBoxGotFocus;
                    tb.PreviewMouseLeftButtonDown += OnTextBoxGotFocus;
                }
                else
                {
                    // The handlers are static methods, so removal matches the delegate that was
                    // added. The change callback only fires on a real change, so setting true
                    // twice never subscribes twice.
                    tb.PreviewGotKeyboardFocus -= OnTextBoxGotFocus;
                    tb.PreviewMouseLeftButtonDown -= OnTextBoxGotFocus;
                }
            }
        }

        private static void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            // Once the box already has focus, later clicks and refocus inside it fall through
            // untouched, so the user can still place the caret or drag a selection after the first
            // click.
            if (tb == null || tb.IsKeyboardFocusWithin)
            {
                return;
            }
            if (e.RoutedEvent == UIElement.PreviewMouseLeftButtonDownEvent)
            {
                // Marking the click handled stops the TextBox from placing the caret where the
                // mouse went down. Focus() then raises PreviewGotKeyboardFocus, which re-enters
                // this handler on the keyboard path; focus has not moved yet at that point, so
                // SelectAll runs there unless the box is read-only.
                e.Handled = true;
                tb.Focus();
                return;
            }
            else if (tb.IsReadOnly)
            {
                // no need to select all in a read-only text box
                return;
            }
            tb.SelectAll();
        }

        private static void OnUpdateSourceOnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            if (textBox == null)
            {
                return;
            }

            // A boxed Key is never null, so each change removes and then re-adds the handler,
            // leaving exactly one subscription per box.
            if (e.OldValue != null)
            {
                textBox.PreviewKeyDown -= TextBoxPreviewKeyDown;
            }

            if (e.NewValue != null)
            {
                textBox.PreviewKeyDown += TextBoxPreviewKeyDown;
            }
        }

        private static void OnValidateRegexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Removing before adding keeps one subscription per box when the pattern changes.
            // Setting the pattern to null only detaches.
            if (e.OldValue != null)
            {
                textBox.PreviewTextInput -= TextBoxPreviewTextInput;
            }

            if (e.NewValue != null)
            {
                textBox.PreviewTextInput += TextBoxPreviewTextInput;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            // Worked values: a password of "abc" has length 3, giving true; clearing it gives
            // length 0, giving false.
            SetHasPassword(passwordBox, passwordBox.Password.Length > 0);
        }

        private static void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // The key is read on every keystroke, so changing UpdateSourceOnKey later takes effect
            // without resubscribing.
            var key = (Key)tb.GetValue(UpdateSourceOnKeyProperty);
            if (e.Key != key)
            {
                return;
            }

            // Only a binding on Text is pushed; a box with no such binding ignores the key.
            var bindingExpression = tb.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
            {
                // This pushes the current text to the source now, whatever the binding's
                // UpdateSourceTrigger is. The key event is not marked handled, so the TextBox
                // still processes the key itself.
                bindingExpression.UpdateSource();
            }
        }

        private static void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // The candidate is the current text with the selection replaced by the typed input at
            // the caret, e.g. "12" plus "3" typed at the end is tested as "123". Regex.IsMatch succeeds on a match anywhere, so
            // only a pattern anchored with ^ and $ limits the whole text; with ^\d*$ the letter
            // "a" after "12" is rejected.
            var text = tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text);
            var regex = GetValidateRegex(tb);
            if (!Regex.IsMatch(text, regex))
            {
                // Handled input never reaches the box, so a failed match drops the keystroke
                // silently.
                e.Handled = true;
            }
        }

        /// <summary>
        /// A watermark on a PasswordBox also turns on HasPassword tracking; on other elements the
        /// watermark is only stored.
        /// </summary>
        private static void WatermarkPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = d as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            if (e.OldValue != null)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            // HasPassword stays false until the first PasswordChanged after the watermark is set;
            // an existing password is not counted until it changes.
            if (e.NewValue != null)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        #endregion Methods
    }
}
