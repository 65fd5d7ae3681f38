/*
 * Enumerates the conditions the rework workflow can test when choosing the next state. They cover
 * which process steps are selected or not, which steps have finished, whether a process was
 * interrupted, and where the vision box and tray are.
 */
namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine
{
  public enum ReworkConditionType
  {
    /// <summary>
    /// Zero value, so a default or unset condition reads as Undefined.
    /// </summary>
    Undefined = 0,
    ProfileSelected,
    PreSolderingInspectionSelected,
    VisionBoxIsActiveForOrientBoard,
    PrepareReleaseElementFinished,
    UseVisionBoxIsPrepared,
    UseVisionBoxForDesolderFinished,
    DesolderSelected,
    PlacingSelected,
    InspectionSelected,
    SolderSelected,
    VisionBoxInParkPosition,
    SupplyElementPrevNotSelected,
    SolderElementPrevNotSelected,
    InspectElementPrevNotSelected,
    PreSolderingPreNotSelected,
    DipSelected,
    DipNotSelected,
    /// <summary>
    /// Finished values mark completion of the named step.
    /// </summary>
    DesolderFinished,
    ReleaseElementFinished,
    FinishReleaseElementFinished,
    PlacingFinished,
    InspectionFinished,
    BeforeSolderInspectFinished,
    SolderFinished,
    PrepareSupplyFromTrayFinished,
    DipElementFinished,
    OrientElementFinished,
    SpotElementFinished,
    OrientComponentWithLaserFinished,
    PreparePreSolderingInspectFinished,
    PreSolderingInspectFinished,
    FinishPreSolderingInspectFinished,
    PrepareInspectionFinished,
    VBIsInActivePosition,
    VBInParkPosition,
    SupplyElementFromTrayFinished,
    DipElementProcessFinished,
    PlacingElementOnBoardFinished,
    /// <summary>
    /// BreakIn values mark an interruption during the named process.
    /// </summary>
    BreakInDesolder,
    BreakInPlacement,
    BreakInPlacementWithVisionBox,
    BreakInPreSolderingInspection,
    BreakInSolder,
    BreakInInspection,
    BreakInOrientBoard,
    /// <summary>
    /// Tray position pairs; the ByDip pair covers the dip step separately.
    /// </summary>
    TrayIsNotInCenter,
    TrayIsInCenter,
    TrayIsNotInCenterByDip,
    TrayIsInCenterByDip,
    TrayIsInSamePosition,
    SupplyFromTraySelected,
    SupplyFromBoardSelected,
    PrepareOrientBoardWithVisionBoxFinished,
    OrientBoardWithVisionBoxFinished,
    SupplyElementFromBoardFinished,
    OrientElementFromBoardFinished,
    BreakInPlacementWithoutVisionBox,
    /// <summary>
    /// Bare process names, without a Selected or Finished suffix, stand alongside the suffixed
    /// forms above.
    /// </summary>
    Desolder,
    Placing,
    PreSolderingInspect,
    PreSolderingInspectPrevNotSelected,
    ReleaseElementSelected,
    SupplyElement,
    ToInspectElement,
    ToSolderElement,
    VisionBoxNotInParkPosition,
  }
}
