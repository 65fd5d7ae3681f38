using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using COM.Interfaces;
using GarneVo.Basic;
using PRIDANEX.Profile;
using static PRIDANEX.Profile.Types;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using log4net;
using IMotorConnection = EvdeNo.MotionControl.Interfaces.IMotorConnection;
using DorviTro.Core.Diagnostics;


namespace COM
{
    internal class Com : MotorConnection, ICom
    {
        #region definations and properties

        /// <summary>
        /// Values passed to each motor's Setup call. Setup sends EnSetupOff only for an exact off
        /// request, and otherwise EnNewFWSetupOn or EnSetupOn depending on NewFW.
        /// </summary>
        private enum EnSetup
        {
            EnSetupOff = 0x000000,
            EnSetupOn = 0x040020,
            EnNewFWSetupOn = 0x200400
        };

        /// <summary>
        /// Values passed to MotorX.Service. Service sends EnServiceOff only for an exact off
        /// request and EnServiceOn for any other value.
        /// </summary>
        private enum EnService
        {
            EnServiceOff = 0x000000,
            EnServiceOn = 0x200002
        };

        private static readonly ILog Logger =
           LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lock object for OnCallLimitStopHandling, which holds it while it changes the limit flags
        /// of the three linear axes. It is static, so every Com instance shares the same lock.
        /// </summary>
        private static readonly object PropertyState = new object();

        /// <summary>
        /// Milliseconds used both as the sleep between scan checks in OpenSerialPort and as the
        /// wait limit for InitMotorControlBoard and the helper moves in OnCallReference. With
        /// Timeout(2000) a loop ends on the 21st 100 ms wait, because 21 * 100 = 2100 is the first
        /// product above 2000.
        /// </summary>
        private const int Waitfornextsearch = 2000;

        /// <summary>
        /// Scratch target that GotoPosition refills on every call with the possibly overrun-shifted
        /// coordinates. In correction mode NextPosition refers to this same object, so its values
        /// change again on the next GotoPosition call.
        /// </summary>
        private readonly IPosition _correctPos = new Position(0, 0, 0, 0, 0);

        private readonly PridanexXmlParameter _generalControlParameter;
        private readonly Ini _javaSettings;
        private readonly PridanexXmlParameter _specificControlSettings;
        /// <summary>
        /// Backing field of State. Almost every operation assigns it, and OnCallSendJavaError reads
        /// it to skip error reports while the state is Idle.
        /// </summary>
        internal EnState EnState;
        /// <summary>
        /// Current port settings. GetPortParameter replaces this object with a fresh one read from
        /// the Comport section, and InitComport then overwrites name, baud rate, data bits, stop
        /// bits and handshake for each port it finds.
        /// </summary>
        internal USBtoSerialPort PortUSBtoSerial;
        internal PositionManager PositionManager;
        internal MotorManager MotorManager;
        /// <summary>
        /// Gate against overlapping motion. Positioning, referencing and init set it.
        /// ManualDriveRight/Left, ManualStop, ReferenceSystem, OnGoToPosition and the
        /// HeatingTo/CameraTo moves do nothing while it is set. CleanUpPositioning, InitDone,
        /// MotorStop and the failure paths of ReferenceAxis, GoToLimitSwitch and OnCallReference
        /// clear it.
        /// </summary>
        internal bool SystemBlocked;
        /// <summary>
        /// int.MinValue on every linear axis marks the position as unknown until a reference or an
        /// EnUpdatePosition reply fills it in. OnCallReference and ReferenceAxis put X, Y and Z
        /// back to this value before homing.
        /// </summary>
        private IPosition _actualPosition = new Position(int.MinValue, int.MinValue, int.MinValue, int.MinValue, 15);

        /// <summary>
        /// Extra milliseconds added to the computed driving time before StartCalculateDrivingTime
        /// sets TimeoutGone. LoadMotorParameter may replace it from the General section.
        /// </summary>
        private double _calculatedDrivingOffset = 2000;
        /// <summary>
        /// Tick counter shared by every Timeout loop. Timeout sets it back to 0 when it fires, and
        /// the reference and limit-switch loops also set it to 0 before they start, so a count left
        /// from an earlier wait does not shorten theirs.
        /// </summary>
        private int _cnt;
        private SortedList<int, string> _allComPorts;

        /// <summary>
        /// Result of the last scan reply. OnCallScanDataReceived writes it and OpenSerialPort polls
        /// it.
        /// </summary>
        private EnScan _enScan;
        /// <summary>
        /// Working values of ChangeSpeed, recomputed on every call from the axis's configured
        /// defaultMaxFrequency.
        /// </summary>
        private int _factor;
        /// <summary>
        /// Result shared by all positioning methods. Besides the methods that return it,
        /// PositionIsReached sets it to EnPosReachedByAcknowledge and an X EnSetMotorState reply
        /// stores MotorX.CheckMotorState's result in it, so its value can change while a
        /// GoToPosition loop is waiting.
        /// </summary>
        private EnGoToPosition _gotoPositioningResults;
        private int _maxFrequency;
        /// <summary>
        /// Milliseconds for which MovingXYAxisEnabled keeps XY jogging open on older firmware.
        /// LoadMotorParameter may replace it from movingXYAxisOffset.
        /// </summary>
        private int _movingXYAxisOffset = 30000;

        /// <summary>
        /// Actual minus target for each axis, computed by GotoPosition. A positive value, together
        /// with the correction mode, decides whether the overrun correction applies.
        /// </summary>
        private int _offsetPhi;
        private int _offsetX;
        private int _offsetY;
        private int _offsetZ;
        /// <summary>
        /// Handshake store for the waiting loops. GoToPosition puts the target in Value, and the
        /// loop ends once Compare succeeds after a reply has written Handshake. InitSystem creates
        /// this object, so it must run before any positioning call.
        /// </summary>
        private ParsedPositions _parsedPos;
        /// <summary>
        /// Per-axis change flags, set only by NoPositionChanges: 1 when the axis will move, 0
        /// otherwise. They are set back to 1 after an all-zero result.
        /// </summary>
        private int _phiPosChanges = 1;
        /// <summary>
        /// Jog speed steps for each axis, kept between 1 and 7 by ChangeSpeed. 6 is the start
        /// value, and every jog start or stop sets the axis back to it.
        /// </summary>
        private int _phiticks = 6;

        /// <summary>
        /// Set by PickerSwitchOff and cleared by PickerSwitchOn. GotoPosition refuses X and Y moves
        /// while it is true. The ref overload of GoToPosition, to which callers pass this field,
        /// leaves its wait loop as soon as the field turns true.
        /// </summary>
        internal bool pickerSwitchOff;
        /// <summary>
        /// Axis limit positions from the position file, filled by InitSystem and again by
        /// InitLimits. GotoPosition rejects any target outside them through IsValidPositionAll.
        /// </summary>
        private IPosition _posXLeft;
        private IPosition _posXRight;
        private IPosition _posYLeft;
        private IPosition _posYRight;
        private IPosition _posZLeft;
        private IPosition _posZRight;
        internal bool _shortedSimulationMode;
        /// <summary>
        /// Value that ManualStop returns. It holds the step of the most recently stopped axis,
        /// which is 6 after every stop.
        /// </summary>
        private int _ticks = 6;
        private int _xPosChanges = 1;
        private int _xticks = 6;
        private int _yPosChanges = 1;


        private int _yticks = 6;
        private int _zPosChanges = 1;
        private int _zticks = 6;
        /// <summary>
        /// Set when the limit handler receives ZRight and cleared on ZLeft. While it is set, a Z
        /// jog switches MotorZ's mode before moving.
        /// </summary>
        private bool _manualDriveZKeepSlowSpeed;

        /// <summary>
        /// Taken from MotorManager.Motor[1..4] in InitSystem. Throughout this class, addresses 1 to
        /// 4 map to X, Y, Z and Phi.
        /// </summary>
        public IMotorNanoTec MotorX { get; set; }

        public IMotorNanoTec MotorY { get; set; }

        public IMotorNanoTec MotorZ { get; set; }

        public IMotorNanoTec MotorPhi { get; set; }

        /// <summary>
        /// Only creates the empty parameter and settings holders. Their file names, the managers
        /// and the motors are set later by InitSystem.
        /// </summary>
        public Com()
        {
            _generalControlParameter = new PridanexXmlParameter();
            _specificControlSettings = new PridanexXmlParameter();
            _javaSettings = new Ini();
        }

        /// <summary>
        /// Live position. Replies update its axes in place, so a caller that keeps the returned
        /// reference sees later changes. GetActualPosition returns a copy instead.
        /// </summary>
        public IPosition ActualPosition
        {
            get { return _actualPosition; }
            set { _actualPosition = value; }
        }

        public double CalculatedDrivingOffset
        {
            get { return _calculatedDrivingOffset; }
            set { _calculatedDrivingOffset = value; }
        }

        /// <summary>
        /// Driving-time watchdog flag. CalculateDrivingTime in EnSetToValue mode clears it, the
        /// task started by StartCalculateDrivingTime sets it after the expected time, and
        /// CleanUpPositioning sets it at once.
        /// </summary>
        public bool TimeoutGone { get; set; }

        /// <summary>
        /// Largest expected driving time in ms among the axes commanded in the current move.
        /// </summary>
        public double CalculatedDrivingTime { get; set; }

        public int MovingXYAxisOffset
        {
            get { return _movingXYAxisOffset; }
            set { _movingXYAxisOffset = value; }
        }

        public override bool NewFW { get; set; }

        public override bool SimulationMode { get; set; }

        public override bool StopProcessInProgress { get; set; }

        public string MotorXUserProgramVersion { get; set; }
        public string MotorYUserProgramVersion { get; set; }
        public string MotorZUserProgramVersion { get; set; }
        public bool ManualDrivingIsEnabled { get; set; }
        private bool ExtendedLogging { get; set; }

        /// <summary>
        /// Set by Service. While it is true, X and Y jogging skips the CheckManualDrivingIsSave
        /// check.
        /// </summary>
        public bool ServiceMode { get; set; }


        public ParsedPositions ParsedPos
        {
            get { return _parsedPos; }
        }

        public EnState State
        {
            get
            {
                return EnState;
            }
            set
            {
                EnState = value;
            }
        }
        /// <summary>
        /// Read by CheckManualDrivingIsSave on older firmware. MovingXYAxisEnabled sets it to
        /// enabled, and its timer task later sets it to disabled.
        /// </summary>
        public EnManualDriveState ManualDriveState { get; set; }

        #endregion
        public event DataReceived OnCalibrationDone;
        /// <summary>
        /// Raised by PositionIsReached and NoChangesRequired with the reached position.
        /// </summary>
        public event PositionReceived OnPositionReached;


        /// <summary>
        /// Target of the last GotoPosition call: the requested position for a direct drive, or
        /// _correctPos for a correction drive.
        /// </summary>
        internal IPosition NextPosition;
        /// <summary>
        /// The dispatch flags are switched off first. Then the port is closed, the dispatch threads
        /// are ended and the port object is disposed.
        /// </summary>
        public void Dispose()
        {
            Logger.Debug("Try to dispose.");
            SerialPortToUSB.RcvDispatcher = false;
            SerialPortToUSB.SendDispatcher = false;

            SerialPortToUSB.Close();
            SerialPortToUSB.EndDispatchThreads();
            SerialPortToUSB.Dispose();

            Logger.Debug("Done.");
        }

        /// <summary>
        /// Stops the receive and send dispatchers without closing the port. Within this class, only
        /// InitSystem switches them back on and starts the dispatch threads again.
        /// </summary>
        public void LockSerialPort()
        {
            SerialPortToUSB.RcvDispatcher = false;
            SerialPortToUSB.SendDispatcher = false;
        }

        #region interface implementations

        /// <summary>
        /// Each read builds a new settings object from the Comport section and also replaces
        /// PortUSBtoSerial.
        /// </summary>
        public USBtoSerialPort PortParamater
        {
            get { return GetPortParameter(); }
        }

        /// <summary>
        /// Each read scans the system's port names again and replaces _allComPorts.
        /// </summary>
        public SortedList<int, string> AvailableComPorts
        {
            get { return SearchComport(); }
        }


        #endregion





        #region public methods

        #region ICom implementations
        /// <summary>
        /// Sets the tracked position and the X, Y and Z motor positions to zero. As in
        /// SetActualPosition, Phi is set only on ActualPosition.
        /// </summary>
        public void ResetPositions()
        {
            var pos = new Position(0, 0, 0, 0, 15);
            SetActualPosition(pos);
        }

        /// <summary>
        /// Starts the control unit of one axis and busy-waits until bit 0 of its state byte is set
        /// or Timeout(Waitfornextsearch) runs out after about 2.1 s. The result is a fault if the
        /// motor still reports InProgress afterwards. An address outside 1 to 4 returns the enum's
        /// zero value without touching any motor.
        /// </summary>
        public EnStatus InitMotorControlBoard(int motoraddress)
        {
            var status = new EnStatus();
            switch (motoraddress)
            {
                case 1:
                    MotorX.InitControlUnit();
                    // A state of 0x05 has bit 0 set and ends the wait; 0x04 does not, so the wait
                    // goes on.
                    do { } while (((byte)MotorX.MotorProperties.MotorState.State & 0x01) == 0 && Timeout(Waitfornextsearch));
                    status = MotorX.MotorProperties.MotorState.InProgress
                        ? EnStatus.EnStatusFault
                        : EnStatus.EnStatusOk;
                    break;
                case 2:
                    MotorY.InitControlUnit();
                    do { } while (((byte)MotorY.MotorProperties.MotorState.State & 0x01) == 0 && Timeout(Waitfornextsearch));
                    status = MotorY.MotorProperties.MotorState.InProgress
                        ? EnStatus.EnStatusFault
                        : EnStatus.EnStatusOk;
                    break;
                case 3:
                    MotorZ.InitControlUnit();
                    do { } while (((byte)MotorZ.MotorProperties.MotorState.State & 0x01) == 0 && Timeout(Waitfornextsearch));
                    status = MotorZ.MotorProperties.MotorState.InProgress
                        ? EnStatus.EnStatusFault
                        : EnStatus.EnStatusOk;
                    break;
                case 4:
                    MotorPhi.InitControlUnit();
                    do { } while (((byte)MotorPhi.MotorProperties.MotorState.State & 0x01) == 0 && Timeout(Waitfornextsearch));
                    status = MotorPhi.MotorProperties.MotorState.InProgress
                        ? EnStatus.EnStatusFault
                        : EnStatus.EnStatusOk;
                    break;

            }
            return status;
        }

        /// <summary>
        /// Adjusts the stored transport height PickerTransportPieceZ and writes it back. Mode 0
        /// raises it to the substrate transport height when it is lower and returns 3; if it is
        /// already at least that high, it returns 4. Mode 1 sets it to 1000 below the waste tray
        /// height when it is not below the substrate transport height and returns 2; otherwise it
        /// returns 4. Other modes return -1, and any exception returns 0. Example: transport 500
        /// and substrate 800 in mode 0 give 800 and 3.
        /// </summary>
        public int AdaptTransportPosition(int mode)
        {
            var returnValue = -1;
            try
            {
                switch (mode)
                {
                    case 0:
                        {
                            if (PositionManager.positions[EnPositions.PickerTransportPieceZ].Z <
                                PositionManager.positions[EnPositions.PositionSubstrateTransport].Z)
                            {
                                PositionManager.positions[EnPositions.PickerTransportPieceZ].Z =
                                    PositionManager.positions[EnPositions.PositionSubstrateTransport].Z;
                                PositionManager.WritePosition(EnPositions.PickerTransportPieceZ);
                                returnValue = 3;
                            }
                            else
                            {
                                returnValue = 4;
                            }
                            break;
                        }
                    case 1:
                        {
                            if (PositionManager.positions[EnPositions.PickerTransportPieceZ].Z >=
                                PositionManager.positions[EnPositions.PositionSubstrateTransport].Z)
                            {
                                PositionManager.positions[EnPositions.PickerTransportPieceZ].Z =
                                    PositionManager.positions[EnPositions.PositionWasteTray].Z -
                                    1000;
                                PositionManager.WritePosition(EnPositions.PickerTransportPieceZ);
                                returnValue = 2;
                            }
                            else
                            {
                                returnValue = 4;
                            }
                            break;
                        }
                }
            }
            catch (Exception)
            {
                returnValue = 0;
            }
            return returnValue;
        }


