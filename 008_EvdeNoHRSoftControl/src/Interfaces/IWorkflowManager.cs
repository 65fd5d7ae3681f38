/*
 * Declares the rework workflow coordinator. It holds settable references to the user, solder,
 * motion, image-processing and configuration managers, and tracks the previous and current
 * IWorkflowState, the current user and a ProfileContainer. Callers log users in and out, query or
 * confirm ReworkActionType actions, fire WorkflowActionType button actions and save profiles.
 * Events announce state, user, action-list and action changes.
 */
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.Common.StateMachine;
using EvdeNo.HRSoftControl.Container;
using EvdeNo.HRSoftControl.Enums;
using EvdeNo.HRSoftControl.Events;
using EvdeNo.HRSoftControl.StateMachine;
using System;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IWorkflowManager
    {
        IUserManager UserManager { get; set; }
        ISolderManager SolderManager { get; set; }
        IMotionControlManager MotionControlManager { get; set; }
        IImageProcessingManager ImageProcessingManager { get; set; }
        IConfigurationManager ConfigurationManager { get; set; }
        IWorkflowState PreviousReworkState { get; }
        /// <summary>
        /// ActualReworkState can be assigned, while PreviousReworkState is read-only.
        /// </summary>
        IWorkflowState ActualReworkState { get; set; }
        IPridanexUser ActualUser { get; }
        string LastLoggedInUserName { get; }
        ProfileContainer ProfileContainer { get; }

        bool Init();
        void SetActualProfile(IPridanexProfile pridanexProfile);

        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;
        event EventHandler<PridanexUserChangedEventArgs> ActualUserChanged;

        event EventHandler<WorkflowStateChangedEventArgs> ActualReworkStateChanged;
        event EventHandler ReworkActionListChanged;

        bool LoginUser(string username, string password);
        bool LogoutActualUser();
        bool ConfirmReworkAction(ReworkActionType actionType);

        /// <summary>
        /// ActionOccured uses its own delegate type, WorkflowActionEventHandler, rather than
        /// EventHandler&lt;T&gt;.
        /// </summary>
        event WorkflowActionEventHandler ActionOccured;

        void FireButtonClickedEvent(WorkflowActionType action);
        bool Save(IPridanexProfile profile);
        /// <summary>
        /// IsActionAllowed and ConfirmReworkAction both take a ReworkActionType and return bool.
        /// </summary>
        bool IsActionAllowed(ReworkActionType actionType);
    }
}
