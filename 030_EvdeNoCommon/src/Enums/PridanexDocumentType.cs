/*
 * Document kinds with explicit values: Undefined -1, Image 0, Csv 1.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexDocumentType
  {
    Undefined = -1,
    Image = 0,
    Csv = 1
  }
}
