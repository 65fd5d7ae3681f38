/*
 * Runs the worker loop that drains a shared queue of device jobs and executes each one against the
 * device behind a ModBusBase. Every 30 ms RunCommunication takes one job and holds the shared
 * ReaderWriterLock as writer, waiting at most 40 ms for it. It dispatches on the job's Action to a
 * device read or write, then notifies either a GUI window via GuiEventEngine or the ModBusBase
 * through the events bound in the constructor. A failed call re-queues the job with one more try,
 * and a communication error closes the device, empties the queue and raises the error event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GarneVo.Basic;
using Pridanex.HR600.BusinessLayer.Class;
using HR600DemoAppUEye.Processing;
using RentaNex;

namespace Pridanex.HR600.BusinessLayer.Base
{
    public class HrComThread
    {
        /// <summary>
        /// The constructor subscribes each of these events to one ModBusBase Commit method, so
        /// firing one calls that method directly on this worker thread while the writer lock is
        /// held. Only CommunicationErrorEvent is protected, so subclasses can add handlers to it
        /// alone.
        /// </summary>
        private event StatusHandler StatusEvent;                      /* Handles status of HR600 */
        private event BoostValueHandler BoostEvent;                   /* Handles boost values of HR600 */

        private event MeasureValueHandler MeasureEvent;               /* Handles mesaure values of HR600 */
       
        protected event CommunicationErrorHandler CommunicationErrorEvent; /* Handles communication errors */

        private event ParameterReadHandler ParamReadEvent;            /* Handles Param Read Event */
      
        /// <summary>
        /// Both the device calls, made through TheDevice, and the Commit targets of the events come
        /// from this one object.
        /// </summary>
        private ModBusBase _hr600;                              /* Entry for ModBus protocol */
        private GarneVo.Basic.MutexQueue _mutex;            /* Shared queue */
        /// <summary>
        /// Each job runs inside this lock's writer section, so code taking a reader lock on the
        /// same instance waits until the job and its event handlers have finished.
        /// </summary>
        private ReaderWriterLock _rwl;                          /* Rwl which was used to apply the reader writer lock behavior*/

        /// <summary>
        /// Counts ApplicationExceptions caught around a job: either the 40 ms writer-lock wait ran
        /// out, or one was thrown from inside the locked section. It is incremented with
        /// Interlocked and never reset here.
        /// </summary>
        private int _writerTimeouts = 0;

        /// <summary>
        /// volatile, so the loop thread sees a StopCommunication call made on another thread
        /// instead of a cached read.
        /// </summary>
        private volatile bool _stop;                            /* Thread is running */

        /// <summary>
        /// Only stores its arguments and binds the events. It starts no thread, and
        /// RunCommunication blocks its calling thread until StopCommunication is called.
        /// </summary>
        public HrComThread(ModBusBase hr600, MutexQueue mutex, ReaderWriterLock rwl)
        {
            _hr600 = hr600;
            _mutex = mutex;
            _rwl = rwl;

            // RunCommunication never clears _stop, so once StopCommunication has been called, a
            // later RunCommunication returns at once; only this constructor sets it false.
            _stop = false;

            /* Add event functions */
            StatusEvent += new StatusHandler(hr600.CommitStatus);
            BoostEvent += new BoostValueHandler(hr600.CommitBoostBuffer);
            MeasureEvent += new MeasureValueHandler(hr600.CommitMeasureValue);
            CommunicationErrorEvent += new CommunicationErrorHandler(hr600.CommitCommunicationError);
            ParamReadEvent += new ParameterReadHandler(hr600.CommitReadParameter);
        }

        /// <summary>
        /// The loop checks the flag only at the top of each pass, so a pass already under way, with
        /// its 30 ms wait and one job, still runs to the end.
        /// </summary>
        public void StopCommunication()
        {   
            _stop = true;
        }

        /// <summary>
        /// Returns the _writerTimeouts count, which only grows over the object's life.
        /// </summary>
        public int GetWriterTimeoutCount()
        {
            return _writerTimeouts;
        }

        public void RunCommunication()
        {
            // One element is reused for the whole loop: Remove receives it by ref on each pass,
            // and the same element is appended back on a retry.
            MutexQueue.ThreadElement thread = new MutexQueue.ThreadElement();

            // Each pass waits first and takes at most one job, so even a full queue is worked off
            // at no more than one job per 30 ms plus the job's own time.
            while (_stop == false)
            {
                /* Do a thread wait parallel of 30 ms */
                ThreadUtil.WaitParallel(30);

                // Remove can still return false after HasValues, in which case the pass does
                // nothing and the loop waits again.
                if (_mutex.HasValues())
                {
                    if (_mutex.Remove(ref thread, 10))
                    {
                        // Both flags start false for each job: resend decides the re-queue at the
                        // end, and readStatus the state read after the switch.
                        bool readStatus = false;
                        bool resend = false;

                        /* A max timeout of 400 ms is posible to check first of all if a communication erro ist posible */
                        if (_hr600.TheDevice.IsComError() == false && thread.Tries < 4)
                        {
                            try
                            {
                                // Taken outside the inner try, so the finally releases only a lock
                                // that was actually acquired. A wait longer than 40 ms throws
                                // ApplicationException, caught below, and leaves resend false, so
                                // that job is not re-queued.
                                _rwl.AcquireWriterLock(40);
                                
                                try
                                {
                                    // Each case runs one device call and sets resend when it
                                    // returns false; cases that pass thread.Values hand the job's
                                    // payload to the device call as is.
                                    switch (thread.Action)
                                    {
                                        // On success the window in HwndSendTo is notified unless
                                        // it is IntPtr.Zero; the later read and write cases that
                                        // call GuiEventEngine follow the same test.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_READ_VERSION:
                                            if (_hr600.TheDevice.ReadVersion() == true)
                                            {
                                                /* Forward values to the gui*/
                                                if (thread.HwndSendTo != IntPtr.Zero)
                                                {
                                                    GuiEventEngine.ReadVersionEvent(thread.HwndSendTo);
                                                }
                                            }
                                            else
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // Writes of this shape report nothing to the GUI or the
                                        // ModBusBase on success; only a false return has an
                                        // effect, the re-queue.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_SERIAL_NUMBER:
                                            if (_hr600.TheDevice.WriteSerialNumber(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // Makes no device call here; it only sets readStatus so
                                        // the state read after the switch runs, still inside the
                                        // writer lock.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_READ_DATA:
                                            readStatus = true;
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_DEVICE_OPERATING_TIME:
                                            if (_hr600.TheDevice.WriteDeviceOperatingTime(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_RADIATOR_OPERATING_TIME:
                                            if (_hr600.TheDevice.WriteRadiatorOperatingTime(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_DEVICE_MODUS:
                                            if (_hr600.TheDevice.WriteDeviceModus(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_HYBRID_FAN_SPEED:
                                            if (_hr600.TheDevice.WriteHybridFanSpeed(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_LIGHT1_BRIGHTNESS:
                                            if (_hr600.TheDevice.WriteLight1Brightness(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_LIGHT2_BRIGHTNESS:
                                            if (_hr600.TheDevice.WriteLight2Brightness(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_LIGHT_RPC_BRIGHTNESS:
                                            if (_hr600.TheDevice.WriteLightRPCBrightness(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // Head and pipette motor writes take their target from
                                        // thread.Values; no readback follows here, so success only
                                        // means the write call returned true.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_HEAD_MOTOR_POSITION:
                                            if (_hr600.TheDevice.WriteHeadMotor(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_PIET_MOTOR_POSITION:
                                            if (_hr600.TheDevice.WritePipMotor(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // From here to the fan cases no call takes thread.Values;
                                        // the job's Action alone selects what is switched, with
                                        // separate actions for toggling and for explicit on or
                                        // off.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_VAC0_STATE:
                                            if (_hr600.TheDevice.ToggleVacuum0State() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_VAC0_STATE_OFF:
                                            if (_hr600.TheDevice.SwitchOffVacuum0State() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_VAC0_STATE_ON:
                                            if (_hr600.TheDevice.SwitchOnVacuum0State() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_VAC1_STATE:
                                            if (_hr600.TheDevice.ToggleVacuum1State() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_VAC1_STATE_OFF:
                                            if (_hr600.TheDevice.SwitchOffVacuum1State() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_VAC1_STATE_ON:
                                            if (_hr600.TheDevice.SwitchOnVacuum1State() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_LASER_STATE:
                                            if (_hr600.TheDevice.ToggleLaserState() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_AIR_COOL:
                                            if (_hr600.TheDevice.ToggleAirCoolSwitch() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_AIR_COOL_ON:
                                            if (_hr600.TheDevice.SwitchOnAirCoolSwitch() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_AIR_COOL_OFF:
                                            if (_hr600.TheDevice.SwitchOffAirCoolSwitch() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_USTR_BLOCK:
                                              if (_hr600.TheDevice.ToggleUstrBlocking() == false)
                                              {
                                                  resend = true;
                                              }
                                              break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_OSTR_BLOCK:
                                              if (_hr600.TheDevice.ToggleOstrBlocking() == false)
                                              {
                                                  resend = true;
                                              }
                                              break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_FAN:
                                            if (_hr600.TheDevice.ToggleFanBlocking() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_FAN_ON:
                                            if (_hr600.TheDevice.SwitchOnFan() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // Switches on air cooling and fan in one device call, so
                                        // both share a single retry.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_AIR_COOL_FAN_ON:
                                            if (_hr600.TheDevice.SwitchOnAirCoolAndFan() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // A successful measure read goes to the ModBusBase through
                                        // MeasureEvent, carrying HwndSendTo even when it is
                                        // IntPtr.Zero; GuiEventEngine is not called for this
                                        // action.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_READ_MEASURE:
                                            if (_hr600.TheDevice.ReadMeasure() == true)
                                            {
                                                if (MeasureEvent != null)
                                                {
                                                    GuiMsgEventArgs args = new GuiMsgEventArgs(thread.HwndSendTo);
                                                    MeasureEvent(this, args);
                                                }
                                            }
                                            else
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_READ_EVENTS:
                                            // Nothing here checks ReadEvents, so an event-read job
                                            // is never re-queued.
                                            _hr600.TheDevice.ReadEvents();
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_CAL_VALUE:
                                            if (_hr600.TheDevice.SetCalibrationValue(thread.Values) == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // This read notifies twice: first the ModBusBase through
                                        // ParamReadEvent, then the window via GuiEventEngine if
                                        // HwndSendTo is set. The ModBusBase handler has therefore
                                        // returned before GuiEventEngine is called.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_READ_PARAMETERS:
                                            if (_hr600.TheDevice.ReadParameter() == true)
                                            {
                                                if (ParamReadEvent != null)
                                                {
                                                    GuiMsgEventArgs args = new GuiMsgEventArgs(thread.HwndSendTo);
                                                    ParamReadEvent(this, args);
                                                }

                                                if (thread.HwndSendTo != IntPtr.Zero)
                                                {
                                                    GuiEventEngine.ReadParamsEvent(thread.HwndSendTo);
                                                }
                                            }
                                            else
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // Parameter writes notify only the window, not the
                                        // ModBusBase, unlike the parameter read above.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_PARAMETERS:
                                            if (_hr600.TheDevice.WriteParameter(thread.Values) == true)
                                            {
                                                if (thread.HwndSendTo != IntPtr.Zero)
                                                {
                                                    GuiEventEngine.WriteParamsEvent(thread.HwndSendTo);
                                                }
                                            }
                                            else
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_READ_CALIBRATION_BUFFER:
                                            if (_hr600.TheDevice.ReadCalibrationBuffer() == true)
                                            {
                                                if (thread.HwndSendTo != IntPtr.Zero)
                                                {
                                                    GuiEventEngine.ReadCalBufferEvent(thread.HwndSendTo);
                                                }
                                            }
                                            else
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_CALIBRATION_BUFFER:
                                            // Calibration and diagnose writes notify the window
                                            // only on success; a failure re-queues the job without
                                            // any message.
                                            if (_hr600.TheDevice.WriteCalibrationBuffer(thread.Values) == true)
                                            {
                                                if (thread.HwndSendTo != IntPtr.Zero)
                                                {
                                                    GuiEventEngine.WriteCalBufferEvent(thread.HwndSendTo);
                                                }
                                            }
                                            else
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // Unlike its neighbours this read has no else branch, so a
                                        // failed diagnose read is dropped instead of re-queued;
                                        // the boost read below behaves the same.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_READ_DIAGNOSE_BUFFER:
                                            if (_hr600.TheDevice.ReadDiagnoseBuffer() == true)
                                            {
                                                if (thread.HwndSendTo != IntPtr.Zero)
                                                {
                                                    GuiEventEngine.ReadDiagnoseEvent(thread.HwndSendTo);
                                                }
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_DIAGNOSE_BUFFER:
                                            if (_hr600.TheDevice.WriteDiagnoseBuffer(thread.Values) == true)
                                            {
                                                if (thread.HwndSendTo != IntPtr.Zero)
                                                {
                                                    GuiEventEngine.WriteDiagnoseEvent(thread.HwndSendTo);
                                                }
                                            }
                                            else
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // Success goes only to BoostEvent, so the ModBusBase
                                        // receives the boost data along with HwndSendTo;
                                        // GuiEventEngine is not called for this action.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_READ_BOOST_BUFFER:
                                            if (_hr600.TheDevice.ReadBoostBuffer() == true)
                                            {
                                                if (BoostEvent != null)
                                                {
                                                    GuiMsgEventArgs args = new GuiMsgEventArgs(thread.HwndSendTo);
                                                    BoostEvent(this, args);
                                                }
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_BUZZER_BEEP:
                                            if (_hr600.TheDevice.BeepBuzzer() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // Starting and breaking a process are plain commands with
                                        // no payload, re-queued on a false return like the writes
                                        // above.
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_START_SOLDER:
                                            if (_hr600.TheDevice.StartSolderProcess() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_START_DESOLDER:
                                            if (_hr600.TheDevice.StartDesolderProcess() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        case HR600BusinessLayerConfig.THREAD_ACTION_WRITE_BREAK_SOLDER:
                                            if (_hr600.TheDevice.BreakSolderProcess() == false)
                                            {
                                                resend = true;
                                            }
                                            break;
                                        // An Action not listed here does nothing and is not
                                        // re-queued, so an unknown job is consumed without trace.
                                        default:
                                            break;
                                    }

                                    // Runs after the switch so READ_DATA shares the same lock
                                    // hold; success fires StatusEvent to the ModBusBase, and
                                    // failure re-queues the READ_DATA job.
                                    if (readStatus == true)
                                    {
                                        if (_hr600.TheDevice.ReadState() == true)
                                        {
                                            if (StatusEvent != null)
                                            {
                                                GuiMsgEventArgs args = new GuiMsgEventArgs(thread.HwndSendTo);
                                                StatusEvent(this, args);
                                            }
                                        }
                                        else
                                        {
                                            resend = true;
                                        }
                                    }

                                    // Checked after every job, whatever its action. Once the
                                    // device reports a communication error, the device is closed,
                                    // every job still queued is discarded and the error code is
                                    // passed to CommunicationErrorEvent.
                                    if (_hr600.TheDevice.IsComError() == true || thread.Tries >= 4)
                                    {
                                        // Cleared so the failing job is not appended to the queue
                                        // that Reset empties just below.
                                        resend = false;

                                        _hr600.TheDevice.Close();

                                        /* Remove values when there was no contact */
                                        _mutex.Reset(10);

                                        // Raised synchronously on this thread, before the finally
                                        // releases the writer lock.
                                        if (CommunicationErrorEvent != null)
                                        {
                                            CommunicationErrorEventArgs args = new CommunicationErrorEventArgs(_hr600.TheDevice.GetCommunicationErrorCode());
                                            CommunicationErrorEvent(this, args);
                                        }
                                    }
                                }
                                finally
                                {
                                    // Reached whenever the lock was acquired, even if a device
                                    // call or an event handler throws.
                                    _rwl.ReleaseWriterLock();
                                }
                            }
                            catch (ApplicationException)
                            {
                                /* Mean that the writer timer was overrun so that the writer could not access the device */
                                /* Count the writer timeouts */
                                Interlocked.Increment(ref _writerTimeouts);
                            }


                            // Resend element
                            if (resend == true)
                            {
                                // Tries grows by one per failure and the job goes to the back of
                                // the queue, so other pending jobs run before the retry, at least
                                // one 30 ms pass later.
                                thread.Tries++;
                                _mutex.Append(thread, 10);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handler types behind the events; CommunicationErrorHandler is protected like its event,
        /// so derived classes can name it.
        /// </summary>
        private delegate void StatusHandler(object sender, GuiMsgEventArgs e);
        private delegate void BoostValueHandler(object sender, GuiMsgEventArgs e);
        private delegate void MeasureValueHandler(object sender, GuiMsgEventArgs e);
        protected delegate void CommunicationErrorHandler(object sender, CommunicationErrorEventArgs e);
        private delegate void ParameterReadHandler(object sender, GuiMsgEventArgs e);                  
    }
}
