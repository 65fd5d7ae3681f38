/*
 * Holds the condition handlers and async motion and vision-box steps that a rework state machine
 * uses. Each condition handler sets e.IsTrue, either from a private completion flag or from the
 * active profile (supply type, process-step flags, dip mode). The async steps check
 * _cancelWorkflowTokenSource between hardware calls, so a cancelled workflow throws
 * OperationCanceledException before the next step starts. When a step changes a flag, it calls
 * RecheckCondition on the matching condition object right after the write, so the change is
 * re-evaluated straight away. The flags, _profileManager and the token source are state shared
 * with the other parts of this partial class.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.HR550.UI.ViewModel;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    internal partial class WorkflowManagerHR550 : WorkflowManager,
        IEventHandler<Framework.Common.Common.Events.PridanexSettingChangedEvent>
    {
        /// <summary>
        /// Like most handlers here, it only copies a cached flag, so the result reflects whatever
        /// the flag held when the condition was last checked.
        /// </summary>
        private void UseVisionBoxForDesolderFinishedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _useVisionBoxForDesolderFinished;
        }

        private void UseVisionBoxIsPreparedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _useVisionBoxIsPrepared;
        }


        /// <summary>
        /// True only when a profile is active and its place-dip mode is anything other than None;
        /// with no active profile it is false.
        /// </summary>
        private void DipNotSelectedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _profileManager.ActiveProfile != null &&
                       _profileManager.ActiveProfile.PlacerPosition.PlaceDipMode !=
                       PridanexPlaceDipModeType.None;
        }

        private void PreSolderingInspectFinishedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _preSolderingInspectFinished;
        }

        private void FinishPreSolderingInspectFinishedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _finishPreSolderingInspectFinished;
        }

        private void BreakInPlacementWithVisionBoxConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _breakInPlacementWithVisionBox;
        }

        private void OrientElementFromBoardFinishedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _orientElementFromBoardFinished;
        }

        private void OrientBoardWithVisionBoxFinishedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _orientBoardWithVisionBoxFinished;
        }

        private void PrepareOrientBoardWithVisionBoxFinishedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _prepareOrientBoardWithVisionBoxFinished;
        }


        private void SupplyElementFromBoardFinishedConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _supplyElementFromBoardFinished;
        }

        private void SupplyFromBoardConditionOnCheckCondition(object o,
            CheckConditionEventArgs e)
        {
            // This handler and the tray handler below are both false when no profile is active, so
            // neither supply path can be chosen then.
            e.IsTrue = _profileManager.ActiveProfile != null &&
                       _profileManager.ActiveProfile.ComponentSupplyType ==
                       SupplyType.FromBoard;
        }

        private void SupplyFromTrayConditionOnCheckCondition(object o, CheckConditionEventArgs e)
        {
            e.IsTrue = _profileManager.ActiveProfile != null &&
                       _profileManager.ActiveProfile.ComponentSupplyType ==
                       SupplyType.FromTray;
        }

        private async Task PreSolderingInspectAsync()
        {
            // Checked before touching hardware; the second check after the two awaits stops the
            // step if cancellation arrived while the lights were being set.
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await SystemBoardControlManager.SetVisionBoxLedAsync(true, false, _greenLightIntensity,
                0).ConfigureAwait(false);
            await SystemBoardControlManager.SetRpcCameraLampAsync(true, 100).ConfigureAwait(false);
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            // Turns off the adapter's algorithms before the inspection flags are reset.
            CalnoMexControlManager.VisionBoxAdapter.UseAlgorithms = false;
            // Clears the finished flag and rechecks it first, so a stale true from an earlier run
            // cannot satisfy the condition while this inspection is pending.
            _preSolderingInspectFinished = false;
            _preSolderingInspectFinishedCondition.RecheckCondition();

            // If the vision box is already in its active position, preparation counts as done at
            // once; otherwise the step waits for the standby position. Both branches end with
            // _prepareInspectionFinished set true and rechecked.
            if (SystemBoardControlManager.SystemBoardState.VisionBoxPosition ==
                PridanexVisionBoxPositionType.ActivePosition)
            {
                _prepareInspectionFinished = true;
                _prepareInspectionFinishedCondition.RecheckCondition();
            }
            else
            {
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                // The wait takes the workflow token, so cancelling during the wait ends it with an
                // exception and leaves _prepareInspectionFinished unchanged.
                await
                    SystemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync(
                        _cancelWorkflowTokenSource.Token)
                        .ConfigureAwait(true);

                _prepareInspectionFinished = true;

                _prepareInspectionFinishedCondition.RecheckCondition();
            }
        }

        /// <summary>
        /// Runs the same lighting setup as PreSolderingInspectAsync but changes no flags. It
        /// returns true every time it gets past the cancellation checks and awaited calls without
        /// an exception.
        /// </summary>
        private async Task<bool> InspectElementAsync()
        {
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await SystemBoardControlManager.SetVisionBoxLedAsync(true, false, _greenLightIntensity,
                0).ConfigureAwait(false);
            await SystemBoardControlManager.SetRpcCameraLampAsync(true, 100).ConfigureAwait(false);
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            CalnoMexControlManager.VisionBoxAdapter.UseAlgorithms = false;
            return true;
        }

        /// <summary>
        /// The profile is consulted only in the HandleReworkStatus state. For example, in that
        /// state a profile with only Inspection set gives true, while one that also has Place gives
        /// false; in any other state the result is true whatever the steps are.
        /// </summary>
        private void InspectElementPrevNotSelectedConditionCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            var profile = _profileManager.ActiveProfile;
            if (ReworkStateMachine.CurrentWorkflowState.Name
                .Equals(ReworkStateType.HandleReworkStatus))
                if (profile.ProcessSteps.HasFlag(PridanexProcessSteps.SupplyComponent) ||
                    profile.ProcessSteps.HasFlag(PridanexProcessSteps.Desolder) ||
                    profile.ProcessSteps.HasFlag(PridanexProcessSteps.Place) ||
                    profile.ProcessSteps.HasFlag(PridanexProcessSteps.Reject))
                {
                    e.IsTrue = false;
                    return;
                }

            e.IsTrue = true;
        }

        private void InspectionFinishedConditionCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _inspectFinished;
        }

        private void InspectionSelectedConditionCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            // False when no profile is active, even though the inspection step could not then be
            // selected anyway.
            e.IsTrue = _profileManager.ActiveProfile != null &&
                       _profileManager.ActiveProfile.ProcessSteps.HasFlag(
                           PridanexProcessSteps.Inspection);
        }

        private async Task MovePipetteToVisionBoxPositionAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, unlike the lighting calls
            // above.
            await MotionControlManager.MoveComponentAboveVisionBoxAsync().ConfigureAwait(true);
        }

        private async Task MoveupPipetteAfterPlacingComponentAsync()
        {
            // Hands the follow-up move to pipette position 0 to PutDownComponentAsync as a
            // delegate. This await has no ConfigureAwait, so it resumes on the captured context.
            await
                MotionControlManager.PutDownComponentAsync(
                    () => MotionControlManager.MovePipetteToPositionAsync(0));
        }

        private async Task MoveupPipetteAfterPlacingParallelComponentAsync()
        {
            // Task.WhenAll starts the pipette move and the heating-head park together. The awaited
            // task ends only when both have finished, and it faults if either one faults.
            await
                MotionControlManager.PutDownComponentAsync(
                    () => Task.WhenAll(
                        MotionControlManager.MovePipetteToPositionAsync(0),
                        MotionControlManager.MoveHeatingHeadToParkPositionAsync()))
                    .ConfigureAwait(false);
        }

        private async Task MoveUpPipetteAfterReleasingComponentAsync()
        {
            // Same put-down pattern, but the follow-up move takes the pipette to the position
            // above the tray.
            await
                MotionControlManager.PutDownComponentAsync(() =>
                    MotionControlManager
                        .MovePipetteToAboveTrayPositionAsync()).ConfigureAwait(false);
        }

        private void OrientElementFinishedCheckCondition(object sender,
            CheckConditionEventArgs checkConditionEventArgs)
        {
            checkConditionEventArgs.IsTrue = _orientElementFinished;
        }

        private void PlacingSelectedConditionCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            // Unlike the other profile checks, this one also tolerates a null _profileManager,
            // giving false.
            e.IsTrue = _profileManager?.ActiveProfile != null &&
                       _profileManager.ActiveProfile.ProcessSteps.HasFlag(
                           PridanexProcessSteps.Place);
        }

        private void PreparePreSolderingInspectFinishedConditionOnCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            // Reads _prepareBeforeSolderInspectFinished, a different field from the
            // _preSolderingInspectFinished flag reset in PreSolderingInspectAsync.
            e.IsTrue = _prepareBeforeSolderInspectFinished;
        }

        private void PrepareInspectionFinishedConditionOnCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            // Becomes true only after PreSolderingInspectAsync reaches either of its position
            // branches.
            e.IsTrue = _prepareInspectionFinished;
        }

        private void PrepareReleaseElementFinishedConditionOnCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _prepareReleaseElementFinished;
        }

        private void ProfileSelectedConditionCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // Only requires that some profile is active; its process steps are not inspected.
            e.IsTrue = _profileManager.ActiveProfile != null;
        }

        private void ReleaseElementFinishedCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _releaseElementFinished;
        }
    }
}
