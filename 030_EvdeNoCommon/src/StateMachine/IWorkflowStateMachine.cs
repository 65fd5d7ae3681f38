/*
 * Contract for the workflow state machine: states are loaded from a resource stream,
 * ConfirmWorkflowAction takes an action by its enum name, and events report errors, state changes
 * and changes to the allowed actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvdeNo.Common.Events;

namespace EvdeNo.Common.StateMachine
{
    /// <summary>
    /// Interface für den Zustandsautomaten des Workflows.
    /// </summary>
    public interface IWorkflowStateMachine
    {
        IWorkflowState ActualWorkflowState { get; set; }

        IWorkflowState PreviousWorkflowState { get; }

        List<IWorkflowAction> AllowedActions { get; }

        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        event EventHandler<WorkflowStateChangedEventArgs> ActualWorkflowStateChanged;

        event EventHandler<CancelWorkflowStateChangedEventArgs> BeforeWorkflowStateChange;

        event EventHandler AllowedActionsChanged;

        bool LoadWorkflowStatesFromResourceStream(Stream resourceStream);

        /// <summary>
        /// Identifies the action by its enum Name, not by an IWorkflowAction instance.
        /// </summary>
        bool ConfirmWorkflowAction(Enum actionType);
    }
}
