using System.Windows;
using System.Windows.Controls;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;

namespace Pridanex.HRSoft.Framework.UI.UI.View
{
    /// <summary>
    /// Form of the DatabaseConnectionDataViewModel (template in Resources/DataTemplates.xaml). A
    /// PasswordBox offers no bindable password, so the two boxes hand theirs on as they change.
    /// </summary>
    public partial class DatabaseConnectionDataView
    {
        public DatabaseConnectionDataView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((DatabaseConnectionDataViewModel)DataContext).Password = ((PasswordBox)sender).Password;
        }

        private void OnRepeatPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((DatabaseConnectionDataViewModel)DataContext).RepeatPassword = ((PasswordBox)sender).Password;
        }
    }
}
