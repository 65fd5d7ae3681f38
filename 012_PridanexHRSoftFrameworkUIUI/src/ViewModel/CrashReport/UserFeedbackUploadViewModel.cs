/*
 * Uploads a prepared stream to the cloud service once its window has loaded, mirrors upload
 * progress into a bindable percentage and raises CloseWindow when the upload returns. Header texts
 * are resolved from localization keys given by the caller.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.CrashReport
{
	public class UserFeedbackUploadViewModel : BindableBase
	{
		#region Fields

		private readonly ICloudService _cloudService;

		private readonly ILocalizationService _localizationService;

		private readonly Stream _stream;

		private readonly Uri _uploadUri;

		private bool _closeWindow;

		private int _progress;

		#endregion Fields

		#region Constructors

		public UserFeedbackUploadViewModel(ILocalizationService localizationService,
			Stream stream,
			ICloudService cloudService,
			Uri uploadUri,
			string windowHeaderTextKey,
			string textKey)
		{
			_localizationService = localizationService;
			_stream = stream;
			_cloudService = cloudService;
			_uploadUri = uploadUri;
			// Both texts are looked up once here, so later language changes do not update them.
			HeaderText = _localizationService.GetStringByKey(textKey);
			WindowHeaderText = _localizationService.GetStringByKey(windowHeaderTextKey);
			WindowLoadedCommand = DelegateCommand.FromAsyncHandler(StartActionAsync);
		}

		#endregion Constructors

		#region Properties

		public bool CloseWindow
		{
			get { return _closeWindow; }
			set { SetProperty(ref _closeWindow, value); }
		}

		public bool HasCancelButton { get; }

		public string HeaderText { get; }

		public int Progress
		{
			get { return _progress; }
			set { SetProperty(ref _progress, value); }
		}

		public string WindowHeaderText { get; }

		public ICommand WindowLoadedCommand { get; set; }

		#endregion Properties

		#region Methods

		private async Task StartActionAsync()
		{
			var progress = new Progress<IPridanexProgressIndicator>();
			Progress = 0;

			// Progress<T> raises this on the synchronization context captured when it was created,
			// so Progress updates follow that context.
			progress.ProgressChanged += (sender, i) =>
			{
				Progress = i.Percentage;
			};
			// The stream is closed in finally even if the upload throws; CloseWindow is set only
			// when the upload completes without an exception.
			try
			{
				await _cloudService.UploadAsync(_stream, _uploadUri, progress, default(CancellationToken)).ConfigureAwait(false);
			}
			finally
			{
				_stream.Close();
				_stream.Dispose();
			}

			CloseWindow = true;
		}

		#endregion Methods
	}
}
