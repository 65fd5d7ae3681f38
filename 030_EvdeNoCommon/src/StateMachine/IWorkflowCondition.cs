/*
 * Contract for a named workflow condition: it is loaded from XML, can be rechecked on demand and
 * is exposed through IsTrue and two events.
 */
using System;
using System.Xml;
using EvdeNo.Common.Events;

namespace EvdeNo.Common.StateMachine
{
    /// <summary>
    /// Interface für eine Bedingung einer Workflow-Aktion.
    /// </summary>
    public interface IWorkflowCondition
    {
        Enum Name { get; }

        bool IsTrue { get; }

        bool LoadFromXmlDefinition(XmlNode xmlDefinition);

        void RecheckCondition();

        event EventHandler<CheckConditionEventArgs> CheckCondition;

        event EventHandler ConditionChanged;
    }
}
