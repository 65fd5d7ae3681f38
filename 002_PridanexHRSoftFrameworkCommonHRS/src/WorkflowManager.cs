using Pridanex.HRSoft.Framework.Common.Common;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.DeviceControl;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// Base for station workflow managers. It holds the device and settings services and a
    /// ReworkStateMachine, and re-raises the machine's events with this manager as sender.
    /// Subclasses add their own start-up by overriding InitializeWorkflowAsync.
    /// </summary>
    public abstract class WorkflowManager : IWorkflowManager, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowManager"/> class.
        /// </summary>
        /// <param name="systemBoardControlManager">The pridanex system board control manager.</param>
        /// <param name="motionControlManager">The motion control manager.</param>
        /// <param name="calnoMexControlManager">The pridanex image processing control manager.</param>
        /// <param name="settingManager">The setting manager.</param>
        /// <param name="loadingService">The loading service.</param>
        public WorkflowManager(IPridanexSystemBoardControlManager systemBoardControlManager,
            IPridanexMotionControlManager motionControlManager,
            ICalnoMexControlManager calnoMexControlManager,
            IPridanexSettingManager settingManager,
            ILoadingService loadingService)
        {
            MotionControlManager = motionControlManager;
            CalnoMexControlManager = calnoMexControlManager;
            SystemBoardControlManager = systemBoardControlManager;
            SettingManager = settingManager;
            LoadingService = loadingService;

            IsInitialized = false;
            // The machine is created here and SetEvents wires it right after. Dispose(bool)
            // removes the same two handlers, so both lists must stay in step.
            ReworkStateMachine = new ReworkStateMachine();
            SetEvents();
        }

        /// <summary>
        /// Occurs when [current work flow state changed].
        /// </summary>
        public event EventHandler<WorkflowStateChangedEventArgs> CurrentWorkflowStateChanged;

        /// <summary>
        /// Occurs when [work flow action list changed].
        /// </summary>
        public event EventHandler WorkflowActionListChanged;

        #region IWorkflowManager Members

        /// <summary>
        /// Gets the allowed actions.
        /// </summary>
        /// <value>
        /// The allowed actions.
        /// </value>
        public IList<IWorkflowAction> AllowedActions
        {
            get { return ReworkStateMachine.AllowedActions; }
        }

        /// <summary>
        /// Gets the state of the current work flow.
        /// </summary>
        /// <value>
        /// The state of the current work flow.
        /// </value>
        public IWorkflowState CurrentWorkflowState
        {
            // Reading this goes through the ReworkStateMachine override, which may store the
            // Undefined state as current on first read.
            get { return ReworkStateMachine.CurrentWorkflowState; }
        }

        /// <summary>
        /// Gets the state of the previous work flow.
        /// </summary>
        /// <value>
        /// The state of the previous work flow.
        /// </value>
        public IWorkflowState PreviousWorkflowState
        {
            get { return ReworkStateMachine.PreviousWorkflowState; }
        }

        /// <summary>
        /// Gets the work flow states.
        /// </summary>
        /// <value>
        /// The work flow states.
        /// </value>
        public IList<IWorkflowState> WorkflowStates
        {
            get { return ReworkStateMachine.WorkflowStates; }
        }

        #endregion IWorkflowManager Members

        /// <summary>
        /// Gets the pridanex image processing control manager.
        /// </summary>
        /// <value>
        /// The pridanex image processing control manager.
        /// </value>
        protected ICalnoMexControlManager CalnoMexControlManager
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        protected bool IsInitialized
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the loading service.
        /// </summary>
        /// <value>
        /// The loading service.
        /// </value>
        protected ILoadingService LoadingService
        {
            get;
        }

        /// <summary>
        /// Gets the motion control manager.
        /// </summary>
        /// <value>
        /// The motion control manager.
        /// </value>
        protected IPridanexMotionControlManager MotionControlManager
        {
            get;
        }

        /// <summary>
        /// Gets the work flow statemachine.
        /// </summary>
        /// <value>
        /// The work flow statemachine.
        /// </value>
        protected ReworkStateMachine ReworkStateMachine
        {
            get;
        }

        /// <summary>
        /// Gets the setting manager.
        /// </summary>
        /// <value>
        /// The setting manager.
        /// </value>
        protected IPridanexSettingManager SettingManager
        {
            get;
        }

        /// <summary>
        /// Gets the pridanex SBC control manager.
        /// </summary>
        /// <value>
        /// The pridanex SBC control manager.
        /// </value>
        protected IPridanexSystemBoardControlManager SystemBoardControlManager
        {
            get;
        }

        #region IWorkflowManager Members

        /// <summary>
        /// Changes the state of the work flow.
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        /// <returns>True if the work flow state was changed.</returns>
        public bool ChangeWorkflowState(Enum actionType)
        {
            // The argument is typed Enum, so this binds to the inherited ConfirmWorkflowAction
            // taking Enum, not to the ReworkActionType overload, and that overload's debug line is
            // not written.
            return ReworkStateMachine.ConfirmWorkflowAction(actionType);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Initializes the work flow.
        /// </summary>
        /// <returns>
        /// Resulting task.
        /// </returns>
        public virtual Task<bool> InitializeWorkflowAsync()
        {
            // Completes synchronously and always yields true; a repeated call only returns early.
            // An override that checks IsInitialized before calling this sees false only on the
            // first call.
            if (IsInitialized)
            {
                return Task.FromResult(true);
            }

            IsInitialized = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Determines whether the specified action is allowed by the current state.
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        /// <returns>True if the specified action is allowed by the current state.</returns>
        public bool IsActionAllowed(Enum actionType)
        {
            // Only ReworkAction entries can match; other IWorkflowAction types are skipped. Equals
            // on boxed enums compares type as well as value, so a DesolderActionType with the same
            // number never matches. An empty list or a null actionType gives false.
            foreach (IWorkflowAction action in ReworkStateMachine.AllowedActions)
            {
                if ((action is ReworkAction workFlowAction) && (workFlowAction.Name.Equals(actionType)))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion IWorkflowManager Members

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Logged on every call, including calls after disposal.
            if (Logger.IsDebugEnabled) Logger.Debug("Disposing work flow manager......");
            // A repeated call does nothing beyond the log line.
            if (!_disposed)
            {
                if (disposing)
                {
                    IsInitialized = false;
                    // Unsubscribing drops the machine's references to this manager, so state
                    // changes are no longer forwarded after disposal.
                    ReworkStateMachine.ActualWorkflowStateChanged -= WorkflowStateMachineActualWorkflowStateChanged;
                    ReworkStateMachine.BeforeWorkflowStateChange -= WorkflowStateMachineBeforeWorkflowStateChange;
                }

                _disposed = true;
            }
        }

        #endregion IDisposable Members

        /// <summary>
        /// Called when [current work flow state changed].
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        protected void OnCurrentWorkflowStateChanged(IWorkflowState from, IWorkflowState to)
        {
            // Raised with this manager as sender, not the machine. Nothing happens when no handler
            // is attached.
            CurrentWorkflowStateChanged?.Invoke(this, new WorkflowStateChangedEventArgs(from, to));
        }

        /// <summary>
        /// Called when [work flow action list changed].
        /// </summary>
        protected void OnWorkflowActionListChanged()
        {
            WorkflowActionListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Works the flow state machine allowed actions changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void WorkflowStateMachineAllowedActionsChanged(Object sender, EventArgs e)
        {
            OnWorkflowActionListChanged();
        }

        /// <summary>
        /// Sets the events.
        /// </summary>
        private void SetEvents()
        {
            ReworkStateMachine.ActualWorkflowStateChanged += WorkflowStateMachineActualWorkflowStateChanged;
            ReworkStateMachine.BeforeWorkflowStateChange += WorkflowStateMachineBeforeWorkflowStateChange;
        }

        /// <summary>
        /// Works the flow state machine actual work flow state changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WorkflowStateChangedEventArgs"/> instance containing the event data.</param>
        private void WorkflowStateMachineActualWorkflowStateChanged(Object sender, WorkflowStateChangedEventArgs e)
        {
            // From and to states are passed on unchanged. Consumers see the manager, not the
            // machine, as sender.
            OnCurrentWorkflowStateChanged(e.FromState, e.ToState);
        }

        /// <summary>
        /// Works the flow state machine before work flow state change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelWorkflowStateChangedEventArgs"/> instance containing the event data.</param>
        private void WorkflowStateMachineBeforeWorkflowStateChange(Object sender, CancelWorkflowStateChangedEventArgs e)
        {
            // This manager never vetoes a transition; any cancel decision must come from another
            // handler.
            e.Cancel = false;
        }
    }
}
