/*
 * Receives scope values: while info output is on and the command is running, it listens to the
 * connection's data, reassembles protocol packages from buffered bytes, and decodes each matching
 * info event into eight single-precision values. InfoOn mirrors the flag into the first parameter
 * and detaches the handler when switched off. Each decoded event replaces SensorValues, raises
 * NewValueReached and sets Result to that list. Instances are created through a public
 * constructor, and cloning is refused.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using log4net;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class SetScopeValuesInfoState : PridanexCommand
    {
        #region Private Members

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _infoOn;
        /// <summary>
        /// Backing delegate for NewValueReached, swapped only by the loops in the accessors.
        /// </summary>
        private EventHandler _newValueReached;
        /// <summary>
        /// Keeps bytes of a not-yet-complete package across DataReceived calls.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();

        #endregion

        #region Public Members

        public event EventHandler NewValueReached 
        { 
            // Commits the combined delegate only if the field still equals the snapshot; otherwise
            // it retries, so concurrent adds are all kept.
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
            // Same retry loop as add. A handler that was never added leaves the field unchanged.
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
                // Updates the first parameter entry that the constructor added.
                Parameters[0] = _infoOn;
                // Detaches the receive handler when switched off; switching on alone attaches
                // nothing.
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
                // Sets the base state first so the following check reads the new value.
                base.IsRunning = value;
                // Keeps a single subscription whenever IsRunning is set to true while info is on.
                if (Connection != null && _infoOn && IsRunning)
                {
                    _logger.Debug("Add delegate.");
                    Connection.DataReceived -= PridanexComponentConnection_DataReceived;
                    Connection.DataReceived += PridanexComponentConnection_DataReceived;
                }
            }
        }

        private readonly List<int> _values = new List<int>();
        public List<int> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Holds the eight float values from the last full event, or nothing after a short payload.
        /// </summary>
        private readonly List<float> _sensorValues = new List<float>();
        public List<float> SensorValues
        {
            get { return _sensorValues; }
        }

        public float Time { get; protected internal set; }
        #endregion

        #region Public Constructors
        public SetScopeValuesInfoState()
        {
            // Adds the initial flag (false) as the first parameter so the InfoOn setter can
            // overwrite it by index.
            Parameters.Add(InfoOn);
        }
        #endregion

        #region Protected Methods
        protected internal virtual void OnNewValueReached()
        {
            // Subscribers get this object as sender and read SensorValues from it.
            if (_newValueReached != null) _newValueReached(this, EventArgs.Empty);
        }
        #endregion

        #region Private Methods

        private void PridanexComponentConnection_DataReceived(object source, DataTransmissionEventArgs e)
        {
            _logger.Debug("e.Data=" + Helper.GetByteArrayToString(e.Data));

            // A new protocol object per call splits the buffer and parses each package.
            var protocol = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014 };


            // Appends behind any leftover partial package.
            _inputBuffer.AddRange(e.Data);
            while (_inputBuffer.Count > 0)
            {
                var dataPackage = protocol.GetNextDataPackage(_inputBuffer.ToArray());
                // Incomplete data stays buffered for the next call.
                if (dataPackage == null)
                {
                    // Message not complete
                    return;
                }

                // An invalid but complete package discards the entire buffer.
                if (dataPackage.IsValid == false)
                {
                    // Clear because package is not valid, message is complete but has a invalid data pkg
                    _inputBuffer.Clear();
                    return;
                }

                // Consumes this package's bytes from the front before the next loop pass.
                _inputBuffer.RemoveRange(0, dataPackage.Bytes.Length);

                protocol.ReceiveBytes  = dataPackage.Bytes;

                // Only info events carrying this command's ticket number are decoded; other
                // packages are dropped silently.
                if (protocol.FunctionCode == PridanexFunctionCode.InfoEvent && protocol.TicketNumber == TicketNumber)
                {
                    // Needs at least 32 bytes for eight 4-byte floats. Bytes beyond the first 32
                    // are ignored, and a shorter payload empties the lists.
                    if (protocol.Data != null && protocol.Data.Length >= 8 * 4)
                    {
                        // The list is rebuilt from scratch, so it holds exactly eight values after
                        // a full event.
                        _sensorValues.Clear();
                        for (var i = 0; i < 8 * 4; i += 4)
                        {
                            // Value k is read from bytes 4k to 4k+3 as a single-precision float,
                            // in the machine's byte order.
                            var floatValue = BitConverter.ToSingle(protocol.Data, i);
                            _sensorValues.Add(floatValue);
                        }
                    }
                    else
                    {
                        _values.Clear();
                        _sensorValues.Clear();
                    }

                    // Fires even after a short payload, in which case SensorValues is empty.
                    OnNewValueReached();

                    // Result refers to the live list, which later events change.
                    Result = _sensorValues;
                }
            }
        }
        #endregion

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public override IPridanexCommand Clone()
        {
            throw new NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
        }
    }
}
