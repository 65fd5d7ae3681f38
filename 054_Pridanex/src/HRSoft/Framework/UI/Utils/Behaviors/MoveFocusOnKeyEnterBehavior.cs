/*
 * Moves keyboard focus from a TextBox to the next element in tab order when Enter is released,
 * logging each move at debug level.
 */
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;

namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    public class MoveFocusOnKeyEnterBehavior : System.Windows.Interactivity.Behavior<TextBox>
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnAttached()
        {
            base.OnAttached();
            // KeyUp is used, so focus moves only after the TextBox has already processed the Enter
            // key-down.
            AssociatedObject.KeyUp += OnKeyUp;
        }

        protected void OnKeyUp(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null || e.Key != Key.Return)
            {
                return;
            }
            // Next follows tab order starting from the TextBox itself.
            var traversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
            textBox.MoveFocus(traversalRequest);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(@"Focus on the text box is removed when the enter key was entered.");
            }
        }
    }
}
