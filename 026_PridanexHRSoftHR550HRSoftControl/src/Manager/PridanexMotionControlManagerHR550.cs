/*
 * Drives two stepper axes, the heating head (motor 1) and the pipette (motor 2), over a UDP link
 * to a motion-control board, and turns millimetres and micrometres into microsteps. The
 * constructor reads motor parameters from the settings manager and opens the link, and it
 * reconnects and reinitialises whenever the link drops. InitMotionControlBoardAsync then loads the
 * taught null, tray and vision-box positions from the system-board manager and sends a fixed
 * configuration chain to the board; most absolute moves and conversions depend on those positions.
 * Moves go through private chains that send positioning mode, speed, target position and start,
 * and StartMotorSecureAsync turns board error codes into dialogs, retries or a new reference run.
 * Downward pipette moves first make a short pre-move and switch the force sensor to hard. Contact
 * drives run slowly with the sensor set to sensitive and treat the board's MotorSettingsNotReady
 * error as contact.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.MotionControl;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;
using Pridanex.HRSoft.Framework.Device.MotionControl;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using log4net;
using MotorType = Pridanex.HRSoft.Framework.Device.MotionControl.Enums.MotorType;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    /// <summary>
    /// Implements IDisposable so that disposing the manager also disposes the
    /// MotionControlConnection it creates in its constructor.
    /// </summary>
    internal class PridanexMotionControlManagerHR550 : IPridanexMotionControlManager, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Konstanten
        /// <summary>
        /// The motor numbers double as board motor identifiers: the private helpers cast them
        /// straight to MotorType when they build messages, and SetMaxSpeedAsync and
        /// SetSlowSpeedAsync use them to choose which speed field to send.
        /// </summary>
        public const int HeatingHeadMotorNumber = 1;
        public const int PipetteMotorNumber = 2;

        /// <summary>
        /// 25600 microsteps is the short pre-move made before downward pipette moves. With the
        /// default fields this equals MicroStepsPipetteForOneMillimeter, i.e. 1 mm.
        /// </summary>
        private const int _pipetteDownwardsSteps = 25600;
        #endregion
        #region Felder

        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// A non-blocking gate for ConnectAsync. Only one connect loop runs at a time, and a second
        /// caller gets false at once instead of waiting.
        /// </summary>
        private readonly SemaphoreSlim _connectionSemaphore = new SemaphoreSlim(1, 1);
        private readonly ILoadingService _loadingService;
        private readonly MotionControlConnection _motionControl;
        /// <summary>
        /// Serialises SendHeatingHeadMessageAsync. A caller waits at most 2 s for it and then gives
        /// up with false.
        /// </summary>
        private readonly SemaphoreSlim _motorHeaterHeadMutex = new SemaphoreSlim(1);
        private readonly SemaphoreSlim _motorPipetteMutex = new SemaphoreSlim(1);
        private readonly IPridanexSettingManager _settingManager;
        /// <summary>
        /// StartMotorSecureAsync takes this without waiting, so a limit-switch distance error
        /// starts at most one reference run at a time.
        /// </summary>
        private readonly SemaphoreSlim _referenceMutex = new SemaphoreSlim(1);
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        /// <summary>
        /// These ramp defaults hold until InitSettingsInfo copies the configured parameters over
        /// them. InitMotionControlBoardAsync sends them to the board.
        /// </summary>
        private uint _accelerationHeatingHead = 1000000;
        private uint _accelerationJerkHeatingHead = 1000000;
        private uint _accelerationJerkPipette = 1000000;
        private uint _accelerationPipette = 1000000;
        private bool _disposed;
        private uint _decelerationHeatingHead = 1000000;
        private uint _decelerationJerkHeatingHead = 1000000;
        private uint _decelerationJerkPipette = 1000000;
        private uint _decelerationPipette = 1000000;
        /// <summary>
        /// The contact-drive gap in millimetres from the HRSoft2 settings (10 when absent), and the
        /// same gap in pipette microsteps at a fixed 25,600 per mm. GetPositions sets both.
        /// </summary>
        private int _globalContactDriveDistanceInMillimeter;
        private int _globalContactDrivePipetteInMicrostep;
        /// <summary>
        /// The heating head's offset from its taught tray position, in raw steps.
        /// SetMotorPositionsAndDeltasAsync sets it.
        /// </summary>
        private int _heatingHeadDeltaComponent;
        /// <summary>
        /// With 256 microsteps and 200 pole pairs, the 3.927 axis gradient gives 51,200 / 3.927 ≈
        /// 13,037.94 microsteps per heating-head millimetre.
        /// </summary>
        private double _heatingHeadMotorAxisGradient = 3.927;
        private int _heatingHeadMotorPolepairs = 200;
        /// <summary>
        /// The taught positions are in raw motor steps. InitMotionControlBoardAsync or
        /// PositionsOfMotionControlInitAsync fill them from the system-board manager, and
        /// SetNullPositions can set the two nulls directly. They stay 0 until one of these runs.
        /// </summary>
        private int _heatingHeadNullPosition;
        /// <summary>
        /// The absolute step target for the heating-head park move. Settings may override it.
        /// </summary>
        private int _heatingHeadPArkPosition = -10000;
        private uint _heatingHeadSpeedMax = 400000;
        private uint _heatingHeadSpeedSlow = 50000;
        private int _heatingHeadTrayPosition;
        private int _heatingHeadVisionBoxPosition;
        private PridanexMotionControlStateHr550 _motionControlStateHr550;
        /// <summary>
        /// The percentage of maximum phase current for the heating head while it moves. It is sent
        /// to the board during init.
        /// </summary>
        private short _maxPercentagePhase = 85;
        private int _motorMicrosteps = 256;
        /// <summary>
        /// The component's offset from the taught pipette tray position, in raw steps. The
        /// vision-box moves, TakePositionWithDeltaComponent and
        /// MicrometersAllowedToDriveWithComponent read its absolute value.
        /// </summary>
        private int _pipetteDeltaComponent;
        /// <summary>
        /// Gradient 2 gives 51,200 / 2 = 25,600 microsteps per pipette millimetre. Several methods
        /// below also use 25,600 as a literal.
        /// </summary>
        private double _pipetteMotorAxisGradient = 2;
        private int _pipetteMotorPolepairs = 200;
        private int _pipetteNullPosition;
        private int _pipetteParkPosition = 1000;
        private uint _pipetteSpeedMax = 400000;
        private uint _pipetteSpeedSlow = 50000;
        private uint _pipetteSpeedVerySlow = 15360;
        private int _pipetteTrayPosition;
        private int _pipetteVisionBoxPosition;
        /// <summary>
        /// The print-station height in millimetres, from the HRSoft2 settings.
        /// MoveComponentAboveVisionBoxPrintOffsetAsync converts it to steps and adds it to the
        /// pipette offset.
        /// </summary>
        private double _printTemplateHeight = 5;
        private uint _quickStopDecelerationHeatingHead = 1000000;
        private uint _quickStopDecelerationPipette = 1000000;
        /// <summary>
        /// The step resolution sent for the heating head at init. The pipette always gets a fixed
        /// 32.
        /// </summary>
        private int _stepResolution = 32;
        /// <summary>
        /// Makes the teach-in warning appear at most once per manager instance, even when init is
        /// retried or rerun after a reconnect.
        /// </summary>
        private bool _teachInRequiredAlreadyShown;
        #endregion

        #region Konstruktoren

        /// <summary>
        /// InitSettingsInfo runs before the connection is built, so the speeds, ramps and
        /// per-millimetre factors already hold their configured values when the first reconnect
        /// handler or move uses them.
        /// </summary>
        public PridanexMotionControlManagerHR550(ILoadingService loadingService,
            IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexSettingManager settingManager,
            IDialogService dialogService, IEventAggregator eventAggregator)
        {
            _loadingService = loadingService;
            _systemBoardControlManager = systemBoardControlManager;
            _settingManager = settingManager;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;

            _eventAggregator.Subscribe(this);
            // The state object must exist before the ConnectedChanged handler below can fire,
            // because that handler writes to it.
            MotionControlState = new PridanexMotionControlStateHr550();
            InitSettingsInfo();

            // Listens on any local interface and sends to the board's address from the settings. Both
            // ends use port 4711 by default; the local port has its own setting, since one machine
            // cannot bind it twice.
            var con = new UdpConnection(IPAddress.Any, Properties.Settings.Default.MotionControlLocalPort, IPAddress.Parse(Properties.Settings.Default.MotionControlAddress), Properties.Settings.Default.MotionControlPort);

            _motionControl = new MotionControlConnection(con);

            // The handler mirrors the link state into the shared state. On a drop it marks the
            // board uninitialised, calls ConnectAsync (which loops until the link is back, unless
            // another call is already looping) and then reruns the full init chain. Because the
            // lambda is async void, no caller observes its exceptions.
            _motionControl.ConnectedChanged += async (sender, args) =>
            {
                _motionControlStateHr550.Connected = _motionControl.Connected;
                if (!_motionControl.Connected)
                {
                    _motionControlStateHr550.IsMotionControlInitialized = false;
                    await ConnectAsync().ConfigureAwait(false);
                    await InitMotionControlBoardAsync().ConfigureAwait(false);
                }
            };

            // Reads only the contact-drive distance. Motor positions come later, from
            // InitMotionControlBoardAsync.
            GetPositions();
        }

        #endregion


        #region Eigenschaften

        /// <summary>
        /// The factor is microsteps × pole pairs / axis gradient, so the defaults give 256 × 200 /
        /// 3.927 ≈ 13,037.94. Many callers cast it to int, which drops the fraction and gives
        /// 13,037.
        /// </summary>
        public double MicroStepsHeatingHeadForOneMillimeter => _motorMicrosteps * _heatingHeadMotorPolepairs /
                                                               _heatingHeadMotorAxisGradient;

        /// <summary>
        /// The defaults give 256 × 200 / 2 = 25,600, a whole number, so the int casts used by
        /// callers lose nothing.
        /// </summary>
        public double MicroStepsPipetteForOneMillimeter => _motorMicrosteps * _pipetteMotorPolepairs /
                                                           _pipetteMotorAxisGradient;

        /// <summary>
        /// The setter keeps only a PridanexMotionControlStateHr550. The as cast stores any other
        /// implementation as null.
        /// </summary>
        public IPridanexMotionControlState MotionControlState
        {
            get { return _motionControlStateHr550; }
            private set { _motionControlStateHr550 = value as PridanexMotionControlStateHr550; }
        }

        /// <summary>
        /// An auto-property with its own storage. The _pipetteDeltaComponent field that the
        /// movement math reads is set only by SetMotorPositionsAndDeltasAsync.
        /// </summary>
        public long PipetteDeltaComponent { get; set; }

        #endregion

        #region Methoden
        /// <summary>
        /// Returns true once connected, and false at once if another call already holds the connect
        /// loop. Otherwise it retries the board connect every 5 s with no limit, so it does not
        /// return while the board stays unreachable.
        /// </summary>
        public async Task<bool> ConnectAsync()
        {
            if (_motionControlStateHr550.Connected)
            {
                return true;
            }

            var semaphorenOccupied = await _connectionSemaphore.WaitAsync(0).ConfigureAwait(false);
            if (!semaphorenOccupied)
            {
                return false;
            }
            try
            {
                while (!_motionControlStateHr550.Connected)
                {
                    // The board's ConnectAsync is waited on by blocking on Result inside a pool
                    // thread. Its outcome becomes the shared Connected flag that ends the loop.
                    await Task.Run(() => { _motionControlStateHr550.Connected = _motionControl.ConnectAsync().Result; })
                        .ConfigureAwait(false);
                    // The 5 s pause also runs after a successful attempt, so even an immediate
                    // success returns about 5 s later.
                    await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                }
            }
            finally
            {
                _connectionSemaphore.Release();
            }

            return true;
        }

        /// <summary>
        /// Returns true in both cases. The shared Connected flag is cleared only when a live link
        /// was closed here.
        /// </summary>
        public bool Disconnect()
        {
            if (!_motionControl.Connected)
            {
                return true;
            }

            _motionControl.Disconnect();
            _motionControlStateHr550.Connected = false;
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Queries the pipette position first and then the heating head, in raw steps: Item1 is the
        /// pipette and Item2 the heating head. If either reply is null both values come back as 0,
        /// which callers cannot tell apart from a real position of 0.
        /// </summary>
        public async Task<Tuple<int, int>> GetMotorPositionsAsync()
        {
            var pipettePositonMessage =
                await _motionControl.SendMessageAsync<MotorPositionMessage>(new MotorPositionMessage(MotorType.Nozzle))
                    .ConfigureAwait(false);
            var heatingHeadPositionMessage =
                await
                    _motionControl.SendMessageAsync<MotorPositionMessage>(
                        new MotorPositionMessage(MotorType.HeatingHead)).ConfigureAwait(false);

            return pipettePositonMessage == null || heatingHeadPositionMessage == null
                ? new Tuple<int, int>(0, 0)
                : new Tuple<int, int>(pipettePositonMessage.Position, heatingHeadPositionMessage.Position);
        }

        /// <summary>
        /// Item1 to Item3 are the heating head's null, tray and vision-box positions, and Item4 to
        /// Item6 are the same three for the pipette. The reply is used as received, without the
        /// null check that InitMotionControlBoardAsync applies.
        /// </summary>
        public async Task PositionsOfMotionControlInitAsync()
        {
            var position = await _systemBoardControlManager.GetMotorPositionsAsync(0).ConfigureAwait(false);

            _heatingHeadNullPosition = position.Item1;
            _heatingHeadTrayPosition = position.Item2;
            _heatingHeadVisionBoxPosition = position.Item3;

            _pipetteNullPosition = position.Item4;
            _pipetteTrayPosition = position.Item5;
            _pipetteVisionBoxPosition = position.Item6;
        }

        /// <summary>
        /// Connects, loads the taught positions, reads the firmware versions and the reference
        /// state, and then sends a fixed settings chain to each motor, saving each motor's settings
        /// as parameter set 1. It returns true only when every command in the chain returns true.
        /// </summary>
        public async Task<bool> InitMotionControlBoardAsync()
        {
            await ConnectAsync().ConfigureAwait(false);
            try
            {
                var position = await _systemBoardControlManager.GetMotorPositionsAsync(0).ConfigureAwait(false);

                // A null positions reply is treated as nothing taught yet. The warning runs on a
                // pool thread that is not awaited, so init goes on without waiting for the dialog.
                if (!_teachInRequiredAlreadyShown)
                {
                    if (position == null || position.Equals(null))
                    {
                        _teachInRequiredAlreadyShown = true;
                        Task.Run(() => { _dialogService.ShowWarningViewModel("TeachInInfoTitle", "TeachInInfoMessage"); });
                    }
                }

                // Without taught positions the six fields keep their previous values, which are 0
                // on first start.
                if (position != null)
                {
                    _heatingHeadNullPosition = position.Item1;
                    _heatingHeadTrayPosition = position.Item2;
                    _heatingHeadVisionBoxPosition = position.Item3;

                    _pipetteNullPosition = position.Item4;
                    _pipetteTrayPosition = position.Item5;
                    _pipetteVisionBoxPosition = position.Item6;
                }
            }
            catch (PridanexInvalidDataException exception)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"PridanexInvalidDataException occurs in InitMotionControlBoardAsync method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
                // Invalid data is retried only when the system board is offline. The system board
                // is reinitialised, given 5 s, and this whole init restarts. After that nested
                // call, this call still goes on with its own firmware query and settings chain.
                if (!_systemBoardControlManager.SystemBoardState.Connected)
                {
                    await _systemBoardControlManager.InitSystemControlBoardAsync().ConfigureAwait(false);
                    await Task.Delay(5000).ConfigureAwait(false);
                    await InitMotionControlBoardAsync().ConfigureAwait(false);
                }
            }

            var versioMessage =
                await _motionControl.SendMessageAsync<GetFirmwareVersionMessage>(new GetFirmwareVersionMessage())
                    .ConfigureAwait(false);
            if (versioMessage != null)
            {
                _motionControlStateHr550.VersionMainController = versioMessage.MainControllerVersion;
                _motionControlStateHr550.VersionXmosController = versioMessage.XmosVersion;
            }

            // IsReferenced is set here from the board's answer for both axes. A later
            // ReferenceMotorsAsync updates it again.
            _motionControlStateHr550.IsReferenced = await CheckIfReferencedAsync().ConfigureAwait(false);

            try
            {
                // Each command below runs only if every earlier one returned true, so the first
                // false skips the rest of both motors' chains. The heating-head settings come
                // first and end with a parameter-set save, and then the pipette, as
                // MotorType.Nozzle, repeats the pattern.
                var result = await _motionControl
                    .SendCommandMessageAsync<EnforceReferenceDriveMessage>(new EnforceReferenceDriveMessage(MotorType.HeatingHead, true))
                    .ConfigureAwait(false);

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxPhaseCurrentStandingMessage>(
                                new MaxPhaseCurrentStandingMessage(MotorType.HeatingHead, 10)).ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxPhaseCurrentMovementMessage>(new MaxPhaseCurrentMovementMessage(MotorType.HeatingHead, _maxPercentagePhase)).ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<StepResolutionMessage>(
                                new StepResolutionMessage(MotorType.HeatingHead, _stepResolution)).ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ControlModeMessage>(
                                new ControlModeMessage(MotorType.HeatingHead,
                                    ControlModeType
                                        .StepControl)).ConfigureAwait(false);
                }

                if (result)
                {
                    // Both motors get the same limit-switch maximum distance of 100,000. The same
                    // figures for reference approach speed, drive-out speed, drive-out distance
                    // and loop count follow for each motor.
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<SetLimitSwitchMaxDistanceMessage>(
                                new SetLimitSwitchMaxDistanceMessage(MotorType.HeatingHead, 100000))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    // The heating head ignores limit switch 1 and stops on the other switch. The
                    // pipette, further down, ignores switch 2.
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<LimitSwitchModeMessage>(
                                new LimitSwitchModeMessage(MotorType.HeatingHead,
                                    LimitSwitchModeType.Stop,
                                    LimitSwitchReferenceIgnoreType.IgnoreSwitch1))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    // The reference move direction is true for the heating head and false for the
                    // pipette, while both later get rotation direction true.
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceMoveDirectionMessage>(
                                new ReferenceMoveDirectionMessage(MotorType.HeatingHead, true))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceDriveApproachSpeedMessage>(
                                new ReferenceDriveApproachSpeedMessage(MotorType.HeatingHead,
                                    128000)).ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceDriveOutSpeedMessage>(
                                new ReferenceDriveOutSpeedMessage(MotorType.HeatingHead,
                                    16000)).ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceDriveOutDistanceMessage>(
                                new ReferenceDriveOutDistanceMessage(MotorType.HeatingHead,
                                    10000)).ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceDriveLoopMessage>(
                                new ReferenceDriveLoopMessage(MotorType.HeatingHead, 1))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<RotationDirectionMessage>(
                                new RotationDirectionMessage(MotorType.HeatingHead, true))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    // The heating head's maximum speed here is a fixed 380,000, not the configured
                    // _heatingHeadSpeedMax. Every move later resends the configured value through
                    // SetMaxSpeedAsync or a slow-speed variant.
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxSpeedMessage>(
                                new MaxSpeedMessage(MotorType.HeatingHead, 380000))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MinSpeedMessage>(
                                new MinSpeedMessage(MotorType.HeatingHead, 10000))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxAccelerationMessage>(
                                new MaxAccelerationMessage(MotorType.HeatingHead, _accelerationHeatingHead))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<AccelerationJerkMessage>(
                                new AccelerationJerkMessage(MotorType.HeatingHead, _accelerationJerkHeatingHead))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<DecelerationMessage>(
                                new DecelerationMessage(MotorType.HeatingHead, _decelerationHeatingHead))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<DecelerationJerkMessage>(
                                new DecelerationJerkMessage(MotorType.HeatingHead, _decelerationHeatingHead))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<QuickStopDecelerationMessage>(
                                new QuickStopDecelerationMessage(MotorType.HeatingHead, _quickStopDecelerationHeatingHead))
                                .ConfigureAwait(false);
                }

                // A second deceleration-jerk message, with 0, follows the quick-stop setting. So 0
                // is the last value the board receives for that setting before the save.
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<DecelerationJerkMessage>(
                                new DecelerationJerkMessage(MotorType.HeatingHead, 0))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<PositioningModeMessage>(
                                new PositioningModeMessage(MotorType.HeatingHead, PositioningMode.Absolute))
                                .ConfigureAwait(false);
                }

                // Saves the heating-head settings as parameter set 1 before the pipette chain
                // starts.
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ParameterSetSaveMessage>(
                                new ParameterSetSaveMessage(MotorType.HeatingHead, 1))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<EnforceReferenceDriveMessage>(
                                new EnforceReferenceDriveMessage(MotorType.Nozzle, true))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    // The pipette's currents are fixed at 15 while standing and 25 while moving,
                    // and its step resolution at 32, whatever the settings fields hold.
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxPhaseCurrentStandingMessage>(
                                new MaxPhaseCurrentStandingMessage(MotorType.Nozzle, 15)).ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxPhaseCurrentMovementMessage>(
                                new MaxPhaseCurrentMovementMessage(MotorType.Nozzle, 25)).ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<StepResolutionMessage>(
                                new StepResolutionMessage(MotorType.Nozzle, 32))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ControlModeMessage>(
                                new ControlModeMessage(MotorType.Nozzle,
                                    ControlModeType
                                        .StepControl)).ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<SetLimitSwitchMaxDistanceMessage>(
                                new SetLimitSwitchMaxDistanceMessage(MotorType.Nozzle, 100000))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<LimitSwitchModeMessage>(
                                new LimitSwitchModeMessage(MotorType.Nozzle,
                                    LimitSwitchModeType.Stop,
                                    LimitSwitchReferenceIgnoreType.IgnoreSwitch2))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceMoveDirectionMessage>(
                                new ReferenceMoveDirectionMessage(MotorType.Nozzle, false))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceDriveApproachSpeedMessage>(
                                new ReferenceDriveApproachSpeedMessage(MotorType.Nozzle, 128000))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceDriveOutSpeedMessage>(
                                new ReferenceDriveOutSpeedMessage(MotorType.Nozzle, 16000)).ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceDriveOutDistanceMessage>(
                                new ReferenceDriveOutDistanceMessage(MotorType.Nozzle, 10000)).ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ReferenceDriveLoopMessage>(
                                new ReferenceDriveLoopMessage(MotorType.Nozzle, 1))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<RotationDirectionMessage>(
                                new RotationDirectionMessage(MotorType.Nozzle, true))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    // The pipette's maximum speed uses the configured _pipetteSpeedMax, unlike the
                    // fixed figure sent for the heating head.
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxSpeedMessage>(
                                new MaxSpeedMessage(MotorType.Nozzle, _pipetteSpeedMax))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                            await
                                _motionControl.SendCommandMessageAsync<MinSpeedMessage>(
                                    new MinSpeedMessage(MotorType.Nozzle, 10000))
                                    .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxAccelerationMessage>(
                                new MaxAccelerationMessage(MotorType.Nozzle, _accelerationPipette))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<AccelerationJerkMessage>(
                                new AccelerationJerkMessage(MotorType.Nozzle, _accelerationJerkPipette))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<DecelerationMessage>(
                                new DecelerationMessage(MotorType.Nozzle, _decelerationPipette))
                                .ConfigureAwait(false);
                }
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<DecelerationJerkMessage>(
                                new DecelerationJerkMessage(MotorType.Nozzle, _decelerationJerkPipette))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<QuickStopDecelerationMessage>(
                                new QuickStopDecelerationMessage(MotorType.Nozzle, 1000000))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<DecelerationJerkMessage>(
                                new DecelerationJerkMessage(MotorType.Nozzle, 0))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<PositioningModeMessage>(
                                new PositioningModeMessage(MotorType.Nozzle, PositioningMode.Absolute))
                                .ConfigureAwait(false);
                }

                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<ParameterSetSaveMessage>(
                                new ParameterSetSaveMessage(MotorType.Nozzle, 1)).ConfigureAwait(false);
                }

                // On failure, init waits 5 s and starts over, with no retry limit. The retry's
                // result is discarded: this call still returns false, while the retry sets
                // IsMotionControlInitialized itself.
                if (result)
                {
                    _motionControlStateHr550.IsMotionControlInitialized = true;
                }
                else
                {
                    _motionControlStateHr550.IsMotionControlInitialized = false;
                    await Task.Delay(5000).ConfigureAwait(false);
                    Logger.Warn("Retry the init of the Motioncontrol cause a message returned false");
                    await InitMotionControlBoardAsync().ConfigureAwait(false);
                }

                return result;
            }
            catch (MotionControlException exception)
            {
                // A busy motor is retried after 1 s. A board that is not yet initialized is
                // retried at once. Neither retry has a limit. Any other board error leaves the
                // board unconfigured and returns false.
                if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOTOR_BUSY)
                {
                    await Task.Delay(1000).ConfigureAwait(false);
                    return await InitMotionControlBoardAsync().ConfigureAwait(false);
                }
                if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_XMOS_IN_INIT)
                {
                    return await InitMotionControlBoardAsync().ConfigureAwait(false);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the free gap in micrometres, rounded to two decimals: the heating head's
        /// distance from its null, minus the pipette's distance from its null, minus the component
        /// offset. It blocks the calling thread on the position query. Worked: pipette 256,000
        /// steps past null (10,000 µm), heating head 391,138 past null (≈30,000 µm) and offset
        /// 12,800 steps (500 µm) give 30,000 − 10,000 − 500 = 19,500.
        /// </summary>
        public double MicrometersAllowedToDriveWithComponent()
        {
            var currentSteps = GetMotorPositionsAsync().Result;

            var currentMicrostepsPipetteFromNull = currentSteps.Item1 - _pipetteNullPosition;

            // The heating-head steps are taken as null − position here and negated again below, so
            // the value that counts is position − null.
            var currentMicrostepsHeatingHeadFromNull = _heatingHeadNullPosition + currentSteps.Item2 * -1;

            var micrometersFromNullPipette = currentMicrostepsPipetteFromNull / MicroStepsPipetteForOneMillimeter * 1000;

            var micrometersFromNullHeatingHead =
                currentMicrostepsHeatingHeadFromNull * -1 /
                MicroStepsHeatingHeadForOneMillimeter *
                1000;

            // The offset is converted at a fixed 25,600 steps per mm, not through
            // MicroStepsPipetteForOneMillimeter.
            var deltamikrometer = _pipetteDeltaComponent / 25600d * 1000;

            var micrometersAllowedToDrive =
                 micrometersFromNullHeatingHead -
                micrometersFromNullPipette - Math.Abs(deltamikrometer);
               

            return Math.Round(micrometersAllowedToDrive, 2);
        }

        /// <summary>
        /// The target is the taught vision-box step position minus the absolute component offset.
        /// Larger pipette step counts count as downward in IsPipetteDownwardsAbsoluteMovementAsync,
        /// so a smaller count is higher. Worked: vision box 500,000 and offset −12,800 give
        /// 487,200.
        /// </summary>
        public async Task<bool> MoveComponentAboveVisionBoxAsync()
        {
            return await MovePipetteToPositionByMotorStepsAsync(
                _pipetteVisionBoxPosition - Math.Abs(_pipetteDeltaComponent)).ConfigureAwait(false);
        }

        public Task<bool> MoveComponentAboveVisionBoxPrintOffsetAsync()
        {
            // With defaults, 25,600 × 5 mm = 128,000 steps, truncated to int and added to the
            // offset before the absolute value is taken. The offset's sign therefore matters: with
            // a 500,000 vision box, offset 12,800 gives 500,000 − 140,800 = 359,200, and offset
            // −12,800 gives 500,000 − 115,200 = 384,800.
            var heightInSteps = MicroStepsPipetteForOneMillimeter * _printTemplateHeight;
            return MovePipetteToPositionByMotorStepsAsync(_pipetteVisionBoxPosition - Math.Abs(_pipetteDeltaComponent +
                                                                                              (int)heightInSteps));
        }

        /// <summary>
        /// Positive millimetres become negative steps, the opposite direction to the absolute
        /// heating-head moves, which add steps to the null position. Worked: 2 mm gives −2 × 13,037
        /// = −26,074 relative steps.
        /// </summary>
        public Task<bool> MoveHeatingHeadRelativeAsync(int mm)
        {
            return MoveMotorSecureAsync(HeatingHeadMotorNumber, PositioningMode.Relative,
                -mm * (int)MicroStepsHeatingHeadForOneMillimeter);
        }

        /// <summary>
        /// Returns false unless the target lies beyond the pipette's current distance from its
        /// null; the enum value counts as millimetres past the heating-head null. Otherwise it
        /// moves like MoveHeatingHeadToPositionAsync. Worked: a pipette 256,000 steps past its null
        /// is at 10 mm, so target 10 is refused and target 11 is allowed.
        /// </summary>
        public async Task<bool> MoveHeatingHeadSecureToPositionAsync(PridanexHeaterHeadPositionType position)
        {
            var currentPosition = await GetMotorPositionsAsync().ConfigureAwait(false);

            var milimeterVomNullPunktPipette = (currentPosition.Item1 - _pipetteNullPosition) /
                                               MicroStepsPipetteForOneMillimeter;

            return (uint)position <= milimeterVomNullPunktPipette
                ? false
                : await
                    MoveMotorSecureAsync(HeatingHeadMotorNumber, PositioningMode.Absolute,
                        _heatingHeadNullPosition +
                         (int) position*(int)MicroStepsHeatingHeadForOneMillimeter).ConfigureAwait(false);
        }

        /// <summary>
        /// Moves the heating head slowly toward a far absolute target of −10,000,000 steps with the
        /// force sensor set to sensitive. The board's MotorSettingsNotReady error counts as contact
        /// and becomes success, and other board errors return false. The finally block always
        /// switches the sensor off and on again; on success it first restores full speed and
        /// afterwards sets the sensor to hard.
        /// </summary>
        public async Task<bool> MoveHeatingHeadToContactAsync()
        {
            var result = false;

            try
            {              
                result = await _systemBoardControlManager.SetForcesensorSensitiveAsync().ConfigureAwait(false);
                // The result of the sensitive call is replaced here, so only the result of
                // enabling the sensor decides whether the move starts.
                result = await _systemBoardControlManager.SetForceSensorAsync(true).ConfigureAwait(false);

                if (result)
                {
                    result =
                        await
                            MoveMotorSlowAsync(HeatingHeadMotorNumber, PositioningMode.Absolute, -500 * 20000)
                                .ConfigureAwait(false);
                }
            }
            catch (MotionControlException exception)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn(
                        $"{nameof(MotionControlException)} with {nameof(exception.ErrorType)} =='{exception.ErrorType}' occurs in MoveHeatingHeadToContactAsync method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
                if ((PironexErrorType)exception.ErrorType != PironexErrorType.MotorSettingsNotReady)
                {
                    return false;
                }
                result = true;
            }
            finally
            {
                if (result)
                {
                    result =
                        await
                            _motionControl.SendCommandMessageAsync<MaxSpeedMessage>(
                                new MaxSpeedMessage(MotorType.HeatingHead, _heatingHeadSpeedMax))
                                .ConfigureAwait(false);
                }

                await _systemBoardControlManager.SetForceSensorAsync(false).ConfigureAwait(false);
                if (result)
                {
                    result = await _systemBoardControlManager.SetForcesensorHardAsync().ConfigureAwait(false);
                }

                  // The sensor is re-enabled even when restoring speed or setting it hard failed,
                  // so it is never left switched off.
                  await _systemBoardControlManager.SetForceSensorAsync(true).ConfigureAwait(false);
            }
            return result;
        }

        public Task<bool> MoveHeatingHeadToParkPositionAsync()
        {
            // An absolute move to the configured park step value (default −10,000). It returns
            // true without sending anything when the head already stands there.
            return MoveMotorSecureAsync(HeatingHeadMotorNumber, PositioningMode.Absolute, _heatingHeadPArkPosition);
        }

        public Task<bool> MoveHeatingHeadToPositionAsync(PridanexHeaterHeadPositionType position)
        {
            // The target is null + enum value × whole steps per mm. With defaults, position 30
            // gives null + 30 × 13,037 = null + 391,110. Unlike
            // MoveHeatingHeadSecureToPositionAsync, it does not check pipette clearance.
            return MoveMotorSecureAsync(HeatingHeadMotorNumber, PositioningMode.Absolute,
                _heatingHeadNullPosition + (int)position * (int)MicroStepsHeatingHeadForOneMillimeter);
        }

        /// <summary>
        /// Quick-stops any motor flagged active, then parks both behind a loading screen. If the
        /// tray is not centred, the pipette parks first and the heating head after it; if it is
        /// centred, both move at once. Move results are ignored, and the loading screen is hidden
        /// even when an exception occurs.
        /// </summary>
        public async Task MoveMotorsToParkPositionAsync()
        {
            if (_motionControlStateHr550.IsHeatingHeadMotorActive)
            {
                await StopHeatingHeadMotorAsync().ConfigureAwait(false);
            }
            if (_motionControlStateHr550.IsPipetteMotorActive)
            {
                await StopPipetteMotorAsync().ConfigureAwait(false);
            }

            try
            {
                await _loadingService.ShowLoadingScreenAsync("MoveMotorsToReferencePositionMessage",
                    PridanexActionType.DeviceAction).ConfigureAwait(false);
                // A fixed 1 s pause after the loading screen appears and before any motor moves.
                await Task.Delay(1000).ConfigureAwait(false);
                if (_systemBoardControlManager.SystemBoardState.TrayPosition != PridanexTrayPositionType.Center)
                {
                    await MovePipetteToParkPositionAsync().ConfigureAwait(false);
                    await MoveHeatingHeadToParkPositionAsync().ConfigureAwait(false);
                }
                else
                {
                    await Task.WhenAll(MovePipetteToParkPositionAsync(), MoveHeatingHeadToParkPositionAsync())
                    .ConfigureAwait(false);
                }
            }
            finally
            {
                await _loadingService.HideLoadingScreenAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Moves the pipette to the contact-drive distance short of the heating head's current
        /// millimetre position. Nothing moves when the head is within that distance. Worked with
        /// the default 10 mm: a head 50 mm past its null sends the pipette to 40 mm. It returns
        /// true whatever the move did.
        /// </summary>
        public async Task<bool> MovePipetteCloseToBoardAsync()
        {
            var currentPositions = await GetMotorPositionsAsync().ConfigureAwait(false);
            // Convert.ToInt32 rounds the millimetre value to the nearest whole number, with a tie
            // at .5 going to the even neighbour.
            var currentPositionHeatingHead = Convert.ToInt32((currentPositions.Item2 - _heatingHeadNullPosition) / MicroStepsHeatingHeadForOneMillimeter);

            if (currentPositionHeatingHead - _globalContactDriveDistanceInMillimeter > 0)
            {
               await MovePipetteToPositionAsync(currentPositionHeatingHead - _globalContactDriveDistanceInMillimeter).ConfigureAwait(false);  
            }
            return true;
        }

        /// <summary>
        /// A relative pipette move from its current step position to the contact-drive distance
        /// short of the taught tray position. Worked with defaults: tray 1,000,000, current 500,000
        /// and gap 256,000 give a move of 244,000 steps. A negative result means the pipette is
        /// already closer, so nothing moves and true is returned.
        /// </summary>
        public async Task<bool> MovePipetteCloseToComponentAsync()
        {
          var currentPositions = await GetMotorPositionsAsync().ConfigureAwait(false);
          var currentPositionPipette = currentPositions.Item1;

            var relativeMicrosteps = _pipetteTrayPosition - currentPositionPipette - _globalContactDrivePipetteInMicrostep;

            if (relativeMicrosteps >= 0)
            {
                // MotorSettingsNotReady and ERR_MOVE_NOT_RELEASED count as success. Limit-switch
                // stops and a too-long limit-switch distance count as failure. Busy asks the user
                // whether to retry, and a board still initialising is retried at once without
                // limit. Any other board error is rethrown.
                try
                {
                    // This uses the plain MoveMotorAsync path, so StartMotorSecureAsync's error
                    // handling does not apply and the handlers below see the board's errors as
                    // thrown.
                    await MovePipetteRelativeInMicrostepsAsync(relativeMicrosteps).ConfigureAwait(false);
                }
                catch (MotionControlException exception)
                {
                    if ((PironexErrorType)exception.ErrorType == PironexErrorType.MotorSettingsNotReady ||
                        (PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_NOT_RELEASED)
                    {
                        return true;
                    }
                    if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_STOPPED_BY_LS ||
                        (PironexErrorType)exception.ErrorType == PironexErrorType.LimitSwitchAlreadyActive)
                    {
                        return false;
                    }
                    if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOTOR_BUSY)
                    {
                        if (_dialogService.ShowConfirmationViewModel("MotionControlMotorIsBusyTitleKey",
                            "MotionControlMotorIsBusyMessageKey", "RetryButtonText", ""))
                        {
                            return await MovePipetteCloseToComponentAsync().ConfigureAwait(false);
                        }
                        return false;
                    }
                    if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_XMOS_IN_INIT)
                    {
                        return await MovePipetteCloseToComponentAsync().ConfigureAwait(false);
                    }
                    if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_LS_MAX_DIST)
                    {
                        return false;
                    }
                    throw;
                }
                catch (TimeoutException exception)
                {
                    if (Logger.IsWarnEnabled)
                    {
                        Logger.Warn($"{nameof(TimeoutException)} occurs in MovePipetteCloseToComponentAsync method of PridanexMotionControlManagerHr550.", exception);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A positive millimetre count is a downward move. The pipette first makes the 25,600-step
        /// pre-move at full speed, then the force sensor is set hard and enabled, and then the
        /// remaining distance is driven. The pre-move and sensor results are not checked; only the
        /// final move's result is returned.
        /// </summary>
        public async Task<bool> MovePipetteRelativeAsync(int movementInMillimeter)
        {
            if (IsPipetteDownwardsRelativeMovement((long)MicroStepsPipetteForOneMillimeter * movementInMillimeter))
            {
                await PipetteDownwardsShortDistanceMovementAsync(_pipetteDownwardsSteps).ConfigureAwait(false);
                await SetForcesensorValuesAsync().ConfigureAwait(false);
            }

            // The pre-move steps are subtracted, on a downward move only, so the total travel stays
            // as requested. Worked: 5 mm gives 128,000 − 25,600 = 102,400 after the 25,600-step
            // pre-move.
            return await MoveMotorSecureAsync(PipetteMotorNumber, PositioningMode.Relative,
                ((int)MicroStepsPipetteForOneMillimeter * movementInMillimeter) -
                (movementInMillimeter > 0 ? _pipetteDownwardsSteps : 0)).ConfigureAwait(false);
        }

        public async Task<bool> MovePipetteRelativeAsync(long movementInMicrometer)
        {
            // The downward test uses the per-millimetre factor divided by 1000 and cast to long,
            // which is 25 with defaults. Only the sign of the product matters here.
            if (IsPipetteDownwardsRelativeMovement((long)(MicroStepsPipetteForOneMillimeter/ 1000) * movementInMicrometer))
            {
                await PipetteDownwardsShortDistanceMovementAsync(_pipetteDownwardsSteps).ConfigureAwait(false);
                await SetForcesensorValuesAsync().ConfigureAwait(false);
            }

            // Worked: 2000 µm gives 25.6 * 2000 − 25600 = 25600 steps after the pre-move. An upward
            // move has no pre-move to subtract.
            var relativeMicrosteps = (float)(MicroStepsPipetteForOneMillimeter / 1000) * movementInMicrometer - (movementInMicrometer > 0 ? _pipetteDownwardsSteps : 0);

            return
                await
                    MoveMotorSecureAsync(PipetteMotorNumber, PositioningMode.Relative, (int) relativeMicrosteps)
                        .ConfigureAwait(false);
        }

        /// <summary>
        /// A relative pipette move through the error-handling start path, without the pre-move or a
        /// force-sensor change even when moving down.
        /// </summary>
        public Task<bool> MovePipetteRelativeInMicrostepsSecureAsync(int microsteps)
        {
            return MoveMotorSecureAsync(PipetteMotorNumber, PositioningMode.Relative, microsteps);
        }

        /// <summary>
        /// The steps-per-micrometre factor is truncated to int before it is multiplied. With
        /// defaults that is 25, so 1,000 µm gives 25,000 steps rather than 25,600.
        /// </summary>
        public Task<bool> MovePipetteSlowAsync(int micrometer)
        {
            return
                MovePipetteMotorSlowAsync(
                    (int)(MicroStepsPipetteForOneMillimeter / 1000) * micrometer, PositioningMode.Relative);
        }

        public Task<bool> MovePipetteToAboveTrayPositionAsync()
        {
            // 20 mm past the pipette null. The heating-head clearance check in
            // MovePipetteToPositionAsync still applies.
            return MovePipetteToPositionAsync(20);
        }

        /// <summary>
        /// Makes the pre-move, then drives the pipette slowly toward absolute step 10,000,000 with
        /// the sensor set to sensitive. As with the heating head, the board's MotorSettingsNotReady
        /// error counts as contact: full speed is restored and the sensor is reset to hard. Busy
        /// asks the user and starts over, pre-move included; all other board errors and timeouts
        /// return false.
        /// </summary>
        public async Task<bool> MovePipetteToContactAsync()
        {
            await PipetteDownwardsShortDistanceMovementAsync(_pipetteDownwardsSteps).ConfigureAwait(false);

            try
            {
                await _systemBoardControlManager.SetForcesensorSensitiveAsync().ConfigureAwait(false);
                await _systemBoardControlManager.SetForceSensorAsync(true).ConfigureAwait(false);

                return
                    await
                        MoveMotorSlowAsync(PipetteMotorNumber, PositioningMode.Absolute, 10000000)
                            .ConfigureAwait(false);
            }
            catch (MotionControlException exception)
            {
                switch ((PironexErrorType)exception.ErrorType)
                {
                    case PironexErrorType.MotorSettingsNotReady:
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("Successful moved to contact");
                            }
                            // Full pipette speed is restored before the sensor is reset, because
                            // MoveMotorSlowAsync left the slow speed set on the board.
                            await
                                _motionControl.SendMessageAsync<MaxSpeedMessage>(new MaxSpeedMessage(MotorType.Nozzle,
                                    _pipetteSpeedMax)).ConfigureAwait(false);
                            
                             await _systemBoardControlManager.SetForceSensorAsync(false).ConfigureAwait(false);
                            await _systemBoardControlManager.SetForcesensorHardAsync().ConfigureAwait(false); 
                            await _systemBoardControlManager.SetForceSensorAsync(true).ConfigureAwait(false);

                            //false der staerke sensor wird deaktitiviert
                            //true bedeutet das der staerkesensor aktiviert wird

                            return true;
                        }
                    case PironexErrorType.ERR_MOTOR_BUSY:
                        {
                            if (Logger.IsErrorEnabled)
                            {
                                Logger.Error("Error during movement to contact", exception);
                            }
                            if (_dialogService.ShowConfirmationViewModel("MotionControlMotorIsBusyTitleKey",
                                "MotionControlMotorIsBusyMessageKey", "RetryButtonText", ""))
                            {
                                return await MovePipetteToContactAsync().ConfigureAwait(false);
                            }

                            return false;
                        }
                    default:
                        {
                            if (Logger.IsErrorEnabled)
                            {
                                Logger.Error("Error during movement to contact", exception);
                            }
                            return false;
                        }
                }
            }
            catch (TimeoutException exception)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error during movement to contact", exception);
                }
                return false;
            }
        }

        /// <summary>
        /// The same contact drive without the pre-move, so the slow sensitive approach starts from
        /// the pipette's current position. A confirmed busy retry likewise starts again without
        /// one.
        /// </summary>
        public async Task<bool> ManualModeMovePipetteToContactAsync()
        {
            try
            {
                await _systemBoardControlManager.SetForcesensorSensitiveAsync().ConfigureAwait(false);
                await _systemBoardControlManager.SetForceSensorAsync(true).ConfigureAwait(false);

                return
                    await
                        MoveMotorSlowAsync(PipetteMotorNumber, PositioningMode.Absolute, 10000000)
                            .ConfigureAwait(false);
            }
            catch (MotionControlException exception)
            {
                switch ((PironexErrorType)exception.ErrorType)
                {
                    case PironexErrorType.MotorSettingsNotReady:
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("Successful moved to contact in manual mode");
                            }
                            await
                                _motionControl.SendMessageAsync<MaxSpeedMessage>(new MaxSpeedMessage(MotorType.Nozzle,
                                    _pipetteSpeedMax)).ConfigureAwait(false);
                            
                             await _systemBoardControlManager.SetForceSensorAsync(false).ConfigureAwait(false);
                             await _systemBoardControlManager.SetForcesensorHardAsync().ConfigureAwait(false); 
                             await _systemBoardControlManager.SetForceSensorAsync(true).ConfigureAwait(false);

                            //false der staerke sensor wird deaktitiviert
                            //true bedeutet das der staerkesensor aktiviert wird

                            return true;
                        }
                    case PironexErrorType.ERR_MOTOR_BUSY:
                        {
                            if (Logger.IsErrorEnabled)
                            {
                                Logger.Error("Error during movement to contact in manual mode", exception);
                            }
                            if (
                                _dialogService.ShowConfirmationViewModel("MotionControlMotorIsBusyTitleKey",
                                    "MotionControlMotorIsBusyMessageKey", "RetryButtonText", ""))
                            {
                                return await ManualModeMovePipetteToContactAsync().ConfigureAwait(false);
                            }

                            return false;
                        }
                    default:
                        {
                            if (Logger.IsErrorEnabled)
                            {
                                Logger.Error("Error during movement to contact in manual mode", exception);
                            }
                            return false;
                        }
                }
            }
            catch (TimeoutException exception)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error during movement to contact in manual mode", exception);
                }
                return false;
            }
        }

        /// <summary>
        /// Moves the pipette slowly until the gap to the heating head equals dropHight micrometres,
        /// starting from the current gap in millimetres. Worked: heating head 30 mm and pipette 10
        /// mm past their nulls give a 20 mm gap, and dropHight 2000 gives (20 − 2) × 25,600 =
        /// 460,800 relative steps. A dropHight larger than the gap gives a negative, upward move.
        /// </summary>
        public async Task<bool> MovePipetteToDropHightAsync(long dropHight)
        {
            var currentSteps = await GetMotorPositionsAsync().ConfigureAwait(false);

            var currentMicrostepsPipetteFromNull = currentSteps.Item1 - _pipetteNullPosition;

            var currentMicrostepsHeatingHeadFromNull = _heatingHeadNullPosition + currentSteps.Item2 * -1;

            var millimetersFromNullPipette = currentMicrostepsPipetteFromNull / MicroStepsPipetteForOneMillimeter;

            var millimetersFromHeatingHeadToPipette =
                currentMicrostepsHeatingHeadFromNull * -1 /
                MicroStepsHeatingHeadForOneMillimeter -
                millimetersFromNullPipette;

            var millimeterDropHight = dropHight/1000.0;
            var stepsForMillimeterDropHight = (int) ((millimetersFromHeatingHeadToPipette - millimeterDropHight) *
                                                     MicroStepsPipetteForOneMillimeter);

            return
                await
                    MoveMotorSlowAsync(PipetteMotorNumber, PositioningMode.Relative, stepsForMillimeterDropHight)
                        .ConfigureAwait(false);
        }

        public Task<bool> MovePipetteToParkPositionAsync()
        {
            return MovePipetteToPositionAsync(40);
        }

        /// <summary>
        /// Refuses a target beyond the heating head's current millimetre distance from its null. A
        /// downward move gets the pre-move and the hard sensor setting first, and because the final
        /// move is absolute, the pre-move does not change where the pipette stops. The target in
        /// steps is null + whole steps per mm × mm; with defaults, 40 mm gives null + 1,024,000.
        /// </summary>
        public async Task<bool> MovePipetteToPositionAsync(int positionInMillimeter)
        {
            var currentPosition = await GetMotorPositionsAsync().ConfigureAwait(false);
            // The heating head's distance in millimetres works out as (position − null) / steps
            // per mm.
            var heatingHeadPositionInMillimeter =
                (_heatingHeadNullPosition + currentPosition.Item2 * -1)*-1/MicroStepsHeatingHeadForOneMillimeter;

            if (positionInMillimeter > heatingHeadPositionInMillimeter)
            {
                return false;
            }

            var isDownwardsMovement =
                await
                    IsPipetteDownwardsAbsoluteMovementAsync(
                        (int) MicroStepsPipetteForOneMillimeter*positionInMillimeter + _pipetteNullPosition)
                        .ConfigureAwait(false);

            if (isDownwardsMovement)
            {
                await PipetteDownwardsShortDistanceMovementAsync(_pipetteDownwardsSteps).ConfigureAwait(false);
                await SetForcesensorValuesAsync().ConfigureAwait(false);
            }

            return
                await
                    MoveMotorSecureAsync(PipetteMotorNumber, PositioningMode.Absolute,
                        (int)MicroStepsPipetteForOneMillimeter*positionInMillimeter + _pipetteNullPosition)
                        .ConfigureAwait(false);
        }

        /// <summary>
        /// The same clearance check and absolute target as MovePipetteToPositionAsync, but without
        /// the pre-move or a force-sensor change.
        /// </summary>
        public async Task<bool> ManualModeMovePipetteToPositionAsync(int positionInMillimeter)
        {
            var currentPosition = await GetMotorPositionsAsync().ConfigureAwait(false);
            var heatingHeadPositionInMillimeter =
                (_heatingHeadNullPosition + currentPosition.Item2 * -1) * -1 / MicroStepsHeatingHeadForOneMillimeter;

            if (positionInMillimeter > heatingHeadPositionInMillimeter)
            {
                return false;
            }

            return
                await
                    MoveMotorSecureAsync(PipetteMotorNumber, PositioningMode.Absolute,
                        (int)MicroStepsPipetteForOneMillimeter * positionInMillimeter + _pipetteNullPosition)
                        .ConfigureAwait(false);
        }

        /// <summary>
        /// Both branches end with the same absolute move. A downward target only adds the pre-move
        /// and the hard sensor setting before it.
        /// </summary>
        public async Task<bool> MovePipetteToPositionByMotorStepsAsync(int positionInMotorSteps)
        {
            var isDownwardsMovement =
                await
                    IsPipetteDownwardsAbsoluteMovementAsync(positionInMotorSteps).ConfigureAwait(false);

            if (isDownwardsMovement)
            {
                await PipetteDownwardsShortDistanceMovementAsync(_pipetteDownwardsSteps).ConfigureAwait(false);
                await SetForcesensorValuesAsync().ConfigureAwait(false);

                return
                    await
                        MoveMotorSecureAsync(PipetteMotorNumber, PositioningMode.Absolute,
                            positionInMotorSteps).ConfigureAwait(false);
            }

            return
                await
                    MoveMotorSecureAsync(PipetteMotorNumber, PositioningMode.Absolute, positionInMotorSteps)
                        .ConfigureAwait(false);
        }

        /// <summary>
        /// Whole steps per mm × millimetres, as a relative move. It runs through StartMotorAsync,
        /// so board errors reach the caller without handling here.
        /// </summary>
        public Task<bool> MovePipetteVerySlowAsync(int millimeter)
        {
            return
                MovePipetteMotorVerySlowAsync((int)MicroStepsPipetteForOneMillimeter * millimeter, PositioningMode.Relative);
        }

        /// <summary>
        /// Wraps ReferenceMotorsAsync in a loading screen. That method shows its own screens and
        /// hides them in its own finally, and this finally hides the screen again.
        /// </summary>
        public async Task MoveToReferencePositionAsync()
        {
            try
            {
                await _loadingService.ShowLoadingScreenAsync("MoveMotorsToReferencePositionMessage",
                    PridanexActionType.DeviceAction)
                    .ConfigureAwait(false);
                await ReferenceMotorsAsync().ConfigureAwait(false);
            }
            finally
            {
                await _loadingService.HideLoadingScreenAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Opens the valve and switches the vacuum off, runs the caller's motor action, and closes
        /// the valve in finally. Each step runs only if the one before returned true. The
        /// valve-close result is ANDed in last, so a failed close also fails the call, and an
        /// exception from the action still closes the valve. ConfigureAwait(true) resumes on the
        /// captured context.
        /// </summary>
        public async Task<bool> PutDownComponentAsync(Func<Task<bool>> motorAction, bool blowOff = false)
        {
            var result = true;
            try
            {
                if (result)
                {
                    result = await _systemBoardControlManager.SetValveAsync(true).ConfigureAwait(true);
                }

                if (result)
                {
                    result = await _systemBoardControlManager.SetVacuumAsync(false).ConfigureAwait(true);
                }
                if (result)
                {
                    result = await motorAction.Invoke().ConfigureAwait(false);
                }

            }
            finally
            {
                result = await _systemBoardControlManager.SetValveAsync(false).ConfigureAwait(true) && result;
            }
            return result;
        }

        /// <summary>
        /// Unlike the single-action overload, the actions run even when opening the valve or
        /// switching off the vacuum failed. The result is true only if every step and every
        /// returned flag is true, and an empty result array counts as success.
        /// </summary>
        public async Task<bool> PutDownComponentAsync(Func<Task<bool[]>> motorActions, bool blowOff = false)
        {

            var result = true;

            try
            {
                if (result)
                {
                    result = await _systemBoardControlManager.SetValveAsync(true).ConfigureAwait(true);
                }

                if (result)
                {
                    result = await _systemBoardControlManager.SetVacuumAsync(false).ConfigureAwait(true);
                }

                var results = await motorActions.Invoke().ConfigureAwait(false);

                result = result && results.All(res => res);

            }
            finally
            {
                result = await _systemBoardControlManager.SetValveAsync(false).ConfigureAwait(true) && result;
            }

            return result;
        }

        /// <summary>
        /// Motors that are already referenced are only parked. Otherwise both axes run their
        /// reference drive at once when the tray is centred and the vision box inactive. If not,
        /// the pipette references first, the user is prompted to centre the tray and retract the
        /// vision box, and the heating head follows. Parking and the IsReferenced flag follow the
        /// combined result.
        /// </summary>
        public async Task<bool> ReferenceMotorsAsync()
        {
            var isReferenced = await CheckIfReferencedAsync().ConfigureAwait(false);
            if (isReferenced)
            {
                await MoveMotorsToParkPositionAsync().ConfigureAwait(false);
                _motionControlStateHr550.IsReferenced = true;
                return true;
            }

            bool result;
            try
            {

                if (_systemBoardControlManager.SystemBoardState.TrayPosition == PridanexTrayPositionType.Center && _systemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.InactivePosition)
                {
                    await _loadingService.ShowLoadingScreenAsync("ReferencePipetteAndHeatingHeadInitializationMessage",
                        PridanexActionType.DeviceAction).ConfigureAwait(false);

                    var taskPipette = ReferenceRunPipetteAsync();
                    var taskHeatingHead = ReferenceRunHeatingHeadAsync();

                    await Task.WhenAll(new[] { taskPipette, taskHeatingHead }).ConfigureAwait(false);

                    result = taskPipette.Result && taskHeatingHead.Result;
                }
                else
                {
                  await _loadingService.ShowLoadingScreenAsync("ReferencePipetteInitializationMessage",
                        PridanexActionType.DeviceAction).ConfigureAwait(false);

                    bool pipetteReferenced = await ReferenceRunPipetteAsync().ConfigureAwait(false);

                    if (_systemBoardControlManager.SystemBoardState.TrayPosition != PridanexTrayPositionType.Center)
                    {
                        // The pipette goes to 20 mm before the user is asked to push the table to
                        // the centre, and the wait lasts until the system board reports the tray
                        // centred.
                        await MovePipetteToPositionAsync(20).ConfigureAwait(false);
                        await _loadingService.ShowLoadingScreenAsync("TableToCenterPushHintText",
                    PridanexActionType.UserAction).ConfigureAwait(false);
                        await
                            _systemBoardControlManager.WaitForTrayTableInCenterPositionAsync().ConfigureAwait(false);
                    }

                    if (_systemBoardControlManager.SystemBoardState.VisionBoxPosition != PridanexVisionBoxPositionType.InactivePosition)
                    {
                        await _loadingService.ShowLoadingScreenAsync("MoveInVisionBoxHintText",
                    PridanexActionType.UserAction).ConfigureAwait(false);
                        await
                            _systemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync().ConfigureAwait(false);
                    }

                    await _loadingService.ShowLoadingScreenAsync("ReferenceHeatingHeadInitializationMessage",
                        PridanexActionType.DeviceAction).ConfigureAwait(false);

                    bool heatingHeadReferenced = await ReferenceRunHeatingHeadAsync().ConfigureAwait(false);

                    result = pipetteReferenced && heatingHeadReferenced;
                }
            }
            finally
            {
                await _loadingService.HideLoadingScreenAsync().ConfigureAwait(false);
            }

            if (result)
            {
                await MoveMotorsToParkPositionAsync().ConfigureAwait(false);
            }
            _motionControlStateHr550.IsReferenced = result;

            return result;
        }

        /// <summary>
        /// Runs the board's reference drive for the heating head. A too-long limit-switch search
        /// shows a warning and returns false; any other board error propagates.
        /// </summary>
        public async Task<bool> ReferenceRunHeatingHeadAsync()
        {
            try
            {
                return
                      await
                          _motionControl.SendCommandMessageAsync<ExecuteReferenceDriveMessage>(
                              new ExecuteReferenceDriveMessage(MotorType.HeatingHead)).ConfigureAwait(false);
            }
            catch (MotionControlException exception)
            {
                if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_LS_MAX_DIST)
                {
                    _dialogService.ShowWarningViewModel("MotionControlErrorKey",
                        "MotionControlReferenceFailedUnknownReasonMessage");
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// The pipette counterpart, with the same handling of a too-long limit-switch search.
        /// </summary>
        public async Task<bool> ReferenceRunPipetteAsync()
        {
            try
            {
                return
                    await
                        _motionControl.SendCommandMessageAsync<ExecuteReferenceDriveMessage>(
                            new ExecuteReferenceDriveMessage(MotorType.Nozzle)).ConfigureAwait(false);
            }
            catch (MotionControlException exception)
            {
                if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_LS_MAX_DIST)
                {
                    _dialogService.ShowWarningViewModel("MotionControlErrorKey",
                        "MotionControlReferenceFailedUnknownReasonMessage");
                    return false;
                }
                throw;
            }
        }

       
        /// <summary>
        /// Records how far each motor now stands from its taught tray position, in raw steps, for
        /// the vision-box and clearance calculations. Worked: a pipette at 1,012,800 with its tray
        /// at 1,000,000 gives a delta of 12,800.
        /// </summary>
        public async Task<Tuple<int, int>> SetMotorPositionsAndDeltasAsync()
        {
            var currentSteps = await GetMotorPositionsAsync().ConfigureAwait(false);
            _pipetteDeltaComponent = currentSteps.Item1 - _pipetteTrayPosition;
            _heatingHeadDeltaComponent = currentSteps.Item2 - _heatingHeadTrayPosition;

            return Tuple.Create(_pipetteDeltaComponent, _heatingHeadDeltaComponent);
        }

        /// <summary>
        /// Replaces the null positions directly. Later millimetre conversions and absolute targets
        /// use the new values.
        /// </summary>
        public void SetNullPositions(int motorValueHeatingHead, int motorValuePipette)
        {
            _heatingHeadNullPosition = motorValueHeatingHead;
            _pipetteNullPosition = motorValuePipette;
        }

        /// <summary>
        /// Quick-stops both motors in parallel. A limit-switch stop is only logged; a timeout is
        /// logged and the whole stop is retried with no limit; other errors propagate.
        /// </summary>
        public async Task StopAllMotorsAsync()
        {
            try
            {
                await
                    Task.WhenAll(new[] { StopHeatingHeadMotorAsync(), StopPipetteMotorAsync() })
                        .ConfigureAwait(false);
            }
            catch (MotionControlException exception)
                when ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_STOPPED_BY_LS)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{nameof(MotionControlException)} with {nameof(exception.ErrorType)} =='{exception.ErrorType}' occurs in StopAllMotorsAsync method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
            }
            catch (TimeoutException exception)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{nameof(TimeoutException)} occurs in StopAllMotorsAsync method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
                await StopAllMotorsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The debug line is written on every call, but the connection is disposed only once, and
        /// only when called through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing PridanexMotionControlManagerHR550......");
            }
            if (!_disposed)
            {
                if (disposing)
                {
                    _motionControl.Dispose();
                }
                _disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Allows a heating-head start only with the tray centred and the vision box inactive. Each
        /// refusal offers Retry, which checks again recursively, or Cancel, which returns false.
        /// </summary>
        private async Task<bool> CheckHeatingHeadPermissionAsync()
        {
            if (_systemBoardControlManager.SystemBoardState.TrayPosition != PridanexTrayPositionType.Center)
            {
                if (
                    _dialogService.ShowConfirmationViewModel("TrayNotInCenterPositionTitleKey",
                        "TrayNotInCenterPositionMessageKey", "Retry",
                        "Cancel"))
                {
                    return await CheckHeatingHeadPermissionAsync().ConfigureAwait(true);
                }

                return false;
            }

            if (_systemBoardControlManager.SystemBoardState.VisionBoxPosition != PridanexVisionBoxPositionType.InactivePosition)
            {
                if (
                    _dialogService.ShowConfirmationViewModel("VisionBoxInActivePositionTitleKey",
                        "VisionBoxInActivePositionMessageKey", "Retry",
                        "Cancel"))
                {
                    return await CheckHeatingHeadPermissionAsync().ConfigureAwait(true);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Both axes must report referenced. A timeout or a null reply (a null reply makes the
        /// Referenced read throw) leads to a retry through LogExceptionAndRetryCheckReferencedAsync
        /// while the link is up, with no limit on retries.
        /// </summary>
        private async Task<bool> CheckIfReferencedAsync()
        {
            try
            {
                var isReferencedHeatingHead =
                    await _motionControl.SendMessageAsync<CheckReferencedMessage>(
                        new CheckReferencedMessage(MotorType.HeatingHead)).ConfigureAwait(false);

                var isReferencedPipette =
                   await _motionControl.SendMessageAsync<CheckReferencedMessage>(
                       new CheckReferencedMessage(MotorType.Nozzle)).ConfigureAwait(false);

                return isReferencedHeatingHead.Referenced && isReferencedPipette.Referenced;
            }
            catch (TimeoutException exception)
            {
                return
                    await
                        LogExceptionAndRetryCheckReferencedAsync(exception)
                            .ConfigureAwait(false);
            }
            catch (NullReferenceException exception)
            {
                return
                    await
                        LogExceptionAndRetryCheckReferencedAsync(exception)
                            .ConfigureAwait(false);
            }
        }

        private Task<bool> LogExceptionAndRetryCheckReferencedAsync(Exception exception)
        {
            // Returning false when disconnected is the only exit from the retry loop other than a
            // successful check.
            if (!_motionControl.Connected)
            {
                return Task.FromResult(false);
            }
            if (Logger.IsErrorEnabled)
            {
                Logger.Error("Error during get referenced state of motion control!", exception);
            }
            return CheckIfReferencedAsync();
        }

        private int GetGlobalContactDriveDistanceInMillimeter()
        {
            // Falls back to 10 mm when the HRSoft2 setting or its Common part is missing.
            var hrSoftSetting = _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            if (hrSoftSetting?.Common == null)
            {
                return 10;
            }

            return hrSoftSetting.Common.MotorContactDriveWayInMilimeter;
        }

        private void GetPositions()
        {
            _globalContactDriveDistanceInMillimeter = GetGlobalContactDriveDistanceInMillimeter();

            // Uses a fixed 25,600 steps per mm, so the default 10 mm gives 256,000 microsteps.
            _globalContactDrivePipetteInMicrostep = _globalContactDriveDistanceInMillimeter * 25600;
        }

        /// <summary>
        /// Replaces the field defaults only when the MotionControl setting has parameters;
        /// otherwise the defaults stay. Changing the pole pairs, gradients or microsteps here also
        /// changes both per-millimetre conversion factors.
        /// </summary>
        private void InitSettingsInfo()
        {
            if (_settingManager == null)
            {
                return;
            }

            var motionControlSetting =
                _settingManager?.GetSetting(SettingsKeys.NewMotionControl) as
                    Pridanex.HRSoft.Framework.Common.Common.Others.Settings.MotionControl.MotionControl;
            var settingsParameters = motionControlSetting?.Common?.Parameters;
            if (settingsParameters != null)
            {
                _pipetteSpeedMax = settingsParameters.PipetteSpeedMax;
                _heatingHeadSpeedMax = settingsParameters.HeatingHeadSpeedMax;
                _heatingHeadSpeedSlow = settingsParameters.HeatingHeadSpeedSlow;
                _pipetteSpeedSlow = settingsParameters.PipetteSpeedSlow;
                _pipetteSpeedVerySlow = settingsParameters.PipetteSpeedVerySlow;
                _pipetteParkPosition = settingsParameters.PipetteParkPosition;
                _heatingHeadPArkPosition = settingsParameters.HeatingHeadParkPosition;
                _heatingHeadMotorPolepairs = settingsParameters.HeatingHeadMotorPolepairs;
                _pipetteMotorPolepairs = settingsParameters.PipetteMotorPolepairs;
                _heatingHeadMotorAxisGradient = settingsParameters.HeatingHeadMotorAxisGradient;
                _pipetteMotorAxisGradient = settingsParameters.PipetteMotorAxisGradient;
                _stepResolution = settingsParameters.StepResolution;
                _maxPercentagePhase = settingsParameters.MaxPercentagePhase;
                _motorMicrosteps = settingsParameters.MotorMicrosteps;
                _accelerationPipette = settingsParameters.AccelerationPipette;
                _accelerationJerkPipette = settingsParameters.AccelerationJerkPipette;
                _decelerationPipette = settingsParameters.DecelerationPipette;
                _decelerationJerkPipette = settingsParameters.DecelerationJerkPipette;
                _quickStopDecelerationPipette = settingsParameters.QuickStopDecelerationPipette;
                _accelerationHeatingHead = settingsParameters.AccelerationHeatingHead;
                _accelerationJerkHeatingHead = settingsParameters.AccelerationJerkHeatingHead;
                _decelerationHeatingHead = settingsParameters.DecelerationHeatingHead;
                _decelerationJerkHeatingHead = settingsParameters.DecelerationJerkHeatingHead;
                _quickStopDecelerationHeatingHead = settingsParameters.QuickStopDecelerationHeatingHead;
            }

            var hrSoftSetting = _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            if (hrSoftSetting?.Common != null)
            {
                _printTemplateHeight = hrSoftSetting.Common.PrintStationHeightInMilimeter;
            }
        }

        /// <summary>
        /// An absolute step target larger than the pipette's current position counts as downward.
        /// Any other positioning mode returns false without querying the board.
        /// </summary>
        private async Task<bool> IsPipetteDownwardsAbsoluteMovementAsync(long value,
            PositioningMode pm = PositioningMode.Absolute, int motorNumber = PipetteMotorNumber)
        {
            if (pm == PositioningMode.Absolute)
            {
                var currentSteps = await GetMotorPositionsAsync().ConfigureAwait(false);
                var pipetteCurrentPosition = currentSteps.Item1;
                return value > pipetteCurrentPosition;
            }
            return false;
        }

        /// <summary>
        /// Only positive relative moves of the pipette motor count as downward.
        /// </summary>
        private bool IsPipetteDownwardsRelativeMovement(long value, PositioningMode pm = PositioningMode.Relative,
            int motorNumber = PipetteMotorNumber)
        {
            if (motorNumber != PipetteMotorNumber)
            {
                return false;
            }
            return pm == PositioningMode.Relative && value > 0;
        }

        /// <summary>
        /// Sets the mode, full speed and target, then starts the motor. The &amp;&amp; chain stops
        /// at the first false, and board errors are not caught here.
        /// </summary>
        private async Task<bool> MoveMotorAsync(int motorNumber, PositioningMode positioningType, int value)
        {
            if (await SetPositioningModeAsync(motorNumber, positioningType).ConfigureAwait(false) &&
                await SetMaxSpeedAsync(motorNumber).ConfigureAwait(false) &&
                await SetTargePositionAsync(motorNumber, value).ConfigureAwait(false))
            {
                return await StartMotorAsync(motorNumber).ConfigureAwait(false);
            }
            return false;
        }

        private async Task<bool> MoveMotorSecureAsync(int motorNumber, PositioningMode positioningType,
            int value)
        {
            // Only absolute heating-head moves are compared with the current position. A distance
            // of zero returns true without sending any command.
            if (motorNumber == HeatingHeadMotorNumber && positioningType == PositioningMode.Absolute)
            {
                var currentPositions = await GetMotorPositionsAsync().ConfigureAwait(false);
                var currentPositionHeadingHead = currentPositions.Item2;

                var positionDiff = Math.Abs(currentPositionHeadingHead - value);
                if (positionDiff == 0)
                {
                    return true;
                }
            }

            if (await SetPositioningModeAsync(motorNumber, positioningType).ConfigureAwait(false) &&
                await SetMaxSpeedAsync(motorNumber).ConfigureAwait(false) &&
                await SetTargePositionAsync(motorNumber, value).ConfigureAwait(false))
            {
                return await StartMotorSecureAsync(motorNumber).ConfigureAwait(false);
            }
            return false;
        }

        /// <summary>
        /// A too-long limit-switch search resends the whole slow move, with no retry limit. All
        /// other board errors are logged and rethrown, which is how the contact drives receive
        /// MotorSettingsNotReady.
        /// </summary>
        private async Task<bool> MoveMotorSlowAsync(int motorNumber, PositioningMode positioningType,
            int value)
        {
            try
            {
                if (await SetPositioningModeAsync(motorNumber, positioningType).ConfigureAwait(false) &&
                    await SetSlowSpeedAsync(motorNumber).ConfigureAwait(false) &&
                    await SetTargePositionAsync(motorNumber, value).ConfigureAwait(false))
                {
                    return await StartMotorAsync(motorNumber).ConfigureAwait(false);
                }
                return false;
            }
            catch (MotionControlException exception)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{nameof(MotionControlException)} with {nameof(exception.ErrorType)} =='{exception.ErrorType}' occurs in MoveMotorSlowAsync method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }

                if ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_LS_MAX_DIST)
                {
                    return await MoveMotorSlowAsync(motorNumber, positioningType, value).ConfigureAwait(false);
                }
                throw;
            }
        }

        /// <summary>
        /// Sends the pipette slow speed whatever motor number is passed, and starts through the
        /// error-handling path.
        /// </summary>
        private async Task<bool> MovePipetteMotorSlowAsync(int value, PositioningMode positioningMode = PositioningMode.Relative, int motorNumber = PipetteMotorNumber)
        {
            if (await SetPositioningModeAsync(motorNumber, positioningMode).ConfigureAwait(false) &&
                await SetPipetteSlowSpeedAsync(motorNumber).ConfigureAwait(false) &&
                await SetTargePositionAsync(motorNumber, value).ConfigureAwait(false))
            {
                return await StartMotorSecureAsync(motorNumber).ConfigureAwait(false);
            }
            return false;
        }

        private async Task<bool> MovePipetteMotorVerySlowAsync(int value, PositioningMode positioningMode = PositioningMode.Relative, int motorNumber = PipetteMotorNumber)
        {
            // The catch only rethrows, so board errors reach the caller unchanged.
            try
            {
                if (await SetPositioningModeAsync(motorNumber, positioningMode).ConfigureAwait(false) &&
                    await SetPipetteVerySlowSpeedAsync(motorNumber).ConfigureAwait(false) &&
                    await SetTargePositionAsync(motorNumber, value).ConfigureAwait(false))
                {
                    return await StartMotorAsync(motorNumber).ConfigureAwait(false);
                }
                return false;
            }
            catch (MotionControlException)
            {
                throw;
            }
        }

        private Task<bool> MovePipetteRelativeInMicrostepsAsync(int microsteps)
        {
            return MoveMotorAsync(PipetteMotorNumber, PositioningMode.Relative, microsteps);
        }

        /// <summary>
        /// The pre-move made before downward pipette moves: a relative move of the given steps
        /// (25,600 by default) at full speed, started through the error-handling path.
        /// </summary>
        private async Task<bool> PipetteDownwardsShortDistanceMovementAsync(int microsteps = _pipetteDownwardsSteps)
        {
            if (await SetPositioningModeAsync(PipetteMotorNumber, PositioningMode.Relative).ConfigureAwait(false) &&
                await SetMaxSpeedAsync(PipetteMotorNumber).ConfigureAwait(false) &&
                await SetTargePositionAsync(PipetteMotorNumber, microsteps).ConfigureAwait(false))
            {
                return
                    await StartMotorSecureAsync(PipetteMotorNumber).ConfigureAwait(false);
            }

            return false;
        }

        /// <summary>
        /// Sends one command to the heating head while holding its mutex. A start command first
        /// needs the tray and vision-box permission. If the mutex is not free within 2 s, or
        /// permission is refused, nothing is sent and false is returned.
        /// </summary>
        private async Task<bool> SendHeatingHeadMessageAsync(IMessage message)
        {
            var semaphorenOccupied = await _motorHeaterHeadMutex.WaitAsync(2000).ConfigureAwait(false);
            if (!semaphorenOccupied)
            {
                return false;
            }
            try
            {
                if (message is StartMotorMessage)
                {
                    if (!await CheckHeatingHeadPermissionAsync().ConfigureAwait(false))
                    {
                        return false;
                    }
                }

                return await _motionControl.SendCommandMessageAsync(message).ConfigureAwait(false);
            }
            finally
            {
                    _motorHeaterHeadMutex.Release();
            }
        }

        /// <summary>
        /// Sets the force sensor hard and enables it. The first catch fires only for exceptions
        /// that are both PridanexExecuteCommandException and MotionControlException; those and
        /// timeouts are logged and swallowed, and other exceptions propagate.
        /// </summary>
        private async Task SetForcesensorValuesAsync()
        {
            try
            {
                await _systemBoardControlManager.SetForcesensorHardAsync().ConfigureAwait(false);
                await _systemBoardControlManager.SetForceSensorAsync(true).ConfigureAwait(false);
            }
            catch (PridanexExecuteCommandException exception) when (exception is MotionControlException)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{nameof(PridanexExecuteCommandException)} occurs in SetForcesensorValuesAsync method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
            }
             catch (TimeoutException exception)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{nameof(TimeoutException)} occurs in SetForcesensorValuesAsync method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
            }
        }

        /// <summary>
        /// Any motor number other than 1 or 2 returns false without sending, which stops the
        /// caller's &amp;&amp; chain.
        /// </summary>
        private Task<bool> SetMaxSpeedAsync(int motorNumber)
        {
            uint speedMax;
            if (motorNumber == PipetteMotorNumber)
            {
                speedMax = _pipetteSpeedMax;
            }
            else if (motorNumber == HeatingHeadMotorNumber)
            {
                speedMax = _heatingHeadSpeedMax;
            }
            else
            {
                return Task.FromResult(false);
            }

            return
                _motionControl.SendCommandMessageAsync(new MaxSpeedMessage((MotorType)motorNumber, speedMax));
        }

        /// <summary>
        /// No motor-number check here: the pipette slow speed is sent to whatever motor number is
        /// passed.
        /// </summary>
        private Task<bool> SetPipetteSlowSpeedAsync(int motorNumber = PipetteMotorNumber)
        {
            return
                _motionControl.SendCommandMessageAsync(new MaxSpeedMessage((MotorType)motorNumber, _pipetteSpeedSlow));
        }

        private Task<bool> SetPipetteVerySlowSpeedAsync(int motorNumber = PipetteMotorNumber)
        {
            return
                _motionControl.SendCommandMessageAsync(new MaxSpeedMessage((MotorType)motorNumber, _pipetteSpeedVerySlow));
        }

        private Task<bool> SetPositioningModeAsync(int motorNumber, PositioningMode positioningMode)
        {
            return
                _motionControl.SendCommandMessageAsync(new PositioningModeMessage((MotorType)motorNumber,
                     positioningMode));
        }

        private Task<bool> SetSlowSpeedAsync(int motorNumber)
        {
            uint speedSlow;
            if (motorNumber == PipetteMotorNumber)
            {
                speedSlow = _pipetteSpeedSlow;
            }
            else if (motorNumber == HeatingHeadMotorNumber)
            {
                speedSlow = _heatingHeadSpeedSlow;
            }
            else
            {
                return Task.FromResult(false);
            }
             return
                _motionControl.SendCommandMessageAsync(new MaxSpeedMessage((MotorType)motorNumber, speedSlow));
        }

        /// <summary>
        /// The value is an absolute step position or a relative step count, depending on the
        /// positioning mode sent just before it.
        /// </summary>
        private Task<bool> SetTargePositionAsync(int motorNumber, int value)
        {
            return
                _motionControl.SendCommandMessageAsync(new TargetPositonMessage((MotorType)motorNumber, value));
        }

        /// <summary>
        /// Marks the motor active only while its start command is awaited, and clears the flag in
        /// finally even when an error occurs. MoveMotorsToParkPositionAsync reads these flags to
        /// decide which motors to stop first.
        /// </summary>
        private async Task<bool> StartMotorAsync(int motorNumber, StartMotorMessage startMotor = null)
        {
            if (motorNumber == HeatingHeadMotorNumber)
            {
                _motionControlStateHr550.IsHeatingHeadMotorActive = true;
            }
            else if (motorNumber == PipetteMotorNumber)
            {
                _motionControlStateHr550.IsPipetteMotorActive = true;
            }

            try
            {
                if (startMotor == null)
                {
                    return
                        await
                            _motionControl.SendCommandMessageAsync(new StartMotorMessage((MotorType)motorNumber))
                                .ConfigureAwait(false);
                }
                return await _motionControl.SendCommandMessageAsync(startMotor).ConfigureAwait(false);
            }
            finally
            {
                if (motorNumber == HeatingHeadMotorNumber)
                {
                    _motionControlStateHr550.IsHeatingHeadMotorActive = false;
                }
                else if (motorNumber == PipetteMotorNumber)
                {
                    _motionControlStateHr550.IsPipetteMotorActive = false;
                }
            }
        }

        /// <summary>
        /// Adds the absolute component offset to a step position. Worked: 1,000,000 with an offset
        /// of −12,800 gives 1,012,800.
        /// </summary>
        public int TakePositionWithDeltaComponent(int actualPosition)
        {
            return actualPosition + Math.Abs(_pipetteDeltaComponent);
        }

        /// <summary>
        /// Handles board errors at start. MotorSettingsNotReady and ERR_MOVE_NOT_RELEASED show a
        /// dialog and retry if it is confirmed. Limit-switch stops return false, busy asks whether
        /// to retry, and a board still initialising is retried at once without limit. Both switches
        /// active shows a warning, and a timeout returns false.
        /// </summary>
        private async Task<bool> StartMotorSecureAsync(int motorNumber)
        {
            try
            {
                return await StartMotorAsync(motorNumber).ConfigureAwait(false);
            }
            catch (MotionControlException exception)
            {
                switch ((PironexErrorType)exception.ErrorType)
                {
                    case PironexErrorType.MotorSettingsNotReady:
                    case PironexErrorType.ERR_MOVE_NOT_RELEASED:
                        {
                            if (
                                _dialogService.ShowConfirmationViewModel("MotionControlMotorDisabledTitleKey",
                                    "MotionControlMotorDisabledMessageKey", "", ""))
                            {
                                return await StartMotorSecureAsync(motorNumber).ConfigureAwait(false);
                            }
                            return false;
                        }
                    case PironexErrorType.LimitSwitchAlreadyActive:
                    case PironexErrorType.ERR_MOVE_STOPPED_BY_LS:
                        {
                            return false;
                        }

                    case PironexErrorType.ERR_MOTOR_BUSY:
                        {
                            if (
                                _dialogService.ShowConfirmationViewModel("MotionControlMotorIsBusyTitleKey",
                                    "MotionControlMotorIsBusyMessageKey", "RetryButtonText", ""))
                            {
                                return await StartMotorSecureAsync(motorNumber).ConfigureAwait(false);
                            }

                            return false;
                        }
                    case PironexErrorType.ERR_XMOS_IN_INIT:
                        {
                            return await StartMotorSecureAsync(motorNumber).ConfigureAwait(false);
                        }
                    case PironexErrorType.ERR_MOVE_LS_BOTH_ACTIVE:
                        {
                            _dialogService.ShowWarningViewModel("MotionControlErrorKey",
                                "MotionControlBothLsActiveErrorMessage");
                            return false;
                        }
                    // A too-long limit-switch search starts a full reference run, unless one is
                    // already running, in which case false is returned. After the run, the
                    // original exception is still rethrown, as it is for every error type not
                    // listed here.
                    case PironexErrorType.ERR_MOVE_LS_MAX_DIST:
                        {
                            var semaphorenOccupied = await _referenceMutex.WaitAsync(0).ConfigureAwait(false);
                            if (!semaphorenOccupied)
                            {
                                return false;
                            }
                            try
                            {
                                await ReferenceMotorsAsync().ConfigureAwait(false);
                            }
                            finally
                            {
                               _referenceMutex.Release();
                            }
                            break;
                        }
                }
                throw;
            }
            catch (TimeoutException exception)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{nameof(TimeoutException)} occurs in StartMotorSecureAsync method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
                return false;
            }
        }

        /// <summary>
        /// Sends a quick stop. A limit-switch stop error returns false instead of throwing; other
        /// errors propagate.
        /// </summary>
        private async Task<bool> StopHeatingHeadMotorAsync()
        {
            try
            {
                return
                await _motionControl.SendCommandMessageAsync(new StopMotorMessage(MotorType.HeatingHead, StopMode.QuickStop)).ConfigureAwait(false);
            }
            catch (MotionControlException exception) when ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_STOPPED_BY_LS)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{nameof(MotionControlException)} with {nameof(exception.ErrorType)}=='{exception.ErrorType}' occurs in {nameof(StopHeatingHeadMotorAsync)} method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
                return false;
            }
        }

        /// <summary>
        /// The pipette counterpart of StopHeatingHeadMotorAsync, with the same handling of a
        /// limit-switch stop error.
        /// </summary>
        private async Task<bool> StopPipetteMotorAsync()
        {
            try
            {
                return
                await _motionControl.SendCommandMessageAsync(new StopMotorMessage(MotorType.Nozzle, StopMode.QuickStop)).ConfigureAwait(false);
            }
            catch (MotionControlException exception) when ((PironexErrorType)exception.ErrorType == PironexErrorType.ERR_MOVE_STOPPED_BY_LS)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{nameof(MotionControlException)} with {nameof(exception.ErrorType)}=='{exception.ErrorType}' occurs in {nameof(StopPipetteMotorAsync)} method of {nameof(PridanexMotionControlManagerHR550)}.", exception);
                }
                return false;
            }
        }
    }
}
