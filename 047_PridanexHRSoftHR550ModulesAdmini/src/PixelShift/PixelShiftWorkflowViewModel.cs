/*
 * Drives a multi-step hardware pixel shift procedure on the device: it prepares the system board
 * and motors, shows a four-group step list in its own view, and follows a workflow manager through
 * its states. The manager is created in the constructor and owns the state machine. This view
 * model only asks it for transitions (next or cancel) and reflects each reported state change by
 * marking groups done, selecting the matching group and step, and enabling steps the manager
 * allows. The handlers for state changes and device buttons are attached in OnNavigatedTo and
 * detached in OnNavigatedFrom, so state changes reach the UI only while the view is shown.
 * StartPixelShiftWorkflowAsync must run first; it readies the hardware, navigates to the view and
 * then requests the first transition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Utils.Commands;
using Pridanex.HRSoft.HR550.HRSoftControl.Manager;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift.PixelShiftStateViewModels.Finished;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift.PixelShiftStateViewModels.Preparation;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift.PixelShiftStateViewModels.TakeImages;
using log4net;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift
{
    /// <summary>
    /// View model for the pixel shift view; it also receives the device's physical Next and Abort
    /// button events and acts as a Prism navigation target.
    /// </summary>
    public class PixelShiftWorkflowViewModel : BaseViewModel,
                                                       IEventHandler<PridanexDeviceNextButtonReleasedEvent>,
                                                       IEventHandler<PridanexDeviceAbortButtonReleasedEvent>,
                                                       INavigationAware
    {
        #region private members

        /// <summary>
        /// One logger for the type, used only for debug messages about step setup, cancellation and
        /// state changes.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The device options view model whose View is where Abort navigates back to.
        /// </summary>
        private readonly BaseDeviceOptionsViewModel _deviceOptionsViewModel;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICalnoMexControlManager _imageProcessingControlManager;
        private readonly ILoadingService _loadingService;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexMotionControlManager _motionControlManager;
        /// <summary>
        /// Created here rather than injected, so every step view model that gets this instance
        /// shares the same state machine as this class.
        /// </summary>
        private readonly IWorkflowManager _pixelShiftManager;
        /// <summary>
        /// Built once with this instance as DataContext and handed to the region on each start, so
        /// the bindings survive repeated runs.
        /// </summary>
        private readonly PixelShiftWorkflowView _pixelShiftWorkflowView;
        private readonly IRegionManager _regionManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Backing field of CurrentGroupStep, kept equal to the collection view's current item by
        /// GroupStepsViewOnCurrentChanged.
        /// </summary>
        private WorkflowGroupStep _currentGroupStep;
        /// <summary>
        /// Backing field of GroupSteps; the groups are ordered by ascending Index (1 to 4), which
        /// the Index based group choice below relies on.
        /// </summary>
        private List<WorkflowGroupStep> _groupSteps;

        #endregion

        #region constructor

        /// <summary>
        /// Stores the services, creates the workflow manager and the view, then builds the commands
        /// and the step groups; the step building already reads the manager's current state, so the
        /// manager must exist first.
        /// </summary>
        public PixelShiftWorkflowViewModel(BaseDeviceOptionsViewModel deviceOptionsViewModel,
                                           IRegionManager regionManager,
                                           IPridanexSystemBoardControlManager systemBoardControlManager,
                                           IPridanexMotionControlManager motionControlManager,
                                           ICalnoMexControlManager imageProcessingControlManager,
                                           IEventAggregator eventAggregator,
                                           ILocalizationService localizationService,
                                           ILoadingService loadingService)
        {
            _deviceOptionsViewModel = deviceOptionsViewModel;
            _regionManager = regionManager;
            _systemBoardControlManager = systemBoardControlManager;
            _motionControlManager = motionControlManager;
            _imageProcessingControlManager = imageProcessingControlManager;
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;
            _loadingService = loadingService;

            //Manager instantiation
            _pixelShiftManager = new PixelShiftWorkflowManagerHr550(systemBoardControlManager,
                                                                    motionControlManager,
                                                                    imageProcessingControlManager,
                                                                    eventAggregator);

            //View instantiation
            _pixelShiftWorkflowView = new PixelShiftWorkflowView
            {
                DataContext = this
            };

            InitCommands();
            // Builds the groups, wires the collection view and syncs the selection to whatever
            // state the manager starts in.
            InitPixesShiftSteps();
        }

        #endregion

        #region interface implementation

        #region IEventHandler impl.

        /// <summary>
        ///     This method is the handler for the event <see cref="PridanexDeviceNextButtonReleasedEvent" />.
        /// </summary>
        /// <param name="event"></param>
        public async void HandleEvent(PridanexDeviceNextButtonReleasedEvent @event)
        {
            // The device Next button takes the same path as the on-screen Next, so the manager's
            // allowed-action check in CanExecuteNextCommand applies to both.
            await NextCommand?.Execute();
        }

        /// <summary>
        ///     This method is the handler for the event <see cref="PridanexDeviceAbortButtonReleasedEvent" />.
        /// </summary>
        /// <param name="event"></param>
        public async void HandleEvent(PridanexDeviceAbortButtonReleasedEvent @event)
        {
            // The device Abort button runs the same cancel-and-navigate-back path as the on-screen
            // Abort.
            await AbortCommand?.Execute();
        }

        #endregion

        #region INavigationAware

        /// <summary>
        /// Always true, so Prism reuses this single instance and its one view instead of creating a
        /// new target.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Leaving the view stops button handling and state tracking, then cancels the workflow in
        /// the manager.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator?.Unsubscribe(this);

            if (_pixelShiftManager == null)
            {
                return;
            }

            // The handlers are removed before the cancel request, so the transition that the
            // cancel causes is not reflected in this view model's groups.
            _pixelShiftManager.CurrentWorkflowStateChanged -= PixelShiftStateChanged;
            _pixelShiftManager.WorkflowActionListChanged -= PixelShiftActionListChanged;

            _pixelShiftManager.ChangeWorkflowState(PixelShiftActionType.CancelPixelShift);
        }

        /// <summary>
        /// Entering the view starts button handling and state tracking; these subscriptions pair
        /// with the removals in OnNavigatedFrom.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Subscribing routes the device Next and Abort button events to the two HandleEvent
            // methods.
            _eventAggregator?.Subscribe(this);

            // deactivate image processing
            _eventAggregator?.Publish(new ImageProcessingModeChangedEvent(false));

            // From here on every manager transition runs PixelShiftStateChanged and every change
            // of allowed actions runs PixelShiftActionListChanged.
            _pixelShiftManager.CurrentWorkflowStateChanged += PixelShiftStateChanged;
            _pixelShiftManager.WorkflowActionListChanged += PixelShiftActionListChanged;
        }

        #endregion

        #endregion

        #region public members

        /// <summary>
        /// Bound to the Abort button; always executable.
        /// </summary>
        public DelegateCommand AbortCommand { get; set; }

        /// <summary>
        /// The group shown in the detail step view; set through the collection view's currency, not
        /// directly by the workflow code.
        /// </summary>
        public WorkflowGroupStep CurrentGroupStep
        {
            get => _currentGroupStep;
            set => SetProperty(ref _currentGroupStep, value);
        }

        /// <summary>
        /// The four step groups; the same list is the source of WorkflowGroupSteps.
        /// </summary>
        public List<WorkflowGroupStep> GroupSteps
        {
            get => _groupSteps;
            set => SetProperty(ref _groupSteps, value);
        }

        public DelegateCommand NextCommand { get; set; }

        public ICommand PreviousCommand { get; set; }

        /// <summary>
        /// Default collection view over GroupSteps; its current item is the group that
        /// NavigateToState selects.
        /// </summary>
        public ICollectionView WorkflowGroupSteps { get; set; }

        /// <summary>
        /// Readies the hardware, waiting on the user where the vision box or tray is out of place,
        /// then navigates to the view and starts the workflow; ConfigureAwait(true) keeps the later
        /// steps, which touch bound properties and navigation, on the calling UI context.
        /// </summary>
        public async Task StartPixelShiftWorkflowAsync()
        {
            // Initialize divice
            await _systemBoardControlManager.InitSystemControlBoardAsync().ConfigureAwait(true);
            // Both boards are initialised before any board state is read below, since the vision
            // box and tray checks use SystemBoardState.
            await _motionControlManager.InitMotionControlBoardAsync().ConfigureAwait(true);

            // The loading screen stays up through all hardware preparation and is hidden only
            // after the motors are referenced.
            await _loadingService.ShowLoadingScreenAsync("InitializeDeviceLoadingMessage",
                                                         PridanexActionType.DeviceAction)
                                 .ConfigureAwait(true);

            // Kamera-Box herunterfahren
            if (_systemBoardControlManager.SystemBoardState.VisionBoxPosition !=
                PridanexVisionBoxPositionType.InactivePosition)
            {
                await _loadingService.ShowLoadingScreenAsync("VisionboxSlideInHintText",
                                                             PridanexActionType.UserAction)
                                     .ConfigureAwait(true);
                // Blocks until the board reports the vision box in standby; the user action screen
                // above tells the user what to do meanwhile.
                await _systemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync()
                                                .ConfigureAwait(true);
            }

            // Traktisch in Mittelstellung bringen
            if (_systemBoardControlManager.SystemBoardState.TrayPosition != PridanexTrayPositionType.Center)
            {
                await _loadingService.ShowLoadingScreenAsync("MoveTrayTableToCenterPosition",
                                                             PridanexActionType.UserAction)
                                     .ConfigureAwait(true);
                // Same pattern for the tray: a user hint, then a wait until the board reports the
                // centre position.
                await _systemBoardControlManager.WaitForTrayTableInCenterPositionAsync()
                                                .ConfigureAwait(true);
            }

            // Antriebe referenzieren
            await _motionControlManager.ReferenceMotorsAsync().ConfigureAwait(true);

            // Hide loading screen
            await _loadingService.HideLoadingScreenAsync().ConfigureAwait(true);

            // Reset 
            foreach (var groupStep in GroupSteps)
            {
                // Init all "Done" flags to false (prevent showing steps as Done when workflow is restarted)
                groupStep.IsDone = false;
            }

            // Navigate to the calibration workflow
            PrismHelpers.SafeRequestNavigate(_regionManager,
                                             "AdministrationContentRegion",
                                             nameof(PixelShiftWorkflowView),
                                             () => _pixelShiftWorkflowView);

            // The first transition is requested only after navigation to the view, whose
            // OnNavigatedTo attaches the state-change handlers.
            _pixelShiftManager.ChangeWorkflowState(PixelShiftActionType.NextStateAction);
        }

        #endregion

        #region private members

        private bool CanExecuteAbortCommand()
        {
            return true;
        }

        /// <summary>
        /// WPF calls this whenever the command is re-queried; besides answering, it switches the
        /// device's Next button LED to match, so the physical button shows the same availability as
        /// the on-screen one.
        /// </summary>
        private bool CanExecuteNextCommand()
        {
            var next = _pixelShiftManager.IsActionAllowed(PixelShiftActionType.NextStateAction);

            // The LED update is started but not awaited, so the result returns without waiting for
            // the board.
            _systemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.NextButtonLed, next)
                                      .ConfigureAwait(false);

            return next;
        }

        private bool CanExecutePreviousCommand(object obj)
        {
            return false;
        }

        /// <summary>
        /// Cancels the workflow while the state handlers are still attached, so the cancel
        /// transition is still shown, then returns to the device options view.
        /// </summary>
        private void ExecuteAbortCommand()
        {
            _pixelShiftManager.ChangeWorkflowState(PixelShiftActionType.CancelPixelShift);

            // navigate back to the pixel shift device options view
            if (_regionManager != null)
            {
                // The view's runtime type name is used as the navigation target name and the
                // existing view instance is supplied, so the options view is not created anew.
                PrismHelpers.SafeRequestNavigate(_regionManager,
                                                 "AdministrationContentRegion",
                                                 _deviceOptionsViewModel.View.GetType().Name,
                                                 () => _deviceOptionsViewModel.View);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Pixel shift work flow us canceled.");
            }
        }

        /// <summary>
        /// Asks the manager for the next state; the UI follows only when the manager raises
        /// CurrentWorkflowStateChanged.
        /// </summary>
        private void ExecuteNextCommand()
        {
            _pixelShiftManager.ChangeWorkflowState(PixelShiftActionType.NextStateAction);
        }

        private void ExecutePreviousCommand(object obj)
        {
        }

        /// <summary>
        ///     Set current step for the detail step view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void GroupStepsViewOnCurrentChanged(object sender, EventArgs eventArgs)
        {
            // Runs whenever the collection view's current item changes, including from
            // MoveCurrentTo in NavigateToState; a null or non-group current item sets
            // CurrentGroupStep to null.
            CurrentGroupStep = WorkflowGroupSteps?.CurrentItem as WorkflowGroupStep;
        }

        /// <summary>
        /// Next and Abort are DelegateCommands so NextCommand can be re-queried via
        /// RaiseCanExecuteChanged; Previous is a RelayCommand with an object parameter.
        /// </summary>
        private void InitCommands()
        {
            PreviousCommand = new RelayCommand<object>(ExecutePreviousCommand, CanExecutePreviousCommand);
            AbortCommand = new DelegateCommand(ExecuteAbortCommand, CanExecuteAbortCommand);
            NextCommand = new DelegateCommand(ExecuteNextCommand, CanExecuteNextCommand);
        }

        /// <summary>
        /// Builds the fixed step layout: preparation, green images, red images and evaluation, each
        /// step pairing a workflow state type with its view model and a localized hint.
        /// </summary>
        private List<WorkflowGroupStep> InitPixelShiftGroupSteps()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing all the pixel shift group steps and their sub-steps.");
            }

            // One take-images view model is shared by all five image and algorithm steps, so it
            // keeps its data across them; every other step gets its own instance.
            var takeImagesViewModel = new TakeImages_PixelShiftViewModel(_systemBoardControlManager,
                                                                         _imageProcessingControlManager,
                                                                         _pixelShiftManager,
                                                                         _eventAggregator);

            // Some state types appear in more than one group (template to focus position and
            // vision box active in groups 1 and 3, change optic in groups 2 and 3), which is why
            // NavigateToState and SetDoneState have to choose between matching groups.
            var groupSteps = new List<WorkflowGroupStep>
                             {
                                 // Blauen Template bereitstellen
                                 new WorkflowGroupStep(new List<WorkflowStep>
                                                       {
                                                           // Template mittels Laser ausrichten
                                                           new WorkflowStep(PixelShiftStateType.AlignTemplateState,
                                                                            new AlignTemplate1_1PixelShiftViewModel())
                                                           {
                                                               // Hint texts are looked up without a null check
                                                               // while the group titles use a null-conditional, so
                                                               // a null localization service fails here first.
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("AlignTemplateByLaserKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           // Template auf Positionier-Position legen
                                                           new WorkflowStep(PixelShiftStateType.MoveTemplateToFocusPositionState,
                                                                            new TakeTemplate3_2PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                     .GetStringByKey("TemplateToFocusPosKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           // Warten bis Bildaufnahmekamera in Standby Position (nach rechts ausgefahren) ist
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .WaitForVisionBoxInActivePositionState,
                                                                            new
                                                                                WaitForVisionBoxInActivePosition_PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("VisionboxslideoutHintText"),
                                                               HintType = WorkflowStepHintType.Information
                                                           }
                                                       }) {
                                                             // Index orders the groups and is compared to decide
                                                             // direction in SetDoneState and to pick among
                                                             // duplicate state groups.
                                                             Index = 1,
                                                             Title = _localizationService?.GetStringByKey("PreparationStep")
                                                         },
                                 // Grüne (Block / G1) Bilder aufnehmen
                                 new WorkflowGroupStep(new List<WorkflowStep>
                                                       {
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .TakeFirstGreenImageState,
                                                                            takeImagesViewModel)
                                                           {
                                                               // The first and second image steps of each colour
                                                               // share the same take-images view model; only the
                                                               // hint key differs.
                                                               HintText =
                                                                   _localizationService.GetStringByKey("TakeImageAndContinueKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType.WaitForOtherOpticState,
                                                                            new
                                                                                ChangeLens_PixelShiftViewModel(_systemBoardControlManager))
                                                           {
                                                               HintText =
                                                                   _localizationService.GetStringByKey("ChangeOpticKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType.TakeSecondGreenImageState,
                                                                            takeImagesViewModel)
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("TakeImageAndContinueWithNextKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           }
                                                       }) {
                                                             // Group 2 holds the green image steps with an optic
                                                             // change between the two images.
                                                             Index = 2,
                                                             Title = _localizationService?.GetStringByKey("GreenImagesKey")
                                                         },
                                 // Rote (Block / G1) Bilder aufnehmen
                                 new WorkflowGroupStep(new List<WorkflowStep>
                                                       {
                                                           // Warten bis Bildaufnahmekamera in Ruhepostion (innen) ist
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .WaitForVisionBoxInParkPositionState,
                                                                            new
                                                                                WaitForVisionBoxInParkPosition_PixelShiftViewModel())
                                                           {
                                                               // Group 3 starts by parking the vision box and then
                                                               // repeats the template and vision box steps of group
                                                               // 1 before the red images.
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("VisionboxSlideInHintText"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           // Template auf Positionier-Position legen
                                                           new WorkflowStep(PixelShiftStateType.MoveTemplateToFocusPositionState,
                                                                            new TakeTemplate3_2PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("TemplateToFocusPosKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           // Warten bis Bildaufnahmekamera in Standby Position (nach rechts ausgefahren) ist
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .WaitForVisionBoxInActivePositionState,
                                                                            new
                                                                                WaitForVisionBoxInActivePosition_PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("VisionboxslideoutHintText"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .TakeFirstRedImageState,
                                                                            takeImagesViewModel)
                                                           {
                                                               HintText =
                                                                   _localizationService.GetStringByKey("TakeImageAndContinueKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType.WaitForOtherOpticState,
                                                                            new
                                                                                ChangeLens_PixelShiftViewModel(_systemBoardControlManager))
                                                           {
                                                               HintText =
                                                                   _localizationService.GetStringByKey("ChangeOpticKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType.TakeSecondRedImageState,
                                                                            takeImagesViewModel)
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("TakeImageAndContinueWithNextKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           }
                                                       }) {
                                                             // Group 3 holds the red image steps with the second
                                                             // optic change.
                                                             Index = 3,
                                                             Title = _localizationService?.GetStringByKey("RedImagesKey")
                                                         },
                                 // Auswertung und Ergebnisausgabe
                                 new WorkflowGroupStep(new List<WorkflowStep>
                                                       {
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .ExecutePixelShiftAlgorithmState,
                                                                            takeImagesViewModel)
                                                           {
                                                               // The algorithm step reuses the take-images view
                                                               // model, which holds the images taken in the earlier
                                                               // steps.
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("ExecutePixelShiftAlgorithmKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .WaitForTrayUnderPipette,
                                                                            new
                                                                                WaitForTrayUnderPipette_PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("Tray_MoveTableUnderPipetteHintText"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .DropTemplateOnTray,
                                                                            new
                                                                                DropTemplateOnTray_PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                   _localizationService.GetStringByKey("PutTemplateOnTrayKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType
                                                                                .WaitForTrayInCenterPosition,
                                                                            new
                                                                                WaitForTrayInCenterPosition_PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("MoveTableToMiddleHintText"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType.PixelShiftFinishedSuccessfulState,
                                                                            new FinishedSuccessful_PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                   _localizationService
                                                                       .GetStringByKey("PixelShiftWorkflowFinishedSuccessfulKey"),
                                                               HintType = WorkflowStepHintType.Information
                                                           },
                                                           new WorkflowStep(PixelShiftStateType.PixelShiftCancelledState,
                                                                            new Cancelled_PixelShiftViewModel())
                                                           {
                                                               HintText =
                                                                    _localizationService.GetStringByKey("PixelShiftWorkflowCancelled"),
                                                               HintType = WorkflowStepHintType.Error
                                                           }
                                                       }) {
                                                             // Group 4 holds both end states, successful and
                                                             // cancelled; the cancelled step is the only one with
                                                             // an error hint type.
                                                             Index = 4,
                                                             Title = _localizationService?.GetStringByKey("FinishedKey")
                                                         }
                             };

            // The list is returned in Index order 1 to 4.
            return groupSteps;
        }

        /// <summary>
        /// Sets up the groups, the collection view and its currency handler, the initial enabled
        /// state, and the selection for the manager's current state, in that order.
        /// </summary>
        private void InitPixesShiftSteps()
        {
            GroupSteps = InitPixelShiftGroupSteps();

            // GetDefaultView returns the same view an ItemsControl bound to GroupSteps uses, so
            // moving its current item also moves the on-screen selection.
            WorkflowGroupSteps = CollectionViewSource.GetDefaultView(GroupSteps);
            // Attached before NavigateToState runs, so the first MoveCurrentTo already updates
            // CurrentGroupStep.
            WorkflowGroupSteps.CurrentChanged += GroupStepsViewOnCurrentChanged;
            UpdateGroupStepsEnabledState();

            // Syncs the selection to the manager's existing state, as no state change event
            // arrives for it.
            NavigateToState(_pixelShiftManager.CurrentWorkflowState,
                            _pixelShiftManager.PreviousWorkflowState);
        }

        /// <summary>
        /// Moves the UI from one workflow state to another: tells the left step's view model it is
        /// left, selects the group holding the new state, selects the step inside it and tells that
        /// step's view model it is entered.
        /// </summary>
        private void NavigateToState(IWorkflowState newState, IWorkflowState previousState)
        {
            // Non pixel shift states give null and are skipped on both sides.
            var newPixelShiftState = newState as PixelShiftState;

            var oldPixelShiftState = previousState as PixelShiftState;
            // Stays null when there is no previous state, and then only the first group matching
            // the new state can be chosen.
            WorkflowGroupStep oldPixelShiftGroup = null;

            if (oldPixelShiftState != null)
            {
                // The old group is the current group if it contains the old state name, otherwise
                // the first group whose steps contain it. Its selected step view model is told it
                // is being left before the new group is chosen.
                var currentGroup = CurrentGroupStep;
                oldPixelShiftGroup = currentGroup != null &&
                                     currentGroup.Steps.Any(step => step.WorkflowStateType.Equals(oldPixelShiftState.Name))
                                         ? currentGroup
                                         : GroupSteps?.FirstOrDefault(group => group.Steps.Any(step
                                                                                             => step
                                                                                                .WorkflowStateType
                                                                                                .Equals(oldPixelShiftState
                                                                                                           .Name)));
                // Null is passed as the navigation context.
                oldPixelShiftGroup?.SelectedStep?.ViewModel?.OnNavigatedFrom(null);
            }

            if (newPixelShiftState != null)
            {
                // All groups containing the new state are collected, because a state type can
                // occur in two groups.
                var possibleNewPixelShiftGroups = GroupSteps?.Where(group => group.Steps.Any(step
                                                                                                 => step
                                                                                                    .WorkflowStateType
                                                                                                    .Equals(newPixelShiftState
                                                                                                               .Name)))
                                                             .ToList();

                // Default choice is the lowest Index group, which is the only choice when the
                // state occurs once.
                var newPixelShiftGroup = possibleNewPixelShiftGroups?.FirstOrDefault();

                if (possibleNewPixelShiftGroups != null &&
                    possibleNewPixelShiftGroups.Count > 1 &&
                    oldPixelShiftGroup != null)
                {
                    // With duplicates, the first group at or after the old group wins, so the
                    // workflow does not jump back; e.g. from park position in group 3 to template
                    // to focus position (groups 1 and 3) this picks group 3. If every match lies
                    // before the old group, the result is null and nothing is selected.
                    newPixelShiftGroup = possibleNewPixelShiftGroups.FirstOrDefault(group => group.Index >= oldPixelShiftGroup.Index);
                }

                if (newPixelShiftGroup != null)
                {
                    // Stays false if there is no application or dispatcher, or if the invoke is
                    // cancelled, and then the step is not selected.
                    var moveToCurrentResult = false;
                    try
                    {
                        // Invoke runs synchronously on the UI thread, so the collection view is
                        // changed there and moveToCurrentResult is set before it is read;
                        // MoveCurrentTo also raises CurrentChanged, which updates
                        // CurrentGroupStep.
                        Application.Current?.Dispatcher?.Invoke(() =>
                                                                {
                                                                    moveToCurrentResult = WorkflowGroupSteps.MoveCurrentTo(newPixelShiftGroup);
                                                                });
                    }
                    catch (TaskCanceledException)
                    {
                        // Nothing to do because workflow was stopped - no exception handling required.
                    }

                    // A failed move leaves the step selection and the step view models untouched.
                    if (!moveToCurrentResult)
                    {
                        return;
                    }

                    // Selects the step within the group by state name; its SelectedStep is then
                    // the step whose view model is notified.
                    newPixelShiftGroup.MoveToState(newPixelShiftState.Name);
                    newPixelShiftGroup.SelectedStep.ViewModel?.OnNavigatedTo(null);
                }
            }
        }

        /// <summary>
        /// The manager's allowed actions changed, so the Next command (and with it the device LED)
        /// is re-queried and step enabled states are refreshed.
        /// </summary>
        private void PixelShiftActionListChanged(object sender, EventArgs eventArgs)
        {
            NextCommand.RaiseCanExecuteChanged();
            UpdateGroupStepsEnabledState();
        }

        /// <summary>
        /// Handler for manager transitions while the view is shown.
        /// </summary>
        private void PixelShiftStateChanged(object sender, WorkflowStateChangedEventArgs workflowStateChangedEventArgs)
        {
            var toState = workflowStateChangedEventArgs.ToState;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Pixel shift work flow state is changed from state '{workflowStateChangedEventArgs.FromState}' to state '{toState}'");
            }

            // Must run before NavigateToState, because it resolves the from group through
            // CurrentGroupStep, which NavigateToState then moves to the new group.
            SetDoneState(workflowStateChangedEventArgs.FromState, workflowStateChangedEventArgs.ToState);

            NavigateToState(toState, workflowStateChangedEventArgs.FromState);
        }

        /// <summary>
        /// Updates group done flags from a transition: moving forward to a higher Index marks the
        /// left group done, moving back clears both, and staying in one group clears its flag.
        /// </summary>
        private void SetDoneState(IWorkflowState fromState, IWorkflowState toState)
        {
            // Without both states there is nothing to compare.
            if (fromState == null || toState == null)
            {
                return;
            }

            // The from group is the current group if it contains the state, otherwise the first
            // group containing it, as in NavigateToState.
            var currentGroup = CurrentGroupStep;
            var pixelShiftGroupFrom = currentGroup != null &&
                                      currentGroup.Steps.Any(step => step.WorkflowStateType.Equals(fromState.Name))
                                          ? currentGroup
                                          : GroupSteps.FirstOrDefault(group => group.Steps.Any(step
                                                                 => step
                                                                    .WorkflowStateType
                                                                    .Equals(fromState
                                                                               .Name)));

            // Resolves the target group with the same duplicate rule as NavigateToState, so both
            // methods agree on which group is entered.
            var possibleNewPixelShiftGroups = GroupSteps?.Where(group => group.Steps.Any(step
                                         => step
                                            .WorkflowStateType
                                            .Equals(toState
                                                       .Name)))
                                     .ToList();

            var pixelShiftGroupTo = possibleNewPixelShiftGroups?.FirstOrDefault();

            if (possibleNewPixelShiftGroups != null &&
                possibleNewPixelShiftGroups.Count > 1 &&
                pixelShiftGroupFrom != null)
            {
                // E.g. from take first red image (group 3) to change optic (groups 2 and 3) this
                // yields group 3, the same group, so the else branch runs.
                pixelShiftGroupTo = possibleNewPixelShiftGroups.FirstOrDefault(group => group.Index >= pixelShiftGroupFrom.Index);
            }

            // When either group is null the lifted comparisons are false and only the else branch
            // runs.
            if (pixelShiftGroupTo?.Index < pixelShiftGroupFrom?.Index)
            {
                // Going back, e.g. to group 1 from group 2, clears done on both so neither shows
                // as finished.
                pixelShiftGroupTo.IsDone = false;
                pixelShiftGroupFrom.IsDone = false;
            }
            else if (pixelShiftGroupTo?.Index > pixelShiftGroupFrom?.Index)
            {
                // Going forward, e.g. from take second green image (group 2) to park position
                // (group 3), marks group 2 done and group 3 not done.
                pixelShiftGroupTo.IsDone = false;
                pixelShiftGroupFrom.IsDone = true;
            }
            else
            {
                // Same group, or the from group not found: only the target group's flag is
                // cleared.
                if (pixelShiftGroupTo != null)
                {
                    pixelShiftGroupTo.IsDone = false;
                }
            }

        }

        /// <summary>
        /// Enables every step whose state is a next state of an allowed action or the current
        /// step's state; it never disables a step, so steps enabled earlier stay enabled.
        /// </summary>
        private void UpdateGroupStepsEnabledState()
        {
            // Null when the manager or its action list is null; then no step is enabled.
            var allowedNextStates = _pixelShiftManager?.AllowedActions
                                                      ?.Select(action => action.NextState)
                                                      .ToList();

            // State type of the current step in the selected group, or null when nothing is
            // selected.
            var currentState = (WorkflowGroupSteps?.CurrentItem as WorkflowGroupStep)?.GetCurrentStep()?.WorkflowStateType;
            allowedNextStates?.Add(currentState);

            // Checked after the list is built; without a collection view there is nothing to
            // update.
            if (WorkflowGroupSteps == null)
            {
                return;
            }

            // Enable Allowed Actions and CurrentState and all previous states
            foreach (WorkflowGroupStep groupStep in WorkflowGroupSteps)
            {
                if (groupStep == null)
                {
                    continue;
                }

                foreach (var step in groupStep.Steps)
                {
                    // A null current state enables nothing, even if actions are allowed.
                    if (allowedNextStates != null && (currentState != null && allowedNextStates.Contains(step.WorkflowStateType)))
                    {
                        step.IsEnabled = true;
                    }
                }

                // Raised for every group so bindings to the group re-read IsEnabled after its
                // steps were changed.
                groupStep.OnPropertyChanged("IsEnabled");
            }
        }

        #endregion
    }
}
