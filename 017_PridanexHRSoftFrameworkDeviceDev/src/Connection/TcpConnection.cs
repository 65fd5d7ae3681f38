/*
 * Wraps a TcpClient as a connection that sends byte arrays and raises DataReceived for incoming
 * bytes. ConnectAsync drops any previous client, creates a new one (bound to a local endpoint only
 * when one was given), connects it and starts a receive loop. BeginReceive posts one read,
 * TcpDataReceived handles its completion, raises the event and posts the next read, until the peer
 * closes or the client is gone. Sends go through SendAsync(byte[]), which repeats the offset
 * overload until every byte is out. The _tcpClient field is the state all methods share;
 * Disconnect sets it to null, which ends the receive loop and makes later sends fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Utils;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Connection
{
    public class TcpConnection : IConnection
    {
        /// <summary>
        /// Upper bound for one read, so a 300-byte message reaches subscribers as at least three
        /// DataReceived events; callers must reassemble messages themselves.
        /// </summary>
        private const int ReceiveBufferSize = 128;

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IPAddress _localIpAddress;
        private readonly int _localPort;
        private readonly IPAddress _remoteIpAddress;
        private readonly int _remotePort;
        /// <summary>
        /// Replaced by each ConnectAsync and set to null by Disconnect; receive callbacks may run
        /// after either, hence the null checks there.
        /// </summary>
        private TcpClient _tcpClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Net.Sockets.TcpClient"/> class and binds it to the specified local endpoint.
        /// </summary>
        /// <param name="localIpAddress">The local IP address endpoint to which you bind the <see cref="T:System.Net.Sockets.TcpClient"/></param>
        /// <param name="localPort">The local port to which you bind the TCP connection</param>
        public TcpConnection(IPAddress localIpAddress, int localPort, IPAddress remoteIpAddress, int remotePort) 
        {
            _localIpAddress = localIpAddress;
            _localPort = localPort;
            _remoteIpAddress = remoteIpAddress;
            _remotePort = remotePort;

            if(Logger.IsDebugEnabled) Logger.Debug("Created TCP-Connection with local Endpoint data");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Net.Sockets.TcpClient"/> class without local endpoints.
        /// <remarks>The socket will allocate a local end point. This constructor is used by TCP-Server to create a <see cref="TcpConnection"/></remarks>
        /// </summary>
        public TcpConnection(IPAddress remoteIpAddress, int remotePort)
        {
            _localIpAddress = null;
            // A null address or a negative port makes ConnectAsync create an unbound client,
            // letting the socket pick the local endpoint.
            _localPort = -1;
            _remoteIpAddress = remoteIpAddress;
            _remotePort = remotePort;

            if(Logger.IsDebugEnabled) Logger.Debug("Created TCP-Connection without local Endpoint data");
        }

        /// <summary>
        /// Releases the unmanaged resources.
        /// </summary>
        ~TcpConnection()
        {
            // Passes false, and Dispose(bool) returns at once for false, so finalization never
            // calls Disconnect.
            Dispose(false);
        }

        /// <summary>
        /// Establish network connection
        /// </summary>
        /// <returns>True if connection is established</returns>
        public async Task<bool> ConnectAsync()
        {
            try
            {
                // make sure the old connection is terminated first
                Disconnect();

                // Either condition alone selects the unbound client, so the four-argument
                // constructor with a negative port also ends up unbound.
                if (_localIpAddress == null || _localPort < 0)
                {
                    _tcpClient = new TcpClient {NoDelay = true};

                    if (Logger.IsDebugEnabled) Logger.Debug("Created TCPClient without local endpoint");
                }
                else
                {
                    _tcpClient = new TcpClient(new IPEndPoint(_localIpAddress, _localPort)) {NoDelay = true};

                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("Created TCPClient with local endpoint. Local IP-Address:'{0}', Local Port:'{1}'",
                            _localIpAddress, _localPort);
                }


                if (_tcpClient.Connected == false)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("Connect TCPClient");
                    await _tcpClient.ConnectAsync(_remoteIpAddress, _remotePort).ConfigureAwait(false);
                }

                // Reached only after the connect completed; if it threw, no receive loop is
                // started for this client.
                BeginReceive();
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is ArgumentOutOfRangeException || ex is SocketException || ex is ObjectDisposedException)
            {
                // Only these four exception types become a false result; any other exception
                // faults the returned task.
                if (Logger.IsDebugEnabled) Logger.Debug("Error during establish TCP-Connection!", ex);

                return false;
            }

            if (Logger.IsDebugEnabled) Logger.Debug("Connection successful established");

            return true;
        }

        /// <summary>
        /// Close established network connection
        /// </summary>
        public void Disconnect()
        {
            if (Logger.IsDebugEnabled) Logger.Debug("Disconnect TCP-Connection");

            // With no client there is nothing to close, so calling this repeatedly is harmless.
            if (_tcpClient != null)
            {
                try
                {
                    // Shutdown is attempted only on a connected socket, since it needs a
                    // connection.
                    if (_tcpClient.Connected)
                    {
                        _tcpClient.Client.Shutdown(SocketShutdown.Both);
                    }

                    _tcpClient?.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (NullReferenceException)
                {
                }
                finally
                {
                    try
                    {
                        // Runs after Dispose as well; on an already disposed client GetStream
                        // throws ObjectDisposedException, which the catch below swallows.
                        _tcpClient?.GetStream().Close();
                        _tcpClient?.Close();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (NullReferenceException)
                    {
                    }
                    finally
                    {
                        // Always reached, so the field is null afterwards even if closing failed;
                        // pending receive callbacks then see null and stop re-arming.
                        _tcpClient = null;
                    }
                }
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="TcpConnection"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is done here, so the finalizer is not needed for this instance any more.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sends data to end point
        /// </summary>
        /// <param name="buffer">Data to send</param>
        /// <returns>True if send is successful</returns>
        public async Task<bool> SendAsync(byte[] buffer)
        {
            var bytesSend = 0;
            try
            {
                // Each call sends from the current offset and adds the count it reports; e.g. for
                // 1000 bytes a first send of 600 leads to a second call with offset 600 and size
                // 400. An empty buffer skips the loop and returns true; a null buffer throws
                // NullReferenceException here, which is caught and gives false.
                while (buffer.Length > bytesSend)
                {
                    bytesSend += await SendAsync(buffer, bytesSend, buffer.Length - bytesSend, SocketFlags.None).ConfigureAwait(false);
                }

                // Logged only once the whole buffer has been handed to the socket.
                if(Logger.IsDebugEnabled) Logger.Debug($"TCP Sent: '{ByteArrayHelper.GetByteArrayToString(buffer)}'");
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is NullReferenceException || ex is SocketException || ex is ObjectDisposedException || ex is ArgumentOutOfRangeException)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Error sending data over TCP-Connection!", ex);

                return false;
            }

            return true;
        }

        /// <summary>
        ///     Begins to asynchronously send data to a connected End Point object
        /// </summary>
        /// <param name="buffer">Data to send</param>
        /// <returns>Integer for amount of Bytes send</returns>
        public Task<int> SendAsync(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            // These checks throw synchronously, before any task exists; the single-argument
            // overload catches both.
            if (buffer == null) throw new ArgumentNullException(nameof(buffer), "Data to send to TCP remote endpoint can´t be null");
            if (_tcpClient == null) throw new NullReferenceException("TCP-Client can't be null");

            // The socket becomes the task's AsyncState, so the callback reads it from there
            // instead of from _tcpClient, which Disconnect may already have cleared.
            var tcs = new TaskCompletionSource<int>(_tcpClient.Client);
            try
            {
                // The completion source travels as the operation state and is unpacked again in
                // the callback.
                _tcpClient.Client.BeginSend(buffer, offset, size, socketFlags, asyncResult =>
                {
                    var taskSource = (TaskCompletionSource<int>) asyncResult.AsyncState;
                    var socket = (Socket) taskSource.Task.AsyncState;
                    try
                    {
                        // EndSend returns how many bytes were actually sent, which may be fewer
                        // than requested; the caller's loop handles the rest.
                        taskSource.SetResult(socket.EndSend(asyncResult));
                    }
                    catch (Exception ex)
                    {
                        // The send error is stored in the task, so it surfaces when the caller
                        // awaits it.
                        taskSource.SetException(ex);

                        if (Logger.IsErrorEnabled) Logger.Error("Error during asynchronous sending process of TCP-Connection!", ex);
                    }
                }, tcs);
            }
            catch (NullReferenceException ex)
            {
                if (Logger.IsDebugEnabled) Logger.Debug(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Starts to asynchronously receive TCP datagrams
        /// </summary>
        private void BeginReceive()
        {
            // Returning here without posting a read is what ends the receive loop.
            if (_tcpClient?.Client == null) return;
            if (_tcpClient.Client.Connected == false) return;

            // A fresh buffer per read, passed as the state object, so a completed read's bytes are
            // never overwritten by the next one.
            var receiveBuffer = new byte[ReceiveBufferSize];

            // start receiving datagrams
            try
            {
                _tcpClient.Client.BeginReceive(receiveBuffer, 0, ReceiveBufferSize, SocketFlags.None, TcpDataReceived,
                    receiveBuffer);
            }
            catch (SocketException ex)
            {
                if (Logger.IsDebugEnabled) Logger.Debug(ex);
            }

            if (Logger.IsDebugEnabled) Logger.Debug("Start receiving TCP data");
        }

        private void Dispose(bool disposing)
        {
            // Only explicit Dispose closes the connection; the finalizer path touches no managed
            // objects.
            if (!disposing) return;
            Disconnect();
        }

        /// <summary>
        /// Data received event
        /// </summary>
        public event EventHandler<List<byte>> DataReceived;
        /// <summary>
        /// Asynchronously receive incoming datagrams
        /// </summary>
        /// <param name="ar"><see cref="IAsyncResult"/> which represents the status of the asynch operation</param>
        private void TcpDataReceived(IAsyncResult ar)
        {
            // Set only for a zero-byte read, so the finally block does not post another read after
            // the peer closed.
            var remoteClosed = false;
            try
            {
                if (_tcpClient?.Client == null) return;

                var receiveBuffer = (byte[]) ar.AsyncState;

                // Returns the number of bytes placed in the buffer; 0 means the remote side closed
                // its sending direction.
                var dataLength = _tcpClient.Client.EndReceive(ar);

                if (dataLength == 0)
                {
                    remoteClosed = true;
                    // The client is not disconnected here; it stays open until Disconnect or
                    // Dispose is called.
                    return;
                }

                var newReceiveBuffer = new byte[dataLength];

                // Copies only the received part, e.g. 40 bytes read into the 128-byte buffer give
                // a 40-element list.
                Array.Copy(receiveBuffer, newReceiveBuffer, dataLength);

                if (Logger.IsDebugEnabled) Logger.Debug($"TCP data received:'{ByteArrayHelper.GetByteArrayToString(newReceiveBuffer)}'");

                // Notify observers with the received values 
                DataReceived?.Invoke(this, newReceiveBuffer.ToList());
            }
            catch (SocketException ex)
            {
                if (Logger.IsDebugEnabled) Logger.Debug(ex);
            }
            catch (NullReferenceException ex)
            {
                if (Logger.IsDebugEnabled) Logger.Debug(ex);
            }
            catch (ArgumentException ex)
            {
                if (Logger.IsDebugEnabled) Logger.Debug(ex);
            }
            catch (ObjectDisposedException ex)
            {
                if (Logger.IsDebugEnabled) Logger.Debug(ex);
            }
            catch (InvalidOperationException ex)
            {
                if (Logger.IsDebugEnabled) Logger.Debug(ex);
            }
            finally
            {
                // continue receiving datagrams
                if (!remoteClosed) BeginReceive();
            }
        }
    }
}
