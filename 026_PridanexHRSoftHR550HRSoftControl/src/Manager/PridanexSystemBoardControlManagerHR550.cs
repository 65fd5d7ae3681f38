/*
 * Drives the HR550 system board over a TCP connection. It connects with retries, checks that the
 * control, power, heating-head and bottom-heater boards are in operating mode, then sets up the
 * motors and the force sensor and subscribes handlers to the board's state-event messages. Those
 * handlers copy incoming values into one shared PridanexSystemBoardStateHr550 object, filter
 * temperatures and publish events through the event aggregator, while the WaitFor methods poll
 * that same object every 20 ms. Commands for lamps, vacuum, motors, profiles and firmware blocks
 * go out through SendCommandMessageAsync or SendMessageAsync, and several of them mirror a value
 * into the state only when the board accepts them. When the connection drops, the ConnectedChanged
 * handler unregisters the events and reruns InitSystemControlBoardAsync, so the init sequence also
 * serves every reconnect.
 */
namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    using Pridanex.HRSoft.Framework.Common.Common.Events;
    using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard;
    using Pridanex.HRSoft.Framework.Common.Entities;
    using Pridanex.HRSoft.Framework.Common.IxveFen;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Events.TemperatureEvents;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
    using Pridanex.HRSoft.Framework.Common.Utils;
    using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
    using Pridanex.HRSoft.Framework.Device.MotionControl;
    using Pridanex.HRSoft.Framework.Device.SystemControl;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents;
    using Pridanex.HRSoft.Framework.UI.Localization;
    using Pridanex.HRSoft.Framework.UI.UI.Resources;

    using log4net;

    /// <summary>
    /// Implements IEventHandler&lt;PridanexSettingChangedEvent&gt; so that HandleEvent receives
    /// force-sensor setting changes once the constructor has subscribed this instance to the event
    /// aggregator.
    /// </summary>
    internal class PridanexSystemBoardControlManagerHR550 : IPridanexSystemBoardControlManager, IDisposable, IEventHandler<PridanexSettingChangedEvent>
    {
        #region Fields
        /// <summary>
        /// Base EEPROM address for the heater-head ID slots. DeleteHeaterHeadsOnDeviceAsync writes
        /// twenty 16-byte blocks starting here, so slot i starts at 1072 + 16·i; for example, slot
        /// 19 starts at 1376.
        /// </summary>
        private const int FirstHeadAddress = 1072;

        /// <summary>
        /// Returned by WriteFirmwareAsync instead of a device-supplied next offset when
        /// SendMessageAsync yields no reply.
        /// </summary>
        private const ushort LastOffset = 65534;

        /// <summary>
        /// LED ids passed to SetCameraLedBrightnessMessage. The RPC camera lamp and the two
        /// vision-box LEDs share that one message type and differ only in this id.
        /// </summary>
        private const byte RpcCameraLedId = 1;

        private const byte VisionBoxGreenLedId = 2;

        private const byte VisionBoxRedLedId = 3;

        /// <summary>
        /// Poll interval of the WaitFor methods. Each loop re-reads SystemBoardState every 20 ms
        /// until the awaited position or lens appears.
        /// </summary>
        private static readonly TimeSpan Delay = new TimeSpan(0, 0, 0, 0, 20);

        /// <summary>
        /// Its token is passed to the semaphore wait and to Task.Run in ConnectAsync, and it is
        /// checked on each pass of the reconnect loop, so cancelling it makes that loop stop
        /// retrying.
        /// </summary>
        private readonly CancellationTokenSource _connectCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// A single slot taken with WaitAsync(0) in ConnectAsync. A second caller does not queue;
        /// it gets false at once while a connect loop is already running, for example a reconnect
        /// started by ConnectedChanged during the first init.
        /// </summary>
        private readonly SemaphoreSlim _connectMutex = new SemaphoreSlim(1);

        private readonly IDialogService _dialogService;

        private readonly IPridanexErrorInfoManager _errorInfoManager;

        private readonly IEventAggregator _eventAggregator;

        private readonly ILocalizationService _localizationService;

        private readonly IPridanexSettingManager _settingManager;

        private readonly SystemControlConnection _systemControl;

        private bool _disposed;

        private string _ipAddressSystemBoard;

        /// <summary>
        /// Set the first time the unknown-heater-head warning appears in GetPixelShiftValuesAsync,
        /// so later inits and reconnects publish zeros without showing it again.
        /// </summary>
        private bool _pixelShiftDialogAlreadyShown;

        private int _portSystemBoard;

        /// <summary>
        /// Typed backing field of SystemBoardState. The event handlers write into it, and its
        /// PropertyChanged event drives SystemBoardStateChanged.
        /// </summary>
        private PridanexSystemBoardStateHr550 _systemBoardStateHr550;

        private int _trayPipettePosition;

        /// <summary>
        /// Smoothing filters for the TC1, TC2, TC3 and IR sensors, used by TemperatureChanged.
        /// InitTemperatureFilter replaces them with new instances on each init, so they are null
        /// until the first init gets that far.
        /// </summary>
        private IFilter _filterTc1;

        private IFilter _filterTc2;

        private IFilter _filterTc3;

        private IFilter _filterIrs;

        /// <summary>
        /// Set when CheckBoardsOperatingModeAndSetFirmwareVersionAsync shows its bootloader dialog,
        /// so repeated inits and reconnects show it at most once per instance.
        /// </summary>
        private bool _bootloaderMessageAlreadyShown;

        /// <summary>
        /// Force-sensor values sent to the board during init and by SetForcesensorHardAsync or
        /// SetForcesensorSensitiveAsync. InitSettingInfo and HandleEvent overwrite these defaults,
        /// and a changed value only reaches the board on the next of those calls.
        /// </summary>
        private int _forcesensorHysteresis = 98;

        private int _forcesensorLevelHard = 1177;

        private int _forcesensorLevelSensitive = 785;

        #endregion

        #region Constructors and Destructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexSystemBoardControlManagerHR550" /> class.
        /// </summary>
        /// <param name="eventAggregator">
        /// The event aggregator.
        /// </param>
        /// <param name="localizationService">
        /// The localization service.
        /// </param>
        /// <param name="dialogService">
        /// The dialog service.
        /// </param>
        /// <param name="settingManager">
        /// The setting Manager.
        /// </param>
        /// <param name="errorInfoManager">
        /// The error info Manager.
        /// </param>
        public PridanexSystemBoardControlManagerHR550(
            IEventAggregator eventAggregator,
            ILocalizationService localizationService,
            IDialogService dialogService,
            IPridanexSettingManager settingManager,
            IPridanexErrorInfoManager errorInfoManager)
        {
            // The state is created and hooked up before anything else, because the connection
            // handler and the event handlers write to _systemBoardStateHr550 without null checks.
            this.SystemBoardState = new PridanexSystemBoardStateHr550();
            this.SystemBoardState.PropertyChanged += this.SystemBoardStateChanged;

            this._localizationService = localizationService;
            this._dialogService = dialogService;
            this._eventAggregator = eventAggregator;
            this._settingManager = settingManager;
            this._errorInfoManager = errorInfoManager;
            // Settings are read before subscribing, so a later PridanexSettingChangedEvent
            // overrides the file values rather than being overwritten by them.
            this.InitSettingInfo();

            this._eventAggregator.Subscribe(this);

            // Address and port come from the application settings here. IPAddress.Parse throws
            // FormatException for a malformed address, so construction fails before any connect
            // attempt.
            this._systemControl = new SystemControlConnection(new TcpConnection(IPAddress.Parse(Properties.Settings.Default.SystemBoardAddress), Properties.Settings.Default.SystemBoardPort));
            this._systemControl.ConnectedChanged += async (sender, eventArgs) =>
            {
                // Runs on every connection change and mirrors the flag into the state first, so
                // the WaitFor loops and callers checking Connected see a loss at once.
                this._systemBoardStateHr550.Connected = this._systemControl.Connected;
                if (!this._systemControl.Connected)
                {
                    // system board lost connection -> shutdown all event transmission and "simulate" default parameters.
                    await this.SetEventStatesAsync(false).ConfigureAwait(false);
                    // InitSystemControlBoardAsync starts with ConnectAsync, whose loop retries
                    // every 5 seconds. This call therefore keeps trying to reconnect and repeats
                    // the full init once the board answers.
                    await this.InitSystemControlBoardAsync().ConfigureAwait(false);
                }
            };
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Properties
        
        /// <summary>
        /// Action&lt;object&gt; can be assigned to Action&lt;BaseStateEventMessage&gt; through
        /// delegate contravariance, so callers receive the board's message as object and no wrapper
        /// delegate is needed.
        /// </summary>
        public Task<bool> RegisterStateEventAsync(Type eventType, Action<object> callback, bool register)
        {
            Action<BaseStateEventMessage> baseStateEventCallback = callback;
            return this._systemControl.RegisterStateEventAsync(eventType, baseStateEventCallback, register);
        }

        /// <summary>
        /// Taken from SmokeExtraction.TemperatureThresholdValue in the settings, or 120 when that
        /// section is missing. It stays 0 when the system-board setting or its Common section is
        /// absent, because InitSettingInfo returns before reaching it.
        /// </summary>
        public int FumeExctractionThreshold { get; private set; }

        /// <summary>
        /// Checked by CheckBoardsOperatingModeAndSetFirmwareVersionAsync: while it is true, boards
        /// in bootloader mode still stop the init, but no dialog is shown.
        /// </summary>
        public bool UpdateInProgress { get; set; }

        /// <summary>
        /// if <c>true</c> soldering simulation is enabled.
        /// </summary>
        public bool IsSolderingOnSystemBoardSimulationMode { get; internal set; }

        /// <summary>
        /// if <c>true</c> device is not used and simulated.
        /// </summary>
        public bool IsSystemBoardSimulationMode { get; internal set; }
        #endregion
        #region Properties
        
        /// <summary>
        /// Gets SystemBoardState.
        /// </summary>
        public IPridanexSystemBoardState SystemBoardState
        {
            get
            {
                return this._systemBoardStateHr550;
            }

            // The as-cast leaves the field null for any other IPridanexSystemBoardState
            // implementation.
            private set
            {
                this._systemBoardStateHr550 = value as PridanexSystemBoardStateHr550;
            }
        }
        #endregion

        #region Public Methods and Operators
        
        /// <summary>
        /// Activates the fume extraction on the system board.
        /// </summary>
        /// <param name="activate">if true: turn on.</param>
        /// <returns>
        /// <c>True</c> for a successful system board operation, otherwise <c>false</c>.
        /// </returns>
        public async Task<bool> ActivateFumeExtractionAsync(bool activate)
        {
            // IsSmokeExtractionActive is updated only when the board accepts the command, so a
            // failed send leaves the previous state in place.
            var succeed = await this._systemControl.SendCommandMessageAsync(new SetFumeExtractionActiveMessage(activate)).ConfigureAwait(false);
            if (succeed)
            {
                this._systemBoardStateHr550.IsSmokeExtractionActive = activate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Changes the Stste of a Buttons Led
        /// </summary>
        /// <param name="led">Led type</param>
        /// <param name="isEnabled">State of the led</param>
        /// <returns>True for a successful operation, otherwise false</returns>
        public async Task<bool> ChangeButtonLedStateAsync(PridanexButtonLedType led, bool isEnabled)
        {
            // Only the board's acceptance is returned. No LED flag in the state is changed here.
            return await this._systemControl.SendCommandMessageAsync(new SetButtonLedActiveMessage(led, isEnabled)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends SetDeviceInternalConnectionMessage with active set to false through
        /// SetDeviceErrorHandlingAsync; the only call in this class passes false.
        /// </summary>
        public async Task<bool> DeactivateDeviceErrorHandlingAsync()
        {
            return await this.SetDeviceErrorHandlingAsync(false).ConfigureAwait(false);
        }

        public bool Disconnect()
        {
            // Returns true straight away when the state already says disconnected, without
            // touching the connection.
            if (!this._systemBoardStateHr550.Connected)
            {
                return true;
            }

            // The state flag is cleared here directly. If the connection also raises
            // ConnectedChanged, that handler unregisters the events and starts the reconnect loop
            // through InitSystemControlBoardAsync.
            this._systemControl.Disconnect();

            this._systemBoardStateHr550.Connected = false;

            return !this._systemBoardStateHr550.Connected;
        }

        /// <summary>
        /// Disposes this system board manager instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose(bool) is async void, so this call returns before event unregistration and
            // the disconnect have finished.
            this.Dispose(true);
        }

        public async Task<Tuple<string, string>> GetBoardVersionsAsync(Framework.Common.Interfaces.Enums.HR550BoardTypes board)
        {
            // The board type is sent as its short value. The reply carries both a firmware and a
            // hardware version string.
            var firmwareVersionMessage =
                await this._systemControl.SendMessageAsync<GetFirmwareVersionMessage>(
                    new GetFirmwareVersionMessage((short)board)).ConfigureAwait(false);

            // No reply yields two empty strings, which the callers store as the firmware version;
            // for example, an unanswered power board leaves FirmwareVersionPowerBoard empty.
            if (firmwareVersionMessage == null)
            {
                return new Tuple<string, string>(string.Empty, string.Empty);
            }

            return
                new Tuple<string, string>(firmwareVersionMessage.FirmwareVersion, firmwareVersionMessage.HardwareVersion);
        }

        /// <summary>
        /// Gets the mode of the device (only device status changes are allowed)
        /// </summary>
        /// <param name="updateTarget">updateTarget</param>
        /// <returns>Mode of the device</returns>
        public async Task<byte> GetDeviceModeAsync(HR550BoardTypes updateTarget)
        {
            var boardMode =
                await this._systemControl.SendMessageAsync<BoardModeMessage>(new BoardModeMessage((short)updateTarget)).ConfigureAwait(false);

            // 255 is returned when the board does not answer. Convert.ToBoolean treats any
            // non-zero byte as true, so GetDeviceModesAsync turns this 255 into "operating" for
            // that board.
            if (boardMode == null)
            {
                return 255;
            }

            // Mode 0 maps to false and any other byte to true; for example, 1 marks the board as
            // in operating mode. The flag is written per board before the raw byte is returned.
            bool deviceIsOnOperatingMode = Convert.ToBoolean(boardMode.BoardMode);

            // Board types outside these four leave the state untouched but still return the raw
            // mode byte.
            switch (updateTarget)
            {
                case HR550BoardTypes.ControlBoard:
                    this._systemBoardStateHr550.ControlBoardOperatingMode = deviceIsOnOperatingMode;
                    break;
                case HR550BoardTypes.PowerBoard:
                    this._systemBoardStateHr550.PowerBoardOperatingMode = deviceIsOnOperatingMode;
                    break;
                case HR550BoardTypes.SatelliteHeatingHead:
                    this._systemBoardStateHr550.HeatingHeadBoardOperatingMode = deviceIsOnOperatingMode;
                    break;
                case HR550BoardTypes.SatelliteBottomHeater:
                    this._systemBoardStateHr550.BottomHeaterBoardOperatingMode = deviceIsOnOperatingMode;
                    break;
            }

            return boardMode.BoardMode;
        }

        public async Task<Tuple<int, int, int, int, int, int>> GetMotorPositionsAsync(int trys = 0)
        {
            // While disconnected, the method waits one second and calls itself with trys+1. Calls
            // with trys 0 to 20 each wait, so starting from the default it waits 21 seconds before
            // the call with trys 21 throws NotSupportedException.
            if (!this.SystemBoardState.Connected)
            {
                if (trys > 20)
                {
                    throw new NotSupportedException();
                }

                await Task.Delay(1000).ConfigureAwait(false);
                return await this.GetMotorPositionsAsync(trys + 1).ConfigureAwait(false);
            }

            // get the guid of the current heating header
            var heatingHeadGuid = await this.GetGuidOfHeatingHeadAsync().ConfigureAwait(false);

            if (heatingHeadGuid == null)
            {
                return null;
            }

            // An empty ID means GetGuidOfHeatingHeadAsync got no reply. This path returns six -1
            // values, whereas a missing position reply below returns null.
            if (heatingHeadGuid.Length == 0)
            {
                return new Tuple<int, int, int, int, int, int>(-1, -1, -1, -1, -1, -1);
            }

            // The same DeviceSetupValueMessage is queried twice under the heating head's ID. The
            // reply for true is returned as the pipette positions and the reply for false as the
            // heating-head positions, the same split SetMotorPositionsAsync uses when writing
            // them.
            var pipettePositions =
                await this._systemControl.SendMessageAsync<DeviceSetupValueMessage>(
                    new DeviceSetupValueMessage(new Guid(heatingHeadGuid), true)).ConfigureAwait(false);

            var heatingHeadPositions =
                await this._systemControl.SendMessageAsync<DeviceSetupValueMessage>(
                    new DeviceSetupValueMessage(new Guid(heatingHeadGuid), false)).ConfigureAwait(false);

            if (heatingHeadPositions == null || pipettePositions == null)
            {
                return null;
            }

            // Tuple order: the heating head's null, tray and vision-box positions, then the
            // pipette's three in the same order.
            return new Tuple<int, int, int, int, int, int>(
                heatingHeadPositions.NullPosition,
                heatingHeadPositions.TrayPosition,
                heatingHeadPositions.VisionBoxPosition,
                pipettePositions.NullPosition,
                pipettePositions.TrayPosition,
                pipettePositions.VisionBoxPosition);
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Handles the <see cref="PridanexSettingChangedEvent" /> event.
        /// </summary>
        /// <param name="event">
        /// The event.
        /// </param>
        /// 
        public void HandleEvent(PridanexSettingChangedEvent @event)
        {
            var key = @event.Key;
            var value = @event.Value;
            // Each key is checked on its own, so one event updates at most one field; the log line
            // below shows all three current values.
            if (key == "ForceSensorInfoChangedKey")
            {
                // int.TryParse writes 0 when parsing fails, so a non-numeric value such as "abc"
                // sets the level to 0. Nothing is sent to the board here.
                int.TryParse(value.ToString(), out this._forcesensorLevelHard);
            }

            if (key == "ForceSensorSensitiveChangedKey")
            {
                int.TryParse(value.ToString(), out this._forcesensorLevelSensitive);
            }

            if (key == "ForceSensorHysteresisChangedKey")
            {
                int.TryParse(value.ToString(), out this._forcesensorHysteresis);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Force sensor settings are changed into hard '{0}', sensitive '{1}', hysteresis '{2}'", this._forcesensorLevelHard, this._forcesensorLevelSensitive, this._forcesensorHysteresis));
            }
        }
        #endregion

        /// <summary>
        /// Establishes a connection to the given ip address and port.
        /// and start the external communication with device.
        /// </summary>
        /// <returns>
        /// Returns <c>Task{bool}</c> indicating whether the operation is successful or not.
        /// </returns>
        public async Task<bool> InitSystemControlBoardAsync()
        {
            // ConnectAsync returns false at once when another connect is already running.
            // Otherwise it keeps retrying until the board accepts a connection.
            var success = await this.ConnectAsync().ConfigureAwait(true);
            if (!success)
            {
                return false;
            }

            // Jump time for starting interface
            await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);

            // Boards still in bootloader mode stop the init here, before any motor, sensor or
            // event setup is sent.
            var operatingMode = await this.CheckBoardsOperatingModeAndSetFirmwareVersionAsync().ConfigureAwait(false);

            if (!operatingMode)
            {
                // At least one board is not in operating mode -> no initialization of system board
                return false;
            }

            // The state can flip to disconnected during the mode queries through ConnectedChanged;
            // the init stops rather than sending setup commands into a dropped link.
            if (!this.SystemBoardState.Connected)
            {
                // A board lost the connection -> no initialization of system board
                return false;
            }

            // The serial is stored in the state and forwarded to the error manager only when the
            // board answers. A missing reply does not stop the init.
            var message = await this._systemControl.SendMessageAsync<GetDeviceSerialNumberMessage>(new GetDeviceSerialNumberMessage()).ConfigureAwait(false);

            if (message != null)
            {
                this._systemBoardStateHr550.Serial = message.Serial;
                this._errorInfoManager?.SetDeviceSerialNumber(message.Serial);
            }

            if (success)
            {
                // Motors 1 and 2 are enabled first, then the hysteresis and the hard level are
                // sent, then the sensor is tared and switched on. Each step runs only if all
                // earlier ones succeeded, and this chain alone decides the value the method
                // returns.
                success = await this._systemControl.SendCommandMessageAsync(new SetMotorEnabledMessage(1, true)).ConfigureAwait(false);
            }

            if (success)
            {
                success = await this._systemControl.SendCommandMessageAsync(new SetMotorEnabledMessage(2, true)).ConfigureAwait(false);
            }

            if (success)
            {
                success = await this._systemControl.SendCommandMessageAsync(new SetForceSensorHysteresisMessage(this._forcesensorHysteresis)).ConfigureAwait(false);
            }

            if (success)
            {
                success = await this._systemControl.SendCommandMessageAsync(new SetForceSensorLevelMessage(this._forcesensorLevelHard)).ConfigureAwait(false);
            }

            if (success)
            {
                success = await this.SetForceSensorAsync(true).ConfigureAwait(false);
            }

            // The filters must exist before SetEventStatesAsync registers TemperatureChanged,
            // which calls them on every temperature message.
            this.InitTemperatureFilter();

            // Registration is tried a second time on failure. The outcome of the retry is not
            // checked and does not affect the returned value.
            var eventStatesSet = await this.SetEventStatesAsync(true).ConfigureAwait(false);

            if (!eventStatesSet)
            {
                await this.SetEventStatesAsync(true).ConfigureAwait(false);
            }

            // Firmware versions, fume-extraction presence and pixel-shift values only feed the
            // state and the published events; failures in these steps leave success unchanged.
            await this.GetFirmwareVersionsAsync().ConfigureAwait(false);

            var fumeExtractionConnectedMessage = await this._systemControl.SendMessageAsync<GetFumeExtractionConnectedMessage>(
                new GetFumeExtractionConnectedMessage()).ConfigureAwait(false);

            if (fumeExtractionConnectedMessage != null)
            {
                this._systemBoardStateHr550.IsSmokeExtractionConnected = fumeExtractionConnectedMessage.Connected;
            }
            
            await this.GetPixelShiftValuesAsync().ConfigureAwait(false);

            // The hard level was already sent above, but only this call sets ForceSensorLevel to
            // Hard in the state. Its result is not part of the returned value.
            await this.SetForcesensorHardAsync().ConfigureAwait(false);

            return success;
        }

        private async Task<bool> CheckBoardsOperatingModeAndSetFirmwareVersionAsync()
        {
            // GetDeviceModesAsync refreshes the four operating-mode flags. A board that does not
            // answer counts as operating, as explained in GetDeviceModeAsync.
            await this.GetDeviceModesAsync().ConfigureAwait(false);
            if (!this._systemBoardStateHr550.ControlBoardOperatingMode || !this._systemBoardStateHr550.PowerBoardOperatingMode
                || !this._systemBoardStateHr550.HeatingHeadBoardOperatingMode || !this._systemBoardStateHr550.BottomHeaterBoardOperatingMode)
            {
                // init not possible
                if (!this._bootloaderMessageAlreadyShown && !this.UpdateInProgress)
                {
                    // The dialog is shown at most once per instance and never while
                    // UpdateInProgress is set. False is returned in either case, so the init stops
                    // whether or not the user is told.
                    this._bootloaderMessageAlreadyShown = true;

                    // Each board not in operating mode is listed on its own line of the message.
                    // For boards that are operating, the firmware version is read and stored
                    // instead.
                    var messageString = this._localizationService.GetStringByKey("BootloaderErrorMessageKey");

                    if (!this._systemBoardStateHr550.ControlBoardOperatingMode)
                    {
                        messageString += Environment.NewLine;
                        messageString += this._localizationService.GetStringByKey("ControlBoardKey");
                    }
                    else
                    {
                        var versionInfo = await this.GetBoardVersionsAsync(HR550BoardTypes.ControlBoard).ConfigureAwait(false);
                        this._systemBoardStateHr550.FirmwareVersionSystemBoard = versionInfo.Item1;
                    }

                    if (!this._systemBoardStateHr550.PowerBoardOperatingMode)
                    {
                        messageString += Environment.NewLine;
                        messageString += this._localizationService.GetStringByKey("PowerBoardKey");
                    }
                    else
                    {
                        var versionInfo = await this.GetBoardVersionsAsync(HR550BoardTypes.PowerBoard).ConfigureAwait(false);
                        this._systemBoardStateHr550.FirmwareVersionPowerBoard = versionInfo.Item1;
                    }

                    if (!this._systemBoardStateHr550.HeatingHeadBoardOperatingMode)
                    {
                        messageString += Environment.NewLine;
                        messageString += this._localizationService.GetStringByKey("HeatingHeadBoardKey");
                    }
                    else
                    {
                        var versionInfo = await this.GetBoardVersionsAsync(HR550BoardTypes.SatelliteHeatingHead).ConfigureAwait(false);
                        this._systemBoardStateHr550.FirmwareVersionSatelliteHeatingHead = versionInfo.Item1;
                    }

                    if (!this._systemBoardStateHr550.BottomHeaterBoardOperatingMode)
                    {
                        messageString += Environment.NewLine;
                        messageString += this._localizationService.GetStringByKey("BottomHeaterBoardKey");
                    }
                    else
                    {
                        var versionInfo = await this.GetBoardVersionsAsync(HR550BoardTypes.SatelliteBottomHeater).ConfigureAwait(false);
                        this._systemBoardStateHr550.FirmwareVersionSatelliteHandle = versionInfo.Item1;
                    }

                    this._dialogService.ShowErrorDialog(this._localizationService.GetStringByKey("BoardInUpdateModeKey"), messageString);
                }

                return false;
            }

            return true;
        }

        private void InitTemperatureFilter()
        {
            // Each sensor gets its own filter instance, so TC1, TC2, TC3 and the IR readings are
            // smoothed independently of one another.
            this._filterTc1 = new BinomialFilter(-1);
            this._filterTc2 = new BinomialFilter(-1);
            this._filterTc3 = new BinomialFilter(-1);
            this._filterIrs = new BinomialFilter(-1);
        }

        public async Task PersistPixelShiftValuesOnDeviceAsync(float teleX, float teleY, float wideX, float wideY)
        {
            // The four values are written under the heating head's ID. Without an ID the method
            // returns silently and nothing is sent.
            var guidOfHeatingHead = await this.GetGuidOfHeatingHeadAsync().ConfigureAwait(false);

            if (guidOfHeatingHead == null || guidOfHeatingHead.Length == 0)
            {
                // no heater head
                return;
            }

            await this._systemControl.SendCommandMessageAsync(new PixelShiftValuesMessage(guidOfHeatingHead, teleX, teleY, wideX, wideY)).ConfigureAwait(false);
        }

        public async Task<Tuple<float, float, float, float>> ReadPixelShiftValuesFromDeviceAsync()
        {
            // Returns null both when no heating-head ID is available and when the board does not
            // answer the read. GetPixelShiftValuesAsync publishes zeros in both cases.
            var guidOfHeatingHead = await this.GetGuidOfHeatingHeadAsync().ConfigureAwait(false);
            if (guidOfHeatingHead == null || guidOfHeatingHead.Length == 0)
            {
                // no heater head
                return null;
            }

            var message =
                await this._systemControl.SendMessageAsync<PixelShiftValuesMessage>(
                    new PixelShiftValuesMessage(guidOfHeatingHead.ToList())).ConfigureAwait(false);

            if (message == null)
            {
                return null;
            }

            return new Tuple<float, float, float, float>(message.TeleX, message.TeleY, message.WideX, message.WideY);
        }

        public async Task<bool> RegisterForErrorsAsync(bool activate)
        {
            // When activating, the boards' IDs, initial error status and stored error history are
            // passed to the error manager before the live error events are subscribed.
            // Deactivation skips these reads.
            if (activate)
            {
                // prepare internal error stuff
                await this.ReadBoardsUuidAsync().ConfigureAwait(false);
                await this.ReadFirmwareErrorsInitialStatusAsync().ConfigureAwait(false);
                await this.ReadErrorsFromFirmwareAsync().ConfigureAwait(false);
            }

            // The five registrations run as a chain that stops at the first failure. Handlers
            // registered before that point stay registered, and the false result propagates to
            // SetEventStatesAsync.
            var success = await this._systemControl.RegisterStateEventAsync(typeof(ErrorControlBoardStateEventMessage), this.ControlBoardErrorStateChanged, activate).ConfigureAwait(false);
            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(ErrorPowerBoardStateEventMessage),
                        this.PowerBoardErrorStateChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(ErrorHeatingHeadBoardStateEventMessage),
                        this.HeatingHeadBoardErrorStateChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(ErrorBottomHeaterBoardStateEventMessage),
                        this.BottomHeaterBoardErrorStateChanged,
                        activate).ConfigureAwait(false);
            }
            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(GradienterrorCounterEventStateMessage),
                        this.GradienterrorCounterChagned,
                        activate).ConfigureAwait(false);
            }

            return success;
        }
        private void GradienterrorCounterChagned(BaseStateEventMessage obj)
        {
            // The as-cast skips any other message type; the counter value is passed on unchanged.
            var evenstateMessage = obj as GradienterrorCounterEventStateMessage;
            if (evenstateMessage != null)
            {
                this._errorInfoManager?.ReceiveNewGradientErrorCounterValue(evenstateMessage.CounterValue);
            }
        }

        /// <summary>
        /// Resets the device.
        /// </summary>
        /// <param name="board">the board to reset <see cref="HR550BoardTypes"/></param>
        /// <returns>
        /// <c>True</c> for a successful operation, otherwise <c>false</c>.
        /// </returns>
        public async Task<bool> ResetDeviceAsync(HR550BoardTypes board)
        {
            // The board type is sent as a short. The result only says whether the board accepted
            // the reset command.
            return await this._systemControl.SendCommandMessageAsync(new SetResetBoardMessage((short)board)).ConfigureAwait(false);
        }

        public async Task<bool> SetCoolerAsync(bool on)
        {
            // Returns the command result directly. No cooler flag is set here; IsCoolerActive is
            // updated only from Actor2 state events.
            var success = await this._systemControl.SendCommandMessageAsync(new SetCoolerPowerMessage(on)).ConfigureAwait(false);

            if (!success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the mode of the device (erase/operating/upolad)
        /// </summary>
        /// <param name="board">The board to change the mode of</param>
        /// <param name="mode">The new mode <see cref="PridanexBoardModes"/></param>
        /// <returns>A Task for the async server call</returns>
        public async Task<bool> SetDeviceModeAsync(HR550BoardTypes board, byte mode)
        {
            return await this._systemControl.SendCommandMessageAsync(new SetBoardModeMessage(mode, (short)board)).ConfigureAwait(false);
        }

        public async Task<bool> SetForceSensorAsync(bool on)
        {
            if (on)
            {
                // The force sensor is tared by reading its current value and sending it back as
                // the offset before it is switched on. Turning it on leaves ForceSensorLevel in
                // the state unchanged. Turning it off sets it to Inactive.
                var forceSensorValueMessage =
                    await this._systemControl.SendMessageAsync<GetForceSensorValueMessage>(new GetForceSensorValueMessage()).ConfigureAwait(false);

                // Without a reading, nothing is sent and the sensor's active state stays as it
                // was.
                if (forceSensorValueMessage == null)
                {
                    return false;
                }

                var messageSucceed =
                    await
                    this._systemControl.SendCommandMessageAsync(new SetForceSensorOffsetMessge(forceSensorValueMessage.Value)).ConfigureAwait(false);

                // Activation is sent only after the board accepts the offset, so a rejected offset
                // leaves the active state unchanged.
                if (messageSucceed)
                {
                    messageSucceed =
                        await this._systemControl.SendCommandMessageAsync(new ForceSensorActiveStateMessage(true)).ConfigureAwait(false);
                }

                return messageSucceed;
            }
            else
            {
                var messageSucceed = await this._systemControl.SendCommandMessageAsync(new ForceSensorActiveStateMessage(false)).ConfigureAwait(false);
                if (messageSucceed)
                {
                    this._systemBoardStateHr550.ForceSensorLevel = ForceSensorState.Inactive;
                }

                return messageSucceed;
            }
        }

        public async Task<bool> SetForcesensorHardAsync()
        {
            // Sends the current _forcesensorLevelHard value. ForceSensorLevel becomes Hard only
            // when the board accepts it.
            var success = await this._systemControl.SendCommandMessageAsync(new SetForceSensorLevelMessage(this._forcesensorLevelHard)).ConfigureAwait(false);
            if (success)
            {
                this._systemBoardStateHr550.ForceSensorLevel = ForceSensorState.Hard;
                return true;
            }

            return false;
        }

        public async Task<bool> SetForcesensorSensitiveAsync()
        {
            // Works like SetForcesensorHardAsync but uses the sensitive level, and on success it
            // records ForceSensorState.Soft.
            var success = await this._systemControl.SendCommandMessageAsync(new SetForceSensorLevelMessage(this._forcesensorLevelSensitive)).ConfigureAwait(false);
            if (success)
            {
                this._systemBoardStateHr550.ForceSensorLevel = ForceSensorState.Soft;
                return true;
            }

            return false;
        }

        public async Task SetGradientErrorActiveStatusAsync()
        {
            // The command result is discarded, so callers cannot tell whether the board accepted
            // it.
            await
                this._systemControl.SendCommandMessageAsync(new SetResetGradientErrorActiveMessage()).ConfigureAwait(false);
        }

        public async Task<bool> SetLaserAsync(bool on)
        {
            // Works like SetCoolerAsync; IsLaserActive is updated only from Actor state events.
            var success = await this._systemControl.SendCommandMessageAsync(new LaserMessage(on)).ConfigureAwait(false);

            if (!success)
            {
                return false;
            }

            return true;
        }

        public async Task<bool> SetStandbyAsync(bool on)
        {
            // Returns true without sending anything to the board, whatever the value of on.
            return true;
        }

        public async Task<bool> SetMotorPositionsAsync(int hhNullPos, int hhTrayPos, int hhVisionBoxPos, int pipNullPos, int pipTrayPos, int pipVisionBoxPos)
        {
            // Returns false without sending anything when disconnected or when no heating-head ID
            // is available. The pipette values are written first, and the heating-head values only
            // if that write succeeds.
            if (!this.SystemBoardState.Connected)
            {
                return false;
            }

            var guidOfHeatingHead = await this.GetGuidOfHeatingHeadAsync().ConfigureAwait(false);
            if (guidOfHeatingHead == null || guidOfHeatingHead.Length == 0)
            {
                // no heater head
                return false;
            }

            var result =
                await
                this._systemControl.SendCommandMessageAsync(
                    new DeviceSetupValueMessage(new Guid(guidOfHeatingHead), true, pipNullPos, pipTrayPos, pipVisionBoxPos)).ConfigureAwait(false);

            if (result)
            {
                result =
                    await
                    this._systemControl.SendCommandMessageAsync(
                        new DeviceSetupValueMessage(new Guid(guidOfHeatingHead), false, hhNullPos, hhTrayPos, hhVisionBoxPos)).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<bool> SetMotorValuesAsync(PridanexMotorPositions position, int pipetteMotorValue, int heatingHeadMotorValue)
        {
            // The message constructors take the heating-head value first and the pipette value
            // second, the reverse of this method's parameter order. Any position outside the three
            // cases returns false with nothing sent.
            switch (position)
            {
                case PridanexMotorPositions.TrayPosition:
                    return
                        await
                        this._systemControl.SendCommandMessageAsync(
                            new SetMotorTrayPositionMessage(heatingHeadMotorValue, pipetteMotorValue)).ConfigureAwait(false);

                case PridanexMotorPositions.NullPosition:
                    return
                        await
                        this._systemControl.SendCommandMessageAsync(
                            new SetMotorNullPositionMessage(heatingHeadMotorValue, pipetteMotorValue)).ConfigureAwait(false);

                case PridanexMotorPositions.VisionBoxPosition:
                    return
                        await
                        this._systemControl.SendCommandMessageAsync(
                            new SetMotorVisionBoxPositionMessage(heatingHeadMotorValue, pipetteMotorValue)).ConfigureAwait(false);
            }

            return false;
        }

        public async Task<bool> SetRpcCameraLampAsync(bool on, int brightness = 100)
        {
            // Switching off always sends brightness 0; for example, SetRpcCameraLampAsync(false,
            // 80) sends 0. Switching on sends brightness as given, 100 by default.
            if (!on)
            {
                brightness = 0;
            }

            return await this._systemControl.SendCommandMessageAsync(new SetCameraLedBrightnessMessage(RpcCameraLedId, brightness)).ConfigureAwait(false);
        }

        public async Task<bool> SetVacuumAsync(bool state)
        {
            var result = await this._systemControl.SendCommandMessageAsync(new SetPumpActiveStateMessage(state)).ConfigureAwait(false);

            // The command result is returned only after a fixed wait of 1000 ms, which is the same
            // whether state is true or false.
            var timeInMilliSec = 1000;
            if (state)
            {
                timeInMilliSec = 1000;
            }

            await Task.Delay(TimeSpan.FromMilliseconds(timeInMilliSec)).ConfigureAwait(false);
            return result;
        }

        public async Task<bool> SetValveAsync(bool state)
        {
            var result = await this._systemControl.SendCommandMessageAsync(new SetVacuumValveMessage(state)).ConfigureAwait(false);
            // Waits 100 ms after the valve command before returning its result.
            await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
            return result;
        }

        public async Task<bool> SetVisionBoxLedAsync(bool greenLedOn = true, bool redLedOn = true, int brightnessGreen = 100, int brightnessRed = 100)
        {
            // Both LEDs are always sent, even if the green one fails. Each state flag changes only
            // when its own command succeeds, and true is returned only if both succeed. For
            // example, (true, false, 50, 100) sends green 50 and red 0.
            var brightness = 0;

            if (greenLedOn)
            {
                brightness = brightnessGreen;
            }

            var resultGreen = await this._systemControl.SendCommandMessageAsync(new SetCameraLedBrightnessMessage(VisionBoxGreenLedId, brightness)).ConfigureAwait(false);
            if (resultGreen)
            {
                this._systemBoardStateHr550.IsLedGreenActive = greenLedOn;
            }

            brightness = redLedOn ? brightnessRed : 0;

            var resultRed = await this._systemControl.SendCommandMessageAsync(new SetCameraLedBrightnessMessage(VisionBoxRedLedId, brightness)).ConfigureAwait(false);
            if (resultRed)
            {
                this._systemBoardStateHr550.IsLedRedActive = redLedOn;
            }

            // The non-short-circuit & only combines the two results already obtained; both
            // commands have been sent by this point.
            return resultRed & resultGreen;
        }

        public async Task<bool> StartSolderAsync()
        {
            // Only acceptance of the start command is returned. Progress is seen through the state
            // events, not here.
            return await this._systemControl.SendCommandMessageAsync(new SetStartSolderingMessage()).ConfigureAwait(false);
        }

        public async Task<bool> StopSolderAsync()
        {
            return await this._systemControl.SendCommandMessageAsync(new SetStopSolderingMessage()).ConfigureAwait(false);
        }

        public async Task WaitForLeftTrayInActivePositionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each WaitFor method returns at once if the state already matches, and otherwise
            // polls every 20 ms. Tray and vision-box positions are written in this class only by
            // PositionSwitchChanged, so while events are unregistered these loops end only by
            // cancellation, which throws OperationCanceledException.
            while (this.SystemBoardState.TrayPosition != PridanexTrayPositionType.LeftTrayInCenter)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task WaitForObjectLensChangedAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // If the lens is known, this waits for the other one: Tele goes to Wide, and any other
            // known value waits for Tele. If it is Undefined, it waits for any change away from
            // Undefined.
            var oldState = this._systemBoardStateHr550.CameraLens;
            if (oldState != ObjectLensType.Undefined)
            {
                var targetState = oldState == ObjectLensType.Lens25X33 ? ObjectLensType.Lens70X70 : ObjectLensType.Lens25X33;
                while (this.SystemBoardState.CameraLens != targetState)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
                }

                return;
            }

            while (this.SystemBoardState.CameraLens == oldState)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task WaitForRightTrayInActivePositionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            while (this.SystemBoardState.TrayPosition != PridanexTrayPositionType.RightTrayInCenter)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task WaitForTrayTableInCenterPositionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            while (this.SystemBoardState.TrayPosition != PridanexTrayPositionType.Center)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task WaitForTrayUnderPipetteAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Either tray counts: the loop ends on LeftTrayInCenter or RightTrayInCenter.
            while (this.SystemBoardState.TrayPosition != PridanexTrayPositionType.LeftTrayInCenter && this.SystemBoardState.TrayPosition != PridanexTrayPositionType.RightTrayInCenter)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task WaitForVisionBoxInActivePositionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            while (this.SystemBoardState.VisionBoxPosition != PridanexVisionBoxPositionType.ActivePosition)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task WaitForVisionBoxInStandbyPositionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            while (this.SystemBoardState.VisionBoxPosition != PridanexVisionBoxPositionType.InactivePosition)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task WaitForVisionBoxIsActiveAndTrayInCenterPositionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both conditions must hold in the same poll; a centered tray with the vision box
            // elsewhere keeps the loop waiting.
            while (this.SystemBoardState.TrayPosition != PridanexTrayPositionType.Center || this.SystemBoardState.VisionBoxPosition != PridanexVisionBoxPositionType.ActivePosition)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Writes the firmware to the the device
        /// </summary>
        /// <param name="updateTarget"></param>
        /// <param name="offset">The current offset</param>
        /// <param name="data">The data for the offset</param>
        /// <returns>The next offset to send, or 0xFFFE if the device gave no response.</returns>
        public async Task<ushort> WriteFirmwareAsync(HR550BoardTypes updateTarget, ushort offset, byte[] data)
        {
            // The offset, data block and board type go out in one message. The reply's NextOffset
            // tells the caller where to continue.
            var message = new SetFirmwareUpdateMessage(offset, data, (short)updateTarget);
            var response = await this._systemControl.SendMessageAsync<SetFirmwareUpdateMessage>(message).ConfigureAwait(false);

            if (response != null)
            {
                return response.NextOffset;
            }

            return LastOffset;
        }

        public async Task<bool> WriteProfileToSystemBoardAsync(IPridanexProfileEntity profile, bool isDesoldering)
        {
            if (profile == null)
            {
                // A null profile throws before anything is logged or sent.
                throw new ArgumentNullException("profile");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Writing profile to system board......");
            }

            // The profile ID, the profile data and then the four heater configurations are sent in
            // that order, each only if the previous step succeeded. Invalid time zones make
            // WriteHeatingZonesToSystemBoardAsync throw PridanexInvalidDataException, which passes
            // through to the caller.
            var result =
                await
                this._systemControl.SendCommandMessageAsync(new SetSolderProfileIdMessage(profile.ID)).ConfigureAwait(false);
            if (result)
            {
                result =
                    await
                    this._systemControl.SendCommandMessageAsync(new SetSolderProfileDataMessage(profile, isDesoldering)).ConfigureAwait(false);
            }

            if (result)
            {
                result = await this.WriteHeatingZonesToSystemBoardAsync(profile, isDesoldering).ConfigureAwait(false);
            }

            return result;
        }

        #region Methods

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing">disposing resources</param>
        protected virtual async void Dispose(bool disposing)
        {
            // The debug line is logged on every call, including repeated ones, because it comes
            // before the disposed check.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing PridanexSystemBoardManagerHR550 ......");
            }

            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                // Free any other managed objects here.
                await this.SetEventStatesAsync(false).ConfigureAwait(false);
                // Events are unregistered before disconnecting, so the board is told to stop
                // sending while the link is still open.
                this.Disconnect();
            }

            this._disposed = true;
        }

        private void Actor2Changed(BaseStateEventMessage obj)
        {
            var message = obj as Actor2StateEventMessage;

            // Cooler and bottom-heater holding-magnet flags are copied as they arrive;
            // SetCoolerAsync relies on this handler for the state.
            this._systemBoardStateHr550.IsCoolerActive = message.CoolerActive;
            this._systemBoardStateHr550.IsHoldingMagnetActive = message.BottomHeaterMagnetActive;
        }

        private void ActorChanged(BaseStateEventMessage obj)
        {
            var message = obj as ActorStateEventMessage;

            this._systemBoardStateHr550.IsLaserActive = message.LaserActive;
            // The board reports whether the valve is open, and the state stores the inverse as
            // IsVacuumValveClosed.
            this._systemBoardStateHr550.IsVacuumValveClosed = !message.VacuumValveOpen;
            this._systemBoardStateHr550.IsVacuumActive = message.VacuumActive;

            // Motor 1 is stored as the pipette motor and motor 2 as the heating-head motor,
            // matching the SetMotorEnabledMessage ids 1 and 2 sent during init.
            this._systemBoardStateHr550.PipetteMotorEnabled = message.MotorEnable1;
            this._systemBoardStateHr550.HeatingHeadMotorEnabled = message.MotorEnable2;
        }

        private async void BottomHeaterBoardErrorStateChanged(BaseStateEventMessage obj)
        {
            var message = obj as ErrorBottomHeaterBoardStateEventMessage;
            // Bottom-heater errors are forwarded with the local receive time and the BottomHeater
            // source.
            await (this._errorInfoManager?.ReceiveNewErrorAsync(message.Error, message.ErrorId, message.CurrentErrorActive, DateTime.Now, PridanexErrorSourceType.BottomHeater)).ConfigureAwait(false);
        }

        private void ButtonsHandleChanged(BaseStateEventMessage obj)
        {
            var message = obj as ButtonsHandleStateEventMessage;

            // The stored button flags are read before they are overwritten, so a release is
            // detected as a true-to-false edge. A stored Next of true plus a message with Next
            // false publishes PridanexDeviceNextButtonReleasedEvent, while a press publishes
            // nothing.
            var nextButtonPressed = message.NextButtonPressed;
            var cancelButtonPressed = message.CancelButtonPressed;

            // The magnet button only updates its flag; no event is published for it.
            this._systemBoardStateHr550.ButtonMagnetState = message.MagnetButtonPressed;

            if (nextButtonPressed == false && this._systemBoardStateHr550.ButtonNextState)
            {
                // Publish that button is released
                this._eventAggregator.Publish(new PridanexDeviceNextButtonReleasedEvent(), PublicationThread.BackgroundThread);
            }

            this._systemBoardStateHr550.ButtonNextState = nextButtonPressed;

            if (cancelButtonPressed == false && this._systemBoardStateHr550.ButtonCancelState)
            {
                this._eventAggregator.Publish(new PridanexDeviceAbortButtonReleasedEvent(), PublicationThread.BackgroundThread);
            }

            this._systemBoardStateHr550.ButtonCancelState = cancelButtonPressed;
        }

        /// <summary>
        /// Connect to other device over ethernet.
        /// </summary>
        /// <returns>
        /// if successful, it returns <c>True</c>, otherwise, <c>False</c>.
        /// </returns>
        private async Task<bool> ConnectAsync()
        {
            try
            {
                // A zero timeout makes the semaphore check non-blocking. The Release in finally
                // runs only for a caller that got the slot.
                var success = await this._connectMutex.WaitAsync(0, this._connectCancellationTokenSource.Token).ConfigureAwait(true);
                if (!success)
                {
                    // another Connect thread is still blocking
                    return false;
                }

                try
                {
                    // If already connected, the method returns true at once, and the slot is still
                    // released in finally.
                    if (this._systemControl.Connected)
                    {
                        return true;
                    }

                    await Task.Run(
                        async () =>
                            {
                                // Each attempt waits for the connection's own timeout. A
                                // ConnectionException is logged, and the loop pauses 5 seconds
                                // before trying again, so an absent board is retried until it
                                // answers or the token is cancelled.
                                while (!this._systemControl.Connected)
                                {
                                    if (this._connectCancellationTokenSource.Token.IsCancellationRequested)
                                    {
                                        return false;
                                    }

                                    try
                                    {
                                        // Returns on connection timeout
                                        await this._systemControl.ConnectAsync().ConfigureAwait(false);
                                        if (this._systemControl.Connected)
                                        {
                                            return true;
                                        }
                                    }
                                    catch (ConnectionException e)
                                    {
                                        if (Logger.IsWarnEnabled)
                                        {
                                            Logger.Warn("ConnectionException occurs in ConnectAsync method of PridanexSystemBoardControlManagerHR550.", e);
                                        }
                                    }

                                    await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(true);
                                }

                                return true;
                            },
                        this._connectCancellationTokenSource.Token).ConfigureAwait(true);
                }
                finally
                {
                    this._connectMutex.Release();
                }

                return true;
            }
            catch (InvalidIpAddressException e)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("InvalidIpAddressException occurs in ConnectAsync method of PridanexSystemBoardManagerHR550", e);
                }

                // The exception message is used as a localization key for the dialog text, under
                // the generic ErrorKey title.
                this._dialogService.ShowErrorDialog(this._localizationService.GetStringByKey("ErrorKey"), this._localizationService.GetStringByKey(e.Message));
                return false;
            }
            catch (InvalidPortException e)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("InvalidPortException occurs in ConnectAsync method of PridanexSystemBoardManagerHR550.", e);
                }

                this._dialogService.ShowErrorDialog(this._localizationService.GetStringByKey("ErrorKey"), this._localizationService.GetStringByKey(e.Message));
                return false;
            }
            catch (InvalidOperationException e)
            {
                // InvalidOperationException is only logged; no dialog is shown.
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("InvalidOperationException occurs in ConnectAsync method of PridanexSystemBoardManagerHR550.", e);
                }
                
                return false;
            }
        }

        /// <summary>
        /// Each board's error event is forwarded with its own PridanexErrorSourceType. It is stamped
        /// with the local time of receipt, not a time taken from the device.
        /// </summary>
        private async void ControlBoardErrorStateChanged(BaseStateEventMessage obj)
        {
            if (obj is ErrorControlBoardStateEventMessage message)
            {
                await (this._errorInfoManager?.ReceiveNewErrorAsync(message.Error, message.ErrorId, message.CurrentErrorActive, DateTime.Now, PridanexErrorSourceType.ControlBoard)).ConfigureAwait(false);
            }
        }

        private async Task DeleteHeaterHeadsOnDeviceAsync()
        {
            // Writes this 16-byte block into 20 consecutive slots from FirstHeadAddress, 320 bytes
            // in all, pausing 100 ms after each write. The results of the sends are not checked.
            var data = new byte[] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 }; // guid is 16 bytes
            for (var i = 0; i < 20; i++)
            {
                await this._systemControl.SendMessageAsync(new SetWriteEepromMessage(FirstHeadAddress + (i * data.Length), data)).ConfigureAwait(false);
                await Task.Delay(100).ConfigureAwait(false);
            }
        }

        private void FanRotationChanged(BaseStateEventMessage obj)
        {
            var message = obj as FanRotationStateEventMessage;

            // The fan value is cached here; TemperatureChanged publishes it in the next
            // TemperatureSatelliteChangedEvent.
            this._systemBoardStateHr550.FanRotation = message.FanRotationPercent;
        }

        private void ForceSensorLimitReachedChanged(BaseStateEventMessage obj)
        {
            var message = obj as ForceSensorLimitReachedStateEventMessage;

            // Force-sensor limit and value messages are copied straight into the state without any
            // filtering.
            this._systemBoardStateHr550.ForceSensorLimitExceeded = message.ForceSensorLimitReached;
        }

        private void ForceSensorValueChanged(BaseStateEventMessage obj)
        {
            var message = obj as ForceSensorValueStateEventMessage;

            this._systemBoardStateHr550.ForceSensorValue = message.ForceSensorValue;
        }

        private void FumeExtractionConnectedStateChanged(BaseStateEventMessage obj)
        {
            var message = obj as FumeExtractionConnectedStateEventMessage;

            // Keeps IsSmokeExtractionConnected current after init, which first read it with
            // GetFumeExtractionConnectedMessage.
            this._systemBoardStateHr550.IsSmokeExtractionConnected = message.Connected;
        }

        private async Task GetDeviceModesAsync()
        {
            // Each board is queried in turn. GetDeviceModeAsync already sets the same flag when
            // the board replies; for a missing reply its 255 becomes true here.
            this._systemBoardStateHr550.ControlBoardOperatingMode = Convert.ToBoolean(await this.GetDeviceModeAsync(HR550BoardTypes.ControlBoard).ConfigureAwait(false));
            this._systemBoardStateHr550.PowerBoardOperatingMode = Convert.ToBoolean(await this.GetDeviceModeAsync(HR550BoardTypes.PowerBoard).ConfigureAwait(false));
            this._systemBoardStateHr550.HeatingHeadBoardOperatingMode = Convert.ToBoolean(await this.GetDeviceModeAsync(HR550BoardTypes.SatelliteHeatingHead).ConfigureAwait(false));
            this._systemBoardStateHr550.BottomHeaterBoardOperatingMode = Convert.ToBoolean(await this.GetDeviceModeAsync(HR550BoardTypes.SatelliteBottomHeater).ConfigureAwait(false));
        }

        private async Task GetFirmwareVersionsAsync()
        {
            // Only the firmware string (Item1) is kept. The bottom heater's version is stored in
            // FirmwareVersionSatelliteHandle, and boards that do not answer get an empty string.
            var versionInfo = await this.GetBoardVersionsAsync(HR550BoardTypes.ControlBoard).ConfigureAwait(false);
            this._systemBoardStateHr550.FirmwareVersionSystemBoard = versionInfo.Item1;
            versionInfo = await this.GetBoardVersionsAsync(HR550BoardTypes.PowerBoard).ConfigureAwait(false);
            this._systemBoardStateHr550.FirmwareVersionPowerBoard = versionInfo.Item1;
            versionInfo = await this.GetBoardVersionsAsync(HR550BoardTypes.SatelliteBottomHeater).ConfigureAwait(false);
            this._systemBoardStateHr550.FirmwareVersionSatelliteHandle = versionInfo.Item1;
            versionInfo = await this.GetBoardVersionsAsync(HR550BoardTypes.SatelliteHeatingHead).ConfigureAwait(false);
            this._systemBoardStateHr550.FirmwareVersionSatelliteHeatingHead = versionInfo.Item1;
        }

        private async Task<byte[]> GetGuidOfHeatingHeadAsync()
        {
            // request the guid of the heating header
            var guidMessage =
                await
                this._systemControl.SendMessageAsync<GetBoardIdMessage>(new GetBoardIdMessage((short)HR550BoardTypes.SatelliteHeatingHead)).ConfigureAwait(false);

            if (guidMessage == null)
            {
                // Returns an empty array when the board does not answer, and otherwise the 16
                // bytes from Guid.ToByteArray. Callers treat a length of 0 as "no heating head".
                return new byte[0];
            }

            return guidMessage.ID.ToByteArray();
        }

        private async Task GetPixelShiftValuesAsync()
        {
            var pixelShiftValues = await this.ReadPixelShiftValuesFromDeviceAsync().ConfigureAwait(false);

            // If all four values are NaN, the unknown-heater-head warning is shown once per
            // instance and zeros are published.
            if (pixelShiftValues != null && float.IsNaN(pixelShiftValues.Item1) && float.IsNaN(pixelShiftValues.Item2) && float.IsNaN(pixelShiftValues.Item3) && float.IsNaN(pixelShiftValues.Item4))
            {
                if (!this._pixelShiftDialogAlreadyShown)
                {
                    this._pixelShiftDialogAlreadyShown = true;
                    this._dialogService.ShowWarningViewModel("UnknownHeaterHeadTitleKey", "UnknownHeatingHeadPixelShiftMessagKey");
                }

                await this._eventAggregator.PublishAsync(new PixelShiftValuesChangedEvent(0, 0, 0, 0)).ConfigureAwait(false);
            }
            else if (pixelShiftValues == null || float.IsNaN(pixelShiftValues.Item1) || float.IsNaN(pixelShiftValues.Item2) || float.IsNaN(pixelShiftValues.Item3) || float.IsNaN(pixelShiftValues.Item4))
            {
                // A missing reply or any other mix, such as (1.5, NaN, 2, 3), publishes zeros
                // without a dialog. Only four real numbers are published as read.
                await this._eventAggregator.PublishAsync(new PixelShiftValuesChangedEvent(0, 0, 0, 0)).ConfigureAwait(false);
            }
            else
            {
                await this._eventAggregator.PublishAsync(new PixelShiftValuesChangedEvent(pixelShiftValues.Item1, pixelShiftValues.Item2, pixelShiftValues.Item3, pixelShiftValues.Item4)).ConfigureAwait(false);
            }
        }

        private void HeatersOutputChanged(BaseStateEventMessage obj)
        {
            var message = obj as HeatersOutputValueStateEventMessage;

            // The outputs are cached only; TemperatureChanged publishes them with the next
            // temperature message inside TemperatureSatelliteChangedEvent.
            this._systemBoardStateHr550.BottomHeaterCenterOutputValue = message.BottomHeaterCenterOutput;
            this._systemBoardStateHr550.BottomHeaterLeftOutputValue = message.BottomHeaterLeftOutput;
            this._systemBoardStateHr550.BottomHeaterRightOutputValue = message.BottomHeaterRightOutput;
            this._systemBoardStateHr550.IrEmitterOutputValue = message.IrEmitterOutput;
            this._systemBoardStateHr550.HotAirOutputValue = message.HotAirOutput;
        }

        private async void HeatingHeadBoardErrorStateChanged(BaseStateEventMessage obj)
        {
            var message = obj as ErrorHeatingHeadBoardStateEventMessage;
            // Heating-head board errors are reported with the TopHeater source.
            await (this._errorInfoManager?.ReceiveNewErrorAsync(message.Error, message.ErrorId, message.CurrentErrorActive, DateTime.Now, PridanexErrorSourceType.TopHeater)).ConfigureAwait(false);
        }

        private void InitSettingInfo()
        {
            var systemBoard = this._settingManager?.GetSetting(SettingsKeys.SystemBoard) as SystemBoard;

            // A missing setting or Common section returns early, leaving the field initializers,
            // both simulation flags and a threshold of 0 in place.
            if (systemBoard?.Common == null)
            {
                return;
            }

            this.IsSystemBoardSimulationMode = false;
            this.IsSolderingOnSystemBoardSimulationMode = false;
            // Without a ForceSensor section, the defaults are written again and the file's
            // Simulation and Connection sections are not read, so simulation stays off.
            if (systemBoard.Common.ForceSensor == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("The necessary setting values are not found in file, so the default values are used to initialize the system board parameters.");
                }

                this._forcesensorLevelSensitive = 785;
                this._forcesensorLevelHard = 1177;
                this._forcesensorHysteresis = 98;
                this._ipAddressSystemBoard = "169.254.10.50";
                this._portSystemBoard = 4660;
            }
            else
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Initializing system board parameter using the setting values in file......");
                }

                this.IsSystemBoardSimulationMode = systemBoard.Common.Simulation.SystemBoardControl;
                this.IsSolderingOnSystemBoardSimulationMode = systemBoard.Common.Simulation.SolderingOnSystemBoard;
                // The IP address and port read here are stored in fields; the connection in the
                // constructor is built from Properties.Settings.Default.
                this._ipAddressSystemBoard = systemBoard.Common.Connection.IP;
                this._portSystemBoard = systemBoard.Common.Connection.Port;
                this._forcesensorLevelSensitive = systemBoard.Common.ForceSensor.Sensitive;
                this._forcesensorLevelHard = systemBoard.Common.ForceSensor.Hard;
                this._forcesensorHysteresis = systemBoard.Common.ForceSensor.Hysteresis;
            }

            if (systemBoard.Common?.SmokeExtraction != null)
            {
                this.FumeExctractionThreshold = systemBoard.Common.SmokeExtraction.TemperatureThresholdValue;
            }
            else
            {
                this.FumeExctractionThreshold = 120;
            }
        }

        private void PositionSwitchChanged(BaseStateEventMessage obj)
        {
            var message = obj as PositionSwitchStateEventMessage;

            // Positions are copied on every message. The lens is written and
            // PridanexCameraLensChangedEvent published only when it differs from the stored value.
            this._systemBoardStateHr550.VisionBoxPosition = message.VisionBoxPosition;
            // If the state raises PropertyChanged for VisionBoxPosition, SystemBoardStateChanged
            // reacts and switches the vision-box LEDs off when the box leaves the active position.
            this._systemBoardStateHr550.TrayPosition = message.TrayPosition;

            if (this._systemBoardStateHr550.CameraLens != message.ActiveCameraObjective)
            {
                this._systemBoardStateHr550.CameraLens = message.ActiveCameraObjective;
                this._eventAggregator.Publish(new PridanexCameraLensChangedEvent(this._systemBoardStateHr550.CameraLens));
            }
        }

        private async void PowerBoardErrorStateChanged(BaseStateEventMessage obj)
        {
            var message = obj as ErrorPowerBoardStateEventMessage;
            await (this._errorInfoManager?.ReceiveNewErrorAsync(message.Error, message.ErrorId, message.CurrentErrorActive, DateTime.Now, PridanexErrorSourceType.PowerBoard)).ConfigureAwait(false);
        }

        private void PwmPowerStateChanged(BaseStateEventMessage obj)
        {
            var message = obj as PwmPowerStateEventMessage;

            this._systemBoardStateHr550.IsFanHeatingHeadActive = message.HeatingHeadFanActive;
            // PWM powers are turned into brightness values with Convert.ToInt32, and the fan flag
            // is copied as it arrives.
            this._systemBoardStateHr550.LedRedBrightness = Convert.ToInt32(message.VisionBoxRedPower);
            this._systemBoardStateHr550.LedGreenBrightness = Convert.ToInt32(message.VisionBoxGreenPower);
            this._systemBoardStateHr550.RpcCameraBrightness = Convert.ToInt32(message.RpcCameraLedPower);
        }

        private async Task ReadBoardsUuidAsync()
        {
            // All four IDs are requested before any is stored. A board that does not answer is
            // skipped, and the others are still passed to the error manager.
            var controlBoardIdMessage =
                await
                this._systemControl.SendMessageAsync<GetBoardIdMessage>(
                    new GetBoardIdMessage(CommunicationComponent.ControlBoard)).ConfigureAwait(false);

            var powerBoardIdMessage =
                await
                this._systemControl.SendMessageAsync<GetBoardIdMessage>(
                    new GetBoardIdMessage(CommunicationComponent.PowerBoard)).ConfigureAwait(false);

            var heatingHeadBoardIdMessage =
                await
                this._systemControl.SendMessageAsync<GetBoardIdMessage>(
                    new GetBoardIdMessage(CommunicationComponent.SatelliteHeatingHeadBoard)).ConfigureAwait(false);

            var bottomHeaterBoardIdMessage =
                await
                this._systemControl.SendMessageAsync<GetBoardIdMessage>(
                    new GetBoardIdMessage(CommunicationComponent.SatelliteBottomHeaterBoard)).ConfigureAwait(false);

            if (controlBoardIdMessage != null)
            {
                this._errorInfoManager?.SetBoardUuid(HR550BoardTypes.ControlBoard, controlBoardIdMessage.ID);
            }

            if (powerBoardIdMessage != null)
            {
                this._errorInfoManager?.SetBoardUuid(HR550BoardTypes.PowerBoard, powerBoardIdMessage.ID);
            }

            if (heatingHeadBoardIdMessage != null)
            {
                this._errorInfoManager?.SetBoardUuid(HR550BoardTypes.SatelliteHeatingHead, heatingHeadBoardIdMessage.ID);
            }

            if (bottomHeaterBoardIdMessage != null)
            {
                this._errorInfoManager?.SetBoardUuid(HR550BoardTypes.SatelliteBottomHeater, bottomHeaterBoardIdMessage.ID);
            }
        }

        private async Task ReadErrorsFromFirmwareAsync()
        {
            // Sixteen error slots (0 to 15) are read per board, 64 requests in sequence. Each
            // reply is stored as history, and missing replies are skipped.
            for (var i = 0; i < 16; i++)
            {
                var message = await this._systemControl.SendMessageAsync<GetFirmwareErrorMessage>(new GetFirmwareErrorMessage(CommunicationComponent.ControlBoard, i)).ConfigureAwait(false);

                if (message != null)
                {
                    await (this._errorInfoManager?.SetHistoryErrorAsync(message.ErrorNumber, message.ErrorId, message.Active, HR550BoardTypes.ControlBoard)).ConfigureAwait(false);
                }
            }

            for (var i = 0; i < 16; i++)
            {
                var message = await this._systemControl.SendMessageAsync<GetFirmwareErrorMessage>(new GetFirmwareErrorMessage(CommunicationComponent.PowerBoard, i)).ConfigureAwait(false);

                if (message != null)
                {
                    await (this._errorInfoManager?.SetHistoryErrorAsync(message.ErrorNumber, message.ErrorId, message.Active, HR550BoardTypes.PowerBoard)).ConfigureAwait(false);
                }
            }

            for (var i = 0; i < 16; i++)
            {
                var message = await this._systemControl.SendMessageAsync<GetFirmwareErrorMessage>(new GetFirmwareErrorMessage(CommunicationComponent.SatelliteHeatingHeadBoard, i)).ConfigureAwait(false);

                if (message != null)
                {
                    await (this._errorInfoManager?.SetHistoryErrorAsync(message.ErrorNumber, message.ErrorId, message.Active, HR550BoardTypes.SatelliteHeatingHead)).ConfigureAwait(false);
                }
            }

            for (var i = 0; i < 16; i++)
            {
                var message = await this._systemControl.SendMessageAsync<GetFirmwareErrorMessage>(new GetFirmwareErrorMessage(CommunicationComponent.SatelliteBottomHeaterBoard, i)).ConfigureAwait(false);

                if (message != null)
                {
                    await (this._errorInfoManager?.SetHistoryErrorAsync(message.ErrorNumber, message.ErrorId, message.Active, HR550BoardTypes.SatelliteBottomHeater)).ConfigureAwait(false);
                }
            }
        }

        private async Task ReadFirmwareErrorsInitialStatusAsync()
        {
            var controlBoardErrorStatus = await this._systemControl.SendMessageAsync<GetFirmwarErrorInitialStatusMessage>(
                new GetFirmwarErrorInitialStatusMessage(CommunicationComponent.ControlBoard)).ConfigureAwait(false);

            var powerBoardErrorStatus = await this._systemControl.SendMessageAsync<GetFirmwarErrorInitialStatusMessage>(
                new GetFirmwarErrorInitialStatusMessage(CommunicationComponent.PowerBoard)).ConfigureAwait(false);

            var heatingHeadErrorStatus = await this._systemControl.SendMessageAsync<GetFirmwarErrorInitialStatusMessage>(
                new GetFirmwarErrorInitialStatusMessage(CommunicationComponent.SatelliteHeatingHeadBoard)).ConfigureAwait(false);

            var bottomHeaterErrorStatus = await this._systemControl.SendMessageAsync<GetFirmwarErrorInitialStatusMessage>(
                new GetFirmwarErrorInitialStatusMessage(CommunicationComponent.SatelliteBottomHeaterBoard)).ConfigureAwait(false);

            // Initial status is all-or-nothing: if any of the four boards does not answer, none of
            // the statuses is passed on.
            if (controlBoardErrorStatus == null || powerBoardErrorStatus == null || heatingHeadErrorStatus == null
                || bottomHeaterErrorStatus == null)
            {
                return;
            }

            await (this._errorInfoManager?.GetDeviceErrorsInitStatusAsync(controlBoardErrorStatus.InititialErrorStatus, HR550BoardTypes.ControlBoard)).ConfigureAwait(false);
            await (this._errorInfoManager?.GetDeviceErrorsInitStatusAsync(powerBoardErrorStatus.InititialErrorStatus, HR550BoardTypes.PowerBoard)).ConfigureAwait(false);
            await (this._errorInfoManager?.GetDeviceErrorsInitStatusAsync(heatingHeadErrorStatus.InititialErrorStatus, HR550BoardTypes.SatelliteHeatingHead)).ConfigureAwait(false);
            await (this._errorInfoManager?.GetDeviceErrorsInitStatusAsync(bottomHeaterErrorStatus.InititialErrorStatus, HR550BoardTypes.SatelliteBottomHeater)).ConfigureAwait(false);
        }

        private async Task<bool> SetDeviceErrorHandlingAsync(bool active)
        {
            // NOTE: communicationsComponentId 1 is the ControlBoard -> not necessary to explicitly set the communicationsComponentId
            return await this._systemControl.SendCommandMessageAsync(new SetDeviceInternalConnectionMessage(1, active)).ConfigureAwait(false);
        }

        private async Task<bool> SetEventStatesAsync(bool activate)
        {
            // Registers or unregisters twelve state-event handlers and then, through
            // RegisterForErrorsAsync, the five error handlers. The chain stops at the first failed
            // call and leaves earlier handlers registered. Temperature comes first, so its handler
            // needs the filters created by InitTemperatureFilter.
            var success =
                await
                this._systemControl.RegisterStateEventAsync(
                    typeof(TemperatureStateEvent),
                    this.TemperatureChanged,
                    activate).ConfigureAwait(false);

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(ButtonsHandleStateEventMessage),
                        this.ButtonsHandleChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(ActorStateEventMessage),
                        this.ActorChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(Actor2StateEventMessage),
                        this.Actor2Changed,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(PositionSwitchStateEventMessage),
                        this.PositionSwitchChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(HeatersOutputValueStateEventMessage),
                        this.HeatersOutputChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(FanRotationStateEventMessage),
                        this.FanRotationChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(ForceSensorLimitReachedStateEventMessage),
                        this.ForceSensorLimitReachedChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(ForceSensorValueStateEventMessage),
                        this.ForceSensorValueChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(VacuumValueStateEvent),
                        this.VacuumValueChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(PwmPowerStateEventMessage),
                        this.PwmPowerStateChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success =
                    await
                    this._systemControl.RegisterStateEventAsync(
                        typeof(FumeExtractionConnectedStateEventMessage),
                        this.FumeExtractionConnectedStateChanged,
                        activate).ConfigureAwait(false);
            }

            if (success)
            {
                success = await this.RegisterForErrorsAsync(activate).ConfigureAwait(false);
            }

            return success;
        }

        public async Task SetSensorTemperatureOffsetAsync(double tc1Offset, double tc2Offset, double tc3Offset, double irsOffset)
        {
            // The command result is discarded, so callers cannot tell whether the offsets were
            // accepted.
            await this._systemControl.SendCommandMessageAsync(new TemperatureOffsetMessage(tc1Offset, tc2Offset, tc3Offset, irsOffset)).ConfigureAwait(false);
        }

        public async Task<Tuple<double, double, double, double>> GetSensorTemperatureOffsetAsync()
        {
            // The message built without arguments is the read request. No reply yields four zero
            // offsets, which look the same as real zero offsets.
            var result = await this._systemControl.SendMessageAsync<TemperatureOffsetMessage>(new TemperatureOffsetMessage()).ConfigureAwait(false);

            if (result == null)
            {
                return Tuple.Create(0.0, 0.0, 0.0, 0.0);
            }

            return Tuple.Create(result.Tc1Offset, result.Tc2Offset, result.Tc3Offset, result.IrsOffset);
        }

        private async void SystemBoardStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only VisionBoxPosition changes are handled. Leaving the active position turns both
            // LEDs off at brightness 0 and publishes false; reaching it publishes true without
            // changing the LEDs.
            if (e.PropertyName == "VisionBoxPosition")
            {
                var active = false;
                if (this.SystemBoardState.VisionBoxPosition != PridanexVisionBoxPositionType.ActivePosition)
                {
                    await this.SetVisionBoxLedAsync(false, false, 0, 0).ConfigureAwait(false);
                }
                else if (this.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition)
                {
                    active = true;
                }

                this._eventAggregator.Publish(new PridanexVisionBoxImageAquisitionChangedEvent(active));
            }
        }

        private void TemperatureChanged(BaseStateEventMessage baseStateEventMessage)
        {
            var message = baseStateEventMessage as TemperatureStateEvent;

            // Each raw sensor value passes through its own filter, and the filtered value is what
            // the state and the events carry.
            this._systemBoardStateHr550.Tc1SensorTemperature = this._filterTc1.Filter(message.Tc1);
            this._systemBoardStateHr550.Tc2SensorTemperature = this._filterTc2.Filter(message.Tc2);
            this._systemBoardStateHr550.Tc3SensorTemperature = this._filterTc3.Filter(message.Tc3);
            this._systemBoardStateHr550.IrSensorTemperature = this._filterIrs.Filter(message.Irs);

            // The two events differ only in TemperatureSensorChangedType. Their arguments are in
            // the order Tc1, Tc2, Ir, Tc3.
            this._eventAggregator.Publish(new TemperatureControlSensorChangedEvent(TemperatureSensorChangedType.Tc, this._systemBoardStateHr550.Tc1SensorTemperature, this._systemBoardStateHr550.Tc2SensorTemperature, this._systemBoardStateHr550.IrSensorTemperature, this._systemBoardStateHr550.Tc3SensorTemperature));
            this._eventAggregator.Publish(new TemperatureControlSensorChangedEvent(TemperatureSensorChangedType.Ir, this._systemBoardStateHr550.Tc1SensorTemperature, this._systemBoardStateHr550.Tc2SensorTemperature, this._systemBoardStateHr550.IrSensorTemperature, this._systemBoardStateHr550.Tc3SensorTemperature));

            // Heater outputs and fan rotation come from the values last cached by
            // HeatersOutputChanged and FanRotationChanged. The four satellite temperatures are
            // passed raw, without filtering.
            this._eventAggregator.Publish(
                new TemperatureSatelliteChangedEvent(
                    this._systemBoardStateHr550.BottomHeaterCenterOutputValue,
                    this._systemBoardStateHr550.BottomHeaterLeftOutputValue,
                    this._systemBoardStateHr550.BottomHeaterRightOutputValue,
                    this._systemBoardStateHr550.HotAirOutputValue,
                    this._systemBoardStateHr550.IrEmitterOutputValue,
                    this._systemBoardStateHr550.FanRotation,
                    message.IrTop,
                    message.TcPreChamber,
                    message.TcHotair,
                    message.TcBottomHeater));

            // On-board heater temperatures are stored unfiltered, after the events have been
            // published.
            this._systemBoardStateHr550.OnBoardBottomHeaterTemperature = message.TcBottomHeaterBoard;
            this._systemBoardStateHr550.OnBoardHeaterHeadTemperature = message.TcTopHeaterBoard;
        }

        private void VacuumValueChanged(BaseStateEventMessage obj)
        {
            var message = obj as VacuumValueStateEvent;

            this._systemBoardStateHr550.VacuumValue = message.Vacuum;
        }

        private async Task<bool> WriteHeatingZonesToSystemBoardAsync(IPridanexProfileEntity profile, bool isDesoldering)
        {
            var heaterConfigs = new List<IPridanexHeaterConfigEntity>();

            // Add two dummy heating zones if profile has non or only one heating zone, that the count of heating zones = 4 (this have to be); 
            IPridanexTimeZoneEntity solderPhase1 =
                new PridanexTimeZoneEntity { HeaterConfig = new PridanexHeaterConfigEntity(), TimeZoneType = PridanexTimeZoneType.HeatingPhase, TimeZoneNumber = 1 };
            IPridanexTimeZoneEntity solderPhase2 =
                new PridanexTimeZoneEntity { HeaterConfig = new PridanexHeaterConfigEntity(), TimeZoneType = PridanexTimeZoneType.HeatingPhase, TimeZoneNumber = 1 };
            // The number of time zones decides how many real heating phases are used: 9 takes two,
            // 8 takes one and 7 takes none. Empty PridanexHeaterConfigEntity dummies fill the
            // gaps, so for 7, 8 or 9 zones there are two heating configs before the two phase
            // configs below.
            if (profile.TimeZones.Count == 9)
            {
                // heating phase 1 and 2
                var timeZoneSolder = profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhase);
                if (timeZoneSolder == null)
                {
                    throw new PridanexInvalidDataException("Profile has no heating phase 1 time zone");
                }

                heaterConfigs.Add(timeZoneSolder.HeaterConfig);

                // The first query takes the first HeatingPhase of any number; this one requires
                // number 2.
                timeZoneSolder =
                    profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhase && tz.TimeZoneNumber == 2);
                if (timeZoneSolder == null)
                {
                    throw new PridanexInvalidDataException("Profile has no heating phase 2 time zone!!!");
                }

                heaterConfigs.Add(timeZoneSolder.HeaterConfig);
            }

            if (profile.TimeZones.Count == 8)
            {
                // heating phase 1 and dummy 2
                var timeZoneSolder = profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhase);
                if (timeZoneSolder == null)
                {
                    throw new PridanexInvalidDataException("Profile has no heating phase 1 time zone");
                }

                // With 8 zones the dummy goes first, so slot 0 is empty and the real heating phase
                // lands in slot 1.
                heaterConfigs.Add(solderPhase1.HeaterConfig);
                heaterConfigs.Add(timeZoneSolder.HeaterConfig);
            }

            if (profile.TimeZones.Count == 7)
            {
                // no heating phase 1 and 2 => add dummies
                heaterConfigs.Add(solderPhase1.HeaterConfig);
                heaterConfigs.Add(solderPhase2.HeaterConfig);
            }

            if (isDesoldering)
            {
                // Slots 2 and 3 take the pre-phase and the main phase: pre-desoldering and
                // desoldering, or pre-soldering and soldering.
                var timeZoneSolder = profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreDesoldering);
                if (timeZoneSolder == null)
                {
                    throw new PridanexInvalidDataException("Profile has no predesoldering phase time zone!!!");
                }

                heaterConfigs.Add(timeZoneSolder.HeaterConfig);

                timeZoneSolder = profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.Desoldering);
                if (timeZoneSolder == null)
                {
                    throw new PridanexInvalidDataException("Profile has no desoldering phase time zone!!!");
                }

                heaterConfigs.Add(timeZoneSolder.HeaterConfig);
            }
            else
            {
                var timeZoneSolder = profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreSoldering);
                if (timeZoneSolder == null)
                {
                    throw new PridanexInvalidDataException("Profile has no presoldering phase time zone!!!");
                }

                heaterConfigs.Add(timeZoneSolder.HeaterConfig);

                timeZoneSolder = profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.Soldering);
                if (timeZoneSolder == null)
                {
                    throw new PridanexInvalidDataException("Profile has no soldering phase time zone!!!");
                }

                heaterConfigs.Add(timeZoneSolder.HeaterConfig);
            }

            // Any other zone count adds no heating configs. For example, 10 zones give only the
            // two phase configs, and this check throws.
            if (heaterConfigs.Count != 4)
            {
                throw new PridanexInvalidDataException("Count of profile timezones has to be 4!");
            }

            for (var i = 0; i < 4; i++)
            {
                // The slot index i is sent with each config. The results of the sends are not
                // checked, and true is returned once all four have gone out.
                await this._systemControl.SendMessageAsync(new SetHeaterConfigurationMessage(heaterConfigs[i], i)).ConfigureAwait(false);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Heating zones are successfully wrote to system board.");
            }

            return true;
        }
        #endregion
    }
}
