/*
 * Passes a workflow action type to event handlers; the constructor sets it once and Action reads
 * it.
 */
using System;
using EvdeNo.HRSoftControl.Enums;

namespace EvdeNo.HRSoftControl.Events
{
    public class WorkflowActionEventArgs : EventArgs
    {
        private readonly WorkflowActionType _action;

        public WorkflowActionEventArgs(WorkflowActionType action)
        {
            _action = action;
        }

        public WorkflowActionType Action
        {
            get { return _action; }
        }
    }
}
