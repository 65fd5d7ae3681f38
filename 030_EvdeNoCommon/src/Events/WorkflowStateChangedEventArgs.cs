/*
 * Carries the state being left and the state being entered in a workflow state change, both fixed
 * at construction, and the cancelable subclass adds a settable Cancel flag for handlers.
 */
using System;
using EvdeNo.Common.StateMachine;

namespace EvdeNo.Common.Events
{
    public class WorkflowStateChangedEventArgs : EventArgs
    {
        private readonly IWorkflowState _fromState;
        private readonly IWorkflowState _toState;

        public WorkflowStateChangedEventArgs(IWorkflowState fromState, IWorkflowState toState)
        {
            _fromState = fromState;
            _toState = toState;
        }

        public IWorkflowState FromState
        {
            get
            {
                return _fromState;
            }
        }

        public IWorkflowState ToState
        {
            get
            {
                return _toState;
            }
        }
    }

    public class CancelWorkflowStateChangedEventArgs : WorkflowStateChangedEventArgs
    {
        public CancelWorkflowStateChangedEventArgs(IWorkflowState fromState, IWorkflowState toState)
            : base(fromState, toState)
        {
        }


        /// <summary>
        /// Starts false; every handler of one raise shares this instance, so a later handler can
        /// reset a value an earlier one set.
        /// </summary>
        public bool Cancel
        {
            get;
            set;
        }
    }
}
