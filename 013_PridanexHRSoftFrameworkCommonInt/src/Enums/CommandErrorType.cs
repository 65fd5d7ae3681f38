/*
 * Lists the reasons a command can fail. Undefined is 0 and each later member counts up by one, so
 * CommandIsNull is 8.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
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
