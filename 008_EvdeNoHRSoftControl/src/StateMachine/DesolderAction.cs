/*
 * Builds one workflow action from an XML element: its name attribute selects a DesolderActionType,
 * its nextState attribute a DesolderStateType, and child Condition elements are resolved through
 * the shared DesolderCondition registry. GetWorkflowAction is the factory that returns a loaded
 * action or null, and equality is left to the base class once the runtime types match exactly.
 */
using System;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.StateMachine;
using log4net;

namespace EvdeNo.HRSoftControl.StateMachine
{
    public class DesolderAction : WorkflowAction
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns null instead of a partly loaded object when the definition is missing or
        /// invalid.
        /// </summary>
        public static IWorkflowAction GetWorkflowAction(XmlNode xmlDefinition)
        {
            IWorkflowAction returnValue = new DesolderAction();
            
            if (!returnValue.LoadFromXmlDefinition(xmlDefinition))
            {
                return null;
            }
            return returnValue;
        }

        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            bool returnValue = false;
            if (xmlDefinition != null)
            {
                if (xmlDefinition.Attributes != null)
                {
                    var xmlAction = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                    var xmlNextNode = xmlDefinition.Attributes.GetNamedItem("nextState") as XmlAttribute;
                    if (xmlAction != null && xmlNextNode != null)
                    {
                        // Enum.IsDefined with a string matches declared names exactly and
                        // case-sensitively, so numeric text or a different case is rejected here
                        // and Enum.Parse below cannot fail.
                        if (Enum.IsDefined(typeof (DesolderActionType), xmlAction.InnerText) &&
                            Enum.IsDefined(typeof (DesolderStateType), xmlNextNode.InnerText))
                        {
                            Name = (DesolderActionType) Enum.Parse(typeof (DesolderActionType), xmlAction.InnerText);
                            NextState = (DesolderStateType) Enum.Parse(typeof (DesolderStateType), xmlNextNode.InnerText);

                            // Success depends on the two attributes alone; a Condition child that
                            // does not resolve is skipped without failing the load.
                            returnValue = true;

                            // Clearing first makes a repeated load replace the conditions instead
                            // of appending to them.
                            Conditions.Clear();

                            foreach (XmlNode childNode in xmlDefinition.ChildNodes)
                            {
                                if (childNode.Name.Equals("Condition"))
                                {
                                    // Returns the shared instance for that condition name, or null
                                    // for a missing or unknown name, so several actions can hold
                                    // the same condition object.
                                    var newCondition = DesolderCondition.GetWorkflowCondition(childNode);
                                    if (newCondition != null)
                                    {
                                        Conditions.Add(newCondition);
                                    }
                                }
                            }
                        }
                        else
                        {
                            _logger.Error("Can't find ReworkActionType: '" + xmlAction.InnerText +
                                          "' or ReworkStateType: '" + xmlNextNode.InnerText + "'");
                        }
                    }
                }
            }
            return returnValue;
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a subclass instance never equals a
            // DesolderAction.
            if (obj.GetType() != GetType()) return false;
            return Equals((DesolderAction) obj);
        }

        protected bool Equals(DesolderAction other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        /// <summary>
        /// Both null gives true through ReferenceEquals, one null gives false, and otherwise the
        /// virtual Equals decides, which is false for any IWorkflowAction of another runtime type.
        /// </summary>
        public static bool operator ==(DesolderAction leftObject, IWorkflowAction rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject))
            {
                return true;
            }

            //one is null?
            if ((((object) leftObject) == null) || (((object) rightObject) == null))
            {
                return false;
            }

            return leftObject.Equals(rightObject);
        }

        public static bool operator !=(DesolderAction leftObject, IWorkflowAction rightObject)
        {
            return !(leftObject == rightObject);
        }

    }
}
