using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.Common.StateMachine
{
    /// <summary>
    /// Equality uses the runtime type, Name and NextState, so separate instances with equal values
    /// count as one in List.Contains or as dictionary keys.
    /// </summary>
    public abstract class WorkflowAction : IWorkflowAction
    {
        #region Constructors

        protected WorkflowAction() { }
        #endregion

        #region Properties

        private readonly List<IWorkflowCondition> _conditions = new List<IWorkflowCondition>();

        /// <summary>
        /// Checks whether the action may be executed or not (using the conditions)
        /// </summary>
        public bool IsAllowed
        {
            get
            {
                // Conditions are AND-ed. With no conditions the action is allowed.
                var isAllowed = true;
                // This goes through the virtual Conditions property, so an override is honoured
                // even though AddCondition and SetConditions change _conditions.
                foreach (var workflowCondition in Conditions)
                {
                    isAllowed = workflowCondition.IsTrue;
                    if (!isAllowed)
                    {
                        _logger.Debug("workflowCondition '" + workflowCondition + " is false!");
                        // Stops at the first false condition, so the IsTrue getters of later
                        // conditions, which raise CheckCondition, are not run.
                        break;
                    }
                }
                return isAllowed;
            }
        }

        /// <summary>
        /// Conditions of the state
        /// </summary>
        public virtual List<IWorkflowCondition> Conditions { get { return _conditions; } }

        #endregion

        #region Methods

        /// <summary>
        /// Add a condition
        /// </summary>
        /// <param name="condition">the condition</param>
        /// <returns>IworkflowAction</returns>
        public virtual IWorkflowAction AddCondition(IWorkflowCondition condition)
        {
            // The same condition may be added twice. Returning this allows chained calls.
            _conditions.Add(condition);
            return this;
        }

        /// <summary>
        /// Set the conditions
        /// </summary>
        /// <param name="conditions">the conditions</param>
        /// <returns>IWorkflowAction</returns>
        public virtual IWorkflowAction SetConditions(IWorkflowCondition[] conditions)
        {
            _conditions.Clear();
            // A null array makes AddRange throw after Clear has run, which leaves the list empty.
            _conditions.AddRange(conditions);
            return this;
        }
        /// <summary>
        /// Reads name, next state and conditions from the XML definition of the action
        /// </summary>
        public abstract bool LoadFromXmlDefinition(XmlNode xmlDefinition);
        #endregion

        #region Interface IWorkflowAction

        /// <summary>
        /// Name of the action
        /// </summary>
        public Enum Name { get; protected set; }

        /// <summary>
        /// Result of the action
        /// </summary>
        public Enum NextState { get; protected set; }
        #endregion

        #region data pattern implementation

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((IWorkflowAction)obj);
        }

        protected virtual bool Equals(IWorkflowAction other)
        {
            // Name on this instance must be set; a null Name throws NullReferenceException here.
            return other != null
                   && Name.Equals(other.Name) && NextState.Equals(other.NextState);
        }

        public override int GetHashCode()
        {
            // Summing both hashes keeps this consistent with Equals; a null part counts as 0.
            return (Name != null ? Name.GetHashCode() : 0) + (NextState != null ? NextState.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return Name + "->" + NextState;
        }

        #endregion

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
