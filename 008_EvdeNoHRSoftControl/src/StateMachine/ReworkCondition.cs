/*
 * Keeps one shared ReworkCondition per ReworkConditionType in a static list, creating it the first
 * time it is requested and handing back the same object afterwards. A condition can be requested
 * by enum value, or from an XML node whose "name" attribute is parsed into that enum. A missing or
 * unknown name becomes Undefined, for which no instance is registered and null is returned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.StateMachine;
using log4net;

namespace EvdeNo.HRSoftControl.StateMachine
{
    public class ReworkCondition : WorkflowCondition
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds every instance created by GetWorkflowCondition; entries of other
        /// IWorkflowCondition types are skipped by the lookup.
        /// </summary>
        private static readonly List<IWorkflowCondition> _allConditions = new List<IWorkflowCondition>();

        #region StaticMethods

        /// <summary>
        /// Private, so new instances only come from GetWorkflowCondition inside this class.
        /// </summary>
        private ReworkCondition()
        {
        }

        public static List<IWorkflowCondition> AllConditions
        {
            get { return _allConditions; }
        }

        public static ReworkCondition GetWorkflowCondition(ReworkConditionType conditionType)
        {
            // Undefined is never registered, so callers must handle null here.
            if (conditionType == ReworkConditionType.Undefined)
            {
                return null;
            }

            foreach (var workflowCondition in _allConditions)
            {
                var condition = workflowCondition as ReworkCondition;
                // Linear scan where the first match wins, so a second request for the same type
                // returns the instance created by the first rather than adding another.
                if (condition != null && condition.Name.Equals(conditionType))
                {
                    return condition;
                }
            }
            var newCondition = new ReworkCondition { Name = conditionType };
            _allConditions.Add(newCondition);

            return newCondition;
        }

        public static ReworkCondition GetWorkflowCondition(XmlNode xmlDefinition)
        {
            var conditionType = GetConditionType(xmlDefinition);
            return GetWorkflowCondition(conditionType);
        }

        /// <summary>
        /// Only an exact enum member name is accepted; a null node or missing attribute yields
        /// Undefined silently, while unrecognised text is also logged as an error.
        /// </summary>
        private static ReworkConditionType GetConditionType(XmlNode xmlDefinition)
        {
            ReworkConditionType conditionType = ReworkConditionType.Undefined;

            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                var name = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                if (name != null)
                {
                    if (Enum.IsDefined(typeof(ReworkConditionType), name.InnerText))
                    {
                        conditionType = (ReworkConditionType)Enum.Parse(typeof(ReworkConditionType), name.InnerText);
                    }
                    else
                    {
                        _logger.Error("Can't find ReworkConditionType: '" + name.InnerText + "'");
                    }

                }
            }

            return conditionType;
        }

        #endregion StaticMethods
        /// <summary>
        /// Re-reads the type into this instance's Name without touching the shared list; returns
        /// false when the XML gave no usable name.
        /// </summary>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            Name = GetConditionType(xmlDefinition);

            return Name.Equals(ReworkConditionType.Undefined) == false;
        }

        #region IEquatable<IWorkflowCondition> Members

        protected bool Equals(ReworkCondition other)
        {
            return (((WorkflowCondition)this).Equals(other));
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ReworkCondition)obj);
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode());
        }


        /// <summary>
        /// Identical references, including two nulls, are equal; a single null is unequal;
        /// otherwise the base WorkflowCondition comparison decides.
        /// </summary>
        public static bool operator ==(ReworkCondition leftObject, IWorkflowCondition rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject))
            {
                return true;
            }

            if ((object)leftObject == null || (object)rightObject == null)
            {
                return false;
            }

            return (((WorkflowCondition)leftObject).Equals(rightObject));
        }

        public static bool operator !=(ReworkCondition leftObject, IWorkflowCondition rightObject)
        {
            return !(leftObject == rightObject);
        }
    }
}
