/*
 * Pairs a rework state with the view model that displays it, and carries a bindable hint text and
 * hint type for that state. IsDone and IsEnabled are plain flags that other code reads, for
 * example WorkflowGroupStep.IsEnabled. Disposing the step disposes its view model once.
 */
namespace Pridanex.HRSoft.Framework.Modules.Rework.Model
{
    using System;
    using Common.HRSoftControl.StateMachine;
    using Common.Interfaces.Enums;
    using log4net;
    using Microsoft.Practices.Prism.Mvvm;
    using Base;

    public class WorkflowStep : BindableBase, IDisposable
    {
        /// <summary>
        /// Logger obj
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private bool _disposed;
        private string _hintText;
        private PridanexWorkFlowStepNotificationType _notificationType;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowStep" /> class.
        /// </summary>
        /// <param name="reworkStateType">Type of the workflow state.</param>
        /// <param name="viewModel">The view model.</param>
        public WorkflowStep(ReworkStateType reworkStateType, BaseWorkflowStepViewModel viewModel)
        {
            ReworkStateType = reworkStateType;
            ViewModel = viewModel;
        }

        public string HintText
        {
            get { return _hintText; }
            set { SetProperty(ref _hintText, value); }
        }

        /// <summary>
        /// Stored in _notificationType; setting it raises PropertyChanged for HintType, so the hint
        /// styling can change together with HintText.
        /// </summary>
        public PridanexWorkFlowStepNotificationType HintType
        {
            get { return _notificationType; }
            set { SetProperty(ref _notificationType, value); }
        }

        /// <summary>
        /// IsDone and IsEnabled are auto-properties with no change notification, so a view bound to
        /// them does not refresh on assignment.
        /// </summary>
        public bool IsDone { get; set; }

        public bool IsEnabled { get; set; }

        public ReworkStateType ReworkStateType { get; set; }

        public BaseWorkflowStepViewModel ViewModel { get; set; }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("Disposing workflowstep");

            // The guard makes repeated Dispose calls do nothing after the first one.
            if (!_disposed)
            {
                if (disposing)
                {
                    // ViewModel must be non-null at this point, since it is disposed without a
                    // null check.
                    ViewModel.Dispose();
                }

                _disposed = true;
            }
        }
    }
}
