/*
 * Defines the callback delegates and the contract for a connection driving the X, Y, Z and Phi
 * motors. Callers read and set the stop and simulation flags and subscribe to events for sent and
 * received messages, picker switching, init completion, limit stops, the reference position and
 * position changes. They then call methods that initialize, reference and move the system. Named
 * positions are saved and fetched by EnPositions keys. Movement calls report an EnGoToPosition
 * result, manual drive calls an EnManualDriveState, and the board init an EnStatus.
 */
using EvdeNo.MotionControl.Enums;

namespace EvdeNo.MotionControl.Interfaces
{
    public delegate void DataReceived(string eMsg);
    public delegate void PositionChanged(EnMotor motor, int value);
    public delegate void FunctionDone();
    /// <summary>
    /// The limit stop callback receives one LimitStopAxis for each of its X, Y and Z parameters.
    /// </summary>
    public delegate void LimitObject(LimitStopAxis limitStopX, LimitStopAxis limitStopY, LimitStopAxis limitStopZ);

    public interface IMotorConnection
    {
        bool StopProcessInProgress { get; set; }
        bool SimulationMode { get; set; }
        bool ShortedSimulationMode { get; set; }
        event DataReceived OnDataReceived;
        event DataReceived OnDataSend;
        event DataReceived OnPickerSwitchOn;
        event DataReceived OnPickerSwitchOff;
        event FunctionDone OnInitDone;
        event LimitObject OnLimitStopReached;
        event DataReceived OnReferencePositionReached;
        event PositionChanged OnActualPositionChanged;
        void ResetPositions();
        IMotor GetMotor(int id);
        IPosition GetActualPosition();
        void Dispose();

        void HeatingToLaser();
        void CameraToLaser();
        void HeatingToPicker();
        void HeatingToCamera();

        void SequenceSet(int motoraddress, string direction);
        void SaveActualPositionAs(EnPositions pos);
        IPosition GetPosition(EnPositions pos);
        void InitSystem(string iniPath, string fileName1, string fileName2, string fileName3);
        void Setup(int setup);
        void Service(int setup);
        void InitLimits();
        void InitMotors(bool initJava);
        void ReferenceSystem();
        void ReadPosition();
        EnManualDriveState ManualDriveRight(int motoraddress);
        EnManualDriveState ManualDriveLeft(int motoraddress);
        EnGoToPosition GoToFixPosition(EnPositions pos, int mode, int timeout);
        EnStatus InitMotorControlBoard(int motoraddress);
        int ManualStop(int motoraddress);
        void MotorStop();
        bool GetFWMode();
        EnGoToPosition OnGoToPosition(EnPositions pos, int mode, int timeout);
        int ChangeSpeed(int motoraddress, int tick);
        int GetSteps(int motoraddress, int distance);
        EnGoToPosition GoToPosition(IPosition pos, int mode, int timeout);
        /// <summary>
        /// This overload passes a flag by ref, so the implementation can change the caller's
        /// variable.
        /// </summary>
        EnGoToPosition GoToPosition(IPosition pos, int mode, int timeout, ref bool pipetteSwitchOff);
    }
}
