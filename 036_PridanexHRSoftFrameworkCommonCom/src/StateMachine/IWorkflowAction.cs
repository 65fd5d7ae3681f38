/*
 * Contract for a workflow action identified by an enum Name. It names a target NextState and holds
 * conditions that are added singly or replaced as an array, and it is configured from an XML node
 * with a bool result.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.Common.StateMachine {
  public interface IWorkflowAction {
    #region Properties

    List<IWorkflowCondition> Conditions { get; }
    bool IsAllowed { get; }
    Enum Name { get; }
    Enum NextState { get; }

    #endregion

    #region Methods

    void AddCondition(IWorkflowCondition condition);
    bool LoadFromXmlDefinition(XmlNode xmlDefinition);
    void SetConditions(IWorkflowCondition[] conditions);

    #endregion
  }
}
