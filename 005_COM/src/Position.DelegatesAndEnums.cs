/*
 * Declares callback signatures and three enums, with no state and no executable code. The
 * delegates fix the parameter lists that handlers for data, position, limit and completion events
 * must match. The enums name motor commands, motor parameters and positions by their integer
 * values.
 */
using PRIDANEX.Profile.Types;

namespace COM
{
    public delegate void DataReceived(string eMsg);

    public delegate void PositionReceived(Position posAck);

    /// <summary>
    /// Takes one value per axis in X, Y, Z order; all three share a type, so the compiler will not
    /// catch swapped arguments.
    /// </summary>
    public delegate void LimitObject(LimitStopAxis limitStopX, LimitStopAxis limitStopY, LimitStopAxis limitStopZ);

    public delegate void FunctionDone();

    public delegate void GotoDevicePositionDone(string eMsg);

    public delegate void PositionChanged(EnMotor motor, int value);

    public delegate void PositionReached(string s);


    /// <summary>
    /// Values are assigned 0 upward in declaration order, so the trailing numbers stay correct only
    /// while no member is inserted, removed or reordered; inserting one shifts every later value by
    /// one.
    /// </summary>
    public enum EnMotorCommand
    {
        Current, //0
        HoldUpCurrent, //1
        DriveStepAngle, //2
        TypeLimitSwitch, //3
        InversPolarity, //4
        MinFrequency, //5
        MaxFrequency, //6
        /// <summary>
        /// LimitSwitchProperty is 7 here but 12 in EnMotorParameter; casting between the two enums
        /// by integer preserves the name only for the first five members and WriteDrivingSet.
        /// </summary>
        LimitSwitchProperty, //7
        MicroSteps, //8
        AccelerateRamp, //9
        BreakRamp, //10
        MotorModus, //11
        Direction, //12
        Start, //13
        SetPosition, //14
        ReadPosition, //15
        Unknown, //16
        MotorResponse, //17
        Stop, //18
        SendStatus, //19
        WriteDrivingSet, //20
        ReadDrivingSet, //21
        LoadFromEEprom, //22
        ReversalOffset, //23
        Repetition, //24
        Interrupt, //25
        Sequence, //26
        StartJavaScript, //27
        SetOutput, //28
        ResetPosition, //29
        GetVersion, // 30
        GetStatus, //31
        LoadJavaPrg, //32
        ReadAddress, //33
        SetID, //34
        PolePairs, //35
        InitBoard, //36
        InputB //37
    }

    /// <summary>
    /// Also numbered implicitly from 0, so the trailing comments hold only while the declaration
    /// order is unchanged.
    /// </summary>
    public enum EnMotorParameter
    {
        Current, //0
        HoldUpCurrent, //1
        DriveStepAngle, //2
        TypeLimitSwitch, //3
        InversPolarity, //4
        DirectionToLimitSwitch, //5
        FrequencyToLimitSwitch, //6
        DefaultMinFrequency, //7
        DefaultMaxFrequency, //8
        ReducedMaxFrequency, //9
        DefaultAccelerateRamp, //10
        DefaultBreakRamp, //11
        LimitSwitchProperty, //12
        MicroSteps, //13
        SingleStep, //14
        ReversalOffset, //15
        Repetition, //16
        Interrupt, //17
        StepsOverrun, //18
        Gradient, //19
        WriteDrivingSet, //20
        PolePairs, //21
        InitBoard, //22
        InputB //23
    }

    /// <summary>
    /// With no explicit values, DevicePosition is 0 and InitHeatingHead is 28, each member one
    /// above the previous.
    /// </summary>
    public enum EnPositions
    {
        DevicePosition,
        TestPosition,
        PickerDevicePosition,
        CalibrationStartPositionX,
        CalibrationStopPositionX,
        CalibrationStartPositionY,
        CalibrationStopPositionY,
        ReferencePosition,
        TargetPosition,
        /// <summary>
        /// The six limits run X, Y, Z with Left before Right, taking values 9 through 14.
        /// </summary>
        LimitXLeft,
        LimitXRight,
        LimitYLeft,
        LimitYRight,
        LimitZLeft,
        LimitZRight,
        ImageToMotorCalibrationStart,
        ImageToMotorCalibrationEnd,
        PickerTransportPieceZ,
        LaserPosition,
        HeatingPosition,
        CameraPosition,
        ClipboardPosition,
        ParkingPosition,
        DippAndPrintPosition,
        PickerPosition,
        SwitchOffPosition,
        SlowerZSpeed,
        ChangePlacementNozzle,
        InitHeatingHead
    }

}
