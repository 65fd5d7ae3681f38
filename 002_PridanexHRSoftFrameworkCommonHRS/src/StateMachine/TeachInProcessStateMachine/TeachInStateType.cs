/*
 * Enumerates the teach-in workflow states: zero-point steps, tray and autofocus steps, vision box
 * steps, and the finish and cancel ends, followed by upper-case step names. Undefined is zero, so
 * default values read as no state.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine
{
  public enum TeachInStateType
  {
    Undefined = 0,
    ZeroPoint_Pipette2RefPosition,
    ZeroPoint_PipetteContactDrive,
    ZeroPoint_RemoveBarrier,
    ZeroPoint_TightBoard,
    ZeroPoint_HeaterHeadBoardContact_ExitposDrive,
    Tray_MoveTableUnderPipette,
    Tray_PipetteContact_ExitPosDrive,
    PlacePlateOnTray,
    FetchPlateFromTray,
    AutoFocus,
    VisionBox_Table2Center_VisionBoxOut,
    VisionBox_HeaterHead2DistanceHolder_ExitPosDrive,
    VisionBox_Visionbox2Parkpos,
    FinishTeachIn,
    PlacePlateOnBoard,
    CancledTeachIn,
    DONE,
    HEATERHEADEXITPOSDRIVE,
    LASERPROCESS_ON,
    PIPETTEEXITPOSDRIVE,
    PIPETTE_CONTACTDRIVE,
    PLACE_COMPONENT,
    SELECT_TRAY,
    START_POSITION,
    TABLEMOVINGTO_INCENTER,
  }
}
