/*
 * Provides a UDP connection with two independent roles. The client side connects one UdpClient to
 * a remote address and port, sends command datagrams and, if WaitForConfirm is set, blocks on that
 * socket until the expected confirm bytes arrive. The listener side runs a background thread that
 * binds a second UdpClient on all local addresses at a port, reports each received datagram and,
 * if SendBackConfirm is set, replies with bytes that subscribers supply through an event. The
 * nested listener-data object owns the listening socket and its running flag, and its Started and
 * Stopped events drive ListenerState. Failures are reported through OnErrorOccurred and the Error
 * property instead of escaping as exceptions, and StartListener waits up to about a second for the
 * listener thread to report that it is running.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using log4net;

using EvdeNo.Common.Events;
using EvdeNo.Common.Enums;

namespace EvdeNo.Common
{
    /// <summary>
    /// Implements the base connection contract over UDP, keeping the client socket in _udpClient
    /// and the listener socket inside _ethernetUdpListenerData, so each side can be started and
    /// stopped on its own.
    /// </summary>
    public sealed class EthernetConnectionUdp : PridanexComponentConnection, IDisposable
    {
        /// <summary>
        /// Receive timeout in milliseconds applied to each single wait for a confirm datagram in
        /// Send; when it expires the SocketException has TimedOut and is reported as
        /// TimeOutDuringWaitForConfirm.
        /// </summary>
        private const int MAX_TIMEOUT_TO_WAIT_FOR_CONFIRM = 2000;

        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string _connectToAddress;
        private int _connectToPort;

        private int _listenerPort;
        /// <summary>
        /// Set true only after the listener thread has reported IsRunning; cleared by
        /// StopListenerThread and when starting throws.
        /// </summary>
        private Boolean _listenerStarted;
        private PridanexComponentConnectionListenerStateType _listenerState;
        private Thread _listenerThread;
        private Boolean _sendBackConfirm;

        private UdpClient _udpClient;
        private static IPEndPoint _udpEndPoint;

        /// <summary>
        /// One listener-data object per connection, reused for every listener restart, so the
        /// handlers attached in the constructor stay attached without being added twice.
        /// </summary>
        private readonly EthernetUdpListenerData _ethernetUdpListenerData = new EthernetUdpListenerData();


        #region constructors

        public EthernetConnectionUdp()
            : base()
        {
            this._ethernetUdpListenerData.Started += EthernetUdpListenerDataStarted;
            this._ethernetUdpListenerData.ClientConnected += EthernetUdpListenerDataClientConnected;
            this._ethernetUdpListenerData.ClientDisconnected += EthernetUdpListenerDataClientDisconnected;
            this._ethernetUdpListenerData.Stopped += EthernetUdpListenerDataStopped;
            // The listener thread raises AskForConfirmBytes on the listener data, and this
            // subscription passes the request on to OnAskForConfirmBytes to obtain the reply
            // bytes.
            this._ethernetUdpListenerData.AskForConfirmBytes += OnAskForConfirmBytes;

            // Defaults are that the listener sends no reply and Send waits for a confirm;
            // assigning through the property also copies the value into the listener data.
            this.SendBackConfirm = false;
            this.WaitForConfirm = true;

            // The ListenerState setter raises OnListenerStateChanged only when the value actually
            // changes.
            this.ListenerState = PridanexComponentConnectionListenerStateType.Undefined;
        }

        /// <summary>
        /// Only stores the endpoints; no socket is opened until StartClient or StartListener is
        /// called.
        /// </summary>
        public EthernetConnectionUdp(string connectToAddress, int connectToPort,
                                 string listenerAddress, int listenerPort)
            : this()
        {
            this._connectToAddress = connectToAddress;
            this._connectToPort = connectToPort;

            this.ListenerAddress = listenerAddress;
            this._listenerPort = listenerPort;
        }

        #endregion


        #region Dispose

        /// <summary>
        /// Closes the client socket and disposes the listener data, which stops the listener and
        /// closes its socket; a listener thread blocked in Receive then ends with a socket error.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes false so the finalizer leaves the managed sockets alone.
        /// </summary>
        ~EthernetConnectionUdp()
        {
            _logger.Debug("Destructor called.");
            this.Dispose(false);
        }

        #endregion


        #region init methodes

        /// <summary>
        /// Only sets the flag; sockets are created later, in StartClient and on the listener
        /// thread.
        /// </summary>
        public override Boolean Init()
        {
            this.Initialized = true;

            return this.Initialized;
        }

        /// <summary>
        /// The try/finally sets the field to null even if Close throws, although the exception
        /// still propagates to the caller.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (this._udpClient != null)
                {
                    try
                    {
                        this._udpClient.Close();
                    }
                    finally
                    {
                        this._udpClient = null;
                    }
                }

                if (this._ethernetUdpListenerData != null)
                {
                    this._ethernetUdpListenerData.Dispose();
                }
            }
        }

        #endregion


        #region properties

        public string ConnectToAddress
        {
            get { return this._connectToAddress; }
            set { this._connectToAddress = value; }
        }

        public int ConnectToPort
        {
            get { return this._connectToPort; }
            set { this._connectToPort = value; }
        }

        #endregion

        #region methodes

        /// <summary>
        /// Uses the address and port given to the constructor or set through ConnectToAddress and
        /// ConnectToPort.
        /// </summary>
        public override Boolean StartClient()
        {
            return this.StartClient(this._connectToAddress, this._connectToPort);
        }

        /// <summary>
        /// Returns true only when the whole datagram was sent and, if WaitForConfirm is set, the
        /// first received bytes equal confirmBytes; every failure raises OnErrorOccurred and
        /// returns false. With WaitForConfirm set and confirmBytes null, reading
        /// confirmBytes.Length throws, and that exception lands in the general catch, which closes
        /// the client. An empty confirmBytes skips the wait entirely.
        /// </summary>
        public override Boolean Send(byte[] commandBytes, byte[] confirmBytes)
        {
            this.Error = null;

            if (this._udpClient == null)
            {
                _logger.Warn("Client is not connected!");
                this.OnErrorOccurred(ConnectionErrorType.ClientNotConnected);
                return false;
            }

            if (commandBytes == null)
            {
                _logger.Warn("Parameter commandBytes was null.");
                this.OnErrorOccurred(ConnectionErrorType.ParameterDataWasNull);
                return false;
            }

            try
            {
                if (this._udpClient.Send(commandBytes, commandBytes.Length) != commandBytes.Length)
                {
                    _logger.Error("Could not send Data.");
                    this.OnErrorOccurred(ConnectionErrorType.CouldNotSendAllData);
                    return false;
                }
                this.OnDataSended(commandBytes);
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info("DATA-OUTPUT --> " + Helper.GetByteArrayToString(commandBytes));
                }

                if (this.WaitForConfirm)
                {
                    // Collects bytes across several datagrams because a confirm may arrive split.
                    // Example: confirm {0x06, 0x0D}, first datagram {0x06} gives a count of 1 and
                    // the loop waits again, then a second datagram {0x0D, 0x0A} gives 3 bytes, the
                    // first two match and the trailing 0x0A is ignored.
                    List<byte> receivedBytes = new List<byte>();
                    // On a connected UdpClient, Receive only accepts datagrams from the connected
                    // remote; this endpoint just receives the sender's address.
                    IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

                    while (receivedBytes.Count < confirmBytes.Length)
                    {
                        _logger.Debug("Wait for confirm!");

                        // Set again before each Receive, so every datagram gets its own 2000 ms;
                        // the total wait can exceed two seconds if the pieces arrive slowly.
                        this._udpClient.Client.ReceiveTimeout = MAX_TIMEOUT_TO_WAIT_FOR_CONFIRM;
                        byte[] newMessageBytes = this._udpClient.Receive(ref remoteEndPoint);
                        this.OnDataReceived(newMessageBytes);
                        if (_logger.IsInfoEnabled)
                        {
                            _logger.Info("DATA-INPUT <-- " + Helper.GetByteArrayToString(newMessageBytes));
                        }

                        receivedBytes.AddRange(newMessageBytes);

                        if (receivedBytes.Count >= confirmBytes.Length)
                        {
                            Boolean confirmOk = true;

                            // Stops at the first byte that differs and compares only the first
                            // confirmBytes.Length bytes received.
                            for (int index = 0; confirmOk && index < confirmBytes.Length; index++)
                            {
                                confirmOk = (receivedBytes[index] == confirmBytes[index]);
                            }

                            if (!confirmOk)
                            {
                                _logger.Error("Wrong Echo received. Expected: " + Helper.GetByteArrayToString(confirmBytes) +
                                               " but received: " + Helper.GetByteArrayToString(receivedBytes.ToArray()));
                                this.OnErrorOccurred(ConnectionErrorType.WrongEchoReceived);
                                return false;
                            }

                            // After a match, the count already satisfies the loop condition, so
                            // the while loop ends and Send returns true.
                            this.OnConfirmDataReceived(confirmBytes);
                            if (_logger.IsDebugEnabled)
                            {
                                _logger.Debug("Confirm reached! confirmBytes=" + Helper.GetByteArrayToString(confirmBytes));
                            }
                        }
                    }
                }

            }
            catch (SocketException socketEx)
            {
                _logger.Error(socketEx.Message, socketEx);
                // On a timeout the client socket stays open so the caller can try again; any other
                // socket error closes the client, which raises the disconnected notification.
                if (socketEx.SocketErrorCode == SocketError.TimedOut)
                {
                    this.OnErrorOccurred(ConnectionErrorType.TimeOutDuringWaitForConfirm);
                }
                else
                {
                    this.CloseClientConnection();
                    this.OnErrorOccurred(ConnectionErrorType.CouldNotSendDataConnectionClosed);
                }
                return false;
            }
            catch (Exception ex)
            {
                // Catches everything else, including the null confirmBytes case, and treats it as
                // a lost connection.
                _logger.Error(ex.Message, ex);
                CloseClientConnection();
                this.OnErrorOccurred(ConnectionErrorType.CouldNotSendDataConnectionClosed);
                return false;
            }

            _logger.Debug("Done.");
            return true;
        }


        /// <summary>
        /// Affects only the client socket; a running listener keeps running.
        /// </summary>
        public override void StopClient()
        {
            _logger.Debug("Try to close client connection.");
            this.CloseClientConnection();
        }

        #endregion


        #region EthernetClient methodes

        /// <summary>
        /// Connect on a UDP socket sends nothing; it resolves the host and fixes the default remote
        /// for Send and the filter for Receive. If a client already exists, the given address and
        /// port are ignored and true is returned. The result is simply whether _udpClient is
        /// non-null afterwards.
        /// </summary>
        public Boolean StartClient(string address, int port)
        {
            try
            {
                if (this._udpClient == null)
                {
                    // Reset to any address and port 0 before each new client. Each Receive call
                    // uses its own endpoint for the sender.
                    _udpEndPoint = new IPEndPoint(IPAddress.Any, 0);

                    _logger.Debug("Try to connect to " + address + ":" + port);
                    // Closes the new socket if Connect throws, then rethrows to the outer catch,
                    // so a failed attempt leaves no open socket behind.
                    UdpClient udpClient = new UdpClient();
                    try
                    {
                        udpClient.Connect(address, port);
                    }
                    catch
                    {
                        udpClient.Close();
                        throw;
                    }
                    // Assigned only after Connect succeeds, so a non-null _udpClient always refers
                    // to a connected socket.
                    this._udpClient = udpClient;
                    _logger.Debug("Client connected.");
                    this.OnClientConnected();
                }
                else
                {
                    _logger.Info("Client already connected.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                this.OnErrorOccurred(ConnectionErrorType.CouldNotConnectClient);
            }

            Boolean clientConnected = (this._udpClient != null);
            _logger.Debug("ClientConnected=" + clientConnected);
            // Whenever no client exists, Error ends up as ClientNotConnected, even after
            // CouldNotConnectClient was reported above.
            this.Error = (clientConnected ? null : (Enum)ConnectionErrorType.ClientNotConnected);
            return clientConnected;
        }

        /// <summary>
        /// Raises OnClientDisconnected only when a socket was actually closed. Exceptions are
        /// logged and swallowed, and if Close throws, _udpClient keeps its old value.
        /// </summary>
        private void CloseClientConnection()
        {
            _logger.Debug("Try to close connection");
            try
            {
                if (this._udpClient != null)
                {
                    _logger.Debug("Close client.");
                    this._udpClient.Close();
                    this._udpClient = null;
                    _logger.Debug("Client closed.");
                    this.OnClientDisconnected();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_udpClient --> " + ex.Message, ex);
            }
        }

        #endregion


        #region EthernetListener methodes

        /// <summary>
        /// Stored only; StartListener always binds IPAddress.Any.
        /// </summary>
        public string ListenerAddress { get; set; }

        public int ListenerPort
        {
            get { return this._listenerPort; }
            set { this._listenerPort = value; }
        }

        /// <summary>
        /// The listener thread reads the listener-data copy for each datagram, so a change takes
        /// effect at the next datagram, even while the listener is running.
        /// </summary>
        public override Boolean SendBackConfirm
        {
            get { return this._sendBackConfirm; }
            set
            {
                this._sendBackConfirm = value;
                this._ethernetUdpListenerData.SendBackConfirm = this._sendBackConfirm;
                _logger.Debug("New value=" + this._sendBackConfirm);
            }
        }

        public override PridanexComponentConnectionListenerStateType ListenerState
        {
            get { return this._listenerState; }
            // Protected, so only this class and derived classes change the state; unchanged values
            // raise no notification.
            protected set
            {
                if (this._listenerState != value)
                {
                    this._listenerState = value;
                    this.OnListenerStateChanged();
                    _logger.Debug("New value=" + this._listenerState);
                }
            }
        }

        public override Boolean StartListener()
        {
            _logger.Debug("Try to start Listener.");
            return this.StartListener(this._listenerPort);
        }

        public override void StopListener()
        {
            _logger.Debug("Try to stop listener.");
            this.StopListenerThread();
            _logger.Debug("Done.");
        }

        /// <summary>
        /// When _listenerStarted is false, the || short-circuits, so _listenerThread is never
        /// dereferenced before the first start. The thread binds the socket itself. If binding
        /// fails (for example, the port is in use), the thread stops, IsRunning never becomes true,
        /// and after about a second of polling this method reports ListenerThreadCouldNotStarted
        /// and returns false.
        /// </summary>
        public Boolean StartListener(int port)
        {
            try
            {
                // A listener thread that ended on an error leaves _listenerStarted set, so it is
                // started anew.
                if (this._listenerStarted == false || this._listenerThread.IsAlive == false)
                {
                    _logger.Debug("Try to start listener.");
                    // Always binds all local addresses; the port argument overrides the stored
                    // ListenerPort only for the data object.
                    this._ethernetUdpListenerData.Address = IPAddress.Any;
                    this._ethernetUdpListenerData.Port = port;
                    this._ethernetUdpListenerData.SendBackConfirm = this.SendBackConfirm;

                    // A background thread, so it does not keep the process alive at shutdown.
                    this._listenerThread = new Thread(WaitForDataThreadMethode) { IsBackground = true };
                    this._listenerThread.Start(this._ethernetUdpListenerData);

                    int timeout = 0;
                    // Polls in 1 ms sleeps for at most 1000 rounds, so roughly one second or more
                    // given sleep granularity, until the listener reports running.
                    while ((!this._ethernetUdpListenerData.IsRunning) && (timeout < 1000))
                    {
                        //timeout needed because otherwise maybe the thread wasn't already ready to interupt
                        timeout++;
                        Thread.Sleep(1);
                    }
                    // If the listener never started running, everything is stopped and
                    // _listenerStarted stays false, so false is returned.
                    if (!this._ethernetUdpListenerData.IsRunning)
                    {
                        _logger.Warn("Listener-Thread could not started correctly. Close all connections.");
                        this.OnErrorOccurred(ConnectionErrorType.ListenerThreadCouldNotStarted);
                        this.StopListenerThread();
                    }
                    else
                    {
                        _logger.Debug("Listener Thread started.");
                        this._listenerStarted = true;
                    }
                }
                else
                {
                    _logger.Info("Listener already started.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                this._listenerStarted = false;
                this.OnErrorOccurred(ConnectionErrorType.ListenerThreadCouldNotStarted);
            }

            _logger.Debug("ListenerStarted=" + this._listenerStarted);
            return this._listenerStarted;
        }

        /// <summary>
        /// Runs on the listener thread and receives the listener data as its argument. It binds the
        /// socket through Start, then receives one datagram per round until IsRunning is cleared or
        /// a socket or I/O error ends the loop. Its finally always calls Stop, so the socket is
        /// closed and Stopped is raised however the loop ends.
        /// </summary>
        private void WaitForDataThreadMethode(Object listenerDataObject)
        {
            EthernetUdpListenerData listenerData = listenerDataObject as EthernetUdpListenerData;
            if (listenerData == null)
            {
                _logger.Warn("Wrong parameter type. EthernetUdpListenerData expected!");
                return;
            }

            try
            {
                _logger.Debug("Try to start UdpListenerServer.");
                listenerData.Start();
                _logger.Debug("Enter Running-Loop.");
                while (listenerData.IsRunning)
                {
                    try
                    {
                        _logger.Debug("Wait for data to read.");
                        List<byte> receivedBytes = new List<byte>();
                        // This call blocks until a datagram arrives, or until Stop closes the
                        // socket or the thread is interrupted. It fills senderEndPoint with the
                        // sender, which the reply below connects to.
                        IPEndPoint senderEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        byte[] receivedData = listenerData.UdpListenerServer.Receive(ref senderEndPoint); //blocking call

                        if (_logger.IsInfoEnabled)
                        {
                            _logger.Info("DATA_INPUT <-- " + Helper.GetByteArrayToString(receivedData));
                        }
                        this.OnDataReceived(receivedData);

                        if (listenerData.SendBackConfirm)
                        {
                            receivedBytes.AddRange(receivedData);

                            AskForConfirmBytesEventArgs e = new AskForConfirmBytesEventArgs(receivedBytes.ToArray());
                            // Subscribers fill e.ConfirmBytes; a null or empty value means no
                            // reply is sent for this datagram.
                            listenerData.OnAskForConfirmBytes(this, e);

                            if ((e.ConfirmBytes != null) && (e.ConfirmBytes.Length > 0))
                            {
                                // The first reply connects the listener socket to that sender.
                                // From then on the socket stays connected to that peer, so later
                                // replies go there and only its datagrams are received.
                                if (!listenerData.UdpListenerServer.Client.Connected)
                                {
                                    listenerData.UdpListenerServer.Connect(senderEndPoint);
                                }
                                listenerData.UdpListenerServer.Send(e.ConfirmBytes, e.ConfirmBytes.Length);
                                this.OnDataSended(e.ConfirmBytes);
                                if (_logger.IsInfoEnabled)
                                {
                                    _logger.Info("DATA-OUTPUT --> " + Helper.GetByteArrayToString(e.ConfirmBytes));
                                }
                            }

                            receivedBytes.RemoveRange(0, e.MessageBytes.Length);
                        }

                    }
                    catch (SocketException e)
                    {
                        // Any socket error ends the receive loop, whether expected or not; only
                        // the log level differs.
                        if (e.ErrorCode == 10004) //10004 is the interupt we want
                        {
                            _logger.Info(e.Message);
                        }
                        else
                        {
                            _logger.Error(e.Message, e);
                        }
                        break;
                    }
                    catch (System.IO.IOException e)
                    {
                        // An I/O error also ends the loop quietly, and the finally then stops the
                        // listener.
                        _logger.Info(e.Message);
                        break;
                    }
                }
                _logger.Debug("Exit Running-Loop.");
            }
            catch (ThreadAbortException tex)
            {
                // This catch handles the Abort from StopListenerThread; the runtime raises the
                // abort again when the catch ends, but the finally still runs first.
                _logger.Info(tex.Message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
            finally
            {
                _logger.Debug("Try to stop listener.");
                // If Start had failed, IsRunning is still false, so Stop only logs and returns
                // without raising Stopped.
                listenerData.Stop();
            }
            _logger.Debug("Thread finished.");
        }

        /// <summary>
        /// The order matters. Stop closes the socket first so that a blocked Receive fails, then
        /// Interrupt wakes a thread that is sleeping or waiting, Join gives it one second to
        /// finish, and only then is the thread aborted. _listenerStarted is cleared in every case.
        /// </summary>
        private void StopListenerThread()
        {
            _logger.Debug("Try to close listener");
            if (this._ethernetUdpListenerData != null && this._ethernetUdpListenerData.IsRunning)
            {
                this._ethernetUdpListenerData.Stop();
            }

            try
            {
                if (this._listenerThread != null && this._listenerThread.IsAlive)
                {
                    _logger.Debug("Try to interupt thread.");
                    this._listenerThread.Interrupt();
                    if (!this._listenerThread.Join(1000))
                    {
                        _logger.Debug("No reaction, now try to abort thread.");
                        this._listenerThread.Abort();
                    }
                    _logger.Debug("Thread aborted.");
                }
            }
            catch (ThreadAbortException taex)
            {
                _logger.Info("_listenerThread --> " + taex.Message);
            }

            this._listenerStarted = false;
            _logger.Debug("Listener closed!");
        }

        #endregion


        #region listener event handlers

        /// <summary>
        /// These handlers map listener-data events to ListenerState values. Started fires on the
        /// listener thread, and Stopped fires on whichever thread calls Stop, so
        /// OnListenerStateChanged may run off the caller's thread.
        /// </summary>
        private void EthernetUdpListenerDataStarted(Object sender, EventArgs e)
        {
            _logger.Debug("Listener started.");
            this.ListenerState = PridanexComponentConnectionListenerStateType.Started;
        }

        private void EthernetUdpListenerDataClientConnected(Object sender, EventArgs e)
        {
            _logger.Debug("Client connected.");
            this.ListenerState = PridanexComponentConnectionListenerStateType.ClientConnected;
        }

        private void EthernetUdpListenerDataClientDisconnected(Object sender, EventArgs e)
        {
            _logger.Debug("Client disconnected.");
            this.ListenerState = PridanexComponentConnectionListenerStateType.ClientDisconnected;
        }

        private void EthernetUdpListenerDataStopped(Object sender, EventArgs e)
        {
            _logger.Debug("Listener stopped.");
            this.ListenerState = PridanexComponentConnectionListenerStateType.Stopped;
        }

        #endregion


        #region nested class EthernetUdpListenerData

        /// <summary>
        /// Holds the listening socket, the running flag and the settings (Port, Address,
        /// SendBackConfirm) that the outer class writes before starting the thread and that the
        /// listener thread reads.
        /// </summary>
        private sealed class EthernetUdpListenerData : IDisposable
        {

            private IPEndPoint _udpListenerEndPoint;

            private UdpClient _client;
            /// <summary>
            /// Created anew by each Start and closed and set to null by Stop, so every restart
            /// binds a fresh socket.
            /// </summary>
            private UdpClient _udpListenerServer;


            public UdpClient UdpListenerServer
            {
                get { return this._udpListenerServer; }
            }

            /// <summary>
            /// Setting a non-null value raises ClientConnected, and setting null raises
            /// ClientDisconnected.
            /// </summary>
            private UdpClient Client
            {
                get
                {
                    return this._client;
                }
                set
                {
                    this._client = value;

                    if (this._client != null)
                    {
                        this.OnClientConnected();
                    }
                    else
                    {
                        this.OnClientDisconnected();
                    }
                }
            }

            /// <summary>
            /// Settable from outside but readable only inside this class, by Start when it builds
            /// the endpoint.
            /// </summary>
            public Int32 Port { private get; set; }

            public IPAddress Address { private get; set; }

            /// <summary>
            /// Becomes true only after the socket is bound; the outer polling loop and the receive
            /// loop both depend on this flag.
            /// </summary>
            public Boolean IsRunning { get; private set; }

            public Boolean SendBackConfirm { get; set; }


            #region Dispose

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~EthernetUdpListenerData()
            {
                _logger.Debug("Destructor called.");
                this.Dispose(false);
            }

            /// <summary>
            /// Stop closes and clears both sockets when the listener is running; the checks after
            /// it close anything still left when it was not.
            /// </summary>
            private void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    this.Stop();

                    if (this._client != null)
                    {
                        try
                        {
                            this._client.Close();
                        }
                        finally
                        {
                            this._client = null;
                        }
                    }

                    if (this._udpListenerServer != null)
                    {
                        try
                        {
                            this._udpListenerServer.Close();
                        }
                        finally
                        {
                            this._udpListenerServer = null;
                        }
                    }
                }
            }

            #endregion


            #region events

            // Use C# event keyword to point the event to event delegate. 
            public event EventHandler Started;
            public event EventHandler<AskForConfirmBytesEventArgs> AskForConfirmBytes;
            public event EventHandler ClientConnected;
            public event EventHandler ClientDisconnected;
            public event EventHandler Stopped;

            /// <summary>
            /// Called by the outer thread method; with no subscriber, the event args are returned
            /// unchanged.
            /// </summary>
            public void OnAskForConfirmBytes(Object source, AskForConfirmBytesEventArgs e)
            {
                if (this.AskForConfirmBytes != null)
                {
                    this.AskForConfirmBytes(source, e);
                }
            }

            private void OnClientConnected()
            {
                if (this.ClientConnected != null)
                {
                    this.ClientConnected(this, System.EventArgs.Empty);
                }
            }
            private void OnClientDisconnected()
            {
                if (this.ClientDisconnected != null)
                {
                    this.ClientDisconnected(this, System.EventArgs.Empty);
                }
            }

            #endregion events


            /// <summary>
            /// Returns early when the listener is not running. IsRunning is cleared before the
            /// sockets are closed, so the receive loop, woken by the failing Receive, does not loop
            /// again. Stopped is raised outside the lock.
            /// </summary>
            public void Stop()
            {
                if (this.IsRunning == false)
                {
                    _logger.Info("Listener isn't running.");
                    return;
                }

                lock (this._udpListenerServer)
                {
                    _logger.Debug("Try to stopp.");

                    this.IsRunning = false;

                    if (this.Client != null)
                    {
                        _logger.Debug("Try to close client.");
                        this.Client.Close();
                        this.Client = null;
                        _logger.Debug("Client closed and set to null.");
                    }

                    if (this._udpListenerServer != null)
                    {
                        _logger.Debug("Try to close server.");
                        this._udpListenerServer.Close();
                        this._udpListenerServer = null;
                        _logger.Debug("Server closed and set to null.");
                    }
                }

                if (this.Stopped != null)
                {
                    _logger.Debug("Fire Stopped-Event.");
                    this.Stopped(this, new EventArgs());
                }
            }

            /// <summary>
            /// Binds a new UdpClient to Address and Port; with port 0 the system picks a free port.
            /// If binding throws (for example, the port is already in use), IsRunning stays false,
            /// Started is not raised, and the exception reaches the thread method's catch.
            /// </summary>
            public void Start()
            {
                if (this.IsRunning)
                {
                    _logger.Info("Listener is already running.");
                    return;
                }

                _logger.Debug("Try to start Address=" + this.Address + ", Port=" + this.Port);
                _udpListenerEndPoint = new IPEndPoint(this.Address, this.Port);
                this._udpListenerServer = new UdpClient(_udpListenerEndPoint);
                _logger.Debug("Server started.");
                this.IsRunning = true;

                if (this.Started != null)
                {
                    _logger.Debug("Fire Started-Event.");
                    this.Started(this, new EventArgs());
                }
            }

        }

        #endregion

    }
}
