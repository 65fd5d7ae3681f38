/*
 * Keeps one UDP socket bound to a local endpoint and connected to one remote endpoint. It sends
 * byte arrays and raises DataReceived for each incoming datagram. ConnectAsync must run first: it
 * creates or reuses the UdpClient, connects it and starts the receive loop. Each UdpDataReceived
 * completion copies the datagram and re-arms BeginReceive in its finally block, so the loop runs
 * until Disconnect or Dispose sets the shared _udpClient to null. The public methods do their work
 * synchronously, return already-completed tasks, and log listed failures rather than throwing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Utils;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Connection
{
    public class UdpConnection : IConnection
    {
        /// <summary>
        /// Each receive reads into a fresh buffer of this size, so at most 128 bytes of a datagram
        /// ever reach DataReceived.
        /// </summary>
        private const int ReceiveBufferSize = 128;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IPAddress _localIpAddress;
        private readonly int _localPort;
        private readonly IPAddress _remoteIpAddress;
        private readonly int _remotePort;
        /// <summary>
        /// Null before ConnectAsync, and null again after Disconnect, Dispose or a connect that
        /// failed with InvalidOperationException; the receive callback checks it to decide whether
        /// to go on.
        /// </summary>
        private UdpClient _udpClient;

        public UdpConnection(IPAddress localIpAddress, int localPort, IPAddress remoteIpAddress, int remotePort)
        {
            _localIpAddress = localIpAddress;
            _localPort = localPort;
            _remoteIpAddress = remoteIpAddress;
            _remotePort = remotePort;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Created UDP-Connection");
            }
        }

        /// <summary>
        /// Dispose(false) closes nothing, so a finalized instance leaves the socket to its own
        /// finalization.
        /// </summary>
        ~UdpConnection()
        {
            Dispose(false);
        }

        public event EventHandler<List<byte>> DataReceived;

        public Task<bool> ConnectAsync()
        {
            try
            {
                // An existing client is reused only while its socket still has a bound local
                // endpoint; otherwise a new client binds to the configured local IP and port.
                if (_udpClient?.Client.LocalEndPoint == null)
                {
                    _udpClient = new UdpClient(new IPEndPoint(_localIpAddress, _localPort));

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            $"Created UDPClient with local endpoint. Local IP-Address:'{_localIpAddress}', Local Port:'{_localPort}'");
                    }
                }

                // Connecting sets the default destination, which is why BeginSend in SendAsync
                // passes no remote address.
                _udpClient.Connect(new IPEndPoint(_remoteIpAddress, _remotePort));

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        $"Connected UDPClient to remote endpoint. Remote IP-Address:'{_remoteIpAddress}', Remote Port:'{_remotePort}'");
                }

                BeginReceive();
            }
            catch (SocketException socketExc)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error during establish UDP-Connection!", socketExc);
                }

                // On a SocketException, such as a local port already in use, the method returns
                // false but keeps whatever client was created.
                return Task.FromResult(false);
            }
            catch (NullReferenceException nullExc)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error during establish UDP-Connection!", nullExc);
                }

                return Task.FromResult(false);
            }
            catch (InvalidOperationException ioExc)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error during establish UDP-Connection!", ioExc);
                }

                // Only this path closes and drops the client, so the next ConnectAsync builds a
                // new one.
                _udpClient?.Close();
                _udpClient = null;

                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        public void Disconnect()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disconnect UDP-Connection");
            }

            if (_udpClient == null)
            {
                return;
            }

            try
            {
                _udpClient.Close();
            }
            catch (SocketException socketExc)
            {
                // When Close reports an operation still in progress, it waits 200 ms and calls
                // Disconnect again; this repeats until Close succeeds or fails another way. Other
                // socket errors are swallowed.
                if (socketExc.SocketErrorCode == SocketError.InProgress ||
                    socketExc.SocketErrorCode == SocketError.AlreadyInProgress)
                {
                    Thread.Sleep(200);
                    Disconnect();
                }
            }
            finally
            {
                // Cleared whether or not Close threw, which makes the receive callback stop
                // re-arming the loop.
                _udpClient = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public async Task<bool> SendAsync(byte[] buffer)
        {
            var bytesSent = 0;

            try
            {
                // Adds up the byte counts each send reports until they reach the buffer length;
                // for example, a 10-byte buffer whose send returns 10 finishes after one pass.
                while (buffer.Length > bytesSent)
                {
                    bytesSent += await SendAsync(buffer, bytesSent, buffer.Length, SocketFlags.None).ConfigureAwait(false);
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"UDP Sent: '{ByteArrayHelper.GetByteArrayToString(buffer)}'");
                }
            }
            catch (SocketException socketExc)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(socketExc);
                }

                return false;
            }
            catch (Exception exc) when
                (exc is ArgumentNullException || exc is NullReferenceException || exc is ObjectDisposedException)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(@"Error sending data over UDP-Connection!", exc);
                }

                return false;
            }

            return true;
        }

        public Task<int> SendAsync(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            if(buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer), @"Data to send to UDP remote endpoint can´t be null");
            }
            // The socket is stored as the task's AsyncState so the callback can fetch it, while
            // the completion source itself travels as the BeginSend state.
            var taskCompletionSource = new TaskCompletionSource<int>(_udpClient.Client);

            _udpClient.Client.BeginSend(buffer, offset, size, socketFlags,
                delegate(IAsyncResult asyncResult)
                {
                    var tcs = (TaskCompletionSource<int>) asyncResult.AsyncState;
                    var socket = (Socket) tcs.Task.AsyncState;

                    try
                    {
                        // The task's result is the byte count from EndSend; a failure becomes the
                        // task's exception, which the awaiting overload rethrows into its catch
                        // blocks.
                        tcs.SetResult(socket.EndSend(asyncResult));
                    }
                    catch (Exception exc)
                    {
                        tcs.SetException(exc);
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error($"Error during asynchronous sending process of UDP-Connection!", exc);
                        }
                    }
                }, taskCompletionSource);

            return taskCompletionSource.Task;
        }

        private void BeginReceive()
        {
            if (_udpClient == null)
            {
                // ConnectAsync and the finally block of UdpDataReceived both catch this exception.
                throw new NullReferenceException("Unable to receive data because Socket is null");
            }

            // A new buffer for every receive, passed as the async state, so the callback reads
            // exactly the buffer that this receive filled.
            var receiveBuffer = new byte[ReceiveBufferSize];

            try
            {
                _udpClient.Client.BeginReceive(receiveBuffer, 0, ReceiveBufferSize, SocketFlags.None, UdpDataReceived,
                    receiveBuffer);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Start receiving TCP data");
                }
            }
            catch (Exception exc) when
                (exc is SocketException || exc is NullReferenceException || exc is ArgumentException ||
                 exc is ObjectDisposedException)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Error during start receiving UDP data", exc);
                }
            }
        }

        /// <summary>
        /// Only the explicit Dispose() path (disposing true) closes the client.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // ReSharper disable once InvertIf
            if (disposing && _udpClient != null)
            {
                try
                {
                    _udpClient.Close();
                }
                finally
                {
                    _udpClient = null;
                }
            }
        }

        private void UdpDataReceived(IAsyncResult ar)
        {
            try
            {
                // After Disconnect or Dispose this returns early, but the finally block still
                // calls BeginReceive, which throws NullReferenceException there; that is caught,
                // and the loop ends.
                if (_udpClient?.Client == null)
                {
                    return;
                }

                var receiveBuffer = (byte[])ar.AsyncState;
                var bytesReceived = _udpClient.Client.EndReceive(ar);

                // A zero-length datagram raises no event.
                if (bytesReceived == 0 || receiveBuffer == null || receiveBuffer.Length == 0)
                {
                    return;
                }

                // Trims to the bytes actually received; for example, a 5-byte datagram yields a
                // 5-byte array out of the 128-byte buffer.
                var receivedData = new byte[bytesReceived];
                Array.Copy(receiveBuffer, receivedData, bytesReceived);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"UDP data received:'{ByteArrayHelper.GetByteArrayToString(receivedData)}'");
                }

                // Each raise hands out a new List copy and uses BeginInvoke, so the callback does
                // not call the handlers synchronously.
                DataReceived?.BeginInvoke(this, receivedData.ToList(), null, null);
            }
            catch (Exception exc) when
                (exc is SocketException || exc is NullReferenceException || exc is ArgumentException ||
                 exc is ObjectDisposedException || exc is InvalidOperationException)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(exc);
                }
            }
            finally
            {
                // Re-arms the receive after every outcome, including caught errors, so a single
                // bad datagram does not stop the loop.
                try
                {
                    BeginReceive();
                }
                catch (SocketException socketExc)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(socketExc);
                    }
                }
                catch (NullReferenceException nullExc)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(nullExc);
                    }
                }
            }
        }
    }
}
