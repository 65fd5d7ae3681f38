/*
 * Runs one TCP link over IPv4 that can dial out to a server, accept a single client as a listener,
 * or do both, and raises connection events for every byte block sent or received. Received chunks
 * first pass through a confirm filter that strips awaited confirm sequences into a shared list and
 * raises ConfirmDataReceived. The rest is then offered to AskForConfirmBytes handlers, which can
 * split off message bytes and name reply bytes to send back. With WaitForConfirm set, Send hands
 * the command to a worker thread and polls until a ConfirmDataObject sees its sequence in that
 * shared list or about twenty seconds pass. The client and listener receive callbacks share the
 * confirm buffers under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// One instance keeps the outgoing client socket and the listener sockets side by side, and
    /// both receive paths feed the same confirm lists.
    /// </summary>
    public sealed class EthernetConnectionAsynchron : PridanexComponentConnection, IDisposable
    {
        /// <summary>
        /// Ties one pending command to the exact confirm array it waits for, and watches the
        /// connection's shared list of found confirm sequences.
        /// </summary>
        private class ConfirmDataObject : IDisposable
        {
            private readonly byte[] _commandBytes;
            private readonly byte[] _confirmBytes;
            private readonly List<byte[]> _confirmedByteList = new List<byte[]>();
            private EthernetConnectionAsynchron _connection;

            public ConfirmDataObject(EthernetConnectionAsynchron connection, byte[] commandBytes, byte[] confirmBytes, List<byte[]> confirmedByteList)
            {
                _connection = connection;
                _commandBytes = commandBytes;
                _confirmBytes = confirmBytes;
                // The list is kept by reference, so in use it is the connection's own
                // _listOfAllConfirmedBytes and removals here are seen there.
                _confirmedByteList = confirmedByteList;
            }

            public byte[] CommandBytes
            {
                get { return _commandBytes; }
            }

            /// <summary>
            /// Set on the receive callback's thread and polled by Send's waiting loop.
            /// </summary>
            public bool ConfirmBytesReached { get; private set; }

            public EthernetConnectionAsynchron Connection
            {
                get { return _connection; }
            }

            /// <summary>
            /// After this, Connection is null, so WaitForConfirmData skips the object and neither
            /// subscribes nor sends.
            /// </summary>
            public void Dispose()
            {
                _connection = null;
            }

            /// <summary>
            /// The event data is only checked for null; the match is made against the shared list,
            /// not against e.Data.
            /// </summary>
            public void ConfirmDataReceived(object source, DataTransmissionEventArgs e)
            {
                if (e == null || e.Data == null)
                {
                    _logger.Warn("Parameter e or e.Data was null!");
                    return;
                }
                // Contains on byte arrays compares references, so only the very array given to
                // Send matches, not another array with equal contents. Removing it claims the
                // entry so it is not reported again.
                if (_confirmedByteList.Contains(_confirmBytes))
                {
                    ConfirmBytesReached = true;
                    _confirmedByteList.Remove(_confirmBytes);
                }
            }
        }

        #region Constans

        private const int MAX_TIMEOUT_TO_WAIT_FOR_CONFIRM = 20000;
        private const int ERROR_CONNECTION_RESET = 10054;

        #endregion

        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Socket _clientSocket;
        private Socket _clientSocketConnectedToListener;
        /// <summary>
        /// Receive buffer of the outgoing client; one callback delivers at most 1024 bytes, so
        /// longer messages arrive in several chunks.
        /// </summary>
        private readonly byte[] _byteData = new byte[1024];
        private PridanexComponentConnectionListenerStateType _listenerState;
        /// <summary>
        /// Received bytes held back while they end in a partial confirm sequence; the list also
        /// serves as the lock for the confirm lists.
        /// </summary>
        private readonly List<byte> _inputMessageBuffer = new List<byte>();
        /// <summary>
        /// Confirm sequences found in the input and not yet claimed by a waiting ConfirmDataObject.
        /// </summary>
        private readonly List<byte[]> _listOfAllConfirmedBytes = new List<byte[]>();
        private Socket _serverSocket;
        /// <summary>
        /// Confirm sequences that a running Send is still waiting for; the receive path searches
        /// the input only for these.
        /// </summary>
        private readonly List<byte[]> _waitForConfirmBytes = new List<byte[]>();
        /// <summary>
        /// Receive buffer of the accepted listener client, separate from _byteData, so the two
        /// paths never overwrite each other's bytes.
        /// </summary>
        private readonly byte[] _byteDataForListener = new byte[1024];
        /// <summary>
        /// Bytes not yet taken by AskForConfirmBytes handlers; it carries leftovers across receive
        /// callbacks.
        /// </summary>
        private readonly List<byte> _inputBuffer = new List<byte>();

        #endregion

        #region Constructor

        /// <summary>
        /// Confirm handling is off by default; changing ListenerState from its start value raises
        /// the state event.
        /// </summary>
        public EthernetConnectionAsynchron()
        {
            SendBackConfirm = false;
            WaitForConfirm = false;
            ListenerState = PridanexComponentConnectionListenerStateType.Undefined;
        }

        #endregion

        #region Propertyies

        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }

        public string ListenerAddress { get; set; }
        public int ListenerPort { get; set; }

        #endregion

        #region StartClient-Section

        /// <summary>
        /// Uses the ServerAddress and ServerPort properties, which must be set before this call.
        /// </summary>
        public override bool StartClient()
        {
            return StartClient(ServerAddress, ServerPort);
        }

        public override void StopClient()
        {
            StopClient(false);
        }

        /// <summary>
        /// Returns true only when the bytes were all sent or, in confirm mode, the confirm arrived
        /// in time; failures are reported through OnErrorOccurred and the Error property.
        /// </summary>
        public override bool Send(byte[] commandBytes, byte[] confirmBytes)
        {
            Error = null;
            try
            {
                // The outgoing client wins when both sockets exist, so a listener client only gets
                // data while no client socket is set.
                var usedSocket = _clientSocket ?? _clientSocketConnectedToListener;
                if (usedSocket == null)
                {
                    OnErrorOccurred(ConnectionErrorType.ClientNotConnected);
                    return false;
                }
                // Confirm mode needs both the WaitForConfirm flag and a non-empty confirm array;
                // otherwise the plain send below is used.
                if (WaitForConfirm && confirmBytes != null && confirmBytes.Length > 0)
                {
                    // The same array instance is later matched by reference in ConfirmDataObject,
                    // so it must not be replaced by an equal copy. The receive callbacks read the
                    // list under the same lock.
                    lock (_inputMessageBuffer)
                        _waitForConfirmBytes.Add(confirmBytes);
                    // The sequence is registered before the worker starts, so a very fast reply is
                    // already recognised by the receive path.
                    var commandObject = new ConfirmDataObject(this, commandBytes, confirmBytes, _listOfAllConfirmedBytes);
                    var sendThread = new Thread(WaitForConfirmData) { IsBackground = true };
                    sendThread.Start(commandObject);
                    // 400 checks of 50 ms each give roughly 20 seconds before the wait gives up.
                    var retry = 400;
                    while (!commandObject.ConfirmBytesReached && retry-- > 0)
                    {
                        Thread.Sleep(50);
                    }
                    // The worker normally ends right after sending; if it still runs without a
                    // confirm, the connection is stopped, it gets one more second, then it is
                    // aborted.
                    if (!commandObject.ConfirmBytesReached && sendThread.IsAlive)
                    {
                        commandObject.Connection.StopClient(false);
                        sendThread.Join(1000);
                        if (sendThread.IsAlive)
                        {
                            sendThread.Abort();
                        }
                    }
                    // After a timeout the loop condition left retry at -1, so this is true; on a
                    // confirm found in time retry is still positive.
                    if (retry <= 0)
                    {
                        OnErrorOccurred(ConnectionErrorType.TimeOutDuringWaitForConfirm);
                    }
                    lock (_inputMessageBuffer)
                        _waitForConfirmBytes.Remove(confirmBytes);

                    return (retry > 0);
                }
                // Plain send path, also reached by the worker thread, which calls Send with no
                // confirm bytes.
                var bytesSend = usedSocket.Send(commandBytes, 0, commandBytes.Length, SocketFlags.None);
                OnDataSended(commandBytes);
                if (_logger.IsInfoEnabled)
                    _logger.Info("DATA-OUTPUT --> " + Helper.GetByteArrayToString(commandBytes));
                // Socket.Send on a blocking socket may return fewer bytes than asked; that case
                // counts as an error.
                if (bytesSend != commandBytes.Length)
                {
                    _logger.Error("Not all bytes could send! count=" + bytesSend + " but should be commandBytes.Length=" +
                                  commandBytes.Length);
                    OnErrorOccurred(ConnectionErrorType.CouldNotSendAllData);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                OnErrorOccurred(ConnectionErrorType.ExceptionDuringSend);
                return false;
            }
        }

        /// <summary>
        /// The address must parse as an IPv4 address, since the socket is created for InterNetwork.
        /// </summary>
        public bool StartClient(string address, int port)
        {
            try
            {
                _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                var ip = IPAddress.Parse(address);
                var ipEndPoint = new IPEndPoint(ip, port);
                // Connect blocks until the TCP link is up; only receiving is asynchronous.
                _clientSocket.Connect(ipEndPoint);
                // Receiving is armed once here; each callback re-arms it for the next chunk.
                _clientSocket.BeginReceive(_byteData, 0, _byteData.Length, SocketFlags.None, OnReceiveDataForClient, null);
                OnClientConnected();
                Error = null;
                return true;
            }
            catch (Exception ex)
            {
                // The raised error names the failed connect, while the Error property is left at
                // ClientNotConnected.
                OnErrorOccurred(ConnectionErrorType.CouldNotConnectClient);
                _logger.Error(ex.Message, ex);
                Error = ConnectionErrorType.ClientNotConnected;
                return false;
            }
        }

        /// <summary>
        /// A hard stop closes the socket; otherwise Disconnect(false) ends the link and the socket
        /// cannot be reused for another connect.
        /// </summary>
        public void StopClient(bool hardStop)
        {
            if (_clientSocket != null && _clientSocket.Connected)
            {
                if (hardStop)
                {
                    _clientSocket.Close();
                }
                else
                {
                    _clientSocket.Disconnect(false);
                }
            }
            // Raised even when no client was connected.
            OnClientDisconnected();
        }

        /// <summary>
        /// Worker body for confirm mode: it subscribes the watcher first, so no confirm raised
        /// after the send is missed, then sends the command once and ends.
        /// </summary>
        private void WaitForConfirmData(object threadDataObject)
        {
            var commandObject = threadDataObject as ConfirmDataObject;
            if (commandObject == null)
            {
                _logger.Debug("Wrong Parameter!");
                return;
            }
            if (commandObject.Connection != null)
            {
                commandObject.Connection.ConfirmDataReceived += commandObject.ConfirmDataReceived;
                // Passing null for the confirm bytes takes Send's plain path and avoids starting
                // another worker.
                if (!commandObject.Connection.Send(commandObject.CommandBytes, null))
                {
                    commandObject.Connection.ConfirmDataReceived -= commandObject.ConfirmDataReceived;
                }
            }
        }

        /// <summary>
        /// Strips awaited confirm sequences from a chunk and returns the rest, or null while a
        /// sequence may still be incomplete.
        /// </summary>
        private byte[] HandleConfirmMessage(byte[] messageBytes)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug("messageBytes=" + Helper.GetByteArrayToString(messageBytes));
            messageBytes = SeperateConfirmBytesFromMessage(messageBytes);
            if (_logger.IsDebugEnabled)
                _logger.Debug("After seperation: messageBytes=" + Helper.GetByteArrayToString(messageBytes));
            var confirmedBytes = new List<byte>();
            // All unclaimed sequences are joined into one array; entries stay in the list until a
            // ConfirmDataObject removes them, so later chunks raise the event again for them.
            foreach (var confirmSequence in _listOfAllConfirmedBytes)
            {
                confirmedBytes.AddRange(confirmSequence);
            }
            if (confirmedBytes.Count > 0)
            {
                if (_logger.IsDebugEnabled)
                    _logger.Debug("confirmedBytes=" + Helper.GetByteArrayToString(confirmedBytes.ToArray()));
                OnConfirmDataReceived(confirmedBytes.ToArray());
            }
            return messageBytes;
        }

        private void OnReceiveDataForClient(IAsyncResult ar)
        {
            try
            {
                // The receive result is read from _clientSocket, so the field must still hold the
                // socket this receive was started on.
                var count = _clientSocket.EndReceive(ar);
                // Zero bytes means the peer closed its side, so receiving is not re-armed and the
                // disconnect is reported as for a reset.
                if (count == 0)
                {
                    OnClientDisconnected();
                    return;
                }
                // Only the first count bytes of the shared buffer belong to this chunk.
                var messageBytes = new byte[count];
                for (var i = 0; i < count; i++)
                {
                    messageBytes[i] = _byteData[i];
                }
                if (_logger.IsInfoEnabled && messageBytes.Length > 0)
                    _logger.Info("DATA-INPUT <-- " + Helper.GetByteArrayToString(messageBytes));
                // Can come back null when the chunk ends inside a confirm sequence; the bytes stay
                // buffered for the next chunk.
                messageBytes = HandleConfirmMessage(messageBytes);
                if (messageBytes != null && messageBytes.Length > 0)
                {
                    // On this path the handlers are asked for reply bytes whether or not
                    // SendBackConfirm is set.
                    messageBytes = HandleSendBackConfirmBytes(messageBytes);
                    OnDataReceived(messageBytes);
                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug(Helper.GetByteArrayToString(messageBytes));
                    }
                }
                // Re-arming after processing keeps chunks in order, since only one receive is
                // pending at a time.
                _clientSocket.BeginReceive(_byteData, 0, _byteData.Length, SocketFlags.None, OnReceiveDataForClient, null);
            }
            catch (SocketException ex)
            {
                // Only a connection reset counts as a disconnect; other socket errors are logged
                // and receiving stops.
                if (ex.ErrorCode == ERROR_CONNECTION_RESET)
                {
                    OnClientDisconnected();
                }
                else
                {
                    _logger.Error(ex.Message, ex);
                }
            }
            catch (ObjectDisposedException ode)
            {
                // Thrown when the socket is closed or disposed while a receive is pending;
                // receiving ends without an error event.
                _logger.Info("Probably closed the server connection. exception=" + ode.Message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Appends the chunk to _inputMessageBuffer and removes the first occurrence of each
        /// awaited sequence. For an awaited {0x06} and buffer {0x01,0x06,0x02}: 0x01 is kept, 0x06
        /// completes the sequence, which goes to _listOfAllConfirmedBytes, 0x02 is copied after it
        /// and {0x01,0x02} is returned.
        /// </summary>
        private byte[] SeperateConfirmBytesFromMessage(IEnumerable<byte> message)
        {
            var returnValue = new List<byte>();
            // The lock keeps the client and listener receive callbacks from interleaving on the
            // shared buffer, and Send from changing the awaited sequences during the search.
            lock (_inputMessageBuffer)
            {
                _inputMessageBuffer.AddRange(message);
                var cancelRead = false;
                // Each awaited sequence runs over the buffer left by the previous one.
                foreach (var confirmSequence in _waitForConfirmBytes)
                {
                    var count = 0;
                    //find every confirm byte in the _inputMessageBuffer
                    for (var i = 0; i < _inputMessageBuffer.Count; i++)
                    {
                        // count is how many leading bytes of the sequence have matched up to index
                        // i.
                        if (confirmSequence.Length > count && _inputMessageBuffer[i] == confirmSequence[count])
                        {
                            count++;
                        }
                        else
                        {
                            // On a mismatch the count matched bytes plus the current byte, that is
                            // buffer[i-count] through buffer[i], go to the output and matching
                            // starts over at the next byte.
                            while (count >= 0)
                            {
                                returnValue.Add(_inputMessageBuffer[i - count--]);
                            }
                            count = 0;
                        }

                        // Full match: the sequence is dropped from the output and everything after
                        // it is kept.
                        if (count >= confirmSequence.Length)
                        {
                            //confim bytes in buffer found copy to _listOfAllConfirmedBytes
                            _listOfAllConfirmedBytes.Add(confirmSequence);
                            //bytes left ==> add to returnValue
                            for (var j = i + 1; j < _inputMessageBuffer.Count; j++)
                            {
                                returnValue.Add(_inputMessageBuffer[j]);
                            }
                            break;
                        }
                    }
                    // A partial match left at the buffer's end, for example {0x10} of an awaited
                    // {0x10,0x11}, keeps the buffer unchanged so the next chunk can complete it.
                    if (count > 0 && count < confirmSequence.Length)
                    {
                        cancelRead = true;
                    }
                    else
                    {
                        //clear _inputMessageBuffer
                        _inputMessageBuffer.Clear();
                        //add return value to _inputMessageBuffer
                        _inputMessageBuffer.AddRange(returnValue);
                        //clear return value
                        returnValue.Clear();
                    }
                }
                // Returning null holds back every buffered byte, not only the partial sequence,
                // until a later chunk settles it.
                if (cancelRead)
                {
                    return null;
                }
                // Without awaited sequences the loop does nothing and the whole buffer is passed
                // through unchanged.
                returnValue.AddRange(_inputMessageBuffer);
                _inputMessageBuffer.Clear();
            }
            return returnValue.ToArray();
        }

        #endregion

        #region Listener

        /// <summary>
        /// The state event is raised only when the value actually changes, so setting the same
        /// state twice raises it once.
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
        /// Uses the ListenerAddress and ListenerPort properties, which must be set first.
        /// </summary>
        public override bool StartListener()
        {
            return StartListener(ListenerAddress, ListenerPort);
        }

        /// <summary>
        /// Closes the accepted client before the listening socket, then reports Stopped even if
        /// nothing was running.
        /// </summary>
        public override void StopListener()
        {
            if (_clientSocketConnectedToListener != null && _clientSocketConnectedToListener.Connected)
            {
                _clientSocketConnectedToListener.Close();
            }
            if (_serverSocket != null)
            {
                _serverSocket.Close();
            }
            ListenerState = PridanexComponentConnectionListenerStateType.Stopped;
        }

        /// <summary>
        /// Binds an IPv4 listening socket and starts the accept loop; on failure it logs, returns
        /// false and leaves the state as it was.
        /// </summary>
        public bool StartListener(string address, int port)
        {
            try
            {
                _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                var endPoint = new IPEndPoint(IPAddress.Parse(address), port);
                _serverSocket.Bind(endPoint); //Binds the server socket to the endpoint
                // Up to 4 connection requests may wait in the queue before being accepted.
                _serverSocket.Listen(4); //Start Listening at the specified port
                _serverSocket.BeginAccept(OnAcceptClientForListener, null);
                ListenerState = PridanexComponentConnectionListenerStateType.Started;
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Accept callback: only one listener client is served, so a newly accepted client replaces
        /// and closes the previous one.
        /// </summary>
        private void OnAcceptClientForListener(IAsyncResult ar)
        {
            try
            {
                if (_clientSocketConnectedToListener != null && _clientSocketConnectedToListener.Connected)
                {
                    _logger.Debug("Disconnect already connected client.");
                    _clientSocketConnectedToListener.Close();
                    ListenerState = PridanexComponentConnectionListenerStateType.ClientDisconnected;
                }
                _clientSocketConnectedToListener = _serverSocket.EndAccept(ar);
                ListenerState = PridanexComponentConnectionListenerStateType.ClientConnected;
                // Accepting is re-armed before receiving starts, so later clients can still
                // connect.
                _serverSocket.BeginAccept(OnAcceptClientForListener, null);
                _clientSocketConnectedToListener.BeginReceive(_byteDataForListener, 0, _byteDataForListener.Length,
                                                              SocketFlags.None, OnReceiveDataForListener,
                                                              _clientSocketConnectedToListener);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Repeatedly asks AskForConfirmBytes handlers to split the buffered input; each round may
        /// send reply bytes and yields the message bytes the handlers took.
        /// </summary>
        private byte[] HandleSendBackConfirmBytes(byte[] messageBytes)
        {
            if (messageBytes != null && messageBytes.Length > 0)
            {
                _inputBuffer.AddRange(messageBytes);
                if (_logger.IsDebugEnabled)
                    _logger.Debug("Bytes added to _inputBuffer: " + Helper.GetByteArrayToString(messageBytes));
                var returnValue = new List<byte>();
                // Each round removes as many leading bytes as the handlers report in MessageBytes,
                // so the loop only ends once they have consumed the whole buffer.
                while (_inputBuffer.Count > 0)
                {
                    var eventArgs = new AskForConfirmBytesEventArgs(_inputBuffer.ToArray());
                    OnAskForConfirmBytes(this, eventArgs);

                    if (eventArgs.ConfirmBytes != null && eventArgs.ConfirmBytes.Length > 0)
                    {
                        // The reverse of Send: the accepted listener client wins over the outgoing
                        // client.
                        var usedSocket = _clientSocketConnectedToListener ?? _clientSocket;
                        if (usedSocket != null)
                        {
                            // The reply is sent asynchronously, and DataSended is raised as soon
                            // as the send is started, not when it completes.
                            usedSocket.BeginSend(
                                eventArgs.ConfirmBytes,
                                0,
                                eventArgs.ConfirmBytes.Length,
                                SocketFlags.None
                                , OnSendBackConfirmFromListener, usedSocket);
                            OnDataSended(eventArgs.ConfirmBytes);
                            if (_logger.IsInfoEnabled)
                                _logger.Info("DATA-OUTPUT --> " + Helper.GetByteArrayToString(eventArgs.ConfirmBytes));
                        }
                    }
                    // Taken bytes are returned in order; several rounds on one chunk are joined
                    // into one result.
                    returnValue.AddRange(eventArgs.MessageBytes);
                    _inputBuffer.RemoveRange(0, eventArgs.MessageBytes.Length);
                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug("Bytes removed from _inputBuffer: " + Helper.GetByteArrayToString(eventArgs.MessageBytes));
                        _logger.Debug("_inputBuffer=" + Helper.GetByteArrayToString(_inputBuffer.ToArray()));
                    }
                }
                return returnValue.ToArray();
            }
            return messageBytes;
        }

        /// <summary>
        /// Receive callback of the accepted listener client; it mirrors the client path but reports
        /// through ListenerState.
        /// </summary>
        private void OnReceiveDataForListener(IAsyncResult ar)
        {
            try
            {
                var count = _clientSocketConnectedToListener.EndReceive(ar);
                // A zero count means the peer closed its side; nothing is delivered, receiving
                // is not re-armed and the client is reported disconnected as for a reset.
                if (count == 0)
                {
                    ListenerState = PridanexComponentConnectionListenerStateType.ClientDisconnected;
                }
                else
                {
                    var messageBytes = new byte[count];
                    for (var i = 0; i < count; i++)
                    {
                        messageBytes[i] = _byteDataForListener[i];
                    }
                    if (_logger.IsInfoEnabled)
                        _logger.Info("DATA-INPUT <-- " + Helper.GetByteArrayToString(messageBytes));
                    messageBytes = HandleConfirmMessage(messageBytes);
                    // On this path reply handling runs only when SendBackConfirm is set.
                    if (SendBackConfirm)
                    {
                        messageBytes = HandleSendBackConfirmBytes(messageBytes);
                    }
                    if (messageBytes != null && messageBytes.Length > 0)
                    {
                        _logger.Debug("Try to fire event.");
                        OnDataReceived(messageBytes);
                    }
                    // Re-armed with no state object, unlike the first receive started in
                    // OnAcceptClientForListener.
                    _clientSocketConnectedToListener.BeginReceive(_byteDataForListener, 0, _byteDataForListener.Length,
                                                                  SocketFlags.None, OnReceiveDataForListener, null);
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == ERROR_CONNECTION_RESET)
                {
                    ListenerState = PridanexComponentConnectionListenerStateType.ClientDisconnected;
                }
                else
                {
                    _logger.Error(ex.Message, ex);
                }
            }
            catch (ObjectDisposedException ode)
            {
                _logger.Info("Probably closed the server connection. exception=" + ode.Message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Completes a reply send; the socket travels as the async state from
        /// HandleSendBackConfirmBytes.
        /// </summary>
        private void OnSendBackConfirmFromListener(IAsyncResult ar)
        {
            try
            {
                var socket = ar.AsyncState as Socket;
                if (socket != null)
                {
                    socket.EndSend(ar);
                }
                _logger.Debug("Done!");
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        #endregion

        #region IDisposable-Section

        /// <summary>
        /// Releases the sockets now and tells the runtime the finalizer no longer needs to run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true /* disposing */);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Has no setup of its own; it marks the component initialized and returns true.
        /// </summary>
        public override bool Init()
        {
            Initialized = true;
            return Initialized;
        }

        /// <summary>
        /// Reached only when Dispose was not called; it logs and runs the disposing-false path.
        /// </summary>
        ~EthernetConnectionAsynchron()
        {
            _logger.Debug("Destructor called.");
            Dispose(false /* disposing */);
        }

        /// <summary>
        /// Sockets are released only when disposing is true, because from the finalizer other
        /// managed objects may already be finalized. Only the client and listening sockets are
        /// handled here, each set to null even if disposing it throws.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_clientSocket != null)
                {
                    try
                    {
                        _clientSocket.Dispose();
                    }
                    finally
                    {
                        _clientSocket = null;
                    }
                }

                if (_serverSocket != null)
                {
                    try
                    {
                        _serverSocket.Dispose();
                    }
                    finally
                    {
                        _serverSocket = null;
                    }
                }
            }
        }

        #endregion
    }
}
