using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.HR550.HRSoftControl;
using Pridanex.HRSoft.HR550.HRSoftControl.Manager;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>Tests of 026 (HR550 control): the component manager factory and the temperature filter.</summary>
    public class HR550ControlTests
    {
        /// <summary>Interface stand-in: getters named in Values answer with them, every other call with null.</summary>
        private sealed class Fake<T> : RealProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public Fake() : base(typeof(T)) { }
            public T Object => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Values.TryGetValue(call.MethodName, out var value);
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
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
    }
}
