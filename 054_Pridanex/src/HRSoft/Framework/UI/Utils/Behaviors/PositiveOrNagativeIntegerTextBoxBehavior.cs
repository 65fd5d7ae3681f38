/*
 * Lets Up, Down and keypad plus/minus step a TextBox's number by 0.01, and holds focus in the box
 * while its text is empty or exactly four digits after optional minus signs. The key handler
 * parses the text as a current-culture number, adjusts it, writes it back and pushes it to any
 * binding; the focus handler blocks the focus change by marking the preview event handled.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using log4net;

namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    public class PositiveOrNagativeIntegerTextBoxBehavior : System.Windows.Interactivity.Behavior<TextBox>
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
            AssociatedObject.PreviewLostKeyboardFocus += OnPreviewLostKeyBoardFocus;
        }

        protected void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null || !(e.Key.Equals(Key.Up) || e.Key.Equals(Key.Add) || e.Key.Equals(Key.Down) || e.Key.Equals(Key.Subtract)))
            {
                return;
            }

            double textBoxValueDouble;
            // Text that does not parse leaves the key unhandled, so the TextBox processes it
            // normally; thousands separators are accepted, e.g. "1,234" reads as 1234 in a culture
            // using commas for grouping.
            if (!double.TryParse(textBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out textBoxValueDouble))
            {
                return;
            }

            if (e.Key.Equals(Key.Up) || e.Key.Equals(Key.Add))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("PositiveOrNagativeIntegerTextBoxBehavior: key'{0}' is pressed and '0.01' is added the original value'{1}'", e.Key, textBoxValueDouble));
                }

                // Example: "2" plus Up becomes 2.01, written back with the current culture's
                // decimal separator.
                textBoxValueDouble += 0.01;
            }
            else if (e.Key.Equals(Key.Down) || e.Key.Equals(Key.Subtract))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("PositiveOrNagativeIntegerTextBoxBehavior: key'{0}' is pressed and '0.01' is subtracted the original value'{1}'", e.Key, textBoxValueDouble));
                }

                textBoxValueDouble -= 0.01;
            }

            // updating value
            textBox.Text = textBoxValueDouble.ToString(CultureInfo.CurrentCulture);

            var binding = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
            if (binding != null)
            {
                // Pushes the value at once because Text bindings otherwise wait for lost focus.
                binding.UpdateSource();
            }

            // Handling the key keeps the TextBox from also moving the caret.
            e.Handled = true;
        }

        protected void OnPreviewLostKeyBoardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            var oneReg = new Regex(@"^-*[0-9]{1}$");
            var twoReg = new Regex(@"^-*[0-9]{2}$");
            var threeReg = new Regex(@"^-*[0-9]{3}$");
            var fourReg = new Regex(@"^-*[0-9]{4}$");

            var oneMatch = oneReg.Match(textBox.Text);
            var twoMatch = twoReg.Match(textBox.Text);
            var theeMatch = threeReg.Match(textBox.Text);
            var fourMatch = fourReg.Match(textBox.Text);

            // The patterns are anchored and count digits exactly, so "1234", "-1234", "--1234" and
            // empty text keep focus while "123" or "12345" let it go.
            if ((!oneMatch.Success && !twoMatch.Success && !theeMatch.Success && fourMatch.Success) || textBox.Text.Length == 0)
            {
                // Handling PreviewLostKeyboardFocus cancels the focus change, so focus stays in
                // the box.
                e.Handled = true;
            }
        }
    }
}
