/*
 * Finds, downloads and applies firmware updates for the HR550 control board, power board and
 * satellite boards. Construction starts a background check that waits until the system board is
 * connected. It then creates the local firmware folders, mirrors three server folders into them
 * and loads every local .bin file. It keeps only files that are newer than the installed firmware
 * and list the board's hardware, and if any remain it posts a notification. That notification's
 * command rescans the files and opens a dialog view model, which is given this manager.
 * FirmwareUpdateHr550BoardAsync then locks device management, switches the board to mode 0,
 * streams the firmware in 16-byte frames, resets the board and reinitialises it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Pridanex.HRSoft.Framework.Common.Common.Others;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

#endregion

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// Every hardware access goes through the system board control manager: connection state,
    /// device mode, resets, version reads and frame writes.
    /// </summary>
    public class UpdateManager : IUpdateManager
    {
        #region Static Variables

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Root of all local firmware files. GetUpdatesAsync searches it recursively, so .bin files
        /// in any subfolder count, not only the three board folders below.
        /// </summary>
        private static readonly string UpdatePathFirmware =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Pridanex GmbH\\HRSoft 2\\FW\\");

        /// <summary>
        /// Local download target for the control board folder on the server. It is paired with
        /// FtpUpdatPathControlBoard in GetUpdatesFromFtpServerAsync.
        /// </summary>
        private static readonly string UpdatePathFirmwareControlBoard =
            Path.Combine(UpdatePathFirmware, "SystemboardControl");

        /// <summary>
        /// Local download target for the power board folder on the server, paired with
        /// FtpUpdatPathPowerBoard.
        /// </summary>
        private static readonly string UpdatePathFirmwarePowerBoard = Path.Combine(UpdatePathFirmware, "Powerboard");

        /// <summary>
        /// Local download target for the satellite folder on the server. Heating head and bottom
        /// heater files both come from here.
        /// </summary>
        private static readonly string UpdatePathFirmwareSatellite = Path.Combine(UpdatePathFirmware, "Satelitten");

        #endregion

        #region Private Variables

        /// <summary>
        /// The same key is used to post the notification in CheckForUpdateAutoAsync and to remove
        /// it in ExecuteFirmwareUpdateAsync.
        /// </summary>
        private const string FirmWareNotificationKey = "FirmwareUpdateNotification";

        /// <summary>
        /// Upper bound for the recursive retries in ChangeToBootloaderModeAsync. Each attempt waits
        /// 5 s, so with 3 the method gives up after at least about 15 s.
        /// </summary>
        private const int BootloaderModeAttempts = 3;

        /// <summary>
        /// Relative server path. Each board subfolder is combined onto it, e.g. "HRSoft
        /// 2\Firmware\" plus "ControlBoard".
        /// </summary>
        private const string FtpUpdatPath = @"HRSoft 2\Firmware\";

        private const string FtpUpdatPathControlBoard = @"ControlBoard";

        private const string FtpUpdatPathPowerBoard = @"PowerBoard";

        private const string FtpUpdatPathSatellite = @"Satellite";

        private readonly ICloudService _cloudService;

        private readonly IDialogService _dialogService;

        private readonly ILoadingService _loadingService;

        private readonly ILocalizationService _localizationService;

        private readonly INotificationService _notificationService;

        /// <summary>
        /// Also owns the UpdateInProgress flag that FirmwareUpdateHr550BoardAsync raises during a
        /// write.
        /// </summary>
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;

        #endregion

        #region Constructor

        public UpdateManager(IPridanexSystemBoardControlManager systemBoardControlManager,
            ICloudService cloudService,
            INotificationService notificationService, ILocalizationService localizationService,
            IDialogService dialogService, ILoadingService loadingService)
        {
            _systemBoardControlManager = systemBoardControlManager;
            _cloudService = cloudService;
            _notificationService = notificationService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _loadingService = loadingService;

            // The check is started without being awaited, so the constructor returns at once. It
            // runs with the default token, so its polling loop keeps going until the board
            // connects.
            CheckForUpdateAutoAsync().ConfigureAwait(false);
        }

        #endregion

        #region IUpdateManager Members

        /// <summary>
        /// Polls every 10 s while the system board is disconnected. Once connected it runs exactly
        /// one pass and returns from inside that iteration, so the loop only repeats while
        /// disconnected. It returns true only if at least one compatible, newer update is found
        /// locally after the download attempt.
        /// </summary>
        public async Task<bool> CheckForUpdateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // wait until we are connected
                if (!_systemBoardControlManager.SystemBoardState.Connected)
                {
                    // Task.Delay with the token throws when cancelled during the wait, so a cancel
                    // here surfaces as an exception rather than as false.
                    await Task.Delay(10000, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // The folders must exist before the downloads write into them and before the
                    // local scan.
                    CreateDirectories();
                    // An unreachable server makes this return without downloading, and the check
                    // then works with whatever files are already local.
                    await GetUpdatesFromFtpServerAsync(cancellationToken).ConfigureAwait(false);

                    var updates = await GetUpdatesAsync(cancellationToken).ConfigureAwait(false);

                    // Null means the folder is missing or holds no .bin files. An empty list means
                    // every file failed to load.
                    if (updates == null || updates.Count == 0)
                    {
                        return false;
                    }

                    var compatible = await GetCompatibleUpdateAsync(updates).ConfigureAwait(false);

                    if (compatible != null && compatible.Count > 0)
                    {
                        return true;
                    }

                    return false;
                }
            }
            // Reached only when cancellation is seen before a connection was ever made.
            return false;
        }

        /// <summary>
        /// Loads the file and delegates to the overload below. It returns false for a blank path or
        /// when LoadUpdate throws InvalidDataException; any other exception propagates.
        /// </summary>
        public async Task<bool> FirmwareUpdateHr550BoardAsync(HR550BoardTypes targetBoard, string updateFile,
            IProgress<IPridanexProgressIndicator> progress, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(updateFile))
            {
                return false;
            }

            var update = new PridanexReworkFirmwareUpdate();

            try
            {
                await update.LoadUpdate(updateFile, cancellationToken).ConfigureAwait(false);
            }
            catch (InvalidDataException)
            {
                return false;
            }

            return await FirmwareUpdateHr550BoardAsync(targetBoard, update, progress, cancellationToken).ConfigureAwait(false);
        }


        /// <summary>
        /// Updates the  HR550 BOARD Asynchronous.
        /// </summary>
        /// <param name="targetBoard">The target board.</param>
        /// <param name="update">The update.</param>
        /// <returns>a <see cref="Task"/> that returns a value indicating whether the update was done successfully.</returns>
        public async Task<bool> FirmwareUpdateHr550BoardAsync(HR550BoardTypes targetBoard,
            PridanexReworkFirmwareUpdate update, IProgress<IPridanexProgressIndicator> progress,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The finally clears UpdateInProgress on every exit, including the early returns and
            // exceptions. The flag is raised even for a null or uninitialised update.
            try
            {
                // this will lock other device management functions
                _systemBoardControlManager.UpdateInProgress = true;

                if (update == null || !update.IsUpdateInitialized)
                {
                    return false;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // write firmware
                if (!await ChangeToBootloaderModeAsync(targetBoard).ConfigureAwait(false))
                {
                    // Bootloader mode was not reached after all attempts. The method returns
                    // before error handling is deactivated and without resetting the board.
                    return false;
                }

                // Nothing in this method reactivates device error handling directly. The later
                // InitSystemControlBoardAsync call is the only step that follows the write.
                await _systemBoardControlManager.DeactivateDeviceErrorHandlingAsync().ConfigureAwait(false);

                // The result is false only when the write loop sees cancellation. The reset and
                // reinitialisation below still run in that case.
                bool result =
                    await
                        WriteFirmwareToDeviceAsync(targetBoard, update.UpdateData, cancellationToken, progress)
                            .ConfigureAwait(false);

                // The return value is ignored here. The call only logs a warning if the board
                // still reports mode 0 after writing.
                await CheckBootLoaderModeAsync(targetBoard).ConfigureAwait(false);

                // Reset, a 2 s pause, then reinitialisation of the control board, in that order,
                // bring the system back to normal operation.
                await _systemBoardControlManager.ResetDeviceAsync(targetBoard).ConfigureAwait(false);

                await Task.Delay(2000).ConfigureAwait(false);

                await _systemBoardControlManager.InitSystemControlBoardAsync().ConfigureAwait(false);

                return result;
            }
            finally
            {
                _systemBoardControlManager.UpdateInProgress = false;
            }
        }

        /// <summary>
        /// Gets the overall size of the given update files.
        /// </summary>
        /// <param name="updates">The updates.</param>
        /// <returns>The summed length of the files in bytes.</returns>
        public long GetOverallUpdateFileSize(params string[] updates)
        {
            // Skips null or blank entries and sums FileInfo.Length. For example, files of 1000 and
            // 2500 bytes plus an empty string give 3500. A missing file makes FileInfo.Length
            // throw FileNotFoundException.
            return updates.Where(updateFile => !string.IsNullOrWhiteSpace(updateFile))
                .Select(updateFile => new FileInfo(updateFile))
                .Aggregate<FileInfo, long>(0, (current, file) => current + file.Length);
        }

        #endregion

        #region Private Member

        /// <summary>
        /// Gets the firmware updates from the <see cref="UpdatePathFirmware"/> path if any are available.
        /// </summary>
        /// <returns>a <see cref="Task"/> that contains the found <see cref="PridanexReworkFirmwareUpdate"/> objects or null.</returns>
        private static async Task<List<PridanexReworkFirmwareUpdate>> GetUpdatesAsync(
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returns null rather than an empty list when nothing can be scanned. Both callers
            // treat null and empty the same.
            if (!Directory.Exists(UpdatePathFirmware))
            {
                return null;
            }

            // AllDirectories includes the three board subfolders the downloads fill.
            var updateFiles = Directory.EnumerateFiles(UpdatePathFirmware, "*.bin", SearchOption.AllDirectories).ToList();

            if (!updateFiles.Any())
            {
                return null;
            }

            var updates = new List<PridanexReworkFirmwareUpdate>();

            foreach (string file in updateFiles)
            {
                var update = new PridanexReworkFirmwareUpdate();
                // A file that throws InvalidDataException is logged and skipped, so one bad file
                // does not block the rest. Other exceptions propagate.
                try
                {
                    await update.LoadUpdate(file, cancellationToken).ConfigureAwait(false);
                    updates.Add(update);
                }
                catch (InvalidDataException ex)
                {
                    if (Logger.IsWarnEnabled)
                    {
                        Logger.Warn("InvalidDataException occurs in GetUpdatesAsync method.", ex);
                    }
                }
            }
            return updates;
        }

        /// <summary>
        /// Determines whether a firmware update can be execute or not.
        /// </summary>
        /// <returns>Always true.</returns>
        private bool CanExecuteFirmwareUpdate()
        {
            // Passed as the CanExecute predicate of the notification command.
            return true;
        }

        /// <summary>
        /// Changes the firmware to boot loader mode asynchrounosly.
        /// </summary>
        /// <param name="updateTarget">The update target.</param>
        /// <param name="attempt">The number of this attempt, at most <see cref="BootloaderModeAttempts"/>.</param>
        /// <returns>a <see cref="Task"/> that returns a value indicating whether the board is in boot loader mode.</returns>
        private async Task<bool> ChangeToBootloaderModeAsync(HR550BoardTypes updateTarget, int attempt = 1)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Changing the target board '{0}' to bootloader mode......", updateTarget));
            }

            // Requests mode 0x00, the value CheckBootLoaderModeAsync accepts as bootloader mode.
            // The reset that follows makes the board come up in that mode.
            await _systemBoardControlManager.SetDeviceModeAsync(updateTarget, 0x00).ConfigureAwait(false);
            await _systemBoardControlManager.ResetDeviceAsync(updateTarget).ConfigureAwait(false);

            // Fixed wait for the board to restart before its mode is read back.
            await Task.Delay(5000).ConfigureAwait(false);

            // check it
            if (!await CheckBootLoaderModeAsync(updateTarget).ConfigureAwait(false))
            {
                return attempt < BootloaderModeAttempts &&
                       await ChangeToBootloaderModeAsync(updateTarget, attempt + 1).ConfigureAwait(false);
            }
            return true;
        }

        /// <summary>
        /// Checks the boot loader mode asynchronously.
        /// </summary>
        /// <param name="updateTarget">The update target.</param>
        /// <returns>a <see cref="Task"/> that represents an asynchronous operation.</returns>
        private async Task<bool> CheckBootLoaderModeAsync(HR550BoardTypes updateTarget)
        {
            // Only mode 0 counts as bootloader mode. Any other value returns false and logs
            // nothing.
            byte mode = await _systemBoardControlManager.GetDeviceModeAsync(updateTarget).ConfigureAwait(false);

            if (Logger.IsWarnEnabled && mode == 0)
            {
                Logger.Warn(string.Format("Update target board'{0}' is in boot loader mode.", updateTarget));
            }
            return mode == 0;
        }

        /// <summary>
        /// Checks for update asynchronous.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>a <see cref="Task" /></returns>
        private async Task CheckForUpdateAutoAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The notification is posted only when the check finds a compatible, newer update.
            if (await CheckForUpdateAsync(cancellationToken).ConfigureAwait(false))
            {
                // The command's handler is ExecuteFirmwareUpdateAsync, and its CanExecute always
                // allows it.
                var notification = new UpdateNotification(FirmWareNotificationKey, _localizationService.GetStringByKey("FirmwareUpdateNotificationTitleKey"), _localizationService.GetStringByKey("FirmwareUpdateNotificationMessageKey"), DelegateCommand.FromAsyncHandler(ExecuteFirmwareUpdateAsync, CanExecuteFirmwareUpdate));

                _notificationService.PostNotification(notification);
            }
        }

        /// <summary>
        /// Creates the directories.
        /// </summary>
        private void CreateDirectories()
        {
            // CreateDirectory does nothing for folders that already exist, so repeating this on
            // every check pass is harmless.
            Directory.CreateDirectory(UpdatePathFirmware);
            Directory.CreateDirectory(UpdatePathFirmwareControlBoard);
            Directory.CreateDirectory(UpdatePathFirmwarePowerBoard);
            Directory.CreateDirectory(UpdatePathFirmwareSatellite);
        }


        /// <summary>
        /// Runs when the notification command fires. It rescans the local files without downloading
        /// again and picks one file path per board type. It then opens the dialog, and the loading
        /// screen is hidden in the finally whatever happens.
        /// </summary>
        private async Task ExecuteFirmwareUpdateAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Executing Firmware updates......");
            }

            await _loadingService.ShowLoadingScreenAsync("DefaultLoadingMessage").ConfigureAwait(false);

            try
            {
                // The notification is removed before the scan, so it disappears even when no
                // usable update turns up.
                _notificationService.RemoveNotificationByKey(FirmWareNotificationKey);

                // Rescans the folder instead of reusing the check's results, so files changed
                // since then are taken into account.
                List<PridanexReworkFirmwareUpdate> updates = await GetUpdatesAsync().ConfigureAwait(false);

                if (updates == null || updates.Count == 0)
                {
                    return;
                }

                List<PridanexReworkFirmwareUpdate> compatibleUpdates =
                    await
                        GetCompatibleUpdateAsync(updates)
                            .ConfigureAwait(false);

                // Each board type gets the first matching entry or a null path. Both satellite
                // boards share Hr550Satellite, and the heating head entry precedes the bottom
                // heater entry in the compatible list. When both exist, only the heating head's
                // file reaches the dialog.
                string controlBoard =
                    compatibleUpdates?.FirstOrDefault(u => u.TargetBoard == BoardType.Hr550Controller)?.FilePath;
                string powerBoard =
                    compatibleUpdates?.FirstOrDefault(u => u.TargetBoard == BoardType.Hr550Powerboard)?.FilePath;
                string satellite =
                    compatibleUpdates?.FirstOrDefault(u => u.TargetBoard == BoardType.Hr550Satellite)?.FilePath;

                // The view model receives this manager together with the three paths, any of which
                // may be null.
                _dialogService.ShowSpecialViewModel(new FirmwareUpdateProcessActionViewModel(controlBoard,
                    powerBoard,
                    satellite, this, _localizationService));
            }
            finally
            {
                await _loadingService.HideLoadingScreenAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the compatible updates in the given updates.
        /// </summary>
        /// <param name="updates">The updates.</param>
        /// <returns>a <see cref="Task"/> that returns the found compatible updates</returns>
        private async Task<List<PridanexReworkFirmwareUpdate>> GetCompatibleUpdateAsync(
            List<PridanexReworkFirmwareUpdate> updates)
        {
            // Null input gives null. Otherwise the result is a list, possibly empty.
            if (updates == null)
            {
                return null;
            }

            // Item1 holds the installed firmware version as a string, parsed below with new
            // Version, and Item2 identifies the hardware. A null or malformed version string makes
            // new Version throw.
            var controlBoardVersions = await
                _systemBoardControlManager.GetBoardVersionsAsync(HR550BoardTypes.ControlBoard)
                    .ConfigureAwait(false);

            var powerBoardVersions = await
                _systemBoardControlManager.GetBoardVersionsAsync(HR550BoardTypes.PowerBoard)
                    .ConfigureAwait(false);

            var satelliteBottomHeater =
                await _systemBoardControlManager.GetBoardVersionsAsync(HR550BoardTypes.SatelliteBottomHeater)
                    .ConfigureAwait(false);

            var satelliteHeatingHead =
                await _systemBoardControlManager.GetBoardVersionsAsync(HR550BoardTypes.SatelliteHeatingHead)
                    .ConfigureAwait(false);

            // For each board, keeps files with the matching target whose CompatibleHardware
            // contains an entry equal to the board's Item2, then takes the highest
            // FirmwareVersion. Example: compatible files 1.1.0 and 1.3.0 yield 1.3.0.
            PridanexReworkFirmwareUpdate controlBoardUpdate = updates.Where(i => i.TargetBoard == BoardType.Hr550Controller)
                .Where(
                    i =>
                        i.CompatibleHardware.FirstOrDefault(c => c == controlBoardVersions.Item2) != null)
                .OrderByDescending(a => a.FirmwareVersion)
                .FirstOrDefault();

            PridanexReworkFirmwareUpdate powerBoardUpdate =
                updates.Where(i => i.TargetBoard == BoardType.Hr550Powerboard)
                    .Where(
                        i =>
                            i.CompatibleHardware.FirstOrDefault(c => c == powerBoardVersions.Item2) != null)
                    .OrderByDescending(a => a.FirmwareVersion).FirstOrDefault();

            // The heating head and the bottom heater both pick from the same satellite files. One
            // file can therefore be chosen for both and appear twice in the result.
            PridanexReworkFirmwareUpdate satelliteHeatingHeadUpdate =
                updates.Where(i => i.TargetBoard == BoardType.Hr550Satellite)
                    .Where(
                        i =>
                            i.CompatibleHardware.FirstOrDefault(c => c == satelliteHeatingHead.Item2) != null)
                    .OrderByDescending(a => a.FirmwareVersion).FirstOrDefault();
            PridanexReworkFirmwareUpdate satelliteBottomHeaterUpdate =
                updates.Where(i => i.TargetBoard == BoardType.Hr550Satellite)
                    .Where(
                        i =>
                            i.CompatibleHardware.FirstOrDefault(c => c == satelliteBottomHeater.Item2) != null)
                    .OrderByDescending(a => a.FirmwareVersion).FirstOrDefault();

            // The result is ordered as control board, power board, heating head, then bottom
            // heater, and ExecuteFirmwareUpdateAsync relies on that order.
            var result = new List<PridanexReworkFirmwareUpdate>();

            // Only a strictly newer version counts. With 1.2.0 installed, 1.3.0 is added, while
            // 1.2.0 itself is not.
            if (controlBoardUpdate != null &&
                controlBoardUpdate.FirmwareVersion > new Version(controlBoardVersions.Item1))
            {
                result.Add(controlBoardUpdate);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format(
                        "Got a compatible update for control board:compatibleHardware'{0}', filepath '{1}', firmware version '{2}',target board '{3}'",
                        controlBoardUpdate.CompatibleHardware, controlBoardUpdate.FilePath, controlBoardUpdate.FirmwareVersion, controlBoardUpdate.TargetBoard));
                }
            }

            if (powerBoardUpdate != null && powerBoardUpdate.FirmwareVersion > new Version(powerBoardVersions.Item1))
            {
                result.Add(powerBoardUpdate);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format(
                        "Got a compatible update for power board:compatibleHardware'{0}', filepath '{1}', firmware version '{2}',target board '{3}'",
                        powerBoardUpdate.CompatibleHardware, powerBoardUpdate.FilePath, powerBoardUpdate.FirmwareVersion, powerBoardUpdate.TargetBoard));
                }
            }

            if (satelliteHeatingHeadUpdate != null &&
                satelliteHeatingHeadUpdate.FirmwareVersion > new Version(satelliteHeatingHead.Item1))
            {
                result.Add(satelliteHeatingHeadUpdate);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format(
                        "Got a compatible update for heating head:compatibleHardware'{0}', filepath '{1}', firmware version '{2}',target board '{3}'",
                        satelliteHeatingHeadUpdate.CompatibleHardware, satelliteHeatingHeadUpdate.FilePath, satelliteHeatingHeadUpdate.FirmwareVersion, satelliteHeatingHeadUpdate.TargetBoard));
                }
            }

            if (satelliteBottomHeaterUpdate != null &&
                satelliteBottomHeaterUpdate.FirmwareVersion > new Version(satelliteBottomHeater.Item1))
            {
                result.Add(satelliteBottomHeaterUpdate);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format(
                        "Got a compatible update for bottom heater:compatibleHardware'{0}', filepath '{1}', firmware version '{2}',target board '{3}'",
                        satelliteBottomHeaterUpdate.CompatibleHardware, satelliteBottomHeaterUpdate.FilePath, satelliteBottomHeaterUpdate.FirmwareVersion, satelliteBottomHeaterUpdate.TargetBoard));
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the updates from the FTP server.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        private async Task GetUpdatesFromFtpServerAsync(CancellationToken cancellationToken)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    "Fetching updates from FTP server......");
            }

            // If the server cannot be reached the method returns quietly, and the caller carries
            // on with the local files.
            bool serverConnection =
                await
                    _cloudService.CheckServerConnectionAsync()
                        .ConfigureAwait(false);


            // something wrong with the connection
            if (!serverConnection)
            {
                return;
            }

            // The three folder downloads run concurrently. WhenAll waits for all of them and
            // rethrows if any fails, which propagates into CheckForUpdateAsync.
            await Task.WhenAll(new List<Task>
            {
                _cloudService.DownloadAsync(
                    new Uri(Path.Combine(FtpUpdatPath, FtpUpdatPathControlBoard), UriKind.Relative),
                    new Uri(UpdatePathFirmwareControlBoard, UriKind.Absolute), false, null,
                    cancellationToken),
                _cloudService.DownloadAsync(
                    new Uri(Path.Combine(FtpUpdatPath, FtpUpdatPathPowerBoard), UriKind.Relative),
                    new Uri(UpdatePathFirmwarePowerBoard, UriKind.Absolute), false, null,
                    cancellationToken),
                _cloudService.DownloadAsync(
                    new Uri(Path.Combine(FtpUpdatPath, FtpUpdatPathSatellite), UriKind.Relative),
                    new Uri(UpdatePathFirmwareSatellite, UriKind.Absolute), false, null,
                    cancellationToken)
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes firmware to device asynchronously.
        /// </summary>
        /// <param name="updateTarget">The update target.</param>
        /// <param name="buffer">The firmware data.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progress">The progress receiver.</param>
        /// <returns>a <see cref="Task"/> that returns false if the write was cancelled, otherwise true.</returns>
        private async Task<bool> WriteFirmwareToDeviceAsync(HR550BoardTypes updateTarget, byte[] buffer,
            CancellationToken cancellationToken, IProgress<IPridanexProgressIndicator> progress)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Writing Firmware to the target board '{0}'",updateTarget));
            }

            // The frame loop runs on the thread pool. Cancellation is checked before each frame
            // and makes the result false, leaving the device mid-write for the caller's reset.
            return await Task.Run(async () =>
            {
                // ret is the frame index sent with each write and replaced by the device's reply.
                // Sending starts at byte offset 512, so the first 512 bytes of the buffer are
                // never sent by this loop.
                ushort ret = 0;
                var size = 512;

                while (ret != 0xFFFF) //0xffff signalises the last frame
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }
                    // Each frame carries the 16 bytes at offset size. Past the end of the buffer,
                    // Skip/Take yield a shorter or empty array.
                    ret = await _systemBoardControlManager.WriteFirmwareAsync(updateTarget, ret,
                        buffer.Skip(size).Take(16).ToArray()).ConfigureAwait(false);

                    // A 0xFFFE reply triggers a 500 ms pause and restarts from frame 0. That
                    // resets size to 512, so the data is sent again from the beginning.
                    if ((ret & 0xFFFF) == 0xFFFE)
                    {
                        await Task.Delay(500).ConfigureAwait(false);

                        ret = 0x0000;
                    }
                    var percentage = 100;

                    if (ret != 0xFFFF)
                    {
                        // Example with a 1024-byte buffer and a reply of 3: size = 512 + 48 = 560,
                        // and percentage = 56000 / 1024 = 54 after integer division.
                        size = 512 + ret*16;
                        percentage = size*100/buffer.Length;
                    }
                    else
                    {
                        // A 0xFFFF reply ends the loop. The final report then shows 100 percent
                        // with the full buffer length as processed data.
                        size = buffer.Length;
                    }

                    progress?.Report(new PridanexProgressIndicator
                    {
                        Percentage = percentage,
                        TotalData = buffer.Length,
                        ProcessedData = size
                    });
                }

                return true;
            }).ConfigureAwait(false);
        }

        #endregion
    }
}
