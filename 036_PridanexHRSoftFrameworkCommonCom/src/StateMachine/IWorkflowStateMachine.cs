/*
 * Contract for a state machine holding its states, a current and previous state, and a list of
 * allowed actions. States load from a resource stream, and actions are confirmed by enum with a
 * bool result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pridanex.HRSoft.Framework.Common.Common.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.StateMachine {
  public interface IWorkflowStateMachine {
    #region Events

    event EventHandler<WorkflowStateChangedEventArgs> ActualWorkflowStateChanged;
    event EventHandler AllowedActionsChanged;
    /// <summary>
    /// The Cancel flag on these arguments lets handlers veto the pending change.
    /// </summary>
    event EventHandler<CancelWorkflowStateChangedEventArgs> BeforeWorkflowStateChange;

    #endregion

    #region Properties

    List<IWorkflowAction> AllowedActions { get; }
    IWorkflowState CurrentWorkflowState { get; set; }
    IWorkflowState PreviousWorkflowState { get; }
    List<IWorkflowState> WorkflowStates { get; }

    #endregion

    #region Methods

    bool ConfirmWorkflowAction(Enum actionType);
    void LoadWorkflowStatesFromResourceStream(Stream resourceStream);

    #endregion
  }
}
