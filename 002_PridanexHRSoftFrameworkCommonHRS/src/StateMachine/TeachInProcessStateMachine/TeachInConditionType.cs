/*
 * Conditions checked by the teach-in workflow, mostly completion of a drive or placement step,
 * plus table and vision box positions; Undefined is zero.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine
{
  public enum TeachInConditionType
  {
    Undefined = 0,
    PipetteContactDriveFinished,
    HeaterHeadExitposDriveFinished,
    TableUnderPippete,
    PipetteExitPosDriveFinished,
    FetchPlateFromTrayFinished,
    AutofocusFinished,
    TableInCenter,
    VisionBoxOut,
    HeaterHead2ExitPositionDriveFinished,
    MoveVisionbox2ParkposFinished,
    PlacePlateOnBoardFinished,
    IsStartPositionFinished,
    IS_PLACEPLATEUNDERVISIONBOX2_FINISHED,
  }
}
