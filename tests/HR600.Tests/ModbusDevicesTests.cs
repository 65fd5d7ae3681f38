using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Pridanex.Modbus.Devices;
using Pridanex.Modbus.Devices.ComInterface;
using Pridanex.Modbus.Devices.Constants;
using Pridanex.Modbus.Devices.Helper;
using RentaNex;
using Xunit;

namespace HR600.Tests
{
    public class ModbusDevicesTests
    {
        private const string Signature = "HR600A USB  1.55";

        private static IHR600MbiInterface Simulation()
        {
            // as ModBusBase.InitModBus(serial, receiver, simulation: true) sets it up
            IHR600MbiInterface device = new HR600Simulation();
            device.InitHRDevice("21052005", 1);
            return device;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Splits register 5 as ModBusBase.SplitDeviceMode does: low half mode, high half error.
        /// </summary>
        private static int[] ModeAndError(IHR600MbiInterface device)
        {
            var bytes = BitConverter.GetBytes(device.GetIoRegisterAt((uint)Hr600Constants.DataRegister.AdrDeviceMode));
            return new int[] { BitConverter.ToUInt16(bytes, 0), BitConverter.ToUInt16(bytes, 2) };
        }

        [Fact]
        public void SimulatedHeadDrivesDownAndReachesTheBottomAfterTheDriveTime()
        {
            var device = Simulation();
            var states = new List<uint>();
            device.HeadStateEvent += (s, e) => states.Add(e.State);

            Assert.True(device.WriteHeadMotor(new[] { (float)VirtualHr600Constants.HEAD_RUN_DOWN }));
            Assert.True(device.IsHeadRunningDown());
            Assert.Equal(new[] { (uint)HeadChangeEventArgs.HeadState.Bot }, states);

            WaitFor(() => !device.IsHeadRunningDown());
            Assert.False(device.IsHeadRunningDown());
            Assert.True(device.IsHeadBotEndPos());
            Assert.False(device.IsHeadTopEndPos());
        }

        [Fact]
        public void SimulatedDrivesRefuseWhileTheOtherMovesOrAtTheEnd()
        {
            var device = Simulation();
            device.WriteHeadMotor(new[] { (float)VirtualHr600Constants.HEAD_RUN_GOUP });   // already at top
            Assert.False(device.IsHeadRunningUp());

            device.WritePipMotor(new[] { (float)VirtualHr600Constants.HEAD_RUN_DOWN });
            Assert.True(device.IsPipRunningDown());
            device.WriteHeadMotor(new[] { (float)VirtualHr600Constants.HEAD_RUN_DOWN });
            Assert.False(device.IsHeadRunningDown());

            WaitFor(() => !device.IsPipRunningDown());
            Assert.True(device.IsComponentGriperEndPos());
        }

        [Fact]
        public void SimulatedDeviceModeAnswersLikeTheDeviceRegister()
        {
            var device = Simulation();
            Assert.Equal(new[] { VirtualHr600Constants.MODE_STANDBY, VirtualHr600Constants.MODE_NOERROR }, ModeAndError(device));

            device.StartSolderProcess();
            Assert.Equal(new[] { (int)Hr600Constants.ModeStartSolderProcess, VirtualHr600Constants.MODE_NOERROR }, ModeAndError(device));
            device.BreakSolderProcess();
            Assert.Equal(new[] { VirtualHr600Constants.MODE_SOLDER_BREAK, VirtualHr600Constants.MODE_NOERROR }, ModeAndError(device));
        }

        [Fact]
        public void SimulatedModeRulesForBakeAndUnbrokenProcess()
        {
            var device = Simulation();
            device.WriteDeviceModus(new[] { (float)DevMode.BakeOszilProfil });
            Assert.Equal((int)DevMode.Heating, ModeAndError(device)[0]);
            Assert.Equal((int)HR600Simulation.ProfilTypes.BakeOscill, ((HR600Simulation)device).ProfilType);

            device.WriteDeviceModus(new[] { (float)DevMode.Standby });
            Assert.Equal(new[] { (int)DevMode.Standby, (int)ErrorType.ProcessNotCanceledProperly }, ModeAndError(device));
        }

        [Fact]
        public void SimulatedStatusWordSetsSwitchesAndVacuumWithEvents()
        {
            var device = Simulation();
            var vacuum = new List<string>();
            device.VacuumChangedEvent += (s, e) => vacuum.Add(e.Vac + ":" + e.State);

            device.WriteStatusRegister(BitCoded.VacSwon | BitCoded.VaswSwon | BitCoded.LaserSwon | BitCoded.HbotSwon);
            Assert.True(device.IsVacuum0On());
            Assert.False(device.IsVacuum1On());
            Assert.True(device.IsLaserSwitchOn());
            Assert.True(device.IsHeadBotEndPos());
            Assert.False(device.IsHeadTopEndPos());
            Assert.Equal(new[] { "1:True", "2:False" }, vacuum);

            device.WriteStatusRegister(BitCoded.VaswSwon);
            Assert.False(device.IsVacuum0On());
            Assert.True(device.IsVacuum1On());

            device.ToggleVacuum0State();
            Assert.True(device.IsVacuum0On() && device.IsVacuum1On());
        }

        [Fact]
        public void SimulatedParametersAndCalibrationReadBackByRegister()
        {
            var device = Simulation();
            device.WriteParameter(Enumerable.Range(0, Hr600Constants.ParameterNumber).Select(i => (float)i).ToArray());
            Assert.Equal(0f, device.GetIoRegisterAt(20));
            Assert.Equal(31f, device.GetIoRegisterAt(51));
            Assert.Equal(0f, device.GetIoRegisterAt((uint)Hr600Constants.DataRegister.AdrSaveParams));

            device.WriteCalibrationBuffer(new[] { 0.1f, 1.1f, 0.2f, 1.2f, 0.3f, 1.3f, 0.4f, 1.4f });
            Assert.Equal(0.2f, device.GetCalibrationOffest(1));
            Assert.Equal(1.4f, device.GetCalibrationAmplify(3));

            Assert.False(device.IsTempCalibrated());
            device.SetCalibrationValue(new[] { 1.01f });
            Assert.True(device.IsTempCalibrated());
        }

        [Fact]
        public void FirmwareFileSignatureGivesTypeAndVersion()
        {
            var hex = string.Concat(Signature.Select(c => ((int)c).ToString("X2")));
            var file = Path.GetTempFileName();
            File.WriteAllText(file, ":020000021000EC\n:10000000000102030405060708090A0B0C0D0E0F78\n:10FFF000" + hex + "00\n:00000001FF\n");
            try
            {
                foreach (IHR600MbiInterface device in new IHR600MbiInterface[] { new HR600Simulation(), new HR600MBI() })
                {
                    var signature = device.GetFileSignature(device.ReadFirmwareFileContent(file));
                    Assert.Equal(Signature, signature);
                    Assert.Equal(155, device.GetSignatureVersion(signature));
                    Assert.True(device.HasHR600Signature(signature));
                    Assert.True(device.HasUSBSignature(signature));

                    Assert.Equal("", device.ReadFirmwareFileContent(file + ".missing"));
                    Assert.Equal("", device.GetFileSignature(":10FFF000" + hex));
                    Assert.Equal(-1, device.GetSignatureVersion(""));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DeviceWithoutUnitGivesUpReadingTheVersionAndReportsIt()
        {
            IHR600MbiInterface device = new HR600MBI("21052005", 1);
            Assert.False(device.ReadVersion());
            Assert.True(device.IsComError());
            Assert.Equal(2u, device.GetCommunicationErrorCode());

            device.ResetComErrors();
            Assert.False(device.IsComError());
            Assert.False(device.ReadMeasure());
            Assert.True(device.IsTempCalibrated());   // slot 13 keeps its start value 1.0
            Assert.False(device.WriteLight1Brightness(new[] { 50f }));
            Assert.False(device.ReadCalibrationBuffer());
        }

        [Fact]
        public void DeviceStatusQueriesReadTheCachedStatusWord()
        {
            var device = new HR600MBI();
            device.IoRegister[4] = BitConverter.ToSingle(BitConverter.GetBytes(BitCoded.VacSwon | BitCoded.HtopSwon | BitCoded.ProcessZ3), 0);
            Assert.True(device.IsVacuum0On());
            Assert.False(device.IsVacuum1On());
            Assert.True(device.IsHeadTopEndPos());
            Assert.True(device.IsInProcessZoneT3());
            Assert.False(device.IsInProcessZoneT1());

            device.IoRegister[4] = BitConverter.ToSingle(BitConverter.GetBytes(BitCoded.VacSwon | BitCoded.VaswSwon), 0);
            Assert.False(device.IsVacuum0On());
            Assert.False(device.IsVacuum1On());
        }

        [Fact]
        public void SimulatedHeadDrivesDownAgainAfterADriveDownAndUp()
        {
            var device = Simulation();
            device.WriteHeadMotor(new[] { (float)VirtualHr600Constants.HEAD_RUN_DOWN });
            WaitFor(() => !device.IsHeadRunningDown());
            device.WriteHeadMotor(new[] { (float)VirtualHr600Constants.HEAD_RUN_GOUP });
            Assert.True(device.IsHeadRunningUp());
            WaitFor(() => !device.IsHeadRunningUp());

            // Back at the top, the head has left the bottom end switch and can be driven down again.
            Assert.True(device.IsHeadTopEndPos());
            Assert.False(device.IsHeadBotEndPos());
            device.WriteHeadMotor(new[] { (float)VirtualHr600Constants.HEAD_RUN_DOWN });
            Assert.True(device.IsHeadRunningDown());
        }
    }
}
