/*
 * Contract for a workflow action: a named transition to NextState whose conditions are loaded from
 * an XML node or added in code.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace EvdeNo.Common.StateMachine
{
    /// <summary>
    /// Interface für eine Aktion des Workflows.
    /// </summary>
    public interface IWorkflowAction
    {
        Enum Name { get; }

        Enum NextState { get; }

        bool IsAllowed { get; }

        List<IWorkflowCondition> Conditions { get; }

        bool LoadFromXmlDefinition(XmlNode xmlDefinition);

        /// <summary>
        /// Returns an IWorkflowAction, so calls can be chained.
        /// </summary>
        IWorkflowAction AddCondition(IWorkflowCondition condition);

        IWorkflowAction SetConditions(IWorkflowCondition[] conditions);
    }
}
