/*
 * Backs the device options page of the administration area. At construction it reads the HRSoft2,
 * SystemBoard and NewMotionControl settings into editable properties, and it asks a connected
 * system board for its sensor temperature offsets. Changing the device type or the Z-velocity
 * distance writes the change back through the setting manager at once and publishes a
 * setting-changed event. The page also offers commands for firmware updates, temperature offsets,
 * the transport position, fume extraction and the teach-in workflow. Handlers on the system board
 * and motion control state objects refresh which of these commands are enabled. A teach-in cancel
 * event returns the region to this view and releases the teach-in view model.
 */
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.MotionControl;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.Model;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Localization.EnumLocalization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Utils.Commands;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base
{
    /// <summary>
    /// Abstract base for device option pages; it also subscribes itself to the teach-in pixel shift
    /// cancel event.
    /// </summary>
    public abstract class BaseDeviceOptionsViewModel : BaseOptionsViewModel,
                                                       IEventHandler<TeachInPixelShiftWorkflowCanceledEvent>
    {
        #region Private properties

        /// <summary>
        /// Every channel offset setter clamps its input to this closed range of -20.0 to 20.0
        /// before storing it.
        /// </summary>
        private const double OFFSET_LOWER_LIMIT = -20.0;
        private const double OFFSET_UPPER_LIMIT = 20.0;
        /// <summary>
        /// The logger is named after the declaring type, found through reflection on the static
        /// initializer.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Kept only to resolve a fresh BaseTeachInViewModel each time the teach-in workflow
        /// starts.
        /// </summary>
        private readonly IUnityContainer _container;
        private double _channelIRSOffset;
        private double _channelTC1Offset;
        private double _channelTC2Offset;
        private double _channelTC3Offset;
        /// <summary>
        /// Filled by InitDeviceOptions with at most two entries: the system board connection first,
        /// then the motion control connection.
        /// </summary>
        private List<ConnectionModel> _connections;
        private int _distance2ReduceZVelocity;
        private ICommand _firmwarUpdateCommand;
        private ForceSensorParameterViewModel _forceSensorViewModel;
        /// <summary>
        /// The setting objects read at start are edited in place and passed back to SaveSetting
        /// when the user changes a value.
        /// </summary>
        private HRSoft2 _hRSoft2Setting;
        /// <summary>
        /// Holds the fume extraction state last confirmed by the system board; ExecuteSmoke inverts
        /// it only when the board call returns true.
        /// </summary>
        private bool _isSmokeOn;
        private MotionControl _motionControlSetting;
        /// <summary>
        /// The command fields stay null until their property getter first runs, so the state
        /// handlers in the constructor use ?. and do nothing for commands that are not yet bound.
        /// </summary>
        private DelegateCommand _move2TransportPositionCommand;
        private string _powerBoardUpdatePath;
        private ObservableCollection<EnumLocalizationViewModel<PridanexReworkDeviceType>> _reworkDeviceTypeCollection;
        private string _satellitesUpdatePath;
        private PridanexReworkDeviceType _selectedDevice;
        private DelegateCommand _selectPowerBoardUpdateFileCommand;
        private DelegateCommand _selectSatelliteHandleUpdateFileCommand;
        private DelegateCommand _selectSatelliteHeatingHeadUpdateFileCommand;
        private DelegateCommand _selectSystemBoardUpdateFileCommand;
        private DelegateCommand _setTemperatureOffsetCommand;
        private DelegateCommand _smokeCommand;
        private DelegateCommand _startTeachInWorkflowCommand;

        /// <summary>
        /// Holds the system board setting from which the force sensor values and the Z-velocity
        /// distance are loaded.
        /// </summary>
        private SystemBoard _systemBoardSetting;
        private string _systemBoardUpdatePath;
        private BaseTeachInViewModel _teachInViewModel;

        #endregion Private properties

        #region Protected properties

        protected IPridanexMotionControlManager MotionControlManager { get; }

        protected IRegionManager RegionManager { get; }

        protected IPridanexSystemBoardControlManager SystemBoardControlManager { get; }

        #endregion Protected properties

        #region Private properties

        private IDialogService DialogService { get; }

        private IEventAggregator EventAggregator { get; }

        private IPridanexGeneralDataManager GeneralDataManager { get; }

        private ICalnoMexControlManager ImageProcessingControlManager { get; }

        private ILoadingService LoadingService { get; }

        private ILocalizationService LocalizationService { get; }

        private IPridanexSettingManager SettingManager { get; }

        private IUpdateManager UpdateManager { get; }

        #endregion Private properties

        #region Constructor

        /// <summary>
        /// The order of assignments matters here, because InitDeviceOptions runs partway through
        /// and reads only the services assigned before it.
        /// </summary>
        public BaseDeviceOptionsViewModel(IPridanexSettingManager settingManager, IEventAggregator eventAggregator, IRegionManager regionManager,
                                          IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexMotionControlManager motionControlManager,
                                          IDialogService dialogService, IUpdateManager updateManager, ICalnoMexControlManager imageProcessingControlManager,
                                          ILoadingService loadingService, IPridanexGeneralDataManager generalDataManager, ILocalizationService localizationService,
                                          IUnityContainer container)
        {
            _container = container;
            // The view is created first with this instance as its DataContext; HandleEvent later
            // navigates back to this same instance.
            View = new DeviceOptionsView { DataContext = this };
            LocalizationService = localizationService;
            SettingManager = settingManager;
            EventAggregator = eventAggregator;
            // Registers this instance with the aggregator; HandleEvent receives
            // TeachInPixelShiftWorkflowCanceledEvent only because of this call.
            EventAggregator.Subscribe(this);
            RegionManager = regionManager;
            // Runs after LocalizationService, SettingManager and EventAggregator are assigned and
            // before the control managers are. Its SelectedDevice and Distance2ReduceZVelocity
            // assignments save and publish whenever the loaded value differs from the field's
            // default.
            InitDeviceOptions();

            SystemBoardControlManager = systemBoardControlManager;
            ImageProcessingControlManager = imageProcessingControlManager;
            LoadingService = loadingService;
            GeneralDataManager = generalDataManager;

            // Board state changes may be raised off the UI thread, so the handler marshals every
            // RaiseCanExecuteChanged call through the application dispatcher.
            SystemBoardControlManager.SystemBoardState.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(SystemBoardControlManager.SystemBoardState.Connected))
                {
                    try
                    {
                        // Dispatcher.Invoke throws TaskCanceledException when the dispatcher shuts
                        // down during the call, and that exception is swallowed here.
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            _startTeachInWorkflowCommand?.RaiseCanExecuteChanged();
                            _setTemperatureOffsetCommand?.RaiseCanExecuteChanged();
                        });
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }

                // A change in any of the four board operating modes affects only teach-in, because
                // that is the only command whose CanExecute checks operating modes.
                if (args.PropertyName == nameof(SystemBoardControlManager.SystemBoardState.BottomHeaterBoardOperatingMode) ||
                    args.PropertyName == nameof(SystemBoardControlManager.SystemBoardState.HeatingHeadBoardOperatingMode) ||
                    args.PropertyName == nameof(SystemBoardControlManager.SystemBoardState.ControlBoardOperatingMode) ||
                    args.PropertyName == nameof(SystemBoardControlManager.SystemBoardState.PowerBoardOperatingMode))
                {
                    try
                    {
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            _startTeachInWorkflowCommand?.RaiseCanExecuteChanged();
                        });
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            };

            this.MotionControlManager = motionControlManager;
            // Connection and initialization changes affect both the transport move and teach-in,
            // since both CanExecute methods test these two flags.
            this.MotionControlManager.MotionControlState.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(MotionControlManager.MotionControlState.Connected) ||
                    args.PropertyName == nameof(MotionControlManager.MotionControlState.IsMotionControlInitialized))
                {
                    try
                    {
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            _move2TransportPositionCommand?.RaiseCanExecuteChanged();
                            _startTeachInWorkflowCommand?.RaiseCanExecuteChanged();
                        });
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            };

            DialogService = dialogService;
            UpdateManager = updateManager;
            // The offsets are read without blocking the constructor; the call is async void, so
            // the object is returned before the offsets arrive.
            InitTemperatureOffsetsAsync();
        }

        #endregion Constructor

        #region Interface Implementations

        /// <summary>
        /// Handles the received teach in cancel event.
        /// </summary>
        /// <param name="event">The event.</param>
        public void HandleEvent(TeachInPixelShiftWorkflowCanceledEvent @event)
        {
            // Navigates AdministrationContentRegion back to this view, using the view's type name
            // as the target and a factory that returns the existing View.
            RegionManager?.SafeRequestNavigate("AdministrationContentRegion", View.GetType().Name, () => View);

            // Release resources
            TeachInViewModel.Dispose();
            // Clearing the property raises change notification, so bindings to the teach-in view
            // model are released along with the disposed object.
            TeachInViewModel = null;
        }

        #endregion Interface Implementations

        #region Public properties

        /// <summary>
        /// For example, 25.3 is stored as 20.0 and -30 as -20.0; values inside the range are stored
        /// unchanged.
        /// </summary>
        public double ChannelIRSOffset
        {
            get => _channelIRSOffset;
            set
            {
                if (value > OFFSET_UPPER_LIMIT)
                {
                    value = OFFSET_UPPER_LIMIT;
                }

                if (value < OFFSET_LOWER_LIMIT)
                {
                    value = OFFSET_LOWER_LIMIT;
                }

                SetProperty(ref _channelIRSOffset, value);
            }
        }

        /// <summary>
        /// Clamped to the same -20.0 to 20.0 range as the IRS channel.
        /// </summary>
        public double ChannelTC1Offset
        {
            get => _channelTC1Offset;
            set
            {
                if (value > OFFSET_UPPER_LIMIT)
                {
                    value = OFFSET_UPPER_LIMIT;
                }

                if (value < OFFSET_LOWER_LIMIT)
                {
                    value = OFFSET_LOWER_LIMIT;
                }

                SetProperty(ref _channelTC1Offset, value);
            }
        }

        /// <summary>
        /// Clamped to the same -20.0 to 20.0 range as the IRS channel.
        /// </summary>
        public double ChannelTC2Offset
        {
            get => _channelTC2Offset;
            set
            {
                if (value > OFFSET_UPPER_LIMIT)
                {
                    value = OFFSET_UPPER_LIMIT;
                }

                if (value < OFFSET_LOWER_LIMIT)
                {
                    value = OFFSET_LOWER_LIMIT;
                }

                SetProperty(ref _channelTC2Offset, value);
            }
        }

        /// <summary>
        /// Clamped to the same -20.0 to 20.0 range as the IRS channel.
        /// </summary>
        public double ChannelTC3Offset
        {
            get => _channelTC3Offset;
            set
            {
                if (value > OFFSET_UPPER_LIMIT)
                {
                    value = OFFSET_UPPER_LIMIT;
                }

                if (value < OFFSET_LOWER_LIMIT)
                {
                    value = OFFSET_LOWER_LIMIT;
                }

                SetProperty(ref _channelTC3Offset, value);
            }
        }

        /// <summary>
        /// The setter replaces the whole list and raises a notification; InitDeviceOptions adds to
        /// the backing field directly.
        /// </summary>
        public List<ConnectionModel> Connections
        {
            get => _connections;
            set
            {
                _connections = value;
                OnPropertyChanged("Connections");
            }
        }

        public int Distance2ReduceZVelocity
        {
            get => _distance2ReduceZVelocity;
            set
            {
                // This early return prevents a save and event publish when a binding writes back
                // the same value.
                if (_distance2ReduceZVelocity == value)
                {
                    return;
                }

                SetProperty(ref _distance2ReduceZVelocity, value);
                // Each accepted change saves the SystemBoard setting and publishes
                // Distance2ReduceZVelocityChangedKey.
                SaveChangesOnDistance2ReduceZVelocity();
            }
        }

        /// <summary>
        /// Gets a <see cref="ICommand"/> to execute the firmware update process.
        /// </summary>
        public ICommand FirmwareUpdateCommand
        {
            get
            {
                if (_firmwarUpdateCommand == null)
                {
                    // The command is created once and reused, and it is enabled only while
                    // CanExecuteFirmwareUpdate returns true.
                    _firmwarUpdateCommand = new RelayCommand<object>(FirmwareUpdate, CanExecuteFirmwareUpdate);
                }

                return _firmwarUpdateCommand;
            }
        }

        public ForceSensorParameterViewModel ForceSensorViewModel
        {
            get => _forceSensorViewModel;
            set => SetProperty(ref _forceSensorViewModel, value);
        }

        /// <summary>
        /// Gets a <see cref="DelegateCommand"/> to move the device to the transport position.
        /// </summary>
        public ICommand Move2TransportPositionCommandCommand
        {
            get
            {
                // The async handler runs both moves; enablement follows
                // CanExecuteMove2TransportPosition, which the motion state handler refreshes.
                return _move2TransportPositionCommand ?? (_move2TransportPositionCommand = DelegateCommand.FromAsyncHandler(
                    Move2TransportPositionAsync,
                    CanExecuteMove2TransportPosition));
            }
        }

        public string PowerBoardUpdatePath
        {
            get => _powerBoardUpdatePath;
            set => SetProperty(ref _powerBoardUpdatePath, value);
        }

        /// <summary>
        /// Gets the localized <see cref="PridanexReworkDeviceType"/> binding collection.
        /// </summary>
        public ObservableCollection<EnumLocalizationViewModel<PridanexReworkDeviceType>> ReworkDeviceTypeCollection
        {
            get
            {
                // The factory receives the backing field by reference on every read, so it can
                // create or update the list before it is returned.
                EnumLocalizationFactory.CreateLocalizedEnumList(LocalizationService, EventAggregator, ref _reworkDeviceTypeCollection);
                return _reworkDeviceTypeCollection;
            }
        }

        public string SatellitesUpdatePath
        {
            get => _satellitesUpdatePath;
            set => SetProperty(ref _satellitesUpdatePath, value);
        }

        public PridanexReworkDeviceType SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // Guards against redundant saves, as Distance2ReduceZVelocity does.
                if (_selectedDevice == value)
                {
                    return;
                }

                SetProperty(ref _selectedDevice, value);
                // Persists the new device type as its enum name and publishes
                // DeviceTypeChangedKey.
                SaveChangesOnselectedDevice();
            }
        }

        /// <summary>
        /// Gets a <see cref="ICommand"/> to select power board update file.
        /// </summary>
        public ICommand SelectPowerBoardUpdateFileCommand
        {
            get
            {
                if (_selectPowerBoardUpdateFileCommand == null)
                {
                    _selectPowerBoardUpdateFileCommand = new DelegateCommand(SelectPowerBoardUpdateFile);
                }
                return _selectPowerBoardUpdateFileCommand;
            }
        }

        /// <summary>
        /// Gets a <see cref="ICommand"/> to select satellites update file.
        /// </summary>
        public ICommand SelectSatelliteHeatingHeadUpdateFileCommand
        {
            get
            {
                if (_selectSatelliteHeatingHeadUpdateFileCommand == null)
                {
                    _selectSatelliteHeatingHeadUpdateFileCommand = new DelegateCommand(SelectSatelliteHeatingHeadUpdateFile);
                }
                return _selectSatelliteHeatingHeadUpdateFileCommand;
            }
        }

        /// <summary>
        /// Gets a <see cref="ICommand"/> to select system board update file.
        /// </summary>
        public ICommand SelectSystemBoardUpdateFileCommand
        {
            get
            {
                if (_selectSystemBoardUpdateFileCommand == null)
                {
                    // This system board command fills SystemBoardUpdatePath through
                    // SelectControlBoardUpdateFile.
                    _selectSystemBoardUpdateFileCommand = new DelegateCommand(SelectControlBoardUpdateFile);
                }
                return _selectSystemBoardUpdateFileCommand;
            }
        }

        /// <summary>
        /// Gets the set temperature offset command.
        /// </summary>
        /// <value>
        /// The <see cref="ICommand"/> that will be bound to button.
        /// </value>
        public ICommand SetTemperatureOffsetCommand
        {
            get
            {
                return _setTemperatureOffsetCommand ?? (_setTemperatureOffsetCommand = DelegateCommand.FromAsyncHandler(
                    SetTemperatureOffsetAsync,
                    CanExecuteSetTemperatureOffset));
            }
        }

        public ICommand Smoke
        {
            get
            {
                // No CanExecute delegate is given, so the fume extraction toggle is always
                // enabled.
                return _smokeCommand ?? (_smokeCommand = new DelegateCommand(ExecuteSmoke));
            }
        }

        /// <summary>
        /// Gets a <see cref="DelegateCommand"/> to start teaching calibration.
        /// </summary>
        public ICommand StartTeachInWorkflowCommand
        {
            get
            {
                // Enabled only when every check in CanExecuteStartTeachInCommand passes; both
                // state handlers refresh it.
                return _startTeachInWorkflowCommand ?? (_startTeachInWorkflowCommand = DelegateCommand.FromAsyncHandler(
                    StartTeachInCommandAsync,
                    CanExecuteStartTeachInCommand));
            }
        }

        public string SystemBoardUpdatePath
        {
            get => _systemBoardUpdatePath;
            set => SetProperty(ref _systemBoardUpdatePath, value);
        }

        /// <summary>
        /// Null until teach-in starts; StartTeachInCommandAsync replaces it on each run and
        /// HandleEvent clears it after disposal.
        /// </summary>
        public BaseTeachInViewModel TeachInViewModel
        {
            get => _teachInViewModel;

            set => SetProperty(ref _teachInViewModel, value);
        }

        #endregion Public properties

        #region Private methods

        private bool CanExecuteFirmwareUpdate(object arg)
        {
            // Needs a connected system board and at least one non-blank update path. For example,
            // a connected board with only PowerBoardUpdatePath set returns true.
            return SystemBoardControlManager.SystemBoardState.Connected &&
                   (!string.IsNullOrWhiteSpace(SystemBoardUpdatePath) || !string.IsNullOrWhiteSpace(PowerBoardUpdatePath) ||
                    !string.IsNullOrWhiteSpace(SatellitesUpdatePath));
        }

        /// <summary>
        /// Determines whether this instance can execute move operation.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteMove2TransportPosition()
        {
            // Both flags must hold; a connected controller that is not initialized still disables
            // the move.
            return MotionControlManager.MotionControlState.Connected &&
                   MotionControlManager.MotionControlState.IsMotionControlInitialized;
        }

        /// <summary>
        /// Determines whether this instance can execute setting the temperature offsets.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteSetTemperatureOffset()
        {
            return SystemBoardControlManager.SystemBoardState.Connected;
        }

        /// <summary>
        /// Determines whether this instance can execute start teach in.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteStartTeachInCommand()
        {
            // Seven conditions must all be true: both devices connected, all four board operating
            // modes on, and motion control initialized.
            return SystemBoardControlManager.SystemBoardState.Connected &&
                   MotionControlManager.MotionControlState.Connected &&
                   SystemBoardControlManager.SystemBoardState.ControlBoardOperatingMode &&
                   SystemBoardControlManager.SystemBoardState.PowerBoardOperatingMode &&
                   SystemBoardControlManager.SystemBoardState.HeatingHeadBoardOperatingMode &&
                   SystemBoardControlManager.SystemBoardState.BottomHeaterBoardOperatingMode &&
                   MotionControlManager.MotionControlState.IsMotionControlInitialized;
        }

        private bool CheckUpdateFilePaths()
        {
            // Blank paths are skipped, so only the files the user selected must exist.
            if (!string.IsNullOrWhiteSpace(SystemBoardUpdatePath) && !System.IO.File.Exists(SystemBoardUpdatePath))
            {
                // Checks stop at the first missing file. With both system board and power board
                // paths missing, only the control board warning is shown.
                DialogService.ShowWarningViewModel("UpdateFileNotFoundKey", "ControlBoardUpdateNotFoundKey");
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("Control board update file is not found.");
                }

                return false;
            }

            if (!string.IsNullOrWhiteSpace(PowerBoardUpdatePath) && !System.IO.File.Exists(PowerBoardUpdatePath))
            {
                DialogService.ShowWarningViewModel("UpdateFileNotFoundKey", "PowerBoardUpdateNotFoundKey");
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("Power board update file is not found.");
                }

                return false;
            }

            if (!string.IsNullOrWhiteSpace(SatellitesUpdatePath) && !System.IO.File.Exists(SatellitesUpdatePath))
            {
                DialogService.ShowWarningViewModel("UpdateFileNotFoundKey", "SatelliteUpdateNotFoundKey");
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("Satellite update file is not found.");
                }

                return false;
            }

            // Reached when every non-blank path points to an existing file, including when all
            // three are blank.
            return true;
        }

        private void ExecuteSmoke()
        {
            // Requests the opposite of the stored state and blocks on the result; the flag changes
            // only when the board call returns true.
            if (SystemBoardControlManager.ActivateFumeExtractionAsync(!_isSmokeOn).Result)
            {
                _isSmokeOn = !_isSmokeOn;
            }
        }

        /// <summary>
        /// Starts the firmware update.
        /// </summary>
        /// <param name="arg">The argument.</param>
        private void FirmwareUpdate(object arg)
        {
            // A missing file stops the update before any dialog opens; the warning has already
            // been shown by CheckUpdateFilePaths.
            if (!CheckUpdateFilePaths())
            {
                return;
            }

            // The process dialog receives all three paths, including blank ones, together with the
            // update manager.
            DialogService.ShowSpecialViewModel(new FirmwareUpdateProcessActionViewModel(SystemBoardUpdatePath, PowerBoardUpdatePath, SatellitesUpdatePath, UpdateManager,
                                                                                        LocalizationService));
            // The paths are cleared after the dialog call, so each set of files is used for one
            // update.
            SystemBoardUpdatePath = string.Empty;
            PowerBoardUpdatePath = string.Empty;
            SatellitesUpdatePath = string.Empty;
        }

        private string GetUpdatePath()
        {
            // Lets the user pick only .bin files; a cancelled dialog returns null, which the
            // select methods ignore.
            var fileDialog = new OpenFileDialog { Filter = "Binary (*.bin)|*.bin" };
            if (fileDialog.ShowDialog() != DialogResult.OK)
            {
                return null;
            }

            return fileDialog.FileName;
        }

        private void InitDeviceOptions()
        {
            // Display name, key and icon are set before any setting check, so the page shows its
            // name even when SettingManager is null.
            OptionModelDisplayNameKey = "DeviceOptionDisplayName";
            OptionModelDisplayName = LocalizationService?.GetStringByKey("DeviceOptionDisplayName");
            Icon = System.Windows.Application.Current.TryFindResource("DeviceOptionsIcon");
            if (SettingManager == null)
            {
                return;
            }

            // Returns early when the HRSoft2 setting or its Common section is missing, leaving
            // device type, connections and force sensor values unset.
            _hRSoft2Setting = SettingManager.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            if (_hRSoft2Setting?.Common == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Hrsoft setting information is not found from the file.");
                }

                return;
            }

            // The stored device type string is parsed as an enum name; any value that does not
            // parse selects PridanexReworkDeviceType.None.
            if (Enum.TryParse(_hRSoft2Setting.Common.DeviceType, out PridanexReworkDeviceType selectedDevice))
            {
                SelectedDevice = selectedDevice;
            }
            else
            {
                SelectedDevice = PridanexReworkDeviceType.None;
            }

            _systemBoardSetting = SettingManager.GetSetting(SettingsKeys.SystemBoard) as SystemBoard;

            _motionControlSetting = SettingManager.GetSetting(SettingsKeys.NewMotionControl) as MotionControl;

            // Connections and force sensor values are loaded only when both the system board and
            // motion control settings have a Common section.
            if (_systemBoardSetting?.Common == null)
            {
                return;
            }

            if (_motionControlSetting?.Common == null)
            {
                return;
            }

            // The list is reused if it already exists, so each call appends two more entries.
            if (_connections == null)
            {
                _connections = new List<ConnectionModel>();
            }

            _connections.Add(new ConnectionModel
            {
                IP = _systemBoardSetting.Common.Connection.IP,
                Port = _systemBoardSetting.Common.Connection.Port
            });
            _connections.Add(new ConnectionModel
            {
                IP = _motionControlSetting.Common.Connection.IP,
                Port = _motionControlSetting.Common.Connection.Port
            });

            // The force sensor view model is created once and then filled with hysteresis, hard
            // and sensitive levels from the system board setting.
            if (ForceSensorViewModel == null)
            {
                ForceSensorViewModel = new ForceSensorParameterViewModel(EventAggregator, SettingManager);
            }

            ForceSensorViewModel.ForcesensorHysteresis = _systemBoardSetting.Common.ForceSensor.Hysteresis;
            ForceSensorViewModel.ForcesensorLevelHard = _systemBoardSetting.Common.ForceSensor.Hard;
            ForceSensorViewModel.ForcesensorLevelSensitive = _systemBoardSetting.Common.ForceSensor.Sensitive;
            // This assignment goes through the property setter, which saves the setting and
            // publishes an event when the value differs.
            Distance2ReduceZVelocity = _systemBoardSetting.Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter;
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Device option information is initialized using the settings from file.");
            }
        }

        /// <summary>
        /// Skips the read when there is no system board manager or the board is not connected,
        /// leaving all four offsets at their defaults.
        /// </summary>
        private async void InitTemperatureOffsetsAsync()
        {
            if (SystemBoardControlManager == null)
            {
                return;
            }

            if (!SystemBoardControlManager.SystemBoardState.Connected)
            {
                return;
            }

            // ConfigureAwait(false) lets the code after the await run on a pool thread, so the
            // setters below may raise change notification from there.
            var offsets = await SystemBoardControlManager.GetSensorTemperatureOffsetAsync().ConfigureAwait(false);

            // The tuple order maps to TC1, TC2, TC3 and then IRS; each value is clamped by its
            // setter.
            if (offsets != null)
            {
                //Set the offsets
                ChannelTC1Offset = offsets.Item1;
                ChannelTC2Offset = offsets.Item2;
                ChannelTC3Offset = offsets.Item3;
                ChannelIRSOffset = offsets.Item4;
            }
        }

        /// <summary>
        /// Moves to transport position asynchronous.
        /// </summary>
        private async Task Move2TransportPositionAsync()
        {
            if (MotionControlManager == null)
            {
                return;
            }

            // The pipette moves first and the heating head moves after it completes, so the two
            // movements never overlap.
            await MotionControlManager.MovePipetteToPositionByMotorStepsAsync(1000).ConfigureAwait(true);
            await MotionControlManager.MoveHeatingHeadToPositionAsync(PridanexHeaterHeadPositionType.Distance30mm).ConfigureAwait(true);
        }

        private void SaveChangesOnDistance2ReduceZVelocity()
        {
            if (SettingManager == null)
            {
                return;
            }

            // Reloads the setting when the constructor could not load it, for example when the
            // HRSoft2 section was missing and InitDeviceOptions returned early.
            if (_systemBoardSetting == null)
            {
                _systemBoardSetting = SettingManager.GetSetting(SettingsKeys.SystemBoard) as SystemBoard;
            }

            if (_systemBoardSetting != null)
            {
                _systemBoardSetting.Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter = Distance2ReduceZVelocity;
            }

            // The save and publish run even when the setting could not be loaded, in which case
            // the value passed is null.
            SettingManager.SaveSetting(SettingsKeys.SystemBoard, _systemBoardSetting, true);
            EventAggregator?.Publish(new PridanexSettingChangedEvent("Distance2ReduceZVelocityChangedKey",
                                                                 Distance2ReduceZVelocity));
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    $"Distance to reduceZVelocity is changed to '{Distance2ReduceZVelocity}', and the change is saved into file.");
            }
        }

        /// <summary>
        /// Saves the changes on selected device.
        /// </summary>
        private void SaveChangesOnselectedDevice()
        {
            if (SettingManager == null)
            {
                return;
            }

            // Reloads the setting if needed, as SaveChangesOnDistance2ReduceZVelocity does.
            if (_hRSoft2Setting == null)
            {
                _hRSoft2Setting = SettingManager.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            }

            if (_hRSoft2Setting != null)
            {
                // Stored as the enum name, which is the form InitDeviceOptions parses back with
                // Enum.TryParse.
                _hRSoft2Setting.Common.DeviceType = SelectedDevice.ToString();
            }

            SettingManager.SaveSetting(SettingsKeys.HrSoft2, _hRSoft2Setting, true);
            // The event carries the enum value itself, not its name.
            EventAggregator?.Publish(new PridanexSettingChangedEvent("DeviceTypeChangedKey", SelectedDevice));
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Device type is changed to '{SelectedDevice}', and the change is saved to file.");
            }
        }

        /// <summary>
        /// Selects the control board update file.
        /// </summary>
        private void SelectControlBoardUpdateFile()
        {
            // A cancelled or blank selection keeps the current path.
            var resultString = GetUpdatePath();

            if (string.IsNullOrWhiteSpace(resultString))
            {
                return;
            }

            SystemBoardUpdatePath = resultString;
        }

        /// <summary>
        /// Selects the power board update file.
        /// </summary>
        private void SelectPowerBoardUpdateFile()
        {
            // A cancelled or blank selection keeps the current path.
            var resultString = GetUpdatePath();

            if (string.IsNullOrWhiteSpace(resultString))
            {
                return;
            }

            PowerBoardUpdatePath = resultString;
        }

        /// <summary>
        /// Selects the satellite update file.
        /// </summary>
        private void SelectSatelliteHeatingHeadUpdateFile()
        {
            // A cancelled or blank selection keeps the current path.
            var resultString = GetUpdatePath();

            if (string.IsNullOrWhiteSpace(resultString))
            {
                return;
            }

            SatellitesUpdatePath = resultString;
        }

        /// <summary>
        /// Asynchronously set the temperature offset values using TC-box.
        /// </summary>
        /// <returns></returns>
        private async Task SetTemperatureOffsetAsync()
        {
            if (SystemBoardControlManager == null)
            {
                return;
            }

            // Sends all four current offsets in the order TC1, TC2, TC3, IRS, which matches the
            // tuple order read in InitTemperatureOffsetsAsync.
            await SystemBoardControlManager.SetSensorTemperatureOffsetAsync(ChannelTC1Offset, ChannelTC2Offset, ChannelTC3Offset, ChannelIRSOffset)
                                           .ConfigureAwait(true);
        }

        /// <summary>
        /// Starts the teach in workflow asynchronous.
        /// </summary>
        private async Task StartTeachInCommandAsync()
        {
            // Get the obj from container
            TeachInViewModel = _container.Resolve<BaseTeachInViewModel>();
            // Resolves a new teach-in view model from the container, initializes it as if
            // navigated to without a context, then awaits its workflow; a cancel event later
            // brings control back through HandleEvent.
            TeachInViewModel.OnNavigatedTo(null);
            await TeachInViewModel.StartTeachInWorkflowAsync().ConfigureAwait(false);
        }

        #endregion Private methods
    }
}
