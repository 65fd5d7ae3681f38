namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    using System.ComponentModel;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;

    /// <summary>
    /// The <see cref="IPridanexSystemBoardState"/> interface definition with the members and properties modelling the state of checks for machine.
    /// </summary>
    public interface IPridanexSystemBoardState : INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the bottom heater controller is in the right operating mode to check the temperature. (Only this mode allow the software to check the value.)
        /// </summary>
        bool BottomHeaterBoardOperatingMode { get; }

        /// <summary>
        /// Gets the actual value of the bottom heater center PWM.
        /// </summary>
        int BottomHeaterCenterOutputValue { get; }

        /// <summary>
        /// Gets the actual value of the bottom heater left PWM.
        /// </summary>
        int BottomHeaterLeftOutputValue { get; }

        /// <summary>
        /// Gets the actual value of the bottom heater right PWM.
        /// </summary>
        int BottomHeaterRightOutputValue { get; }

        /// <summary>
        /// Gets a value indicating whether the state of the cancel button to check if it is pressed.
        /// </summary>
        bool ButtonCancelState { get; }

        /// <summary>
        /// Gets a value indicating whether the  state of the magnet button is to check if it is pressed.
        /// </summary>
        bool ButtonMagnetState { get; }

        /// <summary>
        /// Gets a value indicating whether the state of the next button to check if it is pressed.
        /// </summary>
        bool ButtonNextState { get; }

        /// <summary>
        /// Gets the <see cref="ObjectLensType"/> of the camera.
        /// </summary>
        ObjectLensType CameraLens { get; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="IPridanexSystemBoardState"/>  has actual data from the conncted board.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Gets a value indicating whether the control board is in the right operating mode to check the temperature of heating head and the pressure sensor. (Only this mode allow the software to check the value.) .
        /// </summary>
        bool ControlBoardOperatingMode { get; }

        /// <summary>
        /// Gets the type of the connected device.
        /// </summary>
        PridanexReworkDeviceType DeviceType { get; }

        /// <summary>
        /// Gets the value of the fan rotation between 0-300
        /// </summary>
        int FanRotation { get; }

        /// <summary>
        /// Gets the firmware version of the connected power board.
        /// </summary>
        string FirmwareVersionPowerBoard { get; }

        /// <summary>
        /// Gets the firmware version of the connected satellite handle board.
        /// </summary>
        string FirmwareVersionSatelliteHandle { get; }

        /// <summary>
        /// Gets the firmware version of the connected satellite heating head board.
        /// </summary>
        string FirmwareVersionSatelliteHeatingHead { get; }

        /// <summary>
        /// Gets the firmware version of the connected system board.
        /// </summary>
        string FirmwareVersionSystemBoard { get; }

        /// <summary>
        /// Gets the actual value of the force sensor.
        /// </summary>
        int ForceSensorValue { get; }

        /// <summary>
        /// Gets a value indicating whether the level config settings is fine to check the pressure.
        /// This state save the state of the last measure to avoid unneccessary waiting.
        /// </summary>
        ForceSensorState ForceSensorLevel { get; }
        
        /// <summary>
        /// Gets a value indicating whether the force sensor limit is exceeded. The limit itself is
        /// not exposed by this interface, so callers should read this flag rather than compare
        /// ForceSensorValue against a threshold of their own. ForceSensorLevel only keeps the
        /// result of the last measure to avoid waiting, so it says nothing about whether the limit
        /// is exceeded now. Like the other board readings, this value holds data from the board
        /// only while Connected is true.
        /// </summary>
        bool ForceSensorLimitExceeded { get; }

        /// <summary>
        /// Gets a value indicating whether the heating head controller is in the right operating mode to check the temperature. (Only this mode allow the software to check the value.)
        /// </summary>
        bool HeatingHeadBoardOperatingMode { get; }

        /// <summary>
        /// Gets a value indicating whether the holding groups magnet is active.
        /// </summary>
        bool HeatingHeadMotorEnabled { get; }

        /// <summary>
        /// Gets the actual value of the hot air heating PWM.
        /// </summary>
        int HotAirOutputValue { get; }

        /// <summary>
        /// Gets the actual value of the IR emitter PWM.
        /// </summary>
        int IrEmitterOutputValue { get; }

        /// <summary>
        /// Gets the temperature of the sensor for checking the IR emitter.
        /// </summary>
        float IrSensorTemperature { get; }

        /// <summary>
        /// Gets the temperature of the on board sensor of the heating head.
        /// </summary>
        float OnBoardHeaterHeadTemperature { get; }

        /// <summary>
        /// Gets the temperature of the on board sensor of the bottom heater.
        /// </summary>
        float OnBoardBottomHeaterTemperature { get; }

        /// <summary>
        /// Gets a value indicating whether the power-supply for the cooling process is active.
        /// </summary>
        bool IsCoolerActive { get; }

        /// <summary>
        /// Gets a value indicating whether the power-supply for the heating fan for the heating head connection is switched on.
        /// </summary>
        bool IsFanHeatingHeadActive { get; }

        /// <summary>
        /// Gets a value indicating whether the holding magnet power-supply is active.
        /// </summary>
        bool IsHoldingMagnetActive { get; }

        /// <summary>
        /// Gets a value indicating whether the laser is off or online.
        /// </summary>
        bool IsLaserActive { get; }

        /// <summary>
        /// Gets a value indicating whether the standby mode power-supply is active.
        /// </summary>
        bool IsStandbyActive { get; }

        /// <summary>
        /// Gets a value indicating whether the green LED of the control buttons power-supply is active.
        /// </summary>
        bool IsLedGreenActive { get; }

        /// <summary>
        /// Gets a value indicating whether the red LED of the control buttons power-supply is active.
        /// </summary>
        bool IsLedRedActive { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the setting of the smoke extraction arm.
        /// </summary>
        bool IsSmokeExtractionActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the smoke extraction is physical connected.
        /// Only if connected the state can be changed.
        /// </summary>
        bool IsSmokeExtractionConnected { get; set; }

        /// <summary>
        /// Gets a value indicating whether the rework station is in simulation mode or not.
        /// The simulation mode shows if the control board is offline but the solder cycle should be tested.
        /// </summary>
        bool IsSolderSimulationMode { get; }

        /// <summary>
        /// Gets a value indicating whether the vacuum generator power-supply is active.
        /// </summary>
        bool IsVacuumActive { get; }

        /// <summary>
        /// Gets a value indicating whether the vacuum valves power-supply is closed.
        /// </summary>
        bool IsVacuumValveClosed { get; }

        /// <summary>
        /// Gets the brightness value of the greens LEDs of the power-button and the control buttons.
        /// </summary>
        int LedGreenBrightness { get; }

        /// <summary>
        /// Gets the brightness value of the red LEDs of the power-button and the control buttons.
        /// </summary>
        int LedRedBrightness { get; }

        /// <summary>
        /// Gets a value indicating whether the shown pipette status can operate with.
        /// </summary>
        bool PipetteMotorEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the power is connected and the board is in the right operating mode to check the values. (Only this mode allow the software to check the value.)
        /// </summary>
        bool PowerBoardOperatingMode { get; }

        /// <summary>
        /// Gets the brightness of the RPC light
        /// </summary>
        int RpcCameraBrightness { get; }

        /// <summary>
        /// Gets the serial number from the connected system board.
        /// </summary>
        string Serial { get; }

        /// <summary>
        /// Gets the temperature of the T/C 1 connection.
        /// </summary>
        float Tc1SensorTemperature { get; }

        /// <summary>
        /// Gets the temperature of the T/C 2 connection.
        /// </summary>
        float Tc2SensorTemperature { get; }

        /// <summary>
        /// Gets the temperature of the T/C 3 connection.
        /// </summary>
        float Tc3SensorTemperature { get; }

        /// <summary>
        /// Gets the type of <see cref="PridanexTrayPositionType"/> to indicate the tray position.
        /// </summary>
        PridanexTrayPositionType TrayPosition { get; }

        /// <summary>
        /// Gets the actual vacuum value from the vacuum sensor.
        /// </summary>
        int VacuumValue { get; }

        /// <summary>
        /// Gets the type of <see cref="PridanexVisionBoxPositionType"/>.
        /// </summary>
        PridanexVisionBoxPositionType VisionBoxPosition { get; }
        #endregion
    }
}
