namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// PridanexFirmwareErrorNumber
    /// All error defined in register "Heater_Errors_Notuse_133_156"
    /// </summary>
    public enum PridanexFwErrorNumber
    {
        /// <summary>
        /// -1 cannot collide with any firmware code here, since all of them are zero or positive.
        /// </summary>
        Undefined = -1,

        /// <summary>
        /// Codes 0 to 3 are plain decimal; the remaining codes are grouped by hex range.
        /// </summary>
        CalibrationParameter = 0,
        SystemParameter = 1,
        EventBufferOverflow = 2,          // watchdog has occurred
        PacketBufferOverflow = 3,         // watchdog has occurred

        /// <summary>
        /// 0x10 to 0x1B hold thermocouples A to D with three codes each, in Open, Limit, Reversed
        /// order.
        /// </summary>
        TeAOpen = 0x10,            // thermocouple A open            (not used)
        TeALimit = 0x11,            // thermocouple A temperature limit reached    (not used)
        TeAReversed = 0x12,            // thermocouple A connections reversed  (not used)

        TeBOpen = 0x13,            // thermocouple B open           (not used)
        TeBLimit = 0x14,            // thermocouple B temperature limit reached  (not used)
        TeBReversed = 0x15,            // thermocouple B connections reversed   (not used)

        TeCOpen = 0x16,            // thermocouple C open            (not used)
        TeCLimit = 0x17,            // thermocouple C temperature limit reached   (not used)
        TeCReversed = 0x18,            // thermocouple C connections reversed     (not used)

        TeDOpen = 0x19,            // thermocouple D open           (not used)
        TeDLimit = 0x1A,            // thermocouple D temperature limit reached   (not used)
        TeDReversed = 0x1B,            // thermocouple D connections reversed       (not used)

        VacuumSensor = 0x1C,            // The vacuum sensor is disconnected       (not used)
        ForceSensorValueRangeReached = 0x1D,   // value range exceeded                (not used)
        ForceSensorLevelReached = 0x1E,        // selected level reached                (not used)

        // Output (not possible)
        InfraredSensor = 0x3F,        // wrong IR wire configuration in PRIDANEXDrv.dll

        /// <summary>
        /// One serial I/O code per board: control, top satellite, bottom satellite, then power
        /// board.
        /// </summary>
        SerialInputOutputPc = 0x40,        // SIO Error Control board
        SerialInputOutputSatHk = 0x41,        // SIO Error top satellite board
        SerialInputOutputSatBot = 0x42,        // SIO Error bottom satellite board
        SerialInputOutputPb = 0x43,        // SIO Error power board

        // Lötkopfhalterung nicht vorhanden
        TopHeaterMissing = 0x44,        // No Soldering Head Present or Not Properly Positioned

        // Warmlauf-Fehler
        GradientError = 0x50,

        // Temperaturen Electronik
        BoardTemperature = 0x51,       // Board temperature too high
        /// <summary>
        /// 0x60 to 0x67 hold the hot-board and filament codes; ZeroDetection at 0x66 sits inside
        /// this range.
        /// </summary>
        ControlBoardHeaterPcbHot = 0x60,
        TopHeaterIRFilamentHot = 0x61,
        TopHeaterPcbHot = 0x62,
        BottomHeaterFilamentHot = 0x63,
        BottomHeaterPcbHot = 0x64,
        PowerBoardHeaterPcbHot = 0x65,

        ZeroDetection = 0x66,
        TopHeaterHotAirFilamentHot = 0x67,

        /// <summary>
        /// The 0x20 block is declared after the 0x60s but lies numerically between 0x1E and 0x3F,
        /// so declaration order does not follow value order.
        /// </summary>
        TC1Open = 0x20,            // Sensor TC1 open           (not used)
        TC1Limit = 0x21,            // Sensor TC1 temperature limit reached  (not used)
        TC1Reversed = 0x22,            // Sensor TC1 connections reversed    (not used)

        TC2Open = 0x23,            // Sensor TC2 open           (not used)
        TC2Limit = 0x24,            // Sensor TC2 temperature limit reached  (not used)
        TC2Reversed = 0x25,            // Sensor TC2 connections reversed    (not used)

        TC3Open = 0x26,            // Sensor TC3 open           (not used)
        TC3Limit = 0x27,            // Sensor TC3 temperature limit reached   (not used)
        TC3Reversed = 0x28,            // Sensor TC3 connections reversed    (not used)

        /// <summary>
        /// 0x29 to 0x2B are unassigned; the TC block ends at 0x28.
        /// </summary>
        TopIROpen = 0x2C,          // "Unterkopf Mitte" Sensor IR top open                         (not used)
        TopIRLimit = 0x2D,          // "Unterkopf Mitte" Sensor IR top temperature limit            (not used)
        TopIRReversed = 0x2E,          // "Unterkopf Mitte" Sensor IR top connections reversed         (not used)
                                  
        TopHotAirFilamentSensorOpen = 0x2F,        // "Unterkopf Außen IR" Sensor IR top hot air filament open         (not used)
        TopHotAirFilamentSensorLimit = 0x30,       // "Unterkopf Außen IR" Sensor IR top hot air filament temperature limit         (not used) 
        TopHotAirFilamentSensorReversed = 0x31,    // "Unterkopf Außen IR" Sensor IR top hot air filament connections reversed         (not used)
        TopPreChamberSensorOpen = 0x32,            // "Unterkopf Außen TS1" Sensor IR top pre chamber open          (not used) 
        TopPreChamberSensorLimit = 0x33,           // "Unterkopf Außen TS1" Sensor IR top pre chamber temperature limit             (not used)
        TopPreChamberSensorReversed = 0x34,        // "Unterkopf Außen TS1" Sensor IR top pre chamber connections reversed          (not used)
                                                 
        /// <summary>
        /// C# accepts duplicate enum values without complaint, so check the whole hex map before
        /// adding a code.
        /// </summary>
        BotIRMidOpen = 0x35,       // "Unterkopf Mitte" Sensor IR bottom open         (not used)
        BotIRMidLimit = 0x36,       // "Unterkopf Mitte TS2" Sensor IR bottom temperature limit         (not used)
        BotIRMidReversed = 0x37,       // "Unterkopf Mitte TS2" Sensor IR bottom connections reversed          (not used)
        // Errors rated by the error-info manager, numbered above the 128 firmware status bits
        AutoWaitHeatersNotReadyError = 0x100,
        BoardInterLockCounterTooHigh = 0x101,
        SensorOffsetChangedMessage = 0x102,
        SheduleForNonVolatileExceedsHardMessage = 0x103,
        SheduleForNonVolatileExceedsSoftMessage = 0x104,
        SafeHardLimitsFaultMessage = 0x105,
        SafetySoftWareMessage = 0x106,
        SetValueExeedsAbsoluteMessage = 0x107,
        SetValueExeedsSafMessage = 0x108,
        NTCSignalOutOfRange = 0x109,
        WarningComPollToPridanexControlBoard = 0x10A,
        ErrorComPollToPridanexControlBoard = 0x10B,
        ControlBoardFaultMessage = 0x10C,
        SwitchESDConditionOnMessage = 0x10D,
        SwitchESDConditionOffMessage = 0x10E,
        esdShutdownError = 0x10F,
        OverVoltageMessage = 0x110,
        UnderVoltageMessage = 0x111,
        VoltageRatedMessage = 0x112,
        ControlBoardOverTemperatureMessage = 0x113,
        DipSwitchResetError = 0x114,
        FirmWareResetError = 0x115,
        HardwareFaultOnUartMessage = 0x116,
        FanConnectedMessage = 0x117,
        HUBFailMessage = 0x118,
        ExternSensorFail1Message = 0x119,
        SensorError2Message = 0x11A,
        SensorError3Message = 0x11B,
        ExternSensorFail3Message = 0x11C,
        SensorCommunincationFaultMessage = 0x11D,
        HUBOverLoadMessage = 0x11E,
        OutputSensorErrorInActualTemperatureValue = 0x11F,
        OutputSensorErrorIsOutOfAbsoluteRange = 0x120,
        OutputSensorErrorSuddenChange = 0x121,
        TcBoardSensorErrorInActualTemperatureValue = 0x122,
        TcBoardSensorErrorIsOutOfAbsoluteRange = 0x123,
        TcBoardSensorErrorSuddenChange = 0x124,
        ExtSensorErrorInActualTemperatureValue = 0x125,
        ExtSensorErrorIsOutOfAbsoluteRange = 0x126,
        ExtSensorErrorSuddenChange = 0x127,
        StartupErrorIncorrectNumberOfBoardsDetected = 0x128,
        StartupErrorIncorrectNumberOfPowerBoardsDetected = 0x129,
        StartupErrorIncorrectNumberOfHeatingHeadBoardsDetected = 0x12A,
        StartupErrorIncorrectNumberOfBottomHeaterBoardsDetected = 0x12B,
        StartupErrorIncorrectTypeOfBoardsDetected = 0x12C,
        StartupErrorNoSystemBoardFoundAtAll = 0x12D,
        CommunicationToPowerBoardLost = 0x12E,
        CommunicationToHeatingHeadLost = 0x12F,
        CommunicationToBottomHeaterLost = 0x130,
        OperationModeCannotBeSet = 0x131,
        SystemModeCannotBeSet = 0x132,
        HeaterModeCannotBeSet = 0x133,
    }
}
