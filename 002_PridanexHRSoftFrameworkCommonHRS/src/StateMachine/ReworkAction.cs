using System;
using System.Linq;
using System.Xml;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
    /// <summary>
    /// Action parsed from a child element of a State node. It holds a ReworkActionType name, the
    /// ReworkStateType it leads to, and shared condition instances. WorkflowManager.IsActionAllowed
    /// counts only this type.
    /// </summary>
    public class ReworkAction : WorkflowAction
    {
        #region Public Methods

        /// <summary>
        /// Returns null rather than a partly loaded action, so the state parser can skip children
        /// that are not valid actions.
        /// </summary>
        public static IWorkflowAction GetWorkflowAction(XmlNode xmlDefinition)
        {
            IWorkflowAction workFlow = new ReworkAction();
            if (!workFlow.LoadFromXmlDefinition(xmlDefinition))
            {
                return null;
            }

            return workFlow;
        }

        #endregion Public Methods

        #region Operators

        public static bool operator ==(ReworkAction leftObject, IWorkflowAction rightObject)
        {
            // The reference check comes first, so two nulls are equal and the overloaded operator
            // is not re-entered.
            if (ReferenceEquals(leftObject, rightObject)) return true;
            if (ReferenceEquals(leftObject, null) || ReferenceEquals(rightObject, null)) return false;
            return leftObject.Equals(rightObject);
        }

        public static bool operator !=(ReworkAction leftObject, IWorkflowAction rightObject)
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
            // The exact runtime type must match before base equality is consulted.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ReworkAction)obj);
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
            bool actionLoaded = false;
            if (xmlDefinition != null && xmlDefinition.Attributes != null)
            {
                XmlAttribute nameAttribute = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                XmlAttribute nextStateAttribute = xmlDefinition.Attributes.GetNamedItem("nextState") as XmlAttribute;
                // Names must match enum members exactly, case included; numeric text is rejected.
                // On rejection Name, NextState and Conditions keep their earlier values.
                if (nameAttribute != null && nextStateAttribute != null && Enum.IsDefined(typeof(ReworkActionType), nameAttribute.InnerText) && Enum.IsDefined(typeof(ReworkStateType), nextStateAttribute.InnerText))
                {
                    Name = (ReworkActionType)Enum.Parse(typeof(ReworkActionType), nameAttribute.InnerText);
                    NextState = (ReworkStateType)Enum.Parse(typeof(ReworkStateType), nextStateAttribute.InnerText);
                    actionLoaded = true;
                    // Conditions are replaced only after validation. Child elements must be named
                    // exactly "Condition", and an unknown condition name is dropped without
                    // failing the action.
                    Conditions.Clear();
                    foreach (XmlNode node in xmlDefinition.ChildNodes)
                    {
                        if (node.Name.Equals("Condition"))
                        {
                            IWorkflowCondition condition = ReworkCondition.GetWorkflowCondition(node);
                            if (condition != null)
                            {
                                Conditions.Add(condition);
                            }
                        }
                    }
                }
            }
            return actionLoaded;
        }

        /// <summary>
        /// Changes the target in place and returns this for chaining. The machine reads NextState
        /// at confirmation time, so every later transition through this instance uses the new
        /// state.
        /// </summary>
        public IWorkflowAction SetNextState(ReworkStateType nextState)
        {
            NextState = nextState;
            return this;
        }

        #endregion Methods

        #region Protected Methods

        protected bool Equals(ReworkAction other)
        {
            return base.Equals((IWorkflowAction)other);
        }

        #endregion Protected Methods
    }
}
