using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using log4net;

namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    /// <summary>
    /// Add keyboard option to modify double value of TextBox control.
    /// </summary>
    public class DoubleTextBoxBehavior : Behavior<TextBox>
    {
        #region Private Field
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Protected Method
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
            AssociatedObject.PreviewLostKeyboardFocus += OnPreviewLostKeyBoardFocus;
        }
        /// <summary>
        /// OnPreviewKeyDown.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The key event args.</param>
        protected void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The Up and Down arrows and the keypad plus and minus keys step the value by 0.01.
            // Other keys pass through untouched.
            if (sender is TextBox textBox && (e.Key.Equals(Key.Up) || e.Key.Equals(Key.Add) || e.Key.Equals(Key.Down) || e.Key.Equals(Key.Subtract)))
            {
                // If the text does not parse in the current culture, the key stays unhandled and
                // acts as normal.
                if (!double.TryParse(textBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var doubleValue))
                    return;

                if (e.Key.Equals(Key.Up) || e.Key.Equals(Key.Add))
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug($"DoubleTextBoxBehavior: '{e.Key}' is pressed and the value is added by 0.01");
                    doubleValue += 0.01;
                }
                else if (e.Key.Equals(Key.Down) || e.Key.Equals(Key.Subtract))
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug($"DoubleTextBoxBehavior: '{e.Key}' is pressed and the value is subtract by 0.01");
                    doubleValue -= 0.01;
                }

                // Written in the current culture so the next key press parses it again. Group
                // separators accepted on parse are not written back: in en-US, 1,000.5 becomes
                // 1000.51.
                textBox.Text = doubleValue.ToString(CultureInfo.CurrentCulture);

                DependencyProperty textProperty = TextBox.TextProperty;
                // A TextBox Text binding updates its source on lost focus by default, so the new
                // value is pushed now.
                BindingExpression binding = BindingOperations.GetBindingExpression(textBox, textProperty);
                binding?.UpdateSource();

                // Handled keeps an arrow from moving the caret and a keypad key from typing + or
                // -.
                e.Handled = true;
            }
        }
        /// <summary>
        /// OnPreviewLostKeyBoardFocus.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The PreviewLostKeyboardFocus event args.</param>
        protected void OnPreviewLostKeyBoardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            // Focus stays in the box unless the text is one or more digits, optionally after minus signs,
            // or such digits followed by '.' or ',' and up to two digits. For example, -3, 12, 3.14
            // and 3,5 pass, while 3.145 does not. Setting Handled cancels the focus change.
            Regex doubleRegex = new Regex(@"^-*\d+[,\.]{1}\d{0,2}$", RegexOptions.ExplicitCapture);
            Regex intRegex = new Regex(@"^-*\d+$");
            var doubleMatch = doubleRegex.Match(textBox.Text);
            var intMatch = intRegex.Match(textBox.Text);

            if ((!doubleMatch.Success && !intMatch.Success) || textBox.Text.Length.Equals(0))
            {
                e.Handled = true;
                if (Logger.IsDebugEnabled)
                    Logger.Debug($"DoubleTextBoxBehavior:an invalid double value is inputted.");
            }
        }
        #endregion
    }
}
