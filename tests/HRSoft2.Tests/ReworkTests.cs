using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.StateMachine;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.FinishWork;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// Part 053 (rework module): the finish and cancel screens route "repeat" by the profile's
    /// process steps and supply type. Profile entities hold a WPF BitmapSource; where
    /// PresentationCore cannot be loaded (Mono) an empty type of that name is made at run time.
    /// </summary>
    public class ReworkTests
    {
        private sealed class RecordingWorkflowManager : IWorkflowManager
        {
            public readonly List<Enum> Actions = new List<Enum>();
#pragma warning disable 67
            public event EventHandler<WorkflowStateChangedEventArgs> CurrentWorkflowStateChanged;
            public event EventHandler WorkflowActionListChanged;
#pragma warning restore 67
            public IList<IWorkflowAction> AllowedActions => new List<IWorkflowAction>();
            public IWorkflowState CurrentWorkflowState => null;
            public IWorkflowState PreviousWorkflowState => null;
            public IList<IWorkflowState> WorkflowStates => new List<IWorkflowState>();
            public bool ChangeWorkflowState(Enum actionType) { Actions.Add(actionType); return true; }
            public Task<bool> InitializeWorkflowAsync() => Task.FromResult(true);
            public bool IsActionAllowed(Enum actionType) => true;
            public void Dispose() { }
        }

        private static Assembly _presentationCore;

        static ReworkTests()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                if (!args.Name.StartsWith("PresentationCore,")) return null;
                if (_presentationCore == null)
                {
                    var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationCore"), AssemblyBuilderAccess.Run);
                    assembly.DefineDynamicModule("PresentationCore").DefineType("System.Windows.Media.Imaging.BitmapSource", TypeAttributes.Public).CreateType();
                    _presentationCore = assembly;
                }
                return _presentationCore;
            };
        }

        private static PridanexProfileEntity Profile(PridanexProcessSteps steps, SupplyType supply)
            => new PridanexProfileEntity { ProcessSteps = steps, ComponentSupplyType = supply };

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
    }
}
