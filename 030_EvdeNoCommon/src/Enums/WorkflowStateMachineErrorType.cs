/*
 * Raised through WorkflowStateMachine.OnErrorOccurred; for example, a cancelled
 * BeforeWorkflowStateChange gives ActionCanceld and a failed DTD check gives XmlValidationError.
 */
namespace EvdeNo.Common.Enums
{
  /// <summary>
  /// Fehlerarten der StateMachinen 
  /// </summary>
  public enum WorkflowStateMachineErrorType
  {
    Undefined = 0,
    ActionCanceld,
    NoSuccessorStateFound,
    NullNotAllowedForActualWorkflowState,
    ActionNotAllowed,
    CouldNotLoadXmlDefinition,
    XmlValidationError
  }
}
