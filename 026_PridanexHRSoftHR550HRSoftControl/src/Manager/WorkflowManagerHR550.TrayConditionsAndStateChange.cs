/*
 * Part of the HR550 rework workflow manager that reacts to workflow state changes, answers tray
 * and vision-box condition checks, and loads light intensities from settings. A state-change
 * handler runs leave logic for the old state, then entry logic for the new one, and turns
 * cancellation into an OnCancel action. Orienting polls the shared board state until the vision
 * box is active, sets a finished flag, rechecks its condition and confirms the workflow action.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using log4net;


namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    internal partial class WorkflowManagerHR550 : WorkflowManager,
        IEventHandler<PridanexSettingChangedEvent>
    {
        /// <summary>
        /// One static logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private async Task ToOrientElementFromBoardAsync()
        {
            // Clears the finished flag and rechecks its condition before any waiting, so the
            // condition reads false while the vision box is still moving.
            _orientElementFromBoardFinished = false;
            _orientElementFromBoardFinishedCondition.RecheckCondition();
            // If the vision box is already active, the step finishes at once without polling.
            if (SystemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition)
            {
                _orientElementFromBoardFinished = true;
                _orientElementFromBoardFinishedCondition.RecheckCondition();
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.OnOrientElementFromBoardFinished);
            }
            else
            {
                // Polls every 200 ms. If the workflow leaves OrientElementFromBoard, it returns without
                // confirming and the finished flag stays false.
                while (SystemBoardControlManager.SystemBoardState.VisionBoxPosition != PridanexVisionBoxPositionType.ActivePosition)
                {
                    // The state's Name is cast to ReworkStateType to tell whether the workflow is
                    // still in OrientElementFromBoard.
                    if ((ReworkStateType)ReworkStateMachine.CurrentWorkflowState.Name != ReworkStateType.OrientElementFromBoard)
                        return;
                    await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);
                }
                // The flag is set and its condition rechecked before the action is confirmed, so
                // the condition already reads true when the state machine moves on.
                _orientElementFromBoardFinished = true;
                _orientElementFromBoardFinishedCondition.RecheckCondition();
                ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.OnOrientElementFromBoardFinished);
            }
        }

        /// <summary>
        /// This handler and the next four only report flags that are set elsewhere; none of them
        /// computes tray position itself.
        /// </summary>
        private void TrayIsInCenterByDipConditionOnCheckCondition(object sender,
            CheckConditionEventArgs e)
        {
            e.IsTrue = _trayIsInCenterByDip;
        }

        private void TrayIsInCenterConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _trayIsInCenter;
        }

        private void TrayIsInSamePositionConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _trayIsInSamePosition;
        }

        private void TrayIsNotInCenterByDipConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _trayIsNotInCenterByDip;
        }

        private void TrayIsNotInCenterConditionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            e.IsTrue = _trayIsNotInCenter;
        }

        private void VisionBoxNotInParkPositionOnCheckCondition(object sender, CheckConditionEventArgs e)
        {
            // True only when the vision box is in ActivePosition; every other position reports
            // false.
            e.IsTrue = SystemBoardControlManager.SystemBoardState.VisionBoxPosition == PridanexVisionBoxPositionType.ActivePosition;
        }

        private async void WorkflowManagerHR500WorkflowStateChanged(object sender, WorkflowStateChangedEventArgs e)
        {
            var toReworkState = e.ToState as ReworkState;
            var fromReworkState = e.FromState as ReworkState;

            // Transitions where either side is not a ReworkState are ignored and not logged.
            if (toReworkState == null || fromReworkState == null)
            {
                return;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Rework work flow state is changed from state'{fromReworkState}' to state '{toReworkState}'");
            }
            try
            {
                // Leave handling for the old state finishes before entry handling for the new
                // state starts; ConfigureAwait(true) resumes on the captured context.
                await FromWorkflowStateChangeAsync(fromReworkState, e).ConfigureAwait(true);
                await ToWorkflowStateChangeAsync(toReworkState, e).ConfigureAwait(true);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                if(Logger.IsWarnEnabled)
                    Logger.Warn("Exception occurs in WorkflowManagerHR500WorkflowStateChanged.",operationCanceledException);
                // Detaches ChangeTrayPosition so board property changes stop updating the tray
                // after a cancelled transition.
                SystemBoardControlManager.SystemBoardState.PropertyChanged -= ChangeTrayPosition;
                // OnCancel is sent unless the workflow is already in CheckReworkReady.
                if ( !ReworkStateMachine.CurrentWorkflowState.Name.Equals(ReworkStateType.CheckReworkReady))
                {
                    ReworkStateMachine.ConfirmWorkflowAction(ReworkActionType.OnCancel);
                }
            }
        }

        private void InitSettingValue()
        {
            // Yields null if there is no setting manager or the setting is not a VisionBox, and
            // then the method returns below.
            var settingEnitity =
             _settingManager?.GetSetting(SettingsKeys.VisionBox) as VisionBox;
            if (settingEnitity?.Common?.LightIntensity == null)
            {
                return;
            }
            var greenLightIntensityTemp = settingEnitity.Common.LightIntensity.Green;
            var redLightIntensityTemp = settingEnitity.Common.LightIntensity.Red;

            // Both intensities are clamped to 0–100; for example, green 130 becomes 100 and red −5
            // becomes 0.
            if (greenLightIntensityTemp > 100)
            {
                greenLightIntensityTemp = 100;
            }
            if (greenLightIntensityTemp < 0)
            {
                greenLightIntensityTemp = 0;
            }
            if (redLightIntensityTemp > 100)
            {
                redLightIntensityTemp = 100;
            }
            if (redLightIntensityTemp < 0)
            {
                redLightIntensityTemp = 0;
            }
            // The stored fields change only after clamping, so they never hold a value outside
            // 0–100.
            if (_greenLightIntensity != greenLightIntensityTemp)
            {
                _greenLightIntensity = greenLightIntensityTemp;
            }
            if (_redLightIntensity != redLightIntensityTemp)
            {
                _redLightIntensity = redLightIntensityTemp;
            }

        }

    }
}
