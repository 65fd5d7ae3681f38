/*
 * Controls a system board over Ethernet, with one lazily created shared instance. Init builds an
 * asynchronous Ethernet connection from the application settings and a system-board protocol. It
 * then hooks the error and confirm-bytes handlers and switches on waiting for confirmations. The
 * Connection setter moves the traffic-logging handlers to whichever connection is current. When
 * the connection asks for confirm bytes, the next valid package is fed to a separate static
 * protocol instance, whose confirm bytes are handed back. A failed send on a closed connection
 * clears Initialized, so the next Init builds everything again.
 */
using System;
using System.Reflection;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.ErrorDefinitions;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;
using EvdeNo.SystemBoardControl.Commands;
using log4net;

namespace EvdeNo.SystemBoardControl
{
    public class SystemBoardController : PridanexController
    {
        #region Static vars

        /// <summary>
        /// Shared by every instance and used only in AskConnectionForConfirmBytes to cut packages
        /// and supply confirm bytes; it is a separate object from the Protocol that Init creates.
        /// </summary>
        private static readonly PridanexProtocol _pridanexProtocol = new PridanexSystemBoardProtocol();
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until Instance is first read.
        /// </summary>
        private static SystemBoardController _instance;

        #endregion

        #region Constructors

        /// <summary>
        /// Protected, so outside callers obtain the controller through Instance; each construction
        /// sets the shared static protocol to the 2014 version.
        /// </summary>
        protected SystemBoardController()
        {
            _pridanexProtocol.Version = PridanexProtocolVersionType.Version2014;
        }

        #endregion

        #region Evt Handler

        /// <summary>
        /// AskConnection for confirm Bytes for rdy a transmission, if after the processing the 
        /// ConfirmBytes are empty, is will be no wait for confirm response (ack or nack)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e">Object to confirm or send the bytes and can modify it</param>
        private void AskConnectionForConfirmBytes(object source, AskForConfirmBytesEventArgs e)
        {
            _logger.Debug("e.MessageBytes=" + Helper.GetByteArrayToString(e.MessageBytes));

            // When this returns null, or a package that is not valid, the event args are left as
            // they came in.
            IDataPackage dataPackage = _pridanexProtocol.GetNextDataPackage(e.MessageBytes);
            if (dataPackage != null)
            {
                if (dataPackage.IsValid == false) return;

                // The message bytes are narrowed to just this package, and ConfirmBytes is read
                // only after ReceiveBytes has been set.
                _pridanexProtocol.ReceiveBytes = dataPackage.Bytes;
                e.MessageBytes = dataPackage.Bytes;
                e.ConfirmBytes = _pridanexProtocol.ConfirmBytes;

                // The guard skips building the two hex strings when debug logging is off.
                if (_logger.IsDebugEnabled)
                    _logger.Debug("dataPackage.Bytes=" + Helper.GetByteArrayToString(dataPackage.Bytes) + ", _pridanexProtocol.ConfirmBytes=" +
                                  Helper.GetByteArrayToString(_pridanexProtocol.ConfirmBytes));
            }
        }

        #endregion

        #region Public properties

        public static IPridanexController Instance
        {
            // Creates the controller on first access and returns the same object afterwards; there
            // is no locking around the creation.
            get { return _instance ?? (_instance = new SystemBoardController()); }
        }
        /// <summary>
        /// Die Property überschreiben, um die EventHandler auf der speziellen Connection zu setzen.
        /// Wenn eine andere Connection gesetzt wird, kann die 'Connection.ErrorOccurred' eine andere Bedeutung haben, die nicht mehr
        /// auf dem SystemBoardController zutrifft.
        /// </summary>
        public override IPridanexComponentConnection Connection
        {
            get
            {
                return base.Connection;
            }
            set
            {
                // Detaches from the old connection before base.Connection is replaced, then
                // attaches to the new one; assigning null only detaches.
                if (Connection != null)
                {
                    Connection.DataReceived -= _componentConnection_DataReceived;
                    Connection.DataSent -= ComponentConnectionDataSent;
                }
                base.Connection = value;
                if (Connection != null)
                {
                    Connection.DataReceived += _componentConnection_DataReceived;
                    Connection.DataSent += ComponentConnectionDataSent;
                }
            }
        }


