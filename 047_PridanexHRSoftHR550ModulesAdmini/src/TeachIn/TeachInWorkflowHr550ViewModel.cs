/*
 * Runs the HR550 teach-in as a sequence of step view models, driven by a process manager that this
 * class creates and owns. OnNavigatedTo attaches to the manager's state and action-list events.
 * StartTeachInWorkflowAsync initializes the manager, shows the workflow view and fires the start
 * action. From then on, each state change swaps CurrentStep to the view model registered for that
 * state. Next and Previous are enabled only while the manager allows the matching action, and
 * Dispose detaches from the manager and disposes it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.HR550.HRSoftControl.Manager;
using Pridanex.HRSoft.HR550.Modules.Administration.View;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.TrayTableTeachIn;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.VisionBoxTeachIn;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn
{
    /// <summary>
    /// The HR550's teach-in workflow: drives a <see cref="TeachInProcessManagerHR550"/> and shows
    /// the step view model of its current state. Abort (like the last step's leave command) stops
    /// the teach-in and publishes <see cref="TeachInPixelShiftWorkflowCanceledEvent"/>, on which the
    /// device options page returns and disposes this instance.
    /// </summary>
    public class TeachInWorkflowHr550ViewModel : BaseTeachInViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Lookup table from teach-in state to its step view model. The entries are built once and
        /// reused each time a state is entered again.
        /// </summary>
        private readonly Dictionary<TeachInStateType, BaseWorkflowStepViewModel> _steps;
        private readonly TeachInProcessManagerHR550 _teachInManager;
        private readonly TeachInWorkflowView _teachInWorkflowView;
        private BaseWorkflowStepViewModel _currentStep;

        public TeachInWorkflowHr550ViewModel(IRegionManager regionManager,
                                             IPridanexSystemBoardControlManager systemBoardControlManager,
                                             IPridanexMotionControlManager motionControlManager,
                                             ICalnoMexControlManager imageProcessingControlManager,
                                             IPridanexGeneralDataManager generalDataManager,
                                             IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            // The manager is built here rather than injected, so this instance owns it and Dispose
            // releases it.
            _teachInManager = new TeachInProcessManagerHR550(systemBoardControlManager, motionControlManager, imageProcessingControlManager,
                                                             generalDataManager, eventAggregator);

            // The step view models under the teach-in states they are named after.
            _steps = new Dictionary<TeachInStateType, BaseWorkflowStepViewModel>
            {
                { TeachInStateType.Tray_MoveTableUnderPipette, new MoveTableUnterPip2_1TeachInStepViewModel() },
                { TeachInStateType.Tray_PipetteContact_ExitPosDrive, new PipContact_ExitPosDrive2_2TeachInStepViewModel() },
                { TeachInStateType.VisionBox_Table2Center_VisionBoxOut, new Table2Center_VisionBoxOut3_1TeachInStepViewModel() },
                { TeachInStateType.PlacePlateOnTray, new PlacePlateOnTray3_2_TeachInStepViewModel() },
                { TeachInStateType.FetchPlateFromTray, new FetchPlateFromTray3_3TeachInStepViewModel() },
                { TeachInStateType.AutoFocus, new AutoFocus3_4TeachInStepViewModelcs(_teachInManager) },
                { TeachInStateType.VisionBox_Visionbox2Parkpos, new VisionBox2Parkpos_MoveBack3_5TeachInStepViewModel() },
                { TeachInStateType.FinishTeachIn, new Finish3_6TeachInStepViewModel(_teachInManager, eventAggregator) },
                { TeachInStateType.PlacePlateOnBoard, new PlaceTemplateOnBlade_TeachInStepViewModel() }
            };

            // CanExecute asks the manager whether the action is allowed in its current state. The
            // buttons refresh only when TeachInActionListChanged raises CanExecuteChanged.
            NextCommand = new DelegateCommand(() => _teachInManager.ChangeWorkflowState(TeachInActionType.NextStep),
                                              () => _teachInManager.IsActionAllowed(TeachInActionType.NextStep));
            PreviousCommand = new DelegateCommand(() => _teachInManager.ChangeWorkflowState(TeachInActionType.GoToPreviousStep),
                                                  () => _teachInManager.IsActionAllowed(TeachInActionType.GoToPreviousStep));
            // Abort has no CanExecute, so it stays available in every state.
            AbortCommand = new DelegateCommand(ExecuteAbortCommand);

            // One view instance per workflow, bound to this view model. Navigation later shows
            // this same instance through the factory passed to SafeRequestNavigate.
            _teachInWorkflowView = new TeachInWorkflowView { DataContext = this };
        }

        public DelegateCommand AbortCommand { get; }

        /// <summary>
        /// The step view model of the current teach-in state; null for a state without one.
        /// </summary>
        public BaseWorkflowStepViewModel CurrentStep
        {
            get => _currentStep;
            set => SetProperty(ref _currentStep, value);
        }

        public DelegateCommand NextCommand { get; }

        public DelegateCommand PreviousCommand { get; }

        public override void Dispose()
        {
            // The handlers are removed before the manager is disposed, so nothing the manager
            // raises afterwards reaches this instance.
            _teachInManager.CurrentWorkflowStateChanged -= TeachInStateChanged;
            _teachInManager.WorkflowActionListChanged -= TeachInActionListChanged;
            _teachInManager.Dispose();
        }

        /// <summary>
        /// Attaches to the manager; called once by the device options page before the start.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            _teachInManager.CurrentWorkflowStateChanged += TeachInStateChanged;
            _teachInManager.WorkflowActionListChanged += TeachInActionListChanged;
        }

        public override async Task StartTeachInWorkflowAsync()
        {
            // ConfigureAwait(true) resumes on the captured UI context, which the navigation and
            // the view access below need.
            await _teachInManager.InitializeWorkflowAsync().ConfigureAwait(true);

            PrismHelpers.SafeRequestNavigate(_regionManager, "AdministrationContentRegion", nameof(TeachInWorkflowView), () => _teachInWorkflowView);

            // The start action comes last, so the state change it raises lands on a view that is
            // already shown, with the handlers attached in OnNavigatedTo.
            _teachInManager.ChangeWorkflowState(TeachInActionType.StartTeachInProzess);
        }

        private void ExecuteAbortCommand()
        {
            _teachInManager.CancelWorkflow();
            // The manager is cancelled before the event goes out. PublicationThread.CurrentThread
            // publishes on the thread running the command.
            _eventAggregator.Publish(new TeachInPixelShiftWorkflowCanceledEvent(), PublicationThread.CurrentThread);
        }

        private void TeachInActionListChanged(object sender, System.EventArgs e)
        {
            // Both buttons query IsActionAllowed again whenever the manager's list of allowed
            // actions changes.
            NextCommand.RaiseCanExecuteChanged();
            PreviousCommand.RaiseCanExecuteChanged();
        }

        private void TeachInStateChanged(object sender, WorkflowStateChangedEventArgs e)
        {
            // Leaves the previous step before the lookup, even when the new state has no step of
            // its own.
            CurrentStep?.OnNavigatedFrom(null);

            BaseWorkflowStepViewModel step = null;
            // Only a state whose Name is a TeachInStateType is looked up. A null ToState, another
            // name type, or a state missing from _steps leaves step null. For example, a move to
            // AutoFocus selects the AutoFocus step view model and calls its OnNavigatedTo.
            if (e.ToState?.Name is TeachInStateType stateType)
            {
                _steps.TryGetValue(stateType, out step);
            }

            CurrentStep = step;
            CurrentStep?.OnNavigatedTo(null);
        }
    }
}
