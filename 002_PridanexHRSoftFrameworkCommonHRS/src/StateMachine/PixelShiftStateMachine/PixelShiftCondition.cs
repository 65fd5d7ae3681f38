/*
 * Keeps one shared condition object for each pixel-shift condition type in a static list, creating
 * it on first request from a type or from an XML element's name attribute. Because instances are
 * reused, every action that names the same condition refers to the same object. The equality
 * operators and Equals require the exact runtime type and then defer to the base class.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml;

    using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

    using log4net;

    public class PixelShiftCondition : WorkflowCondition
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Process-wide registry filled by GetWorkflowCondition; nothing here removes entries, so
        /// conditions persist across loads.
        /// </summary>
        public static List<IWorkflowCondition> AllConditions { get; } = new List<IWorkflowCondition>();

        /// <summary>
        /// Undefined yields null instead of a registered object, which is how XML with a missing or
        /// unknown name gets filtered out. Otherwise the first entry whose Name matches is
        /// returned, and a new one is added only when none matches. The foreach casts every entry
        /// to PixelShiftCondition, so the list must hold only that type.
        /// </summary>
        public static PixelShiftCondition GetWorkflowCondition(PixelShiftConditionType conditionType)
        {
            if (conditionType == PixelShiftConditionType.Undefined)
            {
                return null;
            }

            foreach (PixelShiftCondition workflowCondition in AllConditions)
            {
                if (workflowCondition != null && workflowCondition.Name.Equals(conditionType))
                {
                    return workflowCondition;
                }
            }

            var retVal = new PixelShiftCondition { Name = conditionType };
            AllConditions.Add(retVal);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Got pixelShiftCondition with name'{retVal.Name}'");
            }

            return retVal;
        }

        public static PixelShiftCondition GetWorkflowCondition(XmlNode xmlDefinition)
        {
            return GetWorkflowCondition(GetConditionType(xmlDefinition));
        }

        /// <summary>
        /// The right operand is typed as the interface, so the call below binds to Equals(object).
        /// Two nulls compare true and exactly one null compares false.
        /// </summary>
        public static bool operator ==(PixelShiftCondition leftObject, IWorkflowCondition rightObject)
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

        public static bool operator !=(PixelShiftCondition leftObject, IWorkflowCondition rightObject)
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

            // An exact type match is required, so a subclass instance is never equal.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((PixelShiftCondition)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Sets Name on this instance without touching the shared registry. Returns false for
        /// Undefined, meaning a null element, no name attribute, or an unknown name.
        /// </summary>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            Name = GetConditionType(xmlDefinition);
            return !Name.Equals(PixelShiftConditionType.Undefined);
        }

        protected bool Equals(PixelShiftCondition other)
        {
            return base.Equals(other);
        }

        private static PixelShiftConditionType GetConditionType(XmlNode xmlDefinition)
        {
            var conditionType = PixelShiftConditionType.Undefined;

            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                var atrribute = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                // Only names declared in the enum pass, compared case-sensitively, so Enum.Parse
                // cannot throw; anything else stays Undefined.
                if (atrribute != null && Enum.IsDefined(typeof(PixelShiftConditionType), atrribute.InnerText))
                {
                    conditionType = (PixelShiftConditionType)Enum.Parse(typeof(PixelShiftConditionType), atrribute.InnerText);
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Got pixelshiftConditionType '{conditionType}'");
            }

            return conditionType;
        }
    }
}
