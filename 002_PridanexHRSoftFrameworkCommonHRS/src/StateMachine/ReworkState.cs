/*
 * Manages rework workflow states as shared objects held in the inherited AllStates list. A state
 * is looked up by its type and, if absent, created from an XML element. The new state is
 * registered first and then given one action for each child element that ReworkAction accepts.
 * Instances come only from these static methods because the constructor is private. Equality
 * checks the exact runtime type and then defers to the base class.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
    using System;
    using System.Linq;
    using System.Xml;

    using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

    public class ReworkState : WorkflowState
    {
        private ReworkState(ReworkStateType name)
        {
            Name = name;
        }

        /// <summary>
        /// Scans AllStates in order and returns the first entry that is a ReworkState with the
        /// given Name, or null if there is none. States of other kinds in the shared list are
        /// skipped.
        /// </summary>
        public static IWorkflowState GetStateByType(ReworkStateType name)
        {
            return (from state in AllStates select new { state, reworkState = state as ReworkState } into a
                    where a.reworkState != null && a.reworkState.Name.Equals(name)
                    select a.state).FirstOrDefault();
        }

        public static IWorkflowState GetWorkflowState(Enum stateType)
        {
            return GetWorkflowState(stateType, AllStates);
        }

        /// <summary>
        /// A missing or unreadable name maps to Undefined, so all such elements resolve to the one
        /// Undefined state. If a state of that type already exists, it is returned as is and this
        /// element's children are ignored. Only the first definition of a type supplies its
        /// actions.
        /// </summary>
        public static IWorkflowState GetWorkflowState(XmlNode xmlDefinition)
        {
            var stateType = GetStateType(xmlDefinition);
            var workflowState = GetWorkflowState(stateType);
            if (workflowState == null)
            {
                workflowState = new ReworkState(stateType);
                // Registering before reading actions keeps the state findable by type while its
                // children are processed.
                AllStates.Add(workflowState);
                if (xmlDefinition != null)
                {
                    foreach (XmlNode workflowStateNode in xmlDefinition.ChildNodes)
                    {
                        var workflowAction = ReworkAction.GetWorkflowAction(workflowStateNode);
                        if (workflowAction != null)
                        {
                            workflowState.Actions.Add(workflowAction);
                        }
                    }
                }
            }

            return workflowState;
        }

        public static bool operator ==(ReworkState leftObject, IWorkflowState rightObject)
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

        public static bool operator !=(ReworkState leftObject, IWorkflowState rightObject)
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

            return Equals((ReworkState)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Does not fill this instance; it finds or registers a state for the element. That call
        /// always yields a state, so the result is always true.
        /// </summary>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            return GetWorkflowState(xmlDefinition) != null;
        }

        protected bool Equals(ReworkState other)
        {
            return base.Equals(other);
        }

        private static ReworkStateType GetStateType(XmlNode xmlDefinition)
        {
            var stateType = ReworkStateType.Undefined;

            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                var atrributeName = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;

                // A case-sensitive match against declared enum names keeps Enum.Parse from
                // throwing.
                if (atrributeName != null && Enum.IsDefined(typeof(ReworkStateType), atrributeName.InnerText))
                {
                    stateType = (ReworkStateType)Enum.Parse(typeof(ReworkStateType), atrributeName.InnerText);
                }
            }

            return stateType;
        }
    }
}