        /// <summary>
        /// Starts a jog on one axis and sets State to EnDriveManual, even for an unknown address.
        /// For X and Y outside service mode, CheckManualDrivingIsSave runs first, and a disabled
        /// result returns before anything moves. In that case the return value is the check's
        /// result; when no check runs (Z, Phi, service mode, unknown address), it is the error
        /// value set at the start. Each jog sets the axis's speed step back to 6.
        /// </summary>
        public EnManualDriveState ManualDriveRight(int motoraddress)
        {
            var returnValue = (EnManualDriveState)EnCallResults.EnError;

            if (SystemBlocked)
            {
                // When system is locked then manual driving is not allowed
                returnValue = EnManualDriveState.EnSystemBlocked;
                return returnValue;
            }


            State = EnState.EnDriveManual;
            switch (motoraddress)
            {
                case 1:
                    if (!ServiceMode)
                    {
                        returnValue = CheckManualDrivingIsSave();
                        switch (returnValue)
                        {
                            case EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode:
                                {
                                    return returnValue;
                                }
                        }
                    }
                    _xticks = 6;
                    MotorX.ManualDriveRight();

                    break;
                case 2:
                    if (!ServiceMode)
                    {
                        returnValue = CheckManualDrivingIsSave();
                        switch (returnValue)
                        {
                            case EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode:
                                {
                                    return returnValue;
                                }
                        }
                    }
                    _yticks = 6;
                    MotorY.ManualDriveRight();

                    break;
                case 3:
                    // When the last Z limit message was ZRight, a right jog first puts MotorZ into
                    // EnManualDriving mode. A ZLeft message clears the flag again.
                    if (_manualDriveZKeepSlowSpeed)
                    {
                        MotorZ.Mode.CurrentMode = States.EnManualDriving;
                    }
                    _zticks = 6;
                    MotorZ.ManualDriveRight();

                    break;
                case 4:
                    _phiticks = 6;
                    MotorPhi.ManualDriveRight();
                    break;
            }
            return returnValue;
        }
        /// <summary>
        /// Mirror of ManualDriveRight with the same blocking, the same safety check and the same
        /// result rules. Only the Z mode switch differs.
        /// </summary>
        public EnManualDriveState ManualDriveLeft(int motoraddress)
        {
            var returnValue = (EnManualDriveState)EnCallResults.EnError;

            if (SystemBlocked)
            {
                // When system is locked then manual driving is not allowed
                returnValue = EnManualDriveState.EnSystemBlocked;
                return returnValue;
            }


            State = EnState.EnDriveManual;
            switch (motoraddress)
            {
                case 1:
                    if (!ServiceMode)
                    {
                        returnValue = CheckManualDrivingIsSave();
                        switch (returnValue)
                        {
                            case EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode:
                                {
                                    return returnValue;
                                }
                        }
                    }
                    _xticks = 6;
                    MotorX.ManualDriveLeft();

                    break;
                case 2:
                    if (!ServiceMode)
                    {
                        returnValue = CheckManualDrivingIsSave();
                        switch (returnValue)
                        {
                            case EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode:
                                {
                                    return returnValue;
                                }
                        }
                    }
                    _yticks = 6;
                    MotorY.ManualDriveLeft();

                    break;
                case 3:
                    // With the ZRight flag set, a left jog puts MotorZ back to EnIdle mode before
                    // moving.
                    if (_manualDriveZKeepSlowSpeed)
                    {
                        MotorZ.Mode.CurrentMode = States.EnIdle;
                    }
                    _zticks = 6;
                    MotorZ.ManualDriveLeft();

                    break;
                case 4:
                    _phiticks = 6;
                    MotorPhi.ManualDriveLeft();
                    break;
            }
            return returnValue;
        }
        /// <summary>
        /// Stops one axis with MotorStop(true) and resets its speed step to 6, which is also the
        /// value returned. While SystemBlocked is set, nothing is stopped, State is left alone and
        /// the last _ticks value comes back unchanged. For an unknown address only State changes.
        /// </summary>
        public int ManualStop(int motoraddress)
        {
            if (!SystemBlocked)
            {
                State = EnState.EnDriveManual;
                switch (motoraddress)
                {
                    case 1:
                        _xticks = 6;
                        MotorX.MotorStop(true);
                        _ticks = _xticks;
                        break;
                    case 2:
                        _yticks = 6;
                        MotorY.MotorStop(true);
                        _ticks = _yticks;
                        break;
                    case 3:
                        _zticks = 6;
                        MotorZ.MotorStop(true);
                        _ticks = _zticks;
                        break;
                    case 4:
                        _phiticks = 6;
                        MotorPhi.MotorStop(true);
                        _ticks = _phiticks;
                        break;
                }
            }

            return _ticks;
        }

        /// <summary>
        /// Stops all four axes with MotorStop(false) and clears SystemBlocked unconditionally.
        /// </summary>
        public void MotorStop()
        {
            State = EnState.EnDriveManual;
            MotorX.MotorStop(false);
            MotorY.MotorStop(false);
            MotorZ.MotorStop(false);
            MotorPhi.MotorStop(false);
            SystemBlocked = false;
        }

        /// <summary>
        /// Reads the version number reported by MotorX and checks it against the value expected for
        /// the current firmware type. A version of "0" skips the check. A mismatch goes to
        /// ExceptionHandling as WrongJavaVersion. Either way the text is returned with a "1."
        /// prefix, so version 14 gives "1.14".
        /// </summary>
        public string GetMotorXUserProgramVersion()
        {
            MotorXUserProgramVersion = MotorX.MotorProperties.MotorState.Version.ToString(CultureInfo.InvariantCulture);
            if (MotorXUserProgramVersion != "0")
            {
                if (NewFW)
                {
                    if (string.Compare(MotorXUserProgramVersion, "50", StringComparison.Ordinal) != 0)
                    {
                        ExceptionHandling.OnCallError(ControlError.WrongJavaVersion, 1, true);
                    }
                }
                else if (string.Compare(MotorXUserProgramVersion, "14", StringComparison.Ordinal) != 0)
                {
                    ExceptionHandling.OnCallError(ControlError.WrongJavaVersion, 1, true);
                }
            }
            return "1." + MotorXUserProgramVersion;
        }

        /// <summary>
        /// Same check as for X, applied to MotorY with the same expected values.
        /// </summary>
        public string GetMotorYUserProgramVersion()
        {
            MotorYUserProgramVersion = MotorY.MotorProperties.MotorState.Version.ToString(CultureInfo.InvariantCulture);
            if (MotorYUserProgramVersion != "0")
            {
                if (NewFW)
                {
                    if (string.Compare(MotorYUserProgramVersion, "50", StringComparison.Ordinal) != 0)
                    {
                        ExceptionHandling.OnCallError(ControlError.WrongJavaVersion, 1, true);
                    }
                }
                else if (string.Compare(MotorYUserProgramVersion, "14", StringComparison.Ordinal) != 0)
                {
                    ExceptionHandling.OnCallError(ControlError.WrongJavaVersion, 1, true);
                }
            }
            return "1." + MotorYUserProgramVersion;
        }

        /// <summary>
        /// Same check for MotorZ, but with older firmware it expects a different value from X and
        /// Y.
        /// </summary>
        public string GetMotorZUserProgramVersion()
        {
            MotorZUserProgramVersion = MotorZ.MotorProperties.MotorState.Version.ToString(CultureInfo.InvariantCulture);
            if (MotorZUserProgramVersion != "0")
            {
                if (NewFW)
                {
                    if (string.Compare(MotorZUserProgramVersion, "50", StringComparison.Ordinal) != 0)
                    {
                        ExceptionHandling.OnCallError(ControlError.WrongJavaVersion, 1, true);
                    }
                }
                else if (string.Compare(MotorZUserProgramVersion, "16", StringComparison.Ordinal) != 0)
                {
                    ExceptionHandling.OnCallError(ControlError.WrongJavaVersion, 1, true);
                }
            }
            return "1." + MotorZUserProgramVersion;
        }
        /// <summary>
        /// Maps addresses 1 to 4 to the axes. Any other id reports MotorDoesNotExist and returns
        /// null, so callers must check the result.
        /// </summary>
        public IMotor GetMotor(int id)
        {
            switch (id)
            {
                case 1:
                    return MotorX;
                case 2:
                    return MotorY;
                case 3:
                    return MotorZ;
                case 4:
                    return MotorPhi;
                default:
                    ExceptionHandling.OnCallError(ControlError.MotorDoesNotExist, 1, true);
                    return null;
            }
        }

        /// <summary>
        /// Sets State, resets the driving time, then lets the chosen motor move by value steps and
        /// keeps the time it returns. The final call uses EnWriteNumberOfWrittenCycles, which falls
        /// into CalculateDrivingTime's default branch and just returns the stored time; an unknown
        /// address returns 0. Nothing waits for the move, and no watchdog is started here.
        /// </summary>
        public double MoveRelative(int motoradress, int value)
        {
            State = EnState.IdleWithLimitSwitchesApproached;
            CalculatedDrivingTime = CalculateDrivingTime(0, EnCalcMode.EnSetToValue, motoradress);

            if (motoradress == 1)
            {
                CalculatedDrivingTime = CalculateDrivingTime(MotorX.MoveRelative(value),
                     EnCalcMode.EnAddTime, motoradress);
            }
            if (motoradress == 2)
            {
                CalculatedDrivingTime = CalculateDrivingTime(MotorY.MoveRelative(value),
                     EnCalcMode.EnAddTime, motoradress);
            }
            if (motoradress == 3)
            {
                CalculatedDrivingTime = CalculateDrivingTime(MotorZ.MoveRelative(value),
                     EnCalcMode.EnAddTime, motoradress);
            }
            if (motoradress == 4)
            {
                CalculatedDrivingTime = CalculateDrivingTime(MotorPhi.MoveRelative(value),
                     EnCalcMode.EnAddTime, motoradress);
            }
            return CalculateDrivingTime(0, EnCalcMode.EnWriteNumberOfWrittenCycles, motoradress);
        }

        /// <summary>
        /// Forwards the direction string to one motor's Sequence. State changes even when the
        /// address matches no axis.
        /// </summary>
        public void SequenceSet(int motoradress, string direction)
        {
            State = EnState.IdleWithLimitSwitchesApproached;
            if (motoradress == 1)
            {
                MotorX.Sequence(direction);
            }
            if (motoradress == 2)
            {
                MotorY.Sequence(direction);
            }
            if (motoradress == 3)
            {
                MotorZ.Sequence(direction);
            }
            if (motoradress == 4)
            {
                MotorPhi.Sequence(direction);
            }
        }

        /// <summary>
        /// Non-blocking entry to GoToFixPosition. InitSystem subscribes GoToFixPosition to
        /// OnGotoFixPosition, so before InitSystem the call returns EnDelegateIsNull. While
        /// SystemBlocked is set it returns EnSystemBlocked. The outcome of the move never reaches
        /// this return value.
        /// </summary>
        public EnGoToPosition OnGoToPosition(EnPositions pos, int mode, int timeout)
        {
            _gotoPositioningResults = (EnGoToPosition)EnCallResults.EnError;

            if (SystemBlocked)
            {
                _gotoPositioningResults = EnGoToPosition.EnSystemBlocked;
            }
            else
            {
                if (OnGotoFixPosition == null)
                {
                    _gotoPositioningResults = EnGoToPosition.EnDelegateIsNull;
                }
                else
                {
                    // GoToFixPosition runs asynchronously, and this call returns
                    // EnDelegateOk without waiting for the result.
                    OnGotoFixPosition.BeginInvoke(pos, mode, timeout, null, null);
                    _gotoPositioningResults = EnGoToPosition.EnDelegateOk;
                }
            }
            return _gotoPositioningResults;
        }

