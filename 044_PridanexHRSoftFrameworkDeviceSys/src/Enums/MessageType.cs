namespace Pridanex.HRSoft.Framework.Device.SystemControl.Enums {
    /// <summary>
    /// HRJet Routing Addresses
    /// </summary>
    public enum MessageType : ushort {
        /// <summary>
        /// Members are register addresses: each value is cast to ushort and stored in
        /// RegisterAddress, as GetBoardIdMessage does for BoardId.
        /// </summary>
        BoardMode = 0xC000,  //int8 
        /// <summary>
        /// IDN
        /// </summary>
        BoardId = 0x18, //guid / 24

        /// <summary>
        /// Reading and writing the same item can use different addresses, as with 0x400 here and
        /// 0x4A98 below. Pick the member that matches the function code.
        /// </summary>
        ActorWrite = 0x400,     //UInt8 + UInt8
        ActorRead = 0x4A98,     //UInt8 + Byte[55]
        /// <summary>
        /// Two addresses past ActorRead (0x4A98 + 2).
        /// </summary>
        Actor2Read = 0x4A9A,    //
        /// <summary>
        /// Command: 19088  State | Positions of Four Switches
        /// Payload Length: 1 "Switch Values"
        /// </summary>
        SwitchesRead = 0x4A90, //UInt8

        ForceSensorState = 0x4B60, //UInt8

        /// <summary>
        /// ErrorManager Communication
        /// </summary>
        DeviceSerial = 0x278, //String

        /// Force Sensor messages

        ForceSensorLimitReached = 0x4B81, //UInt8

        ForceSensorValue = 0x4B7D, //Float

        OnBoardTemperature = 0x4B40, //Float

        FumeExtractionActive = 0x0418, //Uint8

        FumeExtractionConnected = 0x0419, //Uint8

        /// <summary>
        /// Solder property
        /// </summary>
        SolderProfileId = 0x4C10, //UInt8, for heating zone 0
        SolderProfileData = 0x4C20, //Float

        /// <summary>
        /// Solder Execution
        /// </summary>
        SolderStep = 0x4CF0, //UInt8+UInt8
        SolderTimeStamp = 0x4D20, //UInt8+UInt32

        /// <summary>
        /// Vacuum messages
        /// </summary>
        VacuumValue = 0x2100,   //Int16

        FanRotation = 0x4248, //UInt32

        /// <summary>
        /// Error message handling
        /// </summary>
        Error = 0x100, // UInt8 for Error, UInt8

        /// <summary>
        /// Error messages
        /// </summary>
        ErrorMemory = 0xC200, //UInt8

        ErrorInitialStatus = 0x110,     //UInt8 for Data

        /// <summary>
        /// Heater messages
        ///
        /// Message Type defined reference: temperatures 8512, offset 1091
        ///
        /// Remark: The heater control unit uses 0.1 °C as internal value unit.
        ///         HRJet uses [°C] as value unit for the “Temperatures” and “Temperature offset” messages.
        /// </summary>
        HeatersOutput = 0x4D00, //Byte + LittleEndian16323(receipt)

        /// <summary>
        /// The read and write PWM addresses differ (0x4240 vs 0x300), so they cannot be derived
        /// from each other.
        /// </summary>
        PwmPowerRead = 0x4240, //Byte + UInt16(receipt)

        PwmPowerWrite = 0x300, // UInt8 + UInt16
        /// <summary>
        /// Soldering executed called from leader
        /// </summary>
        StartSoldering = 0x4C00,    //UInt8

        /// <summary>
        /// Soldering executed called by leader process
        /// </summary>
        StopSoldering = 0x4C05,     //UInt8

        FirmwareUpdate = 0x7F00, //Byte

        ResetBoard = 0x180, //UInt8

        #region Button LED control

        /// <summary>
        /// Sets the color for one or more LEDs of a ButtonLED. If colorHandling is 
        /// Immediate, the colors are directly set to the specific LED(s).
        /// If colorHandling is delayed, the directly set colors are pushed to a status stack before changing it to
        /// </summary>
        /// <remarks>
        /// Dynamic value 1: LED id of the specific ButtonLED, 
        /// Dynamic value 2: Color handling(immediate or delayed),
        /// 
        /// Dynamic value 3-5: First Color(RGB Value),
        /// 
        /// Dynamic value 6: Specifies which of the LEDs the first color is pushed to,
        /// Dynamic value 7-9: Second Color(RGB Value),
        /// 
        /// Dynamic value 10: Specifies which of the LEDs the second color is pushed to, 
        /// Dynamic value 11-13: Third Color(RGB Value),
        /// 
        /// Dynamic value 14: Specifies which of the LEDs the third color is pushed to,
        /// Dynamic value 15-17: Fourth Color(RGB Value),
        /// 
        /// Dynamic value 18: Specifies which of the LEDs the third color is pushed to
        /// </remarks>
        ButtonLed = 0x410,  //SDK Attribute = 13+2, we only need 3 (payload attribute: LED-ID + Color + Color Handling )

        #endregion Button LED control

        PixelShiftValuesWrite = 0x430, //Byte[14]

        /// <summary>
        /// Each read address is its write address plus 0x10: 0x430 to 0x440, 0x431 to 0x441, 0x432
        /// to 0x442.
        /// </summary>
        PixelShiftValuesRead = 0x440, //Byte[14]

        /// <summary>
        /// Special task for HLM motors
        /// </summary>
        MotorVisionBoxPosition = 0xC410,     //UINT16 
        /// <summary>
        /// Motor position registers are spaced 0x0A apart: 0xC410, 0xC41A, 0xC424.
        /// </summary>
        MotorNullPosition = 0xC41A,     //UInt8
        MotorTrayPosition = 0xC424,     //UInt16

        /// <summary>
        /// Cooler messages
        /// </summary>
        Cooler = 0x310, //UInt8 

        /// <summary>
        /// Force-Sensor messages
        /// </summary>
        ForceSensorOffset = 0x4B71, //Float

        /// <summary>
        /// The force sensor float registers lie 4 apart (0x4B71, 0x4B75, 0x4B79, 0x4B7D), one
        /// 4-byte float each, so a new address between them would overlap.
        /// </summary>
        ForceSensorThreshold = 0x4B75, //Float

        ForceSensorHysteresis = 0x4B79, //Float

        /// <summary>
        /// Motor Movement Messages
        /// </summary>
        DeviceSetupHeatingHeadMotorPositionsWrite = 0x431,
        
        DeviceSetupPipetteMotorPositionsWrite = 0x432,

        DeviceSetupHeatingHeadMotorPositionsRead = 0x441,

        DeviceSetupPipetteMotorPositionsRead = 0x442,

        DeviceInternalConnection = 0x460,

        #region Collective Heater messages

        /// <summary>
        /// Used for Heater configuration
        /// </summary>
        HeaterConfig1 = 0x4C40, // Byte[4],

        /// <summary>
        /// Used for Heater set actual temperature
        /// </summary>
        Temperatures = 0x2140, //Float,

        #endregion Collective Heater messages

        ResetGradientError = 0x465, //UInt8

        GradienterrorCounter = 0x46A, //Byte[8]

        /// <summary>
        /// Decimal 1091 is the offset address named in the heater remark above. That remark's split
        /// between 0.1 °C and °C applies here and to Temperatures (8512 = 0x2140).
        /// </summary>
        TemperatureOffset = 0x443, //float


        BottomHeaterStandby = 0x4E00, //boolean
    }
}
