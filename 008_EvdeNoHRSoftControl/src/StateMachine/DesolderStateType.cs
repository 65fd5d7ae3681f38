/*
 * Lists desolder states from Ready through preparing, two phases with pipette moves, finishing,
 * stopping, parking, Error and abort.
 */
namespace EvdeNo.HRSoftControl.StateMachine
{
    public enum DesolderStateType
    {
        Undefined,
        Ready,
        PreparingForDesolder,
        StartingDesolder,
        DesolderingPhase1,
        DesolderingMovePipetteDown,
        DesolderingPhase2,
        DesolderingMovePipetteUp,
        FinishDesolder,
        StoppingDesolder,
        DesolderingHeatingHeadToParkPosition,
        Error,
        DesolderAbort
    }
}
