/*
 * Enumerates the pixel-shift workflow states: aligning a template, taking green and red images,
 * running the pixel-shift algorithm, moving the tray, template and vision box, and the finished
 * and cancelled ends.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine
{
  public enum PixelShiftStateType
  {
    /// <summary>
    /// First member, so its value is zero; the state machine falls back to this entry when no
    /// current state is set.
    /// </summary>
    UndefinedState,
    AlignTemplateState,
    WaitForVisionBoxInActivePositionState,
    TakeFirstGreenImageState,
    WaitForOtherOpticState,
    TakeSecondGreenImageState,
    WaitForVisionBoxInParkPositionState,
    MoveTemplateToFocusPositionState,
    TakeFirstRedImageState,
    TakeSecondRedImageState,
    ExecutePixelShiftAlgorithmState,
    WaitForTrayUnderPipette,
    DropTemplateOnTray,
    WaitForTrayInCenterPosition,
    PixelShiftFinishedSuccessfulState,
    PixelShiftCancelledState,
    MoveComponentAboveVisionBox,
    MoveTemplateToOriginalPosition,
    MoveTemplateToTrayPosition,
    MoveVisionBoxToGreenImagesPosition,
    MoveVisionBoxToTemplatePosition,
    TakeGreenImages,
    TakeRedImages,
  }
}
