using System;
using System.ComponentModel;
using Microsoft.Practices.Prism.Mvvm;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;

namespace Pridanex.HRSoft.HR550.HRSoftControl
{
    // This file contains all internal system states (eg. temperature, vacuum, ...)
    internal sealed class PridanexSystemBoardStateHr550 : BindableBase, IPridanexSystemBoardState, INotifyPropertyChanged
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// Every field starts at its type's default (false, 0, null, enum value 0) except the lens,
        /// which starts as Lens25X33. Bindings show these values until the first update arrives.
        /// </summary>
        private ObjectLensType _activeCameraLens = ObjectLensType.Lens25X33;
        private bool _bottomHeaterBoardOperatingMode;
        private int _bottomHeaterCenterOutputValue;
        private int _bottomHeaterLeftOutputValue;
        private int _bottomHeaterRightOutputValue;
        private bool _buttonCancelState;
        private bool _buttonMagnetState;
        private bool _buttonNextState;
        private bool _connected;
        private bool _controlBoardOperatingMode;
        private int _fanRotation;
        private string _firmwareVersionPowerBoard;
        private string _firmwareVersionSatelliteHandle;
        private string _firmwareVersionSatelliteHeatingHead;
        private string _firmwareVersionSystemBoard;
        private int _forceSensorValue;
        private bool _heatingHeadBoardOperatingMode;
        private bool _heatingHeadMotorEnabled;
        private int _hotAirOutputValue;
        private int _irEmitterOutputValue;
        private float _irSensorTemperature;
        private float _onBoardHeaterHeadTemperature;
        private float _onBoardBottomHeaterTemperature;
        private bool _isCoolerActive;
        private bool _isFanHeatingHeadActive;
        private ForceSensorState _forceSensorLevel;
        private bool _forceSensorLimitExceeded;
        private bool _isHoldingMagnetActive;
        private bool _isLaserActive;
        private bool _isLedGreenActive;
        private bool _isLedRedActive;
        private bool _isSmokeExtractionActive;
        private bool _isSmokeExtractionConnected;
        private bool _isSolderSimulationMode;
        private bool _isVacuumActive;
        private bool _isVacuumValveClosed;
        private int _ledGreenBrightness;
        private int _ledRedBrightness;
        private bool _pipetteMotorEnabled;
        private bool _powerBoardOperatingMode;
        private int _rpcCameraBrightness;
        private string _serial;
        private float _tc1SensorTemperature;
        private float _tc2SensorTemperature;
        private float _tc3SensorTemperature;
        private PridanexTrayPositionType _trayPosition;
        private int _vacuumValue;
        private PridanexVisionBoxPositionType _visionBoxPosition;
        private bool _isStandbyActive;

        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// This state determines the operating mode of the bottom heater board.
        /// The value true indicates if the board is active and ready to use.<br/>
        /// </summary>
        public bool BottomHeaterBoardOperatingMode
        {
            get => _bottomHeaterBoardOperatingMode;
            // There is no early-return guard here. Prism's SetProperty already compares the old
            // and new values with Equals and raises PropertyChanged only on a change, so this
            // setter notifies exactly like the guarded ones below.
            internal set => SetProperty(ref _bottomHeaterBoardOperatingMode, value);
        }

        public int BottomHeaterCenterOutputValue
        {
            get => _bottomHeaterCenterOutputValue;
            internal set
            {
                // The guard only skips the SetProperty call. SetProperty would make the same
                // comparison, so removing the guard changes no notification.
                if (_bottomHeaterCenterOutputValue == value) return;
                SetProperty(ref _bottomHeaterCenterOutputValue, value);
            }
        }

        public int BottomHeaterLeftOutputValue
        {
            get => _bottomHeaterLeftOutputValue;
            internal set
            {
                if (_bottomHeaterLeftOutputValue == value) return;
                SetProperty(ref _bottomHeaterLeftOutputValue, value);
            }
        }

        public int BottomHeaterRightOutputValue
        {
            get => _bottomHeaterRightOutputValue;
            internal set
            {
                if (_bottomHeaterRightOutputValue == value) return;
                SetProperty(ref _bottomHeaterRightOutputValue, value);
            }
        }

        public bool ButtonCancelState
        {
            get => _buttonCancelState;
            internal set
            {
                if (_buttonCancelState == value) return;
                SetProperty(ref _buttonCancelState, value);
            }
        }

