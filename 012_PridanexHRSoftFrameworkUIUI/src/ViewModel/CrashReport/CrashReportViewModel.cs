namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.CrashReport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
    using Pridanex.HRSoft.Framework.UI.Localization;

    using log4net;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Mvvm;

    /// <summary>
    ///     Viewmodel class for the crash report window.
    /// </summary>
    /// <seealso cref="Microsoft.Practices.Prism.Mvvm.BindableBase" />
    public class CrashReportViewModel : BindableBase
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="CrashReportViewModel" /> class.
        /// </summary>
        /// <param name="logReportManager"></param>
        /// <param name="localizationService"></param>
        public CrashReportViewModel(ILogReportManager logReportManager, ILocalizationService localizationService)
        {
            this.CloseWindow = false;
            this._logReportManager = logReportManager;
            this._localizationService = localizationService;

            // One token source is shared by the collect step and the zip step. After Cancel, every
            // later call that uses this token sees it as cancelled.
            this._cancellationTokenSource = new CancellationTokenSource();
            this.Progress = 0;
            // Initialize the commands
            this.SendCommand = DelegateCommand.FromAsyncHandler(this.ExecuteSendCommandAsync, this.CanExecuteSendCommand);
            this.CancelCommand = new DelegateCommand(this.ExecuteCancelCommand, this.CanExecuteCancelCommand);
            this.SaveCommand = DelegateCommand.FromAsyncHandler(this.ExecuteSaveCommandAsync, this.CanExecuteSaveCommand);
            this.ShowDataToSendCommand = new DelegateCommand(this.ExecuteShowDataToSendCommand);
            this.ShowPrivacyPolicyCommand = new DelegateCommand(this.ExecuteShowPrivacyPolicyCommand);
            // Collecting starts when the window is loaded, so the dialog is visible before the
            // slow work begins.
            this.WindowLoadedCommand = DelegateCommand.FromAsyncHandler(this.CollectInformationsAsync);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the action.
        /// </summary>
        /// <value>
        ///     The action.
        /// </value>
        public bool? Action { get; private set; }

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
        ///     Gets or sets the description.
        /// </summary>
        /// <value>
        ///     The description.
        /// </value>
        public string Description
        {
            // The value is stored on the manager's LogInfoEntity, not in this view model. When
            // that entity is null, the getter returns null and the setter discards the value.
            get { return this._logReportManager?.LogInfoEntity?.ProblemDescription; }
            set
            {
                if (this._logReportManager?.LogInfoEntity != null)
                {
                    this._logReportManager.LogInfoEntity.ProblemDescription = value;
                    // Raised by hand because SetProperty cannot be used on a field of another
                    // object.
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the email.
        /// </summary>
        /// <value>
        ///     The email.
        /// </value>
        public string Email
        {
            get { return this._logReportManager?.LogInfoEntity?.EmailAdress; }
            set
            {
                if (this._logReportManager?.LogInfoEntity != null)
                {
                    this._logReportManager.LogInfoEntity.EmailAdress = value;
                    OnPropertyChanged(nameof(Email));
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is indeterminate.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is indeterminate; otherwise, <c>false</c>.
        /// </value>
        public bool IsIndeterminate
        {
            get { return this._isIndeterminate; }
            set { SetProperty(ref this._isIndeterminate, value); }
        }

        /// <summary>
        ///     Gets the progress.
        /// </summary>
        /// <value>
        ///     The progress.
        /// </value>
        public int Progress
        {
            get { return this._progress; }
            set
            {
                if (this._progress == value)
                {
                    return;
                }

                SetProperty(ref this._progress, value);
            }
        }

        /// <summary>
        ///     Gets or sets the save command.
        /// </summary>
        /// <value>
        ///     The save command.
        /// </value>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        ///     Gets or sets the send command.
        /// </summary>
        /// <value>
        ///     The send command.
        /// </value>
        public ICommand SendCommand { get; set; }

        /// <summary>
        ///     Gets or sets the show data of crash report, which sent to server.
        /// </summary>
        /// <value>
        ///     The show data to send.
        /// </value>
        public ICommand ShowDataToSendCommand { get; set; }

        /// <summary>
        ///     Gets or sets the show privacy policy command.
        /// </summary>
        /// <value>
        ///     The show privacy policy command.
        /// </value>
        public ICommand ShowPrivacyPolicyCommand { get; set; }

        /// <summary>
        ///     Gets the window header text.
        /// </summary>
        /// <value>
        ///     The window header text.
        /// </value>
        public string WindowHeaderText => this._localizationService.GetStringByKey("CrashReport_WindowHeader");

        /// <summary>
        ///     Gets or sets the window loaded command.
        /// </summary>
        /// <value>
        ///     The window loaded command.
        /// </value>
        public ICommand WindowLoadedCommand { get; set; }

        /// <summary>
        ///     Gets the zip file stream.
        /// </summary>
        /// <value>
        ///     The zip file stream.
        /// </value>
        public Stream ZipFileStream { get; private set; }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Determines whether this instance [can execute cancel command].
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteCancelCommand()
        {
            // Cancel can be used only once while an action is running. ExecuteCancelCommand sets
            // the flag, and nothing shown here clears it.
            return !this._isAlreadyCancelled;
        }

        /// <summary>
        ///     Determines whether this instance [can execute save command].
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteSaveCommand()
        {
            // Save stays disabled while collecting or zipping is running.
            return !this._isActionInProgress;
        }

        /// <summary>
        ///     Determines whether this instance [can execute send command].
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteSendCommand()
        {
            // A null value means the connection check has not finished. Null and false both keep
            // Send disabled.
            return this._hasConnectionToFtpServer.HasValue && this._hasConnectionToFtpServer.Value;
        }

        /// <summary>
        ///     Collects the informations asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task CollectInformationsAsync()
        {
            // Send is disabled before the check starts, so a true value from an earlier check
            // cannot keep it enabled.
            this._hasConnectionToFtpServer = false;
            this.RaiseCanExecuteChange();

            Progress<IPridanexProgressIndicator> collectProgress = new Progress<IPridanexProgressIndicator>();
            // The bar is shown as indeterminate while collecting, even though the reported
            // percentages are still stored.
            this.IsIndeterminate = true;
            this.Progress = 0;
            collectProgress.ProgressChanged += (sender, progressIndicator) => { this.Progress = progressIndicator.Percentage; };
            this._isActionInProgress = true;

            try
            {
                // Both tasks are started before either is awaited, so collecting and the
                // connection check run at the same time.
                Task<Dictionary<string, List<string>>> taskCollectInfos = this._logReportManager.CollectInformationsWithOutInputToZipAsync(collectProgress, this._cancellationTokenSource.Token);
                Task<bool> taskCheckConnection = this._logReportManager.CheckFtpServerConnectionAsync();
                
                // Task.WhenAll rethrows the first failure. OperationCanceledException, which
                // includes TaskCanceledException, closes the dialog; other failures are logged. Because of
                // ConfigureAwait(false), the rest may run off the UI thread, which is why
                // RaiseCanExecuteChange marshals to the dispatcher.
                await Task.WhenAll(new List<Task> { taskCollectInfos, taskCheckConnection }.ToArray()).ConfigureAwait(false);
                // Reading Result does not block here, because both tasks have already completed.
                this._hasConnectionToFtpServer = taskCheckConnection.Result;
                this._collectedInformations = taskCollectInfos.Result;
            }
            catch (OperationCanceledException ex)
            {
                if (this._logger.IsErrorEnabled)
                {
                    this._logger.Error($"Collecting crash report information was canceled by user!", ex);
                }

                // Cancelling while collecting closes the dialog with Action left null, so it
                // counts as neither send nor save.
                this.CloseWindow = true;
            }
            catch (Exception ex)
            {
                if (this._logger.IsErrorEnabled)
                {
                    this._logger.Error($"Collecting crash report information failed!", ex);
                }
            }

            // Runs after success, cancellation and failure. Progress is forced to 100 either way.
            this.IsIndeterminate = false;
            this.Progress = 100;
            this._isActionInProgress = false;
            this.RaiseCanExecuteChange();
        }

        /// <summary>
        ///     Creates the stream asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task CreateStreamAsync()
        {
            // Zips the collected data together with the description and e-mail.
            // _collectedInformations is still null if collecting did not complete.
            Progress<IPridanexProgressIndicator> uploadProgress = new Progress<IPridanexProgressIndicator>();
            this.IsIndeterminate = false;
            this.Progress = 0;
            uploadProgress.ProgressChanged += (sender, progressIndicator) => { this.Progress = progressIndicator.Percentage; };
            this._isActionInProgress = true;
            this.RaiseCanExecuteChange();
            // With ConfigureAwait(true), the code after the await resumes on the caller's context.
            try
            {
                this.ZipFileStream = await this._logReportManager.AddUserInformationAndZipAsync(this._collectedInformations, uploadProgress, this._cancellationTokenSource.Token)
                                        .ConfigureAwait(true);
            }
            finally
            {
                this._isActionInProgress = false;
                this.RaiseCanExecuteChange();
            }
        }

        /// <summary>
        ///     Executes the cancel command.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // When nothing is running, Cancel closes the dialog with Action null. While an action
            // runs, it only signals the token and leaves closing to that action.
            if (!this._isActionInProgress)
            {
                this.Action = null;
                this.CloseWindow = true;

                return;
            }

            // The command is disabled before the token is signalled, so Cancel cannot be pressed a
            // second time.
            this._isAlreadyCancelled = true;
            this.RaiseCanExecuteChange();

            this._cancellationTokenSource.Cancel();
        }

        /// <summary>
        ///     Executes the save command.
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteSaveCommandAsync()
        {
            // Action false means save locally, and true means send. The caller reads Action after
            // the window closes.
            await this.CreateStreamAndCloseAsync(false).ConfigureAwait(false);
        }

        /// <summary>
        ///     Executes the send command.
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteSendCommandAsync()
        {
            await this.CreateStreamAndCloseAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        ///     Creates the stream and closes the window with the given action; a cancelled stream
        ///     closes it with no action.
        /// </summary>
        private async Task CreateStreamAndCloseAsync(bool action)
        {
            try
            {
                await this.CreateStreamAsync().ConfigureAwait(false);
                this.Action = action;
            }
            catch (OperationCanceledException)
            {
                this.Action = null;
            }

            this.CloseWindow = true;
        }

        /// <summary>
        ///     Executes the show data of crash report, which sent to server.
        /// </summary>
        private void ExecuteShowDataToSendCommand()
        {
        }

        /// <summary>
        ///     Executes the show privacy policy command.
        /// </summary>
        private void ExecuteShowPrivacyPolicyCommand()
        {
        }

        /// <summary>
        ///     Raises the can execute change.
        /// </summary>
        private void RaiseCanExecuteChange()
        {
            try
            {
                // CanExecuteChanged has to be raised on the UI thread, and this method is called
                // after ConfigureAwait(false) continuations. It re-enters itself through a
                // synchronous Invoke on the dispatcher.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(this.RaiseCanExecuteChange);
                    return;
                }

                ((DelegateCommand)this.SendCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)this.SaveCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)this.CancelCommand).RaiseCanExecuteChanged();
            }
            catch (TaskCanceledException)
            {
                // Do nothing because the raise is called after the dispatcher is shutdown.
            }
        }

        #endregion

        #region Private variables

        /// <summary>
        ///     The cancellation token source
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        ///     The localization service
        /// </summary>
        private readonly ILocalizationService _localizationService;

        /// <summary>
        ///     The log report manager
        /// </summary>
        private readonly ILogReportManager _logReportManager;

        /// <summary>
        ///     The close window
        /// </summary>
        private bool _closeWindow;

        /// <summary>
        ///     The collected informations
        /// </summary>
        private Dictionary<string, List<string>> _collectedInformations;

        /// <summary>
        ///     The has connection to FTP server
        /// </summary>
        private bool? _hasConnectionToFtpServer;

        /// <summary>
        ///     The is action in progress
        /// </summary>
        private bool _isActionInProgress;

        /// <summary>
        ///     The is already cancelled
        /// </summary>
        private bool _isAlreadyCancelled;

        /// <summary>
        ///     The is indeterminate
        /// </summary>
        private bool _isIndeterminate;

        /// <summary>
        ///     The logger
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     The progress
        /// </summary>
        private int _progress;

        #endregion
    }
}
