/*
 * Parses teach-in workflow actions from XML elements. Each action carries a TeachInActionType
 * name, the TeachInStateType it leads to, and the conditions listed as Condition children, taken
 * from TeachInCondition's shared registry. The factory discards actions whose definition fails to
 * load. The equality members follow the same exact-type pattern as the other workflow classes.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine
{
    using System;
    using System.Reflection;
    using System.Xml;

    using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

    using log4net;

    public class TeachInAction : WorkflowAction
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Builds a new instance on every call. Returns null when the name or nextState attribute
        /// is missing or is not a declared enum name.
        /// </summary>
        public static IWorkflowAction GetWorkflowAction(XmlNode xmlDefinition)
        {
            IWorkflowAction workflowAction = new TeachInAction();
            if (!workflowAction.LoadFromXmlDefinition(xmlDefinition))
            {
                return null;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Got techin worklfow action '{workflowAction}'");
            }

            return workflowAction;
        }

        /// <summary>
        /// Because the right operand is the interface type, the call below resolves to
        /// Equals(object), which first requires both sides to be TeachInAction.
        /// </summary>
        public static bool operator ==(TeachInAction leftObject, IWorkflowAction rightObject)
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

        public static bool operator !=(TeachInAction leftObject, IWorkflowAction rightObject)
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

            return Equals((TeachInAction)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Loading teachin workflow state machine......");
            }

            var retVal = false;

            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                var atrributeName = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                var atrributeNextState = xmlDefinition.Attributes.GetNamedItem("nextState") as XmlAttribute;

                // Both checks pass the raw string to Enum.IsDefined, which accepts only exact,
                // case-sensitive member names. A failure leaves Name, NextState and Conditions as
                // they were and makes the factory return null.
                if (atrributeName != null && atrributeNextState != null
                    && Enum.IsDefined(typeof(TeachInActionType), atrributeName.InnerText)
                    && Enum.IsDefined(typeof(TeachInStateType), atrributeNextState.InnerText))
                {
                    Name = (TeachInActionType)Enum.Parse(typeof(TeachInActionType), atrributeName.InnerText);
                    NextState = (TeachInStateType)Enum.Parse(typeof(TeachInStateType), atrributeNextState.InnerText);
                    // Success depends on the attributes alone; the condition children below cannot
                    // make loading fail.
                    retVal = true;

                    // Clearing makes a repeated load replace the list rather than append to it.
                    // Children with another name, such as comments or text, are skipped. A
                    // Condition whose name is unknown returns null and is left out.
                    Conditions.Clear();
                    foreach (XmlNode node in xmlDefinition.ChildNodes)
                    {
                        if (node.Name.Equals("Condition"))
                        {
                            var condition = TeachInCondition.GetWorkflowCondition(node);
                            if (condition != null)
                            {
                                Conditions.Add(condition);
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        protected bool Equals(TeachInAction other)
        {
            return base.Equals(other);
        }
    }
}
