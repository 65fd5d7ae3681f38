using System;
using System.Data.SqlClient;
using System.IO;
using System.Net.Sockets;
using System.ServiceProcess;
using LanreRia.DataObjects;
using Pridanex.Database.Client;
using Pridanex.DBHost.Service;
using SqlServerStandIn;
using Xunit;

namespace DBHost.Tests
{
    /// <summary>
    /// Runs the DB host service in its own AppDomain with the service's shipped config
    /// (Pridanex.DBHost.Service.exe.config), driven as the service control manager drives it, and
    /// beside it a SQL Server stand-in on a free port of 127.0.0.1 (that domain does not shadow-copy,
    /// so SQLite finds its native library).
    /// </summary>
    public sealed class DBHostFixture : IDisposable
    {
        public readonly AppDomain Domain;
        public readonly string SqlServer;
        public readonly string SqlData = Path.Combine(Path.GetTempPath(), "dbhost-" + Guid.NewGuid().ToString("N"));

        public DBHostFixture()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            Domain = AppDomain.CreateDomain("PridanexDAService", null, new AppDomainSetup
            {
                ApplicationBase = dir,
                ConfigurationFile = Path.Combine(dir, "Pridanex.DBHost.Service.exe.config")
            });
            Domain.SetData("sqlData", SqlData);
            Domain.DoCallBack(SqlInDomain.Start);
            SqlServer = "127.0.0.1," + Domain.GetData("sqlPort");
            Domain.DoCallBack(ServiceInDomain.Start);
        }

