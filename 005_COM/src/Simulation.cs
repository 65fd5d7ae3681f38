/*
 * Simulates a serial motor controller by answering each outgoing command as if a motor had sent
 * the reply. SendToReceive strips the frame around the command, splits it into a letter key and a
 * value, and maps the key to a command name with MotorParameterNanoTec.GetMotorCommandFromChar. It
 * then pushes a reply string back through serialport.HandleReceivedData. Parsing state lives in
 * static fields, and SetPosition stores targets that ReadPosition later returns. SendAcknowledge
 * separately fakes the end-of-move message after a delay.
 */
using System;
using System.Collections.Generic;
using PRIDANEX.Profile;
using DorviTro.Core.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace COM
{
    /// <summary>
    /// Simulation der Motoren
    /// </summary>
    public static class Simulation
    {
        /// <summary>
        /// Scratch fields for the current parse; they are static and rewritten on every call, so
        /// overlapping calls share them.
        /// </summary>
        private static string _motorAddress;
        private static string _command;
        private static string _motorCommand;
        /// <summary>
        /// Starts as "0" but is overwritten with a copy of the command on every call that gets past
        /// the frame stripping.
        /// </summary>
        private static string _value = "0";
        /// <summary>
        /// Position targets for motors at addresses 1 to 3 (and 4 below); SetPosition writes them
        /// and ReadPosition echoes them, so a read reports the last target as if the move had
        /// finished.
        /// </summary>
        public static string SetMotorXValue = "0";
        public static string SetMotorYValue = "0";
        public static string SetMotorZValue = "0";
        /// <summary>
        /// Has no initial value, so a ReadPosition for address 4 before any SetPosition
        /// concatenates null, and the reply is just "4C".
        /// </summary>
        public static string SetMotorPhiValue;
        /// <summary>
        /// Status values shared by the GetStatus replies; "161" is also the status sent by
        /// SendAcknowledge.
        /// </summary>
        public static string StatusMotorXValue = "161";
        public static string StatusMotorYValue = "161";
        public static string StatusMotorZValue = "161";
        public static string StatusMotorPhiValue = "161";
        


        /// <summary>
        /// Simulation des Serial Ports
        /// </summary>
        /// <param name="serialport">Serial Port</param>
        /// <param name="buffer">Char Array</param>
        public static void SendToReceive(SerialPort serialport, char[] buffer)
        {
            // Any exception in the parsing below is caught at the end. This includes a missing
            // '\r', which makes Remove(-1) throw, a non-numeric value or address in Int32.Parse,
            // and a buffer shorter than two characters.
            try
            {
                // The character at index 1 is taken as the motor address, and index 0 is skipped.
                // Only one character is read, so addresses are single digits.
                _motorAddress = buffer[1].ToString();
                _command = null;
                foreach (var t in buffer)
                    _command = _command + t;
                // Drops the first two characters and then everything from the first '\r'. Example:
                // "#1s250\r" gives address "1" and command "s250".
                if (_command != null) _command = _command.Substring(2);
                if (_command != null) _command = _command.Remove(_command.IndexOf('\r'));
                if (_command != null) _value = (string) _command.Clone();

                int k;
                // valueStart marks the first character that is not a letter or underscore. Starting at
                // Length means an all-letter command leaves _value empty. Example: "s250" gives
                // valueStart = 1, key "s" and value "250".
                int valueStart = _value.Length;
                for (k = 0; k < _value.Length; k++)
                {
                    if ((_value[k] >= 'A' && _value[k] <= 'Z') ||
                        _value[k] == '_' ||
                        (_value[k] >= 'a' && _value[k] <= 'z')
                        )
                        continue;
                    // Only the first such position is kept; later digits or signs do not move valueStart.
                    if (valueStart == _value.Length)
                        valueStart = k;
                }

                string commandKey;
                // Commands containing '$' or '*' use the whole command as the key. Commands
                // containing '>' or '|' use only their first character. All others use the leading
                // letters found by the loop above.
                if (_value.Contains("$") || _value.Contains("*"))
                    commandKey = _command;
                else if (_value.Contains(">") || _value.Contains("|"))
                    commandKey = _value.Remove(1);
                else
                    commandKey = _value.Substring(0, valueStart);

                // The switch below compares the returned value's ToString text, so the cases must
                // match those names exactly; any other name falls to default and sends no reply.
                _motorCommand = MotorParameterNanoTec.GetMotorCommandFromChar(commandKey).ToString();
                // The value is cut at valueStart even in the '$', '*', '>' and '|' cases, so for
                // these it can differ from what the key covered.
                _value = _value.Substring(valueStart);

                switch (_motorCommand)
                {
                    // Only modes 1, 2, 4 and 5 are answered; any other number sends nothing. An
                    // empty or non-numeric value throws and ends up in the catch.
                    case "MotorModus":
                        if (Int32.Parse(_value) == 1)
                            serialport.HandleReceivedData(_motorAddress + "p1");
                        if (Int32.Parse(_value) == 2)
                            serialport.HandleReceivedData(_motorAddress + "p2");
                        if (Int32.Parse(_value) == 4)
                            serialport.HandleReceivedData(_motorAddress + "p4");
                        if (Int32.Parse(_value) == 5)
                            serialport.HandleReceivedData(_motorAddress + "p5");
                        break;
                    case "Current":
                        // Most commands are answered by echoing the address, a one-letter reply
                        // code and the received value.
                        serialport.HandleReceivedData(_motorAddress + 'i' + _value);
                        break;
                    case "HoldUpCurrent":
                        serialport.HandleReceivedData(_motorAddress + 'r' + _value);
                        break;
                    case "DriveStepAngle":
                        serialport.HandleReceivedData(_motorAddress + 'a' + _value);
                        break;
                    case "Direction":
                        serialport.HandleReceivedData(_motorAddress + 'd' + _value);
                        break;
                    case "LoadFromEEprom":
                        serialport.HandleReceivedData(_motorAddress + 'y' + _value);
                        break;
                    case "SendStatus":
                        serialport.HandleReceivedData(_motorAddress + 'J' + _value);
                        break;
                    // Echoes the target and records it per address. Example: "s250" for address 1
                    // replies "1s250" and sets SetMotorXValue to "250". Addresses other than 1 to
                    // 4 are echoed but not stored.
                    case "SetPosition":
                        serialport.HandleReceivedData(_motorAddress + 's' + _value);
                        switch (Int32.Parse(_motorAddress))
                        {
                            case 1:
                                SetMotorXValue = _value;
                                break;
                            case 2:
                                SetMotorYValue = _value;
                                break;
                            case 3:
                                SetMotorZValue = _value;
                                break;
                            case 4:
                                SetMotorPhiValue = _value;
                                break;
                        }
                        break;
                    case "Start":
                        // Start, Interrupt, Sequence, StartJavaScript and GetVersion reply with
                        // fixed codes and no value.
                        serialport.HandleReceivedData(_motorAddress + 'A');
                        break;
                    case "TypeLimitSwitch":
                        serialport.HandleReceivedData(_motorAddress + 'e' + _value);
                        break;
                    case "InversPolarity":
                        serialport.HandleReceivedData(_motorAddress + 'h' + _value);
                        break;
                    case "InitBoard":
                        serialport.HandleReceivedData(_motorAddress + 'h' + _value);
                        break;
                    case "LimitSwitchProperty":
                        serialport.HandleReceivedData(_motorAddress + 'l' + _value);
                        break;
                    case "MicroSteps":
                        serialport.HandleReceivedData(_motorAddress + 'g' + _value);
                        break;
                    case "MinFrequency":
                        serialport.HandleReceivedData(_motorAddress + 'u' + _value);
                        break;
                    case "MaxFrequency":
                        serialport.HandleReceivedData(_motorAddress + 'o' + _value);
                        break;
                    case "AccelerateRamp":
                        serialport.HandleReceivedData(_motorAddress + 'b' + _value);
                        break;
                    case "BreakRamp":
                        serialport.HandleReceivedData(_motorAddress + 'B' + _value);
                        break;
                    case "ReversalOffset":
                        serialport.HandleReceivedData(_motorAddress + 'z' + _value);
                        break;
                    case "Repetition":
                        serialport.HandleReceivedData(_motorAddress + 'W' + _value);
                        break;
                    case "Interrupt":
                        serialport.HandleReceivedData(_motorAddress + 'P');
                        break;
                    case "Sequence":
                        serialport.HandleReceivedData(_motorAddress + 'N');
                        break;
                    case "StartJavaScript":
                        serialport.HandleReceivedData(_motorAddress + "JA");
                        break;
                    case "SetOutput":
                        serialport.HandleReceivedData(_motorAddress + 'Y' + _value);
                        break;
                    case "ResetPosition":
                        serialport.HandleReceivedData(_motorAddress + 'D' + _value);
                        break;
                    case "GetVersion":
                        serialport.HandleReceivedData(_motorAddress + 'v');
                        break;
                    case "GetStatus":
                        // Only addresses 1 to 4 get a status reply of the form address, '$' and
                        // the stored status; other addresses get none.
                        switch (Int32.Parse(_motorAddress))
                        {
                            case 1:
                                serialport.HandleReceivedData(_motorAddress + '$' + StatusMotorXValue);
                                break;
                            case 2:
                                serialport.HandleReceivedData(_motorAddress + '$' + StatusMotorXValue);
                                break;
                            case 3:
                                serialport.HandleReceivedData(_motorAddress + '$' + StatusMotorXValue);
                                break;
                            case 4:
                                serialport.HandleReceivedData(_motorAddress + '$' + StatusMotorXValue);
                                break;
                        }
                        break;
                    case "WriteDrivingSet":
                        serialport.HandleReceivedData(_motorAddress + '>');
                        break;
                    case "PolePairs":
                        serialport.HandleReceivedData(_motorAddress + ":CL_motor_pp");
                        break;
                    case "ReadPosition":
                        // Returns the last stored SetPosition target for the address, prefixed
                        // with 'C'; until one is set, addresses 1 to 3 report the initial "0".
                        switch (Int32.Parse(_motorAddress))
                        {
                            case 1:
                                serialport.HandleReceivedData(_motorAddress + 'C' + SetMotorXValue);
                                break;
                            case 2:
                                serialport.HandleReceivedData(_motorAddress + 'C' + SetMotorYValue);
                                break;
                            case 3:
                                serialport.HandleReceivedData(_motorAddress + 'C' + SetMotorZValue);
                                break;
                            case 4:
                                serialport.HandleReceivedData(_motorAddress + 'C' + SetMotorPhiValue);
                                break;
                        }
                        break;
                    case "ReadAddress":
                        // Unlike the other replies, this one carries its own '\r' terminator.
                        serialport.HandleReceivedData(_motorAddress + "M+1\r");
                        break;
                    case "SetID":
                        serialport.HandleReceivedData(_motorAddress + ":mt");
                        break;
                    case "Stop":
                        serialport.HandleReceivedData(_motorAddress + 'S');
                        break;
                    default:

                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception text is traced and the error is reported; the method then returns
                // without sending any reply for that command.
                Trace.Write(TraceTypes.Error, string.Format(ex.ToString()));
                ExceptionHandling.OnCallError(ControlError.SimulationError, ErrorState.Error, false);
            }
        }


        /// <summary>
        /// Simulation des Akunoledge vom Motor
        /// </summary>
        /// <param name="serialport"></param>
        /// <param name="motoraddress"></param>
        /// <param name="calculatedMotorDrivingTime"></param>
        public static void SendAcknowledge(SerialPort serialport, int motoraddress, double calculatedMotorDrivingTime)
        {
            // Returns at once; the delay and the acknowledge run on the thread pool, and the
            // caller does not wait for them.
            Task<string> t = Task.Factory.StartNew((callDuration) =>
            {
                // The driving time is truncated to int before the task starts and used as
                // milliseconds. Example: 1500.9 sleeps 1500 ms.
                Thread.Sleep((int) callDuration);
                return string.Format("Duration time was {0}.", (callDuration).ToString());
            }, ((int) calculatedMotorDrivingTime));

            // Runs only after the sleep has finished, so the acknowledge arrives roughly one
            // driving time after the call.
            t.ContinueWith((ant) =>
            {
                Console.WriteLine(ant.Result);
                // Builds the acknowledge as "00", the address and "j161". Example: motoraddress 2
                // gives "002j161".
                serialport.HandleReceivedData("00" + motoraddress + "j161");
            }
                );
        }
    }
}
