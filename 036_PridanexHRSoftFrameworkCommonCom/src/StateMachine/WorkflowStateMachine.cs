using Pridanex.HRSoft.Framework.Common.Common.Events;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.Common.StateMachine
{
    /// <summary>
    /// Implements a basic workflow state machine. Implementations need to initialize
    /// the CurrentWorkflowState property.
    /// </summary>
    public abstract class WorkflowStateMachine : IWorkflowStateMachine
    {
        #region Private Fields

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IWorkflowState _currentWorkflowState;

        #endregion Private Fields

        #region Protected Constructors

        protected WorkflowStateMachine()
        {
        }

        #endregion Protected Constructors

        #region Public Events

        /// <summary>
        /// Is invoked whenever the current workflow state changes
        /// </summary>
        public event EventHandler<WorkflowStateChangedEventArgs> ActualWorkflowStateChanged;

        /// <summary>
        /// Is invoked whenever the list of allowed workflow actions changes
        /// </summary>
        public event EventHandler AllowedActionsChanged;

        /// <summary>
        /// Is invoked when a new WorkflowState is being set.
        /// </summary>
        public event EventHandler<CancelWorkflowStateChangedEventArgs> BeforeWorkflowStateChange;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Property provides actual allowed work flow action from current work flow state
        /// </summary>
        public List<IWorkflowAction> AllowedActions
        {
            get
            {
                // Builds a new list on every read and re-checks every condition. With no current
                // state or no action list, the result is empty.
                return _currentWorkflowState?.Actions == null ?
                    new List<IWorkflowAction>() : _currentWorkflowState.Actions.Where(a => a.IsAllowed).ToList();
            }
        }

        /// <summary>
        /// Holds the state that was left; stays null after the first state is assigned.
        /// </summary>
        public virtual IWorkflowState PreviousWorkflowState { get; protected set; }

        public List<IWorkflowState> WorkflowStates { get; } = new List<IWorkflowState>();

        /// <summary>
        /// Actual value of workflow state
        /// </summary>
        public virtual IWorkflowState CurrentWorkflowState
        {
            get
            {
                return _currentWorkflowState;
            }

            set
            {
                // Null is ignored, so this setter can never clear the current state.
                if (value == null)
                {
                    return;
                }

                // An equal state (same type and Name) changes nothing and raises no events.
                if (_currentWorkflowState != null && _currentWorkflowState.Equals(value))
                {
                    return;
                }

                // Previous is recorded before the switch so that the change event can report both
                // ends.
                PreviousWorkflowState = _currentWorkflowState;
                _currentWorkflowState = value;
                OnActualWorkflowStateChanged(PreviousWorkflowState, _currentWorkflowState);
                // Raised after the state change event, so its handlers see the new state's
                // actions.
                OnActionListChanged();
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Request a workflow action. Returns true if work flow state has changed, false otherwise.
        /// </summary>
        /// <param name="actionType"></param>
        /// <returns></returns>
        public bool ConfirmWorkflowAction(Enum actionType)
        {
            // CurrentWorkflowState must be set before this call. Takes the first action with a
            // matching name whose conditions all hold, and reading IsTrue runs each condition's
            // CheckCondition handlers.
            IWorkflowAction activeAction = CurrentWorkflowState.Actions.FirstOrDefault(
                a =>
                    a.Name.Equals(actionType) &&
                    a.Conditions.All(c => c.IsTrue));
            if (activeAction == null)
            {
                return false;
            }

            IWorkflowState nextState = GetNextWorkflowState(activeAction);
            // Any BeforeWorkflowStateChange subscriber can veto the change; a veto leaves the
            // state as it was and returns false.
            if (nextState != null && !OnBeforeWorkflowStateChange(CurrentWorkflowState, nextState))
            {
                // work flow state changed canceled
                return false;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(String.Format("ConfirmWorkflowAction '{0}', CurrentWorkflowState'{1}'=> nextState'{2}'", actionType, CurrentWorkflowState, nextState));
            }

            CurrentWorkflowState = nextState;
            return true;
        }

        /// <summary>
        /// Loads the statemachine definition from the given XML stream.
        /// Any already existing states in the statemachine are removed.
        /// </summary>
        /// <param name="resourceStream"></param>
        public virtual void LoadWorkflowStatesFromResourceStream(Stream resourceStream)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Loading work flow states from resource stream.");
            }

            // Cleared first, so a null stream or malformed XML that makes Load throw leaves the
            // machine with no states.
            WorkflowStates.Clear();
            if (resourceStream != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(resourceStream);
                // The current state is not set here; a subclass must choose the initial state
                // after loading.
                WorkflowStates.AddRange(LoadStateMachine(xmlDoc));
            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Creates a new state depending on the given state node XML.
        /// </summary>
        /// <param name="stateNode"></param>
        /// <returns></returns>
        protected abstract IWorkflowState CreateWorkflowState(XmlNode stateNode);

        /// <summary>
        /// Calculates the new state given the current workflow action.
        /// </summary>
        /// <param name="workflowAction"></param>
        /// <returns></returns>
        protected abstract IWorkflowState GetNextWorkflowState(IWorkflowAction workflowAction);

        /// <summary>
        /// Is invoked every time when the allowed action list needs to be recalculated.
        /// </summary>
        protected virtual void OnActionListChanged()
        {
            AllowedActionsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Is invoked when a workflow condition has changed
        /// </summary>
        protected void WorkflowConditionChanged(object sender, EventArgs e)
        {
            // Has the EventHandler signature so it can be subscribed to each condition's
            // ConditionChanged.
            OnActionListChanged();
        }

        private IEnumerable<IWorkflowState> LoadStateMachine(XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
            {
                throw new ArgumentNullException(nameof(xmlDoc));
            }

            List<IWorkflowState> newWorkflowStates = new List<IWorkflowState>();

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Loading state machine");
            }

            // Reads only StateMachine elements that sit directly under a top-level
            // StateMachineDefinitions element; anything else is ignored.
            foreach (XmlNode stateMachineNode in xmlDoc.ChildNodes.Cast<XmlNode>()
                .Where(definitionsNode => definitionsNode.Name.Equals("StateMachineDefinitions"))
                .SelectMany(definitionsNode => definitionsNode.ChildNodes.Cast<XmlNode>().Where(stateMachineNode => stateMachineNode.Name.Equals("StateMachine"))))
            {
                // Every child node, including XML comment nodes, goes to CreateWorkflowState, and
                // null results are dropped. Several StateMachine elements are joined in document
                // order.
                newWorkflowStates.AddRange(stateMachineNode.ChildNodes.Cast<XmlNode>().Select(CreateWorkflowState).Where(newWorkflowState => newWorkflowState != null));
            }

            return newWorkflowStates;
        }

        /// <summary>
        /// Is invoked when the actual workflow state has changed
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        private void OnActualWorkflowStateChanged(IWorkflowState from, IWorkflowState to)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(String.Format("OnActualWorkflowStateChanged: from state '{0}' and to state '{1}'", from, to));
            }

            ActualWorkflowStateChanged?.Invoke(this, new WorkflowStateChangedEventArgs(from, to));
        }

        /// <summary>
        /// Is invoked when the work flow state is about to change.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        private bool OnBeforeWorkflowStateChange(IWorkflowState from, IWorkflowState to)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(String.Format("OnBeforeWorkflowStateChange: from state '{0}' and to state '{1}'", from, to));
            }

            CancelWorkflowStateChangedEventArgs eventArgs = new CancelWorkflowStateChangedEventArgs(from, to);
            BeforeWorkflowStateChange?.Invoke(this, eventArgs);
            // With no subscriber Cancel keeps its default, and the final value after all handlers
            // decides.
            return !eventArgs.Cancel;
        }

        #endregion Protected Methods
    }
}
