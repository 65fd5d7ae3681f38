/*
 * Lists desolder actions, from preparation, pipette and pick steps to stop, abort and reset;
 * Undefined is the default.
 */
namespace EvdeNo.HRSoftControl.StateMachine
{
    public enum DesolderActionType
    {
        Undefined,
        PrepareDesolderProcess,
        Done,
        MovePipetteDown,
        PickElenentFromBoard,
        Stop,
        AbortDesolder,
        ResetDesolder
    }
}
