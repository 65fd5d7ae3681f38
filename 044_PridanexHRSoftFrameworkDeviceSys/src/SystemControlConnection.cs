using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Device.DeviceControl;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;
using Pridanex.HRSoft.Framework.Device.SystemControl.Protocol;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.SystemControl
{
    /// <summary>
    /// Class for basic system control communication
    /// </summary>
    /// <seealso cref="IComponentConnection" />
    public class SystemControlConnection : IComponentConnection, IDisposable
    {
        #region Fields

        /// <summary>
        /// Semaphore for connecting protection
        /// </summary>
        private static readonly SemaphoreSlim ConnectMutex = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The connection type
        /// </summary>
        private readonly IConnection _connection;

        /// <summary>
        /// Holds the registered state events
        /// </summary>
        private readonly ConcurrentDictionary<Type, ConcurrentBag<Action<BaseStateEventMessage>>> _registeredStateEvents =
            new ConcurrentDictionary<Type, ConcurrentBag<Action<BaseStateEventMessage>>>();

        /// <summary>
        /// The system control communication protocol
        /// </summary>
        private readonly SystemControlProtocol _protocol;

        /// <summary>
        /// Value of connected property
        /// </summary>
        private bool _connected;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemControlConnection" /> class.
        /// </summary>
        /// <param name="connection">The connection type.</param>
        public SystemControlConnection(IConnection connection)
        {
            _connection = connection;

            _protocol = new SystemControlProtocol(connection);
            _protocol.StateEventReceivedEvent += StateEventReceived;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the connection has changed.
        /// </summary>
        public event EventHandler ConnectedChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the connected.
        /// </summary>
        /// <value>
        /// The connected.
        /// </value>
        public bool Connected
        {
            get => _connected;
            private set
            {
                // The watcher sets this every two seconds. ConnectedChanged is raised only on an
                // actual change.
                if (_connected == value)
                {
                    return;
                }

                _connected = value;
                // The handlers run on a thread pool thread, so the connect and watcher paths do not
                // wait for subscribers.
                var handler = ConnectedChanged;
                if (handler != null)
                {
                    Task.Run(() => handler(this, EventArgs.Empty));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connects this instance's defined connection type.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectAsync()
        {
            // The semaphore is static, so connects are serialized across all instances. It waits
            // at most one second and then returns false without connecting. On success it stays
            // taken until the watcher task's finally releases it, so other connects fail while any
            // connection is being watched.
            if (!ConnectMutex.Wait(new TimeSpan(0, 0, 0, 1)))
            {
                return false;
            }

            try
            {
                // No watcher task is started on this path, so the semaphore must be released here.
                var connected = await _connection.ConnectAsync().ConfigureAwait(false);
                if (!connected)

                {
                    ConnectMutex.Release();
                    return false;
                }

                // Check board mode
                try
                {
                    // Try to set board into observing mode
                    var ret = await _protocol.SendCommandMessageAsync(new BoardModeMessage(CommunicationComponent.ControlBoard)).ConfigureAwait(false);
                    // Connected only reflects whether the board accepted observing mode. The
                    // method still returns true and starts the watcher when it is false.
                    Connected = ret;
                }
                catch (TimeoutException)
                {
                    // Board hasn't answered. Connection is interrupted
                    Connected = false;
                }
            }
            catch (Exception)
            {
                // Any exception other than a board-mode timeout ends up here. The semaphore is
                // released before rethrowing because no watcher will run.
                ConnectMutex.Release();
                throw;
            }

            // Create state watcher task
            Task.Run(CheckConnectionStateAsync).ContinueWith(t =>
            {
                // Watcher faults are only logged when debug logging is enabled. The watcher's
                // finally has already released the semaphore.
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error during handle system control check connection state", t.Exception);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

            // True means the transport connected. Callers have to read Connected to know whether
            // the board answered.
            return true;
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        /// <returns></returns>
        public void Disconnect()
        {
            // The watcher loop is not stopped here. It ends after a later check leaves Connected
            // false.
            _connection.Disconnect();
            Connected = false;
        }

        /// <summary>
        /// Sends command message system control to connected component
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="message">Command message which shall be send</param>
        /// <returns></returns>
        public async Task<bool> SendCommandMessageAsync<T>(T message)
        {
            try
            {
                var ret = await this.SendMessageAsync(message).ConfigureAwait(false);
                // SendMessageAsync turns protocol errors and timeouts into default(T). For a
                // reference-type T that reads as false here.
                return ret != null;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (SystemControlException exception)
            {
                if (exception.ErrorType == DeviceSystemControlErrorType.AddressNotDefined)
                {
                    return false;
                }

                throw;
            }
        }

        /// <summary>
        /// Sends message system control to connected component
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="message">The message which shall be sended</param>
        /// <returns>Returned message data</returns>
        public async Task<T> SendMessageAsync<T>(T message)
        {
            try
            {
                // Every SystemControlException and timeout becomes default(T), so the caller
                // cannot tell which error occurred.
                return await _protocol.SendMessageAsync(message).ConfigureAwait(false);
            }
            catch (SystemControlException)
            {
                return default(T);
            }
            catch (TimeoutException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Boolean if event has been registered to trigger client
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="callback"></param>
        /// <param name="register"></param>
        /// <returns></returns>
        public async Task<bool> RegisterStateEventAsync(Type eventType, Action<BaseStateEventMessage> callback, bool register)
        {
            if (register)
            {
                return await RegisterStateEventAsync(eventType, callback).ConfigureAwait(false);
            }

            // Unregistering always reports true, whether or not the board accepted it.
            await UnregisterStateEventAsync(eventType, callback).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Boolean if event has been registered to trigger client
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public async Task<bool> RegisterStateEventAsync(Type eventType, Action<BaseStateEventMessage> callback)
        {
            // The type must derive from BaseStateEventMessage and have a constructor taking one
            // bool, because it is instantiated by reflection below.
            if (eventType == null)
            {
                throw new ArgumentNullException(nameof(eventType), "Event state type to register for can't be null");
            }

            // Is subclass of event message
            if (!eventType.IsSubclassOf(typeof(BaseStateEventMessage)))
            {
                throw new ArgumentException(
                    $"The Type to register has to be a subclass of {typeof(BaseStateEventMessage).Name}");
            }

            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback), "Event state callback to add can't be null");
            }

            // Event was registered before - only add callback
            if (_registeredStateEvents.ContainsKey(eventType))
            {
                // A type already in the map has been registered on the board, so only the local
                // callback list changes and no message is sent.
                _registeredStateEvents.TryGetValue(eventType, out ConcurrentBag<Action<BaseStateEventMessage>> stateEvents);
                if (stateEvents == null)
                {
                    stateEvents = new ConcurrentBag<Action<BaseStateEventMessage>>();
                }

                // Delegate equality is used, so registering the same method on the same target
                // twice stores it once.
                if (!stateEvents.Contains(callback))
                {
                    stateEvents.Add(callback);
                }
                
                return true;
            }

            // Register new event over base control protocol
            var registerStateEventMessage = (IMessage)Activator.CreateInstance(eventType, new object[] { true });
            // The true constructor argument asks the board to register this event.
            try
            {
                // A false answer, a timeout or AddressNotDefined leaves local state unchanged.
                // Other SystemControlExceptions propagate.
                if (!await _protocol.SendCommandMessageAsync(registerStateEventMessage).ConfigureAwait(false))
                {
                    // Communication error
                    return false;
                }
            }
            catch (SystemControlException exception) when (exception.ErrorType == DeviceSystemControlErrorType.AddressNotDefined)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }

            // Check if registered state event type is already known
            if (_protocol.RegisteredStateEvents.All(item => item.Value != eventType))
            {
                // Only one ticket number per event type is kept in the protocol's table.
                _protocol.RegisteredStateEvents.TryAdd(registerStateEventMessage.TicketNumber, eventType);
            }
            
            _registeredStateEvents.TryAdd(eventType, new ConcurrentBag<Action<BaseStateEventMessage>> { callback });

            return true;
        }

        /// <summary>
        /// Boolean if event has been registered to trigger client
        /// </summary>
        /// <param name="message"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public async Task<bool> RegisterStateEventAsync(BaseStateEventMessage message, Action<BaseStateEventMessage> callback)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message), "Message to register for can't be null");
            }

            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback), "Event state callback to add can't be null");
            }

            // Only the runtime type of message is used. A new instance is built for the board
            // below.
            var messageType = message.GetType();
            // Event was registered before - only add callback
            if (_registeredStateEvents.ContainsKey(messageType))
            {
                _registeredStateEvents.TryGetValue(messageType, out ConcurrentBag<Action<BaseStateEventMessage>> stateEvents);
                if (stateEvents == null)
                {
                    stateEvents = new ConcurrentBag<Action<BaseStateEventMessage>>();
                }

                stateEvents.Add(callback);
                return true;
            }

            // Register new event over base control protocol
            var registerStateEventMessage = (IMessage)Activator.CreateInstance(messageType, new object[] { true });
            try
            {
                if (!await _protocol.SendCommandMessageAsync(registerStateEventMessage).ConfigureAwait(false))
                {
                    // Communication error
                    return false;
                }
            }
            catch (SystemControlException exception) when (exception.ErrorType == DeviceSystemControlErrorType.AddressNotDefined)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }

            // Check if registered state event type is already known
            if (_protocol.RegisteredStateEvents.All(item => item.Value != messageType))
            {
                _protocol.RegisteredStateEvents.TryAdd(registerStateEventMessage.TicketNumber, messageType);
            }
            
            _registeredStateEvents.TryAdd(messageType, new ConcurrentBag<Action<BaseStateEventMessage>> { callback });

            return true;
        }

        /// <summary>
        /// Dispose method - close all connections
        /// </summary>
        public void Dispose()
        {
            // Disconnect board
            _protocol.Dispose();
        }

        /// <summary>
        /// Boolean if event has been registered to trigger client
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public async Task UnregisterStateEventAsync(Type eventType, Action<BaseStateEventMessage> callback)
        {
            if (eventType == null)
            {
                throw new ArgumentNullException(nameof(eventType), "Event state type to unregister for can't be null");
            }

            // Is subclass of event message
            if (!eventType.IsSubclassOf(typeof(BaseStateEventMessage)))
            {
                throw new ArgumentException(
                    $"The Type to unregister has to be a subclass of {typeof(BaseStateEventMessage).Name}");
            }

            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback), "Event state callback to remove can't be null");
            }

            // Event was registered before
            if (_registeredStateEvents.ContainsKey(eventType))
            {
                // Remove callback
                _registeredStateEvents.TryGetValue(eventType, out ConcurrentBag<Action<BaseStateEventMessage>> stateEvents);
                if (stateEvents != null)
                {
                    // ConcurrentBag has no remove. The bag is rebuilt without every copy of the
                    // callback and stored back.
                    stateEvents = new ConcurrentBag<Action<BaseStateEventMessage>>(stateEvents.Where(item => item != callback));
                    _registeredStateEvents[eventType] = stateEvents;

                    // Other events are registered
                    if (stateEvents.Any())
                    {
                        // The board stays registered while any callback remains. The unregister
                        // message is sent only after the last one is removed.
                        return;
                    }
                }

                // Delete current registered events
                _registeredStateEvents.TryRemove(eventType, out _);

                // The false argument asks for unregistration. The local entry is already gone, so
                // a failed send still leaves the type unregistered locally.
                var unregisterStateEventMessage = (IMessage)Activator.CreateInstance(eventType, new object[] { false });
                try
                {
                    // Only AddressNotDefined and timeouts are swallowed. Other errors propagate
                    // after the local entry was removed.
                    await _protocol.SendMessageAsync(unregisterStateEventMessage).ConfigureAwait(false);
                }
                catch (SystemControlException exception) when (exception.ErrorType == DeviceSystemControlErrorType.AddressNotDefined)
                {
                }
                catch (TimeoutException)
                {
                    // Event unregister wasn't successful - nothing to do
                }

                // Remove from known types
                if (_protocol.RegisteredStateEvents.Any(item => item.Value == eventType))
                {
                    // Only the first ticket mapped to this type is removed.
                    _protocol.RegisteredStateEvents.TryRemove(_protocol.RegisteredStateEvents.First(item => item.Value == eventType).Key, out _);
                }
            }
        }

        /// <summary>
        /// Checks if the connection to the board is still valid and if necessary builds up the connection again
        /// </summary>
        /// <returns></returns>
        private async Task CheckConnectionStateAsync()
        {
            // This finally is the only release of the semaphore taken by a successful
            // ConnectAsync.
            try
            {
                // Repeat till connection is lost
                do
                {
                    try
                    {
                        // Try to set board into observing mode
                        var ret = await _protocol.SendCommandMessageAsync(new BoardModeMessage(CommunicationComponent.ControlBoard)).ConfigureAwait(false);
                        // Each pass re-sends observing mode, and the board's answer decides
                        // Connected.
                        Connected = ret;
                    }
                    catch (TimeoutException)
                    {
                        // Board hasn't answered. Connection is interrupted
                        _connection.Disconnect();
                        Connected = false;
                    }

                    // The loop ends after the first check that leaves Connected false. So at least
                    // one check runs even if ConnectAsync left it false.
                    await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(true);
                } while (Connected);
            }
            finally
            {
                Connected = false;
                ConnectMutex.Release();
            }
        }

        /// <summary>
        /// Handle event if new message received
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StateEventReceived(object sender, BaseStateEventMessage e)
        {
            // Lookup is by exact runtime type. A subclass event does not reach callbacks
            // registered for its base type.
            _registeredStateEvents.TryGetValue(e.GetType(), out ConcurrentBag<Action<BaseStateEventMessage>> stateEvents);
            if (stateEvents == null || stateEvents.Count == 0)
            {
                return;
            }

            // Invoke the callbacks for this state event type
            foreach (var callback in stateEvents)
            {
                // Callbacks run synchronously on the raising thread over a snapshot of the bag, in
                // no fixed order. An exception stops the remaining ones.
                callback?.Invoke(e);
            }
        }

        #endregion
    }
}
