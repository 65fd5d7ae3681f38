/*
 * Drives the dialog, window-frame, database-form, firmware-update, crash-report and
 * feedback-upload view models against hand-written service doubles that record what they were
 * asked to do. The localization double prefixes each key with a language code, so a test can see
 * which key was looked up and whether labels were refreshed after a language change published on a
 * real EventAggregator. View models that load or save in the background are polled with WaitFor.
 * Those started by WindowLoadedCommand are awaited through the Task that DelegateCommand.Execute
 * returns. Most tests then check CloseWindow, the flag the window frame reads when deciding to
 * close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Commands;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.CrashReport;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.SystemStatus;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The UI.UI view models that run without WPF types: dialogs and their frame, the database
    /// connection form, the firmware update, the crash report action and the feedback upload.
    /// (Feedback/ReportProblem/Suggestion/CrashReportViewModel hold BitmapSource fields or call
    /// Application, and the chart view models WPF colours: they don't load under Mono.)
    /// </summary>
    public class UIUITests
    {
        // ---------- helpers ----------

        private class Texts : ILocalizationService
        {
            /// <summary>
            /// Mutable so a test can switch the language before publishing the change event.
            /// </summary>
            public string Language = "en";
            /// <summary>
            /// A result such as "en:ConnectionKey" shows both the key that was looked up and the
            /// language active at that moment.
            /// </summary>
            public string GetStringByKey(string key) => Language + ":" + key;
            public void RegisterLocalizationManager(System.Resources.ResourceManager resourceManager) { }
        }

        private class DatabaseManager : IPridanexDatabaseManager
        {
            /// <summary>
            /// SaveResult and TestResult let a test force the save or the connection check to fail.
            /// </summary>
            public bool SaveResult = true;
            public bool TestResult = true;
            public string[] Saved;
            public string Database => "HrData";
            public string DatabaseConnectionString => null;
            public string DatabaseServerInstance => "127.0.0.1\\B";
            public IUnitOfWork UnitOfWork => null;
            public string UserName => "sa";
            public bool CheckDatabaseConnection() => TestResult;
            public bool CheckDatabaseConnection(IDatabaseConnectionData connectionData) => TestResult;
            /// <summary>
            /// This four-argument check passes only when TestResult is true and the password is
            /// "pw".
            /// </summary>
            public bool CheckDatabaseConnection(string server, string user, string db, string password) => TestResult && password == "pw";
            /// <summary>
            /// Offers two servers, the second matching DatabaseServerInstance, so the form can
            /// preselect the stored entry from the list.
            /// </summary>
            public IList<string> GetAvailableDatabaseServerInstances() => new List<string> { "127.0.0.1\\A", "127.0.0.1\\B" };
            public bool SaveConnectionData(IDatabaseConnectionData connectionData) => throw new NotSupportedException();
            public bool SaveConnectionData(string server, string user, string db, string password)
            {
                // Stores the arguments in call order (server, user, database, password) so the
                // save test can compare them.
                Saved = new[] { server, user, db, password };
                return SaveResult;
            }
        }

        private class UpdateManager : IUpdateManager
        {
            /// <summary>
            /// Boards in the order they were flashed, so a test can check both the sequence and
            /// where it stopped.
            /// </summary>
            public readonly List<HR550BoardTypes> Flashed = new List<HR550BoardTypes>();
            public HR550BoardTypes? FailOn;
            public Task<bool> CheckForUpdateAsync(CancellationToken cancellationToken = default(CancellationToken)) => throw new NotSupportedException();
            public Task<bool> FirmwareUpdateHr550BoardAsync(HR550BoardTypes targetBoard, string updateFile,
                IProgress<IPridanexProgressIndicator> progress, CancellationToken cancellationToken = default(CancellationToken))
            {
                Flashed.Add(targetBoard);
                // Fails only for the board named in FailOn; when FailOn is null, no board matches,
                // so every board succeeds.
                return Task.FromResult(targetBoard != FailOn);
            }
            /// <summary>
            /// Sums the real sizes of the given files, which is why the update test writes actual
            /// files to disk.
            /// </summary>
            public long GetOverallUpdateFileSize(params string[] updates) => updates.Sum(u => new FileInfo(u).Length);
        }

        /// <summary>
        /// Only save and upload are implemented; each records which one ran and the stream it
        /// received.
        /// </summary>
        private class LogReportManager : ILogReportManager
        {
            public string Called;
            public Stream Stream;
            public IPridanexLogInfoEntity LogInfoEntity => null;
            public Task<Stream> AddUserInformationAndZipAsync(Dictionary<string, List<string>> f, IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = default(CancellationToken)) => throw new NotSupportedException();
            public Task<bool> CheckFtpServerConnectionAsync() => throw new NotSupportedException();
            public Task<bool> CollectAndSaveLogFilesAsync(string path, IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = default(CancellationToken)) => throw new NotSupportedException();
            public Task<bool> CollectAndUploadLogFilesAsync(IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = default(CancellationToken)) => throw new NotSupportedException();
            public Task<Stream> CollectAndZipFilesAsync(IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = default(CancellationToken)) => throw new NotSupportedException();
            public Task<Dictionary<string, List<string>>> CollectInformationsWithOutInputToZipAsync(IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = default(CancellationToken)) => throw new NotSupportedException();
            public Task<bool> SaveLogFilesAsync(Stream s, IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = new CancellationToken()) { Called = "save"; Stream = s; return Task.FromResult(true); }
            public Task<bool> UploadLogFilesAsync(Stream s, IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = new CancellationToken()) { Called = "upload"; Stream = s; return Task.FromResult(true); }
        }

        private class Cloud : ICloudService
        {
            public bool Fail;
            public byte[] Uploaded;
            public Uri Target;
            public Task<bool> CheckServerConnectionAsync() => Task.FromResult(true);
            public Task DownloadAsync(Uri s, Uri t, bool o = true, IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = default(CancellationToken)) => throw new NotSupportedException();
            public Task<bool> UploadAsync(Stream data, Uri target, IProgress<IPridanexProgressIndicator> p = null, CancellationToken c = default(CancellationToken))
            {
                // Throwing instead of returning false lets the feedback test check what happens to
                // the stream and the window when the upload throws.
                if (Fail) throw new IOException("upload failed");
                // The cast works because the test hands in a MemoryStream; ToArray copies the
                // bytes so they can still be compared after the stream is closed.
                Uploaded = ((MemoryStream)data).ToArray();
                Target = target;
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Minimal concrete status content, supplying only the title key.
        /// </summary>
        private class Hr550Status : BaseSystemStatusViewModel
        {
            public override string TitleKey => "SystemStatusHr550Key";
        }

        /// <summary>
        /// Polls at most 500 times with 10 ms sleeps, about five seconds, then asserts, so a
        /// condition that never comes true fails the test instead of hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++) Thread.Sleep(10);
            Assert.True(condition());
        }

        // ---------- dialogs and their frame ----------

        [Fact]
        public void Confirmation_RecordsChoiceAndClosesWindow()
        {
            // Each command records the choice and raises CloseWindow: confirm sets Result to true,
            // cancel to false.
            var confirm = new ConfirmationViewModel("Delete?", "Yes", "Cancel");
            confirm.ConfirmCommand.Execute(null);
            Assert.True(confirm.Result);
            Assert.True(confirm.CloseWindow);

            var cancel = new ConfirmationViewModel("Delete?", "Yes", "Cancel");
            cancel.CancelCommand.Execute(null);
            Assert.False(cancel.Result);
            Assert.True(cancel.CloseWindow);
        }

        [Fact]
        public void SystemStatus_CloseCommandSetsTheFlagTheWindowFrameReadsAndResets()
        {
            var events = new EventAggregator();
            // The frame wraps the status content; the test checks CloseWindow through the frame's
            // CurrentContent.
            var frame = new StandardWindowViewModel(new Hr550Status(), new Texts(), events) { TitleKey = "SystemStatusHeaderKey" };

            ((SystemStatusViewModel)frame.CurrentContent).CloseCommand.Execute(null);
            Assert.True(frame.CurrentContent.CloseWindow);

            // The dialog service re-opens the window by resetting the flag through the frame.
            frame.CurrentContent.CloseWindow = false;
            // Reading through the cast shows that the frame's CurrentContent is the same status
            // object whose flag was just reset.
            Assert.False(((SystemStatusViewModel)frame.CurrentContent).CloseWindow);
        }

        [Fact]
        public void LanguageChange_RelabelsWindowTitleAndStateItems()
        {
            var events = new EventAggregator();
            var texts = new Texts();
            var frame = new StandardWindowViewModel(new Hr550Status(), texts, events) { TitleKey = "SystemStatusHeaderKey" };
            var item = new StateItemViewModel("ConnectionKey", texts, events) { StateKey = "ConnectedKey" };
            // Before any language change, the name carries the "en" prefix.
            Assert.Equal("en:ConnectionKey", item.StateName);

            texts.Language = "de";
            // Neither object is called directly; both must react to the published event by looking
            // their keys up again.
            events.Publish(new PridanexApplicationLanguageChangedEvent());

            Assert.Equal("de:SystemStatusHeaderKey", frame.Title);
            Assert.Equal("de:ConnectionKey", item.StateName);
            // State is relabelled as well, although StateKey was set before the change.
            Assert.Equal("de:ConnectedKey", item.State);
        }

        // ---------- database connection form ----------

        [Fact]
        public void DatabaseConnection_LoadsStoredEntryAndSavesCompleteForm()
        {
            var manager = new DatabaseManager();
            var vm = new DatabaseConnectionDataViewModel(manager, new EventAggregator(), new Texts());
            // The test waits for IsLoading to become false before reading the form fields.
            WaitFor(() => !vm.IsLoading);

            // The stored server is among those found, so its database and user are filled in.
            Assert.Equal("127.0.0.1\\B", vm.SelectedDatabaseServer);
            Assert.Equal("HrData", vm.DatabaseName);
            Assert.Equal("sa", vm.UserName);
            // No password has been entered yet, so saving is not allowed.
            Assert.False(vm.SaveCommand.CanExecute(null));

            vm.Password = "pw";
            vm.RepeatPassword = "other";
            // Differing passwords produce a validation error, which also keeps saving blocked.
            Assert.True(vm.HasErrors);
            Assert.False(vm.SaveCommand.CanExecute(null));

            vm.RepeatPassword = "pw";
            Assert.True(vm.SaveCommand.CanExecute(null));

            // The connection test runs in the background and succeeds here because the password is
            // "pw".
            vm.TestConnectionCommand.Execute(null);
            WaitFor(() => vm.ConnectionTestResult);

            vm.SaveCommand.Execute(null);
            WaitFor(() => vm.CloseWindow);
            // Save receives server, user, database and password in that order.
            Assert.Equal(new[] { "127.0.0.1\\B", "sa", "HrData", "pw" }, manager.Saved);
        }

        [Fact]
        public void DatabaseConnection_FailedSaveKeepsWindowOpen()
        {
            var manager = new DatabaseManager { SaveResult = false };
            var vm = new DatabaseConnectionDataViewModel(manager, new EventAggregator(), new Texts());
            WaitFor(() => !vm.IsLoading);
            vm.Password = "pw";
            vm.RepeatPassword = "pw";

            vm.SaveCommand.Execute(null);
            // Waiting for Saved shows that the save ran; the extra 50 ms gives the view model time
            // to handle the false result before CloseWindow is checked.
            WaitFor(() => manager.Saved != null);
            Thread.Sleep(50);
            Assert.False(vm.CloseWindow);
        }

        // ---------- firmware update ----------

        [Fact]
        public async Task FirmwareUpdate_FlashesAllBoardsInOrderAndStopsAfterFailure()
        {
            var dir = Path.Combine(Path.GetTempPath(), "uiui-fw-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                // Local function that writes a zero-filled file of the given size and returns its
                // path; File.WriteAllBytes is written fully qualified because this function hides
                // the name File.
                string File(string name, int size)
                {
                    var path = Path.Combine(dir, name);
                    System.IO.File.WriteAllBytes(path, new byte[size]);
                    return path;
                }
                var control = File("control.bin", 100);
                var power = File("power.bin", 50);
                var satellites = File("sat.bin", 25);

                var manager = new UpdateManager();
                var vm = new FirmwareUpdateProcessActionViewModel(control, power, satellites, manager, new Texts());
                // Execute returns a Task here, so awaiting it waits for the whole flashing
                // sequence to finish.
                await ((DelegateCommand)vm.WindowLoadedCommand).Execute();

                // The three files cover four boards, flashed in the order control, power,
                // satellite heating head, satellite bottom heater.
                Assert.Equal(new[] { HR550BoardTypes.ControlBoard, HR550BoardTypes.PowerBoard,
                    HR550BoardTypes.SatelliteHeatingHead, HR550BoardTypes.SatelliteBottomHeater }, manager.Flashed.ToArray());
                Assert.Equal(100, vm.OverallProgress);
                Assert.True(vm.CloseWindow);

                // A failure on the power board stops the sequence, so neither satellite board is
                // flashed, yet progress still ends at 100 and the window still closes.
                var failing = new UpdateManager { FailOn = HR550BoardTypes.PowerBoard };
                var vm2 = new FirmwareUpdateProcessActionViewModel(control, power, satellites, failing, new Texts());
                await ((DelegateCommand)vm2.WindowLoadedCommand).Execute();

                Assert.Equal(new[] { HR550BoardTypes.ControlBoard, HR550BoardTypes.PowerBoard }, failing.Flashed.ToArray());
                Assert.Equal(100, vm2.OverallProgress);
                Assert.True(vm2.CloseWindow);
            }
            finally
            {
                // The recursive delete removes the folder and its files even when an assertion
                // failed.
                Directory.Delete(dir, true);
            }
        }

        // ---------- crash report and feedback upload ----------

        [Fact]
        public async Task CrashReportAction_UploadsOrSavesTheZip()
        {
            // One stream serves both cases; the test checks only that it is passed through
            // unchanged, not its content.
            var zip = new MemoryStream(new byte[] { 1, 2 });
            var manager = new LogReportManager();
            // The last argument chooses the path: true uploads the zip, false saves it.
            var upload = new CrashReportProcessActionViewModel(manager, new Texts(), zip, true);
            await ((DelegateCommand)upload.WindowLoadedCommand).Execute();
            Assert.Equal("upload", manager.Called);
            Assert.Same(zip, manager.Stream);
            // The upload path's header uses SendCrashReportKey.
            Assert.Equal("en:SendCrashReportKey", upload.HeaderText);
            Assert.True(upload.CloseWindow);

            var save = new CrashReportProcessActionViewModel(manager, new Texts(), zip, false);
            await ((DelegateCommand)save.WindowLoadedCommand).Execute();
            Assert.Equal("save", manager.Called);
            Assert.True(save.CloseWindow);
        }

        [Fact]
        public async Task FeedbackUpload_UploadsStreamClosesItAndWindow_FailureKeepsWindowOpen()
        {
            var cloud = new Cloud();
            // A relative URI containing spaces, which must reach the cloud double as the very same
            // object, as the Same assertion checks.
            var target = new Uri("HRSoft 2/Feedback Reports/FeedbackReport.zip", UriKind.Relative);
            var stream = new MemoryStream(new byte[] { 7, 8, 9 });
            // The last two arguments are localization keys; the first becomes the window header.
            var vm = new UserFeedbackUploadViewModel(new Texts(), stream, cloud, target, "FeedbackReport_WindowHeader", "SendFeedbackReportKey");
            Assert.Equal("en:FeedbackReport_WindowHeader", vm.WindowHeaderText);

            await ((DelegateCommand)vm.WindowLoadedCommand).Execute();
            Assert.Equal(new byte[] { 7, 8, 9 }, cloud.Uploaded);
            Assert.Same(target, cloud.Target);
            // CanRead is false after a MemoryStream is disposed, so this shows the view model
            // closed the stream after uploading.
            Assert.False(stream.CanRead);
            Assert.True(vm.CloseWindow);

            var failingStream = new MemoryStream(new byte[] { 1 });
            var failing = new UserFeedbackUploadViewModel(new Texts(), failingStream, new Cloud { Fail = true }, target, "h", "t");
            // The IOException from the cloud double reaches the awaiting caller; the stream is
            // still closed, but the window stays open.
            await Assert.ThrowsAsync<IOException>(() => ((DelegateCommand)failing.WindowLoadedCommand).Execute());
            Assert.False(failingStream.CanRead);
            Assert.False(failing.CloseWindow);
        }
    }
}
