using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
    /// <summary>
    /// Condition identified only by its DesolderConditionType. One instance per type is shared by
    /// every action that names it.
    /// </summary>
    public class DesolderCondition : WorkflowCondition
    {
        #region Properties

        /// <summary>
        /// Process-wide registry filled by GetWorkflowCondition and never cleared here. List has no
        /// locking, so callers that may add entries concurrently must serialize access.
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
        private DesolderCondition()
        {
        }

        #endregion Constructors and Destructor

        #region Public Methods

        public static DesolderCondition GetWorkflowCondition(DesolderConditionType conditionType)
        {
            // Undefined stands for a missing or unrecognized name. It returns null and never
            // enters the registry.
            if (conditionType == DesolderConditionType.Undefined)
            {
                return null;
            }

            // The foreach casts each entry to DesolderCondition, so the list must hold only that
            // type or an InvalidCastException is thrown.
            foreach (DesolderCondition workflowCondition in AllConditions)
            {
                if (workflowCondition != null && workflowCondition.Name.Equals(conditionType))
                {
                    return workflowCondition;
                }
            }

            // The first request for a type creates and registers it. Later requests, from any
            // action, get this same object.
            DesolderCondition newWorkflowCondition = new DesolderCondition { Name = conditionType };
            AllConditions.Add(newWorkflowCondition);
            return newWorkflowCondition;
        }

        public static DesolderCondition GetWorkflowCondition(XmlNode xmlDefinition)
        {
            return GetWorkflowCondition(GetConditionType(xmlDefinition));
        }

        #endregion Public Methods

        #region Operators

        public static bool operator ==(DesolderCondition leftObject, IWorkflowCondition rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject)) return true;
            if (ReferenceEquals(leftObject, null) || ReferenceEquals(rightObject, null)) return false;
            return leftObject.Equals(rightObject);
        }

        public static bool operator !=(DesolderCondition leftObject, IWorkflowCondition rightObject)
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

            return Equals((DesolderCondition)obj);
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
            // instance to AllConditions.
            Name = GetConditionType(xmlDefinition);
            return !Name.Equals(DesolderConditionType.Undefined);
        }

        #endregion Methods

        #region Protected and Private Methods

        protected bool Equals(DesolderCondition other)
        {
            return base.Equals((IWorkflowCondition)other);
        }

        private static DesolderConditionType GetConditionType(XmlNode xmlDefinition)
        {
            DesolderConditionType conditionType = DesolderConditionType.Undefined;
            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                XmlAttribute nameAttribute = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                if (nameAttribute != null && Enum.IsDefined(typeof(DesolderConditionType), nameAttribute.InnerText))
                {
                    conditionType = (DesolderConditionType)Enum.Parse(typeof(DesolderConditionType), nameAttribute.InnerText);
                }
            }
            return conditionType;
        }

        #endregion Protected and Private Methods
    }
}
