/*
 * Groups several WorkflowStep entries under one title and index, and tracks which of them is
 * currently chosen. The chosen step is kept in a WPF collection view over Steps. A CurrentChanged
 * handler copies the view's current item into SelectedStep, so both MoveToState and selection in
 * the UI update the bindable SelectedStep. Disposing the group disposes every step, and each step
 * disposes its view model.
 */
namespace Pridanex.HRSoft.Framework.Modules.Rework.Model
{
    using Common.HRSoftControl.StateMachine;
    using log4net;
    using Microsoft.Practices.Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Data;

    public class WorkflowGroupStep : BindableBase, IDisposable
    {
        /// <summary>
        /// Logger obj
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private bool _disposed;
        private bool _isDone;
        private WorkflowStep _selectedStep;

        /// <summary>
        /// Steps must contain at least one element, because First throws InvalidOperationException
        /// on an empty sequence.
        /// </summary>
        public WorkflowGroupStep(string title, int index, IEnumerable<WorkflowStep> steps)
        {
            Title = title;
            Index = index;
            Steps = steps;

            // GetDefaultView returns the shared default view for this collection, so any control
            // bound to the same Steps instance moves the same current item.
            StepsCollectionView = CollectionViewSource.GetDefaultView(Steps);
            // SelectedStep is set directly here because the CurrentChanged handler is not attached
            // yet at this point.
            SelectedStep = Steps.First();

            //set the selected step based on the use input if the step is a config-step
            StepsCollectionView.CurrentChanged += (s, e) =>
            {
                // If the view's current position is before the first or after the last item,
                // CurrentItem is null and SelectedStep becomes null too.
                SelectedStep = StepsCollectionView.CurrentItem as WorkflowStep;
            };
        }

        public int Index { get; set; }

        public bool IsDone
        {
            get { return _isDone; }
            set { SetProperty(ref _isDone, value); }
        }

        public bool IsEnabled
        {
            // IsEnabled is computed on every read and never raises PropertyChanged by itself;
            // callers use RaisePropertyChanged("IsEnabled") after changing a step's IsEnabled.
            get { return Steps.Any(step => step.IsEnabled); }
        }

        /// <summary>
        /// selected step of current group step based on the user input
        /// </summary>
        public WorkflowStep SelectedStep
        {
            get { return _selectedStep; }
            set { SetProperty(ref _selectedStep, value); }
        }

        public IEnumerable<WorkflowStep> Steps { get; set; }

        public ICollectionView StepsCollectionView { get; }
        public string Title { get; set; }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Gets the current step selection.
        /// </summary>
        /// <returns></returns>
        public WorkflowStep GetCurrentStep()
        {
            // The as-cast yields null when no item is current, and the ?. keeps the debug message
            // from throwing in that case.
            var step = StepsCollectionView.CurrentItem as WorkflowStep;
            if (Logger.IsDebugEnabled) Logger.Debug($"Got the state '{step?.ReworkStateType}' of current work flow step.");

            return StepsCollectionView.CurrentItem as WorkflowStep;
        }

        /// <summary>
        /// Moves to a specific state.
        /// </summary>
        /// <param name="state">The state.</param>
        public void MoveToState(ReworkStateType state)
        {
            // First throws InvalidOperationException when no step has the given state. A
            // successful move fires CurrentChanged, which updates SelectedStep.
            StepsCollectionView.MoveCurrentTo(Steps.First(step => step.ReworkStateType == state));
        }

        /// <summary>
        /// Exposes notification so outside code can refresh computed properties such as IsEnabled.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("Disposing WorkflowGroupStep");

            // The _disposed flag makes a second Dispose call do nothing, so the steps are not
            // disposed twice.
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var step in Steps)
                    {
                        step.Dispose();
                    }
                }

                _disposed = true;
            }
        }
    }
}
