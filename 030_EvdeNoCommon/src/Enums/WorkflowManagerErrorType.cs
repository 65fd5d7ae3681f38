/*
 * Workflow manager failure kinds: Undefined 0, NoDatabaseConnection 1, CouldNotLoadSateMachine 2.
 */
namespace EvdeNo.Common.Enums
{
  public enum WorkflowManagerErrorType
  {
    Undefined = 0,
    NoDatabaseConnection,
    CouldNotLoadSateMachine

  }
}
