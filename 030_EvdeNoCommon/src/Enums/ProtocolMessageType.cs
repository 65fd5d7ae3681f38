/*
 * Message kinds; Undefined is 0, CommandMessage is 1 and ErrorMessage is 4.
 */
namespace EvdeNo.Common.Enums
{
  public enum ProtocolMessageType
  {
    Undefined = 0,
    CommandMessage,
    ConfirmMessage,
    DoneMessage,
    ErrorMessage
  }
}
