using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using Pridanex.HRSoft.Framework.Modules.UserManagement.BL;
using Pridanex.HRSoft.Framework.Modules.UserManagement.BL.Manager;
using Pridanex.HRSoft.Framework.Modules.UserManagement.UI;
using Pridanex.HRSoft.Framework.UI.Data.Events;
using Pridanex.HRSoft.Framework.UI.Localization;
using Xunit;

namespace HRSoft2.Tests
{
    // Parts 034 (PridanexUserManager and its module) and 038 (the users screen's view model), over a
    // fake user repository, with 013's EventAggregator. 038's UserManagementModule.Initialize reads
    // WPF's Application.Current and does not load under Mono, so the view model is registered here
    // with the call Initialize makes (object, "UserViewModel", transient) and resolved by that name.
    public class UserManagementTests
    {
        #region Test doubles of the 013 interfaces

        // PridanexUserEntity.Clone serializes with the profile entity as a known type, which carries a
        // WPF BitmapSource and does not load under Mono; this user copies itself.
        private class FakeUser : IPridanexUserEntity
        {
            private string _userName, _password;
            private List<Guid> _roles = new List<Guid>();

            public Guid ID { get; set; } = Guid.NewGuid();
            public bool HasChanged { get; set; }
            public string UserName { get => _userName; set { _userName = value; HasChanged = true; } }
            public string Password { get => _password; set { _password = value; HasChanged = true; } }
            public IReadOnlyList<Guid> Roles { get => _roles; set => _roles = value.ToList(); }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public PridanexGenderType Gender { get; set; }
            public bool RememberMe { get; set; }
            public DateTime CreationDate { get; set; }
            public bool ShowAssemblyHints { get; set; }
            public IReadOnlyList<IPridanexProfileEntity> Profiles { get; set; } = new List<IPridanexProfileEntity>();
            public IReadOnlyList<IPridanexUserSettingsEntity> UserSettings { get; set; } = new List<IPridanexUserSettingsEntity>();

            public bool InsertRole(Guid roleID) { _roles.Add(roleID); HasChanged = true; return true; }
            public void RemoveRole(Guid id) { _roles.Remove(id); HasChanged = true; }
            public object Clone() { var copy = (FakeUser)MemberwiseClone(); copy._roles = _roles.ToList(); return copy; }
            public bool IsEqual(IBaseEntity compare)
                => compare is FakeUser user && user.ID == ID && user.UserName == UserName && user.Password == Password && user.Roles.SequenceEqual(Roles);
            public bool IsValid() => !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password);
            public bool InsertProfile(IPridanexProfileEntity profile) => throw new NotSupportedException();
            public bool InsertUserSettings(IPridanexUserSettingsEntity userSettings) => throw new NotSupportedException();
            public void RemoveProfile(Guid id) => throw new NotSupportedException();
            public void RemoveUserSettings(Guid id) => throw new NotSupportedException();
            public object Deserialize(string serialized) => throw new NotSupportedException();
            public string Serialize() => throw new NotSupportedException();
        }

        private class FakeUserRepository : IPridanexUserRepository
        {
            // Kept as copies, like rows of a database.
            public readonly List<IPridanexUserEntity> Rows = new List<IPridanexUserEntity>();
            public Exception Error;
            public int Saves;

            private static IPridanexUserEntity Copy(IPridanexUserEntity user) => (IPridanexUserEntity)user?.Clone();

            public Task<IEnumerable<IPridanexUserEntity>> GetAllUsersAsync()
            {
                if (Error != null) throw Error;
                return Task.FromResult<IEnumerable<IPridanexUserEntity>>(Rows.Select(Copy).ToList());
            }
            public Task<IPridanexUserEntity> GetUserAsync(Guid id) => Task.FromResult(Copy(Rows.FirstOrDefault(u => u.ID == id)));
            public Task<IPridanexUserEntity> GetUserByUserNameAsync(string userName) => Task.FromResult(Copy(Rows.FirstOrDefault(u => u.UserName == userName)));
            public Task InsertAsync(IPridanexUserEntity user)
            {
                if (Error != null) throw Error;
                Rows.RemoveAll(u => u.ID == user.ID);
                Rows.Add(Copy(user));
                return Task.CompletedTask;
            }
            public Task RemoveAsync(Guid userID) { Rows.RemoveAll(u => u.ID == userID); return Task.CompletedTask; }
            public Task SaveAsync() { Saves++; return Task.CompletedTask; }
        }

