/*
 * Keeps the latest two-byte reading that the board sends for this command's ticket and converts it
 * to a temperature, through one shared instance. The InfoOn flag is mirrored in parameter slot 0,
 * and clearing it detaches the receive handler. The handler is attached only when IsRunning turns
 * true while InfoOn is set. Bytes from the connection are buffered and split into packages. Any
 * package with function code 0x2F and this command's ticket sets Value, Temperature and Result,
 * then raises NewValueReached.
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
    public class SetPyroSensorTemperaturInfoState : PridanexCommand {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static SetPyroSensorTemperaturInfoState _instance;

        private bool _infoOn;
        private float _temperature;
        /// <summary>
        /// Bytes received but not yet parsed into a complete package.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();
        private ushort _value;

        #endregion Fields

        #region Constructor

        protected SetPyroSensorTemperaturInfoState() : base() {
            // Adds the slot at index 0 that the InfoOn setter replaces.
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
                        this.Connection.DataReceived -= PridanexComponentConnection_DataReceived;
                        // The preceding removal keeps a restart from attaching the handler a
                        // second time.
                        this.Connection.DataReceived += PridanexComponentConnection_DataReceived;
                    }
                }
            }
        }

        /// <summary>
        /// Raw 16-bit reading as int, 0 to 65535; it is 0 until the first matching package.
        /// </summary>
        public int Value {
            get {
                return _value;
            }
        }

        public float Temperature {
            get {
                return _temperature;
            }
        }

        public static SetPyroSensorTemperaturInfoState Instance {
            get {
                // Lazily created single instance; Clone throws, so this is the only way to get
                // one.
                return _instance ?? (_instance = new SetPyroSensorTemperaturInfoState());
            }
        }

        #endregion Properties

        #region Events & Delegates

        public event EventHandler NewValueReached;

        internal virtual void OnNewValueReached() {
            if (NewValueReached != null) {
                NewValueReached(this, EventArgs.Empty);
            }
        }

        #endregion Events & Delegates

        private void PridanexComponentConnection_DataReceived(object source, DataTransmissionEventArgs e) {
            _logger.Debug("e.Data=" + Helper.GetByteArrayToString(e.Data));
            PridanexProtocol protocol = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014 };
            _inputBuffer.AddRange(e.Data);
            // One call can carry several packages or only part of one, hence the loop over the
            // buffer.
            while (_inputBuffer.Count > 0) {
                IDataPackage p = protocol.GetNextDataPackage(_inputBuffer.ToArray());
                // Partial data is left buffered for the next DataReceived call.
                if (p == null) {
                    return;
                }

                // On an invalid package the whole buffer is dropped.
                if (p.IsValid == false) {
                    _inputBuffer.Clear();
                    return;
                }

                // Every valid package is consumed; only the matching ones change state below.
                _inputBuffer.RemoveRange(0, p.Bytes.Length);
                protocol.ReceiveBytes = p.Bytes;

                if (protocol.FunctionCode == 0x2F && protocol.TicketNumber == this.TicketNumber) {
                    // Payloads under two bytes are ignored: old values stay and no event is
                    // raised.
                    if (protocol.Data != null && protocol.Data.Length >= 2) {
                        _value = BitConverter.ToUInt16(protocol.Data, 0);
                        // Computed in int, so no wrap below 4371. Example: raw 4691 gives (4691 -
                        // 4371) / 16 = 20.0; raw 4339 gives -2.0.
                        _temperature = (_value - 4371) / 16.0f;
                        this.Result = _temperature;
                        OnNewValueReached();
                    }
                }
            }
        }

        #region Methods

        public override IPridanexCommand Clone() {
            throw new NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
        }

        #endregion Methods
    }
}
