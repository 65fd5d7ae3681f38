using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.PixelShiftStateMachine;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine.TeachInProcessStateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.TemperatureEvents;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.HR550.HRSoftControl;
using Pridanex.HRSoft.HR550.HRSoftControl.Manager;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>Tests of 026 (HR550 control): component manager factory, temperature filter, workflows on the embedded state machines.</summary>
    public class HR550ControlTests
    {
        // the profiles (PridanexProfileEntity) carry a WPF BitmapSource
        static HR550ControlTests()
        {
            ScreenStandIns.EnsureWpf();
        }

        /// <summary>
        /// Interface stand-in that records its calls: members named in Values answer with them; any
        /// other call answers with a finished task (true for Task&lt;bool&gt;, the device did it) or the
        /// default value.
        /// </summary>
        private sealed class Fake<T> : RealProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly List<Tuple<string, object[]>> Calls = new List<Tuple<string, object[]>>();
            public Fake() : base(typeof(T)) { }
            public T Object => (T)GetTransparentProxy();

            public object[] LastArgs(string method) => Calls.Last(c => c.Item1 == method).Item2;

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                lock (Calls) Calls.Add(Tuple.Create(call.MethodName, call.Args));
                if (!Values.TryGetValue(call.MethodName, out var value))
                {
                    var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                    if (type == typeof(Task)) value = Task.FromResult(0);
                    else if (type == typeof(Task<bool>)) value = Task.FromResult(true);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                        value = typeof(Task).GetMethod("FromResult").MakeGenericMethod(type.GetGenericArguments()[0])
                            .Invoke(null, new[] { Default(type.GetGenericArguments()[0]) });
                    else value = Default(type);
                }
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }

            private static object Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }

        private static void WaitUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000) Task.Delay(20).Wait();
            Assert.True(done());
        }

        /// <summary>System board stand-in: vision box in, tray table in the centre.</summary>
        private static Fake<IPridanexSystemBoardControlManager> Board()
        {
            var state = new Fake<IPridanexSystemBoardState>();
            state.Values["get_VisionBoxPosition"] = PridanexVisionBoxPositionType.InactivePosition;
            state.Values["get_TrayPosition"] = PridanexTrayPositionType.Center;
            var board = new Fake<IPridanexSystemBoardControlManager>();
            board.Values["get_SystemBoardState"] = state.Object;
            return board;
        }

        // ---------- ComponentManagerFactoryHr550 / ComponentManagerHr550 ----------

        [Fact]
        public void Factory_CreatesHr550ComponentManager_WhichRegistersTheDeviceStates()
        {
            var container = new UnityContainer();
            var boardState = new Fake<IPridanexSystemBoardState>().Object;
            var motionState = new Fake<IPridanexMotionControlState>().Object;
            var cameraState = new Fake<ICalnoMexState>().Object;
            var board = new Fake<IPridanexSystemBoardControlManager>();
            board.Values["get_SystemBoardState"] = boardState;
            var motion = new Fake<IPridanexMotionControlManager>();
            motion.Values["get_MotionControlState"] = motionState;
            var calnoMex = new Fake<ICalnoMexControlManager>();
            calnoMex.Values["get_ImageProcessingState"] = cameraState;
            container.RegisterInstance(board.Object);
            container.RegisterInstance(motion.Object);
            container.RegisterInstance(calnoMex.Object);
            container.RegisterInstance(new Fake<IWorkflowManager>().Object);
            container.RegisterInstance(new Fake<ISolderManager>().Object);
            container.RegisterInstance(new Fake<IEventAggregator>().Object);

            var manager = new ComponentManagerFactoryHr550(container).CreateComponentManager();

            Assert.IsType<ComponentManagerHr550>(manager);
            Assert.Same(boardState, container.Resolve<IPridanexSystemBoardState>());
            Assert.Same(motionState, container.Resolve<IPridanexMotionControlState>());
            Assert.Same(cameraState, container.Resolve<ICalnoMexState>());
        }

        // ---------- BinomialFilter (smooths the TC1-3 and IRS temperatures) ----------

        [Fact]
        public void BinomialFilter_WeighsTheLastValuesBinomially()
        {
            var filter = new BinomialFilter(2);

            Assert.Equal(4f, filter.Filter(4f), 3);
            Assert.Equal(16f / 3, filter.Filter(8f), 3);   // (4*2 + 8*1) / 3
            Assert.Equal(5f, filter.Filter(0f), 3);        // (4 + 8*2 + 0) / 4
            Assert.Equal(2f, filter.Filter(0f), 3);        // 4 dropped out: (8 + 0 + 0) / 4
        }

        [Fact]
        public void BinomialFilter_OrderBelowOne_TakesFiveValues_ClearStartsAgain()
        {
            var filter = new BinomialFilter(-1);
            for (var i = 0; i < 5; i++) Assert.Equal(20f, filter.Filter(20f), 3);

            Assert.Equal(20f - 10f / 16, filter.Filter(10f), 3);   // weights 1 4 6 4 1 over 16
            for (var i = 0; i < 4; i++) filter.Filter(10f);
            Assert.Equal(10f, filter.Filter(10f), 3);

            filter.Clear();
            Assert.Equal(30f, filter.Filter(30f), 3);
        }

        // ---------- state machines from the embedded definitions ----------

        [Fact]
        public void TeachIn_StartsFromItsDefinition_DrivesZeroPointTrayAndTableByItself_StopCancels()
        {
            var board = Board();
            var motion = new Fake<IPridanexMotionControlManager>();
            motion.Values["GetMotorPositionsAsync"] = Task.FromResult(Tuple.Create(5000, 150000));
            motion.Values["get_MicroStepsHeatingHeadForOneMillimeter"] = 400.0;
            using (var manager = new TeachInProcessManagerHR550(board.Object, motion.Object, new Fake<ICalnoMexControlManager>().Object,
                       new Fake<IPridanexGeneralDataManager>().Object, new Fake<IEventAggregator>().Object))
            {
                Assert.True(manager.ChangeWorkflowState(TeachInActionType.StartTeachInProzess));
                Assert.Equal(TeachInStateType.ZeroPoint_Pipette2RefPosition, manager.CurrentWorkflowState.Name);
                Assert.Contains(motion.Calls, c => c.Item1 == "MoveToReferencePositionAsync");

                // the user confirms the start position; contact drives, tray, table and vision box waits confirm themselves
                Assert.True(manager.ChangeWorkflowState(TeachInActionType.NextStep));

                Assert.Equal(TeachInStateType.PlacePlateOnTray, manager.CurrentWorkflowState.Name);
                Assert.Equal(new object[] { 130000, 150000, 0, 5000, 5000, 0 }, board.LastArgs("SetMotorPositionsAsync"));
                Assert.Equal(true, board.LastArgs("SetLaserAsync")[0]);

                manager.CancelWorkflow();

                Assert.Equal(TeachInStateType.CancledTeachIn, manager.CurrentWorkflowState.Name);
                Assert.Equal(false, board.LastArgs("SetLaserAsync")[0]);
            }
        }

        private sealed class RecordingContext : SynchronizationContext
        {
            public readonly List<Exception> Errors = new List<Exception>();

            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); }
                catch (Exception e) { Errors.Add(e); }
            }
        }

        [Fact]
        public void TeachIn_PositionThatCannotBeRead_SwitchesTheLaserOffAndParks()
        {
            var board = Board();
            var motion = new Fake<IPridanexMotionControlManager>();
            motion.Values["GetMotorPositionsAsync"] = Task.FromResult<Tuple<int, int>>(null);
            var context = new RecordingContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                using (var manager = new TeachInProcessManagerHR550(board.Object, motion.Object, new Fake<ICalnoMexControlManager>().Object,
                           new Fake<IPridanexGeneralDataManager>().Object, new Fake<IEventAggregator>().Object))
                {
                    Assert.True(manager.ChangeWorkflowState(TeachInActionType.StartTeachInProzess));
                    // the pipette contact drive reads no position back
                    Assert.True(manager.ChangeWorkflowState(TeachInActionType.NextStep));
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            Assert.Empty(context.Errors);
            Assert.Equal(false, board.LastArgs("SetLaserAsync")[0]);
            Assert.Contains(motion.Calls, c => c.Item1 == "MoveMotorsToParkPositionAsync");
        }

        [Fact]
        public void PixelShift_StartsFromItsDefinition_AligningTheTemplateUnderTheLaser()
        {
            var board = Board();
            var manager = new PixelShiftWorkflowManagerHr550(board.Object, new Fake<IPridanexMotionControlManager>().Object,
                new Fake<ICalnoMexControlManager>().Object, new Fake<IEventAggregator>().Object);

            Assert.Equal(16, manager.WorkflowStates.Count);
            Assert.True(manager.ChangeWorkflowState(PixelShiftActionType.NextStateAction));

            Assert.Equal(PixelShiftStateType.AlignTemplateState, manager.CurrentWorkflowState.Name);
            Assert.Equal(true, board.LastArgs("SetLaserAsync")[0]);
        }

        [Fact]
        public void Rework_FromItsDefinition_SelectsProfile_OrientsBoard_CancelParksTheMachine()
        {
            var board = Board();
            var motion = new Fake<IPridanexMotionControlManager>();
            var events = new Fake<IEventAggregator>();
            var profiles = new Fake<IPridanexProfileManager>();
            var regions = new Fake<IRegionManager>();
            regions.Values["get_Regions"] = new Fake<IRegionCollection>().Object;
            var type = typeof(HRSoftControl550Module).Assembly.GetType("Pridanex.HRSoft.HR550.HRSoftControl.Manager.WorkflowManagerHR550");
            var manager = (IWorkflowManager)Activator.CreateInstance(type, new Fake<ISolderManager>().Object, motion.Object, board.Object,
                new Fake<ICalnoMexControlManager>().Object, new Fake<IPridanexSettingManager>().Object, events.Object,
                new Fake<ILocalizationService>().Object, regions.Object, new Fake<ILoadingService>().Object, profiles.Object,
                new UnityContainer(), new Fake<IPridanexUserManager>().Object);
            using (manager)
            {
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.Idle));
                Assert.Equal(ReworkStateType.SelectProfile, manager.CurrentWorkflowState.Name);
                Assert.Contains(events.Calls, c => c.Item1 == "Publish" && c.Item2[0] is StartProfileSelectorEvent);

                // no profile selected, no start
                Assert.False(manager.ChangeWorkflowState(ReworkActionType.StartReworkProcess));
                profiles.Values["get_ActiveProfile"] = new PridanexProfileEntity { ProcessSteps = PridanexProcessSteps.Solder };
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.StartReworkProcess));

                Assert.Equal(ReworkStateType.OrientBoard, manager.CurrentWorkflowState.Name);
                Assert.Equal(true, board.LastArgs("SetLaserAsync")[0]);
                // the vision box is still in, so the board step waits
                Assert.False(manager.IsActionAllowed(ReworkActionType.NextStep));

                Assert.True(manager.ChangeWorkflowState(ReworkActionType.CancelRework));

                Assert.Equal(ReworkStateType.CancelRework, manager.CurrentWorkflowState.Name);
                Assert.Contains(motion.Calls, c => c.Item1 == "MoveMotorsToParkPositionAsync");
                Assert.Equal(false, board.LastArgs("SetLaserAsync")[0]);
                Assert.Contains(events.Calls, c => c.Item1 == "Publish" && c.Item2[0] is ArchiveDataSaveEvent);
            }
        }

        /// <summary>System board stand-in with the vision box in its active position.</summary>
        private static Fake<IPridanexSystemBoardControlManager> BoardWithVisionBoxIn()
        {
            var state = new Fake<IPridanexSystemBoardState>();
            state.Values["get_VisionBoxPosition"] = PridanexVisionBoxPositionType.ActivePosition;
            var board = new Fake<IPridanexSystemBoardControlManager>();
            board.Values["get_SystemBoardState"] = state.Object;
            return board;
        }

        /// <summary>WorkflowManagerHR550 (internal) on doubles, with an active profile of the given steps.</summary>
        private static IWorkflowManager WorkflowManager(PridanexProcessSteps steps, Fake<IPridanexSystemBoardControlManager> board,
            ISolderManager solder, ICalnoMexControlManager calnoMex)
        {
            var profiles = new Fake<IPridanexProfileManager>();
            profiles.Values["get_ActiveProfile"] = new PridanexProfileEntity { ProcessSteps = steps };
            var regions = new Fake<IRegionManager>();
            regions.Values["get_Regions"] = new Fake<IRegionCollection>().Object;
            var type = typeof(HRSoftControl550Module).Assembly.GetType("Pridanex.HRSoft.HR550.HRSoftControl.Manager.WorkflowManagerHR550");
            return (IWorkflowManager)Activator.CreateInstance(type, solder, new Fake<IPridanexMotionControlManager>().Object, board.Object,
                calnoMex, new Fake<IPridanexSettingManager>().Object, new Fake<IEventAggregator>().Object,
                new Fake<ILocalizationService>().Object, regions.Object, new Fake<ILoadingService>().Object, profiles.Object,
                new UnityContainer(), new Fake<IPridanexUserManager>().Object);
        }

        /// <summary>Previous (053's PreviousStep) from the solder step stops the soldering and goes back to the board.</summary>
        [Fact]
        public void Previous_FromTheSolderStep_StopsSoldering_AndReturnsToTheBoard_WhereNextGoesOnAgain()
        {
            var board = BoardWithVisionBoxIn();
            var solder = new Fake<ISolderManager>();
            var manager = WorkflowManager(PridanexProcessSteps.Solder, board, solder.Object, new Fake<ICalnoMexControlManager>().Object);
            using (manager)
            {
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.Idle));
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.StartReworkProcess));
                // the vision box is in its active position: the board step goes on by itself to soldering
                WaitUntil(() => { lock (solder.Calls) return solder.Calls.Any(c => c.Item1 == "StartSolderAsync"); });
                Assert.Equal(ReworkStateType.SolderElement, manager.CurrentWorkflowState.Name);

                Assert.True(manager.IsActionAllowed(ReworkActionType.PreviousStep));
                int before;
                lock (board.Calls) before = board.Calls.Count;
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.PreviousStep));

                Assert.Equal(ReworkStateType.PreviousState, manager.CurrentWorkflowState.Name);
                // the board step switches the laser on again (the solder step's own calls may still come in between)
                WaitUntil(() => { lock (solder.Calls) lock (board.Calls) return solder.Calls.Any(c => c.Item1 == "StopSolderAsync") && board.Calls.Skip(before).Any(c => c.Item1 == "SetLaserAsync" && (bool)c.Item2[0]); });
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.NextStep));
                Assert.Equal(ReworkStateType.SolderElement, manager.CurrentWorkflowState.Name);
            }
        }

        private static ISolderManager SolderManager(Fake<IPridanexSystemBoardControlManager> board, Fake<IPridanexMotionControlManager> motion)
        {
            var type = typeof(HRSoftControl550Module).Assembly.GetType("Pridanex.HRSoft.HR550.HRSoftControl.Manager.SolderManagerHr550");
            return (ISolderManager)Activator.CreateInstance(type, board.Object, motion.Object, new Fake<IEventAggregator>().Object,
                new Fake<ILocalizationService>().Object, new Fake<IPridanexSettingManager>().Object);
        }

        [Fact]
        public void Desolder_RunsFromItsDefinition_PipetteDownAtTemperature_UpAfterCooling()
        {
            var board = Board();
            var motion = new Fake<IPridanexMotionControlManager>();
            var profile = new PridanexProfileEntity { Sensor = PridanexSensorType.TC1, TempraturePipette = 150, HeaterHeadPosition = PridanexHeaterHeadPositionType.Distance50mm };
            using (var solder = SolderManager(board, motion))
            {
                Assert.True(solder.PrepareForDesolderProcess(profile, true));
                Assert.True(solder.IsDesolderingInProgress);
                Assert.Equal(new object[] { profile, true }, board.LastArgs("WriteProfileToSystemBoardAsync"));
                // a second start is refused while the run goes on
                Assert.False(solder.PrepareForDesolderProcess(profile, true));

                // once the board has started, the pipette goes down at the profile's temperature
                WaitUntil(() =>
                {
                    ((IEventHandler<TemperatureControlSensorChangedEvent>)solder).HandleEvent(
                        new TemperatureControlSensorChangedEvent(TemperatureSensorChangedType.Tc, 160, 0, 0, 0));
                    return motion.Calls.Any(c => c.Item1 == "MovePipetteToContactAsync");
                });
                Assert.Equal(35, motion.LastArgs("MovePipetteToPositionAsync")[0]);
                Assert.Equal(true, board.LastArgs("SetVacuumAsync")[0]);

                // the board's cooling step lifts the component and parks the head: the run is finished
                var step = new SolderStepStateEventMessage(true);
                step.GetType().GetProperty("SolderStep").SetValue(step, PridanexSolderStateType.Cooling);
                var stepCallback = (Action<object>)board.Calls.Last(c => c.Item1 == "RegisterStateEventAsync"
                                                                      && (Type)c.Item2[0] == typeof(SolderStepStateEventMessage)).Item2[1];
                stepCallback(step);

                Assert.Contains(motion.Calls, c => c.Item1 == "MovePipetteToAboveTrayPositionAsync");
                Assert.Contains(motion.Calls, c => c.Item1 == "MoveHeatingHeadToParkPositionAsync");
                Assert.False(solder.IsDesolderingInProgress);
            }
        }

        [Fact]
        public void Desolder_FailedProfileWrite_EndsTheRun_StopEndsARunningOne()
        {
            var board = Board();
            board.Values["WriteProfileToSystemBoardAsync"] = Task.FromResult(false);
            var motion = new Fake<IPridanexMotionControlManager>();
            var profile = new PridanexProfileEntity();
            using (var solder = SolderManager(board, motion))
            {
                Assert.True(solder.PrepareForDesolderProcess(profile, true));
                Assert.False(solder.IsDesolderingInProgress);
                Assert.DoesNotContain(motion.Calls, c => c.Item1 == "MovePipetteToPositionAsync");

                board.Values.Remove("WriteProfileToSystemBoardAsync");
                Assert.True(solder.PrepareForDesolderProcess(profile, true));
                Assert.True(solder.IsDesolderingInProgress);

                Assert.True(solder.StopDesolder());
                Assert.False(solder.IsDesolderingInProgress);
                Assert.Contains(board.Calls, c => c.Item1 == "StopSolderAsync");
            }
        }

        /// <summary>With the vision box still in, the desolder step waits for it to reach standby.</summary>
        [Fact]
        public void UseVisionBoxForDesolder_BoxStillActive_WaitsForStandby()
        {
            var board = BoardWithVisionBoxIn();
            var calnoMex = new Fake<ICalnoMexControlManager>();
            calnoMex.Values["get_VisionBoxAdapter"] = new Fake<ICalnoMexAdapter>().Object;
            var manager = WorkflowManager(PridanexProcessSteps.Desolder, board, new Fake<ISolderManager>().Object, calnoMex.Object);
            using (manager)
            {
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.Idle));
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.StartReworkProcess));
                // the board step goes on by itself to the vision box step for desolder
                WaitUntil(() => { lock (board.Calls) return board.Calls.Any(c => c.Item1 == "WaitForVisionBoxInStandbyPositionAsync"); });
            }
        }
    }
}
