/*
 * Actions for the teach-in workflow: start, step forward or back, stop, repeat, timer.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine
{
  public enum TeachInActionType
  {
    Undefined = 0,
    StartTeachInProzess,
    NextStep,
    GoToPreviousStep,
    StopTeachIn,
    Repeat,
    TIMER_ELAPSED,
  }
}
