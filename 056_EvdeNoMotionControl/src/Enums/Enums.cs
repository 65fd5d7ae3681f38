/*
 * Declares the integer-backed enumerations used across the motion-control code: axis identifiers,
 * motor command and parameter codes, outcome codes for positioning and manual driving, named
 * positions, and selectors for control, limit-switch, positioning, stop and function-input modes.
 * It holds no logic, so the explicit numeric values are what matter: any code that stores, sends
 * or casts these values depends on them staying fixed. Several enums put their undefined member at
 * -1 rather than 0, which changes what an unassigned field holds.
 */
namespace EvdeNo.MotionControl.Enums
{
    /// <summary>
    /// Undefined is 0, so a field of this type that is never assigned reads as Undefined rather
    /// than as one of the real modes.
    /// </summary>
    public enum ControlModeType
    {
        Undefined = 0,
        Pacing = 1,
        StepLossEvaluation = 2,
        ClosedLoop = 3,
        SteplessRun = 4
    }

    /// <summary>
    /// EnUndefined is -1, so default(EnGoToPosition) and any unassigned field of this type hold
    /// EnProcessStopped (0), not EnUndefined; code that needs an unset marker must assign
    /// EnUndefined explicitly.
    /// </summary>
    public enum EnGoToPosition
    {
        EnUndefined = -1,
        EnProcessStopped = 0,
        EnPosReachedByAcknowledge = 1,
        EnTimeoutGone = 2,
        EnNozzlePressed = 3,
        EnNotValidPosition = 4,
        EnNoPosChangesRequired = 5,
        EnSystemBlocked = 6,
        EnDelegateIsNull = 7,
        EnDelegateOk = 8,
        EnPositioningError = 9,
        EnPosInProgress = 10,
        EnJavaError = 11,
        EnPlacerNozzleHangs = 12,
        EnLimitStop = 13,
        EnNotAllCommandsParseable = 14,
        EnBoardTooSmall = 15,
        PositioningNotAllowed = 16,
        CheckingPosition = 17
    }

    /// <summary>
    /// As with EnGoToPosition, EnUndefined is -1, so the default value of this type is
    /// EnSystemBlocked (0), not EnUndefined.
    /// </summary>
    public enum EnManualDriveState
    {
        EnUndefined = -1,
        EnSystemBlocked = 0,
        EnXYDrivingDisabledBySoftSafetyMode = 1,
        EnManualDrivingEnabled = 2,
        EnXYDrivingDisabledByEndSwitch = 3,
    }

    /// <summary>
    /// Values run from 0x00 to 0x03 without gaps, so casting an int in that range always yields a
    /// named axis; any other int still casts but matches no member.
    /// </summary>
    public enum EnMotor
    {
        EnMotorX = 0x00,
        EnMotorY = 0x01,
        EnMotorZ = 0x02,
        EnMotorPhi = 0x03
    }

    /// <summary>
    /// Values run without gaps from 0 to 0x25. Literals such as 08 and 09 are plain decimal in C#,
    /// which has no octal literals, so they equal 8 and 9 and the sequence continues unbroken into
    /// the hex literals.
    /// </summary>
    public enum EnMotorCommand
    {
        Current = 00,
        HoldUpCurrent = 01,
        DriveStepAngle = 02,
        TypeLimitSwitch = 03,
        InversPolarity = 04,
        MinFrequency = 05,
        MaxFrequency = 06,
        LimitSwitchProperty = 07,
        MicroSteps = 08,
        AccelerateRamp = 09,
        BreakRamp = 0x0A,
        MotorModus = 0x0B,
        Direction = 0x0C,
        Start = 0x0D,
        SetPosition = 0x0E,
        ReadPosition = 0x0F,
        Unknown = 0x10,
        MotorResponse = 0x11,
        Stop = 0x12,
        SendStatus = 0x13,
        WriteDrivingSet = 0x14,
        ReadDrivingSet = 0x15,
        LoadFromEEprom = 0x16,
        ReversalOffset = 0x17,
        Repetition = 0x18,
        Interrupt = 0x19,
        Sequence = 0x1A,
        StartJavaScript = 0x1B,
        SetOutput = 0x1C,
        ResetPosition = 0x1D,
        GetVersion = 0x1E,
        GetStatus = 0x1F,
        LoadJavaPrg = 0x20,
        /// <summary>
        /// From here on, members take no explicit value, so each is one more than the previous:
        /// ReadAddress is 0x21, SetID 0x22, PolePairs 0x23, InitBoard 0x24 and InputB 0x25.
        /// Inserting a member above this point shifts all of them.
        /// </summary>
        ReadAddress,
        SetID,
        PolePairs,
        InitBoard,
        InputB
    }