        private class FakeUnitOfWork : IUnitOfWork
        {
            public IPridanexUserRepository UserRepository { get; set; }
            public IPridanexArchiveRepository ArchiveRepository => throw new NotSupportedException();
            public IPridanexGeneralDataRepository GeneralDataRepository => throw new NotSupportedException();
            public IPridanexProfileRepository ProfileRepository => throw new NotSupportedException();
            public IPridanexRoleRepository RoleRepository => throw new NotSupportedException();
            public IPridanexErrorLogRepository ErrorLogRepository => throw new NotSupportedException();
        }

        private class FakeDatabaseManager : IPridanexDatabaseManager
        {
            public IUnitOfWork UnitOfWork { get; set; }
            public string Database => throw new NotSupportedException();
            public string DatabaseConnectionString => throw new NotSupportedException();
            public string DatabaseServerInstance => throw new NotSupportedException();
            public string UserName => throw new NotSupportedException();
            public bool CheckDatabaseConnection() => throw new NotSupportedException();
            public bool CheckDatabaseConnection(IDatabaseConnectionData connectionData) => throw new NotSupportedException();
            public bool CheckDatabaseConnection(string databaseServerInstance, string username, string databaseName, string password) => throw new NotSupportedException();
            public IList<string> GetAvailableDatabaseServerInstances() => throw new NotSupportedException();
            public bool SaveConnectionData(IDatabaseConnectionData connectionData) => throw new NotSupportedException();
            public bool SaveConnectionData(string databaseServerInstance, string username, string databaseName, string password) => throw new NotSupportedException();
        }

        private class FakeGeneralDataManager : IPridanexGeneralDataManager
        {
            public readonly Dictionary<string, IPridanexGeneralDataEntity> Saved = new Dictionary<string, IPridanexGeneralDataEntity>();
            public IPridanexGeneralDataEntity GetGeneralData(string dataName) => Saved.TryGetValue(dataName, out var data) ? data : null;
            public void Save(IPridanexGeneralDataEntity data) => Saved[data.Key] = data;
            public IPridanexGeneralDataEntity CreateGeneralData() => new PridanexGeneralDataEntity();
            public IPridanexGeneralDataEntity GetGeneralData(Guid dataID) => throw new NotSupportedException();
            public void DeleteGeneralData(Guid dataID) => throw new NotSupportedException();
        }

        private class FakeRoleManager : IPridanexRoleManager
        {
            public readonly List<IPridanexRoleEntity> Roles = new List<IPridanexRoleEntity>();
#pragma warning disable 67
            public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 67
            public Task<IReadOnlyList<IPridanexRoleEntity>> GetAllRolesAsync() => Task.FromResult<IReadOnlyList<IPridanexRoleEntity>>(Roles);
            public Task<IPridanexRoleEntity> GetRoleAsync(Guid id) => Task.FromResult(Roles.FirstOrDefault(r => r.ID == id));
            public Task<IPridanexRoleEntity> GetRoleAsync(string roleName) => Task.FromResult(Roles.FirstOrDefault(r => r.RoleName == roleName));
            public IPridanexRoleEntity CreateRole(string roleName) => throw new NotSupportedException();
            public bool HasPermission(string permissionName) => throw new NotSupportedException();
        }

        private class FakeProfileManager : IPridanexProfileManager
        {
            public Task<IReadOnlyList<IPridanexProfileEntity>> GetAllProfilesOfUserAsync(Guid userID) => Task.FromResult<IReadOnlyList<IPridanexProfileEntity>>(new List<IPridanexProfileEntity>());
            public IPridanexProfileEntity ActiveProfile => throw new NotSupportedException();
            public IReadOnlyList<IPridanexProfileEntity> Profiles => throw new NotSupportedException();
            public IPridanexProfileEntity CreateProfile() => throw new NotSupportedException();
            public IPridanexTimeZoneEntity CreateTimeZone() => throw new NotSupportedException();
            public Task DeleteAsync(Guid profileID) => throw new NotSupportedException();
            public IPridanexProfileEntity GetProfile(Guid id) => throw new NotSupportedException();
            public Task<IPridanexProfileEntity> GetProfileAsync(Guid id) => throw new NotSupportedException();
            public Task SaveAsync(IPridanexProfileEntity profile) => throw new NotSupportedException();
            public void SetActiveProfile(IPridanexProfileEntity profile) => throw new NotSupportedException();
        }

