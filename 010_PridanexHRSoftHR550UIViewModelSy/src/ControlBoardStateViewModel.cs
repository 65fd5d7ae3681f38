/*
 * Turns the live properties of an IPridanexSystemBoardState into a set of StateItemViewModel rows
 * for a system status view. Each row carries an enabled flag, an icon name, an optional
 * localization key and a display text. The constructor builds every row and fills them all once,
 * then listens to the board state's PropertyChanged event, where a switch on the property name
 * reruns only the handler for the affected row. Nearly every handler tests Connected first, so a
 * lost connection pushes the rows to their inactive or not-connected look, and a change of
 * Connected reruns them all. Localized prefixes and units are cached in fields, loaded at
 * construction and reloaded when the application language changes.
 */
namespace Pridanex.HRSoft.HR550.UI.ViewModel.SystemStatus
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    using Pridanex.HRSoft.Framework.Common.Common.Base;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
    using Pridanex.HRSoft.Framework.UI.Localization;
    using Pridanex.HRSoft.Framework.UI.UI.ViewModel.SystemStatus;

    /// <summary>
    /// View model of the control board state.
    /// </summary>
    public class ControlBoardStateViewModel : BaseViewModel, IEventHandler<PridanexApplicationLanguageChangedEvent>
    {
        /// <summary>
        /// The event logger variable.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The event aggregator.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The localization service.
        /// </summary>
        private readonly ILocalizationService _localizationService;

        /// <summary>
        /// The system board state.
        /// </summary>
        private readonly IPridanexSystemBoardState _systemBoardState;

        /// <summary>
        /// The device type.
        /// </summary>
        private string _deviceType;

        /// <summary>
        /// The forcesensor exceeded state prefix.
        /// </summary>
        private string _forcesensorExceededStatePrefix;

        /// <summary>
        /// The forcesensor hard state prefix.
        /// </summary>
        private string _forcesensorHardStatePrefix;

        /// <summary>
        /// The forcesensor inactive state prefix.
        /// </summary>
        private string _forcesensorInactiveStatePrefix;

        /// <summary>
        /// The forcesensor soft state prefix.
        /// </summary>
        private string _forcesensorSoftStatePrefix;

        /// <summary>
        /// The forcesensor state surfix.
        /// </summary>
        private string _forcesensorStateSurfix;

        /// <summary>
        /// The notification count.
        /// </summary>
        private int _notificationCount;

        /// <summary>
        /// The percentage value surfix.
        /// </summary>
        private string _percentageValueSurfix;

        /// <summary>
        /// The sensor not available state.
        /// </summary>
        private string _sensorNotAvailableState;

        /// <summary>
        /// The serialnumber.
        /// </summary>
        private string _serialnumber;

        /// <summary>
        /// The temperature value surfix.
        /// </summary>
        private string _temperatureValueSurfix;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlBoardStateViewModel"/> class.
        /// </summary>
        /// <param name="systemBoardState">State of the system board.</param>
        /// <param name="localizationService">The localization service.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public ControlBoardStateViewModel(IPridanexSystemBoardState systemBoardState, ILocalizationService localizationService, IEventAggregator eventAggregator)
        {
            // The three services are stored before anything else. CreateViewModels hands the
            // localization service and event aggregator to each child row, and the handlers it
            // triggers read the board state, so these fields must be set first.
            this._systemBoardState = systemBoardState;
            this._localizationService = localizationService;
            this._eventAggregator = eventAggregator;
            // Registers this instance for PridanexApplicationLanguageChangedEvent, which is
            // delivered to HandleEvent to reload the cached texts.
            this._eventAggregator.Subscribe(this);

            // Rows are created and filled before the PropertyChanged subscription below. Every
            // handler dereferences its row property, so an event handled before creation would
            // meet a null row.
            this.CreateViewModels();

            // From here on, each property change raised by the board state is routed through
            // SystemBoardStateChangedEventHandler, which picks the matching row handler by
            // property name.
            this._systemBoardState.PropertyChanged += this.SystemBoardStateChangedEventHandler;
            // Starts the count at zero. No other code in this class writes it afterward.
            this.NotificationCount = 0;
            // Serialnumber was already filled once during CreateViewModels, because UpdateStates
            // ends with this same call. This call sets it again from the current board state.
            this.InitSystemParameters();
            // Loads the cached prefix and unit texts. The handlers that ran during
            // CreateViewModels above saw these fields still null, and C# concatenation and
            // interpolation render null as an empty string. Texts built in that first pass
            // therefore lack these parts until their handler runs again.
            this.Initlocalizations();
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ControlBoardStateViewModel()
        {
            // Runs on the garbage collector's finalizer thread, and only when this instance is
            // collected. The level check skips the logging call when debug output is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Finalizing the ControlBoardStateViewModel......");
            }

            // Detaches the handler added in the constructor, so the board state stops calling into
            // this instance. The event aggregator subscription is left as it is.
            this._systemBoardState.PropertyChanged -= this.SystemBoardStateChangedEventHandler;
        }

        /// <summary>
        /// Gets the view model of the bottom heater board.
        /// </summary>
        /// <value>
        /// The view model of the bottom heater board.
        /// </value>
        public StateItemViewModel BottomHeaterBoardViewModel { get; private set; }

        /// <summary>
        /// Gets the button cancel state view model.
        /// </summary>
        /// <value>
        /// The button cancel state view model.
        /// </value>
        public StateItemViewModel ButtonCancelStateViewModel { get; private set; }

        /// <summary>
        /// Gets the button magnet state view model.
        /// </summary>
        /// <value>
        /// The button magnet state view model.
        /// </value>
        public StateItemViewModel ButtonMagnetStateViewModel { get; private set; }

        /// <summary>
        /// Gets the button next state view model.
        /// </summary>
        /// <value>
        /// The button next state view model.
        /// </value>
        public StateItemViewModel ButtonNextStateViewModel { get; private set; }

        /// <summary>
        /// Gets the camera lens state view model.
        /// </summary>
        /// <value>
        /// The camera lens state view model.
        /// </value>
        public StateItemViewModel CameraLensStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of connected.
        /// </summary>
        /// <value>
        /// The state view model of connected.
        /// </value>
        public StateItemViewModel ConnectedStateViewModel { get; private set; }

        /// <summary>
        /// Gets the view model of the control board.
        /// </summary>
        /// <value>
        /// The view model of the control board.
        /// </value>
        public StateItemViewModel ControlBoardViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of IsCoolerActive.
        /// </summary>
        /// <value>
        /// The state view model of IsCoolerActive.
        /// </value>
        public StateItemViewModel CoolingStateViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>
        /// The type of the device.
        /// </value>
        public string DeviceType
        {
            // Holds the device type's enum name while the board is connected and an empty string
            // while it is disconnected. DeviceTypeChanged is the only writer in this class.
            get
            {
                return this._deviceType;
            }

            set
            {
                // Writes through SetProperty from BaseViewModel, which receives the backing field
                // by reference. The bindable string values in this class are all written this way.
                this.SetProperty(ref this._deviceType, value);
            }
        }

        /// <summary>
        /// Gets the device type view model.
        /// </summary>
        /// <value>
        /// The device type view model.
        /// </value>
        public StateItemViewModel DeviceTypeViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of fan heating head.
        /// </summary>
        /// <value>
        /// The state view model of fan heating head.
        /// </value>
        public StateItemViewModel FanHeatingHeadStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of force sensor.
        /// </summary>
        /// <value>
        /// The state view model of force sensor.
        /// </value>
        public StateItemViewModel ForceSensorStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of fume extraction active.
        /// </summary>
        /// <value>
        /// The state view model of fume extraction active.
        /// </value>
        public StateItemViewModel FumeExtractionActiveViewModel { get; private set; }

        /// <summary>
        /// Gets the version number hr soft2.
        /// </summary>
        /// <value>
        /// The version number hr soft2.
        /// </value>
        public StateItemViewModel VersionNumberHRSoft2 { get; private set; }

        /// <summary>
        /// Gets the view model of the heating head board.
        /// </summary>
        /// <value>
        /// The view model of the heating head board.
        /// </value>
        public StateItemViewModel HeatingHeadBoardViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of IsHoldingMagnetActive.
        /// </summary>
        /// <value>
        /// The state view model of IsHoldingMagnetActive.
        /// </value>
        public StateItemViewModel HoldMagnetStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of the IR sensor.
        /// </summary>
        public StateItemViewModel IrSensorStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of IsLaserActive.
        /// </summary>
        /// <value>
        /// The state view model of IsLaserActive.
        /// </value>
        public StateItemViewModel LaserStateViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the notification count.
        /// </summary>
        /// <value>
        /// The notification count.
        /// </value>
        public int NotificationCount
        {
            // Set to 0 in the constructor. No code in this class changes it after that.
            get
            {
                return this._notificationCount;
            }

            set
            {
                // Goes through SetProperty like the other bindable values, so the base class
                // handles the assignment.
                this.SetProperty(ref this._notificationCount, value);
            }
        }

        /// <summary>
        /// Gets the bottom heater's board temperature view model.
        /// </summary>
        /// <value>
        /// The bottom heater's board temperature view model.
        /// </value>
        public StateItemViewModel OnBoardBottomHeaterTemperatureViewModel { get; private set; }

        /// <summary>
        /// Gets the view model of the heater head board's temperature.
        /// </summary>
        /// <value>
        /// The view model of the heater head board's temperature.
        /// </value>
        public StateItemViewModel OnBoardHeaterHeadTemperatureViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of the power board.
        /// </summary>
        /// <value>
        /// The state view model of the power board.
        /// </value>
        public StateItemViewModel PowerBoardViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the serialnumber.
        /// </summary>
        /// <value>
        /// The serialnumber.
        /// </value>
        public string Serialnumber
        {
            // Holds one of three things: the board's serial text, the localized not-programmed
            // text, or an empty string while disconnected. It is written only by
            // InitSystemParameters.
            get
            {
                return this._serialnumber;
            }

            set
            {
                // Updated on each Serial change and at the end of every UpdateStates pass.
                this.SetProperty(ref this._serialnumber, value);
            }
        }

        /// <summary>
        /// Gets the state view model of the tc1 sensor.
        /// </summary>
        public StateItemViewModel Tc1SensorStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of the tc2 sensor.
        /// </summary>
        public StateItemViewModel Tc2SensorStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of the tc3 sensor.
        /// </summary>
        public StateItemViewModel Tc3SensorStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of the tray table state.
        /// </summary>
        /// <value>
        /// The state view model of the tray table state.
        /// </value>
        public StateItemViewModel TrayTableStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of vacuum.
        /// </summary>
        /// <value>
        /// The state view model of vacuum.
        /// </value>
        public StateItemViewModel VacuumStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of IsVacuumValveClosed.
        /// </summary>
        /// <value>
        /// The state view model of IsVacuumValveClosed.
        /// </value>
        public StateItemViewModel VacuumValveStateViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of IsLedGreenActive.
        /// </summary>
        /// <value>
        /// The state view model of IsLedGreenActive.
        /// </value>
        public StateItemViewModel VisionBoxGreenLedStateItemViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of IsLedRedActive.
        /// </summary>
        /// <value>
        /// The state view model of IsLedRedActive.
        /// </value>
        public StateItemViewModel VisionBoxRedLedStateItemViewModel { get; private set; }

        /// <summary>
        /// Gets the state view model of vision box.
        /// </summary>
        /// <value>
        /// The state view model of vision box.
        /// </value>
        public StateItemViewModel VisionBoxStateViewModel { get; private set; }

        /// <summary>
        /// Triggered when event [language changed].
        /// </summary>
        /// <param name="event">The <see cref="PridanexApplicationLanguageChangedEvent"/> instance containing the event data.</param>
        public void HandleEvent(PridanexApplicationLanguageChangedEvent @event)
        {
            // Repeats the lookups of Initlocalizations with the same keys, so the two methods must
            // be kept in step when keys are added or renamed. The event payload is not read.
            // Nothing here rewrites any row's State, so texts composed from these fields are
            // rebuilt with the new language only the next time their own change handler runs. This
            // covers the force sensor, the temperatures, and the fan and LED percentages.
            this._forcesensorInactiveStatePrefix = this._localizationService?.GetStringByKey("InactiveKey") + ": ";
            this._forcesensorHardStatePrefix = this._localizationService?.GetStringByKey("HardKey") + ": ";
            this._forcesensorSoftStatePrefix = this._localizationService?.GetStringByKey("SoftKey") + ": ";
            this._forcesensorExceededStatePrefix = this._localizationService?.GetStringByKey("ExceededKey") + ": ";
            // The force unit text carries no leading separator. ForceSensorStateChanged appends it
            // directly after the number.
            this._forcesensorStateSurfix = this._localizationService?.GetStringByKey("mNKey");

            // Temperature unit text. The temperature handlers insert the space between number and
            // unit themselves, through their format strings.
            this._temperatureValueSurfix = this._localizationService?.GetStringByKey("CedegreeCelsiusKey");
            // Percentage unit text, appended with no space by the fan and the two LED handlers.
            this._percentageValueSurfix = this._localizationService?.GetStringByKey("PercentageKey");
            // Used as the State of the TC and IR sensor rows when a reading is outside its valid
            // window or the board is disconnected.
            this._sensorNotAvailableState = this._localizationService?.GetStringByKey("NotAvailableKey");
        }

        /// <summary>
        /// Bottoms the heater changed.
        /// </summary>
        private void BottomHeaterChanged()
        {
            // Chooses among three looks. A connected board in operating mode shows the handle
            // firmware version, a connected board not in operating mode shows the bootloader-mode
            // text, and a disconnected board shows not-connected. Changes to
            // BottomHeaterBoardOperatingMode and to FirmwareVersionSatelliteHandle both land here,
            // since this method reads both.
            if (this._systemBoardState.Connected && this._systemBoardState.BottomHeaterBoardOperatingMode)
            {
                this.BottomHeaterBoardViewModel.StateEnabled = true;
                this.BottomHeaterBoardViewModel.IconName = "ConnectedIcon";
                // Shows the firmware version string reported for the handle as it is, without any
                // localization lookup and without touching StateKey.
                this.BottomHeaterBoardViewModel.State = this._systemBoardState.FirmwareVersionSatelliteHandle;
            }
            else if (this._systemBoardState.Connected && !this._systemBoardState.BottomHeaterBoardOperatingMode)
            {
                // Connected, but the board does not report operating mode. The row is disabled and
                // shows the localized bootloader-mode text with the update icon.
                this.BottomHeaterBoardViewModel.StateEnabled = false;
                this.BottomHeaterBoardViewModel.IconName = "UpdateIcon";
                this.BottomHeaterBoardViewModel.StateKey = "BootloaderModeKey";
                // State is looked up through the key just stored, so StateKey and State match in
                // this branch.
                this.BottomHeaterBoardViewModel.State = this._localizationService.GetStringByKey(this.BottomHeaterBoardViewModel.StateKey);
            }
            else
            {
                // Reached whenever Connected is false, whatever the operating mode flag says.
                this.BottomHeaterBoardViewModel.StateEnabled = false;
                this.BottomHeaterBoardViewModel.IconName = "DisconnectedIcon";
                this.BottomHeaterBoardViewModel.StateKey = "NotConnectedKey";
                this.BottomHeaterBoardViewModel.State = this._localizationService.GetStringByKey(this.BottomHeaterBoardViewModel.StateKey);
            }

            // Logs the operating mode flag itself, not which of the three branches was taken.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"BottomHeaterBoardOperatingMode state is changed to '{this._systemBoardState.BottomHeaterBoardOperatingMode}'");
            }
        }

        /// <summary>
        /// Cameras the lens state changed.
        /// </summary>
        private void CameraLensStateChanged()
        {
            // Only the two known lens values give an enabled row. Any other lens value, or a
            // disconnected board, falls to the undefined look.
            if (this._systemBoardState.Connected && this._systemBoardState.CameraLens == ObjectLensType.Lens25X33)
            {
                // The Lens25X33 case uses the icon name "CameraLens25X25" and the key "Lens25X33",
                // as written here.
                this.CameraLensStateViewModel.IconName = "CameraLens25X25";
                this.CameraLensStateViewModel.StateEnabled = true;
                this.CameraLensStateViewModel.StateKey = "Lens25X33";
                this.CameraLensStateViewModel.State = this._localizationService.GetStringByKey(this.CameraLensStateViewModel.StateKey);
            }
            else if (this._systemBoardState.Connected && this._systemBoardState.CameraLens == ObjectLensType.Lens70X70)
            {
                // Second known lens. It has its own icon and key but otherwise mirrors the branch
                // above.
                this.CameraLensStateViewModel.IconName = "CameraLens70X70";
                this.CameraLensStateViewModel.StateEnabled = true;
                this.CameraLensStateViewModel.StateKey = "Lens70X70";
                this.CameraLensStateViewModel.State = this._localizationService.GetStringByKey(this.CameraLensStateViewModel.StateKey);
            }
            else
            {
                // Covers disconnection as well as any lens value other than the two checked above.
                this.CameraLensStateViewModel.IconName = "CameraLensUndefined";
                this.CameraLensStateViewModel.StateEnabled = false;
                this.CameraLensStateViewModel.StateKey = "UndefinedPositionKey";
                this.CameraLensStateViewModel.State = this._localizationService.GetStringByKey(this.CameraLensStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                // Logs the raw lens enum value whichever branch ran.
                Logger.Debug($"Camera lens state is changed to '{this._systemBoardState?.CameraLens}'");
            }
        }

        /// <summary>
        /// Cancels the state of the button.
        /// </summary>
        private void CancelButtonStateChanged()
        {
            // Pressed is shown only while connected. A disconnected board always shows not-pressed
            // with the inactive stop icon, whatever the last button flag was.
            if (this._systemBoardState.Connected && this._systemBoardState.ButtonCancelState)
            {
                // Pressed look: enabled row with the active stop icon and the localized pressed
                // text.
                this.ButtonCancelStateViewModel.StateEnabled = true;
                this.ButtonCancelStateViewModel.IconName = "StopActiveIcon";
                this.ButtonCancelStateViewModel.StateKey = "PressedKey";
                this.ButtonCancelStateViewModel.State = this._localizationService.GetStringByKey(this.ButtonCancelStateViewModel.StateKey);
            }
            else
            {
                // Not-pressed look, also used for every disconnected case.
                this.ButtonCancelStateViewModel.StateEnabled = false;
                this.ButtonCancelStateViewModel.IconName = "StopInactiveIcon";
                this.ButtonCancelStateViewModel.StateKey = "NotPressedKey";
                this.ButtonCancelStateViewModel.State = this._localizationService.GetStringByKey(this.ButtonCancelStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                // Logs the raw button flag, which may read true even when the disconnected look
                // was chosen.
                Logger.Debug($"Cancel button state is changed to '{this._systemBoardState.ButtonCancelState}'");
            }
        }

        /// <summary>
        /// Connected state changed.
        /// </summary>
        private void ConnectedStateChanged()
        {
            // StateEnabled copies Connected directly instead of being set separately in each
            // branch below.
            this.ConnectedStateViewModel.StateEnabled = this._systemBoardState.Connected;

            if (this._systemBoardState.Connected)
            {
                // Connected look: connected icon and localized connected text.
                this.ConnectedStateViewModel.IconName = "ConnectedIcon";
                this.ConnectedStateViewModel.StateKey = "ConnectedKey";
                this.ConnectedStateViewModel.State = this._localizationService.GetStringByKey(this.ConnectedStateViewModel.StateKey);
            }
            else
            {
                // Disconnected look: disconnected icon and localized disconnected text.
                this.ConnectedStateViewModel.IconName = "DisconnectedIcon";
                this.ConnectedStateViewModel.StateKey = "DisconnectedKey";
                this.ConnectedStateViewModel.State = this._localizationService.GetStringByKey(this.ConnectedStateViewModel.StateKey);
            }

            // Every other row's handler also tests Connected, so a connection change recomputes
            // the whole set. This includes the version row and, at the end, the serial number
            // through InitSystemParameters.
            this.UpdateStates();
        }

        /// <summary>
        /// Controls the board changed.
        /// </summary>
        private void ControlBoardChanged()
        {
            // Same three-way pattern as the bottom heater row, but fed by
            // ControlBoardOperatingMode and the system board firmware version. Both property names
            // route here from the change switch.
            if (this._systemBoardState.Connected && this._systemBoardState.ControlBoardOperatingMode)
            {
                // Operating: enabled, connected icon, and the raw system board firmware version as
                // the text.
                this.ControlBoardViewModel.StateEnabled = true;
                this.ControlBoardViewModel.IconName = "ConnectedIcon";
                this.ControlBoardViewModel.State = this._systemBoardState.FirmwareVersionSystemBoard;
            }
            else if (this._systemBoardState.Connected && !this._systemBoardState.ControlBoardOperatingMode)
            {
                // Connected but not operating: disabled row with the update icon and the localized
                // bootloader-mode text.
                this.ControlBoardViewModel.StateEnabled = false;
                this.ControlBoardViewModel.IconName = "UpdateIcon";
                this.ControlBoardViewModel.StateKey = "BootloaderModeKey";
                this.ControlBoardViewModel.State = this._localizationService.GetStringByKey(this.ControlBoardViewModel.StateKey);
            }
            else
            {
                // Disconnected, whatever the mode flag: disabled row with the not-connected text.
                this.ControlBoardViewModel.StateEnabled = false;
                this.ControlBoardViewModel.IconName = "DisconnectedIcon";
                this.ControlBoardViewModel.StateKey = "NotConnectedKey";
                this.ControlBoardViewModel.State = this._localizationService.GetStringByKey(this.ControlBoardViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                // Writes a fixed message, without the new mode value.
                Logger.Debug("ControlBoardOperatingMode ");
            }
        }

        /// <summary>
        /// Coolings the state changed.
        /// </summary>
        private void CoolingStateChanged()
        {
            // Active only when both connected and IsCoolerActive hold. Every other combination
            // shows the inactive cooler look.
            if (this._systemBoardState.Connected && this._systemBoardState.IsCoolerActive)
            {
                // Active look: enabled row with the active cooler icon and the localized active
                // text.
                this.CoolingStateViewModel.StateEnabled = true;
                this.CoolingStateViewModel.IconName = "CoolerActiveIcon";
                this.CoolingStateViewModel.StateKey = "ActiveKey";
                this.CoolingStateViewModel.State = this._localizationService.GetStringByKey(this.CoolingStateViewModel.StateKey);
            }
            else
            {
                // Inactive look, also used when the board is disconnected.
                this.CoolingStateViewModel.StateEnabled = false;
                this.CoolingStateViewModel.IconName = "CoolerInactiveIcon";
                this.CoolingStateViewModel.StateKey = "InactiveKey";
                this.CoolingStateViewModel.State = this._localizationService.GetStringByKey(this.CoolingStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"IsCoolerActive state is changed to '{this._systemBoardState.IsCoolerActive}'");
            }
        }

        /// <summary>
        /// Creates all view models.
        /// </summary>
        private void CreateViewModels()
        {
            // Each row is built from a label key plus the shared localization service and event
            // aggregator. The first string argument is a resource key, not display text. The
            // handlers refer to the rows through their properties, so the order of creation here
            // has no effect on them.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating all the state ViewModels......");
            }

            // Create all sub view models
            this.ConnectedStateViewModel = new StateItemViewModel(
                                               "ConnectionStateNameKey",
                                               this._localizationService,
                                               this._eventAggregator);

            // The first of four firmware rows. They cover the system board, the power board, the
            // heating head and the handle, in that order.
            this.ControlBoardViewModel = new StateItemViewModel(
                                                "FirmwareSystemBoardKey",
                                                this._localizationService,
                                                this._eventAggregator);
            // Its text comes from PowerBoardChanged.
            this.PowerBoardViewModel = new StateItemViewModel(
                                               "FirmwarePowerBoardKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // Its text comes from HeatingHeadChanged.
            this.HeatingHeadBoardViewModel = new StateItemViewModel(
                                                     "FirmwareHeatingHeadKey",
                                                     this._localizationService,
                                                     this._eventAggregator);

            // Stored in BottomHeaterBoardViewModel but labeled with FirmwareHandleKey.
            // BottomHeaterChanged fills it with the handle firmware version.
            this.BottomHeaterBoardViewModel = new StateItemViewModel(
                                                    "FirmwareHandleKey",
                                                    this._localizationService,
                                                    this._eventAggregator);

            // The device type row. Its icon is fixed by DeviceTypeChanged, while its text depends
            // on the board's DeviceType value.
            this.DeviceTypeViewModel = new StateItemViewModel(
                                               "DeviceTypeStateNameKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The actuator and status rows start here: laser, cooling, vacuum valve, vacuum and
            // holding magnet. Each is filled by a handler of matching name.
            this.LaserStateViewModel = new StateItemViewModel(
                                               "LaserKey",
                                               this._localizationService,
                                               this._eventAggregator);
            this.CoolingStateViewModel = new StateItemViewModel(
                                               "CoolingKey",
                                               this._localizationService,
                                               this._eventAggregator);

            // Filled by VacuumValveStateChanged from IsVacuumValveClosed.
            this.VacuumValveStateViewModel = new StateItemViewModel(
                                               "VacuumValveKey",
                                               this._localizationService,
                                               this._eventAggregator);

            // Filled by VacuumStateChanged. Its text is either the measured vacuum value or the
            // inactive text.
            this.VacuumStateViewModel = new StateItemViewModel(
                                               "VacuumKey",
                                               this._localizationService,
                                               this._eventAggregator);
            this.HoldMagnetStateViewModel = new StateItemViewModel(
                                               "HoldingMagnetKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The two vision box LED rows. Each shows a brightness percentage while its LED is
            // active.
            this.VisionBoxGreenLedStateItemViewModel = new StateItemViewModel(
                                               "VisionBoxGreenLedKey",
                                               this._localizationService,
                                               this._eventAggregator);
            this.VisionBoxRedLedStateItemViewModel = new StateItemViewModel(
                                               "VisionBoxRedLedKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // Vision box position row, filled by VisionBoxStateChanged.
            this.VisionBoxStateViewModel = new StateItemViewModel(
                                               "VisionBoxStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // Tray position row, filled by TrayTableStateChanged.
            this.TrayTableStateViewModel = new StateItemViewModel(
                                               "TrayTableStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The first thermocouple row. Tc2 and Tc3 are created below, after the two on-board
            // temperature rows.
            this.Tc1SensorStateViewModel = new StateItemViewModel(
                                               "Tc1SensorStateKey",
                                               this._localizationService,
                                               this._eventAggregator);

            // The two on-board temperature rows. Unlike the TC and IR rows, they accept any
            // positive reading with no upper limit.
            this.OnBoardHeaterHeadTemperatureViewModel = new StateItemViewModel(
                                               "OnBoardHeaterHeadTemperatureKey",
                                               this._localizationService,
                                               this._eventAggregator);

            this.OnBoardBottomHeaterTemperatureViewModel = new StateItemViewModel(
                                               "OnBoardBottomHeaterTemperaturKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // Tc2 and Tc3 rows. Their handlers apply the same 0 to 400 window as Tc1.
            this.Tc2SensorStateViewModel = new StateItemViewModel(
                                               "Tc2SensorStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            this.Tc3SensorStateViewModel = new StateItemViewModel(
                                               "Tc3SensorStateKey",
                                               this._localizationService,
                                               this._eventAggregator);

            // The IR sensor row, filled by IrSensorStateChanged with the same window as the TC
            // rows.
            this.IrSensorStateViewModel = new StateItemViewModel(
                                               "IrSensorStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The fan row. Its text is a rotation percentage while the fan is active.
            this.FanHeatingHeadStateViewModel = new StateItemViewModel(
                                               "FanHeatingHeadStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The camera lens row, filled by CameraLensStateChanged.
            this.CameraLensStateViewModel = new StateItemViewModel(
                                               "CameraLensStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The force sensor row. Its text is composed from the cached prefixes and unit.
            this.ForceSensorStateViewModel = new StateItemViewModel(
                                               "ForceSensorKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The three hardware button rows: next, cancel and magnet. Each shows pressed or not
            // pressed.
            this.ButtonNextStateViewModel = new StateItemViewModel(
                                               "NextButtonStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            this.ButtonCancelStateViewModel = new StateItemViewModel(
                                               "CancelButtonStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            this.ButtonMagnetStateViewModel = new StateItemViewModel(
                                               "MagnetButtonStateKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The fume extraction row takes its label from SmokeExtractionKey, matching the
            // IsSmokeExtraction properties its handler reads.
            this.FumeExtractionActiveViewModel = new StateItemViewModel(
                                               "SmokeExtractionKey",
                                               this._localizationService,
                                               this._eventAggregator);
            // The version row for the running application. HRSoft2Version fills it from the
            // executing assembly, not from any board property.
            this.VersionNumberHRSoft2 = new StateItemViewModel(
                                               "VersionNumberStateKey",
                                               this._localizationService,
                                               this._eventAggregator);

            // Update All the states
            this.ConnectedStateChanged();
            // ConnectedStateChanged on the line above already ends with UpdateStates, so this call
            // runs every handler a second time against the same board state and writes the same
            // values.
            this.UpdateStates();
        }

        /// <summary>
        /// Devices the type changed.
        /// </summary>
        private void DeviceTypeChanged()
        {
            // The icon is set before the branch, so it is the same whether or not the board is
            // connected.
            this.DeviceTypeViewModel.IconName = "DeviceTypeHr550Icon";

            // Only while connected are both the row text and the DeviceType property filled.
            // Otherwise both are cleared.
            if (this._systemBoardState.Connected)
            {
                this.DeviceTypeViewModel.StateEnabled = true;
                // The enum's name doubles as the localization key, so each DeviceType value needs
                // a matching resource entry. The next line keeps the raw, unlocalized name.
                this.DeviceTypeViewModel.State = this._localizationService.GetStringByKey(this._systemBoardState.DeviceType.ToString());
                // DeviceType holds the raw enum name, while the row above shows its localized
                // form.
                this.DeviceType = this._systemBoardState.DeviceType.ToString();
            }
            else
            {
                this.DeviceTypeViewModel.StateEnabled = false;
                // While disconnected, both the row text and DeviceType become empty strings.
                // StateKey is left untouched.
                this.DeviceTypeViewModel.State = string.Empty;
                this.DeviceType = string.Empty;
            }

            // Logs the property just written, so the message shows an empty value when
            // disconnected.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Device type is changed to '{this.DeviceType}'");
            }
        }

        /// <summary>
        /// Hr soft2 version.
        /// </summary>
        private void HRSoft2Version()
        {
            // The text ignores Connected, so this is the only row that reads no board property at
            // all. StateEnabled is never set here.
            this.VersionNumberHRSoft2.IconName = "ConnectedIcon";
            // Version comes from the assembly that contains this class and is printed by
            // Version.ToString in dot-separated form, such as 2.1.0.37.
            this.VersionNumberHRSoft2.State = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Fans the state of the heating head.
        /// </summary>
        private void FanHeatingHeadStateChanged()
        {
            // Active only when connected and the fan flag is set. This runs on both
            // IsFanHeatingHeadActive and FanRotation changes, so the number follows the speed
            // while the fan runs.
            if (this._systemBoardState.Connected && this._systemBoardState.IsFanHeatingHeadActive)
            {
                this.FanHeatingHeadStateViewModel.StateEnabled = true;
                this.FanHeatingHeadStateViewModel.IconName = "FanActiveIcon";
                // The rotation is followed directly by the percentage unit, with no space. A
                // FanRotation of 75 and a PercentageKey text of "%" give "75%".
                this.FanHeatingHeadStateViewModel.State = $"{this._systemBoardState.FanRotation}{this._percentageValueSurfix}";
            }
            else
            {
                // Inactive or disconnected: disabled row, inactive fan icon and the localized
                // inactive text instead of a number.
                this.FanHeatingHeadStateViewModel.StateEnabled = false;
                this.FanHeatingHeadStateViewModel.IconName = "FanInactiveIcon";
                this.FanHeatingHeadStateViewModel.StateKey = "InactiveKey";
                this.FanHeatingHeadStateViewModel.State = this._localizationService.GetStringByKey(this.FanHeatingHeadStateViewModel.StateKey);
            }

            // Logs only the active flag, not the rotation value.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"FanHeatingHeadActive state is changed to '{this._systemBoardState.IsFanHeatingHeadActive}'");
            }
        }

        /// <summary>
        /// Forces the sensor state changed.
        /// </summary>
        private void ForceSensorStateChanged()
        {
            // The row is active when connected and the level is anything other than Inactive. Runs
            // on changes of ForceSensorLevel and ForceSensorValue.
            if (this._systemBoardState.Connected && this._systemBoardState.ForceSensorLevel != ForceSensorState.Inactive)
            {
                // Enabled flag and active icon are set before the text is chosen below.
                this.ForceSensorStateViewModel.StateEnabled = true;
                this.ForceSensorStateViewModel.IconName = "ForceSensorActive";

                // The limit-exceeded flag is tested first, so it overrides the Soft and Hard texts
                // whenever it is set.
                if (this._systemBoardState.ForceSensorLimitExceeded)
                {
                    // Each text is prefix, value and unit with no space before the unit. With
                    // localized texts "Exceeded" and "mN", a ForceSensorValue of 1200 gives
                    // "Exceeded: 1200mN".
                    this.ForceSensorStateViewModel.State = this._forcesensorExceededStatePrefix + this._systemBoardState.ForceSensorValue + this._forcesensorStateSurfix;
                }
                else if (this._systemBoardState.ForceSensorLevel == ForceSensorState.Soft)
                {
                    // Soft level text. With localized texts "Soft" and "mN", a value of 350 gives
                    // "Soft: 350mN".
                    this.ForceSensorStateViewModel.State = this._forcesensorSoftStatePrefix + this._systemBoardState.ForceSensorValue + this._forcesensorStateSurfix;
                }
                else if (this._systemBoardState.ForceSensorLevel == ForceSensorState.Hard)
                {
                    // Hard level text, built the same way with the hard prefix.
                    this.ForceSensorStateViewModel.State = this._forcesensorHardStatePrefix + this._systemBoardState.ForceSensorValue + this._forcesensorStateSurfix;
                }
            }
            else
            {
                // Disconnected or level Inactive. This branch does not use the cached inactive
                // prefix and shows the plain InactiveKey text instead.
                this.ForceSensorStateViewModel.StateEnabled = false;
                this.ForceSensorStateViewModel.IconName = "ForceSensorInactive";
                this.ForceSensorStateViewModel.StateKey = "InactiveKey";
                this.ForceSensorStateViewModel.State = this._localizationService.GetStringByKey(this.ForceSensorStateViewModel.StateKey);
            }
            
            if (Logger.IsDebugEnabled)
            {
                // Logs the level enum, not the measured value.
                Logger.Debug($"Force sensor state is changed to '{this._systemBoardState.ForceSensorLevel}'");
            }
        }

        /// <summary>
        /// Fumes the extraction active changed.
        /// </summary>
        private void FumeExtractionActiveChanged()
        {
            // The active look needs three things: a connected board, a connected extraction unit,
            // and active extraction.
            if (this._systemBoardState.Connected && this._systemBoardState.IsSmokeExtractionConnected && this._systemBoardState.IsSmokeExtractionActive)
            {
                // Active extraction: enabled row, active fume icon and the localized active text.
                this.FumeExtractionActiveViewModel.IconName = "FumeActiveIcon";
                this.FumeExtractionActiveViewModel.StateEnabled = true;
                this.FumeExtractionActiveViewModel.StateKey = "ActiveKey";
                this.FumeExtractionActiveViewModel.State = this._localizationService.GetStringByKey(this.FumeExtractionActiveViewModel.StateKey);
            }
            else if (this._systemBoardState.Connected && this._systemBoardState.IsSmokeExtractionConnected && !this._systemBoardState.IsSmokeExtractionActive)
            {
                // If the unit is connected but idle, the row stays enabled with the inactive icon.
                // This differs from most rows here, which disable when inactive.
                this.FumeExtractionActiveViewModel.IconName = "FumeInactiveIcon";
                this.FumeExtractionActiveViewModel.StateEnabled = true;
                this.FumeExtractionActiveViewModel.StateKey = "InactiveKey";
                this.FumeExtractionActiveViewModel.State = this._localizationService.GetStringByKey(this.FumeExtractionActiveViewModel.StateKey);
            }
            else if (this._systemBoardState.Connected && !this._systemBoardState.IsSmokeExtractionConnected)
            {
                // Board connected but the extraction unit is not: disabled row with the
                // not-connected text.
                this.FumeExtractionActiveViewModel.IconName = "FumeDisonnectedIcon";
                this.FumeExtractionActiveViewModel.StateEnabled = false;
                this.FumeExtractionActiveViewModel.StateKey = "NotConnectedKey";
                this.FumeExtractionActiveViewModel.State = this._localizationService.GetStringByKey(this.FumeExtractionActiveViewModel.StateKey);
            }
            else
            {
                // Board disconnected. This gives the same look as the branch above, so whether the
                // board or only the extraction unit is missing, the row shows not-connected. This
                // handler writes no debug line.
                this.FumeExtractionActiveViewModel.IconName = "FumeDisonnectedIcon";
                this.FumeExtractionActiveViewModel.StateEnabled = false;
                this.FumeExtractionActiveViewModel.StateKey = "NotConnectedKey";
                this.FumeExtractionActiveViewModel.State = this._localizationService.GetStringByKey(this.FumeExtractionActiveViewModel.StateKey);
            }
        }

        /// <summary>
        /// heating head changed.
        /// </summary>
        private void HeatingHeadChanged()
        {
            // Same three-way board pattern, fed by HeatingHeadBoardOperatingMode and the heating
            // head firmware version.
            if (this._systemBoardState.Connected && this._systemBoardState.HeatingHeadBoardOperatingMode)
            {
                // Operating: the raw heating head firmware version becomes the text, with no
                // lookup.
                this.HeatingHeadBoardViewModel.StateEnabled = true;
                this.HeatingHeadBoardViewModel.IconName = "ConnectedIcon";
                this.HeatingHeadBoardViewModel.State = this._systemBoardState.FirmwareVersionSatelliteHeatingHead;
            }
            else if (this._systemBoardState.Connected && !this._systemBoardState.HeatingHeadBoardOperatingMode)
            {
                // Connected but not operating: disabled row, update icon and bootloader-mode text.
                this.HeatingHeadBoardViewModel.StateEnabled = false;
                this.HeatingHeadBoardViewModel.IconName = "UpdateIcon";
                this.HeatingHeadBoardViewModel.StateKey = "BootloaderModeKey";
                this.HeatingHeadBoardViewModel.State = this._localizationService.GetStringByKey(this.HeatingHeadBoardViewModel.StateKey);
            }
            else
            {
                // Disconnected, whatever the mode flag.
                this.HeatingHeadBoardViewModel.StateEnabled = false;
                this.HeatingHeadBoardViewModel.IconName = "DisconnectedIcon";
                this.HeatingHeadBoardViewModel.StateKey = "NotConnectedKey";
                this.HeatingHeadBoardViewModel.State = this._localizationService.GetStringByKey(this.HeatingHeadBoardViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"HeatingHeadBoardOperatingMode state is changed to'{this._systemBoardState.HeatingHeadBoardOperatingMode}'");
            }
        }

        /// <summary>
        /// Holdings the magnet changed.
        /// </summary>
        private void HoldingMagnetChanged()
        {
            // Active only when connected and IsHoldingMagnetActive. Otherwise the inactive look is
            // shown.
            if (this._systemBoardState.Connected && this._systemBoardState.IsHoldingMagnetActive)
            {
                // Active look with the active holding magnet icon and text.
                this.HoldMagnetStateViewModel.StateEnabled = true;
                this.HoldMagnetStateViewModel.IconName = "HoldingMagnetActiveIcon";
                this.HoldMagnetStateViewModel.StateKey = "ActiveKey";
                this.HoldMagnetStateViewModel.State = this._localizationService.GetStringByKey(this.HoldMagnetStateViewModel.StateKey);
            }
            else
            {
                // Inactive look, also used for a disconnected board.
                this.HoldMagnetStateViewModel.StateEnabled = false;
                this.HoldMagnetStateViewModel.IconName = "HoldingMagnetInactiveIcon";
                this.HoldMagnetStateViewModel.StateKey = "InactiveKey";
                this.HoldMagnetStateViewModel.State = this._localizationService.GetStringByKey(this.HoldMagnetStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"IsHoldingMagnetActive state is changed to '{this._systemBoardState.IsHoldingMagnetActive}'");
            }
        }

        /// <summary>
        /// Inits all localization strings.
        /// </summary>
        private void Initlocalizations()
        {
            // Fills the cached texts that composed states are built from. Each ?. lookup yields
            // null when the service is null. Adding ": " to null then gives just ": ", and the
            // unit fields below stay null, which interpolation prints as nothing.
            this._forcesensorInactiveStatePrefix = this._localizationService?.GetStringByKey("InactiveKey") + ": ";
            // Prefixes end in a colon and a space, so the force value follows directly after them.
            this._forcesensorHardStatePrefix = this._localizationService?.GetStringByKey("HardKey") + ": ";
            this._forcesensorSoftStatePrefix = this._localizationService?.GetStringByKey("SoftKey") + ": ";
            this._forcesensorExceededStatePrefix = this._localizationService?.GetStringByKey("ExceededKey") + ": ";
            // The mNKey text is the force unit suffix.
            this._forcesensorStateSurfix = this._localizationService?.GetStringByKey("mNKey");

            // Unit and not-available texts shared by the temperature, fan and LED handlers.
            this._temperatureValueSurfix = this._localizationService?.GetStringByKey("CedegreeCelsiusKey");
            this._percentageValueSurfix = this._localizationService?.GetStringByKey("PercentageKey");
            this._sensorNotAvailableState = this._localizationService?.GetStringByKey("NotAvailableKey");
        }

        /// <summary>
        /// Initializes the system parameters.
        /// </summary>
        private void InitSystemParameters()
        {
            // The serial number is shown only while the board is connected.
            if (this._systemBoardState.Connected)
            {
                // Serial is compared with string.Empty by value. A null Serial is not equal to it
                // and is assigned through as null by the else branch.
                if (this._systemBoardState.Serial == string.Empty)
                {
                    // A connected board with an empty serial shows the localized not-programmed
                    // text instead of a blank.
                    this.Serialnumber = this._localizationService.GetStringByKey("SerialNotProgrammedKey");
                }
                else
                {
                    // A non-empty serial is shown exactly as the board reports it.
                    this.Serialnumber = this._systemBoardState.Serial;
                }
            }
            else
            {
                // Cleared on disconnect. This runs both for Serial changes and at the end of every
                // UpdateStates pass.
                this.Serialnumber = string.Empty;
            }
        }

        /// <summary>
        /// Ir sensor state changed.
        /// </summary>
        private void IrSensorStateChanged()
        {
            // The icon is set before the branch and does not depend on the reading.
            this.IrSensorStateViewModel.IconName = "TemperatureIcon";

            // The range test is strict at both ends. Readings of 0 or 400, anything outside them,
            // and a disconnected board all count as not available.
            if (this._systemBoardState.Connected && this._systemBoardState.IrSensorTemperature > 0 && this._systemBoardState.IrSensorTemperature < 400)
            {
                this.IrSensorStateViewModel.StateEnabled = true;
                // Two decimals in the current culture's format, then a space and the unit. A
                // reading of 23.456 with a unit text of "°C" shows as "23.46 °C".
                this.IrSensorStateViewModel.State = $"{this._systemBoardState.IrSensorTemperature:0.00} {this._temperatureValueSurfix}";
            }
            else
            {
                this.IrSensorStateViewModel.StateEnabled = false;
                // Uses the cached not-available text rather than a key lookup, and leaves StateKey
                // as it was.
                this.IrSensorStateViewModel.State = this._sensorNotAvailableState;
            }
        }

        /// <summary>
        /// Lasers the state changed.
        /// </summary>
        private void LaserStateChanged()
        {
            // Active only when connected and IsLaserActive. Every other case shows the inactive
            // laser look.
            if (this._systemBoardState.Connected && this._systemBoardState.IsLaserActive)
            {
                // Active look with the active laser icon and the localized active text.
                this.LaserStateViewModel.StateEnabled = true;
                this.LaserStateViewModel.IconName = "LaserActiveIcon";
                this.LaserStateViewModel.StateKey = "ActiveKey";
                this.LaserStateViewModel.State = this._localizationService.GetStringByKey(this.LaserStateViewModel.StateKey);
            }
            else
            {
                // Inactive look, also used for a disconnected board.
                this.LaserStateViewModel.StateEnabled = false;
                this.LaserStateViewModel.IconName = "LaserInactiveIcon";
                this.LaserStateViewModel.StateKey = "InactiveKey";
                this.LaserStateViewModel.State = this._localizationService.GetStringByKey(this.LaserStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Laser IsActive state is changed to '{this._systemBoardState.IsLaserActive}'");
            }
        }

        /// <summary>
        /// Magnets the state of the button.
        /// </summary>
        private void MagnetButtonStateChanged()
        {
            // Reuses the holding magnet icons of HoldingMagnetChanged, but with pressed and
            // not-pressed texts.
            if (this._systemBoardState.Connected && this._systemBoardState.ButtonMagnetState)
            {
                // Pressed look: enabled row, active magnet icon, pressed text.
                this.ButtonMagnetStateViewModel.StateEnabled = true;
                this.ButtonMagnetStateViewModel.IconName = "HoldingMagnetActiveIcon";
                this.ButtonMagnetStateViewModel.StateKey = "PressedKey";
                this.ButtonMagnetStateViewModel.State = this._localizationService.GetStringByKey(this.ButtonMagnetStateViewModel.StateKey);
            }
            else
            {
                // Not-pressed look, also used for every disconnected case.
                this.ButtonMagnetStateViewModel.StateEnabled = false;
                this.ButtonMagnetStateViewModel.IconName = "HoldingMagnetInactiveIcon";
                this.ButtonMagnetStateViewModel.StateKey = "NotPressedKey";
                this.ButtonMagnetStateViewModel.State = this._localizationService.GetStringByKey(this.ButtonMagnetStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Magnet button state is changed to '{this._systemBoardState.ButtonMagnetState}'");
            }
        }

        /// <summary>
        /// Nexts the state of the button.
        /// </summary>
        private void NextButtonStateChanged()
        {
            // Pressed is shown only while connected and ButtonNextState is set.
            if (this._systemBoardState.Connected && this._systemBoardState.ButtonNextState)
            {
                // Pressed look with the active next icon.
                this.ButtonNextStateViewModel.StateEnabled = true;
                this.ButtonNextStateViewModel.IconName = "NextActiveIcon";
                this.ButtonNextStateViewModel.StateKey = "PressedKey";
                this.ButtonNextStateViewModel.State = this._localizationService.GetStringByKey(this.ButtonNextStateViewModel.StateKey);
            }
            else
            {
                // Not-pressed look, also used for a disconnected board.
                this.ButtonNextStateViewModel.StateEnabled = false;
                this.ButtonNextStateViewModel.IconName = "NextInactiveIcon";
                this.ButtonNextStateViewModel.StateKey = "NotPressedKey";
                this.ButtonNextStateViewModel.State = this._localizationService.GetStringByKey(this.ButtonNextStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Next button state is changed to '{this._systemBoardState.ButtonNextState}'");
            }
        }

        /// <summary>
        /// Ons the board bottom heater temperature changed.
        /// </summary>
        private void OnBoardBottomHeaterTemperatureChanged()
        {
            // The icon is fixed before the branch, as in the other temperature rows.
            this.OnBoardBottomHeaterTemperatureViewModel.IconName = "TemperatureIcon";

            // Uses only a lower bound: any positive reading counts as valid, with no upper cutoff,
            // unlike the TC and IR sensors.
            if (this._systemBoardState.Connected && this._systemBoardState.OnBoardBottomHeaterTemperature > 0)
            {
                this.OnBoardBottomHeaterTemperatureViewModel.StateEnabled = true;
                // Same format as the sensor rows: two decimals, a space, then the unit.
                this.OnBoardBottomHeaterTemperatureViewModel.State = $"{this._systemBoardState.OnBoardBottomHeaterTemperature:0.00} {this._temperatureValueSurfix}";
            }
            else
            {
                this.OnBoardBottomHeaterTemperatureViewModel.StateEnabled = false;
                // The not-available text comes from a fresh NotAvailableKey lookup with StateKey
                // set, not from the cached field used by the sensor rows.
                this.OnBoardBottomHeaterTemperatureViewModel.StateKey = "NotAvailableKey";
                this.OnBoardBottomHeaterTemperatureViewModel.State = this._localizationService.GetStringByKey(this.OnBoardBottomHeaterTemperatureViewModel.StateKey);
            }
        }

        /// <summary>
        /// Ons the board heater heat temperature changed.
        /// </summary>
        private void OnBoardHeaterHeatTemperatureChanged()
        {
            this.OnBoardHeaterHeadTemperatureViewModel.IconName = "TemperatureIcon";

            // Same positive-only test as the bottom heater temperature row.
            if (this._systemBoardState.Connected && this._systemBoardState.OnBoardHeaterHeadTemperature > 0)
            {
                this.OnBoardHeaterHeadTemperatureViewModel.StateEnabled = true;
                // A reading of 180.5 shows as "180.50" followed by a space and the unit.
                this.OnBoardHeaterHeadTemperatureViewModel.State = $"{this._systemBoardState.OnBoardHeaterHeadTemperature:0.00} {this._temperatureValueSurfix}";
            }
            else
            {
                // Not available: disabled row with the text looked up from NotAvailableKey.
                this.OnBoardHeaterHeadTemperatureViewModel.StateEnabled = false;
                this.OnBoardHeaterHeadTemperatureViewModel.StateKey = "NotAvailableKey";
                this.OnBoardHeaterHeadTemperatureViewModel.State = this._localizationService.GetStringByKey(this.OnBoardHeaterHeadTemperatureViewModel.StateKey);
            }
        }

        /// <summary>
        /// Powers the board changed.
        /// </summary>
        private void PowerBoardChanged()
        {
            // Same three-way pattern as the other board rows, fed by PowerBoardOperatingMode and
            // the power board firmware version. Here each branch writes its own debug line.
            if (this._systemBoardState.Connected && this._systemBoardState.PowerBoardOperatingMode)
            {
                this.PowerBoardViewModel.StateEnabled = true;
                this.PowerBoardViewModel.IconName = "ConnectedIcon";
                // Operating: the raw power board firmware version is the text.
                this.PowerBoardViewModel.State = this._systemBoardState.FirmwareVersionPowerBoard;
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Power board OperatingMode is changed to '{this._systemBoardState.PowerBoardOperatingMode}'");
                }
            }
            else if (this._systemBoardState.Connected && !this._systemBoardState.PowerBoardOperatingMode)
            {
                // Connected but not operating: disabled row, update icon and bootloader-mode text.
                this.PowerBoardViewModel.StateEnabled = false;
                this.PowerBoardViewModel.IconName = "UpdateIcon";
                this.PowerBoardViewModel.StateKey = "BootloaderModeKey";
                this.PowerBoardViewModel.State = this._localizationService.GetStringByKey(this.PowerBoardViewModel.StateKey);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Power board OperatingMode is changed to '{this._systemBoardState.PowerBoardOperatingMode}'");
                }
            }
            else
            {
                // Disconnected, whatever the operating mode flag says.
                this.PowerBoardViewModel.StateEnabled = false;
                this.PowerBoardViewModel.IconName = "DisconnectedIcon";
                this.PowerBoardViewModel.StateKey = "NotConnectedKey";
                this.PowerBoardViewModel.State = this._localizationService.GetStringByKey(this.PowerBoardViewModel.StateKey);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("System board  is not connected");
                }
            }
        }

        /// <summary>
        /// System board state changed event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SystemBoardStateChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Dispatches on the changed property name. Pairs of value and flag properties map to
            // the same handler, because each handler reads both: VacuumValue and IsVacuumActive,
            // the LED brightness and active flags, FanRotation and IsFanHeatingHeadActive,
            // ForceSensorValue and ForceSensorLevel, and each firmware version with its operating
            // mode. A name not listed here, or a null name, matches no case and changes nothing.
            switch (e.PropertyName)
            {
                case "Connected":
                    // A change of Connected refreshes every row, because ConnectedStateChanged
                    // ends with UpdateStates.
                    this.ConnectedStateChanged();
                    break;

                case "Serial":
                    // Serial affects only the Serialnumber property, not any row.
                    this.InitSystemParameters();
                    break;

                case "DeviceType":
                    // Updates both the device type row and the DeviceType property.
                    this.DeviceTypeChanged();
                    break;

                case "IsLaserActive":
                    this.LaserStateChanged();
                    break;

                case "IsCoolerActive":
                    this.CoolingStateChanged();
                    break;

                case "IsVacuumActive":
                    // The vacuum active flag and the measured value below both feed
                    // VacuumStateChanged.
                    this.VacuumStateChanged();
                    break;

                case "IsVacuumValveClosed":
                    this.VacuumValveStateChanged();
                    break;

                case "VacuumValue":
                    this.VacuumStateChanged();
                    break;

                case "IsLedRedActive":
                    // The red LED's active flag and brightness both route to one handler.
                    this.VisionBoxRedLedChanged();
                    break;

                case "LedRedBrightness":
                    this.VisionBoxRedLedChanged();
                    break;

                case "IsLedGreenActive":
                    // The green LED's active flag and brightness both route to one handler.
                    this.VisionBoxGreenLedChanged();
                    break;

                case "LedGreenBrightness":
                    this.VisionBoxGreenLedChanged();
                    break;

                case "IsHoldingMagnetActive":
                    this.HoldingMagnetChanged();
                    break;

                case "VisionBoxPosition":
                    // Vision box position change.
                    this.VisionBoxStateChanged();
                    break;

                case "TrayPosition":
                    // Tray position change.
                    this.TrayTableStateChanged();
                    break;

                case "Tc1SensorTemperature":
                    // Each temperature property has its own handler, so one sensor's update leaves
                    // the others untouched.
                    this.Tc1SensorStateChanged();
                    break;

                case "Tc2SensorTemperature":
                    this.Tc2SensorStateChanged();
                    break;
                case "Tc3SensorTemperature":
                    this.Tc3SensorStateChanged();
                    break;

                case "IrSensorTemperature":
                    // IR reading change.
                    this.IrSensorStateChanged();
                    break;

                case "IsFanHeatingHeadActive":
                    // The fan's active flag and FanRotation both refresh the fan row.
                    this.FanHeatingHeadStateChanged();
                    break;

                case "FanRotation":
                    this.FanHeatingHeadStateChanged();
                    break;

                case "CameraLens":
                    // Lens change.
                    this.CameraLensStateChanged();
                    break;

                case "ForceSensorLevel":
                    // The force level and the force value both rebuild the force sensor text.
                    this.ForceSensorStateChanged();
                    break;

                case "ForceSensorValue":
                    this.ForceSensorStateChanged();
                    break;

                case "ButtonNextState":
                    this.NextButtonStateChanged();
                    break;

                case "ButtonCancelState":
                    this.CancelButtonStateChanged();
                    break;

                case "ButtonMagnetState":
                    this.MagnetButtonStateChanged();
                    break;

                case "ControlBoardOperatingMode":
                    // Operating mode and firmware version of the same board share a handler,
                    // because the version is shown only in operating mode.
                    this.ControlBoardChanged();
                    break;

                case "PowerBoardOperatingMode":
                    this.PowerBoardChanged();
                    break;

                case "HeatingHeadBoardOperatingMode":
                    this.HeatingHeadChanged();
                    break;

                case "BottomHeaterBoardOperatingMode":
                    this.BottomHeaterChanged();
                    break;

                case "FirmwareVersionSystemBoard":
                    // System board firmware version change.
                    this.ControlBoardChanged();
                    break;

                case "FirmwareVersionPowerBoard":
                    this.PowerBoardChanged();
                    break;

                case "FirmwareVersionSatelliteHeatingHead":
                    this.HeatingHeadChanged();
                    break;

                case "FirmwareVersionSatelliteHandle":
                    this.BottomHeaterChanged();
                    break;

                case "OnBoardHeaterHeadTemperature":
                    // On-board temperature changes. These rows accept any positive reading.
                    this.OnBoardHeaterHeatTemperatureChanged();
                    break;

                case "OnBoardBottomHeaterTemperature":
                    this.OnBoardBottomHeaterTemperatureChanged();
                    break;

                case "IsSmokeExtractionConnected":
                // Both smoke extraction flags fall through to one handler, which reads the two of
                // them together.
                case "IsSmokeExtractionActive":
                    this.FumeExtractionActiveChanged();
                    break;
            }
        }

        /// <summary>
        /// Tc1s the sensor state changed.
        /// </summary>
        private void Tc1SensorStateChanged()
        {
            // The icon is fixed before the branch.
            this.Tc1SensorStateViewModel.IconName = "TemperatureIcon";

            // Uses the same strict window as the IR sensor: valid only when connected and the
            // reading is above 0 and below 400.
            if (this._systemBoardState.Connected && this._systemBoardState.Tc1SensorTemperature > 0 && this._systemBoardState.Tc1SensorTemperature < 400)
            {
                this.Tc1SensorStateViewModel.StateEnabled = true;
                // StateKey is cleared because the text below is a composed reading, not a key
                // lookup.
                this.Tc1SensorStateViewModel.StateKey = null;
                // A reading of 215.0 shows as "215.00" followed by a space and the unit.
                this.Tc1SensorStateViewModel.State = $"{this._systemBoardState.Tc1SensorTemperature:0.00} {this._temperatureValueSurfix}";
            }
            else
            {
                this.Tc1SensorStateViewModel.StateEnabled = false;
                // Not available: the cached text is shown and StateKey keeps its earlier value.
                this.Tc1SensorStateViewModel.State = this._sensorNotAvailableState;
            }
        }

        /// <summary>
        /// Tc2s the sensor state changed.
        /// </summary>
        private void Tc2SensorStateChanged()
        {
            this.Tc2SensorStateViewModel.IconName = "TemperatureIcon";

            // Same 0 to 400 window as Tc1. Only the sensor property and the row differ.
            if (this._systemBoardState.Connected && this._systemBoardState.Tc2SensorTemperature > 0 && this._systemBoardState.Tc2SensorTemperature < 400)
            {
                this.Tc2SensorStateViewModel.StateEnabled = true;
                this.Tc2SensorStateViewModel.StateKey = null;
                // Same format as Tc1: two decimals, a space, then the unit.
                this.Tc2SensorStateViewModel.State = $"{this._systemBoardState.Tc2SensorTemperature:0.00} {this._temperatureValueSurfix}";
            }
            else
            {
                this.Tc2SensorStateViewModel.StateEnabled = false;
                this.Tc2SensorStateViewModel.State = this._sensorNotAvailableState;
            }
        }

        /// <summary>
        /// Tc3s the sensor state changed.
        /// </summary>
        private void Tc3SensorStateChanged()
        {
            this.Tc3SensorStateViewModel.IconName = "TemperatureIcon";

            // Same 0 to 400 window as Tc1 and Tc2.
            if (this._systemBoardState.Connected && this._systemBoardState.Tc3SensorTemperature > 0 && this._systemBoardState.Tc3SensorTemperature < 400)
            {
                this.Tc3SensorStateViewModel.StateEnabled = true;
                this.Tc3SensorStateViewModel.StateKey = null;
                // Two decimals, a space, then the unit.
                this.Tc3SensorStateViewModel.State = $"{this._systemBoardState.Tc3SensorTemperature:0.00} {this._temperatureValueSurfix}";
            }
            else
            {
                this.Tc3SensorStateViewModel.StateEnabled = false;
                this.Tc3SensorStateViewModel.State = this._sensorNotAvailableState;
            }
        }

        /// <summary>
        /// Trays the table state changed.
        /// </summary>
        private void TrayTableStateChanged()
        {
            // Three positions count as defined, each with its own key but the same icon. Any other
            // position, or a disconnected board, gives the undefined look.
            if (this._systemBoardState.Connected && this._systemBoardState.TrayPosition == PridanexTrayPositionType.Center)
            {
                // Center position: enabled row with the in-center text.
                this.TrayTableStateViewModel.StateEnabled = true;
                this.TrayTableStateViewModel.IconName = "TableDefinedPositionIcon";
                this.TrayTableStateViewModel.StateKey = "TrayInCenterKey";
                this.TrayTableStateViewModel.State = this._localizationService.GetStringByKey(this.TrayTableStateViewModel.StateKey);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Tray position state is changed to '{this._systemBoardState.TrayPosition}'");
                }
            }
            else if (this._systemBoardState.Connected && this._systemBoardState.TrayPosition == PridanexTrayPositionType.LeftTrayInCenter)
            {
                // Left tray under the pipette: enabled row with its own key.
                this.TrayTableStateViewModel.StateEnabled = true;
                this.TrayTableStateViewModel.IconName = "TableDefinedPositionIcon";
                this.TrayTableStateViewModel.StateKey = "LeftTrayUnderPipetteKey";
                this.TrayTableStateViewModel.State = this._localizationService.GetStringByKey(this.TrayTableStateViewModel.StateKey);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Tray position state is changed to '{this._systemBoardState.TrayPosition}'");
                }
            }
            else if (this._systemBoardState.Connected && this._systemBoardState.TrayPosition == PridanexTrayPositionType.RightTrayInCenter)
            {
                // Right tray under the pipette: enabled row with its own key.
                this.TrayTableStateViewModel.StateEnabled = true;
                this.TrayTableStateViewModel.IconName = "TableDefinedPositionIcon";
                this.TrayTableStateViewModel.StateKey = "RightTrayUnderPipetteKey";
                this.TrayTableStateViewModel.State = this._localizationService.GetStringByKey(this.TrayTableStateViewModel.StateKey);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Tray position state is changed to '{this._systemBoardState.TrayPosition}'");
                }
            }
            else
            {
                // Reached for a disconnected board or any position other than the three above.
                this.TrayTableStateViewModel.StateEnabled = false;
                this.TrayTableStateViewModel.IconName = "TableUndefinedPositionIcon";
                this.TrayTableStateViewModel.StateKey = "UndefinedPositionKey";
                this.TrayTableStateViewModel.State = this._localizationService.GetStringByKey(this.TrayTableStateViewModel.StateKey);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("System board is not connected.");
                }
            }
        }

        /// <summary>
        /// Updates the states.
        /// </summary>
        private void UpdateStates()
        {
            // Runs every row handler once against the current board state, then the version row
            // and the serial number. Each handler reads only the board state and the cached texts
            // and writes its own row, so the order here creates no dependency between them. It is
            // reached through ConnectedStateChanged on every Connected change, and twice during
            // construction.
            this.DeviceTypeChanged();
            this.LaserStateChanged();
            this.CoolingStateChanged();
            this.VacuumValveStateChanged();
            this.VacuumStateChanged();
            this.HoldingMagnetChanged();
            this.VisionBoxGreenLedChanged();
            this.VisionBoxRedLedChanged();
            this.VisionBoxStateChanged();
            this.TrayTableStateChanged();
            this.Tc1SensorStateChanged();
            // Force sensor, fan, IR and lens rows are refreshed between the temperature handlers.
            this.ForceSensorStateChanged();
            this.FanHeatingHeadStateChanged();
            this.IrSensorStateChanged();
            this.CameraLensStateChanged();
            this.Tc2SensorStateChanged();
            this.Tc3SensorStateChanged();
            this.NextButtonStateChanged();
            this.CancelButtonStateChanged();
            this.MagnetButtonStateChanged();
            this.FumeExtractionActiveChanged();
            // The four firmware rows are recomputed together from their operating mode flags and
            // version strings.
            this.PowerBoardChanged();
            this.ControlBoardChanged();
            this.HeatingHeadChanged();
            this.BottomHeaterChanged();
            this.IrSensorStateChanged();
            this.OnBoardHeaterHeatTemperatureChanged();
            this.OnBoardBottomHeaterTemperatureChanged();
            // Refreshes the version row, which does not depend on the board state.
            this.HRSoft2Version();
            // Ends the pass by rereading the serial number into Serialnumber.
            this.InitSystemParameters();
        }

        /// <summary>
        /// Vacuum state changed.
        /// </summary>
        private void VacuumStateChanged()
        {
            // Active only when connected and IsVacuumActive. Runs on both IsVacuumActive and
            // VacuumValue changes.
            if (this._systemBoardState.Connected && this._systemBoardState.IsVacuumActive)
            {
                this.VacuumStateViewModel.StateEnabled = true;
                this.VacuumStateViewModel.IconName = "VacuumIcon";
                // StateKey is cleared because the text is a measured value, not a key lookup.
                this.VacuumStateViewModel.StateKey = null;
                // Shows VacuumValue through its own ToString, with no unit appended.
                this.VacuumStateViewModel.State = this._systemBoardState.VacuumValue.ToString();
            }
            else
            {
                // Inactive or disconnected: disabled row with the localized inactive text.
                this.VacuumStateViewModel.StateEnabled = false;
                this.VacuumStateViewModel.IconName = "VacuumInactiveIcon";
                this.VacuumStateViewModel.StateKey = "InactiveKey";
                this.VacuumStateViewModel.State = this._localizationService.GetStringByKey(this.VacuumStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Vacuum IsVacuumActive is changed to '{this._systemBoardState.IsVacuumActive}'");
            }
        }

        /// <summary>
        /// Vacuums the valve state changed.
        /// </summary>
        private void VacuumValveStateChanged()
        {
            // A closed valve gives the enabled row and an open valve the disabled one. A
            // disconnected board falls into the open branch.
            if (this._systemBoardState.Connected && this._systemBoardState.IsVacuumValveClosed)
            {
                // Closed look with ClosedKey and its text.
                this.VacuumValveStateViewModel.StateEnabled = true;
                this.VacuumValveStateViewModel.IconName = "VacuumValveOpenIcon";
                this.VacuumValveStateViewModel.StateKey = "ClosedKey";
                this.VacuumValveStateViewModel.State = this._localizationService.GetStringByKey(this.VacuumValveStateViewModel.StateKey);
            }
            else
            {
                // Open look with OpenKey, also used when the board is disconnected.
                this.VacuumValveStateViewModel.StateEnabled = false;
                this.VacuumValveStateViewModel.IconName = "VacuumValveClosedIcon";
                this.VacuumValveStateViewModel.StateKey = "OpenKey";
                this.VacuumValveStateViewModel.State = this._localizationService.GetStringByKey(this.VacuumValveStateViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Vacuum valve IsVacuumValveClosed is changed to '{this._systemBoardState.IsVacuumValveClosed}'");
            }
        }

        /// <summary>
        /// Visions the box green led changed.
        /// </summary>
        private void VisionBoxGreenLedChanged()
        {
            // Active only when connected and IsLedGreenActive. Runs on both the active flag and
            // LedGreenBrightness changes.
            if (this._systemBoardState.Connected && this._systemBoardState.IsLedGreenActive)
            {
                this.VisionBoxGreenLedStateItemViewModel.StateEnabled = true;
                this.VisionBoxGreenLedStateItemViewModel.IconName = "GreenLedLightIcon";
                this.VisionBoxGreenLedStateItemViewModel.StateKey = null;
                // The + operator turns the brightness into text and appends the percent unit with
                // no space. A brightness of 40 with a unit text of "%" gives "40%".
                this.VisionBoxGreenLedStateItemViewModel.State = this._systemBoardState.LedGreenBrightness + this._percentageValueSurfix;
            }
            else
            {
                // Inactive or disconnected: disabled row with the inactive LED icon and text.
                this.VisionBoxGreenLedStateItemViewModel.StateEnabled = false;
                this.VisionBoxGreenLedStateItemViewModel.IconName = "VisionBoxGreenLedInactiveIcon";
                this.VisionBoxGreenLedStateItemViewModel.StateKey = "InactiveKey";
                this.VisionBoxGreenLedStateItemViewModel.State = this._localizationService.GetStringByKey(this.VisionBoxGreenLedStateItemViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Vision box green Led isActive state is changed to '{this._systemBoardState.IsLedGreenActive}'");
            }
        }

        /// <summary>
        /// Visions the box red led changed.
        /// </summary>
        private void VisionBoxRedLedChanged()
        {
            // Active only when connected and IsLedRedActive. Runs on both the active flag and
            // LedRedBrightness changes.
            if (this._systemBoardState.Connected && this._systemBoardState.IsLedRedActive)
            {
                this.VisionBoxRedLedStateItemViewModel.StateEnabled = true;
                this.VisionBoxRedLedStateItemViewModel.IconName = "RedLedLightIcon";
                this.VisionBoxRedLedStateItemViewModel.StateKey = null;
                // Brightness plus the percent unit with no space, as for the green LED.
                this.VisionBoxRedLedStateItemViewModel.State = this._systemBoardState.LedRedBrightness + this._percentageValueSurfix;
            }
            else
            {
                // Inactive or disconnected: disabled row with the inactive LED icon and text.
                this.VisionBoxRedLedStateItemViewModel.StateEnabled = false;
                this.VisionBoxRedLedStateItemViewModel.IconName = "VisionBoxRedLedInactiveIcon";
                this.VisionBoxRedLedStateItemViewModel.StateKey = "InactiveKey";
                this.VisionBoxRedLedStateItemViewModel.State = this._localizationService.GetStringByKey(this.VisionBoxRedLedStateItemViewModel.StateKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Vision box red Led isActive state is changed to '{this._systemBoardState.IsLedRedActive}'");
            }
        }

        /// <summary>
        /// Visions the box state changed.
        /// </summary>
        private void VisionBoxStateChanged()
        {
            // Both the active and the inactive position count as known and keep the row enabled.
            // Only an undefined position or a disconnected board disables it.
            if (this._systemBoardState.Connected && this._systemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition)
            {
                // Active position: enabled row with its own icon and key.
                this.VisionBoxStateViewModel.StateEnabled = true;
                this.VisionBoxStateViewModel.IconName = "VisionBoxActivePositionIcon";
                this.VisionBoxStateViewModel.StateKey = "ActivePositionKey";
                this.VisionBoxStateViewModel.State = this._localizationService.GetStringByKey(this.VisionBoxStateViewModel.StateKey);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Vision box state is changed to '{this._systemBoardState.VisionBoxPosition}'");
                }
            }
            else if (this._systemBoardState.Connected && this._systemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.InactivePosition)
            {
                // Inactive position: the row stays enabled and shows the inactive-position text.
                this.VisionBoxStateViewModel.StateEnabled = true;
                this.VisionBoxStateViewModel.IconName = "VisionBoxInactivePositionIcon";
                this.VisionBoxStateViewModel.StateKey = "InactivePositionKey";
                this.VisionBoxStateViewModel.State = this._localizationService.GetStringByKey(this.VisionBoxStateViewModel.StateKey);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Vision box state is changed to '{this._systemBoardState.VisionBoxPosition}'");
                }
            }
            else
            {
                // Reached for a disconnected board or any position value other than the two
                // checked above.
                this.VisionBoxStateViewModel.StateEnabled = false;
                this.VisionBoxStateViewModel.IconName = "VisionBoxUndefinedPositionIcon";
                this.VisionBoxStateViewModel.StateKey = "UndefinedPositionKey";
                this.VisionBoxStateViewModel.State = this._localizationService.GetStringByKey(this.VisionBoxStateViewModel.StateKey);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("System board is not connected.");
                }
            }
        }
    }
}
