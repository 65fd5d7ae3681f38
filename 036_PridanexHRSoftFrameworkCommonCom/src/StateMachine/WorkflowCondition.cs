using Pridanex.HRSoft.Framework.Common.Common.Events;
using log4net;
using System;
using System.Reflection;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.Common.StateMachine
{
    /// <summary>
    /// Implements a basic workflow condition
    /// </summary>
    public abstract class WorkflowCondition : IWorkflowCondition
    {
        #region Private Fields

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _isTrue;

        #endregion Private Fields

        #region Protected Constructors

        protected WorkflowCondition()
        {
        }

        #endregion Protected Constructors

        #region Public Events

        /// <summary>
        /// Is invoked when the condition result needs to be checked.
        /// </summary>
        public event EventHandler<CheckConditionEventArgs> CheckCondition;

        /// <summary>
        /// Is invoked when the condition result has changed
        /// </summary>
        public event EventHandler ConditionChanged;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Every read raises CheckCondition again and may raise ConditionChanged before the cached
        /// result is returned.
        /// </summary>
        public bool IsTrue
        {
            get
            {
                OnCheckCondition();
                return _isTrue;
            }
        }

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

            return obj.GetType() == GetType() && Equals((IWorkflowCondition)obj);
        }

        public override int GetHashCode()
        {
            // Hashes Name only, matching Equals, which compares Name only.
            return Name?.GetHashCode() ?? 0;
        }

        public abstract bool LoadFromXmlDefinition(XmlNode xmlDefinition);

        /// <summary>
        /// Starts a re-check of the condition. There is no guarantee that the
        /// result truly changes.
        /// </summary>
        public void RecheckCondition()
        {
            OnCheckCondition();
        }

        public override string ToString()
        {
            return Name.ToString();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// IEquatable for our readonly class
        /// </summary>
        protected virtual bool Equals(IWorkflowCondition other)
        {
            return other != null && Name.Equals(other.Name);
        }

        /// <summary>
        /// Is called whenever a condition is being checked.
        /// </summary>
        protected virtual void OnCheckCondition()
        {
            CheckConditionEventArgs eventArgs = new CheckConditionEventArgs();
            // All subscribers share one args object, so the value of IsTrue after the last handler
            // runs is the result.
            CheckCondition?.Invoke(this, eventArgs);
            // Only a real change is stored, logged and announced; repeated checks with the same
            // result stay silent.
            if (_isTrue == eventArgs.IsTrue)
            {
                return;
            }

            _isTrue = eventArgs.IsTrue;
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(String.Format("Work flow state condition is changed to '{0}'", _isTrue));
            }

            // Raised after _isTrue is updated, so handlers already see the new value.
            OnConditionChanged();
        }

        /// <summary>
        /// Is called when the condition has changed
        /// </summary>
        protected virtual void OnConditionChanged()
        {
            ConditionChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Protected Methods
    }
}
