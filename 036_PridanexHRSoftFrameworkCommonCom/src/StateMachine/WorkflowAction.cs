/*
 * Base class for workflow actions: each action has an enum name, a target state name and a list of
 * conditions, and is allowed only when every condition is currently true. Equality and hashing use
 * only Name and NextState, so two actions of the same concrete type with equal enums are equal
 * whatever their conditions. Subclasses must set the protected Name and NextState setters and
 * implement LoadFromXmlDefinition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.Common.StateMachine
{
    /// <summary>
    /// Implements a basic workflow action
    /// </summary>
    public abstract class WorkflowAction : IWorkflowAction
    {
        #region Private Fields

        private readonly List<IWorkflowCondition> _conditions = new List<IWorkflowCondition>();

        #endregion Private Fields

        #region Protected Constructors

        protected WorkflowAction()
        {
        }

        #endregion Protected Constructors

        #region Public Properties

        public virtual List<IWorkflowCondition> Conditions
        {
            get
            {
                return _conditions;
            }
        }

        public bool IsAllowed
        {
            get
            {
                // All returns true for an empty list, so an action with no conditions is always
                // allowed; for WorkflowCondition, each IsTrue read raises CheckCondition and may
                // fire ConditionChanged.
                return Conditions.All(workflowCondition => workflowCondition.IsTrue);
            }
        }

        public Enum Name { get; protected set; }
        public Enum NextState { get; protected set; }

        #endregion Public Properties

        #region Public Methods

        public virtual void AddCondition(IWorkflowCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition), "Workflow condition to add must not be null");
            }

            _conditions.Add(condition);
        }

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

            return obj.GetType() == GetType() && Equals((IWorkflowAction)obj);
        }

        public override int GetHashCode()
        {
            // Sum of the two enum hashes, with null counting as 0; this matches Equals, because
            // equal names and next states give equal sums.
            return (Name?.GetHashCode() ?? 0) + (NextState?.GetHashCode() ?? 0);
        }

        public abstract bool LoadFromXmlDefinition(XmlNode xmlDefinition);

        public virtual void SetConditions(IWorkflowCondition[] conditions)
        {
            if (conditions == null)
            {
                throw new ArgumentNullException(nameof(conditions), "Workflow conditions to add must not be null");
            }

            // Replaces all existing conditions with the contents of the array, in order.
            _conditions.Clear();
            _conditions.AddRange(conditions);
        }

        public override string ToString()
        {
            return Name + "->" + NextState;
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual bool Equals(IWorkflowAction other)
        {
            // Name and NextState must be set on this instance, otherwise the Equals calls throw.
            return other != null && Name.Equals(other.Name) && NextState.Equals(other.NextState);
        }

        #endregion Protected Methods
    }
}
