/*
 * Status values with Undefined at zero; Initialised is 1 and SingleControl is 8.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexStatusType
  {
    Undefined = 0,
    Initialised,
    Ready,
    InProgress,
    Error,
    Warning,
    Referenzed,
    NullPosition,
    SingleControl
  }
}
