/*
 * Heater head kinds: Undefined -1, InfraredAndAir 0, PipetteAndAir 1.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexHeaterHeadType
  {
    Undefined = -1,
    InfraredAndAir = 0,
    PipetteAndAir
  }
}
