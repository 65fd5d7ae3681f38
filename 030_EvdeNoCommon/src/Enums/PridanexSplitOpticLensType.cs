/*
 * Lens sizes: Undefined -1, Size70x70 0, Size25x33 1.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexSplitOpticLensType
  {
    Undefined = -1,
    Size70x70 = 0,
    Size25x33
  }
}
