/*
 * Sends commands over TCP and receives data over TCP, on two separate sides of one instance. The
 * client side connects out, writes command bytes and, if WaitForConfirm is set, reads a reply of
 * fixed length and compares it with the expected confirm bytes. The listener side runs WaitForData
 * on a background thread that accepts one client at a time and raises DataReceived for each chunk
 * it reads. If SendBackConfirm is set, the listener can also write a reply. The nested
 * EthernetListenerData holds the listener socket, the current client and stream, and the running
 * flag, which the caller's thread and the listener thread share. Its events, wired in the
 * constructor, keep ListenerState in step with the listener thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using log4net;

namespace EvdeNo.Common
{
    /// <summary>
    /// Client fields and listener fields are separate, so one instance can connect out and listen
    /// at the same time.
    /// </summary>
    public sealed class EthernetConnection : PridanexComponentConnection, IDisposable
    {
        #region private members

        /// <summary>
        /// Size of the listener's receive buffer. Each Read on an accepted stream returns at most
        /// this many bytes, so a longer message is delivered as several DataReceived calls.
        /// </summary>
        private const int MAX_BYTES_TO_READ = 256;
        /// <summary>
        /// Logger named after the declaring type. The nested EthernetListenerData class uses it
        /// too.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created once per instance and reused across listener restarts, so the event
        /// subscriptions made in the constructor stay valid for every restart.
        /// </summary>
        private readonly EthernetListenerData _ethernetListenerData = new EthernetListenerData();
        /// <summary>
        /// Stream of the outgoing client connection. StartClient sets it, and CloseClientConnection
        /// and Dispose set it back to null.
        /// </summary>
        private Stream _byteStream;
        /// <summary>
        /// Set to true only after StartListener has seen the listener report IsRunning.
        /// StopListenerThread and a failed start set it back to false.
        /// </summary>
        private bool _listenerStarted;
        private PridanexComponentConnectionListenerStateType _listenerState;
        /// <summary>
        /// Thread that runs WaitForData. Each start attempt creates a new one.
        /// </summary>
        private Thread _listenerThread;
        private bool _sendBackConfirm;
        private TcpClient _tcpClient;

        #endregion

        #region constructors

        /// <summary>
        /// Standardconstructor. Set ListenerState to Undefined.
        /// </summary>
        public EthernetConnection()
        {
            // Routes the listener data's events to the ListenerState setter. These handlers run on
            // whichever thread raised the event: the listener thread, or the caller of
            // StopListener when Stop runs there.
            _ethernetListenerData.Started += EthernetListenerDataStarted;
            _ethernetListenerData.ClientConnected += EthernetListenerDataClientConnected;
            _ethernetListenerData.ClientDisconnected += EthernetListenerDataClientDisconnected;
            _ethernetListenerData.Stopped += EthernetListenerDataStopped;
            // WaitForData raises this event and then reads ConfirmBytes and MessageBytes back from
            // the same event args.
            _ethernetListenerData.AskForConfirmBytes += OnAskForConfirmBytes;

            // Defaults: the listener does not answer, and the client waits for a confirm after
            // each Send.
            SendBackConfirm = false;
            WaitForConfirm = true;
            // Assigned through the property, so OnListenerStateChanged fires only if the field's
            // initial value differs from Undefined.
            ListenerState = PridanexComponentConnectionListenerStateType.Undefined;
        }

        /// <summary>
        /// Use this constructor for connection with two clients. In this case is one client a server and the other one a client.
        /// </summary>
        /// <param name="connectToAddress">Client IP Address for connecting to a server.</param>
        /// <param name="connectToPort">Client Port for connecting to a server.</param>
        /// <param name="listenerAddress">Server IP Address where the server should listen to.</param>
        /// <param name="listenerPort">Server Port where the server should listen to.</param>
        public EthernetConnection(string connectToAddress, int connectToPort, string listenerAddress, int listenerPort)
            : this()
        {
            // Only stores the endpoints. Nothing connects or listens until StartClient or
            // StartListener is called.
            ConnectToAddress = connectToAddress;
            ConnectToPort = connectToPort;
            ListenerAddress = listenerAddress;
            ListenerPort = listenerPort;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases only the client-side stream and TcpClient. The listener thread is stopped
        /// separately through StopListener.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Init connection. Set Initializied=true.
        /// </summary>
        /// <returns>True if done. False if no success.</returns>
        public override bool Init()
        {
            // Does no other setup and returns true on every call.
            Initialized = true;
            return Initialized;
        }

        /// <summary>
        /// Passes false, so the finalizer leaves managed objects alone.
        /// </summary>
        ~EthernetConnection()
        {
            _logger.Debug("Destructor called.");
            Dispose(false);
        }

        /// <summary>
        /// The try/finally clears each field even when Dispose or Close throws, so a second call
        /// does not touch the same object again. The exception itself still propagates to the
        /// caller.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_byteStream != null)
                {
                    try
                    {
                        _byteStream.Dispose();
                    }
                    finally
                    {
                        _byteStream = null;
                    }
                }

                if (_tcpClient != null)
                {
                    try
                    {
                        _tcpClient.Close();
                    }
                    finally
                    {
                        _tcpClient = null;
                    }
                }
            }
        }

        #endregion

        #region client

        /// <summary>
        /// Clients IP Address
        /// </summary>
        public string ConnectToAddress { get; protected set; }

        /// <summary>
        /// Clients Port
        /// </summary>
        public int ConnectToPort { get; protected set; }

        /// <summary>
        /// Start client. Try to connect to ConnectToAddress with port ConnectToPort.
        /// </summary>
        /// <returns>true if client connected.</returns>
        public override bool StartClient()
        {
            // Uses the endpoint stored by the constructor. If StartClient cannot connect to it,
            // the catch in StartClient(string, int) reports CouldNotConnectClient and the method
            // returns false.
            return StartClient(ConnectToAddress, ConnectToPort);
        }

        /// <summary>
        /// Writes commandBytes to the client stream. If WaitForConfirm is set, it then reads
        /// exactly confirmBytes.Length bytes and compares them with confirmBytes. Returns true only
        /// if the write succeeded and, when waiting, every byte matched. Error is cleared first,
        /// and each failure raises OnErrorOccurred with its own type. An empty confirmBytes makes
        /// the read loop skip and the send succeed. A null confirmBytes while waiting throws inside
        /// the try, which closes the connection and reports CouldNotSendDataConnectionClosed.
        /// </summary>
        public override bool Send(byte[] commandBytes, byte[] confirmBytes)
        {
            Error = null;

            if (_tcpClient == null || !_tcpClient.Connected)
            {
                _logger.Warn("Client is not connected!");
                OnErrorOccurred(ConnectionErrorType.ClientNotConnected);
                return false;
            }

            if (commandBytes == null)
            {
                _logger.Warn("Parameter commandBytes was null.");
                OnErrorOccurred(ConnectionErrorType.ParameterDataWasNull);
                return false;
            }

            try
            {
                if (_logger.IsDebugEnabled)
                    _logger.Debug("Try to send commandBytes: " + Helper.GetByteArrayToString(commandBytes));
                // Unlike the check at the top of the method, this path also closes the client
                // connection before it reports the error.
                if (!_tcpClient.Connected)
                {
                    CloseClientConnection();
                    OnErrorOccurred(ConnectionErrorType.ClientNotConnected);
                    return false;
                }
                _byteStream.Write(commandBytes, 0, commandBytes.Length);
                OnDataSended(commandBytes);
                if (_logger.IsInfoEnabled)
                    _logger.Info("DATA-OUTPUT --> " + Helper.GetByteArrayToString(commandBytes));

                if (WaitForConfirm)
                {
                    // The buffer is exactly as long as the expected reply, so any bytes beyond
                    // confirmBytes.Length stay in the stream and are read by the next Send.
                    var resuponseBytes = new byte[confirmBytes.Length];

                    int totalByteBytesRead = 0;
                    int numberOfBytes = resuponseBytes.Length;
                    int offset = 0;
                    int numberOfBytesReceived;

                    // A read that waits longer than 2000 ms throws. If its inner SocketException
                    // carries code 10060, the catch reports TimeOutDuringWaitForConfirm. The
                    // timeout stays set on the stream for later reads.
                    _byteStream.ReadTimeout = 2000;
                    // Read may return fewer bytes than asked, so the loop keeps reading into the
                    // rest of the buffer. For example, with 4 confirm bytes and a first read of 3,
                    // offset becomes 3 and the next read asks for 1. A read of 0 means the peer
                    // closed the connection; it ends the loop and fails the send below.
                    while (totalByteBytesRead < numberOfBytes &&
                           (numberOfBytesReceived = _byteStream.Read(resuponseBytes, offset, numberOfBytes - offset)) != 0)
                    {
                        totalByteBytesRead += numberOfBytesReceived;
                        // The bytes are compared only after the buffer is full, never on a partial
                        // reply.
                        if (totalByteBytesRead >= numberOfBytes)
                        {
                            OnDataReceived(resuponseBytes);
                            if (_logger.IsInfoEnabled)
                                _logger.Info("DATA-INPUT <-- " + Helper.GetByteArrayToString(resuponseBytes));

                            var echoOk = true;
                            // Compares byte by byte and stops at the first mismatch. For example,
                            // confirm {0x06} with reply {0x15} fails at i = 0 and reports
                            // WrongEchoReceived. The connection stays open in that case.
                            for (var i = 0; echoOk && i < totalByteBytesRead; i++)
                            {
                                echoOk = resuponseBytes[i] == confirmBytes[i];
                            }
                            if (!echoOk)
                            {
                                _logger.Error("Wrong Echo received. Expected: " + Helper.GetByteArrayToString(confirmBytes) +
                                              " but received: " + Helper.GetByteArrayToString(resuponseBytes));
                                OnErrorOccurred(ConnectionErrorType.WrongEchoReceived);

                                return false;
                            }
                        }
                        else
                        {
                            offset = totalByteBytesRead;
                        }
                    }
                    // Reached when Read returned 0 before the buffer was full. For example, 2 of 4
                    // expected bytes followed by a close gives 2 < 4.
                    if (totalByteBytesRead < numberOfBytes)
                    {
                        _logger.Error("Connection closed before all confirm bytes were received.");
                        CloseClientConnection();
                        OnErrorOccurred(ConnectionErrorType.CouldNotSendDataConnectionClosed);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception closes the client connection, so the caller must call StartClient
                // again before the next Send.
                _logger.Error(e.Message, e);
                CloseClientConnection();
                var socketException = e.InnerException as SocketException;
                if (socketException != null && socketException.ErrorCode == 10060)
                {
                    OnErrorOccurred(ConnectionErrorType.TimeOutDuringWaitForConfirm);
                }
                else
                {
                    OnErrorOccurred(ConnectionErrorType.CouldNotSendDataConnectionClosed);
                }
                return false;
            }
            _logger.Debug("Done.");
            return true;
        }

        /// <summary>
        /// Closes the client connection and leaves Error unchanged.
        /// </summary>
        public override void StopClient()
        {
            CloseClientConnection();
        }


        /// <summary>
        /// Start client and connect to given address and port.
        /// </summary>
        /// <param name="address">IP Address of server</param>
        /// <param name="port">IP Port of server</param>
        /// <returns>true if connection is open.</returns>
        public bool StartClient(string address, int port)
        {
            try
            {
                // An existing connected client is reused. Otherwise a new TcpClient replaces the
                // current one and connects.
                if (_tcpClient == null || !_tcpClient.Connected)
                {
                    _logger.Debug("Try to connect to " + address + ":" + port);
                    _tcpClient = new TcpClient();
                    _tcpClient.Connect(address, port);
                    _byteStream = _tcpClient.GetStream();
                    _logger.Debug("Client connected.");
                }
                else
                {
                    _logger.Info("Client already connected.");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                OnErrorOccurred(ConnectionErrorType.CouldNotConnectClient);
            }

            // The result comes from the socket's actual state. After a caught connect failure the
            // new TcpClient is unconnected, so the method returns false and sets Error to
            // ClientNotConnected. On success Error is cleared.
            var clientConnected = _tcpClient != null && _tcpClient.Connected;
            _logger.Debug("ClientConnected=" + clientConnected);
            Error = clientConnected ? null : (Enum)ConnectionErrorType.ClientNotConnected;
            return clientConnected;
        }

        /// <summary>
        /// Close connection.
        /// </summary>
        private void CloseClientConnection()
        {
            // The stream and the client are closed in separate try blocks, so a failure closing
            // the stream still lets the client be closed. Errors are only logged, never raised.
            _logger.Debug("Try to close connection");

            try
            {
                if (_byteStream != null)
                {
                    _logger.Debug("Close stream.");
                    _byteStream.Close();
                    _byteStream = null;
                    _logger.Debug("Stream Closed.");
                }
            }
            catch (Exception e)
            {
                _logger.Error("_byteStream --> " + e.Message, e);
            }

            try
            {
                // The client is closed and released only while it still reports Connected.
                // Otherwise the reference stays until StartClient replaces it.
                if (_tcpClient != null && _tcpClient.Connected)
                {
                    _logger.Debug("Close client.");
                    _tcpClient.Close();
                    _tcpClient = null;
                    _logger.Debug("Client closed.");
                }
            }
            catch (Exception e)
            {
                _logger.Error("_tcpClient --> " + e.Message, e);
            }
        }

        #endregion

        #region listener

        /// <summary>
        /// Listener IP Address.
        /// </summary>
        public string ListenerAddress { get; protected set; }

        /// <summary>
        /// Listener IP Port.
        /// </summary>
        public int ListenerPort { get; protected set; }

        /// <summary>
        /// The setter also writes the value into the listener data. WaitForData checks that copy
        /// for each chunk, so a change takes effect from the next chunk even while a client is
        /// connected.
        /// </summary>
        public override bool SendBackConfirm
        {
            get { return _sendBackConfirm; }
            set
            {
                _sendBackConfirm = value;
                _ethernetListenerData.SendBackConfirm = _sendBackConfirm;
            }
        }


        /// <summary>
        /// Raises OnListenerStateChanged only when the value actually changes. The event handlers
        /// call the setter from the listener thread.
        /// </summary>
        public override PridanexComponentConnectionListenerStateType ListenerState
        {
            get { return _listenerState; }
            protected set
            {
                if (_listenerState != value)
                {
                    _listenerState = value;
                    OnListenerStateChanged();
                }
            }
        }

        /// <summary>
        /// Start listener. Connect to given address ListenerAddress with port ListenerPort.
        /// </summary>
        /// <returns>true if listener successfully started.</returns>
        public override bool StartListener()
        {
            // Uses the listener endpoint stored by the constructor.
            return StartListener(ListenerAddress, ListenerPort);
        }

        /// <summary>
        /// Stopping an idle listener only logs and clears _listenerStarted.
        /// </summary>
        public override void StopListener()
        {
            _logger.Debug("Try to stop listener.");
            StopListenerThread();
            _logger.Debug("Done.");
        }

        /// <summary>
        /// Connect to given address and port. for receiving commands.
        /// </summary>
        /// <param name="address">IP Address where the clients should connect to.</param>
        /// <param name="port">IP Port where the clients should connect to.</param>
        /// <returns></returns>
        public bool StartListener(string address, int port)
        {
            try
            {
                // A listener thread that ended on an error leaves _listenerStarted set, so it is
                // started anew.
                if (!_listenerStarted || !_listenerThread.IsAlive)
                {
                    _logger.Debug("Try to start listener.");

                    // An unparsable or null address throws here. The catch below reports
                    // ListenerThreadCouldNotStarted and the method returns false.
                    _ethernetListenerData.Address = IPAddress.Parse(address);
                    _ethernetListenerData.Port = port;
                    _ethernetListenerData.SendBackConfirm = SendBackConfirm;
                    // A background thread does not keep the process alive.
                    _listenerThread = new Thread(WaitForData);
                    _listenerThread.IsBackground = true;
                    // The field instance itself is passed as the thread argument, so WaitForData
                    // and this class work on the same listener data.
                    _listenerThread.Start(_ethernetListenerData);
                    // Polls up to 1000 times with 1 ms sleeps, so it gives the thread at least
                    // about a second. If binding fails, Start throws inside WaitForData and
                    // IsRunning stays false, so this check reports the failure.
                    var nr = 0;
                    while (!_ethernetListenerData.IsRunning && nr < 1000)
                    {
                        nr++;
                        Thread.Sleep(1);
                    }
                    if (!_ethernetListenerData.IsRunning)
                    {
                        _logger.Warn("Listener-Thread could not started correctly. Close all connections.");
                        OnErrorOccurred(ConnectionErrorType.ListenerThreadCouldNotStarted);
                        // Cleans up a thread that did not reach the running state and clears
                        // _listenerStarted.
                        StopListenerThread();
                    }
                    else
                    {
                        _logger.Debug("Listener Thread started.");
                        _listenerStarted = true;
                    }
                }
                else
                {
                    _logger.Info("Listener already started.");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                _listenerStarted = false;
                OnErrorOccurred(ConnectionErrorType.ListenerThreadCouldNotStarted);
            }
            _logger.Debug("ListenerStarted=" + _listenerStarted);
            return _listenerStarted;
        }

        /// <summary>
        /// Thread body of the listener. It starts the listener, then loops: accept a client, read
        /// chunks until the peer closes, and close the stream and the client. It then accepts the
        /// next client while IsRunning is true. When the loop ends for any reason, the finally
        /// block calls Stop.
        /// </summary>
        private void WaitForData(object listenerDataObject)
        {
            var listenerData = listenerDataObject as EthernetListenerData;
            if (listenerData == null)
            {
                _logger.Warn("Wrong parameter type. EthernetListenerData expected!");
                return;
            }
            try
            {
                _logger.Debug("Try to start TcpListenerServer.");
                // Start sets IsRunning, which StartListener is polling. If Start throws, the outer
                // catch logs the error and Stop in the finally block only logs, because IsRunning
                // is still false.
                listenerData.Start();

                var buffer = new byte[MAX_BYTES_TO_READ];

                _logger.Debug("Enter Running-Loop.");
                while (listenerData.IsRunning)
                {
                    try
                    {
                        _logger.Debug("Wait for client.");
                        // Blocks until a client connects. Stop from another thread stops the
                        // server, and the resulting exception is handled below. Setting Client
                        // raises ClientConnected, which moves ListenerState to ClientConnected.
                        listenerData.Client = listenerData.TcpListenerServer.AcceptTcpClient();

                        _logger.Debug("Get stream.");
                        listenerData.Stream = listenerData.Client.GetStream();

                        _logger.Debug("Wait for data to read.");

                        var bytesRead = 0;
                        // Kept for the current client only. It holds received bytes that the
                        // confirm handler has not consumed yet.
                        var readBuffer = new List<byte>();

                        while ((bytesRead = listenerData.Stream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            _logger.Debug("count=" + bytesRead);

                            // Copies only the bytesRead bytes of this read; beyond index bytesRead the buffer
                            // still holds bytes from earlier reads.
                            var msg = new byte[bytesRead];
                            for (var j = 0; j < bytesRead; j++)
                            {
                                msg[j] = buffer[j];
                            }

                            // DataReceived fires for every chunk, whether or not SendBackConfirm
                            // is set.
                            OnDataReceived(msg);
                            if (_logger.IsInfoEnabled)
                                _logger.Info("DATA-INPUT <-- " + Helper.GetByteArrayToString(msg));

                            if (_logger.IsDebugEnabled) _logger.Debug("msg=" + Helper.GetByteArrayToString(msg));

                            if (listenerData.SendBackConfirm)
                            {
                                // The handler always sees every unconsumed byte, not just the
                                // latest chunk, so a message split over two reads can be
                                // recognised once its second part arrives.
                                readBuffer.AddRange(msg);

                                var askForConfirmBytesEventArgs = new AskForConfirmBytesEventArgs(readBuffer.ToArray());

                                listenerData.OnAskForConfirmBytes(this, askForConfirmBytesEventArgs);

                                if (askForConfirmBytesEventArgs.ConfirmBytes != null &&
                                    askForConfirmBytesEventArgs.ConfirmBytes.Length > 0)
                                {
                                    // A reply is written only when the handler supplied at least
                                    // one confirm byte.
                                    listenerData.Stream.Write(askForConfirmBytesEventArgs.ConfirmBytes, 0, askForConfirmBytesEventArgs.ConfirmBytes.Length);
                                    OnDataSended(askForConfirmBytesEventArgs.ConfirmBytes);
                                    if (_logger.IsInfoEnabled)
                                        _logger.Info("DATA-OUTPUT --> " + Helper.GetByteArrayToString(askForConfirmBytesEventArgs.ConfirmBytes));
                                }

                                // The length of MessageBytes decides how many leading bytes are
                                // dropped. Any remaining bytes stay and are placed before the next
                                // chunk.
                                readBuffer.RemoveRange(0, askForConfirmBytesEventArgs.MessageBytes.Length);
                            }
                        }

                        // Read returned 0, so the peer closed the connection. Setting Client to
                        // null raises ClientDisconnected.
                        listenerData.Client = null;
                    }
                    catch (SocketException socketException)
                    {
                        // Code 10004 is logged at info level and other codes as errors. In both
                        // cases the loop continues and checks IsRunning again.
                        if (socketException.ErrorCode == 10004)
                        {
                            _logger.Info(socketException.Message);
                        }
                        else
                        {
                            _logger.Error(socketException.Message, socketException);
                        }
                    }
                    catch (System.IO.IOException ioException)
                    {
                        _logger.Info(ioException.Message);
                    }

                    // Runs after each client, whether its reads ended normally or by an exception.
                    if (listenerData.Stream != null)
                    {
                        _logger.Debug("Try to close stream.");
                        listenerData.Stream.Close();
                        _logger.Debug("Stream closed.");
                    }
                    // Client is still set here only when an exception stopped the reads. After a
                    // normal end it is already null.
                    if (listenerData.Client != null)
                    {
                        _logger.Debug("Try to close client.");
                        listenerData.Client.Close();
                        listenerData.Client = null;
                        _logger.Debug("Client closed.");
                    }
                }
                _logger.Debug("Exit Running-Loop.");
            }

            catch (ThreadAbortException threadAbortException)
            {
                // Raised by the Abort in StopListenerThread. The finally block still runs, so Stop
                // is called.
                _logger.Info(threadAbortException.Message);
            }
            catch (Exception exception)
            {
                _logger.Error(exception.Message, exception);
            }
            finally
            {
                _logger.Debug("Try to stop listener.");
                // When the listener has already stopped, Stop only logs.
                listenerData.Stop();
            }
            _logger.Debug("Thread finished.");
        }

        /// <summary>
        /// Stops the listener data first, which closes the server, client and stream and ends
        /// blocking Accept and Read calls. It then interrupts the thread, waits up to 1000 ms, and
        /// aborts it if it is still alive. _listenerStarted is cleared in every case.
        /// </summary>
        private void StopListenerThread()
        {
            _logger.Debug("Try to close listener");

            if (_ethernetListenerData != null && _ethernetListenerData.IsRunning)
            {
                _ethernetListenerData.Stop();
            }

            try
            {
                if (_listenerThread != null && _listenerThread.IsAlive)
                {
                    _logger.Debug("Try to interupt thread.");
                    // Interrupt only reaches a thread that is waiting, sleeping or joining.
                    // Blocking socket calls are ended by the Stop above instead.
                    _listenerThread.Interrupt();
                    if (!_listenerThread.Join(1000))
                    {
                        _logger.Debug("No reaction, now try to abort thread.");
                        _listenerThread.Abort();
                    }
                    _logger.Debug("Thread aborted.");
                }
            }
            catch (ThreadAbortException exception)
            {
                _logger.Info("_listenerThread --> " + exception.Message);
            }

            _listenerStarted = false;

            _logger.Debug("Listener closed!");
        }

        #endregion

        #region EthernetListenerData Events

        /// <summary>
        /// Runs on the listener thread from Start and moves ListenerState to Started.
        /// </summary>
        private void EthernetListenerDataStarted(object sender, EventArgs e)
        {
            _logger.Debug("Listener started.");
            ListenerState = PridanexComponentConnectionListenerStateType.Started;
        }

        /// <summary>
        /// Runs whenever Client is set to a non-null value.
        /// </summary>
        private void EthernetListenerDataClientConnected(object sender, EventArgs e)
        {
            _logger.Debug("Client connected.");
            ListenerState = PridanexComponentConnectionListenerStateType.ClientConnected;
        }

        /// <summary>
        /// Runs when Client is set to null, both after a peer closes and during Stop.
        /// </summary>
        private void EthernetListenerDataClientDisconnected(object sender, EventArgs e)
        {
            _logger.Debug("Client disconnected.");
            ListenerState = PridanexComponentConnectionListenerStateType.ClientDisconnected;
        }

        /// <summary>
        /// Runs at the end of Stop, on whichever thread called it.
        /// </summary>
        private void EthernetListenerDataStopped(object sender, EventArgs e)
        {
            _logger.Debug("Listener stopped.");
            ListenerState = PridanexComponentConnectionListenerStateType.Stopped;
        }

        #endregion

        /// <summary>
        /// Bundles the listener endpoint, TcpListener, current client and stream, and the running
        /// flag. The caller's thread and the listener thread both read and change it.
        /// </summary>
        private class EthernetListenerData
        {
            private TcpClient _client;

            public TcpListener TcpListenerServer { get; private set; }

            /// <summary>
            /// Setting a non-null client raises ClientConnected, and setting null raises
            /// ClientDisconnected, even when Client was already null.
            /// </summary>
            public TcpClient Client
            {
                get { return _client; }
                set
                {
                    _client = value;
                    if (_client != null)
                        OnClientConnected();
                    else
                        OnClientDisconnected();
                }
            }

            public NetworkStream Stream { get; set; }

            /// <summary>
            /// Only Start reads Port and Address.
            /// </summary>
            public int Port { private get; set; }
            public IPAddress Address { private get; set; }

            /// <summary>
            /// True from a successful Start until Stop. The loop in WaitForData and the polling in
            /// StartListener both read it.
            /// </summary>
            public bool IsRunning { get; private set; }

            public bool SendBackConfirm { get; set; }

            #region Event Started

            public event EventHandler Started;

            #endregion

            #region Event AskForConfirmBytes

            public event EventHandler<AskForConfirmBytesEventArgs> AskForConfirmBytes;

            /// <summary>
            /// Public so WaitForData can raise it with the connection itself as the source.
            /// </summary>
            public virtual void OnAskForConfirmBytes(object source, AskForConfirmBytesEventArgs e)
            {
                if (AskForConfirmBytes != null) AskForConfirmBytes(source, e);
            }

            #endregion

            #region Event ClientConnected

            public event EventHandler ClientConnected;

            protected virtual void OnClientConnected()
            {
                if (ClientConnected != null)
                    ClientConnected(this, EventArgs.Empty);
            }

            #endregion

            #region Event ClientDisconnected

            public event EventHandler ClientDisconnected;

            protected virtual void OnClientDisconnected()
            {
                if (ClientDisconnected != null)
                    ClientDisconnected(this, EventArgs.Empty);
            }

            #endregion

            #region Event Stopped

            public event EventHandler Stopped;

            #endregion

            /// <summary>
            /// Sets IsRunning to false first, so the loop in WaitForData exits once its blocking
            /// call returns. It then closes the stream, the client (raising ClientDisconnected) and
            /// the server, and releases each one. Stopped is raised after the lock is released.
            /// </summary>
            public void Stop()
            {
                if (!IsRunning)
                {
                    _logger.Info("Listener isn't running.");
                    return;
                }

                lock (TcpListenerServer)
                {
                    _logger.Debug("Try to stopp.");
                    IsRunning = false;
                    if (Stream != null)
                    {
                        _logger.Debug("Try to close stream.");
                        Stream.Close();
                        Stream = null;
                        _logger.Debug("Stream closed and set to null.");
                    }
                    if (Client != null)
                    {
                        _logger.Debug("Try to close client.");
                        Client.Close();
                        Client = null;
                        _logger.Debug("Client closed and set to null.");
                    }
                    if (TcpListenerServer != null)
                    {
                        _logger.Debug("Try to stop server.");
                        TcpListenerServer.Stop();
                        TcpListenerServer = null;
                        _logger.Debug("Server stopped and set to null.");
                    }
                }
                if (Stopped != null)
                {
                    _logger.Debug("Fire Stopped-Event.");
                    Stopped(this, new EventArgs());
                }
            }

            /// <summary>
            /// IsRunning becomes true only after TcpListener.Start succeeds, so a failed bind
            /// leaves it false. Started is raised on the calling thread, which is the listener
            /// thread when called from WaitForData.
            /// </summary>
            public void Start()
            {
                if (IsRunning)
                {
                    _logger.Info("Listener is already running.");
                    return;
                }
                _logger.Debug("Try to start Address=" + Address + ", Port=" + Port);
                TcpListenerServer = new TcpListener(Address, Port);
                TcpListenerServer.Start();
                _logger.Debug("Server started.");
                IsRunning = true;

                if (Started != null)
                {
                    _logger.Debug("Fire Started-Event.");
                    Started(this, new EventArgs());
                }
            }
        }
    }
}
