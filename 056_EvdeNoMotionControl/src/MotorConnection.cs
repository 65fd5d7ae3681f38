/*
 * Passes motion-controller notifications to subscribers through events. Each public method raises
 * one event after a null check and does nothing when no one has subscribed. Most events run their
 * handlers synchronously on the caller's thread. Received data and init-done notifications instead
 * start each handler asynchronously and return at once. Two entry points feed the same
 * received-data event.
 */
using System;
using System.Reflection;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using log4net;
using DataReceived = EvdeNo.MotionControl.Interfaces.DataReceived;

namespace EvdeNo.MotionControl
{
    public class MotorConnection
    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection, so every log
        /// line from this class carries its full type name.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private EnGoToPosition _gotoPositioningResults;
        private bool _systemBlocked;

        public virtual bool NewFW { get; set; }

        #region IMotorConnection Members

        /// <summary>
        /// Raised by both OnCallSendReceivedCommand and OnCallOnRcvSerial, so subscribers cannot
        /// tell which of the two paths delivered the string.
        /// </summary>
        public event Interfaces.DataReceived OnDataReceived;
        public event Interfaces.DataReceived OnDataSend;

        /// <summary>
        /// Subscribers get the fixed text "Reference Position Reached", not the string the
        /// controller reported.
        /// </summary>
        public event Interfaces.DataReceived OnReferencePositionReached;

        public event Interfaces.PositionChanged OnActualPositionChanged;
        public event Interfaces.DataReceived OnPickerSwitchOn;
        public event Interfaces.DataReceived OnPickerSwitchOff;
        public event Interfaces.FunctionDone OnInitDone;
        public event Interfaces.LimitObject OnLimitStopReached;

        /// <summary>
        /// Empty body; the class holds no disposable fields, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        public virtual bool SimulationMode { get; set; }

        public bool ShortedSimulationMode { get; set; }

        public virtual bool StopProcessInProgress { get; set; }

        #endregion

        [Obsolete("Use Property NewFW instead")]
        public bool GetFWMode()
        {
            return NewFW;
        }

        /// <summary>
        /// Every handler gets the same string. The method returns before any handler finishes, so
        /// handlers may run at the same time as each other and as the caller.
        /// </summary>
        public void OnCallSendReceivedCommand(string strErg)
        {
            if (OnDataReceived != null)
            {
                // BeginInvoke allows only one subscriber, so each handler is started on its own.
                foreach (Interfaces.DataReceived handler in OnDataReceived.GetInvocationList())
                    handler.BeginInvoke(strErg, null, null);
            }
        }

        public void ReferencePositionIsReached(string strErg)
        {
            // The flag is cleared before subscribers are notified, so it is already false when any
            // handler runs.
            _systemBlocked = false;
            _logger.Debug("strErg=" + strErg);
            if (OnReferencePositionReached != null)
            {
                // The incoming strErg reaches only the debug log above; handlers see the fixed
                // message.
                OnReferencePositionReached("Reference Position Reached");
            }
        }

        public void PickerSwitchOn(string strErg)
        {
            if (OnPickerSwitchOn != null)
            {
                OnPickerSwitchOn(strErg);
            }
        }

        public void PickerSwitchOff(string strErg)
        {
            _systemBlocked = false;
            // The flag was just reset, so this line always logs it as False.
            _logger.Debug("Parameter: Ergebnisstring=" + strErg + ", _systemBlocked=" + _systemBlocked);
            if (OnPickerSwitchOff != null)
            {
                // Handlers run synchronously, so the debug line below is written only after all of
                // them have returned, and only when at least one exists.
                OnPickerSwitchOff(strErg);
                _logger.Debug("OnPickerSwitchOff");
            }
        }

        public void OnDataSendInvoke(String s)
        {
            if (OnDataSend != null)
            {
                OnDataSend(s);
            }
        }

        /// <summary>
        /// Handlers take no arguments; each is started asynchronously, and this method does not
        /// wait for any of them.
        /// </summary>
        public void OnInitDoneInvoke()
        {
            if (OnInitDone != null)
            {
                foreach (Interfaces.FunctionDone handler in OnInitDone.GetInvocationList())
                    handler.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// All three axis states go to the handlers in a single synchronous call, so subscribers
        /// see them together.
        /// </summary>
        public void OnLimitStopReachedInvoke(LimitStopAxis limitStopX, LimitStopAxis limitStopY, LimitStopAxis limitStopZ)
        {
            if (OnLimitStopReached != null)
            {
                OnLimitStopReached(limitStopX, limitStopY, limitStopZ);
            }
        }

        /// <summary>
        /// The motor and position value pass to handlers unchanged, synchronously on the calling
        /// thread.
        /// </summary>
        public void ActualPositionChanged(EnMotor motor, int value)
        {
            if (OnActualPositionChanged != null)
            {
                OnActualPositionChanged(motor, value);
            }
        }

        /// <summary>
        /// Uses the same per-handler asynchronous dispatch as OnCallSendReceivedCommand.
        /// </summary>
        public void OnCallOnRcvSerial(string message)
        {
            if (OnDataReceived != null)
            {
                foreach (Interfaces.DataReceived handler in OnDataReceived.GetInvocationList())
                    handler.BeginInvoke(message, null, null);
            }
        }
    }
}
