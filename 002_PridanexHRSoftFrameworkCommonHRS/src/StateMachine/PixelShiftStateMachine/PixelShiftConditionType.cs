/*
 * Names the conditions the pixel-shift workflow checks before moving on. Many test which state
 * came before. Others test vision box, tray or component position, or whether the current step or
 * the pixel-shift calculation has finished.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine
{
  public enum PixelShiftConditionType
  {
    /// <summary>
    /// Zero value, so an unset condition reads as Undefined.
    /// </summary>
    Undefined = 0,
    PreviousWasAlignTemplateStateCondition,
    PreviousWasMoveTemplateToFocusPositionStateCondition,
    PreviousWasTakeFirstGreenImageStateCondition,
    PreviousWasMoveTakeFirstRedImageStateCondition,
    PreviousWasTakeGreenImagesStateCondition,
    PreviousWasTakeRedImagesStateCondition,
    VisionBoxInParkPositionCondition,
    AlreadyBothGreenOpticImagesTakenCondition,
    AlreadyBothRedOpticImagesTakenCondition,
    CurrentStateActionFinished,
    TemplateDropOnTrayCondition,
    TrayInCenterPositionCondition,
    TrayUnderPipetteCondition,
    PixelShiftIsCalculated,
    MoveComponentAboveVisionBox,
  }
}
