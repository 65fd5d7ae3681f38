/*
 * Fetches the rework state machine's condition objects from ReworkCondition, one for each
 * ReworkConditionType in use, and subscribes a handler method of this class to each condition's
 * CheckCondition event. Through that event the state machine asks the workflow manager whether a
 * condition currently holds. Conditions that other parts of the class need to reach later are kept
 * in fields. The rest are kept only in locals, so this method holds no reference to them once it
 * returns. Each condition must be fetched before its handler can be attached.
 */
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    /// <summary>
    /// this class manage the workflow and the operation module of the system
    /// </summary>
    partial class WorkflowManagerHR550 : WorkflowManager, IEventHandler<PridanexSettingChangedEvent>
    {
        #region "reworkState machine"
        /// <summary>
        /// Runs in two passes: first every condition is looked up by its ReworkConditionType, then
        /// every handler is subscribed. Each += adds one subscription to the event's invocation
        /// list. If this method ran again and GetWorkflowCondition handed back the same objects,
        /// every handler would be subscribed a second time.
        /// </summary>
        private void InitStateMachineConditions()
        {
            // The debug message is written only when debug logging is on, so normal runs skip this
            // log call entirely.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing rework state machine conditions......");
            }
            // Check whether select profile on home
            _profileSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.ProfileSelected);
            // Kept in fields so other members of the class can reach these conditions after
            // initialization. The ones here report whether inspection and pre-soldering inspection
            // have finished.
            _inspectionFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.InspectionFinished);
            _preSolderingInspectionFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PreSolderingInspectFinished);

            // Stored in a field like the other phase-completion conditions fetched further down.
            _finishReleaseElementFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.FinishReleaseElementFinished);

            // These selection conditions are held only in locals. After their handlers are
            // subscribed, the method keeps no reference to them.
            var DesolderSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.DesolderSelected);
            var PlacingSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PlacingSelected);
            var InspectionSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.InspectionSelected);
            var SolderSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SolderSelected);
            var PreSolderingInspectSelected = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PreSolderingInspectionSelected);

            // The preparation and vision-box conditions fetched from here on are stored in fields,
            // except for the PrevNotSelected and other locals mixed in between.
            _prepareReleaseElementFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PrepareReleaseElementFinished);
            _useVisionBoxIsPreparedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.UseVisionBoxIsPrepared);
            _useVisionBoxForDesolderFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.UseVisionBoxForDesolderFinished);
            // These PrevNotSelected conditions are local only. They receive their own handlers
            // below, separate from the handlers of the matching Selected conditions.
            var solderElementPrevNotSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SolderElementPrevNotSelected);
            var supplyElementPrevNotSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SupplyElementPrevNotSelected);
            var inspectElementPrevNotSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.InspectElementPrevNotSelected);
            var PreSolderingInspectPrevNotSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PreSolderingInspectPrevNotSelected);
            var PlacingFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PlacingFinished);
            // Dip selected and dip not selected are fetched as two separate condition objects,
            // each with its own handler. Supply from tray and supply from board follow the same
            // pattern.
            var DipSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.DipSelected);
            var DipNotSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.DipNotSelected);
            var SupplyFromTrayCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SupplyFromTraySelected);
            var SupplyFromBoardCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SupplyFromBoardSelected);
            // From here to the break conditions, most values are completion conditions kept in
            // fields for later use by the class.
            _orientBoardWithVisionBoxFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.OrientBoardWithVisionBoxFinished);
            _desolderFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.DesolderFinished);
            _solderFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SolderFinished);
            _releaseElementFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.ReleaseElementFinished);
            _prepareSupplyFromTrayFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PrepareSupplyFromTrayFinished);
            _dipElementFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.DipElementFinished);
            _orientElementFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.OrientElementFinished);
            _spotElementFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SpotElementFinished);
            // This park-position condition stays a local. The VB park and active position
            // conditions below are stored in fields instead.
            var VisionBoxNotInParkPositionCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.VisionBoxNotInParkPosition);
            _supplyElementFromTrayFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SupplyElementFromTrayFinished);
            _preparePreSolderingInspectFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PreparePreSolderingInspectFinished);
            _finishPreSolderingInspectFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.FinishPreSolderingInspectFinished);
            // Requested with the same ReworkConditionType as
            // _preSolderingInspectionFinishedCondition near the top. The two fields are then given
            // different handlers below, so a change to one subscription does not carry over to the
            // other.
            _preSolderingInspectFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PreSolderingInspectFinished);
            _prepareOrientBoardWithVisionBoxFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PrepareOrientBoardWithVisionBoxFinished);
            _orientElementFromBoardFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.OrientElementFromBoardFinished);
            _prepareInspectionFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PrepareInspectionFinished);
            // Vision box position conditions are stored in fields, and each later gets its own
            // handler.
            _vBInParkPositionCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.VBInParkPosition);
            _vBIsInActivePositionCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.VBIsInActivePosition);
            _dipElementProcessFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.DipElementProcessFinished);
            _supplyElementFromBoardFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SupplyElementFromBoardFinished);
            _placingElementOnBoardFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PlacingElementOnBoardFinished);

            // One break condition per process phase. Placement has two: one used without the
            // vision box and one used with it. Each is kept in a field.
            _breakInDesolderCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.BreakInDesolder);
            _breakInPlacementrCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.BreakInPlacementWithoutVisionBox);
            _breakInPlacementWithVisionBoxCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.BreakInPlacementWithVisionBox);
            _breakInPreSolderingInspectionCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.BreakInPreSolderingInspection);
            _breakInSolderCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.BreakInSolder);
            _breakInInspectionCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.BreakInInspection);
            _breakInOrientBoardCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.BreakInOrientBoard);

            // Tray position conditions, including separate centered and not-centered variants for
            // the dip case, all stored in fields.
            _trayIsInCenterCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.TrayIsInCenter);
            _trayIsNotInCenterCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.TrayIsNotInCenter);
            _trayIsInSamePositionCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.TrayIsInSamePosition);
            _trayIsInCenterByDipCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.TrayIsInCenterByDip);
            _trayIsNotInCenterByDipCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.TrayIsNotInCenterByDip);

            // Second pass begins: subscription of handlers. Every condition fetched above, whether
            // held in a field or a local, receives exactly one handler here.
            DipSelectedCondition.CheckCondition += DipSelectedCheckCondition;
            DipNotSelectedCondition.CheckCondition += DipNotSelectedConditionOnCheckCondition;
            SupplyFromTrayCondition.CheckCondition += SupplyFromTrayConditionOnCheckCondition;
            SupplyFromBoardCondition.CheckCondition += SupplyFromBoardConditionOnCheckCondition;

            // Selection handlers: profile, desolder, placing, inspection, solder and pre-soldering
            // inspection each answer whether that step is selected.
            _profileSelectedCondition.CheckCondition += ProfileSelectedConditionCheckCondition;
            DesolderSelectedCondition.CheckCondition += DesolderSelectedConditionCheckCondition;
            PlacingSelectedCondition.CheckCondition += PlacingSelectedConditionCheckCondition;
            InspectionSelectedCondition.CheckCondition += InspectionSelectedConditionCheckCondition;
            SolderSelectedCondition.CheckCondition += SolderSelectedConditionCheckCondition;
            PreSolderingInspectSelected.CheckCondition += PreSolderingInspectSelectedConditionOnCheckCondition;

            // Handlers for preparation, vision-box use and finish conditions, subscribed in
            // roughly the order the conditions were fetched.
            _prepareReleaseElementFinishedCondition.CheckCondition += PrepareReleaseElementFinishedConditionOnCheckCondition;
            _useVisionBoxIsPreparedCondition.CheckCondition += UseVisionBoxIsPreparedConditionOnCheckCondition;
            _useVisionBoxForDesolderFinishedCondition.CheckCondition += UseVisionBoxForDesolderFinishedConditionOnCheckCondition;
            // PrevNotSelected handlers are distinct methods from the Selected handlers above, so
            // each condition is judged by its own logic.
            solderElementPrevNotSelectedCondition.CheckCondition += SolderElementPrevNotSelectedConditionCheckCondition;
            supplyElementPrevNotSelectedCondition.CheckCondition += SupplyElementPrevNotSelectedConditionCheckCondition;
            inspectElementPrevNotSelectedCondition.CheckCondition += InspectElementPrevNotSelectedConditionCheckCondition;
            PreSolderingInspectPrevNotSelectedCondition.CheckCondition += PreSolderingInspectPreNotSelectedConditionOnCheckCondition;
            // Completion handlers for the individual rework steps follow, from release and spot
            // through desolder, placing, inspection and solder.
            _finishReleaseElementFinishedCondition.CheckCondition += FinishReleaseElementFinishedConditionOnCheckCondition;
            _spotElementFinishedCondition.CheckCondition += SpotElementFinishedCheckCondition;
            _desolderFinishedCondition.CheckCondition += DesolderFinishedConditionCheckCondition;
            _releaseElementFinishedCondition.CheckCondition += ReleaseElementFinishedCheckCondition;
            PlacingFinishedCondition.CheckCondition += PlacingFinishedConditionCheckCondition;
            _inspectionFinishedCondition.CheckCondition += InspectionFinishedConditionCheckCondition;
            // This handler serves _preSolderingInspectionFinishedCondition. The field fetched with
            // the same type further down is given
            // PreSolderingInspectFinishedConditionOnCheckCondition instead.
            _preSolderingInspectionFinishedCondition.CheckCondition += PreSolderingInspectionFinishedConditionOnCheckCondition;
            _solderFinishedCondition.CheckCondition += SolderFinishedConditionCheckCondition;
            // Tray supply, dip and orientation completion handlers.
            _prepareSupplyFromTrayFinishedCondition.CheckCondition += PrepareSupplyFromTrayFinishedCheckCondition;
            _dipElementFinishedCondition.CheckCondition += DipElementFinishedCheckCondition;
            _orientElementFinishedCondition.CheckCondition += OrientElementFinishedCheckCondition;
            // The only local condition in this block, subscribed here while the variable is still
            // in scope.
            VisionBoxNotInParkPositionCondition.CheckCondition += VisionBoxNotInParkPositionOnCheckCondition;
            // Handlers for the remaining supply and pre-soldering inspection stages, each attached
            // to the field fetched for it above.
            _supplyElementFromTrayFinishedCondition.CheckCondition += SupplyElementFromTrayFinishedConditionOnCheckCondition;
            _preparePreSolderingInspectFinishedCondition.CheckCondition += PreparePreSolderingInspectFinishedConditionOnCheckCondition;
            _finishPreSolderingInspectFinishedCondition.CheckCondition += FinishPreSolderingInspectFinishedConditionOnCheckCondition;
            // Attached to _preSolderingInspectFinishedCondition, the second field requested with
            // the PreSolderingInspectFinished type.
            _preSolderingInspectFinishedCondition.CheckCondition += PreSolderingInspectFinishedConditionOnCheckCondition;
            // Board orientation with the vision box has separate prepare and finished conditions,
            // each with its own handler.
            _prepareOrientBoardWithVisionBoxFinishedCondition.CheckCondition += PrepareOrientBoardWithVisionBoxFinishedConditionOnCheckCondition;
            _orientBoardWithVisionBoxFinishedCondition.CheckCondition += OrientBoardWithVisionBoxFinishedConditionOnCheckCondition;
            _orientElementFromBoardFinishedCondition.CheckCondition += OrientElementFromBoardFinishedConditionOnCheckCondition;
            _prepareInspectionFinishedCondition.CheckCondition += PrepareInspectionFinishedConditionOnCheckCondition;
            // Handler names here keep the leading underscore of the fields they serve.
            _vBInParkPositionCondition.CheckCondition += _VBInParkPositionConditionOnCheckCondition;
            _vBIsInActivePositionCondition.CheckCondition += _VBIsInActivePositionConditionOnCheckCondition;
            // The dip element process finished condition is separate from the dip element finished
            // condition above, and each has its own handler.
            _dipElementProcessFinishedCondition.CheckCondition += DipElementProcessFinishedConditionOnCheckCondition;
            _supplyElementFromBoardFinishedCondition.CheckCondition += SupplyElementFromBoardFinishedConditionOnCheckCondition;
            // Last of the completion handlers, closing out placement of the element on the board.
            _placingElementOnBoardFinishedCondition.CheckCondition += PlacingElementOnBoardFinishedConditionOnCheck;

            // Break handlers, one for each phase. The placement pair stays split by whether the
            // vision box is used, matching how the conditions were fetched.
            _breakInDesolderCondition.CheckCondition += BreakInDesolderConditionOnCheckCondition;
            _breakInPlacementrCondition.CheckCondition += BreakInPlacementrConditionOnCheckCondition;
            _breakInPlacementWithVisionBoxCondition.CheckCondition += BreakInPlacementWithVisionBoxConditionOnCheckCondition;
            _breakInPreSolderingInspectionCondition.CheckCondition += BreakInPreSolderingInspectionConditionOnCheckCondition;
            _breakInSolderCondition.CheckCondition += BreakInSolderConditionOnCheckCondition;
            _breakInInspectionCondition.CheckCondition += BreakInInspectionConditionOnCheckCondition;
            _breakInOrientBoardCondition.CheckCondition += BreakInOrientBoardConditionOnCheckCondition;

            // Tray centering handlers for the general case. The dip-specific pair follows as
            // separate conditions.
            _trayIsInCenterCondition.CheckCondition += TrayIsInCenterConditionOnCheckCondition;
            _trayIsNotInCenterCondition.CheckCondition += TrayIsNotInCenterConditionOnCheckCondition;

            _trayIsInCenterByDipCondition.CheckCondition += TrayIsInCenterByDipConditionOnCheckCondition;
            _trayIsNotInCenterByDipCondition.CheckCondition += TrayIsNotInCenterByDipConditionOnCheckCondition;

            // The tray same-position handler is the last subscription. After this every fetched
            // condition has a handler, and the state machine can evaluate them.
            _trayIsInSamePositionCondition.CheckCondition += TrayIsInSamePositionConditionOnCheckCondition;
        }
        #endregion
    }
}
