/*
 * Lists the rework actions: start, desolder, step navigation, stop, pause, redo, placing,
 * inspection and solder.
 */
namespace EvdeNo.HRSoftControl.StateMachine
{
    public enum ReworkActionType
    {
        Undefined,
        StartReworkProzess,
        StartDesolder,
        GoToNextStep,
        GoToPreviousStep,
        StopRework,
        PauseRework,
        RedoRework,
        StartPlacing,
        StartInspection,
        StartSolder
    }
}
