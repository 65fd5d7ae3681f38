/*
 * Declares the delegate signatures used for callbacks across the motor communication layer:
 * sending raw character buffers, dispatching motor commands and functions by motor address,
 * reporting received commands and errors, feeding the send and receive queues, and handling limit
 * stops.
 */
using System;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;

namespace COM
{
    public delegate void SendData(Char[] buff);

    public delegate void ExecuteMotorCommand(int motorAddress, EnMotorCommand enMotorCommand);

    public delegate void SendReceivedCommand(string command);

    public delegate void SendJavaError(int motorAddress,string error);

    public delegate void DlgSendEntryQueue(char[] command);
    public delegate void DlgRcvEntryQueue(string acknowledge, ParsedMotorCommand pmc);

    internal delegate EnGoToPosition GotoFixPosition(EnPositions pos, int mode, int timeout);
    



    public delegate void ExecuteMotorFunction(int motorAddress, EnMotorFunction enMotorCommand,int value);

    internal delegate void Reference( );

    public delegate void LimitStopHandling(string limitStop);
  
    internal delegate void ScanPorts(string eMsg);
}
