using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer;
using Pridanex.HRSoft.Framework.Modules.UserManagement.BL;
using Pridanex.HRSoft.Framework.Modules.UserManagement.UI;
using Pridanex.HRSoft.Framework.UI.Localization;
using Xunit;
using HRSoft2Setting = Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2.HRSoft2;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The first log-in on a new database (SQL Server stand-in, seeded by 048 with Admin and StandardUser
    /// without a password): Admin logs in with the day's super password (034's EncryptionHelper) and
    /// creates a user on 038's users screen, who then logs in with his own password. The managers are
    /// joined as the modules register them (025's module; 002's HRSoftControlModule registers the
    /// general-data, role and profile managers, then starts the devices, so these three are registered here).
    /// </summary>
    public class FirstLoginTests : IClassFixture<DataAccessLayerFixture>
    {
        private readonly DataAccessLayerFixture _db;
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly IPridanexUserManager _users;

        private class Settings : IPridanexSettingManager
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public void DeleteSetting(string key) => Values.Remove(key);
            public object GetSetting(string key) => Values.TryGetValue(key, out var value) ? value : null;
            public bool SaveSetting(string key, object settings, bool saveInDb = true) => throw new NotSupportedException();
        }

        // The screen asks whether to keep editing the selected Admin, who has no password yet: "Discard".
        private class Dialogs : IDialogService
        {
            public bool ShowConfirmationViewModel(string titleKey, string messageKey, string confirmButtonTextKey = "", string cancelButtonTextKey = "") => false;
            public void ShowWarningViewModel(string titleKey, string messageKey) => throw new InvalidOperationException(messageKey);
            public bool? ShowDatabaseInformationViewModel() => throw new NotSupportedException();
            public void ShowErrorDialog(string title, string message) => throw new NotSupportedException();
            public void ShowModalStandardWindowViewModel(object viewModel, string titleKey) => throw new NotSupportedException();
            public void ShowSpecialViewModel(object viewModel) => throw new NotSupportedException();
            public void ShowSystemStatusWindow() => throw new NotSupportedException();
        }

        public FirstLoginTests(DataAccessLayerFixture db)
        {
            _db = db;
            var settings = new Settings();
            settings.Values["HRSoft2"] = new HRSoft2Setting
            {
                Common = new HRSoft2CommonValues
                {
                    DatabaseConnection = new DatabaseConnection { DatabaseServerInstance = db.Server, Database = "HRSoft2", Username = "sa", Password = "x" }
                }
            };
            _container.RegisterInstance<IPridanexSettingManager>(settings);
            _container.RegisterInstance<IDialogService>(new Dialogs());
            _container.RegisterInstance<IEventAggregator>(new EventAggregator());
            _container.RegisterInstance<ILocalizationService>(new LocalizationService());
            _container.RegisterInstance<IRegionManager>(new RegionManager());
            new DataAccessLayerModule(_container).Initialize();
            _container.RegisterType<IPridanexProfileManager, PridanexProfileManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IPridanexGeneralDataManager, PridanexGeneralDataManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IPridanexRoleManager, PridanexRoleManager>(new ContainerControlledLifetimeManager());
            _container.Resolve<UserManagementBusinessLogicModule>().Initialize();
            _users = _container.Resolve<IPridanexUserManager>();
        }

        private static string SuperPassword(DateTime day) => day.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        private static object Get(object viewModel, string name) => viewModel.GetType().GetProperty(name).GetValue(viewModel);

        private static void Set(object target, string name, object value) => target.GetType().GetProperty(name).SetValue(target, value);

        [Fact]
        public async Task Admin_LogsInWithTheDaysSuperPassword_AndCreatesAUserWhoLogsInWithHisOwn()
        {
            Assert.False(await _users.LoginUserAsync("Admin", SuperPassword(DateTime.Today.AddDays(-1))));
            Assert.Null(_users.ActiveUser);
            Assert.True(await _users.LoginUserAsync("Admin", SuperPassword(DateTime.Today)));
            Assert.Equal("Admin", _users.ActiveUser.UserName);

            // the users screen as 038's module registers it
            var viewModelType = typeof(UserManagementModule).Assembly.GetType("Pridanex.HRSoft.Framework.Modules.UserManagement.UI.ViewModel.UserViewModel");
            _container.RegisterType(typeof(object), viewModelType, "UserViewModel", new TransientLifetimeManager());
            var viewModel = _container.Resolve(typeof(object), "UserViewModel");
            ((INavigationAware)viewModel).OnNavigatedTo(null);
            ((ICommand)Get(viewModel, "NewUserCommand")).Execute(null);
            var user = (IPridanexUserEntity)Get(viewModel, "User");
            Assert.Null(await _users.GetUserAsync(user.ID));
            Set(viewModel, "UserName", "anna");
            Set(user, "FirstName", "Anna");
            Set(user, "LastName", "Muster");
            Set(viewModel, "SelectedRole", await _container.Resolve<IPridanexRoleManager>().GetRoleAsync("DefaultUser"));
            Set(viewModel, "Password", "pw");
            Set(viewModel, "RepeatPassword", "pw");
            var save = (ICommand)Get(viewModel, "SaveCommandAsync");
            Assert.True(save.CanExecute(null));
            // made before the save: each UnitOfWork creates the data layer's mappings anew, which a save
            // running beside it can't take (the program makes one)
            var database = new UnitOfWork(_db.ConnectionString);
            save.Execute(null);
            // the save, like the log-ins, goes on on this test's synchronization context (ConfigureAwait(true)),
            // as on the UI thread, so the test awaits instead of holding it
            var stored = Stopwatch.StartNew();
            while (await database.UserRepository.GetUserByUserNameAsync("anna") == null && stored.ElapsedMilliseconds < 10000)
                await Task.Delay(50);
            Assert.True(stored.ElapsedMilliseconds < 10000, "the new user was not stored");

            Assert.True(await _users.LoginUserAsync("anna", "pw"));
            Assert.Equal(user.ID, _users.ActiveUser.ID);
        }
    }
}
