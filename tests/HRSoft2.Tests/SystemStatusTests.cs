/*
 * Checks the system status view models against hand-written fakes of the device states, the
 * localization service and the error manager, all driven without a UI. The fakes raise
 * PropertyChanged only when a test calls Raise. Each test therefore sets properties first, then
 * raises one name to make a view model refresh. Language changes and error-list updates travel
 * instead as events published on a real EventAggregator. The localization fake returns the
 * language, a colon and the key, so every asserted string shows which key was looked up and in
 * which language.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.HR550.UI.ViewModel.SystemStatus;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The HR550 system status page (part 010): its view models mirror the device states that 026
    /// registers, through the 013 event aggregator. All of them run without WPF types.
    /// </summary>
    public class SystemStatusTests
    {
        // ---------- helpers ----------

        private class Texts : ILocalizationService
        {
            /// <summary>
            /// A public field so a test can switch to "de" before publishing the language-changed
            /// event.
            /// </summary>
            public string Language = "en";
            /// <summary>
            /// For example, "en" and ActiveKey give "en:ActiveKey". Unit texts show the same
            /// prefix.
            /// </summary>
            public string GetStringByKey(string key) => Language + ":" + key;
            public void RegisterLocalizationManager(System.Resources.ResourceManager resourceManager) { }
        }

        private abstract class State : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// The auto-properties below never notify on their own. Only this call tells a
            /// subscribed view model that something changed.
            /// </summary>
            public void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Plain settable properties. Assigning one changes nothing in a view model until Raise is
        /// called with its name.
        /// </summary>
        private class Board : State, IPridanexSystemBoardState
        {
            public bool BottomHeaterBoardOperatingMode { get; set; }
            public int BottomHeaterCenterOutputValue { get; set; }
            public int BottomHeaterLeftOutputValue { get; set; }
            public int BottomHeaterRightOutputValue { get; set; }
            public bool ButtonCancelState { get; set; }
            public bool ButtonMagnetState { get; set; }
            public bool ButtonNextState { get; set; }
            public ObjectLensType CameraLens { get; set; }
            public bool Connected { get; set; }
            public bool ControlBoardOperatingMode { get; set; }
            public PridanexReworkDeviceType DeviceType { get; set; }
            public int FanRotation { get; set; }
            public string FirmwareVersionPowerBoard { get; set; }
            public string FirmwareVersionSatelliteHandle { get; set; }
            public string FirmwareVersionSatelliteHeatingHead { get; set; }
            public string FirmwareVersionSystemBoard { get; set; }
            public int ForceSensorValue { get; set; }
            public ForceSensorState ForceSensorLevel { get; set; }
            public bool ForceSensorLimitExceeded { get; set; }
            public bool HeatingHeadBoardOperatingMode { get; set; }
            public bool HeatingHeadMotorEnabled { get; set; }
            public int HotAirOutputValue { get; set; }
            public int IrEmitterOutputValue { get; set; }
            public float IrSensorTemperature { get; set; }
            public float OnBoardHeaterHeadTemperature { get; set; }
            public float OnBoardBottomHeaterTemperature { get; set; }
            public bool IsCoolerActive { get; set; }
            public bool IsFanHeatingHeadActive { get; set; }
            public bool IsHoldingMagnetActive { get; set; }
            public bool IsLaserActive { get; set; }
            public bool IsStandbyActive { get; set; }
            public bool IsLedGreenActive { get; set; }
            public bool IsLedRedActive { get; set; }
            public bool IsSmokeExtractionActive { get; set; }
            public bool IsSmokeExtractionConnected { get; set; }
            public bool IsSolderSimulationMode { get; set; }
            public bool IsVacuumActive { get; set; }
            public bool IsVacuumValveClosed { get; set; }
            public int LedGreenBrightness { get; set; }
            public int LedRedBrightness { get; set; }
            public bool PipetteMotorEnabled { get; set; }
            public bool PowerBoardOperatingMode { get; set; }
            public int RpcCameraBrightness { get; set; }
            public string Serial { get; set; }
            public float Tc1SensorTemperature { get; set; }
            public float Tc2SensorTemperature { get; set; }
            public float Tc3SensorTemperature { get; set; }
            public PridanexTrayPositionType TrayPosition { get; set; }
            public int VacuumValue { get; set; }
            public PridanexVisionBoxPositionType VisionBoxPosition { get; set; }
        }

        private class Motion : State, IPridanexMotionControlState
        {
            public bool Connected { get; set; }
            public bool IsHeatingHeadMotorActive { get; set; }
            public bool IsPipetteMotorActive { get; set; }
            public bool IsReferenced { get; set; }
            public Version VersionMainController { get; set; }
            public Version VersionXmosController { get; set; }
            public bool IsMotionControlInitialized { get; set; }
        }

        private class Camera : State, IPridanexCamera
        {
#pragma warning disable 67
            public event ImageAvailableHandler ImageAvailable;
#pragma warning restore 67
            public bool AutoExposure { get; set; }
            public bool AutoGain { get; set; }
            public bool AutoWhiteBalance { get; set; }
            public int Brightness { get; set; }
            public bool CameraConnected { get; set; }
            public string CameraName { get; set; }
            public int Contrast { get; set; }
            public double DeviceExposure { get; set; }
            public int DeviceFrameRate { get; set; }
            public bool FlipHorizontal { get; set; }
            public bool FlipVertical { get; set; }
            public int FrameRateProcessedImages { get; set; }
            public int FrameRateReceivedImages { get; set; }
            public double Gain { get; set; }
            public CameraTriggerType RunMode { get; set; }
            public string VideoFormat { get; set; }
            public int WhiteBalanceBlue { get; set; }
            public int WhiteBalanceGreen { get; set; }
            public int WhiteBalanceRed { get; set; }
            /// <summary>
            /// These throw, so a view model that called them on the tested paths would make the
            /// test fail.
            /// </summary>
            public Bitmap GetLastImageFromLiveStream() => throw new NotSupportedException();
            public Bitmap GrabImage() => throw new NotSupportedException();
            public Task StartAcquisition() => throw new NotSupportedException();
            public Task StopAcquisition() => throw new NotSupportedException();
            public void Dispose() { }
        }

        private class CalnoMex : ICalnoMexState
        {
            /// <summary>
            /// The RPC camera has only a name and stays disconnected. The vision box is connected
            /// with an exposure of 12.
            /// </summary>
            public IPridanexCamera RpcCamera { get; } = new Camera { CameraName = "RPC" };
            public IPridanexCamera VisionBox { get; } = new Camera { CameraName = "VB", CameraConnected = true, DeviceExposure = 12 };
        }

        private class ErrorManager : State, IPridanexErrorInfoManager
        {
            /// <summary>
            /// Settable so a test can replace the whole bag before publishing the update event.
            /// </summary>
            public ConcurrentBag<IPridanexErrorLogEntity> ErrorsToShow { get; set; } = new ConcurrentBag<IPridanexErrorLogEntity>();
            public PridanexSensorType? ControlSensor { get; set; }
            public int Count { get; set; }
            public PridanexErrorSeverity MaxSeverity { get; set; }
            public TraceApplicationStatus TracedApplicationStatus { get; set; }
            /// <summary>
            /// Only the error bag is used by the view models under test. The remaining members
            /// throw.
            /// </summary>
            public void SetBoardUuid(HR550BoardTypes board, Guid uuid) => throw new NotSupportedException();
            public void SetDeviceSerialNumber(string serialNumber) => throw new NotSupportedException();
            public void ReceiveNewGradientErrorCounterValue(int counterValue) => throw new NotSupportedException();
            public Task GetDeviceErrorsInitStatusAsync(List<bool> initErrorStatus, HR550BoardTypes boardType = HR550BoardTypes.ControlBoard) => throw new NotSupportedException();
            public Task SetHistoryErrorAsync(PridanexFwErrorNumber errorNumber, int errorIntId, bool isActive, HR550BoardTypes boardType = HR550BoardTypes.ControlBoard) => throw new NotSupportedException();
            public Task ReceiveNewErrorAsync(PridanexFwErrorNumber errorNumber, int errorIntId, bool currentErrorActive, DateTime errorOccuredtime, PridanexErrorSourceType errorSource, object parameter = null) => throw new NotSupportedException();
        }

        /// <summary>
        /// Entries differ only by id and minute, so the newest-first order can be checked.
        /// </summary>
        private static IPridanexErrorLogEntity Error(int id, int minute) =>
            new PridanexErrorLogEntity { ErrorId = id, ErrorOccuredTime = new DateTime(2024, 1, 1, 10, minute, 0) };

        public SystemStatusTests()
        {
            // The invariant culture makes formatted numbers such as 250.00 use a dot.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        // ---------- the page as 026/020 build it ----------

        [Fact]
        public void Page_BuildsAllSectionsFromTheDeviceStates()
        {
            var board = new Board { Connected = true, ControlBoardOperatingMode = true, FirmwareVersionSystemBoard = "1.2", Serial = "HR-7" };
            var motion = new Motion { Connected = true, VersionMainController = new Version(3, 4), VersionXmosController = new Version(5, 6) };
            var errors = new ErrorManager();
            errors.ErrorsToShow.Add(Error(1, 1));
            errors.ErrorsToShow.Add(Error(2, 5));

            // Builds the whole page from the fakes, as its constructor takes them.
            var page = new SystemStatusHr550ViewModel(board, new CalnoMex(), motion, new Texts(), new EventAggregator(), errors);

            // The title is the raw key and is not passed through the localization service.
            Assert.Equal("SystemStatusHr550Key", page.TitleKey);
            // When the board is connected and the operating mode is true, the control board line
            // shows the system board firmware version.
            Assert.Equal("1.2", page.SystemBoardStateViewModel.ControlBoardViewModel.State);
            Assert.Equal("HR-7", page.SystemBoardStateViewModel.Serialnumber);
            Assert.Equal("3.4", page.MotionControlStateViewModel.FirmwareVersionMainController);
            Assert.Equal("VB", page.ImageProcessingStateViewModel.VisionBoxAdapterViewModel.CameraNameViewModel.State);
            Assert.Equal("RPC", page.ImageProcessingStateViewModel.RpcCameraAdapterViewModel.CameraNameViewModel.State);
            // The entry from minute 5 comes before the one from minute 1.
            Assert.Equal(new[] { 2, 1 }, new[] { page.ErrorLogsViewModel.ErrorLogs[0].ErrorId, page.ErrorLogsViewModel.ErrorLogs[1].ErrorId });
        }

        // ---------- control board ----------

        [Fact]
        public void Board_ConnectingRefreshesEveryLine()
        {
            var board = new Board { Serial = "", ControlBoardOperatingMode = false, IsLaserActive = true };
            var vm = new ControlBoardStateViewModel(board, new Texts(), new EventAggregator());
            // While disconnected, the lines show disconnected texts: the laser reads inactive even
            // though IsLaserActive is true, and the serial is empty.
            Assert.Equal("en:DisconnectedKey", vm.ConnectedStateViewModel.State);
            Assert.Equal("en:NotConnectedKey", vm.ControlBoardViewModel.State);
            Assert.Equal("en:InactiveKey", vm.LaserStateViewModel.State);
            Assert.Equal(string.Empty, vm.Serialnumber);

            board.Connected = true;
            // Raising only Connected refreshes every line, including those whose own properties
            // were never raised.
            board.Raise("Connected");

            Assert.True(vm.ConnectedStateViewModel.StateEnabled);
            Assert.Equal("en:BootloaderModeKey", vm.ControlBoardViewModel.State);
            Assert.Equal("en:ActiveKey", vm.LaserStateViewModel.State);
            // An empty serial reads as not programmed once the board is connected.
            Assert.Equal("en:SerialNotProgrammedKey", vm.Serialnumber);
        }

        [Theory]
        [InlineData(PridanexTrayPositionType.Center, "TrayInCenterKey", true)]
        [InlineData(PridanexTrayPositionType.LeftTrayInCenter, "LeftTrayUnderPipetteKey", true)]
        [InlineData(PridanexTrayPositionType.RightTrayInCenter, "RightTrayUnderPipetteKey", true)]
        [InlineData(PridanexTrayPositionType.Undefined, "UndefinedPositionKey", false)]
        public void Board_TrayPositions(PridanexTrayPositionType position, string key, bool enabled)
        {
            var board = new Board { Connected = true };
            var vm = new ControlBoardStateViewModel(board, new Texts(), new EventAggregator());
            board.TrayPosition = position;
            board.Raise("TrayPosition");
            // StateKey holds the bare key, while State holds the localized text.
            Assert.Equal(key, vm.TrayTableStateViewModel.StateKey);
            // Only the undefined position turns the line off.
            Assert.Equal(enabled, vm.TrayTableStateViewModel.StateEnabled);
        }

        [Theory]
        [InlineData(PridanexVisionBoxPositionType.ActivePosition, "ActivePositionKey", true)]
        [InlineData(PridanexVisionBoxPositionType.InactivePosition, "InactivePositionKey", true)]
        [InlineData(PridanexVisionBoxPositionType.Undefined, "UndefinedPositionKey", false)]
        public void Board_VisionBoxPositions(PridanexVisionBoxPositionType position, string key, bool enabled)
        {
            var board = new Board { Connected = true };
            var vm = new ControlBoardStateViewModel(board, new Texts(), new EventAggregator());
            board.VisionBoxPosition = position;
            board.Raise("VisionBoxPosition");
            Assert.Equal(key, vm.VisionBoxStateViewModel.StateKey);
            Assert.Equal(enabled, vm.VisionBoxStateViewModel.StateEnabled);
        }

        [Fact]
        public void Board_ValuesAreFormattedWithTheCachedUnitTexts()
        {
            var board = new Board { Connected = true };
            var vm = new ControlBoardStateViewModel(board, new Texts(), new EventAggregator());

            board.Tc1SensorTemperature = 250f;
            board.Raise("Tc1SensorTemperature");
            // Two decimals, a space, then the unit text.
            Assert.Equal("250.00 en:CedegreeCelsiusKey", vm.Tc1SensorStateViewModel.State);

            // the thermocouple range is open: 400 is out of range
            board.Tc1SensorTemperature = 400f;
            board.Raise("Tc1SensorTemperature");
            Assert.Equal("en:NotAvailableKey", vm.Tc1SensorStateViewModel.State);
            // An out-of-range value also disables the line.
            Assert.False(vm.Tc1SensorStateViewModel.StateEnabled);

            // an exceeded limit wins over the level
            board.ForceSensorLevel = ForceSensorState.Soft;
            board.ForceSensorValue = 350;
            board.Raise("ForceSensorLevel");
            // The line is built as level text, a colon, the value and the unit text, with no space
            // before the unit.
            Assert.Equal("en:SoftKey: 350en:mNKey", vm.ForceSensorStateViewModel.State);
            board.ForceSensorLimitExceeded = true;
            // Raising the value alone rebuilds the line from the level, the value and the limit
            // flag together.
            board.Raise("ForceSensorValue");
            Assert.Equal("en:ExceededKey: 350en:mNKey", vm.ForceSensorStateViewModel.State);
        }

        [Fact]
        public void Board_LanguageChangeRelabelsItemsAndReloadsUnitTexts()
        {
            var texts = new Texts();
            var aggregator = new EventAggregator();
            var board = new Board { Connected = true, IsLedGreenActive = true, LedGreenBrightness = 40 };
            var vm = new ControlBoardStateViewModel(board, texts, aggregator);

            texts.Language = "de";
            // The view model relabels itself on this event. It does not need a property raise.
            aggregator.Publish(new PridanexApplicationLanguageChangedEvent());

            Assert.Equal("de:LaserKey", vm.LaserStateViewModel.StateName);
            Assert.Equal("de:InactiveKey", vm.LaserStateViewModel.State);
            board.Raise("LedGreenBrightness");
            // The unit text cached before the switch was replaced, so the next refresh uses the
            // German unit. There is no space before the unit.
            Assert.Equal("40de:PercentageKey", vm.VisionBoxGreenLedStateItemViewModel.State);
        }

        // ---------- motion control ----------

        [Fact]
        public void Motion_VersionsShownOnlyWhileConnected()
        {
            var motion = new Motion { Connected = true, IsReferenced = true, VersionMainController = new Version(1, 0), VersionXmosController = new Version(2, 0) };
            var vm = new MotionControlStateViewModel(new Texts(), motion, new EventAggregator());
            // Version(2, 0) prints as "2.0".
            Assert.Equal("2.0", vm.FirmwareVersionXmosController);
            Assert.Equal("en:ReferencedKey", vm.IsReferencedStateViewModel.State);

            motion.IsPipetteMotorActive = true;
            motion.Raise("IsPipetteMotorActive");
            // Pipette activity is shown by an icon name rather than a text.
            Assert.Equal("PipetteMovementIcon", vm.PipetteMovementStateViewModel.IconName);

            motion.Connected = false;
            motion.IsReferenced = false;
            // A single Connected raise also refreshes the referenced line, which reads the already
            // lowered flag.
            motion.Raise("Connected");
            Assert.Equal(string.Empty, vm.FirmwareVersionMainController);
            Assert.Equal("en:DisconnectedKey", vm.ConnectedStateViewModel.State);
            Assert.Equal("en:NotReferencedKey", vm.IsReferencedStateViewModel.State);
        }

        // ---------- image processing ----------

        [Fact]
        public void Camera_ValuesClearedOnDisconnectButNameStays()
        {
            var camera = new Camera { CameraName = "VB", CameraConnected = true, DeviceExposure = 12, DeviceFrameRate = 25 };
            var vm = new ImageProcessingAdapterViewModel(camera, new Texts(), new EventAggregator());
            // The exposure double 12 is shown without decimals, followed by the unit text.
            Assert.Equal("12 en:MillisecondsKey", vm.ExposureStateViewModel.State);
            Assert.Equal("25 en:FramesPerSecondKey", vm.FrameRateTargetViewModel.State);

            camera.DeviceExposure = 20;
            camera.Raise(nameof(IPridanexCamera.DeviceExposure));
            Assert.Equal("20 en:MillisecondsKey", vm.ExposureStateViewModel.State);

            camera.CameraConnected = false;
            camera.Raise(nameof(IPridanexCamera.CameraConnected));
            // Losing the camera clears the value lines but keeps the name. Only the icon shows it
            // is inactive.
            Assert.Equal(string.Empty, vm.ExposureStateViewModel.State);
            Assert.Equal(string.Empty, vm.FrameRateTargetViewModel.State);
            Assert.Equal("VB", vm.CameraNameViewModel.State);
            Assert.Equal("CameraInactiveIcon", vm.CameraNameViewModel.IconName);
        }

        // ---------- error logs ----------

        [Fact]
        public void ErrorLogs_ReloadedWhenTheManagerPublishesAnUpdate()
        {
            var aggregator = new EventAggregator();
            var errors = new ErrorManager();
            var vm = new ErrorLogsViewModel(aggregator, new Texts(), errors);
            // The fake starts with an empty bag, so the list starts empty.
            Assert.Empty(vm.ErrorLogs);

            // the manager replaces its bag, then publishes
            errors.ErrorsToShow = new ConcurrentBag<IPridanexErrorLogEntity> { Error(7, 3) };
            aggregator.Publish(new UpdateErrorListEvent());

            // Exactly the one entry from the new bag remains.
            Assert.Equal(7, Assert.Single(vm.ErrorLogs).ErrorId);
        }
    }
}
