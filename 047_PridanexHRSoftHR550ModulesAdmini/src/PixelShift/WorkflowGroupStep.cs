/*
 * Groups pixel-shift steps for display and tracks the current one through the list's default
 * collection view. Moving the view's current item updates SelectedStep, and MoveToState jumps to
 * the step of a given state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Microsoft.Practices.Prism.Mvvm;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift
{
    /// <summary>
    /// A display group of pixel-shift steps; the collection view's current item is the current step.
    /// </summary>
    public class WorkflowGroupStep : BindableBase
    {
        private bool _isDone;
        private WorkflowStep _selectedStep;

        public WorkflowGroupStep(List<WorkflowStep> steps)
        {
            Steps = steps;
            // GetDefaultView returns the view WPF shares for this list, so any binding to Steps
            // moves the same current item.
            StepsCollectionView = CollectionViewSource.GetDefaultView(Steps);
            // An empty list throws here. The first step is also the view's initial current item,
            // so SelectedStep starts in step with it.
            SelectedStep = Steps.First();
            StepsCollectionView.CurrentChanged += (s, e) =>
            {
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
            get { return Steps.Any(step => step.IsEnabled); }
        }

        public WorkflowStep SelectedStep
        {
            get { return _selectedStep; }
            set { SetProperty(ref _selectedStep, value); }
        }

        public List<WorkflowStep> Steps { get; }

        public ICollectionView StepsCollectionView { get; }

        public string Title { get; set; }

        public WorkflowStep GetCurrentStep()
        {
            return StepsCollectionView.CurrentItem as WorkflowStep;
        }

        public void MoveToState(Enum state)
        {
            // Equals on the boxed enum is true only for the same enum type and value. A state with
            // no matching step makes First throw.
            StepsCollectionView.MoveCurrentTo(Steps.First(step => step.WorkflowStateType.Equals(state)));
        }

        /// <summary>
        /// Made public so outside code can raise notifications, for example for the computed
        /// IsEnabled, which raises none itself.
        /// </summary>
        public new void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
