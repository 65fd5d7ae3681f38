/*
 * Drives the rework workflow screen by building an ordered list of step groups, each step pairing
 * a rework state with a step view model, and keeping the selected group in line with the workflow
 * manager's current state. Commands and device button events turn Next, Previous and Abort into
 * workflow actions. The manager answers through state-change and action-list events, which move
 * the collection view's current group, update done flags and recompute enabled steps. Five route
 * lists share group objects and decide, from the active profile's process-step flags, which groups
 * may be enabled. Subscriptions are attached on navigating in and removed on navigating away or
 * disposing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.Modules.Rework.Factories;
using Pridanex.HRSoft.Framework.Modules.Rework.Model;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.FinishWork;
using Pridanex.HRSoft.Framework.Modules.Rework.View.Workflow;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.CountDown;
using Pridanex.HRSoft.Framework.UI.Data.Events;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow
{
    /// <summary>
    /// The six event handlers are registered with the aggregator in OnNavigatedTo and removed in
    /// OnNavigatedFrom or Dispose; the constructor does not subscribe.
    /// </summary>
    public class ReworkWorkflowViewModel : BaseViewModel, INavigationAware, IDisposable,
        IEventHandler<WorkflowProcessInformationEvent>, IEventHandler<PridanexDeviceNextButtonReleasedEvent>,
        IEventHandler<PridanexDeviceAbortButtonReleasedEvent>, IEventHandler<ViewerModeChangedEvent>,
        IEventHandler<CancelReworkWorkflowEvent>, IEventHandler<GradientErrorInfoOccuredEvent>
    {
        /// <summary>
        /// Debug messages below are each guarded by IsDebugEnabled, so their strings, including the
        /// interpolated ones, are not built when debug logging is off.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDialogService _dialogService;
        private readonly IPridanexErrorInfoManager _errorInfoManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexProfileManager _profileManager;
        private readonly IRegionManager _regionManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ISolderManager _solderManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        /// <summary>
        /// Owns the current rework state and the allowed actions; this class only asks it to change
        /// state or queries it, and reacts to its CurrentWorkflowStateChanged and
        /// WorkflowActionListChanged events.
        /// </summary>
        private readonly IWorkflowManager _workflowManager;
        private readonly IWorkflowStepFactory _workflowStepFactory;
        /// <summary>
        /// Route lists, each holding the groups of one process step. The same group object can sit
        /// in several lists: the orient-board and close groups are in all five. So enabling a group
        /// through any one matching flag is enough.
        /// </summary>
        private readonly List<WorkflowGroupStep> _workflowBeforesolderInspectionItems = new List<WorkflowGroupStep>();
        private readonly List<WorkflowGroupStep> _workflowinspectionItems = new List<WorkflowGroupStep>();
        private readonly List<WorkflowGroupStep> _workflowplacementItems = new List<WorkflowGroupStep>();
        private readonly List<WorkflowGroupStep> _workflowsolderinItems = new List<WorkflowGroupStep>();
        private readonly List<WorkflowGroupStep> _workflowSolderOutItems = new List<WorkflowGroupStep>();

        /// <summary>
        /// Mirrors the collection view's current item through OnWorkflowStepChanged; hint handlers
        /// write into its selected step.
        /// </summary>
        private WorkflowGroupStep _currentGroupStep;
        private double _currentTemperature;
        private bool _disposed;
        private PridanexErrorSeverity _fwErrorMinSeverity;
        private bool _isManualModeViewVisible;
        private bool? _temperatureTrend;
        /// <summary>
        /// Full ordered group list, built once in the constructor. It backs WorkflowGroupSteps and
        /// is searched to map a rework state to the group containing it.
        /// </summary>
        private List<WorkflowGroupStep> _workflowItems;

        /// <summary>
        /// All dependencies are stored before the commands and groups are built, because
        /// InitializeWorkflowSteps reads the profile manager, localization service, step factory
        /// and region manager.
        /// </summary>
        public ReworkWorkflowViewModel(IPridanexProfileManager profileManager, IRegionManager regionManager,
            IEventAggregator eventAggregator, IWorkflowManager workflowManager,
            IWorkflowStepFactory workflowStepFactory,
            ISolderManager solderManager, IDialogService dialogService,
            IPridanexSystemBoardControlManager systemBoardControlManager,
            IPridanexSettingManager settingManager, ILocalizationService localizationService)
        {
            _profileManager = profileManager;
            _regionManager = regionManager;
            _workflowManager = workflowManager;
            _workflowStepFactory = workflowStepFactory;
            _solderManager = solderManager;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _systemBoardControlManager = systemBoardControlManager;
            _settingManager = settingManager;
            _localizationService = localizationService;
            // Next and Previous ask the workflow manager through their CanExecute methods, which
            // are re-queried when OnWorkflowActionListChanged raises CanExecuteChanged. Abort has
            // no CanExecute check.
            NextCommand = new DelegateCommand(ExecuteNextCommand, CanExecuteNextCommand);
            PreviousCommand = new DelegateCommand(ExecutePreviousCommand, CanExecutePreviousCommand);
            AbortCommand = new DelegateCommand(ExecuteCancelCommand);
            // Must stay after the field assignments above, since building the groups dereferences
            // the active profile and the factory.
            InitializeWorkflowSteps();
        }
        #region Properties

        public DelegateCommand AbortCommand { get; set; }
        /// <summary>
        /// Null when the profile manager is null. Group building and the flag checks read
        /// ActiveProfile.ProcessSteps directly, so an active profile has to exist before
        /// construction.
        /// </summary>
        public IPridanexProfileEntity ActiveProfile => _profileManager?.ActiveProfile;

        public WorkflowGroupStep CurrentGroupStep
        {
            get => _currentGroupStep;
            set => SetProperty(ref _currentGroupStep, value);
        }

        public double CurrentTemperature
        {
            get => _currentTemperature;
            private set
            {
                // Negative readings are stored as 0; for example -3.5 is stored as 0, while 215.0
                // is stored unchanged.
                if (value < 0)
                    SetProperty(ref _currentTemperature, 0);
                else
                    SetProperty(ref _currentTemperature, value);
                OnPropertyChanged();
            }
        }

        public PridanexErrorSeverity FwErrorMinSeverity
        {
            get => _fwErrorMinSeverity;
            set => SetProperty(ref _fwErrorMinSeverity, value);
        }

        public bool IsManualModeViewVisible
        {
            get => _isManualModeViewVisible;
            set => SetProperty(ref _isManualModeViewVisible, value);
        }

        public DelegateCommand NextCommand { get; set; }

        public DelegateCommand PreviousCommand { get; set; }

        public bool? TemperatureTrend
        {
            get => _temperatureTrend;
            private set => SetProperty(ref _temperatureTrend, value);
        }

        /// <summary>
        /// Default collection view over _workflowItems. Its current item is the group shown as
        /// active, and moving it updates CurrentGroupStep through CurrentChanged.
        /// </summary>
        public ICollectionView WorkflowGroupSteps { get; set; }
        #endregion
        #region Public methods

        /// <summary>
        ///     Disposes all the resource and unsubscribe registered events managed by the current class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The hardware Abort button runs the same command as the on-screen cancel button; the
        /// handler is async void, so nothing awaits it.
        /// </summary>
        public async void HandleEvent(PridanexDeviceAbortButtonReleasedEvent @event)
        {
            await AbortCommand?.Execute();
        }

        /// <summary>
        /// The hardware Next button runs the same command as the on-screen Confirm button, so it
        /// follows the same FinishRework and NextStep paths in ExecuteNextCommand.
        /// </summary>
        public async void HandleEvent(PridanexDeviceNextButtonReleasedEvent @event)
        {
            await NextCommand?.Execute();
        }

        public void HandleEvent(ViewerModeChangedEvent @event)
        {
            // Live and SplitLive show the general orientation hint, SplitConfig shows the
            // split-optic hint.
            if (CurrentGroupStep?.SelectedStep == null)
                return;
            // Both live modes use the same hint key. Any mode other than Live, SplitLive or
            // SplitConfig leaves the hint as it is.
            if (@event.SplitOpticMode == SplitOpticViewerMode.Live ||
                @event.SplitOpticMode == SplitOpticViewerMode.SplitLive)
            {
                CurrentGroupStep.SelectedStep.HintText =
                    _localizationService?.GetStringByKey("OrientElemenAndBoardtHintText");
                CurrentGroupStep.SelectedStep.HintType = PridanexWorkFlowStepNotificationType.Signal2User;
            }
            else
            {
                if (@event.SplitOpticMode == SplitOpticViewerMode.SplitConfig)
                {
                    CurrentGroupStep.SelectedStep.HintText =
                        _localizationService?.GetStringByKey("OrientElementAndBoardOnSplitOpticHintText");
                    CurrentGroupStep.SelectedStep.HintType = PridanexWorkFlowStepNotificationType.Signal2User;
                }
            }
        }

        /// <summary>
        /// Copies the hint text and type published by a step into the selected step. The event is
        /// dropped when no group or step is selected, for example while CurrentGroupStep is still
        /// null before the first group move.
        /// </summary>
        public void HandleEvent(WorkflowProcessInformationEvent @event)
        {
            if (CurrentGroupStep?.SelectedStep == null)
                return;

            CurrentGroupStep.SelectedStep.HintText = @event.HintText;
            CurrentGroupStep.SelectedStep.HintType = @event.NotificationType;
        }

        public void HandleEvent(CancelReworkWorkflowEvent @event)
        {
            // When the cancel step is already selected, the workflow is already in its cancelled
            // view, so a repeated request is ignored.
            if (CurrentGroupStep?.SelectedStep?.ViewModel is CancelWorkflowStepViewModel)
                return;

            // The check below runs after the state change. Only if the selected step has become
            // the cancel step view model by then is it marked as not normally cancelled; otherwise
            // the method logs and returns without touching it.
            _workflowManager.ChangeWorkflowState(ReworkActionType.CancelRework);
            if (!(CurrentGroupStep?.SelectedStep?.ViewModel is CancelWorkflowStepViewModel))
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Rework work flow is canceled by the user.");
                return;
            }
            ((CancelWorkflowStepViewModel) CurrentGroupStep?.SelectedStep?.ViewModel).IsNormallyCancelled = false;
            if (Logger.IsDebugEnabled) Logger.Debug("rework work flow is canceled because of appearance of firmware errors.");
        }

        public void HandleEvent(GradientErrorInfoOccuredEvent @event)
        {
            // A new countdown view model is created for every event and shown modally under the
            // "GradientErrorOccured" key; nothing is shown when the dialog service is null.
            var vmCountDownConfirmation = new CountDownConfirmationViewModel(_systemBoardControlManager,
                _eventAggregator, _localizationService);
            _dialogService?.ShowModalStandardWindowViewModel(vmCountDownConfirmation, "GradientErrorOccured");
        }
        #endregion
        #region CanExecute methods

        /// <summary>
        ///     Determines whether the next rework state is allowed or not.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if the next rework state is allowed; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteNextCommand()
        {
            // In FinishRework the ?: condition is the whole && chain, because ?: binds more weakly
            // than &&. Example: ProcessSteps = Place, supply HotAir, no FirstPassYield:
            // StartPlacing is checked. With FirstPassYield set, FinishRework is checked. This
            // branch returns before the LED update below.
            if ((ReworkStateType) _workflowManager.CurrentWorkflowState.Name ==
                ReworkStateType.FinishRework)
                return
                    !ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.FirstPassYield) &&
                    ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Place) &&
                    ActiveProfile.ComponentSupplyType == SupplyType.HotAir
                        ? _workflowManager.IsActionAllowed(ReworkActionType.StartPlacing)
                        : _workflowManager.IsActionAllowed(ReworkActionType.FinishRework);

            // Outside FinishRework, Next is allowed only when the manager lists NextStep among its
            // allowed actions.
            var actionAllowed = _workflowManager.IsActionAllowed(ReworkActionType.NextStep);
            // The physical Next button LED is switched to match the result. The returned task is
            // not awaited, so CanExecute returns without waiting for the board.
            _systemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.NextButtonLed, actionAllowed)
                .ConfigureAwait(false);
            return actionAllowed;
        }

        private bool CanExecutePreviousCommand()
        {
            // Previous depends only on the manager's action list; unlike Next, no button LED is
            // updated.
            return _workflowManager.IsActionAllowed(ReworkActionType.PreviousStep);
        }

        #endregion
        #region Execution methods

        /// <summary>
        ///     Enables the sub-steps of the given work flow group steps.
        /// </summary>
        /// <param name="groupsteps">The groupsteps.</param>
        /// <param name="nextstates">The nextstates.</param>
        private void CheckWorkflowEnabledSteps(List<WorkflowGroupStep> groupsteps, List<Enum> nextstates)
        {
            // Walks the collection view rather than the argument, so only groups present in both
            // are touched. Every step of such a group is enabled whenever nextstates is non-null;
            // the individual states in nextstates are not compared.
            foreach (var item in WorkflowGroupSteps)
            {
                if (!(item is WorkflowGroupStep wStep) || !groupsteps.Contains(wStep))
                    continue;
                foreach (var step in wStep.Steps)
                    if (nextstates != null) step.IsEnabled = true;
                // Raised per group so views bound to the group's IsEnabled re-read it after its
                // steps changed.
                wStep.RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        ///     Executes the cancel state of the current workflow of the ReworkProcess module. The command is triggered when the
        ///     user clicks the Cancel button of toolbox of the Rework View.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Same action the device Abort button triggers; unlike CancelReworkWorkflowEvent, it
            // does not check whether the cancel step is already selected.
            _workflowManager.ChangeWorkflowState(ReworkActionType.CancelRework);
        }

        /// <summary>
        ///     Executes the next state of the current rework workflow. The command is executed when the user clicks the Confirm
        ///     Button of the tool box of the Rework View.
        /// </summary>
        private void ExecuteNextCommand()
        {
            if ((ReworkStateType) _workflowManager.CurrentWorkflowState.Name ==
                ReworkStateType.FinishRework)
            {
                // Leaving the finish state clears every group's done flag before the next cycle's
                // transitions set them again.
                _workflowItems.ForEach(a => { a.IsDone = false; });
                // Same condition as CanExecuteNextCommand. When it holds, StartPlacing is
                // requested first. FinishRework is requested right after it in either case.
                if (!ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.FirstPassYield) &&
                    ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Place) &&
                    ActiveProfile.ComponentSupplyType == SupplyType.HotAir)
                    _workflowManager.ChangeWorkflowState(ReworkActionType.StartPlacing);
                _workflowManager.ChangeWorkflowState(ReworkActionType.FinishRework);
            }
            else
            {
                // Every other state advances with the generic NextStep action.
                _workflowManager.ChangeWorkflowState(ReworkActionType.NextStep);
            }
        }

        /// <summary>
        ///     Executes the previous state of the current workflow.
        /// </summary>
        private void ExecutePreviousCommand()
        {
            // Does nothing when no workflow manager was injected.
            _workflowManager?.ChangeWorkflowState(ReworkActionType.PreviousStep);
        }
        #endregion
        #region Creation Methods

        /// <summary>
        ///     Initializes all the work flow groups the Rework process and sub-steps in each group.
        /// </summary>
        /// <returns>
        ///     The list of all the work flow group steps of the rework process.
        /// </returns>
        private List<WorkflowGroupStep> InitializeAllWorkflowGroupSteps()
        {
            // Running counter passed to each group constructor in creation order: orient board 1,
            // desolder 2, release 3, supply 4, adjust 5, pre-solder inspection 6, solder 7,
            // inspection 8, close 9. The done logic compares groups by their Index.
            var index = 0;
            var result = new List<WorkflowGroupStep>();

            #region Orient Board 

            // Each WorkflowStep ties a ReworkStateType to the view model the factory creates for
            // the active profile. Groups are later found by searching their steps for a state, so
            // if a state appeared in two groups the first one would be used.
            var workFlowOrientBoardGroup = new WorkflowGroupStep(
                _localizationService?.GetStringByKey("OrientBoardStepName"), ++index,
                new List<WorkflowStep>
                {
                    new WorkflowStep(ReworkStateType.OrientBoard,
                        _workflowStepFactory?.CreateOrientBoardWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("OrientBoardHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    }
                });
            // With an IRS sensor the hint of the group's only step is replaced by the IRS variant;
            // First() refers to the step created just above.
            if (_profileManager.ActiveProfile.Sensor == PridanexSensorType.IRS)
            {
                workFlowOrientBoardGroup.Steps.First().HintText =
                    _localizationService?.GetStringByKey("OrientBoardWithIrsHintText");
            }

            // Orient board is in all five routes, so it is enabled as soon as the profile has any
            // one of the five route flags.
            _workflowSolderOutItems.Add(workFlowOrientBoardGroup);
            _workflowplacementItems.Add(workFlowOrientBoardGroup);
            _workflowsolderinItems.Add(workFlowOrientBoardGroup);
            _workflowinspectionItems.Add(workFlowOrientBoardGroup);
            _workflowBeforesolderInspectionItems.Add(workFlowOrientBoardGroup);
            result.Add(workFlowOrientBoardGroup);
            #endregion

            #region Desolder Element 

            // Desolder is added only to the solder-out route, so it is enabled only for profiles
            // with the FirstPassYield flag.
            var workFlowDesolderGroup = new WorkflowGroupStep(
                _localizationService?.GetStringByKey("DesolderStepName"), ++index,
                new List<WorkflowStep>
                {
                    new WorkflowStep(ReworkStateType.UseVisionBoxForDesolder,
                        _workflowStepFactory?.CreateUseVisionBoxFordesolderWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("UseVisionBoxForDesolderHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.DesolderElement,
                        _workflowStepFactory?.CreateDesolderWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("DesolderElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    }
                });

            _workflowSolderOutItems.Add(workFlowDesolderGroup);

            result.Add(workFlowDesolderGroup);

            #endregion

            #region Release Element 

            // Release, like desolder, belongs only to the solder-out route.
            var workFlowReleaseElementGroup = new WorkflowGroupStep(
                _localizationService?.GetStringByKey("ReleaseElementStepName"), ++index,
                new List<WorkflowStep>
                {
                    new WorkflowStep(ReworkStateType.PrepareReleaseElement,
                        _workflowStepFactory?.CreatePrepareReleaseElementWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("PrepareReleaseElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.SystemAction
                    },
                    new WorkflowStep(ReworkStateType.ReleaseElement,
                        _workflowStepFactory?.CreateReleaseElementWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("ReleaseElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.FinishReleaseElement,
                        _workflowStepFactory?.CreateFinishReleaseElementWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("AfterReleaseElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    }
                });

            _workflowSolderOutItems.Add(workFlowReleaseElementGroup);
            result.Add(workFlowReleaseElementGroup);

            #endregion

            #region Supply Element

            // Supply covers tray supply, dipping, vision-box orientation and board supply in this
            // fixed order. It belongs only to the placement route, enabled by the Place flag.
            var workFlowSupplyElementGroup = new WorkflowGroupStep(
                _localizationService?.GetStringByKey("SupplyElementStepName"), ++index,
                new List<WorkflowStep>
                {
                    new WorkflowStep(ReworkStateType.PrepareSupplyFromTray,
                        _workflowStepFactory?.CreatePrepareSupplyFromTrayWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("SupplyElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.SupplyElementFromTray,
                        _workflowStepFactory?.CreateSupplyElementFromTrayWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("TakeUpComponentHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.DipElement,
                        _workflowStepFactory?.CreateDipElementWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("DipElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.SystemAction
                    },
                    new WorkflowStep(ReworkStateType.DipElementProcess,
                        _workflowStepFactory?.CreateDipElementProcessWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("DipElementProcessHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.PrepareOrientBoardWithVisionBox,
                        _workflowStepFactory?.CreatePrepareOrientBoardWithVisionBoxViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("PrepareOrientBoardWithVisionBoxHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.OrientBoardWithVisionBox,
                        _workflowStepFactory?.CreateUseVisionBoxFordesolderWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("OrientBoardWithVisionBoxHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.FinishOrientBoardWithVisionBox,
                        _workflowStepFactory?.CreateFinishOrientBoardWithVisionBox(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("FinishOrientBoardWithVisionBoxHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.SupplyElementFromBoard,
                        _workflowStepFactory?.CreateSupplyElementFromBoardWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("SupplyElementFromBoardHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.SystemAction
                    }
                });
            _workflowplacementItems.Add(workFlowSupplyElementGroup);

            result.Add(workFlowSupplyElementGroup);

            #endregion

            #region Ajust Element

            // The adjust group is also placement-only. OrientElementAndBoard uses the same hint
            // key that ViewerModeChangedEvent restores in the live modes, and its view model is
            // created with an extra true argument.
            var workFlowAjustElementGroup = new WorkflowGroupStep(
                _localizationService?.GetStringByKey("AjustElementStepName"), ++index,
                new List<WorkflowStep>
                {
                    new WorkflowStep(ReworkStateType.OrientElement,
                        _workflowStepFactory?.CreateOrientElementWorklowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("OrientElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                      new WorkflowStep(ReworkStateType.OrientElementFromBoard,
                        _workflowStepFactory?.CreateOrientElementFromBoardViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("OrientElementFromBoardHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.OrientElementAndBoard,
                        _workflowStepFactory?.CreateOrientElementAndBoardWorklowStepViewModel(ActiveProfile, true))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("OrientElemenAndBoardtHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.SpotElement,
                        _workflowStepFactory?.CreateSpotElementWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("SpotElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.SystemAction
                    },
                    new WorkflowStep(ReworkStateType.PlacingElementOnBoard,
                        _workflowStepFactory?.CreatePlacingElementOnBoardWorkflowViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("SystemActionInPlacementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    }
                });
            _workflowplacementItems.Add(workFlowAjustElementGroup);
            result.Add(workFlowAjustElementGroup);

            #endregion

            #region Inspection

            // Both branches build group 6 with the same three states and view models. They differ
            // only in the last step's hint, which uses the "WithSolder" key when the profile also
            // solders. Either way the group joins the pre-soldering inspection route.
            if (!ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Solder))
            {
                var workFlowBeforeSolderInspectionGroup = new WorkflowGroupStep(
                    _localizationService?.GetStringByKey("InspectionStepName"), ++index,
                    new List<WorkflowStep>
                    {
                        new WorkflowStep(ReworkStateType.PreparePreSolderingInspect,
                            _workflowStepFactory?.CreatePrepareInspectionWorkflowStepViewModel(ActiveProfile))
                        {
                            HintText =
                                _localizationService?.GetStringByKey("PrepreBeforeSolderInspectiontHintText"),
                            HintType = PridanexWorkFlowStepNotificationType.Signal2User
                        },
                        new WorkflowStep(ReworkStateType.PreSolderingInspect,
                            _workflowStepFactory?.CreateInspectionWorkflowStepViewModel(ActiveProfile))
                        {
                            HintText =
                                _localizationService?.GetStringByKey("BeforeSolderInspectionHintText"),
                            HintType = PridanexWorkFlowStepNotificationType.Signal2User
                        },
                        new WorkflowStep(ReworkStateType.FinishPreSolderingInspect,
                            _workflowStepFactory?.CreateSpotElementWorkflowStepViewModel(ActiveProfile))
                        {
                            HintText =
                                _localizationService?.GetStringByKey("SlideVisionboxAfterInspectiontHintText"),
                            HintType = PridanexWorkFlowStepNotificationType.Signal2User
                        }
                    });
                _workflowBeforesolderInspectionItems.Add(workFlowBeforeSolderInspectionGroup);
                result.Add(workFlowBeforeSolderInspectionGroup);
            }
            else
            {
                var workFlowBeforeSolderInspection_SolderGroup = new WorkflowGroupStep(
                    _localizationService?.GetStringByKey("InspectionStepName"), ++index,
                    new List<WorkflowStep>
                    {
                        new WorkflowStep(ReworkStateType.PreparePreSolderingInspect,
                            _workflowStepFactory?.CreatePrepareInspectionWorkflowStepViewModel(ActiveProfile))
                        {
                            HintText =
                                _localizationService?.GetStringByKey("PrepreBeforeSolderInspectiontHintText"),
                            HintType = PridanexWorkFlowStepNotificationType.Signal2User
                        },
                        new WorkflowStep(ReworkStateType.PreSolderingInspect,
                            _workflowStepFactory?.CreateInspectionWorkflowStepViewModel(ActiveProfile))
                        {
                            HintText =
                                _localizationService?.GetStringByKey("BeforeSolderInspectionHintText"),
                            HintType = PridanexWorkFlowStepNotificationType.Signal2User
                        },
                        new WorkflowStep(ReworkStateType.FinishPreSolderingInspect,
                            _workflowStepFactory?.CreateSpotElementWorkflowStepViewModel(ActiveProfile))
                        {
                            HintText =
                                _localizationService?.GetStringByKey("SlideVisionboxAfterInspectiontHintTextWithSolder"),
                            HintType = PridanexWorkFlowStepNotificationType.Signal2User
                        }
                    });
                _workflowBeforesolderInspectionItems.Add(workFlowBeforeSolderInspection_SolderGroup);
                result.Add(workFlowBeforeSolderInspection_SolderGroup);
            }


            // Solder group, number 7, is enabled through the solder-in route by the Solder flag.
            var workFlowSolderGroup = new WorkflowGroupStep(
                _localizationService?.GetStringByKey("SolderStepName"), ++index,
                new List<WorkflowStep>
                {
                    new WorkflowStep(ReworkStateType.SolderElement,
                        _workflowStepFactory?.CreateSolderWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("SolderElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    }
                });
            _workflowsolderinItems.Add(workFlowSolderGroup);
            result.Add(workFlowSolderGroup);

            // Post-solder inspection group, number 8, is enabled through the inspection route by
            // the Inspection flag. Its finishing step uses the spot-element view model factory.
            var workFlowInspectionGroup = new WorkflowGroupStep(
                _localizationService?.GetStringByKey("InspectionStepName"), ++index,
                new List<WorkflowStep>
                {
                    new WorkflowStep(ReworkStateType.PrepareInspectElement,
                        _workflowStepFactory?.CreatePrepareInspectionWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("PrepreInspectiontHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.InspectElement,
                        _workflowStepFactory?.CreateInspectionWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("InspectElementHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.FinishInspection,
                        _workflowStepFactory?.CreateSpotElementWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText =
                            _localizationService?.GetStringByKey("SlideVisionboxAfterInspectiontHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    }
                });
            _workflowinspectionItems.Add(workFlowInspectionGroup);
            result.Add(workFlowInspectionGroup);

            #endregion

            #region Close

            // The closing group holds both the finish and cancel states, so a cancel from any
            // state moves the view to this last group. Both steps use the finish hint key.
            var workFlowCloseGroup = new WorkflowGroupStep(
                _localizationService?.GetStringByKey("CloseStepName"), ++index,
                new List<WorkflowStep>
                {
                    new WorkflowStep(ReworkStateType.FinishRework,
                        _workflowStepFactory?.CreateFinishWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("FinishReworkHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    },
                    new WorkflowStep(ReworkStateType.CancelRework,
                        _workflowStepFactory?.CreateCancelWorkWorkflowStepViewModel(ActiveProfile))
                    {
                        HintText = _localizationService?.GetStringByKey("FinishReworkHintText"),
                        HintType = PridanexWorkFlowStepNotificationType.Signal2User
                    }
                });
            // Added to every route so the close group is enabled together with any active process
            // step.
            _workflowSolderOutItems.Add(workFlowCloseGroup);
            _workflowplacementItems.Add(workFlowCloseGroup);
            _workflowsolderinItems.Add(workFlowCloseGroup);
            _workflowinspectionItems.Add(workFlowCloseGroup);
            _workflowBeforesolderInspectionItems.Add(workFlowCloseGroup);
            result.Add(workFlowCloseGroup);

            #endregion

            if (Logger.IsDebugEnabled) Logger.Debug("All the rework work flow group steps and their sub-steps are initialized.");

            return result;
        }

        /// <summary>
        ///     Initializes all the Workflow steps of the current Rework process.
        /// </summary>
        private void InitializeWorkflowSteps()
        {
            // The region creates the header view on demand with this instance as DataContext;
            // OnNavigatedTo and OnNavigatedFrom activate and deactivate it.
            _regionManager?.RegisterViewWithRegion("HeaderCenterRegion",
                () => new WorkflowHeaderView {DataContext = this});
            // The list must exist before the collection view is created over it and before
            // UpdateGroupStepsEnabledState walks it.
            _workflowItems = InitializeAllWorkflowGroupSteps();

            WorkflowGroupSteps = CollectionViewSource.GetDefaultView(_workflowItems);
            // The last group is made current before the CurrentChanged handler is attached. So
            // this initial move does not set CurrentGroupStep, which stays null until the first
            // later move.
            WorkflowGroupSteps.MoveCurrentToLast();
            WorkflowGroupSteps.CurrentChanged += OnWorkflowStepChanged;
            // At this point the current item is the close group, so its current step state is what
            // gets appended to the allowed next states.
            UpdateGroupStepsEnabledState();
        }
        #endregion

        #region Implementation of INavigationAware

        /// <summary>
        /// Returning true lets navigation reuse this same instance every time instead of creating a
        /// new view model.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Manager handlers are detached first, so state changes arriving while the view leaves
            // no longer move groups or notify step view models.
            _workflowManager.CurrentWorkflowStateChanged -= OnCurrentWorkflowStateChanged;
            _workflowManager.WorkflowActionListChanged -= OnWorkflowActionListChanged;

            // Deactivate the Content of HeaderCenterRegion of current view.
            foreach (var view in _regionManager.Regions["HeaderCenterRegion"].Views)
                _regionManager?.Regions["HeaderCenterRegion"].Deactivate(view);
            // Stops the six aggregator handlers; hint, button and cancel events are ignored until
            // OnNavigatedTo subscribes again.
            _eventAggregator.Unsubscribe(this);
            // Hides the header region; OnNavigatedTo publishes true to show it again.
            _eventAggregator.Publish(new ToggleHeaderRegionEvent(false));
            if (Logger.IsDebugEnabled) Logger.Debug("Application is navigated away from from rework work flow view model.");
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Mirrors OnNavigatedFrom step by step. Dispose also undoes the handler and aggregator
            // registrations made here.
            _eventAggregator.Subscribe(this);
            // Recomputed on arrival because the allowed actions may have changed while the
            // action-list handler was detached.
            UpdateGroupStepsEnabledState();
            _workflowManager.CurrentWorkflowStateChanged += OnCurrentWorkflowStateChanged;
            _workflowManager.WorkflowActionListChanged += OnWorkflowActionListChanged;

            foreach (var view in _regionManager.Regions["HeaderCenterRegion"].Views)
                _regionManager?.Regions["HeaderCenterRegion"].Activate(view);
            _eventAggregator?.Publish(new ToggleHeaderRegionEvent(true));
            if (Logger.IsDebugEnabled) Logger.Debug("Application is navigated to rework work flow view model.");
        }
        #endregion
        #region Private methods

        /// <summary>
        ///     Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing">
        ///     true: safe to free managed resources
        ///     false: do not free managed resources when called throw GC
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("Disposing rework work flow view model......");
            // Only the first call with disposing true releases anything; every call logs and sets
            // _disposed.
            if (!_disposed)
                if (disposing)
                    try
                    {
                        // Disposes every group, then detaches the same manager handlers and header
                        // views as OnNavigatedFrom and unsubscribes. An ArgumentNullException
                        // anywhere in this block is swallowed, which skips the remaining steps.
                        _workflowItems.ForEach(vm => vm.Dispose());
                        _workflowManager.CurrentWorkflowStateChanged -= OnCurrentWorkflowStateChanged;
                        _workflowManager.WorkflowActionListChanged -= OnWorkflowActionListChanged;
                        foreach (var view in _regionManager.Regions["HeaderCenterRegion"].Views)
                            _regionManager?.Regions["HeaderCenterRegion"].Deactivate(view);
                        _eventAggregator.Unsubscribe(this);
                    }
                    catch (ArgumentNullException)
                    {
                    }
            _disposed = true;
        }

        /// <summary>
        ///     Navigates the work flow views to a certain work flow state.The work flow view is shown based on the current work
        ///     flow state.
        /// </summary>
        /// <param name="newState">The new rework state to which the workflow will navigate.</param>
        /// <param name="oldState">The previous rework state of the workflow.</param>
        private void NavigateToState(IWorkflowState newState, IWorkflowState oldState)
        {
            // Only ReworkState instances can be mapped to groups; a null or different state type
            // on either side leaves the view unchanged.
            var newReworkState = newState as ReworkState;
            var oldReworkState = oldState as ReworkState;

            if (newReworkState == null || oldReworkState == null)
                return;
            // Each group is the first one with a step matching the state name. Example:
            // DesolderElement to PrepareReleaseElement gives old group 2 and new group 3; a
            // transition within one group finds the same group twice.
            var newReworkGroup =
                _workflowItems?.FirstOrDefault(group =>
                    group.Steps.Any(step => step?.ReworkStateType == (ReworkStateType) newReworkState.Name));
            var oldReworkGroup =
                _workflowItems?.FirstOrDefault(group =>
                    group.Steps.Any(step => step?.ReworkStateType == (ReworkStateType) oldReworkState.Name));

            var moved = false;
            try
            {
                // The collection view is bound to the UI, so the move runs synchronously on the
                // application dispatcher. A cancelled dispatcher call is swallowed, and with no
                // Application.Current nothing runs; moved stays false in both cases.
                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                {
                    // Returns false when no group was found for the new state, because the view
                    // then has no valid current item.
                    moved = WorkflowGroupSteps.MoveCurrentTo(newReworkGroup);
                });
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {

            }

            // Without a successful move no step view model is notified, so the old step is not
            // left and the new one not entered.
            if (!moved)
                return;
            // The old step is left before the new group selects its sub-step, so OnNavigatedFrom
            // runs on the step that was shown.
            oldReworkGroup?.SelectedStep?.ViewModel?.OnNavigatedFrom(null);
            // Selects the sub-step of the state within the group; this also covers moves inside
            // one group, e.g. PrepareReleaseElement to ReleaseElement.
            newReworkGroup?.MoveToState((ReworkStateType) newReworkState.Name);

            // The new step's OnNavigatedTo runs on a thread-pool task, so this method returns
            // without waiting for it and that call runs off the dispatcher thread.
            System.Threading.Tasks.Task.Run(() =>
            {
                newReworkGroup?.SelectedStep.ViewModel?.OnNavigatedTo(null);
            });
            if (Logger.IsDebugEnabled) Logger.Debug($"Rework work flow is navigated from state'{oldReworkState}' to state'{newReworkState}'");
        }

        /// <summary>
        ///     Navigates the application to the view of the new state of the work flow when the work flow changes its state. Also sets the
        ///     Work flow state to Done state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WorkflowStateChangedEventArgs" /> instance containing the workflow state event data.</param>
        private void OnCurrentWorkflowStateChanged(object sender, WorkflowStateChangedEventArgs e)
        {
            var newState = e.ToState;

            if (Logger.IsDebugEnabled)
                Logger.Debug($"rework work flow state is changed from state '{e.FromState}' to state'{e.ToState}' ");
            // Done flags are updated before navigation, so groups carry their new done state when
            // the current group moves.
            SetDoneState(e.FromState, e.ToState);
            NavigateToState(newState, e.FromState);
        }

        /// <summary>
        ///     Updates all the enabled states of Rework Workflow group sub steps.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnWorkflowActionListChanged(object sender, EventArgs e)
        {
            // Bound controls re-query CanExecute; for Next this runs CanExecuteNextCommand, which
            // also updates the Next button LED.
            NextCommand.RaiseCanExecuteChanged();
            PreviousCommand.RaiseCanExecuteChanged();
            // The allowed actions just changed, so the enabled flags of all steps are rebuilt from
            // them.
            UpdateGroupStepsEnabledState();
        }

        /// <summary>
        ///     Update current work flow group steps when the ICollection work flow group steps view gets changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void OnWorkflowStepChanged(object sender, EventArgs e)
        {
            // Null when the view's current position is before the first or after the last item.
            CurrentGroupStep = WorkflowGroupSteps?.CurrentItem as WorkflowGroupStep;
        }

        /// <summary>
        ///     Sets the workflow steps to done state when the current workflow state changes
        /// </summary>
        /// <param name="fromState">From state.</param>
        /// <param name="toState">To state.</param>
        private void SetDoneState(IWorkflowState fromState, IWorkflowState toState)
        {
            // Both ends are needed to compare group numbers; a transition missing either one
            // changes no flag.
            if (fromState == null || toState == null)
                return;
            // Entering OrientBoard first clears every done flag; the comparisons below then apply
            // on top of that.
            SetInitialDoneState(toState);
            var reworkGroupTo = _workflowItems.FirstOrDefault(group =>
                group.Steps.Any(step => step.ReworkStateType == (ReworkStateType) toState.Name));
            var reworkGroupFrom = _workflowItems.FirstOrDefault(group =>
                group.Steps.Any(step => step.ReworkStateType == (ReworkStateType) fromState.Name));

            // Compares the two groups found for the states; the call after it then marks the
            // earlier groups done.
            SetDoneState(reworkGroupTo, reworkGroupFrom, toState);
            SetDoneStateOfDisabledSteps(reworkGroupTo, toState);
        }

        /// <summary>
        ///     Sets the done state of a certain Rework Sub-Step.
        /// </summary>
        /// <param name="reworkGroupTo">The rework group the workflow steps navigates to.</param>
        /// <param name="reworkGroupFrom">The rework group which the work flow steps navigates from.</param>
        /// <param name="toState">To state.</param>
        private void SetDoneState(WorkflowGroupStep reworkGroupTo, WorkflowGroupStep reworkGroupFrom,
            IWorkflowState toState)
        {
            // Lifted nullable comparisons: if either group is null, both comparisons are false and
            // only the last check runs. Going back, e.g. from group 5 to group 4, clears the done
            // flag of both groups.
            if (reworkGroupTo?.Index < reworkGroupFrom?.Index)
            {
                reworkGroupTo.IsDone = false;
                reworkGroupFrom.IsDone = false;
                return;
            }

            // Going forward, e.g. from group 2 to 3, marks the group left as done and the entered
            // one as not done. A jump to the close group for CancelRework leaves both flags
            // unchanged.
            if (reworkGroupTo?.Index > reworkGroupFrom?.Index)
            {
                if ((ReworkStateType) toState.Name != ReworkStateType.CancelRework)
                {
                    reworkGroupTo.IsDone = false;
                    reworkGroupFrom.IsDone = true;
                }

                return;
            }

            // Reached for a move inside one group, or when no from-group was found: the entered
            // group is shown as not done.
            if (reworkGroupTo != null)
                reworkGroupTo.IsDone = false;
        }

        /// <summary>
        ///     Sets the done states of all the disabled steps.
        /// </summary>
        /// <param name="reworkGroupTo">The rework group to.</param>
        /// <param name="toState">To state.</param>
        private void SetDoneStateOfDisabledSteps(WorkflowGroupStep reworkGroupTo, IWorkflowState toState)
        {
            // Nothing changes on a cancel or when the new state's group is unknown.
            if (reworkGroupTo == null || (ReworkStateType) toState.Name == ReworkStateType.CancelRework)
                return;

            // Every group numbered below the entered group is marked done, e.g. entering group 7
            // marks groups 1 to 6 done, including groups the profile's routes leave disabled.
            // Groups above are not touched here.
            _workflowItems.ForEach(item =>
            {
                if (item.Index < reworkGroupTo.Index)
                    item.IsDone = true;
            });
        }

        /// <summary>
        ///     Sets the initial done state of the Work flow. This means all the sub-steps the work flow are set undone.
        /// </summary>
        /// <param name="toState">To state.</param>
        private void SetInitialDoneState(IWorkflowState toState)
        {
            // Only entering OrientBoard, the first state, resets progress.
            if ((ReworkStateType) toState.Name != ReworkStateType.OrientBoard)
                return;

            // Clears every group, including the one being entered; SetDoneState then sets the
            // flags for this transition.
            _workflowItems.ForEach(item => { item.IsDone = false; });
        }

        /// <summary>
        ///     Updates the enabled states of sub-steps of ALL the rework group steps the current workflow.
        /// </summary>
        private void UpdateGroupStepsEnabledState()
        {
            // Next states of the currently allowed actions, plus the state of the current group's
            // current step, which may be null. The list is null when the manager or its action
            // list is null, and then no step is enabled below.
            var nextstates = _workflowManager?.AllowedActions?.Select(action => action.NextState).ToList();
            nextstates?.Add((WorkflowGroupSteps?.CurrentItem as WorkflowGroupStep)?.GetCurrentStep()
                ?.ReworkStateType);

            // Guards calls made while no collection view exists.
            if (WorkflowGroupSteps == null)
                return;

            // Every step is disabled first, so groups outside the active routes stay disabled
            // after the route checks below.
            foreach (var item in WorkflowGroupSteps)
            {
                if (!(item is WorkflowGroupStep wStep))
                    continue;

                foreach (var step in wStep.Steps)
                    step.IsEnabled = false;
                wStep.RaisePropertyChanged("IsEnabled");
            }

            // Each process-step flag enables one route, and flags combine. Example: Place and
            // Solder together enable groups 1, 4, 5, 7 and 9.
            if (ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.FirstPassYield))
                CheckWorkflowEnabledSteps(_workflowSolderOutItems, nextstates);
            if (ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Place))
                CheckWorkflowEnabledSteps(_workflowplacementItems, nextstates);
            if (ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Solder))
                CheckWorkflowEnabledSteps(_workflowsolderinItems, nextstates);
            if (ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Inspection))
                CheckWorkflowEnabledSteps(_workflowinspectionItems, nextstates);
            if (ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.PreSolderingInspection))
                CheckWorkflowEnabledSteps(_workflowBeforesolderInspectionItems, nextstates);
        }
        #endregion
    }
}
