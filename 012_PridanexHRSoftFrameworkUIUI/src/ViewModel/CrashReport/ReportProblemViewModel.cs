/*
 * Backs a window where the user describes a problem and sends it, optionally with a screenshot of
 * the application's main window. Sending checks the cloud connection again and writes the
 * screenshot and the entity's text into a scratch folder. Both are then packed into an in-memory
 * zip, the scratch files are deleted, and the zip stream goes to an upload dialog before this
 * window is asked to close. The send command stays disabled until the connection check started by
 * the constructor succeeds. Cancel either closes the window or, while a send runs, cancels the
 * token source and disables itself.
 */
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Utils.Extensions;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Utils.Helpers;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.CrashReport
{
	public class ReportProblemViewModel : BindableBase
	{
		#region Fields

		/// <summary>
		/// Scratch folder for the screenshot and text file; it is created before the files are
		/// written if it does not exist.
		/// </summary>
		private const string Path = @"C:\Temp";

		/// <summary>
		/// Saved into the scratch folder and zipped only when IncludeScreenshot is true, then
		/// deleted after zipping.
		/// </summary>
		private const string ScreenshotFileName = "Screenshot.png";

		private const string ZipFileName = "ProblemRecord.zip";

		/// <summary>
		/// Holds the text form of ProblemEntity. CreateTempFilesAsync writes it, and CreateZip
		/// always lists it for the zip.
		/// </summary>
		private static readonly string ProblemReportPath = System.IO.Path.Combine(Path, "ProblemReport.txt");

		/// <summary>
		/// Created once, so after one cancel it stays cancelled for the life of this view model.
		/// </summary>
		private readonly CancellationTokenSource _cancellationTokenSource;

		private readonly ICloudService _cloudService;

		private readonly IDialogService _dialogService;

		private readonly ILocalizationService _localizationService;

		private readonly IZipService _zipService;

		private bool _closeWindow;

		/// <summary>
		/// Read by CanExecuteSendCommand, and false until the constructor's connection check
		/// completes.
		/// </summary>
		private bool _hasConnectionToFtpServer;

		private bool _includeScreenshot;

		/// <summary>
		/// Decides whether Cancel closes the window (false) or cancels the running send (true).
		/// </summary>
		private bool _isActionInProgress;

		/// <summary>
		/// Once set, CanExecuteCancelCommand returns false, and nothing here sets it back.
		/// </summary>
		private bool _isAlreadyCancelled;

		private IPridanexProblemEntity _problemEntity;

		private BitmapSource _screenshot;

		#endregion Fields

		#region Constructors

		public ReportProblemViewModel(
			ILocalizationService localizationService,
			IZipService zipService,
			ICloudService cloudService,
			IDialogService dialogService)
		{
			ProblemEntity = new PridanexProblemEntity();
			_localizationService = localizationService;
			_zipService = zipService;
			_cloudService = cloudService;
			_dialogService = dialogService;
			_cancellationTokenSource = new CancellationTokenSource();
			// The field starts false, so this change runs the setter, which already takes a
			// screenshot before the window has loaded.
			IncludeScreenshot = true;
			CloseWindow = false;
			SendCommand = DelegateCommand.FromAsyncHandler(ExecuteSendCommandAsync, CanExecuteSendCommand);
			CancelCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
			// Retakes the screenshot once the window is loaded, replacing the one taken during
			// construction.
			WindowLoadedCommand = new DelegateCommand(TakeScreenshot);

			// Not awaited. When the check finishes, it stores the result and refreshes SendCommand
			// so the button can become enabled.
			CheckCloudConnectionAsync().ConfigureAwait(true);
		}

		#endregion Constructors

		#region Properties

		public ICommand CancelCommand { get; set; }

		public bool CloseWindow
		{
			get { return _closeWindow; }
			set { SetProperty(ref _closeWindow, value); }
		}

		public bool IncludeScreenshot
		{
			get { return _includeScreenshot; }
			// Any change retakes the screenshot, even turning the option off. When off, the image
			// is kept but skipped when saving and zipping.
			set
			{
				if (_includeScreenshot == value)
				{
					return;
				}

				SetProperty(ref _includeScreenshot, value);
				TakeScreenshot();
			}
		}

		public IPridanexProblemEntity ProblemEntity
		{
			get { return _problemEntity; }
			set { SetProperty(ref _problemEntity, value); }
		}

		public BitmapSource Screenshot
		{
			get { return _screenshot; }
			set
			{
				if (_screenshot == value)
				{
					return;
				}

				SetProperty(ref _screenshot, value);
			}
		}

		public ICommand SendCommand { get; set; }

		/// <summary>
		/// Looked up through the localization service on every read.
		/// </summary>
		public string WindowHeaderText => _localizationService.GetStringByKey("ReportProblem_HeaderText");

		public ICommand WindowLoadedCommand { get; set; }

		#endregion Properties

		#region Methods

		private bool CanExecuteCancelCommand()
		{
			return !_isAlreadyCancelled;
		}

		private bool CanExecuteSendCommand()
		{
			return _hasConnectionToFtpServer;
		}

		private async Task CheckCloudConnectionAsync()
		{
			// ConfigureAwait(true) resumes on the captured context, so the CanExecute refresh runs
			// on the thread that built the view model.
			_hasConnectionToFtpServer = await _cloudService.CheckServerConnectionAsync().ConfigureAwait(true);
			((DelegateCommand)SendCommand).RaiseCanExecuteChanged();
		}

		private async Task CreateTempFilesAsync()
		{
			// CreateDirectory does nothing if the folder already exists.
			Directory.CreateDirectory(Path);

			if (IncludeScreenshot)
			{
				await ImageHelper.SaveImageAsync(Screenshot, Path, ScreenshotFileName).ConfigureAwait(true);
			}

			// A blank text, or one that converts to no bytes, ends the method without writing the
			// report file. By then the screenshot may already be saved.
			var data = ProblemEntity.ToString();

			if (string.IsNullOrWhiteSpace(data))
			{
				return;
			}

			var byteArray = data.ConvertToByteArray();

			if (byteArray == null || byteArray.Length == 0)
			{
				return;
			}

			// FileMode.Create overwrites a report file left from an earlier send.
			using (var fileStream = new FileStream(ProblemReportPath, FileMode.Create))
			{
				await fileStream.WriteAsync(byteArray, 0, byteArray.Length).ConfigureAwait(false);
			}
		}

		private Stream CreateZip()
		{
			var zipDirectoryContentToAdd = new Dictionary<string, List<string>>();
			var filesToAdd = new List<string> { ProblemReportPath };

			if (IncludeScreenshot)
			{
				filesToAdd.Add(System.IO.Path.Combine(Path, ScreenshotFileName));
			}

			// The dictionary is passed by ref so the zip service can fill it from the flat file
			// list.
			_zipService.AddFiles2Zip(ref zipDirectoryContentToAdd, string.Empty, filesToAdd);
			// Returned to the caller and passed on to the upload view model, so it is not disposed
			// here.
			Stream outputStream = new MemoryStream();
			_zipService.ZipFiles(zipDirectoryContentToAdd, ref outputStream, null);
			return outputStream;
		}

		private void ExecuteCancelCommand()
		{
			if (!_isActionInProgress)
			{
				CloseWindow = true;
				return;
			}

			// Reached only while a send is in progress.
			_isAlreadyCancelled = true;
			RaiseCanExecuteChange();
			_cancellationTokenSource.Cancel();
		}

		private async Task ExecuteSendCommandAsync()
		{
			try
			{
				// If this check fails, the send ends quietly and the window stays open.
				var allFilesReadyAndConnected = await _cloudService.CheckServerConnectionAsync().ConfigureAwait(true);

				if (!allFilesReadyAndConnected)
				{
					return;
				}

				_isActionInProgress = true;
				await CreateTempFilesAsync().ConfigureAwait(true);

				var zipStream = CreateZip();
				// Runs after CreateZip has returned the stream, so the scratch copies are removed
				// right away.
				File.Delete(System.IO.Path.Combine(Path, ScreenshotFileName));
				File.Delete(ProblemReportPath);
				File.Delete(System.IO.Path.Combine(Path, ZipFileName));

				// A relative path under HRSoft 2\Problem Reports. The ddMMyyyy stamp plus a new
				// Guid keeps names from clashing between sends on the same day.
				var fileSaveLocation = new Uri(System.IO.Path.Combine("HRSoft 2", "Problem Reports",
					$"ProblemReport_{DateTime.Now:ddMMyyyy}_{Guid.NewGuid()}.zip"),
					UriKind.Relative);

				// Queued on the UI dispatcher and not awaited, so the window can close below while
				// the upload dialog opens with the zip stream and two localization keys.
				Application.Current.Dispatcher.InvokeAsync(() => _dialogService.ShowSpecialViewModel(new UserFeedbackUploadViewModel(_localizationService, zipStream, _cloudService, fileSaveLocation, "UploadProblemReport_WindowHeader", "UploadProblemReportKey")));

				_isActionInProgress = false;
				CloseWindow = true;
			}
			catch (TaskCanceledException)
			{
			}
			finally
			{
				// Also clears the flag after the early return and after a cancelled send.
				_isActionInProgress = false;
			}
		}

		/// <summary>
		/// Refreshes both commands; used after a cancel so the Cancel button becomes disabled.
		/// </summary>
		private void RaiseCanExecuteChange()
		{
			((DelegateCommand)SendCommand).RaiseCanExecuteChanged();
			((DelegateCommand)CancelCommand).RaiseCanExecuteChanged();
		}

		private void TakeScreenshot()
		{
			// Captures the application's main window, not the report window itself.
			Screenshot = WPFHelpers.GetBitmapFrameFromElement(Application.Current.MainWindow);
		}

		#endregion Methods
	}
}
