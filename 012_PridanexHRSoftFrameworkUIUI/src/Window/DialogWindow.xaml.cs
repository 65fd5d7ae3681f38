using System.Windows;
using Pridanex.HRSoft.Framework.UI.UI.Contracts;

namespace Pridanex.HRSoft.Framework.UI.UI.Window
{
    /// <summary>
    /// Message dialog of an IDialogViewModel; a button closes it with that button's DialogResult.
    /// </summary>
    public partial class DialogWindow
    {
        public DialogWindow()
        {
            InitializeComponent();
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = ((IDialogButtonItem)((FrameworkElement)sender).DataContext).DialogResult;
        }
    }
}
