/*
 * Kinds of command failure; Undefined is zero, so MissingProtocolImplementation is 1 and
 * CommandIsNull is 8.
 */
namespace EvdeNo.Common.Enums
{
  public enum CommandErrorType
  {
    Undefined = 0,
    MissingProtocolImplementation,
    MethodeNotSupportedForThisCommand,
    CommandIsNotMemberOfAllCommands,
    CouldNotSetParameterToProtocol,
    CouldNotExecuteCommand,
    CouldNotGetRightResultFromProtocol,
    ExceptionCaught,
    CommandIsNull
  }
}
