/*
 * Wraps a Modbus-connected device object (TheDevice) behind a command queue and a polling timer,
 * and turns its register values into formatted strings and change events for GUI windows.
 * InitModBus chooses a real or simulated device and forwards its vacuum, head and pipette events.
 * It then calls StartWorkerThread, which creates a MutexQueue and a ReaderWriterLock, hands both
 * to an HrComThread running on its own thread, and starts a 200 ms timer that queues reads in
 * rotation. Every Read, Write, Toggle and Switch method only appends a command code to that queue
 * through AddComAction. The Commit methods, which have event-handler signatures, route results to
 * registered window handles. The Get...Values methods read TheDevice's registers under the reader
 * lock with a 40 ms timeout.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Pridanex.HR600.BusinessLayer.Enums;
using Pridanex.HR600.BusinessLayer.Interfaces;
using RentaNex;
using System.Threading;
using Pridanex.Modbus.Devices;
using Pridanex.Modbus.Devices.ComInterface;
using GarneVo.Basic;
using DorviTro.Core;
// ReSharper disable NonReadonlyFieldInGetHashCode
// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable RedundantDelegateCreation

namespace Pridanex.HR600.BusinessLayer.Base
{
    /// <summary>
    /// Implements IHRDeviceInterface. The protected events and the protected setter of
    /// ModbusBaseVoidlessOn are the hooks a derived class uses, because both can only be reached
    /// from this class or a subclass.
    /// </summary>
    public class ModBusBase : IHRDeviceInterface
    {
        #region Communication Attributes

        /// <summary>
        /// With five slices and a 200 ms cycle, each polled read is queued once per 1000 ms round.
        /// Slice 0 runs at the first tick, slice 1 at the next, and so on until the counter wraps
        /// after slice 4.
        /// </summary>
        private const ushort TimeSliceCount = 5;    // Anzahl der Unterstuetzten Kommunikationsarten EvtRegister, device State, boostbuffer, measure  
        /// <summary>
        /// Interval in milliseconds for System.Timers.Timer. One full polling round takes
        /// TimeSliceCount times this value, so changing it scales every polled read.
        /// </summary>
        private const double TimerCycle = 200;
        
        private System.Timers.Timer _sequenceTimer;
        /// <summary>
        /// Index of the next slice, kept in 0 to TimeSliceCount-1. It is changed only inside
        /// TimeSlice's lock and reset by RunSliceTimer.
        /// </summary>
        private ushort _timerCounter;
        
        /// <summary>
        /// Created anew by every StartWorkerThread and also handed to HrComThread. AddComAction
        /// appends to it, and StopWorkerThread resets it.
        /// </summary>
        private GarneVo.Basic.MutexQueue _mutex;    // MutexQueue Instanz mit der Kommunikation und Gui Thread kommunizieren
        /// <summary>
        /// Runs HrComThread.RunCommunication and is replaced by a new Thread on each
        /// StartWorkerThread.
        /// </summary>
        private Thread _usbWorkerThread;
        /// <summary>
        /// Null until the first InitModBus. AddComAction, GetWriterTimeoutCount and
        /// StartHRFirmwareUpdate each treat null as "not started".
        /// </summary>
        private HrComThread _workerObject;       // Thread welcher die Messbuffer auswerten soll

        /// <summary>
        /// Recreated together with the queue and passed to HrComThread. Every getter in this class
        /// takes the reader side with a 40 ms timeout. A timeout increments _readerTimeouts and
        /// does not propagate.
        /// </summary>
        private ReaderWriterLock _rwl;              // globaler schreib / lese Lock

        #endregion

        #region device specific Attributes

        /// <summary>
        /// Instanz des angeschlossenen HR600 Geraetes
        /// </summary>
        public IHR600MbiInterface TheDevice;

        /// <summary>
        /// Set by InitModBus, so the finalizer only dispatches a device whose timer, queue and
        /// thread exist.
        /// </summary>
        private bool _deviceInit;

        // Festlegung welches Fenster welche Notification bekommen soll

        private List<nint> _hwndMeasureParentList;  // Parent fuer die Zuordnung der Messergbnisse
        /// <summary>
        /// Created lazily by SetStateParent and never set back to null. CommitStatus relies on
        /// that: its fallback runs only while this is null.
        /// </summary>
        private List<nint> _hwndStateParentList;    // Parent fuer die Zuordnung der Device State
        /// <summary>
        /// Only one diagnose window is kept. While it is default, TimeSlice queues no diagnose
        /// read.
        /// </summary>
        private nint _hwndDiagnoseParent = default;  // Parent fuer die Zuordnung der Diagnose Daten
        /// <summary>
        /// Compared with measurement values 0 and 3 in GetDeviceMesureValues. It is overwritten
        /// from element 14 of every WriteDeviceParameter call.
        /// </summary>
        private uint _peekTemp = 250;              // schaltet Voidless Peek an bei ueber dieser Temperatur
       

        /// <summary>
        /// Reset to 0 by SendStartSolderProcess and raised to 1 when the peek event fires. As a
        /// result the event fires at most once per solder start.
        /// </summary>
        private ushort _voidlessCounter;                  // verhindert doppelten Aufruf     

        #endregion

        /// <summary>
        /// Variablen aussenliegenden Handlern koennen ueberschrieben werden
        /// </summary>

        #region delegates
        protected delegate void DeviceModeStateHandler(object sender, StateChangeEventArgs e);
        /// <summary>
        /// Raised from CheckDeviceModeChages, so it only fires while GetDeviceStateValues runs.
        /// </summary>
        protected event DeviceModeStateHandler DeviceModeStateEvent;

        protected delegate void LightStateChangedHandler(object sender, LightChangeEventArgs e);
        /// <summary>
        /// One event serves all three lights; the LightChangeEventArgs says which light changed and
        /// its new state.
        /// </summary>
        protected event LightStateChangedHandler LightChangedEvent;

        protected delegate void ProfilChangeHandler(object sender, ProfilChangeEventArgs e);
        /// <summary>
        /// Raised from CommitReadParameter when the profile ID differs from the last one read.
        /// </summary>
        protected event ProfilChangeHandler ProfilChangeEvent;

        protected delegate void PeekTemperaturChangeHandler(object sender, PeekTemperaturEventArgs e);
        /// <summary>
        /// Raised through BeginInvoke from GetDeviceMesureValues, so handlers run apart from the
        /// measure getter.
        /// </summary>
        protected event PeekTemperaturChangeHandler PeekTemperaturChangeEvent;

       
       
        protected delegate void CommunicationErrorHandler(object sender, CommunicationErrorEventArgs e);
        /// <summary>
        /// Raised by CommitCommunicationError after every state window has received the error code.
        /// </summary>
        protected event CommunicationErrorHandler CommunicationErrorEvent;

        /// <summary>
        /// These three public events relay TheDevice's events with this object as sender.
        /// InitModBus attaches the relaying handlers.
        /// </summary>
        public event VacuumStateChangedHandler VacuumChangedEvent;
        public event HeadStateHandler HeadStateEvent;
        public event PipetteStateHandler PipetteStateEvent;
        #endregion

        #region Low Level Hardware Acquisition Methodes

        /// <summary>
        /// The public setters let a caller move the baseline. The next state read raises
        /// LightChangedEvent only if its value differs from what was set here.
        /// </summary>
        public uint Oldlighttop { get => _oldlighttop; set => _oldlighttop = value; }
        public uint Oldlightbot { get => _oldlightbot; set => _oldlightbot = value; }
        public uint Oldlightrpc { get => _oldlightrpc; set => _oldlightrpc = value; }

        private uint _oldlighttop;
        private uint _oldlightbot;
        private uint _oldlightrpc;
        private uint _oldprofilid;
        /// <summary>
        /// Starts at 1, so a first device mode of 1 raises no DeviceModeStateEvent and any other
        /// first mode does.
        /// </summary>
        private uint _olddevicemodus = 1; // Meldung immer beim Start
        /// <summary>
        /// Incremented with Interlocked by whichever thread's reader lock request times out.
        /// GetReaderTimeoutCount returns it, and nothing here resets it.
        /// </summary>
        private int _readerTimeouts;
        #endregion

        #region Constructor
        public ModBusBase()
        {
            // A real-device object is created up front so TheDevice is never null. InitModBus may
            // replace it with a simulation.
            TheDevice = new HR600MBI();
        }

        ~ModBusBase()
        {
            // StopWorkerThread needs the timer, queue and thread that InitModBus creates, so an
            // object that was never initialised is not dispatched.
            if (_deviceInit)
            {
                DispatchHRDevice();
            }
        }
        #endregion

        
        #region Set and Clear Notification Parent
        /// <summary>
        /// Lazily creates the list and ignores a handle already present. Each window therefore gets
        /// one measure and one boost notification per unaddressed commit.
        /// </summary>
        public void SetMeasureParent(nint hwndParent)
        {
            if (_hwndMeasureParentList == null)
            {
                _hwndMeasureParentList = new List<nint>();
            }
                
            if (_hwndMeasureParentList.Any(parent => hwndParent == parent))
            {
                return;
            }

            _hwndMeasureParentList.Add(hwndParent);
        }

        /// <summary>
        /// Removing a handle that is not registered, or removing before any Set call, does nothing.
        /// </summary>
        public void RemoveMeasureParent(nint hwndParent)
        {
            if (_hwndMeasureParentList == null)
            {
                return;
            }

            _hwndMeasureParentList.Remove(hwndParent);
        }

        /// <summary>
        /// Empties the list but keeps the list object.
        /// </summary>
        public void ClearMeasureParent()
        {
            if (_hwndMeasureParentList == null)
            {
                return;
            }
            _hwndMeasureParentList.Clear();
        }

        /// <summary>
        /// Same rules as SetMeasureParent: the list is created lazily and duplicates are skipped.
        /// </summary>
        public void SetStateParent(nint hwndParent)
        {
            if (_hwndStateParentList == null)
            {
                _hwndStateParentList = new List<nint>();
            }
            if (_hwndStateParentList.Any(parent => hwndParent == parent))
            {
                return;
            }

            _hwndStateParentList.Add(hwndParent);
        }

        public void RemoveStateParent(nint hwndParent)
        {
            if (_hwndStateParentList == null)
            {
                return;
            }
            _hwndStateParentList.Remove(hwndParent);
        }

        public void ClearStateParent()
        {
            if (_hwndStateParentList == null)
            {
                return;
            }
            _hwndStateParentList.Clear();
        }

        /// <summary>
        /// A non-default handle enables slice 3 of the polling round, which sends the diagnose read
        /// to this window.
        /// </summary>
        public void SetDiagnoseParent(nint hwndParent)
        {
            _hwndDiagnoseParent = hwndParent;
        }

        public void ClearDiagnoseParent()
        {
            // Back to default, so TimeSlice stops queuing diagnose reads.
            _hwndDiagnoseParent = default;
        }
        #endregion

        #region Hardware Dispatching Methodes and Threading
        /// <summary>
        /// Must run before any getter, because the lock, queue and worker used by the getters are
        /// created here. The serial number and receiver go straight to TheDevice.InitHRDevice.
        /// </summary>
        public void InitModBus(string sSerialNumber, byte receiver, bool simulation)
        {
            if (simulation)
            {
                // Replaces the constructor's device object before initialisation, so every later
                // call goes to the simulation.
                TheDevice = new HR600Simulation();
            }

            TheDevice.InitHRDevice(sSerialNumber, receiver);
            // The relaying handlers are attached after InitHRDevice; each one re-raises the event
            // with this object as sender.
            TheDevice.VacuumChangedEvent += TheDeviceVacuumChangedEvent;
            TheDevice.HeadStateEvent += TheDeviceHeadStateChangedEvent;
            TheDevice.PipetteStateEvent += TheDevicePipetteStateEvent;

            _deviceInit = true;
            // With the stored ID at 0, the first profile read after init raises ProfilChangeEvent
            // for any non-zero ID.
            _oldprofilid = 0; // zuruecksetzen
            // Generation SN < 1900, wegen Kamera Sleep Problem
            TheDevice.SetCloseComeFlag(false);   
            // The worker and timer start last, after the device is initialised and the flags are
            // set.
            StartWorkerThread();
        }

        private void TheDevicePipetteStateEvent(object sender, HeadChangeEventArgs e)
        {
            // Re-raises with this object as sender and the same arguments. Without subscribers
            // nothing happens; the next two handlers work the same way.
            PipetteStateEvent?.Invoke(this, e);
        }

        private void TheDeviceHeadStateChangedEvent(object sender, HeadChangeEventArgs e)
        {
            HeadStateEvent?.Invoke(this, e);
        }

        private void TheDeviceVacuumChangedEvent(object sender, VavuumChangeEventArgs e)
        {
            VacuumChangedEvent?.Invoke(this, e);
        }

        // gibt Mode und Details der I/O Register Abfrage in den Workerthread vor
        private void StartWorkerThread()
        {
            // A fresh queue and lock on every start means a restart after StopWorkerThread, as in
            // StartHRFirmwareUpdate, never reuses the old ones.
            _mutex = new GarneVo.Basic.MutexQueue(20);
            _rwl = new ReaderWriterLock();

            // HrComThread receives this object, the queue and the lock, the same three instances
            // AddComAction and the getters use.
            _workerObject = new HrComThread(this, _mutex, _rwl);
            _usbWorkerThread = new Thread(_workerObject.RunCommunication);

            if (!_usbWorkerThread.IsAlive)
            {
                // The loop below spins until the new thread reports alive. Only then does the
                // timer start queuing reads, so the queue already has a running consumer.
                _usbWorkerThread.Start();
                do
                {
                    // warten bis Thread gestartet ist
                } while (!_usbWorkerThread.IsAlive);
            }

            RunSliceTimer();                                    // Timeslice Timer zyklisch die Abfragen absetzen
        }

        private void StopWorkerThread()
        {
            // The timer is stopped first, so no slice queues a new command while the queue is
            // reset and the thread is ended.
            StopSliceTimer();
            _mutex.Reset(10);
            if (_usbWorkerThread.IsAlive)
            {
                // The worker is told to stop communicating before the thread is aborted and
                // joined.
                _workerObject.StopCommunication();
                _usbWorkerThread.Abort();
                _usbWorkerThread.Join();
            }
        }

        public void DispatchHRDevice()
        {
          
            // Polling and the worker stop, then the state and measure windows are dropped. The
            // diagnose window and _deviceInit are left as they are.
            StopWorkerThread();
            ClearStateParent();
            ClearMeasureParent();
        }
        #endregion

        #region Zyklic Data Acquisition in Methode Controlled by sequence timer

        private void RunSliceTimer()
        {
            // Each call creates a new timer. Elapsed runs TimeSlice on a thread-pool thread every
            // TimerCycle milliseconds because AutoReset is true.
            _sequenceTimer = new System.Timers.Timer();
            _sequenceTimer.Elapsed += TimeSlice;
            // Starting at 0 makes the first tick queue a device state read.
            _timerCounter = 0;
            _sequenceTimer.Interval = TimerCycle;
            _sequenceTimer.AutoReset = true;                    // Periodische Abarbeitung mit dem Timer
            _sequenceTimer.Enabled = true;
        }

        private void StopSliceTimer()
        {
            // Disabling and unhooking stops further ticks; a TimeSlice call already running still
            // finishes.
            _sequenceTimer.AutoReset = false;                    // Stop Periodische Abarbeitung mit dem Timer
            _sequenceTimer.Enabled = false;
            _sequenceTimer.Elapsed -= TimeSlice;
        }

        /// <summary>
        /// Zyklische Abarbeitung der zu holenden Daten
        /// </summary>     
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void TimeSlice(object source, System.Timers.ElapsedEventArgs e)
        {
            // source is the timer, so the lock serialises overlapping Elapsed callbacks of that
            // timer and keeps _timerCounter consistent.
            lock (source)
            {
                // Trace: successive ticks see counter 0, 1, 2, 3, 4. They queue a state read, a
                // boost buffer read, a measure read, a diagnose read (only when a diagnose window
                // is set) and an event register read. The sixth tick sees 0 again.
                switch (_timerCounter)
                {
                    case 0:
                        // The default handle leaves the read unaddressed, and the Commit methods
                        // broadcast unaddressed results to all registered windows.
                        ReadDeviceState(default);     // uint 32 Value Register Lesen
                        break;
                    case 1:
                        ReadDeviceBoostBuffer(default); // Boost Puffer lesen
                        break;
                    case 2:
                        ReadDeviceMeasure(default); // messwerte
                        break;
                    case 3:
                        // When no diagnose window is set, slice 3 still takes its 200 ms, so the
                        // round length stays the same.
                        if (_hwndDiagnoseParent != default)
                            ReadDeviceDiagnoseBuffer(_hwndDiagnoseParent); // Diagnose Puffer lesen
                        break;
                    case 4:
                        ReadEventRegister();        // Event Register lesen
                        break;
                    default:
                        _timerCounter = 0;
                        break;
                }

                // Pre-increment, then compare: after slice 4 the counter becomes 5, which reaches
                // TimeSliceCount and wraps to 0.
                if (++_timerCounter >= TimeSliceCount)
                {
                    _timerCounter = 0;
                }
            } // end lock
        }
        #endregion

        #region USB Communication Functions
        /// <summary>
        /// Einlesen der Ftdi Geraete Informationen
        /// </summary>
        /// <returns></returns>
        public uint ReadFTDIDeviceList()
        {
            // Passes through to TheDevice. The count returned here drives the loop in
            // GetFTDIDeviceInfoList.
            return TheDevice.ReadFTDIDeviceList();
        }

        public string GetFTDIDeviceInfoList()
        {
            // The device list is read fresh on every call.
            uint nCount = ReadFTDIDeviceList();
            if (nCount == 0) // Fehler in Kommunikation
            {
                // A count of zero gives an empty string, not an empty parameter array.
                return "";
            }

            List<string> list = new List<string>();

            for (uint nIndex = 0; nIndex < nCount; nIndex++)
            {
                string sDescription = string.Empty;
                string sSerialNumber = string.Empty;
                string sLocation = string.Empty;

                // Each index adds three entries in the order serial number, description, location,
                // so two devices give six entries.
                TheDevice.GetDeviceInfoByListIndex(nIndex, ref sDescription, ref sSerialNumber, ref sLocation);
                list.Add(sSerialNumber);
                list.Add(sDescription);
                list.Add(sLocation);
            }

            return InterfaceFunctions.GetParameterArray(list);
        }

        public bool ReadFWVersion(nint hwndSendTo)
        {
            // Daten im Messbuffer einlesen
            return AddComAction(hwndSendTo, (int)ModbusCommands.READ_FWVersion, null, false);
        }

        /// <summary>
        /// Einlesen der Firmware Version
        /// </summary>
        public string GetFWVersionNummer()
        {
            // Empty string when the reader lock times out. Otherwise the register value is
            // converted by Convert.ToString, which uses the current culture.
            return GetSingleIoRegisterAsString((uint)EHDIoRegisterMappingV1.EXT_EX_FIRMWARE_VERSION);
        }

        public string GetDeviceSerialNumber()
        {
            return GetSingleIoRegisterAsString((uint)EHDIoRegisterMappingV1.EXT_EX_SERIAL_NUMBER);
        }

        public bool WriteDeviceSerialNumber(nint hwndSendTo, float[] fSerialNumber)
        {
            // The values are passed to the queue unchanged.
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_SerNum, fSerialNumber, false);
        }
        #endregion

        #region USB Commit methodes (Events)

        public void CommitCommunicationError(object sender, CommunicationErrorEventArgs e)
        {
            // Each state window gets the error code before the protected event is raised. With no
            // state windows, only the event is raised.
            if (_hwndStateParentList != null)
            {
                foreach (IntPtr parent in _hwndStateParentList)
                {
                    GuiEventEngine.WriteCommunicationError(parent, e.Errorcode);
                }
            }

            CommunicationErrorEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Erweiterung der Commit messvalue Function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CommitMeasureValue(object sender, GuiMsgEventArgs e)
        {
            // A result addressed to one window goes only there. An unaddressed one goes to every
            // measure window, and to none if the list was never created.
            if (e.Parent != default)
            {
                GuiEventEngine.MeasureEvent(e.Parent);
            }
            else
            {
                if (_hwndMeasureParentList != null)
                {
                    foreach (IntPtr parent in _hwndMeasureParentList)
                    {
                        GuiEventEngine.MeasureEvent(parent);
                    }
                }
            }
        }


        #endregion

        #region I/O Register Values Service Functions

        /// <summary>
        /// Messwerte lesen
        /// </summary>
        public bool ReadDeviceMeasure(nint hwndSendTo)
        {
            // Daten im Messbuffer einlesen
            return AddComAction(hwndSendTo, (int)ModbusCommands.READ_Measure, null, false);
        }
        
        public string GetDeviceMesureValues()
        {
            // Eight consecutive registers are read, starting at the current temperature register.
            // On lock timeout an empty string is returned and no peek check runs.
            float[] dMesValues = new float[8];

            if (!GetIoRegisterAt(dMesValues, (uint)EHDIoRegisterMappingV1.EDS_EX_CURRENT_TEMPERATUR_VALUE, 8))
            {
                return "";
            }

            // Entries keep register order. Entry 1 uses four decimals, entry 7 three and the rest
            // one, each formatted in the current culture.
            List<string> list = new List<string>
                                    {
                                        string.Format("{0:F1}", dMesValues[0]),
                                        string.Format("{0:F4}", dMesValues[1]),
                                        string.Format("{0:F1}", dMesValues[2]),
                                        string.Format("{0:F1}", dMesValues[3]),
                                        string.Format("{0:F1}", dMesValues[4]),
                                        string.Format("{0:F1}", dMesValues[5]),
                                        string.Format("{0:F1}", dMesValues[6]),
                                        string.Format("{0:F3}", dMesValues[7])
                                    };

           
            // The peek event needs voidless mode on and value 0 or value 3 at or above _peekTemp.
            // Example: with _peekTemp 250, a value 3 of 251.4 qualifies and 249.9 does not.
            if (ModbusBaseVoidlessOn && (_peekTemp <= dMesValues[0] || _peekTemp <= dMesValues[3]))
            {
                // Only the first qualifying reading after SendStartSolderProcess gets through;
                // later readings see _voidlessCounter at 1.
                if (_voidlessCounter < 1)
                {
                    if (PeekTemperaturChangeEvent != null)
                    {
                        // The counter advances only when the event has subscribers. Without
                        // subscribers it stays 0, and a handler attached later still gets the
                        // first qualifying reading.
                        _voidlessCounter++;
                       
                        PeekTemperaturEventArgs args =
                            new PeekTemperaturEventArgs(_peekTemp);
                        // BeginInvoke lets the getter return without waiting for the peek
                        // handlers.
                        PeekTemperaturChangeEvent.BeginInvoke(this, args, null, null);
                    }
                }
            }
            return InterfaceFunctions.GetParameterArray(list);
        }
     
        
        /// <summary>
        /// Werte fuer Temperatur Offset, Feedback, Schieber schreiben
        /// </summary>
        public bool SetCalibrationValue(nint hwndSendTo, float[] fParameter )
        {
            // fParameter is queued as is; its length is not checked here.
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_Cal, fParameter, false);
        }

        /// <summary>
        /// Erweiterung der Commit State Function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CommitStatus(object sender, GuiMsgEventArgs e)
        {
            // Same routing as CommitMeasureValue, but over the state windows.
            if (e.Parent != default)
            {
                GuiEventEngine.StateEvent(e.Parent);
            }
            else
            {
                if (_hwndStateParentList != null)
                {
                    foreach (IntPtr parent in _hwndStateParentList)
                    {
                        GuiEventEngine.StateEvent(parent);
                    }
                }
                else
                {
                    // If no state list was ever created, the state registers are still evaluated
                    // so that mode and light change events fire, and the returned string is
                    // discarded. An existing but empty list skips this, because ClearStateParent
                    // never sets the list to null.
                    GetDeviceStateValues();
                }
            }
        }

        public bool ReadState()
        {
            // Queues an unaddressed state read, the same one the timer's slice 0 sends.
            return ReadDeviceState(default);
        }

        /// <summary>
        /// Holt die aktuellen Statusregistereinstellungen
        /// </summary>
        /// <param name="hwndSendTo"></param>
        /// <returns></returns>
        public bool ReadDeviceState(nint hwndSendTo)
        {
            // Daten im Messbuffer einlesen
            return AddComAction(hwndSendTo, (int)ModbusCommands.READ_State, null, false);
        }
        
        private void CheckDeviceModeChages(uint devicemode)
        {
            // The new mode is stored even when there are no subscribers. A handler attached later
            // therefore only hears about later changes.
            if (devicemode != _olddevicemodus)
            {
                if (DeviceModeStateEvent != null)
                {
                    StateChangeEventArgs args = new StateChangeEventArgs(devicemode);
                    DeviceModeStateEvent(this, args);
                }
                _olddevicemodus = devicemode;
            }
        }

        private void CheckLightTopChages(uint state)
        {
           
            // Same change detection as CheckDeviceModeChages, here for the top light. The stored
            // value is also what Oldlighttop returns; the bottom and RPC checks below follow the
            // same pattern.
            if (state != _oldlighttop)
            {
               
                if (LightChangedEvent != null)
                {
                    
                    LightChangeEventArgs args = new LightChangeEventArgs((uint)LightChangeEventArgs.LightNr.Top, state);
                    LightChangedEvent(this, args);
                }
                _oldlighttop = state;
            }
        }
        private void CheckLightBotChages(uint state)
        {
            if (state != _oldlightbot)
            {
                
                if (LightChangedEvent != null)
                {
                   
                    LightChangeEventArgs args = new LightChangeEventArgs((uint)LightChangeEventArgs.LightNr.Bot, state);
                    LightChangedEvent(this, args);
                }
                _oldlightbot = state;
            }
        }
        private void CheckLightRpcChages(uint state)
        {

            if (state != _oldlightrpc)
            {
               
                if (LightChangedEvent != null)
                {
                   
                    LightChangeEventArgs args = new LightChangeEventArgs((uint)LightChangeEventArgs.LightNr.Rpc, state);
                    LightChangedEvent(this, args);
                }
                _oldlightrpc = state;
            }
        }

        public string GetDeviceStateValues()
        {
            // Device State und Co Controller Header                      
            float[] dStates = new float[10];
            // Ten consecutive registers are read, starting at the common device mode register. On
            // lock timeout an empty string is returned and no change checks run.
            if (!GetIoRegisterAt(dStates, (uint)EHDIoRegisterMappingV1.EDS_EX_COMMON_DEVICE_MODE, 10))
            {
                return "";
            }

            long devicemode = 0;
            long devicemodestate = 0;
            // Register 3 packs two 16-bit values into the raw bits of one float, and
            // SplitDeviceMode separates them.
            SplitDeviceMode(dStates[3],out devicemode, out devicemodestate);

            // Nine entries in this order: registers 0 and 1 truncated to integers, register 2 with
            // the F format's two decimals, the split mode, registers 4 to 7 truncated, and the
            // second split half last.
            List<string> list = new List<string>
                                    {
                                        string.Format("{0:D}", (long)dStates[0]),
                                        string.Format("{0:D}", (long)dStates[1]),
                                        string.Format("{0:F}", dStates[2]),
                                        string.Format("{0:D}",devicemode),
                                        string.Format("{0:D}", (long)dStates[4]),
                                        string.Format("{0:D}", (long)dStates[5]),
                                        string.Format("{0:D}", (long)dStates[6]),
                                        string.Format("{0:D}", (long)dStates[7]),
                                        string.Format("{0:D}",devicemodestate)
                                    };
           
            // The change checks run after the list is built, with the same values the string
            // reports. Registers 5, 6 and 7 feed the top, bottom and RPC light checks.
            CheckDeviceModeChages((uint)devicemode);

            CheckLightTopChages((uint)dStates[5]);
            CheckLightBotChages((uint)dStates[6]);
            CheckLightRpcChages((uint)dStates[7]);
           

            return InterfaceFunctions.GetParameterArray(list);
          
        }
        private void SplitDeviceMode(float fCommonDeviceMode, out long devicemode, out long errorcode)
        {
            // Uses the float's four raw bytes, not its numeric value. On a little-endian machine,
            // raw bits 0x00030002 give bytes 02 00 03 00, so devicemode is 2 and errorcode is 3.
            byte[] devicearray = BitConverter.GetBytes(fCommonDeviceMode);
            byte[] deviceparm = new byte[] { devicearray[0], devicearray[1] };
            
            devicemode = BitConverter.ToUInt16(deviceparm, 0);
            byte[] errorparm = new byte[] { devicearray[2], devicearray[3] };
            errorcode = BitConverter.ToUInt16(errorparm, 0);

        }
        public string GetDeviceStatusRegisterValues()
        {
            // Twenty flags, in the order GetStatusRegsiterDetails fills them, each written as 1 or
            // 0. On lock timeout the result is an empty string.
            bool[] statusregisterarray = new bool[20];
            if (!GetStatusRegsiterDetails(statusregisterarray))
            {
                return "";
            }

            List<string> list = new List<string>();
            for (int nIndex = 0; nIndex < 20; nIndex++)
            {
                list.Add(statusregisterarray[nIndex]? "1":"0" );
            }

            return InterfaceFunctions.GetParameterArray(list);
        }

        /// <summary>
        /// Gerätebetriebstunden schreiben
        /// </summary>
        public bool WriteDeviceOperatingTime(nint hwndSendTo, float[] fParameter)
        {
            // This write and the write and switch commands below share one pattern. A command code
            // and optional float values go into the queue, and the bool returned is the queue
            // append's result, or true before initialisation.
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_YearOperationTime, fParameter, false);
        }

        /// <summary>
        /// Heizkörperbetriebstunden schreiben
        /// </summary>
        public bool WriteRadiatorOperatingTime(nint hwndSendTo, float[] fParameter)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_RadiatorOperatingHours, fParameter, false);
        }

        /// <summary>
        /// Löten / Voidless ein/aus
        /// </summary>
        public bool WriteDeviceMode(nint hwndSendTo, float[] fParameter)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_DeviceMode, fParameter, false);
        }

       

        public bool WriteHybridFanSpeed(nint hwndSendTo, float[] fParameter)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_HybridFanSpeed, fParameter, false);
        }

        /// <summary>
        /// Helligkeit der oberen LED setzen
        /// </summary>
        public bool WriteLight1Brightness(nint hwndSendTo, float[] fParameter)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_Light1Brightness, fParameter, false);
        }

        /// <summary>
        /// Helligkeit der unteren LED setzen
        /// </summary>
        public bool WriteLight2Brightness(nint hwndSendTo, float[] fParameter)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_Light2Brightness, fParameter, false);
        }

        /// <summary>
        /// Helligkeit der RPC LED setzen 
        /// </summary>
        public bool WriteLightRPCBrightness(nint hwndSendTo, float[] fParameter)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_LightRpcBrightness, fParameter, false);
        }
     
        /// <summary>
        /// Schreibt die Hight und Low Abtastposition fuer den Kopf
        /// </summary>
        public bool WriteHeadMotor(nint hwndSendTo, float[] fParameter)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_HeadMotorPosition, fParameter, false);
        }

        /// <summary>
        /// Schreibt die Hight und Low Abtastposition fuer die Pincette
        /// </summary>
        public bool WritePipMotor(nint hwndSendTo, float[] fParameter)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_PipMotorPosition, fParameter, false);
        }
        public bool ToggleVacuum0State(nint hwndSendTo)
        {
            // Commands like this queue only a code, with null values.
            return AddComAction(hwndSendTo, (int)ModbusCommands.TOGGLE_Vac0State, null, false);
        }

        public bool SwitchOffVacuum0State(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.SWITCHOFF_Vac0State, null, false);
        }

        public bool SwitchOnVacuum0State(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.SWITCHON_Vac0State, null, false);
        }

        public bool ToggleVacuum1State(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.TOGGLE_Vac1State, null, false);
        }

        public bool SwitchOffVacuum1State(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.SWITCHOFF_Vac1State, null, false);
        }

        public bool SwitchOnVacuum1State(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.SWITCHON_Vac1State, null, false);
        }

        public bool ToggleLaserState(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.TOGGLE_Laser, null, false);
        }
        
        public bool ToggleAirCoolSwitch(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.TOGGLE_AirCool, null, false);
        }

        public bool SwitchOnAirCoolSwitch(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.SWITCHON_AirCool, null, false);
        }

        public bool SwitchOffAirCoolSwitch(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.SWITCHOFF_AirCool, null, false);
        }

        
        public bool ToggleUstrBlocking(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.TOGGLE_SUSTR, null, false);
        }

        public bool ToggleOstrBlocking(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.TOGGLE_SOSTR, null, false);
        }

        public bool ToggleFanBlocking(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.TOGGLE_SFAN, null, false);
        }

        public bool SwitchOnFan(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.SWITCH_FAN, null, false);
        }

        public bool SwitchOnAirCoolingAndFan(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.SWITCH_FAN_AIRCOOL, null, false);
        }

        public bool SendBeepBuzzer()
        {
            // BUG in  Firmware benutzt NVRAM Daten
            float[] parm = new float[1];
            // A single zero value is queued as the command's data. The zero handle leaves the
            // command unaddressed.
            parm[0] = 0;
            return AddComAction(System.IntPtr.Zero, (int)ModbusCommands.BEEP_Buzzer, parm, false);
        }
        #endregion

        #region Event Register Functions

        /// <summary>
        /// Event Register lesen
        /// </summary>
        public bool ReadEventRegister()
        {
            // Queued with a zero handle, like the other timer-driven reads.
            return AddComAction(System.IntPtr.Zero, (int)ModbusCommands.READ_Eventregister, null, false);
        }

        #endregion

        #region I/O Register Values Service Functions

        /// <summary>
        /// bValues needs at least 20 slots. All twenty reads happen under one reader lock, so none
        /// of them overlaps a holder of the writer side of _rwl.
        /// </summary>
        private bool GetStatusRegsiterDetails(bool[] bValues)
        {
            try
            {
                // Waits at most 40 ms. A timeout throws ApplicationException, which is caught
                // below before anything is written into bValues.
                _rwl.AcquireReaderLock(40);
                try
                {
                    //Update data
                    bValues[0] = TheDevice.IsVacuum0On();
                    bValues[1] = TheDevice.IsVacuum1On();     
                    bValues[2] = TheDevice.IsLaserSwitchOn();     
                    bValues[3] = TheDevice.IsAirCoolSwitchOn();      
                    bValues[4] = TheDevice.GetMotorSwitchState();    
                    bValues[5] = TheDevice.IsHeadTopEndPos();    
                    bValues[6] = TheDevice.IsHeadBotEndPos();      
                    bValues[7] = TheDevice.IsComponentGriperEndPos();
                    bValues[8] = TheDevice.IsTableSensor();      
                    bValues[9] = TheDevice.IsUstrBlocked();    
                    bValues[10] = TheDevice.IsOstrBlocked();      
                    bValues[11] = TheDevice.IsFanBlocked();  
                    bValues[12] = TheDevice.IsHeadRunningUp() ;  
                    bValues[13] = TheDevice.IsHeadRunningDown();
                    bValues[14] = TheDevice.IsPipRunningUp();
                    bValues[15] = TheDevice.IsPipRunningDown();
                    bValues[16] = TheDevice.IsInProcessZoneT1();
                    bValues[17] = TheDevice.IsInProcessZoneT2();
                    bValues[18] = TheDevice.IsInProcessZoneT3();
                    bValues[19] = TheDevice.IsInProcessZoneT4();

                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)
            {
                // Timeouts are counted and reported as false. Callers turn that into an empty
                // string or a false flag.
                Interlocked.Increment(ref _readerTimeouts);
                return false;
            }
            return true;
        }

        public bool IsHeadTopEndPos()
        {
            // All twenty flags are read, and one is picked by its ESTNoField index. The result is
            // false both when the head is not at its top end and when the lock times out.
            bool[] statusregister = new bool[20];
            if (!GetStatusRegsiterDetails(statusregister))
            {
                return false;
            }

            return statusregister[(uint)ESTNoField.StatusNoHeadTopEndPos];
        }

        /// <summary>
        /// Only this class can read the flag, while subclasses can set it. Setting it switches the
        /// peek check in GetDeviceMesureValues.
        /// </summary>
        protected bool ModbusBaseVoidlessOn { private get; set; }

        public void CommitReadParameter(object sender, GuiMsgEventArgs e)
        {
            // Convert.ToUInt32 rounds the register float to the nearest integer, so 3.0 gives 3; a
            // value that rounds below zero throws OverflowException.
            float[] parameter = new float[1];

            if (!GetIoRegisterAt(parameter, (uint)EHDIoRegisterMappingV1.EPP_EX_PROFILE_ID, 1))
            {
                // On lock timeout nothing is stored and no event fires.
                return;
            }

            uint id = Convert.ToUInt32(parameter[0]);
            if (id != _oldprofilid)
            {
                // set old profil id on reading
                _oldprofilid = id;
                if (ProfilChangeEvent != null)
                {
                    // inform observer about id change
                    ProfilChangeEventArgs args = new ProfilChangeEventArgs(id);
                    ProfilChangeEvent(this, args);
                }
            }
        }

        /// <summary>
        /// Profil Parameter lesen
        /// </summary>
        public bool ReadDeviceParameter(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.READ_Parameter, null, false);
        }

        public string GetDeviceParameterValues()
        {
            float[] values = new float[32];
            // Thirty-two registers are read, starting at the profile date register. The first 16
            // are shown as numbers, and the last 16 as raw bytes.
            if (!GetIoRegisterAt(values, (uint)EHDIoRegisterMappingV1.EPP_EX_PROFILE_DATE, 32))
            {
                return "";
            }
            // The f format gives two decimals in the current culture, for example 175 becomes
            // 175.00 or 175,00.
            List<string> list = new List<string>
                                    {
                                        string.Format("{0:f}",values[0]),
                                        string.Format("{0:f}",values[1]),
                                        string.Format("{0:f}",values[2]),
                                        string.Format("{0:f}",values[3]),
                                        string.Format("{0:f}",values[4]),
                                        string.Format("{0:f}",values[5]),
                                        string.Format("{0:f}",values[6]),
                                        string.Format("{0:f}",values[7]),
                                        string.Format("{0:f}",values[8]),
                                        string.Format("{0:f}",values[9]),
                                        string.Format("{0:f}",values[10]),
                                        string.Format("{0:f}",values[11]),
                                        string.Format("{0:f}",values[12]),
                                        string.Format("{0:f}",values[13]),
                                        string.Format("{0:f}",values[14]),
                                        string.Format("{0:f}",values[15])    
                                    };

            // Each of registers 16 to 31 becomes a 16-digit string of its four raw bytes. Each
            // byte is zero-padded to four digits, in machine byte order. Example: bytes 1, 2, 3, 4
            // give 0001000200030004, and a byte of 255 appears as 0255.
            for (int nIndex = 16; nIndex <= 31; nIndex++)
            { 
                // uint 32 Splitten
                byte[] parm;
                parm = System.BitConverter.GetBytes(values[nIndex]);
                string strResult = string.Format("{0:D4}", parm[0]) +
                                    string.Format("{0:D4}", parm[1]) +
                                    string.Format("{0:D4}", parm[2]) +
                                    string.Format("{0:D4}", parm[3]);
                list.Add(strResult);
            }


            return InterfaceFunctions.GetParameterArray(list);
        }

        public bool WriteDeviceParameter(nint hwndSendTo, float[] fParameter )
        {
            
            // Element 14 becomes the new peek threshold before the command is queued, so it
            // changes even when the append returns false. Convert.ToUInt32 rounds, for example
            // 249.6 gives 250. fParameter needs at least 15 elements.
            _peekTemp = Convert.ToUInt32(fParameter[14]);
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_Parameter, fParameter, false);
        }

        #endregion

        #region Firmware External Service Functions
        public string ReadFirmwareFileContent(string sFileName)
        {
            // These five methods pass straight through to TheDevice; CheckHr600UpdateAvailable
            // combines them.
            return TheDevice.ReadFirmwareFileContent(sFileName);
        }

        public bool HasHR600Signature(string sSignatur)
        {
            return TheDevice.HasHR600Signature(sSignatur);
        }

        public string GetFileSignature(string sContent)
        {
            return TheDevice.GetFileSignature(sContent);
        }
        public int GetSignatureVersion(string sSignatur)
        {
            return TheDevice.GetSignatureVersion(sSignatur);
        }

        public bool HasUSBSignature(string sSignatur)
        {
            return TheDevice.HasUSBSignature(sSignatur);
        }

        public bool CheckHr600UpdateAvailable()
        {
            // Uses the register value already held, not a fresh device read. An empty result, for
            // example after a lock timeout, means no update.
            string fwVersionNummer = GetFWVersionNummer();

            if (string.IsNullOrWhiteSpace(fwVersionNummer))
            {
                return false;
            }

            // Both separators are removed, so 2.15 and 2,15 both become 215. A rendering with
            // other characters, such as an exponent, makes Convert.ToInt32 throw FormatException.
            fwVersionNummer = fwVersionNummer.Replace(".", "");
            fwVersionNummer = fwVersionNummer.Replace(",", "");
            int versionNummer = Convert.ToInt32(fwVersionNummer);

            // The hex file is looked up under a fixed subfolder of the program data folder.
            var sFirmwarePath = Path.Combine(SpecialFolder.GetProgramDataFolder(), @"PRIDANEX GmbH\HRControl\");
            var sHexFileName = Path.Combine(sFirmwarePath, @"HR600.hex");
            string hexFileContent = ReadFirmwareFileContent(sHexFileName);

            if (string.IsNullOrWhiteSpace(hexFileContent))
            {
                return false;
            }

            string signature = GetFileSignature(hexFileContent);
            // Only a file whose signature passes HasHR600Signature is considered, and only a
            // strictly higher version counts. File 216 against device 215 gives true, while 215
            // against 215 gives false.
            if (HasHR600Signature(signature))
            {
                int fileversionNummer = GetSignatureVersion(signature);
                if (fileversionNummer > versionNummer)
                {
                    return true;
                }
            }
            return false;
        }

        public bool StartHRFirmwareUpdate(nint hwndSendTo, string sHexFileContent)
        {
            // Returns false before InitModBus, since there is no worker to stop or restart.
            if (_workerObject == null)
            {
                return false;
            }

            // Polling and the worker are stopped so that no queued command reaches the device
            // during the update.
            StopWorkerThread();
            bool bResult = TheDevice.StartFirmwareUpdate(hwndSendTo, sHexFileContent);
            // The pause, reinitialisation and error reset run whatever the update returned.
            // StartWorkerThread then builds a new queue, lock, thread and timer.
            ThreadUtil.WaitParallel(4000);
            TheDevice.ReInItialize();
            TheDevice.ResetComErrors();
            StartWorkerThread();
            return bResult;
        }
        #endregion

        #region Calibration Service Functions

        /// <summary>
        /// Hole die aktuellen Kalibrierungsregiester
        /// </summary>
        public bool ReadDeviceCalibrationBuffer(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.READ_CalibrationData, null, false);
        }

        /// <summary>
        /// Schreiben der Kalibrierungsregister
        /// </summary>
        public bool WriteDeviceCalibrationBuffer(nint hwndSendTo, float[] fValues)
        {
            // ACHTUNG: The new calibration values are written both in LT and SM mode
            // HR500 offset is writen for high and low both...(there is no difference any more for Lt and HT)
            //float fValues[4] indices: 
            //              [0] = OffsetHigh  = Offset formular low
            //              [1] = AmplifyHigh = Amplify formular low
            //              [2] = OffsetLow   = Offset signal high
            //              [3] = AmplifyLow  = Amplify signal high
            float[] fWriteBuffer = new float[8];

            // fValues needs four values, which are spread over eight slots. Example: {a, b, c, d}
            // becomes {a, b, c, d, c, d, a, b}.
            fWriteBuffer[0] = fValues[0]; // Offset for 175C 
            fWriteBuffer[1] = fValues[1]; // Amp for 175C
            fWriteBuffer[2] = fValues[2]; // Offset for 250C, 
            fWriteBuffer[3] = fValues[3]; // Amp for 250C
            fWriteBuffer[4] = fValues[2]; // Offset for 250C, Opi
            fWriteBuffer[5] = fValues[3]; // Amp for 250C, OPi
            fWriteBuffer[6] = fValues[0]; // DO Offset for 175C
            fWriteBuffer[7] = fValues[1]; // D0 Amp for 175C, 

            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_CalibrationData, fWriteBuffer, false);
        }

        public string GetDeviceCalibrationValues()
        {
            List<string> list = new List<string>();
            try
            {
                // Entries in order: high offset, high amplify, low offset, low amplify, each with
                // five decimals. On lock timeout the list stays empty but still goes through
                // GetParameterArray.
                _rwl.AcquireReaderLock(40);
                try
                {
                    // Signal high
                    float fOffset = TheDevice.GetCalibrationOffest((byte)SignalActuatorType.SignalHigh);
                    float fAmplify = TheDevice.GetCalibrationAmplify((byte)SignalActuatorType.SignalHigh);
                    list.Add(string.Format("{0:F5}", fOffset));
                    list.Add(string.Format("{0:F5}", fAmplify));

                    // Signal low
                    fOffset = TheDevice.GetCalibrationOffest((byte)SignalActuatorType.SignalLow);
                    fAmplify = TheDevice.GetCalibrationAmplify((byte)SignalActuatorType.SignalLow);
                    list.Add(string.Format("{0:F5}", fOffset));
                    list.Add(string.Format("{0:F5}", fAmplify));

                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)
            {
                Interlocked.Increment(ref _readerTimeouts);
            }

            return InterfaceFunctions.GetParameterArray(list);
        }

        #endregion
     
        #region Hardware Center Service Functions

        /// <summary>
        /// Start Process Event Register Bit in State Register 3 Setzen
        /// </summary>
        public bool SendStartSolderProcess()
        {
            // Re-arms the one-shot peek temperature event before the process command is queued.
            _voidlessCounter = 0;
            return AddComAction(System.IntPtr.Zero, (int)ModbusCommands.START_ProcessZone, null, false);

        }

        /// <summary>
        /// Start Process Event Register Bit in State Register 6 loeschen
        /// </summary>
        public bool SendStartDesolderProcess()
        {
            return AddComAction(System.IntPtr.Zero, (int)ModbusCommands.START_DesolderProcessZone, null, false);
        }

        public bool SendBreakSolderProcess()
        {
            return AddComAction(System.IntPtr.Zero, (int)ModbusCommands.BREAK_ProcessZone, null, false);
        }

        #endregion

        #region Device Stored Diagnose Management

        /// <summary>
        /// Diagnose Daten lesen
        /// </summary>
        public bool ReadDeviceDiagnoseBuffer(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.READ_Diagnose, null, false);
        }

        /// <summary>
        /// Schreibe Diagnose Daten
        /// </summary>
        public bool WriteDeviceDiagnoseBuffer(nint hwndSendTo, float[] fValues)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.WRITE_Diagnose, fValues, false);
        }

        public string GetDeviceDiagnoseValues()
        {
            List<string> list = new List<string>();
            try
            {
                _rwl.AcquireReaderLock(40);
                try
                {
                    // Twenty diagnose registers are read under one reader lock, each with five
                    // decimals. On timeout the list is empty.
                    for (uint nCount = 0; nCount < 20; nCount++)
                    {
                        list.Add(string.Format("{0:F5}", TheDevice.GetDiagnoseRegisterAt(nCount)));
                    }
                    // heater mode, errorcounter, motor moves high, mot moves low, read errors, write errors, last error
                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)
            {
                Interlocked.Increment(ref _readerTimeouts);
            }

            return InterfaceFunctions.GetParameterArray(list);
        }
        #endregion

        #region Device Stored Boost Buffer Management
        
        /// <summary>
        ///  Erweiterung der Commit Boost Buffer Function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CommitBoostBuffer(object sender, GuiMsgEventArgs e)
        {
            // Boost results are routed to the measure windows, not the state windows.
            if (e.Parent != default)
            {
                GuiEventEngine.BoostEvent(e.Parent);
            }
            else
            {
                if (_hwndMeasureParentList != null)
                {
                    foreach (var parent in _hwndMeasureParentList)
                    {
                        GuiEventEngine.BoostEvent(parent);
                    }
                }
            }
        }

        /// <summary>
        /// Boost Buffer lesen
        /// </summary>
        public bool ReadDeviceBoostBuffer(nint hwndSendTo)
        {
            return AddComAction(hwndSendTo, (int)ModbusCommands.READ_Boostbuffer, null, false);
        }

        public string GetDeviceBoostValues()
        {
            List<string> list = new List<string>();
            try
            {
                _rwl.AcquireReaderLock(40);
                try
                {
                    // Six boost registers, each with five decimals; on timeout the list is empty.
                    for (uint nCount = 0; nCount < 6; nCount++)
                    {
                        list.Add(string.Format("{0:F5}", TheDevice.GetBoostRegisterAt(nCount)));
                    }
                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)
            {
                Interlocked.Increment(ref _readerTimeouts);
            }
            return InterfaceFunctions.GetParameterArray(list);
        }
        #endregion

        #region i/o register value management Values
        /// <summary>
        /// rufe den IO Register am Hardware als String ab
        /// </summary>
        /// <param name="nAdress"></param>
        /// <returns></returns>
        private string GetSingleIoRegisterAsString(uint nAdress)
        {
            string registerValue = string.Empty;
            float[] parameter = new float[1];

            // On lock timeout the empty string set above is returned.
            if (GetIoRegisterAt(parameter, nAdress, 1))
            {
                registerValue = Convert.ToString(parameter[0]);
            }
            return registerValue;
        }

        /// <summary>
        /// Uebertraegt Contents of an USB - IO Register into Float Array
        /// </summary>
        /// <param name="fValues">Ausgabearray</param>
        /// <param name="nStartAdress"></param>
        /// <param name="nAdressCount"></param>
        private bool GetIoRegisterAt(float[] fValues, uint nStartAdress, uint nAdressCount)
        {
            try
            {
                _rwl.AcquireReaderLock(40);
                try
                {
                    // fValues must hold nAdressCount values. Registers are read upward from
                    // nStartAdress: start 100 with count 3 reads 100, 101 and 102 into slots 0 to
                    // 2.
                    for (uint nCount = 0; nCount < nAdressCount; nCount++)
                    {
                        fValues[nCount] = TheDevice.GetIoRegisterAt(nStartAdress + nCount);
                    }
                }
                finally
                {
                    _rwl.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)
            {
                Interlocked.Increment(ref _readerTimeouts);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adressiere Kommunikationsthread
        /// </summary>
        /// <param name="hwndSendTo"></param>
        /// <param name="nAction"></param>
        /// <param name="fValues"></param>
        /// <param name="bSave"></param>
        /// <returns></returns>
        private bool AddComAction(nint hwndSendTo, int nAction, float[] fValues, bool bSave)
        {
            // Before InitModBus there is no worker; the command is not queued and true is
            // returned.
            if (_workerObject == null)
            {
                return true;
            }
            // Every command starts with zero tries and the caller's save flag, and every caller
            // here passes false.
            MutexQueue.ThreadElement mutexElement = new MutexQueue.ThreadElement
            {
                Action = nAction,
                HwndSendTo = hwndSendTo,
                Values = fValues,
                Save = bSave,
                Tries = 0
            };

            // Append's bool is passed back unchanged to every Read, Write, Toggle and Switch
            // caller.
            return _mutex.Append(mutexElement, 10);
        }

        public int GetWriterTimeoutCount()
        {
            // Returns 0 while no worker exists; after that the count comes from the current
            // HrComThread.
            if (_workerObject == null)
            {
                return 0;
            }

            return _workerObject.GetWriterTimeoutCount();
        }

        public int GetReaderTimeoutCount()
        {
            // Counts reader lock timeouts of this object across all getters; it is read without a
            // lock.
            return _readerTimeouts;
        }

        #endregion
              
    }
}
