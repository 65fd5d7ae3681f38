/*
 * Enumerates the states of the rework workflow. They run from profile selection, board and element
 * orientation, desoldering and supply from tray or board, through dipping, placing, pre-solder
 * inspection, soldering and inspection, to finishing or cancelling.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
  public enum ReworkStateType
  {
    /// <summary>
    /// Zero value, so a default ReworkStateType reads as Undefined.
    /// </summary>
    Undefined = 0,
    SelectProfile,
    OrientBoard,
    UseVisionBoxForDesolder,
    DesolderElement,
    PrepareReleaseElement,
    ReleaseElement,
    FinishReleaseElement,
    DipElement,
    PrepareSupplyFromTray,
    OrientElement,
    OrientElementAndBoard,
    SpotElement,
    PreSolderingInspect,
    SolderElement,
    InspectElement,
    FinishRework,
    SupplyElementFromTray,
    PreparePreSolderingInspect,
    PrepareInspectElement,
    CancelRework,
    FinishInspection,
    FinishPreSolderingInspect,
    DipElementProcess,
    PlacingElementOnBoard,
    PreviousState,
    PrepareOrientBoardWithVisionBox,
    OrientBoardWithVisionBox,
    FinishOrientBoardWithVisionBox,
    SupplyElementFromBoard,
    OrientElementFromBoard,
    Back2PrepareOrientBoardWithVisionBox,
    CheckReworkReady,
    FillingUp,
    HandleReworkStatus,
    HighPressureFilling,
    PlaceLid,
    ReworkRunning,
    SupplyTray,
    WaitForVisionBox,
    WaitingProcessStart,
  }
}
