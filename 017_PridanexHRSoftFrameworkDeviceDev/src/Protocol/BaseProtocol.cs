/*
 * Sends messages to a connected unit and tracks each one by ticket number until its reply arrives
 * or a timer runs out. Incoming bytes from the connection are queued in ReceivedData, where the
 * derived HandleMessages loop reads them; the constructor starts that loop on the thread pool.
 * SendMessageAsync registers a confirm wait and a done wait, sends the data, starts a timer and
 * blocks on the done wait's event. A confirm timeout resends the message with longer intervals
 * before giving up, while a done timeout gives up at once. Removing a done wait through
 * RemoveWaitForDoneAfterTimeout sets its event and releases the sender, which then rethrows any
 * stored TimeoutException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Protocol
{
    /// <summary>
    ///     Base class of all protocols (Serial and Ethernet).
    ///     This class handles all received messages.
    ///     Incoming responses of a locally initiated command are handled directly within the <seealso cref="SendMessageAsync" />
    ///     method via a BlockingCollectionBoundedValue in the correspondig WaitForConfirmMessage.
    /// </summary>
    public abstract class BaseProtocol
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     Completely received data is stored within this list
        /// </summary>
        public readonly List<byte> UnprocessedData = new List<byte>();

        /// <summary>
        ///     Retry count for sending messages
        /// </summary>
        protected const int RetryCount = 3;

        /// <summary>
        ///     Cancellation-Token-Source for Handle-Message-Task
        /// </summary>
        protected readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        ///     Synchronized list of all incomming data
        /// </summary>
        protected readonly BlockingCollection<List<byte>>
            ReceivedData = new BlockingCollection<List<byte>>(
                new ConcurrentQueue<List<byte>>());

        /// <summary>
        /// Pending confirm waits, keyed by ticket number. Whether an entry is present decides
        /// whether a confirm is still outstanding.
        /// </summary>
        protected readonly ConcurrentDictionary<uint, WaitForConfirmMessage>
            WaitForConfirmMessages =
                new ConcurrentDictionary<uint, WaitForConfirmMessage>();

        /// <summary>
        /// Pending done waits, keyed by ticket number. Removing one through
        /// RemoveWaitForDoneAfterTimeout also sets its DoneReceived event.
        /// </summary>
        protected readonly ConcurrentDictionary<uint, WaitForDoneMessage>
            WaitForDoneMessages =
                new ConcurrentDictionary<uint, WaitForDoneMessage>();

        /// <summary>
        ///     Connection to the REAL-unit (Serial, Ethernet and TCP/IP)
        /// </summary>
        protected readonly IConnection Connection;

        protected BaseProtocol(IConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection), @"Connection can't be null!");

            // Subscribed before the loop starts, so every chunk the connection raises from now on
            // ends up in ReceivedData.
            Connection.DataReceived += DataReceived;

            // The loop runs on the thread pool and is not awaited, so the constructor returns at
            // once. Exceptions from HandleMessages stay inside the discarded task.
            Task.Run(() =>
            {
                HandleMessages();
            }).ConfigureAwait(false);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Started handle messages");
            }
        }

        /// <summary>
        ///     Parses if complete message is received
        /// </summary>
        protected abstract void HandleMessages();

        /// <summary>
        ///     Sends message to connected unit
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="messageToSend"></param>
        /// <returns>True if message was send successfully</returns>
        public async Task<bool> SendCommandMessageAsync<T>(T messageToSend)
        {
            // Only tells a non-null result from null or default. Timeouts still propagate as
            // exceptions.
            return await SendMessageAsync(messageToSend).ConfigureAwait(false) != null;
        }

        /// <summary>
        ///     Send message to connected unit
        /// </summary>
        /// <param name="messageToSend">A message instance of the type T</param>
        /// <exception cref="TimeoutException">Timeout while waiting for Confirm or Done</exception>
        /// <exception cref="ArgumentNullException">Arguments must not be null exception</exception>
        /// <returns>
        ///     A TaskWithResult of the type T<br></br>
        ///     Task result is null if the message was sent without any return value and
        ///     the remote unit did not respond within the given time
        /// </returns>
        public async Task<T> SendMessageAsync<T>(T messageToSend)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Send '{typeof(T).Name}'");
            }

            // A null message and an object that does not implement IMessage both lead to the same
            // ArgumentNullException.
            var message = messageToSend as IMessage;

            if (message == null)
            {
                throw new ArgumentNullException(nameof(message), @"Message to send must not be null!");
            }

            // Both waits share one handler, which decides what to do from the sender's type.
            var waitForConfirm = new WaitForConfirmMessage(message);
            waitForConfirm.TimeoutExpiredEvent += TimeoutExpiredEventHandler;

            var waitForDoneMessage = new WaitForDoneMessage(message);
            waitForDoneMessage.TimeoutExpiredEvent += TimeoutExpiredEventHandler;

            try
            {
                // Registered before sending, so a reply that arrives during SendAsync can already
                // find its waits.
                WaitForConfirmMessages.TryAdd(message.TicketNumber, waitForConfirm);
                WaitForDoneMessages.TryAdd(message.TicketNumber, waitForDoneMessage);

                var success = await Connection.SendAsync(waitForConfirm.Message.Data.ToArray()).ConfigureAwait(false);
                // A failed send removes both waits and returns default. Removing the done wait
                // also sets its event, which nothing waits on along this path.
                if (!success)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            $"Error sending '{typeof(T).Name}', TicketNumber:'0x{message.TicketNumber:X4}', Message: {ByteArrayHelper.ByteToHex(message.Data)}");
                    }

                    RemoveWaitForConfirm(waitForConfirm.Message.TicketNumber);
                    RemoveWaitForDoneAfterTimeout(waitForConfirm.Message.TicketNumber);
                    return default(T);
                }

                // Starts the confirm timer while the confirm is still pending. If the confirm wait
                // was already removed during the send, only the done timer starts. If both waits
                // are gone, no timer starts.
                if (WaitForConfirmMessages.ContainsKey(waitForConfirm.Message.TicketNumber))
                {
                    waitForConfirm.StartTimer();
                }
                else if (WaitForDoneMessages.ContainsKey(waitForDoneMessage.Message.TicketNumber))
                {
                    waitForDoneMessage.StartTimer();
                }

                // Blocks a pool thread until DoneReceived is set, for example by
                // RemoveWaitForDoneAfterTimeout. Cancelling CancellationTokenSource ends the wait
                // with an OperationCanceledException.
                await Task.Run(() =>
                        waitForDoneMessage.DoneReceived.Wait(CancellationTokenSource.Token))
                        .ConfigureAwait(false);

                // Rethrows any stored timeout before the result is read, checking the confirm wait
                // first.
                HandleExceptions(waitForConfirm, waitForDoneMessage);

                // If the wait was released by RemoveWaitForDoneAfterTimeout without a stored
                // exception, ResultMessage was set to null there, so null is returned.
                return (T)waitForDoneMessage.ResultMessage;
            }
            catch (TimeoutException timeoutException)
            {
                // Tells the two timeouts apart by which wait holds the exception. A done timeout
                // is marked with the "LostDone" key in the exception's Data, which callers can
                // test for, and the exception is then rethrown unchanged.
                if (waitForConfirm.Exception is TimeoutException)
                {
                    Console.WriteLine($"!!!!!!!!!!!!!!!!!!!!!!!!!!!!!! Timeout Confirm: 0x{waitForConfirm.Message.TicketNumber:x4} !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    // we lost the confirm
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            $"Confirm Timeout '{typeof(T).Name}', TicketNumber:'0x{message.TicketNumber:X4}', Message: {ByteArrayHelper.ByteToHex(message.Data)}");
                    }
                }
                else if (waitForDoneMessage.Exception is TimeoutException)
                {
                    Console.WriteLine(
                        $"!!!!!!!!!!!!!!!!!!!!!!!!!!!!!! Timeout Done: 0x{waitForConfirm.Message.TicketNumber:x4} !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    //we lost the done
                    timeoutException.Data.Add("LostDone", string.Empty);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            $"Done Timeout '{typeof(T).Name}', TicketNumber:'0x{message.TicketNumber:X4}', Message: {ByteArrayHelper.ByteToHex(message.Data)}");
                    }
                }

                throw;
            }
            finally
            {
                // Detaches the handler so a timer that fires later no longer reaches this
                // protocol.
                if (waitForConfirm.TimeoutExpiredEvent != null)
                {
                    waitForConfirm.TimeoutExpiredEvent -= TimeoutExpiredEventHandler;
                }

                if (waitForDoneMessage.TimeoutExpiredEvent != null)
                {
                    waitForDoneMessage.TimeoutExpiredEvent -= TimeoutExpiredEventHandler;
                }

                // Safe to repeat: entries already removed by a timeout or a failed send are
                // skipped, and the timers of any remaining entries are stopped.
                RemoveWaitForConfirm(waitForConfirm.Message.TicketNumber);
                RemoveWaitForDoneAfterTimeout(waitForConfirm.Message.TicketNumber);
            }
        }

        /// <summary>
        ///     Occurs when incomming data is received
        /// </summary>
        protected virtual void DataReceived(object sender, List<byte> data)
        {
            // Only queues the chunk; parsing happens in HandleMessages on its own thread.
            ReceivedData.Add(data);
        }

        /// <summary>
        /// A confirm error is thrown before a done error. Stored exceptions are thrown as they are,
        /// without wrapping.
        /// </summary>
        protected virtual void HandleExceptions(WaitForConfirmMessage waitForConfirm, WaitForDoneMessage waitForDoneMessage)
        {
            if (waitForConfirm.Exception != null)
            {
                throw waitForConfirm.Exception;
            }

            if (waitForDoneMessage.Exception != null)
            {
                throw waitForDoneMessage.Exception;
            }
        }

        /// <summary>
        /// Lets derived classes start the done timer for a ticket. An unknown ticket is ignored,
        /// and a wait whose timer was already stopped is not restarted.
        /// </summary>
        protected void StartDoneTimeoutTimer(uint ticketNumber)
        {
            WaitForDoneMessage waitForDoneMessage;
            if (WaitForDoneMessages.TryGetValue(ticketNumber, out waitForDoneMessage))
            {
                waitForDoneMessage.StartTimer();
            }
        }

        /// <summary>
        /// Handles a confirm timeout. <br></br>
        /// Resends the message while retries are left, otherwise sets a timeout exception.
        /// </summary>
        /// <param name="waitForConfirm"></param>
        private void HandleConfirmTimeout(WaitForConfirmMessage waitForConfirm)
        {
            Framework.Common.Utils.DebugHelper.WriteLineAsync($">>>>>>>>>>>>>>>>>>>{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} Confirm Timeout expired: 0x{waitForConfirm.Message.TicketNumber:x2}");

            // Trace with the confirm timer intervals of 100, 300 and 600 ms, where Tries counts
            // each start. The first expiry, at Tries 1, resends and restarts with 300 ms. The
            // second, at Tries 2, resends with 600 ms. The third, at Tries 3, gives up. The
            // message is therefore sent at most three times over about 1000 ms.
            if (waitForConfirm.Tries < RetryCount)
            {

                //if we got already the done and the confirm, then everything is ok
                if (!WaitForConfirmMessages.ContainsKey(waitForConfirm.Message.TicketNumber))
                {
                    // A confirm that arrived and removed the entry while the timer was firing ends
                    // the retry cycle here.
                    return;
                }

                // otherwise, we need to retry
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        $"Retry send TicketNumber:'0x{waitForConfirm.Message.TicketNumber:X4}', Message: {ByteArrayHelper.ByteToHex(waitForConfirm.Message.Data)}");
                }

                // The resend is not awaited, and its result is not checked.
                Connection.SendAsync(waitForConfirm.Message.Data.ToArray());
                waitForConfirm.RestartTimer();
            }
            else
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        $"Timeout Confirm TicketNumber:'0x{waitForConfirm.Message.TicketNumber:X4}', Message: {ByteArrayHelper.ByteToHex(waitForConfirm.Message.Data)}");
                }

                // The exception is only stored here. The waiting sender throws it after the
                // removal below sets the done event.
                waitForConfirm.Exception =
                    new TimeoutException(
                        $"Timeout during waiting for confirm message with ticket number '{waitForConfirm.Message.TicketNumber}', already retried {RetryCount}x to send!");

                RemoveWaitForConfirm(waitForConfirm.Message.TicketNumber);
                RemoveWaitForDoneAfterTimeout(waitForConfirm.Message.TicketNumber);
            }
        }

        private void HandleDoneTimeout(BaseWaitForMessage waitForDoneMessage)
        {
            Framework.Common.Utils.DebugHelper.WriteLineAsync($">>>>>>>>>>>>>>>>>>>{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} expired done timer: 0x{waitForDoneMessage.Message.TicketNumber:x2}");

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    $"Timeout Done TicketNumber:'0x{waitForDoneMessage.Message.TicketNumber:X4}', Message: {ByteArrayHelper.ByteToHex(waitForDoneMessage.Message.Data)}");
            }

            // A done timeout is never retried. The exception is stored, and the removal below
            // releases the sender, which rethrows it.
            waitForDoneMessage.Exception =
                new TimeoutException(
                    $"Timeout during waiting for done message with ticket number '{waitForDoneMessage.Message.TicketNumber}'!");

            RemoveWaitForDoneAfterTimeout(waitForDoneMessage.Message.TicketNumber);
        }

        /// <summary>
        /// Remove wait for confirm
        /// </summary>
        /// <param name="ticketNumber"></param>
        private void RemoveWaitForConfirm(uint ticketNumber)
        {
            WaitForConfirmMessage waitForConfirmMessage;
            if (WaitForConfirmMessages.TryRemove(ticketNumber, out waitForConfirmMessage))
            {
                // Stopping also marks the wait as stopped, so a later StartTimer call on it does
                // nothing.
                waitForConfirmMessage.StopTimer();

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Removed wait for confirm. TicketNumber:'0x{ticketNumber:X4}'");
                }
            }
        }

        /// <summary>
        /// Remove wait for done message after a timeout
        /// </summary>
        /// <param name="ticketNumber"></param>
        private void RemoveWaitForDoneAfterTimeout(uint ticketNumber)
        {
            WaitForDoneMessage waitForDoneMessage;
            if (WaitForDoneMessages.TryRemove(ticketNumber, out waitForDoneMessage))
            {
                waitForDoneMessage.StopTimer();

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Removed wait for done. TicketNumber:'0x{ticketNumber:X4}'");
                }
                // Clearing the result and setting the event releases SendMessageAsync, which then
                // either throws a stored exception or returns null.
                waitForDoneMessage.ResultMessage = null;

                waitForDoneMessage.DoneReceived.Set();
            }
        }



        /// <summary>
        /// Timer expiries arrive on timer threads, so these handlers can run at the same time as
        /// SendMessageAsync and the message loop.
        /// </summary>
        private void TimeoutExpiredEventHandler(object sender, EventArgs eventArgs)
        {
            if (sender is WaitForConfirmMessage)
            {
                HandleConfirmTimeout((WaitForConfirmMessage)sender);
            }
            else if (sender is WaitForDoneMessage)
            {
                HandleDoneTimeout((WaitForDoneMessage)sender);
            }
        }
    }
}