    /// <summary>
    /// Many member names match EnMotorCommand but their values differ: MicroSteps is 0x0D here and
    /// 8 there. A plain integer cast between the two enums therefore changes the meaning, so
    /// casting EnMotorParameter.MicroSteps (13) to EnMotorCommand yields Start; only a mapping by
    /// name keeps the meaning.
    /// </summary>
    public enum EnMotorParameter
    {
        Current = 00,
        HoldUpCurrent = 01,
        DriveStepAngle = 02,
        TypeLimitSwitch = 03,
        InversPolarity = 04,
        DirectionToLimitSwitch = 05,
        FrequencyToLimitSwitch = 06,
        DefaultMinFrequency = 07,
        DefaultMaxFrequency = 08,
        ReducedMaxFrequency = 09,
        DefaultAccelerateRamp = 0x0A,
        DefaultBreakRamp = 0x0B,
        LimitSwitchProperty = 0x0C,
        MicroSteps = 0x0D,
        SingleStep = 0x0E,
        ReversalOffset = 0x0F,
        Repetition = 0x10,
        Interrupt = 0x11,
        StepsOverrun = 0x12,
        Gradient = 0x13,
        WriteDrivingSet = 0x14,
        PolePairs = 0x15,
        InitBoard = 0x16,
        /// <summary>
        /// Implicitly 0x17, one above InitBoard, whereas InputB in EnMotorCommand is 0x25.
        /// </summary>
        InputB
    }

