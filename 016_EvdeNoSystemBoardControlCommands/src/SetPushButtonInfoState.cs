/*
 * Keeps one shared command that, while info output is on and the command is running, listens to
 * the connection's received data and decodes push-button states. Buffered bytes are split into
 * protocol packages, and each info event with this command's ticket number is expanded from one
 * data byte into eight flags. InfoOn mirrors the flag into the first parameter and detaches the
 * handler when turned off. Every matching event raises NewValueReached, and debug logging traces
 * each step. Cloning is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using log4net;
using System.Reflection;

namespace EvdeNo.SystemBoardControl.Commands
{
    /// <summary>
    /// Singleton command for receiving the states of the push buttons on the system board.
    /// This command is for the permanent output of the button states. Set InfoOn to receive!
    /// </summary>
    public class SetPushButtonInfoState : PridanexCommand
    {
        #region Private Members

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static SetPushButtonInfoState _instance;
        private bool _infoOn;
        /// <summary>
        /// Backing delegate for NewValueReached, changed only by the compare-and-swap loops below.
        /// </summary>
        private EventHandler _newValueReached;
        /// <summary>
        /// Holds bytes of an incomplete package between DataReceived calls, so a package split
        /// across transmissions is joined before decoding.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();
        #endregion

        #region Public Members

        public event EventHandler NewValueReached
        {
            // Combines from a snapshot and commits only if no other thread replaced the field in
            // between; otherwise the loop retries.
            add
            {
                EventHandler original;
                EventHandler comparand;
                do
                {
                    original = _newValueReached;
                    var changed = (EventHandler) Delegate.Combine(original, value);
                    comparand = Interlocked.CompareExchange(ref _newValueReached, changed, original);
                } while (comparand != original);
            }
            // Retries the same way as add. Removing an unknown handler leaves the delegate as it
            // was.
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
                // Keeps the first parameter entry, created in the constructor, equal to the flag.
                Parameters[0] = _infoOn;
                // Only switching off touches the connection here, by detaching the handler.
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
                // Stores the base state first so the check below reads the updated value.
                base.IsRunning = value;
                // Subscribes when IsRunning is set to true while info is on, at most once.
                if (Connection != null && _infoOn && IsRunning)
                {
                    _logger.Debug("Add delegate.");
                    Connection.DataReceived -= PridanexComponentConnection_DataReceived;
                    Connection.DataReceived += PridanexComponentConnection_DataReceived;
                }
            }
        }

        /// <summary>
        /// Eight flags, where index i holds bit i of the last payload byte. The list is filled on
        /// the first event, overwritten afterwards, and emptied by an unexpected payload length.
        /// </summary>
        private readonly List<bool> _states = new List<bool>();
        public List<bool> States
        {
            get { return _states; }
        }


        public static SetPushButtonInfoState Instance
        {
            // Creates the shared object on first access, passing no connection or protocol to the
            // base constructor.
            get { return _instance ?? (_instance = new SetPushButtonInfoState(null, null)); }
        }
        #endregion

        #region Protected Constructors

        protected SetPushButtonInfoState(IPridanexComponentConnection connection, IProtocol protocol)
            : base(connection, protocol)
        {
            // Registers the current flag (false at this point) as the first parameter, which the
            // InfoOn setter overwrites by index.
            Parameters.Add(_infoOn);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Logs whether any subscriber was present, so a missing notification shows up in the debug
        /// log.
        /// </summary>
        protected internal virtual void OnNewValueReached()
        {
            _logger.Debug("Try to throw event!");
            if (_newValueReached != null) _newValueReached(this, EventArgs.Empty);
            else _logger.Debug("No delegate found.");

            _logger.Debug("Done!");
        }
        #endregion

        #region Private Methods

        private void PridanexComponentConnection_DataReceived(object source, DataTransmissionEventArgs e)
        {
            // The byte-to-string conversion runs only when debug logging is enabled.
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("e.Data=" + Helper.GetByteArrayToString(e.Data));
            }

            // One protocol object per call splits the buffer and parses each package in turn.
            var protocol = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014 };


            // New bytes go behind any leftover partial package.
            _inputBuffer.AddRange(e.Data);
            while (_inputBuffer.Count > 0)
            {
                var dataPackage = protocol.GetNextDataPackage(_inputBuffer.ToArray());
                // An incomplete package stays buffered until more bytes arrive.
                if (dataPackage == null)
                {
                    // Message not complete
                    return;
                }

                // A complete but invalid package discards the whole buffer, including any bytes
                // after it.
                if (dataPackage.IsValid == false)
                {
                    // Clear because package is not valid, message is complete but has a invalid data pkg
                    _inputBuffer.Clear();
                    return;
                }

                // Drops this package's bytes from the front so the loop moves on to the next one.
                _inputBuffer.RemoveRange(0, dataPackage.Bytes.Length);

                _logger.Debug("Add ReceiveBytes to Protocol");
                protocol.ReceiveBytes = dataPackage.Bytes;

                _logger.Debug("Check TicketNumber: " + protocol.TicketNumber + "=" + TicketNumber + "? and FunctionCode: " + protocol.FunctionCode);
                // Packages with another function code or ticket number are consumed without
                // effect.
                if (protocol.FunctionCode == PridanexFunctionCode.InfoEvent && protocol.TicketNumber == TicketNumber)
                {
                    // Exactly one data byte is expected; any other length, including an empty
                    // payload, clears the states.
                    if(protocol.Data != null && protocol.Data.Length == 1)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            // Worked example: a payload byte 0x05 sets flags 0 and 2 to true and
                            // the other six to false.
                            var sensorMask = (byte)(1 << i);
                            var value = (protocol.Data[0] & sensorMask) > 0;
                            if (_states.Count <= i)
                            {
                                _states.Add(value);
                            }
                            else
                            {
                                _states[i] = value;
                            }
                        }
                    }
                    else
                    {
                        _states.Clear();
                    }

                    // Notifies after every matching event, including one that just cleared the
                    // states.
                    OnNewValueReached();
                }
            }

            _logger.Debug("Done!");
        }
        #endregion

        public override IPridanexCommand Clone()
        {
            throw new NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
        }
    }
}
