/*
 * Keeps one shared command that listens to the connection's received data while info output is on
 * and the command is running. It reassembles protocol packages from buffered bytes and turns each
 * matching info event into four raw 16-bit readings plus their converted values. InfoOn writes the
 * flag into the first parameter entry and detaches the receive handler when switched off. Each
 * decoded event updates Values and SensorValues in place, raises NewValueReached and stores the
 * sensor list as Result. Cloning is refused, so callers go through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using log4net;
using System.Threading;
using System.Reflection;

namespace EvdeNo.SystemBoardControl.Commands
{
    /// <summary>
    /// Singleton command for receiving the values of all anlog sensors on the system board.
    /// This command is for the permanent output of the analog values. Set InfoOn to receive!
    /// </summary>
    public class SetAnalogSensorInfoState : PridanexCommand
    {
        #region Private Members

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static SetAnalogSensorInfoState _instance;
        private bool _infoOn;
        /// <summary>
        /// Backing delegate for NewValueReached; it is replaced only through the compare-and-swap
        /// loops in the event accessors.
        /// </summary>
        private EventHandler _newValueReached;
        /// <summary>
        /// Bytes received but not yet consumed as a complete package. This buffer persists across
        /// DataReceived calls, so a package split over several transmissions can be joined.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();
        #endregion

        #region Public Members

        public event EventHandler NewValueReached 
        { 
            // Builds the combined delegate from a snapshot and stores it only if the field still
            // holds that snapshot. If another thread changed the field meanwhile, the loop retries
            // with the new value, so a concurrent add is not lost.
            add {
                EventHandler original;
                EventHandler comparand;
                do
                {
                    original = _newValueReached;
                    var changed = (EventHandler) Delegate.Combine(original, value);
                    comparand = Interlocked.CompareExchange(ref _newValueReached, changed, original);
                } while (comparand != original);
            }
            // Uses the same retry pattern as add. Removing a handler that was never added leaves
            // the delegate unchanged.
            remove
            {
                EventHandler original;
                EventHandler comparand;
                do
                {
                    original = _newValueReached;
                    var removed = (EventHandler) Delegate.Remove(original, value);
                    comparand = Interlocked.CompareExchange(ref _newValueReached, removed, original);
                } while (comparand != original);
            }
        }

        public bool InfoOn
        {
            get { return _infoOn; }
            set
            {
                _infoOn = value;
                // Overwrites the first parameter entry, which the constructor creates, so the
                // parameter list always reflects the current flag.
                Parameters[0] = _infoOn;
                // Turning the flag on attaches nothing by itself; only turning it off acts on the
                // connection here.
                if (!_infoOn && Connection != null)
                {
                    _logger.Debug("Remove delegate.");
                    Connection.DataReceived -= PridanexComponentConnection_DataReceived;                    
                }
            }
        }
        public override bool IsRunning
        {
            get { return base.IsRunning; }
            protected set
            {
                // The base value is stored first so the IsRunning check below sees the new state.
                base.IsRunning = value;
                // Subscribes when IsRunning is set to true while info is on. The handler is
                // removed first, so it is never held more than once.
                if (Connection != null && _infoOn && IsRunning)
                {
                    _logger.Debug("Add delegate.");
                    Connection.DataReceived -= PridanexComponentConnection_DataReceived;
                    Connection.DataReceived += PridanexComponentConnection_DataReceived;
                }
            }
        }

        /// <summary>
        /// Raw 16-bit readings, one per channel. The list grows to four entries on the first full
        /// event, is then overwritten in place, and is emptied by a short payload.
        /// </summary>
        private readonly List<int> _values = new List<int>();
        public List<int> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Converted readings, parallel to Values: channels 0 to 2 are scaled, and channel 3 is the
        /// raw number as a float.
        /// </summary>
        private readonly List<float> _sensorValues = new List<float>();
        public List<float> SensorValues
        {
            get { return _sensorValues; }
        }

        public float Time { get; protected internal set; }

        /// <summary>
        /// Creates the object on first access and returns that same object afterwards. The
        /// protected constructor leaves subclasses as the only other way to create one.
        /// </summary>
        public static SetAnalogSensorInfoState Instance
        {
            get { return _instance ?? (_instance = new SetAnalogSensorInfoState()); }
        }
        #endregion

        #region Protected Constructors

        protected SetAnalogSensorInfoState()
        {
            // Adds the initial flag (false) as the first parameter; the InfoOn setter later
            // overwrites it by index.
            Parameters.Add(InfoOn);
        }
        #endregion

        #region Protected Methods
        protected internal virtual void OnNewValueReached()
        {
            // Subscribers receive this object as sender and read Values or SensorValues from it.
            if (_newValueReached != null) _newValueReached(this, EventArgs.Empty);
        }
        #endregion

        #region Private Methods

        private void PridanexComponentConnection_DataReceived(object source, DataTransmissionEventArgs e)
        {
            _logger.Debug("e.Data=" + Helper.GetByteArrayToString(e.Data));

            // A fresh protocol object per call both splits the buffer into packages and parses
            // each package's fields.
            var protocol = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014 };


            // New bytes are appended behind any leftover partial package.
            _inputBuffer.AddRange(e.Data);
            while (_inputBuffer.Count > 0)
            {
                var dataPackage = protocol.GetNextDataPackage(_inputBuffer.ToArray());
                // Null means the buffered bytes do not yet form a complete package, so they stay
                // buffered for the next call.
                if (dataPackage == null)
                {
                    // Message not complete
                    return;
                }

                // Everything buffered is dropped, including any bytes that followed the invalid
                // package.
                if (dataPackage.IsValid == false)
                {
                    // Clear because package is not valid, message is complete but has a invalid data pkg
                    _inputBuffer.Clear();
                    return;
                }

                // Removes exactly this package's bytes from the front, so the loop continues with
                // whatever comes after it.
                _inputBuffer.RemoveRange(0, dataPackage.Bytes.Length);

                // FunctionCode, TicketNumber and Data are read from the protocol only after this
                // assignment.
                protocol.ReceiveBytes  = dataPackage.Bytes;

                // Only info events carrying this command's ticket number are decoded; other
                // packages are consumed and ignored.
                if (protocol.FunctionCode == PridanexFunctionCode.InfoEvent && protocol.TicketNumber == TicketNumber)
                {
                    // Eight bytes are needed for four 16-bit readings. A missing or shorter
                    // payload clears both lists instead.
                    if (protocol.Data != null && protocol.Data.Length >= 8)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Reading i comes from bytes 2i and 2i+1, in the machine's byte order.
                            var value = BitConverter.ToUInt16(protocol.Data, i * 2);
                            float sensorValue = value;
                            if (i < 3)
                            {
                                // Worked example: a raw 4531 gives (4531 - 4371) / 16 = 10.0, and
                                // a raw 4355 gives -1.0. Channel 3 skips this step, so a raw 4531
                                // there stays 4531.0.
                                sensorValue = (float)(((float)value - 4371) / 16.0);
                            }
                            // Entries are added on the first event and overwritten afterwards, so
                            // the lists returned by Values and SensorValues stay the same objects.
                            if (_values.Count <= i)
                            {
                                _values.Add(value);
                            }
                            else
                            {
                                _values[i] = value;
                            }
                            if(_sensorValues.Count <= i)
                            {
                                _sensorValues.Add(sensorValue);
                            }
                            else
                            {
                                _sensorValues[i] = sensorValue;
                            }
                        }
                    }
                    else
                    {
                        _values.Clear();
                        _sensorValues.Clear();
                    }

                    // Fires even after a short payload, in which case both lists are empty.
                    OnNewValueReached();

                    // Result refers to the live list, not a copy, so it changes with later events.
                    Result = _sensorValues;
                }
            }
        }
        #endregion

        /// <summary>
        /// Always throws; the shared object is obtained through Instance.
        /// </summary>
        public override IPridanexCommand Clone()
        {
            throw new NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
        }
    }
}