        public bool ButtonMagnetState
        {
            get => _buttonMagnetState;
            internal set
            {
                if (_buttonMagnetState == value) return;
                SetProperty(ref _buttonMagnetState, value);
            }
        }

        public bool ButtonNextState
        {
            get => _buttonNextState;
            internal set
            {
                if (_buttonNextState == value) return;
                SetProperty(ref _buttonNextState, value);
            }
        }

        /// <summary>
        /// Gets the current camera lens.
        /// </summary>
        public ObjectLensType CameraLens
        {
            get => _activeCameraLens;
            internal set
            {
                if (_activeCameraLens == value) return;
                SetProperty(ref _activeCameraLens, value);
            }
        }

        /// <summary>
        /// This state determines if the device is connected.<br/>
        /// <br/>
        /// true = the is device connected<br/>
        /// false = the device is not connected
        /// </summary>
        public bool Connected
        {
            get => _connected;
            internal set
            {
                // Listeners see only transitions. Assigning true while the value is already true
                // raises no PropertyChanged, so a repeated assignment cannot be used to force a
                // refresh.
                if (_connected == value) return;
                SetProperty(ref _connected, value);
            }
        }

        /// <summary>
        /// This state determines the operating mode of the control board.
        /// The value true indicates if the board is active and ready to use.<br/>
        /// </summary>
        public bool ControlBoardOperatingMode
        {
            get => _controlBoardOperatingMode;
            internal set => SetProperty(ref _controlBoardOperatingMode, value);
        }

        /// <summary>
        /// This value is fixed for this class. It has no setter and never raises PropertyChanged.
        /// </summary>
        public PridanexReworkDeviceType DeviceType => PridanexReworkDeviceType.HR550;

        public int FanRotation
        {
            get => _fanRotation;
            // Unlike the internal setters on most states here, this setter is public. The same
            // holds for HotAirOutputValue, IrEmitterOutputValue, IsSmokeExtractionActive and
            // IsSmokeExtractionConnected.
            set
            {
                if (_fanRotation == value) return;
                SetProperty(ref _fanRotation, value);
            }
        }

        public string FirmwareVersionPowerBoard
        {
            get => _firmwareVersionPowerBoard;
            internal set
            {
                // Strings compare by value here, so an equal version text or a repeated null is
                // ignored.
                if (_firmwareVersionPowerBoard == value) return;
                SetProperty(ref _firmwareVersionPowerBoard, value);
            }
        }

        /// <summary>
        /// Gets the firmware version of the sattelite handle board.
        /// </summary>
        public string FirmwareVersionSatelliteHandle
        {
            get => _firmwareVersionSatelliteHandle;
            internal set
            {
                if (_firmwareVersionSatelliteHandle == value) return;
                SetProperty(ref _firmwareVersionSatelliteHandle, value);
            }
        }

        /// <summary>
        /// Gets the firmware version of the sattelite heating head board.
        /// </summary>
        public string FirmwareVersionSatelliteHeatingHead
        {
            get => _firmwareVersionSatelliteHeatingHead;
            internal set
            {
                if (_firmwareVersionSatelliteHeatingHead == value) return;
                SetProperty(ref _firmwareVersionSatelliteHeatingHead, value);
            }
        }

        /// <summary>
        /// Gets the current firmware version of the control board.
        /// </summary>
        public string FirmwareVersionSystemBoard
        {
            get => _firmwareVersionSystemBoard;
            internal set
            {
                if (_firmwareVersionSystemBoard == value) return;
                SetProperty(ref _firmwareVersionSystemBoard, value);
            }
        }

        /// <summary>
        /// This raises only its own name. ForceSensorLevel and ForceSensorLimitExceeded are written
        /// separately and nothing here derives them from this value, so the three may disagree
        /// until each has been set.
        /// </summary>
        public int ForceSensorValue
        {
            get => _forceSensorValue;
            internal set => SetProperty(ref _forceSensorValue, value);
        }

        /// <summary>
        /// This state determines the operating mode of the heating head board.
        /// The value true indicates if the board is active and ready to use.<br/>
        /// </summary>
        public bool HeatingHeadBoardOperatingMode
        {
            get => _heatingHeadBoardOperatingMode;
            internal set => SetProperty(ref _heatingHeadBoardOperatingMode, value);
        }

