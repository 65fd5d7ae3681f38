/*
 * Connection kinds numbered from Undefined at 0; Usb is 1 and All is 4.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexConnectionType
  {
    Undefined = 0,
    Usb,
    Ethernet,
    Can,
    All
  }
}
