using System;
using System.Xml;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common.StateMachine
{
    /// <summary>
    /// The value comes from CheckCondition handlers. Equality uses the runtime type and Name only.
    /// </summary>
    public abstract class WorkflowCondition : IWorkflowCondition
    {
        #region Constructors

        /// <summary>
        /// Default protector, to avoid
        /// the implementation of other conditions
        /// (pattern State)
        /// </summary>
        protected WorkflowCondition() { }

        #endregion

        #region Interface IWorkflowCondition

        private bool _isTrue;

        /// <summary>
        /// Name of the condition
        /// </summary>
        public Enum Name { get; protected internal set; }

        /// <summary>
        /// State of the condition
        /// </summary>
        public bool IsTrue
        {
            get
            {
                // Every read raises CheckCondition first, so reading the value re-evaluates it and
                // may fire ConditionChanged. Without a handler, the stored value is returned; it
                // starts as false.
                OnCheckCondition();
                return _isTrue;
            }
        }

        /// <summary>
        /// CheckCondition event, see ConditionState
        /// </summary>
        public event EventHandler<CheckConditionEventArgs> CheckCondition;

        /// <summary>
        /// Recheck the condition with the actual state of the conditions
        /// Example: after de/toggling csts, the actual state is set again...
        /// </summary>
        public void RecheckCondition()
        {
            OnCheckCondition();
        }

        /// <summary>
        /// ConditionChanged event
        /// </summary>
        public event EventHandler ConditionChanged;

        /// <summary>
        /// Raise conditionChanged event
        /// </summary>
        protected virtual void OnConditionChanged()
        {
            if (ConditionChanged != null)
            {
                ConditionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raise checkCondition event
        /// </summary>
        protected virtual void OnCheckCondition()
        {
            // A local copy keeps a handler that unsubscribes between the null check and the call
            // from causing a null invocation.
            var condition = CheckCondition;
            // Fresh args start with IsTrue false, so a handler that leaves it unset reports false.
            // All handlers share this instance, so the last one to write wins.
            var eventArgs = new CheckConditionEventArgs();

            if (condition != null)
            {
                condition(this, eventArgs);
                // ConditionChanged fires only on an actual change, and only after _isTrue holds
                // the new value.
                if (_isTrue != eventArgs.IsTrue)
                {
                    _isTrue = eventArgs.IsTrue;
                    OnConditionChanged();
                }
            }
        }
        /// <summary>
        /// Reads the condition from its XML definition
        /// </summary>
        public abstract bool LoadFromXmlDefinition(XmlNode xmlDefinition);
        #endregion

        #region data pattern implementation

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((IWorkflowCondition)obj);
        }

        protected virtual bool Equals(IWorkflowCondition other)
        {
            // Name on this instance must be set, or this throws NullReferenceException.
            return other != null
                    && Name.Equals(other.Name);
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
    }
}
