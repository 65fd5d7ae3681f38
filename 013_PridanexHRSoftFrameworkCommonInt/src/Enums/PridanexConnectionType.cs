/*
 * Connection kinds are numbered 0 to 4 implicitly, and Undefined, at 0, is the default.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexConnectionType
    {
        Undefined,
        Usb,
        Ethernet,
        Can,
        All
    }
}
