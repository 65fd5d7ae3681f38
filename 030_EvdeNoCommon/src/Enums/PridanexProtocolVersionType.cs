/*
 * Protocol versions; BasicVersion is 0 and so is the enum default, and Version2014 is 1.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexProtocolVersionType
  {
    BasicVersion = 0,
    Version2014 = 1
  }
}
