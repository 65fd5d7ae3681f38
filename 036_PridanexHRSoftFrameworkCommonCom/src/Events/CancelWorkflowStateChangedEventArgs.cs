/*
 * Carries the from and to states of a pending workflow change, as used by
 * BeforeWorkflowStateChange, plus a settable Cancel flag that starts false.
 */
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

namespace Pridanex.HRSoft.Framework.Common.Common.Events {
  public class CancelWorkflowStateChangedEventArgs : WorkflowStateChangedEventArgs {
    #region Constructors

    public CancelWorkflowStateChangedEventArgs(IWorkflowState fromState, IWorkflowState toState)
      : base(fromState, toState) {
    }

    #endregion

    #region Properties

    public bool Cancel { get; set; }

    #endregion
  }
}
