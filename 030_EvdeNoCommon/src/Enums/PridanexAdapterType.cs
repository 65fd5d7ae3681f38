/*
 * Adapter sizes; Undefined is -1, so AD0Square60x60 is 0 and AD4Diameter10 is 4.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexAdapterType
  {
    Undefined = -1,
    AD0Square60x60 = 0,
    AD1Square40x40,
    AD2Square30x30,
    AD3Square20x20,
    AD4Diameter10
  }
}
