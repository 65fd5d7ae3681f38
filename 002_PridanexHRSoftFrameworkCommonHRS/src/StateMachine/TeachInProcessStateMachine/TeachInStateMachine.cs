/*
 * Specializes the generic workflow state machine for teach-in. States are built and resolved
 * through TeachInState, actions are confirmed by TeachInActionType, and after loading the machine
 * listens to every registered TeachInCondition for changes.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine
{
    using System.IO;
    using System.Reflection;
    using System.Xml;

    using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

    using log4net;

    public class TeachInStateMachine : WorkflowStateMachine
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// On first read, falls back to the Undefined state and stores it. If no such state is
        /// registered yet, it returns null and tries again on the next read.
        /// </summary>
        public override IWorkflowState CurrentWorkflowState
        {
            get
            {
                return base.CurrentWorkflowState ?? (base.CurrentWorkflowState = TeachInState.GetStateByType(TeachInStateType.Undefined));
            }
        }

        public bool ConfirmWorkflowAction(TeachInActionType actionType)
        {
            return base.ConfirmWorkflowAction(actionType);
        }

        public override void LoadWorkflowStatesFromResourceStream(Stream resourceStream)
        {
            // The base load runs first, so conditions registered during it are already in
            // AllConditions when subscribing. Each call adds another handler to every condition
            // already listed.
            base.LoadWorkflowStatesFromResourceStream(resourceStream);

            foreach (IWorkflowCondition workflowCondition in TeachInCondition.AllConditions)
            {
                workflowCondition.ConditionChanged += WorkflowConditionChanged;
            }
        }

        protected override IWorkflowState CreateWorkflowState(XmlNode stateNode)
        {
            return TeachInState.GetWorkflowState(stateNode);
        }

        protected override IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction)
        {
            // Finds an existing state for the action's NextState; it does not create one.
            var retVal = TeachInState.GetWorkflowState(workflowAction.NextState);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Got teach in work flow state '{retVal}'");
            }

            return retVal;
        }
    }
}
