/*
 * Soldering phases; Undefined is zero, then InitialState is 1 and Error is 8.
 */
namespace EvdeNo.Common.Enums
{
  public enum PridanexSolderStateType
  {
    Undefined = 0,
    InitialState,
    HeatingPhase1,
    HeatingPhase2,
    HeatingPhase3,
    HoldTemperature,
    Cooling,
    Stopped,
    Error
  }
}
