/*
 * Connects the rework state machine to the step logic of this manager. When the state changes, one
 * handler runs the cleanup for the state being left, and a second handler runs the step for the
 * state being entered. Each handler compares the state's name against a fixed list of state types
 * and calls the first matching step method. If no name matches, nothing runs. Two helpers do
 * setup: one reads the distance used for slower contact movement from the system board settings,
 * and the other loads the state machine definition from an embedded XML resource and then attaches
 * the event handlers and conditions.
 */
namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager {
    using log4net;

    using Microsoft.Practices.Prism.Mvvm;
    using Microsoft.Practices.Unity;

    using Pridanex.HRSoft.Framework.Common.Common.Events;
    using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard;
    using Pridanex.HRSoft.Framework.Common.IxveFen;
    using Pridanex.HRSoft.Framework.Common.HRSoftControl;
    using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
    using Pridanex.HRSoft.Framework.UI.UI.Resources;

    using System;
    using System.Threading.Tasks;

    internal partial class WorkflowManagerHR550 : WorkflowManager, IEventHandler<PridanexSettingChangedEvent> {

        /// <summary>
        /// Runs the cleanup for the rework state that is being left.
        /// </summary>
        private async Task FromWorkflowStateChangeAsync(ReworkState fromReworkState, WorkflowStateChangedEventArgs e) {
            // The checks run in order and each match returns at once, so only one cleanup runs per
            // transition. Awaiting with ConfigureAwait(true) makes the code after the await resume
            // on the captured synchronization context.
            if (fromReworkState.Name.Equals(ReworkStateType.DesolderElement)) {
                await FromDesolderElementAsync().ConfigureAwait(true);
                return;
            }

            // Filling up, orienting the element and high pressure filling all use the same
            // cleanup. Leaving any one of these three states runs the element-and-board
            // orientation teardown.
            if (fromReworkState.Name.Equals(ReworkStateType.FillingUp) || fromReworkState.Name.Equals(ReworkStateType.OrientElement) || fromReworkState.Name.Equals(ReworkStateType.HighPressureFilling)) {
                await FromOrientElementAndBoardAsync().ConfigureAwait(true);
                return;
            }

            if (fromReworkState.Name.Equals(ReworkStateType.InspectElement)) {
                await FromInspectElementAsync().ConfigureAwait(true);
                return;
            }
            if (fromReworkState.Name.Equals(ReworkStateType.SupplyElementFromTray)) {
                await FromSupplyFromTrayAsync().ConfigureAwait(true);
                return;
            }
            if (fromReworkState.Name.Equals(ReworkStateType.SolderElement)) {
                await FromSolderElementAsync().ConfigureAwait(true);
                return;
            }
            // The profile selector cleanup is synchronous, so it is called directly and not
            // awaited.
            if (fromReworkState.Name.Equals(ReworkStateType.SelectProfile)) {
                FromProfileSelector();
                return;
            }
            // Leaving the lid placement state reuses the inspection cleanup. Changing
            // FromInspectElementAsync therefore also changes what happens when a lid is placed.
            if (fromReworkState.Name.Equals(ReworkStateType.PlaceLid)) {
                await FromInspectElementAsync().ConfigureAwait(true);
                return;
            }
            // When the tray supply state is left, ChangeTrayPosition is removed from the board
            // state's PropertyChanged event, so later board property changes no longer move the
            // tray. Removing a handler that is not subscribed has no effect. This is the last
            // check, so no return is needed.
            if (fromReworkState.Name.Equals(ReworkStateType.SupplyTray)) {
                this.SystemBoardControlManager.SystemBoardState.PropertyChanged -= this.ChangeTrayPosition;
            }
        }

        /// <summary>
        /// Runs the step handler of the rework state that is entered; states not listed here have none.
        /// </summary>
        private async Task ToWorkflowStateChangeAsync(ReworkState toReworkState, WorkflowStateChangedEventArgs e) {
            // Like the leave handler, this uses first-match dispatch. Each name runs exactly one
            // step method, and the order of the checks does not matter because each name appears
            // only once.
            if (toReworkState.Name.Equals(ReworkStateType.SelectProfile)) {
                await ToSelectProfileAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.OrientBoard)) {
                await ToOrientBoardAsync().ConfigureAwait(true);
                return;
            }
            // The generic previous-state entry goes back to the board orientation step, not to
            // whatever state was active before. The vision box variant has its own state, handled
            // below.
            if (toReworkState.Name.Equals(ReworkStateType.PreviousState)) {
                await ToOrientBoardPreviousStepAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.Back2PrepareOrientBoardWithVisionBox)) {
                await ToOrientBoardWithVisionboxPreviousStepAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.OrientBoardWithVisionBox)) {
                await ToOrientBoardWithVisionBoxAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.UseVisionBoxForDesolder)) {
                await ToUseVisionBoxForDesolder().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.DesolderElement)) {
                await ToDesolderElementAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.PrepareReleaseElement)) {
                await ToPrepareReleaseElementAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.ReleaseElement)) {
                await ToReleaseElementAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.FinishReleaseElement)) {
                await ToFinishReleaseElementAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.PrepareSupplyFromTray)) {
                await ToPrepareSupplyFromTrayAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.SupplyElementFromTray)) {
                await ToSupplyElementFromTrayAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.SupplyElementFromBoard)) {
                await ToSupplyElementFromBoardAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.OrientElementFromBoard)) {
                await ToOrientElementFromBoardAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.DipElement)) {
                await ToDipElementAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.DipElementProcess)) {
                await ToDipProcessAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.OrientElement)) {
                await ToOrientElementAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.OrientElementAndBoard)) {
                await ToOrientElementAndBoardAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.SpotElement)) {
                await ToSpotElementAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.PlacingElementOnBoard)) {
                await ToPlacingElementOnBoardAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.PreparePreSolderingInspect)) {
                await ToPreparePreSolderingInspectAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.PrepareInspectElement)) {
                await ToPrepareInspectionAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.SolderElement)) {
                await ToSolderElementAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.PreSolderingInspect)) {
                await PreSolderingInspectAsync().ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.InspectElement)) {
                await InspectElementAsync().ConfigureAwait(true);
                return;
            }
            // Only finishing and cancelling receive the event arguments. All other steps work from
            // the manager's own state.
            if (toReworkState.Name.Equals(ReworkStateType.FinishRework)) {
                await FinishReworkAsync(e).ConfigureAwait(true);
                return;
            }
            if (toReworkState.Name.Equals(ReworkStateType.CancelRework)) {
                await CancelReworkAsync(e).ConfigureAwait(true);
                return;
            }
        }

        /// <summary>
        /// Read setting - Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter.
        /// </summary>
        private void InitContactMovementDistance() {
            // Without a setting manager, _contactMovementDistance keeps whatever value it already
            // had.
            if (_settingManager == null) {
                return;
            }

            // The cast with "as" gives null if the stored setting is not a SystemBoard. The null
            // check below then treats that the same as a missing setting.
            var currentHeightSetting = _settingManager?.GetSetting(SettingsKeys.SystemBoard) as SystemBoard;

            // This one null-conditional chain covers a missing setting, a missing Common section
            // and a missing ReduceZVelocity section. In each of these cases the field stays
            // unchanged.
            if (currentHeightSetting?.Common?.ReduceZVelocity == null) {
                return;
            }

            // The value is copied in millimetres, as the setting's name says. No range check is
            // applied here.
            this._contactMovementDistance = currentHeightSetting.Common.ReduceZVelocity.DistanceToReduceVelocityInMillimeter;
        }

        /// <summary>
        /// Read rework state machine definition.
        /// </summary>
        /// <returns>Returns <c>true</c> on success. Otherwise <c>false</c>.</returns>
        private Boolean InitStateMachine() {
            // The IsDebugEnabled guard skips the Debug call entirely when debug logging is off.
            if (Logger.IsDebugEnabled) {
                Logger.Debug("Initializing rework state machine."); // Localization not needed.
            }

            // The resource name must match the embedded file's full manifest name, including
            // namespace and folder. GetManifestResourceStream returns null when no resource by
            // that name is embedded.
            using (var stream = GetType().Module.Assembly.GetManifestResourceStream("Pridanex.HRSoft.HR550.HRSoftControl.Data.StateMachineDefinitionRework.xml")) {
                // If the resource is missing, the method returns false before any events are
                // attached or conditions are set. The state machine then raises nothing to this
                // manager.
                if (stream == null) {
                    return false;
                }

                // The stream is read fully while still open. The using block disposes it when the
                // block ends.
                this.ReworkStateMachine.LoadWorkflowStatesFromResourceStream(stream);
                stream.Close();
            }

            // The handlers are attached only after the definition has loaded. Each call to this
            // method adds another subscription, so it should run once per manager, otherwise every
            // handler fires more than once.
            this.ReworkStateMachine.BeforeWorkflowStateChange += WorkflowManagerHR550BeforeWorkflowStateChange;
            this.ReworkStateMachine.ActualWorkflowStateChanged += this.WorkflowManagerHR500WorkflowStateChanged;
            this.ReworkStateMachine.AllowedActionsChanged += this.WorkflowStateMachineAllowedActionsChanged;

            // Conditions are set up after the states are loaded, so they are applied to the states
            // just read from the definition.
            this.InitStateMachineConditions();
            return true;
        }
    }
}
