/*
 * Lists rework conditions in pairs: each step has a Selected and a Finished value, except
 * ProfileSelected.
 */
namespace EvdeNo.HRSoftControl.StateMachine
{
    public enum ReworkConditionType
    {
        Undefined,
        ProfileSelected,
        DesolderSelected,
        PlacingSelected,
        InspectionSelected,
        SolderSelected,
        DesolderFinished,
        PlacingFinished,
        InspectionFinished,
        SolderFinished
    }
}
