/*
 * Represents one state of the rework state machine and builds these states from XML definitions.
 * States are kept in the static AllStates collection. The static GetWorkflowState overloads look a
 * state up there first, and they create it, along with actions from the XML node's children, only
 * when none is registered yet. The constructor is private, so states come only from these static
 * methods. Equality is delegated to the base class but requires the exact same runtime type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using EvdeNo.Common.StateMachine;
using log4net;

namespace EvdeNo.HRSoftControl.StateMachine
{
    public class ReworkState : WorkflowState
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors

        private ReworkState(ReworkStateType name)
        {
            Name = name;
        }

        /// <summary>
        /// This does not fill the current instance. It finds or registers the state named by the
        /// node in AllStates and reports whether a state was obtained.
        /// </summary>
        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            IWorkflowState state = GetWorkflowState(xmlDefinition);
            return state != null;
        }
        #endregion Constructors

        public static IWorkflowState GetWorkflowState(Enum stateType)
        {
            return GetWorkflowState(stateType, AllStates);
        }

        /// <summary>
        /// When the lookup already finds the state, the node's children are never read. The actions
        /// of a state therefore come only from the first node processed for its type, and later
        /// nodes with the same name add nothing.
        /// </summary>
        public static IWorkflowState GetWorkflowState(XmlNode xmlDefinition)
        {
            ReworkStateType stateType = GetStateType(xmlDefinition);
            IWorkflowState retWorkflowState = GetWorkflowState(stateType);
            if (retWorkflowState == null)
            {
                retWorkflowState = new ReworkState(stateType);
                AllStates.Add(retWorkflowState);

                if (xmlDefinition != null)
                {
                    foreach (XmlNode childNode in xmlDefinition.ChildNodes)
                    {
                        // Children for which ReworkAction returns null are skipped and do not stop
                        // the loop.
                        IWorkflowAction tmpAction = ReworkAction.GetWorkflowAction(childNode);
                        if (tmpAction != null)
                        {
                            retWorkflowState.Actions.Add(tmpAction);
                        }
                    }
                }
            }

            return retWorkflowState;
        }

        /// <summary>
        /// Unlike GetWorkflowState, this never creates a state. It matches only ReworkState
        /// instances by Name and returns null when none is registered.
        /// </summary>
        public static IWorkflowState GetStateByType(ReworkStateType name)
        {
            return (from state in AllStates
                    select new { state, reworkState = state as ReworkState }
                    into info
                    where (info.reworkState != null) && (info.reworkState.Name.Equals(name))
                    select info.state).FirstOrDefault();
        }

        #region Private methods

        /// <summary>
        /// A missing node, a missing name attribute, or a name that is not an exact, case-sensitive
        /// ReworkStateType member name all yield Undefined. For example, name="1" is rejected and
        /// logged, because Enum.IsDefined with a string checks names only.
        /// </summary>
        private static ReworkStateType GetStateType(XmlNode xmlDefinition)
        {
            ReworkStateType stateType = ReworkStateType.Undefined;
            if ((xmlDefinition != null) && (xmlDefinition.Attributes != null))
            {
                var stateNameNode = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                if (stateNameNode != null)
                {
                    if (Enum.IsDefined(typeof(ReworkStateType), stateNameNode.InnerText))
                    {
                        stateType = (ReworkStateType)Enum.Parse(typeof(ReworkStateType), stateNameNode.InnerText);
                    }
                    else
                    {
                        _logger.Error("Can't find ReworkStateType: '" + stateNameNode.InnerText + "'");
                    }
                }
            }
            return stateType;
        }
        #endregion Private methods

        #region Equals, GetHashCode

        protected bool Equals(ReworkState other)
        {
            return base.Equals(other);
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so an instance of a subclass never equals a
            // plain ReworkState.
            if (obj.GetType() != GetType()) return false;
            return Equals((ReworkState)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The casts to object keep the null checks from calling this operator again. Non-null
        /// operands fall through to the Equals override, which requires matching runtime types.
        /// </summary>
        public static bool operator ==(ReworkState leftObject, IWorkflowState rightObject)
        {
            if (ReferenceEquals(leftObject, rightObject))
            {
                return true;
            }
            if ((object)leftObject == null || (object)rightObject == null)
            {
                return false;
            }

            return leftObject.Equals(rightObject);
        }
        public static bool operator !=(ReworkState leftObject, IWorkflowState rightObject)
        {
            return !(leftObject == rightObject);
        }

        #endregion Equals, GetHashCode
    }
}
