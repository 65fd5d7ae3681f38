/*
 * Tests the database client class without a running host by putting a remoting proxy where its WCF
 * channel would be. FakeHost answers calls on IDataAccess through per-test delegates keyed by
 * method name and returns default values otherwise. It records each method name except the State
 * getter and reports a channel state the test can set. The Client subclass puts the proxy's
 * transparent proxy into MyHost. The tests check how the client uses transactions and temp files,
 * how it quotes where fragments, caches tree nodes, turns archive and tracking rows into
 * '|'-separated tokens, and skips the host entirely when the channel is faulted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LanreRia.DataObjects;
using Pridanex.Database.Client;
using Pridanex.WCF.Lib.Interfaces;
using Xunit;

namespace HR600.Tests
{
    public class DatabaseClientTests
    {
        /// <summary>
        /// Stands in for the WCF channel to the DB host: answers the operations a test sets up,
        /// the type's default otherwise, and records every call.
        /// </summary>
        private class FakeHost : RealProxy, System.Runtime.Remoting.IRemotingTypeInfo
        {
            /// <summary>
            /// Keyed by method name only, so overloads share one delegate; it receives the call's
            /// arguments and its result becomes the return value.
            /// </summary>
            public readonly Dictionary<string, Func<object[], object>> Ops = new Dictionary<string, Func<object[], object>>();
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Returned whenever the client reads State; Faulted makes the client skip every host
            /// call.
            /// </summary>
            public CommunicationState State = CommunicationState.Created;

            public FakeHost() : base(typeof(IDataAccess)) { }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                // This lets the transparent proxy be cast to IChannel and its base interfaces as
                // well as to IDataAccess, so the client can read the channel state from the same
                // object.
                return fromType == typeof(IChannel) || fromType.IsAssignableFrom(typeof(IDataAccess)) || fromType.IsAssignableFrom(typeof(IChannel));
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object ret;
                // The State getter is answered without being recorded, so a client that only
                // checks the state leaves Calls empty.
                if (call.MethodName == "get_State")
                {
                    ret = State;
                }
                else
                {
                    Calls.Add(call.MethodName);
                    Func<object[], object> op;
                    var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                    // Without a delegate, value types other than void get their default (0, false)
                    // and everything else gets null, so an unset GetNewTransactionId returns 0.
                    ret = Ops.TryGetValue(call.MethodName, out op) ? op(call.Args)
                        : (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
                }
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Client : ZaldeTo
        {
            public Client(FakeHost host)
            {
                // Every call the client makes on MyHost goes through Invoke on the given FakeHost.
                MyHost = (IDataAccess)host.GetTransparentProxy();
            }
        }

        private static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dbclient-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Points TEMP at the new folder for the client code that reads it; the variable stays
            // set for the rest of the process.
            Environment.SetEnvironmentVariable("TEMP", dir);
            return dir;
        }

        [Fact]
        public void ClientComesUpWithoutTheWindowsService()
        {
            var client = new Client(new FakeHost());
            Assert.False(client.IsServiceRunning());
        }

        [Fact]
        public void ExportedProfilIsImportedWithItsDocumentInOneTransaction()
        {
            var dir = TempDir();
            var host = new FakeHost();
            host.Ops["GetNewTransactionId"] = a => 7;
            host.Ops["GetProfilById"] = a => new ProfilDataObj { Guid = "g-1", sProfilName = "BGA", nDocID = 3 };
            // Acts like the host's download: writes the document into the folder passed as
            // argument 1 and returns its path.
            host.Ops["GetDocumentById"] = a =>
            {
                var file = Path.Combine((string)a[1], "manual.txt");
                File.WriteAllText(file, "solder me");
                return file;
            };
            host.Ops["GetDocumentDescription"] = a => "Handbuch";
            var exportFile = Path.Combine(dir, "profil.xml");
            Assert.True(new Client(host).ExportProfilById(42, exportFile));
            // The export ends by committing the transaction it opened.
            Assert.Equal("CommitAndCloseTransactionId", host.Calls.Last());

            var target = new FakeHost();
            string insertedDoc = null;
            target.Ops["GetNewTransactionId"] = a => 8;
            // Returns 100 only for the exported profile name under target node 5, so the import
            // result proves both values passed through.
            target.Ops["InsertNewProfil"] = a => ((ProfilDataObj)a[1]).sProfilName == "BGA" && (uint)a[2] == 5 ? 100u : 0u;
            // Records the copied file's content and the description, so the assert below checks
            // the document survived the export file.
            target.Ops["InsertNewDocument"] = a => { insertedDoc = File.ReadAllText((string)a[2]) + "/" + a[1]; return 11u; };
            // Succeeds only when the new profile 100 is linked to the new document 11.
            target.Ops["UpdateProfilDocId"] = a => (uint)a[1] == 100 && (uint)a[2] == 11;
            Assert.Equal(100u, new Client(target).ImportProfilFromFile(5, exportFile));
            Assert.Equal("solder me/Handbuch", insertedDoc);
            Assert.Equal("CommitAndCloseTransactionId", target.Calls.Last());
        }

        [Fact]
        public void ImportRollsBackWhenTheDocumentReferenceFails()
        {
            var dir = TempDir();
            var file = Path.Combine(dir, "profil.xml");
            // Writes an export file directly, holding a two-byte document as Base64.
            Pridanex.Database.Client.ExIm.ExImpManager.SaveExportFile(file, new Pridanex.Database.Client.ExIm.ExImpObj
            {
                ProfilData = new ProfilDataObj { Guid = "g-2" },
                DocumentName = "doc.txt",
                DocumentBase = Convert.ToBase64String(new byte[] { 1, 2 })
            });
            var host = new FakeHost();
            host.Ops["GetNewTransactionId"] = a => 9;
            host.Ops["InsertNewProfil"] = a => 100u;
            host.Ops["InsertNewDocument"] = a => 11u;
            host.Ops["UpdateProfilDocId"] = a => false;
            // The failed document link makes the import return 0 and roll back its transaction.
            Assert.Equal(0u, new Client(host).ImportProfilFromFile(5, file));
            Assert.Equal("RollbackAndCloseTransactionId", host.Calls.Last());

            var noFile = new FakeHost();
            Assert.Equal(0u, new Client(noFile).ImportProfilFromFile(5, Path.Combine(dir, "missing.xml")));
            // With no file, the import stops before it opens a transaction.
            Assert.DoesNotContain("GetNewTransactionId", noFile.Calls);
        }

        [Fact]
        public void ProfilGuidIsLookedUpWithQuotedWhereFragment()
        {
            var host = new FakeHost();
            string where = null;
            host.Ops["GetNewTransactionId"] = a => 1;
            host.Ops["GetSolderProfilQuery"] = a =>
            {
                where = (string)a[1];
                var table = new DataTable();
                table.Columns.Add("GUID");
                table.Rows.Add("x");
                return table;
            };
            var client = new Client(host);
            Assert.True(client.CheckProfilGuidExistance("a'b"));
            // A single quote in the value is doubled inside the quoted literal, so a'b becomes
            // 'a''b'.
            Assert.Equal("GUID='a''b'", where);

            host.Ops["GetSolderProfilQuery"] = a => new DataTable();
            Assert.False(client.CheckProfilGuidExistance("a"));
            host.Ops["GetNewTransactionId"] = a => 0;
            host.Ops.Remove("GetSolderProfilQuery");
            // With transaction id 0 and no delegate left, the check still returns false.
            Assert.False(client.CheckProfilGuidExistance("a"));
        }

        [Fact]
        public void TreeNodesAreCachedAndHandedOutAsTokens()
        {
            var host = new FakeHost();
            host.Ops["GetRootUserNodesAsArray"] = a => new[] { new TreeNode(12, 2, 40, 0, "Line A"), new TreeNode(13, 2, 41, 0, "") };
            // flat branch below node 12, child 21 comes before its parent 20
            host.Ops["GetContainerBranchAsArray"] = a => new[] { new TreeNode(21, 1, 0, 20, "c"), new TreeNode(20, 1, 0, 12, "b"), new TreeNode(22, 1, 0, 12, "d") };
            var client = new Client(host);

            Assert.Equal(2, client.GetRootUserNodesCount(1, true));
            Assert.Equal("12|2|40|0|Line A", client.GetUserNodeByIndex(0));
            // An empty node name becomes a single space in the token.
            Assert.Equal("13|2|41|0| ", client.GetUserNodeByIndex(1));
            Assert.Equal(string.Empty, client.GetUserNodeByIndex(2));
            Assert.True(client.IsNodeUserNode(13));

            // 99 is not a cached root user node, so the branch is never requested from the host.
            Assert.Equal(0, client.GetUserContainerBranch(99));
            Assert.DoesNotContain("GetContainerBranchAsArray", host.Calls);
            Assert.Equal(3, client.GetUserContainerBranch(12));
            // The branch comes back ordered by depth below node 12: first 20 and 22, whose parent
            // is 12, then 21.
            Assert.Equal(new[] { "20", "22", "21" }, Enumerable.Range(0, 3).Select(i => client.GetBranchNodeByIndex(i).Split('|')[0]));
        }

        [Fact]
        public void ArchivRowsAndTrackingRowsBecomeTokens()
        {
            var host = new FakeHost();
            var archiv = new DataTable();
            foreach (var c in new[] { "C000", "C001", "C002", "C003", "C004", "C005", "C006", "C008", "profilname", "board", "component", "type", "imgid", "docid", "username" })
                archiv.Columns.Add(c, c == "C008" ? typeof(DateTime) : typeof(string));
            archiv.Rows.Add("1", "2", "3", "4", "5", "6", "run", new DateTime(2015, 3, 4, 17, 5, 0), "BGA", "B1", "U3", "T", "7", "8", "anna");
            host.Ops["GetArchivQueryResult"] = a => archiv;
            var tracking = new DataTable();
            foreach (var c in new[] { "year", "month", "day", "count" }) tracking.Columns.Add(c);
            tracking.Rows.Add("2015", "3", "4", "12");
            host.Ops["GetUserTrackingResult"] = a => tracking;
            var client = new Client(host);

            Assert.Equal(1, client.GetArchivQueryResult("C003=4"));
            var token = client.GetArchivRowToToken(0).Split('|');
            // The token has sixteen fields although the table has fifteen columns.
            Assert.Equal(16, token.Length);
            // The C008 date is written as day.month.year without leading zeros.
            Assert.Equal("4.3.2015", token[7]);
            Assert.Equal("anna", token[15]);
            Assert.Equal(string.Empty, client.GetArchivRowToToken(1));

            Assert.Equal(1, client.GetUserTrackingResult(""));
            // A tracking row is its four values joined with '|'.
            Assert.Equal("2015|3|4|12", client.GetTrackingRowToToken(0));
        }

        [Fact]
        public void ArchivCsvIsFetchedParsedAndItsTempCopyDeleted()
        {
            TempDir();
            var host = new FakeHost();
            host.Ops["GetArchivEntry"] = a => new ArchiveObj { ArchivId = (uint)a[1], CsvId = 30, UserId = 2, Description = "run 5" };
            string fetched = null;
            host.Ops["GetDocumentById"] = a =>
            {
                fetched = Path.Combine((string)a[1], "log.csv");
                File.WriteAllLines(fetched, new[] { "t;temp", "1;200" });
                return fetched;
            };
            host.Ops["GetUserById"] = a => new AppUser { sUserName = "anna" };
            var client = new Client(host);

            // Both CSV lines count as rows, header included, and the ';' separator is replaced by
            // '|' in each row token.
            Assert.Equal(2, client.ReadArchivCsv(";", 5));
            Assert.Equal("1|200", client.GetArchivCsvRow(1));
            Assert.Equal(string.Empty, client.GetArchivCsvRow(2));
            // The temp copy fetched from the host is deleted once it has been parsed.
            Assert.False(File.Exists(fetched));
            Assert.Equal("run 5", client.GetArchivDescription(5));
            Assert.Equal("anna", client.GetArchivUserName(5));
            // Description and user name come from the entry cached by ReadArchivCsv, so the host
            // is asked for it only once.
            Assert.Equal(1, host.Calls.Count(c => c == "GetArchivEntry"));
        }

        [Fact]
        public void UnavailableHostIsNotCalledAndGivesFallbacks()
        {
            var host = new FakeHost { State = CommunicationState.Faulted };
            var client = new Client(host);
            Assert.True(client.IsHostConnectionFaulted());
            Assert.Equal(0, client.GetNewTransactionId());
            Assert.Null(client.GetUserList(0, ""));
            Assert.Equal(string.Empty, client.GetDocumentById(0, "", 1));
            // The filter fallback is the text "0", not an empty string.
            Assert.Equal("0", client.GetUserSolderProfilFilter(1));
            Assert.False(client.CheckAvailableDatabaseUpdates());
            // No call reached the host, because the client checked the faulted state before each
            // one.
            Assert.Empty(host.Calls);
        }
    }
}
