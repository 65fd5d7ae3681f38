/*
 * Decodes an eight-switch status byte that the board sends for this command's ticket into a list
 * of booleans held by one shared instance. The InfoOn flag lives in parameter slot 0. Turning
 * InfoOn off detaches the receive handler; attaching happens only when IsRunning becomes true with
 * InfoOn already set. Received bytes are buffered and cut into packages. Each package with
 * function code 0x2F and a matching ticket refreshes States and raises NewValueReached. Unlike the
 * temperature commands, Result is never assigned here.
 */
#region Using Directives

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
    public class SetPositionSwitchInfoState : PridanexCommand {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static SetPositionSwitchInfoState _instance;

        private bool _infoOn;
        /// <summary>
        /// Keeps a partial package across DataReceived calls until the rest arrives.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();
        /// <summary>
        /// Indexed by switch number 0 to 7 and updated in place, so a caller's reference to States
        /// stays current.
        /// </summary>
        private readonly List<bool> _states = new List<bool>();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Passes the connection and protocol on to the base constructor; Instance supplies null
        /// for both.
        /// </summary>
        protected SetPositionSwitchInfoState(IPridanexComponentConnection connection, IProtocol protocol)
            : base(connection, protocol) {
            // Fills parameter slot 0 from the field, false at this point, so the InfoOn setter can
            // overwrite it by index.
            this.Parameters.Add(this._infoOn);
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
                        // Removing before adding means restarting never stacks a second handler on
                        // the connection.
                        this.Connection.DataReceived -= PridanexComponentConnection_DataReceived;
                        this.Connection.DataReceived += PridanexComponentConnection_DataReceived;
                    }
                }
            }
        }

        public List<bool> States {
            get {
                return _states;
            }
        }

        public static SetPositionSwitchInfoState Instance {
            get {
                // Built on first access with no connection or protocol; the single instance is
                // shared because Clone refuses copies.
                return _instance ?? (_instance = new SetPositionSwitchInfoState(null, null));
            }
        }

        #endregion Properties

        #region Events & Delegates

        public event System.EventHandler NewValueReached;

        protected internal virtual void OnNewValueReached() {
            _logger.Debug("Try to throw event!");
            if (NewValueReached != null) {
                NewValueReached(this, System.EventArgs.Empty);
            }
            else {
                // Logs the case where a package matched but no listener was subscribed.
                _logger.Debug("No delegate found.");
            }
            _logger.Debug("Done!");
        }

        #endregion Events & Delegates

        private void PridanexComponentConnection_DataReceived(object source, DataTransmissionEventArgs e) {
            // Checked first so the hex dump string is built only when debug logging is on.
            if (_logger.IsDebugEnabled) {
                _logger.Debug("e.Data=" + Helper.GetByteArrayToString(e.Data));
            }
            PridanexProtocol protocol = new PridanexProtocol { Version = PridanexProtocolVersionType.Version2014 };
            _inputBuffer.AddRange(e.Data);
            while (_inputBuffer.Count > 0) {
                IDataPackage p = protocol.GetNextDataPackage(_inputBuffer.ToArray());
                if (p == null) {
                    // An incomplete package stays in the buffer for the next call.
                    return;
                }

                if (p.IsValid == false) {
                    // An invalid package discards all buffered bytes, not just its own.
                    _inputBuffer.Clear();
                    return;
                }

                // Valid packages are removed whether or not they match, so unrelated traffic
                // cannot clog the buffer.
                _inputBuffer.RemoveRange(0, p.Bytes.Length);

                _logger.Debug("Add ReceiveBytes to Protocol");
                protocol.ReceiveBytes = p.Bytes;

                _logger.Debug("Check TicketNumber: " + protocol.TicketNumber + "=" + this.TicketNumber + "? and FunctionCode: " + protocol.FunctionCode);
                if (protocol.FunctionCode == 0x2F && protocol.TicketNumber == this.TicketNumber) {
                    // Exactly one payload byte is required; an empty or longer payload empties
                    // States, and the event still fires.
                    if (protocol.Data != null && protocol.Data.Length == 1) {
                        for (byte sensorIndex = 0; sensorIndex < 8; sensorIndex++) {
                            // Bit n of the byte sets States[n]. Example: 0x05, binary 00000101,
                            // gives true for switches 0 and 2 and false for the other six.
                            var state = (byte)(1 << sensorIndex);
                            var val = (byte)(protocol.Data[0] & state) > 0;
                            // The first match grows the list to eight entries; later matches
                            // overwrite them in place.
                            if (_states.Count <= sensorIndex) {
                                _states.Add(val);
                            }
                            else {
                                _states[sensorIndex] = val;
                            }
                        }
                    }
                    else {
                        _states.Clear();
                    }

                    OnNewValueReached();
                }
            }
            _logger.Debug("Done!");
        }

        #region Methods

        public override IPridanexCommand Clone() {
            throw new System.NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
        }

        #endregion Methods
    }
}
