using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities;
using SqlServerStandIn;
using Xunit;
using Database = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Database;
using TimeZone = Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Entities.TimeZone;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free port of 127.0.0.1, in its own AppDomain (that domain does
    /// not shadow-copy, so SQLite finds its native library). The first context made with the
    /// connection string (built as 025's DatabaseConnectionData builds it) creates the database
    /// through the migrations and seeds it.
    /// </summary>
    public sealed class DataAccessEntityFrameworkFixture : IDisposable
    {
        public readonly AppDomain SqlDomain;
        public readonly string ConnectionString;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "hrsoft2-ef-" + Guid.NewGuid().ToString("N"));

        public DataAccessEntityFrameworkFixture()
        {
            SqlDomain = AppDomain.CreateDomain("SqlServerStandIn", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            SqlDomain.SetData("folder", Folder);
            SqlDomain.DoCallBack(DataAccessEntityFrameworkSqlServer.Start);
            ConnectionString = new SqlConnectionStringBuilder
            {
                Password = "x",
                UserID = "sa",
                DataSource = "127.0.0.1," + SqlDomain.GetData("port"),
                InitialCatalog = "HRSoft2",
                IntegratedSecurity = false
            }.ToString();
            using (var context = new Database(ConnectionString))
            {
                context.Database.Initialize(false);
            }
        }

        public void Dispose()
        {
            SqlDomain.DoCallBack(DataAccessEntityFrameworkSqlServer.Stop);
            AppDomain.Unload(SqlDomain);
            Directory.Delete(Folder, true);
        }
    }

    public static class DataAccessEntityFrameworkSqlServer
    {
        private static TdsServer _server;

        public static void Start()
        {
            _server = TdsServer.Start(0, (string)AppDomain.CurrentDomain.GetData("folder"), false);
            AppDomain.CurrentDomain.SetData("port", _server.Port);
        }

        public static void Stop()
        {
            _server.Stop();
        }
    }

    public class DataAccessEntityFrameworkTests : IClassFixture<DataAccessEntityFrameworkFixture>
    {
        private readonly DataAccessEntityFrameworkFixture _db;

        public DataAccessEntityFrameworkTests(DataAccessEntityFrameworkFixture db)
        {
            _db = db;
        }

        /// <summary>The part's migrations configuration (internal, found as EF finds it) on a context of the connection string.</summary>
        private DbMigrator Migrator(Database context)
        {
            var type = typeof(Database).Assembly.GetType("Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework.Migrations.Configuration");
            return new DbMigrator((DbMigrationsConfiguration)Activator.CreateInstance(type, true), context);
        }

        [Fact]
        public void FreshDatabaseIsMigratedAndSeeded()
        {
            using (var context = new Database(_db.ConnectionString))
            {
                var migrator = Migrator(context);
                Assert.Equal(6, migrator.GetDatabaseMigrations().Count());
                Assert.Empty(migrator.GetPendingMigrations());
                Assert.True(context.Database.CompatibleWithModel(true));

                var admin = context.Users.Include(u => u.Roles.Select(r => r.Permissions)).Single(u => u.Username == "Admin");
                var role = admin.Roles.Single();
                Assert.Equal("Administrator", role.RoleName);
                Assert.Equal(new[] { "EditUser", "ManualModeToolbar", "ProfileManagement" }, role.Permissions.Select(p => p.PermissionName).OrderBy(n => n));
                var worker = context.Users.Include(u => u.Roles).Single(u => u.Username == "StandardUser");
                Assert.Equal("DefaultUser", worker.Roles.Single().RoleName);

                Assert.Equal(3, context.Profiles.Count(p => p.ProfileType == (byte)ProfileType.Profile));
                Assert.Equal(8, context.Profiles.Count(p => p.ProfileType == (byte)ProfileType.Template));
                var linear = context.Profiles.Include(p => p.TimeZones.Select(t => t.HeaterConfig)).Include(p => p.Users)
                    .Include(p => p.PlacerPosition).Include(p => p.ImageProcessingParameter)
                    .Single(p => p.ProfileName == "LF basic – linear");
                Assert.Equal(7, linear.TimeZones.Count);
                Assert.Single(linear.TimeZones.Select(t => t.HeaterConfigID).Distinct());
                Assert.Equal("Admin", linear.Users.Single().Username);
                Assert.NotNull(linear.PlacerPosition);
                Assert.Equal(111, linear.ImageProcessingParameter.ThreshouldGreenLowerBoundary);
            }
        }

        [Fact]
        public void MigrationsGiveThePasswordRoomForTheStoredHash()
        {
            using (var context = new Database(_db.ConnectionString))
            {
                var script = new MigratorScriptingDecorator(Migrator(context)).ScriptUpdate(DbMigrator.InitialDatabase, null);

                Assert.Contains("[Password] [nvarchar](100) NOT NULL", script);
            }
        }

        [Fact]
        public void MainEntitiesRoundTrip()
        {
            string hash;
            using (var sha = new SHA512CryptoServiceProvider())
            {
                hash = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes("geheim")));
            }
            var userId = Guid.NewGuid();
            var profileId = Guid.NewGuid();
            var deviceId = Guid.NewGuid();

            using (var context = new Database(_db.ConnectionString))
            {
                var user = new User { UserID = userId, Username = "anna", FirstName = "Anna", LastName = "Muster", Password = hash, RememberMe = true };
                user.UserSettings.Add(new UserSetting { SettingsID = Guid.NewGuid(), UserID = userId, Key = "Language", StringValue = "de-DE" });
                user.Roles.Add(context.Roles.Single(r => r.RoleName == "DefaultUser"));
                context.Users.Add(user);

                var heater = new HeaterConfig { HeaterConfigID = Guid.NewGuid(), Fan = 200, BottomBoostZone2 = 70, IREnabled = true };
                var profile = new Profile { ProfileID = profileId, ProfileName = "BGA 256", ProfileType = (byte)ProfileType.Profile, ComponentSupplyType = 2, TemperaturLiquid = 217 };
                profile.TimeZones.Add(new TimeZone { TimeZoneID = Guid.NewGuid(), ProfileID = profileId, TimeZoneName = "T1", TimeZoneNumber = 1, Temperature = 180, TimeValue = 60, HeaterConfig = heater });
                profile.PlacerPosition = new PlacerPosition { PlacerPosID = profileId, PlacerPosZ = 12, PlacerPosX = null, Profile = profile };
                profile.ImageProcessingParameter = new ImageProcessingParameter { ImageProcessingParametersID = profileId, ShowOverlap = true, SplitOpticTop = 5, Profile = profile };
                profile.Documents.Add(new Document { DocumentID = Guid.NewGuid(), ProfileID = profileId, DocumentType = "pdf", Document1 = new byte[] { 1, 2, 3 } });
                profile.Users.Add(user);
                context.Profiles.Add(profile);

                context.Archives.Add(new Archive { ArchiveID = Guid.NewGuid(), UserID = userId, TrackingID = "4711", CreationDate = new DateTime(2017, 5, 3), SerializedProfile = "<Profile/>", SerializedProfileID = profileId });
                context.ErrorLogs.Add(new ErrorLog { ErrorLogID = Guid.NewGuid(), DeviceID = deviceId, SourceID = Guid.NewGuid(), Error = PridanexFwErrorNumber.SystemParameter, ErrorSource = PridanexErrorSourceType.TopHeater, ErrorOccuredTime = new DateTime(2017, 5, 3, 10, 0, 0), IsActive = true });
                context.GeneralData.Add(new GeneralData { GeneralDataID = Guid.NewGuid(), Key = "LastUser", StringValue = "anna", CreationTime = new DateTime(2017, 5, 3) });
                context.SaveChanges();
            }

            using (var context = new Database(_db.ConnectionString))
            {
                var user = context.Users.Include(u => u.UserSettings).Include(u => u.Roles).Include(u => u.Profiles).Include(u => u.Archives).Single(u => u.UserID == userId);
                Assert.Equal(hash, user.Password);
                Assert.True(user.RememberMe);
                Assert.Equal("de-DE", user.UserSettings.Single().StringValue);
                Assert.Equal("DefaultUser", user.Roles.Single().RoleName);
                Assert.Equal("4711", user.Archives.Single().TrackingID);

                var profile = context.Profiles.Include(p => p.TimeZones.Select(t => t.HeaterConfig)).Include(p => p.Documents)
                    .Include(p => p.PlacerPosition).Include(p => p.ImageProcessingParameter).Single(p => p.ProfileID == profileId);
                Assert.Equal(profileId, user.Profiles.Single().ProfileID);
                Assert.Equal(2, profile.ComponentSupplyType);
                var zone = profile.TimeZones.Single();
                Assert.Equal(180, zone.Temperature);
                Assert.Equal(200, zone.HeaterConfig.Fan);
                Assert.Equal(70, zone.HeaterConfig.BottomBoostZone2);
                Assert.Equal(12, profile.PlacerPosition.PlacerPosZ);
                Assert.Null(profile.PlacerPosition.PlacerPosX);
                Assert.True(profile.ImageProcessingParameter.ShowOverlap);
                Assert.Equal(new byte[] { 1, 2, 3 }, profile.Documents.Single().Document1);

                var error = context.ErrorLogs.Single(e => e.DeviceID == deviceId);
                Assert.Equal(PridanexFwErrorNumber.SystemParameter, error.Error);
                Assert.Equal(PridanexErrorSourceType.TopHeater, error.ErrorSource);
                Assert.Equal("anna", context.GeneralData.Single(g => g.Key == "LastUser").StringValue);

                // Deleting the profile takes its zones, placer position, image parameters and documents with it.
                context.Profiles.Remove(profile);
                context.SaveChanges();
                Assert.False(context.TimeZones.Any(t => t.ProfileID == profileId));
                Assert.False(context.PlacerPositions.Any(p => p.PlacerPosID == profileId));
                Assert.False(context.Documents.Any(d => d.ProfileID == profileId));
            }
        }

        [Fact]
        public void UpdateSeedRewritesOldDataContractNamespacesOfArchives()
        {
            var archiveId = Guid.NewGuid();
            using (var context = new Database(_db.ConnectionString))
            {
                context.Archives.Add(new Archive
                {
                    ArchiveID = archiveId, TrackingID = "old", CreationDate = DateTime.Now, SerializedProfileID = Guid.NewGuid(),
                    SerializedProfile = "<a xmlns=\"http://schemas.datacontract.org/2004/07/Pridanex.HRSoft.Framework.Entities\"><Step>BeforeSolderInspection</Step></a>"
                });
                context.SaveChanges();
            }

            using (var context = new Database(_db.ConnectionString))
            {
                Migrator(context).Update();
            }

            using (var context = new Database(_db.ConnectionString))
            {
                Assert.Equal("<a xmlns=\"http://schemas.datacontract.org/2004/07/Pridanex.HRSoft.Framework.Common.Entities\"><Step>PreSolderingInspection</Step></a>",
                    context.Archives.Single(a => a.ArchiveID == archiveId).SerializedProfile);
            }
        }

        [Fact]
        public void SeededDoubleBentProfileNumbersEachZoneOnce()
        {
            using (var context = new Database(_db.ConnectionString))
            {
                var profile = context.Profiles.Include(p => p.TimeZones).Single(p => p.ProfileName == "Basic LF - Double Bent");
                Assert.Equal(Enumerable.Range(0, 9), profile.TimeZones.Select(t => t.TimeZoneNumber).OrderBy(n => n));
            }
        }
    }
}
