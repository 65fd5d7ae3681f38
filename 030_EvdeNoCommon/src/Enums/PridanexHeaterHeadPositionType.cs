/*
 * Head positions; Undefined is -1, Distance30mm is 0, each step adds one up to Distance60mm at 6,
 * and ParkPosition is 7.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexHeaterHeadPositionType
  {
    Undefined = -1,
    Distance30mm = 0,
    Distance35mm,
    Distance40mm,
    Distance45mm,
    Distance50mm,
    Distance55mm,
    Distance60mm,
    ParkPosition
  }
}