        public bool HeatingHeadMotorEnabled
        {
            get => _heatingHeadMotorEnabled;
            internal set => SetProperty(ref _heatingHeadMotorEnabled, value);
        }

        public int HotAirOutputValue
        {
            get => _hotAirOutputValue;
            set
            {
                if (_hotAirOutputValue == value) return;
                SetProperty(ref _hotAirOutputValue, value);
            }
        }

        public int IrEmitterOutputValue
        {
            get => _irEmitterOutputValue;
            set
            {
                if (_irEmitterOutputValue == value) return;
                SetProperty(ref _irEmitterOutputValue, value);
            }
        }

        public float IrSensorTemperature
        {
            get => _irSensorTemperature;
            // Temperatures have no threshold, unlike VacuumValue. Any change in the float, however
            // small, raises PropertyChanged, and this applies to every temperature property here.
            internal set => SetProperty(ref _irSensorTemperature, value);
        }

        public float OnBoardHeaterHeadTemperature
        {
            get => _onBoardHeaterHeadTemperature;
            internal set => SetProperty(ref _onBoardHeaterHeadTemperature, value);
        }

        public float OnBoardBottomHeaterTemperature
        {
            get => _onBoardBottomHeaterTemperature;
            internal set => SetProperty(ref _onBoardBottomHeaterTemperature, value);
        }

        /// <summary>
        /// This state determines if the cooler is active
        /// </summary>
        public bool IsCoolerActive
        {
            get => _isCoolerActive;
            internal set
            {
                if (_isCoolerActive == value) return;
                SetProperty(ref _isCoolerActive, value);
            }
        }

        /// <summary>
        /// This state determines if the fan heating head active
        /// </summary>
        public bool IsFanHeatingHeadActive
        {
            get => _isFanHeatingHeadActive;
            internal set
            {
                if (_isFanHeatingHeadActive == value) return;
                SetProperty(ref _isFanHeatingHeadActive, value);
            }
        }

        public ForceSensorState ForceSensorLevel
        {
            get => _forceSensorLevel;
            internal set
            {
                if (_forceSensorLevel == value) return;
                SetProperty(ref _forceSensorLevel, value);
            }
        }

        public bool ForceSensorLimitExceeded
        {
            get => _forceSensorLimitExceeded;
            internal set => SetProperty(ref _forceSensorLimitExceeded, value);
        }

        /// <summary>
        /// This state determines if the holding magnet is active
        /// </summary>
        public bool IsHoldingMagnetActive
        {
            get => _isHoldingMagnetActive;
            internal set
            {
                if (_isHoldingMagnetActive == value) return;
                SetProperty(ref _isHoldingMagnetActive, value);
            }
        }

        /// <summary>
        /// This state determines if the laser is switched ON
        /// </summary>
        public bool IsLaserActive
        {
            get => _isLaserActive;
            internal set
            {
                if (_isLaserActive == value) return;
                SetProperty(ref _isLaserActive, value);
            }
        }

        /// <summary>
        /// This state determines if the LED signal tower (green) is switched ON
        /// </summary>
        public bool IsLedGreenActive
        {
            get => _isLedGreenActive;
            internal set
            {
                if (_isLedGreenActive == value) return;
                SetProperty(ref _isLedGreenActive, value);
            }
        }

        public bool IsLedRedActive
        {

            get => _isLedRedActive;
            internal set
            {
                if (_isLedRedActive == value) return;
                SetProperty(ref _isLedRedActive, value);
            }
        }

        public bool IsSmokeExtractionActive
        {
            get => _isSmokeExtractionActive;
            set
            {
                if (_isSmokeExtractionActive == value) return;
                SetProperty(ref _isSmokeExtractionActive, value);
            }
        }

        /// <summary>
        /// Gets the connection state of the smoke extraction device
        /// </summary>
        public bool IsSmokeExtractionConnected
        {
            get => _isSmokeExtractionConnected;
            set
            {
                if (_isSmokeExtractionConnected == value) return;
                SetProperty(ref _isSmokeExtractionConnected, value);
            }
        }

        /// <summary>
        /// This state determines if the system is in solder simulation mode.<br/>
        /// </summary>
        public bool IsSolderSimulationMode
        {
            get => _isSolderSimulationMode;
            internal set
            {
                if (_isSolderSimulationMode == value) return;
                SetProperty(ref _isSolderSimulationMode, value);
            }
        }

