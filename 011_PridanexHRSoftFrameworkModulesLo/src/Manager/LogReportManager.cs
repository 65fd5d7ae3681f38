/*
 * Gathers diagnostic material into a dictionary of file lists, zips it into an in-memory stream,
 * and then writes that stream to disk or uploads it through the cloud service. The material is the
 * log files from the HR550 log configuration, a system-information text file and a
 * problem-description file. The public flows chain collect, zip, then save or upload. Collection
 * can also be split: CollectInformationsWithOutInputToZipAsync runs first, and
 * AddUserInformationAndZipAsync later adds the description and zips. LogInfoEntity, filled with
 * version numbers in the constructor, is the shared state written into both text files. After a
 * successful save or upload the log directory is deleted, with log4net stopped around the delete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Pridanex.HRSoft.Framework.Common.Common.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Entities;
using Pridanex.HRSoft.Framework.Modules.LogReport.BL.Interfaces;
using Pridanex.HRSoft.Framework.UI.Utils.Helpers;
using Ionic.Zip;
using log4net;
using log4net.Config;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.Framework.Modules.LogReport.BL.Manager
{
    /// <summary>
    /// Filters on each catch list only the exception types the wrapped calls are expected to raise;
    /// any other exception propagates to the caller.
    /// </summary>
    [SuppressMessage("ReSharper", "CatchAllClause", Justification = "Es wird nicht Exception gefangen sondern nur wenn die Exception von einem oder mehreren bestimmten typen ist")]
    public class LogReportManager : ILogReportManager
    {
        private const string DESCRIPTION_FILE_NAME = "ProblemDescription.txt";
        private const string FILE_EXTENSION = ".zip";
        /// <summary>
        /// Target folder for SaveLogFilesAsync; each call writes a new GUID-named zip here.
        /// </summary>
        private const string STORE_ZIP_LOCATION = "C:/Temp/";
        /// <summary>
        /// Scratch directory for the generated text files (system information, problem description)
        /// that are added to the zip.
        /// </summary>
        private const string SYSTEM_INFO_DIRECTORY = "C:/HRTemp/HRLogsTemp";
        private const string SYSTEM_INFO_FILE_NAME = "SystemInformation.txt";

        #region Fields

        private readonly IUnityContainer _container;

        /// <summary>
        /// Relative root of the upload URI built in UploadLogFilesAsync.
        /// </summary>
        private readonly string _folderPath = @"HRSoft 2/";

        private readonly IPridanexLogConfigurationEntity _logConfiguration;
        private readonly ILogDataManager _logDataManager;
        private readonly IZipService _zipService;
        private readonly ICloudService _cloudService;
        /// <summary>
        /// DeletePridanexLogFiles shuts down this logger's repository and reconfigures it from a
        /// config file, so logging stops briefly during a delete.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Fields

        #region Constructors

        public LogReportManager(ICloudService cloudService, IZipService zipService, ILogDataManager logDataManager, IUnityContainer container)
        {
            _cloudService = cloudService;
            _logDataManager = logDataManager;
            _container = container;
            _zipService = zipService;
            var manager = new PridanexLogConfigurationManager();
            // Only the HR550 entry is used; without one this stays null, and log files are then
            // neither collected nor deleted.
            _logConfiguration = manager.DeviceConfigs.FirstOrDefault(d => d.DeviceType.Equals(PridanexReworkDeviceType.HR550));
            LogInfoEntity = new PridanexLogInfoEntity();
            // Runs after LogInfoEntity is created because it fills that instance; the software
            // version is always set, and serial and firmware only when the container resolves a
            // board state.
            SetVersionNumbersToLogInfoEntity(LogInfoEntity);
        }

        #endregion Constructors

        #region Properties

        public IPridanexLogInfoEntity LogInfoEntity { get; }

        #endregion Properties

        #region Methods
        /// <summary>
        /// The returned stream can be null if zipping was cancelled or got a null argument, since
        /// ZipFilesAsync returns null in those cases.
        /// </summary>
        public async Task<Stream> CollectAndZipFilesAsync(IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default)
        {
            var files2Zip = await CollectAllInformationsToZipAsync(uploadProgress, cancellationToken).ConfigureAwait(false);
            return await ZipFilesAsync(files2Zip, uploadProgress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The upload call takes ownership of the zip stream and disposes it whether or not the
        /// upload succeeds.
        /// </summary>
        public async Task<bool> CollectAndUploadLogFilesAsync(IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default)
        {
            var zipStream = await CollectAndZipFilesAsync(uploadProgress, cancellationToken).ConfigureAwait(false);
            return await UploadLogFilesAsync(zipStream, uploadProgress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false for a blank path or a caught I/O-type error; otherwise true only if the
        /// file exists at the end.
        /// </summary>
        public async Task<bool> CollectAndSaveLogFilesAsync(string path, IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if(string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            try
            {
                // The target file is created before collection starts, so an invalid or
                // inaccessible path fails before any collecting or zipping is done.
                using(var file = System.IO.File.Create(path))
                {
                    var input = await CollectAndZipFilesAsync(uploadProgress, cancellationToken).ConfigureAwait(false);
                    // Rewinds so the copy starts at the first byte whatever position the zip
                    // service left the stream at.
                    input.Seek(0, SeekOrigin.Begin);
                    input.CopyTo(file);
                    input.Close();
                    // Runs only after the copy finished without throwing, so log files are removed
                    // only once their zipped copy is written.
                    DeletePridanexLogFiles();
                }
            }
            catch(Exception exception) when(exception is IOException || exception is NotSupportedException || exception is ArgumentNullException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is ObjectDisposedException)
            {
                if(Logger.IsErrorEnabled)
                {
                    Logger.Error("Error while save error log files", exception);
                }

                return false;
            }

            return File.Exists(path);
        }
        /// <summary>
        /// Delegates directly to the cloud service; despite the name, no protocol is chosen here.
        /// </summary>
        public async Task<bool> CheckFtpServerConnectionAsync()
        {
            return await _cloudService.CheckServerConnectionAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// Takes ownership of storeStream: the finally block disposes it on every path, including
        /// cancellation and errors, so callers must not reuse it.
        /// </summary>
        public async Task<bool> SaveLogFilesAsync(Stream storeStream, IProgress<IPridanexProgressIndicator> uploadProgress = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A new GUID per call keeps repeated reports from overwriting each other in the
                // fixed folder.
                var path = $"{STORE_ZIP_LOCATION}Pridanex_Crash_Report_{Guid.NewGuid()}.zip";

                try
                {
                    using (var file = File.Create(path))
                    {
                        storeStream.Seek(0, SeekOrigin.Begin);
                        if (uploadProgress != null)
                        {
                            // Splits the stream into about 100 chunks so progress moves roughly
                            // one percent per read; the Max guard keeps the chunk at least 1 byte
                            // for streams under 100 bytes, where length/100 would be 0.
                            var chunkSize = System.Math.Max(1L, storeStream.Length/100);
                            var buffer = new byte[chunkSize];
                            long totalSentBytes = 0;
                            int readedBytes;
                            while ((readedBytes = await storeStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                await file.WriteAsync(buffer, 0, readedBytes, cancellationToken).ConfigureAwait(false);

                                totalSentBytes += readedBytes;
                                // Worked example: a 1,000-byte stream gives 10-byte chunks; after
                                // three reads totalSentBytes is 30 and progress is 30*100/1000 =
                                // 3. The multiply happens before the divide so small ratios are
                                // not truncated to 0.
                                var progress = Convert.ToInt32((totalSentBytes*100)/storeStream.Length);

                                uploadProgress.Report(new PridanexProgressIndicator
                                                      {
                                                          Percentage = progress,
                                                          TotalData = storeStream.Length,
                                                          ProcessedData = totalSentBytes,
                                                          ActionName = "UploadFiles"
                                                      });
                            }
                        }
                        else
                        {
                            // Without a progress sink the stream is copied in one call with no
                            // per-chunk cancellation checks.
                            storeStream.CopyTo(file);
                            storeStream.Close();
                        }
                        // Flushes before deleting the source logs so the zip is fully on disk
                        // first.
                        await file.FlushAsync(cancellationToken).ConfigureAwait(false);
                        DeletePridanexLogFiles();
                    }
                }
                catch (Exception exception) when (exception is IOException || exception is NotSupportedException || exception is ArgumentNullException || exception is 
                                                      UnauthorizedAccessException || exception is ArgumentException || exception is ObjectDisposedException)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error("Error while save error log files", exception);
                    }
                    return false;
                }

                // Success is judged by the file existing rather than by the write completing.
                return File.Exists(path);
            }
            finally
            {
                storeStream.Dispose();
            }
        }

        /// <summary>
        /// Also takes ownership of uploadStream and disposes it in finally, whatever the upload
        /// result.
        /// </summary>
        public async Task<bool> UploadLogFilesAsync(Stream uploadStream, IProgress<IPridanexProgressIndicator> uploadProgress = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Builds a relative path under the folder root: "Crash Reports", then CrashReport_
                // with the day, month and four-digit year as digits without separators, an
                // underscore, a GUID and ".zip", so names stay unique on the server.
                var uploadUri = new Uri(
                    Path.Combine(_folderPath, "Crash Reports",
                                 $"CrashReport_{DateTime.Now:ddMMyyyy}_{Guid.NewGuid()}{FILE_EXTENSION}"),
                    UriKind.Relative);

                var result = await _cloudService.UploadAsync(uploadStream, uploadUri, uploadProgress, cancellationToken).ConfigureAwait(false);

                // Local log files are deleted only when the cloud service reports success, so a
                // failed upload leaves them for a retry.
                if(result)
                {
                    DeletePridanexLogFiles();
                }

                return result;
            }
            finally
            {
                uploadStream.Dispose();
            }
        }

        /// <summary>
        /// Collects everything that needs no user input, on a thread-pool thread, checking
        /// cancellation between steps. A caller can then gather the user's description and pass
        /// this dictionary to AddUserInformationAndZipAsync.
        /// </summary>
        public async Task<Dictionary<string, List<string>>> CollectInformationsWithOutInputToZipAsync(IProgress<IPridanexProgressIndicator> progress = null,
            CancellationToken cancellationToken = default)
        {
            var result = await Task.Run(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report(new PridanexProgressIndicator { ActionName = "CollectingInformations" });

                var files2Zip = new Dictionary<string, List<string>>();
                AddLogFiles2Zip(ref files2Zip);
                cancellationToken.ThrowIfCancellationRequested();
                // Must come before AddSystemInformation2Zip: this step creates the
                // system-information file and registers it in the zip list, and the next step
                // fills its content.
                AddSystemInfoData2Zip(ref files2Zip);
                cancellationToken.ThrowIfCancellationRequested();
                AddSystemInformation2Zip(ref files2Zip, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                
                // An empty ActionName tells progress listeners that the collecting phase has
                // ended.
                progress?.Report(new PridanexProgressIndicator { ActionName = string.Empty });
                return files2Zip;
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Same collection as the no-input variant, with the problem-description file added
        /// afterwards from the comments held in LogInfoEntity.
        /// </summary>
        private async Task<Dictionary<string, List<string>>> CollectAllInformationsToZipAsync(IProgress<IPridanexProgressIndicator> progress = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report(new PridanexProgressIndicator { ActionName = "CollectingInformations" });
            var files2Zip = await CollectInformationsWithOutInputToZipAsync(progress, cancellationToken).ConfigureAwait(false);

            AddCommentsFiles2Zip(ref files2Zip);
            cancellationToken.ThrowIfCancellationRequested();

            progress?.Report(new PridanexProgressIndicator { ActionName = string.Empty });
            return files2Zip;
        }

        private void AddApplicationScreenShot(ref Dictionary<string, List<string>> files2Zip)
        {
            var stream = CreateApplicationScreenShot();

            if (stream == null)
            {
                return;
            }
            var fileName = FileHelper.CreateFile(SYSTEM_INFO_DIRECTORY, "ScreenShot.png");
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            _logDataManager.SaveScreenShotInFile(stream, fileName);
            _zipService.AddFiles2Zip(ref files2Zip, string.Empty, new List<string> { fileName });
        }

        private void AddCommentsFiles2Zip(ref Dictionary<string, List<string>> files2Zip)
        {
            // If the helper cannot create the file it returns an empty name, and the description
            // is left out of the zip instead of failing the whole report.
            var fileName = FileHelper.CreateFile(SYSTEM_INFO_DIRECTORY, DESCRIPTION_FILE_NAME);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            _logDataManager.WriteComments2File(LogInfoEntity, fileName);
            _zipService.AddFiles2Zip(ref files2Zip, string.Empty, new List<string> { fileName });
        }

        private void AddLogFiles2Zip(ref Dictionary<string, List<string>> files2Zip)
        {
            // Null when no HR550 entry exists in the log configuration; no log files are added
            // then.
            if(_logConfiguration == null)
            {
                return;
            }

            if(FileHelper.IsDirectoryLocationValid(_logConfiguration.LogFileLocation))
            {
                // Files are grouped under "LogFiles"; the log-data manager decides which files in
                // the configured location are collected.
                _zipService.AddFiles2Zip(ref files2Zip, "LogFiles", _logDataManager.CollectInformation(_logConfiguration.LogFileLocation));
            }
        }

        private void AddSqlServerLog2Zip(ref Dictionary<string, List<string>> files2Zip)
        {
        }

        private void AddSystemInfoData2Zip(ref Dictionary<string, List<string>> files2Zip)
        {
            // Only creates the file and registers it under "SystemInformation";
            // AddSystemInformation2Zip writes its content later.
            var fileName = FileHelper.CreateFile(SYSTEM_INFO_DIRECTORY, SYSTEM_INFO_FILE_NAME);
            _zipService.AddFiles2Zip(ref files2Zip, "SystemInformation", new List<string> { fileName });
        }

        private void AddSystemInformation2Zip(ref Dictionary<string, List<string>> files2Zip, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Ensures the target file exists, because the write below is skipped when File.Exists
            // is false.
            FileHelper.CreateFile(SYSTEM_INFO_DIRECTORY, SYSTEM_INFO_FILE_NAME);
            var systemInfoFileName = string.Empty;
            try
            {
                // If Combine throws, the error is logged and the name stays empty; File.Exists
                // then returns false, so nothing is written and collection carries on.
                systemInfoFileName = Path.Combine(SYSTEM_INFO_DIRECTORY, SYSTEM_INFO_FILE_NAME);
            }
            catch (Exception exception) when(exception is ArgumentNullException || exception is ArgumentException)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(exception);
                }
            }
            if (FileHelper.IsDirectoryLocationValid(SYSTEM_INFO_DIRECTORY) && File.Exists(systemInfoFileName))
            {
                // Writes the data from LogInfoEntity into the already registered file; the token
                // lets a long write be cancelled.
                _logDataManager.WriteSystemInformation(systemInfoFileName, LogInfoEntity, cancellationToken);
            }
        }

        private void AddUserInformations(ref Dictionary<string, List<string>> files2Zip)
        {
            FileHelper.CreateFile(SYSTEM_INFO_DIRECTORY, SYSTEM_INFO_FILE_NAME);
            string systemInfoFileName;
            try
            {
                systemInfoFileName = Path.Combine(SYSTEM_INFO_DIRECTORY, SYSTEM_INFO_FILE_NAME);
            }
            catch(ArgumentException exception)
            {
                if(Logger.IsErrorEnabled)
                {
                    Logger.Error(exception);
                }

                return;
            }
            if(FileHelper.IsDirectoryLocationValid(SYSTEM_INFO_DIRECTORY) && File.Exists(systemInfoFileName))
            {
                _logDataManager.WriteSystemInformation(systemInfoFileName, LogInfoEntity, default);
            }
        }

        #region CollectSystemData

        private Stream CreateApplicationScreenShot()
        {
            BitmapFrame bmp = null;
            MemoryStream stream = null;
            try
            {
                Application.Current?.Dispatcher?.Invoke(() =>
                                                        {
                                                            bmp = WPFHelpers.GetBitmapFrameFromElement(Application.Current.MainWindow);
                                                            bmp.Freeze();
                                                        }, System.Windows.Threading.DispatcherPriority.Send);
                if (bmp == null)
                {
                    return null;
                }

                var pngBitmapEncoder = new PngBitmapEncoder();
                pngBitmapEncoder.Frames.Add(bmp);
                stream = new MemoryStream();
                pngBitmapEncoder.Save(stream);
                return stream;
            }
            catch (Exception exception) when (exception is InvalidOperationException || exception is NotSupportedException || exception is ArgumentNullException || exception is TaskCanceledException)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(exception);
                }
                stream?.Close();
                return null;
            }
        }
        #endregion CollectSystemData

        #region ZipFiles

        /// <summary>
        /// Deletes the whole configured log directory recursively, but only when a configuration
        /// exists and the directory is present.
        /// </summary>
        private void DeletePridanexLogFiles()
        {
            if(_logConfiguration == null || !Directory.Exists(_logConfiguration.LogFileLocation))
            {
                return;
            }
            // Shuts down the log4net repository first to release its handles on the log files,
            // which would otherwise block the recursive delete.
            Logger.Logger.Repository.Shutdown();

            try
            {
                // Delete failures of the listed types are swallowed so a locked or missing file
                // does not fail a save or upload that already succeeded.
                Directory.Delete(_logConfiguration.LogFileLocation, true);
            }
            catch(Exception exception) when(exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
            }
            finally
            {
                // Runs in finally so logging is re-enabled from the config file even when the
                // delete fails.
                XmlConfigurator.ConfigureAndWatch(new FileInfo("Pridanex_HR550_Log4Net.config"));
            }
        }

        /// <summary>
        /// Produces one line naming the firmware versions of the system board, power board,
        /// satellite handle and satellite heating head.
        /// </summary>
        private string GetFirmwareVersionString(IPridanexSystemBoardState systemState)
        {
            return string.Format("SystemBoard: {0}, PowerBoard: {1}, SatelliteHandle: {2}, SatelliteHeatingHead: {3}", systemState.FirmwareVersionSystemBoard, systemState.FirmwareVersionPowerBoard,
                                 systemState.FirmwareVersionSatelliteHandle, systemState.FirmwareVersionSatelliteHeatingHead);
        }

        private void SetVersionNumbersToLogInfoEntity(IPridanexLogInfoEntity logInfo)
        {
            logInfo.SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The board state comes from the Unity container; when it resolves to null, serial
            // number and firmware stay unset.
            var systemState = _container.Resolve<IPridanexSystemBoardState>();
            if(systemState == null)
            {
                return;
            }

            logInfo.SerialNumber = systemState.Serial;
            logInfo.FirmwareVersion = GetFirmwareVersionString(systemState);
        }

        /// <summary>
        /// Second half of the split flow: adds the description file to a dictionary from
        /// CollectInformationsWithOutInputToZipAsync, then zips. Throws ArgumentNullException for a
        /// null dictionary rather than zipping nothing.
        /// </summary>
        public async Task<Stream> AddUserInformationAndZipAsync(Dictionary<string, List<string>> filesToZip, IProgress<IPridanexProgressIndicator> progress = null, CancellationToken cancellationToken = default)
        {
            if(filesToZip == null)
            {
                throw new System.ArgumentNullException(nameof(filesToZip), "Files to zip must not be null!");
            }
            progress?.Report(new PridanexProgressIndicator { ActionName = "CollectingInformations" });
            await Task.Run(() =>
            {
                // Writing the comments file runs on the thread pool; the file is added to the
                // caller's dictionary in place.
                AddCommentsFiles2Zip(ref filesToZip);
                cancellationToken.ThrowIfCancellationRequested();
            }, cancellationToken).ConfigureAwait(false);

            progress?.Report(new PridanexProgressIndicator { ActionName = string.Empty });

            return await ZipFilesAsync(filesToZip, progress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Zips on a thread-pool thread into a MemoryStream that is returned to the caller, who
        /// owns it. Cancellation before the task starts or a null argument is logged and yields
        /// null instead of throwing.
        /// </summary>
        private async Task<Stream> ZipFilesAsync(Dictionary<string, List<string>> files2Zip, IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default)
        {
            if(files2Zip == null)
            {
                throw new System.ArgumentNullException(nameof(files2Zip), "Files to zip must not be null!");
            }

            try
            {
                var compressStream = await Task.Run(() =>
                                                    {
                                                        // A single progress object is reused and updated for
                                                        // every report, so a listener that keeps it sees
                                                        // later values.
                                                        var progressItem = new PridanexProgressIndicator
                                                                           {
                                                                               ActionName = "ZipFiles"
                                                                           };
                                                        uploadProgress?.Report(progressItem);

                                                        Stream stream = new MemoryStream();
                                                        // The stream is passed by ref, so the zip service
                                                        // may replace it; the returned stream is whatever
                                                        // the variable holds afterwards.
                                                        _zipService.ZipFiles(files2Zip, ref stream, (sender, args) =>
                                                                                                {
                                                                                                 if (uploadProgress == null)
                                                                                                 {
                                                                                                     return;
                                                                                                 }
                                                                                                 progressItem.TotalData = args.TotalBytesToTransfer;
                                                                                                 progressItem.ProcessedData = args.BytesTransferred;
                                                                                                 // Guards against a zero total; for example, 2,500 of
                                                                                                 // 10,000 bytes gives 2500*100/10000 = 25 percent.
                                                                                                 progressItem.Percentage = args.TotalBytesToTransfer == 0 ? 0 : Convert.ToInt32(args.BytesTransferred*100 / args.TotalBytesToTransfer);
                                                                                                 uploadProgress.Report(progressItem);
                                                                                                });
                                                        if (uploadProgress != null)
                                                        {
                                                            // Clearing ActionName signals that zipping is
                                                            // complete, as in the collection methods.
                                                            progressItem.ActionName = string.Empty;
                                                            uploadProgress.Report(progressItem);
                                                        }
                                                        return stream;
                                                    }, cancellationToken).ConfigureAwait(false);
                return compressStream;
            }
            catch (Exception exception) when(exception is ArgumentNullException || exception is TaskCanceledException)
            {
                if(Logger.IsErrorEnabled)
                {
                    Logger.Error(exception);
                }

                return null;
            }
        }

        #endregion ZipFiles

        #endregion Methods
    }
}
