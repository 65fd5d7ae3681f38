namespace EvdeNo.Common
{
    using System;
    using System.Reflection;

    using EvdeNo.Common.Enums;
    using EvdeNo.Common.ErrorDefinitions;
    using EvdeNo.Common.Events;
    using EvdeNo.Common.Interfaces;

    using log4net;

    /// <summary>
    /// Base class for component connection implementation.
    /// </summary>
    public abstract class PridanexComponentConnection : IPridanexComponentConnection
    {
        #region public members

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual bool Initialized { get; protected set; }

        /// <summary>
        /// Gets or sets a <see cref="Enum"/> object.
        /// </summary>
        /// <value><see cref="EvdeNo.Common.Enums.ConnectionErrorType"/> object.</value>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public Enum Error { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance has error.
        /// </summary>
        /// <value><c>true</c> if this instance has error; otherwise, <c>false</c>.</value>
        public bool HasError => this.Error != null && !Equals(this.Error, ConnectionErrorType.Undefined);

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>True, if successful.</returns>
        public abstract bool Init();

        /// <summary>
        /// Gets or sets a value indicating whether [send back confirm].
        /// </summary>
        /// <value><c>true</c> if [send back confirm]; otherwise, <c>false</c>.</value>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual bool SendBackConfirm { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [wait for confirm].
        /// </summary>
        /// <value><c>true</c> if [wait for confirm]; otherwise, <c>false</c>.</value>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual bool WaitForConfirm { get; set; }

        /// <summary>
        /// Gets the listener mode.
        /// </summary>
        /// <value>The listener mode.</value>
        public virtual PridanexComponentConnectionListenerStateType ListenerState { get; protected set; }

        /// <summary>Starts the client connection.</summary>
        /// <returns>True, if successful.</returns>
        public abstract bool StartClient();

        /// <summary>Stops the client connection.</summary>
        public abstract void StopClient();

        /// <summary>Starts the listener.</summary>
        /// <returns>True, if successful.</returns>
        public abstract bool StartListener();

        /// <summary>Stops the listener.</summary>
        public abstract void StopListener();

        /// <summary>Sends the specified command bytes.</summary>
        /// <param name="commandBytes">The command bytes.</param>
        /// <param name="confirmBytes">The confirm bytes.</param>
        /// <returns>True, if successful.</returns>
        public abstract bool Send(byte[] commandBytes, byte[] confirmBytes);

        /// <summary>Occurs when error occurred. Handler <see cref="System.EventHandler{PridanexErrorEventArgs}"/>.</summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Occurs when a data packet was received from the device. Handler <see cref="System.EventHandler{DataTransmissionEventArgs}"/>.
        /// </summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual event EventHandler<DataTransmissionEventArgs> DataReceived;

        /// <summary>
        /// Occurs when a data packet was sent to the device. Handler <see cref="System.EventHandler{DataTransmissionEventArgs}"/>.
        /// </summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public event EventHandler<DataTransmissionEventArgs> DataSent;

        /// <summary>
        /// Occurs when [command confirm is rejected].
        /// </summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual event EventHandler<AskForConfirmBytesEventArgs> AskForConfirmBytes;

        /// <summary>
        /// Occurs when a client is connected to. Handler <see cref="System.EventHandler"/>.
        /// </summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual event EventHandler ClientConnected;

        /// <summary>
        /// Occurs when a client is disconnected. Handler <see cref="System.EventHandler"/>.
        /// </summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual event EventHandler ClientDisconnected;

        /// <summary>
        /// Occurs when a valid confirm data packet was received from the device. Handler <see cref="System.EventHandler{DataTransmissionEventArgs}"/>.
        /// </summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        public virtual event EventHandler<DataTransmissionEventArgs> ConfirmDataReceived;

        /// <summary>
        /// Occurs when listener state of component communication changed.
        /// </summary>
        /// <value>The listener state.</value>
        public virtual event EventHandler ListenerStateChanged;

        #endregion public members

        #region protected members

        /// <summary>The logger instance.</summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Called when [confirm data received].</summary>
        /// <param name="data">The data.</param>
        /// <remarks>This is only a default behaviour as description.</remarks>
        protected virtual void OnConfirmDataReceived(byte[] data)
        {
            // The delegate is copied to a local before the null check, so an unsubscribe on
            // another thread between the check and the call cannot leave a null to invoke. Every
            // raising method below uses the same pattern.
            var handler = this.ConfirmDataReceived;
            if (handler != null)
            {
                // Handlers run on the calling thread, one after another. An exception from a
                // handler reaches the caller of this method.
                handler(this, new DataTransmissionEventArgs(data));
            }
        }

        /// <summary>Called when [lost connection to component].</summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        protected virtual void OnClientDisconnected()
        {
            var handler = this.ClientDisconnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Called when [established connection to component].</summary>
        /// <remarks>This is only a default behaviour as description.</remarks>
        protected virtual void OnClientConnected()
        {
            var handler = this.ClientConnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Called when [error occurred].</summary>
        /// <param name="errorType">Type of the error.</param>
        /// <remarks>This is only a default behaviour as description.</remarks>
        protected virtual void OnErrorOccurred(ConnectionErrorType errorType)
        {
            var handler = this.ErrorOccurred;

            // Error is set before the subscriber check, so Error and HasError report the failure
            // even when nobody listens, and a handler that reads them sees this error.
            this.Error = errorType;
            if (handler == null)
            {
                return;
            }

            handler(this, new PridanexErrorEventArgs(new ConnectionErrorDefinition(errorType)));
        }

        /// <summary>
        /// Called when [command confirm is rejected].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">The <see cref="EvdeNo.Common.Events.AskForConfirmBytesEventArgs"/> instance containing the event data.</param>
        /// <remarks>This is only a default behaviour as description.</remarks>
        protected virtual void OnAskForConfirmBytes(object source, AskForConfirmBytesEventArgs e)
        {
            var handler = this.AskForConfirmBytes;

            if (handler == null)
            {
                return;
            }

            // The caller's source is passed on as sender instead of this instance.
            handler(source, e);
        }

        /// <summary>Called after a data pakcket was received.</summary>
        /// <param name="data">The data.</param>
        /// <remarks>This is only a default behaviour as description.</remarks>
        protected virtual void OnDataReceived(byte[] data)
        {
            // Each received packet writes three Info lines, whether or not anyone subscribes.
            _logger.Info("Try to throw Event!");
            var handler = this.DataReceived;

            if (handler != null)
            {
                handler(this, new DataTransmissionEventArgs(data));
            }
            else
            {
                _logger.Info("No delegate found!");
            }

            _logger.Info("Done!");
        }

        /// <summary>Called after a data pakcket was sent.</summary>
        /// <param name="data">The data.</param>
        /// <remarks>This is only a default behaviour as description.</remarks>
        protected virtual void OnDataSended(byte[] data)
        {
            // Each sent packet writes three Info lines, whether or not anyone subscribes.
            _logger.Info("Try to throw Event!");
            var handler = this.DataSent;

            if (handler != null)
            {
                handler(this, new DataTransmissionEventArgs(data));
            }
            else
            {
                _logger.Info("No delegate found!");
            }

            _logger.Info("Done!");
        }

        /// <summary>
        /// Called when [listener state changed].
        /// </summary>
        protected virtual void OnListenerStateChanged()
        {
            var handler = this.ListenerStateChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion protected members
    }
}
