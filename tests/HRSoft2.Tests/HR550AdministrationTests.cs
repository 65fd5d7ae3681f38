using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.VisionBoxTeachIn;
using Xunit;

namespace HRSoft2.Tests
{
    public class HR550AdministrationTests
    {
        private class RecordingWorkflowManager : IWorkflowManager
        {
            public readonly List<Enum> Actions = new List<Enum>();
            public event EventHandler<WorkflowStateChangedEventArgs> CurrentWorkflowStateChanged { add { } remove { } }
            public event EventHandler WorkflowActionListChanged { add { } remove { } }
            public IList<IWorkflowAction> AllowedActions => new List<IWorkflowAction>();
            public IWorkflowState CurrentWorkflowState => null;
            public IWorkflowState PreviousWorkflowState => null;
            public IList<IWorkflowState> WorkflowStates => new List<IWorkflowState>();
            public bool ChangeWorkflowState(Enum actionType) { Actions.Add(actionType); return true; }
            public Task<bool> InitializeWorkflowAsync() => Task.FromResult(true);
            public bool IsActionAllowed(Enum actionType) => true;
            public void Dispose() { }
        }

        private class RecordingEventAggregator : IEventAggregator
        {
            public readonly List<object> Published = new List<object>();
            public void Publish<T>(T eventToPublish, PublicationThread publicationThread = PublicationThread.CurrentThread) => Published.Add(eventToPublish);
            public Task PublishAsync<T>(T eventToPublish) { Published.Add(eventToPublish); return Task.CompletedTask; }
            public void Subscribe(object subscriber) { }
            public void Unsubscribe(object subscriber) { }
            public void Dispose() { }
        }

        [Fact]
        public void LeaveTeachInWorkflow_StopsTeachInThenPublishesCanceledEvent()
        {
            var manager = new RecordingWorkflowManager();
            var events = new RecordingEventAggregator();
            var vm = new Finish3_6TeachInStepViewModel(manager, events);

            vm.LeaveTeachInWorkflow.Execute(null);

            Assert.Equal(new Enum[] { TeachInActionType.StopTeachIn }, manager.Actions);
            Assert.IsType<TeachInPixelShiftWorkflowCanceledEvent>(Assert.Single(events.Published));
        }
    }
}
