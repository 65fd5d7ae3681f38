/*
 * Lists rework states in step order from SelectProfile to FinishRework, with Undefined as default
 * 0.
 */
namespace EvdeNo.HRSoftControl.StateMachine
{
    public enum ReworkStateType
    {
        Undefined,
        SelectProfile,
        OrientBoard,
        DesolderElement,
        PickElement,
        SupplyElement,
        OrientElement,
        OrientElementAndBoard,
        SpotElement,
        SolderElement,
        FinishRework,
    }
}
