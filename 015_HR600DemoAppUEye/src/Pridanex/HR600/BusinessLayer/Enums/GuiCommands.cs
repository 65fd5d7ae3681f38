/*
 * Members have no explicit values, so each number is the member's position counting from 0, and
 * the receiver decodes the WPARAM by this order; inserting, removing or moving a member shifts
 * every later number.
 */
namespace Pridanex.HR600.BusinessLayer.Enums
{
    /// <summary>
    /// Button and view states the business layer sends to the main window; ControlBase passes the
    /// number as the WPARAM of GuiEventEngine.NewButtonState.
    /// </summary>
    public enum GuiCommands
    {
        /// <summary>
        /// The first nine members, 0 (ShowStartEnabled) to 8 (ProcessEnd), cover start, stop,
        /// single step, repeat and process end.
        /// </summary>
        ShowStartEnabled,
        ShowStartDisabled,
        ShowStartAsBreakEnabled,
        EnableStopButton,
        EnableSingleStepButton,
        DisableSingleStepButton,
        RepeatEnabled,
        RepeatDisabled,
        ProcessEnd,

        /// <summary>
        /// Enable/Disable pairs run from 9 (EnableMoveUpButton) to 34 (DisableSoldering), with each
        /// enable member on the odd number and its disable member on the even number after it.
        /// </summary>
        EnableMoveUpButton,
        DisableMoveUpButton,
        EnableMoveDownButton,
        DisableMoveDownButton,
        EnableMoveLeftButton,
        DisableMoveLeftButton,
        EnableMoveRightButton,
        DisableMoveRightButton,
        EnableMoveForewardButton,
        DisableMoveForewardButton,
        EnableMoveBackwardButton,
        DisableMoveBackwardButton,
        EnableMoveTurnLeftButton,
        DisableMoveTurnLeftButton,
        EnableMoveTurnRightButton,
        DisableMoveTurnRightButton,
        EnableReferenceSystemButton,
        DisableReferenceSystemButton,
        EnableParkingButton,
        DisableParkingButton,
        EnableSwitchCameraButton,
        DisableSwitchCameraButton,
        EnableTakeOverTargetPositionButton,
        DisableTakeOverTargetPositionButton,
        EnableSoldering,
        DisableSoldering,

        /// <summary>
        /// Teach-in states take the numbers 35 to 39.
        /// </summary>
        ShowUncheckedTeachIn,
        ShowCheckedTeachIn,
        ShowCheckedTeachInDisabled,
        RemoveUnchechedTeachIn,
        RemoveCheckedTeachIn,

        /// <summary>
        /// The Voidless link is shown with 40 and removed with 41.
        /// </summary>
        ShowLinkToVoidless,
        RemoveLinkToVoidless,

        /// <summary>
        /// On/Off pairs for the six process steps take 42 to 53, in the same step order as the
        /// SetStartProcessAt members below.
        /// </summary>
        SwitchOnDeSoldering,
        SwitchOffDeSoldering,
        SwitchOnTargetImage,
        SwitchOffTargetImage,
        SwitchOnDetectPins,
        SwitchOffDetectPins,
        SwitchOnPositioning,
        SwitchOffPositioning,
        SwitchOnInspect,
        SwitchOffInspect,
        SwitchOnSoldering,
        SwitchOffSoldering,

        /// <summary>
        /// Numbers 54 to 59 name the step the process starts at, and 60 clears it.
        /// </summary>
        SetStartProcessAtDesoldering,
        SetStartProcessAtTargetImage,
        SetStartProcessAtDetectPins,
        SetStartProcessAtPositioning,
        SetStartProcessAtInspect,
        SetStartProcessAtSoldering,
        RemoveStartProcess
    }
}
