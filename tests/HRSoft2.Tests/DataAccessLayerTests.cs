/*
 * Tests the data access layer against a TDS server that runs in a second AppDomain. The class
 * fixture starts that server once for all tests of the class. Each test reaches the database in
 * one of two ways: through a manager that the module registers and a Unity container resolves, or
 * through a new UnitOfWork on the fixture's connection string. Repository tests stage changes,
 * save them, and then read back through a separate unit of work, so each check sees what was
 * written to the database. Settings and Dialogs fake the two services the manager is built with:
 * one records saved settings, the other counts connection prompts.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer;
using SqlServerStandIn;
using Xunit;
using HRSoft2Setting = Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2.HRSoft2;

namespace HRSoft2.Tests
{
    /// <summary>
    /// Part 025 on the SQL Server stand-in (in its own AppDomain, as for part 048): the first unit
    /// of work creates and seeds the database "HRSoft2" through 048's initializer.
    /// Mono has no WPF: the domain entities (058) hold BitmapSource thumbnails and 025's profile
    /// map names one, so where PresentationCore cannot be loaded an empty type of that name is
    /// made at run time (no image is ever used); on .NET Framework the real one loads.
    /// </summary>
    public sealed class DataAccessLayerFixture : IDisposable
    {
        /// <summary>
        /// Separate application domain that hosts the database server; Dispose unloads it, and with
        /// it the server's static state held there.
        /// </summary>
        public readonly AppDomain SqlDomain;
        /// <summary>
        /// Address in SQL Server's host,port form, pointing at the port the server picked inside
        /// the other domain.
        /// </summary>
        public readonly string Server;
        /// <summary>
        /// Working folder handed to the server; a new GUID per fixture keeps runs apart, and
        /// Dispose deletes it with everything inside.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "hrsoft2-dal-" + Guid.NewGuid().ToString("N"));

        public DataAccessLayerFixture()
        {
            ScreenStandIns.EnsureWpf();
            // The new domain shares this one's base directory, so it can load the same assemblies,
            // including the server and the callbacks below.
            SqlDomain = AppDomain.CreateDomain("SqlServerStandIn", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            // Domains share no variables, so the folder goes over as domain data and the port
            // comes back the same way.
            SqlDomain.SetData("folder", Folder);
            // DoCallBack runs Start inside the other domain and returns after it, so the port is
            // already set when it is read on the next line.
            SqlDomain.DoCallBack(DataAccessLayerSqlServer.Start);
            Server = "127.0.0.1," + SqlDomain.GetData("port");
        }

        /// <summary>
        /// Rebuilt on each read: SQL login as sa with password x against the seeded database, with
        /// Windows authentication off. Tests expect the manager to produce exactly this string.
        /// </summary>
        public string ConnectionString => new SqlConnectionStringBuilder
        {
            Password = "x", UserID = "sa", DataSource = Server, InitialCatalog = "HRSoft2", IntegratedSecurity = false
        }.ToString();

        public void Dispose()
        {
            // Stop has to run in the server's own domain, where the server sits in a static field.
            // The domain is unloaded only after that, and the folder is deleted last.
            SqlDomain.DoCallBack(DataAccessLayerSqlServer.Stop);
            AppDomain.Unload(SqlDomain);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Callbacks that DoCallBack runs inside the server's domain. Static fields exist separately in
    /// each domain, so Start and Stop share the server only when both run in that same domain.
    /// </summary>
    public static class DataAccessLayerSqlServer
    {
        /// <summary>
        /// Set by Start and read by Stop, both in the server's domain.
        /// </summary>
        private static TdsServer _server;

        public static void Start()
        {
            // Reads the folder the fixture put into this domain's data and passes port 0, so the
            // system chooses a free port.
            _server = TdsServer.Start(0, (string)AppDomain.CurrentDomain.GetData("folder"), false);
            // Published for the fixture, which reads it with GetData after DoCallBack returns.
            AppDomain.CurrentDomain.SetData("port", _server.Port);
        }

        public static void Stop()
        {
            _server.Stop();
        }
    }

    /// <summary>
    /// xUnit builds one fixture for the whole class but a new instance of the class for each test.
    /// The settings and dialog fakes therefore start fresh in every test, while the database and
    /// its rows carry over from test to test.
    /// </summary>
    public class DataAccessLayerTests : IClassFixture<DataAccessLayerFixture>
    {
        private readonly DataAccessLayerFixture _db;
        private readonly Settings _settings = new Settings();
        private readonly Dialogs _dialogs = new Dialogs();

        public DataAccessLayerTests(DataAccessLayerFixture db)
        {
            _db = db;
            // Every test starts with settings that point at the fixture's server with the right
            // password; a test may overwrite this entry before it asks for a manager.
            _settings.Values["HRSoft2"] = Hrsoft2Settings(_db.Server, "x");
        }

        /// <summary>
        /// Fills only the connection part of the settings; everything else stays at its defaults.
        /// </summary>
        private static HRSoft2Setting Hrsoft2Settings(string server, string password)
        {
            return new HRSoft2Setting
            {
                Common = new HRSoft2CommonValues
                {
                    DatabaseConnection = new DatabaseConnection { DatabaseServerInstance = server, Database = "HRSoft2", Username = "sa", Password = password }
                }
            };
        }

        /// <summary>The manager as the program gets it: the module registers it, the container builds it.</summary>
        private IPridanexDatabaseManager Manager()
        {
            // A new container on each call, so each manager is built from the settings as they are
            // at that moment.
            var container = new UnityContainer();
            container.RegisterInstance<IPridanexSettingManager>(_settings);
            container.RegisterInstance<IDialogService>(_dialogs);
            new DataAccessLayerModule(container).Initialize();
            return container.Resolve<IPridanexDatabaseManager>();
        }

        /// <summary>
        /// A separate unit of work on every call: tests save through one and read back through
        /// another, so a check passes only on what reached the database.
        /// </summary>
        private IUnitOfWork Fresh() => new UnitOfWork(_db.ConnectionString);

        [Fact]
        public void ModuleRegistersOneManagerWhoseUnitOfWorkUsesTheSettings()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IPridanexSettingManager>(_settings);
            container.RegisterInstance<IDialogService>(_dialogs);
            new DataAccessLayerModule(container).Initialize();

            var manager = container.Resolve<IPridanexDatabaseManager>();
            // Two resolves give the same object, so the manager is registered as a single
            // instance.
            Assert.Same(manager, container.Resolve<IPridanexDatabaseManager>());
            // Server and connection string come from the registered settings.
            Assert.Equal(_db.Server, manager.DatabaseServerInstance);
            Assert.Equal(_db.ConnectionString, manager.DatabaseConnectionString);
            // With the right password the connection check passes and no prompt is shown, as the
            // last assertion expects.
            Assert.True(manager.CheckDatabaseConnection());
            // The unit of work is created once and then reused.
            Assert.Same(manager.UnitOfWork, manager.UnitOfWork);
            Assert.NotNull(manager.UnitOfWork.ErrorLogRepository);
            Assert.Equal(0, _dialogs.Shown);
        }

        [Fact]
        public void UnitOfWorkAsksForConnectionDataUntilTheServerAcceptsThem()
        {
            // An empty password, which the server rejects. The dialog hook puts the right password
            // in place, as if a user had typed it into the prompt.
            _settings.Values["HRSoft2"] = Hrsoft2Settings(_db.Server, "");
            _dialogs.OnShow = () => _settings.Values["HRSoft2"] = Hrsoft2Settings(_db.Server, "x");
            var manager = Manager();

            // Before UnitOfWork is read the manager reports an empty connection string. Reading
            // UnitOfWork brings up the prompt once, because the hook fixes the password at the
            // first prompt.
            Assert.Equal(string.Empty, manager.DatabaseConnectionString);
            Assert.NotNull(manager.UnitOfWork);
            Assert.Equal(1, _dialogs.Shown);
            Assert.Equal(_db.ConnectionString, manager.DatabaseConnectionString);
        }

        [Fact]
        public void ConnectionChecksAndSavedConnectionData()
        {
            var manager = Manager();
            // A server that drops every connection: the login fails at once.
            var dropping = new TcpListener(IPAddress.Loopback, 0);
            dropping.Start();
            // Accepts and closes connections until dropping.Stop() makes AcceptTcpClient throw a
            // SocketException, which ends the task.
            Task.Run(() => { try { while (true) dropping.AcceptTcpClient().Close(); } catch (SocketException) { } });

            Assert.True(manager.CheckDatabaseConnection(_db.Server, "sa", "HRSoft2", "x"));
            // Same database and credentials, but the socket is closed on arrival, so the check
            // returns false.
            Assert.False(manager.CheckDatabaseConnection("127.0.0.1," + ((IPEndPoint)dropping.LocalEndpoint).Port, "sa", "HRSoft2", "x"));
            dropping.Stop();
            // A blank password is refused by the server.
            Assert.False(manager.CheckDatabaseConnection(_db.Server, "sa", "HRSoft2", " "));

            // Saving goes through SaveSetting, which the fake records in Saved. The four values
            // come back as server, user, database and password.
            Assert.True(manager.SaveConnectionData("127.0.0.1,1433", "hr", "Other", "pw"));
            var saved = ((HRSoft2Setting)_settings.Saved["HRSoft2"]).Common.DatabaseConnection;
            Assert.Equal(new[] { "127.0.0.1,1433", "hr", "Other", "pw" }, new[] { saved.DatabaseServerInstance, saved.Username, saved.Database, saved.Password });
            // An empty database name makes saving fail.
            Assert.False(manager.SaveConnectionData("127.0.0.1,1433", "hr", "", "pw"));
            // A settings object without connection values also makes saving fail, even with valid
            // arguments.
            _settings.Values["HRSoft2"] = new HRSoft2Setting();
            Assert.False(manager.SaveConnectionData("127.0.0.1,1433", "hr", "Other", "pw"));
        }

        [Fact]
        public async Task UsersAreStoredWithRolesAndSettings()
        {
            var uow = Fresh();
            // Admin, with the Administrator role and the named profile, comes from the seed data
            // written when the database was created.
            var admin = await uow.UserRepository.GetUserByUserNameAsync("Admin");
            var administrator = await uow.RoleRepository.GetRoleAsync(admin.Roles.Single());
            Assert.Equal("Administrator", administrator.RoleName);
            Assert.Contains(administrator.Permissions, p => p.PermissionName == "EditUser");
            Assert.Contains(admin.Profiles, p => p.ProfileName == "LF basic – linear");

            var defaultUser = await uow.RoleRepository.GetRoleAsync("DefaultUser");
            var user = new PridanexUserEntity { UserName = "anna", Password = "hash", FirstName = "Anna", LastName = "Muster", Gender = PridanexGenderType.Female };
            // The setting refers to the user through user.ID, which is read before the user is
            // stored.
            user.InsertRole(defaultUser.ID);
            user.InsertUserSettings(new PridanexUserSettingsEntity { Key = "Language", StringValue = "de-DE", UserID = user.ID });
            await uow.UserRepository.InsertAsync(user);
            await uow.UserRepository.SaveAsync();

            // Read back through a new unit of work, the user has the same role, setting and
            // gender, and is not flagged as changed after loading.
            var users = Fresh().UserRepository;
            var stored = await users.GetUserAsync(user.ID);
            Assert.Equal(new[] { defaultUser.ID }, stored.Roles);
            Assert.Equal("de-DE", stored.UserSettings.Single().StringValue);
            Assert.Equal(PridanexGenderType.Female, stored.Gender);
            Assert.False(stored.HasChanged);

            // The removal is only staged until SaveAsync; after that the lookup by name returns
            // null.
            await users.RemoveAsync(user.ID);
            await users.SaveAsync();
            Assert.Null(await Fresh().UserRepository.GetUserByUserNameAsync("anna"));
        }

        [Fact]
        public async Task ProfilesAreStoredWithTheirTimeZones()
        {
            var profiles = Fresh().ProfileRepository;
            var linear = (await profiles.GetAllProfilesAsync()).Single(p => p.ProfileName == "LF basic – linear");
            // The seeded linear profile has seven time zones, all referring to the same heater
            // configuration, so Distinct leaves one.
            Assert.Equal(7, linear.TimeZones.Count);
            Assert.Single(linear.TimeZones.Select(t => t.HeaterConfig).Distinct());

            // Changes the third zone and the shared heater configuration, then inserts the stored
            // profile again. The values read back later show that this insert updates the stored
            // data.
            linear.TimeZones[2].Temperature = 199;
            linear.TimeZones[2].HeaterConfig.Fan = 42;
            await profiles.InsertAsync(linear);
            await profiles.SaveAsync();

            // The new profile gets image parameters, a placer position, one time zone and one user
            // before insert; a later test shows that a profile with only a name is refused.
            var profile = new PridanexProfileEntity { ProfileName = "BGA 256", BoardName = "Board", ComponentName = "BGA" };
            profile.ImageProcessingParameter = new CalnoMexParametersEntity(profile.ID);
            profile.PlacerPosition = new PridanexPlacerPositionEntity(profile.ID) { PlacerPosZ = 12 };
            profile.InsertTimeZone(new PridanexTimeZoneEntity { TimeZoneName = "T1", TimeZoneNumber = 1, Temperature = 180, TimeValue = 60, HeaterConfig = new PridanexHeaterConfigEntity() });
            profile.InsertUser((await Fresh().UserRepository.GetUserByUserNameAsync("Admin")).ID);
            await profiles.InsertAsync(profile);
            await profiles.SaveAsync();

            var reread = Fresh().ProfileRepository;
            // Finds the changed zone by ID, so the check does not depend on the order zones come
            // back in.
            var zone = (await reread.GetProfileAsync(linear.ID)).TimeZones.Single(t => t.ID == linear.TimeZones[2].ID);
            Assert.Equal(199, zone.Temperature);
            Assert.Equal(42, zone.HeaterConfig.Fan);
            // The synchronous GetProfile sees the same stored data as the async reads.
            var stored = reread.GetProfile(profile.ID);
            Assert.Equal(180, stored.TimeZones.Single().Temperature);
            Assert.Equal(12, stored.PlacerPosition.PlacerPosZ);
            // The user linked at insert finds the new profile among their profiles.
            Assert.Contains(await reread.GetAllProfilesOfUserAsync(stored.Users.Single()), p => p.ID == profile.ID);

            await reread.RemoveAsync(stored);
            await reread.SaveAsync();
            Assert.Null(Fresh().ProfileRepository.GetProfile(profile.ID));
        }

        [Fact]
        public async Task ArchivesAreStoredAndFoundByTrackingIdAndTime()
        {
            var archives = Fresh().ArchiveRepository;
            var first = new PridanexArchiveEntity { TrackingID = "9", SerializedProfile = "<Profile/>", CreationDate = new DateTime(2017, 3, 31), BoardName = "B1" };
            var second = new PridanexArchiveEntity { TrackingID = "10", SerializedProfile = "<Profile/>", CreationDate = new DateTime(2017, 4, 2) };
            await archives.InsertAsync(first);
            await archives.InsertAsync(second);
            await archives.SaveAsync();

            archives = Fresh().ArchiveRepository;
            Assert.Equal("B1", (await archives.GetArchiveAsync(first.ID)).BoardName);
            Assert.Equal(second.ID, (await archives.GetArchivesByTrackingIDAsync("10")).Single().ID);
            // A whitespace-only tracking ID finds nothing.
            Assert.Empty(await archives.GetArchivesByTrackingIDAsync(" "));
            // "9" and not "10": tracking IDs are compared as text, where "9" sorts after "10".
            Assert.Equal("9", await archives.GetHighestTrackingIdAsync());
            // A range that ends on the first archive's day still includes it, so the end bound is
            // inclusive; the second archive falls outside the range.
            Assert.Equal(first.ID, (await archives.GetArchiveByTimeSpanAsync(new DateTime(2017, 3, 1), new DateTime(2017, 3, 31))).Single().ID);
            // From the first archive's day to the second's counts both archives, so both bounds
            // are inclusive.
            Assert.Equal(2, await archives.GetArchiveCountAsync(new DateTime(2017, 3, 31), new DateTime(2017, 4, 2)));

            // Only the first archive is removed; the second stays in the shared database.
            await archives.RemoveAsync(first.ID);
            await archives.SaveAsync();
            Assert.Null(await Fresh().ArchiveRepository.GetArchiveAsync(first.ID));
        }

        [Fact]
        public void GeneralDataIsStoredUpdatedAndRemovedByKey()
        {
            var data = Fresh().GeneralDataRepository;
            // General data is keyed by a string Key and stored together with the value's type
            // name.
            var entity = new PridanexGeneralDataEntity { Key = "LastUser", StringValue = "anna", DataType = "System.String" };
            Assert.True(data.Insert(entity));
            data.Save();

            data = Fresh().GeneralDataRepository;
            // GetData looks up either by key or by ID; this test uses both.
            var stored = data.GetData("LastUser");
            Assert.Equal(entity.ID, stored.ID);
            stored.StringValue = "ben";
            // Inserting an entity that already exists saves the changed value, as the read by ID
            // shows.
            Assert.True(data.Insert(stored));
            data.Save();
            Assert.Equal("ben", Fresh().GeneralDataRepository.GetData(entity.ID).StringValue);

            data.Remove(entity.ID);
            data.Save();
            Assert.Null(Fresh().GeneralDataRepository.GetData("LastUser"));
            // An entity with no key or value is refused with false rather than an exception.
            Assert.False(data.Insert(new PridanexGeneralDataEntity()));
        }

        [Fact]
        public async Task ErrorLogsOfADeviceComeActiveFirstAndNewestFirst()
        {
            // A new device GUID keeps these logs apart from any others in the shared database.
            var device = Guid.NewGuid();
            var errors = Fresh().ErrorLogRepository;
            var old = new PridanexErrorLogEntity { DeviceId = device, SourceId = Guid.NewGuid(), Error = PridanexFwErrorNumber.SystemParameter, ErrorOccuredTime = new DateTime(2017, 5, 1), IsActive = true };
            var newer = new PridanexErrorLogEntity { DeviceId = device, SourceId = Guid.NewGuid(), ErrorOccuredTime = new DateTime(2017, 5, 2), IsActive = true };
            // Inactive but the latest, and sharing old's SourceId; it checks that active logs come
            // before later inactive ones.
            var gone = new PridanexErrorLogEntity { DeviceId = device, SourceId = old.SourceId, ErrorOccuredTime = new DateTime(2017, 5, 3) };
            await errors.InsertErrorLogsAsync(new List<IPridanexErrorLogEntity> { old, newer, gone });
            await errors.SaveAsync();

            errors = Fresh().ErrorLogRepository;
            Assert.True(await errors.ErrorExistsAsync(old.ID));
            Assert.False(await errors.ErrorExistsAsync(Guid.NewGuid()));
            Assert.Equal(PridanexFwErrorNumber.SystemParameter, (await errors.GetErrorLogAsync(old.ID)).Error);
            // Expected order: newer (active, later), then old (active, earlier), then gone
            // (inactive, though the latest).
            Assert.Equal(new[] { newer.ID, old.ID, gone.ID }, errors.TakeErrorLogsOfDevice(device, 10).Select(e => e.ID));
            // The count is applied after sorting, so 1 yields only the newest active log.
            Assert.Equal(new[] { newer.ID }, errors.TakeErrorLogsOfDevice(device, 1).Select(e => e.ID));
            Assert.Equal(2, errors.GetAllActiveErrorsOfDevice(device).Count);
            // Board lookup goes by SourceId; old and gone share one, giving two logs.
            Assert.Equal(2, (await errors.GetAllErrorLogsOfBoardAsync(old.SourceId)).Count);
            Assert.Equal(3, (await errors.GetAllErrorLogsOfDeviceAsync(device)).Count);
        }

        [Fact]
        public async Task RolesAreStoredWithTheirPermissions()
        {
            var roles = Fresh().RoleRepository;
            // EditUser comes from the seed data, and the new role links that existing permission.
            var editUser = (await roles.GetAllPermissionsAsync()).Single(p => p.PermissionName == "EditUser");
            var role = new PridanexRoleEntity { RoleName = "Service" };
            role.InsertPermission(editUser);
            await roles.InsertRoleAsync(role);
            await roles.SaveAsync();

            roles = Fresh().RoleRepository;
            // Read back through a fresh unit of work, the role has exactly that one permission.
            Assert.Equal(new[] { editUser.ID }, (await roles.GetRoleAsync(role.ID)).Permissions.Select(p => p.ID));
            Assert.Contains(await roles.GetAllRolesAsync(), r => r.RoleName == "Service");
            await roles.RemoveRoleAsync(role.ID);
            await roles.SaveAsync();
            Assert.Null(await Fresh().RoleRepository.GetRoleAsync("Service"));
        }

        [Fact]
        public async Task InvalidDataIsRejectedBeforeAnythingIsStaged()
        {
            var uow = Fresh();
            // User, profile and error log inputs raise the framework's own exception type, while
            // archive and role inputs raise System.IO's InvalidDataException.
            await Assert.ThrowsAsync<PridanexInvalidDataException>(() => uow.UserRepository.InsertAsync(new PridanexUserEntity { UserName = "x" }));
            await Assert.ThrowsAsync<PridanexInvalidDataException>(() => uow.ProfileRepository.InsertAsync(new PridanexProfileEntity { ProfileName = "x" }));
            await Assert.ThrowsAsync<PridanexInvalidDataException>(() => uow.ErrorLogRepository.InsertErrorLogAsync(new PridanexErrorLogEntity(Guid.Empty)));
            await Assert.ThrowsAsync<InvalidDataException>(() => uow.ArchiveRepository.InsertAsync(new PridanexArchiveEntity()));
            await Assert.ThrowsAsync<InvalidDataException>(() => uow.RoleRepository.InsertRoleAsync(new PridanexRoleEntity()));

            // An empty GUID as ID raises ArgumentNullException on lookups and on profile removal.
            await Assert.ThrowsAsync<ArgumentNullException>(() => uow.UserRepository.GetUserAsync(Guid.Empty));
            await Assert.ThrowsAsync<ArgumentNullException>(() => uow.ArchiveRepository.GetArchiveAsync(Guid.Empty));
            await Assert.ThrowsAsync<ArgumentNullException>(() => uow.ErrorLogRepository.GetErrorLogAsync(Guid.Empty));
            await Assert.ThrowsAsync<ArgumentNullException>(() => uow.ProfileRepository.RemoveAsync(Guid.Empty));
        }

        [Fact]
        public async Task UserWithAnUnknownRoleIsNotStored()
        {
            var unknown = Guid.NewGuid();
            var user = new PridanexUserEntity { UserName = "carl", Password = "hash", FirstName = "Carl", LastName = "Muster" };
            // A role GUID that exists nowhere in the database.
            user.InsertRole(unknown);
            var uow = Fresh();

            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => uow.UserRepository.InsertAsync(user));
            // The exception carries the unknown role ID under the key "ID".
            Assert.Equal(unknown, error.Data["ID"]);
            // Saving afterwards stores nothing, so the failed insert left nothing staged.
            await uow.UserRepository.SaveAsync();
            Assert.Null(await Fresh().UserRepository.GetUserByUserNameAsync("carl"));
        }

        [Fact]
        public async Task ErrorLogAccessOnAClosedContextRaisesDatabaseAccessException()
        {
            var uow = Fresh();
            // Reaches the private error log context by its field name; if that field is renamed in
            // UnitOfWork, GetField returns null and this test fails.
            var context = (IDisposable)typeof(UnitOfWork).GetField("_errorLogDataContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(uow);
            context.Dispose();

            // Both a read and an insert on the disposed context surface as
            // DatabaseAccessException.
            await Assert.ThrowsAsync<DatabaseAccessException>(() => uow.ErrorLogRepository.GetErrorLogAsync(Guid.NewGuid()));
            await Assert.ThrowsAsync<DatabaseAccessException>(() => uow.ErrorLogRepository.InsertErrorLogAsync(new PridanexErrorLogEntity()));
        }

        /// <summary>
        /// In-memory settings. Values is what GetSetting returns, while Saved holds only what
        /// SaveSetting received, so tests can tell read settings from saved ones.
        /// </summary>
        private class Settings : IPridanexSettingManager
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly Dictionary<string, object> Saved = new Dictionary<string, object>();

            public void DeleteSetting(string key) => Values.Remove(key);

            /// <summary>
            /// A missing key gives null.
            /// </summary>
            public object GetSetting(string key) => Values.TryGetValue(key, out var value) ? value : null;

            public bool SaveSetting(string key, object settings, bool saveInDb = true)
            {
                // Writes both dictionaries, so a saved setting is also what later reads return;
                // saveInDb is ignored and the call always reports success.
                Values[key] = Saved[key] = settings;
                return true;
            }
        }

        /// <summary>
        /// Counts database prompts and lets a test run code at each one. Every other dialog throws,
        /// so an unexpected dialog fails the test.
        /// </summary>
        private class Dialogs : IDialogService
        {
            public int Shown;
            /// <summary>
            /// Runs after the count goes up; by default it does nothing.
            /// </summary>
            public Action OnShow = () => { };

            public bool? ShowDatabaseInformationViewModel()
            {
                Shown++;
                OnShow();
                // Always reports that the user confirmed the prompt.
                return true;
            }

            public bool ShowConfirmationViewModel(string titleKey, string messageKey, string confirmButtonTextKey = "", string cancelButtonTextKey = "") => throw new NotSupportedException();
            public void ShowErrorDialog(string title, string message) => throw new NotSupportedException();
            public void ShowModalStandardWindowViewModel(object viewModel, string titleKey) => throw new NotSupportedException();
            public void ShowSpecialViewModel(object viewModel) => throw new NotSupportedException();
            public void ShowSystemStatusWindow() => throw new NotSupportedException();
            public void ShowWarningViewModel(string titleKey, string messageKey) => throw new NotSupportedException();
        }
    }
}
