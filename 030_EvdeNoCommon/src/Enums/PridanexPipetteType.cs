/*
 * Pipette sizes; Undefined is -1, so Size1 is 0 and Size3 is 2.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexPipetteType
  {
    Undefined = -1,
    Size1,
    Size2,
    Size3
  }
}
