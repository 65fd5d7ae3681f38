/*
 * Kinds of connection failure; Undefined is zero, and the members then run from 1 to
 * ExceptionDuringSend at 9.
 */
namespace EvdeNo.Common.Enums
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
