using System;
using System.Collections.Generic;
using System.Xml;

namespace EvdeNo.Common.StateMachine
{
    /// <summary>
    /// Interface für einen Zustand des Workflows.
    /// </summary>
    public interface IWorkflowState
    {
        Enum Name { get; }

        /// <summary>
        /// Getter-only, but the returned List itself can still be modified.
        /// </summary>
        List<IWorkflowAction> Actions { get; }

        bool LoadFromXmlDefinition(XmlNode xmlDefinition);
    }
}
