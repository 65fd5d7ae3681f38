/*
 * Builds workflow states from XML and registers them in the shared AllStates list.
 * GetWorkflowState turns an XML element into a state, creating and registering it the first time
 * its type is seen and attaching actions built from its child elements; GetStateByType looks a
 * registered state up by name. Equality is left to the base class once runtime types match.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.StateMachine;
using log4net;

namespace EvdeNo.HRSoftControl.StateMachine
{
    public class DesolderState : WorkflowState
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Private, so new states come only from the XML factory, which registers them.
        /// </summary>
        private DesolderState(DesolderStateType name)
        {
            Name = name;
        }

        /// <summary>
        /// Does not load into this instance: it runs the static factory, which returns a registered
        /// or a newly created state, so the result is true for any node, null included.
        /// </summary>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            var newState = GetWorkflowState(xmlDefinition);

            return !(newState == null);
        }

        public static IWorkflowState GetStateByType(DesolderStateType name)
        {
            // Considers only DesolderState entries and returns the first whose Name matches, or
            // null when none does.
            return AllStates.Select(state => new
                                                     {
                                                         state,
                                                         desolderState = state as DesolderState
                                                     })
                .Where(@t => @t.desolderState != null)
                .Where(@t => @t.desolderState.Name.Equals(name))
                .Select(@t => @t.state).FirstOrDefault();
        }

        /// <summary>
        /// Looks the type up in AllStates through the base class overload.
        /// </summary>
        public static IWorkflowState GetWorkflowState(Enum stateType)
        {
            return GetWorkflowState(stateType, AllStates);
        }

        public static IWorkflowState GetWorkflowState(XmlNode xmlDefinition)
        {
            DesolderStateType stateType = GetStateType(xmlDefinition);
            IWorkflowState returnValue = GetWorkflowState(stateType);
            // When a state of this type is already registered, this element's children are
            // ignored, so the first definition of a state supplies its actions.
            if (returnValue == null)
            {
                returnValue = new DesolderState(stateType);
                // Registered before its actions are read; an unknown or missing name gives
                // Undefined, so such elements map to the Undefined state.
                AllStates.Add(returnValue);
                if (xmlDefinition != null)
                {
                    foreach (XmlNode childNode in xmlDefinition.ChildNodes)
                    {
                        // Child nodes without both a valid name and nextState, such as comments or
                        // whitespace, give null and are skipped.
                        var newAction = DesolderAction.GetWorkflowAction(childNode);
                        if (newAction != null)
                        {
                            returnValue.Actions.Add(newAction);
                        }
                    }
                }
            }
            return returnValue;
        }

        private static DesolderStateType GetStateType(XmlNode xmlDefinition)
        {
            var returnValue = DesolderStateType.Undefined;
            if (xmlDefinition != null)
            {
                if (xmlDefinition.Attributes != null)
                {
                    var xmlName = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                    if (xmlName != null)
                    {
                        if (Enum.IsDefined(typeof (DesolderStateType), xmlName.InnerText))
                        {
                            returnValue = (DesolderStateType) Enum.Parse(typeof (DesolderStateType), xmlName.InnerText);
                        }
                        else
                        {
                            _logger.Error("Can't find DesolderStateType: '" + xmlName.InnerText + "'");
                        }
                    }
                }
            }
            return returnValue;
        }

        protected bool Equals(DesolderState other)
        {
            return base.Equals(other);
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DesolderState)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Both null is true, one null is false, otherwise Equals decides.
        /// </summary>
        public static bool operator ==(DesolderState leftObject, IWorkflowState rightObject)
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

        public static bool operator !=(DesolderState leftObject, IWorkflowState rightObject)
        {
            return !(leftObject == rightObject);
        }

    }
}
