/*
 * Provides the final step's command for leaving the teach-in workflow. The workflow manager and
 * the event aggregator are supplied through the constructor. The lazily created command calls
 * ExecuteCancleTeachInCommand, which tells the manager to stop teach-in and then publishes a
 * TeachInPixelShiftWorkflowCanceledEvent with PublicationThread.CurrentThread as the delivery
 * option.
 */
#region Imports

using System.Windows.Input;

using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

using Microsoft.Practices.Prism.Commands;

#endregion

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.VisionBoxTeachIn
{
    public class Finish3_6TeachInStepViewModel : BaseWorkflowStepViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IWorkflowManager _workflowManager;
        private DelegateCommand _leaveTeachInWorkflow;

        public Finish3_6TeachInStepViewModel(IWorkflowManager workflowManager, IEventAggregator eventAggregator)
        {
            _workflowManager = workflowManager;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Creates the DelegateCommand on the first read and returns that same instance afterwards;
        /// no CanExecute delegate is given, so the command can always execute.
        /// </summary>
        public ICommand LeaveTeachInWorkflow
        {
            get
            {
                if (_leaveTeachInWorkflow == null)
                {
                    _leaveTeachInWorkflow = new DelegateCommand(ExecuteCancleTeachInCommand);
                }

                return _leaveTeachInWorkflow;
            }
        }

        /// <summary>
        /// Neither dependency is null-checked here or in the constructor, so both must be supplied
        /// before the command runs.
        /// </summary>
        private void ExecuteCancleTeachInCommand()
        {
            // The workflow state is switched to StopTeachIn before the cancellation event is
            // published.
            _workflowManager.ChangeWorkflowState(TeachInActionType.StopTeachIn);
            _eventAggregator.Publish(new TeachInPixelShiftWorkflowCanceledEvent(), PublicationThread.CurrentThread);
        }
    }
}
