/*
 * Bridges a serial line and the motor-control logic with two polling worker threads and a set of
 * shared queues. Outgoing command arrays go into a send queue, and SendPortDispatcher writes them
 * one at a time, waiting for a matching parsed reply in rcvqueue and resending if none arrives.
 * Incoming text is gathered by SerialPortDataReceived, split at '\r' and parsed by
 * HandleReceivedData, which adds the parsed reply to rcvqueue for that matching and also hands the
 * raw line and parsed command to the receive queues. RcvPortDispatcher takes each pair off those
 * queues and, depending on the command and the state of the Com object, raises events, changes
 * motor modes or reports reached positions. Set the port properties, call Open, and set
 * RcvDispatcher and SendDispatcher to true before StartDispatchThreads, or both loops return at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using COM.Interfaces;
using PRIDANEX.Profile;
using static PRIDANEX.Profile.Types;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using DorviTro.Core.Diagnostics;
using System.Linq;
using Trace = DorviTro.Core.Diagnostics.Trace;



namespace COM
{
    using System.Reflection;

    using log4net;

    /// <summary>
    /// Holds its own System.IO.Ports.SerialPort, and needs the concrete Com passed to the
    /// constructor for motor modes, positions and picker calls.
    /// </summary>
    public class SerialPort
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Milliseconds each dispatcher sleeps between checks of its queue.
        /// </summary>
        private const int Dispatchersleeptime = 20;
        /// <summary>
        /// Milliseconds a sent command must have waited for a reply before any resend is allowed.
        /// </summary>
        private const int Waitforresponse = 3000;
        /// <summary>
        /// Resend count that, once exceeded, makes the send paths report that the port does not
        /// respond.
        /// </summary>
        private const int Maxrepetitions = 5;

        #region Variables

        //Delegate
        public DlgRcvEntryQueue DlgRcvEntry;
        /// <summary>
        /// Bound to SendPortEntryQueue in the constructor; SerialPortDataSend queues outgoing
        /// commands through it.
        /// </summary>
        private readonly DlgSendEntryQueue dlgSendEntry;

        //Eventhandling
        public event ExecuteMotorCommand OnExecuteMotorCommand;
        /// <summary>
        /// Raised from the receive dispatcher with a motor id, a function and an integer value such
        /// as a motor state or a position.
        /// </summary>
        public event ExecuteMotorFunction OnExecuteMotorFunction;
        public event SendReceivedCommand OnSendReceivedCommand;
        public event SendJavaError OnSendJavaError;
        public event LimitStopHandling OnLimitStopHandling;

        //Threads
        private readonly Thread RcvAcknowledgeDispatchThread;
        private readonly Thread SendCommandDispatchThread;

        //Locker
        private readonly Mutex RcvEnqueueMutex;
        private readonly Mutex RcvDequeueMutex;
        private readonly Mutex SendEnqueueMutex;
        private readonly Mutex SendDequeueMutex;
        /// <summary>
        /// Static, so every instance shares this one lock; it guards rcvqueue between
        /// HandleReceivedData, which adds, and FindAndRemoveFromQueue, which removes.
        /// </summary>
        private static readonly object QueueLocker = new object();

        //Queue
        public readonly Queue RcvEntryAcknowledgeQueue;
        /// <summary>
        /// Filled in step with RcvEntryAcknowledgeQueue: each enqueue adds one raw line here and
        /// one parsed command there under the same mutex, so the dispatcher can take them off as a
        /// pair.
        /// </summary>
        private readonly Queue RcvEntryPmcQueue;
        private bool rcvDispatcher;
        public readonly Queue SendEntryCommandQueue;
        private readonly Queue SendEntryPmcQueue;
        private bool sendDispatcher;
        /// <summary>
        /// Parsed replies not yet matched to a sent command; the send paths poll it through
        /// FindAndRemoveFromQueue.
        /// </summary>
        private readonly ArrayList rcvqueue;

        //Positions
        public IPosition ActPos;
        public IPosition CorrectPos;


        private readonly Stopwatch stopwatch;

        //Allgemein
        private readonly object writeLock;
        private readonly object receiveLock = new object();
        private readonly System.IO.Ports.SerialPort serialPort;
        /// <summary>
        /// Set when the motor 3 reply code 1010 is handled, and cleared by the next motor 3
        /// position reply, which first sends the picker switch-off.
        /// </summary>
        private bool _requestToSentSwitchOffCommando;

        /// <summary>
        /// Text read from the port that has not yet been cut into '\r'-terminated lines; a trailing
        /// partial line stays here until more data arrives.
        /// </summary>
        private string receivedData;
        private bool simulationMode;
        private bool
            extendedLoggingMode;

        /// <summary>
        /// Kept as a field so the catch block of the receive dispatcher can log the line being
        /// processed when an exception ends the loop.
        /// </summary>
        private string rcvCommand;

        //Ref
        private readonly Com _com;

        #endregion

        #region Eventhandling

        #endregion

        #region Initialize ComPort

        /// <summary>
        /// Builds the queues and mutexes, wires the port's DataReceived event and creates the two
        /// dispatcher threads without starting them. Throws ArgumentNullException when com is null
        /// or is not a Com.
        /// </summary>
        public SerialPort(ICom com)
        {
            RcvEnqueueMutex = new Mutex();
            RcvDequeueMutex = new Mutex();
            RcvEntryAcknowledgeQueue = new Queue();
            RcvEntryPmcQueue = new Queue();
            SendEnqueueMutex = new Mutex();
            SendDequeueMutex = new Mutex();
            SendEntryCommandQueue = new Queue();
            SendEntryPmcQueue = new Queue();

            stopwatch = new Stopwatch();

            writeLock = new object();
            rcvqueue = new ArrayList();
            ActPos = new PositionHR600(0, 0, 0, 0, 0x0F);
            CorrectPos = new PositionHR600(0, 0, 0, 0, 0x0F);
            this.receivedData = "";

            // The cast is needed because the dispatchers use Com members such as MotorX, State and
            // PositionManager.
            this._com = com as Com;
            if (this._com == null)
                throw new ArgumentNullException("Parameter ICom com darf nicht null sein (und muss vom Typ Com sein)!");

            serialPort = new System.IO.Ports.SerialPort();
            // Attached before the port is opened, so data arriving right after Open is already
            // handled.
            serialPort.DataReceived += SerialPortDataReceived;

            stopwatch.Start();

            // DlgRcvEntry is public, so other code can call it to push lines into the receive
            // queues as if they came from the port.
            DlgRcvEntry = RcvPortEntryQueue;
            dlgSendEntry = SendPortEntryQueue;

            RcvEntryAcknowledgeQueue.Clear();
            RcvEntryPmcQueue.Clear();
            SendEntryCommandQueue.Clear();
            SendEntryPmcQueue.Clear();

            // Created here but started only by StartDispatchThreads; both loops read their flags
            // once at the top of each round.
            RcvAcknowledgeDispatchThread = new Thread(RcvPortDispatcher);
            RcvAcknowledgeDispatchThread.Name = "RcvAcknowledgeDispatchThread";
            SendCommandDispatchThread = new Thread(SendPortDispatcher);
            SendCommandDispatchThread.Name = "RcvSendCommandDispatchThread";

            // Every processed line is forwarded to the Com object through this event.
            OnSendReceivedCommand += _com.OnCallSendReceivedCommand;
        }

        /// <summary>
        /// Empties the queues and clears both dispatcher flags; each loop ends the next time it
        /// tests its flag, but a send still waiting for its reply stays in that wait until it ends.
        /// The port is neither closed nor unsubscribed here.
        /// </summary>
        public void Dispose()
        {
            _logger.Debug("Try to dispose.");
            RcvEntryAcknowledgeQueue.Clear();
            RcvEntryPmcQueue.Clear();
            rcvDispatcher = false;

            SendEntryCommandQueue.Clear();
            SendEntryPmcQueue.Clear();
            sendDispatcher = false;
            _logger.Debug("Disposing done.");
        }

        public bool SimulationMode
        {
            get { return simulationMode; }
            set { simulationMode = value; }
        }

        public bool ExtendedLoggingMode
        {
            get { return extendedLoggingMode; }
            set { extendedLoggingMode = value; }
        }

        /// <summary>
        /// Must be true before the receive thread starts; setting it false lets the loop end after
        /// its current item.
        /// </summary>
        public bool RcvDispatcher
        {
            get { return rcvDispatcher; }
            set { rcvDispatcher = value; }
        }

        public bool SendDispatcher
        {
            get { return sendDispatcher; }
            set { sendDispatcher = value; }
        }

        /// <summary>
        /// Adds one received line and its parsed command to the two receive queues; called
        /// asynchronously from HandleReceivedData through DlgRcvEntry.
        /// </summary>
        public void RcvPortEntryQueue(string acknowledge, ParsedMotorCommand pmc)
        {
            try
            {
                // The same mutex is taken by the dispatcher while it dequeues, so a pair is never
                // split between an enqueue and a dequeue.
                RcvEnqueueMutex.WaitOne();
                RcvEntryAcknowledgeQueue.Enqueue(acknowledge);
                RcvEntryPmcQueue.Enqueue(pmc);
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Error, string.Format(e.ToString()));
                ExceptionHandling.OnCallError(ControlError.CommonControlError, ErrorState.Error, true);
            }
            finally
            {
                RcvEnqueueMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Queues a whole command array for the send dispatcher; the dispatcher takes the same
        /// mutex when it dequeues.
        /// </summary>
        private void SendPortEntryQueue(char[] command)
        {
            try
            {
                SendEnqueueMutex.WaitOne();
                SendEntryCommandQueue.Enqueue(command);
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Error, string.Format(e.ToString()));
                ExceptionHandling.OnCallError(ControlError.CommonControlError, ErrorState.Error, true);
            }
            finally
            {
                SendEnqueueMutex.ReleaseMutex();
            }
        }

        #endregion

        #region Rcv Port

        /// <summary>
        /// Runs on its own thread until rcvDispatcher turns false, handling one received line per
        /// round. Any exception leaves the loop, so the thread ends after logging it.
        /// </summary>
        private void RcvPortDispatcher()
        {
            try
            {
                while (rcvDispatcher)
                {
                    Thread.Sleep(Dispatchersleeptime);
                    // Only this thread dequeues, so counts above zero seen here still hold when
                    // the items are taken; a pair caught halfway through its enqueue is picked up
                    // on the next round.
                    if (RcvEntryAcknowledgeQueue.Count > 0
                        &&
                        RcvEntryPmcQueue.Count > 0)
                    {
                        // Held for the whole handling of one item; the enqueue mutex is held only
                        // for the two dequeues so that producers are not blocked while events run.
                        RcvDequeueMutex.WaitOne();

                        RcvEnqueueMutex.WaitOne();
                        rcvCommand = (string)RcvEntryAcknowledgeQueue.Dequeue();
                        var pmc = (ParsedMotorCommand)RcvEntryPmcQueue.Dequeue();
                        RcvEnqueueMutex.ReleaseMutex();

                        //Searching for special motor commands coming from hr600
                        if (pmc != null)
                        {
                            // Status replies: the value is forwarded as the motor state, and a set
                            // lowest bit requests a position read.
                            if (pmc.Command == EnMotorCommand.MotorResponse

                                || pmc.Command == EnMotorCommand.GetStatus)
                            {
                                // Values that are empty or just a sign carry no number and are
                                // skipped.
                                if (pmc.Value != "" && pmc.Value != "+" && pmc.Value != "-")
                                {
                                    if (OnExecuteMotorFunction != null)
                                        OnExecuteMotorFunction(pmc.MotorId,
                                            EnMotorFunction.EnSetMotorState,
                                            Int32.Parse(pmc.Value));

                                    // Example: value "5" is binary 101, bit 0 is set, so a
                                    // ReadPosition for that motor is started asynchronously; value
                                    // "4" starts none. Byte.Parse throws for values above 255,
                                    // which ends this loop.
                                    if ((Byte.Parse(pmc.Value) & 0x01) == 0x01)
                                    {
                                        //EnUpdatePosition
                                        if (OnExecuteMotorCommand != null)
                                            OnExecuteMotorCommand.BeginInvoke(pmc.MotorId,
                                                EnMotorCommand.ReadPosition,
                                                null,
                                                null);

                                    }
                                }
                            }

                            // Only replies, not requests, carry a position; motors 1 to 4 each get
                            // EnUpdatePosition with the parsed value, and other ids are ignored.
                            if (pmc.Command == EnMotorCommand.ReadPosition)
                            {
                                if (!pmc.Request)
                                {
                                    if (pmc.Value != "" && pmc.Value != "+" && pmc.Value != "-")
                                    {
                                        switch (pmc.MotorId)
                                        {
                                            case 1:
                                                {
                                                    if (OnExecuteMotorFunction != null)
                                                        OnExecuteMotorFunction(1,
                                                            EnMotorFunction.EnUpdatePosition,
                                                            Int32.Parse(pmc.Value));
                                                    break;
                                                }
                                            case 2:
                                                {
                                                    if (OnExecuteMotorFunction != null)
                                                        OnExecuteMotorFunction(2,
                                                            EnMotorFunction.EnUpdatePosition,
                                                            Int32.Parse(pmc.Value));
                                                    break;
                                                }
                                            case 3:
                                                {
                                                    if (OnExecuteMotorFunction != null)
                                                        OnExecuteMotorFunction(3,
                                                            EnMotorFunction.EnUpdatePosition,
                                                            Int32.Parse(pmc.Value));
                                                    _logger.Debug("EnUpdatePosition");
                                                    // Completes the sequence begun by reply code 1010:
                                                    // that code requested a motor 3 position read and
                                                    // set the flag; replies are handled one at a time on
                                                    // this thread, so the flag is already set when the
                                                    // resulting position reply gets here.
                                                    if (_requestToSentSwitchOffCommando)
                                                    {
                                                        _com.PickerSwitchOff("PickerSwitchOff");
                                                        _requestToSentSwitchOffCommando = false;
                                                        _logger.Debug("_requestToSentSwitchOffCommando = false");
                                                    }
                                                    break;
                                                }
                                            case 4:
                                                {
                                                    if (OnExecuteMotorFunction != null)
                                                        OnExecuteMotorFunction(4,
                                                            EnMotorFunction.EnUpdatePosition,
                                                            Int32.Parse(pmc.Value));
                                                    break;
                                                }
                                        }
                                    }
                                }
                            }

                            // The raw line is handed on with the motor id so the error can be
                            // reported.
                            if (pmc.JavaERROR)
                            {
                                if (OnSendJavaError != null)
                                    OnSendJavaError(pmc.MotorId, rcvCommand); //Inform via error hanlding
                            }

                            // The character at index 2 selects motor X, Y or Z (1, 2 or 3), and
                            // the four characters from index 7 select the action.
                            if (pmc.JavaCommand)
                            {
                                // Lines without "Ji" or with 10 characters or fewer are not
                                // decoded here.
                                if (rcvCommand.Contains("Ji") && rcvCommand.Length > 10)
                                {
                                    switch (rcvCommand.Substring(2, 1))
                                    {
                                        case "1":
                                            switch (rcvCommand.Substring(7, 4))
                                            {
                                                case "1001":
                                                    // The two characters from index 11 are parsed as the
                                                    // motor's version number.
                                                    _com.MotorX.MotorProperties.MotorState.Version = Int32.Parse(rcvCommand.Substring(11, 2));
                                                    break;

                                                case "1003":
                                                    // In setup mode this only shows a message; in any
                                                    // other mode it raises a critical error and drops
                                                    // the motor to idle.
                                                    if (_com.MotorX.Mode.CurrentMode == States.EnSetup)
                                                        ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText(1700));
                                                    else
                                                    {
                                                        ExceptionHandling.OnCallError(ControlError.CriticalAction, ErrorState.Error, false);
                                                        _com.MotorX.Mode.CurrentMode = States.EnIdle;
                                                    }
                                                    break;

                                                // Codes 1004, 1007 and 1008 raise
                                                // OnLimitStopHandling with a text naming the axis;
                                                // 1007 and 1008 also set the motor idle, as 1009
                                                // does alone.
                                                case "1004":
                                                    OnLimitStopHandling?.Invoke("ReleaseX");
                                                    break;

                                                case "1007":
                                                    OnLimitStopHandling?.Invoke("XLeft");
                                                    _com.MotorX.Mode.CurrentMode = States.EnIdle;
                                                    break;

                                                case "1008":
                                                    OnLimitStopHandling?.Invoke("XRight");
                                                    _com.MotorX.Mode.CurrentMode = States.EnIdle;
                                                    break;
                                                case "1009":
                                                    _com.MotorX.Mode.CurrentMode = States.EnIdle;
                                                    break;
                                            }
                                            break;
                                        case "2":
                                            switch (rcvCommand.Substring(7, 4))
                                            {
                                                case "1001":
                                                    {
                                                        _com.MotorY.MotorProperties.MotorState.Version = Int32.Parse(rcvCommand.Substring(11, 2));
                                                        break;
                                                    }
                                                case "1003":
                                                    {
                                                        if (_com.MotorY.Mode.CurrentMode == States.EnSetup)
                                                        {
                                                            ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText(1700));
                                                        }
                                                        else
                                                        {
                                                            ExceptionHandling.OnCallError(ControlError.CriticalAction, ErrorState.Error, false);
                                                            _com.MotorY.Mode.CurrentMode = States.EnIdle;
                                                        }
                                                        break;
                                                    }
                                                case "1004":
                                                    OnLimitStopHandling?.Invoke("ReleaseY");
                                                    break;

                                                case "1007":
                                                    OnLimitStopHandling?.Invoke("YLeft");
                                                    _com.MotorY.Mode.CurrentMode = States.EnIdle;
                                                    break;

                                                case "1008":
                                                    OnLimitStopHandling?.Invoke("YRight");
                                                    _com.MotorY.Mode.CurrentMode = States.EnIdle;
                                                    break;
                                                case "1009":
                                                    _com.MotorY.Mode.CurrentMode = States.EnIdle;
                                                    break;
                                            }
                                            break;
                                        case "3":
                                            switch (rcvCommand.Substring(7, 4))
                                            {
                                                case "1001":
                                                    _com.MotorZ.MotorProperties.MotorState.Version = Int32.Parse(rcvCommand.Substring(11, 2));
                                                    break;

                                                case "1003":
                                                    if (_com.MotorZ.Mode.CurrentMode == States.EnSetup)
                                                        ErrorHandling.OnCallMessageToGui(GenFunc.GetGlobalText(1700));
                                                    else
                                                    {
                                                        ExceptionHandling.OnCallError(ControlError.CriticalAction, ErrorState.Error, false);
                                                        _com.MotorZ.Mode.CurrentMode = States.EnIdle;
                                                    }
                                                    break;

                                                case "1004":
                                                    OnLimitStopHandling?.Invoke("ReleaseZ");
                                                    break;

                                                case "1007":
                                                    OnLimitStopHandling?.Invoke("ZLeft");
                                                    _com.MotorZ.Mode.CurrentMode = States.EnIdle;
                                                    break;

                                                case "1008":
                                                    OnLimitStopHandling?.Invoke("ZRight");
                                                    _com.MotorZ.Mode.CurrentMode = States.EnIdle;
                                                    break;
                                                case "1009":
                                                    _com.MotorZ.Mode.CurrentMode = States.EnIdle;
                                                    break;
                                                // Only motor Z handles 1010 and 1011. Here a
                                                // position read is started and the flag set, so the
                                                // switch-off is sent once that position reply
                                                // arrives.
                                                case "1010":
                                                    OnExecuteMotorCommand?.Invoke(3, EnMotorCommand.ReadPosition);

                                                    // set a flag to send the picker switch off after last query position comman
                                                    _requestToSentSwitchOffCommando = true;
                                                    _logger.Debug("Kommando 1010 gesendet, _requestToSentSwitchOffCommando = true");
                                                    break;
                                                // Starts a position read and switches the picker on
                                                // right away, without waiting for the reply.
                                                case "1011":
                                                    OnExecuteMotorCommand?.Invoke(3, EnMotorCommand.ReadPosition);

                                                    _com.PickerSwitchOn("PickerSwitchOn");
                                                    _logger.Debug("Kommando 1011 gesendet");
                                                    break;

                                            }
                                            break;
                                    }
                                }
                            }
                            // A second decision on the same line, driven by the Com object's
                            // current operating state rather than the reply's code.
                            switch (_com.State)
                            {
                                // In both drive states an empty Start reply starts that motor, and
                                // once IsValidAndIsStarted holds, EnGoToPositionStart is raised
                                // for motor id 0.
                                case EnState.EnDriveRelative:
                                    if (pmc.Command == EnMotorCommand.Start && pmc.Value == "")
                                    {
                                        if (OnExecuteMotorFunction != null)
                                            OnExecuteMotorFunction(pmc.MotorId, EnMotorFunction.EnMotorStart, 0);
                                    }

                                    if (pmc.Command == EnMotorCommand.Start &&
                                            _com.IsValidAndIsStarted() && OnExecuteMotorFunction != null)
                                        OnExecuteMotorFunction(0, EnMotorFunction.EnGoToPositionStart, 0);
                                    break;
                                case EnState.EnDriveAbsolut:
                                    if (pmc.Command == EnMotorCommand.Start && pmc.Value == "")
                                    {
                                        if (OnExecuteMotorFunction != null)
                                            OnExecuteMotorFunction(pmc.MotorId, EnMotorFunction.EnMotorStart, 0);
                                    }

                                    if (pmc.Command == EnMotorCommand.Start &&
                                            _com.IsValidAndIsStarted() && OnExecuteMotorFunction != null)
                                        OnExecuteMotorFunction(0, EnMotorFunction.EnGoToPositionStart, 0);


                                    // When a position reply matches the target set through
                                    // SetPosition, the target is reported reached and replaced
                                    // with a fresh zero position, so it is not kept for the next
                                    // reply.
                                    if (pmc.Command == EnMotorCommand.ReadPosition && ActPos.IsValidAndCompareAll(_com.ActualPosition))
                                    {
                                        _com.PositionIsReached(ActPos);
                                        ActPos = new PositionHR600(0, 0, 0, 0, 0x0F);
                                    }
                                    break;
                                case EnState.EnCorrectionMode:
                                    if (pmc.Command == EnMotorCommand.Start && pmc.Value == "")
                                    {
                                        if (OnExecuteMotorFunction != null)
                                            OnExecuteMotorFunction(pmc.MotorId, EnMotorFunction.EnMotorStart, 0);
                                    }

                                    if (pmc.Command == EnMotorCommand.Start &&
                                        _com.IsValidAndIsStarted() && OnExecuteMotorFunction != null)
                                        OnExecuteMotorFunction(0, EnMotorFunction.EnGoToPositionStart, 0);

                                    // Reaching the correction position set through
                                    // SetCorrectionPosition sends the axes on to ActPos, then
                                    // replaces the correction position with a zero one.
                                    if (pmc.Command == EnMotorCommand.ReadPosition && CorrectPos.IsValidAndCompareAll(_com.ActualPosition))
                                    {

                                        //Go to selected position
                                        _com.GotoPosition(ActPos, 0);
                                        CorrectPos = new PositionHR600(0, 0, 0, 0, 0x0F);
                                    }
                                    break;

                                case EnState.EnReference:
                                    // With NewFW set, the reference counts as reached once X and Y
                                    // match; otherwise every axis is compared.
                                    if (_com.NewFW)
                                    {
                                        if (pmc.Command == EnMotorCommand.ReadPosition &&
                                            _com.PositionManager.GetPosition(EnPositions.ReferencePosition).IsValidAndCompareX(_com.ActualPosition.X) &&
                                            _com.PositionManager.GetPosition(EnPositions.ReferencePosition).IsValidAndCompareY(_com.ActualPosition.Y))
                                        {
                                            _com.ReferencePositionIsReached("ReferencePosition Reached");
                                        }
                                    }
                                    else
                                    {
                                        if (pmc.Command == EnMotorCommand.ReadPosition && _com.PositionManager.
                                            GetPosition(EnPositions.ReferencePosition).IsValidAndCompareAll(_com.ActualPosition))
                                        {
                                            _com.ReferencePositionIsReached("ReferencePosition Reached");
                                        }
                                    }
                                    break;

                                case EnState.EnCalibrate:
                                    {
                                        // Calibration is done when a position reply shows the
                                        // actual position matching the Com object's NextPosition.
                                        if (pmc.Command == EnMotorCommand.ReadPosition && _com.NextPosition.IsValidAndCompareAll(_com.ActualPosition))
                                        {
                                            _com.CalibrationIsDone("Calibration Position Reached");
                                        }
                                        break;
                                    }
                                case EnState.EnInit:
                                    {
                                        // During init, an address or id reply raises EnStartStop
                                        // for the motor that answered.
                                        if (pmc.Command == EnMotorCommand.ReadAddress ||
                                            pmc.Command == EnMotorCommand.SetID)
                                        {
                                            if (OnExecuteMotorFunction != null)
                                                OnExecuteMotorFunction(pmc.MotorId, EnMotorFunction.EnStartStop, 0);
                                        }
                                        break;
                                    }
                            }
                            if (pmc.Command.ToString() != "" && rcvCommand.Length > 1)
                            {
                                // Switches on EnState, which is read separately from the State
                                // property used above.
                                switch (_com.EnState)
                                {
                                    // In idle state every line of more than one character goes to
                                    // the Com object as scan data.
                                    case EnState.Idle:
                                        rcvCommand.Substring(1, 1);
                                        _com.OnScanDataIsReceived(rcvCommand);
                                        break;

                                    // The whole line, '\r' included, becomes the USB-to-serial
                                    // version text.
                                    case EnState.EnVersion:
                                        rcvCommand.Substring(1, 1);
                                        _com.PortUSBtoSerial.InfoVersion = rcvCommand;
                                        break;

                                    case EnState.EnStatus:
                                        if (rcvCommand.StartsWith("1"))
                                        {
                                            switch (rcvCommand.Substring(2, 1))
                                            {
                                                case "i":
                                                    break;
                                                case "r":
                                                    break;
                                                case "a":
                                                    break;
                                                case "e":
                                                    break;
                                            }
                                        }
                                        else if (rcvCommand.StartsWith("2"))
                                        {
                                            switch (rcvCommand.Substring(2, 1))
                                            {
                                                case "i":
                                                    break;
                                                case "r":
                                                    break;
                                                case "a":
                                                    break;
                                                case "e":
                                                    break;
                                            }
                                        }
                                        else if (rcvCommand.StartsWith("3"))
                                        {
                                            switch (rcvCommand.Substring(2, 1))
                                            {
                                                case "i":
                                                    break;
                                                case "r":
                                                    break;
                                                case "a":
                                                    break;
                                                case "e":
                                                    break;
                                            }
                                        }
                                        else if (rcvCommand.StartsWith("4"))
                                        {
                                            switch (rcvCommand.Substring(2, 1))
                                            {
                                                case "i":
                                                    break;
                                                case "r":
                                                    break;
                                                case "a":
                                                    break;
                                                case "e":
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }
                            // Every line of more than one character is passed on with "\r\n"
                            // appended, after all the handling above.
                            if (rcvCommand.Length > 1)
                            {

                                //Call eventhandler to inform about the received acknowledge command

                                rcvCommand = rcvCommand + "\r\n";
                                if (OnSendReceivedCommand != null)
                                    OnSendReceivedCommand(rcvCommand);
                            }
                        }

                        RcvDequeueMutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                // Logged once; the loop has ended at this point, so no further received lines are
                // dispatched.
                Trace.Write(TraceTypes.Error, string.Format(e.ToString()) + "Received commando from serial port: " + rcvCommand);
            }
        }

        #endregion

        #region Send Port

        /// <summary>
        /// Reads the count without taking the mutex, so the result is only a snapshot.
        /// </summary>
        public int FillingLevelSendQueue()
        {
            return SendEntryCommandQueue.Count;
        }

        public int FillingLevelRcvQueue()
        {
            return RcvEntryAcknowledgeQueue.Count;
        }

        /// <summary>
        /// Runs on its own thread until sendDispatcher turns false, sending one queued command at a
        /// time and waiting for its reply before the next. An exception ends the loop and raises
        /// SendError.
        /// </summary>
        private void SendPortDispatcher()
        {
            try
            {
                while (sendDispatcher)
                {
                    Thread.Sleep(Dispatchersleeptime);
                    // Only this thread dequeues, so a count above zero checked here still holds
                    // after the mutex is taken.
                    if (SendEntryCommandQueue.Count > 0)
                    {
                        SendDequeueMutex.WaitOne();

                        SendEnqueueMutex.WaitOne();
                        var command = (char[])SendEntryCommandQueue.Dequeue();
                        SendEnqueueMutex.ReleaseMutex();

                        Trace.Write(TraceTypes.Info, string.Format("RS232 WriteHandshaked: [{0}] Time:[{1}]", new string(command), stopwatch.ElapsedMilliseconds));
                        var timeToWaitForCommand = new Stopwatch();
                        timeToWaitForCommand.Start();

                        // A command whose third character is '*' is neither written nor waited
                        // for; the state switch below does nothing in any case.
                        if (command[2].CompareTo('*') == 0)
                        {
                            //Allow debug commands
                            switch (_com.State)
                            {
                                case EnState.EnReference:
                                    break;

                                case EnState.EnRead:
                                    break;

                                case EnState.EnDriveAbsolut:
                                    break;
                            }
                        }
                        else
                        {
                            // Simulation mode hands the command to the simulator instead of the
                            // port.
                            if (SimulationMode)
                            {
                                Simulation.SendToReceive(this, command);
                            }
                            else
                            {
                                Write(command, 0, command.Length);
                            }

                            // The timeout doubles after each check: 1000, 2000, 4000, 8000 ms and
                            // so on. The first two checks fall under Waitforresponse, so the first
                            // resend comes after more than 4000 ms, and each further one at the
                            // next doubling.
                            var timeout = 1000;
                            var count = 0;
                            // The command is parsed again on every round and matched against
                            // rcvqueue; a match removes that one reply, so an identical later
                            // reply stays for the next sender.
                            while (!FindAndRemoveFromQueue(ParsedMotorCommand.ParseMotorCommand(new string(command))))
                            {
                                // There is no sleep in this loop; between timeout checks it keeps
                                // scanning rcvqueue.
                                if (timeToWaitForCommand.ElapsedMilliseconds > timeout)
                                {
                                    timeout += timeout;
                                    // Polls the port directly, in case data arrived without a
                                    // DataReceived event; receiveLock keeps this from interleaving
                                    // with the event handler.
                                    SerialPortDataReceived(this, null);
                                    // If the Com object has dropped back to idle, the wait is
                                    // given up and the next command is taken.
                                    if (_com.State == EnState.Idle)
                                        break;

                                    // Raises RS232DoesNotRespond on each check after the sixth
                                    // resend.
                                    if (count > Maxrepetitions)
                                    {
                                        Trace.Write(TraceTypes.Error, string.Format("RS232 Doesn't respond [{0}]", new string(command)));
                                        ExceptionHandling.OnCallError(ControlError.RS232DoesNotRespond, ErrorState.Error, true);
                                    }

                                    if (timeToWaitForCommand.ElapsedMilliseconds > Waitforresponse)
                                    {
                                        Trace.Write(TraceTypes.Error, string.Format("RS232 Repeat[{0}] [{1}]", count, new string(command)));
                                        if (SimulationMode)
                                        {
                                            Simulation.SendToReceive(this, command);
                                        }
                                        else
                                        {
                                            Write(command, 0, command.Length);
                                        }

                                        count += 1;
                                    }
                                }
                            }
                        }
                        // Released only after the reply arrived or the wait was given up, so
                        // commands reach the port strictly in order.
                        SendDequeueMutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Error, string.Format(e.ToString()));
                ExceptionHandling.OnCallError(ControlError.SendError, ErrorState.Error, true);
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Called both by the port's DataReceived event and, with null arguments, by the send paths
        /// when they poll; the arguments are not used.
        /// </summary>
        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Serializes the event thread and those polling calls, since both read the port and
            // change receivedData.
            lock (receiveLock)
            try
            {
                try
                {
                    // Returns whatever bytes are buffered, which can be part of a line or several
                    // lines.
                    string buffer = serialPort.ReadExisting();
                    // Any '?' in the new chunk makes the whole chunk be dropped, including
                    // complete lines in it.
                    if (buffer.Contains("?"))
                    {
                        Trace.Write(TraceTypes.Error, string.Format("RS232 Defect Command Received: [{0}] Time:[{1}]", buffer, stopwatch.ElapsedMilliseconds));
                        buffer = "";
                    }

                    receivedData += buffer;
                }
                catch (System.IO.IOException exc)
                {
                    Trace.Write(TraceTypes.Error, string.Format("Serial Port Timeout"));
                    return;
                }

                Trace.WriteInfo(string.Format("RS232 Data In Buffer: [{0}] Time:[{1}]", receivedData, stopwatch.ElapsedMilliseconds));

                // Example: receivedData "1A 23\r2B\r" gives "1A\r" first, because text from the
                // first space on is cut; HandleReceivedData removes everything through the first
                // '\r', leaving "2B\r", which becomes the second line, and receivedData ends
                // empty.
                while (receivedData.Contains('\r'))
                {
                    // The cut is taken from the start of receivedData and the '\r' put back, so
                    // every line passed on ends in '\r'.
                    string command = receivedData.Substring(0, receivedData.IndexOf('\r')) + '\r';
                    // The first space in receivedData is also the first in this line, since the
                    // line is its prefix; only the text before it is kept.
                    if (command.Contains(" "))
                    {
                        command = command.Substring(0, receivedData.IndexOf(' ')) + '\r';
                    }
                    Trace.Write(TraceTypes.Info, string.Format("RS232 Processing String: [{0}]", command));
                    HandleReceivedData(command);
                }

                // Text with no '\r' stays in receivedData for the next call; it is logged only if
                // longer than one character.
                if (receivedData.Length > 1 && !receivedData.Contains('\r'))
                {
                    Trace.Write(TraceTypes.Error, string.Format("Only a part of command received: [{0}] Time:[{1}]", receivedData, stopwatch.ElapsedMilliseconds));
                }
            }
            catch (Exception exc)
            {
                Trace.Write(TraceTypes.Error, string.Format(exc.ToString()));
            }
        }

        /// <summary>
        /// Consumes one line from receivedData, records the parsed reply for send matching and
        /// passes line and reply on to the receive queues. Public, so lines can also be fed in from
        /// outside the port handler.
        /// </summary>
        public void HandleReceivedData(string command)
        {
            ParsedMotorCommand pmc;

            try
            {
                // Drops everything up to and including the first '\r' of receivedData, which is
                // what advances the caller's loop. It runs before parsing, so a line that does not
                // parse is dropped as well.
                receivedData = receivedData.Substring(receivedData.IndexOf('\r') + 1);
                pmc = ParsedMotorCommand.ParseMotorCommand(command);
                lock (QueueLocker)
                {
                    // Status replies and unparsed lines are not added to rcvqueue, so a sender can
                    // only be matched by other parsed replies.
                    if (pmc.Command != EnMotorCommand.MotorResponse &&
                        pmc.Command != EnMotorCommand.Unknown)
                    {
                        rcvqueue.Add(pmc);
                        Trace.Write(TraceTypes.Info, string.Format("Queue added:[{0}] Size: [{1}]", pmc.Command, rcvqueue.Count));
                    }
                }
                
                // Asynchronous call: this returns at once while RcvPortEntryQueue runs on another
                // thread.
                DlgRcvEntry.BeginInvoke(command, pmc, null, null);
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Error, string.Format(e.ToString()) + "Command: " + command);
                ExceptionHandling.OnCallError(ControlError.CommonControlError, ErrorState.Error, true);
            }
        }

        #endregion

        #region SendPort

        /// <summary>
        /// Queues the whole array; offset and count are not used. Returns true in every case, so
        /// failures show only through the error handler.
        /// </summary>
        public bool SerialPortDataSend(char[] buff, int offset, int count)
        {
            try
            {
                dlgSendEntry.Invoke(buff);
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Error, string.Format(e.ToString()));
                ExceptionHandling.OnCallError(ControlError.CommonControlError, ErrorState.Error, true);
            }
            return true;
        }

        #endregion

        #region DispatchThreads

        /// <summary>
        /// Each thread can be started once; a second call throws ThreadStateException, which is
        /// logged and reported here.
        /// </summary>
        public void StartDispatchThreads()
        {
            try
            {
                RcvAcknowledgeDispatchThread.Start();
                SendCommandDispatchThread.Start();
            }
            catch (Exception e)
            {
                Trace.Write(TraceTypes.Error, string.Format(e.ToString()));
                ExceptionHandling.OnCallError(ControlError.CommonControlError, ErrorState.Error, true);
            }
        }

        /// <summary>
        /// Aborts each dispatcher thread and waits for it to end, receive thread first.
        /// </summary>
        public void EndDispatchThreads()
        {
            _logger.Debug("Try to dispatch threads.");

            RcvAcknowledgeDispatchThread.Abort();
            RcvAcknowledgeDispatchThread.Join();
            SendCommandDispatchThread.Abort();
            SendCommandDispatchThread.Join();
            _logger.Debug("Dispatching done.");
        }

        #endregion

        #region Writing

        /// <summary>
        /// Writes directly, bypassing the send queue, and blocks the caller until a matching reply
        /// is found in rcvqueue. Returns false when none comes.
        /// </summary>
        public bool WriteHandshaked(char[] buff, int offset, int count)
        {
            Trace.Write(TraceTypes.Info, string.Format("RS232 WriteHandshaked: [{0}] Time:[{1}]", new string(buff), stopwatch.ElapsedMilliseconds));

            var timeToWaitForCommand = new Stopwatch();
            timeToWaitForCommand.Start();

            Write(buff, offset, count);

            // Same doubling schedule as the send dispatcher: resends start after more than 4000 ms
            // and continue at 8000, 16000 ms and so on; the check after the sixth resend, past
            // about 256 seconds, returns false.
            var timeout = 1000;
            var repetitions = 0;
            while (!FindAndRemoveFromQueue(ParsedMotorCommand.ParseMotorCommand(new string(buff))))
            {
                if (timeToWaitForCommand.ElapsedMilliseconds > timeout)
                {
                    timeout += timeout;
                    SerialPortDataReceived(this, null);

                    if (repetitions > Maxrepetitions)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("RS232 Doesn't respond [{0}]", new string(buff)));
                        return false;
                    }

                    if (timeToWaitForCommand.ElapsedMilliseconds > Waitforresponse)
                    {
                        Trace.Write(TraceTypes.Error, string.Format("RS232 Repeat[{0}] [{1}]", repetitions, new string(buff)));
                        Write(buff, offset, count);
                        repetitions++;
                    }
                }
                // Unlike the dispatcher's wait, this one pauses 10 ms per round between scans of
                // rcvqueue.
                Thread.Sleep(10);
            }

            return true;
        }

        /// <summary>
        /// Sets the target that a matching position reply in EnDriveAbsolut reports as reached, and
        /// the position EnCorrectionMode drives to once the correction position is reached.
        /// </summary>
        public void SetPosition(IPosition pos)
        {
            ActPos = pos;
        }

        /// <summary>
        /// Sets the position that, in EnCorrectionMode, a position reply must match before the axes
        /// are sent on to ActPos.
        /// </summary>
        public void SetCorrectionPosition(IPosition pos)
        {
            CorrectPos = pos;
        }

        /// <summary>
        /// Sends raw characters to the port, or to the simulator in simulation mode. Only
        /// IOException is caught; others, such as InvalidOperationException on a closed port or
        /// TimeoutException after WriteTimeout, reach the caller.
        /// </summary>
        public void Write(char[] buffer, int offset, int count)
        {
            try
            {
                if (SimulationMode)
                {
                    Simulation.SendToReceive(this, buffer);
                }
                else
                {
                    // The send dispatcher and direct callers such as WriteHandshaked can write at
                    // the same time, so the lock keeps their bytes from mixing on the line.
                    lock (writeLock)
                    {
                        Trace.Write(TraceTypes.Info, string.Format("RS232 Write: [{0}] Time:[{1}]", new string(buffer), stopwatch.ElapsedMilliseconds));
                        serialPort.Write(buffer, offset, count);
                    }
                }
            }
            catch (System.IO.IOException e)
            {
                Trace.Write(TraceTypes.Error, string.Format("USBControlDeviceNotAvailable"));
                ExceptionHandling.OnCallError(ControlError.USBControlDeviceNotAvailable, ErrorState.Error, true);
            }
        }

        /// <summary>
        /// Returns true and removes the first queued reply that the sent command accepts as its
        /// response; returns false when none matches.
        /// </summary>
        private bool FindAndRemoveFromQueue(ParsedMotorCommand pmc)
        {
            lock (QueueLocker)
            {
                // Removing at i and returning at once keeps the loop from skipping entries after
                // the removal.
                for (var i = 0; i < rcvqueue.Count; i++)
                {
                    if (pmc.ParsedMotorCommandIsResponse((ParsedMotorCommand)rcvqueue[i]))
                    {
                        rcvqueue.RemoveAt(i);

                        Trace.Write(TraceTypes.Info, string.Format("Queue removed [{0}] Motor: [{2}] Size: [{1}]", pmc.Command, rcvqueue.Count, pmc.MotorId));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares two raw buffers by parsing both; returns false when either buffer or either
        /// parse result is null, or when the second is not a response to the first.
        /// </summary>
        private bool CheckReceivedCommand(char[] sent, char[] received)
        {
            var correctResponse = false;

            if (sent != null && received != null)
            {
                var sentPmc = ParsedMotorCommand.ParseMotorCommand(new string(sent));
                var recPmc = ParsedMotorCommand.ParseMotorCommand(new string(received));
                if (sentPmc != null && recPmc != null && sentPmc.ParsedMotorCommandIsResponse(recPmc))
                {
                    correctResponse = true;
                }
            }


            return correctResponse;
        }

        #endregion

        #region Serialport control

        /// <summary>
        /// PortName and the properties below pass straight through to the port; the System.IO.Ports
        /// SerialPort rejects a PortName change while the port is open.
        /// </summary>
        public string PortName
        {
            get { return serialPort.PortName; }
            set { serialPort.PortName = value; }
        }

        public int BaudRate
        {
            get { return serialPort.BaudRate; }
            set { serialPort.BaudRate = value; }
        }

        public int DataBits
        {
            get { return serialPort.DataBits; }
            set { serialPort.DataBits = value; }
        }

        public StopBits StopBits
        {
            get { return serialPort.StopBits; }
            set { serialPort.StopBits = value; }
        }

        public Parity Parity
        {
            get { return serialPort.Parity; }
            set { serialPort.Parity = value; }
        }

        public Handshake Handshake
        {
            get { return serialPort.Handshake; }
            set { serialPort.Handshake = value; }
        }

        public string NewLine
        {
            get { return serialPort.NewLine; }
            set { serialPort.NewLine = value; }
        }

        /// <summary>
        /// Opens the port with the settings above; DataReceived is already wired, so incoming data
        /// is handled from this point on.
        /// </summary>
        public void Open()
        {
            serialPort.Open();
        }

        public int WriteTimeout
        {
            get { return serialPort.WriteTimeout; }
            set { serialPort.WriteTimeout = value; }
        }

        public void Close()
        {
            serialPort.Close();
        }

        #endregion
    }
}
