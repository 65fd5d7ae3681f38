/*
 * Actions driving the rework workflow: starting, stepping forward or back, redoing, cancelling,
 * and starting desoldering, placing, soldering or inspection.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
  public enum ReworkActionType
  {
    StartReworkProcess,
    NextStep,
    PreviousStep,
    FinishRework,
    CancelRework,
    RedoRework,
    RedoOrientBoardWithVisionBox,
    StartPlacing,
    StartDesolder,
    StartSolder,
    StartInspection,
    RedoLastStep,
    StartOrientWithVisionBox,
    RedoOrientWithVisionBox,
    Idle,
    ConveyorLiftUpForStart,
    OpenProfileSelector,
    OnCancel,
    OnOrientElementFromBoardFinished,
    Switch,
  }
}
