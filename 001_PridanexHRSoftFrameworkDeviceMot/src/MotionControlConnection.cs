/*
 * Wraps a device connection and its motion control protocol, tracks whether the machine is
 * reachable, and serializes outgoing messages. ConnectAsync opens the transport, checks the link
 * with a referenced-check sent to the nozzle, then starts a background loop that repeats that
 * check every two seconds while Connected stays true. Messages are sent through
 * SendCommandMessageAsync or SendMessageAsync, which both go through SendBufferedMessageAsync and
 * retry once on a "LostDone" timeout. Four single-slot semaphores split the traffic by address
 * (nozzle or other) and by kind (stop or check versus everything else). Changes to Connected raise
 * ConnectedChanged on the thread pool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Device.DeviceControl;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages;
using Pridanex.HRSoft.Framework.Device.MotionControl.Protocol;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.MotionControl
{
    /// <summary>
    /// The motion control connection class.
    /// </summary>
    public class MotionControlConnection : IComponentConnection, IDisposable
    {
        #region Fields

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The connection.
        /// </summary>
        private readonly IConnection _connection;

        /// <summary>
        /// The protocol.
        /// </summary>
        private readonly MotionControlProtocol _protocol;

        /// <summary>
        /// The pipette normal message.
        /// </summary>
        private SemaphoreSlim _pipetteNormalMessage;

        /// <summary>
        /// The pipette special message.
        /// </summary>
        private SemaphoreSlim _pipetteSpecialMessage;

        /// <summary>
        /// The heating head normal message.
        /// </summary>
        private SemaphoreSlim _heatingHeadNormalMessage;

        /// <summary>
        /// The heating head special message.
        /// </summary>
        private SemaphoreSlim _heatingHeadSpecialMessage;

        /// <summary>
        /// The connected.
        /// </summary>
        private bool _connected;

        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlConnection"/> class.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        public MotionControlConnection(IConnection connection)
        {
            // The protocol is built on this same IConnection, and Dispose disposes only this
            // connection.
            _connection = connection;
            _protocol = new MotionControlProtocol(connection);
            // Each semaphore starts with one free slot and allows at most one, so it acts as an
            // async-awaitable lock that lets one message per lane be in flight. Because stop and
            // check messages have their own lane, they can be sent while a normal command on the
            // same address is still waiting for its reply.
            _pipetteSpecialMessage = new SemaphoreSlim(1, 1);
            _pipetteNormalMessage = new SemaphoreSlim(1, 1);
            _heatingHeadSpecialMessage = new SemaphoreSlim(1, 1);
            _heatingHeadNormalMessage = new SemaphoreSlim(1, 1);
        }
        #endregion

        #region Events

        /// <summary>
        /// The connected changed.
        /// </summary>
        public event EventHandler ConnectedChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _connected;
            }

            // The setter is private, so only this class changes the state: ConnectAsync,
            // Disconnect, the fault continuation and the monitor loop.
            private set
            {
                // The monitor assigns the state every two seconds, so this check keeps repeated
                // equal values from logging or raising the event again.
                if (_connected == value)
                {
                    return;
                }

                _connected = value;

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Motion control connection state changed, new state is connected:{0}", _connected));
                }

                // The handler is copied to a local so an unsubscribe between the null check and
                // the call cannot cause a null invocation.
                var handler = ConnectedChanged;
                if (handler != null)
                {
                    // The event is raised on the thread pool and not awaited, so subscribers run
                    // on another thread and may see Connected already changed again. Exceptions
                    // thrown by a handler are not observed here.
                    Task.Run(() => handler(this, EventArgs.Empty));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The connect async.
        /// </summary>
        /// <returns>
        /// The connected <see cref="Task"/>.
        /// </returns>
        public async Task<bool> ConnectAsync()
        {
            try
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Try connect motion to motion control");
                }

                var connected = await _connection.ConnectAsync().ConfigureAwait(false);

                // If the transport reports false, Connected keeps its previous value rather than
                // being set to false.
                if (connected)
                {
                    // This call goes straight to the protocol, bypassing the semaphores and the
                    // LostDone retry used by the public send methods.
                    Connected = await _protocol.SendCommandMessageAsync(new CheckReferencedMessage(Enums.MotorType.Nozzle)).ConfigureAwait(false);
                }
            }
            catch (TimeoutException)
            {
                // Only TimeoutException is caught. Any other exception leaves ConnectAsync before
                // the monitor is started.
                Connected = false;
            }

            // The monitor is started whatever the outcome and is not awaited; a fault ends it with
            // Connected false and is logged. Each call starts another loop, and every running loop
            // keeps polling while Connected stays true.
            Task.Run(CheckConnectionStateAsync).ContinueWith(
                t =>
                    {
                        Connected = false;
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("Error during check motion control connection state", t.Exception);
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);

            // Returns the state as it stands now, and the monitor started just above may already
            // be running alongside.
            return Connected;
        }

        /// <summary>
        /// The disconnect.
        /// </summary>
        public void Disconnect()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disconnect motion control called");
            }

            // The transport is closed before the state is cleared. Once the state is false, a
            // monitor loop that reaches its loop condition with Connected false exits.
            _connection.Disconnect();

            Connected = false;
        }

        /// <summary>
        /// The send command message async.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <typeparam name="T">
        /// Type of message.
        /// </typeparam>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> SendCommandMessageAsync<T>(T message)
        {
            try
            {
                // The result is true when a non-null reply comes back. A null result means no
                // success: the message was the wrong type, its lane stayed busy for more than one
                // second, or the protocol returned nothing.
                return await this.SendBufferedMessageAsync(message).ConfigureAwait(false) != null;
            }
            catch (TimeoutException lost)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("Motion control done lost");
                }

                // The retry happens only once, only when the exception's Data holds the "LostDone"
                // key, and only while connected. Other timeouts return false, and exceptions of
                // other types propagate.
                if (lost.Data.Contains("LostDone")
                    && Connected)
                {
                    try
                    {
                        // The first attempt released its semaphore in its finally block, so this
                        // second attempt waits for the lane again.
                        return await this.SendBufferedMessageAsync(message).ConfigureAwait(false) != null;
                    }
                    catch (TimeoutException lostSecondTime)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("Motion control done lost second time!", lostSecondTime);
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Dispose motion control called");
            }

            _connection?.Dispose();
        }

        /// <summary>
        /// The send buffered message async.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <typeparam name="T">
        /// The message which will be send to the machine.
        /// </typeparam>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task<T> SendBufferedMessageAsync<T>(T message)
        {
            // A message that does not implement IMotionControlMessage is logged and yields
            // default(T) without being sent.
            var motionControlMessage = message as Message.SpecialMessages.IMotionControlMessage;
            if (motionControlMessage == null)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format("Unable to cast message to send to {0}", typeof(Message.SpecialMessages.IMotionControlMessage)));
                }

                return default(T);
            }

            // Routing works as follows: an address equal to the integer value of MotorType.Nozzle
            // selects the pipette lanes, and any other address selects the heating head lanes.
            if (motionControlMessage.Address == (int)Enums.MotorType.Nozzle)
            {
                if (motionControlMessage is StopMotorMessage || motionControlMessage is CheckReferencedMessage)
                {
                    // WaitAsync(1000) waits up to one second. If it returns false, the message is
                    // dropped and default(T) is returned without any exception.
                    if (await _pipetteSpecialMessage.WaitAsync(1000).ConfigureAwait(false))
                    {
                        try
                        {
                            return await _protocol.SendMessageAsync(message).ConfigureAwait(false);
                        }
                        finally
                        {
                            // Releasing in the finally block frees the lane even when the protocol
                            // throws, for example on a TimeoutException that the callers then
                            // retry.
                            _pipetteSpecialMessage.Release();
                        }
                    }
                }
                else
                {
                    if (await _pipetteNormalMessage.WaitAsync(1000).ConfigureAwait(false))
                    {
                        try
                        {
                            return await _protocol.SendMessageAsync(message).ConfigureAwait(false);
                        }
                        finally
                        {
                            _pipetteNormalMessage.Release();
                        }
                    }
                }

                return default(T);
            }

            // Every address that is not the nozzle shares these two heating head lanes.
            if (motionControlMessage is StopMotorMessage || motionControlMessage is CheckReferencedMessage)
            {
                if (await _heatingHeadSpecialMessage.WaitAsync(1000).ConfigureAwait(false))
                {
                    try
                    {
                        return await _protocol.SendMessageAsync(message).ConfigureAwait(false);
                    }
                    finally
                    {
                        _heatingHeadSpecialMessage.Release();
                    }
                }
            }
            else
            {
                if (await _heatingHeadNormalMessage.WaitAsync(1000).ConfigureAwait(false))
                {
                    try
                    {
                        return await _protocol.SendMessageAsync(message).ConfigureAwait(false);
                    }
                    finally
                    {
                        _heatingHeadNormalMessage.Release();
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// The send message async.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <typeparam name="T">
        /// The message which will be sended.
        /// </typeparam>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<T> SendMessageAsync<T>(T message)
        {
            // Works like SendCommandMessageAsync but returns the reply itself, or default(T) after
            // the same single LostDone retry fails.
            try
            {
                return await this.SendBufferedMessageAsync(message).ConfigureAwait(false);
            }
            catch (TimeoutException lost)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("Motion control done lost");
                }

                if (lost.Data.Contains("LostDone")
                    && Connected)
                {
                    try
                    {
                        return await this.SendBufferedMessageAsync(message).ConfigureAwait(false);
                    }
                    catch (TimeoutException lostSecondTime)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("Motion control done lost second time!", lostSecondTime);
                        }
                    }
                }

                return default(T);
            }
        }

        /// <summary>
        /// The check connection state async.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task CheckConnectionStateAsync()
        {
            // A do-while loop runs at least one check, even if Connected is already false when the
            // loop starts.
            do
            {
                try
                {
                    // A false result ends the loop and reports the machine as disconnected. False
                    // also covers the nozzle check lane staying busy for more than one second, for
                    // example while ConnectAsync's own check is running.
                    Connected = await this.SendCommandMessageAsync(new CheckReferencedMessage(Enums.MotorType.Nozzle)).ConfigureAwait(false);
                }
                catch (TimeoutException timeout)
                {
                    if (timeout.Data.Contains("LostDone"))
                    {
                        continue;
                    }

                    Connected = false;
                }

                // This sets the polling interval. While connected, each loop sends one check about
                // every two seconds, plus the time the reply takes.
                await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
            }
            while (Connected);
        }

        #endregion
    }
}
