/*
 * Checks two things. First, the device options page's teach-in command swaps the administration
 * content region over to the teach-in workflow view, and aborting swaps it back. Second, leaving
 * the teach-in from its final step sends a stop action and publishes a cancel event. The
 * constructor builds one container holding a region manager, an event aggregator and faked board
 * and motion managers that report connected, and only then initialises the module against it.
 * ShowDevicePage wires those same objects into a page built without its constructor and activates
 * its view, so Shown reads whatever the region displays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.HR550.Modules.Administration;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.VisionBoxTeachIn;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The HR550 administration pages (part 047) under WpfStandIn (see AdministrationUITests.cs): the
    /// device options page starts the teach-in workflow that AdministrationHr550Module registers. The
    /// page's constructor reads `Application.Current` (null outside a WPF program), so the page is
    /// made without it and given the services it assigns. The pixel-shift workflow is not run here:
    /// PixelShiftWorkflowViewModel calls Dispatcher.Invoke(Action), which Mono's WindowsBase lacks.
    /// </summary>
    public class HR550AdministrationTests
    {
        /// <summary>
        /// Appends every action passed to ChangeWorkflowState to Actions, in call order, and
        /// reports every action as allowed and every change as successful. Its events drop
        /// subscribers and its state members are null or empty, so Actions is the only thing a test
        /// can inspect.
        /// </summary>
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

        /// <summary>
        /// Publish and PublishAsync both append the event to Published, ignoring the publication
        /// thread. Subscriptions are discarded, so no handler ever runs and the list holds exactly
        /// what the view model published.
        /// </summary>
        private class RecordingEventAggregator : IEventAggregator
        {
            public readonly List<object> Published = new List<object>();
            public void Publish<T>(T eventToPublish, PublicationThread publicationThread = PublicationThread.CurrentThread) => Published.Add(eventToPublish);
            public Task PublishAsync<T>(T eventToPublish) { Published.Add(eventToPublish); return Task.CompletedTask; }
            public void Subscribe(object subscriber) { }
            public void Unsubscribe(object subscriber) { }
            public void Dispose() { }
        }

        /// <summary>
        /// Runs once, before the first test instance is constructed, so every constructor and
        /// module initialisation below comes after WpfStandIn.Install.
        /// </summary>
        static HR550AdministrationTests()
        {
            WpfStandIn.Install();
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with its own container,
        /// regions, aggregator and fakes.
        /// </summary>
        private readonly UnityContainer _container = new UnityContainer();
        private readonly RegionManager _regions = new RegionManager();
        private readonly EventAggregator _events = new EventAggregator();
        private readonly AdministrationUITests.Fake<IPridanexSystemBoardControlManager> _board = new AdministrationUITests.Fake<IPridanexSystemBoardControlManager>();
        private readonly AdministrationUITests.Fake<IPridanexSystemBoardState> _boardState = new AdministrationUITests.Fake<IPridanexSystemBoardState>();
        private readonly AdministrationUITests.Fake<IPridanexMotionControlManager> _motion = new AdministrationUITests.Fake<IPridanexMotionControlManager>();
        private readonly AdministrationUITests.Fake<IPridanexMotionControlState> _motionState = new AdministrationUITests.Fake<IPridanexMotionControlState>();

        public HR550AdministrationTests()
        {
            // The board manager answers SystemBoardState with the faked state object, so code
            // reading the state gets the values set below instead of null.
            _board.Values["SystemBoardState"] = _boardState.Object;
            _motion.Values["MotionControlState"] = _motionState.Object;
            // The chained assignment sets three flags to true: board connected, motion control
            // connected, and motion control initialised.
            _boardState.Values["Connected"] = _motionState.Values["Connected"] = _motionState.Values["IsMotionControlInitialized"] = true;
            foreach (var mode in new[] { "ControlBoardOperatingMode", "PowerBoardOperatingMode", "HeatingHeadBoardOperatingMode", "BottomHeaterBoardOperatingMode" })
                _boardState.Values[mode] = true;
            // The content region has to exist before the module or the page looks it up by name.
            // SingleActiveRegion keeps at most one view active, which is what lets Shown call
            // Single.
            _regions.Regions.Add(new SingleActiveRegion { Name = "AdministrationContentRegion" });
            // All registrations come before Initialize, so the module can resolve each of them
            // while it registers the teach-in workflow.
            _container.RegisterInstance<IRegionManager>(_regions);
            _container.RegisterInstance<IEventAggregator>(_events);
            _container.RegisterInstance(_board.Object);
            _container.RegisterInstance(_motion.Object);
            _container.RegisterInstance(new AdministrationUITests.Fake<ICalnoMexControlManager>().Object);
            _container.RegisterInstance(new AdministrationUITests.Fake<IPridanexGeneralDataManager>().Object);

            new AdministrationHr550Module(_container).Initialize();
        }

        /// <summary>The HR550 device options page as its constructor leaves it, shown in the content region.</summary>
        private DeviceOptionsHr550ViewModel ShowDevicePage()
        {
            // No constructor or field initializer runs here, so every field stays at its default
            // until it is assigned below.
            var page = (DeviceOptionsHr550ViewModel)FormatterServices.GetUninitializedObject(typeof(DeviceOptionsHr550ViewModel));
            // The view object is what the region adds and activates, and the abort test later
            // compares the shown view with it by reference.
            AdministrationUITests.Set(page, "View", new object());
            AdministrationUITests.Set(page, "_container", _container);
            AdministrationUITests.Set(page, "RegionManager", _regions);
            AdministrationUITests.Set(page, "SystemBoardControlManager", _board.Object);
            AdministrationUITests.Set(page, "MotionControlManager", _motion.Object);
            // Subscribing the page to the real aggregator lets events published on _events while
            // the workflow runs reach the page.
            _events.Subscribe(page);
            _regions.Regions["AdministrationContentRegion"].Add(page.View);
            // After activation the page's view is the single active view, which is the state the
            // abort must return to.
            _regions.Regions["AdministrationContentRegion"].Activate(page.View);
            return page;
        }

        /// <summary>
        /// Single throws when there are zero or several active views, so every read also checks
        /// that exactly one view is shown.
        /// </summary>
        private object Shown => _regions.Regions["AdministrationContentRegion"].ActiveViews.Single();

        [Fact]
        public async Task TeachIn_StartsTheRegisteredHr550Workflow_InTheContentRegion_AndAbortReturnsToThePage()
        {
            var page = ShowDevicePage();

            // The cast gives access to DelegateCommand's awaitable Execute, so the assertions run
            // only after the command has finished.
            await ((DelegateCommand)page.StartTeachInWorkflowCommand).Execute();

            // IsType also returns the typed instance, so the following lines can check that the
            // view shown is bound to this very object.
            var teachIn = Assert.IsType<TeachInWorkflowHr550ViewModel>(page.TeachInViewModel);
            // The view's type is checked by its name only.
            Assert.Equal("TeachInWorkflowView", Shown.GetType().Name);
            Assert.Same(teachIn, EntryPoints.DataContext(Shown));

            // Aborting has to reactivate page.View and clear TeachInViewModel; the next two
            // assertions check both.
            await teachIn.AbortCommand.Execute();

            Assert.Same(page.View, Shown);
            Assert.Null(page.TeachInViewModel);
        }

        [Fact]
        public void LeaveTeachInWorkflow_StopsTeachInThenPublishesCanceledEvent()
        {
            var manager = new RecordingWorkflowManager();
            var events = new RecordingEventAggregator();
            // The step view model is built directly on the two recording doubles, with no
            // container or region involved.
            var vm = new Finish3_6TeachInStepViewModel(manager, events);

            vm.LeaveTeachInWorkflow.Execute(null);

            // Assert.Equal compares the sequences, so an extra action, a missing one or a
            // different action fails the test.
            Assert.Equal(new Enum[] { TeachInActionType.StopTeachIn }, manager.Actions);
            // Assert.Single fails unless exactly one event was published, and it returns that
            // event for the type check.
            Assert.IsType<TeachInPixelShiftWorkflowCanceledEvent>(Assert.Single(events.Published));
        }
    }
}