        private class FakeDialogService : IDialogService
        {
            public readonly List<string> Shown = new List<string>();
            public bool Answer = true;
            public bool ShowConfirmationViewModel(string titleKey, string messageKey, string confirmButtonTextKey = "", string cancelButtonTextKey = "")
            {
                Shown.Add(messageKey);
                return Answer;
            }
            public void ShowWarningViewModel(string titleKey, string messageKey) => Shown.Add(messageKey);
            public bool? ShowDatabaseInformationViewModel() => throw new NotSupportedException();
            public void ShowErrorDialog(string title, string message) => throw new NotSupportedException();
            public void ShowModalStandardWindowViewModel(object viewModel, string titleKey) => throw new NotSupportedException();
            public void ShowSpecialViewModel(object viewModel) => throw new NotSupportedException();
            public void ShowSystemStatusWindow() => throw new NotSupportedException();
        }

        private class Recorder : IEventHandler<PridanexActiveUserChangedEvent>, IEventHandler<ShowLoginWindowEvent>
        {
            public readonly BlockingCollection<object> Events = new BlockingCollection<object>();
            public void HandleEvent(PridanexActiveUserChangedEvent @event) => Events.Add(@event);
            public void HandleEvent(ShowLoginWindowEvent @event) => Events.Add(@event);

            public object Next()
            {
                Assert.True(Events.TryTake(out var item, 5000), "no event");
                return item;
            }
        }

        #endregion

        private readonly FakeUserRepository _repository = new FakeUserRepository();
        private readonly FakeGeneralDataManager _generalData = new FakeGeneralDataManager();
        private readonly FakeRoleManager _roles = new FakeRoleManager();
        private readonly FakeDialogService _dialogs = new FakeDialogService();
        private readonly EventAggregator _events = new EventAggregator();
        private readonly Recorder _recorder = new Recorder();
        private readonly RegionManager _regionManager = new RegionManager();
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly IPridanexUserManager _manager;
        private readonly IPridanexRoleEntity _adminRole = new PridanexRoleEntity(Guid.NewGuid()) { RoleName = "Administrator" };
        private readonly IPridanexRoleEntity _operatorRole = new PridanexRoleEntity(Guid.NewGuid()) { RoleName = "Operator" };
        private readonly IPridanexUserEntity _admin;
        private readonly IPridanexUserEntity _operator;

        public UserManagementTests()
        {
            _roles.Roles.Add(_adminRole);
            _roles.Roles.Add(_operatorRole);
            _admin = AddUser("admin", "secret", _adminRole);
            _operator = AddUser("operator", "op", _operatorRole);
            _events.Subscribe(_recorder);

            _container.RegisterInstance<IPridanexDatabaseManager>(new FakeDatabaseManager { UnitOfWork = new FakeUnitOfWork { UserRepository = _repository } });
            _container.RegisterInstance<IPridanexGeneralDataManager>(_generalData);
            _container.RegisterInstance<IEventAggregator>(_events);
            _container.RegisterInstance<IPridanexRoleManager>(_roles);
            _container.RegisterInstance<IPridanexProfileManager>(new FakeProfileManager());
            _container.RegisterInstance<IDialogService>(_dialogs);
            _container.RegisterInstance<ILocalizationService>(new LocalizationService());
            _container.RegisterInstance<IRegionManager>(_regionManager);

            _container.Resolve<UserManagementBusinessLogicModule>().Initialize();
            _manager = _container.Resolve<IPridanexUserManager>();
        }

