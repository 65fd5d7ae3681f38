/*
 * Runs the desolder workflow on top of WorkflowStateMachine. It builds states from XML through
 * DesolderState and resolves each action's NextState through DesolderState's shared AllStates
 * list. When no current state is set, it falls back to the state of type Undefined.
 */
using System;
using System.Xml;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
    public class DesolderStateMachine : WorkflowStateMachine
    {
        #region Public Properties

        public override IWorkflowState CurrentWorkflowState
        {
            get
            {
                // If no state is set yet, the Undefined state is looked up; when none was loaded
                // this stays null and the lookup repeats on the next read.
                if (base.CurrentWorkflowState == null)
                {
                    base.CurrentWorkflowState = DesolderState.GetStateByType(DesolderStateType.Undefined);
                }

                return base.CurrentWorkflowState;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public bool ConfirmWorkflowAction(Enum actionType)
        {
            return base.ConfirmWorkflowAction(actionType);
        }

        #endregion Public Methods

        #region Methods

        protected override IWorkflowState CreateWorkflowState(XmlNode stateNode)
        {
            // A new state, with actions parsed from the node's children, is created only when no
            // state is found for the node's name; otherwise the found state is returned.
            return DesolderState.GetWorkflowState(stateNode);
        }

        protected override IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction)
        {
            // Maps the action's NextState enum to a state object through the AllStates lookup.
            return DesolderState.GetWorkflowState(workflowAction.NextState);
        }

        #endregion Methods
    }
}
