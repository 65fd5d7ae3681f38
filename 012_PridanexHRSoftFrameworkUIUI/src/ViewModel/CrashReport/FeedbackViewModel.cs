namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.CrashReport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using Pridanex.HRSoft.Framework.Common.Entities;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
    using Pridanex.HRSoft.Framework.Common.Utils.Extensions;
    using Pridanex.HRSoft.Framework.UI.Localization;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Mvvm;

    /// <summary>
    ///     The view model class for the feedback report window.
    /// </summary>
    /// <seealso cref="Microsoft.Practices.Prism.Mvvm.BindableBase" />
    public class FeedbackViewModel : BindableBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="FeedbackViewModel" /> class.
        /// </summary>
        /// <param name="localizationService"></param>
        /// <param name="zipService"></param>
        /// <param name="cloudService"></param>
        /// <param name="dialogService"></param>
        public FeedbackViewModel(ILocalizationService localizationService, IZipService zipService, ICloudService cloudService, IDialogService dialogService)
        {
            // Each dialog gets a new entity. The view binds the user's input to it.
            this.FeedbackEntity = new PridanexFeedbackEntity();
            this._localizationService = localizationService;
            this._zipService = zipService;
            this._cloudService = cloudService;
            this._dialogService = dialogService;
            this._cancellationTokenSource = new CancellationTokenSource();

            this.CloseWindow = false;
            
            // Initialize the commands
            this.SendCommand = DelegateCommand.FromAsyncHandler(this.ExecuteSendCommandAsync, this.CanExecuteSendCommand);
            // Cancel stays enabled until it has been used once while an action was running.
            this.CancelCommand = new DelegateCommand(this.ExecuteCancelCommand, this.CanExecuteCancelCommand);

            // Execute async commands
            CheckCloudConnectionAsync().ConfigureAwait(true);
        }

        #region Public Properties

        /// <summary>
        ///     Gets or sets the cancel command.
        /// </summary>
        /// <value>
        ///     The cancel command.
        /// </value>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [close window].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [close window]; otherwise, <c>false</c>.
        /// </value>
        public bool CloseWindow
        {
            get { return this._closeWindow; }
            set { SetProperty(ref this._closeWindow, value); }
        }

        /// <summary>
        ///     Gets the feedback entity.
        /// </summary>
        /// <value>
        ///     The feedback entity.
        /// </value>
        public IPridanexFeedbackEntity FeedbackEntity
        {
            get { return this._feedbackEntity; }
            set { SetProperty(ref this._feedbackEntity, value); }
        }

        /// <summary>
        ///     Gets or sets the send command.
        /// </summary>
        /// <value>
        ///     The send command.
        /// </value>
        public ICommand SendCommand { get; set; }
        
        /// <summary>
        ///     Gets the window header text.
        /// </summary>
        /// <value>
        ///     The window header text.
        /// </value>
        public string WindowHeaderText => this._localizationService.GetStringByKey("FeedbackReport_HeaderText");

        /// <summary>
        ///     Gets or sets the window loaded command.
        /// </summary>
        /// <value>
        ///     The window loaded command.
        /// </value>
        public ICommand WindowLoadedCommand { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Determines whether this instance [can execute cancel command].
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteCancelCommand()
        {
            return !this._isAlreadyCancelled;
        }

        /// <summary>
        ///     Determines whether this instance [can execute send command].
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteSendCommand()
        {
            // Stays false until the connection check started from the constructor completes with
            // true.
            return this._hasConnectionToFtpServer;
        }

        /// <summary>
        ///     Checks the connection to the cloud.
        /// </summary>
        /// <returns></returns>
        private async Task CheckCloudConnectionAsync()
        {
            // This runs from the constructor without being awaited there. Without ConfigureAwait,
            // the await resumes on the captured context, so RaiseCanExecuteChanged runs on the
            // thread that built the view model.
            this._hasConnectionToFtpServer = await this._cloudService.CheckServerConnectionAsync();
            ((DelegateCommand)this.SendCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        ///     Creates the temporary files for zipping.
        /// </summary>
        /// <returns></returns>
        private async Task CreateTempFilesAsync()
        {
            Directory.CreateDirectory(Path);
            // The report text is whatever the entity's ToString returns. Blank text, or text that
            // converts to no bytes, leaves no new file written.
            string stringFeedBackReport = this.FeedbackEntity.ToString();
            if (string.IsNullOrWhiteSpace(stringFeedBackReport))
            {
                return;
            }

            byte[] feedBackByte = stringFeedBackReport.ConvertToByteArray();
            if (feedBackByte == null || feedBackByte.Length == 0)
            {
                return;
            }

            // FileMode.Create overwrites an existing file; the folder is created above.
            using (FileStream fs = new FileStream(FeedbackReportPath, FileMode.Create))
            {
                await fs.WriteAsync(feedBackByte, 0, feedBackByte.Length).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Creates the zip from temporary files.
        /// </summary>
        /// <returns></returns>
        private Stream CreateZip()
        {
            // A single list holding only the report file is passed to the zip service.
            Dictionary<string, List<string>> zipDitionary = new Dictionary<string, List<string>>();
            List<string> filesList = new List<string> { FeedbackReportPath };
            this._zipService.AddFiles2Zip(ref zipDitionary, string.Empty, filesList);
            // The zip is built in memory, so the temporary files can be deleted right after this
            // call.
            Stream retVal = new MemoryStream();
            this._zipService.ZipFiles(zipDitionary, ref retVal);
            return retVal;
        }

        /// <summary>
        ///     Executes the cancel command.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // When nothing is running, Cancel just closes the window. Otherwise it disables itself
            // and signals the token.
            if (!this._isActionInProgress)
            {
                this.CloseWindow = true;

                return;
            }

            this._isAlreadyCancelled = true;
            this.RaiseCanExecuteChange();

            this._cancellationTokenSource.Cancel();
        }

        /// <summary>
        ///     Executes the send command.
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteSendCommandAsync()
        {
            try
            {
                // The connection is checked again right before sending. If it fails, the method
                // returns and the window stays open.
                if (!await this._cloudService.CheckServerConnectionAsync().ConfigureAwait(true))
                {
                    return;
                }

                // Set before creating the files, so a Cancel during this step signals the token
                // instead of closing the window.
                this._isActionInProgress = true;
                await CreateTempFilesAsync().ConfigureAwait(true);
                Stream zipStream = this.CreateZip();
                // File.Delete does not throw when the file is missing.
                File.Delete(System.IO.Path.Combine(Path, ScreenshotFileName));
                File.Delete(FeedbackReportPath);
                File.Delete(System.IO.Path.Combine(Path, ZipFileName));

                // The current date in day, month, four-digit year form plus a new GUID keeps each
                // upload name unique. Path.Combine joins the parts with the Windows directory
                // separator.
                Uri uri = new Uri(System.IO.Path.Combine("HRSoft 2", "Feedback Reports", $"FeedbackReport_{DateTime.Now:ddMMyyyy}_{Guid.NewGuid()}.zip"), UriKind.Relative);

                // The upload dialog is queued on the UI thread and not awaited. This window closes
                // without waiting for the upload, and nothing is shown when there is no current
                // application.
                Application.Current?.Dispatcher?.InvokeAsync(() =>
                    {
                        this._dialogService.ShowSpecialViewModel(new UserFeedbackUploadViewModel(
                                                                     this._localizationService,
                                                                     zipStream,
                                                                     this._cloudService,
                                                                     uri,
                                                                     "FeedbackReport_WindowHeader",
                                                                     "SendFeedbackReportKey"));
                    });

                this._isActionInProgress = false;
                this.CloseWindow = true;
            }
            catch (TaskCanceledException)
            {
                // Do nothing because the raise is called after the dispatcher is shutdown.
            }
            finally
            {
                this._isActionInProgress = false;
            }
        }

        /// <summary>
        ///     Raises the can execute change.
        /// </summary>
        private void RaiseCanExecuteChange()
        {
            ((DelegateCommand)this.SendCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)this.CancelCommand).RaiseCanExecuteChanged();
        }

        #endregion

        /// <summary>
        ///     The full path to the save the feedback report
        /// </summary>
        private static readonly string FeedbackReportPath = System.IO.Path.Combine(Path, "FeedbackReport.txt");

        #region Consts

        /// <summary>
        ///     Some feedback information that are saved.
        /// </summary>
        private const string Path = @"C:\Temp";

        /// <summary>
        ///     The screenshot file name on the environment.
        /// </summary>
        private const string ScreenshotFileName = "Screenshot.png";

        /// <summary>
        ///     The zip file name on the environment.
        /// </summary>
        private const string ZipFileName = "FeedbackReport.zip";

        #endregion

        #region Private variables

        /// <summary>
        ///     The cancellation token source
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        ///     The cloud service
        /// </summary>
        private readonly ICloudService _cloudService;

        /// <summary>
        ///     The dialog service
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        ///     The localization service
        /// </summary>
        private readonly ILocalizationService _localizationService;

        /// <summary>
        ///     The zip service
        /// </summary>
        private readonly IZipService _zipService;

        /// <summary>
        ///     The close window
        /// </summary>
        private bool _closeWindow;

        /// <summary>
        ///     The feedback entity
        /// </summary>
        private IPridanexFeedbackEntity _feedbackEntity;

        /// <summary>
        ///     The has connection to FTP server
        /// </summary>
        private bool _hasConnectionToFtpServer;

        /// <summary>
        ///     The include screenshot
        /// </summary>
        private bool _includeScreenshot;

        /// <summary>
        ///     The is action in progress
        /// </summary>
        private bool _isActionInProgress;

        /// <summary>
        ///     The is already cancelled
        /// </summary>
        private bool _isAlreadyCancelled;

        /// <summary>
        ///     The screenshot
        /// </summary>
        private BitmapSource _screenshot;

        #endregion
    }
}
