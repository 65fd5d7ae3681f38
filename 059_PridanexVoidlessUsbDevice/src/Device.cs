/*
 * Drives a USB device through LibUsbDotNet by way of two queues, each served by a background
 * thread. Callers put command strings on the send queue with SendData. The send dispatcher takes
 * one command at a time, opens the device, and either applies an internal setting or writes the
 * command and reads the reply, repeating it for sweep cycles; it then records a protocol entry and
 * closes the device. Status text goes through SendMessage onto the receive queue, whose dispatcher
 * hands each message to MessageHandling.OnCallMessageHandler. The dispatch flags must be set true
 * before StartDispatchThreads, and clearing them, as Dispose does, ends both loops; WriteAsnc
 * bypasses the queue but shares the device field, error count and current protocol entry with the
 * send dispatcher.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Pridanex.Base;
using Pridanex.Utils;
using GarneVo.Basic;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.Main;

#endregion

namespace Pridanex.Voidless.UsbDevice
{
    /// <summary>
    /// Contract implemented by Device below; the two dispatch flags control the loops of its
    /// background threads.
    /// </summary>
    public interface IDevice
    {
        bool ActivateDelayTime
        {
            get;
            set;
        }

        bool RcvDispatcher
        {
            get;
            set;
        }

        bool SendDispatcher
        {
            get;
            set;
        }

        /// <summary>
        /// Wiederholung.
        /// </summary>
        int SweepCyclesActive
        {
            get;
            set;
        }

        void Dispose();
        int FillingLevelRcvQueue();
        int FillingLevelSendQueue();
        int GetNumberOfErrors();
        ProtocollCommands GetProtocoll();
        bool SendData(ref Commands commands);
        bool SendData(List<string> commands);
        void StartDispatchThreads();
        void WriteAsnc(string command);
    }

    public class Device : IDisposable, IDevice
    {
        #region Public Fields

        public readonly ArrayList _rcvqueue = new ArrayList();

        /// <summary>
        /// Messages waiting for the receive dispatcher; filled by RcvPortEntryQueue under
        /// _rcvEnqueueMutex, taken off one at a time by RcvPortDispatcher and cleared by Dispose.
        /// </summary>
        public readonly Queue _rcvEntryAcknowledgeQueue = new Queue();
        /// <summary>
        /// Commands waiting for the send dispatcher; filled by SendPortEntryQueue under
        /// _sendEnqueueMutex, taken off one at a time by SendPortDispatcher and cleared by Dispose.
        /// </summary>
        public readonly Queue _sendEntryCommandQueue = new Queue();

        #endregion

        # region Private Fields

        /// <summary>
        /// Matches the device by the vendor and product IDs passed to it; both the send dispatcher
        /// and WriteAsnc open the device through it for each command and close it afterwards.
        /// </summary>
        private static readonly UsbDeviceFinder _myUsbFinder = new UsbDeviceFinder(0x5345, 0x1234);
        /// <summary>
        /// Static, so one notifier is shared by all Device instances and each constructed instance
        /// adds its own handler to it.
        /// </summary>
        private static readonly IDeviceNotifier _usbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();

        private const string BREAKTIME_COMMAND = "BREAK";
        private const string CHAN_COMMAND = "CHAN";

        private const int CLEAR_DURATION = 0;
        private const string COMMAND_TYPE = "PRIDANEX";

        private const string CYCLES_COMMAND = "CYCLES";
        private const string DELAY_COMMAND = "DELAY";

        /// <summary>
        /// Poll interval in milliseconds of both dispatcher loops, so a queued entry waits up to
        /// about 10 ms before it is taken.
        /// </summary>
        private const int DISPATCHERSLEEPTIME = 10;

        private const string SWEEP_COMMAND = "SWEEP";
        private const string SWEEP_TIME = "SWEEPTIME";
        private const string TRIGGER_COMMAND = "TRIGGER 1";

        /// <summary>
        /// Static, so every instance and WriteAsnc use the same field; it is set when a command is
        /// handled and set back to null once the device is closed.
        /// </summary>
        private static LibUsbDotNet.UsbDevice myUsbDevice;

        /// <summary>
        /// Point at RcvPortEntryQueue and SendPortEntryQueue; every enqueue in this class goes
        /// through them.
        /// </summary>
        private readonly DlgRcvEntryQueue _dlgRcvEntry;
        private readonly DlgSendEntryQueue _dlgSendEntry;

        /// <summary>
        /// Created in the constructor but not started; a thread can run once only, so after its
        /// loop ends it cannot be started again.
        /// </summary>
        private readonly Thread _rcvAcknowledgeDispatchThread;
        private readonly Thread _sendCommandDispatchThread;

        /// <summary>
        /// Pause in seconds added to _sweepTime between sweep passes; set by the BREAK internal
        /// command, 1 until then.
        /// </summary>
        private double _breakTime = 1;

        private bool _activateDelayTime;

        /// <summary>
        /// Collects one entry per command handled by the send dispatcher; cleared by both SendData
        /// overloads and handed out by GetProtocoll.
        /// </summary>
        private readonly ProtocollCommands
            _protocollCommands = new ProtocollCommands();
        /// <summary>
        /// Seconds waited once before the first transfer of a command while ActivateDelayTime is
        /// set; set by the DELAY internal command.
        /// </summary>
        private double _delayTime;
        /// <summary>
        /// Counts passes of the current command in the sweep loop; reset to 0 after each written
        /// command.
        /// </summary>
        private int _durations;
        /// <summary>
        /// Raised for a missing device and for a reply whose first line is NULL; set back to 0 only
        /// by SendData(ref Commands) and WriteAsnc.
        /// </summary>
        private int _numberOfErrors;
        /// <summary>
        /// Entry for the command being handled; the send dispatcher replaces it per command, and
        /// WriteAsnc writes into whichever entry is current.
        /// </summary>
        private ProtocollSingeleParameter _protocoll = new ProtocollSingeleParameter();
        private int _sweepCyclesActive;
        /// <summary>
        /// Cycle count from the CYCLES internal command, copied into SweepCyclesActive when a
        /// TRIGGER 1 command arrives.
        /// </summary>
        private int _sweepCyclesRecipe;
        /// <summary>
        /// Seconds per sweep pass from SWEEPTIME, added to _breakTime for the wait between passes.
        /// </summary>
        private double _sweepTime;

        /// <summary>
        /// The enqueue mutexes guard each queue against concurrent Enqueue and Dequeue. The send
        /// dequeue mutex is held for one whole command and by WriteAsnc, so their device access
        /// never overlaps; the receive dequeue mutex is taken by the receive dispatcher alone.
        /// </summary>
        private readonly Mutex _rcvDequeueMutex = new Mutex();
        private readonly Mutex _rcvEnqueueMutex = new Mutex();
        private readonly Mutex _sendDequeueMutex = new Mutex();
        private readonly Mutex _sendEnqueueMutex = new Mutex();

        #endregion

        #region Construktor

        /// <summary>
        /// Wires the delegates, builds the two dispatcher threads without starting them and
        /// subscribes to device notifications. The dispatch flags start false, so they must be set
        /// before StartDispatchThreads or both loops end at once.
        /// </summary>
        public Device()
        {
            _dlgRcvEntry = RcvPortEntryQueue;
            _dlgSendEntry = SendPortEntryQueue;

            _rcvEntryAcknowledgeQueue.Clear();
            _sendEntryCommandQueue.Clear();
            _rcvAcknowledgeDispatchThread = new Thread(RcvPortDispatcher)
                                                {
                                                    Name = "RcvAcknowledgeDispatchThread"
                                                };
            _sendCommandDispatchThread = new Thread(SendPortDispatcher)
                                             {
                                                 Name = "RcvSendCommandDispatchThread"
                                             };

            Notification();
        }

        #endregion

        #region Delegates

        public delegate void DlgRcvEntryQueue(string acknowledge);

        private delegate void DlgSendEntryQueue(string command);

        #endregion


        /// <summary>
        /// When true, the send dispatcher waits _delayTime seconds before its next transfer and
        /// then sets this back to false, so one setting delays one command.
        /// </summary>
        public bool ActivateDelayTime
        {
            get { return _activateDelayTime; }
            set { _activateDelayTime = value; }
        }

        /// <summary>
        /// Keeps the receive dispatcher loop running while true; once false, the loop ends after
        /// its current pass and the thread exits.
        /// </summary>
        public bool RcvDispatcher
        {
            get;
            set;
        }

        /// <summary>
        /// Keeps the send dispatcher loop running while true; once false, the loop ends after the
        /// command being handled and the thread exits.
        /// </summary>
        public bool SendDispatcher
        {
            get;
            set;
        }

        /// <summary>
        /// Wiederholung.
        /// </summary>
        public int SweepCyclesActive
        {
            // Number of write passes for the next command; TRIGGER 1 sets it from
            // _sweepCyclesRecipe, and it is reset to 0 after each written command. Both 0 and 1
            // write once, but 1 also waits one pause.
            get { return _sweepCyclesActive; }
            set { _sweepCyclesActive = value; }
        }

        #region Interface Ipr_UsbDevice

        /// <summary>
        /// Empties both queues and clears the dispatch flags; the threads stop at their next loop
        /// check, after at most one poll interval or the command being handled. The device is not
        /// touched here.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _rcvEntryAcknowledgeQueue.Clear();

                RcvDispatcher = false;

                _sendEntryCommandQueue.Clear();

                SendDispatcher = false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Read without the enqueue mutex, so the count is only a snapshot.
        /// </summary>
        public int FillingLevelRcvQueue()
        {
            return _rcvEntryAcknowledgeQueue.Count;
        }

        public int FillingLevelSendQueue()
        {
            return _sendEntryCommandQueue.Count;
        }

        public int GetNumberOfErrors()
        {
            return _numberOfErrors;
        }

        /// <summary>
        /// Returns the collection the send dispatcher adds an entry to as each command finishes.
        /// </summary>
        public ProtocollCommands GetProtocoll()
        {
            return _protocollCommands;
        }

        /// <summary>
        /// Only queues the commands, each as command and value joined by a space, so _command "A"
        /// with _value "5" becomes "A 5". Sending happens later on the send dispatcher thread, so
        /// true means only that the loop ran.
        /// </summary>
        public bool SendData(ref Commands commands)
        {
            // Goes to MessageHandling directly rather than through the receive queue, so it can
            // reach the handler before messages still queued.
            MessageHandling.OnCallMessageHandler("|Start");
            _numberOfErrors = 0;
            _protocollCommands._listOfProtocollCommands.Clear();
            foreach (var sp in commands._listOfCommands)
            {
                try
                {
                    _dlgSendEntry(sp._command + " " + sp._value);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
            } //foreach

            return true;
        }

        /// <summary>
        /// Like the other overload, but queues the strings as given and leaves the error count as
        /// it is.
        /// </summary>
        public bool SendData(List<string> commands)
        {
            MessageHandling.OnCallMessageHandler("|Start");
            _protocollCommands._listOfProtocollCommands.Clear();
            foreach (string command in commands)
            {
                try
                {
                    _dlgSendEntry(command);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
            } //foreach

            return true;
        }

        /// <summary>
        /// Commas become dots before queuing, so "0,5" is passed on as "0.5"; the message reaches
        /// MessageHandling later, on the receive dispatcher thread.
        /// </summary>
        public void SendMessage(string message)
        {
            message = message.Replace(",", ".");
            try
            {
                _dlgRcvEntry(message);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Starts whichever thread is not running. A thread whose loop has already ended is not
        /// alive but cannot be started again; that throws, and the exception is shown in a message
        /// box.
        /// </summary>
        public void StartDispatchThreads()
        {
            try
            {
                if (!_rcvAcknowledgeDispatchThread.IsAlive)
                {
                    _rcvAcknowledgeDispatchThread.Start();
                }
                if (!_sendCommandDispatchThread.IsAlive)
                {
                    _sendCommandDispatchThread.Start();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Writes the same command twelve times in a row on the calling thread, outside the send
        /// queue. Errors go into the protocol entry of the command the send dispatcher took last,
        /// or into an initial entry before it took any.
        /// </summary>
        public void WriteAsnc(string command)
        {
            // Holding the send dequeue mutex keeps the send dispatcher from handling a command at
            // the same time, as both use the static device field.
            _numberOfErrors = 0;
            _sendDequeueMutex.WaitOne();
            //Usb
            try
            {
                myUsbDevice = LibUsbDotNet.UsbDevice.OpenUsbDevice(_myUsbFinder);
                // Without a device the error is recorded and the transfer loop below is skipped,
                // but the finally block still runs.
                if (myUsbDevice == null)
                {
                    SendMessage("|Error |Read Failed.");
                    _protocoll._error = true;
                    _protocoll._errorCode = "No connection to voidless modul";
                    _numberOfErrors++;
                }

                // For a whole device, configuration 1 and interface 0 are selected before the
                // endpoints are opened.
                IUsbDevice wholeUsbDevice = myUsbDevice as IUsbDevice;
                if (wholeUsbDevice != null)
                {
                    wholeUsbDevice.SetConfiguration(1);
                    wholeUsbDevice.ClaimInterface(0);
                }

                if (myUsbDevice != null)
                {
                    UsbEndpointReader reader = myUsbDevice.OpenEndpointReader(ReadEndpointID.Ep01);
                    UsbEndpointWriter writer = myUsbDevice.OpenEndpointWriter(WriteEndpointID.Ep03);
                    var inputData = Encoding.Default.GetBytes(command);
                    const int bufferSize = 1024;
                    var readData = new byte[bufferSize];

                    // Twelve passes with no delay or sweep wait between them, unlike the
                    // dispatcher loop.
                    int i = 0;
                    do
                    {
                        // Read outstanding data
                        UsbTransfer inputTransfer, outputTransfer;
                        // The read is submitted before the write so the reply can be caught; both
                        // transfers have a 100 ms timeout.
                        ErrorCode readResult = reader.SubmitAsyncTransfer(readData, 0, readData.Length, 100, out inputTransfer);
                        if (readResult != ErrorCode.Success)
                        {
                            SendMessage("|Error |Read Failed.");
                            _protocoll._error = true;
                            _protocoll._errorCode = readResult.ToString();
                        }

                        //Command schreiben.
                        ErrorCode writeResult = writer.SubmitAsyncTransfer(inputData, 0, inputData.Length, 100, out outputTransfer);
                        // A failed write submit disposes the pending read and ends all remaining
                        // passes.
                        if (writeResult != ErrorCode.Success)
                        {
                            inputTransfer.Dispose();

                            SendMessage("|Error |Read Failed.");
                            _protocoll._error = true;
                            _protocoll._errorCode = writeResult.ToString();
                            break;
                        }


                        // Waits up to 200 ms for both transfers; transfers still running
                        // afterwards are cancelled, and Wait then yields the byte counts and final
                        // status.
                        WaitHandle.WaitAll(new[]
                                           	{
                                           		inputTransfer.AsyncWaitHandle,
                                           		outputTransfer.AsyncWaitHandle
                                           	}, 200, false);

                        // Cancel if the transfer isn't completed
                        if (!inputTransfer.IsCompleted)
                            inputTransfer.Cancel();
                        if (!outputTransfer.IsCompleted)
                            outputTransfer.Cancel();

                        // Get the number of bytes written.
                        int bytesWritten;
                        writeResult = outputTransfer.Wait(out bytesWritten);

                        // What was read?
                        int bytesRead;
                        readResult = inputTransfer.Wait(out bytesRead);

                        inputTransfer.Dispose();
                        outputTransfer.Dispose();

                        SendMessage("Read  :" + bytesRead + " " + "Status:" + readResult);
                        string result = Encoding.Default.GetString(readData, 0, bytesRead) + Encoding.Default.GetString(inputData);
                        SendMessage("Data  :" + result);
                        SendMessage("Write  :" + bytesWritten + " " + "Status:" + writeResult);
                        // confirm takes as many received bytes as were written, followed by the
                        // command text; its text before the first newline decides the result.
                        string confirm = Encoding.Default.GetString(readData, 0, bytesWritten) + Encoding.Default.GetString(inputData);
                        SendMessage("Data  :" + confirm);
                        // A first line of exactly NULL counts as a communication error; otherwise
                        // the error code becomes the write status text, replacing any earlier code
                        // while _error keeps its value.
                        if (string.Compare(confirm.Split(Convert.ToChar("\n"))[0], "NULL", StringComparison.Ordinal) == 0)
                        {
                            _protocoll._error = true;
                            _protocoll._errorCode = "Communication  error";
                            _numberOfErrors++;
                        }
                        else
                        {
                            _protocoll._errorCode = writeResult.ToString();
                        }

                        i++;
                    } while (i < 12);
                }
                Console.WriteLine("\r\nDone!\r\n");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                // Releases interface 0, closes the device and frees library resources only if a
                // device was opened; the mutex is released last.
                if (myUsbDevice != null)
                {
                    if (myUsbDevice.IsOpen)
                    {
                        // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                        // Release interface #0.
                        IUsbDevice wholeUsbDevice = myUsbDevice as IUsbDevice;
                        if (wholeUsbDevice != null)
                            wholeUsbDevice.ReleaseInterface(0);


                        myUsbDevice.Close();
                    }
                    myUsbDevice = null;

                    // Free usb resources
                    LibUsbDotNet.UsbDevice.Exit();
                }
                _sendDequeueMutex.ReleaseMutex();
            }
        }

        #endregion

        /// <summary>
        /// Returns true when one of the three settings matched; the checks run in the order CYCLES,
        /// BREAK, DELAY, and the first match wins. For "A:PRIDANEX:B:CYCLES 5" the recipe cycle
        /// count becomes 5.
        /// </summary>
        private bool PridanexCommand(string command)
        {
            // Field 1 must be PRIDANEX and field 3 holds "NAME value", so such a command is read up
            // to its fourth colon-separated field. Fields are compared ordinally, so case must
            // match.
            string[] allCommand = command.Split(':');
            if (allCommand.Length <= 3)
            {
                return false;
            }

            if (string.CompareOrdinal(allCommand[1], COMMAND_TYPE) == 0)
            {
                //Si152:PRIDANEX:DELAY 0
                string[] cycles = allCommand[3].Split(' ');
                if (string.CompareOrdinal(cycles[0], CYCLES_COMMAND) == 0)
                {
                    // int.Parse uses the current culture. A missing value after the name throws,
                    // which the send dispatcher catches, so that command gets no protocol entry.
                    _sweepCyclesRecipe = int.Parse(cycles[1]);
                    SendMessage("Internal command " + command);
                    return true;
                }
            }

            if (string.CompareOrdinal(allCommand[1], COMMAND_TYPE) == 0)
            {
                //Si152:PRIDANEX:DELAY 0
                string[] breakTm = allCommand[3].Split(' ');
                if (string.CompareOrdinal(breakTm[0], BREAKTIME_COMMAND) == 0)
                {
                    // Commas become dots and double.Parse uses the invariant culture, so "0.5"
                    // reads as 0.5 in every culture.
                    _breakTime = double.Parse(breakTm[1].Replace(",", "."), CultureInfo.InvariantCulture);
                    SendMessage("Internal command " + command);
                    return true;
                }
            }

            if (string.CompareOrdinal(allCommand[1], COMMAND_TYPE) == 0)
            {
                //Si152:PRIDANEX:DELAY 0
                string[] delay = allCommand[3].Split(' ');
                if (string.CompareOrdinal(delay[0], DELAY_COMMAND) == 0)
                {
                    _delayTime = double.Parse(delay[1].Replace(",", "."), CultureInfo.InvariantCulture);
                    SendMessage("Internal command " + command);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Subscribes this instance to the shared notifier; an exception is shown and the
        /// constructor carries on.
        /// </summary>
        private void Notification()
        {
            try
            {
                _usbDeviceNotifier.OnDeviceNotify += OnDeviceNotifyEvent;
                _usbDeviceNotifier.Enabled = true; //Enable the USB Device Notifier
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Posts the event text and then an empty message to the receive queue.
        /// </summary>
        private void OnDeviceNotifyEvent(object sender, DeviceNotifyEventArgs e)
        {
            SendMessage(e.ToString());
            SendMessage(string.Empty);
        }

        /// <summary>
        /// Each pass sleeps 10 ms and hands at most one message on. The enqueue mutex is released
        /// before the handler runs, so producers are blocked only for the Dequeue. Any exception
        /// ends the loop for good.
        /// </summary>
        private void RcvPortDispatcher()
        {
            try
            {
                while (RcvDispatcher)
                {
                    Thread.Sleep(DISPATCHERSLEEPTIME);
                    if (_rcvEntryAcknowledgeQueue.Count > 0)
                    {
                        // The dequeue mutex is taken before the enqueue mutex, the same order the
                        // send dispatcher uses.
                        _rcvDequeueMutex.WaitOne();
                        _rcvEnqueueMutex.WaitOne();
                        string message = (string)_rcvEntryAcknowledgeQueue.Dequeue();
                        _rcvEnqueueMutex.ReleaseMutex();
                        MessageHandling.OnCallMessageHandler(message);
                        _rcvDequeueMutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Called through _dlgRcvEntry by SendMessage on whichever thread reports, the dispatcher
        /// threads included.
        /// </summary>
        private void RcvPortEntryQueue(string acknowledge)
        {
            try
            {
                _rcvEnqueueMutex.WaitOne();
                _rcvEntryAcknowledgeQueue.Enqueue(acknowledge);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                _rcvEnqueueMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Handles one command per pass, from opening to closing the device, holding the send
        /// dequeue mutex throughout, including delay and sweep waits. An exception while handling a
        /// command is shown and the loop goes on; only an exception outside that block ends the
        /// thread.
        /// </summary>
        private void SendPortDispatcher()
        {
            try
            {
                while (SendDispatcher)
                {
                    Thread.Sleep(DISPATCHERSLEEPTIME);
                    if (_sendEntryCommandQueue.Count > 0)
                    {
                        _sendDequeueMutex.WaitOne();
                        _sendEnqueueMutex.WaitOne();
                        object command = _sendEntryCommandQueue.Dequeue();
                        _sendEnqueueMutex.ReleaseMutex();
                        // A new entry per command, so error flags from one command do not carry
                        // into the next.
                        _protocoll = new ProtocollSingeleParameter
                                         {
                                             _command = command as string
                                         };

                        try
                        {
                            //Usb
                            myUsbDevice = LibUsbDotNet.UsbDevice.OpenUsbDevice(_myUsbFinder);
                            // Without a device the error is recorded; internal commands still
                            // apply, the transfer loop is skipped, and Done, and possibly
                            // |Finished, are still reported.
                            if (myUsbDevice == null)
                            {
                                SendMessage("|Error |Read Failed.");
                                _protocoll._error = true;
                                _protocoll._errorCode = "No connection to voidless modul";
                                _numberOfErrors++;
                            }

                            IUsbDevice wholeUsbDevice = myUsbDevice as IUsbDevice;
                            if (wholeUsbDevice != null)
                            {
                                wholeUsbDevice.SetConfiguration(1);
                                wholeUsbDevice.ClaimInterface(0);
                            }

                            // Runs before PridanexCommand, so TRIGGER 1 arms the sweep with the
                            // CYCLES value from an earlier command.
                            TriggerCommand(command.ToString());

                            // Internal PRIDANEX commands only change settings. They are never
                            // written to the device and produce no "Done" or "|Finished", but
                            // their protocol entry is still added below.
                            if (!PridanexCommand(command.ToString()))
                            {
                                if (myUsbDevice != null)
                                {
                                    UsbEndpointReader reader = myUsbDevice.OpenEndpointReader(ReadEndpointID.Ep01);
                                    UsbEndpointWriter writer = myUsbDevice.OpenEndpointWriter(WriteEndpointID.Ep03);

                                    var inputData = Encoding.Default.GetBytes((string)command);
                                    const int bufferSize = 1024;

                                    var readData = new byte[bufferSize];

                                    do
                                    {
                                        // The while ends in break, so it acts as a single check:
                                        // with _delayTime 0.25 it waits 250 ms once, then clears
                                        // the flag so later passes run without the delay.
                                        while (ActivateDelayTime)
                                        {
                                            ThreadUtil.WaitParallel((int)(_delayTime * 1000));
                                            ActivateDelayTime = false;
                                            break;
                                        }

                                        // Read outstanding data
                                        UsbTransfer inputTransfer, outputTransfer;
                                        // The read is submitted first so the reply can be caught;
                                        // both transfers have a 100 ms timeout, and both are
                                        // waited on together below for up to 200 ms.
                                        ErrorCode readResult = reader.SubmitAsyncTransfer(readData, 0, readData.Length, 100, out inputTransfer);
                                        if (readResult != ErrorCode.Success)
                                        {
                                            SendMessage("|Error |Read Failed.");
                                            _protocoll._error = true;
                                            _protocoll._errorCode = readResult.ToString();
                                        }
                                        //Command schreiben.
                                        ErrorCode writeResult = writer.SubmitAsyncTransfer(inputData, 0, inputData.Length, 100,
                                                                                            out outputTransfer);
                                        // Ends the sweep loop for this command; Done is still
                                        // reported and the protocol entry is still added.
                                        if (writeResult != ErrorCode.Success)
                                        {
                                            inputTransfer.Dispose();
                                            SendMessage("|Error |Write Failed.");
                                            _protocoll._error = true;
                                            _protocoll._errorCode = writeResult.ToString();
                                            break;
                                        }

                                        WaitHandle.WaitAll(new[]
                                                   	{
                                                   		inputTransfer.AsyncWaitHandle,
                                                   		outputTransfer.AsyncWaitHandle
                                                   	}, 200, false);

                                        // Cancel if the transfer isn't completed
                                        if (!inputTransfer.IsCompleted)
                                            inputTransfer.Cancel();
                                        if (!outputTransfer.IsCompleted)
                                            outputTransfer.Cancel();

                                        // Get the number of bytes written.
                                        int bytesWritten;
                                        writeResult = outputTransfer.Wait(out bytesWritten);

                                        // What was read?
                                        int bytesRead;
                                        readResult = inputTransfer.Wait(out bytesRead);

                                        inputTransfer.Dispose();
                                        outputTransfer.Dispose();

                                        SendMessage("Read  :" + bytesRead + " " + "Status:" + readResult);
                                        string result = Encoding.Default.GetString(readData, 0, bytesRead) + Encoding.Default.GetString(inputData);
                                        SendMessage("Data  :" + result);
                                        SendMessage("Write  :" + bytesWritten + " " + "Status:" + writeResult);
                                        string confirm = Encoding.Default.GetString(readData, 0, bytesWritten) + Encoding.Default.GetString(inputData);
                                        SendMessage("Data  :" + confirm);
                                        if (string.Compare(confirm.Split(Convert.ToChar("\n"))[0], "NULL", StringComparison.Ordinal) == 0)
                                        {
                                            _protocoll._error = true;
                                            _protocoll._errorCode = "Communication  error";
                                            _numberOfErrors++;
                                        }
                                        else
                                        {
                                            _protocoll._errorCode = writeResult.ToString();
                                        }

                                        //Sweep.
                                        _durations++;
                                        while (_durations <= SweepCyclesActive)
                                        {
                                            ThreadUtil.WaitParallel((int)((_breakTime + _sweepTime) * 1000));

                                            break;
                                        }
                                    } while (_durations < SweepCyclesActive);
                                }
                                // Reset for the next command, so the cycles armed by TRIGGER 1
                                // apply only to the command that carries it.
                                SweepCyclesActive = 0;
                                _durations = 0;
                                SendMessage("Done");
                                // |Finished is sent whenever the send queue is empty after a
                                // written command, so commands queued later lead to another
                                // |Finished.
                                if (_sendEntryCommandQueue.Count == 0)
                                {
                                    SendMessage("|Finished");
                                }
                            }
                            // Reached for internal and written commands alike, but not after an
                            // exception above.
                            _protocollCommands._listOfProtocollCommands.Add(_protocoll);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.ToString());
                        }
                        finally
                        {
                            // Closes and frees the device after every command, so each command
                            // opens it afresh.
                            if (myUsbDevice != null)
                            {
                                if (myUsbDevice.IsOpen)
                                {
                                    // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                                    // Release interface #0.
                                    IUsbDevice wholeUsbDevice = myUsbDevice as IUsbDevice;
                                    if (wholeUsbDevice != null)
                                        wholeUsbDevice.ReleaseInterface(0);


                                    myUsbDevice.Close();
                                }
                                myUsbDevice = null;

                                // Free usb resources
                                LibUsbDotNet.UsbDevice.Exit();
                            }
                        }
                        _sendDequeueMutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Called through _dlgSendEntry by both SendData overloads.
        /// </summary>
        private void SendPortEntryQueue(string command)
        {
            try
            {
                _sendEnqueueMutex.WaitOne();
                _sendEntryCommandQueue.Enqueue(command);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                _sendEnqueueMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// If field 1 is CHAN, or there are fewer than four fields, nothing changes. Otherwise
        /// field 3 is read. Exactly "TRIGGER 1" arms the sweep with the recipe cycle count. With
        /// field 2 equal to SWEEP, "SWEEPTIME value" sets the sweep time in seconds.
        /// </summary>
        private void TriggerCommand(string command)
        {
            string[] allCommand = command.Split(':');

            // A CHAN command is ignored even when its field 3 would match.
            if (allCommand.Length <= 3 || string.CompareOrdinal(allCommand[1], CHAN_COMMAND) == 0)
            {
                return;
            }

            if (allCommand.Length <= 2)
            {
                return;
            }
            // Field 3 must equal "TRIGGER 1" exactly, so "TRIGGER 2" or a trailing space leaves
            // the sweep unarmed.
            if (string.CompareOrdinal(command.Split(':')[3], TRIGGER_COMMAND) == 0)
            {
                SweepCyclesActive = _sweepCyclesRecipe;
            }
            //Si152:SWEEP:SWEEPTIME 0.2
            //Si152:SWEEP:BREAK 0.5
            if (string.CompareOrdinal(allCommand[2], SWEEP_COMMAND) == 0)
            {
                string[] sweepCommand = allCommand[3].Split(' ');
                if (string.Compare(sweepCommand[0], SWEEP_TIME, StringComparison.Ordinal) == 0)
                {
                    // For "A:B:SWEEP:SWEEPTIME 0,2" the sweep time becomes 0.2 seconds.
                    _sweepTime = double.Parse(sweepCommand[1].Replace(",", "."), CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
