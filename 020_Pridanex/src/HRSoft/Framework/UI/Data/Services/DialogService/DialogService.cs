/*
 * Shows WPF dialogs on the UI thread through the application dispatcher, and holds some of them
 * back until a user is logged in. Login state comes from the subscribed active-user-changed event.
 * While no user is set, warning, error and modal standard-window requests are stored as a show
 * function plus its argument in a concurrent queue, which the event handler drains once a user
 * appears. Modal helpers put a loading view into the overlay region while the window is open and
 * remove it in a finally block. If the owned, centred window throws an argument or
 * invalid-operation exception, they retry with an unowned window centred on screen.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils.Extensions;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Contracts;
using Pridanex.HRSoft.Framework.UI.UI.View;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow;
using Pridanex.HRSoft.Framework.UI.UI.Window;
using log4net;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Application = System.Windows.Application;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.DialogService
{
	public class DialogService : IDialogService, IEventHandler<PridanexActiveUserChangedEvent>
	{
		#region Fields

		private const string SystemstatusWindowKey = "SYSTEMSTATUS";

		private static readonly ILog Logger =
			LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Used to resolve view models and their dependencies at the moment a window is opened.
		/// </summary>
		private readonly IUnityContainer _container;
		/// <summary>
		/// Holds dialogs requested while no user is logged in, in request order, until HandleEvent
		/// shows them.
		/// </summary>
		private readonly ConcurrentQueue<Dialog> _dialogQueue;
		private readonly IEventAggregator _eventAggregator;

		private readonly ILocalizationService _localizationService;

		private readonly IRegionManager _regionManager;

		/// <summary>
		/// Set and cleared only by HandleEvent; ShowViewModel and ShowModalStandardWindowViewModel
		/// read it to choose between showing now and queueing.
		/// </summary>
		private bool _isUserLoggedIn;

		/// <summary>
		/// The window is created anew on each showing, while its view model below is created once
		/// and then reused.
		/// </summary>
		private StandardWindow _systemStateWindow;
		private StandardWindowViewModel _systemStatusViewModel;

		#endregion Fields

		#region Constructors

		public DialogService(
			ILocalizationService localizationService,
			IUnityContainer container,
			IRegionManager regionManager,
			IEventAggregator eventAggregator)
		{
			_localizationService = localizationService;
			_container = container;
			_regionManager = regionManager;
			_eventAggregator = eventAggregator;

			// The subscription is what feeds HandleEvent with user changes; the finalizer removes
			// it.
			_eventAggregator.Subscribe(this);

			_dialogQueue = new ConcurrentQueue<Dialog>();
		}

		~DialogService()
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Finalizing DialogService.......");
			}

			_eventAggregator?.Unsubscribe(this);
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// A non-null user sets the login flag and then drains the queue in first-in, first-out
		/// order. A null user only clears the flag, so any dialogs still queued stay queued.
		/// </summary>
		public async void HandleEvent(PridanexActiveUserChangedEvent @event)
		{
			if (@event.ActiveUser != null)
			{
				_isUserLoggedIn = true;

				// The flag is already set during this two-second wait, so new requests are shown
				// directly and can appear before older queued ones.
				await Task.Delay(2000);

				while (!_dialogQueue.IsEmpty)
				{
					// TryDequeue may still find nothing if another run of this handler emptied the
					// queue first; the null check below covers that case.
					_dialogQueue.TryDequeue(out var dialog);
					if (dialog != null)
					{
						try
						{
							// The queued functions open modal windows and Invoke waits for them,
							// so queued dialogs appear one after another rather than all at once.
							Application.Current?.Dispatcher?.Invoke(dialog.ShowDialog);
						}
						catch (TaskCanceledException)
						{
						}
					}
				}
			}
			else
			{
				_isUserLoggedIn = false;
			}
		}

		/// <summary>
		/// Empty or whitespace button keys fall back to "YesButton" and "CancelButton". Result is
		/// read straight after the call, so before login the dialog is shown at once rather than
		/// queued.
		/// </summary>
		public bool ShowConfirmationViewModel(string titleKey, string messageKey, string confirmButtonTextKey = "", string cancelButtonTextKey = "")
		{
			var confirmButtonText = string.IsNullOrWhiteSpace(confirmButtonTextKey)
										? _localizationService.GetStringByKey("YesButton")
										: _localizationService.GetStringByKey(confirmButtonTextKey);

			var cancelButtonText = string.IsNullOrWhiteSpace(cancelButtonTextKey)
											? _localizationService.GetStringByKey("CancelButton")
											: _localizationService.GetStringByKey(cancelButtonTextKey);

			// Both branches below show the window synchronously, so Result is read only after it
			// closes. If there is no dispatcher or the invoke is cancelled, the initial Result of
			// this view model is returned.
			var newConfirmationViewModel =
				new ConfirmationViewModel(_localizationService.GetStringByKey(messageKey), confirmButtonText,
					cancelButtonText);
			// This branch goes through ShowModalStandardWindowViewModel, which wraps the view
			// model in a StandardWindowViewModel titled from titleKey, the same way the else
			// branch does here.
			if (_isUserLoggedIn)
			{
				ShowModalStandardWindowViewModel(newConfirmationViewModel, titleKey);
			}
			else
			{
				// A confirmation needs its answer now, so it is shown at once rather than queued.
				Func<object, bool?> func = ShowModalStandardWindow;
				try
				{
					Application.Current?.Dispatcher?.Invoke(func, DispatcherPriority.Send,
						new StandardWindowViewModel(newConfirmationViewModel, _localizationService, _eventAggregator)
						{
							TitleKey = titleKey,
							Title = _localizationService.GetStringByKey(titleKey)
						});
				}
				catch (TaskCanceledException)
				{
				}
			}

			return newConfirmationViewModel.Result;
		}

		/// <summary>
		/// Never queued, regardless of login state. Returns the wrapper's Result, or null when
		/// there is no application or dispatcher or the invoke is cancelled.
		/// </summary>
		public bool? ShowDatabaseInformationViewModel()
		{
			var databaseInformationViewModel = new DatabaseConnectionDataViewModel(
				_container.Resolve<IPridanexDatabaseManager>(),
				_container.Resolve<IEventAggregator>(),
				_container.Resolve<ILocalizationService>());

			var standartViewModel = new StandardWindowViewModel(databaseInformationViewModel,
					_localizationService, _eventAggregator)
			{
				TitleKey = "DatabaseInformationsKey",
				Title = _localizationService.GetStringByKey("DatabaseInformationsKey")
			};

			try
			{
				return Application.Current?.Dispatcher?.Invoke(() =>
				{
					try
					{
						// This is the same overlay, owned-window and fallback sequence as
						// ShowModalStandardWindow, written inline and without logging.
						_regionManager.SafeRequestNavigate(
							"OverlayRegion",
							nameof(LoadingView),
							() => new LoadingView { DataContext = null });

						var window = new StandardWindow
						{
							Owner = Application.Current.MainWindow,
							WindowStartupLocation = WindowStartupLocation.CenterOwner,
							DataContext = standartViewModel
						};

						window.ShowDialog();
					}
					catch (Exception e)
						when (e is ArgumentException
							|| e is InvalidOperationException)
					{
						// The retry leaves out Owner and centres the window on screen instead.
						var window = new StandardWindow
						{
							WindowStartupLocation = WindowStartupLocation.CenterScreen,
							DataContext = standartViewModel
						};

						window.ShowDialog();
					}
					finally
					{
						_regionManager.RemoveByName("OverlayRegion", nameof(LoadingView));
					}

					return standartViewModel.Result;
				}, DispatcherPriority.Send);
			}
			catch (TaskCanceledException)
			{
			}

			return null;
		}

		/// <summary>
		/// Title and message are shown as given, whereas ShowWarningViewModel treats its arguments
		/// as localization keys. The debug line is written even when the dialog was only queued.
		/// </summary>
		public void ShowErrorDialog(string title, string message)
		{
			ShowViewModel(new BaseDialogViewModel(title, message, DialogType.Exception, _localizationService));

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Error dialog with title '{title}', message '{message}' is shown.");
			}
		}

		/// <summary>
		/// View models that do not derive from StandardWindowViewModelBase are ignored without
		/// notice. The window's result is not returned, either when it is shown at once or when it
		/// is queued.
		/// </summary>
		public void ShowModalStandardWindowViewModel(object viewModel, string titleKey)
		{
			if (!(viewModel is StandardWindowViewModelBase standartViewModel))
			{
				return;
			}

			var standardViewModel =
				new StandardWindowViewModel(standartViewModel, _localizationService,
					_eventAggregator)
				{
					TitleKey = titleKey,
					Title = _localizationService.GetStringByKey(titleKey)
				};

			Func<object, bool?> func = ShowModalStandardWindow;

			if (_isUserLoggedIn)
			{
				try
				{
					Application.Current?.Dispatcher?.Invoke(func, DispatcherPriority.Send, standardViewModel);
				}
				catch (TaskCanceledException)
				{
				}
			}
			else
			{
				// The queued entry reuses the wrapper built above, so the title is localized at
				// request time rather than at show time.
				_dialogQueue.Enqueue(new Dialog(func, standardViewModel));
			}
		}

		/// <summary>
		/// Opens a top-most modal window at once, even before login. An invalid-operation exception
		/// is logged and that dialog is dropped, with no retry.
		/// </summary>
		public void ShowSpecialViewModel(object viewModel)
		{
			try
			{
				Application.Current?.Dispatcher?.Invoke(new Action(() =>
				{
					try
					{
						var window = new SpecialDialogWindow
						{
							DataContext = viewModel,
							Owner = Application.Current.MainWindow,
							WindowStartupLocation = WindowStartupLocation.CenterOwner,
							Topmost = true
						};

						window.ShowDialog();
					}
					catch (InvalidOperationException e)
					{
						if (Logger.IsWarnEnabled)
						{
							Logger.Warn("InvalidOperationException occurs in ShowSpecialViewModel with message", e);
						}
					}
				}), DispatcherPriority.Send);
			}
			catch (TaskCanceledException)
			{
			}
		}

		public void ShowSystemStatusWindow()
		{
			// Returns early while the earlier window is still shown, so at most one system-status
			// window is open at a time from this service.
			if (_systemStateWindow != null && _systemStateWindow.IsShown())
			{
				return;
			}

			if (_systemStatusViewModel == null)
			{
				_systemStatusViewModel = new StandardWindowViewModel(
					_container.Resolve<BaseSystemStatusViewModel>(),
					_localizationService,
					_eventAggregator)
				{
					TitleKey = "SystemStatusHeaderKey",
					Title = _localizationService.GetStringByKey("SystemStatusHeaderKey"),
					CurrentContent =
					{
						CloseWindow = false
					}
				};
			}

			try
			{
				Application.Current?.Dispatcher?.Invoke(new Action(() =>
				{
					_systemStateWindow = new StandardWindow
					{
						Owner = Application.Current.MainWindow,
						WindowStartupLocation = WindowStartupLocation.CenterOwner,
						DataContext = _systemStatusViewModel,
						Topmost = true,
						Name = SystemstatusWindowKey
					};

					// Reset on every showing because the same content view model is reused across
					// windows and keeps any value it was given.
					_systemStatusViewModel.CurrentContent.CloseWindow = false;

					// Show does not wait for the window to close, so the debug line below follows
					// right after the window opens.
					_systemStateWindow.Show();
				}), DispatcherPriority.Send);
			}
			catch (TaskCanceledException)
			{
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("System status window is shown");
			}
		}

		public void ShowWarningViewModel(string titleKey, string messageKey)
		{
			// Both keys are localized here, before the view model is built or queued.
			ShowViewModel(new BaseDialogViewModel(
				_localizationService.GetStringByKey(titleKey),
				_localizationService.GetStringByKey(messageKey),
				DialogType.Warning,
				_localizationService));
		}

		/// <summary>
		/// Used as the show function for modal standard windows, both direct and queued. Any
		/// argument that is not a StandardWindowViewModel yields null and shows nothing.
		/// </summary>
		private bool? ShowModalStandardWindow(object viewModel)
		{
			if (!(viewModel is StandardWindowViewModel modalViewModel))
			{
				return null;
			}

			try
			{
				_regionManager.SafeRequestNavigate(
					"OverlayRegion",
					nameof(LoadingView),
					() => new LoadingView { DataContext = null });

				var window = new StandardWindow
				{
					Owner = Application.Current.MainWindow,
					WindowStartupLocation = WindowStartupLocation.CenterOwner,
					DataContext = viewModel
				};

				window.ShowDialog();

				return modalViewModel.Result;
			}
			catch (Exception e)
				when (e is ArgumentException
					|| e is InvalidOperationException)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("Exception occurs in ShowModalStandardWindow , so it is trying the second time.",
						e);
				}

				var window = new StandardWindow
				{
					WindowStartupLocation = WindowStartupLocation.CenterScreen,
					DataContext = modalViewModel
				};

				window.ShowDialog();

				return modalViewModel.Result;
			}
			finally
			{
				// Runs on every path, including when the fallback window also throws, so the
				// loading overlay never outlives the dialog.
				_regionManager.RemoveByName("OverlayRegion", nameof(LoadingView));

				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(
						$"Inside of finally block of ShowModalStandardWindow method, remove view '{nameof(LoadingView)}' from region '{"OverlayRegion"}'");
				}
			}
		}

		/// <summary>
		/// Convert.ToBoolean turns a null DialogResult into false, so this method returns true or
		/// false and never null; a window closed without a result yields false.
		/// </summary>
		private bool? ShowOverlayAndDialog(object viewModel)
		{
			try
			{
				_regionManager.SafeRequestNavigate(
					"OverlayRegion",
					nameof(LoadingView),
					() => new LoadingView { DataContext = null });

				var window = new Pridanex.HRSoft.Framework.UI.UI.Window.DialogWindow
				{
					DataContext = viewModel,
					Owner = Application.Current.MainWindow,
					WindowStartupLocation = WindowStartupLocation.CenterOwner
				};

				return Convert.ToBoolean(window.ShowDialog());
			}
			catch (Exception e)
				when (e is ArgumentException
					|| e is InvalidOperationException)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("Exception occurs in ShowOverlayAndDialog, so it is trying the second time.", e);
				}

				var window = new Pridanex.HRSoft.Framework.UI.UI.Window.DialogWindow
				{
					DataContext = viewModel,
					WindowStartupLocation = WindowStartupLocation.CenterScreen
				};

				return Convert.ToBoolean(window.ShowDialog());
			}
			finally
			{
				_regionManager.RemoveByName("OverlayRegion", nameof(LoadingView));

				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(
						$"Inside of finally block of ShowOverlayAndDialog method, remove view '{nameof(LoadingView)}' from region '{"OverlayRegion"}'");
				}
			}
		}

		private void ShowViewModel(IDialogViewModel viewModel)
		{
			// Without a dispatcher the request is dropped, even before login, since nothing is
			// queued.
			if (Application.Current?.Dispatcher == null)
			{
				return;
			}

			Func<object, bool?> func = ShowOverlayAndDialog;

			if (_isUserLoggedIn)
			{
				try
				{
					Application.Current.Dispatcher.Invoke(func, DispatcherPriority.Send, viewModel);
				}
				catch (TaskCanceledException)
				{
				}
			}
			else
			{
				_dialogQueue.Enqueue(new Dialog(func, viewModel));
			}
		}

		#endregion Methods

		/// <summary>
		/// Pairs a show function with its argument so a dialog requested before login can be shown
		/// later.
		/// </summary>
		private class Dialog
		{
			#region Fields

			private readonly Func<object, bool?> _function;
			private readonly object _parameter;

			#endregion Fields

			#region Constructors

			public Dialog(Func<object, bool?> function, object parameter)
			{
				_function = function;
				_parameter = parameter;
			}

			#endregion Constructors

			#region Methods

			/// <summary>
			/// The return value is discarded. HandleEvent calls this inside Dispatcher.Invoke, so
			/// the window is created on the UI thread.
			/// </summary>
			public void ShowDialog()
			{
				_function.Invoke(_parameter);
			}

			#endregion Methods
		}
	}
}
