using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Modules.Rework;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.Modules.Rework.Factories;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.Desolder;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.FinishWork;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Pridanex.HRSoft.Framework.UI.Data.Prism.Helper;
using Pridanex.HRSoft.Framework.UI.Data.Services.ToolbarService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// Part 053 (rework module): its module registrations, the profile selector's navigation and
    /// its start of the rework through the managers, and the finish and cancel screens' "repeat".
    /// Run with the WPF stand-ins of <see cref="ScreenStandIns"/>. Not run under Mono: the entry
    /// point's ReworkViewModel.OnNavigatedTo (its ShowProfileSelector calls Dispatcher.Invoke(Action),
    /// which Mono's WindowsBase lacks, so the method does not compile there).
    /// </summary>
    public class ReworkTests
    {
        private sealed class RecordingWorkflowManager : IWorkflowManager
        {
            public readonly List<Enum> Actions = new List<Enum>();
            public List<string> Log;
#pragma warning disable 67
            public event EventHandler<WorkflowStateChangedEventArgs> CurrentWorkflowStateChanged;
            public event EventHandler WorkflowActionListChanged;
#pragma warning restore 67
            public IList<IWorkflowAction> AllowedActions => new List<IWorkflowAction>();
            public IWorkflowState CurrentWorkflowState => null;
            public IWorkflowState PreviousWorkflowState => null;
            public IList<IWorkflowState> WorkflowStates => new List<IWorkflowState>();
            public bool ChangeWorkflowState(Enum actionType) { Actions.Add(actionType); Log?.Add("IWorkflowManager.ChangeWorkflowState(" + actionType + ")"); return true; }
            public Task<bool> InitializeWorkflowAsync() { Log?.Add("IWorkflowManager.InitializeWorkflowAsync"); return Task.FromResult(true); }
            public bool IsActionAllowed(Enum actionType) => true;
            public void Dispose() { }
        }

        static ReworkTests()
        {
            ScreenStandIns.EnsureWpf();
        }

        private static PridanexProfileEntity Profile(PridanexProcessSteps steps, SupplyType supply)
            => new PridanexProfileEntity { ProcessSteps = steps, ComponentSupplyType = supply };

        /// <summary>Plain-object stand-ins of the selector's and the workflow's views: same type names, a DataContext.</summary>
        private class ProfileSelectorView
        {
            public object DataContext { get; set; }
        }

        private class WorkflowView
        {
            public object DataContext { get; set; }
        }

        /// <summary>The machine behind the profile selector; the managers' calls go to Log.</summary>
        private sealed class Machine
        {
            public readonly List<string> Log = new List<string>();
            public readonly RecordingWorkflowManager Workflow = new RecordingWorkflowManager();
            public readonly ScreenStandIns.Fake<IToolbarService> Toolbar;
            public readonly RegionManager Regions = new RegionManager();
            public readonly ProfileSelectorViewModel Selector;

            public Machine(Tuple<int, int, int, int, int, int> motorPositions)
            {
                Workflow.Log = Log;
                var systemBoard = new ScreenStandIns.Fake<IPridanexSystemBoardControlManager>(Log);
                systemBoard.Values["SystemBoardState"] = new ScreenStandIns.Fake<IPridanexSystemBoardState>().Object;
                systemBoard.Values["GetMotorPositionsAsync"] = motorPositions;
                var motion = new ScreenStandIns.Fake<IPridanexMotionControlManager>(Log);
                motion.Values["MotionControlState"] = new ScreenStandIns.Fake<IPridanexMotionControlState>().Object;
                Toolbar = new ScreenStandIns.Fake<IToolbarService>(Log);
                Selector = new ProfileSelectorViewModel(new ScreenStandIns.Fake<IPridanexProfileManager>(Log).Object,
                    new ScreenStandIns.Fake<ISolderManager>(Log).Object, new ScreenStandIns.Fake<IPridanexSettingManager>().Object,
                    new ScreenStandIns.Fake<IPridanexUserManager>().Object, new EventAggregator(),
                    new ScreenStandIns.Fake<ILocalizationService>().Object, new ScreenStandIns.Fake<IDialogService>(Log).Object, systemBoard.Object, motion.Object,
                    new ScreenStandIns.Fake<ICalnoMexControlManager>(Log).Object, Toolbar.Object,
                    new ScreenStandIns.Fake<ILoadingService>(Log).Object, Workflow, Regions, null,
                    new ScreenStandIns.Fake<IPridanexGeneralDataManager>(Log).Object);
                Log.Clear();
            }
        }

        private static readonly Tuple<int, int, int, int, int, int> TaughtIn = Tuple.Create(1, 2, 3, 4, 5, 6);

        // ---------- module ----------

        [Fact]
        public void Module_RegistersTheEntryPoint_TheViewsByTheirNames_AndOneStepFactory()
        {
            var container = new ScreenStandIns.RecordingContainer();
            var navigation = new ScreenStandIns.NavigationRecorder();

            new ReworkModule(container, navigation).Initialize();

            var entry = Assert.Single(navigation.Entries);
            Assert.Equal(("MainRegion", typeof(ReworkViewModel), "ReworkView", "NoPermission"),
                (entry.Region, entry.ViewModelType, entry.ViewType.Name, entry.Permission));
            Assert.Equal(new[] { "LoadingView", "ProfileSelectorView", "WorkflowHeaderView", "WorkflowView" },
                container.NamedViews.Where(v => v.Key == v.Value.Name).Select(v => v.Key).OrderBy(n => n));
            var factory = Assert.Single(container.Types);
            Assert.Equal((typeof(IWorkflowStepFactory), typeof(WorkflowStepFactory)), (factory.From, factory.To));
            Assert.IsType<ContainerControlledLifetimeManager>(factory.Lifetime);
        }

        // ---------- profile selector ----------

        [Fact]
        public void SelectorNavigation_AddsTheManualModeItem_AndTheWorkflowViewTakesItAway()
        {
            var machine = new Machine(TaughtIn);
            machine.Regions.Regions.Add(new SingleActiveRegion { Name = "ModuleMainRegion" });

            // As ReworkViewModel shows the selector and ProfileSelectorViewModel the workflow.
            machine.Regions.SafeRequestNavigate("ModuleMainRegion", "ProfileSelectorView", () => new ProfileSelectorView { DataContext = machine.Selector });
            var added = (IToolbarItem)machine.Toolbar.Calls.Single(c => c.Method == "AddItem").Args[0];
            machine.Regions.SafeRequestNavigate("ModuleMainRegion", "WorkflowView", () => new WorkflowView());

            Assert.Equal("ManualModeItem", added.Name);
            Assert.Equal(new object[] { "ManualModeItem" }, machine.Toolbar.Calls.Single(c => c.Method == "RemoveItem").Args);
        }

        [Fact]
        public async Task StartWorkflow_InitialisesTheMachine_WaitsForItsPositions_AndStartsTheRework()
        {
            var machine = new Machine(TaughtIn);

            await machine.Selector.StartWorkflowCommand.Execute(Profile(PridanexProcessSteps.Solder | PridanexProcessSteps.Inspection, SupplyType.FromTray));

            Assert.Equal(new[]
            {
                "IPridanexSystemBoardControlManager.GetMotorPositionsAsync",
                "ILoadingService.ShowLoadingScreenAsync",
                "IWorkflowManager.InitializeWorkflowAsync",
                "ILoadingService.ShowLoadingScreenAsync",
                "IPridanexSystemBoardControlManager.WaitForVisionBoxInStandbyPositionAsync",
                "IPridanexMotionControlManager.ReferenceMotorsAsync",
                "ILoadingService.ShowLoadingScreenAsync",
                "IPridanexSystemBoardControlManager.WaitForTrayTableInCenterPositionAsync",
                "ILoadingService.HideLoadingScreenAsync",
                "IToolbarService.RemoveItem",
                "IWorkflowManager.ChangeWorkflowState(StartReworkProcess)",
            }, machine.Log);
        }

        [Theory]
        [InlineData(PridanexProcessSteps.Solder, true)]
        [InlineData(PridanexProcessSteps.Solder | PridanexProcessSteps.Inspection, false)]
        public async Task StartWorkflow_WithoutInspectionOrPlacement_OrNotTaughtIn_StartsNothing(PridanexProcessSteps steps, bool taughtIn)
        {
            var machine = new Machine(taughtIn ? TaughtIn : Tuple.Create(1, 2, 3, 0, 5, 6));

            await machine.Selector.StartWorkflowCommand.Execute(Profile(steps, SupplyType.FromTray));

            Assert.Empty(machine.Workflow.Actions);
            Assert.Equal(taughtIn ? new string[0] : new[] { "IPridanexSystemBoardControlManager.GetMotorPositionsAsync", "IDialogService.ShowWarningViewModel" },
                machine.Log);
        }

        [Theory]
        [InlineData(PridanexProcessSteps.Solder, SupplyType.Pallet, ReworkActionType.StartPlacing)]
        [InlineData(PridanexProcessSteps.Solder | PridanexProcessSteps.Contact, SupplyType.Pallet, ReworkActionType.StartSolder)]
        [InlineData(PridanexProcessSteps.Solder, SupplyType.FromTray, ReworkActionType.StartSolder)]
        public void FinishRepeatStartsPlacingOnlyForPalletSolderingWithoutContact(PridanexProcessSteps steps, SupplyType supply, ReworkActionType expected)
        {
            var manager = new RecordingWorkflowManager();
            var viewModel = new FinishWorkflowStepViewModel(null, manager, null, Profile(steps, supply));

            viewModel.RepeatCommand.Execute(null);

            Assert.Equal(new Enum[] { expected }, manager.Actions);
        }

        [Fact]
        public void CancelScreenRepeatsLastStepAndReturnsToProfileSelector()
        {
            var manager = new RecordingWorkflowManager();
            var viewModel = new CancelWorkflowStepViewModel(null, manager, null, Profile(PridanexProcessSteps.Desolder, SupplyType.FromTray));

            Assert.True(viewModel.RepeatLastStepCommand.CanExecute(null));
            viewModel.RepeatLastStepCommand.Execute(null);
            viewModel.ProfileSelectorCommand.Execute(null);

            Assert.Equal(new Enum[] { ReworkActionType.RedoLastStep, ReworkActionType.OpenProfileSelector }, manager.Actions);
        }

        /// <summary>Prism refuses a second region of one name: each region is declared by one view of the program.</summary>
        [Fact]
        public void EachRegionName_IsDeclaredByOneViewOnly()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var declared = Directory.GetDirectories(root, "0*").SelectMany(part => Directory.GetFiles(part, "*.xaml", SearchOption.AllDirectories))
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "RegionManager.RegionName=\"(\\w+)\"").Cast<Match>().Select(m => new { m.Groups[1].Value, file }))
                .GroupBy(region => region.Value).Where(region => region.Count() > 1).Select(region => region.Key + ": " + string.Join(", ", region.Select(r => r.file)));
            Assert.Empty(declared);
        }

        /// <summary>A viewer mode change before the first state change moved the view (CurrentGroupStep still null) is ignored, not thrown.</summary>
        [Fact]
        public void ViewerModeChange_BeforeAnyStepIsCurrent_IsIgnored()
        {
            var profiles = new ScreenStandIns.Fake<IPridanexProfileManager>();
            profiles.Values["ActiveProfile"] = Profile(PridanexProcessSteps.Solder, SupplyType.FromTray);
            var viewModel = new ReworkWorkflowViewModel(profiles.Object, null, new EventAggregator(), new RecordingWorkflowManager(),
                null, null, null, null, null, null);

            Assert.Null(viewModel.CurrentGroupStep);
            viewModel.HandleEvent(new ViewerModeChangedEvent(SplitOpticViewerMode.SplitLive));
            Assert.Null(viewModel.CurrentGroupStep);
        }

        /// <summary>Four areas switch the desolder vision box step to SplitLive: the companion's selector shows it too, so choosing Live again is published and switches the step back to the raw view.</summary>
        [Fact]
        public void DesolderVisionBox_FourAreasSelected_SelectorShowsSplitLive_AndLiveSwitchesBack()
        {
            var adapter = new ScreenStandIns.Fake<ICalnoMexAdapter>();
            adapter.Values["SplitOpticAlgorithm"] = new ScreenStandIns.Fake<ISplitOpticAlgorithm>().Object;
            var calnoMex = new ScreenStandIns.Fake<ICalnoMexControlManager>();
            calnoMex.Values["VisionBoxAdapter"] = adapter.Object;
            var step = new UseVisionBoxFordesolderWorkflowStepViewModel(null, calnoMex.Object, null, null, new EventAggregator(), null, null, null);
            var selector = (UseVisionBoxFordesolderWorkflowStepAdditionalViewModel)step.AdditionalViewModel;
            step.OnNavigatedTo(null);

            step.SelectionCompletedCommand.Execute(new List<System.Windows.Rect>
            {
                new System.Windows.Rect(0, 0, 1, 1), new System.Windows.Rect(1, 0, 1, 1),
                new System.Windows.Rect(0, 1, 1, 1), new System.Windows.Rect(1, 1, 1, 1),
            });
            Assert.Equal(SplitOpticViewerMode.SplitLive, step.ViewerMode);
            Assert.Equal(SplitOpticViewerMode.SplitLive, selector.SplitOpticviewerMode);

            selector.SplitOpticviewerMode = SplitOpticViewerMode.Live;
            Assert.Equal(SplitOpticViewerMode.Live, step.ViewerMode);
        }
    }
}
