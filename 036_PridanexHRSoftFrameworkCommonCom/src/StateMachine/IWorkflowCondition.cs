/*
 * Contract for a named workflow condition that exposes IsTrue, a CheckCondition event whose
 * arguments carry a settable IsTrue, and a ConditionChanged event. It loads from an XML node with
 * a bool result.
 */
using System;
using System.Xml;
using Pridanex.HRSoft.Framework.Common.Common.Events;

namespace Pridanex.HRSoft.Framework.Common.Common.StateMachine {
  public interface IWorkflowCondition {
    #region Events
    event EventHandler<CheckConditionEventArgs> CheckCondition;
    event EventHandler ConditionChanged;
    #endregion

    #region Properties
    bool IsTrue { get; }
    Enum Name { get; }
    #endregion

    #region Methods
    bool LoadFromXmlDefinition(XmlNode xmlDefinition);
    void RecheckCondition();
    #endregion
  }
}
