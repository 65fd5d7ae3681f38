/*
 * Function code bytes; each error code is its request code plus 0x80, so 0x2F becomes 0xAF.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexProtocolFunctionCodeType
  {
    Undefined = 0x00,
    ReadRegister = 0x2F,
    WriteRegister = 0x4F,
    SetOption = 0x3F,
    ErrorReadRegister = 0xAF,
    ErrorWriteRegister = 0xCF,
    ErrorSetOption = 0xBF
  }
}
