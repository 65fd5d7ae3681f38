using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.StateMachine;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.HR550.HRSoftControl;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The rework screen's Previous (053's PreviousStep) on 026's WorkflowManagerHR550 and its embedded
    /// definition, with device stand-ins as in HR550ControlTests; and the region "ModuleMainRegion" that
    /// 053's ReworkView hosts, declared by no other view.
    /// </summary>
    public class ReworkPreviousStepTests
    {
        // the profiles (PridanexProfileEntity) carry a WPF BitmapSource
        static ReworkPreviousStepTests()
        {
            ScreenStandIns.EnsureWpf();
        }

        /// <summary>Interface stand-in that records its calls and answers with Values, finished tasks (true) or defaults.</summary>
        private sealed class Fake<T> : RealProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly List<Tuple<string, object[]>> Calls = new List<Tuple<string, object[]>>();
            public Fake() : base(typeof(T)) { }
            public T Object => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                lock (Calls) Calls.Add(Tuple.Create(call.MethodName, call.Args));
                if (!Values.TryGetValue(call.MethodName, out var value))
                {
                    var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                    value = type == typeof(Task) ? Task.FromResult(0)
                        : type == typeof(Task<bool>) ? Task.FromResult(true)
                        : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>)
                            ? typeof(Task).GetMethod("FromResult").MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { null })
                        : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                }
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }

            public bool Called(string method, params object[] args)
            {
                lock (Calls) return Calls.Any(c => c.Item1 == method && c.Item2.Take(args.Length).SequenceEqual(args));
            }

            public object[] LastArgs(string method)
            {
                lock (Calls) return Calls.Last(c => c.Item1 == method).Item2;
            }
        }

        private static void WaitUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000) Task.Delay(20).Wait();
            Assert.True(done());
        }

        [Fact]
        public void Previous_FromTheSolderStep_StopsSoldering_AndReturnsToTheBoard_WhereNextGoesOnAgain()
        {
            var state = new Fake<IPridanexSystemBoardState>();
            state.Values["get_VisionBoxPosition"] = PridanexVisionBoxPositionType.ActivePosition;
            var board = new Fake<IPridanexSystemBoardControlManager>();
            board.Values["get_SystemBoardState"] = state.Object;
            var solder = new Fake<ISolderManager>();
            var profiles = new Fake<IPridanexProfileManager>();
            profiles.Values["get_ActiveProfile"] = new PridanexProfileEntity { ProcessSteps = PridanexProcessSteps.Solder };
            var regions = new Fake<IRegionManager>();
            regions.Values["get_Regions"] = new Fake<IRegionCollection>().Object;
            var type = typeof(HRSoftControl550Module).Assembly.GetType("Pridanex.HRSoft.HR550.HRSoftControl.Manager.WorkflowManagerHR550");
            var manager = (IWorkflowManager)Activator.CreateInstance(type, solder.Object, new Fake<IPridanexMotionControlManager>().Object, board.Object,
                new Fake<ICalnoMexControlManager>().Object, new Fake<IPridanexSettingManager>().Object, new Fake<IEventAggregator>().Object,
                new Fake<ILocalizationService>().Object, regions.Object, new Fake<ILoadingService>().Object, profiles.Object,
                new UnityContainer(), new Fake<IPridanexUserManager>().Object);
            using (manager)
            {
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.Idle));
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.StartReworkProcess));
                // the vision box is out: the board step goes on by itself to soldering
                WaitUntil(() => solder.Called("StartSolderAsync"));
                Assert.Equal(ReworkStateType.SolderElement, manager.CurrentWorkflowState.Name);

                Assert.True(manager.IsActionAllowed(ReworkActionType.PreviousStep));
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.PreviousStep));

                Assert.Equal(ReworkStateType.PreviousState, manager.CurrentWorkflowState.Name);
                WaitUntil(() => solder.Called("StopSolderAsync") && (bool)board.LastArgs("SetLaserAsync")[0]);
                Assert.True(manager.ChangeWorkflowState(ReworkActionType.NextStep));
                Assert.Equal(ReworkStateType.SolderElement, manager.CurrentWorkflowState.Name);
            }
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
    }
}
