using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using EvdeNo.SelreVan;
using EvdeNo.SelreVan.Interfaces;
using SqlServerStandIn;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free port of 127.0.0.1, in its own AppDomain (that domain does
    /// not shadow-copy, so SQLite finds its native library). The database is made and the data
    /// layer pointed at it as the HR600 program's database set-up does it (CreateNewSqlDatabase,
    /// CreateConnectionString, TryToConnect, SaveConnectionString), then SqlDataManager.Init builds
    /// the schema. The connection string is process-wide, so the classes with a fixture of their own
    /// on it run one after another (collection "SQL Server stand-in"): a class that ends stops its
    /// server while another may still be pointed at it.
    /// </summary>
    public sealed class SelreVanFixture : IDisposable
    {
        public readonly AppDomain SqlDomain;
        public readonly string Server;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "selrevan-" + Guid.NewGuid().ToString("N"));
        public readonly bool Initialized;

        public SelreVanFixture()
        {
            SqlDomain = AppDomain.CreateDomain("SqlServerStandIn", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            SqlDomain.SetData("folder", Folder);
            SqlDomain.DoCallBack(SelreVanSqlServer.Start);
            Server = "127.0.0.1," + SqlDomain.GetData("port");
            SqlDataManager.CreateNewSqlDatabase(SqlDataManager.CreateConnectionString(Server, "master", "sa", "pw", false), Folder, "PridanexHrData");
            var connectionString = SqlDataManager.CreateConnectionString(Server, "PridanexHrData", "sa", "pw", false);
            Assert.True(SqlDataManager.TryToConnect(connectionString));
            SqlDataManager.SaveConnectionString(connectionString);
            Initialized = SqlDataManager.Instance.Init();
        }

        public void Dispose()
        {
            SqlDomain.DoCallBack(SelreVanSqlServer.Stop);
            AppDomain.Unload(SqlDomain);
            Directory.Delete(Folder, true);
        }
    }

    public static class SelreVanSqlServer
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

    [Collection("SQL Server stand-in")]
    public class SelreVanTests : IClassFixture<SelreVanFixture>
    {
        private readonly SelreVanFixture _fixture;
        private readonly SqlDataManager _data = SqlDataManager.Instance;

        public SelreVanTests(SelreVanFixture fixture)
        {
            _fixture = fixture;
        }

        private IPridanexUser NewUser(string name)
        {
            var user = _data.NewUser;
            user.Name = name;
            user.Password = "pw";
            user.UserGroup = PridanexUserGroupType.PowerUser;
            user.DateCreate = new DateTime(2020, 1, 2);
            user.DateLastLock = new DateTime(2020, 1, 3);
            return user;
        }

        private IPridanexProfile NewProfile(string name)
        {
            var profile = _data.NewProfile;
            profile.Name = name;
            profile.TempInit = 120;
            profile.Temp3 = 245;
            for (var zone = 0; zone < 2; zone++)
            {
                var heater = _data.NewHeaterConfig;
                heater.Zone = zone;
                heater.FanSpeed = 40 + zone;
                heater.Profile = profile;
                if (zone == 0) profile.HeatertConfig1 = heater; else profile.HeatertConfig2 = heater;
            }
            return profile;
        }

        // ---- jobs ----

        [Fact]
        public void Init_CreatesTheSchemaAndCanRunAgain()
        {
            Assert.True(_fixture.Initialized);
            Assert.True(_data.Init());
            Assert.True(_data.IsInitialized);
            Assert.Contains(_fixture.Server, SqlDataManager.Connection.ConnectionString);
        }

        [Fact]
        public void Users_SaveFindUpdateDelete()
        {
            var user = NewUser("anna");
            Assert.True(_data.SaveData(user));
            var id = ((ISqlPridanexUser)user).Id;
            Assert.True(id > 0);

            var loaded = _data.GetUserByName("anna");
            Assert.Equal(PridanexUserGroupType.PowerUser, loaded.UserGroup);
            Assert.Contains(_data.AllPridanexUsers, u => u.Name == "anna");
            loaded.Description = "changed";
            Assert.True(_data.SaveData(loaded));
            Assert.Equal("changed", _data.GetUserByName("anna").Description);

            // A _ in the name is no wildcard: "anna_1" is found, not the earlier "annax1".
            Assert.True(_data.SaveData(NewUser("annax1")));
            Assert.True(_data.SaveData(NewUser("anna_1")));
            Assert.Equal("anna_1", _data.GetUserByName("anna_1").Name);

            Assert.True(_data.Delete(loaded));
            Assert.Null(_data.GetUserByName("anna"));
        }

        [Fact]
        public void Settings_SavedByCodeAndUpdatedInPlace()
        {
            var settings = _data.NewSettings;
            settings.Code = "LNG";
            settings.Value01 = "de";
            Assert.True(_data.SaveData(settings));

            var loaded = _data.GetSettingsByCode("LNG");
            loaded.Value01 = "en";
            Assert.True(_data.SaveData(loaded));

            Assert.Equal("en", _data.GetSettingsByCode("LNG").Value01);
            Assert.Equal(((ISqlPridanexSettings)settings).Id, ((ISqlPridanexSettings)loaded).Id);
        }

        [Fact]
        public void Profile_SavedWithHeaterConfigs_FoundByGuid_DeletedWithThem()
        {
            var profile = NewProfile("bga");
            Assert.True(_data.SaveData(profile));
            Assert.False(string.IsNullOrEmpty(profile.Guid));

            var loaded = _data.GetProfileByGuid(profile.Guid);
            Assert.Equal(245, loaded.Temp3);
            Assert.Equal(41, loaded.HeatertConfig2.FanSpeed);
            Assert.Null(loaded.HeatertConfig3);
            Assert.Contains(_data.AllPridanexHeaterConfigs, h => h.Profile != null && h.Profile.Guid == profile.Guid);

            Assert.True(_data.Delete(loaded));
            Assert.Null(_data.GetProfileByGuid(profile.Guid));
            Assert.DoesNotContain(_data.AllPridanexHeaterConfigs, h => ((ISqlPridanexHeaterConfig)h).Id == ((ISqlPridanexHeaterConfig)loaded.HeatertConfig1).Id);
        }

        [Fact]
        public void ProfileTree_ContainerWithProfileChildSavedAndDeleted()
        {
            var profile = NewProfile("tree-profile");
            Assert.True(_data.SaveData(profile));
            var folder = _data.NewProfileTreeNode;
            folder.NodeType = PridanexProfileTreeNodeType.ContainerNode;
            folder.Data = "Folder A";
            var leaf = _data.NewProfileTreeNode;
            leaf.NodeType = PridanexProfileTreeNodeType.ProfileNode;
            leaf.Data = profile;
            folder.ChildNodes.Add(leaf);

            Assert.True(_data.SaveData(folder));

            var nodes = _data.AllPridanexProfileTreeNodes;
            var savedFolder = nodes.Single(n => ((ISqlPridanexProfileTreeNode)n).Id == ((ISqlPridanexProfileTreeNode)folder).Id);
            Assert.Equal("Folder A", savedFolder.Data);
            var savedLeaf = nodes.Single(n => ((ISqlPridanexProfileTreeNode)n).Id == ((ISqlPridanexProfileTreeNode)leaf).Id);
            Assert.Equal(profile.Guid, ((IPridanexProfile)savedLeaf.Data).Guid);
            Assert.Equal(((ISqlPridanexProfileTreeNode)folder).Id, ((ISqlPridanexProfileTreeNode)savedLeaf.Parent).Id);

            // A copied folder is saved with a copy of its child under the copy.
            var copy = folder.Clone(_data);
            Assert.True(_data.SaveData(copy));
            var copiedLeaf = _data.AllPridanexProfileTreeNodes.Single(n => n.Parent != null && ((ISqlPridanexProfileTreeNode)n.Parent).Id == ((ISqlPridanexProfileTreeNode)copy).Id);
            Assert.Equal(profile.Guid, ((IPridanexProfile)copiedLeaf.Data).Guid);
            Assert.True(_data.Delete(copy));

            Assert.True(_data.Delete(folder));
            Assert.DoesNotContain(_data.AllPridanexProfileTreeNodes, n => ((ISqlPridanexProfileTreeNode)n).Id == ((ISqlPridanexProfileTreeNode)leaf).Id);
        }

        [Fact]
        public void Calibration_LastOneIsRead_ExistingOneCannotBeChanged()
        {
            var first = _data.NewCalibration;
            first.UserName = "op";
            first.TimeStamp = DateTime.Now;
            first.GainTe1 = 1.5;
            var second = _data.NewCalibration;
            second.UserName = "op";
            second.TimeStamp = DateTime.Now;
            second.GainTe1 = 2.5;

            Assert.True(_data.SaveData(first));
            Assert.True(_data.SaveData(second));

            Assert.Equal(2.5, _data.LastCalibration.GainTe1);
            Assert.Throws<NotImplementedException>(() => _data.SaveData(second));
        }

        [Fact]
        public void UpdateAllProfileCalibrationRanges_ResetsOnlyValuesOutOfRange_InProfilesAndTemplates()
        {
            var inRange = NewProfile("calibration-in-range");
            inRange.CalibrationValue = 105000;
            var tooHigh = NewProfile("calibration-too-high");
            tooHigh.CalibrationValue = 130000;
            Assert.True(_data.SaveData(inRange));
            Assert.True(_data.SaveData(tooHigh));
            Assert.True(_data.ExecuteSqlCommand(
                "INSERT INTO T_PRO_ProfilTemplate (C000,GUID,C001,C002,C003,C004,C005,C006,C007,C008,C009,C010,C011,C012,C013,C014,C015,C016,C017,C018,C019,C020,C021,C022,C023,C024,C025,C026,C027,C028,C029,C100,MaxTemperature,HeaterHeadId,ObjectLensId,PipetteId) " +
                "VALUES (910,'t-910','calibration-template','b','c',90000,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,'0','0',0,0,0,0,'de',0,0,0,0)", false));

            SqlDataManager.UpdateAllProfileCalibrationRanges();

            Assert.Equal(105000, _data.GetProfileByGuid(inRange.Guid).CalibrationValue);
            Assert.Equal(100000, _data.GetProfileByGuid(tooHigh.Guid).CalibrationValue);
            Assert.Equal(100000, _data.AllPridanexProfileTemplates.Single(t => t.Name == "calibration-template").CalibrationValue);
        }

        [Fact]
        public void Document_SavedWithItsBytes()
        {
            var document = _data.NewDocument;
            document.DocName = "image.png";
            document.DocType = PridanexDocumentType.Image;
            document.TimeStamp = DateTime.Now;
            document.Document = new MemoryStream(new byte[] { 1, 2, 3 });

            Assert.True(_data.SaveData(document));

            var loaded = _data.AllPridanexDocuments.Single(d => d.DocName == "image.png");
            var bytes = new MemoryStream();
            loaded.Document.CopyTo(bytes);
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes.ToArray());
        }

        [Fact]
        public void Archive_StoresACopyOfTheProfile()
        {
            var user = NewUser("archivist");
            var profile = NewProfile("archived");
            Assert.True(_data.SaveData(user));
            Assert.True(_data.SaveData(profile));
            var archive = _data.NewArchive;
            archive.User = user;
            archive.Profile = profile;
            archive.TrackingCode = "T-1";
            archive.ArchivDate = DateTime.Now;

            Assert.True(_data.SaveData(archive));

            Assert.IsAssignableFrom<IPridanexArchiveProfile>(archive.Profile);
            Assert.Contains(_data.AllPridanexArchiveProfiles, p => p.Name == "archived");
            Assert.Contains(_data.AllPridanexArchives, a => a.TrackingCode == "T-1");
        }

        [Fact]
        public void ExecuteSqlCommand_TransactionIsRolledBackOrCommitted()
        {
            Assert.True(_data.ExecuteSqlCommand("INSERT INTO T_PRO_Settings (C000, C001, C002) VALUES (900, 'RB', 'x')", true));
            _data.RollBackTransaction();
            Assert.Null(_data.GetSettingsByCode("RB"));

            Assert.True(_data.ExecuteSqlCommand("INSERT INTO T_PRO_Settings (C000, C001, C002) VALUES (901, 'CO', 'x')", true));
            _data.CommitTransaction();
            Assert.Equal("x", _data.GetSettingsByCode("CO").Value01);

            Assert.False(_data.ExecuteSqlCommand("INSERT INTO T_PRO_Missing VALUES (1)", false));
        }

        // ---- rules ----

        [Fact]
        public void SaveData_RefusesNullInvalidAndWriteProtectedData()
        {
            var nameless = _data.NewUser;
            var locked = NewProfile("locked");
            locked.WriteProtected = true;

            Assert.False(_data.SaveData((IPridanexUser)null));
            Assert.False(_data.SaveData(nameless));
            Assert.False(_data.SaveData(locked));
            Assert.False(_data.Delete(locked));
        }

        [Fact]
        public void CheckIfDublicateAllreadyExists_SameNameOtherIdOnly()
        {
            var user = NewUser("dupe");
            Assert.True(_data.SaveData(user));

            Assert.True(_data.CheckIfDublicateAllreadyExists(NewUser("dupe")));
            Assert.False(_data.CheckIfDublicateAllreadyExists(user));
            Assert.False(_data.CheckIfDublicateAllreadyExists(NewUser("unique")));
        }

        [Fact]
        public void TryToConnect_FailsWithoutServer()
        {
            Assert.ThrowsAny<SqlException>(() => SqlDataManager.TryToConnect(
                SqlDataManager.CreateConnectionString("127.0.0.1,1", "PridanexHrData", "sa", "pw", false) + ";Connect Timeout=2"));
        }
    }
}
