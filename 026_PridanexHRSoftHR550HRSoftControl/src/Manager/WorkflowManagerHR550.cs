/*
 * Drives the HR550 rework workflow through a state machine. Each workflow step has a bool flag and
 * a ReworkCondition whose check handler reports that flag, profile settings, or hardware state.
 * Step methods set the flag and call RecheckCondition so the state machine re-reads it. The
 * constructor stores its dependencies, subscribes to setting-changed events and runs its setup
 * calls. InitializeWorkflowAsync attaches the solder and system board events once. One
 * CancellationTokenSource is shared by the step methods and cancelled by CancelReworkAsync.
 * Dispose detaches the state machine handlers and removes the conditions.
 */
namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    using Pridanex.HRSoft.Framework.Common.HRSoftControl;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
    using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

    using System.Threading;
    using System.Threading.Tasks;
    using Framework.Common.Interfaces.Events;
    using Framework.Common.Common.Events;
    using Framework.Common.HRSoftControl.StateMachine;
    using Framework.Common.Interfaces.Entities;
    using Framework.Common.Interfaces.Manager;
    using Framework.Common.Interfaces.Services;
    using Framework.Common.Utils;
    using Framework.UI.Data.Prism.Helper;
    using Framework.UI.Localization;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Unity;

    using log4net;

    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    internal partial class WorkflowManagerHR550 : WorkflowManager, Framework.Common.Interfaces.Others.IEventHandler<PridanexSettingChangedEvent>
    {
        #region Fields

        private const int COMPONENT_HEIGHT_BOUNDARY = 16;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexProfileManager _profileManager;
        private readonly IRegionManager _regionManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ISolderManager _solderManager;
        /// <summary>
        /// Flags and conditions come in pairs: a flag holds a step's outcome, and its condition's
        /// check handler copies it into CheckConditionEventArgs.IsTrue, so a flag change only
        /// reaches the state machine after that condition's RecheckCondition is called.
        /// </summary>
        private bool _finishReleaseElementFinished;
        private ReworkCondition _finishReleaseElementFinishedCondition;
        private bool _breakInPreSolderingInspection;
        private ReworkCondition _breakInPreSolderingInspectionCondition;
        private bool _breakInDesolder;
        private ReworkCondition _breakInDesolderCondition;
        private bool _breakInInspection;
        private ReworkCondition _breakInInspectionCondition;
        private bool _breakInOrientBoard;
        private ReworkCondition _breakInOrientBoardCondition;
        private bool _breakInPlacement;
        private bool _breakInPlacementWithVisionBox;
        private ReworkCondition _breakInPlacementrCondition;
        private ReworkCondition _breakInPlacementWithVisionBoxCondition;
        private bool _breakInSolder;
        private ReworkCondition _breakInSolderCondition;
        /// <summary>
        /// Shared by every awaited step that checks its token. A CancellationTokenSource cannot be
        /// reset once cancelled, so after CancelReworkAsync any step checking this token throws
        /// until the field holds a new source.
        /// </summary>
        private CancellationTokenSource _cancelWorkflowTokenSource = new CancellationTokenSource();
        private bool _supplyElementFromTrayFinished;
        private ReworkCondition _supplyElementFromTrayFinishedCondition;
        private ReworkCondition _desolderFinishedCondition;
        private bool _dipElementFinished;
        private ReworkCondition _dipElementFinishedCondition;
        private bool _dipElementProcessFinished;
        private bool _supplyElementFromBoardFinished;
        private ReworkCondition _dipElementProcessFinishedCondition;
        private ReworkCondition _supplyElementFromBoardFinishedCondition;
        private bool _disposed;
        private bool _inspectFinished;
        private bool _isSolderingInProgress;
        private readonly int verySlowDriveWay = -3;

        private bool _orientElementFinished;
        private ReworkCondition _orientElementFinishedCondition;
        private bool _prepareBeforeSolderInspectFinished;
        private ReworkCondition _preparePreSolderingInspectFinishedCondition;
        private ReworkCondition _finishPreSolderingInspectFinishedCondition;
        private bool _finishPreSolderingInspectFinished;
        private bool _preSolderingInspectFinished;
        private ReworkCondition _preSolderingInspectFinishedCondition;
        private bool _prepareOrientBoardWithVisionBoxFinished;
        private ReworkCondition _prepareOrientBoardWithVisionBoxFinishedCondition;
        private ReworkCondition _orientElementFromBoardFinishedCondition;
        private bool _orientElementFromBoardFinished;
        private bool _prepareInspectionFinished;
        private ReworkCondition _prepareInspectionFinishedCondition;

        private bool _prepareReleaseElementFinished;

        // ReSharper disable once NotAccessedField.Local
        private IWorkflowCondition _profileSelectedCondition;

        private bool _releaseElementFinished;
        private ReworkCondition _releaseElementFinishedCondition;
        private ReworkCondition _solderFinishedCondition;
        private bool _solderStepStoped;
        private bool _spotElementFinished;
        private ReworkCondition _spotElementFinishedCondition;
        private bool _prepareSupplyFromTrayFinished;
        private ReworkCondition _prepareSupplyFromTrayFinishedCondition;
        private bool _placingElementOnBoardFinished;
        private ReworkCondition _placingElementOnBoardFinishedCondition;
        private bool _trayIsInCenter;
        private bool _trayIsInCenterByDip;
        private ReworkCondition _trayIsInCenterByDipCondition;
        private ReworkCondition _trayIsInCenterCondition;
        private bool _trayIsInSamePosition;
        private ReworkCondition _trayIsInSamePositionCondition;
        private bool _trayIsNotInCenter;
        private bool _trayIsNotInCenterByDip;
        private ReworkCondition _trayIsNotInCenterByDipCondition;
        private ReworkCondition _trayIsNotInCenterCondition;
        /// <summary>
        /// Reference position for ChangeTrayPosition: whenever the tray reports a position equal to
        /// this value, the same-position condition becomes true.
        /// </summary>
        private PridanexTrayPositionType _trayPositionBeforeDip;
        private bool _vBInParkPosition;
        private ReworkCondition _vBInParkPositionCondition;
        private bool _vBIsInActivePosition;
        private ReworkCondition _vBIsInActivePositionCondition;
        private ReworkCondition _preSolderingInspectionFinishedCondition;
        private ReworkCondition _orientBoardWithVisionBoxFinishedCondition;
        private bool _orientBoardWithVisionBoxFinished;
        private ReworkCondition _inspectionFinishedCondition;
        private ReworkCondition _prepareReleaseElementFinishedCondition;
        private ReworkCondition _useVisionBoxIsPreparedCondition;
        private ReworkCondition _useVisionBoxForDesolderFinishedCondition;
        private bool _useVisionBoxIsPrepared;
        private bool _useVisionBoxForDesolderFinished;

        // default value
        private int _contactMovementDistance = 15;

        // default value
        private int _redLightIntensity = 90;

        // default value
        private int _greenLightIntensity = 90;

        // default value
        private int _smokeExtractionThresholdValue = int.MinValue;
        #endregion

        #region  Constructors and Destructors

        /// <summary>
        /// Only five of the injected services go to the base class. The rest are kept in fields
        /// here or, like unityContainer and userManager, are not stored by this constructor.
        /// </summary>
        public WorkflowManagerHR550(
            ISolderManager solderManager,
            IPridanexMotionControlManager motionControlManager,
            IPridanexSystemBoardControlManager systemBoardControlManager,
            ICalnoMexControlManager calnoMexControlManager,
            IPridanexSettingManager settingManager,
            IEventAggregator eventAggregator,
            ILocalizationService localizationService,
            IRegionManager regionManager,
            ILoadingService loadingService,
            IPridanexProfileManager profileManager,
            IUnityContainer unityContainer,
            IPridanexUserManager userManager)
            : base(systemBoardControlManager, motionControlManager, calnoMexControlManager, settingManager, loadingService)
        {
            _solderManager = solderManager;

            _eventAggregator = eventAggregator;
            // Subscribing happens before the setting fields are filled, but HandleEvent only
            // touches _contactMovementDistance and Logger, so an early event does not depend on
            // the later assignments.
            _eventAggregator.Subscribe(this as Framework.Common.Interfaces.Others.IEventHandler<PridanexSettingChangedEvent>);

            _settingManager = settingManager;
            // Called only after _settingManager is assigned, so it can use the setting manager.
            InitSettingValue();

            _localizationService = localizationService;
            _regionManager = regionManager;

            _profileManager = profileManager;

            // Runs after _profileManager, _regionManager and _localizationService are assigned, so
            // the condition handlers it connects can use them.
            InitStateMachine();
            InitContactMovementDistance();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Receives every PridanexSettingChangedEvent. Only the Z-velocity distance key changes
        /// state here; other keys leave the stored distance as it is.
        /// </summary>
        public void HandleEvent(PridanexSettingChangedEvent @event)
        {
            // A null event is ignored and nothing is logged.
            if (@event == null)
            {
                return;
            }

            if (@event.Key == "Distance2ReduceZVelocityChangedKey")
            {
                // Example: an event with this key and Value 20 sets the distance to 20, and the
                // log line below then reports '20'mm.
                _contactMovementDistance = (int)@event.Value;
            }

            // Runs for every non-null event, including ones with another key, so the logged value
            // may be unchanged.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Distance to reduce Z velocity is changed from Administration Module to '{_contactMovementDistance}'mm");
            }
        }

        /// <summary>
        /// Returns true at once when already initialized, so repeated calls do not attach the event
        /// handlers below a second time.
        /// </summary>
        public override async Task<bool> InitializeWorkflowAsync()
        {
            if (IsInitialized)
            {
                return true;
            }

            // Every solder state change rechecks both the desolder-finished and solder-finished
            // conditions. Both evaluate on each change, whichever operation is running.
            _solderManager.SolderStateChanged += (sender, args) => { this._desolderFinishedCondition.RecheckCondition(); };

            _solderManager.SolderStateChanged += (sender, args) => { this._solderFinishedCondition.RecheckCondition(); };

            // Tray and board property changes reach the workflow through SystemBoardStateChanged.
            SystemBoardControlManager.SystemBoardState.PropertyChanged += SystemBoardStateChanged;

            // The base initialization decides the returned result once the handlers above are
            // attached.
            return await base.InitializeWorkflowAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Final part of releasing the component: waits for the tray table to reach its center
        /// position, then asks the state machine to cancel rework.
        /// </summary>
        public async Task ToFinishReleaseElementAsync()
        {
            // Clearing and rechecking first makes the condition report false for the whole wait,
            // even if an earlier run left it true.
            _finishReleaseElementFinished = false;
            _finishReleaseElementFinishedCondition.RecheckCondition();

            // Checked before and after the wait, so a cancelled rework throws
            // OperationCanceledException and never marks the step finished or confirms the action.
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            await SystemBoardControlManager.WaitForTrayTableInCenterPositionAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            _finishReleaseElementFinished = true;
            _finishReleaseElementFinishedCondition.RecheckCondition();
            // The flag is set and rechecked before the action is confirmed, so the state machine
            // already sees the step as finished when it handles CancelRework.
            this.ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.CancelRework);
        }
        #endregion

        /// <summary>
        /// Repeated calls still write the debug line, but _disposed makes the cleanup run only on
        /// the first call with disposing true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing work flow manager HR550......");
            }

            if (!_disposed)
            {
                if (disposing)
                {
                    // Clearing IsInitialized lets a later InitializeWorkflowAsync call pass its
                    // guard again.
                    IsInitialized = false;
                    ReworkStateMachine.BeforeWorkflowStateChange -= WorkflowManagerHR550BeforeWorkflowStateChange;
                    ReworkStateMachine.AllowedActionsChanged -= WorkflowStateMachineAllowedActionsChanged;
                    RemoveStateMachineConditions();
                }

                _disposed = true;
            }
        }

        #region State Machine Conditions

        private static void PlacingFinishedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // Always true, so placing never blocks a transition.
            e.IsTrue = true;
        }

        private static void WorkflowManagerHR550BeforeWorkflowStateChange(object sender, CancelWorkflowStateChangedEventArgs e)
        {
            // Every state change is allowed; the handler never cancels a transition.
            e.Cancel = false;
        }

        private void _VBInParkPositionConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _vBInParkPosition;
        }

        private void _VBIsInActivePositionConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _vBIsInActivePosition;
        }

        private void FinishReleaseElementFinishedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _finishReleaseElementFinished;
        }

        private void PreSolderingInspectionFinishedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // Reports _finishPreSolderingInspectFinished, not _preSolderingInspectFinished.
            e.IsTrue = _finishPreSolderingInspectFinished;
        }

        private void PreSolderingInspectSelectedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // False when no profile is active, and otherwise true only if the profile's process
            // steps include pre-soldering inspection.
            e.IsTrue = _profileManager.ActiveProfile != null &&
               _profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.PreSolderingInspection);
        }

        /// <summary>
        /// Blocks leaving the pre-soldering inspection state on this path when the profile still
        /// has desoldering or orientation work. Example: in PreSolderingInspect with the Desolder
        /// flag set, IsTrue becomes false; in any other state, or with neither flag, it is true.
        /// </summary>
        private void PreSolderingInspectPreNotSelectedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            if (ReworkStateMachine.CurrentWorkflowState.Name.Equals(ReworkStateType.PreSolderingInspect))
            {
                if (_profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Desolder)
                || _profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.OrientCompAndBoardWithVisionBox))
                {
                    e.IsTrue = false;
                    return;
                }
            }

            e.IsTrue = true;
        }
        #endregion

        #region Condition Methode

        private void BreakInPreSolderingInspectionConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _breakInPreSolderingInspection;
        }

        private void BreakInDesolderConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _breakInDesolder;
        }

        private void BreakInInspectionConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _breakInInspection;
        }

        private void BreakInOrientBoardConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _breakInOrientBoard;
        }

        private void BreakInPlacementrConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _breakInPlacement;
        }

        private void BreakInSolderConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _breakInSolder;
        }

        /// <summary>
        /// Cancels the shared token first so running steps stop at their next check, then finishes
        /// the rework.
        /// </summary>
        private async Task CancelReworkAsync(WorkflowStateChangedEventArgs workflowStateChangedEventArgs)
        {
            _cancelWorkflowTokenSource.Cancel();
            await ReworkProcessFinishedAsync().ConfigureAwait(false);
            // The token was cancelled above, so this always throws OperationCanceledException once
            // ReworkProcessFinishedAsync completes, and callers see the action as cancelled.
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Acts only on TrayPosition changes and sets three conditions from one reading.
        /// </summary>
        private void ChangeTrayPosition(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TrayPosition")
            {
                // Example: with _trayPositionBeforeDip at Center and the tray now at Center,
                // same-position is true, in-center is true and not-in-center is false.
                if (SystemBoardControlManager.SystemBoardState.TrayPosition == _trayPositionBeforeDip)
                {
                    _trayIsInSamePosition = true;
                }
                else
                {
                    _trayIsInSamePosition = false;
                }

                _trayIsInSamePositionCondition.RecheckCondition();

                if (SystemBoardControlManager.SystemBoardState.TrayPosition == PridanexTrayPositionType.Center)
                {
                    // The two center flags are always set as opposites, so exactly one of the two
                    // center conditions is true after each recheck.
                    _trayIsNotInCenter = false;
                    _trayIsInCenter = true;
                }
                else
                {
                    _trayIsNotInCenter = true;
                    _trayIsInCenter = false;
                }

                _trayIsInCenterCondition.RecheckCondition();
                _trayIsNotInCenterCondition.RecheckCondition();
            }
        }

        private void SupplyElementFromTrayFinishedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _supplyElementFromTrayFinished;
        }

        /// <summary>
        /// True whenever the solder manager reports no desoldering in progress, including before
        /// desoldering has started.
        /// </summary>
        private void DesolderFinishedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = !this._solderManager.IsDesolderingInProgress;
        }

        private void DesolderSelectedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // The null-conditional makes a missing profile manager or profile read as "desolder
            // not selected" rather than throwing.
            e.IsTrue = this._profileManager?.ActiveProfile != null &&
                       this._profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Desolder);
        }

        private void DipElementFinishedCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _dipElementFinished;
        }

        private void DipElementProcessFinishedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _dipElementProcessFinished;
        }

        private void DipSelectedCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // Dipping counts as selected only when the active profile's placer position uses the
            // Dip place mode.
            e.IsTrue = this._profileManager.ActiveProfile != null &&
                    this._profileManager.ActiveProfile.PlacerPosition.PlaceDipMode == PridanexPlaceDipModeType.Dip;
        }

        private async Task FinishReworkAsync(WorkflowStateChangedEventArgs e)
        {
            await ReworkProcessFinishedAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Leaving the desolder step: stops desoldering, pauses one second, parks all motors and
        /// turns off the camera lamp.
        /// </summary>
        private async Task FromDesolderElementAsync()
        {
            try
            {
                // The loading screen covers the whole sequence, and the finally block hides it
                // even if a stop or move call throws.
                await this.LoadingService.ShowLoadingScreenAsync("MoveMotorsToReferencePositionMessage")
                          .ConfigureAwait(false);

                this._solderManager.StopDesolder();
                await Task.Delay(1000).ConfigureAwait(false);
                await this.MotionControlManager.MoveMotorsToParkPositionAsync().ConfigureAwait(false);
                await this.SystemBoardControlManager.SetRpcCameraLampAsync(false).ConfigureAwait(false);
            }
            finally
            {
                await this.LoadingService.HideLoadingScreenAsync().ConfigureAwait(false);
            }

            // Reached only when no call above threw, so the debug line means the parking sequence
            // completed.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Motors moved to park positions after desoldering step.");
            }
        }

        /// <summary>
        /// Turns off the camera lamp before stopping imaging; the result is the one
        /// StopImagingComponentsAsync returns.
        /// </summary>
        private async Task<bool> FromInspectElementAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("To stop imaging component after inspection step");
            }

            await this.SystemBoardControlManager.SetRpcCameraLampAsync(false).ConfigureAwait(false);
            return await StopImagingComponentsAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the inspection exit, leaves the camera lamp unchanged and only stops imaging.
        /// </summary>
        private async Task<bool> FromOrientElementAndBoardAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("To stop imaging component after adjust component and board step or orient special component with vision-box step");
            }

            return await StopImagingComponentsAsync().ConfigureAwait(false);
        }

        private void FromProfileSelector()
        {
            // The null-conditional skips removal when no region manager was injected.
            _regionManager?.RemoveByName("ModuleMainRegion", "ProfileSelectorViewModel");

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Profile selector view is removed from main region when the application is navigated away from profile selector step.");
            }
        }

        /// <summary>
        /// Leaving the solder step: stops soldering, turns off the camera lamp, then parks the
        /// pipette and the heating head in that order.
        /// </summary>
        private async Task FromSolderElementAsync()
        {
            try
            {
                // Set before any await, so the stopped state is recorded even if a later stop or
                // park call fails.
                _solderStepStoped = true;

                await LoadingService.ShowLoadingScreenAsync("MoveMotorsToReferencePositionMessage").ConfigureAwait(false);

                await _solderManager.StopSolderAsync().ConfigureAwait(false);
                await SystemBoardControlManager.SetRpcCameraLampAsync(false).ConfigureAwait(false);
                await MotionControlManager.MovePipetteToParkPositionAsync().ConfigureAwait(false);
                await MotionControlManager.MoveHeatingHeadToParkPositionAsync().ConfigureAwait(false);
            }
            finally
            {
                // Always hides the loading screen, so a failed park call does not leave it shown.
                await LoadingService.HideLoadingScreenAsync().ConfigureAwait(false);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("To stop solder message is send to firmware, and motors moved to park positions after soldering step.");
            }
        }

        /// <summary>
        /// Leaving tray supply switches the laser off, and the result of that call is returned.
        /// </summary>
        private async Task<bool> FromSupplyFromTrayAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("To switch off laser after taking up component from tray.");
            }

            return await SystemBoardControlManager.SetLaserAsync(false).ConfigureAwait(false);
        }
        #endregion
    }
}