        private static string Hash(string password)
            => Convert.ToBase64String(new SHA512CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(password)));

        private IPridanexUserEntity AddUser(string name, string password, IPridanexRoleEntity role)
        {
            var user = new FakeUser { UserName = name, Password = Hash(password) };
            user.InsertRole(role.ID);
            _repository.Rows.Add(user);
            return user;
        }

        private void Login(string name, string password)
        {
            Assert.True(_manager.LoginUserAsync(name, password).Result);
            _recorder.Next();
        }

        // The users screen as the module registers it, shown for the logged-in user.
        private object ShowUsers()
        {
            var viewModelType = typeof(UserManagementModule).Assembly.GetType("Pridanex.HRSoft.Framework.Modules.UserManagement.UI.ViewModel.UserViewModel");
            _container.RegisterType(typeof(object), viewModelType, "UserViewModel", new TransientLifetimeManager());
            var viewModel = _container.Resolve(typeof(object), "UserViewModel");
            ((INavigationAware)viewModel).OnNavigatedTo(null);
            return viewModel;
        }

        private static object Get(object viewModel, string name) => viewModel.GetType().GetProperty(name).GetValue(viewModel);

        private static void Set(object viewModel, string name, object value) => viewModel.GetType().GetProperty(name).SetValue(viewModel, value);

        private static ICommand Command(object viewModel, string name) => (ICommand)Get(viewModel, name);

        private static ObservableCollection<IPridanexUserEntity> Users(object viewModel) => (ObservableCollection<IPridanexUserEntity>)Get(viewModel, "Users");

        #region 034 PridanexUserManager

        [Fact]
        public void BusinessModule_RegistersOneUserManagerForTheWholeProgram()
        {
            Assert.IsType<PridanexUserManager>(_manager);
            Assert.Same(_manager, _container.Resolve<IPridanexUserManager>());
        }

        [Fact]
        public void Login_WithThePassword_SetsTheActiveUserAndRaisesTheEvent()
        {
            Assert.True(_manager.LoginUserAsync("admin", "secret").Result);

            Assert.Equal(_admin.ID, _manager.ActiveUser.ID);
            Assert.Equal(_admin.ID, Assert.IsType<PridanexActiveUserChangedEvent>(_recorder.Next()).ActiveUser.ID);
            Assert.Equal("admin", _manager.GetLastLoggedInUserName());
        }

        [Theory]
        [InlineData("admin", "wrong")]
        [InlineData("nobody", "secret")]
        [InlineData("admin", "")]
        public void Login_IsRefused_WithoutTheUsersPassword(string name, string password)
        {
            Assert.False(_manager.LoginUserAsync(name, password).Result);

            Assert.Null(_manager.ActiveUser);
            Assert.Equal(string.Empty, _manager.GetLastLoggedInUserName());
        }

        [Fact]
        public void Logout_OnRequest_ClearsTheActiveUserAndAsksForTheLogin()
        {
            Login("admin", "secret");

            _events.Publish(new PridanexLogoutUserRequestedEvent());

            var events = new[] { _recorder.Next(), _recorder.Next() };
            Assert.Null(_manager.ActiveUser);
            Assert.Null(events.OfType<PridanexActiveUserChangedEvent>().Single().ActiveUser);
            Assert.Single(events.OfType<ShowLoginWindowEvent>());
        }

        [Fact]
        public void SaveAndDelete_GoToTheRepository_AndAFailedInsertIsReported()
        {
            var user = new FakeUser { UserName = "new" };

            Assert.True(_manager.SaveAsync(user).Result);
            Assert.Equal("new", _manager.GetUserAsync(user.ID).Result.UserName);
            _manager.DeleteUserAsync(user.ID).Wait();
            Assert.Null(_manager.GetUserAsync("new").Result);
            Assert.Equal(2, _repository.Saves);

            _repository.Error = new PridanexInvalidDataException();
            Assert.False(_manager.SaveAsync(user).Result);
            Assert.Equal(2, _repository.Saves);
            Assert.Throws<ArgumentNullException>(() => { _manager.SaveAsync(null).GetAwaiter().GetResult(); });
        }

        [Fact]
        public void Reading_EmptyKeysThrow_AndAMissingUserListIsEmpty()
        {
            Assert.Throws<ArgumentNullException>(() => { _manager.GetUserAsync(Guid.Empty).GetAwaiter().GetResult(); });
            Assert.Throws<ArgumentNullException>(() => { _manager.GetUserAsync("").GetAwaiter().GetResult(); });

            Assert.Equal(2, _manager.GetAllUsersAsync().Result.Count);
            _repository.Error = new ArgumentNullException();
            Assert.Empty(_manager.GetAllUsersAsync().Result);
        }

        [Fact]
        public void Login_WithTheDaysSuperPassword_OnlyForAUserWithoutAPasswordYet()
        {
            var superPassword = DateTime.Today.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            var newcomer = new FakeUser { UserName = "newcomer", Password = string.Empty };
            newcomer.InsertRole(_operatorRole.ID);
            _repository.Rows.Add(newcomer);

            Assert.False(_manager.LoginUserAsync("admin", superPassword).Result);
            Assert.Null(_manager.ActiveUser);
            Assert.True(_manager.LoginUserAsync("newcomer", superPassword).Result);
            Assert.Equal(newcomer.ID, _manager.ActiveUser.ID);
        }

        #endregion

        #region 038 UserViewModel

        [Fact]
        public void Save_StoresTheNewPasswordHashed_SoThatItLogsIn()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();

            Set(viewModel, "Password", "newpw");
            Set(viewModel, "RepeatPassword", "newpw");
            var save = Command(viewModel, "SaveCommandAsync");
            Assert.True(save.CanExecute(null));
            save.Execute(null);

            Assert.Equal(Hash("newpw"), _repository.Rows.Single(u => u.ID == _admin.ID).Password);
            Assert.True(_manager.LoginUserAsync("admin", "newpw").Result);
            Assert.False(_manager.LoginUserAsync("admin", "secret").Result);
        }

        [Fact]
        public void Save_KeepsTheStoredHash_WhenThePasswordShownIsUnchanged()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();

            // The screen shows the first four characters of the hash; written back, they are no new password.
            var shown = (string)Get(viewModel, "Password");
            Assert.Equal(Hash("secret").Substring(0, 4), shown);
            Set(viewModel, "UserName", "renamed");
            Set(viewModel, "Password", shown);
            Set(viewModel, "RepeatPassword", shown);
            Command(viewModel, "SaveCommandAsync").Execute(null);

            Assert.Equal("renamed", _repository.Rows.Single(u => u.ID == _admin.ID).UserName);
            Assert.True(_manager.LoginUserAsync("renamed", "secret").Result);
        }

        [Fact]
        public void Save_RefusesToTakeTheLastAdministratorOutOfHisGroup()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();

            Set(viewModel, "SelectedRole", _operatorRole);
            Command(viewModel, "SaveCommandAsync").Execute(null);

            Assert.Equal("UserGroupCanotBeChangedMessageKey", _dialogs.Shown.Single());
            Assert.Equal(new[] { _adminRole.ID }, _repository.Rows.Single(u => u.ID == _admin.ID).Roles);
        }

        [Fact]
        public void Save_WithMismatchedRepeatPassword_IsNotAllowed()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();

            Set(viewModel, "Password", "other");
            Set(viewModel, "RepeatPassword", "another");

            Assert.True(((INotifyDataErrorInfo)viewModel).HasErrors);
            Assert.False(Command(viewModel, "SaveCommandAsync").CanExecute(null));
        }

        [Fact]
        public void Delete_RemovesTheUser()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();
            var target = Users(viewModel).Single(u => u.ID == _operator.ID);

            Command(viewModel, "DeleteUserCommand").Execute(target);

            Assert.DoesNotContain(Users(viewModel), u => u.ID == _operator.ID);
            Assert.DoesNotContain(_repository.Rows, u => u.ID == _operator.ID);
            Assert.Empty(_dialogs.Shown);
        }

        [Fact]
        public void Delete_IsGuarded_ForOthersByNonAdmins_ForTheLastAdmin_AndForOneself()
        {
            // An operator may not delete others.
            Login("operator", "op");
            var viewModel = ShowUsers();
            Command(viewModel, "DeleteUserCommand").Execute(_admin);
            Assert.Equal("UserHasNotPermissionsToDeleteMessageKey", _dialogs.Shown.Last());

            // Deleting oneself needs a confirmation.
            _dialogs.Answer = false;
            Command(viewModel, "DeleteUserCommand").Execute(Users(viewModel).Single());
            Assert.Equal("DeleteYourselfMessageKey", _dialogs.Shown.Last());
            Assert.Equal(2, _repository.Rows.Count);

            // The last administrator stays, even when he confirms deleting himself.
            Login("admin", "secret");
            viewModel = ShowUsers();
            _dialogs.Answer = true;
            Command(viewModel, "DeleteUserCommand").Execute(Users(viewModel).Single(u => u.ID == _admin.ID));
            Assert.Equal("CantDeleteLastAdministratorUserMessageKey", _dialogs.Shown.Last());
            Assert.Equal(2, _repository.Rows.Count);
        }

        [Fact]
        public void DeletingOneself_LogsOut()
        {
            AddUser("admin2", "secret2", _adminRole);
            Login("admin", "secret");
            var viewModel = ShowUsers();

            Command(viewModel, "DeleteUserCommand").Execute(Users(viewModel).Single(u => u.ID == _admin.ID));

            Assert.DoesNotContain(_repository.Rows, u => u.ID == _admin.ID);
            Assert.Null(_manager.ActiveUser);
            var events = new[] { _recorder.Next(), _recorder.Next() };
            Assert.Single(events.OfType<ShowLoginWindowEvent>());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LeavingWithUnsavedChanges_AsksToSaveOrDiscard(bool save)
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();
            Set(viewModel, "UserName", "renamed");
            _dialogs.Answer = save;

            bool? mayLeave = null;
            ((IConfirmNavigationRequest)viewModel).ConfirmNavigationRequest(null, result => mayLeave = result);

            Assert.True(mayLeave);
            Assert.Equal("UserHasUnsavedChangesMessageKey", _dialogs.Shown.Single());
            Assert.Equal(save ? "renamed" : "admin", _repository.Rows.Single(u => u.ID == _admin.ID).UserName);
            Assert.Equal(save ? "renamed" : "admin", ((IPridanexUserEntity)Get(viewModel, "User")).UserName);
        }

        [Fact]
        public void Cancel_RestoresTheSavedUser()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();
            Set(viewModel, "UserName", "renamed");
            var cancel = Command(viewModel, "CancelCommand");

            Assert.True(cancel.CanExecute(null));
            cancel.Execute(null);

            Assert.Equal("admin", ((IPridanexUserEntity)Get(viewModel, "User")).UserName);
            Assert.Equal("admin", Users(viewModel).Single(u => u.ID == _admin.ID).UserName);
        }

        [Fact]
        public void Duplicate_AddsACopyWithANewID()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();

            Command(viewModel, "DuplicateUserCommand").Execute(null);

            Assert.True(SpinWait.SpinUntil(() => Users(viewModel).Count == 3, 5000));
            var copy = Users(viewModel).Last();
            Assert.NotEqual(_admin.ID, copy.ID);
            Assert.Equal(_admin.UserName, copy.UserName);
            Assert.Same(copy, Get(viewModel, "User"));
        }

        [Fact]
        public void ActiveUserChange_ShowsNonAdminsOnlyThemselves()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();
            Assert.Equal(2, Users(viewModel).Count);

            _events.Publish(new PridanexActiveUserChangedEvent(_operator));
            Assert.Equal(_operator.ID, Users(viewModel).Single().ID);

            _events.Publish(new PridanexActiveUserChangedEvent(_admin));
            Assert.Equal(2, Users(viewModel).Count);
        }

        [Fact]
        public void NavigatingAway_DeactivatesTheHeaderViews()
        {
            Login("admin", "secret");
            var viewModel = ShowUsers();
            var header = new Region { Name = "HeaderCenterRegion" };
            _regionManager.Regions.Add(header);
            var view = new object();
            header.Add(view);
            header.Activate(view);

            ((INavigationAware)viewModel).OnNavigatedFrom(null);

            Assert.Empty(header.ActiveViews);
        }

        #endregion
    }
}
