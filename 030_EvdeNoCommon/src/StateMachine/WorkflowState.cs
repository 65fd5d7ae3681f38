/*
 * Base for workflow states that are named by an enum value and own a list of actions, with XML
 * loading left to subclasses. One static list shared by every subclass is exposed as AllStates,
 * and GetWorkflowState looks up a state by name in whichever list it is given. Equality and
 * hashing depend only on runtime type and Name, so two instances of the same subclass with the
 * same Name count as equal.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.Common.StateMachine
{
    /// <summary>
    /// State of the workflow
    /// </summary>
    public abstract class WorkflowState : IWorkflowState
    {
        #region Constructors

        protected WorkflowState() { }
        #endregion

        #region Properties

        private readonly List<IWorkflowAction> _actions = new List<IWorkflowAction>();

        protected static List<IWorkflowState> AllStates { get { return _allStates; } }

        #endregion

        #region Methods

        /// <summary>
        /// Load an IWorkflowState
        /// </summary>
        /// <param name="stateType">the type</param>
        /// <param name="allStates">the collection of allStates</param>
        /// <returns>IWorkflowState</returns>
        protected internal static IWorkflowState GetWorkflowState(Enum stateType, List<IWorkflowState> allStates)
        {
            // A linear scan returns the first match, so with duplicate names the earlier entry
            // wins; states whose Name is still null are skipped, and null is returned when nothing
            // matches.
            foreach (var state in allStates)
            {
                if (state.Name != null && state.Name.Equals(stateType))
                {
                    _logger.Debug("workflowState '" + state + "' found.");
                    return state;
                }
            }
            return null;
        }
        #endregion

        #region Interface IWorkflowState

        public Enum Name { get; protected internal set; }

        /// <summary>
        /// Actions of the state
        /// </summary>
        public virtual List<IWorkflowAction> Actions
        {
            get { return _actions; }
        }
        /// <summary>
        /// Reads the state and its actions from the XML definition
        /// </summary>
        public abstract bool LoadFromXmlDefinition(XmlNode xmlDefinition);
        #endregion

        /// <summary>
        /// Static, so one list exists per process for all subclasses together.
        /// </summary>
        private static readonly List<IWorkflowState> _allStates = new List<IWorkflowState>();

        #region data pattern implementation
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((IWorkflowState)obj);
        }

        protected internal virtual bool Equals(IWorkflowState other)
        {
            // Name must be set on this instance before comparing, because it is dereferenced
            // directly; ToString below needs it set too.
            return other != null && Name.Equals(other.Name);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name.ToString();
        }

        #endregion

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
