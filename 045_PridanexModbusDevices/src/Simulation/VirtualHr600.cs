/*
 * Simulates a device in memory: public properties stand in for its registers, and setters of the
 * vacuum and drive flags raise change events for listeners. Head and pipette moves set run flags
 * at once, then a BackgroundWorker waits DriveWaitTime ms before a completion handler sets the end
 * switches and clears the flags. Writes to DeviceMode go through a setter that records an error
 * code when a running process is dropped and turns bake-profile modes into heating with a profile
 * type. A one-second timer, started by the constructor through LoadStartValues and stopped by the
 * finalizer, steps the solder and desolder start modes forward on thread-pool threads.
 */
namespace Pridanex.Modbus.Devices.Simulation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Timers;
    using Elapsed = System.Timers.ElapsedEventArgs;
    using Timer = System.Timers.Timer;

    using Pridanex.Modbus.Devices.ComInterface;
    using Pridanex.Modbus.Devices.Constants;
    using Pridanex.Modbus.Devices.Helper;
    using Pridanex.Usb.Protocol.Modbus.Basic;
    using RentaNex;

    public partial class VirtualHr600
    {

        /// <summary>
        /// DriveWaitTime [ms]
        /// </summary>
        public const int DriveWaitTime = 2000;

        /// <summary>
        /// Interval in ms of the simulation timer; with AutoReset on, TimeSlice runs about once per
        /// second.
        /// </summary>
        private const double TimerCycle = 1000;

        #region dispatches
        /// <summary>
        /// Raised by the IsVac1On and IsVac2On setters on the thread that does the assignment,
        /// which for drive completions is the BackgroundWorker completion thread.
        /// </summary>
        public event VacuumStateChangedHandler VacuumChangedEvent;

        public event HeadStateHandler HeadStateEvent;

        public event PipetteStateHandler PipetteStateEvent;

        #endregion

        #region members
        /// <summary>
        /// Created in RunSimulationTimer and unhooked in StopSimulationTimer; it is also the object
        /// TimeSlice locks on, because it arrives there as sender.
        /// </summary>
        private Timer _sequenceTimer;
        private bool _isVac1On;
        private bool _isVac2On;
        private bool _isHeadRunUp;
        private bool _isHeadRunDown;
        private bool _isPipRunUp;
        private bool _isPipRunDown;

        #region status
        /// <summary>
        /// Every assignment raises VacuumChangedEvent with channel 1 and the new state, even when
        /// the value is unchanged; with no subscribers only the field is set.
        /// </summary>
        public bool IsVac1On
        {
            get { return _isVac1On; }
            set
            {
                _isVac1On = value;
                if (VacuumChangedEvent != null)
                {
                    VavuumChangeEventArgs eventArgs;
                    if (_isVac1On)
                    {
                        eventArgs = new VavuumChangeEventArgs(1, true);
                        VacuumChangedEvent(this, eventArgs);
                    }
                    else
                    {
                        eventArgs = new VavuumChangeEventArgs(1, false);
                        VacuumChangedEvent(this, eventArgs);
                    }
                }
            }
        }
        /// <summary>
        /// Same as IsVac1On but reports channel 2.
        /// </summary>
        public bool IsVac2On
        {
            get { return _isVac2On; }
            set
            {
                _isVac2On = value;
                if (VacuumChangedEvent != null)
                {
                    VavuumChangeEventArgs eventArgs;
                    if (_isVac2On)
                    {
                        eventArgs = new VavuumChangeEventArgs(2, true);
                        VacuumChangedEvent(this, eventArgs);
                    }
                    else
                    {
                        eventArgs = new VavuumChangeEventArgs(2, false);
                        VacuumChangedEvent(this, eventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Raises HeadStateEvent with code 0 only when set to true; setting it to false, as the
        /// completion handlers do, notifies no one.
        /// </summary>
        public bool IsHeadRunUp
        {
            get { return _isHeadRunUp; }
            set
            {
                _isHeadRunUp = value;
                if (HeadStateEvent != null)
                {
                    if (_isHeadRunUp)
                    {
                        HeadChangeEventArgs eventArgs;
                        {
                            eventArgs = new HeadChangeEventArgs(0);
                            HeadStateEvent(this, eventArgs);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Raises HeadStateEvent with code 1 only when set to true, so listeners see a move start
        /// but never its end.
        /// </summary>
        public bool IsHeadRunDown
        {
            get { return _isHeadRunDown; }
            set
            {
                _isHeadRunDown = value;
                if (HeadStateEvent != null)
                {
                    if (_isHeadRunDown)
                    {
                        HeadChangeEventArgs eventArgs;
                        {
                            eventArgs = new HeadChangeEventArgs(1);
                            HeadStateEvent(this, eventArgs);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Raises PipetteStateEvent with code 0 only on true, using the same argument type as the
        /// head events.
        /// </summary>
        public bool IsPipRunUp
        {
            get { return _isPipRunUp; }
            set
            {
                _isPipRunUp = value;
                if (PipetteStateEvent != null)
                {
                    if (_isPipRunUp)
                    {
                        HeadChangeEventArgs eventArgs;
                        {
                            eventArgs = new HeadChangeEventArgs(0);
                            PipetteStateEvent(this, eventArgs);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Raises PipetteStateEvent with code 1 only on true; clearing it is silent.
        /// </summary>
        public bool IsPipRunDown
        {
            get { return _isPipRunDown; }
            set
            {
                _isPipRunDown = value;
                if (PipetteStateEvent != null)
                {
                    if (_isPipRunDown)
                    {
                        HeadChangeEventArgs eventArgs;
                        {
                            eventArgs = new HeadChangeEventArgs(1);
                            PipetteStateEvent(this, eventArgs);
                        }
                    }
                }
            }
        }

        #endregion
        #region register


        /// <summary>
        /// Plain register values with no side effects; LoadStartValues seeds some of them and the
        /// rest start at zero or false.
        /// </summary>
        public float FirmwareVersion { get; set; }

        public float SerialNumber { get; set; }

        public float WorkHourCounter { get; set; }

        public float HeaterHourCounter { get; set; }

        public bool IsUstrStateBlocked { get; set; }

        public bool IsOstrStateBlocked { get; set; }

        public bool IsFanStateBlocked { get; set; }

        public bool IsBuzzer { get; set; }

        public bool IsPipRunMid { get; set; }

        public bool IsTopEndSwitch { get; set; }

        public bool IsBotEndSwitch { get; set; }

        public bool IsPipetteSwitch { get; set; }

        public bool IsLaserOn { get; set; }

        public bool IsAirCoolSwitch { get; set; }

        public bool IsMotorSwitch { get; set; }

        public int ProcessZone { get; set; }

        public float DeviceState { get; set; }

        public float ParamFan { get; set; }

        public float ParamLightTop { get; set; }

        public float ParamLightBot { get; set; }

        public float ParamLightRpc { get; set; }

        public float ParamHeadMotor { get; set; }

        public float ParamPipMotor { get; set; }

        public float CurrentTemp { get; set; }

        public float CurrentCorrectFact { get; set; }

        public float TempIrs { get; set; }

        public float TempTe1 { get; set; }

        public float TempTe2 { get; set; }

        public float TempTostr { get; set; }

        public float TempTintern { get; set; }

        public float VoltageIrs { get; set; }

        public float CurrentSensor { get; set; }

        public float CurrentHeadPos { get; set; }

        public float CurrentAdapter { get; set; }

        public float CurrentProfilId { get; set; }

        public float ProfilTime1 { get; set; }

        public float ProfilTime2 { get; set; }

        public float ProfilTime3 { get; set; }

        public float ProfilTime4 { get; set; }

        public float ProfilTime4Desolder { get; set; }

        public float ProfilTinit { get; set; }

        public float ProfilTemp1 { get; set; }

        public float ProfilTemp2 { get; set; }

        public float ProfilTemp3 { get; set; }

        public float ProfilTemp3Desolder { get; set; }

        public float ProfilTempLiquid { get; set; }

        public float ProfilTempPipette { get; set; }
        /// <summary>
        /// Public array fields that LoadStartValues replaces with zeroed arrays of 4, 4, 20 and 6
        /// entries; indexes outside those lengths throw.
        /// </summary>
        public float[] CalOffsetRegister;
        public float[] CalGainRegister;
        public float[] DiagnoseRegister;
        public float[] BoostRegister;

        public float Zone1ConfigBotHeater { get; set; }

        public float Zone1TopHeater { get; set; }

        public float Zone1ConfigBoost { get; set; }

        public float Zone1ConfigZone { get; set; }

        public float Zone2ConfigBotHeater { get; set; }

        public float Zone2TopHeater { get; set; }

        public float Zone2ConfigBoost { get; set; }

        public float Zone2ConfigZone { get; set; }

        public float Zone3ConfigBotHeater { get; set; }

        public float Zone3TopHeater { get; set; }

        public float Zone3ConfigBoost { get; set; }

        public float Zone3ConfigZone { get; set; }

        public float Zone4ConfigBotHeater { get; set; }

        public float Zone4TopHeater { get; set; }

        public float Zone4ConfigBoost { get; set; }

        public float Zone4ConfigZone { get; set; }

        public bool IsInZoneTime1 { get; set; }
        public bool IsInZoneTime2 { get; set; }
        public bool IsInZoneTime3 { get; set; }
        public bool IsInZoneTime4 { get; set; }
        #endregion

        #endregion

        #region interface layer
        #region modbus high level

        #region r/w
        /// <summary>
        /// Set only from the DeviceMode setter when a bake mode is written; 0 until then.
        /// </summary>
        private int _profilType = 0;
        private int _errorCode = VirtualHr600Constants.MODE_NOERROR; //default
        /// <summary>
        /// Starts in standby, so the first tick of TimeSlice finds nothing to advance.
        /// </summary>
        private int _deviceMode = (int)DevMode.Standby;

        public int ProfilType
        {
            get { return _profilType; }
            set
            {
                _profilType = value;
            }
        }
        public int ErrorCode
        {
            get { return _errorCode; }
            set
            {
                _errorCode = value;
            }
        }
        /// <summary>
        /// The setter runs two checks in order: an error check against the mode held before the
        /// write, then a mapping of the new value.
        /// </summary>
        public int DeviceMode
        {
            get { return _deviceMode; }
            set
            {
                // Dropping from Heating, HeatingDesolder or Solder straight to MessureTipTemp or
                // Standby sets ErrorCode, yet the new mode is still stored below, so the error and
                // the mode change both stand.
                if (_deviceMode == (int) DevMode.Heating ||
                    _deviceMode == (int) DevMode.HeatingDesolder ||
                    _deviceMode == (int) DevMode.Solder)
                {
                    // deviceMode go  to reset
                    if (value == (int)DevMode.MessureTipTemp || value == (int)DevMode.Standby)
                    {
                        ErrorCode = (int) ErrorType.ProcessNotCanceledProperly;
                    }
                }

                // profiltype
                if (value == (int) DevMode.BakeProfil || value == (int) DevMode.BakeOszilProfil)
                {
                    // Example: writing BakeOszilProfil sets ProfilType to BakeOscill and leaves
                    // DeviceMode reading Heating, so a caller never reads back a bake mode.
                    if (value == (int)DevMode.BakeProfil) ProfilType = (int)VirtualHr600.ProfilTypes.Bake;
                    if (value == (int)DevMode.BakeOszilProfil) ProfilType = (int)VirtualHr600.ProfilTypes.BakeOscill;
                    _deviceMode = (int) DevMode.Heating;
                }
                else
                {
                    _deviceMode = value;
                }
            }
        }

        #endregion
        #region ro

        /// <summary>
        /// Reports mode and error code together as one float, built by
        /// BasicHelper.ConvertIntToFloat from DeviceMode and ErrorCode.
        /// </summary>
        public float GetCommomnDeviceMode()
        {
            return BasicHelper.ConvertIntToFloat(DeviceMode, ErrorCode);
        }

        #endregion

        #endregion
        #endregion

        /// <summary>
        /// Construction seeds the registers and starts the timer, so every instance begins ticking
        /// at once.
        /// </summary>
        public VirtualHr600()
        {
            LoadStartValues();
        }

        /// <summary>
        /// The head starts parked at the top (IsTopEndSwitch true, IsBotEndSwitch false), so
        /// RunHeadUp is ignored until RunHeadDown has completed.
        /// </summary>
        protected void LoadStartValues()
        {
            FirmwareVersion = VirtualHr600Constants.FirmwareVersion;
            SerialNumber = VirtualHr600Constants.SerialNumber;
            WorkHourCounter = VirtualHr600Constants.WorkHourCounter;
            HeaterHourCounter = VirtualHr600Constants.HeaterHourCounter;
            IsTopEndSwitch = true;
            IsBuzzer = false;
            ProcessZone = 0;
            CurrentTemp = VirtualHr600Constants.StartSensorTemp;
            CurrentCorrectFact = VirtualHr600Constants.SensorCorrectFactor;
            TempIrs = VirtualHr600Constants.StartSensorTemp;
            TempTe1 = VirtualHr600Constants.StartSensorTemp;
            TempTe2 = VirtualHr600Constants.StartSensorTemp;
            TempTostr = VirtualHr600Constants.StartOstrTemp;
            TempTintern = VirtualHr600Constants.StartInteriorTemp;
            ParamFan = VirtualHr600Constants.StartFanSpeed;
            ParamLightTop = VirtualHr600Constants.StartLightValue;
            ParamLightBot = VirtualHr600Constants.StartLightValue;
            ParamLightRpc = VirtualHr600Constants.StartLightValue;

            // Each call allocates fresh arrays, dropping any values written into the old ones.
            CalOffsetRegister = new float[4];
            CalGainRegister = new float[4];
            DiagnoseRegister = new float[20];
            BoostRegister = new float[6];

            // Started last, so the first tick, one TimerCycle later, sees the seeded values.
            RunSimulationTimer();
        }


        #region mechatronic
        /// <summary>
        /// Each call makes its own worker; completeHandler runs once the wait ends, on the
        /// SynchronizationContext captured at RunWorkerAsync, or on a thread-pool thread if there
        /// is none.
        /// </summary>
        public void ActivateDelayWorker(RunWorkerCompletedEventHandler completeHandler, int waitTime)
        {
            // activate the worker
            BackgroundWorker delayWorker = new BackgroundWorker();
            // The wait time travels boxed in a list because DoWork receives a single object
            // argument.
            List<object> list = new List<object> {waitTime};
            delayWorker.DoWork += DoWaitWorker;
            delayWorker.RunWorkerCompleted += completeHandler;
            delayWorker.RunWorkerAsync(list);
        }

        /// <summary>
        /// Works as a timed sleep: the AutoResetEvent is never signalled, so WaitOne always returns
        /// after msgWaitTime ms.
        /// </summary>
        private void DoWaitWorker(object sender, DoWorkEventArgs args)
        {
            List<object> list = args.Argument as List<object>;
            if (list != null)
            {
                // A missing or non-int entry yields 0, so the completion follows with no delay.
                int msgWaitTime = list[0] is int ? (int)list[0] : 0;
                try
                {
                    // wait for response
                    AutoResetEvent reset = new AutoResetEvent(false);
                    reset.WaitOne(msgWaitTime);
                }
                catch (Exception)
                {
                }
            }
        }

        private void CompleteHeadUp(object sender, RunWorkerCompletedEventArgs args)
        {
            // Completing a head-up sets only the top end switch and clears both run flags.
            // Clearing the run flags raises no event.
            IsTopEndSwitch = true;
            IsBotEndSwitch = false;
            IsHeadRunUp = false;
            IsHeadRunDown = false;
        }
        /// <summary>
        /// Mirror of CompleteHeadUp: the head ends at the bottom, and clearing both run flags
        /// notifies no one.
        /// </summary>
        private void CompleteHeadDown(object sender, RunWorkerCompletedEventArgs args)
        {
            IsTopEndSwitch = false;
            IsBotEndSwitch = true;
            IsHeadRunUp = false;
            IsHeadRunDown = false;
        }
        /// <summary>
        /// A finished pipette-up clears IsPipetteSwitch; the run flags are cleared silently.
        /// </summary>
        private void CompletePipetteUp(object sender, RunWorkerCompletedEventArgs args)
        {
            // run up
            IsPipetteSwitch = false;
            IsPipRunDown = false;
            IsPipRunUp = false;
        }
        /// <summary>
        /// A finished pipette-down sets IsPipetteSwitch, the opposite of CompletePipetteUp.
        /// </summary>
        private void CompletePipetteDown(object sender, RunWorkerCompletedEventArgs args)
        {
            // run down
            IsPipetteSwitch = true;
            IsPipRunDown = false;
            IsPipRunUp = false;
        }
        /// <summary>
        /// Run flags change at once, and the end switches change only when CompleteHeadUp runs
        /// DriveWaitTime (2000 ms) later.
        /// </summary>
        public void RunHeadUp()
        {
            // Ignored when the head is already up or the pipette is moving; no event or error
            // tells the caller.
            if (IsTopEndSwitch || IsPipRunDown || IsPipRunUp) return;

            // Raises HeadStateEvent with code 0; the following false assignment raises nothing.
            IsHeadRunUp = true;
            IsHeadRunDown = false;
            // Head moves set IsMotorSwitch and pipette moves clear it, and no completion handler
            // touches it, so it keeps the value of the last move started.
            IsMotorSwitch = true;

            ActivateDelayWorker(CompleteHeadUp, DriveWaitTime);
        }
        public void RunHeadDown()
        {
            // The check is on IsBotEndSwitch, which is true only after a completed head-down.
            if (IsBotEndSwitch || IsPipRunDown || IsPipRunUp) return;

            IsHeadRunUp = false;
            IsHeadRunDown = true;
            IsMotorSwitch = true;

            ActivateDelayWorker(CompleteHeadDown, DriveWaitTime);
        }
        /// <summary>
        /// Blocked only while the head is running; pipette position is not checked, so repeated
        /// calls each start a new 2000 ms wait.
        /// </summary>
        public void RunPipetteUp()
        {
            if (IsHeadRunUp || IsHeadRunDown) return;

            IsPipRunUp = true;
            IsPipRunDown = false;
            // Clears the switch that head moves set, so after this call it reads false.
            IsMotorSwitch = false;

            ActivateDelayWorker(CompletePipetteUp, DriveWaitTime);

        }
        public void RunPipetteDown()
        {
            if (IsHeadRunUp || IsHeadRunDown) return;

            IsPipRunUp = false;
            IsPipRunDown = true;
            IsMotorSwitch = false;

            ActivateDelayWorker(CompletePipetteDown, DriveWaitTime);
        }
        #endregion mechatronic


        #region simulation thread handling
        /// <summary>
        /// Runs when the garbage collector finalizes the instance and stops the timer's ticks.
        /// </summary>
        ~VirtualHr600()
        {
            DispatchSimulation();
        }

        private void DispatchSimulation()
        {
            StopSimulationTimer();
        }
        /// <summary>
        /// A new Timer replaces the field each time, and Enabled = true starts it.
        /// </summary>
        private void RunSimulationTimer()
        {
            _sequenceTimer = new Timer();
            _sequenceTimer.Elapsed += TimeSlice;
            _sequenceTimer.Interval = TimerCycle;
            // AutoReset true keeps the timer firing every TimerCycle ms instead of once.
            _sequenceTimer.AutoReset = true;
            _sequenceTimer.Enabled = true;
        }
        /// <summary>
        /// Disabling before unhooking TimeSlice keeps further ticks from being queued; a tick
        /// already running still finishes.
        /// </summary>
        private void StopSimulationTimer()
        {
            _sequenceTimer.AutoReset = false;
            _sequenceTimer.Enabled = false;
            // Removing the handler means a later Enabled = true would fire into no handler.
            _sequenceTimer.Elapsed -= TimeSlice;
        }
        /// <summary>
        /// Runs on thread-pool threads, separate from the callers that write DeviceMode.
        /// </summary>
        private void TimeSlice(object sender, Elapsed e)
        {
            // The lock is on the timer passed in as sender, so overlapping ticks run one at a
            // time.
            Monitor.Enter(sender);
            try
            {
                // A started process reports its process mode for one tick, as the unit does after
                // the start code, and ends in standby on the next.
                if (_deviceMode == VirtualHr600Constants.MODE_SOLDER || _deviceMode == VirtualHr600Constants.MODE_DESOLDER)
                    _deviceMode = VirtualHr600Constants.MODE_STANDBY;
                // These checks come after the reset to standby, so a mode promoted here survives
                // until the next tick; in reverse order a start mode would go straight to standby
                // within one tick.
                if (_deviceMode == VirtualHr600Constants.MODE_START_SOLDER)
                    _deviceMode = VirtualHr600Constants.MODE_SOLDER;
                if (_deviceMode == VirtualHr600Constants.MODE_START_DESOLDER)
                    _deviceMode = VirtualHr600Constants.MODE_DESOLDER;
            }
            finally
            {
                Monitor.Exit(sender);
            }
        }
        #endregion simulation thread handling
    }
}
