using System;
using System.Threading;
using HR600DemoAppUEye.Processing;
using Pridanex.HR600.BusinessLayer;
using Pridanex.HR600.BusinessLayer.User;
using Xunit;

namespace HR600.Tests
{
    /// <summary>
    /// The simulated program as its window starts it, with the default admin logged in through the
    /// business layer (the sequences refuse an empty user) on the SQL Server stand-in of the
    /// HRSoftControl collection, and the axes referenced.
    /// </summary>
    public sealed class HR600SequenceFixture : IDisposable
    {
        private readonly HR600ProgramFixture _program = new HR600ProgramFixture();
        public readonly HR600BusinessLayer BusinessLayer = new HR600BusinessLayer();

        public HR600SequenceFixture()
        {
            BusinessLayer.InitializeDefaultUser();
            Assert.True(BusinessLayer.GetUserByCredentials(UserGroups.AdminName, UserGroups.AdminPassword));
            Assert.True(BusinessLayer.LogInUser());
            BusinessLayer.InitControl(true);
            BusinessLayer.InitModBus("21052005", 1, true);
            BusinessLayer.InitProcessing("de");
            BusinessLayer.Connect();
            Assert.True(HR600SequenceTests.WaitFor(() => Engine.Instance.State == Engine.States.Idle, 10));
            COM.Simulation.SetMotorXValue = COM.Simulation.SetMotorYValue = COM.Simulation.SetMotorZValue = "0";
            BusinessLayer.Reference(0);
            Assert.True(HR600SequenceTests.WaitFor(() => Engine.Instance.SystemIsReferenced && Engine.Instance.State == Engine.States.Idle, 30));
        }

        public void Dispose()
        {
            BusinessLayer.DispatchHRDevice();
            _program.Dispose();
        }
    }

    [Collection("HRSoftControl")]
    public class HR600SequenceTests : IClassFixture<HR600SequenceFixture>
    {
        private readonly HR600BusinessLayer _businessLayer;

        public HR600SequenceTests(HR600SequenceFixture fixture)
        {
            _businessLayer = fixture.BusinessLayer;
        }

        internal static bool WaitFor(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Starts a sequence and waits until the Engine has passed the sequence's last sub-state
        /// and is back in Idle.
        /// </summary>
        private static bool RunsToItsEnd(Engine.States state, int lastSubState, Action start)
        {
            var engine = Engine.Instance;
            bool ended = false;
            EventHandler onSubState = (sender, e) => ended |= engine.State == state && engine.SubState == lastSubState;
            engine.SubStateChanged += onSubState;
            try
            {
                start();
                return WaitFor(() => ended && engine.State == Engine.States.Idle, 30);
            }
            finally
            {
                engine.SubStateChanged -= onSubState;
            }
        }

        [Fact]
        public void DesolderingEndsWhenTheUnitReportsTheDesolderModeAndThenStandby()
        {
            Assert.True(RunsToItsEnd(Engine.States.DeSoldering, (int)Engine.DeSolderingSubStates.Finish,
                () => _businessLayer.StartDesoldering()));
        }

        [Fact]
        public void SingleShotSolderingSendsTheStartAndEnds()
        {
            Assert.True(RunsToItsEnd(Engine.States.Soldering, (int)Engine.SolderingSubStates.Finish, () =>
            {
                _businessLayer.StartSoldering();
                Assert.True(WaitFor(() => Engine.Instance.SubState == (int)Engine.SolderingSubStates.WaitToStartSoldering, 10));
                // SingleStep confirms the start.
                _businessLayer.CompletePositioning(0, false);
            }));
        }

        [Fact]
        public void InspectAloneRunsFromItsStartEntry()
        {
            try
            {
                Assert.True(RunsToItsEnd(Engine.States.Inspect, (int)Engine.InspectSubStates.Finish, () =>
                {
                    _businessLayer.StartAtInspect();
                    _businessLayer.CompletePositioning(1, true);
                }));
            }
            finally
            {
                // The entry toggles: a second call takes Inspect out of the process again.
                _businessLayer.StartAtInspect();
            }
        }
    }
}
