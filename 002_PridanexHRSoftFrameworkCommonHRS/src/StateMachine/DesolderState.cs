using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using System;
using System.Xml;
using System.Linq;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
    /// <summary>
    /// State parsed from a State element. Instances are unique per DesolderStateType and held in
    /// AllStates.
    /// </summary>
    public class DesolderState : WorkflowState
    {
        public static IWorkflowState GetStateByType(DesolderStateType name)
        {
            // get first IWorkflowState in AllStates list where state.Name equals state type
            return AllStates.Select(state => new { state, desolderState = state as DesolderState })
                     .Where(a => a.desolderState != null && a.desolderState.Name.Equals(name))
                     .Select(a => a.state)
                     .FirstOrDefault();
        }

        public static IWorkflowState GetWorkflowState(Enum stateType)
        {
            return GetWorkflowState(stateType, AllStates);
        }

        public static IWorkflowState GetWorkflowState(XmlNode xmlDefinition)
        {
            DesolderStateType stateType = GetStateType(xmlDefinition);
            // A state already registered keeps its actions. A second node with the same name is
            // not parsed, so the first definition wins.
            IWorkflowState newWorkflowState = GetWorkflowState(stateType);
            if (newWorkflowState == null)
            {
                // A null node, or one with a missing or unrecognized name, is registered here as
                // the Undefined state.
                newWorkflowState = new DesolderState(stateType);
                // The state is added before its actions are parsed, so it stays registered even if
                // no child yields an action.
                AllStates.Add(newWorkflowState);
                if (xmlDefinition != null)
                {
                    // Every child is tried. Text or comment nodes have no attributes and return
                    // null, as do elements lacking name or nextState; all of these are skipped.
                    foreach (XmlNode childNode in xmlDefinition.ChildNodes)
                    {
                        IWorkflowAction newWorkflowAction = DesolderAction.GetWorkflowAction(childNode);
                        if (newWorkflowAction != null)
                        {
                            newWorkflowState.Actions.Add(newWorkflowAction);
                        }
                    }
                }
            }
            return newWorkflowState;
        }
        #region Constructors and Destructor

        /// <summary>
        /// Private so states are created only through GetWorkflowState.
        /// </summary>
        private DesolderState(DesolderStateType name)
        {
            Name = name;
        }

        #endregion Constructors and Destructor

        #region Operators

        public static bool operator ==(DesolderState leftObject, IWorkflowState rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject)) return true;
            if (ReferenceEquals(leftObject, null) || ReferenceEquals(rightObject, null)) return false;
            return leftObject.Equals(rightObject);
        }

        public static bool operator !=(DesolderState leftObject, IWorkflowState rightObject)
        {
            return !(leftObject == rightObject);
        }

        #endregion Operators

        #region Methods

        /// <summary>
        /// Determines whether the specified <see cref="Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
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
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((DesolderState)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Loads from XML definition.
        /// </summary>
        /// <param name="xmlDefinition">The XML definition.</param>
        /// <returns>
        /// True if this instance was loaded from definition.
        /// </returns>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            // Always true, because the lookup creates a state when none matches. This instance
            // itself is not changed.
            return GetWorkflowState(xmlDefinition) != null;
        }

        #endregion Methods

        #region Protected and Private Methods

        protected bool Equals(DesolderState other)
        {
            return base.Equals((IWorkflowState)other);
        }

        private static DesolderStateType GetStateType(XmlNode xmlDefinition)
        {
            DesolderStateType stateType = DesolderStateType.Undefined;
            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                XmlAttribute nameAttribute = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                if (nameAttribute != null && Enum.IsDefined(typeof(DesolderStateType), nameAttribute.InnerText))
                {
                    stateType = (DesolderStateType)Enum.Parse(typeof(DesolderStateType), nameAttribute.InnerText);
                }
            }

            return stateType;
        }

        #endregion Protected and Private Methods
    }
}