        /// <summary>
        /// This state determines the state of the vacuum<br/>
        /// </summary>
        public bool IsVacuumActive
        {
            get => _isVacuumActive;
            // This is independent of VacuumValue, and its threshold does not apply here. Switching
            // the vacuum on notifies at once even while the reading itself is being filtered.
            internal set
            {
                if (_isVacuumActive == value) return;
                SetProperty(ref _isVacuumActive, value);
            }
        }

        public bool IsVacuumValveClosed
        {
            get => _isVacuumValveClosed;
            internal set
            {
                if (_isVacuumValveClosed == value) return;
                SetProperty(ref _isVacuumValveClosed, value);
            }
        }

        public int LedGreenBrightness
        {
            get => _ledGreenBrightness;
            // Brightness is stored independently of IsLedGreenActive, so a brightness can be held
            // while the LED is off.
            internal set
            {
                if (_ledGreenBrightness == value) return;
                SetProperty(ref _ledGreenBrightness, value);
            }
        }

        public int LedRedBrightness
        {
            get => _ledRedBrightness;
            internal set
            {
                if (_ledRedBrightness == value) return;
                SetProperty(ref _ledRedBrightness, value);
            }
        }

        public bool PipetteMotorEnabled
        {
            get => _pipetteMotorEnabled;
            internal set => SetProperty(ref _pipetteMotorEnabled, value);
        }

        /// <summary>
        /// This state determines the operating mode of the power board.
        /// The value true indicates if the board is active and ready to use.<br/>
        /// </summary>
        public bool PowerBoardOperatingMode
        {
            get => _powerBoardOperatingMode;
            internal set => SetProperty(ref _powerBoardOperatingMode, value);
        }

        public int RpcCameraBrightness
        {
            get => _rpcCameraBrightness;
            internal set
            {
                if (_rpcCameraBrightness == value) return;
                SetProperty(ref _rpcCameraBrightness, value);
            }
        }

        public string Serial
        {
            get => _serial;
            internal set => SetProperty(ref _serial, value);
        }

        public float Tc1SensorTemperature
        {
            get => _tc1SensorTemperature;
            internal set => SetProperty(ref _tc1SensorTemperature, value);
        }

        public float Tc2SensorTemperature
        {
            get => _tc2SensorTemperature;
            internal set => SetProperty(ref _tc2SensorTemperature, value);
        }

        public float Tc3SensorTemperature
        {
            get => _tc3SensorTemperature;
            internal set => SetProperty(ref _tc3SensorTemperature, value);
        }

        public PridanexTrayPositionType TrayPosition
        {
            get => _trayPosition;
            internal set
            {
                if (_trayPosition == value) return;
                SetProperty(ref _trayPosition, value);
            }
        }

        public int VacuumValue
        {
            get => _vacuumValue;
            // The change is measured against the stored value, not the previous reading, so slow
            // drift still shows. Starting from 100, readings of 104, 108 and 111 leave 100 in
            // place until 111 (difference 11) is stored. A difference of exactly 10 is stored; 9
            // is not. Because the field starts at 0, readings from -9 to 9 are never shown before
            // the value first moves at least 10 away.
            internal set
            {
                // UI updates only if change is significant to reduce CPU load!
                if (Math.Abs(value - VacuumValue) < 10) return;
                // Filtered readings are dropped, not accumulated, so the shown value can lag the
                // device by up to 9.
                SetProperty(ref _vacuumValue, value);
            }
        }

        /// <summary>
        /// This state determines the position of the vision box.<br/>
        /// <br/>
        /// For exact definition of the different values see PridanexVisionBoxPositionType.
        /// </summary>
        public PridanexVisionBoxPositionType VisionBoxPosition
        {
            get => _visionBoxPosition;
            internal set
            {
                if (_visionBoxPosition == value) return;
                SetProperty(ref _visionBoxPosition, value);
            }
        }

        /// <summary>
        /// This state determines if standby mode active
        /// </summary>
        public bool IsStandbyActive
        {
            get => _isStandbyActive;
            internal set
            {
                if (_isStandbyActive == value) return;
                SetProperty(ref _isStandbyActive, value);
            }
        }
        #endregion
    }
}
