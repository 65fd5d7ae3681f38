using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
    /// <summary>
    /// Condition identified only by its ReworkConditionType. One instance per type is shared by
    /// every action that names it.
    /// </summary>
    public class ReworkCondition : WorkflowCondition
    {
        #region Properties

        /// <summary>
        /// Process-wide registry filled by GetWorkflowCondition and never cleared here.
        /// ReworkStateMachine subscribes to every entry after loading. List has no locking, so
        /// concurrent additions must be serialized by callers.
        /// </summary>
        public static List<IWorkflowCondition> AllConditions
        {
            get;
        } = new List<IWorkflowCondition>();

        #endregion Properties

        #region Constructors and Destructor

        /// <summary>
        /// Private so instances come only from GetWorkflowCondition and stay unique per type.
        /// </summary>
        private ReworkCondition()
        {
        }

        #endregion Constructors and Destructor

        #region Public Methods

        public static ReworkCondition GetWorkflowCondition(ReworkConditionType conditionType)
        {
            // Undefined stands for a missing or unrecognized name. It returns null and never
            // enters the registry.
            if (conditionType == ReworkConditionType.Undefined)
            {
                return null;
            }

            // The foreach casts each entry to ReworkCondition, so the list must hold only that
            // type or an InvalidCastException is thrown.
            foreach (ReworkCondition workflowCondition in AllConditions)
            {
                if (workflowCondition != null && workflowCondition.Name.Equals(conditionType))
                {
                    return workflowCondition;
                }
            }

            // The first request for a type creates and registers it. Later requests, from any
            // action, get this same object.
            ReworkCondition newWorkflowCondition = new ReworkCondition { Name = conditionType };
            AllConditions.Add(newWorkflowCondition);
            return newWorkflowCondition;
        }

        public static ReworkCondition GetWorkflowCondition(XmlNode xmlDefinition)
        {
            return GetWorkflowCondition(GetConditionType(xmlDefinition));
        }

        #endregion Public Methods

        #region Operators

        public static bool operator ==(ReworkCondition leftObject, IWorkflowCondition rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject)) return true;
            if (ReferenceEquals(leftObject, null) || ReferenceEquals(rightObject, null)) return false;
            return leftObject.Equals(rightObject);
        }

        public static bool operator !=(ReworkCondition leftObject, IWorkflowCondition rightObject)
        {
            return !(leftObject == rightObject);
        }

        #endregion Operators

        #region Methods

        /// <summary>
        /// Determines whether the specified <see cref="Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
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
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ReworkCondition)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Loads from XML definition.
        /// </summary>
        /// <param name="xmlDefinition">The XML definition.</param>
        /// <returns>
        /// True if this instance was loaded from definition.
        /// </returns>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            // Name is set even when Undefined. This only reads the node and does not add the
            // instance to AllConditions, so it gets no ConditionChanged subscription from the
            // machine.
            Name = GetConditionType(xmlDefinition);
            return !Name.Equals(ReworkConditionType.Undefined);
        }

        #endregion Methods

        #region Protected and Private Methods

        protected bool Equals(ReworkCondition other)
        {
            return base.Equals((IWorkflowCondition)other);
        }

        private static ReworkConditionType GetConditionType(XmlNode xmlDefinition)
        {
            ReworkConditionType conditionType = ReworkConditionType.Undefined;
            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                XmlAttribute nameAttribute = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                // IsDefined with a string matches member names exactly, case included, so numeric
                // or differently cased text becomes Undefined.
                if (nameAttribute != null && Enum.IsDefined(typeof(ReworkConditionType), nameAttribute.InnerText))
                {
                    conditionType = (ReworkConditionType)Enum.Parse(typeof(ReworkConditionType), nameAttribute.InnerText);
                }
            }
            return conditionType;
        }

        #endregion Protected and Private Methods
    }
}
