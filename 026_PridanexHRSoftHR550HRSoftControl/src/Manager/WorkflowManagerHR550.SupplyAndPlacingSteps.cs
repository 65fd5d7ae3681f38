/*
 * Runs the supply and placing steps of a rework workflow, each as one awaited sequence of pipette,
 * heating head, vacuum, laser and vision-box commands on the motion and system-board managers.
 * Each step clears its own finished flag and rechecks the matching condition, does its moves, then
 * sets the flag and rechecks again, and most steps then confirm the CancelRework action on the
 * rework state machine. The shared workflow cancellation token is checked between moves, so a
 * cancel raises OperationCanceledException and leaves that step's flag false.
 * _contactMovementDistance compared with COMPONENT_HEIGHT_BOUNDARY decides whether an extra
 * approach or lift move runs, and the active profile picks placer and dip modes.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Utils.Extensions;
using Pridanex.HRSoft.Framework.Device.CalnoMex;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    internal partial class WorkflowManagerHR550 : WorkflowManager, IEventHandler<PridanexSettingChangedEvent>
    {
        private async Task ToSpotElementAsync()
        {
            // The flag is cleared and the condition rechecked before any work, so anything waiting
            // on this condition sees the step as unfinished until the end of the method sets it
            // true again.
            _spotElementFinished = false;
            _spotElementFinishedCondition.RecheckCondition();

            // In standby position the step is confirmed at once. Otherwise it waits until the
            // vision box reports standby, and that wait ends early if the workflow token is
            // cancelled.
            if (SystemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.InactivePosition)
            {
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.CancelRework);
            }
            else
            {
                await SystemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync(_cancelWorkflowTokenSource.Token)
                    .ConfigureAwait(false);
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.CancelRework);
            }

            // The flag is only set once the standby wait has returned, so a cancelled wait leaves
            // it false.
            _spotElementFinished = true;
            _spotElementFinishedCondition.RecheckCondition();
            ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.CancelRework);
        }

        /// <summary>
        /// Prepares a pickup from the tray by lifting the pipette when needed, waiting until the
        /// tray is under the pipette and switching the laser on; unlike the other steps it confirms
        /// no state machine action.
        /// </summary>
        private async Task ToPrepareSupplyFromTrayAsync()
        {
            _prepareSupplyFromTrayFinished = false;
            _prepareSupplyFromTrayFinishedCondition.RecheckCondition();

            //防止被撞坏
            if (_contactMovementDistance > COMPONENT_HEIGHT_BOUNDARY)
            {
                // Each ThrowIfCancellationRequested sits before a move, so a cancel stops the
                // sequence between moves and never starts the next one.
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                // This lift to position 20 runs only when the contact distance is above the
                // boundary; at or below it the pipette stays where it is.
                await MotionControlManager.MovePipetteToPositionAsync(20)
                    .ConfigureAwait(false);
            }

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await
                SystemBoardControlManager.WaitForTrayUnderPipetteAsync(_cancelWorkflowTokenSource.Token)
                    .ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            // The laser stays on until ToPlacingElementOnBoardAsync switches it off as its first
            // step.
            await SystemBoardControlManager.SetLaserAsync(true).ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            _prepareSupplyFromTrayFinished = true;
            _prepareSupplyFromTrayFinishedCondition.RecheckCondition();
        }

        /// <summary>
        /// Picks a component off the board: the heating head is held at the 70 mm distance before
        /// the pipette descends, vacuum is switched on only after contact, then the head parks and
        /// the held component is carried above the vision box.
        /// </summary>
        private async Task ToSupplyElementFromBoardAsync()
        {
            _supplyElementFromBoardFinished = false;
            _supplyElementFromBoardFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await
                MotionControlManager.MoveHeatingHeadSecureToPositionAsync(PridanexHeaterHeadPositionType.Distance70mm)
                    .ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await MotionControlManager.MovePipetteCloseToBoardAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            // Vacuum comes after contact and before the heating head parks and the component is
            // moved, so the component is held during those moves.
            await SystemBoardControlManager.SetVacuumAsync(true).ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await MotionControlManager.MoveHeatingHeadToParkPositionAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            var pipettePosition = await MotionControlManager.GetMotorPositionsAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await MotionControlManager.MoveComponentAboveVisionBoxAsync().ConfigureAwait(false);

            _supplyElementFromBoardFinished = true;
            _supplyElementFromBoardFinishedCondition.RecheckCondition();
            ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.CancelRework);
        }

        /// <summary>
        /// Returns the result of confirming CancelRework; a cancel throws before that point and
        /// returns nothing.
        /// </summary>
        private async Task<bool> ToPlacingElementOnBoardAsync()
        {
            _placingElementOnBoardFinished = false;
            _placingElementOnBoardFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            // Turns off the laser that ToPrepareSupplyFromTrayAsync switched on.
            await SystemBoardControlManager.SetLaserAsync(false).ConfigureAwait(true);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await MotionControlManager.MovePipetteToPositionAsync(20).ConfigureAwait(true);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await
                MotionControlManager.MoveHeatingHeadSecureToPositionAsync(PridanexHeaterHeadPositionType.Distance70mm)
                    .ConfigureAwait(true);

            // In Place mode the pipette descends to contact; in any other mode it drives a
            // computed distance, first relatively and then slowly.
            if (_profileManager.ActiveProfile.PlacerPosition.PlacerMode == PridanexPlacerModeType.Place)
            {
                //防止被撞坏
                if (_contactMovementDistance < COMPONENT_HEIGHT_BOUNDARY)
                {
                    _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                    await MotionControlManager.MovePipetteCloseToBoardAsync().ConfigureAwait(true);
                }
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(true);
            }
            else
            {
                // For example, with 30000 µm allowed, the relative move is 30000 − 5000 = 25000
                // µm.
                long microMetersAllowedToDrive = (long)MotionControlManager.MicrometersAllowedToDriveWithComponent();

                const long endContactMovementInMicroMeter = 5000;
                long drivePipettVerySlow = microMetersAllowedToDrive - endContactMovementInMicroMeter;

                // This reduces to 5000 minus PlacerSlowDownHeight whatever the allowed distance
                // is: with a slow-down height of 1000 it gives 4000, and the slow move is passed
                // 4000 − 200 = 3800.
                long micrometersToDriveSlow = microMetersAllowedToDrive - drivePipettVerySlow - _profileManager.ActiveProfile.PlacerPosition.PlacerSlowDownHeight;
               
                await MotionControlManager.MovePipetteRelativeAsync(drivePipettVerySlow).ConfigureAwait(true);
                await MotionControlManager.MovePipetteSlowAsync((int) micrometersToDriveSlow - 200).ConfigureAwait(true);
            }

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            // The parallel move-up runs when parallel placing is set or ball-grid recognition is
            // off; the other move-up runs only when recognition is on and parallel placing is off.
            if (_profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.COMPONENT_PARALLEL_PLACE) ||
                !_profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.BALLGRID_RECOGNITION))
            {
                await MoveupPipetteAfterPlacingParallelComponentAsync().ConfigureAwait(false);
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            }
            else
            {
                await MoveupPipetteAfterPlacingComponentAsync().ConfigureAwait(true);
            }

            _placingElementOnBoardFinished = true;
            _placingElementOnBoardFinishedCondition.RecheckCondition();
            return ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.CancelRework);
        }

        /// <summary>
        /// Picks a component from the tray: waits for the tray, approaches and contacts the
        /// component, records motor positions and deltas, switches vacuum on, then lifts the
        /// component above the vision box in a way chosen by the dip mode.
        /// </summary>
        private async Task ToSupplyElementFromTrayAsync()
        {
            _supplyElementFromTrayFinished = false;
            _supplyElementFromTrayFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await
                SystemBoardControlManager.WaitForTrayUnderPipetteAsync(_cancelWorkflowTokenSource.Token)
                    .ConfigureAwait(false);

            //防止被撞坏
            if (_contactMovementDistance < COMPONENT_HEIGHT_BOUNDARY)
            {
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                await MotionControlManager.MovePipetteCloseToComponentAsync().ConfigureAwait(false);
            }

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            // Positions and deltas are recorded at the contact point, before vacuum is switched on
            // and the component is lifted.
            await MotionControlManager.SetMotorPositionsAndDeltasAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await SystemBoardControlManager.SetVacuumAsync(true).ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            // With no dip mode the component is first lifted very slowly by verySlowDriveWay and
            // then moved above the vision box with the print offset; any other dip mode moves it
            // straight above the vision box without that offset.
            if (_profileManager.ActiveProfile.PlacerPosition.PlaceDipMode == PridanexPlaceDipModeType.None)
            {
                await MotionControlManager.MovePipetteVerySlowAsync(verySlowDriveWay).ConfigureAwait(false);
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                await MotionControlManager.MoveComponentAboveVisionBoxPrintOffsetAsync().ConfigureAwait(false);
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            }
            else
            {
                var currentPipettePosition = await MotionControlManager.GetMotorPositionsAsync().ConfigureAwait(false);
                await MotionControlManager.MoveComponentAboveVisionBoxAsync().ConfigureAwait(false);

                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            }

            _supplyElementFromTrayFinished = true;
            _supplyElementFromTrayFinishedCondition.RecheckCondition();
            ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.CancelRework);
        }
    }
}
