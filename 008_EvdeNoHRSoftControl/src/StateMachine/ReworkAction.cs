/*
 * Builds one rework workflow action from an XML element. Its name and nextState attributes become
 * a ReworkActionType and a ReworkStateType, and each child element named Condition becomes a
 * shared ReworkCondition added to Conditions. The static GetWorkflowAction is the entry point and
 * returns null when loading fails, so callers get either a parsed action or nothing. Equality and
 * hashing are handed to the WorkflowAction base, and Equals(object) also requires the exact same
 * runtime type.
 */
using System;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.StateMachine;
using log4net;

namespace EvdeNo.HRSoftControl.StateMachine
{
    public class ReworkAction : WorkflowAction
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public static IWorkflowAction GetWorkflowAction(XmlNode xmlDefinition)
        {
            IWorkflowAction result = new ReworkAction();

            return result.LoadFromXmlDefinition(xmlDefinition) == false ? null : result;
        }

        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            bool isOk = false;

            // A null node or one without attributes returns false without logging; only attribute
            // values that are present but unknown are logged below.
            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                var name = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                var nextState = xmlDefinition.Attributes.GetNamedItem("nextState") as XmlAttribute;
                if (name != null && nextState != null)
                {
                    // Enum.IsDefined with a string matches declared member names exactly and
                    // case-sensitively, so numeric text or a different case is rejected before
                    // Enum.Parse runs.
                    if (Enum.IsDefined(typeof(ReworkActionType), name.InnerText) && Enum.IsDefined(typeof(ReworkStateType), nextState.InnerText))
                    {
                        Name = (ReworkActionType)Enum.Parse(typeof(ReworkActionType), name.InnerText);
                        NextState = (ReworkStateType)Enum.Parse(typeof(ReworkStateType), nextState.InnerText);

                        isOk = true;
                        // Conditions is cleared only after both attributes have parsed, so a
                        // failed reload keeps the old values; unrecognised Condition children are
                        // skipped and do not make the result false.
                        Conditions.Clear();
                        foreach (XmlNode childNode in xmlDefinition.ChildNodes)
                        {
                            if (childNode.Name.Equals("Condition") == true)
                            {
                                var condition = ReworkCondition.GetWorkflowCondition(childNode);
                                if (condition != null)
                                {
                                    Conditions.Add(condition);
                                }
                            }
                        }
                    }
                    else
                    {
                        _logger.Error("Can't find ReworkActionType: '" + name.InnerText + "' or ReworkStateType: '" + nextState.InnerText + "'");
                    }
                }
            }

            return isOk;
        }


        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact runtime-type match, so an instance of a subclass never equals a plain
            // ReworkAction through this overload.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ReworkAction)obj);
        }

        protected bool Equals(ReworkAction other)
        {
            return (((WorkflowAction)this).Equals(other));
        }


        public override int GetHashCode()
        {
            return (base.GetHashCode());
        }

        /// <summary>
        /// Both null or the same object gives true and exactly one null gives false; otherwise the
        /// base WorkflowAction comparison decides, without the runtime-type check that
        /// Equals(object) applies.
        /// </summary>
        public static bool operator ==(ReworkAction leftObject, IWorkflowAction rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject))
            {
                return true;
            }

            if ((object)leftObject == null || (object)rightObject == null)
            {
                return false;
            }

            return (((WorkflowAction)leftObject).Equals(rightObject));
        }

        public static bool operator !=(ReworkAction leftObject, IWorkflowAction rightObject)
        {
            return !(leftObject == rightObject);
        }
    }
}
