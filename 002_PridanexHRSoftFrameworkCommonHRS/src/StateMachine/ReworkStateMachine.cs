using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
    public class ReworkStateMachine : WorkflowStateMachine
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the current work flow state.
        /// </summary>
        /// <value>
        /// The state of the current work flow.
        /// </value>
        public override IWorkflowState CurrentWorkflowState
        {
            // On first read this stores the Undefined ReworkState as current. If that lookup
            // yields null, it is retried on each read.
            get { return base.CurrentWorkflowState ?? (base.CurrentWorkflowState = ReworkState.GetStateByType(ReworkStateType.Undefined)); }
        }

        #region Public Methods

        /// <summary>
        /// Confirms state change for specified action type.
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        /// <returns>
        /// Returns true if the state was changed.
        /// </returns>
        public bool ConfirmWorkflowAction(ReworkActionType actionType)
        {
            if (Logger.IsDebugEnabled) Logger.Debug($"ConfirmWorkflowAction {actionType}");
            // The enum is boxed to the base's Enum parameter. Only calls typed ReworkActionType
            // reach this overload and its log line.
            return base.ConfirmWorkflowAction(actionType);
        }

        /// <summary>
        /// Loads the work flow states from resource stream.
        /// </summary>
        /// <param name="resourceStream">The stream.</param>
        public override void LoadWorkflowStatesFromResourceStream(Stream resourceStream)
        {
            base.LoadWorkflowStatesFromResourceStream(resourceStream);

            // This runs after the base load because conditions are registered while definitions
            // are parsed. AllConditions is static, so loading again, or from a second machine,
            // adds another handler per condition.
            foreach (IWorkflowCondition condition in ReworkCondition.AllConditions)
            {
                condition.ConditionChanged += WorkflowConditionChanged;
            }
        }

        #endregion Public Method

        #region Methods

        protected override IWorkflowState CreateWorkflowState(XmlNode stateNode)
        {
            return ReworkState.GetWorkflowState(stateNode);
        }

        protected override IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction)
        {
            if (Logger.IsDebugEnabled) Logger.Debug($"GetNextWorkflowState {workflowAction}");
            return ReworkState.GetWorkflowState(workflowAction.NextState);
        }

        #endregion Methods
    }
}
