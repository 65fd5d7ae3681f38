/*
 * Enumerates the states of the desoldering workflow, including the abort, error, load, clamp and
 * eject stages. Undefined is pinned to zero, so a default-initialized value means no state.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
  public enum DesolderStateType
  {
    Undefined = 0,
    Ready,
    PreparingForDesolder,
    StartingDesolder,
    DesolderingPhase1,
    DesolderingMoveToContact,
    DesolderingPhase2,
    DesolderingMovePipetteUp,
    FinishDesolder,
    StoppingDesolder,
    DesolderingHeatingHeadToParkPosition,
    Error,
    DesolderAbort,
    AbortDown,
    AbortDownFinished,
    AbortFinished,
    Clamp,
    Eject,
    ErrorExecuted,
    ExecutionFinished,
    Load,
    PreStop,
    Solder,
    UnLoad,
    Unclamp,
  }
}
