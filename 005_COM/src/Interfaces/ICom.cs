/*
 * Describes a serial motor connection that extends IMotorConnection with four NanoTec motor axes
 * (X, Y, Z, Phi), the available COM ports and the active port parameters. It adds events for
 * finished calibration and reached positions, and reports how full the send and receive queues
 * are. Commands cover positioning, referencing, limit switches and speed, and most of them return
 * an EnGoToPosition result or a flag. Port handling goes through the USBtoSerialPort objects
 * passed to the open, quit and close methods.
 */
using System.Collections.Generic;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;

namespace COM.Interfaces
{
    public interface ICom : IMotorConnection
    {
        event DataReceived OnCalibrationDone;

        event PositionReceived OnPositionReached;

        /// <summary>
        /// Sorted by integer key, so enumeration yields the ports in ascending key order.
        /// </summary>
        SortedList<int, string>  AvailableComPorts { get; }

        USBtoSerialPort PortParamater { get; }

        IPosition ActualPosition { get; set; }

        IMotorNanoTec MotorX { get; set; }

        IMotorNanoTec MotorY { get; set; }

        IMotorNanoTec MotorZ { get; set; }

        IMotorNanoTec MotorPhi { get; set; }

        void InitComport();

        int GetFillingLevelSendQueue( );

        int GetFillingLevelRcvQueue();

        string GetMotorXUserProgramVersion();

        string GetMotorYUserProgramVersion();

        string GetMotorZUserProgramVersion();

        EnGoToPosition GoToZlimitPosition(IPosition position, int mode, int zLimit, int timeout);

        EnManualDriveState MovingXYAxisEnabled();

        void LockSerialPort();

        double MoveRelative(int motoraddress, int value);

        void InitSerialPort();

        void OpenPort(USBtoSerialPort serialPort);

        void QuittPort(USBtoSerialPort serialPort);

        void ClosePort(USBtoSerialPort serialPort);

        void InitJavaPrg( );

        void Write(char[] buff, int offset, int count);

        void InfoVersion( );

        bool ReferenceAxis(int motoraddress, int direction);

        bool GoToLimitSwitch(int motoraddress, int direction);

        EnGoToPosition GotoPosition(IPosition pos, int mode);

        void SetSpeed( int motoraddress, int tick);

        int AdaptTransportPosition(int mode);
    }
}
