/*
 * Condition kinds for desoldering; only the zero Undefined value exists.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
  public enum DesolderConditionType
  {
    Undefined = 0
  }
}
