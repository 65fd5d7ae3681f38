using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using log4net;

namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    /// <summary>
    /// The class for "Enter Key Press" trigger for TextBox.
    /// </summary>
    public class TextBoxEnterKeyTrigger : TriggerBase<UIElement>
    {
        /// <summary>
        /// The logging instance.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Called after the trigger is attached to an AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // The handler is removed again in OnDetaching. Without that, the element's KeyUp would
            // keep the trigger reachable and firing after it is detached.
            this.AssociatedObject.KeyUp += this.AssociatedObject_KeyUp;
        }

        /// <summary>
        /// Called when the trigger is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.KeyUp -= this.AssociatedObject_KeyUp;
        }

        /// <summary>
        /// Handles the KeyUp event of the AssociatedObject control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
        {
            // Key.Return and Key.Enter are the same enum value, so this matches either name.
            if (e.Key == Key.Return)
            {
                var passwordBox = this.AssociatedObject as PasswordBox;
                // Any element other than a PasswordBox gives null here, so the trigger does
                // nothing for it.
                var passwordObj = passwordBox == null ? null : passwordBox.Password;
                if (passwordObj != null)
                {
                    // The password text becomes the parameter to every action. An empty password
                    // still invokes them, since only null is filtered out.
                    this.InvokeActions(passwordObj);

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("TextBoxEnterKeyTrigger: 'Enter Key' is triggered for PasswordBox, and the associated actions are invoked.");
                    }
                }
            }
        }
    }
}
