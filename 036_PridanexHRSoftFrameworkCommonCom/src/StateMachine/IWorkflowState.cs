/*
 * Contract for a workflow state: an enum Name plus a list of actions, loaded from an XML node with
 * a bool result.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanex.HRSoft.Framework.Common.Common.StateMachine {
  public interface IWorkflowState {
    #region Properties

    List<IWorkflowAction> Actions { get; }
    Enum Name { get; }

    #endregion

    #region Methods

    bool LoadFromXmlDefinition(XmlNode xmlDefinition);

    #endregion
  }
}