        /// <summary>
        /// Moves to a taught position from PositionManager in up to three ordered partial moves.
        /// ZDirection picks the order, so Z travel and XY travel happen in a set sequence relative
        /// to the transport height. Each step runs only if ErrorHandling.Positioning accepts the
        /// previous result, so the returned value is the result of the last step that ran. The
        /// final step of each branch uses the ref overload, so a picker switch-off can cut it
        /// short. CleanUpPositioning runs after the switch.
        /// </summary>
        public EnGoToPosition GoToFixPosition(EnPositions pos, int mode, int timeout)
        {
            SystemBlocked = true;

            _gotoPositioningResults = (EnGoToPosition)EnCallResults.EnError;

            State = EnState.EnDriveAbsolut;

            ExceptionHandling.OnCallError(ProcessingError.ResetError, ErrorState.ErrorQuitt, false);

            // The taught position object itself is used. Its ValidDirections decide which axes the
            // final move drives.
            var posActualCorrectedSoll = PositionManager.GetPosition(pos);

            //hier startet die eigentliche Bewegung von der aktuellen Pos zur Sollposition.
            // Reihenfolge je nach Bewegungsrichtung

            switch (ZDirection(posActualCorrectedSoll))  // Bewegung inklusive Prüfung und Fehlerbehandlung
            {
                //Anfahren der Position; ... Mit Prüfung
                //Anfahrt Z-Aufwaerts - Kreuzt Position überrprüfung
                case (int)EnZDirection.Up:
                    {
                        // First step: X and Y go to the target while Z and Phi keep their current
                        // values. The full target then moves Z and Phi.
                        var correctedPos = new Position(posActualCorrectedSoll.X, posActualCorrectedSoll.Y, ActualPosition.Z, ActualPosition.Phi, posActualCorrectedSoll.ValidDirections);

                        _gotoPositioningResults = GoToPosition(correctedPos, mode, timeout);
                        if (ErrorHandling.Positioning(_gotoPositioningResults))
                        {
                            _gotoPositioningResults = GoToPosition(posActualCorrectedSoll, mode, timeout, ref pickerSwitchOff);
                            if (ErrorHandling.Positioning(_gotoPositioningResults))
                            {
                                break;
                            }
                        }

                        break;
                    }


                //Anfahrt Z-Abwaerts - Kreuzt keine Bewegung Position
                case (int)EnZDirection.Down:
                    {
                        // Z moves first only when the target has a valid Z that differs from the
                        // current one.
                        if (posActualCorrectedSoll.IsZValid() && (posActualCorrectedSoll.Z != ActualPosition.Z))
                        {
                            Position correctedPos;
                            if (posActualCorrectedSoll.IsXValid() || posActualCorrectedSoll.IsYValid())
                            {
                                // When X or Y will move too, Z goes only to the transport height
                                // first, with mode 0 and only the Z direction valid.
                                correctedPos = new Position(ActualPosition.X, ActualPosition.Y, PositionManager.GetPosition(EnPositions.PickerTransportPieceZ).Z, ActualPosition.Phi, Position.Z_DIRECTION);

                                _gotoPositioningResults = GoToPosition(correctedPos, 0, timeout);
                                if (!ErrorHandling.Positioning(_gotoPositioningResults))
                                {
                                    break;
                                }

                            }
                            else
                            {
                                // For a target without X or Y, Z goes straight to the target
                                // height, and the picker switch can cut this step short.
                                correctedPos = new Position(ActualPosition.X, ActualPosition.Y, posActualCorrectedSoll.Z, ActualPosition.Phi, posActualCorrectedSoll.ValidDirections);

                                _gotoPositioningResults = GoToPosition(correctedPos, mode, timeout, ref pickerSwitchOff);
                                if (!ErrorHandling.Positioning(_gotoPositioningResults))
                                {
                                    break;
                                }
                            }

                        }


                        // ActualPosition is read again here, so this step keeps whatever Z the
                        // previous step reached according to the latest position replies.
                        var correctedPos2 = new Position(posActualCorrectedSoll.X, posActualCorrectedSoll.Y, ActualPosition.Z, ActualPosition.Phi, posActualCorrectedSoll.ValidDirections);

                        _gotoPositioningResults = GoToPosition(correctedPos2, mode, timeout);
                        if (ErrorHandling.Positioning(_gotoPositioningResults))
                        {
                            _gotoPositioningResults = GoToPosition(posActualCorrectedSoll, mode, timeout, ref pickerSwitchOff);
                            if (ErrorHandling.Positioning(_gotoPositioningResults))
                            {
                                break;
                            }
                        }

                        break;
                    }


                //Anfahrt Z-Grund - Kreuzt keine Bewegung Position
                case (int)EnZDirection.Stop:
                    {
                        {
                            // Z alone goes to the transport height. X, Y and Phi are zero, but
                            // they are not flagged as valid directions.
                            var fullPos = new Position(0, 0,
                                PositionManager.GetPosition(EnPositions.PickerTransportPieceZ).Z, 0,
                                Position.Z_DIRECTION);
                            _gotoPositioningResults = GoToPosition(fullPos, 0, timeout);
                            // Z-AchseWirdallein gefahren
                            if (ErrorHandling.Positioning(_gotoPositioningResults))
                            {
                                // Then X and Y go to the target at transport height with Phi
                                // unchanged, followed by the full target.
                                var correctedPos = new Position(posActualCorrectedSoll.X, posActualCorrectedSoll.Y,
                                    PositionManager.GetPosition(EnPositions.PickerTransportPieceZ).Z,
                                    ActualPosition.Phi,
                                    posActualCorrectedSoll.ValidDirections);

                                _gotoPositioningResults = GoToPosition(correctedPos, mode, timeout);
                                if (ErrorHandling.Positioning(_gotoPositioningResults))
                                {
                                    _gotoPositioningResults = GoToPosition(posActualCorrectedSoll, mode, timeout,
                                        ref pickerSwitchOff);
                                    if (ErrorHandling.Positioning(_gotoPositioningResults))
                                    {
                                    }
                                }
                            }

                            // This break ends the switch, so the Start branch below is not
                            // entered.
                            break;
                        }
                    }
                //Anfahrt Z-Grund- Kreuzt Position
                case (int)EnZDirection.Start:
                    {
                        {
                            // Start branch: Z alone goes to the target height first, then X and Y
                            // at that height, then the full target.
                            var fullPos = new Position(0, 0, posActualCorrectedSoll.Z, 0, Position.Z_DIRECTION);
                            _gotoPositioningResults = GoToPosition(fullPos, mode, timeout);
                            if (ErrorHandling.Positioning(_gotoPositioningResults))
                            {
                                // Z-AchseWirdallein gefahren

                                var correctedPos = new Position(posActualCorrectedSoll.X, posActualCorrectedSoll.Y, posActualCorrectedSoll.Z, ActualPosition.Phi, posActualCorrectedSoll.ValidDirections);

                                _gotoPositioningResults = GoToPosition(correctedPos, mode, timeout);
                                if (ErrorHandling.Positioning(_gotoPositioningResults))
                                {
                                    _gotoPositioningResults = GoToPosition(posActualCorrectedSoll, mode, timeout, ref pickerSwitchOff);
                                    if (ErrorHandling.Positioning(_gotoPositioningResults))
                                    {
                                    }
                                }
                            }
                            break;
                        }
                    }
            }
            CleanUpPositioning();
            return _gotoPositioningResults;
        }
        /// <summary>
        /// Moves to any position but drives part of the Z travel in positioning mode at speed 0,
        /// with zLimit marking where that part starts or ends. SlowerZSpeed picks the split. Every
        /// branch that changes the speed puts MotorZ back to EnIdle and speed 1 afterwards, the
        /// speed InitSystem sets. Example with zLimit 5000: target 8000 from 2000 drives to 5000 at
        /// normal speed and the rest at speed 0; target 2000 from 8000 drives to 5000 at speed 0
        /// and the rest at normal speed.
        /// </summary>
        public EnGoToPosition GoToZlimitPosition(IPosition position, int  mode, int zLimit, int timeout)
        {
            SystemBlocked = true;

            _gotoPositioningResults = (EnGoToPosition)EnCallResults.EnError;                   

            State = EnState.EnDriveAbsolut;            
            ExceptionHandling.OnCallError(ProcessingError.ResetError, ErrorState.ErrorQuitt, false);
            
            switch (SlowerZSpeed(position, zLimit))
            {
                // Current Z below zLimit and target above it: X, Y and Z go to zLimit at normal
                // speed, then the rest of Z at speed 0.
                case (int)EnSlowZSpeed.HigherDownToLimit:
                    {
                        var pos = new Position(position.X, position.Y, zLimit, position.Phi, position.ValidDirections);

                        _gotoPositioningResults = GoToPosition(pos, mode, timeout);
                        if (ErrorHandling.Positioning(_gotoPositioningResults))
                        {
                            MotorZ.Mode.CurrentMode = States.EnPositioningMode;
                            MotorZ.SetMotorSpeed(0);
                            _gotoPositioningResults = GoToPosition(position, mode, timeout, ref pickerSwitchOff);
                            ErrorHandling.Positioning(_gotoPositioningResults);
                            MotorZ.Mode.CurrentMode = States.EnIdle;
                            MotorZ.SetMotorSpeed(1);
                        }
                        break;
                    }
                // Current Z between zLimit and the target: X and Y move first with Z kept, then Z
                // goes the whole way at speed 0.
                case (int)EnSlowZSpeed.LowerUpToLimit:
                    {
                        var pos = new Position(position.X, position.Y, ActualPosition.Z, position.Phi, position.ValidDirections);

                        _gotoPositioningResults = GoToPosition(pos, mode, timeout);

                        if (ErrorHandling.Positioning(_gotoPositioningResults))
                        {
                            MotorZ.Mode.CurrentMode = States.EnPositioningMode;
                            MotorZ.SetMotorSpeed(0);
                            _gotoPositioningResults = GoToPosition(position, mode, timeout, ref pickerSwitchOff);
                            ErrorHandling.Positioning(_gotoPositioningResults);
                            MotorZ.Mode.CurrentMode = States.EnIdle;
                            MotorZ.SetMotorSpeed(1);
                        }

                        break;
                    }
                // Target below zLimit and current Z above it: Z alone goes to zLimit at speed 0,
                // then the full target at normal speed. Here the second step runs whatever the
                // first step returned.
                case (int)EnSlowZSpeed.LowerUpToMax:
                    {
                        MotorZ.Mode.CurrentMode = States.EnPositioningMode;
                        MotorZ.SetMotorSpeed(0);
                        var pos = new Position(ActualPosition.X, ActualPosition.Y, zLimit, ActualPosition.Phi, position.ValidDirections);
                            
                         _gotoPositioningResults = GoToPosition(pos, mode, timeout);
                        ErrorHandling.Positioning(_gotoPositioningResults);
                        MotorZ.Mode.CurrentMode = States.EnIdle;
                        MotorZ.SetMotorSpeed(1);

                        _gotoPositioningResults = GoToPosition(position, mode, timeout, ref pickerSwitchOff);
                        if (ErrorHandling.Positioning(_gotoPositioningResults))
                        {
                            break;
                        }
                        break;
                    }
                // Target above zLimit and current Z above the target: X and Y move first with Z
                // kept, then Z goes to the target at speed 0.
                case (int)EnSlowZSpeed.HigherDownToMax:
                    {
                        var pos = new Position(position.X, position.Y, ActualPosition.Z, position.Phi, position.ValidDirections);
                        _gotoPositioningResults = GoToPosition(pos, mode, timeout);
                        if (ErrorHandling.Positioning(_gotoPositioningResults))
                        {
                            MotorZ.Mode.CurrentMode = States.EnPositioningMode;
                            MotorZ.SetMotorSpeed(0);
                            _gotoPositioningResults = GoToPosition(position, mode, timeout, ref pickerSwitchOff);
                            ErrorHandling.Positioning(_gotoPositioningResults);
                            MotorZ.Mode.CurrentMode = States.EnIdle;
                            MotorZ.SetMotorSpeed(1);
                        }

                        break;
                    }
                // All other cases, including a target or current Z equal to zLimit, go straight to
                // the target.
                case (int)EnSlowZSpeed.None:
                    {
                        _gotoPositioningResults = GoToPosition(position, mode, timeout, ref pickerSwitchOff); 
                        ErrorHandling.Positioning(_gotoPositioningResults);
                        break;
                    }
            }
            
            CleanUpPositioning();
            return _gotoPositioningResults;
        }

        /// <summary>
        /// Sends the axis commands for one move and returns without waiting; GoToPosition does the
        /// waiting. A target outside the limit positions gives EnNotValidPosition. Otherwise a
        /// corrected copy is built and compared with the target. If they match, the axes go
        /// straight to the target; if not, they go to the corrected position in EnCorrectionMode.
        /// Only valid axes whose value differs from ActualPosition get a command. Exceptions are
        /// traced, and the current result is returned.
        /// </summary>
        public EnGoToPosition GotoPosition(IPosition pos, int mode)
        {
            try
            {
                _gotoPositioningResults = EnGoToPosition.CheckingPosition;
                State = EnState.EnDriveAbsolut;


                // Driving time starts from zero, and each axis command below can only raise it.
                CalculatedDrivingTime = CalculateDrivingTime(0, EnCalcMode.EnSetToValue, 0);

                if (pos.IsValidPositionAll(_posXLeft, _posXRight, _posYLeft, _posYRight, _posZLeft, _posZRight))
                {
                    // The serial layer gets the target before any axis command is sent.
                    SerialPortToUSB.SetPosition(pos);
                    _correctPos.ValidDirections = pos.ValidDirections;
                    if ((pos.ValidDirections & Position.X_DIRECTION) == Position.X_DIRECTION)
                    {
                        // A positive offset means the axis moves toward smaller values. Only then,
                        // and only in area-corrected mode, is the target shifted by the motor's
                        // StepsOverrun.
                        _offsetX = ActualPosition.X - pos.X;
                        if ((_offsetX > 0) &&
                            (mode == (int)EnPositionMode.EnCorrectionDrive))
                        {
                            _correctPos.X = pos.X + MotorX.Parameter.GetValue(EnMotorParameter.StepsOverrun);
                        }
                        else
                        {
                            _correctPos.X = pos.X;
                        }
                    }

                    if ((pos.ValidDirections & Position.Y_DIRECTION) == Position.Y_DIRECTION)
                    {
                        _offsetY = ActualPosition.Y - pos.Y;
                        if ((_offsetY > 0) && (mode == (int)EnPositionMode.EnCorrectionDrive))
                        {
                            _correctPos.Y = pos.Y - MotorY.Parameter.GetValue(EnMotorParameter.StepsOverrun);
                        }
                        else
                        {
                            _correctPos.Y = pos.Y;
                        }
                    }

                    if ((pos.ValidDirections & Position.Z_DIRECTION) == Position.Z_DIRECTION)
                    {
                        _offsetZ = ActualPosition.Z - pos.Z;
                        if ((_offsetZ > 0) && (mode == (int)EnPositionMode.EnCorrectionDrive))
                        {
                            _correctPos.Z = pos.Z - MotorZ.Parameter.GetValue(EnMotorParameter.StepsOverrun);
                        }
                        else
                        {
                            _correctPos.Z = pos.Z;
                        }
                    }

                    if ((pos.ValidDirections & Position.PHI_DIRECTION) == Position.PHI_DIRECTION)
                    {
                        _offsetPhi = ActualPosition.Phi - pos.Phi;
                        if ((_offsetPhi > 0) && (mode == (int)EnPositionMode.EnCorrectionDrive))
                        {
                            _correctPos.Phi = pos.Phi - MotorPhi.Parameter.GetValue(EnMotorParameter.StepsOverrun);
                        }
                        else
                        {
                            _correctPos.Phi = pos.Phi;
                        }
                    }

                    //Nur verwertbar wenn positionen gueltig sind!
                    if (pos.IsValidAndCompareAll(_correctPos))
                    {
                        NextPosition = pos;
                        if (NextPosition.IsXValid() && (NextPosition.X != ActualPosition.X))
                        {
                            // While the picker switch is off, an X move is refused and the method
                            // returns at once, so the watchdog is not started.
                            if (!pickerSwitchOff)
                            {
                                State = EnState.EnDriveAbsolut;
                                CalculatedDrivingTime =
                                    CalculateDrivingTime(MotorX.MoveAbsolute(NextPosition.X),
                                        EnCalcMode.EnAddTime, MotorX.Parameter.Address);
                                Trace.Write(TraceTypes.Debug, string.Format("Drive motor X"));
                            }
                            else
                            {
                                return EnGoToPosition.PositioningNotAllowed;
                            }
                        }

                        if (NextPosition.IsYValid() && (NextPosition.Y != ActualPosition.Y))
                        {
                            // Same refusal for Y. An X command already sent just above is not
                            // taken back.
                            if (!pickerSwitchOff)
                            {
                                State = EnState.EnDriveAbsolut;
                                CalculatedDrivingTime =
                                    CalculateDrivingTime(MotorY.MoveAbsolute(NextPosition.Y),
                                        EnCalcMode.EnAddTime, MotorY.Parameter.Address);
                                Trace.Write(TraceTypes.Debug, string.Format("Drive motor Y"));
                            }
                            else
                            {
                                return EnGoToPosition.PositioningNotAllowed;
                            }
                        }

                        // Z and Phi have no picker check and are driven even while the switch is
                        // off.
                        if (NextPosition.IsZValid() && (NextPosition.Z != ActualPosition.Z))
                        {
                            State = EnState.EnDriveAbsolut;
                            CalculatedDrivingTime = CalculateDrivingTime(MotorZ.MoveAbsolute(NextPosition.Z),
                                EnCalcMode.EnAddTime, MotorZ.Parameter.Address);
                            Trace.Write(TraceTypes.Debug, string.Format("Drive motor Z"));
                        }

                        if (NextPosition.IsPhiValid() && (NextPosition.Phi != ActualPosition.Phi))
                        {
                           State = EnState.EnDriveAbsolut;
                            CalculatedDrivingTime = CalculateDrivingTime(MotorPhi.MoveAbsolute(NextPosition.Phi),
                                EnCalcMode.EnAddTime, MotorPhi.Parameter.Address);
                            Trace.Write(TraceTypes.Debug, string.Format("Drive motor Phi"));
                        }

                        // The watchdog runs for the largest axis time plus the driving offset.
                        StartCalculateDrivingTime();
                    }
                    else
                    {
                        // Correction drive: the serial layer gets the corrected position, and
                        // NextPosition points to the shared _correctPos object.
                        SerialPortToUSB.SetCorrectionPosition(_correctPos);
                        NextPosition = _correctPos;
                        if (NextPosition.IsXValid() && (NextPosition.X != ActualPosition.X))
                        {
                            if (!pickerSwitchOff)
                            {
                                State = EnState.EnCorrectionMode;
                                CalculatedDrivingTime =
                                    CalculateDrivingTime(MotorX.MoveAbsolute(NextPosition.X),
                                        EnCalcMode.EnAddTime, MotorX.Parameter.Address);
                            }
                            else
                            {
                                return EnGoToPosition.PositioningNotAllowed;
                            }
                        }

                        if (NextPosition.IsYValid() && (NextPosition.Y != ActualPosition.Y))
                        {
                            if (!pickerSwitchOff)
                            {
                                State = EnState.EnCorrectionMode;
                                CalculatedDrivingTime =
                                    CalculateDrivingTime(MotorY.MoveAbsolute(NextPosition.Y),
                                        EnCalcMode.EnAddTime, MotorY.Parameter.Address);
                            }
                            else
                            {
                                return EnGoToPosition.PositioningNotAllowed;
                            }
                        }

                        if (NextPosition.IsZValid() && (NextPosition.Z != ActualPosition.Z))
                        {
                            State = EnState.EnCorrectionMode;
                            CalculatedDrivingTime =
                                CalculateDrivingTime(MotorZ.MoveAbsolute(NextPosition.Z),
                                    EnCalcMode.EnAddTime, MotorZ.Parameter.Address);
                        }

                        if (NextPosition.IsPhiValid() && (NextPosition.Phi != ActualPosition.Phi))
                        {
                            State = EnState.EnCorrectionMode;
                            CalculatedDrivingTime =
                                CalculateDrivingTime(MotorPhi.MoveAbsolute(NextPosition.Phi),
                                    EnCalcMode.EnAddTime, MotorPhi.Parameter.Address);
                        }

                        StartCalculateDrivingTime();
                    }

                    // Nothing would move, so the handshake is set at once. The waiting loop in
                    // GoToPosition then ends immediately, and the result becomes
                    // EnNoPosChangesRequired.
                    if (NoPositionChanges(NextPosition, ActualPosition))
                    {
                        NoChangesRequired(pos);
                        // NoChangesRequired sets no result, so only an unset or error result
                        // becomes EnNoPosChangesRequired. A result written meanwhile by a reply is
                        // kept.
                        if ((_gotoPositioningResults == EnGoToPosition.CheckingPosition) ||
                            ((int) _gotoPositioningResults == (int) EnCallResults.EnError))
                        {
                            _gotoPositioningResults = EnGoToPosition.EnNoPosChangesRequired;
                        }
                    }
                }
                else
                {
                    _gotoPositioningResults = EnGoToPosition.EnNotValidPosition;
                }
            }
            
            catch (Exception ex)
            {
                Trace.Write(TraceTypes.Info, string.Format("Goto position failed: " + ex));
                
            }
            return _gotoPositioningResults;
        }

