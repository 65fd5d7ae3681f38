using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using System;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
    /// <summary>
    /// Action parsed from a child element of a State node. It holds a DesolderActionType name, the
    /// DesolderStateType it leads to, and shared condition instances.
    /// </summary>
    public class DesolderAction : WorkflowAction
    {
        #region Public Methods

        /// <summary>
        /// Returns null rather than a partly loaded action, so the state parser can skip child
        /// nodes that are not valid actions.
        /// </summary>
        public static IWorkflowAction GetWorkflowAction(XmlNode xmlDefinition)
        {
            IWorkflowAction workFlow = new DesolderAction();
            if (!workFlow.LoadFromXmlDefinition(xmlDefinition))
            {
                return null;
            }

            return workFlow;
        }

        #endregion Public Methods

        #region Operators

        public static bool operator ==(DesolderAction leftObject, IWorkflowAction rightObject)
        {
            // The reference check comes first, so two nulls are equal and the overloaded operator
            // is not re-entered.
            if (ReferenceEquals(leftObject, rightObject)) return true;
            if (ReferenceEquals(leftObject, null) || ReferenceEquals(rightObject, null)) return false;
            return leftObject.Equals(rightObject);
        }

        public static bool operator !=(DesolderAction leftObject, IWorkflowAction rightObject)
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
            // The exact runtime type must match, so a subclass instance never equals a
            // DesolderAction.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((DesolderAction)obj);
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
                // IsDefined with a string matches member names exactly, case included, so numeric
                // text such as "2" is rejected. On rejection Name, NextState and Conditions keep
                // their previous values.
                if (nameAttribute != null && nextStateAttribute != null && Enum.IsDefined(typeof(DesolderActionType), nameAttribute.InnerText) && Enum.IsDefined(typeof(DesolderStateType), nextStateAttribute.InnerText))
                {
                    Name = (DesolderActionType)Enum.Parse(typeof(DesolderActionType), nameAttribute.InnerText);
                    NextState = (DesolderStateType)Enum.Parse(typeof(DesolderStateType), nextStateAttribute.InnerText);
                    actionLoaded = true;
                    // Conditions are replaced, not merged, and only after validation. Child
                    // elements must be named exactly "Condition". An unknown condition name yields
                    // null and is dropped without failing the action.
                    Conditions.Clear();
                    foreach (XmlNode node in xmlDefinition.ChildNodes)
                    {
                        if (node.Name.Equals("Condition"))
                        {
                            IWorkflowCondition condition = DesolderCondition.GetWorkflowCondition(node);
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

        #endregion Methods

        #region Protected Methods

        protected bool Equals(DesolderAction other)
        {
            return base.Equals((IWorkflowAction)other);
        }

        #endregion Protected Methods
    }
}
