/*
 * Tests the WCF service library class without a reachable database server. They cover how it
 * builds connection strings, how it counts transaction ids, what each kind of operation returns
 * when no server answers, how tree node lists survive its stream format, and the SQL text the
 * table classes produce for plausibility checks and schema update steps. Most tests set the
 * NoServer connection string, so every call that needs a transaction fails quickly and the test
 * sees only the failure value. The last test reads the WCF contract description to check the
 * message actions the client sends.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using GarneVo.Basic;
using LanreRia;
using LanreRia.DataObjects;
using Pridanex.Service.WCFLib;
using Pridanex.WCF.Lib.Ado.Tabels;
using Pridanex.WCF.Lib.Interfaces;
using Xunit;

namespace DBHost.Tests
{
    public class WCFLibTests
    {
        // 127.0.0.1 port 1: nothing listens, so every transaction start fails at once
        private const string NoServer = "Data Source=127.0.0.1,1;Initial Catalog=PridanexHrData;User ID=u;Password=p;Connect Timeout=2";

        [Fact]
        public void InitializeWithoutConnectionUsesTheDefaultServerAndDatabase()
        {
            var service = new PridanexWCFLib();
            // With no connection set before, Initialize(null) falls back to the local default
            // instance with Windows login and the default catalog, as the asserts read them.
            service.Initialize(null);

            // Parsing the result with SqlConnectionStringBuilder compares values by key, so
            // neither the keyword order nor the spelling inside the string matters.
            var builder = new SqlConnectionStringBuilder(service.GetDatabaseConnection());
            Assert.Equal(@"localhost\sqlexpress2008", builder.DataSource);
            Assert.True(builder.IntegratedSecurity);
            Assert.Equal("PridanexHrData", builder.InitialCatalog);
        }

        [Fact]
        public void InitializeConnectionExChoosesWindowsOrPasswordLogin()
        {
            var service = new PridanexWCFLib();

            // The last argument false selects a login with user name and password; true, a few
            // lines below, selects integrated security and leaves the user id empty.
            service.InitializeConnectionEx("127.0.0.1,1433", "HrTest", "hr", "secret", false);
            var builder = new SqlConnectionStringBuilder(service.GetDatabaseConnection());
            Assert.Equal("127.0.0.1,1433", builder.DataSource);
            Assert.Equal("HrTest", builder.InitialCatalog);
            Assert.False(builder.IntegratedSecurity);
            Assert.Equal("hr", builder.UserID);
            Assert.Equal("secret", builder.Password);

            service.InitializeConnectionEx("127.0.0.1,1433", "HrTest", "hr", "secret", true);
            builder = new SqlConnectionStringBuilder(service.GetDatabaseConnection());
            Assert.True(builder.IntegratedSecurity);
            Assert.Equal(string.Empty, builder.UserID);

            // Initialize(null) afterwards keeps the server and database chosen last
            service.Initialize(null);
            builder = new SqlConnectionStringBuilder(service.GetDatabaseConnection());
            Assert.Equal("127.0.0.1,1433", builder.DataSource);
            Assert.Equal("HrTest", builder.InitialCatalog);
        }

        [Fact]
        public void TransactionIdsWithoutServerCannotBeCommittedOrRolledBack()
        {
            var service = new PridanexWCFLib();
            service.SetDatabaseConnection(NoServer);

            // Ids are handed out without touching the server, so they count up by one per call
            // even though nothing is listening.
            var first = service.GetNewTransactionId();
            var second = service.GetNewTransactionId();
            Assert.Equal(first + 1, second);
            // Neither issued id has a live transaction behind it, so commit and rollback both
            // return false; 9999, never issued, also gives false rather than an exception.
            Assert.False(service.CommitAndCloseTransactionId(first));
            Assert.False(service.RollbackAndCloseTransactionId(second));
            Assert.False(service.CommitAndCloseTransactionId(9999));

            // a new connection starts the ids again
            service.SetDatabaseConnection(NoServer);
            Assert.Equal(1, service.GetNewTransactionId());
        }

        [Fact]
        public void OperationsReportFailureWhenTheServerIsUnreachable()
        {
            var service = new PridanexWCFLib();
            service.SetDatabaseConnection(NoServer);

            // Each kind of operation has its own failure value: false for checks, null for objects
            // and streams, 0 for new ids, and an empty string for text.
            Assert.False(service.DoPlausibilityChecks());
            Assert.Null(service.GetUserById(0, 1));
            Assert.Equal(0u, service.AddNewUser(0, new AppUser { sUserName = "hr" }));
            Assert.Null(service.GetRootUserNodesAsStream(0, true));
            Assert.Null(service.GetArchivQueryResult("C000 > 0"));
            Assert.Equal(string.Empty, service.GetLastCalibrationSignature());
            Assert.False(service.HandleDefaultProfilImports("Deutsch"));
        }

        [Fact]
        public void DataImportAndImageInsertStopBeforeTheDatabaseOnEmptyOrMissingFiles()
        {
            var service = new PridanexWCFLib();
            service.SetDatabaseConnection(NoServer);
            // GetTempFileName creates an empty file; it serves as an empty script, and its name
            // plus ".missing" or ".png" as files that do not exist.
            var script = Path.GetTempFileName();
            try
            {
                Assert.False(service.StartDataImport(script));
                // A missing script is not caught inside StartDataImport, so FileNotFoundException
                // reaches the caller, while an empty script simply returns false.
                Assert.Throws<FileNotFoundException>(() => service.StartDataImport(script + ".missing"));
                Assert.Equal(0u, service.InsertNewImage(0, "top", script + ".png"));
                // none of the calls opened a transaction, so the next id is the first
                Assert.Equal(1, service.GetNewTransactionId());
            }
            finally
            {
                File.Delete(script);
            }
        }

        [Fact]
        public void TestStreamCarriesTreeNodeListForTheClient()
        {
            var service = new PridanexWCFLib();

            // Deserialize reads the stream in the same format that SerializeTo writes in the next
            // test.
            var nodes = service.GetTestStream().Deserialize<List<TreeNode>>();

            Assert.Equal(4, nodes.Count);
            // The four nodes come back in this exact order, with ids falling by a factor of ten.
            Assert.Equal(new uint[] { 1000, 100, 10, 1 }, nodes.Select(n => n.TreeNodeId));
            Assert.Equal(2000u, nodes[0].TreeNodeType);
            Assert.Equal(3000u, nodes[0].ObjectId);
        }

        [Fact]
        public void TreeNodeListSurvivesTheStreamFormatOfTheBranchOperations()
        {
            // In these constructor calls the second argument is read back as TreeNodeType and the
            // fourth as ParentId.
            var list = new List<TreeNode> { new TreeNode(7, 3, 12, 2, "Container A"), new TreeNode(8, 2, 40, 7, "Profil B") };
            var stream = new MemoryStream();
            list.SerializeTo(stream);
            // The rewind is needed because SerializeTo leaves the position at the end, where
            // reading would find no data.
            stream.Seek(0, SeekOrigin.Begin);

            var back = stream.Deserialize<List<TreeNode>>();

            Assert.Equal(new[] { "Container A", "Profil B" }, back.Select(n => n.Name));
            Assert.Equal(new uint[] { 2, 7 }, back.Select(n => n.ParentId));
            Assert.Equal(new uint[] { 3, 2 }, back.Select(n => n.TreeNodeType));
        }

        [Fact]
        public void PlausibilityStatementsResetCalibrationOutsideTheAllowedRange()
        {
            // The statement sets C004 to the default wherever it lies below the minimum or above
            // the maximum; the same tail is expected for both tables, and only the table name
            // differs.
            var expected = string.Format("Set C004 = {0} Where C004 < {1} or C004 > {2}",
                PridanexConstants.DefaultCalibrationValue, PridanexConstants.MinCalibrationValue, PridanexConstants.MaxCalibrationValue);

            Assert.Equal("UPDATE T_PRO_Profil " + expected, SolderProfilTable.GetCheckCalibrationRangesStatement());
            Assert.Equal("UPDATE T_PRO_ProfilTemplate " + expected, SolderProfilTemplateTable.GetCheckCalibrationRangesStatement());
        }

        [Fact]
        public void CreationStringsHoldEveryColumnTheUpdateStepsAdd()
        {
            // Each key is a table's creation script, and each value gives that table's ALTER
            // statement for a schema version.
            var tables = new Dictionary<string, Func<int, string>>
            {
                { new SolderProfilTable().GetCreationString(), SolderProfilTable.GetTableAlterString },
                { new SolderProfilTemplateTable().GetCreationString(), SolderProfilTemplateTable.GetTableAlterString },
                { new PlacerPositionTable().GetCreationString(), PlacerPositionTable.GetTableAlterString },
                { new PlacerPositionTemplateTable().GetCreationString(), PlacerPositionTemplateTable.GetTableAlterString },
                { new UserTable().GetCreationString(), UserTable.GetTableAlterString },
                { new DocumentTable().GetCreationString(), DocumentTable.GetTableAlterString },
            };

            var added = 0;
            foreach (var table in tables)
            {
                // Versions 1 to 8 are checked; an empty string means the table gets no new column
                // in that version.
                for (var version = 1; version < 9; version++)
                {
                    var alter = table.Value(version);
                    if (alter == string.Empty)
                        continue;
                    // Takes the text after the first " add " and matches each "name type" pair, so
                    // "ALTER table T_PRO_User add C013 bit" yields "C013 bit" with group 1 "C013".
                    foreach (Match column in Regex.Matches(alter.Substring(alter.IndexOf(" add ") + 5), @"(\w+) \w+"))
                    {
                        // The trailing space keeps a short name such as C01 from matching the
                        // longer C013 in the creation script.
                        Assert.Contains(column.Groups[1].Value + " ", table.Key);
                        added++;
                    }
                }
            }
            // The lower bound makes the test fail if every ALTER string came back empty, since the
            // loop alone would then check nothing.
            Assert.True(added >= 15);
            Assert.Equal(string.Empty, SolderProfilTable.GetTableAlterString(2));
        }

        [Fact]
        public void UpdateStepsFillTheNewColumns()
        {
            // Each update statement fills a column that the matching version's ALTER adds, for
            // example C013 of the user table in version 3.
            Assert.Equal("UPDATE T_PRO_Profil Set C004 = 100000", SolderProfilTable.GetTableUpdateString(4));
            Assert.Equal("ALTER table T_PRO_User add C013 bit", UserTable.GetTableAlterString(3));
            Assert.Equal("UPDATE T_PRO_User Set C013 = 1", UserTable.GetTableUpdateString(3));
            Assert.Equal("UPDATE T_PRO_PlacerPositionTemplate Set C010 = 0", PlacerPositionTemplateTable.GetTableUpdateString(7));
            Assert.Equal(string.Empty, PlacerPositionTemplateTable.GetTableAlterString(1));
        }

        [Fact]
        public void ServiceContractKeepsTheActionsTheClientSends()
        {
            // Passing the service type makes WCF build the full contract, including operations
            // inherited from base contracts; Messages[0] is each operation's request, whose Action
            // must equal what the client sends.
            var contract = ContractDescription.GetContract(typeof(IDataAccess), typeof(PridanexWCFLib));
            var actions = contract.Operations.Select(o => o.Messages[0].Action).ToList();

            Assert.Contains("http://tempuri.org/IArchivManagerBase/InsertNewArchivEntry", actions);
            Assert.Contains("http://tempuri.org/ISolderManagerTree/GetRootUserNodesAsStream", actions);
            Assert.Contains("http://tempuri.org/IDataAccess/DefinePasswordLogin", actions);
            Assert.Contains("http://tempuri.org/IDataAccess/ChangeToPasswordLogin", actions);
            Assert.Contains("http://tempuri.org/IDataAccess/DbAuthorization", actions);
        }
    }
}
