/*
 * Attaches no handlers here; it detaches the rework state machine's condition handlers, answers
 * condition checks and runs several workflow steps: preparing desolder, using the vision box for
 * desolder, stopping imaging and parking the machine at the end. Condition handlers set e.IsTrue
 * from the active profile's process step flags, the current workflow state or private finished
 * flags. Step methods clear a finished flag, call RecheckCondition, do the hardware work, then set
 * the flag and recheck again, so the state machine sees false before it sees true. The two step
 * methods check _cancelWorkflowTokenSource before their hardware waits, so cancellation surfaces
 * as an exception from the step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    internal partial class WorkflowManagerHR550 : WorkflowManager, IEventHandler<PridanexSettingChangedEvent>
    {
        #region State Machine Conditions

        /// <summary>
        /// Detaches every CheckCondition handler the workflow uses, grouped into selection
        /// conditions, finished-step conditions, break conditions and tray-position conditions.
        /// Some conditions come from fields and the rest from lookups by ReworkConditionType. A
        /// removal only takes effect when the handler and condition instance match the ones used
        /// when attaching.
        /// </summary>
        private void RemoveStateMachineConditions()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing rework work flow state machine conditions......");
            }
            // These lookups give the selection conditions and two others that have no field of
            // their own. The handlers below are removed from whatever instances are returned here.
            var desolderCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.Desolder);
            var solderCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.ToSolderElement);
            var placingCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.Placing);
            var inspectCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.ToInspectElement);
            var preSolderingInspectCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PreSolderingInspect);
            var releaseElementSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.ReleaseElementSelected);
            var supplyElementSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.SupplyElement);
            var inSpectSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.InspectionSelected);
            var preSolderingInspectSelectedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PreSolderingInspectionSelected);
            var placingFinishedCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.PlacingFinished);
            var vBNotInParkPositionCondition = ReworkCondition.GetWorkflowCondition(ReworkConditionType.VisionBoxNotInParkPosition);


            // Selection conditions: their handlers decide from the active profile's process steps
            // whether a step is chosen or skipped.
            _profileSelectedCondition.CheckCondition -= ProfileSelectedConditionCheckCondition;
            desolderCondition.CheckCondition -= DesolderSelectedConditionCheckCondition;
            placingCondition.CheckCondition -= PlacingSelectedConditionCheckCondition;
            inspectCondition.CheckCondition -= InspectionSelectedConditionCheckCondition;
            preSolderingInspectCondition.CheckCondition -= PreSolderingInspectSelectedConditionOnCheckCondition;
            solderCondition.CheckCondition -= SolderSelectedConditionCheckCondition;
            supplyElementSelectedCondition.CheckCondition -= SolderElementPrevNotSelectedConditionCheckCondition;
            releaseElementSelectedCondition.CheckCondition -= SupplyElementPrevNotSelectedConditionCheckCondition;
            inSpectSelectedCondition.CheckCondition -= InspectElementPrevNotSelectedConditionCheckCondition;
            preSolderingInspectSelectedCondition.CheckCondition -= PreSolderingInspectPreNotSelectedConditionOnCheckCondition;


            // Finished conditions: most of these handlers only report a private flag that the
            // matching step method sets.
            _prepareReleaseElementFinishedCondition.CheckCondition -= PrepareReleaseElementFinishedConditionOnCheckCondition;
            _useVisionBoxIsPreparedCondition.CheckCondition -= UseVisionBoxIsPreparedConditionOnCheckCondition;
            _useVisionBoxForDesolderFinishedCondition.CheckCondition -= UseVisionBoxForDesolderFinishedConditionOnCheckCondition;
            _desolderFinishedCondition.CheckCondition -= DesolderFinishedConditionCheckCondition;
            _releaseElementFinishedCondition.CheckCondition -= ReleaseElementFinishedCheckCondition;
            placingFinishedCondition.CheckCondition -= PlacingFinishedConditionCheckCondition;
            _inspectionFinishedCondition.CheckCondition -= InspectionFinishedConditionCheckCondition;
            _preSolderingInspectionFinishedCondition.CheckCondition -= PreSolderingInspectionFinishedConditionOnCheckCondition;
            _finishReleaseElementFinishedCondition.CheckCondition -= FinishReleaseElementFinishedConditionOnCheckCondition;
            _solderFinishedCondition.CheckCondition -= SolderFinishedConditionCheckCondition;
            _prepareSupplyFromTrayFinishedCondition.CheckCondition -= PrepareSupplyFromTrayFinishedCheckCondition;
            _dipElementFinishedCondition.CheckCondition -= DipElementFinishedCheckCondition;
            _orientElementFinishedCondition.CheckCondition -= OrientElementFinishedCheckCondition;
            vBNotInParkPositionCondition.CheckCondition -= VisionBoxNotInParkPositionOnCheckCondition;
            _supplyElementFromTrayFinishedCondition.CheckCondition -= SupplyElementFromTrayFinishedConditionOnCheckCondition;
            _preparePreSolderingInspectFinishedCondition.CheckCondition -= PreparePreSolderingInspectFinishedConditionOnCheckCondition;
            _finishPreSolderingInspectFinishedCondition.CheckCondition -= FinishPreSolderingInspectFinishedConditionOnCheckCondition;
            _preSolderingInspectFinishedCondition.CheckCondition -= PreSolderingInspectFinishedConditionOnCheckCondition;
            _prepareOrientBoardWithVisionBoxFinishedCondition.CheckCondition -= PrepareOrientBoardWithVisionBoxFinishedConditionOnCheckCondition;
            _orientBoardWithVisionBoxFinishedCondition.CheckCondition -= OrientBoardWithVisionBoxFinishedConditionOnCheckCondition;
            _orientElementFromBoardFinishedCondition.CheckCondition -= OrientElementFromBoardFinishedConditionOnCheckCondition;
            _prepareInspectionFinishedCondition.CheckCondition -= PrepareInspectionFinishedConditionOnCheckCondition;
            _vBInParkPositionCondition.CheckCondition -= _VBInParkPositionConditionOnCheckCondition;
            _vBIsInActivePositionCondition.CheckCondition -= _VBIsInActivePositionConditionOnCheckCondition;
            _dipElementProcessFinishedCondition.CheckCondition -= DipElementProcessFinishedConditionOnCheckCondition;

            _supplyElementFromBoardFinishedCondition.CheckCondition -= SupplyElementFromBoardFinishedConditionOnCheckCondition;
            _placingElementOnBoardFinishedCondition.CheckCondition -= PlacingElementOnBoardFinishedConditionOnCheck;
            // Break conditions, one per workflow phase.
            _breakInDesolderCondition.CheckCondition -= BreakInDesolderConditionOnCheckCondition;
            _breakInPlacementrCondition.CheckCondition -= BreakInPlacementrConditionOnCheckCondition;
            _breakInPlacementWithVisionBoxCondition.CheckCondition -= BreakInPlacementWithVisionBoxConditionOnCheckCondition;
            _breakInPreSolderingInspectionCondition.CheckCondition -= BreakInPreSolderingInspectionConditionOnCheckCondition;
            _breakInSolderCondition.CheckCondition -= BreakInSolderConditionOnCheckCondition;
            _breakInInspectionCondition.CheckCondition -= BreakInInspectionConditionOnCheckCondition;
            _breakInOrientBoardCondition.CheckCondition -= BreakInOrientBoardConditionOnCheckCondition;

            // Tray-position conditions, including variants used by the dip process.
            _trayIsInCenterCondition.CheckCondition -= TrayIsInCenterConditionOnCheckCondition;
            _trayIsNotInCenterCondition.CheckCondition -= TrayIsNotInCenterConditionOnCheckCondition;
            _trayIsInCenterByDipCondition.CheckCondition -= TrayIsInCenterByDipConditionOnCheckCondition;
            _trayIsNotInCenterByDipCondition.CheckCondition -= TrayIsNotInCenterByDipConditionOnCheckCondition;
            _trayIsInSamePositionCondition.CheckCondition -= TrayIsInSamePositionConditionOnCheckCondition;
        }

        #endregion State Machine Conditions

        /// <summary>
        /// Runs when a workflow step finishes or is canceled: parks the motors, switches the laser
        /// off and asks for archive data to be saved.
        /// </summary>
        private async Task ReworkProcessFinishedAsync()
        {
            try
            {
                if (Logger.IsDebugEnabled)
                { Logger.Debug("Canceled work flow step or finished work flow step: Motors move to park positions and laser switches off"); }

                // Both hardware calls run at the same time. If either one faults, the await
                // throws, so the archive save event below is not published.
                await Task.WhenAll(new List<Task>()
                {
                    MotionControlManager.MoveMotorsToParkPositionAsync(), 
                    SystemBoardControlManager.SetLaserAsync(false)
                }).ConfigureAwait(true);

                // Published only after both the motors and the laser calls have completed without
                // error.
                _eventAggregator.Publish(new ArchiveDataSaveEvent(string.Empty));
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers never learn that parking or
                // the laser switch failed.
                if (Logger.IsWarnEnabled)
                { Logger.Warn("Exception occurs in ReworkProcessFinishedAsync.", ex); }

                // On the failure path only, ChangeTrayPosition stops receiving system board
                // property changes.
                SystemBoardControlManager.SystemBoardState.PropertyChanged -= ChangeTrayPosition;
            }
        }

        /// <summary>
        /// Blocks the solder path while waiting for process start if an earlier step is chosen.
        /// Example: a profile with Supply|Solder in WaitingProcessStart gives false. A Solder-only
        /// profile, or any profile in another state, gives true.
        /// </summary>
        private void SolderElementPrevNotSelectedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {

            var profile = _profileManager.ActiveProfile;
            // ActiveProfile is read without a null test here, unlike in the solder selection
            // handler.
            if (ReworkStateMachine.CurrentWorkflowState.Name.Equals(ReworkStateType.WaitingProcessStart) &&
                (profile.ProcessSteps.HasFlag(PridanexProcessSteps.Supply)
                || profile.ProcessSteps.HasFlag(PridanexProcessSteps.Place)
                || profile.ProcessSteps.HasFlag(PridanexProcessSteps.PreSolderingInspection)))
            {
                e.IsTrue = false;
                return;
            }
            e.IsTrue = true;
        }

        private void SolderFinishedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // Both the solder manager and the local flag must report no soldering. Either one
            // still active keeps the condition false.
            e.IsTrue = !_solderManager.IsSolderingInProgress && !_isSolderingInProgress;
        }

        private void SolderSelectedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // A missing active profile counts as "solder not selected" rather than throwing.
            e.IsTrue = _profileManager.ActiveProfile != null && _profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Solder);
        }

        private void SpotElementFinishedCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _spotElementFinished;
        }

        /// <summary>
        /// Stops vision box imaging and returns whatever the LED switch-off call reports.
        /// </summary>
        private async Task<bool> StopImagingComponentsAsync()
        {
            try
            {
                // reset Pridanex Image on HR550 system version
                await CalnoMexControlManager.ResetImagingSettings().ConfigureAwait(false);
            }
            catch (InvalidOperationException)
            {
                // If the reset throws InvalidOperationException, acquisition is stopped and the
                // reset is tried once more. A second failure, or any other exception type,
                // propagates to the caller.
                await CalnoMexControlManager.VisionBoxAdapter.PridanexCam.StopAcquisition().ConfigureAwait(false);
                await CalnoMexControlManager.ResetImagingSettings().ConfigureAwait(false);
            }

            // cancel vision box lighting
            return await SystemBoardControlManager.SetVisionBoxLedAsync(false, false, 0, 0).ConfigureAwait(false);
        }

        private void PrepareSupplyFromTrayFinishedCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _prepareSupplyFromTrayFinished;
        }

        private void SupplyElementPrevNotSelectedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // False only in WaitingProcessStart with Supply chosen. Every other state or profile
            // gives true.
            if (ReworkStateMachine.CurrentWorkflowState.Name.Equals(ReworkStateType.WaitingProcessStart) &&
                _profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Supply))
            {
                e.IsTrue = false;
                return;
            }
            e.IsTrue = true;
        }

        private void SystemBoardStateChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void PlacingElementOnBoardFinishedConditionOnCheck(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _placingElementOnBoardFinished;
        }

        /// <summary>
        /// Prepares the vision box for desolder: turns on its LEDs at the configured green and red
        /// intensities, enables algorithms and pixel shift, then waits until the box reports the
        /// standby position.
        /// </summary>
        private async Task ToUseVisionBoxForDesolder()
        {
            // Cancellation requested before the step starts throws OperationCanceledException
            // before any hardware is touched.
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // light the vision box
            await SystemBoardControlManager.SetVisionBoxLedAsync(true, true, _greenLightIntensity, _redLightIntensity).ConfigureAwait(false);

            // use the vision box for desolder
            CalnoMexControlManager.VisionBoxAdapter.UseAlgorithms = true;

            // use the vision box for desolder
            CalnoMexControlManager.VisionBoxAdapter.UsePixelShift = true;

            // Clearing the flag and rechecking first makes the finished condition evaluate false
            // while the step runs.
            _useVisionBoxForDesolderFinished = false;
            _useVisionBoxForDesolderFinishedCondition.RecheckCondition();

            // If the vision box is already in the standby position, the step finishes without
            // waiting.
            if (SystemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.InactivePosition)
            {
                _useVisionBoxForDesolderFinished = true;
                _useVisionBoxForDesolderFinishedCondition.RecheckCondition();
            }
            else
            {
                // Cancellation is checked again because the LED await above may have taken time.
                // The wait itself also watches the same token.
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                await SystemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(true);

                // Reached only when the wait returns normally. A canceled wait throws and leaves
                // the flag false.
                _useVisionBoxForDesolderFinished = true;
                _useVisionBoxForDesolderFinishedCondition.RecheckCondition();
            }
        }

        /// <summary>
        /// Prepares release of the element and confirms the StartDesolder action. Returns true only
        /// when an active profile exists and the solder manager accepts it for desolder.
        /// </summary>
        private async Task<bool> ToDesolderElementAsync()
        {
            // Resetting the flag makes the prepare-release finished condition false until the tray
            // check below completes.
            _prepareReleaseElementFinished = false;
            _prepareReleaseElementFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // Before desolder the laser is switched off and the camera lamp is switched on with
            // the value 100.
            await SystemBoardControlManager.SetLaserAsync(false).ConfigureAwait(false);
            await SystemBoardControlManager.SetRpcCameraLampAsync(true, 100).ConfigureAwait(false);

            // The && short-circuits, so PrepareForDesolderProcess is never called with a null
            // profile. In that case result is simply false.
            var result = _profileManager.ActiveProfile != null
                && _solderManager.PrepareForDesolderProcess(_profileManager.ActiveProfile, true);

            // With the tray away from Center the step completes at once. With the tray at Center
            // it first waits until the tray reports being under the pipette.
            if (SystemBoardControlManager.SystemBoardState.TrayPosition != PridanexTrayPositionType.Center)
            {
                _prepareReleaseElementFinished = true;
                _prepareReleaseElementFinishedCondition.RecheckCondition();
                // StartDesolder is confirmed whatever value result holds, so a failed preparation
                // still advances the state machine.
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.StartDesolder);
            }
            else
            {
                // Cancellation is checked before the tray wait. A cancel during the wait throws
                // before the flag is set and before StartDesolder is confirmed.
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                await SystemBoardControlManager.WaitForTrayUnderPipetteAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(true);

                // wait for tray moving and placed under pipette
                _prepareReleaseElementFinished = true;
                _prepareReleaseElementFinishedCondition.RecheckCondition();
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.StartDesolder);
            }
            if (Logger.IsDebugEnabled) { Logger.Debug("In desolder step: laser was switched on and desolder process was started."); }
            // Callers receive the preparation result, even though the workflow action has already
            // been confirmed.
            return result;
        }
    }
}
