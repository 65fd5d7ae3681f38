/*
 * Base class for workflow states: each state has an enum Name and a list of outgoing actions, and
 * equality, hashing and ToString use only the Name. Subclasses set Name and implement
 * LoadFromXmlDefinition. The static AllStates list is shared across every subclass, and
 * GetWorkflowState finds a state by name in a list it is given.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.Common.StateMachine
{
    /// <summary>
    /// Implements a basic WorkflowState
    /// </summary>
    public abstract class WorkflowState : IWorkflowState
    {
        #region Protected Fields

        /// <summary>
        /// Static, so one list is shared by all instances and subclasses; nothing in this class
        /// adds to it.
        /// </summary>
        protected static List<IWorkflowState> AllStates { get; } = new List<IWorkflowState>();

        #endregion Protected Fields

        #region Private Fields

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private Fields

        #region Protected Constructors

        protected WorkflowState()
        {
        }

        #endregion Protected Constructors

        #region Public Properties

        public virtual List<IWorkflowAction> Actions { get; } = new List<IWorkflowAction>();

        public Enum Name { get; protected set; }

        #endregion Public Properties

        #region Public Methods

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((IWorkflowState)obj);
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }

        public abstract bool LoadFromXmlDefinition(XmlNode xmlDefinition);

        public override string ToString()
        {
            // Throws if Name is null.
            return Name.ToString();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Get work flow state by state type
        /// </summary>
        protected static IWorkflowState GetWorkflowState(Enum stateType, List<IWorkflowState> allStates)
        {
            // Returns the first state whose non-null Name equals stateType, or null if none
            // matches; states without a Name are skipped instead of throwing.
            var foundState =
                allStates.FirstOrDefault(workflowState => workflowState.Name != null && workflowState.Name.Equals(stateType));
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(String.Format("Got work flow'{0}'", foundState));
            }

            return foundState;
        }

        /// <summary>
        /// IEquatable for our readonly class
        /// </summary>
        protected virtual bool Equals(IWorkflowState other)
        {
            // Requires Name to be set on this instance; the other state's Name may be null.
            return other != null && Name.Equals(other.Name);
        }

        #endregion Protected Methods
    }
}
