/*
 * Change kinds with no explicit values, so Name is 0 and Other is 5.
 */
namespace EvdeNo.Common.FromBase.Enums
{
  public enum ProfileChangeType
  {
    Name,
    ReadOnly,
    SetValue,
    RemoveEntry,
    RemoveSection,
    Other
  }
}
