/*
 * Builds pixel-shift workflow actions from XML elements. The factory makes a fresh action and
 * keeps it only when its definition loads. Loading reads the action name and target state from
 * attributes, then collects the child Condition elements as shared objects from
 * PixelShiftCondition, so actions that name the same condition hold the same instance.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine
{
    using System;
    using System.Reflection;
    using System.Xml;

    using Pridanex.HRSoft.Framework.Common.Common.StateMachine;

    using log4net;

    public class PixelShiftAction : WorkflowAction
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns a new action on every call, not a cached one. Returns null when the element
        /// lacks a valid name or nextState attribute, so callers can skip bad elements.
        /// </summary>
        public static IWorkflowAction GetWorkflowAction(XmlNode xmlDefinition)
        {
            IWorkflowAction workflowAction = new PixelShiftAction();
            if (!workflowAction.LoadFromXmlDefinition(xmlDefinition))
            {
                return null;
            }

            return workflowAction;
        }

        public override bool LoadFromXmlDefinition(XmlNode xmlDefinition)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Loading pixel shift state machine......");
            }

            var retVal = false;

            if (xmlDefinition?.Attributes != null)
            {
                var atrributeName = xmlDefinition.Attributes.GetNamedItem("name") as XmlAttribute;
                var atrributeNextState = xmlDefinition.Attributes.GetNamedItem("nextState") as XmlAttribute;

                // Enum.IsDefined with a string accepts only exact, case-sensitive member names,
                // which keeps Enum.Parse below from throwing. If either check fails, Name,
                // NextState and Conditions stay as they were.
                if (atrributeName != null && atrributeNextState != null
                    && Enum.IsDefined(typeof(PixelShiftActionType), atrributeName.InnerText)
                    && Enum.IsDefined(typeof(PixelShiftStateType), atrributeNextState.InnerText))
                {
                    Name = (PixelShiftActionType)Enum.Parse(typeof(PixelShiftActionType), atrributeName.InnerText);
                    NextState = (PixelShiftStateType)Enum.Parse(typeof(PixelShiftStateType), atrributeNextState.InnerText);
                    retVal = true;

                    // Clearing first makes a reload replace the list. Only children named exactly
                    // Condition count, and a condition with an unknown name comes back null and is
                    // dropped.
                    Conditions.Clear();
                    foreach (XmlNode node in xmlDefinition.ChildNodes)
                    {
                        if (node.Name.Equals("Condition"))
                        {
                            var condition = PixelShiftCondition.GetWorkflowCondition(node);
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
    }
}
