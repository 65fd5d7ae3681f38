/*
 * Runs a desoldering workflow, and a separate soldering run, on one machine. It does this by
 * driving a desolder state machine loaded from an embedded XML resource, a system board manager
 * and a motion control manager. Each state change in the state machine runs one hardware step and
 * then confirms an action, which moves the workflow on or aborts it. While a run is active, solder
 * step and time stamp messages from the system board are registered as callbacks; solder steps
 * trigger further workflow actions. Temperature events from the event aggregator switch fume
 * extraction and, when desoldering, confirm the pipette move. One shared cancellation token source
 * is created before a run and checked between most steps.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.TemperatureEvents;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents;
using Pridanex.HRSoft.Framework.UI.Data.Events;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using log4net;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    /// <summary>
    /// Derives from the framework SolderManager and handles active profile, sensor and setting
    /// events once the constructor has subscribed it to the event aggregator.
    /// </summary>
    internal class SolderManagerHr550 : Framework.Common.HRSoftControl.SolderManager, ISolderManager, IDisposable, IEventHandler<
        PridanexActiveProfileChangedEvent>,
        IEventHandler<TemperatureControlSensorChangedEvent>, IEventHandler<PridanexSettingChangedEvent>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexMotionControlManager _motionControlManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly IPridanexSettingManager _settingManager;
        /// <summary>
        /// Set by profile-changed events, SetProfile and PrepareForDesolderProcess; while it is
        /// null, temperature events are ignored.
        /// </summary>
        private IPridanexProfileEntity _activeProfile;
        /// <summary>
        /// Holds the result of the MovePipetteToContact confirm, so a rejected confirm is retried
        /// on the next temperature reading; reset when a soldering or desoldering run starts and by
        /// StopSolderAsync.
        /// </summary>
        private bool _alreadyMovedPipetteDown;
        /// <summary>
        /// True only while the latest solder step reported by the board is Cooling, because every
        /// step message clears it first; FinishDesolder reads it.
        /// </summary>
        private bool _coolingActiv;
        private bool _disposed;
        /// <summary>
        /// The 120 default is replaced in the constructor by the threshold reported by the system
        /// board.
        /// </summary>
        private readonly int _fumeExtractionThreshold = 120;
        /// <summary>
        /// Latched when the temperature reaches the threshold while extraction is connected;
        /// extraction is switched off again only while this latch is set.
        /// </summary>
        private bool _isAutomaticFumeExtractionActive;
        /// <summary>
        /// True after StartSolderAsync and false after StartDesolderProcessAsync; it decides which
        /// branch SystemBoardSolderInfoChanged takes and blocks the pipette confirm during
        /// soldering.
        /// </summary>
        private bool _isSolderingProcess = false;
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Millimetres above the profile's heater head position at which the pipette stops before
        /// the contact move; 15 unless the settings file or a setting-changed event supplies a
        /// value.
        /// </summary>
        private int _contactMovementDistance = 15;
        /// <summary>
        /// Replaced by PrepareForDesolderProcess and SetCancelationToken and cancelled by
        /// StopDesolder; once cancelled, every later token check throws until a new source is
        /// created.
        /// </summary>
        private CancellationTokenSource _solderingCancellationTokenSource;
        private PridanexSolderStateType _solderState;

        public event EventHandler<PridanexSolderStateChangedEventArgs> SolderStateChanged;

        public event EventHandler<PridanexSolderTimeStampEventArgs> SolderTimeStampChanged;

        protected DesolderStateMachine DesolderStateMachine { get; } = new DesolderStateMachine();

        /// <summary>
        /// True only while the current state is a DesolderState whose name is none of the six idle,
        /// load or abort states listed.
        /// </summary>
        public bool IsDesolderingInProgress
        {
            get
            {
                // Any other state type gives null here, so the property is false.
                var currentWorkflowState = DesolderStateMachine.CurrentWorkflowState as DesolderState;
                return currentWorkflowState != null
                       && !currentWorkflowState.Name.Equals(DesolderStateType.UnLoad)
                       && !currentWorkflowState.Name.Equals(DesolderStateType.ErrorExecuted)
                       && !currentWorkflowState.Name.Equals(DesolderStateType.DesolderAbort)
                       && !currentWorkflowState.Name.Equals(DesolderStateType.PreStop)
                       && !currentWorkflowState.Name.Equals(DesolderStateType.Load)
                       && !currentWorkflowState.Name.Equals(DesolderStateType.AbortFinished);
            }
        }

        public bool IsSolderingActive { get; private set; }

        public bool IsSolderingInProgress { get; private set; }

        /// <summary>
        /// Written only by SolderStepChanged from board messages, not by the workflow state
        /// machine.
        /// </summary>
        public PridanexSolderStateType SolderState { get; private set; }

        /// <summary>
        /// Loads the workflow and attaches its state-change handler first; then it stores the
        /// services, subscribes to events and reads the fume threshold and the contact distance.
        /// </summary>
        public SolderManagerHr550(IPridanexSystemBoardControlManager systemBoardControlManager,
            IPridanexMotionControlManager motionControlManager, IEventAggregator eventAggregator,
            ILocalizationService localizationService, IPridanexSettingManager settingManager)
        {
            LoadWorkflow();
            SetMembers();
            _systemBoardControlManager = systemBoardControlManager;
            _motionControlManager = motionControlManager;
            _settingManager = settingManager;
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            _localizationService = localizationService;
            _fumeExtractionThreshold = _systemBoardControlManager.FumeExctractionThreshold;
            InitContactMovementDistance();
        }

        /// <summary>
        /// Only the distance setting is handled; other keys and a null event are ignored.
        /// </summary>
        public void HandleEvent(PridanexSettingChangedEvent @event)
        {
            if (@event == null)
            {
                return;
            }

            if (@event.Key == "Distance2ReduceZVelocityChangedKey")
            {
                _contactMovementDistance = (int)@event.Value;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A null event clears the profile, which turns off temperature handling.
        /// </summary>
        public void HandleEvent(PridanexActiveProfileChangedEvent @event)
        {
            _activeProfile = @event?.Profile;
        }

        /// <summary>
        /// Reads the sensor that the active profile selects; fume extraction is started without
        /// being awaited, so this handler returns before the board call finishes.
        /// </summary>
        public void HandleEvent(TemperatureControlSensorChangedEvent @event)
        {
            if (_activeProfile == null)
            {
                return;
            }

            var temperature = @event.GetSensorTemperature(_activeProfile.Sensor);
            ControlFumeExtractionAsync(temperature);
            // Desoldering only, once per run, and only for a real reading: with TempraturePipette
            // 180, a reading of 179.5 does nothing and 180.0 confirms the move.
            if (!_isSolderingProcess && !_alreadyMovedPipetteDown && !float.IsNaN(temperature)
                && temperature >= _activeProfile.TempraturePipette)
            {
                _alreadyMovedPipetteDown =
                    DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.MovePipetteToContact);
            }
        }

        /// <summary>
        /// The token source is replaced before the null check, so a call that returns false still
        /// discards the earlier token. Confirming Solder starts the workflow; false means no
        /// profile or a rejected confirm.
        /// </summary>
        public bool PrepareForDesolderProcess(IPridanexProfileEntity pridanexProfile, bool useForDesolder)
        {
            _solderingCancellationTokenSource = new CancellationTokenSource();
            _activeProfile = pridanexProfile;
            if (pridanexProfile == null)
            {
                return false;
            }

            if (!DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.Solder))
                return false;
            return true;
        }

        public void SetProfile(IPridanexProfileEntity profile)
        {
            _activeProfile = profile;
        }

        /// <summary>
        /// The previous source is dropped without being cancelled.
        /// </summary>
        public void SetCancelationToken()
        {
            _solderingCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// The profile is written with false here, while the desoldering path writes it with true.
        /// The board start runs only if the write succeeded, and the progress flags are set only on
        /// success.
        /// </summary>
        public async Task<bool> StartSolderAsync()
        {
            _isSolderingProcess = true;
            var result = await _systemBoardControlManager.WriteProfileToSystemBoardAsync(_activeProfile, false)
                .ConfigureAwait(false);
            _alreadyMovedPipetteDown = false;
            result = result && await _systemBoardControlManager.StartSolderAsync().ConfigureAwait(false);
            if (result)
            {
                IsSolderingInProgress = true;
                IsSolderingActive = true;
            }

            // The 2 s wait and the callback registration happen whatever the result, so step and
            // time stamp callbacks are attached only after this pause.
            await Task.Delay(2000).ConfigureAwait(false);
            await _systemBoardControlManager
                .RegisterStateEventAsync(typeof(SolderStepStateEventMessage), SolderStepChanged, true)
                .ConfigureAwait(false);
            await _systemBoardControlManager.RegisterStateEventAsync(typeof(SolderTimeStampStateEventMessage),
                    SolderTimeStampChangedCallback, true)
                .ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// The board stop is not awaited; ConfigureAwait alone does not wait for it. Cancelling
        /// after the AbortDesolder confirm makes the pending workflow step throw at its next token
        /// check.
        /// </summary>
        public bool StopDesolder()
        {
            _systemBoardControlManager.StopSolderAsync().ConfigureAwait(false);
            IsSolderingActive = false;
            var result = DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.AbortDesolder);
            _solderingCancellationTokenSource?.Cancel();
            return result;
        }

        public async Task<bool> StopSolderAsync()
        {
            _alreadyMovedPipetteDown = false;
            IsSolderingActive = false;
            return await StopSolderAndDesolderAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The debug message is logged on every call, because it comes before the _disposed check;
        /// the stop and unregister calls are started without being awaited.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing solder manager HR550 ......");
            }

            if (!_disposed)
            {
                if (disposing)
                {
                    StopDesolderProcessAsync();
                    _systemBoardControlManager
                        .RegisterStateEventAsync(typeof(SolderStepStateEventMessage), SolderStepChanged, false);
                    _systemBoardControlManager.RegisterStateEventAsync(typeof(SolderTimeStampStateEventMessage),
                        SolderTimeStampChangedCallback, false);
                    DesolderStateMachine.ActualWorkflowStateChanged -= DesolderStateMachineActualWorkflowStateChanged;
                    _eventAggregator.Unsubscribe(this);
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Objects of any other type are ignored.
        /// </summary>
        private void SolderTimeStampChangedCallback(object obj)
        {
            if (obj is SolderTimeStampStateEventMessage result)
            {
                SolderTimeStampChanged?.Invoke(this, new PridanexSolderTimeStampEventArgs(result.Time));
            }
        }

        /// <summary>
        /// Registered only for SolderStepStateEventMessage; the step is stored in SolderState
        /// before SystemBoardSolderInfoChanged reacts to it.
        /// </summary>
        private void SolderStepChanged(object obj)
        {
            var msg = obj as SolderStepStateEventMessage;
            SolderState = msg.SolderStep;
            SystemBoardSolderInfoChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks the tray first and then the vision box. For each one out of position, it
        /// publishes a warning to the UI thread and waits until the part is in place; the wait can
        /// be cancelled only when a token source exists.
        /// </summary>
        private async Task CheckSwitchesAsync()
        {
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            if (_systemBoardControlManager.SystemBoardState.TrayPosition
                != PridanexTrayPositionType.Center)
            {
                _eventAggregator.Publish(
                    new WorkflowProcessInformationEvent(
                        _localizationService.GetStringByKey("MoveTableToMiddleHintText"),
                        PridanexWorkFlowStepNotificationType.Warning), PublicationThread.UIThread);
                if (_solderingCancellationTokenSource == null)
                {
                    await _systemBoardControlManager.WaitForTrayTableInCenterPositionAsync().ConfigureAwait(false);
                }
                else
                {
                    await _systemBoardControlManager.WaitForTrayTableInCenterPositionAsync(
                        _solderingCancellationTokenSource.Token).ConfigureAwait(false);
                }
                
            }

            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            if (_systemBoardControlManager.SystemBoardState.VisionBoxPosition
                != PridanexVisionBoxPositionType.InactivePosition)
            {
                _eventAggregator.Publish(
                    new WorkflowProcessInformationEvent(
                        _localizationService.GetStringByKey("MoveInVisionBoxHintText"),
                        PridanexWorkFlowStepNotificationType.Warning), PublicationThread.UIThread);
                if (_solderingCancellationTokenSource == null)
                {
                    await _systemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync().ConfigureAwait(false);
                }
                else
                {
                    await _systemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync(
                        _solderingCancellationTokenSource.Token).ConfigureAwait(false);
                }
                
            }
        }

        /// <summary>
        /// The move is started before the second token check, so a cancel at that point throws
        /// without awaiting the move already under way.
        /// </summary>
        private async Task<bool> DesolderingHeatingHeadToParkPositionAsync()
        {
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            var moveTask = _motionControlManager.MoveHeatingHeadToParkPositionAsync().ConfigureAwait(false);
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            return await moveTask;
        }

        /// <summary>
        /// Publishes the cooling hint and then raises the pipette above the tray.
        /// </summary>
        private async Task<bool> DesolderingMovePipetteUpAsync()
        {
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            _eventAggregator.Publish(
                new WorkflowProcessInformationEvent(
                    _localizationService.GetStringByKey("DesolderStartCollerHintText"),
                    PridanexWorkFlowStepNotificationType.Information), PublicationThread.UIThread);
            return await _motionControlManager.MovePipetteToAboveTrayPositionAsync().ConfigureAwait(false);
        }     

        /// <summary>
        /// Moves to contact position minus _contactMovementDistance, then makes the contact move.
        /// For example, head position 200 and distance 15 give a first target of 185.
        /// </summary>
        private async Task<bool> DesolderingMoveToContactAsync()
        {
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            var contactPosition =
                (int) _activeProfile.HeaterHeadPosition;
            var result = await _motionControlManager.MovePipetteToPositionAsync(contactPosition - _contactMovementDistance)
                .ConfigureAwait(false);
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            if (result)
            {
                result =await _motionControlManager.MovePipetteToContactAsync().ConfigureAwait(false);
            }
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            // Vacuum is switched on even when a move returned false; the result is true only if
            // both moves succeeded and ExecuteDesolder was accepted.
            await _systemBoardControlManager.SetVacuumAsync(true).ConfigureAwait(false);
            return result && DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.ExecuteDesolder);
        }

        /// <summary>
        /// Each workflow state runs its step here and then confirms ExecuteDesolder on success or
        /// AbortForError on failure. OperationCanceledException and InvalidDataException are caught. After a cancel, the
        /// catch confirms ExecuteDesolder, and because state stays false, AbortForError is
        /// confirmed as well.
        /// </summary>
        private async void DesolderStateMachineActualWorkflowStateChanged(object sender,
            WorkflowStateChangedEventArgs e)
        {
            var currentState = e.ToState as DesolderState;
            // Skips states whose name is not a DesolderStateType, so the cast below only sees
            // desolder names.
            if (currentState?.Name is DesolderStateType)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Solder work flow HR550 state is changed from '{e.FromState}' to '{e.ToState}'");
                }

                // States not listed in the switch, such as UnLoad, keep false, so AbortForError is
                // confirmed after them.
                var state = false;
                try
                {
                    switch ((DesolderStateType) currentState.Name)
                    {
                        // AbortDown and Solder only check the token; the other listed states await
                        // one hardware step.
                        case DesolderStateType.Eject:
                            state = await PreparingForDesolderAsync().ConfigureAwait(false);
                            break;
                        case DesolderStateType.Clamp:
                            state = await StartDesolderProcessAsync().ConfigureAwait(false);
                            break;
                        case DesolderStateType.AbortDown:
                            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
                            state = true;
                            break;
                        case DesolderStateType.AbortDownFinished:
                            state = await DesolderingMoveToContactAsync().ConfigureAwait(false);
                            break;
                        case DesolderStateType.Solder:
                            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
                            state = true;
                            break;
                        case DesolderStateType.ExecutionFinished:
                            state = await DesolderingMovePipetteUpAsync().ConfigureAwait(false);
                            break;
                        case DesolderStateType.Unclamp:
                            state = await DesolderingHeatingHeadToParkPositionAsync().ConfigureAwait(false);
                            break;
                        case DesolderStateType.Load:
                            state = FinishDesolder();
                            break;
                        case DesolderStateType.PreStop:
                            await StopDesolderProcessAsync().ConfigureAwait(false);
                            state = true;
                            break;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    if (Logger.IsWarnEnabled)
                    {
                        Logger.Warn("OperationCanceledException occurs in DesolderStateMachineActualWorkflowStateChanged.",
                            ex);
                    }
                    DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.ExecuteDesolder);
                }
                catch (InvalidDataException ex)
                {
                    if (Logger.IsWarnEnabled)
                    {
                        Logger.Warn("InvalidDataException occurs in DesolderStateMachineActualWorkflowStateChanged.",
                            ex);
                    }
                }

                // Logged after every state, with whatever flag the step left.
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Desolder process is successfully finished:'{state}'");
                }

                // Because the handler is async void, the state machine gets control back at the
                // first await; this confirm is what moves the workflow to its next state.
                DesolderStateMachine.ConfirmWorkflowAction(
                    state ? DesolderActionType.ExecuteDesolder : DesolderActionType.AbortForError);
                // Reports the board's solder step, not the workflow state.
                OnSolderStateChanged();
            }
        }

        /// <summary>
        /// Confirms AbortDesolder when the last board step was not Cooling, then shows the finished
        /// hint. It always returns true, so the caller also confirms ExecuteDesolder.
        /// </summary>
        private bool FinishDesolder()
        {
            if (!_coolingActiv)
            {
                DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.AbortDesolder);
            }

            _eventAggregator.Publish(
                new WorkflowProcessInformationEvent(
                    _localizationService.GetStringByKey("DesolderFinishedHintText"),
                    PridanexWorkFlowStepNotificationType.Information), PublicationThread.UIThread);
            return true;
        }

        private void LoadWorkflow()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Loading the solder state machine HR550......");
            }

            // If the resource is missing, nothing is loaded and no error is raised.
            using (var stream = GetType().Module.Assembly.GetManifestResourceStream(
                "Pridanex.HRSoft.HR550.HRSoftControl.Data.StateMachineDefinitionDesolder.xml"))
            {
                if (stream != null)
                {
                    DesolderStateMachine.LoadWorkflowStatesFromResourceStream(stream);
                    stream.Close();
                }
            }
        }

        private void OnSolderStateChanged()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Solder state is changed to :'{SolderState}'");
            }

            SolderStateChanged?.Invoke(this, new PridanexSolderStateChangedEventArgs(SolderState));
        }

        /// <summary>
        /// Throws InvalidDataException without a profile, and the state handler catches that and
        /// confirms AbortForError. Returns false only when the profile write fails.
        /// </summary>
        private async Task<bool> PreparingForDesolderAsync()
        {
            // Order: profile write, tray and vision box check, pipette to position 0, then the
            // secure heating head move. The move results are not checked.
            if (_activeProfile == null)
            {
                throw new InvalidDataException("No profile for desoldering selected!");
            }

            OnSolderStateChanged();
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            if (await _systemBoardControlManager.WriteProfileToSystemBoardAsync(_activeProfile, true).ConfigureAwait(false))
            {
                _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
                await CheckSwitchesAsync().ConfigureAwait(false);
                _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
                await _motionControlManager.MovePipetteToPositionAsync(0).ConfigureAwait(false);
                _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
                await _motionControlManager
                    .MoveHeatingHeadSecureToPositionAsync(_activeProfile.HeaterHeadPosition)
                    .ConfigureAwait(false);
                return true;
            }
            return false;
        }

        private void SetMembers()
        {
            DesolderStateMachine.ActualWorkflowStateChanged += DesolderStateMachineActualWorkflowStateChanged;
        }

        /// <summary>
        /// Hands the park move to PutDownComponentAsync as a callback, with false as its flag.
        /// </summary>
        private async Task SolderProcessMoveUpAsync()
        {
            await this._motionControlManager.PutDownComponentAsync(() => _motionControlManager.MoveHeatingHeadToParkPositionAsync(), false)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Used when soldering reaches the Desolder step. It unregisters only the step callback, so
        /// the time stamp callback stays registered.
        /// </summary>
        private async Task SolderProcessStopAsync()
        {
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            await _systemBoardControlManager.StopSolderAsync().ConfigureAwait(false);
            IsSolderingActive = false;
            IsSolderingInProgress = false;
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            await _systemBoardControlManager
                .RegisterStateEventAsync(typeof(SolderStepStateEventMessage), SolderStepChanged, false)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Clears both run flags so that temperature and step events take the desoldering branches.
        /// IsSolderingActive is set even if the board start failed; the step callback is registered
        /// 1.1 s after the time stamp callback.
        /// </summary>
        private async Task<bool> StartDesolderProcessAsync()
        {
            _isSolderingProcess = false;
            _alreadyMovedPipetteDown = false;
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            var result = await _systemBoardControlManager.StartSolderAsync().ConfigureAwait(false);
            IsSolderingActive = true;
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            await _systemBoardControlManager
                .RegisterStateEventAsync(typeof(SolderTimeStampStateEventMessage), SolderTimeStampChangedCallback, true)
                .ConfigureAwait(false);
            await Task.Delay(1100).ConfigureAwait(false);
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            await _systemBoardControlManager
                .RegisterStateEventAsync(typeof(SolderStepStateEventMessage), SolderStepChanged, true)
                .ConfigureAwait(false);
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            _eventAggregator.Publish(
                new WorkflowProcessInformationEvent(
                    _localizationService.GetStringByKey("DesolderingInProgressHintText"),
                    PridanexWorkFlowStepNotificationType.Information), PublicationThread.UIThread);
            return result;
        }

        /// <summary>
        /// Runs for PreStop and from Dispose; PreStop ignores its result and sets true itself.
        /// </summary>
        private async Task<bool> StopDesolderProcessAsync()
        {
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            var result = await StopSolderAndDesolderAsync().ConfigureAwait(false);
            IsSolderingActive = false;
            return result && DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.ExecuteDesolder);
        }

        /// <summary>
        /// Shared by StopSolderAsync and StopDesolderProcessAsync. If the token is already
        /// cancelled, this throws OperationCanceledException before the board is told to stop.
        /// </summary>
        private async Task<bool> StopSolderAndDesolderAsync()
        {
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            var result = await _systemBoardControlManager.StopSolderAsync().ConfigureAwait(false);
            IsSolderingActive = false;
            OnSolderStateChanged();
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            await _systemBoardControlManager
                .RegisterStateEventAsync(typeof(SolderTimeStampStateEventMessage), SolderTimeStampChangedCallback, false)
                .ConfigureAwait(false);
            _solderingCancellationTokenSource?.Token.ThrowIfCancellationRequested();
            await _systemBoardControlManager
                .RegisterStateEventAsync(typeof(SolderStepStateEventMessage), SolderStepChanged, false)
                .ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// On Desolder, a soldering run is stopped; while desoldering, AbortDesolder is confirmed
        /// unless the workflow is still in Eject or Clamp. On Cooling, soldering parks the head and
        /// desoldering confirms MotorControl. Other steps only refresh listeners.
        /// </summary>
        private async void SystemBoardSolderInfoChanged(object sender, EventArgs e)
        {
            // Cleared on every step, so it stays true only while Cooling is the latest step.
            _coolingActiv = false;
            switch (SolderState)
            {
                case PridanexSolderStateType.Desolder:
                    if (_isSolderingProcess)
                    {
                        await SolderProcessStopAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        if ((DesolderStateType)DesolderStateMachine.CurrentWorkflowState.Name
                            != DesolderStateType.Eject &&
                            (DesolderStateType)DesolderStateMachine.CurrentWorkflowState.Name
                            != DesolderStateType.Clamp)
                        {
                            DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.AbortDesolder);
                        }
                    }
                    break;
                case PridanexSolderStateType.Cooling:
                    _coolingActiv = true;
                    if (_isSolderingProcess)
                    {
                        await SolderProcessMoveUpAsync().ConfigureAwait(false);
                        IsSolderingInProgress = false;
                    }
                    else
                    {
                        DesolderStateMachine.ConfirmWorkflowAction(DesolderActionType.MotorControl);
                    }
                    break;
            }

            OnSolderStateChanged();
        }

        /// <summary>
        /// Without system board settings or the ReduceZVelocity section, the default of 15 is kept.
        /// </summary>
        private void InitContactMovementDistance()
        {
            Framework.Common.Common.Others.Settings.SystemBoard.SystemBoard systemBoardSettings = 
                this._settingManager?.GetSetting(SettingsKeys.SystemBoard) as Framework.Common.Common.Others.Settings.SystemBoard.SystemBoard;
            if (systemBoardSettings?.Common?.ReduceZVelocity == null)
            {
                return;
            }
            _contactMovementDistance = systemBoardSettings.Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter;
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Distance to reduce velocity from settings file is '{_contactMovementDistance}'mm");
            }
        }

        /// <summary>
        /// Has no hysteresis. With a threshold of 120, a reading of 125 latches automatic mode if
        /// extraction is connected and switches it on unless it is already active; a later 119
        /// clears the latch and switches off extraction if it is active, even if it was already on
        /// before.
        /// </summary>
        private async Task ControlFumeExtractionAsync(float temperature)
        {
            if (temperature >= _fumeExtractionThreshold)
            {
                if (!_isAutomaticFumeExtractionActive)
                {
                    if (_systemBoardControlManager.SystemBoardState.IsSmokeExtractionConnected)
                    {
                        _isAutomaticFumeExtractionActive = true;
                        if (!_systemBoardControlManager.SystemBoardState.IsSmokeExtractionActive)
                        {
                            await _systemBoardControlManager.ActivateFumeExtractionAsync(true).ConfigureAwait(false);
                        }
                    }
                }

                return;
            }

            if (!_isAutomaticFumeExtractionActive)
            {
                return;
            }

            _isAutomaticFumeExtractionActive = false;
            if (_systemBoardControlManager.SystemBoardState.IsSmokeExtractionActive)
            {
                await _systemBoardControlManager.ActivateFumeExtractionAsync(false);
            }
        }
    }
}
