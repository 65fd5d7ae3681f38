/*
 * Runs the entry actions for the dip, orient, inspection-preparation, release, profile-selection
 * and solder steps of the HR550 rework workflow. Most steps follow one pattern: clear a finished
 * flag and recheck its condition, await motion or system-board hardware, set the flag, recheck
 * again, then confirm an action to ReworkStateMachine. The orient-board entry steps and the
 * profile step replace the shared _cancelWorkflowTokenSource, and the other steps check it between
 * hardware calls, so a cancel ends the running step with OperationCanceledException. Tray-position
 * flags come from SystemBoardState, and ToDipProcessAsync records the tray position that
 * ToOrientElementAsync later compares against.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.UI.Data.Events;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    internal partial class WorkflowManagerHR550 : WorkflowManager, IEventHandler<PridanexSettingChangedEvent>
    {
        /// <summary>
        /// Holds the current dip tray handler, so ToDipElementAsync can detach the previous one
        /// before attaching a new one. Repeated entries into the dip step therefore leave only one
        /// dip handler on SystemBoardState.PropertyChanged.
        /// </summary>
        private PropertyChangedEventHandler _dipTrayPositionChangedHandler;

        #region Steps

        #region ToDipElement

        private async Task ToDipElementAsync()
        {
            // Tray position at step entry. The handler closure below captures it, so a return to
            // the starting position can be told apart from a move to some other position.
            PridanexTrayPositionType currentTrayPos = SystemBoardControlManager.SystemBoardState.TrayPosition;

            // At entry exactly one of the two dip flags is true. Center sets in-center, and any
            // other position sets not-in-center.
            if (currentTrayPos == PridanexTrayPositionType.Center)
            { _trayIsInCenterByDip = true; _trayIsNotInCenterByDip = false; }
            else
            { _trayIsInCenterByDip = false; _trayIsNotInCenterByDip = true; }
            // Both conditions are rechecked because the two flags always change as a pair.
            _trayIsInCenterByDipCondition.RecheckCondition();
            _trayIsNotInCenterByDipCondition.RecheckCondition();

            // Detaching before the reassignment keeps at most one dip handler attached. Removing a
            // handler that was never added, or a null one, leaves the event unchanged.
            SystemBoardControlManager.SystemBoardState.PropertyChanged -= _dipTrayPositionChangedHandler;
            _dipTrayPositionChangedHandler = (sender, args) =>
            {
                // Every other property change on the board state is ignored.
                if (!args.PropertyName.Equals(nameof(SystemBoardControlManager.SystemBoardState.TrayPosition)))
                    return;
                // There are three outcomes. Center gives (in=true, not=false). Back at the entry
                // position gives (false, true). Anything else gives (false, false). Example: entry
                // at LeftTrayInCenter; a move to Center gives (true, false); a move back to
                // LeftTrayInCenter gives (false, true); a move to RightTrayInCenter gives (false,
                // false).
                if (SystemBoardControlManager.SystemBoardState.TrayPosition == PridanexTrayPositionType.Center)
                { _trayIsInCenterByDip = true; _trayIsNotInCenterByDip = false; }
                else if (SystemBoardControlManager.SystemBoardState.TrayPosition == currentTrayPos)
                { _trayIsInCenterByDip = false; _trayIsNotInCenterByDip = true; }
                else
                { _trayIsInCenterByDip = false; _trayIsNotInCenterByDip = false; }
                _trayIsInCenterByDipCondition.RecheckCondition();
                _trayIsNotInCenterByDipCondition.RecheckCondition();
            };
            SystemBoardControlManager.SystemBoardState.PropertyChanged += _dipTrayPositionChangedHandler;

            // Cleared before any wait, so the condition reports the dip as unfinished while the
            // tray wait is running.
            _dipElementFinished = false;
            _dipElementFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // A second read is taken after the cancellation check. The Center branch below
            // requires both this read and the entry snapshot to be Center.
            PridanexTrayPositionType trayPosAfterCancelCheck = SystemBoardControlManager.SystemBoardState.TrayPosition;

            // With a side tray in center, the step waits for that same tray to reach its active
            // position. Each wait receives the workflow token. For an entry position other than
            // the three handled here, no wait runs and _dipElementFinished stays false.
            if (currentTrayPos == PridanexTrayPositionType.RightTrayInCenter)
            {
                await SystemBoardControlManager.WaitForRightTrayInActivePositionAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(false);
                _dipElementFinished = true;
            }
            else if (currentTrayPos == PridanexTrayPositionType.LeftTrayInCenter)
            {
                await SystemBoardControlManager.WaitForLeftTrayInActivePositionAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(false);
                _dipElementFinished = true;
            }

            // When the tray was in center at both reads, the step waits for the tray to be under
            // the pipette.
            if (trayPosAfterCancelCheck == PridanexTrayPositionType.Center && currentTrayPos == PridanexTrayPositionType.Center)
            {
                await SystemBoardControlManager.WaitForTrayUnderPipetteAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(false);
                _dipElementFinished = true;
            }

            // A cancel requested during the wait stops the step here, before the flag is published
            // and Next is confirmed.
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            _dipElementFinishedCondition.RecheckCondition();

            // Next is confirmed only after the condition recheck, so the state machine sees the
            // updated flag.
            ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);
        }

        #endregion

        #region ToDip Process

        /// <summary>
        /// Start solder process for HR550. Solder process contain move to contact, move down very slow and start solder
        /// </summary>
        private async Task ToDipProcessAsync()
        {
            _dipElementProcessFinished = false;
            _dipElementProcessFinishedCondition.RecheckCondition();

            // The motion calls take no token, so a cancel can only take effect between moves, at
            // these checks.
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            await MotionControlManager.MovePipetteCloseToComponentAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            await MotionControlManager.MovePipetteVerySlowAsync(verySlowDriveWay).ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // After the close, contact and very-slow moves, the pipette is moved to the vision box
            // position through this class's helper.
            await MovePipetteToVisionBoxPositionAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // Set only after all four moves have completed without a cancel.
            _dipElementProcessFinished = true;
            _dipElementProcessFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);

            // Recorded after Next is confirmed. ToOrientElementAsync compares the tray position
            // against this value to set _trayIsInSamePosition.
            _trayPositionBeforeDip = SystemBoardControlManager.SystemBoardState.TrayPosition;
        }

        #endregion

        #region ToOrientBoard

        private async Task ToOrientBoardAsync()
        {
            // A fresh source at entry means a cancel from an earlier run does not end this run.
            // The steps that follow keep using this source.
            _cancelWorkflowTokenSource = new CancellationTokenSource();

            // The laser and the cancel LED are switched concurrently, and WhenAll waits for both.
            // If either call faults, the exception surfaces from the await.
            var tasks = new List<Task>
            {
                SystemBoardControlManager.SetLaserAsync(true),
                SystemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.CancelButtonLed, true)
            };

            await Task.WhenAll(tasks).ConfigureAwait(false);

            // set workflow condition for allowing to move to vision box
            _useVisionBoxIsPrepared = false;
            _useVisionBoxIsPreparedCondition.RecheckCondition();

            // If the vision box is already active, the flag is set and Next is confirmed at once.
            // Otherwise the step polls the position.
            if (SystemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition)
            {
                _useVisionBoxIsPrepared = true;
                _useVisionBoxIsPreparedCondition.RecheckCondition();

                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);
            }
            else
            {
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

                // This loop does not observe the cancellation token. It ends only when the vision
                // box becomes active or the state machine leaves OrientBoard. In the second
                // case the method returns without setting the flag or confirming Next, and the
                // debug log below is skipped.
                while (SystemBoardControlManager.SystemBoardState.VisionBoxPosition != PridanexVisionBoxPositionType.ActivePosition)
                {
                    if (!ReworkStateMachine.CurrentWorkflowState.Name.Equals(ReworkStateType.OrientBoard))
                        return;

                    // A 200 ms poll interval, so an activated vision box is noticed within roughly
                    // that delay.
                    await Task.Delay(200).ConfigureAwait(false);
                }

                _useVisionBoxIsPrepared = true;
                _useVisionBoxIsPreparedCondition.RecheckCondition();

                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);
            }

            if (Logger.IsDebugEnabled)
            {
                // ReSharper disable once LocalizableElement
                Logger.Debug("Laser and cancel button LED are switched on when the application is navigated to the orient board step of rework work flow.");
            }
        }

        /// <summary>
        /// Previous-step entry for the vision-box variant. It switches the laser off and turns the
        /// cancel and Next LEDs on concurrently, and sets no condition and confirms no action.
        /// </summary>
        private async Task ToOrientBoardWithVisionboxPreviousStepAsync()
        {
            _cancelWorkflowTokenSource = new CancellationTokenSource();

            var tasks = new List<Task>
            {
                SystemBoardControlManager.SetLaserAsync(false),
                SystemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.CancelButtonLed, true),
                SystemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.NextButtonLed, true)
            };

            await Task.WhenAll(tasks).ConfigureAwait(false);

            if (Logger.IsDebugEnabled)
            {
                // ReSharper disable once LocalizableElement
                Logger.Debug("Laser is switched off and cancel button LED is switched on when the " +
                             "application is navigated to the orient board with vision-box step(when pickup mode as PCB level is selected.)");
            }
        }


        /// <summary>
        /// Previous-step counterpart of ToOrientBoardAsync. It sets the same laser and LED states
        /// but has no vision box wait, no flag and no Next confirmation.
        /// </summary>
        private async Task ToOrientBoardPreviousStepAsync()
        {
            _cancelWorkflowTokenSource = new CancellationTokenSource();

            var tasks = new List<Task>
            {
            SystemBoardControlManager.SetLaserAsync(true),
            SystemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.CancelButtonLed, true)
            };

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Steps that must taken before switching to vision box mode.
        /// </summary>
        /// <returns>A Task object.</returns>
        private async Task ToOrientBoardWithVisionBoxAsync()
        {

            // This step keeps the token source created by the preceding orient-board entry and
            // does not replace it.
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            await SystemBoardControlManager.SetVisionBoxLedAsync(true, true, _greenLightIntensity, _redLightIntensity).ConfigureAwait(false);

            // These adapter settings stay as set here until other code changes them.
            CalnoMexControlManager.VisionBoxAdapter.UseAlgorithms = true;
            CalnoMexControlManager.VisionBoxAdapter.UsePixelShift = true;

            if (Logger.IsDebugEnabled)
                Logger.Debug("Imaging components are stared in the orient board with vision-box step.");
        }

        /// <summary>
        /// Steps that must taken before switching to vision box mode.
        /// </summary>
        /// <returns>A Task object.</returns>
        private async Task ToOrientElementAndBoardAsync()
        {
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // Same sequence as ToOrientBoardWithVisionBoxAsync, with the comparator also enabled
            // on the adapter.
            await SystemBoardControlManager.SetVisionBoxLedAsync(true, true, _greenLightIntensity, _redLightIntensity).ConfigureAwait(false);

            CalnoMexControlManager.VisionBoxAdapter.UseAlgorithms = true;
            CalnoMexControlManager.VisionBoxAdapter.UsePixelShift = true;
            CalnoMexControlManager.VisionBoxAdapter.UseComparator = true;

            if (Logger.IsDebugEnabled)
                Logger.Debug("Imaging components are stared in the adjust component and board step.");
        }
        #endregion

        #region ToOrientElement
        private async Task ToOrientElementAsync()
        {
            var currentTrayPos = SystemBoardControlManager.SystemBoardState.TrayPosition;
            // Compared with the position that ToDipProcessAsync stored after the dip.
            if (currentTrayPos == _trayPositionBeforeDip)
            {
                _trayIsInSamePosition = true;
                _trayIsInSamePositionCondition.RecheckCondition();
            }
            else
            {
                _trayIsInSamePosition = false;
                _trayIsInSamePositionCondition.RecheckCondition();
            }

            // Both flags are reset and then exactly one is set: Center means in-center, and any
            // other position means not-in-center.
            _trayIsNotInCenter = false;
            _trayIsInCenter = false;
            if (currentTrayPos == PridanexTrayPositionType.Center)
            {
                _trayIsNotInCenter = false;
                _trayIsInCenter = true;
            }
            else
            {
                _trayIsNotInCenter = true;
                _trayIsInCenter = false;
            }
            _trayIsInCenterCondition.RecheckCondition();
            _trayIsNotInCenterCondition.RecheckCondition();

            // ChangeTrayPosition is attached only after the initial flags have been set and
            // rechecked.
            SystemBoardControlManager.SystemBoardState.PropertyChanged += ChangeTrayPosition;

            _orientElementFinished = false;
            _orientElementFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // The step waits for both conditions at once, the vision box active and the tray in
            // center, and the wait honors the workflow token.
            await SystemBoardControlManager.WaitForVisionBoxIsActiveAndTrayInCenterPositionAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // Comparator-mode vision box settings use the camera lens reported by the board state
            // at this moment.
            CalnoMexControlManager.SetVbSettingsForComperatorMode(SystemBoardControlManager.SystemBoardState.CameraLens);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            _orientElementFinished = true;
            _orientElementFinishedCondition.RecheckCondition();

            // Confirms Switch rather than NextStep, unlike the other steps in this file.
            ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.Switch);
        }

        #endregion

        #region ToPreparePreSolderingInspection

        private async Task ToPreparePreSolderingInspectAsync()
        {
            _prepareBeforeSolderInspectFinished = false;
            _preparePreSolderingInspectFinishedCondition.RecheckCondition();

            // Already active: the step finishes at once. Otherwise it waits with the workflow
            // token, then sets the flag and confirms Next the same way.
            if (SystemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition)
            {
                _prepareBeforeSolderInspectFinished = true;
                _preparePreSolderingInspectFinishedCondition.RecheckCondition();
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);
            }
            else
            {
                // ConfigureAwait(true) resumes on the captured context, unlike most waits in this
                // file.
                await SystemBoardControlManager.WaitForVisionBoxInActivePositionAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(true);
                _prepareBeforeSolderInspectFinished = true;
                _preparePreSolderingInspectFinishedCondition.RecheckCondition();
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);
            }
        }
        #endregion

        #region ToPrepareInspection
        /// <summary>
        /// The step for prepring the inspection step, it moves to the VB poss , waits for the VB to reach the position, then it refreshed the system state
        /// </summary>
        private async Task ToPrepareInspectionAsync()
        {
            _prepareInspectionFinished = false;
            _prepareInspectionFinishedCondition.RecheckCondition();
            // The heating head is parked only when the active profile's ProcessSteps includes the
            // Solder flag. Example: with Solder set, the step parks the head and then checks the
            // vision box; without it, the step goes straight to the vision box check.
            if (_profileManager.ActiveProfile.ProcessSteps.HasFlag(PridanexProcessSteps.Solder))
            {
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

                await MotionControlManager.MoveHeatingHeadToParkPositionAsync().ConfigureAwait(true);

                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            }

            // The vision box handling matches ToPreparePreSolderingInspectAsync, with an extra
            // cancellation check before the wait.
            if (SystemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition)
            {
                _prepareInspectionFinished = true;
                _prepareInspectionFinishedCondition.RecheckCondition();
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);
            }
            else
            {
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

                await SystemBoardControlManager.WaitForVisionBoxInActivePositionAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(true);

                _prepareInspectionFinished = true;
                _prepareInspectionFinishedCondition.RecheckCondition();

                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);
            }
        }
        #endregion

        #region ToPrepareReleaseElement

        /// <summary>
        /// The step for preparing the release element step, it moves the pipette above the tray and waits for the tray under the pipette
        /// </summary>
        private async Task ToPrepareReleaseElementAsync()
        {
            _prepareReleaseElementFinished = false;
            _prepareReleaseElementFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // The pipette is moved above the tray first, then the step waits until the tray is
            // under it. Each stage is followed by a cancellation check.
            await MotionControlManager.MovePipetteToAboveTrayPositionAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            await SystemBoardControlManager.WaitForTrayUnderPipetteAsync(_cancelWorkflowTokenSource.Token).ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            _prepareReleaseElementFinished = true;
            _prepareReleaseElementFinishedCondition.RecheckCondition();

            ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);
        }
        #endregion

        #region  ToReleaseElement
        /// <summary>
        /// The workflow step: release element, the pickup of the tray contact and release it
        /// </summary>
        /// <returns>true if all succeeded and false in case of any failure</returns>
        private async Task<bool> ToReleaseElementAsync()
        {
            _releaseElementFinished = false;
            _releaseElementFinishedCondition.RecheckCondition();

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // Only this move's result becomes the return value. The contact and move-up results
            // are not checked, and the step confirms Next whatever this move returned.
            var pipetteMovedCloseToComponent = await MotionControlManager.MovePipetteCloseToComponentAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            await MotionControlManager.MovePipetteToContactAsync().ConfigureAwait(false);

            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            // The component is released on the tray and the pipette lifts away through this
            // class's helper.
            await MoveUpPipetteAfterReleasingComponentAsync().ConfigureAwait(false);

            if (Logger.IsDebugEnabled)
                Logger.Debug("Nozzle motor was moved contact to tray release the component on the tray after moved up afterwards.");

            _releaseElementFinished = true;
            _releaseElementFinishedCondition.RecheckCondition();

            ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.NextStep);

            return pipetteMovedCloseToComponent;

        }

        #endregion

        #region To Select Profile

        /// <summary>
        /// To select profile translator LEDs states.
        /// </summary>
        /// <returns>A Task of bool.</returns>
        private async Task<bool> ToSelectProfileAsync()
        {
            // A new token source is created here too, so the next workflow run starts uncancelled.
            _cancelWorkflowTokenSource = new CancellationTokenSource();

            // The two LEDs are switched off one after the other, each resuming on the captured
            // context.
            await SystemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.CancelButtonLed, false).ConfigureAwait(true);
            await SystemBoardControlManager.ChangeButtonLedStateAsync(PridanexButtonLedType.NextButtonLed, false).ConfigureAwait(true);

            // With a null aggregator nothing is published, and the method still logs and returns.
            _eventAggregator?.Publish(new StartProfileSelectorEvent());

            if (Logger.IsDebugEnabled)
            {
                // ReSharper disable once LocalizableElement
                Logger.Debug("Next button and cancel button LEDs are switched off when the application is navigated from  rework work flow to profile selector.");
            }
            // Checked right after the event is published. The result reflects the profile active
            // at that moment, not a selection made in response to the event.
            return _profileManager.ActiveProfile != null;

        }

        #endregion

        #region Solder Element

        /// <summary>
        /// This step fortry rework and solder, The nozzle motor is moved under the heating head and the heating head is moved toward the nozzle motor
        /// </summary>
        /// <returns>true if the soldering was started successfully, otherwise false.</returns>
        private async Task<bool> ToSolderElementAsync()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("In soldering step:nozzle motor moves to underneath of heating head, heating head moves downwards to start heating process");

            // The solder manager's token is set and the stop flag is reset on every entry. The
            // flag is checked between stages, so a stop requested during any await makes the step
            // return false.
            _solderManager.SetCancelationToken();
            _solderStepStoped = false;
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
            await SystemBoardControlManager.SetLaserAsync(false).ConfigureAwait(false);

            // The RPC camera lamp is switched on with the value 100 before any motion starts.
            await SystemBoardControlManager.SetRpcCameraLampAsync(true, 100).ConfigureAwait(false);
            _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

            try
            {
                // Set inside the try, so the finally clears it on every exit path, whether the
                // step returns true, returns false or throws.
                _isSolderingInProgress = true;
                if (_solderStepStoped)
                    return false;
                // success chains the stages: each later stage runs only if the previous one
                // returned true. Example: if this move returns false, the heating-head move and
                // StartSolderAsync are skipped, but the profile is still set and the hint still
                // published, and the method returns false.
                var success = await MotionControlManager.MovePipetteToPositionAsync(0).ConfigureAwait(false);

                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();
                if (_solderStepStoped)
                    return false;
                if (success)
                    success = await MotionControlManager.MoveHeatingHeadSecureToPositionAsync(_profileManager.ActiveProfile.HeaterHeadPosition)
                        .ConfigureAwait(false);

                if (_solderStepStoped)
                    return false;
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();


                if (_solderStepStoped)
                    return false;
                // The solder manager receives the active profile before StartSolderAsync runs. The
                // hint is published to the UI thread asynchronously.
                _solderManager.SetProfile(_profileManager.ActiveProfile);
                _eventAggregator.Publish(new WorkflowProcessInformationEvent(_localizationService.GetStringByKey("SolderingProcessHintText"),
                    PridanexWorkFlowStepNotificationType.Information), PublicationThread.UIThreadAsync);
                _cancelWorkflowTokenSource.Token.ThrowIfCancellationRequested();

                if (_solderStepStoped)
                    return false;
                if (_solderStepStoped)
                    return false;

                if (success)
                    success = await _solderManager.StartSolderAsync().ConfigureAwait(false);


                // true only when the pipette move, the heating-head move and the solder start all
                // succeeded.
                return success;
            }
            finally
            {
                _isSolderingInProgress = false;
            }
        }
        #endregion

        #endregion
    }
}