        public void Dispose()
        {
            // The client's channel is closed while the service still listens, as a client does
            // before its host goes away.
            ZaldeTo.Instance.CloseConnection();
            Domain.DoCallBack(ServiceInDomain.Stop);
            Domain.DoCallBack(SqlInDomain.Stop);
            AppDomain.Unload(Domain);
            Directory.Delete(SqlData, true);
        }
    }

    public static class SqlInDomain
    {
        private static TdsServer _sql;

        public static void Start()
        {
            _sql = TdsServer.Start(0, (string)AppDomain.CurrentDomain.GetData("sqlData"), false);
            AppDomain.CurrentDomain.SetData("sqlPort", _sql.Port);
        }

        public static void Stop()
        {
            _sql.Stop();
        }
    }

    /// <summary>The service as the service control manager sees it; lives in the fixture's domain.</summary>
    public class ServiceInDomain : PridanexDBHostService
    {
        private static ServiceInDomain _service;

        public static void Start()
        {
            _service = new ServiceInDomain();
            _service.OnStart(new string[0]);
        }

        public static void Stop()
        {
            _service.OnStop();
        }

        public static void Suspend()
        {
            _service.OnPowerEvent(PowerBroadcastStatus.Suspend);
        }

        public static void Resume()
        {
            _service.OnPowerEvent(PowerBroadcastStatus.ResumeSuspend);
        }
    }

    public class DBHostServiceTests : IClassFixture<DBHostFixture>
    {
        private readonly DBHostFixture _host;

        public DBHostServiceTests(DBHostFixture host)
        {
            _host = host;
        }

        private static bool Listens()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", 8041);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>Connects 029's client the way it connects by default and points the service at the stand-in.</summary>
        private ZaldeTo Connect()
        {
            var client = ZaldeTo.Instance;
            Assert.True(client.CreateDefaultConnection());
            client.InitializeConnectionEx(_host.SqlServer, "PridanexHrData", "sa", "pridanex", false);
            if (!client.CheckDatabaseExist())
            {
                Assert.True(client.CreateNewSqlDatabase(_host.SqlData));
            }
            Assert.True(client.CreateMissingTables());
            return client;
        }

        [Fact]
        public void ServiceStoresUserAndProfilAndRefusesUnknownUser()
        {
            var client = Connect();
            Assert.True(client.CheckDatabaseExist());

            var name = "anna-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var userId = client.AddNewUser(0, new AppUser { sUserName = name, sPassword = "geheim", nUserGroup = 1 });
            Assert.NotEqual(0u, userId);
            var user = client.GetUserByCredentials(0, name, "geheim");
            Assert.Equal(userId, user.nUserId);
            Assert.True(client.LoggInUser(0, userId));
            Assert.Null(client.GetUserByCredentials(0, "nobody-" + name, "geheim"));

            Assert.Equal(1, client.GetRootUserNodesCount(userId, false));
            var userNode = uint.Parse(client.GetUserNodeByIndex(0).Split('|')[0]);
            var profilId = client.InsertNewProfil(0, new ProfilDataObj { Guid = Guid.NewGuid().ToString(), sProfilName = "BGA 256", sBoardName = "B1", nTemp1 = 215 }, userNode);
            Assert.NotEqual(0u, profilId);

            var profil = client.GetProfilById(0, profilId);
            Assert.Equal("BGA 256", profil.sProfilName);
            Assert.Equal("B1", profil.sBoardName);
            Assert.Equal(215u, profil.nTemp1);
        }

        [Fact]
        public void ProfilThatCannotBeHungIntoTheTreeIsNotReportedAsStored()
        {
            var client = Connect();
            var profilId = client.InsertNewProfil(0, new ProfilDataObj { Guid = Guid.NewGuid().ToString(), sProfilName = "SOIC 8" }, 0);
            Assert.Equal(0u, profilId);
        }

        [Fact]
        public void UserWithoutTreeNodeSeesNoOtherUsersProfils()
        {
            var client = Connect();
            var userId = client.AddNewUser(0, new AppUser { sUserName = "carl-" + Guid.NewGuid().ToString("N").Substring(0, 8), sPassword = "geheim", nUserGroup = 1 });
            Assert.Equal(1, client.GetRootUserNodesCount(userId, false));
            var userNode = uint.Parse(client.GetUserNodeByIndex(0).Split('|')[0]);
            var profilId = client.InsertNewProfil(0, new ProfilDataObj { Guid = Guid.NewGuid().ToString(), sProfilName = "TSSOP 20" }, userNode);
            Assert.NotEqual(0u, profilId);
            Assert.Contains(profilId.ToString(), client.GetUserSolderProfilFilter(userId).Split(','));

            Assert.Equal("0", client.GetUserSolderProfilFilter(999999u));
        }

        [Fact]
        public void SettingWrittenByCodeReadsBack()
        {
            var client = Connect();
            var code = Guid.NewGuid().ToString("N").Substring(0, 3);

            Assert.True(client.WriteSettingsByCode(0, new SettingsObj { SettingCode = code, Setting0 = "Deutsch", Setting11 = "1" }));
            Assert.Equal("Deutsch", client.GetSettingsFromCode(0, code).Setting0);
            Assert.True(client.WriteSettingsByCode(0, new SettingsObj { SettingCode = code, Setting0 = "English", Setting11 = "2" }));
            var setting = client.GetSettingsFromCode(0, code);
            Assert.Equal("English", setting.Setting0);
            Assert.Equal("2", setting.Setting11);
        }

        [Fact]
        public void UpdatedPrintPositionReadsBackWithTheProfil()
        {
            var client = Connect();
            var userId = client.AddNewUser(0, new AppUser { sUserName = "bert-" + Guid.NewGuid().ToString("N").Substring(0, 8), sPassword = "geheim", nUserGroup = 1 });
            Assert.Equal(1, client.GetRootUserNodesCount(userId, false));
            var userNode = uint.Parse(client.GetUserNodeByIndex(0).Split('|')[0]);
            var profilId = client.InsertNewProfil(0, new ProfilDataObj { Guid = Guid.NewGuid().ToString(), sProfilName = "QFN 48", nSynchronisation = 3 }, userNode);

            Assert.True(client.UpdatePrintPosition(0, profilId, 120, -35));
            var profil = client.GetProfilById(0, profilId);
            Assert.Equal("120", profil.sPrintPosX);
            Assert.Equal("-35", profil.sPrintPosY);
            Assert.Equal(3u, profil.nSynchronisation);
        }

        [Fact]
        public void ScriptWithGoInsideAValueImports()
        {
            var client = Connect();
            var code = Guid.NewGuid().ToString("N").Substring(0, 3);
            var script = Path.Combine(_host.SqlData, "import-" + code + ".sql");
            File.WriteAllText(script, "INSERT INTO T_PRO_Settings (C000, C001, C002) VALUES (9001, '" + code + "', 'GOOD ONE')\r\nGO\r\n" +
                                      "UPDATE T_PRO_Settings SET C003 = 'ALGOL' WHERE C001 = '" + code + "'\r\n  go \r\n");

            Assert.True(client.StartDataImport(script));
            var setting = client.GetSettingsFromCode(0, code);
            Assert.Equal("GOOD ONE", setting.Setting0);
            Assert.Equal("ALGOL", setting.Setting1);
        }

        [Fact]
        public void SuspendClosesTheEndpointAndResumeReopensIt()
        {
            Assert.True(Listens());
            _host.Domain.DoCallBack(ServiceInDomain.Suspend);
            Assert.False(Listens());
            _host.Domain.DoCallBack(ServiceInDomain.Resume);
            Assert.True(Listens());
        }

        [Fact]
        public void PasswordLoginIsDefinedOnlyWithAConfiguredPassword()
        {
            var client = Connect();
            Assert.True(client.DefinePasswordLogin());
            Assert.True(client.ChangeToPasswordLogin());

            client.InitializeConnectionEx(_host.SqlServer, "PridanexHrData", "sa", "", false);
            Assert.False(client.DefinePasswordLogin());
        }

        [Fact]
        public void ImplProfilTableUpdatedPrintPositionReadsBackWithTheProfil()
        {
            var client = Connect();
            var userId = client.AddNewUser(0, new AppUser { sUserName = "carl-" + Guid.NewGuid().ToString("N").Substring(0, 8), sPassword = "geheim", nUserGroup = 1 });
            Assert.Equal(1, client.GetRootUserNodesCount(userId, false));
            var userNode = uint.Parse(client.GetUserNodeByIndex(0).Split('|')[0]);
            var profilId = client.InsertNewProfil(0, new ProfilDataObj { Guid = Guid.NewGuid().ToString(), sProfilName = "QFN 64", nSynchronisation = 3 }, userNode);

            var connection = new SqlConnectionStringBuilder { DataSource = _host.SqlServer, InitialCatalog = "PridanexHrData", UserID = "sa", Password = "pridanex" }.ToString();
            using (var sql = new SqlConnection(connection))
            {
                sql.Open();
                var trans = sql.BeginTransaction();
                var table = new Pridanex.WCF.Lib.Impl.Table.SolderProfilTable();
                Assert.True(table.UpdatePrintPosition(trans, profilId, 120, -35));
                var profil = new ProfilDataObj();
                Assert.True(table.GetProfilById(trans, profilId, ref profil));
                trans.Commit();
                Assert.Equal("120", profil.sPrintPosX);
                Assert.Equal("-35", profil.sPrintPosY);
            }
            Assert.Equal(3u, client.GetProfilById(0, profilId).nSynchronisation);
        }
    }
}
