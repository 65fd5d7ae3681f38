/*
 * Represents teach-in workflow states as shared objects in the inherited AllStates list, found by
 * TeachInStateType and created on demand from XML. Creating a state registers it and then adds one
 * TeachInAction for every child element that parses. Each action names a next state, which
 * TeachInStateMachine later resolves through this class. The private constructor limits
 * construction to these factories, and equality requires the exact runtime type before deferring
 * to the base class.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Xml;

    using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

    using log4net;

    public class TeachInState : WorkflowState
    {
        private TeachInState(TeachInStateType name)
        {
            Name = name;
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the first TeachInState in AllStates with this Name, or null; it never creates
        /// one. This is why TeachInStateMachine can get null for Undefined before any such state is
        /// loaded.
        /// </summary>
        public static IWorkflowState GetStateByType(TeachInStateType name)
        {
            return (from state in AllStates select new { state, teachinState = state as TeachInState } into a
                    where a.teachinState != null && a.teachinState.Name.Equals(name)
                    select a.state).FirstOrDefault();
        }

        /// <summary>
        /// Looks up any enum value through the inherited search over AllStates; used to resolve an
        /// action's NextState.
        /// </summary>
        public static IWorkflowState GetWorkflowState(Enum stateType)
        {
            return GetWorkflowState(stateType, AllStates);
        }

        /// <summary>
        /// Repeated elements for one type reuse the first state and ignore their own children. An
        /// element without a valid name becomes the shared Undefined state, which is also where
        /// TeachInStateMachine starts.
        /// </summary>
        public static IWorkflowState GetWorkflowState(XmlNode xmlDefinition)
        {
            var stateType = GetStateType(xmlDefinition);
            var workflowState = GetWorkflowState(stateType);
            if (workflowState == null)
            {
                workflowState = new TeachInState(stateType);
                // The state is added before its actions are built, so it is already registered
                // while its children are read.
                AllStates.Add(workflowState);
                if (xmlDefinition != null)
                {
                    // Every child node is offered to TeachInAction; non-element or malformed nodes
                    // come back null and are skipped.
                    foreach (XmlNode workflowStateNode in xmlDefinition.ChildNodes)
                    {
                        var workflowAction = TeachInAction.GetWorkflowAction(workflowStateNode);
                        if (workflowAction != null)
                        {
                            workflowState.Actions.Add(workflowAction);
                        }
                    }
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Got teachinWorkflowState '{workflowState}'");
            }

            return workflowState;
        }

        public static bool operator ==(TeachInState leftObject, IWorkflowState rightObject)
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

        public static bool operator !=(TeachInState leftObject, IWorkflowState rightObject)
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

            return Equals((TeachInState)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Leaves this instance untouched. It returns true in every case, since GetWorkflowState
        /// creates a state when none is found.
        /// </summary>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            return GetWorkflowState(xmlDefinition) != null;
        }

        protected bool Equals(TeachInState other)
        {
            return base.Equals(other);
        }

        private static TeachInStateType GetStateType(XmlNode xmlDefinition)
        {
            var stateType = TeachInStateType.Undefined;

            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                var atrributeName = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;

                if (atrributeName != null && Enum.IsDefined(typeof(TeachInStateType), atrributeName.InnerText))
                {
                    stateType = (TeachInStateType)Enum.Parse(typeof(TeachInStateType), atrributeName.InnerText);
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Got TeachInStateType '{stateType}'");
            }

            return stateType;
        }
    }
}
