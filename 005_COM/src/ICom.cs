using System.Collections.Generic;
using PRIDANEX.Profile.Types;

namespace COM
{
    /// <summary>
    /// Interface for communication via serial port.
    /// </summary>
    public interface ICom
    {
        /// <summary>
        /// ICom does not derive from IDisposable, so Dispose must be called explicitly; a using
        /// block on an ICom variable won't compile.
        /// </summary>
        event DataReceived OnDataReceived;

        /// <summary>
        /// Uses the DataReceived delegate as well, so handlers of both events take one string.
        /// </summary>
        event DataReceived OnDataSend;

        event DataReceived OnCalibrationDone;

        /// <summary>
        /// Passes the reached Position, unlike the string-based events.
        /// </summary>
        event PositionReceived OnPositionReached;

        event DataReceived OnPickerSwitchOn;

        event DataReceived OnPickerSwitchOff;

        event FunctionDone OnInitDone;

        /// <summary>
        /// Raised with the limit state of all three axes at once.
        /// </summary>
        event LimitObject OnLimitStopReached;

        event DataReceived OnReferencePositionReached;

        event PositionChanged OnActualPositionChanged;

        int GetFillingLevelSendQueue();

        int GetFillingLevelRcvQueue();

        void ResetPositions();

        void LockSerialPort();

        Motor GetMotor(int id);

        Position GetActualPosition();

        /// <summary>
        /// releases unmanaged and - optionally - managed resources
        /// </summary>
        void Dispose();

        void HeatingToLaser();
        void CameraToLaser();
        void HeatingToPicker();
        void HeatingToCamera();

        /// <summary>
        /// MotorIDentifikation
        /// Schrittweite, Position
        /// Move with encoderfeedback
        /// </summary>
        double MoveRelative(int motoraddress, int value);

        void SequenceSet(int motoraddress, string direction);

        /// <summary>
        /// Stores the current position under an EnPositions name; GetPosition reads it back by the
        /// same name.
        /// </summary>
        void SaveActualPositionAs(EnPositions pos);
        Position GetPosition(EnPositions pos);

        /// <summary>
        /// Initialize System
        /// </summary>
        /// <param name="fileName1">Path to Motor.ini</param>
        /// <param name="fileName2">Path to USBPort.ini</param>
        /// <param name="fileName3">Path to Limits.ini</param>
        void InitSystem(string iniPath, string fileName1, string fileName2, string fileName3);

        /// <summary>
        /// Initialize the serial ports
        /// </summary>
        void InitSerialPort();

        /// <summary>
        /// Öffnet den seriellen Port
        /// </summary>
        /// <param name="serialPort"></param>
        /// <returns></returns>
        void OpenPort(USBtoSerialPort serialPort);

        void QuittPort(USBtoSerialPort serialPort);

        void ClosePort(USBtoSerialPort serialPort);

        /// <summary>
        /// All Motors will be configured.
        /// </summary>
        void Setup(int setup);

        void Service(int setup);

        /// <summary>
        /// All Limitswitches will be configured.
        /// </summary>
        void InitLimits();

        /// <summary>
        /// All Motors will be configured.
        /// initJava = false, just initialize the paramater from xml-file
        /// initJava = true, send EnMotorCommands to java-program
        /// </summary>
        void InitMotors(bool initJava);

        void InitJavaPrg();

        void InitComport();

        void Write(char[] buff, int offset, int count);

        void InfoVersion();

        void ReferenceSystem();

        /// <summary>
        /// Both take a motor address and an int direction and report the outcome as bool.
        /// </summary>
        bool ReferenceAxis(int motoraddress, int direction);

        bool GoToLimitSwitch(int motoraddress, int direction);

        void ReadPosition();

        /// <summary>
        /// Manuelles verfahren nach rechts
        /// </summary>
        /// <returns>Returns true if the limit is reached else false</returns>
        EnManualDriveState ManualDriveRight(int motoraddress);

        /// <summary>
        /// Manuelles verfahren nach links
        /// </summary>
        /// <returns>Returns true if the limit is reached else false</returns>
        EnManualDriveState ManualDriveLeft(int motoraddress);

        /// <summary>
        /// Bewegung von X und Y Achse.
        /// </summary>
        /// <returns>Returns true if the limit is reached else false</returns>
        EnManualDriveState MovingXYAxisEnabled();

        EnStatus InitMotorControlBoard(int motoraddress);

        int ManualStop(int motoraddress);

        void MotorStop();

        bool GetFWMode();

        string GetMotorXUserProgramVersion();
        string GetMotorYUserProgramVersion();
        string GetMotorZUserProgramVersion();

        /// <summary>
        /// GotoPosition (lower-case t) takes no timeout. The GoToPosition overloads,
        /// GoToFixPosition, OnGoToPosition and GoToZlimitPosition take one, which the four-argument
        /// GoToPosition documents in seconds.
        /// </summary>
        EnGoToPosition OnGoToPosition(EnPositions pos, int mode, int timeout);

        EnGoToPosition GotoPosition(Position pos, int mode);

        EnGoToPosition GoToZlimitPosition(Position position, int mode, int zLimit, int timeout);

        /// <summary>
        /// ChangeSpeed returns an int and SetSpeed returns nothing; both take a motor address and a
        /// tick value.
        /// </summary>
        int ChangeSpeed(int motoraddress, int tick);

        void SetSpeed(int motoraddress, int tick);

        int GetSteps(int motoraddress, int distance);

        EnGoToPosition GoToFixPosition(EnPositions pos, int mode, int timeout);

        /// <summary>
        /// The overload below takes pipetteSwitchOff by ref, so the implementation can change the
        /// caller's variable.
        /// </summary>
        EnGoToPosition GoToPosition(Position pos, int mode, int timeout);
        /// <summary>
        /// GoToPosition unterstützt die Gesamtbreiten der Transportschienen
        /// </summary>
        /// <param name="pos">Position</param>
        /// <param name="mode">MoveMode</param>
        /// <param name="timeout">Timeout in Sekunden</param>
        /// <param name="pipetteSwitchOff">ausgeschaltet statt eingeschaltet</param>
        /// <returns></returns>
        EnGoToPosition GoToPosition(Position pos, int mode, int timeout, ref bool pipetteSwitchOff);

        int AdaptTransportPosition(int mode);

        #region Properties

        /// <summary>
        /// Keyed and sorted by int.
        /// </summary>
        SortedList<int, string> AvailableCOMPorts { get; }

        USBtoSerialPort PortParamater { get; }

        /// <summary>
        /// Has a public setter, so any holder of ICom can set or clear it.
        /// </summary>
        bool StopProcessInProgress { get; set; }

        /// <summary>
        /// SimulationMode and ShortedSimulationMode are separate flags, each settable through the
        /// interface.
        /// </summary>
        bool SimulationMode { get; set; }

        bool ShortedSimulationMode { get; set; }

        #endregion
    }
}
