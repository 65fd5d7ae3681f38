/*
 * Runs a pixel-shift calibration sequence as a state machine whose states are loaded from an
 * embedded XML resource. Each state entry reaches ToWorkflowStateChangeAsync, which drives the
 * hardware for that step: laser, vision-box LEDs, pipette and heating-head moves, and the
 * pixel-shift algorithm. Automatic steps then confirm NextStateAction to advance; image steps wait
 * for TakeImage. Condition handlers answer the state machine's checks from this class's flags, the
 * four captured images, the previous state or the live system-board state. One
 * CancellationTokenSource is shared by all waits: it is replaced on AlignTemplateState and
 * cancelled on PixelShiftCancelledState, which ends any pending wait with
 * OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using log4net;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    /// <summary>
    /// Implements IWorkflowManager for pixel shift; it forwards state and action-list changes of
    /// the internal state machine to its own events and exposes the captured images.
    /// </summary>
    public class PixelShiftWorkflowManagerHr550 : IWorkflowManager, IDisposable
    {
        public event EventHandler<WorkflowStateChangedEventArgs> CurrentWorkflowStateChanged;
        public event EventHandler WorkflowActionListChanged;
        /// <summary>
        /// Raised by each image property setter with the image type and new value, including null
        /// when CleanUpAsync clears the images.
        /// </summary>
        public event EventHandler<PixelShiftImageChangedEventArgs> ImageChangedEvent;
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexMotionControlManager _motionControlManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
	/// <summary>
	/// Built inline so InitPixelShiftStateMachine, called from the constructor, can load states
	/// into it before any handler is attached.
	/// </summary>
	private readonly PixelShiftStateMachine _pixelShiftStateMachine = new PixelShiftStateMachine();
        /// <summary>
        /// Shared token for every hardware wait in ToWorkflowStateChangeAsync; replaced with a
        /// fresh source on entry to AlignTemplateState so a cancellation from an earlier run does
        /// not abort the new one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private PixelShiftCondition _alreadyBothGreenOpticImagesTakenCondition;
        private PixelShiftCondition _alreadyBothRedOpticImagesTakenCondition;
        /// <summary>
        /// Backing flag read by CurrentStateActionFinishedConditionOnCheckCondition; write it
        /// through CurrentActionFinished so the condition is rechecked.
        /// </summary>
        private bool _currentActionFinished;
        private PixelShiftCondition _currentStateActionFinishedCondition;
        /// <summary>
        /// The four images hold one green and one red capture per optic; ExecutePixelShiftAlgorithm
        /// pairs green and red of the same optic.
        /// </summary>
        private BitmapSource _greenTele;
        private BitmapSource _greenWideAngle;
        private PixelShiftCondition _previousWasAlignTemplateStateCondition;
        private PixelShiftCondition _previousWasMoveTemplateToFocusPositionStateCondition;
        private PixelShiftCondition _previousWasTakeFirstGreenImageStateCondition;
        private PixelShiftCondition _previousWasMoveTakeFirstRedImageStateCondition;
        private PixelShiftCondition _previousWasTakeGreenImagesStateCondition;
        private PixelShiftCondition _previousWasTakeRedImagesStateCondition;
        private PixelShiftCondition _trayUnderPipetteCondition;
        private PixelShiftCondition _trayInCenterPositionCondition;
        private PixelShiftCondition _templateDropOnTrayCondition;
        private PixelShiftCondition _pixelShiftCalculationCondition;
        private BitmapSource _redTele;
        private BitmapSource _redWideAngle;
        private PixelShiftCondition _visionBoxInParkPositionCondition;
        /// <summary>
        /// Set false before and true after the template is put down; read by
        /// TemplateDropOnTrayConditionOnCheckCondition.
        /// </summary>
        private bool _templateDroppedOnTray;
        /// <summary>
        /// Set false at the start and true at the end of ExecutePixelShiftAlgorithmState; read by
        /// PixelshiftCalculationConditionOnCheckCondition.
        /// </summary>
        private bool _pixelShiftIsCalculated;

        public PixelShiftWorkflowManagerHr550(IPridanexSystemBoardControlManager systemBoardControlManager,
                                              IPridanexMotionControlManager motionControlManager,
                                              ICalnoMexControlManager calnoMexControlManager,
                                              IEventAggregator eventAggregator)
        {
            // Dependencies are stored before InitPixelShiftStateMachine runs because the condition
            // handlers and state handlers attached there read them.
            _systemBoardControlManager = systemBoardControlManager;
            _motionControlManager = motionControlManager;
            _calnoMexControlManager = calnoMexControlManager;
            _eventAggregator = eventAggregator;
            // The state machine and its conditions are fully built here; InitializeWorkflowAsync
            // does no further setup.
            InitPixelShiftStateMachine();
        }

        /// <summary>
        /// Detaches every condition handler and nulls the condition fields when the object is
        /// collected; Dispose does not call this.
        /// </summary>
        ~PixelShiftWorkflowManagerHr550()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Finalizing conditions for pixel shift workflow manager HR550......");
            }
            // FinalizeStateMachineConditions null-checks each field, so it also runs when the
            // resource was missing and no conditions were created.
            FinalizeStateMachineConditions();
        }

        public IList<IWorkflowAction> AllowedActions
        {
            get { return _pixelShiftStateMachine.AllowedActions; }
        }

        /// <summary>
        /// True once the work of the current state is done: the hardware sequence finished, the
        /// wait ended, or TakeImage stored enough images.
        /// </summary>
        public bool CurrentActionFinished
        {
            get => _currentActionFinished;
            set
            {
                _currentActionFinished = value;
                // Rechecking after every write lets the state machine see the new value at once;
                // this dereferences the condition, so it relies on InitStateMachineConditions
                // having run.
                _currentStateActionFinishedCondition.RecheckCondition();
            }
        }

        public IWorkflowState CurrentWorkflowState
        {
            get { return _pixelShiftStateMachine.CurrentWorkflowState; }
        }

        /// <summary>
        /// Assigned by TakeImage while the lens is Lens25X33 in a green state, and replaced by the
        /// algorithm's output image in ExecutePixelShiftAlgorithmState.
        /// </summary>
        public BitmapSource GreenTele
        {
            get => _greenTele;
            set
            {
                _greenTele = value;
                ImageChangedEvent?.Invoke(this, new PixelShiftImageChangedEventArgs(PixelShiftImageType.GreenTele, _greenTele));
            }
        }

        /// <summary>
        /// Assigned by TakeImage when the lens is not Lens25X33 in a green state, then replaced by
        /// the algorithm's output for the wide-angle optic.
        /// </summary>
        public BitmapSource GreenWideAngle
        {
            get => _greenWideAngle;
            set
            {
                _greenWideAngle = value;
                ImageChangedEvent?.Invoke(this, new PixelShiftImageChangedEventArgs(PixelShiftImageType.GreenWideAngle, _greenWideAngle));
            }
        }

        public IWorkflowState PreviousWorkflowState
        {
            get { return _pixelShiftStateMachine.PreviousWorkflowState; }
        }

        /// <summary>
        /// Red counterpart of GreenTele, assigned in the red image states while the lens is
        /// Lens25X33.
        /// </summary>
        public BitmapSource RedTele
        {
            get => _redTele;
            set
            {
                _redTele = value;
                ImageChangedEvent?.Invoke(this, new PixelShiftImageChangedEventArgs(PixelShiftImageType.RedTele, _redTele));
            }
        }

        /// <summary>
        /// Red counterpart of GreenWideAngle, assigned in the red image states when the lens is not
        /// Lens25X33.
        /// </summary>
        public BitmapSource RedWideAngle
        {
            get => _redWideAngle;
            set
            {
                _redWideAngle = value;
                ImageChangedEvent?.Invoke(this, new PixelShiftImageChangedEventArgs(PixelShiftImageType.RedWideAngle, _redWideAngle));
            }
        }

        public IList<IWorkflowState> WorkflowStates
        {
            get { return _pixelShiftStateMachine.WorkflowStates; }
        }

        /// <summary>
        /// Only written by InitializeWorkflowAsync; no other member reads it.
        /// </summary>
        private bool IsInitialized { get; set; }

        /// <summary>
        /// Returns the result of ConfirmWorkflowAction; state-entry work then runs through
        /// PixelShiftWorkflowStateChanged.
        /// </summary>
        public bool ChangeWorkflowState(Enum actionType)
        {
            return _pixelShiftStateMachine.ConfirmWorkflowAction(actionType);
        }

        /// <summary>
        /// Only logs; condition handlers stay attached until the finalizer runs, and the
        /// cancellation token source is left as is.
        /// </summary>
        public void Dispose()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing pixel shift workflow manager HR550");
            }
        }

        /// <summary>
        /// Completes synchronously with true on every call; the first call only sets IsInitialized.
        /// </summary>
        public Task<bool> InitializeWorkflowAsync()
        {
            if (IsInitialized)
            {
                return Task.FromResult(true);
            }

            IsInitialized = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Linear scan of the current allowed actions; entries that are not PixelShiftAction are
        /// skipped, and an empty list returns false.
        /// </summary>
        public bool IsActionAllowed(Enum actionType)
        {
            foreach (IWorkflowAction allowedAction in _pixelShiftStateMachine.AllowedActions)
            {
                if (allowedAction is PixelShiftAction pixelShiftAction && pixelShiftAction.Name.Equals(actionType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the latest live-stream frame into the slot chosen by state and lens, then marks
        /// the action finished when the state has what it needs. Example: in
        /// TakeFirstGreenImageState with Lens25X33 the frame becomes GreenTele and the action
        /// finishes. After the lens changes, the frame taken in TakeSecondGreenImageState becomes
        /// GreenWideAngle; both green images are now set, so the action finishes again. If the lens
        /// was not changed, the second frame only overwrites GreenTele and the action stays
        /// unfinished.
        /// </summary>
        public void TakeImage()
        {
            // The frame is fetched before the state is checked, so in any state other than the
            // four image states it is read and then discarded.
            BitmapSource image = _calnoMexControlManager.VisionBoxAdapter.PridanexCam.GetLastImageFromLiveStream().CreateBitmapSourceFromBitmap();
            // Cast assumes the current state's Name is a PixelShiftStateType value.
            PixelShiftStateType currentState = (PixelShiftStateType) CurrentWorkflowState.Name;

            if ((currentState == PixelShiftStateType.TakeFirstGreenImageState || currentState == PixelShiftStateType.TakeSecondGreenImageState))
            {
                if (_systemBoardControlManager.SystemBoardState.CameraLens == ObjectLensType.Lens25X33)
                {
                    GreenTele = image;
                }
                else
                {
                    GreenWideAngle = image;
                }

                // The first green state needs only one image, from either optic.
                if (currentState == PixelShiftStateType.TakeFirstGreenImageState && (GreenTele != null || GreenWideAngle != null))
                {
                    CurrentActionFinished = true;
                }
                else if (currentState == PixelShiftStateType.TakeSecondGreenImageState && GreenTele != null && GreenWideAngle != null)
                {
                    CurrentActionFinished = true;
                }
            }
            else if ((currentState == PixelShiftStateType.TakeFirstRedImageState || currentState == PixelShiftStateType.TakeSecondRedImageState))
            {
                if (_systemBoardControlManager.SystemBoardState.CameraLens == ObjectLensType.Lens25X33)
                {
                    RedTele = image;
                }
                else
                {
                    RedWideAngle = image;
                }

                // Same rule as for green: one image is enough for the first red state, and both
                // are needed for the second.
                if (currentState == PixelShiftStateType.TakeFirstRedImageState && (RedTele != null || RedWideAngle != null))
                {
                    CurrentActionFinished = true;
                }
                else if (currentState == PixelShiftStateType.TakeSecondRedImageState && RedTele != null && RedWideAngle != null)
                {
                    CurrentActionFinished = true;
                }
            }
        }

        /// <summary>
        /// Forwards state changes with the state machine as sender; it is subscribed after
        /// PixelShiftWorkflowStateChanged, so the hardware handler is started first.
        /// </summary>
        private void ActualWorkflowStateChanged(object sender, WorkflowStateChangedEventArgs e)
        {
            CurrentWorkflowStateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// True only when both green images are non-null, i.e. both optics were captured in green.
        /// </summary>
        private void AlreadyBothGreenOpticImagesTakenConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = GreenWideAngle != null && GreenTele != null;
        }

        private void AlreadyBothRedOpticImagesTakenConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = RedWideAngle != null && RedTele != null;
        }

        /// <summary>
        /// Switches off the laser and both button LEDs, clears the four images and frees the
        /// algorithm's image buffers; used on both successful finish and cancellation.
        /// </summary>
        private async Task CleanUpAsync()
        {
            await _systemBoardControlManager.SetLaserAsync(false).ConfigureAwait(false);
            await _systemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.Tele, false);
	    await _systemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.Wide, false);
            // Each null assignment goes through the property setter, so listeners receive
            // ImageChangedEvent with a null image for every slot.
            RedWideAngle = null;
            RedTele = null;
            GreenWideAngle = null;
            GreenTele = null;
            _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.DisposeAllImages();
        }

        private void CurrentStateActionFinishedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _currentActionFinished;
        }

        /// <summary>
        /// Detaches the same handlers InitStateMachineConditions attached, one for each condition,
        /// then drops the references.
        /// </summary>
        private void FinalizeStateMachineConditions()
        {
            if (_previousWasAlignTemplateStateCondition != null)
            {
                _previousWasAlignTemplateStateCondition.CheckCondition -= PreviousWasAlignTemplateStateConditionOnCheckCondition;
            }

            if (_previousWasMoveTemplateToFocusPositionStateCondition != null)
            {
                _previousWasMoveTemplateToFocusPositionStateCondition.CheckCondition -=
                    PreviousWasMoveTemplateToFocusPositionStateConditionOnCheckCondition;
            }

            if (_previousWasTakeFirstGreenImageStateCondition != null)
            {
                _previousWasTakeFirstGreenImageStateCondition.CheckCondition -= PreviousWasTakeFirstGreenImageStateConditionOnCheckCondition;
            }

            if (_previousWasMoveTakeFirstRedImageStateCondition != null)
            {
                _previousWasMoveTakeFirstRedImageStateCondition.CheckCondition -= PreviousWasMoveTakeFirstRedImageStateConditionOnCheckCondition;
            }

            if (_previousWasTakeGreenImagesStateCondition != null)
            {
                _previousWasTakeGreenImagesStateCondition.CheckCondition -= PreviousWasTakeGreenImagesesStateConditionOnCheckCondition;
            }

            if (_previousWasTakeRedImagesStateCondition != null)
            {
                _previousWasTakeRedImagesStateCondition.CheckCondition -= PreviousWasTakeRedImagesesStateConditionOnCheckCondition;
            }

            if (_visionBoxInParkPositionCondition != null)
            {
                _visionBoxInParkPositionCondition.CheckCondition -= VisionBoxInParkPositionConditionOnCheckCondition;
            }

            if (_alreadyBothGreenOpticImagesTakenCondition != null)
            {
                _alreadyBothGreenOpticImagesTakenCondition.CheckCondition -= AlreadyBothGreenOpticImagesTakenConditionOnCheckCondition;
            }

            if (_alreadyBothRedOpticImagesTakenCondition != null)
            {
                _alreadyBothRedOpticImagesTakenCondition.CheckCondition -= AlreadyBothRedOpticImagesTakenConditionOnCheckCondition;
            }

            if (_currentStateActionFinishedCondition != null)
            {
                _currentStateActionFinishedCondition.CheckCondition -= CurrentStateActionFinishedConditionOnCheckCondition;
            }

            if (_trayInCenterPositionCondition != null)
            {
                _trayInCenterPositionCondition.CheckCondition -= TrayInCenterPositionConditionOnCheckCondition;
            }

            if (_trayUnderPipetteCondition != null)
            {
                _trayUnderPipetteCondition.CheckCondition -= TrayUnderPipetteConditionOnCheckCondition;
            }

            if (_templateDropOnTrayCondition != null)
            {
                _templateDropOnTrayCondition.CheckCondition -= TemplateDropOnTrayConditionOnCheckCondition;
            }

            if (_pixelShiftCalculationCondition != null)
            {
                _pixelShiftCalculationCondition.CheckCondition -= PixelshiftCalculationConditionOnCheckCondition;
            }

            // Cleared after every handler is removed; the null checks above make a second call a
            // no-op.
            _previousWasAlignTemplateStateCondition = null;
            _previousWasMoveTemplateToFocusPositionStateCondition = null;

            _previousWasTakeFirstGreenImageStateCondition = null;
            _previousWasMoveTakeFirstRedImageStateCondition = null;
            _previousWasTakeGreenImagesStateCondition = null;
            _previousWasTakeRedImagesStateCondition = null;

            _visionBoxInParkPositionCondition = null;
            _alreadyBothGreenOpticImagesTakenCondition = null;
            _alreadyBothRedOpticImagesTakenCondition = null;
            _currentStateActionFinishedCondition = null;
            _trayInCenterPositionCondition = null;
            _trayUnderPipetteCondition = null;
            _templateDropOnTrayCondition = null;
            _pixelShiftCalculationCondition = null;
        }

        /// <summary>
        /// Reads the state definitions from the assembly's embedded resource and then wires events
        /// and conditions.
        /// </summary>
        private void InitPixelShiftStateMachine()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing pixel shift state machine......");
            }

            using (Stream stateMachineSchema =
                    GetType()
                          .Module
                          .Assembly
                          .GetManifestResourceStream("Pridanex.HRSoft.HR550.HRSoftControl.Data.StateMachineDefinitionPixelShift.xml"))
            {
                // Without the resource the method returns before subscribing to state-machine
                // events and before creating conditions, so every condition field stays null.
                if (stateMachineSchema == null)
                {
                    return;
                }

                _pixelShiftStateMachine.LoadWorkflowStatesFromResourceStream(stateMachineSchema);
                // Close is redundant with the using block but harmless, since disposing a closed
                // stream does nothing more.
                stateMachineSchema.Close();
            }

            // Order matters: the hardware handler is subscribed before the forwarding handler, so
            // hardware work starts before outside listeners are told.
            _pixelShiftStateMachine.ActualWorkflowStateChanged += PixelShiftWorkflowStateChanged;
            _pixelShiftStateMachine.ActualWorkflowStateChanged += ActualWorkflowStateChanged;
            _pixelShiftStateMachine.AllowedActionsChanged += PixelShiftWorkflowAllowedActionsChanged;
            InitStateMachineConditions();
        }

        /// <summary>
        /// Obtains each condition by its condition type and attaches a handler that computes its
        /// truth value; the finalizer detaches the same pairs.
        /// </summary>
        private void InitStateMachineConditions()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing conditions for pixel shift state machine......");
            }

            _previousWasAlignTemplateStateCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.PreviousWasAlignTemplateStateCondition);
            _previousWasMoveTemplateToFocusPositionStateCondition =
                PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.PreviousWasMoveTemplateToFocusPositionStateCondition);

            _previousWasTakeFirstGreenImageStateCondition =
                PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.PreviousWasTakeFirstGreenImageStateCondition);
            _previousWasMoveTakeFirstRedImageStateCondition =
                PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.PreviousWasMoveTakeFirstRedImageStateCondition);
            _previousWasTakeGreenImagesStateCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.PreviousWasTakeGreenImagesStateCondition);
            _previousWasTakeRedImagesStateCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.PreviousWasTakeRedImagesStateCondition);

            // The condition obtained for MoveComponentAboveVisionBox is answered by
            // VisionBoxInParkPositionConditionOnCheckCondition, which checks for the vision box in
            // InactivePosition.
            _visionBoxInParkPositionCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.MoveComponentAboveVisionBox);
            _alreadyBothGreenOpticImagesTakenCondition =
                PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.AlreadyBothGreenOpticImagesTakenCondition);
            _alreadyBothRedOpticImagesTakenCondition =
                PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.AlreadyBothRedOpticImagesTakenCondition);
            _currentStateActionFinishedCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.CurrentStateActionFinished);
            _trayUnderPipetteCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.TrayUnderPipetteCondition);
            _trayInCenterPositionCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.TrayInCenterPositionCondition);
            _templateDropOnTrayCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.TemplateDropOnTrayCondition);
            _pixelShiftCalculationCondition = PixelShiftCondition.GetWorkflowCondition(PixelShiftConditionType.PixelShiftIsCalculated);

            _previousWasAlignTemplateStateCondition.CheckCondition += PreviousWasAlignTemplateStateConditionOnCheckCondition;
            _previousWasMoveTemplateToFocusPositionStateCondition.CheckCondition +=
                PreviousWasMoveTemplateToFocusPositionStateConditionOnCheckCondition;

            _previousWasTakeFirstGreenImageStateCondition.CheckCondition += PreviousWasTakeFirstGreenImageStateConditionOnCheckCondition;
            _previousWasMoveTakeFirstRedImageStateCondition.CheckCondition += PreviousWasMoveTakeFirstRedImageStateConditionOnCheckCondition;
            _previousWasTakeGreenImagesStateCondition.CheckCondition += PreviousWasTakeGreenImagesesStateConditionOnCheckCondition;
            _previousWasTakeRedImagesStateCondition.CheckCondition += PreviousWasTakeRedImagesesStateConditionOnCheckCondition;
            _visionBoxInParkPositionCondition.CheckCondition += VisionBoxInParkPositionConditionOnCheckCondition;
            _alreadyBothGreenOpticImagesTakenCondition.CheckCondition += AlreadyBothGreenOpticImagesTakenConditionOnCheckCondition;
            _alreadyBothRedOpticImagesTakenCondition.CheckCondition += AlreadyBothRedOpticImagesTakenConditionOnCheckCondition;
            _currentStateActionFinishedCondition.CheckCondition += CurrentStateActionFinishedConditionOnCheckCondition;
            _trayUnderPipetteCondition.CheckCondition += TrayUnderPipetteConditionOnCheckCondition;
            _trayInCenterPositionCondition.CheckCondition += TrayInCenterPositionConditionOnCheckCondition;
            _templateDropOnTrayCondition.CheckCondition += TemplateDropOnTrayConditionOnCheckCondition;
            _pixelShiftCalculationCondition.CheckCondition += PixelshiftCalculationConditionOnCheckCondition;
        }

        /// <summary>
        /// Truth comes from _pixelShiftIsCalculated, which ExecutePixelShiftAlgorithmState clears
        /// at the start and sets at the end.
        /// </summary>
        private void PixelshiftCalculationConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _pixelShiftIsCalculated;
        }

        private void TemplateDropOnTrayConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _templateDroppedOnTray;
        }

        /// <summary>
        /// Reads live system-board state on every check, so the result follows the tray without any
        /// flag in this class.
        /// </summary>
        private void TrayInCenterPositionConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _systemBoardControlManager.SystemBoardState.TrayPosition == PridanexTrayPositionType.Center;
        }

        /// <summary>
        /// True for either LeftTrayInCenter or RightTrayInCenter; plain Center does not count here.
        /// </summary>
        private void TrayUnderPipetteConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _systemBoardControlManager.SystemBoardState.TrayPosition == PridanexTrayPositionType.LeftTrayInCenter ||
                       _systemBoardControlManager.SystemBoardState.TrayPosition == PridanexTrayPositionType.RightTrayInCenter;
        }

        private void PixelShiftWorkflowAllowedActionsChanged(object sender, EventArgs e)
        {
            WorkflowActionListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Entry point for every state change; runs the state's hardware work and turns a cancelled
        /// wait into a CancelPixelShift action.
        /// </summary>
        private async void PixelShiftWorkflowStateChanged(object sender, WorkflowStateChangedEventArgs e)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Pixel shift work flow state is changed from state'{e.FromState}' to state'{e.ToState}'");
            }

            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the catch block and its
                // ConfirmWorkflowAction run there.
                await ToWorkflowStateChangeAsync(e.ToState).ConfigureAwait(true);
            }
            catch (OperationCanceledException exception)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("OperationCanceledException occurs in PixelShiftWorkflowStateChanged method of Pixelshift workflow manager HR550", exception);
                }

                // Skips the cancel action when the machine is already in PixelShiftCancelledState.
                // Example: a cancel moves the machine into that state, whose handler cancels the
                // token; a pending WaitForObjectLensChangedAsync then throws, and this check stops
                // a second CancelPixelShift.
                if (!_pixelShiftStateMachine.CurrentWorkflowState.Name.Equals(PixelShiftStateType.PixelShiftCancelledState))
                {
                    _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.CancelPixelShift);
                }
            }
        }

        /// <summary>
        /// The Previous* handlers cast PreviousWorkflowState.Name to PixelShiftStateType and
        /// compare it with one or two fixed states.
        /// </summary>
        private void PreviousWasAlignTemplateStateConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = ((PixelShiftStateType) _pixelShiftStateMachine.PreviousWorkflowState.Name) == PixelShiftStateType.AlignTemplateState;
        }

        /// <summary>
        /// True when the previous state was TakeFirstRedImageState.
        /// </summary>
        private void PreviousWasMoveTakeFirstRedImageStateConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = ((PixelShiftStateType) _pixelShiftStateMachine.PreviousWorkflowState.Name) ==
                                             PixelShiftStateType.TakeFirstRedImageState;
        }

        private void PreviousWasMoveTemplateToFocusPositionStateConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = ((PixelShiftStateType) _pixelShiftStateMachine.PreviousWorkflowState.Name) ==
                                             PixelShiftStateType.MoveTemplateToFocusPositionState;
        }

        private void PreviousWasTakeFirstGreenImageStateConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = ((PixelShiftStateType) _pixelShiftStateMachine.PreviousWorkflowState.Name) ==
                                             PixelShiftStateType.TakeFirstGreenImageState;
        }

        /// <summary>
        /// True when the previous state was either green image state.
        /// </summary>
        private void PreviousWasTakeGreenImagesesStateConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = ((PixelShiftStateType) _pixelShiftStateMachine.PreviousWorkflowState.Name) ==
                                             PixelShiftStateType.TakeSecondGreenImageState ||
                                             ((PixelShiftStateType) _pixelShiftStateMachine.PreviousWorkflowState.Name) ==
                                             PixelShiftStateType.TakeFirstGreenImageState;
        }

        /// <summary>
        /// True when the previous state was either red image state.
        /// </summary>
        private void PreviousWasTakeRedImagesesStateConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = ((PixelShiftStateType) _pixelShiftStateMachine.PreviousWorkflowState.Name) ==
                                             PixelShiftStateType.TakeSecondRedImageState ||
                                             ((PixelShiftStateType) _pixelShiftStateMachine.PreviousWorkflowState.Name) ==
                                             PixelShiftStateType.TakeFirstRedImageState;
        }

        [SuppressMessage("ReSharper", "AsyncConverter.AsyncWait")]
        private async Task ToWorkflowStateChangeAsync(IWorkflowState toState)
        {
            if (toState.Name.Equals(PixelShiftStateType.AlignTemplateState))
            {
                // Fresh token source for this run, so waits in later states are cancellable by the
                // next PixelShiftCancelledState.
                _cancellationTokenSource = new CancellationTokenSource();
                await _systemBoardControlManager.SetLaserAsync(true).ConfigureAwait(false);
            }
            else if (toState.Name.Equals(PixelShiftStateType.WaitForVisionBoxInActivePositionState))
            {
                // Cleared before the wait and set after it, so the finished condition is false for
                // the whole wait.
                CurrentActionFinished = false;
                await _systemBoardControlManager.SetLaserAsync(false).ConfigureAwait(false);
                _eventAggregator.Publish(new ImageProcessingModeChangedEvent(false));

                // A cancellation throws here, skipping the confirm below, so the machine does not
                // advance.
                await _systemBoardControlManager.WaitForVisionBoxInActivePositionAsync(_cancellationTokenSource.Token).ConfigureAwait(false);

                CurrentActionFinished = true;
                _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.NextStateAction);
            }
            else if (toState.Name.Equals(PixelShiftStateType.TakeFirstGreenImageState))
            {
                CurrentActionFinished = false;
                // LED flags differ per state: the first flag is set in the green states, the
                // second in the red states, and both are cleared before waiting for park.
                await _systemBoardControlManager.SetVisionBoxLedAsync(true, false, 100, 100).ConfigureAwait(false);
            }
            else if (toState.Name.Equals(PixelShiftStateType.WaitForOtherOpticState))
            {
                // Waits for the lens change between the two green shots. It sets
                // CurrentActionFinished but confirms no action itself, unlike the other wait
                // states.
                CurrentActionFinished = false;
                await _systemBoardControlManager.WaitForObjectLensChangedAsync(_cancellationTokenSource.Token).ConfigureAwait(false);
                CurrentActionFinished = true;
            }
            else if (toState.Name.Equals(PixelShiftStateType.TakeSecondGreenImageState))
            {
                // No hardware step is needed; TakeImage sets the flag once both green images
                // exist.
                CurrentActionFinished = false;
            }
            else if (toState.Name.Equals(PixelShiftStateType.WaitForVisionBoxInParkPositionState))
            {
                CurrentActionFinished = false;
                await _systemBoardControlManager.SetVisionBoxLedAsync(false, false, 100, 100).ConfigureAwait(false);
                // Waits with the shared token, so a cancel stops this wait as well.
                await WaitForVisionBoxInParkPositionAsync().ConfigureAwait(false);

                CurrentActionFinished = true;
                _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.NextStateAction);
            }
            else if (toState.Name.Equals(PixelShiftStateType.MoveTemplateToFocusPositionState))
            {
                // Each move is awaited in turn, so each step starts only after the previous one
                // has finished; vacuum is switched on only after the pipette reaches contact.
                CurrentActionFinished = false;
                await _motionControlManager.MoveHeatingHeadToPositionAsync(PridanexHeaterHeadPositionType.Distance70mm).ConfigureAwait(false);

                await _motionControlManager.MovePipetteToPositionAsync(50).ConfigureAwait(false);

                await _motionControlManager.MovePipetteToContactAsync().ConfigureAwait(false);

                await _systemBoardControlManager.SetVacuumAsync(true).ConfigureAwait(false);

                await _motionControlManager.MoveHeatingHeadToParkPositionAsync().ConfigureAwait(false);
                await _motionControlManager.MoveComponentAboveVisionBoxAsync().ConfigureAwait(false);

                CurrentActionFinished = true;
                _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.NextStateAction);
            }
            else if (toState.Name.Equals(PixelShiftStateType.TakeFirstRedImageState))
            {
                CurrentActionFinished = false;
                await _systemBoardControlManager.SetVisionBoxLedAsync(false, true, 100, 100).ConfigureAwait(false);
            }
            else if (toState.Name.Equals(PixelShiftStateType.TakeSecondRedImageState))
            {
                // As for the second green image, TakeImage finishes this state once both red
                // images exist.
                CurrentActionFinished = false;
            }
            else if (toState.Name.Equals(PixelShiftStateType.ExecutePixelShiftAlgorithmState))
            {
                // Runs the algorithm twice, first tele then wide angle, with each optic's green
                // and red pair. It stores the offsets on the device, publishes them and parks the
                // pipette. It needs all four images from the earlier capture states.
                CurrentActionFinished = false;
                _pixelShiftIsCalculated = false;
                // Rechecked right after clearing so the calculation condition reads false while
                // the algorithm runs.
                _pixelShiftCalculationCondition.RecheckCondition();
                // Frees images left in the algorithm from an earlier run before new inputs are
                // assigned.
                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.DisposeAllImages();

                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.SelectedOptic = Optic.TeleOptic;
                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.InputGreenImage = GreenTele.BitmapFromSource();
                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.InputRedImage = RedTele.BitmapFromSource();

		// Inputs are written to disk before the run and outputs after, for both optics.
		await ImageHelper.SaveImageAsync(GreenTele, @"C:\Temp\PridanexPixelShift\", "GreenTeleRaw.png");
		await ImageHelper.SaveImageAsync(RedTele, @"C:\Temp\PridanexPixelShift\", "RedTeleRaw.png");

                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.Execute();
                // Offsets must be read before the second Execute, which overwrites PixelOffsetX
                // and PixelOffsetY with the wide-angle values.
                double teleX = _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.PixelOffsetX;
                double teleY = _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.PixelOffsetY;

                // Replacing the tele images with the algorithm output raises ImageChangedEvent, so
                // listeners see the processed pair.
                GreenTele = _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.OutputGreenImage.CreateBitmapSourceFromBitmap();
                RedTele = _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.OutputRedImage.CreateBitmapSourceFromBitmap();

		await ImageHelper.SaveImageAsync(GreenTele, @"C:\Temp\PridanexPixelShift\", "GreenTele.png");
		await ImageHelper.SaveImageAsync(RedTele, @"C:\Temp\PridanexPixelShift\", "RedTele.png");

                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.SelectedOptic = Optic.WideAngleOptic;
                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.InputGreenImage = GreenWideAngle.BitmapFromSource();
                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.InputRedImage = RedWideAngle.BitmapFromSource();

		await ImageHelper.SaveImageAsync(GreenWideAngle, @"C:\Temp\PridanexPixelShift\", "GreenWideRaw.png");
		await ImageHelper.SaveImageAsync(RedWideAngle, @"C:\Temp\PridanexPixelShift\", "RedWideRaw.png");

                _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.Execute();
                double wideX = _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.PixelOffsetX;
                double wideY = _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.PixelOffsetY;
                GreenWideAngle = _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.OutputGreenImage.CreateBitmapSourceFromBitmap();
                RedWideAngle = _calnoMexControlManager.VisionBoxAdapter.PixelShiftAlgorithm.OutputRedImage.CreateBitmapSourceFromBitmap();

		await ImageHelper.SaveImageAsync(GreenWideAngle, @"C:\Temp\PridanexPixelShift\", "GreenWide.png");
		await ImageHelper.SaveImageAsync(RedWideAngle, @"C:\Temp\PridanexPixelShift\", "RedWide.png");

                // Doubles are narrowed to float. Example: tele 1.5 and -0.5 with wide 0.75 and
                // 0.25 are sent in that order: teleX, teleY, wideX, wideY.
                await _systemBoardControlManager.PersistPixelShiftValuesOnDeviceAsync(Convert.ToSingle(teleX), Convert.ToSingle(teleY),
                                 Convert.ToSingle(wideX), Convert.ToSingle(wideY)).ConfigureAwait(false);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Pixel shift values are saved into the device with the teleX '{teleX}', teleY '{teleY}', wideX '{wideX}', wideY'{wideY}'");
                }

                // Published with the same four values, in the same order, as those stored on the
                // device.
                _eventAggregator.Publish(new PixelShiftValuesChangedEvent(Convert.ToSingle(teleX), Convert.ToSingle(teleY),
                                 Convert.ToSingle(wideX), Convert.ToSingle(wideY)));

                await _motionControlManager.MovePipetteToParkPositionAsync().ConfigureAwait(false);

                // Set only after the pipette is parked, so the condition turns true after all
                // motion is done.
                _pixelShiftIsCalculated = true;

                _pixelShiftCalculationCondition.RecheckCondition();
                // Unlike the other automatic states, no action is confirmed here; the state
                // machine advances through the now-true conditions or an outside action.
                CurrentActionFinished = true;
            }
            else if (toState.Name.Equals(PixelShiftStateType.WaitForTrayUnderPipette))
            {
                // Checked before and after the wait, so the condition reflects the tray position
                // both on entry and once it has arrived.
                _trayUnderPipetteCondition.RecheckCondition();
                await _systemBoardControlManager.WaitForTrayUnderPipetteAsync(_cancellationTokenSource.Token).ConfigureAwait(false);
                _trayUnderPipetteCondition.RecheckCondition();
                _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.NextStateAction);
            }
            else if (toState.Name.Equals(PixelShiftStateType.DropTemplateOnTray))
            {
                // Reset and rechecked before moving, so the condition cannot report a drop left
                // over from an earlier run.
                _templateDroppedOnTray = false;
                _templateDropOnTrayCondition.RecheckCondition();
                await _motionControlManager.MovePipetteCloseToComponentAsync().ConfigureAwait(false);

                await _motionControlManager.MovePipetteToContactAsync().ConfigureAwait(false);

                // The lambda is passed uncalled; PutDownComponentAsync decides when the pipette
                // moves above the tray.
                await _motionControlManager.PutDownComponentAsync(
                                          () => _motionControlManager.MovePipetteToAboveTrayPositionAsync(), false)
                                      .ConfigureAwait(false);

                _templateDroppedOnTray = true;
                _templateDropOnTrayCondition.RecheckCondition();

                _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.NextStateAction);
            }
            else if (toState.Name.Equals(PixelShiftStateType.WaitForTrayInCenterPosition))
            {
                // Same before-and-after recheck as WaitForTrayUnderPipette, here for the Center
                // position.
                _trayInCenterPositionCondition.RecheckCondition();
                await _systemBoardControlManager.WaitForTrayTableInCenterPositionAsync(_cancellationTokenSource.Token).ConfigureAwait(false);
                _trayInCenterPositionCondition.RecheckCondition();
                _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.NextStateAction);
            }
            else if (toState.Name.Equals(PixelShiftStateType.PixelShiftFinishedSuccessfulState))
            {
                // Cleanup runs before NextStateAction, so images and the laser are off before the
                // following state.
                await CleanUpAsync();

                _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.NextStateAction);
            }
            else if (toState.Name.Equals(PixelShiftStateType.PixelShiftCancelledState))
            {
                // Cancel comes before cleanup, so every pending wait on the shared token throws
                // OperationCanceledException and stops its state's work.
                _cancellationTokenSource.Cancel();
                await CleanUpAsync();
                _pixelShiftStateMachine.ConfirmWorkflowAction(PixelShiftActionType.NextStateAction);
            }
            else if (toState.Name.Equals(PixelShiftStateType.UndefinedState))
            {
            }
        }

        /// <summary>
        /// True only while the system board reports the vision box in InactivePosition.
        /// </summary>
        private void VisionBoxInParkPositionConditionOnCheckCondition(object sender, CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _systemBoardControlManager.SystemBoardState.VisionBoxPosition ==
                                             PridanexVisionBoxPositionType.InactivePosition;
        }

        /// <summary>
        /// Waits for the vision box to reach standby and ends early with OperationCanceledException
        /// when the shared token is cancelled.
        /// </summary>
        private async Task WaitForVisionBoxInParkPositionAsync()
        {
			await _systemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync(_cancellationTokenSource.Token).ConfigureAwait(false);
        }
    }
}
