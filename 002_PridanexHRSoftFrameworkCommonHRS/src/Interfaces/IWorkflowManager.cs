/*
 * Declares the contract for a workflow driver. It exposes the full list of states, the current and
 * previous state and the actions allowed right now. It raises events when the state or the
 * allowed-action list changes. It moves to a new state when given an action value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces
{
  public interface IWorkflowManager : IDisposable						
  {
    #region Events

    event EventHandler<WorkflowStateChangedEventArgs> CurrentWorkflowStateChanged;
    event EventHandler WorkflowActionListChanged;

    #endregion

    #region Properties

    IList<IWorkflowAction> AllowedActions { get; }
    IWorkflowState CurrentWorkflowState { get; }
    IWorkflowState PreviousWorkflowState { get; }
    IList<IWorkflowState> WorkflowStates { get; }

    #endregion

    #region Functions

    /// <summary>
    /// The action is passed as a plain Enum, so any of the action enum types in this namespace can
    /// be handed in.
    /// </summary>
    bool ChangeWorkflowState(Enum actionType);
    Task<bool> InitializeWorkflowAsync();
    bool IsActionAllowed(Enum actionType);

    #endregion
  }
}
