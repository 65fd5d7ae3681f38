/*
 * Drives a firmware update of up to three HR550 board images once WindowLoadedCommand runs, and
 * reports per-board and overall progress. StartActionAsync gets the total size of the files from
 * the update manager. It then uploads the control board, power board and satellite images in that
 * order; a step is skipped when its path is blank, and later uploads are skipped after a failure.
 * A shared Progress object turns each upload's reports into Progress and OverallProgress. The
 * cancel command cancels the shared token source and closes the window.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.UI.Localization;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using System.Threading;
using System.IO;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel  
{
    public class FirmwareUpdateProcessActionViewModel : BindableBase
    {
        /// <summary>
        /// One token source serves the whole run, and every board upload receives its token.
        /// </summary>
        readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly string _controlBoardUpdateFile;
        private readonly ILocalizationService _localizationService;
        private readonly string _powerBoardUpdateFile;
        private readonly string _satellitesUpdateFile;
        private readonly IUpdateManager _updateManager;
        private bool _closeWindow;
        private string _headerText;
        private int _overallProgress;
        private int _progress;
        private string _progressName;

        public FirmwareUpdateProcessActionViewModel(string controlBoardUpdateFile,
            string powerBoardUpdateFile, 
            string satellitesUpdateFile, 
            IUpdateManager updateManager,
            ILocalizationService localizationService)
        {
            HasCancelButton = false;
            _controlBoardUpdateFile = controlBoardUpdateFile;
            _powerBoardUpdateFile = powerBoardUpdateFile;
            _satellitesUpdateFile = satellitesUpdateFile;
            _updateManager = updateManager;
            _localizationService = localizationService;
            CloseWindow = false;
            CancelCommand = new DelegateCommand(() =>
                {
                  _cancellationTokenSource.Cancel();
                  CloseWindow = true;
                }
            );

            // The update does not start in the constructor; it runs when WindowLoadedCommand
            // executes.
            WindowLoadedCommand = DelegateCommand.FromAsyncHandler(StartActionAsync);
        }

        public ICommand CancelCommand { get; set; }
        public bool CloseWindow
        {
            get { return _closeWindow; }
            set { SetProperty(ref _closeWindow, value); }
        }

        public bool HasCancelButton { get; set; }
        public string HeaderText
        {
            get { return _headerText; }
            set { SetProperty(ref _headerText, value); }
        }

        public int OverallProgress
        {
            get { return _overallProgress; }
            set { SetProperty(ref _overallProgress, value); }
        }

        public int Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        public string ProgressName
        {
            get { return _progressName; }
            set { SetProperty(ref _progressName, value); }
        }

        public string WindowHeaderText
        {
            get { return _localizationService.GetStringByKey("FirmwareUpdate_WindowHeader"); }
        }

        public ICommand WindowLoadedCommand { get; set; }

        private async Task<bool> StartActionAsync()
        {
            // Progress<T> captures the current synchronization context when it is constructed.
            // When this runs on the UI thread, the handler is posted there even though the awaits
            // below use ConfigureAwait(false).
            var uploadProgress = new Progress<IPridanexProgressIndicator>();
            Progress = 0;

            // The satellite file is listed twice because it is uploaded twice, once for each
            // satellite board type, so the total matches the two additions counted below.
            var overallFileSize = _updateManager.GetOverallUpdateFileSize(new[]
            {
                _controlBoardUpdateFile,
                _powerBoardUpdateFile,
                _satellitesUpdateFile,
                _satellitesUpdateFile
            });
            // Holds the bytes of the files already finished; the handler adds the running upload's
            // ProcessedData to it. Example: with a 1,000-byte total, 400 bytes finished and 100
            // processed in the current upload, OverallProgress is (400+100)*100/1000 = 50.
            long processedData = 0;

            uploadProgress.ProgressChanged += (sender, i) =>
            {
                // With a zero total the handler leaves OverallProgress unchanged.
                if (overallFileSize != 0)
                {
                    // Multiplying before dividing keeps precision in the long arithmetic; dividing
                    // first would give 0 for any partial file.
                    OverallProgress = (int) (((processedData + i.ProcessedData)*100)/overallFileSize);
                }

                Progress = i.Percentage;
            };

            HeaderText = _localizationService.GetStringByKey("FirmwareUpdateKey");
            var isSuccessfull = true;

            if (! string.IsNullOrWhiteSpace(_controlBoardUpdateFile))
            {
                Progress = 0;
                ProgressName = _localizationService.GetStringByKey("ControlBoardFirmwareUpdateKey");

                isSuccessfull = await _updateManager.FirmwareUpdateHr550BoardAsync(HR550BoardTypes.ControlBoard, _controlBoardUpdateFile, uploadProgress, _cancellationTokenSource.Token).ConfigureAwait(false);
                processedData += new FileInfo(_controlBoardUpdateFile).Length;
                OverallProgress = (int)((processedData * 100) / overallFileSize);
            }

            if (!string.IsNullOrWhiteSpace(_powerBoardUpdateFile))
            {
                Progress = 0;
                ProgressName = _localizationService.GetStringByKey("PowerBoardFirmwareUpdateKey");
                // Once a board fails, later boards are not flashed, but their names, progress
                // resets and sizes are still stepped through.
                if (isSuccessfull)
                {
                    isSuccessfull = await _updateManager.FirmwareUpdateHr550BoardAsync(HR550BoardTypes.PowerBoard, _powerBoardUpdateFile, uploadProgress, _cancellationTokenSource.Token).ConfigureAwait(false);
                }
                // Counted even when the upload was skipped after an earlier failure, so
                // OverallProgress still advances.
                processedData += new FileInfo(_powerBoardUpdateFile).Length;
                OverallProgress = (int)((processedData * 100) / overallFileSize);
            }

            if (!string.IsNullOrWhiteSpace(_satellitesUpdateFile))
            {
                Progress = 0;
                ProgressName = _localizationService.GetStringByKey("SatelliteHeatingHeadFirmwareUpdateKey");

                if (isSuccessfull)
                {
                    isSuccessfull = await _updateManager.FirmwareUpdateHr550BoardAsync(HR550BoardTypes.SatelliteHeatingHead, _satellitesUpdateFile, uploadProgress, _cancellationTokenSource.Token).ConfigureAwait(false);
                }
                processedData += new FileInfo(_satellitesUpdateFile).Length;
                OverallProgress = (int)((processedData * 100) / overallFileSize);

                Progress = 0;
                ProgressName = _localizationService.GetStringByKey("SatelliteHandleFirmwareUpdateKey");
                if (isSuccessfull)
                {
                    // The same satellite image goes to the second satellite board type.
                    isSuccessfull = await _updateManager.FirmwareUpdateHr550BoardAsync(HR550BoardTypes.SatelliteBottomHeater, _satellitesUpdateFile, uploadProgress, _cancellationTokenSource.Token).ConfigureAwait(false);
                }
                processedData += new FileInfo(_satellitesUpdateFile).Length;
                OverallProgress = (int)((processedData * 100) / overallFileSize);
            }

            // Closes the window after failure as well as after success.
            CloseWindow = true;

            return isSuccessfull;
        }
    }
}
