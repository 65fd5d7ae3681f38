using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using log4net;
using TeachInStateMachine = Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine.TeachInStateMachine;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
	/// <summary>
	/// Workflow Manager for Teach in process.
	/// </summary>
	public class TeachInProcessManager : IWorkflowManager, IDisposable
	{
		/// <summary>
		/// The logger for this class.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Gets or sets the cancellation token source.
		/// </summary>
		/// <value>
		/// The cancellation token source.
		/// </value>
		protected CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

		/// <summary>
		/// The event aggregator.
		/// </summary>
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Indicates whether the instance is already disposed.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="TeachInProcessManager"/> class.
		/// </summary>
		/// <param name="systemBoardControlManager">The system board control manager.</param>
		/// <param name="motionControlManager">The motion control manager.</param>
		public TeachInProcessManager(IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexMotionControlManager motionControlManager)
		{
			SystemBoardControlManager = systemBoardControlManager;
			MotionControlManager = motionControlManager;
			IsInitialized = false;

			InitializeWorkflowAsync();

			TeachInStateMachine = new TeachInStateMachine();
			SetEvents();
		}

		/// <summary>
		/// Cancel workflow execution.
		/// </summary>
		public void CancelWorkflow()
		{
			TeachInStateMachine.ConfirmWorkflowAction(TeachInActionType.StopTeachIn);
			CancellationTokenSource.Cancel();
		}

		#region IWorkflowManager

		/// <summary>
		/// Occurs when [current teach in state changed].
		/// </summary>
		public event EventHandler<WorkflowStateChangedEventArgs> CurrentWorkflowStateChanged;

		/// <summary>
		/// Occurs when [teach in action list changed].
		/// </summary>
		public event EventHandler WorkflowActionListChanged;

		/// <summary>
		/// Gets the allowed teach in actions.
		/// </summary>
		/// <value>
		/// The allowed teach in actions.
		/// </value>
		public IList<IWorkflowAction> AllowedActions
		{
			get { return TeachInStateMachine.AllowedActions; }
		}

		/// <summary>
		/// Gets the state of the current teach in.
		/// </summary>
		/// <value>
		/// The state of the current teach in.
		/// </value>
		public IWorkflowState CurrentWorkflowState
		{
			get { return TeachInStateMachine.CurrentWorkflowState; }
		}

		/// <summary>
		/// Gets the previous state of the teach in.
		/// </summary>
		/// <value>
		/// The previous state of the teach in.
		/// </value>
		public IWorkflowState PreviousWorkflowState
		{
			get { return TeachInStateMachine.PreviousWorkflowState; }
		}

		/// <summary>
		/// Gets the teach in states.
		/// </summary>
		/// <value>
		/// The teach in states.
		/// </value>
		public IList<IWorkflowState> WorkflowStates
		{
			get { return TeachInStateMachine.WorkflowStates; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="TeachInProcessManager"/> is initialized.
		/// </summary>
		/// <value>
		///   <c>true</c> if initialized; otherwise, <c>false</c>.
		/// </value>
		protected bool IsInitialized { get; set; }

		/// <summary>
		/// Gets the motion control manager.
		/// </summary>
		/// <value>
		/// The motion control manager.
		/// </value>
		protected IPridanexMotionControlManager MotionControlManager { get; }

		/// <summary>
		/// Gets the system board control manager.
		/// </summary>
		/// <value>
		/// The system board control manager.
		/// </value>
		protected IPridanexSystemBoardControlManager SystemBoardControlManager { get; }

		/// <summary>
		/// Gets the teach in state machine.
		/// </summary>
		/// <value>
		/// The teach in state machine.
		/// </value>
		protected TeachInStateMachine TeachInStateMachine { get; }

		/// <summary>
		/// Changes the state of the workflow.
		/// </summary>
		/// <param name="actionType">Action to perform.</param>
		/// <returns>
		/// True if actions could be performed.
		/// </returns>
		public bool ChangeWorkflowState(Enum actionType)
		{
			return TeachInStateMachine.ConfirmWorkflowAction(actionType);
		}

		/// <summary>
		/// Disposes the instance
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Initialize an instance.
		/// </summary>
		public virtual Task<bool> InitializeWorkflowAsync()
		{
			if (IsInitialized)
			{
				return Task.FromResult(true);
			}

			IsInitialized = true;

			return Task.FromResult(true);
		}

		/// <summary>
		/// Determines whether the specified action is permissible.
		/// </summary>
		/// <param name="actionType">The action to check.</param>
		/// <returns>
		///   <c>true</c> if the specified action Type is allowed; otherwise, <c>false</c>.
		/// </returns>
		public bool IsActionAllowed(Enum actionType)
		{
			foreach (var item in TeachInStateMachine.AllowedActions)
			{
				var teachInAction = item as TeachInAction;
				if ((teachInAction != null) && teachInAction.Name.Equals(actionType))
				{
					return true;
				}
			}

			return false;
		}

		#endregion // IWorkflowManager

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> disposing managed ressources too, otherwise, not.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("Disposing teach in process manager......");
			}

			if (!_disposed)
			{
				if (disposing)
				{
					// dispose managed instances
					IsInitialized = false;
					TeachInStateMachine.ActualWorkflowStateChanged -= TeachInStateMachineActualWorkflowStateChanged;
					TeachInStateMachine.BeforeWorkflowStateChange -= TeachInStateMachineBeforeWorkflowStateChange;
				}

				_disposed = true;
			}
		}

		#region Notification methods

		/// <summary>
		/// Called when [current teach in state changed].
		/// </summary>
		/// <param name="from">From.</param>
		/// <param name="to">To.</param>
		protected void OnCurrentTeachInStateChanged(IWorkflowState from, IWorkflowState to)
		{
			if (CurrentWorkflowStateChanged != null)
			{
				CurrentWorkflowStateChanged(this, new CancelWorkflowStateChangedEventArgs(from, to));
			}
		}

		/// <summary>
		/// Called when [teach in action list changed].
		/// </summary>
		protected void OnTeachInActionListChanged()
		{
			if (WorkflowActionListChanged != null)
			{
				WorkflowActionListChanged(this, EventArgs.Empty);
			}
		}

		#endregion // Notification methods

		#region Event Handler

		/// <summary>
		/// Sets the events.
		/// </summary>
		private void SetEvents()
		{
			TeachInStateMachine.ActualWorkflowStateChanged += TeachInStateMachineActualWorkflowStateChanged;
			TeachInStateMachine.BeforeWorkflowStateChange += TeachInStateMachineBeforeWorkflowStateChange;
		}

		/// <summary>
		/// Handles the ActualTeachInStateChanged event of the TeachInStateMachine control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="WorkflowStateChangedEventArgs"/> instance containing the event data.</param>
		private void TeachInStateMachineActualWorkflowStateChanged(object sender, WorkflowStateChangedEventArgs e)
		{
			OnCurrentTeachInStateChanged(e.FromState, e.ToState);
		}

		/// <summary>
		/// Handles the BeforeTeachInStateChanged event of the TeachInStateMachine control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CancelWorkflowStateChangedEventArgs"/> instance containing the event data.</param>
		private void TeachInStateMachineBeforeWorkflowStateChange(object sender, CancelWorkflowStateChangedEventArgs e)
		{
			e.Cancel = false;
		}

		#endregion // Event Handler
	}
}
