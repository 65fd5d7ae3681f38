/*
 * Receives eight floating-point values per matching package from the board and exposes them as
 * SensorValues and Result. Unlike the sibling commands, this class is internal, has a public
 * constructor and no shared instance, so each object keeps its own buffer and lists; Clone still
 * throws. InfoOn sits in parameter slot 0, and switching it off detaches the receive handler. The
 * handler is attached only when IsRunning becomes true with InfoOn set. Only packages with
 * function code 0x2F and this command's ticket are used.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Collections.Generic;

using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;

using log4net;

#endregion Using Directives

namespace EvdeNo.SystemBoardControl.Commands {
    internal class SetScopeValuesInfoStateThree : PridanexCommand {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _infoOn;
        /// <summary>
        /// Carries the unparsed tail of received data into the next DataReceived call.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();
        /// <summary>
        /// The same list object for the instance's lifetime; Result is pointed at it, so both
        /// always show the latest eight values.
        /// </summary>
        private readonly List<float> _sensorValues = new List<float>();
        private readonly List<int> _values = new List<int>();

        #endregion Fields

        #region Constructor

        public SetScopeValuesInfoStateThree() : base() {
            // Creates parameter slot 0, which the InfoOn setter overwrites by index.
            this.Parameters.Add(this.InfoOn);
        }

        #endregion Constructor

        #region Properties

        public bool InfoOn {
            get {
                return _infoOn;
            }
            set {
                _infoOn = value;
                this.Parameters[0] = _infoOn;
                if (this._infoOn == false && this.Connection != null) {
                    _logger.Debug("Remove delegate.");
                    this.Connection.DataReceived -= PridanexComponentConnection_DataReceived;
                }
            }
        }

        public override bool IsRunning {
            get {
                return base.IsRunning;
            }
            protected set {
                base.IsRunning = value;
                if (this.Connection != null) {
                    if (this._infoOn == true && value == true) {
                        _logger.Debug("Add delegate.");
                        // Dropping the handler before adding it keeps one subscription across
                        // restarts.
                        this.Connection.DataReceived -= PridanexComponentConnection_DataReceived;
                        this.Connection.DataReceived += PridanexComponentConnection_DataReceived;
                    }
                }
            }
        }

        public List<int> Values {
            get {
                return _values;
            }
        }

        public List<float> SensorValues {
            get {
                return _sensorValues;
            }
        }

        public float Time { get; protected internal set; }

        #endregion Properties

        #region Events & Delegates

        public event EventHandler NewValueReached;

        protected internal virtual void OnNewValueReached() {
            if (NewValueReached != null) {
                NewValueReached(this, EventArgs.Empty);
            }
        }

        #endregion Events & Delegates

        private void PridanexComponentConnection_DataReceived(object source, DataTransmissionEventArgs e) {
            _logger.Debug("e.Data=" + Helper.GetByteArrayToString(e.Data));
            PridanexProtocol protocol = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014 };
            _inputBuffer.AddRange(e.Data);
            // Repeats until the buffer is empty or holds only an incomplete package.
            while (_inputBuffer.Count > 0) {
                IDataPackage p = protocol.GetNextDataPackage(_inputBuffer.ToArray());
                // Not enough bytes for a package yet; they are kept.
                if (p == null) {
                    return;
                }

                // An invalid package clears the buffer, losing anything after it.
                if (p.IsValid == false) {
                    _inputBuffer.Clear();
                    return;
                }

                // Removes the package from the buffer whether or not it matches below.
                _inputBuffer.RemoveRange(0, p.Bytes.Length);
                protocol.ReceiveBytes = p.Bytes;

                if (protocol.FunctionCode == 0x2F && protocol.TicketNumber == this.TicketNumber) {
                    if (protocol.Data != null && protocol.Data.Length >= 32) {
                        // Each matching packet replaces the list with its eight values. A payload
                        // shorter than 32 bytes empties it.
                        _sensorValues.Clear();
                        // Reads offsets 0, 4, ..., 28 as four-byte floats in the machine byte
                        // order, giving eight values; bytes past 32 are ignored.
                        for (int i = 0; i < 32; i += 4) {
                            _sensorValues.Add(System.BitConverter.ToSingle(protocol.Data, i));
                        }
                    }
                    else {
                        // Both lists are emptied in this branch, and the event still fires
                        // afterwards.
                        _values.Clear();
                        _sensorValues.Clear();
                    }

                    // Handlers run before Result is assigned; Result then refers to the same list
                    // as SensorValues.
                    OnNewValueReached();
                    this.Result = _sensorValues;
                }
            }
        }

        #region Methods

        public override IPridanexCommand Clone() {
            throw new System.NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
        }

        #endregion Methods
    }
}
