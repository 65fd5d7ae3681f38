/*
 * Keeps one shared condition object for each DesolderConditionType in a static list. The object is
 * created the first time its type is requested, either directly or through the name attribute of
 * an XML node. Once the runtime types match, equality and hashing defer to the base workflow
 * condition, and the == operator accepts any IWorkflowCondition on its right side.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.Enums;
using EvdeNo.Common.StateMachine;
using log4net;

namespace EvdeNo.HRSoftControl.StateMachine
{
    public class DesolderCondition : WorkflowCondition
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled by GetWorkflowCondition. Every entry must be a DesolderCondition, because the
        /// lookup casts each one and any other type would throw InvalidCastException.
        /// </summary>
        private static readonly List<IWorkflowCondition> _allConditions = new List<IWorkflowCondition>();

        private DesolderCondition()
        {
        }

        public static List<IWorkflowCondition> AllConditions
        {
            get { return _allConditions; }
        }

        /// <summary>
        /// Returns null for Undefined. Otherwise it returns the listed condition whose Name
        /// matches, or adds a new one and returns it, so two requests for the same type give the
        /// same object.
        /// </summary>
        public static DesolderCondition GetWorkflowCondition(DesolderConditionType conditionType)
        {
            if (conditionType == DesolderConditionType.Undefined)
            {
                return null;
            }

            foreach (var workflowCondition in _allConditions)
            {
                var condition = (DesolderCondition)workflowCondition;
                if (condition != null && condition.Name.Equals(conditionType))
                {
                    return condition;
                }
            }
            var newCondition = new DesolderCondition() {Name = conditionType};
            _allConditions.Add(newCondition);
            return newCondition;
        }

        public static DesolderCondition GetWorkflowCondition(XmlNode xmlDefinition)
        {
            var conditionType = GetConditionType(xmlDefinition);
            return GetWorkflowCondition(conditionType);
        }

        /// <summary>
        /// Gives Undefined for a null node, a node without attributes, a missing name attribute, or
        /// a name that is not an enum member, and only the last case is logged. Enum.IsDefined with
        /// a string matches member names exactly, so a difference in case or spelling falls into
        /// that last case.
        /// </summary>
        private static DesolderConditionType GetConditionType(XmlNode xmlDefinition)
        {
            var returnValue = DesolderConditionType.Undefined;
            if (xmlDefinition != null)
            {
                if (xmlDefinition.Attributes != null)
                {
                    var xmlName = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                    if (xmlName != null)
                    {
                        if (Enum.IsDefined(typeof (DesolderConditionType), xmlName.InnerText))
                        {
                            returnValue = (DesolderConditionType) Enum.Parse(typeof (DesolderConditionType), xmlName.InnerText);
                        }
                        else
                        {
                            _logger.Error("Can't find DesolderConditionType: '" + xmlName.InnerText + "'");
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Sets Name from the node but does not add this object to AllConditions. A false result
        /// means the name was missing or unknown.
        /// </summary>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            Name = GetConditionType(xmlDefinition);

            return !Name.Equals(DesolderConditionType.Undefined); ;
        }

        protected bool Equals(DesolderCondition other)
        {
            return base.Equals(other);
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires exactly the same runtime type, so a subclass or another condition type is
            // never equal to this one.
            if (obj.GetType() != GetType()) return false;
            return Equals((DesolderCondition)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(DesolderCondition leftObject, IWorkflowCondition rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject))
            {
                return true;
            }

            //one is null?
            if ((((object)leftObject) == null) || (((object)rightObject) == null))
            {
                return false;
            }

            return leftObject.Equals(rightObject);
        }

        public static bool operator !=(DesolderCondition leftObject, IWorkflowCondition rightObject)
        {
            return !(leftObject == rightObject);
        }
    }
}
