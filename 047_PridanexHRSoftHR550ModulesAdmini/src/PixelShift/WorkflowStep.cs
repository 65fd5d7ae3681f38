/*
 * Pairs a pixel-shift state with the view model shown for it, plus a hint whose text and type
 * raise change notifications for the view.
 */
using Microsoft.Practices.Prism.Mvvm;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift
{
    /// <summary>
    /// One pixel-shift state with its step view model and hint.
    /// </summary>
    public class WorkflowStep : BindableBase
    {
        private string _hintText;
        private WorkflowStepHintType _hintType;

        /// <summary>
        /// The state is the key that WorkflowGroupStep.MoveToState matches against.
        /// </summary>
        public WorkflowStep(PixelShiftStateType workflowStateType, BaseWorkflowStepViewModel viewModel)
        {
            WorkflowStateType = workflowStateType;
            ViewModel = viewModel;
        }

        public string HintText
        {
            get { return _hintText; }
            set { SetProperty(ref _hintText, value); }
        }

        public WorkflowStepHintType HintType
        {
            get { return _hintType; }
            set { SetProperty(ref _hintType, value); }
        }

        /// <summary>
        /// Like the state and view model below, this raises no change notification. A group's
        /// IsEnabled is derived from these flags.
        /// </summary>
        public bool IsEnabled { get; set; }

        public PixelShiftStateType WorkflowStateType { get; set; }

        public BaseWorkflowStepViewModel ViewModel { get; set; }
    }
}