    /// <summary>
    /// Values run contiguously from 0 to 127 with no gaps or duplicates, so every int in that range
    /// maps to exactly one member. Inserting or reordering members changes the number behind every
    /// later name.
    /// </summary>
    public enum EnPositions
    {
        DevicePosition = 0,
        TestPosition = 1,
        PickerDevicePosition = 2,
        CalibrationStartPositionX = 3,
        CalibrationStopPositionX = 4,
        CalibrationStartPositionY = 5,
        CalibrationStopPositionY = 6,
        ReferencePosition = 7,
        TargetPosition = 8,
        LimitXLeft = 9,
        LimitXRight = 10,
        LimitYLeft = 11,
        LimitYRight = 12,
        LimitZLeft = 13,
        LimitZRight = 14,
        ImageToMotorCalibrationStart = 15,
        ImageToMotorCalibrationEnd = 16,
        PickerTransportPieceZ = 17,
        LaserPosition = 18,
        HeatingPosition = 19,
        CameraPosition = 20,
        ClipboardPosition = 21,
        ParkingPosition = 22,
        DippAndPrintPosition = 23,
        PickerPosition = 24,
        SwitchOffPosition = 25,
        SlowerZSpeed = 26,
        ChangePlacementNozzle = 27,
        InitHeatingHead = 28,
        PositionSubstrateTransport = 29,
        PositionWasteTray = 30,
        ScaleEstimationStart = 31,
        ScaleEstimationStop = 32,
        Transfer = 33,
        actual = 34,
        FocusSet = 35,
        Imaging1PositionFiducial1 = 36,
        Imaging1PositionFiducial2 = 37,
        FixPositionPickerToPickerPositionTransfer = 38,
        POSITION_16 = 39,
        POSITION_15 = 40,
        Reference1 = 41,
        POSITION_02 = 42,
        HEAD = 43,
        TRACK = 44,
        HEAD_X = 45,
        HEAD_Y = 46,
        PARK_NEST = 47,
        SUBSTRATE_OFFSET = 48,
        OFFSET_SUBSTRATE = 49,
        OFFSET_TARGET = 50,
        PARK_HEAD = 51,
        GlassCenter = 52,
        Position7 = 53,
        Position8 = 54,
        Position1 = 55,
        Position14 = 56,
        Position15 = 57,
        HeatingbarCleanPosition = 58,
        FiducialCameraPos = 59,
        PlateDipBodyPos = 60,
        PlaterPos = 61,
        PlateStartReverseZPos = 62,
        Up3D = 63,
        ComponentMove = 64,
        ComponentMoveZLimit = 65,
        PickerSensor = 66,
        GlasPlate = 67,
        Picker = 68,
        PICKERPLACERSAFETY = 69,
        PRINTPOSITION = 70,
        PICKERHIGH = 71,
        LIFTERMIN = 72,
        GLASSBOTTOMTOP = 73,
        OBJECTIVE = 74,
        UPCAMBOTTOMPOSITION = 75,
        TargetDSL = 76,
        DSL = 77,
        CenterOfIris = 78,
        UpLiftReleaseCuringForce = 79,
        UpLiftCuringForce = 80,
        Nozzle = 81,
        BottomCameraFovMitte = 82,
        BottomCameraFovMitte2 = 83,
        IdleMiddle = 84,
        HR600Substrat = 85,
        ReferenceCompPre = 86,
        ResetPos_Picker = 87,
        PlacerZFar = 88,
        WaferZFix = 89,
        Placer0 = 90,
        GlassPositioning = 91,
        PlacerPlatform = 92,
        PlacerLocalSearchPos = 93,
        HEATING_HEAD_DOWN = 94,
        Max_Z = 95,
        Table_Top_Z = 96,
        CHIP_TO_PICK = 97,
        PipetteTableOffset = 98,
        PICKER_ROTATION_AXIS = 99,
        PositionReferenceHead = 100,
        PositionTarget = 101,
        PositionReference = 102,
        PositionCamera = 103,
        PositionSnapX = 104,
        PositionSnapY = 105,
        PositionRotate1 = 106,
        PositionRotate2 = 107,
        PositionRotate3 = 108,
        PositionBackwards = 109,
        PositionToLeft = 110,
        PositionToRight = 111,
        PositionFoward = 112,
        PositionWaferEdge = 113,
        PositionWaferOnDbPlate = 114,
        PositionWaferOnDbPlateAfter = 115,
        PositionWaferOnDbPlateFoward = 116,
        PositionWaferOnDbPlateBackwards = 117,
        PositionWaferOnDbPlateToRight = 118,
        PositionWaferOnDbPlateToLeft = 119,
        PositionLaser = 120,
        PositionPicker = 121,
        PositionHeatingHead = 122,
        PositionPipette = 123,
        PositionPark = 124,
        PositionService = 125,
        PositionCount = 126,
        ccStopTarget = 127,
    }

    /// <summary>
    /// EnStatusFault is 0, so an unassigned status reads as a fault rather than as OK.
    /// </summary>
    public enum EnStatus
    {
        EnStatusFault = 00,     //Statuscodes
        EnStatusOk = 01,
    }

    /// <summary>
    /// As in the control, limit-switch, positioning and stop mode enums, Undefined is 0, so a
    /// default value never looks like a configured choice.
    /// </summary>
    public enum FunctionInputType
    {
        Undefined = 0,
        Deactivated = 1,
        UserDefined = 2,
        ErrorReset = 3,
        ExternalReferencSwitch = 4,
    }

    public enum LimitSwitchModeType
    {
        Undefined = 0,
        SimpleStop = 1,
        ReverseRelieve = 2,
        Relieve = 3
    }

    public enum PositioningModeType
    {
        Undefined = 0,
        Relative = 1,
        Absolute = 2,
        Reference = 3,
        Revolution = 4
    }

    public enum StopModeType
    {
        Undefined = 0,
        QuickStop = 1,
        BrakeRamp = 2,
        EmergencyStop = 3
    }
}
