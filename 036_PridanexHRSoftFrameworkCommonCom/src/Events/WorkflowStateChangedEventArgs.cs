/*
 * Event data for a workflow state transition, holding the state left and the state entered. Both
 * are fixed at construction, and either may be null because no check is made.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class WorkflowStateChangedEventArgs : EventArgs {
    #region Constructors

    public WorkflowStateChangedEventArgs(IWorkflowState fromState, IWorkflowState toState) {
      FromState = fromState;
      ToState = toState;
    }

    #endregion

    #region Properties

    public IWorkflowState FromState { get; }

    public IWorkflowState ToState { get; }

    #endregion
  }
}
