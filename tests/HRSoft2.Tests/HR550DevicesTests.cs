using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using HR550DevicesStandIn;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.SystemControl;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.HR550.HRSoftControl;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// Part 026 with the HR550 device stand-in (stubs/HR550Devices): the component start connects the system-board and
    /// motion-control managers to the devices on 127.0.0.1 and initialises them. Services, the camera, solder and
    /// workflow managers are plain doubles (the workflow's initialisation answers true).
    /// </summary>
    [Collection("Device")]
    public class HR550DevicesTests
    {
        /// <summary>Interface double: Values by method name, else a finished task or the type's default.</summary>
        private sealed class Fake<T> : RealProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public Fake() : base(typeof(T)) { }
            public T Object => (T)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                if (!Values.TryGetValue(call.MethodName, out var value))
                {
                    var result = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) ? type.GetGenericArguments()[0] : type;
                    value = result.IsValueType && result != typeof(void) ? Activator.CreateInstance(result) : null;
                    if (type == typeof(Task)) value = Task.CompletedTask;
                    else if (result != type) value = typeof(Task).GetMethod("FromResult").MakeGenericMethod(result).Invoke(null, new[] { value });
                }
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        private static T Double<T>() => new Fake<T>().Object;

        [Fact]
        public async Task ComponentStart_ConnectsToTheDeviceStandIn_AndInitialisesBoardAndMotionControl()
        {
            var settings = (ApplicationSettingsBase)typeof(ComponentManagerFactoryHr550).Assembly
                .GetType("Pridanex.HRSoft.HR550.HRSoftControl.Properties.Settings").GetProperty("Default").GetValue(null, null);
            var names = new[] { "SystemBoardAddress", "SystemBoardPort", "MotionControlAddress", "MotionControlPort", "MotionControlLocalPort" };
            var before = names.Select(n => settings[n]).ToArray();
            var devices = HR550Devices.Start(0, 0);
            try
            {
                settings["SystemBoardAddress"] = "127.0.0.1";
                settings["SystemBoardPort"] = devices.SystemBoardPort;
                settings["MotionControlAddress"] = "127.0.0.1";
                settings["MotionControlPort"] = devices.MotionControlPort;
                settings["MotionControlLocalPort"] = 0;

                var container = new UnityContainer();
                container.RegisterInstance(Double<IEventAggregator>());
                container.RegisterInstance(Double<ILocalizationService>());
                container.RegisterInstance(Double<IDialogService>());
                container.RegisterInstance(Double<ILoadingService>());
                container.RegisterInstance(Double<IPridanexSettingManager>());
                container.RegisterInstance(Double<IPridanexErrorInfoManager>());
                var camera = new Fake<ICalnoMexControlManager>();
                camera.Values["get_ImageProcessingState"] = Double<ICalnoMexState>();
                container.RegisterInstance(camera.Object);
                container.RegisterInstance(Double<ISolderManager>());
                var workflow = new Fake<IWorkflowManager>();
                workflow.Values["InitializeWorkflowAsync"] = Task.FromResult(true);
                container.RegisterInstance(workflow.Object);
                // the two device managers as HRSoftControl550Module registers them (the classes are internal)
                var part = typeof(ComponentManagerFactoryHr550).Assembly;
                container.RegisterType(typeof(IPridanexSystemBoardControlManager), part.GetType("Pridanex.HRSoft.HR550.HRSoftControl.Manager.PridanexSystemBoardControlManagerHR550"), null, new ContainerControlledLifetimeManager());
                container.RegisterType(typeof(IPridanexMotionControlManager), part.GetType("Pridanex.HRSoft.HR550.HRSoftControl.Manager.PridanexMotionControlManagerHR550"), null, new ContainerControlledLifetimeManager());

                var start = new ComponentManagerFactoryHr550(container).CreateComponentManager().InitializeAsync();

                // the motion manager waits 5 s after connecting
                Assert.Same(start, await Task.WhenAny(start, Task.Delay(30000)));
                Assert.True(await start);
                var board = container.Resolve<IPridanexSystemBoardState>();
                Assert.True(board.Connected);
                Assert.Equal("550001", board.Serial);
                Assert.Equal("1.000", board.FirmwareVersionSystemBoard);
                Assert.True(board.IsSmokeExtractionConnected);
                var motion = container.Resolve<IPridanexMotionControlState>();
                Assert.True(motion.Connected);
                Assert.True(motion.IsMotionControlInitialized);
                Assert.Equal(new Version(1, 0, 0), motion.VersionMainController);

                // An upward relative pipette move travels what it asks: no pre-move is taken off.
                var motionManager = container.Resolve<IPridanexMotionControlManager>();
                Assert.True(await motionManager.MovePipetteRelativeAsync(-1));   // references the pipette at 0
                Assert.True(await motionManager.MovePipetteRelativeAsync(-1));
                Assert.Equal(-25600, (await motionManager.GetMotorPositionsAsync()).Item1);
                Assert.True(await motionManager.MovePipetteRelativeAsync(-1000L));
                Assert.Equal(-51200, (await motionManager.GetMotorPositionsAsync()).Item1);

                // the board's state events: both motors enabled by the start, 25 °C on the sensors
                for (var i = 0; i < 50 && !(board.PipetteMotorEnabled && board.HeatingHeadMotorEnabled && board.Tc1SensorTemperature == 25f); i++)
                    await Task.Delay(100);
                Assert.True(board.PipetteMotorEnabled && board.HeatingHeadMotorEnabled);
                Assert.Equal(25f, board.Tc1SensorTemperature);

                // 044 watches one board link per process: stand-in off, disconnect, and wait until the link is free
                devices.Stop();
                var boardManager = container.Resolve<IPridanexSystemBoardControlManager>();
                boardManager.GetType().GetMethod("Disconnect").Invoke(boardManager, null);
                var link = (SemaphoreSlim)typeof(SystemControlConnection).GetField("ConnectMutex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                for (var i = 0; i < 100 && link.CurrentCount == 0; i++)
                    await Task.Delay(100);
            }
            finally
            {
                devices.Stop();
                for (var i = 0; i < names.Length; i++) settings[names[i]] = before[i];
            }
        }
    }
}