        #endregion

        #region Event handler

        private void ComponentConnectionErrorOccurred(object source, PridanexErrorEventArgs e)
        {
            // Only connection errors whose Error is a ConnectionErrorType are looked at; every
            // other error is ignored here.
            ConnectionErrorDefinition error = e.ErrorDefinition as ConnectionErrorDefinition;
            if (error != null)
                if (error.Error is ConnectionErrorType)
                {
                    var connectionErrorType = (ConnectionErrorType)error.Error;

                    switch (connectionErrorType)
                    {
                        case ConnectionErrorType.CouldNotSendDataConnectionClosed:

                            // With Initialized false, the next Init call creates a fresh
                            // connection and protocol instead of reusing these.
                            Initialized = false;
                            break;
                    }
                }
        }

        private void ComponentConnectionDataSent(object sender, DataTransmissionEventArgs e)
        {
            // Outgoing bytes are marked with "==>" and incoming bytes with "<==" in the debug
            // output.
            OnDebugInfoReached("==> '" + Helper.GetByteArrayToString(e.Data) + "'");
        }

        private void _componentConnection_DataReceived(object sender, DataTransmissionEventArgs e)
        {
            OnDebugInfoReached("<== '" + Helper.GetByteArrayToString(e.Data) + "'");
        }

        #endregion

        #region Public methods

        public override bool Init()
        {
            // A call that is not yet initialized builds a fresh connection from the settings; once
            // initialized, the configured connection and protocol are kept. The setter below moves
            // the traffic-logging handlers from the old connection to this one.
            if (Initialized == false)
            {
                // Assigning through the property setter also hooks the DataReceived and DataSent
                // logging handlers.
                Connection = new EthernetConnectionAsynchron
                                 {
                                     ServerAddress = Properties.Settings.Default.EthernetConnectionTcpIpServerAddress,
                                     ServerPort = Properties.Settings.Default.EthernetConnectionTcpIpServerPort,
                                     ListenerAddress = Properties.Settings.Default.EthernetConnectionTcpIpListenerAddress,
                                     ListenerPort = Properties.Settings.Default.EthernetConnectionTcpIpListenerPort,
                                 };

                #region Protocol auswählen
                Protocol = new PridanexSystemBoardProtocol();
                #endregion
            }
            try
            {
                if (Initialized == false)
                {
                    if (Connection != null && Protocol != null)
                    {
                        // Unlike the logging handlers, these are attached only here, once per
                        // successful initialization, not by the Connection setter.
                        Connection.ErrorOccurred += ComponentConnectionErrorOccurred;
                        Connection.AskForConfirmBytes += AskConnectionForConfirmBytes;
                        // Each transmission then waits for an ack or nack, using the confirm bytes
                        // supplied by AskConnectionForConfirmBytes.
                        Connection.WaitForConfirm = true;
                        
                        Protocol.UseTicketNumber = true;
                        // On this path Protocol was just set to a PridanexSystemBoardProtocol,
                        // which is a PridanexProtocol, so the cast yields an object.
                        PridanexProtocol pridanexProtocol = Protocol as PridanexProtocol;
                        pridanexProtocol.Version = PridanexProtocolVersionType.Version2014;

                        Initialized = true;
                    }
                }
                else
                {
                    _logger.Info("Connection already inizialized.");
                }
            }
            catch (Exception ex)
            {
                // Any exception while wiring leaves the controller uninitialized, so the next Init
                // starts again from a new connection.
                _logger.Error(ex.Message,ex);
                Initialized = false;
            }

            _logger.Debug("Initialized=" + Initialized);
            // Also returns true when Init is called again on a controller that is already
            // initialized.
            return Initialized;
        }

        #endregion
    }
}
