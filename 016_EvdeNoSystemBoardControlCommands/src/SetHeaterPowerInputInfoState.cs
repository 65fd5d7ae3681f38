/*
 * Tracks a five-byte reading that the board streams for one command ticket, and publishes it
 * through a single shared instance. InfoOn is stored in parameter slot 0. Switching InfoOn off
 * detaches the receive handler. The handler is attached only when IsRunning becomes true while
 * InfoOn is already true. Incoming bytes build up in a buffer that is cut into packages. Each
 * package whose function code is 0x2F and whose ticket matches this command updates Values, raises
 * NewValueReached and then sets Result.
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
    public class SetHeaterPowerInputInfoState : PridanexCommand {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static SetHeaterPowerInputInfoState _instance;

        private bool _infoOn;
        /// <summary>
        /// Holds bytes not yet used up as a complete package, so a package split over several
        /// DataReceived calls is joined before parsing.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();
        /// <summary>
        /// One list for the object's whole life, updated in place, so a caller holding Values or
        /// Result sees new readings without reading the property again.
        /// </summary>
        private readonly List<byte> _values = new List<byte>();

        #endregion Fields

        #region Constructor

        protected SetHeaterPowerInputInfoState() : base() {
            // Reserves parameter slot 0 with the current flag, which is false here; the InfoOn
            // setter overwrites this slot by index and needs it to exist.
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
                // Turning the flag on does not subscribe; the handler is attached only from the
                // IsRunning setter.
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
                        // Removing before adding keeps a single subscription when the command is
                        // started again, so no package is handled twice.
                        this.Connection.DataReceived -= PridanexComponentConnection_DataReceived;
                        this.Connection.DataReceived += PridanexComponentConnection_DataReceived;
                    }
                }
            }
        }

        public List<byte> Values {
            get {
                return _values;
            }
        }

        public float Time { get; protected internal set; }

        public static SetHeaterPowerInputInfoState Instance {
            get {
                // Created on first access through the protected constructor; Clone refuses copies,
                // so every user shares this object and its ticket.
                return _instance ?? (_instance = new SetHeaterPowerInputInfoState());
            }
        }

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
            // Loops because one DataReceived call may carry several packages, or the tail of an
            // earlier one.
            while (_inputBuffer.Count > 0) {
                IDataPackage p = protocol.GetNextDataPackage(_inputBuffer.ToArray());
                // Null means the buffered bytes do not yet form a whole package; they stay
                // buffered until the next call.
                if (p == null) {
                    return;
                }

                // An invalid package throws away everything buffered, including any later packages
                // in the same chunk.
                if (p.IsValid == false) {
                    _inputBuffer.Clear();
                    return;
                }

                // Every valid package is used up here, including those for other function codes or
                // tickets, which are then ignored.
                _inputBuffer.RemoveRange(0, p.Bytes.Length);
                protocol.ReceiveBytes = p.Bytes;

                if (protocol.FunctionCode == 0x2F && protocol.TicketNumber == this.TicketNumber) {
                    if (protocol.Data != null && protocol.Data.Length >= 5) {
                        // Copies the first five payload bytes. The first match grows the list to
                        // five; later matches overwrite it in place. Example: data
                        // 10,20,30,40,50,60 gives Values 10,20,30,40,50.
                        for (int i = 0; i < 5; i++) {
                            var val = protocol.Data[i];
                            if (_values.Count <= i) {
                                _values.Add(val);
                            }
                            else {
                                _values[i] = val;
                            }
                        }
                    }
                    else {
                        // A missing or shorter payload empties Values, but the event below still
                        // fires.
                        _values.Clear();
                    }

                    // Handlers run after Values is updated but before Result is assigned.
                    OnNewValueReached();
                    this.Result = _values;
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
