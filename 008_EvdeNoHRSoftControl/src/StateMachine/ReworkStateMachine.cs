/*
 * Adapts the generic workflow state machine to rework, looking up states and next states through
 * ReworkState. After states are loaded from a stream, every condition in
 * ReworkCondition.AllConditions is hooked to the base class's condition-changed handler.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.StateMachine;
using EvdeNo.HRSoftControl.Enums;
using log4net;

namespace EvdeNo.HRSoftControl.StateMachine
{
    /// <summary>
    /// Ermöglicht die Arbeitsschritte eines R2r-Controllers auf einem Flussdiagramm zu mappen und 
    /// ist für die Validierung der Arbeitsschritte verantwortlich.
    /// </summary>
    public class ReworkStateMachine : WorkflowStateMachine
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override IWorkflowState ActualWorkflowState
        {
            get
            {
                // Falls back to the Undefined rework state when no state is set yet, so this
                // getter does not return null.
                if (base.ActualWorkflowState == null)
                {
                    base.ActualWorkflowState = ReworkState.GetStateByType(ReworkStateType.Undefined);
                }
                return base.ActualWorkflowState;
            }
        }

        public override bool LoadWorkflowStatesFromResourceStream(Stream resourceStream)
        {
            var returnValue = base.LoadWorkflowStatesFromResourceStream(resourceStream);

            // This loop runs whether or not the base load succeeded.
            foreach (var reworkCondition in ReworkCondition.AllConditions)
            {
                reworkCondition.ConditionChanged += WorkflowConditionConditionChanged;
            }

            return returnValue;
        }

        public bool ConfirmWorkflowAction(ReworkActionType actionType)
        {
            _logger.Debug("actionType=" + actionType);

            return base.ConfirmWorkflowAction(actionType);
        }

        /// <summary>
        /// Resolves the action's NextState through ReworkState.
        /// </summary>
        protected override IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction)
        {
            return ReworkState.GetWorkflowState(workflowAction.NextState);
        }

        protected override IWorkflowState CreateWorkflowState(XmlNode stateNode)
        {
            return ReworkState.GetWorkflowState(stateNode);
        }
    }
}
