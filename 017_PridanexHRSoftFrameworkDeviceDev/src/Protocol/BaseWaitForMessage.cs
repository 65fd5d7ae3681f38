/*
 * Wraps an awaited message with a one-shot timer that raises TimeoutExpiredEvent when it elapses.
 * StopTimer is final: it sets _alreadyStopped under _syncRoot, after which StartTimer does nothing
 * and an elapsed callback raises nothing. An exception from a timeout handler is stored in
 * Exception instead of escaping the timer callback.
 */
using System;
using System.Timers;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Message;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Protocol
{
    public abstract class BaseWaitForMessage
    {
        private readonly object _syncRoot = new object();

        public EventHandler TimeoutExpiredEvent;

        /// <summary>
        /// Never reset once set, so after a stop this instance cannot raise a timeout again.
        /// </summary>
        private bool _alreadyStopped;

        protected BaseWaitForMessage(IMessage message)
        {
            Message = message;
            // AutoReset is off: the timer fires once per start, and StartTimer/RestartTimer arm it
            // again for the next wait.
            Timer = new Timer {AutoReset = false};

            Timer.Elapsed += (sender, args) =>
            {
                try
                {
                    lock (_syncRoot)
                    {
                        if (_alreadyStopped)
                        {
                            return;
                        }
                    }
                    TimeoutExpiredEvent?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    // The caller can check Exception afterwards to see whether a timeout handler
                    // failed.
                    Exception = ex;
                }
            };
        }

        protected Timer Timer { get; }

        public Exception Exception { get; set; }

        public IMessage Message { get; }

        public virtual int Timeout { get; protected set; }

        /// <summary>
        /// Starts the timeout timer unless it has already been stopped
        /// </summary>
        public virtual void StartTimer()
        {
            lock (_syncRoot)
            {
                if (_alreadyStopped)
                {
                    return;
                }
                Timer.Start();
            }
        }

        public void StopTimer()
        {
            lock (_syncRoot)
            {
                // The flag is set together with Stop under the lock, so an elapsed callback that
                // is already running checks it and returns without raising the event.
                _alreadyStopped = true;
                Timer.Stop();
            }
        }
    }
}
