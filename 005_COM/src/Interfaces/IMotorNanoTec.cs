/*
 * Describes one NanoTec stepper-motor axis on top of IMotor: its current speed, position and mode,
 * the parameters it was configured with, and a polling timer for reading its state back. Outgoing
 * text is handed out through the OnSendData event as a character buffer. Movement can be absolute,
 * relative, manual or towards a limit switch. Two flags select control by automatic status
 * acknowledgement or by motor driving time, with an offset and a calculation method for that time.
 */
using System.Timers;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using static PRIDANEX.Profile.Types;

namespace COM.Interfaces
{
    public interface IMotorNanoTec :IMotor
    {
        string[] MotorJavaPrg { get; set; }

        /// <summary>
        /// A System.Timers.Timer, so its Elapsed handler runs on a thread-pool thread rather than
        /// on the caller's thread.
        /// </summary>
        Timer PollingTimer { get; }

        ModeHandling Mode { get; set; }

        int ActualSpeed { get; set; }

        int ActualPosition { get; set; }

        bool SimulationMode { get; set; }

        bool CalculatedTimeGone { get; set; }
  
        bool ControlByAutoStatusAcknowledge { get; set; }

        bool ControlByMotorDrivingTime { get; set; }

        double MotorDrivingTimeOffset { get; set; }

        MotorProperties MotorProperties { get; set; }

        event SendData OnSendData;

        void SetMotorSpeed(int speedMode);

        void InitControlUnit( );

        /// <summary>
        /// The two overloads accept the motor state either as an integer code or as an error
        /// string, and both give an EnGoToPosition result.
        /// </summary>
        EnGoToPosition CheckMotorState(int value);

        EnGoToPosition CheckMotorState(string error);

        void ResetMotorState();

        bool StartPolling( );

        bool StopPolling();

        bool IsValidAndIsStarted();

        void ReadFromControl();

        void ReferenceExternal();

        void GoToLimitSwitch(int direction);

        void TryConnect();

        void Setup(int setup);

        void Service(int setup);

        void InitLimits(int posLeft, int posRight);

        void Init(bool newFW, bool initJava);

        bool SetDirection(int direction);

        void InitJavaPrg();

        double MoveAbsolute(int value);

        double MoveRelative(int value);

        void ReleaseLimits();

        void GetVersion( );

        void Sequence( string direction);

        void SetDriveProperties(int minFrequency, int maxFrequency,int accelerateRamp, int breakeRamp);

        void ChangeMotorSpeed(int maxFrequency);

        void RequestReadPosition();

        void ManualDriveRight();

        void ManualDriveLeft();

        void MotorStop(bool polling);

        void GetStatus();

        void PrepareMotorForFirstStart();

        void ResetPosition();

        void ConnectToMotor();

        double CalculateMotorDrivingTime(double value);
    }
}
