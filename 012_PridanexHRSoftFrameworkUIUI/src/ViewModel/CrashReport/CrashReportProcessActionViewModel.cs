namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.CrashReport
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
    using Pridanex.HRSoft.Framework.UI.Localization;
    using log4net;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Mvvm;

    /// <summary>
    ///     Viewmodel class to wrap the methods to upload or store a zip file to the server
    /// </summary>
    /// <seealso cref="Microsoft.Practices.Prism.Mvvm.BindableBase" />
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Is ok, because the bindings need public porperies")]
    public class CrashReportProcessActionViewModel : BindableBase
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="CrashReportProcessActionViewModel" /> class.
        /// </summary>
        /// <param name="logReportManager"></param>
        /// <param name="localizationService"></param>
        /// <param name="zipFileStream"></param>
        /// <param name="upload"></param>
        public CrashReportProcessActionViewModel(ILogReportManager logReportManager
            , ILocalizationService localizationService
            , Stream zipFileStream
            , bool upload)
        {
            _logReportManager = logReportManager;
            _localizationService = localizationService;
            _zipFileStream = zipFileStream;
            _upload = upload;
            CloseWindow = false;

            // Cancel signals the token passed to the running upload or save and closes the window
            // at once. It does not wait for that operation to end.
            this.CancelCommand = new DelegateCommand(() =>
            {
                _cancellationTokenSource.Cancel();
                CloseWindow = true;
            });
            // The upload or save starts when the view raises its loaded command, not in the
            // constructor.
            this.WindowLoadedCommand = DelegateCommand.FromAsyncHandler(this.StartActionAsync);
        }

        #endregion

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
        ///     Gets or sets the header text.
        /// </summary>
        /// <value>
        ///     The header text.
        /// </value>
        public string HeaderText
        {
            get { return this._headerText; }
            set { SetProperty(ref this._headerText, value); }
        }

        /// <summary>
        ///     Gets or sets the progress.
        /// </summary>
        /// <value>
        ///     The progress.
        /// </value>
        public int Progress
        {
            get { return this._progress; }
            set { SetProperty(ref this._progress, value); }
        }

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

        #endregion

        #region Private Methods

        /// <summary>
        ///     Starts the action asynchronous.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> StartActionAsync()
        {
            // Progress<T> captures the synchronization context that is current when it is
            // constructed. Creating it here, before the first await, makes ProgressChanged run on
            // the thread that started the action.
            Progress<IPridanexProgressIndicator> uploadProgress = new Progress<IPridanexProgressIndicator>();
            this.Progress = 0;
            uploadProgress.ProgressChanged += (sender, i) => { this.Progress = i.Percentage; };

            bool result;
            // _upload is fixed at construction and selects either a server upload or a local save
            // of the same zip stream.
            if (_upload)
            {
                // The header is set before the await so it is visible while the operation runs.
                this.HeaderText = this._localizationService.GetStringByKey("SendCrashReportKey");
                // Because of ConfigureAwait(false), the code after this await may run on a
                // thread-pool thread.
                result = await this._logReportManager.UploadLogFilesAsync(this._zipFileStream, uploadProgress, this._cancellationTokenSource.Token)
                                    .ConfigureAwait(false);
            }
            else
            {
                this.HeaderText = this._localizationService.GetStringByKey("StoreCrashReportKey");
                result = await this._logReportManager.SaveLogFilesAsync(this._zipFileStream, uploadProgress, this._cancellationTokenSource.Token)
                                    .ConfigureAwait(false);
            }

            // Reached only when the manager call returns without throwing. The window closes
            // whether the result is true or false.
            this.CloseWindow = true;
            return result;
        }

        #endregion


        #region Private Variables

        /// <summary>
        ///     The localization service
        /// </summary>
        private readonly ILocalizationService _localizationService;

        /// <summary>
        ///     The log report manager
        /// </summary>
        private readonly ILogReportManager _logReportManager;

        /// <summary>
        ///     Whether the zip file is uploaded or stored
        /// </summary>
        private readonly bool _upload;

        /// <summary>
        ///     The zip file stream
        /// </summary>
        private readonly Stream _zipFileStream;

        /// <summary>
        ///     The close window
        /// </summary>
        private bool _closeWindow;

        /// <summary>
        ///     The header text
        /// </summary>
        private string _headerText;

        private int _progress;

        /// <summary>
        /// One token source for the lifetime of the dialog. Once cancelled, it stays cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        #endregion
    }
}
