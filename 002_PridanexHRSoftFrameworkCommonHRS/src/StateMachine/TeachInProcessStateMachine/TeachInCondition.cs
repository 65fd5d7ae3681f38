/*
 * Keeps a single shared teach-in condition object for each TeachInConditionType in a static list
 * and hands it out when asked by type or by an XML element's name attribute. The private
 * constructor means objects arise only through that factory, so actions and the teach-in state
 * machine see the same instances. TeachInStateMachine walks this list to subscribe to
 * ConditionChanged.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml;

    using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

    using log4net;

    public class TeachInCondition : WorkflowCondition
    {
        private TeachInCondition()
        {
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Grows as conditions are first requested and is never cleared here, so subscribers
        /// attached to an entry stay attached for later loads.
        /// </summary>
        public static List<IWorkflowCondition> AllConditions { get; } = new List<IWorkflowCondition>();

        /// <summary>
        /// Undefined returns null so callers can drop unparsable elements. A linear scan returns
        /// the first entry whose Name matches, and the cast in the foreach needs every entry to be
        /// a TeachInCondition. Only on a miss is a new condition created and appended, so repeated
        /// requests for one type yield one object.
        /// </summary>
        public static TeachInCondition GetWorkflowCondition(TeachInConditionType conditionType)
        {
            if (conditionType == TeachInConditionType.Undefined)
            {
                return null;
            }

            foreach (TeachInCondition workflowCondition in AllConditions)
            {
                if (workflowCondition != null && workflowCondition.Name.Equals(conditionType))
                {
                    return workflowCondition;
                }
            }

            var retVal = new TeachInCondition { Name = conditionType };
            AllConditions.Add(retVal);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Got TeachInCondition '{retVal}'");
            }

            return retVal;
        }

        public static TeachInCondition GetWorkflowCondition(XmlNode xmlDefinition)
        {
            return GetWorkflowCondition(GetConditionType(xmlDefinition));
        }

        /// <summary>
        /// Two nulls compare true and exactly one null compares false. Otherwise Equals(object) is
        /// used, which rejects any other runtime type before deferring to the base class.
        /// </summary>
        public static bool operator ==(TeachInCondition leftObject, IWorkflowCondition rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject))
            {
                return true;
            }

            if (ReferenceEquals(leftObject, null) || ReferenceEquals(rightObject, null))
            {
                return false;
            }

            return leftObject.Equals(rightObject);
        }

        public static bool operator !=(TeachInCondition leftObject, IWorkflowCondition rightObject)
        {
            return !(leftObject == rightObject);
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

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((TeachInCondition)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Changes only this instance's Name and does not register it in AllConditions. A false
        /// result means the element gave no usable name.
        /// </summary>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            Name = GetConditionType(xmlDefinition);
            return !Name.Equals(TeachInConditionType.Undefined);
        }

        protected bool Equals(TeachInCondition other)
        {
            return base.Equals(other);
        }

        /// <summary>
        /// Returns Undefined for a null element, a missing name attribute, or a name that is not a
        /// declared member (matched case-sensitively), then logs the outcome at debug level.
        /// </summary>
        private static TeachInConditionType GetConditionType(XmlNode xmlDefinition)
        {
            var conditionType = TeachInConditionType.Undefined;

            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                var atrribute = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                if (atrribute != null && Enum.IsDefined(typeof(TeachInConditionType), atrribute.InnerText))
                {
                    conditionType = (TeachInConditionType)Enum.Parse(typeof(TeachInConditionType), atrribute.InnerText);
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Got TeachInConditionType '{conditionType}'");
            }

            return conditionType;
        }
    }
}
