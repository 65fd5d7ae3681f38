using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow;
using Pridanex.HRSoft.Framework.UI.Utils.Commands;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel
{
    /// <summary>
    /// Dialog view model that lists all users with a check mark for those assigned to the profile.
    /// Confirm writes the checked users into the profile and saves it; Abort closes without
    /// changes.
    /// </summary>
    public class AssignUsers2ProfileViewModel : StandardWindowViewModelBase
    {
        private readonly IPridanexProfileManager _profileManager;
        private readonly IPridanexProfileEntity _profile;

        public AssignUsers2ProfileViewModel(IPridanexProfileManager profileManager, IPridanexProfileEntity profile,
            List<IPridanexUserEntity> users, ILocalizationService localizationService)
        {
            _profileManager = profileManager;
            _profile = profile;

            Users = users.Select(u => new UserItem(u, profile.Users.Contains(u.ID))).ToList();
            ConfirmCommand = new RelayCommandAsync(ExecuteConfirmCommandAsync, null);
            AbortCommand = new DelegateCommand(ExecuteAbortCommand);
        }

        public ICommand AbortCommand { get; }

        public ICommand ConfirmCommand { get; }

        public List<UserItem> Users { get; }

        private void ExecuteAbortCommand()
        {
            CloseWindow = true;
        }

        private async Task ExecuteConfirmCommandAsync()
        {
            foreach (var item in Users)
            {
                if (item.IsAssigned)
                {
                    _profile.InsertUser(item.User.ID);
                }
                else
                {
                    _profile.RemoveUser(item.User.ID);
                }
            }

            await _profileManager.SaveAsync(_profile).ConfigureAwait(true);
            CloseWindow = true;
        }

        /// <summary>
        /// One line of the dialog: a user and whether it is assigned to the profile.
        /// </summary>
        public class UserItem : BaseViewModel
        {
            private bool _isAssigned;

            public UserItem(IPridanexUserEntity user, bool isAssigned)
            {
                User = user;
                _isAssigned = isAssigned;
            }

            public bool IsAssigned
            {
                get => _isAssigned;
                set => SetProperty(ref _isAssigned, value);
            }

            public IPridanexUserEntity User { get; }
        }
    }
}
