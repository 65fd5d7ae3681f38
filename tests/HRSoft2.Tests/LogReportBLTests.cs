/*
 * Runs the log report manager end to end against real files. Each test gets its own temporary root
 * with a Logs folder holding one known log file, and writes a device configuration beside the test
 * binary that points at that folder. It then builds a manager whose board state and cloud service
 * are in-process fakes. The tests open the produced zip with Ionic.Zip to check its entries, and
 * also check whether the log folder survived, the progress reports and what was handed to the
 * cloud. Dispose restores or removes the configuration file and clears the crash report zips and
 * the working folder the manager leaves behind, so the next test starts from the shipped
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Entities;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.HelperClasses;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Manager;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The manager reads DeviceConfigs.xml beside the program and writes into the folders
    /// "C:/HRTemp/HRLogsTemp" and "C:/Temp/" (relative folders in the working directory on Linux).
    /// </summary>
    public class LogReportBLTests : IDisposable
    {
        /// <summary>
        /// Every test overwrites this same file beside the test binary, so the constructor keeps
        /// the shipped text and Dispose puts it back.
        /// </summary>
        private static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceConfigs.xml");
        /// <summary>
        /// "C:" is used as an ordinary folder part of a path under the working directory. The
        /// constructor creates the folder, and Dispose deletes only the crash report zips in it.
        /// </summary>
        private static readonly string TempDir = Path.Combine(Environment.CurrentDirectory, "C:", "Temp");
        /// <summary>
        /// Text of the configuration file found at construction, or null if there was none; Dispose
        /// uses it to decide between restoring and deleting.
        /// </summary>
        private readonly string _shippedConfig;
        /// <summary>
        /// A fresh GUID per instance, and xUnit builds one instance per test, so log folders of
        /// different tests never collide; Dispose deletes it recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "logreport-" + Guid.NewGuid().ToString("N"));
        private readonly string _logDir;

        public LogReportBLTests()
        {
            // Read before any test calls WriteConfig, since that overwrites the same file.
            _shippedConfig = File.Exists(ConfigFile) ? File.ReadAllText(ConfigFile) : null;
            _logDir = Path.Combine(_root, "Logs");
            Directory.CreateDirectory(_logDir);
            // One known file whose text "log line" the zip tests look for under LogFiles/.
            File.WriteAllText(Path.Combine(_logDir, "HRSoft.log"), "log line");
            // Created up front so that Directory.GetFiles in Dispose and in the save test never
            // hits a missing folder.
            Directory.CreateDirectory(TempDir);
        }

        public void Dispose()
        {
            // Restores the shipped configuration, which the configuration manager test reads. If
            // there was none, removes the file this test wrote.
            if (_shippedConfig != null) File.WriteAllText(ConfigFile, _shippedConfig); else File.Delete(ConfigFile);
            // Only the crash report zips are removed; the save test expects exactly two of them,
            // so zips left by an earlier test would break its count.
            foreach (var file in Directory.GetFiles(TempDir, "Pridanex_Crash_Report_*")) File.Delete(file);
            Directory.Delete(_root, true);
            // The manager's working folder, resolved under the working directory in the same way
            // as TempDir.
            var workDir = Path.Combine(Environment.CurrentDirectory, "C:", "HRTemp", "HRLogsTemp");
            if (Directory.Exists(workDir)) Directory.Delete(workDir, true);
        }

        /// <summary>
        /// Serializes a configuration list with one entry of the given device type. Its single info
        /// location, "Log Files:", points at this test's Logs folder, and the entity test shows
        /// that LogFileLocation is read from the first info location. Passing None lets a test
        /// check that logs are then left alone.
        /// </summary>
        private void WriteConfig(PridanexReworkDeviceType deviceType = PridanexReworkDeviceType.HR550)
        {
            var entity = new PridanexLogConfigurationEntity { DeviceType = deviceType };
            entity.InfoLocations.Add(new PridanexDirectoryEntity { Description = "Log Files:", DirInformation = _logDir });
            File.WriteAllText(ConfigFile, new DeviceConfigurations { DeviceConfigurationList = new DeviceConfigurationList { entity } }.Serialize());
        }

        /// <summary>
        /// Builds a manager from a fake cloud (succeeding by default), the real zip service and log
        /// data manager, and a Unity container. The container holds a proxy board state whose
        /// Serial getter gives "SN-42" and every other call gives "1.0".
        /// </summary>
        private static LogReportManager CreateManager(ICloudService cloud = null)
        {
            var container = new UnityContainer();
            container.RegisterInstance((IPridanexSystemBoardState)new BoardState().GetTransparentProxy());
            var manager = new LogReportManager(cloud ?? new FakeCloud(true), new ZipService(), new LogDataManager(), container);
            // A known problem text, so ProblemDescription.txt has a line to check.
            manager.LogInfoEntity.ProblemDescription = "Heater does not start";
            return manager;
        }

        /// <summary>
        /// Maps every file entry of a zip to its text, skipping directory entries. The stream is
        /// rewound first because a freshly written stream may sit at its end.
        /// </summary>
        private static Dictionary<string, string> Entries(Stream zip)
        {
            zip.Seek(0, SeekOrigin.Begin);
            using (var file = ZipFile.Read(zip))
            {
                return file.Entries.Where(e => !e.IsDirectory).ToDictionary(e => e.FileName, e =>
                {
                    using (var reader = new StreamReader(e.OpenReader())) return reader.ReadToEnd();
                });
            }
        }

        // ---- jobs ----

        [Fact]
        public async Task CollectAndSaveLogFiles_WritesReportZipAndDeletesLogs()
        {
            WriteConfig();
            var target = Path.Combine(_root, "report.zip");

            // Collect and save returns true and writes the zip to the given path.
            Assert.True(await CreateManager().CollectAndSaveLogFilesAsync(target));

            Dictionary<string, string> entries;
            using (var zip = File.OpenRead(target)) entries = Entries(zip);
            // The entry names show the layout: the log folder's files under LogFiles/, system
            // information under SystemInformation/, and the problem text at the root.
            Assert.Equal("log line", entries["LogFiles/HRSoft.log"]);
            // SN-42 can only come from the BoardState proxy, so this proves the manager resolves
            // the board state from the container.
            Assert.Contains("Serial number:  SN-42", entries["SystemInformation/SystemInformation.txt"]);
            Assert.Contains("-----------------System Information--------------", entries["SystemInformation/SystemInformation.txt"]);
            Assert.Contains("Heater does not start", entries["ProblemDescription.txt"]);
            // Saving a report deletes the collected log folder.
            Assert.False(Directory.Exists(_logDir));
        }

        [Fact]
        public async Task CollectWithoutInputThenAddUserInformation_ZipsBothSteps()
        {
            WriteConfig();
            var manager = CreateManager();
            var progress = new ListProgress();

            var collected = await manager.CollectInformationsWithOutInputToZipAsync();
            // Every collected item got a non-empty key.
            Assert.False(collected.ContainsKey(string.Empty));
            manager.LogInfoEntity.EmailAdress = "a@b.c";
            // Second step: adds the user's details (here the e-mail address) to what the first
            // step collected and zips it all, reporting progress.
            var zip = await manager.AddUserInformationAndZipAsync(collected, progress);

            var entries = Entries(zip);
            Assert.Contains("LogFiles/HRSoft.log", entries.Keys);
            Assert.Contains("E-mail address: a@b.c", entries["ProblemDescription.txt"]);
            Assert.Contains("ZipFiles", progress.Actions);
            // Progress reaches 100 percent.
            Assert.Equal(100, progress.Percentages.Max());
            // Unlike saving or uploading, the two-step zip leaves the log folder in place.
            Assert.True(Directory.Exists(_logDir));
            // A null collection is rejected with ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => manager.AddUserInformationAndZipAsync(null));
        }

        [Fact]
        public async Task CollectAndUpload_HandsZipToCloudAndDeletesLogsOnlyOnSuccess()
        {
            WriteConfig();
            var failing = new FakeCloud(false);
            // A failed upload returns false and keeps the logs. The stream the fake received can
            // no longer be read, so the manager disposed it even on failure.
            Assert.False(await CreateManager(failing).CollectAndUploadLogFilesAsync());
            Assert.True(Directory.Exists(_logDir));
            Assert.False(failing.Stream.CanRead);

            var cloud = new FakeCloud(true);
            var manager = CreateManager(cloud);
            // The connection check forwards the fake's result.
            Assert.True(await manager.CheckFtpServerConnectionAsync());
            Assert.True(await manager.CollectAndUploadLogFilesAsync());

            // The upload target is a relative URI: the crash report folder, CrashReport_, today's
            // date as ddMMyyyy, an underscore, a GUID in its 36-character form and .zip. The
            // pattern accepts either slash as separator.
            Assert.False(cloud.Target.IsAbsoluteUri);
            Assert.Matches(@"^HRSoft 2/Crash Reports[/\\]CrashReport_" + DateTime.Now.ToString("ddMMyyyy") + "_[0-9a-f-]{36}\\.zip$", cloud.Target.OriginalString);
            // The bytes the fake copied still form a zip holding the log file.
            Assert.Contains("LogFiles/HRSoft.log", Entries(new MemoryStream(cloud.Data)).Keys);
            Assert.False(Directory.Exists(_logDir));
        }

        [Fact]
        public async Task SaveLogFiles_CopiesStreamToTempFolderWithAndWithoutProgress()
        {
            WriteConfig();
            // 1000 bytes that cycle through 0..255 (the byte cast wraps at 256), so the saved
            // files can be compared byte for byte.
            var data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            var progress = new ListProgress();
            var stream = new MemoryStream(data);

            Assert.True(await CreateManager().SaveLogFilesAsync(stream, progress));
            // The manager disposes the stream it was given.
            Assert.False(stream.CanRead);
            Assert.Equal(100, progress.Percentages.Last());
            // The copy reports progress exactly 100 times, the last one at 100, even though the
            // stream has 1000 bytes.
            Assert.Equal(100, progress.Percentages.Count);
            Assert.False(Directory.Exists(_logDir));

            // A save without a progress reporter still succeeds.
            Assert.True(await CreateManager().SaveLogFilesAsync(new MemoryStream(data)));
            var saved = Directory.GetFiles(TempDir, "Pridanex_Crash_Report_*.zip");
            // The two saves produce two separate files in TempDir, so the generated names differ
            // between calls.
            Assert.Equal(2, saved.Length);
            Assert.All(saved, f => Assert.Equal(data, File.ReadAllBytes(f)));
        }

        // ---- rules and error paths of the manager ----

        [Fact]
        public async Task CollectAndSave_BlankOrUnusablePathOrCancelled()
        {
            WriteConfig();
            var manager = CreateManager();
            // A blank target path returns false rather than throwing.
            Assert.False(await manager.CollectAndSaveLogFilesAsync(" "));
            // A path whose folder does not exist also returns false.
            Assert.False(await manager.CollectAndSaveLogFilesAsync(Path.Combine(_root, "missing", "report.zip")));
            // A token that is already cancelled makes both collection calls throw an
            // OperationCanceledException or a subclass such as TaskCanceledException, which
            // ThrowsAnyAsync accepts.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => manager.CollectAndSaveLogFilesAsync(Path.Combine(_root, "r.zip"), null, new CancellationToken(true)));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => manager.CollectInformationsWithOutInputToZipAsync(null, new CancellationToken(true)));
            // None of these failures deleted the logs.
            Assert.True(Directory.Exists(_logDir));
        }

        [Fact]
        public async Task WithoutHR550Configuration_LogFilesAreNeitherCollectedNorDeleted()
        {
            // With device type None the configured log location is not used.
            WriteConfig(PridanexReworkDeviceType.None);
            var target = Path.Combine(_root, "report.zip");

            Assert.True(await CreateManager().CollectAndSaveLogFilesAsync(target));

            // No entry under LogFiles/, yet the save still succeeds.
            using (var zip = File.OpenRead(target)) Assert.DoesNotContain(Entries(zip).Keys, k => k.StartsWith("LogFiles/"));
            Assert.True(Directory.Exists(_logDir));
        }

        [Fact]
        public void ConfigurationManager_ReadsShippedFileAndTreatsMissingOrBrokenFileAsEmpty()
        {
            // Reads the configuration file shipped with the test binary, which Dispose restores
            // after each test, and expects exactly one device entry.
            var shipped = new PridanexLogConfigurationManager().DeviceConfigs.Single();
            Assert.Equal(PridanexReworkDeviceType.HR550, shipped.DeviceType);
            Assert.EndsWith("Logs", shipped.LogFileLocation);
            Assert.EndsWith("PositioningResults", shipped.PositioningResultsLocation);

            // An unterminated root element makes the XML unreadable; the manager then gives an
            // empty list instead of throwing.
            File.WriteAllText(ConfigFile, "<DeviceConfigurations");
            Assert.Empty(new PridanexLogConfigurationManager().DeviceConfigs);
            // A missing file is treated the same way.
            File.Delete(ConfigFile);
            Assert.Empty(new PridanexLogConfigurationManager().DeviceConfigs);
        }

        // ---- LogDataManager ----

        [Fact]
        public void LogDataManager_WritesFilesAndListsTopLevelFilesOnly()
        {
            var data = new LogDataManager();
            // A file in a subfolder is not listed: CollectInformation returns only the top-level
            // file paths of the folder.
            Directory.CreateDirectory(Path.Combine(_logDir, "sub"));
            File.WriteAllText(Path.Combine(_logDir, "sub", "old.log"), "x");
            Assert.Equal(new[] { Path.Combine(_logDir, "HRSoft.log") }, data.CollectInformation(_logDir));

            var info = new PridanexLogInfoEntity { FirmwareVersion = "FW1", SoftwareVersion = "SW1", SerialNumber = "SN1" };
            var file = Path.Combine(_root, "info.txt");
            File.WriteAllText(file, "body");
            // The device lines are written before the file's existing text, which stays at the
            // end.
            data.WriteDeviceInformations2File(new FileInfo(file), info);
            var text = File.ReadAllText(file);
            Assert.StartsWith("Firmware version:  FW1", text);
            Assert.Contains("Serial number:  SN1", text);
            Assert.EndsWith("body", text);

            var shot = new MemoryStream(new byte[] { 1, 2, 3 });
            // The stream is left at its end, yet the file gets all three bytes, so
            // SaveScreenShotInFile copies from the start.
            shot.Seek(0, SeekOrigin.End);
            data.SaveScreenShotInFile(shot, Path.Combine(_root, "shot.png"));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(_root, "shot.png")));

            // A cancelled token stops WriteSystemInformation synchronously with
            // OperationCanceledException.
            Assert.Throws<OperationCanceledException>(() => data.WriteSystemInformation(file, info, new CancellationToken(true)));
            // A missing folder is not swallowed: DirectoryNotFoundException reaches the caller.
            Assert.Throws<DirectoryNotFoundException>(() => data.CollectInformation(Path.Combine(_root, "none")));
        }

        // ---- entity rules ----

        [Fact]
        public void LogConfigurationEntity_LocationsByPositionAndValidation()
        {
            var entity = new PridanexLogConfigurationEntity();
            // With no info locations, a set of LogFileLocation is dropped and does not mark the
            // entity changed.
            entity.LogFileLocation = "ignored";
            Assert.Equal(string.Empty, entity.LogFileLocation);
            Assert.False(entity.HasChanged);

            // With one info location, LogFileLocation maps to it, while ParameterFilesLocation
            // still drops its value because there is no further location for it.
            entity.InfoLocations.Add(new PridanexDirectoryEntity { DirInformation = "logs" });
            entity.ParameterFilesLocation = "dropped";
            Assert.Equal(string.Empty, entity.ParameterFilesLocation);

            // Whitespace counts as empty: the entity is marked changed but invalid, with exactly
            // one error for LogFileLocation.
            entity.LogFileLocation = " ";
            Assert.True(entity.HasChanged);
            Assert.False(entity.IsValid());
            Assert.Equal("The log file location must not be empty.", entity.GetErrors(nameof(entity.LogFileLocation)).Cast<string>().Single());
            entity.LogFileLocation = "other";
            Assert.True(entity.IsValid());
        }

        [Fact]
        public void DirectoryAndLogInfoEntity_Validation()
        {
            var directory = new PridanexDirectoryEntity();
            Assert.False(directory.IsValid());
            Assert.Equal("The directory location must not be empty.", directory.GetErrors(nameof(directory.DirInformation)).Cast<string>().Single());
            directory.DirInformation = "dir";
            Assert.True(directory.IsValid());
            // A clone compares equal through IsEqual.
            Assert.True(directory.IsEqual((PridanexDirectoryEntity)directory.Clone()));

            var info = new PridanexLogInfoEntity();
            Assert.False(info.IsValid());
            // The e-mail address is optional: it has no errors (null) even while the entity is
            // invalid.
            Assert.Null(info.GetErrors(nameof(info.EmailAdress)));
            info.CompanyName = "C";
            info.ProblemDescription = "P";
            info.SerialNumber = "S";
            info.SoftwareVersion = "1";
            // A blank firmware version does not make the entity invalid.
            info.FirmwareVersion = " ";
            Assert.True(info.IsValid());
            info.EmailAdress = "a@b.c";
            // Clone leaves the e-mail address out but keeps the problem description.
            Assert.Null(((PridanexLogInfoEntity)info.Clone()).EmailAdress);
            Assert.Equal("P", ((PridanexLogInfoEntity)info.Clone()).ProblemDescription);
        }

        // ---- test doubles ----

        private class BoardState : RealProxy
        {
            /// <summary>
            /// Proxies the board state interface without any implementing class.
            /// </summary>
            public BoardState() : base(typeof(IPridanexSystemBoardState)) { }

            /// <summary>
            /// Any call on the proxy returns "SN-42" for the Serial getter and "1.0" for everything
            /// else.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var value = call.MethodName == "get_Serial" ? "SN-42" : "1.0";
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Records what the manager uploads: the stream object (to check afterwards that it was
        /// disposed), the target URI and a copy of the bytes. Both the connection check and the
        /// upload return the constructor's result.
        /// </summary>
        private class FakeCloud : ICloudService
        {
            private readonly bool _result;
            public FakeCloud(bool result) { _result = result; }
            public Stream Stream;
            public byte[] Data;
            public Uri Target;

            public Task<bool> CheckServerConnectionAsync() => Task.FromResult(_result);

            public Task DownloadAsync(Uri sourceUri, Uri targetUri, bool overWriteExistingFile = true, IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default(CancellationToken))
                => throw new NotSupportedException();

            public Task<bool> UploadAsync(Stream dataStream, Uri targetUri, IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default(CancellationToken))
            {
                Stream = dataStream;
                Target = targetUri;
                // Rewinds so the whole stream is copied, whatever position it arrives at.
                dataStream.Position = 0;
                var copy = new MemoryStream();
                dataStream.CopyTo(copy);
                Data = copy.ToArray();
                return Task.FromResult(_result);
            }
        }

        /// <summary>
        /// Collects every progress report; the lock keeps the two lists in step if reports arrive
        /// from other threads.
        /// </summary>
        private class ListProgress : IProgress<IPridanexProgressIndicator>
        {
            public readonly List<string> Actions = new List<string>();
            public readonly List<int> Percentages = new List<int>();

            public void Report(IPridanexProgressIndicator value)
            {
                lock (Actions)
                {
                    Actions.Add(value.ActionName);
                    Percentages.Add(value.Percentage);
                }
            }
        }
    }
}
