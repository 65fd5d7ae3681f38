/*
 * Binds the generic workflow state machine to the desolder types: states are built and looked up
 * through the DesolderState registry, and the current state falls back to the registered Undefined
 * state.
 */
using System.Reflection;
using System.Xml;
using EvdeNo.Common.Enums;
using EvdeNo.Common.StateMachine;
using log4net;

namespace EvdeNo.HRSoftControl.StateMachine
{
    public class DesolderStateMachine : WorkflowStateMachine
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override IWorkflowState ActualWorkflowState
        {
            get 
            { 
                // The fallback is still null if no Undefined state has been registered yet.
                if (base.ActualWorkflowState == null)
                {
                    base.ActualWorkflowState = DesolderState.GetStateByType(DesolderStateType.Undefined);
                }
                return base.ActualWorkflowState;
            }
        }
        
        public bool ConfirmWorkflowAction(DesolderActionType actionType)
        {
            _logger.Debug("actionType=" + actionType);

            return base.ConfirmWorkflowAction(actionType);
        }

        protected override IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction)
        {
            // Resolves the action's NextState against the AllStates registry instead of creating a
            // new state.
            return DesolderState.GetWorkflowState(workflowAction.NextState);
        }

        protected override IWorkflowState CreateWorkflowState(XmlNode stateNode)
        {
            return DesolderState.GetWorkflowState(stateNode);
        }

    }
}
