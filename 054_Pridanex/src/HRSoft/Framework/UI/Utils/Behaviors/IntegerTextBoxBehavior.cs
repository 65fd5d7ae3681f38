/*
 * Keeps a TextBox to integer input and lets Up, Down, keypad plus/minus and Enter rewrite its
 * value. Typed text that is not an integer is dropped in preview, while the key handler parses the
 * text, steps it by one or only normalizes it, writes it back and pushes it to any binding source.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using log4net;

namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    public class IntegerTextBoxBehavior : System.Windows.Interactivity.Behavior<TextBox>
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += OnKeyDown;
            AssociatedObject.PreviewTextInput += OnPreviewTextInput;
        }

        protected void OnKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null
                || !(e.Key.Equals(Key.Up)
                     || e.Key.Equals(Key.Add)
                     || e.Key.Equals(Key.Down)
                     || e.Key.Equals(Key.Subtract)
                     || e.Key.Equals(Key.Return)))
            {
                return;
            }

            var textBoxValueInt32 = 0;
            try
            {
                // Blank text counts as 0, so Up on an empty box gives 1 and Return gives 0.
                if (string.IsNullOrWhiteSpace(textBox.Text))
                {
                    textBoxValueInt32 = 0;
                }
                else if (!int.TryParse(textBox.Text, out textBoxValueInt32))
                {
                    // Non-integer text is replaced with 100 before stepping, e.g. "abc" plus Up
                    // becomes 101.
                    textBoxValueInt32 = 100;
                }
            }
            catch (OverflowException oEx)
            {
                textBoxValueInt32 = 100;

                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn(@"IntegerTextBoxBehavior: OverflowException occurs in OnKeyDown event handler", oEx);
                }
            }

            if (e.Key.Equals(Key.Up) || e.Key.Equals(Key.Add))
            {
                textBoxValueInt32++;
            }
            else if (e.Key.Equals(Key.Down) || e.Key.Equals(Key.Subtract))
            {
                textBoxValueInt32--;
            }

            // Return takes neither step and only rewrites the parsed value, e.g. " 7" becomes "7".
            textBox.Text = textBoxValueInt32.ToString();
            var binding = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
            if (binding != null)
            {
                // Text bindings update on lost focus by default, so the source is pushed here
                // explicitly.
                binding.UpdateSource();
            }

            e.Handled = true;
        }

        protected void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int firstIteminInt;
            // Handled true discards the input; a lone minus sign fails to parse and is dropped
            // too.
            e.Handled = !(int.TryParse(e.Text, out firstIteminInt));
        }
    }
}
