/*
 * Lists the reasons a connection or send can fail, with values running from Undefined at 0 to
 * ExceptionDuringSend at 9.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum ConnectionErrorType
    {
        Undefined = 0,
        CouldNotConnectClient,
        CouldNotSendDataConnectionClosed,
        ClientNotConnected,
        ParameterDataWasNull,
        ListenerThreadCouldNotStarted,
        WrongEchoReceived,
        TimeOutDuringWaitForConfirm,
        CouldNotSendAllData,
        ExceptionDuringSend
    }
}
