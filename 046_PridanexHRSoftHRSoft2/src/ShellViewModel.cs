/*
 * Backs the main window. It exposes the navigation, notification and toolbar services, offers
 * commands for feedback dialogs, logout, system status and shutdown, and tracks the signed-in user
 * name and the device connection state. The constructor subscribes the instance to the event
 * aggregator, which then delivers active-user and connection-state events to the HandleEvent
 * overloads. Dialog commands close the feedback flyout and then show a view model resolved from
 * the Unity container. Logout and shutdown publish events for other code to act on. Notification
 * visibility is derived from the notification service, whose HasNotification changes are relayed
 * as IsNotificationOpen changes.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using System.Xml.Serialization;
using Pridanex.HRSoft.Framework.Common.Common;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.CrashReport;
using Pridanex.HRSoft.HRSoft2.FwErrorHandlerOutsiderWorkflow;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.HRSoft2
{
    public class ShellViewModel : BaseViewModel, IEventHandler<PridanexActiveUserChangedEvent>,
        IEventHandler<ConnectedStateChangedEvent>
    {
        #region Fields

        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IUnityContainer _container;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private bool _deviceConnected;
        private FirmwareErrorInfoViewModel _fwErrorInfoViewModel;
        private PridanexErrorSeverity _fwErrorMaxSeverity;
        private bool _isFeedbackFlyoutOpen;
        private bool _isLogoutFlyoutOpen;
        private bool _isNotficationOpen;
        private string _userName;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Stores the injected services, hooks notification changes, subscribes to the aggregator,
        /// and builds the commands and the temperature display. The temperature view model gets a
        /// localization service resolved again from the container rather than the injected one.
        /// </summary>
        public ShellViewModel(IUnityContainer container,
            IModuleNavigationService navigationService, INotificationService notificationService,
            IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService,
            IPridanexSettingManager settingManager,
            ILocalizationService localizationService,
            IToolbarService toolbarService)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _localizationService = localizationService;

            RegionManager = regionManager;
            ToolbarService = toolbarService;
            NotificationService = notificationService;
            // This subscription keeps IsNotificationOpen in step with the service, and the
            // finalizer removes it.
            NotificationService.PropertyChanged += NotificationPropertyChanged;
            NavigationService = navigationService;

            _eventAggregator.Subscribe(this);

            ShutdownApplicationCommand = new DelegateCommand(ShutDown);
            LogoutCommand = new DelegateCommand(Logout);
            ShowSystemStatusCommand = new DelegateCommand(ShowSystemStatus);

            TemperatureDisplayViewModel =
                new TemperatureDisplayViewModel(_eventAggregator, settingManager, container.Resolve<ILocalizationService>());

            ProblemCommand = new DelegateCommand(ExecuteProblemCommand);
            SuggestionCommand = new DelegateCommand(ExecuteSuggestionCommand);
            FeedbackCommand = new DelegateCommand(ExecuteFeedbackCommand);
        }

        /// <summary>
        /// The null check covers a constructor that threw before NotificationService was assigned.
        /// </summary>
        ~ShellViewModel()
        {
            if (NotificationService != null)
            {
                NotificationService.PropertyChanged -= NotificationPropertyChanged;
            }
        }

        #endregion Constructor

        #region Properties

        public bool DeviceConnected
        {
            get { return _deviceConnected; }
            set { SetProperty(ref _deviceConnected, value); }
        }

        public ICommand FeedbackCommand { get; }

        /// <summary>
        /// Created lazily on the first read, and the error info manager is resolved from the
        /// container only at that point. Assigning null through the setter makes the next read
        /// build a fresh instance.
        /// </summary>
        public FirmwareErrorInfoViewModel FwErrorInfoViewModel
        {
            get
            {
                if (_fwErrorInfoViewModel == null)
                {
                    _fwErrorInfoViewModel = new FirmwareErrorInfoViewModel(_container.Resolve<IPridanexErrorInfoManager>(),
                        _dialogService, _localizationService, _eventAggregator);
                }

                return _fwErrorInfoViewModel;
            }
            set { SetProperty(ref _fwErrorInfoViewModel, value); }
        }

        public PridanexErrorSeverity FwErrorMaxSeverity
        {
            get { return _fwErrorMaxSeverity; }
            set { SetProperty(ref _fwErrorMaxSeverity, value); }
        }

        public bool IsFeedbackFlyoutOpen
        {
            get { return _isFeedbackFlyoutOpen; }
            set { SetProperty(ref _isFeedbackFlyoutOpen, value); }
        }

        public bool IsLogoutFlyoutOpen
        {
            get { return _isLogoutFlyoutOpen; }
            set { SetProperty(ref _isLogoutFlyoutOpen, value); }
        }

        /// <summary>
        /// The open state requires both a stored request and a current notification. Setting true
        /// while HasNotification is false stores false. If it is set true with a notification
        /// present and HasNotification then turns false, the getter returns false, but the stored
        /// flag stays true, so the flyout shows again when a notification returns.
        /// </summary>
        public bool IsNotificationOpen
        {
            get { return NotificationService.HasNotification && _isNotficationOpen; }
            set
            {
                _isNotficationOpen = value && NotificationService.HasNotification;
                OnPropertyChanged();
            }
        }

        public ICommand LogoutCommand { get; }

        public IModuleNavigationService NavigationService { get; }
        public INotificationService NotificationService { get; }

        public ICommand ProblemCommand { get; }

        public IRegionManager RegionManager { get; }
        public DelegateCommand ShowSystemStatusCommand { get; }
        public DelegateCommand ShutdownApplicationCommand { get; }

        public ICommand SuggestionCommand { get; }

        public TemperatureDisplayViewModel TemperatureDisplayViewModel { get; }

        public IToolbarService ToolbarService { get; }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        #endregion Properties

        #region Handle Event

        /// <summary>
        /// A null event or a null active user clears the name to an empty string, so the previous
        /// user's name is not kept.
        /// </summary>
        public void HandleEvent(PridanexActiveUserChangedEvent @event)
        {
            UserName = @event?.ActiveUser == null ? string.Empty : @event.ActiveUser?.UserName;
        }

        /// <summary>
        /// Null events are logged and otherwise ignored. On disconnect the temperature is
        /// overwritten with -1.0, so the display no longer holds the last reading taken while
        /// connected.
        /// </summary>
        public void HandleEvent(ConnectedStateChangedEvent @event)
        {
            if (@event == null)
            {
                Logger.Warn($"------------->>>>>> Device state changed event is null!!!!");

                return;
            }

            Logger.Warn($"------------->>>>>> Current device state:{DeviceConnected}");
            Logger.Warn($"------------->>>>>> Change to:{@event.Connected}");
            DeviceConnected = @event.Connected;

            Logger.Warn($"------------->>>>>> New Device state:{DeviceConnected}");

            if (!DeviceConnected)
            {
                TemperatureDisplayViewModel.Temperature = -1.0;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each feedback-style command closes the flyout before opening its dialog. TryResolve is
        /// used instead of Resolve, so a failed resolution passes null to ShowSpecialViewModel
        /// rather than throwing here.
        /// </summary>
        private void ExecuteFeedbackCommand()
        {
            IsFeedbackFlyoutOpen = false;
            _dialogService.ShowSpecialViewModel(_container.TryResolve<FeedbackViewModel>());
        }

        private void ExecuteProblemCommand()
        {
            IsFeedbackFlyoutOpen = false;
            _dialogService.ShowSpecialViewModel(_container.TryResolve<ReportProblemViewModel>());
        }

        private void ExecuteSuggestionCommand()
        {
            IsFeedbackFlyoutOpen = false;
            _dialogService.ShowSpecialViewModel(_container.TryResolve<SuggestionViewModel>());
        }

        /// <summary>
        /// The actual logout is left to whatever handles PridanexLogoutUserRequestedEvent, and this
        /// method only closes the flyout and requests it.
        /// </summary>
        private void Logout()
        {
            IsLogoutFlyoutOpen = false;
            _eventAggregator.Publish(new PridanexLogoutUserRequestedEvent());
        }

        /// <summary>
        /// Only HasNotification is relevant, because IsNotificationOpen is computed from it and
        /// would otherwise not report its change.
        /// </summary>
        private void NotificationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(INotificationService.HasNotification))
            {
                OnPropertyChanged(nameof(IsNotificationOpen));
            }
        }

        private void ShowSystemStatus()
        {
            _dialogService.ShowSystemStatusWindow();
        }

        /// <summary>
        /// The shutdown event is published while the container and its registrations are still
        /// alive. Only after that is the container disposed and WPF told to shut down.
        /// </summary>
        private void ShutDown()
        {
            _eventAggregator.Publish(new ApplicationShutDownEvent());

            _container.Dispose();
            System.Windows.Application.Current.Shutdown();
        }

        #endregion Methods
    }
}
