using System.Windows;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;

namespace Pridanex.HRSoft.HRSoft2
{
    /// <summary>
    /// Log-in: the user manager checks the name and password; on success it sets the active user
    /// (PridanexActiveUserChangedEvent) and the window closes.
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly IPridanexUserManager _userManager;

        public LoginWindow(IPridanexUserManager userManager)
        {
            InitializeComponent();
            _userManager = userManager;
            UserNameBox.Text = userManager.GetLastLoggedInUserName();
        }

        private async void OnLoginClick(object sender, RoutedEventArgs e)
        {
            if (await _userManager.LoginUserAsync(UserNameBox.Text, PasswordBox.Password))
            {
                Close();
            }
            else
            {
                ErrorText.Visibility = Visibility.Visible;
            }
        }
    }
}