        /// <summary>
        /// Must run once before any motion call. The motors must exist before their speeds, send
        /// handlers and parameters are set, and the dispatch threads start only after that. File
        /// names are the ini path joined to each file name with a backslash, so dir and file.xml
        /// give dir\file.xml. Any exception is traced and reported as ReadingPositionFailed, and
        /// the remaining steps are not done.
        /// </summary>
        public void InitSystem(string iniPath, string fileNameControlParameter, string fileNameControlSettings,
           string fileNameJavaSettings)
        {
            try
            {
                // InitSerialPort copies SimulationMode and ExtendedLogging as they are at this
                // point. LoadMotorParameter reads their configured values further down and does
                // not pass them to the port object.
                InitSerialPort();
                OnReference += OnCallReference;
                SerialPortToUSB.OnExecuteMotorCommand += OnCallExecuteMotorCommand;
                SerialPortToUSB.OnExecuteMotorFunction += OnCallExecuteMotorFunction;
                SerialPortToUSB.OnSendJavaError += OnCallSendJavaError;
                SerialPortToUSB.OnLimitStopHandling += OnCallLimitStopHandling;
                // This subscription is what OnGoToPosition invokes.
                OnGotoFixPosition += GoToFixPosition;

                _parsedPos = new ParsedPositions();
                // Load files.
                _generalControlParameter.Name = string.Concat(iniPath, @"\", fileNameControlParameter);
                _specificControlSettings.Name = string.Concat(iniPath, @"\", fileNameControlSettings);
                _javaSettings.Name = string.Concat(iniPath, @"\", fileNameJavaSettings);

                // Both managers read from the holders whose file names were just set.
                PositionManager = new PositionManager(_specificControlSettings);
                MotorManager = new MotorManager(_generalControlParameter, _specificControlSettings);


                // Addresses 1 to 4 in MotorManager.Motor become X, Y, Z and Phi.
                MotorX = MotorManager.Motor[1];
                MotorY = MotorManager.Motor[2];
                MotorZ = MotorManager.Motor[3];
                MotorPhi = MotorManager.Motor[4];

                MotorX.SetMotorSpeed(1);    //Setting the driving rate to   standard (Tracking rates)
                MotorY.SetMotorSpeed(1);
                MotorZ.SetMotorSpeed(1);
                MotorPhi.SetMotorSpeed(1);

                // Every motor sends its commands through OnCallSendData, which writes them to the
                // port and logs them.
                MotorX.OnSendData += OnCallSendData;
                MotorY.OnSendData += OnCallSendData;
                MotorZ.OnSendData += OnCallSendData;
                MotorPhi.OnSendData += OnCallSendData;
                LoadMotorParameter();
                SerialPortToUSB.RcvDispatcher = true;
                SerialPortToUSB.SendDispatcher = true;
                SerialPortToUSB.StartDispatchThreads();
                // The limits are cached here for GotoPosition's range check; InitLimits reloads
                // them.
                _posXLeft = PositionManager.GetPosition(EnPositions.LimitXLeft);
                _posXRight = PositionManager.GetPosition(EnPositions.LimitXRight);
                _posYLeft = PositionManager.GetPosition(EnPositions.LimitYLeft);
                _posYRight = PositionManager.GetPosition(EnPositions.LimitYRight);
                _posZLeft = PositionManager.GetPosition(EnPositions.LimitZLeft);
                _posZRight = PositionManager.GetPosition(EnPositions.LimitZRight);
            }
            catch (Exception ex)
            {
                Trace.Write(TraceTypes.Info, string.Format("Reading position failed: " + ex));
                ExceptionHandling.OnCallError(ControlError.ReadingPositionFailed, ErrorState.Error,
                    true);
            }
        }

        /// <summary>
        /// Creates a new port wrapper bound to this instance and copies the current simulation and
        /// logging flags into it.
        /// </summary>
        public void InitSerialPort()
        {
            SerialPortToUSB = new SerialPort(this)
            {
                SimulationMode = SimulationMode,
                ExtendedLoggingMode = ExtendedLogging
            };
        }
        public int GetFillingLevelSendQueue()
        {
            return SerialPortToUSB.FillingLevelSendQueue();
        }

        public int GetFillingLevelRcvQueue()
        {
            return SerialPortToUSB.FillingLevelRcvQueue();
        }

        public IPosition GetPosition(EnPositions pos)
        {
            return PositionManager.GetPosition(pos);
        }
        /// <summary>
        /// Copies the current X, Y, Z and Phi into the taught position and writes it to the
        /// position file. ValidDirections is set from the entry itself, so the stored axis flags
        /// stay as they were.
        /// </summary>
        public void SaveActualPositionAs(EnPositions pos)
        {
            PositionManager.GetPosition(pos).X = ActualPosition.X;
            PositionManager.GetPosition(pos).Y = ActualPosition.Y;
            PositionManager.GetPosition(pos).Z = ActualPosition.Z;
            PositionManager.GetPosition(pos).Phi = ActualPosition.Phi;
            PositionManager.GetPosition(pos).ValidDirections = PositionManager.positions[pos].ValidDirections;
            PositionManager.WritePosition(pos);
        }
        public IPosition GetActualPosition()
        {
            //new position with actual values
            return new Position(0, 0, 0, 0, 0) { X = ActualPosition.X, Y = ActualPosition.Y, Z = ActualPosition.Z, Phi = ActualPosition.Phi, ValidDirections = ActualPosition.ValidDirections };
        }

        /// <summary>
        /// Shifts X and Y by the taught offset between the heating and laser positions. Example:
        /// heating X 12000, laser X 10000 and current X 5000 give target X 7000. The move uses mode
        /// 0, does not wait and ignores the result. It is skipped while SystemBlocked is set.
        /// </summary>
        public void HeatingToLaser()
        {
            if (SystemBlocked)
            {
                return;
            }
            var xDistance = PositionManager.GetPosition(EnPositions.HeatingPosition).X -
                            PositionManager.GetPosition(EnPositions.LaserPosition).X;
            var yDistance = PositionManager.GetPosition(EnPositions.HeatingPosition).Y -
                            PositionManager.GetPosition(EnPositions.LaserPosition).Y;
            var xNewPosition = xDistance + ActualPosition.X;
            var yNewPosition = yDistance + ActualPosition.Y;

            GotoPosition(new Position(xNewPosition, yNewPosition), 0);
        }

        /// <summary>
        /// Same shift, using the offset from the camera position to the laser position.
        /// </summary>
        public void CameraToLaser()
        {
            if (SystemBlocked)
            {
                return;
            }
            var xDistance = PositionManager.GetPosition(EnPositions.CameraPosition).X -
                            PositionManager.GetPosition(EnPositions.LaserPosition).X;
            var yDistance = PositionManager.GetPosition(EnPositions.CameraPosition).Y -
                            PositionManager.GetPosition(EnPositions.LaserPosition).Y;
            var xNewPosition = xDistance + ActualPosition.X;
            var yNewPosition = yDistance + ActualPosition.Y;

            GotoPosition(new Position(xNewPosition, yNewPosition), 0);
        }

        /// <summary>
        /// Same shift, using the offset from the heating position to the picker position.
        /// </summary>
        public void HeatingToPicker()
        {
            if (SystemBlocked)
            {
                return;
            }
            var xDistance = PositionManager.GetPosition(EnPositions.HeatingPosition).X -
                            PositionManager.GetPosition(EnPositions.PickerPosition).X;
            var yDistance = PositionManager.GetPosition(EnPositions.HeatingPosition).Y -
                            PositionManager.GetPosition(EnPositions.PickerPosition).Y;
            var xNewPosition = xDistance + ActualPosition.X;
            var yNewPosition = yDistance + ActualPosition.Y;

            GotoPosition(new Position(xNewPosition, yNewPosition), 0);
        }

        /// <summary>
        /// Same shift, using the offset from the heating position to the camera position.
        /// </summary>
        public void HeatingToCamera()
        {
            if (SystemBlocked)
            {
                return;
            }
            var xDistance = PositionManager.GetPosition(EnPositions.HeatingPosition).X -
                            PositionManager.GetPosition(EnPositions.CameraPosition).X;
            var yDistance = PositionManager.GetPosition(EnPositions.HeatingPosition).Y -
                            PositionManager.GetPosition(EnPositions.CameraPosition).Y;
            var xNewPosition = xDistance + ActualPosition.X;
            var yNewPosition = yDistance + ActualPosition.Y;

            GotoPosition(new Position(xNewPosition, yNewPosition), 0);
        }

        /// <summary>
        /// Write errors are traced and not passed on to the caller.
        /// </summary>
        public void Write(char[] buff, int offset, int count)
        {
            try
            {
                SerialPortToUSB.Write(buff, offset, count);
            }
            catch (Exception)
            {
                Trace.Write(TraceTypes.Info, string.Format("Cannot write data to serial port"));
            }
        }

        /// <summary>
        /// Only MotorX is asked for its version. State becomes DisableXYOffset first.
        /// </summary>
        public void InfoVersion()
        {
            State = EnState.DisableXYOffset;
            MotorX.GetVersion();
        }

        /// <summary>
        /// Releases the limits of X, Y and Z first. It then sends the off value for an exact off
        /// request, or for anything else one of the two on values, chosen by NewFW. Phi is left
        /// untouched.
        /// </summary>
        public void Setup(int setup)
        {
            MotorX.ReleaseLimits();
            MotorY.ReleaseLimits();
            MotorZ.ReleaseLimits();
           
            if (setup == (int)EnSetup.EnSetupOff)
            {
                MotorX.Setup((int)EnSetup.EnSetupOff);
                MotorY.Setup((int)EnSetup.EnSetupOff);
                MotorZ.Setup((int)EnSetup.EnSetupOff);
            }
            else
            {
                if (NewFW)
                {
                    MotorX.Setup((int)EnSetup.EnNewFWSetupOn);
                    MotorY.Setup((int)EnSetup.EnNewFWSetupOn);
                    MotorZ.Setup((int)EnSetup.EnNewFWSetupOn);
                }
                else
                {
                    MotorX.Setup((int)EnSetup.EnSetupOn);
                    MotorY.Setup((int)EnSetup.EnSetupOn);
                    MotorZ.Setup((int)EnSetup.EnSetupOn);
                }
            }
        }

        /// <summary>
        /// ServiceMode follows the value sent, so X and Y jogging skips the safety check while
        /// service is on.
        /// </summary>
        public void Service(int service)
        {
            if (service == (int)EnService.EnServiceOff)
            {
                MotorX.Service((int)EnService.EnServiceOff);
                ServiceMode = false;
            }
            else
            {
                MotorX.Service((int)EnService.EnServiceOn);
                ServiceMode = true;
            }
        }

        /// <summary>
        /// Reloads the six limit positions, including the cache GotoPosition checks, and sends each
        /// axis its own coordinate of the left and right limit. Phi gets no limits.
        /// </summary>
        public void InitLimits()
        {
            State = EnState.EnInit;
            SystemBlocked = true;

            _posXLeft = GetPosition(EnPositions.LimitXLeft);
            _posXRight = GetPosition(EnPositions.LimitXRight);
            _posYLeft = GetPosition(EnPositions.LimitYLeft);
            _posYRight = GetPosition(EnPositions.LimitYRight);
            _posZLeft = GetPosition(EnPositions.LimitZLeft);
            _posZRight = GetPosition(EnPositions.LimitZRight);

            MotorX.InitLimits(_posXLeft.X, _posXRight.X);
            MotorY.InitLimits(_posYLeft.Y, _posYRight.Y);
            MotorZ.InitLimits(_posZLeft.Z, _posZRight.Z);

            // After a 3 s wait, InitLimitsDone lifts the block regardless of how setting the limits went.
            ThreadUtil.WaitParallel(3000);

            InitDone((int)EnFunctionCommand.InitLimitsDone);
        }

        /// <summary>
        /// Loads the motor programs for the current firmware type, then initializes X, Y, Z and Phi
        /// in turn. There are 3 s pauses after X, after Y and after the Z/Phi pair, then a final 5
        /// s wait, so the caller is held for about 14 s. Phi always gets false for initJava. The
        /// program files depend on NewFW, which OnCallScanDataReceived sets during InitComport.
        /// </summary>
        public void InitMotors(bool initJava)
        {
            State = EnState.EnInit;
            SystemBlocked = true;

            LoadJavaParameter();

            // SystemBlocked stays set until Phi reports start/stop OK, which leads to InitMotor4End.
            InitDone((int)EnFunctionCommand.JavaUpdateMotor);

            if (MotorX != null)
            {
                MotorX.Init(NewFW, initJava);
            }
            ThreadUtil.WaitParallel(3000);

            if (MotorY != null)
            {
                MotorY.Init(NewFW, initJava);
            }
            ThreadUtil.WaitParallel(3000);

            if (MotorZ != null)
            {
                MotorZ.Init(NewFW, initJava);
            }

            if (MotorPhi != null)
            {
                MotorPhi.Init(NewFW, false);
            }

            ThreadUtil.WaitParallel(3000);

            // InitMotor1Start only shows the X-done message.
            InitDone((int)EnFunctionCommand.InitMotor1Start);


            ThreadUtil.WaitParallel(5000);
        }
        /// <summary>
        /// Asks X, Y and Z to load their programs; Phi is not included.
        /// </summary>
        public void InitJavaPrg()
        {
            State = EnState.EnInit;
            MotorX.InitJavaPrg();
            MotorY.InitJavaPrg();
            MotorZ.InitJavaPrg();
        }
        /// <summary>
        /// Each call starts a new timer task, so an earlier task can close the window before a
        /// later one expires.
        /// </summary>
        public EnManualDriveState MovingXYAxisEnabled()
        {
            // This returns EnManualDrivingEnabled at once. After MovingXYAxisOffset ms (30000 by
            // default) a background task turns the state to EnXYDrivingDisabledBySoftSafetyMode,
            // which closes the jog window for old firmware.
            ManualDriveState = EnManualDriveState.EnManualDrivingEnabled;

            var task = Task<string>.Factory.StartNew(callDuration =>
            {
                Thread.Sleep((int)callDuration);
                return string.Format("Duration time was {0}.", callDuration.ToString());
            }, MovingXYAxisOffset);

            // Attach a continuation task that executes when the first task completes. 
            task.ContinueWith(ant =>
            {
                Console.WriteLine(ant.Result);
                ManualDriveState = EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode;
            });

            return ManualDriveState; ;
        }

        /// <summary>
        /// Outside simulation, tries every port it finds with 115200 baud, 8 data bits, one stop
        /// bit and no handshake, opens it and runs the controller check in OpenSerialPort. An
        /// exception while opening or checking stops the search. In simulation it only subscribes
        /// the scan handler. It ends by marking PortUSBtoSerial as open.
        /// </summary>
        public void InitComport()
        {
            State = EnState.Idle;
            _allComPorts = SearchComport();
            if (!SimulationMode)
            {
                foreach (var curPort in _allComPorts)
                {
                    // The settings object is created from the file once and reused for every later
                    // port.
                    if (PortUSBtoSerial == null)
                    {
                        PortUSBtoSerial = GetPortParameter();
                    }
                    // Only the port name changes from pass to pass. The other settings are fixed
                    // values here, not the ones loaded from the file.
                    PortUSBtoSerial.PortName = curPort.Value;
                    PortUSBtoSerial.BaudRate = 115200;
                    PortUSBtoSerial.DataBits = 8;
                    PortUSBtoSerial.StopBits = StopBits.One;
                    PortUSBtoSerial.Handshake = (Handshake.None).ToString();
                    try
                    {
                        // If OpenPort throws because the port cannot be opened, the catch below
                        // ends the search.
                        OpenPort(PortUSBtoSerial);
                        PortUSBtoSerial.isPortOpen = true;
                        OpenSerialPort();
                    }
                    catch (Exception)
                    {
                        Trace.Write(TraceTypes.Info, string.Format("Cannot open serial port"));
                        break;
                    }
                }
            }
            else
            {
                OnScanPorts += OnCallScanDataReceived;
            }
            PortUSBtoSerial.isPortOpen = true;
        }

        /// <summary>
        /// Runs OnCallReference asynchronously through the OnReference event that InitSystem
        /// subscribes. It returns at once, and does nothing while SystemBlocked is set.
        /// </summary>
        public void ReferenceSystem()
        {

            if (SystemBlocked) { return; }
            if (OnReference != null) { OnReference.BeginInvoke(null, null); }

        }

        /// <summary>
        /// Homes a single axis (1 X, 2 Y, 3 Z), but first clears the state byte of all four motors
        /// and marks X, Y and Z as unknown. It waits for bit 0 of that axis's state for about 5 s
        /// on Z or 50 s on X and Y. It returns true only when SetDirection accepted the direction
        /// and no linear axis is still InProgress afterwards. On success SystemBlocked stays set;
        /// on failure it is cleared.
        /// </summary>
        public bool ReferenceAxis(int motoraddress, int direction)
        {
            var executionOk = false;
            State = EnState.EnReference;
            ExceptionHandling.OnCallError(ProcessingError.ResetError, ErrorState.ErrorQuitt, false);
            SystemBlocked = true;
            // Clearing the state bytes means the bit-0 wait below can only end on a value set
            // after the reference command.
            MotorX.MotorProperties.MotorState.State = 0;
            MotorY.MotorProperties.MotorState.State = 0;
            MotorZ.MotorProperties.MotorState.State = 0;
            MotorPhi.MotorProperties.MotorState.State = 0;
            ActualPosition.X = int.MinValue;
            ActualPosition.Y = int.MinValue;
            ActualPosition.Z = int.MinValue;
            switch (motoraddress)
            {
                case 3:
                    {
                        if (MotorZ.SetDirection(direction))
                        {
                            executionOk = true;
                            MotorZ.ReferenceExternal();
                            Trace.Write(TraceTypes.Debug, string.Format("Motor Z in progress before: [{0}] ",
                                MotorZ.MotorProperties.MotorState.InProgress));
                            _cnt = 0;
                            do { } while (((byte)MotorZ.MotorProperties.MotorState.State & 0x01) == 0 && Timeout(5000));
                        }
                    }
                    break;
                case 1:
                    {
                        if (MotorX.SetDirection(direction))
                        {
                            executionOk = true;
                            MotorX.ReferenceExternal();
                            Trace.Write(TraceTypes.Debug, string.Format("Motor X in progress before: [{0}] ",
                                MotorX.MotorProperties.MotorState.InProgress));
                            _cnt = 0;
                            do { } while
                                (((byte)MotorX.MotorProperties.MotorState.State & 0x01) == 0 && Timeout(50000));
                        }
                    }
                    break;
                case 2:
                    {
                        if (MotorY.SetDirection(direction))
                        {
                            executionOk = true;
                            MotorY.ReferenceExternal();
                            Trace.Write(TraceTypes.Debug, string.Format("Motor Y in progress before: [{0}] ",
                                MotorY.MotorProperties.MotorState.InProgress));
                            _cnt = 0;
                            do {
                            } while (((byte)MotorY.MotorProperties.MotorState.State & 0x01) == 0 && Timeout(50000));
                        }
                    }
                    break;
            }
            // Only the linear axes are checked; Phi is ignored. Positions are read back only for
            // motors with ControlByMotorDrivingTime.
            if (!MotorX.MotorProperties.MotorState.InProgress && !MotorY.MotorProperties.MotorState.InProgress && !MotorZ.MotorProperties.MotorState.InProgress)
            {
                Trace.Write(TraceTypes.Debug, string.Format("Reference done"));
                if (MotorX.ControlByMotorDrivingTime)
                {
                    MotorX.RequestReadPosition();
                }
                if (MotorY.ControlByMotorDrivingTime)
                {
                    MotorY.RequestReadPosition();
                }
                if (MotorZ.ControlByMotorDrivingTime)
                {
                    MotorZ.RequestReadPosition();
                }
            }
            else
            {
                Trace.Write(TraceTypes.Info, string.Format("Reference not done"));
                SystemBlocked = false;
                executionOk = false;
            }

            return executionOk;
        }

        /// <summary>
        /// Drives one axis to a limit switch with polling on, and waits until bit 0 and bit 2 of
        /// the state byte are both set, or for about 5 s on Z and 50 s on X and Y. When the state
        /// then equals exactly 0x04, the axis position is reset and read back. It returns false on
        /// every path. SystemBlocked is cleared only when some linear axis is still InProgress.
        /// </summary>
        public bool GoToLimitSwitch(int motoraddress, int direction)
        {
            State = EnState.EnDriveAbsolut;
            ExceptionHandling.OnCallError(ProcessingError.ResetError, ErrorState.ErrorQuitt, false);
            SystemBlocked = true;
            switch (motoraddress)
            {
                case 3:
                    {
                        MotorZ.GoToLimitSwitch(direction);
                        MotorZ.StartPolling();
                        Trace.Write(TraceTypes.Debug, string.Format("Motor Z in progress before: [{0}] ",
                            MotorZ.MotorProperties.MotorState.InProgress));
                        _cnt = 0;
                        // A state of 0x05 ends the wait. 0x01 or 0x04 alone keep it going until
                        // the timeout.
                        do { } while ((((byte)MotorZ.MotorProperties.MotorState.State & 0x01) == 0 ||
                                      ((byte)MotorZ.MotorProperties.MotorState.State & 0x04) != 0x04) && Timeout(5000));
                        // Polling stops before the final state is judged.
                        MotorZ.StopPolling();
                        if (MotorZ.MotorProperties.MotorState.State == 0x04)
                        {
                            MotorZ.ResetPosition();
                            MotorZ.RequestReadPosition();
                        }
                    }

                    break;
                case 1:
                    {
                        MotorX.GoToLimitSwitch(direction);
                        MotorX.StartPolling();
                        Trace.Write(TraceTypes.Debug, string.Format("Motor X in progress before: [{0}] ",
                            MotorX.MotorProperties.MotorState.InProgress));
                        _cnt = 0;
                        do { } while ((((byte)MotorX.MotorProperties.MotorState.State & 0x01) == 0 ||
                                      (((byte)MotorX.MotorProperties.MotorState.State & 0x04) != 0x04)) &&
                                      Timeout(50000));
                        MotorX.StopPolling();
                        if (MotorX.MotorProperties.MotorState.State == 0x04)
                        {
                            MotorX.ResetPosition();
                            MotorX.RequestReadPosition();
                        }
                    }

                    break;
                case 2:
                    {
                        MotorY.GoToLimitSwitch(direction);
                        MotorY.StartPolling();
                        Trace.Write(TraceTypes.Debug, string.Format("Motor Y in progress before: [{0}] ",
                            MotorY.MotorProperties.MotorState.InProgress));
                        _cnt = 0;
                        do { } while ((((byte)MotorY.MotorProperties.MotorState.State & 0x01) == 0 ||
                                      ((byte)MotorY.MotorProperties.MotorState.State & 0x04) != 0x04) && Timeout(50000));
                        MotorY.StopPolling();
                        if (MotorY.MotorProperties.MotorState.State == 0x04)
                        {
                            MotorY.ResetPosition();
                            MotorY.RequestReadPosition();
                        }
                    }

                    break;
            }
            if (!MotorX.MotorProperties.MotorState.InProgress && !MotorY.MotorProperties.MotorState.InProgress && !MotorZ.MotorProperties.MotorState.InProgress)
            {
                Trace.Write(TraceTypes.Debug, string.Format("GoToLimitSwitch done"));
                MotorX.RequestReadPosition();
                MotorY.RequestReadPosition();
                MotorZ.RequestReadPosition();
            }
            else
            {
                SystemBlocked = false;
                Trace.Write(TraceTypes.Info, string.Format("GoToLimitSwitch not done"));
            }
            return false;
        }

        /// <summary>
        /// Blocking move. It sets up the handshake, calls GotoPosition and polls every 10 ms. The
        /// loop stops when ParsedPos.Compare succeeds, StopProcessInProgress is set, a positioning
        /// or program error shows on X, Y or Z, GotoPosition refused the target, or the counter
        /// passes timeout / 10. Example: timeout 2000 allows 200 polls, so the loop ends on the
        /// 201st, after roughly 2 s. Afterwards it waits for both serial queues to empty and runs
        /// CleanUpPositioning.
        /// </summary>
        public EnGoToPosition GoToPosition(IPosition pos, int mode, int timeout)
        {
            SystemBlocked = true;
            StopProcessInProgress = false;
            _gotoPositioningResults = (EnGoToPosition)EnCallResults.EnError;
            ParsedPos.Value = new Position(0, 0, 0, 0, 0);
            if (ParsedPos.Value != pos)
            {
                // Handshake starts as the zero position. PositionIsReached and NoChangesRequired
                // replace it with the reached position, and that is what the loop waits for.
                ParsedPos.Handshake = ParsedPos.Value;
                ParsedPos.Value = pos;
                _gotoPositioningResults = GotoPosition(pos, mode);
                while (!ParsedPos.Compare() && !StopProcessInProgress)
                {
                    if ((MotorX.MotorProperties.MotorState.PositioningError) ||
                        (MotorY.MotorProperties.MotorState.PositioningError) ||
                        (MotorZ.MotorProperties.MotorState.PositioningError))
                    {

                        _gotoPositioningResults = EnGoToPosition.EnPositioningError;
                        break;
                    }
                    if ((MotorX.MotorProperties.MotorState.JavaError) ||
                        (MotorY.MotorProperties.MotorState.JavaError) ||
                        (MotorZ.MotorProperties.MotorState.JavaError))
                    {
                        _gotoPositioningResults = EnGoToPosition.EnJavaError;
                        break;
                    }

                    // These two results come from GotoPosition refusing the target or an X/Y move,
                    // and they end the wait without a timeout.
                    if ((_gotoPositioningResults == EnGoToPosition.PositioningNotAllowed) ||
                        (_gotoPositioningResults == EnGoToPosition.EnNotValidPosition))
                    {
                        break;
                    }

                    ParsedPos.Timeout = ParsedPos.Timeout + 1;
                    ThreadUtil.WaitParallel(10);
                    if (ParsedPos.Timeout > (timeout / 10))
                    {
                        _gotoPositioningResults = EnGoToPosition.EnTimeoutGone;
                        break;
                    }
                }
            }

            // A stop request wins over every other result and is consumed here.
            if (StopProcessInProgress)
            {
                StopProcessInProgress = false;
                _gotoPositioningResults = EnGoToPosition.EnProcessStopped;
            }

            // Blocks in 100 ms steps until both queues are empty, so the next caller starts with
            // no pending commands or replies.
            while ((GetFillingLevelRcvQueue() > 0) || (GetFillingLevelSendQueue() > 0))
            {
                Logger.Debug
                    ("Com.GetFillingLevelRcvQueue()=" + GetFillingLevelRcvQueue() +
                     ", Com.GetFillingLevelSendQueue()=" + GetFillingLevelSendQueue());
                Thread.Sleep(100);
            }
            CleanUpPositioning();
            return _gotoPositioningResults;
        }

        /// <summary>
        /// Same as the plain overload, but the loop also ends when pipetteSwitchOff turns true.
        /// Callers pass the pickerSwitchOff field by ref, so the parameter reads the field itself
        /// and sees PickerSwitchOff set it from a callback. A set switch overrides any other result
        /// with EnNozzlePressed, including EnProcessStopped.
        /// </summary>
        public EnGoToPosition GoToPosition(IPosition pos, int mode, int timeout, ref bool pipetteSwitchOff)
        {
            SystemBlocked = true;
            StopProcessInProgress = false;
            _gotoPositioningResults = (EnGoToPosition)EnCallResults.EnError;
            ParsedPos.Value = new Position(0, 0, 0, 0, 0);
            if (ParsedPos.Value != pos)
            {
                ParsedPos.Handshake = ParsedPos.Value;
                ParsedPos.Value = pos;
                _gotoPositioningResults = GotoPosition(pos, mode);
                while (!ParsedPos.Compare() && !pipetteSwitchOff && !StopProcessInProgress)
                {
                    if (MotorX.MotorProperties.MotorState.PositioningError ||
                        (MotorY.MotorProperties.MotorState.PositioningError ||
                         MotorZ.MotorProperties.MotorState.PositioningError))
                    {
                        _gotoPositioningResults = EnGoToPosition.EnPositioningError;
                        break;
                    }
                    if (MotorX.MotorProperties.MotorState.JavaError ||
                        (MotorY.MotorProperties.MotorState.JavaError ||
                         MotorZ.MotorProperties.MotorState.JavaError))
                    {
                        _gotoPositioningResults = EnGoToPosition.EnJavaError;
                        break;
                    }

                    if ((_gotoPositioningResults == EnGoToPosition.PositioningNotAllowed) ||
                        (_gotoPositioningResults == EnGoToPosition.EnNotValidPosition))
                    {
                        break;
                    }
                    ParsedPos.Timeout = ParsedPos.Timeout + 1;
                    ThreadUtil.WaitParallel(10);
                    if (ParsedPos.Timeout > timeout / 10)
                    {
                        _gotoPositioningResults = EnGoToPosition.EnTimeoutGone;
                        break;
                    }
                }
            }

            if (StopProcessInProgress)
            {
                StopProcessInProgress = false;
                _gotoPositioningResults = EnGoToPosition.EnProcessStopped;
            }

            if (pipetteSwitchOff)
                _gotoPositioningResults = EnGoToPosition.EnNozzlePressed;
          
            while ((GetFillingLevelRcvQueue() > 0) || (GetFillingLevelSendQueue() > 0))
            {
                Logger.Debug
                    ("Com.GetFillingLevelRcvQueue()=" + GetFillingLevelRcvQueue() +
                     ", Com.GetFillingLevelSendQueue()=" + GetFillingLevelSendQueue());
                Thread.Sleep(100);
            }
            CleanUpPositioning();
            return _gotoPositioningResults;
        }

        /// <summary>
        /// Requests a position report from each existing motor. The values arrive later as
        /// EnUpdatePosition replies.
        /// </summary>
        public void ReadPosition()
        {
            State = EnState.EnRead;
            if (MotorX != null) { MotorX.RequestReadPosition(); }
            if (MotorY != null) { MotorY.RequestReadPosition(); }
            if (MotorZ != null) { MotorZ.RequestReadPosition(); }
            if (MotorPhi != null) { MotorPhi.RequestReadPosition(); }
        }

        /// <summary>
        /// Passes the speed to the chosen motor; unknown addresses are ignored.
        /// </summary>
        public void SetSpeed(int motoraddress, int speed)
        {
            switch (motoraddress)
            {
                case 1:
                    {
                        MotorX.ChangeMotorSpeed(speed);
                        break;
                    }
                case 2:
                    {
                        MotorY.ChangeMotorSpeed(speed);
                        break;
                    }
                case 3:
                    {
                        MotorZ.ChangeMotorSpeed(speed);
                        break;
                    }
                case 4:
                    {
                        MotorPhi.ChangeMotorSpeed(speed);
                        break;
                    }
            }
        }

        /// <summary>
        /// Converts a distance to motor steps as 3600 / DriveStepAngle * MicroSteps / Gradient *
        /// distance, truncated to int at the end. Example: step angle 18, 8 microsteps, gradient 4
        /// and distance 10 give 200 * 8 = 1600, / 4 = 400, * 10 = 4000. Without MotorManager the
        /// factor stays 0 and the result is 0.
        /// </summary>
        public int GetSteps(int motoraddress, int distance)
        {
            float steps = 0;
            if (MotorManager != null)
            {
                steps = 3600 / MotorManager.Motor[motoraddress].Parameter.DriveStepAngle;
                steps = steps * MotorManager.Motor[motoraddress].Parameter.MicroSteps;
                steps = steps / MotorManager.Motor[motoraddress].Parameter.Gradient;
            }
            steps = steps * distance;
            return (int)steps;
        }

        /// <summary>
        /// Moves an axis's jog step up or down by one, by the sign of detent, and sends factor *
        /// step as the new speed. The factor is the configured defaultMaxFrequency divided by 6 as
        /// an integer. The step is clamped to 1..7 only after the speed check, so a step that went
        /// out of range sends no speed. Example: max 3000 gives factor 500; step 6 plus one detent
        /// gives 7 and speed 3500; another detent gives 8, sends nothing and is clamped back to 7.
        /// A detent of 0 resends the current speed, and unknown addresses return 0.
        /// </summary>
        public int ChangeSpeed(int motoraddress, int detent)
        {
            switch (motoraddress)
            {
                case 1:
                    if (detent > 0)
                    {
                        _xticks = _xticks + 1;
                    }
                    else if (detent < 0)
                    {
                        _xticks = _xticks - 1;
                    };
                    // int.Parse throws if the configured value is not a whole number, and nothing
                    // here catches that.
                    _maxFrequency =
                        int.Parse(
                            ((string)_generalControlParameter.GetValue("Motor1",
                                "defaultMaxFrequency")).ToString(CultureInfo.InvariantCulture));
                    _factor = _maxFrequency / 6;
                    if ((_xticks <= 7) && (_xticks > 0))
                    {
                        var actualFrequence = _factor * _xticks;
                        MotorX.ChangeMotorSpeed(actualFrequence);
                    }
                    if ((detent > 0) && (_xticks > 7))
                        _xticks = 7;
                    else if ((detent < 0) && (_xticks < 1))
                        _xticks = 1;
                    return _xticks;
                case 2:
                    if (detent > 0)
                    {
                        _yticks = _yticks + 1;
                    }
                    else if (detent < 0)
                    {
                        _yticks = _yticks - 1;
                    };
                    _maxFrequency =
                        int.Parse(
                            ((string)_generalControlParameter.GetValue("Motor2",
                                "defaultMaxFrequency")).ToString(CultureInfo.InvariantCulture));
                    _factor = _maxFrequency / 6;
                    if ((_yticks <= 7) && (_yticks > 0))
                    {
                        var actualFrequence = _factor * _yticks;
                        MotorY.ChangeMotorSpeed(actualFrequence);
                    }
                    if ((detent > 0) && (_yticks > 7))
                        _yticks = 7;
                    else if ((detent < 0) && (_yticks < 1))
                        _yticks = 1;
                    return _yticks;
                case 3:
                    if (detent > 0)
                    {
                        _zticks = _zticks + 1;
                    }
                    else if (detent < 0)
                    {
                        _zticks = _zticks - 1;
                    };
                    _maxFrequency =
                        int.Parse(
                            ((string)_generalControlParameter.GetValue("Motor3",
                                "defaultMaxFrequency")).ToString(CultureInfo.InvariantCulture));
                    _factor = _maxFrequency / 6;
                    if ((_zticks <= 7) && (_zticks > 0))
                    {
                        var actualFrequence = _factor * _zticks;
                        MotorZ.ChangeMotorSpeed(actualFrequence);
                    }
                    if ((detent > 0) && (_zticks > 7))
                        _zticks = 7;
                    else if ((detent < 0) && (_zticks < 1))
                        _zticks = 1;
                    return _zticks;
                case 4:
                    if (detent > 0)
                    {
                        _phiticks = _phiticks + 1;
                    }
                    else if (detent < 0)
                    {
                        _phiticks = _phiticks - 1;
                    };
                    _maxFrequency =
                        int.Parse(
                            ((string)_generalControlParameter.GetValue("Motor4",
                                "defaultMaxFrequency")).ToString(CultureInfo.InvariantCulture));
                    _factor = _maxFrequency / 6;
                    if ((_phiticks <= 7) && (_phiticks > 0))
                    {
                        var actualFrequence = _factor * _phiticks;
                        MotorPhi.ChangeMotorSpeed(actualFrequence);
                    }
                    if ((detent > 0) && (_phiticks > 7))
                        _phiticks = 7;
                    else if ((detent < 0) && (_phiticks < 1))
                        _phiticks = 1;
                    return _phiticks;
                default:
                    return 0;
            }
        }
        #endregion

        #endregion

        #region protected methods

        /// <summary>
        /// Port wrapper created by InitSerialPort. Every send, queue query and dispatch control
        /// goes through it.
        /// </summary>
        private SerialPort SerialPortToUSB { get; set; }

        #region Port things

        /// <summary>
        /// Copies the stored settings onto the port wrapper and maps the parity and handshake names
        /// to their enum values, falling back to None for unknown names. It uses carriage return as
        /// the line ending and opens the port; the 5 s write timeout is set after opening. Each
        /// call also adds another subscription of OnCallScanDataReceived, and ClosePort removes
        /// one.
        /// </summary>
        public void OpenPort(USBtoSerialPort serialPort)
        {
            OnScanPorts += OnCallScanDataReceived;
            SerialPortToUSB.PortName = serialPort.PortName;
            SerialPortToUSB.BaudRate = serialPort.BaudRate;
            SerialPortToUSB.DataBits = serialPort.DataBits;
            SerialPortToUSB.StopBits = serialPort.StopBits;
            switch (serialPort.StopBits.ToString())
            {
                case "1":
                    SerialPortToUSB.StopBits = StopBits.One;
                    break;
                case "2":
                    SerialPortToUSB.StopBits = StopBits.Two;
                    break;
                default:
                    SerialPortToUSB.StopBits = StopBits.One;
                    break;
            }
            switch (serialPort.Parity)
            {
                case "None":
                    SerialPortToUSB.Parity = Parity.None;
                    break;
                case "Odd":
                    SerialPortToUSB.Parity = Parity.Odd;
                    break;
                case "Even":
                    SerialPortToUSB.Parity = Parity.Even;
                    break;
                case "Mark":
                    SerialPortToUSB.Parity = Parity.Mark;
                    break;
                case "Space":
                    SerialPortToUSB.Parity = Parity.Space;
                    break;
                default:
                    SerialPortToUSB.Parity = Parity.None;
                    break;
            }

            switch (serialPort.Handshake)
            {
                case "None":
                    SerialPortToUSB.Handshake = Handshake.None;
                    break;
                case "RTS-CTS":
                    SerialPortToUSB.Handshake = Handshake.RequestToSend;
                    break;
                case "Xon-Xoff":
                    SerialPortToUSB.Handshake = Handshake.XOnXOff;
                    break;
                default:
                    SerialPortToUSB.Handshake = Handshake.None;
                    break;
            }
            SerialPortToUSB.NewLine = "\r";
            SerialPortToUSB.Open();
            SerialPortToUSB.WriteTimeout = 5000 /*timeOutMs*/;
            serialPort.isPortOpen = true;
        }

        /// <summary>
        /// Removes one scan subscription, and closes the port only if it is marked open.
        /// </summary>
        public void ClosePort(USBtoSerialPort serialPort)
        {
            OnScanPorts -= OnCallScanDataReceived;
            if (serialPort.isPortOpen)
            {
                SerialPortToUSB.Close();
                serialPort.isPortOpen = false;
            }
        }

        /// <summary>
        /// Like ClosePort, but leaves the scan subscription in place.
        /// </summary>
        public void QuittPort(USBtoSerialPort serialPort)
        {
            if (serialPort.isPortOpen)
            {
                SerialPortToUSB.Close();
                serialPort.isPortOpen = false;
            }
        }

        #endregion

        #region register error
        public event ScanPorts OnScanPorts;
        /// <summary>
        /// InitSystem subscribes OnReference and OnGotoFixPosition, and both are invoked
        /// asynchronously through BeginInvoke.
        /// </summary>
        public event Reference OnReference;
        public event GotoFixPosition OnGotoFixPosition;
        #region error handling

        /// <summary>
        /// Passes an error text from the port to the motor that sent it. An address outside 1 to 4
        /// is reported as CommonJavaError unless State is Idle, which is the state InitComport sets
        /// while it scans ports.
        /// </summary>
        public void OnCallSendJavaError(int motoraddress, string error)
        {
            switch (motoraddress)
            {
                case 1:
                    MotorX.CheckMotorState(error);
                    break;
                case 2:
                    MotorY.CheckMotorState(error);
                    break;
                case 3:
                    MotorZ.CheckMotorState(error);
                    break;
                case 4:
                    MotorPhi.CheckMotorState(error);
                    break;
                default:
                    {
                        if (State != EnState.Idle)
                        {
                            Trace.Write(TraceTypes.Info, string.Format("JavaError: " + error));
                            ExceptionHandling.OnCallError(ControlError.CommonJavaError, ErrorState.Error, true);
                            
                        }
                        break;
                    }
            }
        }

        #endregion


        /// <summary>
        /// The received text is ignored; subscribers always get the same fixed message.
        /// </summary>
        public void CalibrationIsDone(string strErg)
        {
            if (OnCalibrationDone != null)
            {
                OnCalibrationDone("Calibration Position Reached");
            }
        }
        /// <summary>
        /// Forwards scan replies to OnScanPorts, where OpenPort and InitComport subscribe
        /// OnCallScanDataReceived.
        /// </summary>
        public void OnScanDataIsReceived(string strErg)
        {
            if (OnScanPorts != null)
                OnScanPorts(strErg);
        }

        /// <summary>
        /// Clears the flag before the base handling runs, so X and Y moves are allowed again.
        /// </summary>
        public void PickerSwitchOn(string strErg)
        {
            pickerSwitchOff = false;
            base.PickerSwitchOn(strErg);
        }

        /// <summary>
        /// Sets the flag first, so a waiting ref GoToPosition loop ends on its next check. It then
        /// resets MotorZ's state before the base handling runs.
        /// </summary>
        public void PickerSwitchOff(string strErg)
        {
            pickerSwitchOff = true;
            MotorZ.ResetMotorState();
            base.PickerSwitchOff(strErg);
        }
        #endregion

        /// <summary>
        /// Replaces PortUSBtoSerial with a new object loaded from the named section on every call.
        /// </summary>
        public USBtoSerialPort GetPortParameter()
        {
            PortUSBtoSerial = new USBtoSerialPort();
            LoadComportData(ref PortUSBtoSerial, "Comport");
            return PortUSBtoSerial;
        }

        /// <summary>
        /// Keys are 0 to n-1, in the order GetPortNames returns the names. With no ports outside
        /// simulation the error is reported, but an empty list is still returned.
        /// </summary>
        public SortedList<int, string> SearchComport()
        {
            // Get a list of serial port names.
            _allComPorts = new SortedList<int, string>();
            var ports = System.IO.Ports.SerialPort.GetPortNames();

            if ((ports.Length == 0) && (!SimulationMode))
            {
                Trace.Write(TraceTypes.Info, string.Format("NoComportsAvailable"));
                ExceptionHandling.OnCallError(ControlError.NoComportsAvailable, ErrorState.Error,
                    true);
            }
            for (var i = 0; i < ports.Length; i++)
            {
                _allComPorts.Add(i, ports.GetValue(i).ToString());
            }
            return _allComPorts;
        }

        public void SaveComportSettings(USBtoSerialPort comPort)
        {
            SaveComportData(ref comPort, "Comport");
        }

        /// <summary>
        /// True only when all four motors report valid and started.
        /// </summary>
        public bool IsValidAndIsStarted()
        {
            if (MotorX.IsValidAndIsStarted() && MotorY.IsValidAndIsStarted() && MotorZ.IsValidAndIsStarted() &&
                MotorPhi.IsValidAndIsStarted())
                return true;
            return false;
        }

        #region Receive data handling things
        
        /// <summary>
        /// Only ReadPosition is acted on; any other command or address is ignored.
        /// </summary>
        public void OnCallExecuteMotorCommand(int motorAddress, EnMotorCommand enMotorCommand)
        {
            switch (motorAddress)
            {
                case 1:
                    switch (enMotorCommand)
                    {
                        case EnMotorCommand.ReadPosition:
                            MotorX.RequestReadPosition();
                            break;
                    }
                    break;
                case 2:
                    switch (enMotorCommand)
                    {
                        case EnMotorCommand.ReadPosition:
                            MotorY.RequestReadPosition();
                            break;
                    }
                    break;
                case 3:
                    switch (enMotorCommand)
                    {
                        case EnMotorCommand.ReadPosition:
                            MotorZ.RequestReadPosition();
                            break;
                    }
                    break;
                case 4:
                    switch (enMotorCommand)
                    {
                        case EnMotorCommand.ReadPosition:
                            MotorPhi.RequestReadPosition();
                            break;
                    }
                    break;
            }
        }


        /// <summary>
        /// Applies motor replies. Address 0 starts the driving-time watchdog. For each axis,
        /// EnUpdatePosition writes the value into ActualPosition and the motor and raises the
        /// change event. EnStartStop with OK moves the init message chain on in InitDone, and
        /// EnMotorStart stores whether polling started as InProgress. Only X's EnSetMotorState
        /// result is stored in _gotoPositioningResults; the other axes discard theirs.
        /// </summary>
        public void OnCallExecuteMotorFunction(int motorAddress, EnMotorFunction enMotorFunction, int value)
        {
            switch (motorAddress)
            {
                case 0:
                    StartCalculateDrivingTime();
                    break;
                case 1:
                    switch (enMotorFunction)
                    {
                        case EnMotorFunction.EnSetMotorState:
                            _gotoPositioningResults = MotorX.CheckMotorState(value);
                            break;
                        case EnMotorFunction.EnUpdatePosition:
                            // Replies update ActualPosition in place. GoToFixPosition and
                            // GotoPosition read these values to decide which axes still need to
                            // move.
                            ActualPosition.X = value;
                            MotorX.ActualPosition = value;
                            ActualPositionChanged(EnMotor.EnMotorX, value);
                            break;
                        case EnMotorFunction.EnStartStop:
                            if (value == (int)EnCallResults.EnOk)
                            {
                                InitDone((int)EnFunctionCommand.InitMotor1End);
                            }
                            break;
                        case EnMotorFunction.EnMotorStart:
                            // InProgress becomes whatever StartPolling returns, so a false return
                            // marks the axis as not in progress.
                            MotorX.MotorProperties.MotorState.InProgress = MotorX.StartPolling();
                            break;
                    }
                    break;
                case 2:
                    switch (enMotorFunction)
                    {
                        case EnMotorFunction.EnSetMotorState:
                            MotorY.CheckMotorState(value);
                            break;
                        case EnMotorFunction.EnUpdatePosition:
                            ActualPosition.Y = value;
                            MotorY.ActualPosition = value;
                            ActualPositionChanged(EnMotor.EnMotorY, value);
                            break;
                        case EnMotorFunction.EnStartStop:
                            if (value == (int)EnCallResults.EnOk)
                            {
                                InitDone((int)EnFunctionCommand.InitMotor2End);
                            }
                            break;
                        case EnMotorFunction.EnMotorStart:
                            MotorY.MotorProperties.MotorState.InProgress = MotorY.StartPolling();
                            break;
                    }
                    break;
                case 3:
                    switch (enMotorFunction)
                    {
                        case EnMotorFunction.EnSetMotorState:
                            MotorZ.CheckMotorState(value);
                            break;
                        case EnMotorFunction.EnUpdatePosition:
                            ActualPosition.Z = value;
                            MotorZ.ActualPosition = value;
                            ActualPositionChanged(EnMotor.EnMotorZ, value);
                            break;
                        case EnMotorFunction.EnStartStop:
                            if (value == (int)EnCallResults.EnOk)
                            {
                                InitDone((int)EnFunctionCommand.InitMotor3End);
                            }
                            break;
                        case EnMotorFunction.EnMotorStart:
                            MotorZ.MotorProperties.MotorState.InProgress = MotorZ.StartPolling();
                            break;
                    }
                    break;
                case 4:
                    switch (enMotorFunction)
                    {
                        case EnMotorFunction.EnSetMotorState:
                            MotorPhi.CheckMotorState(value);
                            break;
                        case EnMotorFunction.EnUpdatePosition:
                            ActualPosition.Phi = value;
                            MotorPhi.ActualPosition = value;
                            ActualPositionChanged(EnMotor.EnMotorPhi, value);
                            break;
                        // Each axis reporting start/stop OK triggers the next message. Phi
                        // reporting OK leads to InitMotor4End, which lifts the block and signals that
                        // init is done.
                        case EnMotorFunction.EnStartStop:
                            if (value == (int)EnCallResults.EnOk)
                            {
                                InitDone((int)EnFunctionCommand.InitMotor4End);
                            }
                            break;
                        case EnMotorFunction.EnMotorStart:
                            MotorPhi.MotorProperties.MotorState.InProgress = MotorPhi.StartPolling();
                            break;
                    }
                    break;
            }
        }
        #endregion
        /// <summary>
        /// EnSetToValue stores the given time and clears TimeoutGone. EnAddTime keeps the larger of
        /// the stored and the given time, so the total is the slowest axis, not a sum. Every other
        /// mode leaves it unchanged. Example: axis times of 300, 800 and 500 ms give 800. In
        /// simulation with auto acknowledge, EnAddTime also sends a simulated acknowledge timed to
        /// the axis time, or to 100 ms in shorted mode.
        /// </summary>
        private double CalculateDrivingTime(double calculatedMotorDrivingTime, EnCalcMode calMode, int motoraddress)
        {
            switch (calMode)
            {
                case EnCalcMode.EnSetToValue:
                    CalculatedDrivingTime = calculatedMotorDrivingTime;
                    TimeoutGone = false;
                    break;
                case EnCalcMode.EnAddTime:
                    if (SimulationMode && MotorManager.Motor[motoraddress].ControlByAutoStatusAcknowledge)
                    {
                        Simulation.SendAcknowledge(SerialPortToUSB, motoraddress,
                            (ShortedSimulationMode)
                                ? 100 /*ms*/
                                : calculatedMotorDrivingTime);
                    }
                    if (CalculatedDrivingTime < calculatedMotorDrivingTime)
                    {
                        CalculatedDrivingTime = calculatedMotorDrivingTime;
                    }
                    break;
                default:
                    break;
            }
            return CalculatedDrivingTime;
        }

        /// <summary>
        /// Starts the watchdog only while TimeoutGone is false. The wait is the driving time plus
        /// the offset, truncated to int, so 800 + 2000 gives 2800 ms, after which TimeoutGone is
        /// set. A task already running from an earlier move is not cancelled, and it sets the flag
        /// when it ends.
        /// </summary>
        private void StartCalculateDrivingTime()
        {
            if (!TimeoutGone)
            {
                var task =
                    Task<string>.Factory.StartNew(
                        callDuration =>
                        {
                            Thread.Sleep((int)callDuration);
                            return string.Format("Duration time was {0}.", callDuration.ToString());
                        }, (int)(CalculatedDrivingTime + _calculatedDrivingOffset));

                // Attach a continuation task that executes when the first task completes. 
                task.ContinueWith(ant =>
                {
                    Console.WriteLine(ant.Result);
                    TimeoutGone = true;
                });
            }
        }
        /// <summary>
        /// Each chained assignment gives the motor and ActualPosition the same value. Phi is
        /// written only to ActualPosition.
        /// </summary>
        public void SetActualPosition(IPosition pos)
        {
            ActualPosition.X = MotorX.ActualPosition = pos.X;
            ActualPosition.Y = MotorY.ActualPosition = pos.Y;
            ActualPosition.Z = MotorZ.ActualPosition = pos.Z;
            ActualPosition.Phi = pos.Phi;
        }

        /// <summary>
        /// Runs only when the port is marked open or in simulation mode. After asking MotorX to
        /// connect, it sleeps 2 s and reads the scan result. EnOther closes the port, and the loop
        /// then stops because search no longer equals EnUSBToCan. Any other value prepares all four
        /// motors and breaks, so the loop body runs at most once.
        /// </summary>
        private void OpenSerialPort()
        {
            if (PortUSBtoSerial.isPortOpen || SimulationMode)
            {
                PortUSBtoSerial.isPortOpen = true;
                // Check controller
                MotorX.ConnectToMotor();
                var search = (int)EnScan.EnUSBToCan;

                while (search == (int)EnScan.EnUSBToCan)
                {
                    Thread.Sleep(Waitfornextsearch);
                    search = ((int)_enScan);
                    if (search == (int)EnScan.EnOther)
                    {
                        ClosePort(PortUSBtoSerial);
                        PortUSBtoSerial.isPortOpen = false;
                    }
                    else
                    {
                        PrepareMotorForFirstStart();
                        break;
                    }
                }
            }
        }

        public void PrepareMotorForFirstStart()
        {
            MotorX.PrepareMotorForFirstStart();
            MotorY.PrepareMotorForFirstStart();
            MotorZ.PrepareMotorForFirstStart();
            MotorPhi.PrepareMotorForFirstStart();
        }

        /// <summary>
        /// Decides whether X and Y may be jogged. With new firmware only the Z height counts: Z at
        /// or below the transport height allows it. With older firmware, Z at or below the waste
        /// tray height allows it, and so does the open window from MovingXYAxisEnabled. Example
        /// with new firmware and transport height 3000: Z 2500 enables, Z 3500 disables.
        /// </summary>
        private EnManualDriveState CheckManualDrivingIsSave()
        {
            EnManualDriveState state;

            if (NewFW)
            {
                state = ActualPosition.Z <= PositionManager.GetPosition(EnPositions.PickerTransportPieceZ).Z
                    ? EnManualDriveState.EnManualDrivingEnabled
                    : EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode;
            }
            else
            {
                state = ActualPosition.Z <= PositionManager.GetPosition(EnPositions.PositionWasteTray).Z ||
                        ManualDriveState == EnManualDriveState.EnManualDrivingEnabled
                    ? EnManualDriveState.EnManualDrivingEnabled
                    : EnManualDriveState.EnXYDrivingDisabledBySoftSafetyMode;
            }
            return state;
        }

        /// <summary>
        /// True when no valid axis of the next position differs from the current one; invalid axes
        /// count as unchanged. After a true result all flags are set back to 1. A Phi change on a
        /// target flagged for Phi also clears SystemBlocked.
        /// </summary>
        private bool NoPositionChanges(IPosition nextPosition, IPosition actualPosition)
        {
            if (nextPosition.IsXValid())
            {
                _xPosChanges = nextPosition.X == actualPosition.X ? 0 : 1;
            }
            else
            {
                _xPosChanges = 0;
            }
            if (nextPosition.IsYValid())
            {
                _yPosChanges = nextPosition.Y == actualPosition.Y ? 0 : 1;
            }
            else
            {
                _yPosChanges = 0;
            }
            if (nextPosition.IsZValid())
            {
                _zPosChanges = nextPosition.Z == actualPosition.Z ? 0 : 1;
            }
            else
            {
                _zPosChanges = 0;
            }
            if (nextPosition.IsPhiValid())
            {
                if (nextPosition.Phi == actualPosition.Phi)
                {
                    _phiPosChanges = 0;
                }
                else
                {
                    _phiPosChanges = 1;
                    if ((nextPosition.ValidDirections & Position.PHI_DIRECTION) == Position.PHI_DIRECTION)
                    {
                        SystemBlocked = false;
                    }
                }
            }
            else
            {
                _phiPosChanges = 0;
            }
            if ((_xPosChanges == 0) &&
                (_yPosChanges == 0) &&
                (_zPosChanges == 0) &&
                (_phiPosChanges == 0))
            {
                _xPosChanges = 1;
                _yPosChanges = 1;
                _zPosChanges = 1;
                _phiPosChanges = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Globales Timeout, welches nicht per Acknowledge ausgeschaltet wird.
        /// Returns false and resets the counter once the time has run out.
        /// </summary>
        private bool Timeout(int ticks)
        {
            // Each call waits 100 ms, so Timeout(5000) keeps a loop going for 50 calls and returns
            // false on the 51st, after about 5.1 s.
            _cnt = _cnt + 1;
            ThreadUtil.WaitParallel(100);
            if ((_cnt * 100) > ticks)
            {
                _cnt = 0;
                return false; /*timeout*/
            }
            return true;
        }
        /// <summary>
        /// Example with transport height 3000: target 1000 from 5000 is Start, target 4000 from
        /// 5000 is Stop, target 2000 from 1000 is Up, target 500 from 1000 is Down, and any target
        /// from exactly 3000 is Down.
        /// </summary>
        private int ZDirection(IPosition targetPosition)
        {
            // Each move is classified against the transport height `PickerTransportPieceZ.Z`.
            // Start: the target is below it and the axis is above it. Stop: the axis is above it
            // otherwise. Up: the axis is below both the transport height and the target. Down:
            // every other case. The order of the tests decides ties.
            if ((targetPosition.Z < PositionManager.GetPosition(EnPositions.PickerTransportPieceZ).Z) &&
                (ActualPosition.Z > PositionManager.GetPosition(EnPositions.PickerTransportPieceZ).Z))
            {
                return (int)EnZDirection.Start;
            }

            if (ActualPosition.Z > PositionManager.GetPosition(EnPositions.PickerTransportPieceZ).Z)
            {
                return (int)EnZDirection.Stop;
            }

            if ((ActualPosition.Z < PositionManager.GetPosition(EnPositions.PickerTransportPieceZ).Z) &&
                (ActualPosition.Z < targetPosition.Z))
            {
                return (int)EnZDirection.Up;
            }

            return (int)EnZDirection.Down;
        }

        /// <summary>
        /// Picks the GoToZlimitPosition branch from the target Z, the current Z and zLimit. The
        /// tests run in order, the first match wins, and every result is traced. Equality with
        /// zLimit matches none of the tests. For example, target 5000 with zLimit 5000, or current
        /// Z 5000 below a target of 8000, gives None.
        /// </summary>
        private int SlowerZSpeed(IPosition pos, int zLimit)
        {
            if (pos.Z > zLimit && ActualPosition.Z > zLimit && ActualPosition.Z < pos.Z)
            {
                Trace.Write(TraceTypes.Debug, string.Format("pos.Z: [{0}] ActualPosition: [{1}] zLimit: [{2}] return: [{3}]",pos.Z,ActualPosition.Z,zLimit,(int)EnSlowZSpeed.LowerUpToLimit));
                return (int)EnSlowZSpeed.LowerUpToLimit;
            }

            if (pos.Z > zLimit && ActualPosition.Z < zLimit)
            {
                Trace.Write(TraceTypes.Debug, string.Format("pos.Z: [{0}] ActualPosition: [{1}] zLimit: [{2}] return: [{3}]", pos.Z, ActualPosition.Z, zLimit, (int)EnSlowZSpeed.HigherDownToLimit));
                return (int)EnSlowZSpeed.HigherDownToLimit;
            }

            if (pos.Z > zLimit && ActualPosition.Z > pos.Z)
            {
                Trace.Write(TraceTypes.Debug, string.Format("pos.Z: [{0}] ActualPosition: [{1}] zLimit: [{2}] return: [{3}]", pos.Z, ActualPosition.Z, zLimit, (int)EnSlowZSpeed.HigherDownToMax));
                return (int)EnSlowZSpeed.HigherDownToMax;
            }

            if (pos.Z < zLimit && ActualPosition.Z > zLimit)
            {
                Trace.Write(TraceTypes.Debug, string.Format("pos.Z: [{0}] ActualPosition: [{1}] zLimit: [{2}] return: [{3}]", pos.Z, ActualPosition.Z, zLimit, (int)EnSlowZSpeed.LowerUpToMax));
                return (int)EnSlowZSpeed.LowerUpToMax;
            }

            Trace.Write(TraceTypes.Info, string.Format("pos.Z: [{0}] ActualPosition: [{1}] zLimit: [{2}] return: [{3}]", pos.Z, ActualPosition.Z, zLimit, (int)EnSlowZSpeed.None));
            return (int)EnSlowZSpeed.None;
        }

        /// <summary>
        /// Shows the GUI text for one init step. JavaUpdateMotor and InitMotor1Start come from
        /// InitMotors, InitMotor1End to InitMotor4End from the axis start/stop replies, and
        /// InitLimitsDone from InitLimits. Unknown values do nothing.
        /// </summary>
        public void InitDone(int init)
        {
            switch (init)
            {
                case (int)EnFunctionCommand.InitMotor1Start:
                    ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText((int)GlobalTextValues.InitMotorXDone));
                    break;
                case (int)EnFunctionCommand.InitMotor1End:
                    ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText((int)GlobalTextValues.InitMotorYDone));
                    break;
                case (int)EnFunctionCommand.InitMotor2End:
                    ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText((int)GlobalTextValues.InitMotorZDone));
                    break;
                case (int)EnFunctionCommand.InitMotor3End:
                    ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText((int)GlobalTextValues.InitMotorPhiDone));
                    break;
                // InitMotor4End and InitLimitsDone are the only steps that lift SystemBlocked and raise the
                // init-done event.
                case (int)EnFunctionCommand.InitMotor4End:
                    ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText((int)GlobalTextValues.InitAllSystemsDone));
                    SystemBlocked = false;
                    OnInitDoneInvoke();
                    break;
                case (int)EnFunctionCommand.JavaUpdateMotor:
                    ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText((int)GlobalTextValues.ReferenceStart));
                    break;
                case (int)EnFunctionCommand.InitLimitsDone:
                    ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText((int)GlobalTextValues.ReferenceEnd));
                    SystemBlocked = false;
                    OnInitDoneInvoke();
                    break;
            }
        }

        /// <summary>
        /// Updates the limit flags from a text message under the shared lock. The Release messages
        /// clear both flags of an axis, and the side messages set one flag to 1. ZLeft also clears
        /// the Z keep-mode flag, while ZRight only sets that flag and leaves Z's Right limit flag
        /// unchanged. The limit event is raised after the lock is released, for every message,
        /// unknown ones included.
        /// </summary>
        public void OnCallLimitStopHandling(string stop)
        {
            var gotLock = false;
                try
                {
                    Monitor.Enter(PropertyState, ref gotLock);

                    switch (stop)
                    {
                        case "ReleaseX":
                            {
                                MotorX.MotorProperties.LimitStopAxis.Left = 0;
                                MotorX.MotorProperties.LimitStopAxis.Right = 0;
                                break;
                            }
                        case "ReleaseY":
                            {
                                MotorY.MotorProperties.LimitStopAxis.Left = 0;
                                MotorY.MotorProperties.LimitStopAxis.Right = 0;
                                break;
                            }
                        case "ReleaseZ":
                            {
                                MotorZ.MotorProperties.LimitStopAxis.Left = 0;
                                MotorZ.MotorProperties.LimitStopAxis.Right = 0;
                                break;
                            }
                        case "XLeft":
                            {
                                MotorX.MotorProperties.LimitStopAxis.Left = 1;
                                break;
                            }
                        case "XRight":
                            {
                                MotorX.MotorProperties.LimitStopAxis.Right = 1;
                                break;
                            }
                        case "YLeft":
                            {
                                MotorY.MotorProperties.LimitStopAxis.Left = 1;
                                break;
                            }
                        case "YRight":
                            {
                                MotorY.MotorProperties.LimitStopAxis.Right = 1;
                                break;
                            }
                        case "ZLeft":
                            {
                                MotorZ.MotorProperties.LimitStopAxis.Left = 1;
                                _manualDriveZKeepSlowSpeed = false;
                                break;
                            }
                        case "ZRight":
                            {
                                _manualDriveZKeepSlowSpeed = true;
                                break;
                            }
                    }
                }
                finally
                {
                    if (gotLock)
                        Monitor.Exit(PropertyState);
                }
            OnLimitStopReachedInvoke(MotorX.MotorProperties.LimitStopAxis, MotorY.MotorProperties.LimitStopAxis,
                MotorZ.MotorProperties.LimitStopAxis);
        }
        public void PositionIsReached(IPosition pos)
        {
            // Setting the handshake ends the waiting loop in GoToPosition, and the result is
            // marked EnPosReachedByAcknowledge.
            _parsedPos.Handshake = pos;
            _gotoPositioningResults = EnGoToPosition.EnPosReachedByAcknowledge;

            // OnPositionReached subscribers run synchronously on the thread that reports the
            // position.
            if (OnPositionReached != null)
            {
                OnPositionReached(pos);
            }
        }
        /// <summary>
        /// Called by GotoPosition when nothing would move. It sets the handshake like
        /// PositionIsReached but leaves the result alone.
        /// </summary>
        public void NoChangesRequired(IPosition pos)
        {
            _parsedPos.Handshake = pos;

            if (OnPositionReached != null)
            {
                OnPositionReached(pos);
            }
        }
        /// <summary>
        /// Writes the whole buffer, then logs it with a newline appended.
        /// </summary>
        public void OnCallSendData(char[] buff)
        {
            SerialPortToUSB.SerialPortDataSend(buff, 0, buff.Length);
            OnDataSendInvoke(new string(buff) + "\n");
        }

        /// <summary>
        /// Sets the scan result and the firmware type from the controller's reply. Each of the two
        /// known replies must match exactly, trailing carriage return included. Anything else
        /// counts as EnOther and leaves NewFW unchanged.
        /// </summary>
        public void OnCallScanDataReceived(string eMsg)
        {
            if (string.Compare(eMsg, "1M+1\r", StringComparison.Ordinal) == 0)
            {
                _enScan = EnScan.EnUSBToCan;
                NewFW = false;
            }
            else if (string.Compare(eMsg, "1:mt+0\r", StringComparison.Ordinal) == 0)
            {
                _enScan = EnScan.EnUSBToCanNewFW;
                NewFW = true;
            }
            else
            {
                _enScan = EnScan.EnOther;
            }
        }

        /// <summary>
        /// Full homing run, started asynchronously by ReferenceSystem. With new firmware, the Z
        /// control board is started, Z moves +1600 with a 2 s limit, and the other boards are
        /// started. Then all states are cleared, X, Y and Z are marked unknown, Phi goes to 20, and
        /// Z is referenced with a wait of about 5 s. New firmware then moves Z -1600, and X and Y
        /// are referenced together with a wait of about 50 s for both. Phi's position is reset
        /// before and after that wait.
        /// </summary>
        public void OnCallReference()
        {
            State = EnState.EnReference;
            ExceptionHandling.OnCallError(ProcessingError.ResetError, ErrorState.ErrorQuitt, false);
            SystemBlocked = true;

            if (NewFW)
            {
                InitMotorControlBoard(MotorZ.Parameter.Address);
                var fullPos = new Position(0, 0, 1600, 0, Position.Z_DIRECTION);
                GoToPosition(fullPos, 0, /*Pickuptimeout*/Waitfornextsearch);
                InitMotorControlBoard(MotorPhi.Parameter.Address);
                InitMotorControlBoard(MotorX.Parameter.Address);
                InitMotorControlBoard(MotorY.Parameter.Address);
            }

            // Clearing the state bytes means the bit-0 waits below depend only on replies to the
            // commands that follow.
            MotorX.MotorProperties.MotorState.State = 0;
            MotorY.MotorProperties.MotorState.State = 0;
            MotorZ.MotorProperties.MotorState.State = 0;
            MotorPhi.MotorProperties.MotorState.State = 0;
            ActualPosition.X = int.MinValue;
            ActualPosition.Y = int.MinValue;
            ActualPosition.Z = int.MinValue;

            MotorPhi.MoveAbsolute(20);

            MotorZ.ReferenceExternal();
            _cnt = 0;
            do { } while (((byte)MotorZ.MotorProperties.MotorState.State & 0x01) == 0 && Timeout(5000));

            if (NewFW)
            {
                var fullPos = new Position(0, 0, -1600, 0, Position.Z_DIRECTION);
                GoToPosition(fullPos, 0, /*Pickuptimeout*/Waitfornextsearch);
                // GotoPosition set State to EnDriveAbsolut, so it is put back to EnReference
                // before the X and Y run.
                State = EnState.EnReference;
            }

            MotorX.ReferenceExternal();
            MotorY.ReferenceExternal();
            MotorPhi.ResetPosition();
            Trace.Write(TraceTypes.Debug, string.Format("Motor X or Y in progress before: [{0}] [{1}]",
                MotorX.MotorProperties.MotorState.InProgress, MotorY.MotorProperties.MotorState.InProgress));
            _cnt = 0;
            do
            {
                // The wait ends early only when bit 0 is set on both X and Y.
                if (((byte)MotorX.MotorProperties.MotorState.State & 0x01) != 0 && ((byte)MotorY.MotorProperties.MotorState.State & 0x01) != 0)
                {
                    break;
                }
            } while (Timeout(50000));
            Trace.Write(TraceTypes.Debug, string.Format("Motor X or Y in progress after: [{0}] [{1}]",
                MotorX.MotorProperties.MotorState.InProgress, MotorY.MotorProperties.MotorState.InProgress));

            // Only X and Y are checked here. On failure the block is lifted; on success it stays
            // set.
            if (!MotorX.MotorProperties.MotorState.InProgress && !MotorY.MotorProperties.MotorState.InProgress)
            {
                Trace.Write(TraceTypes.Debug, string.Format("Reference done"));
                if (MotorX.ControlByMotorDrivingTime)
                {
                    MotorX.RequestReadPosition();
                }
                if (MotorY.ControlByMotorDrivingTime)
                {
                    MotorY.RequestReadPosition();
                }
                if (MotorZ.ControlByMotorDrivingTime)
                {
                    MotorZ.RequestReadPosition();
                }
            }
            else
            {
                SystemBlocked = false;
                Trace.Write(TraceTypes.Info, string.Format("Reference not done"));
            }
            MotorPhi.ResetPosition();
        }

        /// <summary>
        /// Runs at the end of every blocking move. It lifts the block unless the result is still
        /// CheckingPosition, marks the watchdog as expired and stops the polling timers of all four
        /// motors.
        /// </summary>
        private void CleanUpPositioning()
        {
            if (_gotoPositioningResults != EnGoToPosition.CheckingPosition)
            {
                SystemBlocked = false;
            }
            TimeoutGone = true;
            MotorX.PollingTimer.Stop();
            MotorY.PollingTimer.Stop();
            MotorZ.PollingTimer.Stop();
            MotorPhi.PollingTimer.Stop();
        }

        /// <summary>
        /// Fills the settings object from one section of the general parameter file. int.Parse
        /// throws for a non-numeric baud rate or data bits, and nothing here catches it.
        /// </summary>
        public void LoadComportData(ref USBtoSerialPort serialPort, string elementName)
        {
            serialPort.PortName = (String)_generalControlParameter.GetValue(elementName, "portName");
            serialPort.BaudRate = int.Parse(_generalControlParameter.GetValue(elementName, "baudrate").ToString());
            serialPort.DataBits = int.Parse(_generalControlParameter.GetValue(elementName, "databits").ToString());

            switch (_generalControlParameter.GetValue(elementName, "databits").ToString())
            {
                case "1":
                    serialPort.StopBits = StopBits.One;
                    break;
                case "2":
                    serialPort.StopBits = StopBits.Two;
                    break;
                default:
                    serialPort.StopBits = StopBits.One;
                    break;
            }
            serialPort.Parity = (String)_generalControlParameter.GetValue(elementName, "parity");
            serialPort.FlowControl = (String)_generalControlParameter.GetValue(elementName, "flowControl");
        }

        /// <summary>
        /// Writes the six port settings into the named section of the general parameter file.
        /// </summary>
        public void SaveComportData(ref USBtoSerialPort serialPort, string elementName)
        {
            _generalControlParameter.SetValue(elementName, "portName", serialPort.PortName);
            _generalControlParameter.SetValue(elementName, "baudrate", serialPort.BaudRate);
            _generalControlParameter.SetValue(elementName, "databits", serialPort.DataBits);
            _generalControlParameter.SetValue(elementName, "stopbits", serialPort.StopBits);
            _generalControlParameter.SetValue(elementName, "parity", serialPort.Parity);
            _generalControlParameter.SetValue(elementName, "flowControl", serialPort.FlowControl);
        }

        /// <summary>
        /// Each local starts with the current value, so a key that LoadParameter does not assign
        /// keeps the default, such as CalculatedDrivingOffset 2000 or MovingXYAxisOffset 30000.
        /// </summary>
        public void LoadMotorParameter()
        {
            var eSimulationMode = SimulationMode;
            var eShortedSimulationMode = ShortedSimulationMode;
            var eExtendedLogging = ExtendedLogging;
            var eCalculatedDrivingOffset = CalculatedDrivingOffset;
            var eMovingXYAxisOffset = MovingXYAxisOffset;

            Inspector.LoadParameter(_generalControlParameter, "General", "SimulationMode", ref eSimulationMode);
            Inspector.LoadParameter(_generalControlParameter, "General", "ShortedSimulationMode",
                ref eShortedSimulationMode);
            Inspector.LoadParameter(_generalControlParameter, "General", "ExtendedLogging", ref eExtendedLogging);
            Inspector.LoadParameter(_generalControlParameter, "General", "CalculatedDrivingOffset",
                ref eCalculatedDrivingOffset);
            Inspector.LoadParameter(_generalControlParameter, "General", "movingXYAxisOffset",
                ref eMovingXYAxisOffset);

            SimulationMode = eSimulationMode;
            ShortedSimulationMode = eShortedSimulationMode;
            ExtendedLogging = eExtendedLogging;
            CalculatedDrivingOffset = eCalculatedDrivingOffset;
            MovingXYAxisOffset = eMovingXYAxisOffset;
        }

        /// <summary>
        /// Reads the motor programs of X, Y and Z from files named by the Java settings name with a
        /// fixed suffix appended, using the NewFW set when NewFW is true. Phi gets no program. If
        /// ReadFile leaves a variable untouched, the previous program is assigned back and stays.
        /// </summary>
        public void LoadJavaParameter()
        {
            var motorXProgram = MotorX.MotorJavaPrg;
            var motorYProgram = MotorY.MotorJavaPrg;
            var motorZProgram = MotorZ.MotorJavaPrg;

            if (NewFW)
            {
                Inspector.ReadFile(_javaSettings.Name + "JavaMotor1NewFW.txt", ref motorXProgram);
                Inspector.ReadFile(_javaSettings.Name + "JavaMotor2NewFW.txt", ref motorYProgram);
                Inspector.ReadFile(_javaSettings.Name + "JavaMotor3NewFW.txt", ref motorZProgram);
            }
            else
            {
                Inspector.ReadFile(_javaSettings.Name + "JavaMotor1.txt", ref motorXProgram);
                Inspector.ReadFile(_javaSettings.Name + "JavaMotor2.txt", ref motorYProgram);
                Inspector.ReadFile(_javaSettings.Name + "JavaMotor3.txt", ref motorZProgram);
            }

            MotorX.MotorJavaPrg = motorXProgram;
            MotorY.MotorJavaPrg = motorYProgram;
            MotorZ.MotorJavaPrg = motorZProgram;
        }
        #endregion
    }
}
