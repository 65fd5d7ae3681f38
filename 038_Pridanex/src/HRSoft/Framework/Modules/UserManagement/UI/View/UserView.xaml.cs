namespace Pridanex.HRSoft.Framework.Modules.UserManagement.UI.View
{
    /// <summary>
    /// The users screen: the user list and the fields of the selected user, bound to UserViewModel.
    /// </summary>
    public partial class UserView
    {
        public UserView()
        {
            InitializeComponent();
        }
    }
}
