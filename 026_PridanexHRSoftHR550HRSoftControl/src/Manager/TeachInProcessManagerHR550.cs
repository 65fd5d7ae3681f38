/*
 * Runs a teach-in of pipette and heating-head motor positions through a state machine loaded from
 * an embedded XML definition, waiting on the system board and storing the positions it measures.
 * On each state change the ActualWorkflowStateChanged handler first runs the leave-step for the
 * old state and then the enter-step for the new one. Most enter-steps clear a finished flag, do
 * their moves, set the flag again and confirm TIMER_ELAPSED; condition objects read those flags
 * through CheckCondition handlers, and RecheckCondition runs after every flag change. Six motor
 * positions live in fields and are written to the board together, so they are first loaded from
 * the board when a run starts. Cancellation and unreadable positions end in one shared catch that
 * switches off the laser, parks the motors and confirms NextStep.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Media.Imaging;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    /// <summary>
    /// Holds one run's flags, condition objects and positions; the state machine, the motion and
    /// board managers and the cancellation source are reached through members that this class does
    /// not declare.
    /// </summary>
    public class TeachInProcessManagerHR550 : TeachInProcessManager
    {
        #region Fields

        /// <summary>
        /// Key passed to the general data manager; GetBestFocusPositionAsync deletes the entry
        /// stored under this text once a new focus position has been written, so that entry does
        /// not outlive the new position.
        /// </summary>
        private const string MOTOROFFSETFORPIXELSHIFT = "MotorOffsetForFocus";

        /// <summary>
        /// Raised by GetBestFocusPositionAsync on every scored autofocus step and once more at the
        /// end with both scores set to zero. Every call passes the same FocusCalibrationEventArgs
        /// instance, so a reference a subscriber keeps changes with later steps.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate",
            Justification = "Ok, because is an EventHandler")]
        public EventHandler<FocusCalibrationEventArgs> ImagesChanged;

        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IPridanexGeneralDataManager _generalDataManager;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Supplies the live camera frame and the focus algorithm that GetBestFocusPositionAsync
        /// uses to score each pipette position.
        /// </summary>
        private readonly ICalnoMexControlManager _imageProcessingControlManager;
        /// <summary>
        /// Set on the first Dispose call; later calls only log.
        /// </summary>
        private bool _disposed;
        private bool _heaterHead2ExitPositionDriveFinished;
        private TeachInCondition _heaterHead2ExitPositionDriveFinishedCondition;
        /// <summary>
        /// Each flag below is paired with the condition object after it; the enter-step for a state
        /// sets the flag, and the matching CheckCondition handler reports it to the state machine.
        /// </summary>
        private bool _heaterHeadExitPosDriveFinished;
        private TeachInCondition _heaterHeadExitPosDriveFinishedCondition;
        /// <summary>
        /// The six stored positions, in the order the board reads and writes them: heating head
        /// null, tray and vision box, then pipette null, tray and vision box. All six are loaded
        /// from the board when ZeroPoint_Pipette2RefPosition is entered.
        /// </summary>
        private int _heatingHeadNullPosition;
        private int _heatingHeadTrayPosition;
        private int _heatingHeadVisionBoxPosition;

        private bool _isAutofocusFinished;
        private TeachInCondition _isAutoFocusFinishedCondition;
        private bool _isFetchedFinished;
        private TeachInCondition _isFetchedFinishedCondition;
        private bool _isPlatePlacedFinished;
        private TeachInCondition _isPlatePlacedFinishedCondition;
        private bool _isStartPositionFinished;
        private TeachInCondition _isStartPositionFinishedCondition;
        private bool _moveVisionbox2ParkPosFinished;
        private TeachInCondition _moveVisionbox2ParkPosFinishedCondition;
        private bool _pipetteContactDriveFinished;
        private TeachInCondition _pipetteContactDriveFinishedCondition;
        private bool _pipetteExitPosDriveFinished;
        private TeachInCondition _pipetteExitPosDriveFinishedCondition;
        private int _pipetteNullPosition;
        /// <summary>
        /// Pipette reading at contact from ZeroPoint_PipetteContactDrive. It is not loaded from the
        /// board and is used as the pipette null in both SetNullPositions calls.
        /// </summary>
        private int _pipetteReferncePosition;
        private int _pipetteTrayPosition;
        private int _pipetteVisionBoxPosition;
        private bool _tableInCenter;
        private TeachInCondition _tableInCenterCondition;
        private bool _tableUnderPipette;
        private TeachInCondition _tableUnderPipetteCondition;
        private bool _visionBoxOut;
        private TeachInCondition _visionBoxOutCondition;
        #endregion

        /// <summary>
        /// The base constructor receives the board and motion managers first. The remaining
        /// dependencies are stored before InitStateMachine attaches handlers that use them when
        /// transitions arrive.
        /// </summary>
        public TeachInProcessManagerHR550(IPridanexSystemBoardControlManager systemBoardControlManager,
            IPridanexMotionControlManager motionControlManager,
            ICalnoMexControlManager imageProcessingControlManager,
            IPridanexGeneralDataManager generalDataManager,
            IEventAggregator eventAggregator) :
                base(systemBoardControlManager, motionControlManager)
        {
            _imageProcessingControlManager = imageProcessingControlManager;

            _generalDataManager = generalDataManager;
            _eventAggregator = eventAggregator;
            InitStateMachine();
        }

        /// <summary>
        /// Only the first call does any work, and only a call with disposing true detaches the
        /// handlers and conditions; a call with false just marks the instance disposed. The debug
        /// message is logged on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing Teach in process manager HR550......");
            }

            if (!_disposed)
            {
                if (disposing)
                {
                    // Cleared before anything is detached.
                    IsInitialized = false;

                    TeachInStateMachine.BeforeWorkflowStateChange -=
                        TeachInProcessManagerHR550BeforeWorkflowStateChange;
                    TeachInStateMachine.AllowedActionsChanged -= TeachInStateMachineAllowedActionsChanged;

                    // Detaches the CheckCondition handlers so the condition objects stop calling
                    // back into this instance.
                    RemoveStateMachineConditions();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Each CheckCondition handler in this class only copies its flag into IsTrue; this one
        /// reports the flag that the AutoFocus enter-step sets.
        /// </summary>
        private void AutoFocusFinishedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _isAutofocusFinished;
        }

        /// <summary>
        /// Derives the heating-head null from the head's position at board contact. It runs right
        /// after MoveHeatingHeadOverBoardAndPersistAsync has left the head in contact, reads both
        /// motors, returns the pipette to position 0, and subtracts 50 times the
        /// microsteps-per-millimetre factor from the head reading. For example, a reading of 120000
        /// with a factor of 400 gives 120000 - 20000 = 100000.
        /// </summary>
        private async Task CalculateAndPersistHeaterHeadReferncePositionAsync()
        {
            var motorPositionsAtContact =
                    await
                        MotionControlManager
                            .GetMotorPositionsAsync()
                            .ConfigureAwait(
                                true);

            // A null reading becomes InvalidDataException, which the state-change handler catches,
            // then parks the motors and confirms NextStep.
            if (motorPositionsAtContact == null)
            {
                throw new InvalidDataException();
            }

            // The pipette moves only after both readings are taken, so this move does not affect
            // the head reading used below.
            await MotionControlManager.MovePipetteToPositionAsync(0).ConfigureAwait(true);

            double dist = MotionControlManager.MicroStepsHeatingHeadForOneMillimeter * 50;
            // Item2 is the heating head in the motion manager's tuple, as in the tray and focus
            // readings; the int cast below drops any fraction, so 100000.7 becomes 100000.
            double heatingHeadPosNull =
                 motorPositionsAtContact.Item2 - dist;

            // The pipette null is the reference taught in ZeroPoint_PipetteContactDrive, so that
            // state has to run earlier in the same teach-in. Otherwise _pipetteReferncePosition
            // holds whatever value it had before.
            MotionControlManager.SetNullPositions((int)heatingHeadPosNull, _pipetteReferncePosition);
            // Both null fields are updated so the following board write carries them; the tray and
            // vision-box fields go out with whatever they currently hold.
            _pipetteNullPosition = _pipetteReferncePosition;
            _heatingHeadNullPosition = (int)heatingHeadPosNull;

            await UpdateMotorpositionsInSystemBoardControlManagerAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Leave-step for the old state. Only leaving PlacePlateOnTray does anything: it switches
        /// off the laser that the enter-step of that state switched on.
        /// </summary>
        private async Task
            FromWorkflowStateChangeAsync(
            TeachInState fromTeachInState,
            WorkflowStateChangedEventArgs e)
        {
            if (fromTeachInState.Name.Equals(TeachInStateType.PlacePlateOnTray))
            {
                await SystemBoardControlManager.SetLaserAsync(false).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Scans the pipette for the sharpest image in two passes. The coarse pass makes 20
        /// relative steps of 8000 microsteps and scores frames from i = 2 on, keeping the motor
        /// positions of the best score. At i == 19 it returns one coarse step before the best
        /// position, shrinks the step to 1600 and restarts i, so a fine pass of 19 steps follows.
        /// The best reading then becomes the vision-box positions.
        /// </summary>
        private async Task GetBestFocusPositionAsync()
        {
            await
                SystemBoardControlManager.SetVisionBoxLedAsync(false, true, 0, 100)
                    .ConfigureAwait(false);

            // Fixed start of the scan; every later move in the loop is relative to the position
            // reached here.
            await MotionControlManager.MovePipetteToPositionAsync(45).ConfigureAwait(false);

            // Waits only while the lens is still undefined; with a known lens the scan starts at
            // once.
            if (SystemBoardControlManager.SystemBoardState.CameraLens == ObjectLensType.Undefined)
            {
                await SystemBoardControlManager.WaitForObjectLensChangedAsync().ConfigureAwait(false);
            }

            // Published before the loop, so subscribers receive the mode change before the first
            // ImagesChanged call.
            _eventAggregator.Publish(new ImageProcessingModeChangedEvent(false), PublicationThread.UIThread);

            // Starting at -1 lets the first score above -1 become the best. It is not reset for
            // the fine pass, so a fine step replaces the stored position only when it beats every
            // earlier score, coarse ones included.
            double oldFocusValue = -1;

            // We need the motor position for the end of the teach in.
            Tuple<int, int> motorFocusPosition = null;

            // One instance is reused for the whole scan; best and current values are overwritten
            // in place.
            FocusCalibrationEventArgs args = new FocusCalibrationEventArgs();

            BitmapSource background = null;
            BitmapSource foreground = null;
            // img is replaced only when a frame arrives, so a step without a frame scores the
            // previous image again.
            BitmapSource img = null;

            // Coarse step size; 8000 * 2 / 10 turns it into 1600 for the fine pass.
            int microsteps = 8000;
            // True for the coarse pass only; clearing it when the fine pass starts keeps the
            // restart at i == 19 from happening a second time.
            bool roughFocusPositionFound = true;

            for (int i = 0; i < 20; i++)
            {
                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Each step first waits for the vision box to reach its active position, using the
                // run's token so that cancelling ends the wait.
                await
                    SystemBoardControlManager.WaitForVisionBoxInActivePositionAsync(
                        CancellationTokenSource.Token)
                        .ConfigureAwait(true);

                await
                    SystemBoardControlManager.SetVisionBoxLedAsync(false, true, 100, 100)
                        .ConfigureAwait(true);

                // The move comes before the frame is read, so the frame at i = 2 is taken three
                // coarse steps past the start, 24000 microsteps beyond it.
                await MotionControlManager.MovePipetteRelativeInMicrostepsSecureAsync(microsteps).ConfigureAwait(false);

                // Check focus
                System.Drawing.Bitmap bitmap = _imageProcessingControlManager.VisionBoxAdapter.PridanexCam.GetLastImageFromLiveStream();
                _imageProcessingControlManager.VisionBoxAdapter.FindFocusAlgorithm.SelectedOptic = Optic.Blue;

                if (bitmap != null)
                {
                    img = ImageHelper.CreateBitmapSourceFromBitmap(bitmap);
                }

                if (img != null)
                {
                    _imageProcessingControlManager.VisionBoxAdapter.FindFocusAlgorithm.InputRedImage =
                        ImageHelper.BitmapFromSource(img);
                }

                // Runs on the last assigned input image; FocusValue is read from the algorithm
                // afterwards.
                _imageProcessingControlManager.VisionBoxAdapter.FindFocusAlgorithm.Execute();

                // Both outputs are converted when either one exists; when neither exists, the
                // previous background and foreground stay in place.
                if (_imageProcessingControlManager.VisionBoxAdapter.FindFocusAlgorithm.OutputBackgroundImage != null ||
                    _imageProcessingControlManager.VisionBoxAdapter.FindFocusAlgorithm.OutputForegroundImage != null)
                {
                    background =
                        ImageHelper.CreateBitmapSourceFromBitmap(
                            _imageProcessingControlManager.VisionBoxAdapter.FindFocusAlgorithm.OutputBackgroundImage);
                    foreground =
                        ImageHelper.CreateBitmapSourceFromBitmap(
                            _imageProcessingControlManager.VisionBoxAdapter.FindFocusAlgorithm.OutputForegroundImage);
                }

                // Steps i = 0 and 1 are neither scored nor reported. Because the fine pass starts
                // at i = 1, only its first step is skipped.
                if (i > 1)
                {
                    double focusValue = _imageProcessingControlManager.VisionBoxAdapter.FindFocusAlgorithm.FocusValue;

                    // Strictly greater, so an equal score keeps the earlier position and images.
                    if (oldFocusValue < focusValue)
                    {
                        oldFocusValue = focusValue;

                        // Memorize the position
                        motorFocusPosition = await MotionControlManager.GetMotorPositionsAsync().ConfigureAwait(true);
                        // The best images and score are stored together with the position and stay
                        // until a higher score replaces them.
                        args.BestBackgroundFocusImage = background;
                        args.BestForegroundFocusImage = foreground;
                        args.BestFocusImage = img;
                        args.BestFocusValue = focusValue;
                    }

                    // The current values change on every scored step, whether or not it is the
                    // best.
                    args.CurrentBackgroundFocusImage = background;
                    args.CurrentForegroundFocusImage = foreground;
                    args.CurrentFocusValue = focusValue;
                    args.CurrentFocusImage = img;

                    // Handlers run on the thread that continues the loop; after the
                    // ConfigureAwait(false) awaits above, this need not be the UI thread.
                    ImagesChanged?.Invoke(this, args);
                }

                // After no rough position is found, and the last position is reached
                // move to the focus position.
                if (i == 19 && motorFocusPosition != null && roughFocusPositionFound)
                {
                    // Goes back one coarse step from the best position, so the forward fine pass
                    // covers the area around it. A best pipette position of 48000 restarts the
                    // scan at 40000, and 19 fine steps of 1600 reach 70400.
                    await
                        MotionControlManager.MovePipetteToPositionByMotorStepsAsync(motorFocusPosition.Item1 -
                                                                                    microsteps).ConfigureAwait(true);

                    // Integer arithmetic, with the multiplication first: 8000 gives 1600, and a
                    // step of 8005 would give 1601 instead of the 1600 that dividing first yields.
                    microsteps = microsteps * 2 / 10;
                    // The loop increment turns this 0 into 1, so the fine pass ends when i reaches
                    // 19 again, now with the flag cleared.
                    i = 0;
                    roughFocusPositionFound = false;
                }
            }

            // Null when no scored step beat -1 (the restart is then skipped and the loop ends
            // after 20 steps), or when the position read at the best step returned nothing.
            if (motorFocusPosition == null)
            {
                throw new InvalidDataException();
            }

            // Calculate and persist the positions.
            // The heating head vision position is taken unchanged from the same reading, while the
            // pipette value passes through TakePositionWithDeltaComponent first.
            _pipetteVisionBoxPosition = MotionControlManager.TakePositionWithDeltaComponent(motorFocusPosition.Item1);
            _heatingHeadVisionBoxPosition = motorFocusPosition.Item2;

            // The pipette drives to the corrected position before the board is updated.
            await MotionControlManager.MovePipetteToPositionByMotorStepsAsync(_pipetteVisionBoxPosition);

            // Nothing is deleted when no entry exists under the key.
            var offsetForPixelShift = _generalDataManager.GetGeneralData(MOTOROFFSETFORPIXELSHIFT);

            if (offsetForPixelShift != null)
            {
                _generalDataManager.DeleteGeneralData(offsetForPixelShift.ID);
            }

            // Update the system board
            await UpdateMotorpositionsInSystemBoardControlManagerAsync().ConfigureAwait(true);

            // The motion board is re-initialised only after the board holds the new vision-box
            // positions.
            await MotionControlManager.InitMotionControlBoardAsync().ConfigureAwait(true);


            // The closing event keeps the last images but reports zero for both scores, which
            // tells subscribers the scan has ended.
            args.CurrentFocusValue = 0;
            args.BestFocusValue = 0;
            ImagesChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Loads the board's six positions into the fields in Item1..Item6 order. On a null result
        /// the fields keep their earlier values, and the next six-value write sends those back.
        /// </summary>
        private async Task GetTeachInValuesFromDeviceAsync()
        {
            var motorValues = await SystemBoardControlManager.GetMotorPositionsAsync().ConfigureAwait(false);

            if (motorValues != null)
            {
                _heatingHeadNullPosition = motorValues.Item1;
                _heatingHeadTrayPosition = motorValues.Item2;
                _heatingHeadVisionBoxPosition = motorValues.Item3;
                _pipetteNullPosition = motorValues.Item4;
                _pipetteTrayPosition = motorValues.Item5;
                _pipetteVisionBoxPosition = motorValues.Item6;
            }
        }

        private void HeaterHead2ExitPositionDriveFinishedConditionOnCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _heaterHead2ExitPositionDriveFinished;
        }

        private void HeaterHeadExitposDriveFinishedConditionOnCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _heaterHeadExitPosDriveFinished;
        }

        /// <summary>
        /// Loads the state definitions from the embedded resource, then attaches the three
        /// state-machine handlers and creates the conditions. Without the resource it returns false
        /// before attaching anything.
        /// </summary>
        private bool InitStateMachine()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing teach in process state machine......");
            }

            using (var resource = GetType()
                .Module.Assembly.GetManifestResourceStream(
                    "Pridanex.HRSoft.HR550.HRSoftControl.Data." +
                    "StateMachineDefinitionTeachIn.xml"))
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                if (resource == null) return false;
                TeachInStateMachine.LoadWorkflowStatesFromResourceStream(resource);
                resource.Close();
            }

            // Registered only after the definitions are loaded, so no handler sees the loading
            // itself.
            TeachInStateMachine.BeforeWorkflowStateChange +=
                TeachInProcessManagerHR550BeforeWorkflowStateChange;
            TeachInStateMachine.ActualWorkflowStateChanged +=
                TeachInProcessManagerHR500WorkflowStateChanged;
            TeachInStateMachine.AllowedActionsChanged += TeachInStateMachineAllowedActionsChanged;

            InitStateMachineConditions();
            return true;
        }

        /// <summary>
        /// Fetches each condition object by type and attaches a handler that reports the matching
        /// flag. RemoveStateMachineConditions detaches these handlers on dispose, so any handler
        /// added here needs a matching removal there.
        /// </summary>
        private void InitStateMachineConditions()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    "Initializing the teach in process state machine conditions.......");
            }

            _pipetteContactDriveFinishedCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.PipetteContactDriveFinished);
            _pipetteContactDriveFinishedCondition.CheckCondition += PipetteContactDriveFinishedConditionOnCheckCondition;

            _heaterHeadExitPosDriveFinishedCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.HeaterHeadExitposDriveFinished);
            _heaterHeadExitPosDriveFinishedCondition.CheckCondition +=
                HeaterHeadExitposDriveFinishedConditionOnCheckCondition;

            _tableUnderPipetteCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.TableUnderPippete);
            _tableUnderPipetteCondition.CheckCondition += TableUnderPippeteConditionOnCheckCondition;

            _isAutoFocusFinishedCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.AutofocusFinished);
            _isAutoFocusFinishedCondition.CheckCondition += AutoFocusFinishedConditionCheckCondition;

            _pipetteExitPosDriveFinishedCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.PipetteExitPosDriveFinished);
            _pipetteExitPosDriveFinishedCondition.CheckCondition +=
                PipetteExitPosDriveFinishedConditionOnCheckCondition;

            _isFetchedFinishedCondition = 
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.FetchPlateFromTrayFinished);
            _isFetchedFinishedCondition.CheckCondition += IsFetchedFinishedCheckCondition;

            _tableInCenterCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.TableInCenter);
            _tableInCenterCondition.CheckCondition += TableInCenterConditionOnCheckCondition;

            _visionBoxOutCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.VisionBoxOut);
            _visionBoxOutCondition.CheckCondition += VisionBoxOutConditionOnCheckCondition;

            _heaterHead2ExitPositionDriveFinishedCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.HeaterHead2ExitPositionDriveFinished);
            _heaterHead2ExitPositionDriveFinishedCondition.CheckCondition +=
                HeaterHead2ExitPositionDriveFinishedConditionOnCheckCondition;
            _moveVisionbox2ParkPosFinishedCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.MoveVisionbox2ParkposFinished);
            _moveVisionbox2ParkPosFinishedCondition.CheckCondition +=
                MoveVisionbox2ParkposFinishedConditionOnCheckCondition;
            _isPlatePlacedFinishedCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.PlacePlateOnBoardFinished);
            _isPlatePlacedFinishedCondition.CheckCondition += PlacePlateOnPlateFinishedConditionOnCheckCondition;

            _isStartPositionFinishedCondition =
                TeachInCondition.GetWorkflowCondition(TeachInConditionType.IsStartPositionFinished);
            _isStartPositionFinishedCondition.CheckCondition += IsStartPosotionFinishedConditionOnCheckCondition;
        }

        private void IsFetchedFinishedCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _isFetchedFinished;
        }

        private void IsStartPosotionFinishedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _isStartPositionFinished;
        }

        /// <summary>
        /// Moves the heating head by a relative 170, then on to contact, and checks that positions
        /// can be read. It stores nothing; CalculateAndPersistHeaterHeadReferncePositionAsync reads
        /// the contact position again.
        /// </summary>
        private async Task MoveHeatingHeadOverBoardAndPersistAsync()
        {
            await MotionControlManager.MoveHeatingHeadRelativeAsync(170).ConfigureAwait(false);

            await MotionControlManager.MoveHeatingHeadToContactAsync().ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();

            var heatingHeadPos = await MotionControlManager.GetMotorPositionsAsync().ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();

            if (heatingHeadPos == null)
            {
                throw new InvalidDataException();
            }
        }

        private void MoveVisionbox2ParkposFinishedConditionOnCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _moveVisionbox2ParkPosFinished;
        }

        private void PipetteContactDriveFinishedConditionOnCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _pipetteContactDriveFinished;
        }

        private void PipetteExitPosDriveFinishedConditionOnCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _pipetteExitPosDriveFinished;
        }

        private void PlacePlateOnPlateFinishedConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _isPlatePlacedFinished;
        }

        /// <summary>
        /// Called only from Dispose. It expects InitStateMachineConditions to have filled the
        /// condition fields it touches.
        /// </summary>
        private void RemoveStateMachineConditions()
        {
            _pipetteContactDriveFinishedCondition.CheckCondition -= PipetteContactDriveFinishedConditionOnCheckCondition;
            _heaterHeadExitPosDriveFinishedCondition.CheckCondition -=
                HeaterHeadExitposDriveFinishedConditionOnCheckCondition;
            _isFetchedFinishedCondition.CheckCondition -= IsFetchedFinishedCheckCondition;
            _tableUnderPipetteCondition.CheckCondition -= TableUnderPippeteConditionOnCheckCondition;
            _pipetteExitPosDriveFinishedCondition.CheckCondition -=
                PipetteExitPosDriveFinishedConditionOnCheckCondition;
            _tableInCenterCondition.CheckCondition -= TableInCenterConditionOnCheckCondition;
            _visionBoxOutCondition.CheckCondition -= VisionBoxOutConditionOnCheckCondition;
            _heaterHead2ExitPositionDriveFinishedCondition.CheckCondition -=
                HeaterHead2ExitPositionDriveFinishedConditionOnCheckCondition;
            _moveVisionbox2ParkPosFinishedCondition.CheckCondition -=
                MoveVisionbox2ParkposFinishedConditionOnCheckCondition;
            _isPlatePlacedFinishedCondition.CheckCondition -= PlacePlateOnPlateFinishedConditionOnCheckCondition;
            _isStartPositionFinishedCondition.CheckCondition -= IsStartPosotionFinishedConditionOnCheckCondition;
        }

        private void TableInCenterConditionOnCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _tableInCenter;
        }

        private void TableUnderPippeteConditionOnCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _tableUnderPipette;
        }

        // ReSharper disable once AsyncVoidMethod
        private async void TeachInProcessManagerHR500WorkflowStateChanged(object sender,
            WorkflowStateChangedEventArgs e)
        {
            // Transitions where either state is not a TeachInState are ignored. Because the
            // handler is async void, the code that raised the event regains control at the first
            // incomplete await while the moves continue.
            var toTeachInState = e.ToState as TeachInState;
            var fromTeachInState = e.FromState as TeachInState;

            if (toTeachInState == null || fromTeachInState == null) return;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    $"Teach in process work flow state is changed from state'{fromTeachInState}' to '{toTeachInState}'");
            }

            // Leaving a state is handled before entering the new one, so the laser is off before
            // the next state's moves start. Cancellation and positions that cannot be read are
            // caught here. Then, unless the machine is already in DONE, the laser is switched
            // off, the motors park and NextStep is confirmed, which leads a cancelled run to DONE.
            try
            {
                await FromWorkflowStateChangeAsync(fromTeachInState, e).ConfigureAwait(true);
                await ToWorkflowStateChangeAsync(toTeachInState, e).ConfigureAwait(true);
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is InvalidDataException)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"{ex.GetType().Name} occurs in TeachInProcessManagerHR500WorkflowStateChanged.", ex);
                }

                // Skipped once the machine is in DONE, so a late cancellation neither moves motors
                // nor confirms another action.
                if (!TeachInStateMachine.CurrentWorkflowState.Name.Equals(TeachInStateType.DONE))
                {
                    await SystemBoardControlManager.SetLaserAsync(false).ConfigureAwait(true);
                    await MotionControlManager.MoveMotorsToParkPositionAsync().ConfigureAwait(true);
                    TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.NextStep);
                }
            }
        }

        /// <summary>
        /// Never vetoes a transition; every state change the machine requests goes ahead.
        /// </summary>
        private void TeachInProcessManagerHR550BeforeWorkflowStateChange(object sender,
            CancelWorkflowStateChangedEventArgs e)
        {
            e.Cancel = false;
        }

        /// <summary>
        /// Forwards allowed-action changes to OnTeachInActionListChanged so listeners on this
        /// manager hear about them.
        /// </summary>
        private void TeachInStateMachineAllowedActionsChanged(object sender, EventArgs e)
        {
            OnTeachInActionListChanged();
        }

        /// <summary>
        /// Lifts the pipette by a relative 50, drives the heating head onto the board, derives and
        /// sends the head null, then parks the head.
        /// </summary>
        private async Task ToHeaterHeaderBoardContact_ExitPosDriveAsync()
        {
            await MotionControlManager.MovePipetteRelativeAsync(50).ConfigureAwait(true);

            await MoveHeatingHeadOverBoardAndPersistAsync().ConfigureAwait(false);

            // just in case if we need different coordination systems.
            await CalculateAndPersistHeaterHeadReferncePositionAsync().ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();

            // The head parks only after the null has been sent to the motion controller and the
            // board.
            await MotionControlManager.MoveHeatingHeadToParkPositionAsync().ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Teaches the tray pair: it drives the pipette to 40 and then to contact, takes Item1 as
        /// the pipette tray position and Item2 as the head tray position, and writes all six
        /// positions to the board.
        /// </summary>
        private async Task ToMovePipetteToContactWithTrayAndPersistAsync()
        {
            await MotionControlManager.MovePipetteToPositionAsync(40).ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();

            await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();

            var pipettePos = await MotionControlManager.GetMotorPositionsAsync().ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();

            if (pipettePos == null)
            {
                throw new InvalidDataException();
            }

            _pipetteTrayPosition = pipettePos.Item1;
            _heatingHeadTrayPosition = pipettePos.Item2;

            // Update the system board
            await UpdateMotorpositionsInSystemBoardControlManagerAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Always writes all six positions together. Fields not taught in this run must therefore
        /// already hold the board's values, which GetTeachInValuesFromDeviceAsync loads on
        /// ZeroPoint_Pipette2RefPosition. The argument order matches the Item1..Item6 order read
        /// there.
        /// </summary>
        private async Task UpdateMotorpositionsInSystemBoardControlManagerAsync()
        {
            await
                SystemBoardControlManager.SetMotorPositionsAsync(_heatingHeadNullPosition,
                    _heatingHeadTrayPosition,
                    _heatingHeadVisionBoxPosition,
                    _pipetteNullPosition,
                    _pipetteTrayPosition,
                    _pipetteVisionBoxPosition).ConfigureAwait(true);
        }

        /// <summary>
        /// Drives the pipette to contact and keeps that reading as the pipette reference.
        /// </summary>
        private async Task ToMovePipetteToZeroPosAndPersitAyncAsync()
        {
            await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();

            var pipettePos = await MotionControlManager.GetMotorPositionsAsync().ConfigureAwait(true);

            // Check Cancel
            CancellationTokenSource.Token.ThrowIfCancellationRequested();

            if (pipettePos == null)
            {
                throw new InvalidDataException();
            }

            _pipetteReferncePosition = pipettePos.Item1;

            // The heating-head null is sent as 0 here and replaced when the heater-head contact
            // state computes it.
            MotionControlManager.SetNullPositions(0, _pipetteReferncePosition);
        }

        /// <summary>
        /// Moves no motor; it only waits until the board reports the vision box active and the tray
        /// centred, or the token is cancelled.
        /// </summary>
        private async Task ToMoveTable2Center_VisionBoxOutAyncAsync()
        {
            await
                SystemBoardControlManager.WaitForVisionBoxIsActiveAndTrayInCenterPositionAsync(
                    CancellationTokenSource.Token)
                    .ConfigureAwait(true);
        }


        /// <summary>
        /// Takes the token as a parameter, while the other waits read CancellationTokenSource
        /// directly; the caller passes the same token.
        /// </summary>
        private async Task ToMoveTableUnderPipetteAsync(CancellationToken token)
        {
            await
                SystemBoardControlManager.WaitForTrayUnderPipetteAsync(token).ConfigureAwait(true);
        }

        /// <summary>
        /// Waits for the board to report the vision box in standby; no motor is moved here.
        /// </summary>
        private async Task ToMoveVisionBox2ParkPosAsync()
        {
            await
                SystemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync(CancellationTokenSource.Token)
                    .ConfigureAwait(true);
        }

        /// <summary>
        /// Enter-step dispatch on the new state's name; a state not listed here does nothing.
        /// PlacePlateOnTray and FinishTeachIn confirm no action here, while most other branches
        /// confirm TIMER_ELAPSED once their flag is true.
        /// </summary>
        private async Task ToWorkflowStateChangeAsync(
            TeachInState toTeachInState,
            WorkflowStateChangedEventArgs e)
        {
            // ZeroPoint_Pipette2RefPosition loads the stored positions and replaces the cancellation
            // source, so an earlier cancellation does not abort this run. It then drives to the
            // reference position and waits for the vision box standby. No action is confirmed here.
            if (toTeachInState.Name.Equals(TeachInStateType.ZeroPoint_Pipette2RefPosition))
            {
                await GetTeachInValuesFromDeviceAsync().ConfigureAwait(false);

                // reinit the cancellationToken:
                CancellationTokenSource = new CancellationTokenSource();

                // The start flag is cleared first, so its condition reads false while the
                // reference drive and the standby wait run.
                _isStartPositionFinished = false;
                _isStartPositionFinishedCondition.RecheckCondition();

                await MotionControlManager.MoveToReferencePositionAsync().ConfigureAwait(false);

                CancellationTokenSource.Token.ThrowIfCancellationRequested();
                await SystemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync(CancellationTokenSource.Token).ConfigureAwait(false);

                _isStartPositionFinished = true;
                _isStartPositionFinishedCondition.RecheckCondition();
            }
            else if (toTeachInState.Name.Equals(
                TeachInStateType.ZeroPoint_PipetteContactDrive))
            {
                _pipetteContactDriveFinished = false;
                _pipetteContactDriveFinishedCondition.RecheckCondition();

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                await ToMovePipetteToZeroPosAndPersitAyncAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _pipetteContactDriveFinished = true;
                _pipetteContactDriveFinishedCondition.RecheckCondition();

                // Confirmed only after the flag is true and rechecked, so the transition sees the
                // condition met.
                TeachInStateMachine.ConfirmWorkflowAction(
                    TeachInActionType.TIMER_ELAPSED);
            }
            else if (toTeachInState.Name.Equals(TeachInStateType.ZeroPoint_HeaterHeadBoardContact_ExitposDrive))
            {
                _heaterHeadExitPosDriveFinished = false;
                _heaterHeadExitPosDriveFinishedCondition.RecheckCondition();

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                await ToHeaterHeaderBoardContact_ExitPosDriveAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _heaterHeadExitPosDriveFinished = true;
                _heaterHeadExitPosDriveFinishedCondition.RecheckCondition();

                TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.TIMER_ELAPSED);
            }
            else if (toTeachInState.Name.Equals(TeachInStateType.Tray_MoveTableUnderPipette))
            {
                _tableUnderPipette = false;
                _tableUnderPipetteCondition.RecheckCondition();

                await ToMoveTableUnderPipetteAsync(CancellationTokenSource.Token)
                    .ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _tableUnderPipette = true;
                _tableUnderPipetteCondition.RecheckCondition();

                TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.TIMER_ELAPSED);
            }
            else if (toTeachInState.Name.Equals(TeachInStateType.Tray_PipetteContact_ExitPosDrive))
            {
                _pipetteExitPosDriveFinished = false;
                _pipetteExitPosDriveFinishedCondition.RecheckCondition();
                // The tray readings are taken and written at contact, before the pipette backs
                // off.
                await ToMovePipetteToContactWithTrayAndPersistAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Backs the pipette off the tray by a relative -20.
                await MotionControlManager.MovePipetteRelativeAsync(-20).ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _pipetteExitPosDriveFinished = true;
                _pipetteExitPosDriveFinishedCondition.RecheckCondition();
                TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.TIMER_ELAPSED);
            }
            else if (toTeachInState.Name.Equals(TeachInStateType.PlacePlateOnTray))
            {
                // Switched off again when this state is left, or in the shared catch if the run is
                // cancelled.
                await SystemBoardControlManager.SetLaserAsync(true).ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();
            }
            else if (toTeachInState.Name.Equals(TeachInStateType.FetchPlateFromTray))
            {
                _isFetchedFinished = false;
                _isFetchedFinishedCondition.RecheckCondition();
                // A relative 15 before the contact drive.
                await MotionControlManager.MovePipetteRelativeAsync(15).ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Motion positions and deltas are set while the pipette is still at contact.
                await MotionControlManager.PositionsOfMotionControlInitAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                await MotionControlManager.SetMotorPositionsAndDeltasAsync().ConfigureAwait(false);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Vacuum goes on with the pipette in contact and before it parks, so the pipette
                // parks with suction on.
                await SystemBoardControlManager.SetVacuumAsync(true).ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                // There is no cancellation check between parking and setting the flag.
                await MotionControlManager.MovePipetteToParkPositionAsync().ConfigureAwait(true);

                _isFetchedFinished = true;
                _isFetchedFinishedCondition.RecheckCondition();
                TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.TIMER_ELAPSED);

            }
            else if (toTeachInState.Name.Equals(TeachInStateType.VisionBox_Table2Center_VisionBoxOut))
            {
                // Both flags are cleared and rechecked before the wait, so both conditions read
                // false while the table and vision box move.
                _tableInCenter = false;
                _visionBoxOut = false;
                _tableInCenterCondition.RecheckCondition();
                _visionBoxOutCondition.RecheckCondition();
                await ToMoveTable2Center_VisionBoxOutAyncAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                // As in the autofocus scan, this waits only while the lens is undefined.
                if (SystemBoardControlManager.SystemBoardState.CameraLens == ObjectLensType.Undefined)
                {
                    await SystemBoardControlManager.WaitForObjectLensChangedAsync().ConfigureAwait(false);
                }

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _tableInCenter = true;
                _visionBoxOut = true;
                _tableInCenterCondition.RecheckCondition();
                _visionBoxOutCondition.RecheckCondition();
                TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.TIMER_ELAPSED);
            }
            else if (toTeachInState.Name.Equals(TeachInStateType.AutoFocus))
            {
                _isAutofocusFinished = false;
                _isAutoFocusFinishedCondition.RecheckCondition();
                _heaterHead2ExitPositionDriveFinishedCondition.RecheckCondition();
                // Throws InvalidDataException when no focus position was found, which ends the run
                // through the shared catch.
                await GetBestFocusPositionAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _isAutofocusFinished = true;
                _isAutoFocusFinishedCondition.RecheckCondition();
                TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.TIMER_ELAPSED);
            }

            else if (toTeachInState.Name.Equals(TeachInStateType.VisionBox_Visionbox2Parkpos))
            {
                _moveVisionbox2ParkPosFinished = false;
                _moveVisionbox2ParkPosFinishedCondition.RecheckCondition();
                await ToMoveVisionBox2ParkPosAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _moveVisionbox2ParkPosFinished = true;
                _moveVisionbox2ParkPosFinishedCondition.RecheckCondition();
                TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.TIMER_ELAPSED);
            }
            else if (toTeachInState.Name.Equals(TeachInStateType.PlacePlateOnBoard))
            {
                _isPlatePlacedFinished = false;
                _isPlatePlacedFinishedCondition.RecheckCondition();
                // Pipette to 20, head to its Distance50mm position, pipette close to the board and
                // then to contact, in that order with cancellation checks between.
                await MotionControlManager.MovePipetteToPositionAsync(20).ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                await MotionControlManager.MoveHeatingHeadToPositionAsync(PridanexHeaterHeadPositionType.Distance50mm)
                    .ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                await MotionControlManager.MovePipetteCloseToBoardAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                // The lambda creates both park moves only when PutDownComponentAsync calls it, and
                // the two then run concurrently through Task.WhenAll.
                await
                    MotionControlManager.PutDownComponentAsync(
                        () => Task.WhenAll(
                            MotionControlManager.MovePipetteToParkPositionAsync(),
                            MotionControlManager.MoveHeatingHeadToParkPositionAsync()))
                    .ConfigureAwait(false);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();

                _isPlatePlacedFinished = true;
                _isPlatePlacedFinishedCondition.RecheckCondition();
                TeachInStateMachine.ConfirmWorkflowAction(
                    TeachInActionType.TIMER_ELAPSED);
            }
            else if (toTeachInState.Name.Equals(TeachInStateType.FinishTeachIn))
            {
                // Both park moves start before the await, so they run concurrently; nothing is
                // confirmed afterwards.
                var moveHeadTask = MotionControlManager.MoveHeatingHeadToParkPositionAsync();
                var movePipetteTask = MotionControlManager.MovePipetteToParkPositionAsync();
                await Task.WhenAll(new List<Task>() { moveHeadTask, movePipetteTask }).ConfigureAwait(true);

                // Check Cancel
                CancellationTokenSource.Token.ThrowIfCancellationRequested();
            }
        }

        private void VisionBoxOutConditionOnCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _visionBoxOut;
        }
    }
}
