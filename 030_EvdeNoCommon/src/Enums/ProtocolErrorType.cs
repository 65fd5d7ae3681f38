/*
 * Protocol error kinds; the members named PridanexProtocol run from 1 to 7 and from 10 to 14, and
 * 8 and 9 are left out.
 */
namespace EvdeNo.Common.Enums
{
  public enum ProtocolErrorType
  {
    Undefined = 0,
    PridanexProtocolFunctionCodeUnknown,
    PridanexProtocolRegisterAddressUnknown,
    PridanexProtocolDataNotAllowed,
    PridanexProtocolChecksumNotCorrect,
    PridanexProtocolTimeout,
    PridanexProtocolReadOnly,
    PridanexProtocolDataLengthToLong,
    // 0x8 und 0x9 sind nicht definiert
    PridanexProtocolNotReached = 0xA,
    PridanexProtocolNotReadable,
    PridanexProtocolTaskNoSpace,
    PridanexProtocolTaskNotFound,
    PridanexProtocolTaskNoChange,
    /// <summary>
    /// Implicit counting goes on after 0xA, so UnknownErrorIndex is 15 and UnknownParameterValue is
    /// 23; inserting a member above shifts all of these.
    /// </summary>
    UnknownErrorIndex,
    UnknownErrorCode,
    UnknownCommandType,
    UnknownCommandKey,
    CouldNotParseResultValue,
    UnknownResultValues,
    NullParameterNotAllowed,
    WrongProtocol,
    UnknownParameterValue
  }
}
