/*
 * Base for every device: it holds a DeviceState, notifies on changes and stores the last error
 * message. State has a protected setter, so only derived classes move it. Each real change runs
 * OnDeviceStateChanged and then StateChanged under a lock. Disposing through IDisposable calls
 * Close.
 */
using System;
using System.Collections.Generic;
using DorviTro.Core;


namespace DorviTro.Devices
{
    public enum DeviceState
    {
        OffLine,
        Initialization,
        Idle,
        Busy,
        Error,
        Live
    }
    public abstract class Device:TalvorioObject,IDisposable
    {
        #region Private Properties

        /// <summary>
        /// A device starts OffLine until a subclass opens it.
        /// </summary>
        private DeviceState state = DeviceState.OffLine;

        private EventHandler stateChanged;

        #endregion

        #region Constructor
        protected Device():base()
        {
            // The full type name, e.g. DorviTro.Devices.Communication.SerialPort, stays until a
            // subclass sets a shorter one.
            Name = this.GetType().ToString();
            
        }
        #endregion

        #region public Properties

        public DeviceState State
        {
            get
            {
                return state;
            }
            protected set
            {
                // Setting the same state is a no-op: neither the hook nor the subscribers run.
                if (state != value)
                {
                    // Holding the lock while handlers run serializes concurrent notifications. A
                    // handler that changes State on the same thread re-enters, because Monitor
                    // locks are reentrant.
                    lock (lockState)
                    {
                        state = value;
                        OnDeviceStateChanged();
                        if(stateChanged != null)
                            stateChanged(this, new EventArgs());
                    }
                }
            }
        }

        #endregion

        #region public events

        public event EventHandler StateChanged
        {
            add
            {
                // Lock-free add: build a combined delegate from a snapshot and swap it in only if
                // no other thread changed the field meanwhile; otherwise retry with the newer
                // value.
                EventHandler backupEvent = stateChanged;
                EventHandler compareEvent;

                do
                {
                    compareEvent = backupEvent;
                    EventHandler newEvent = (EventHandler)Delegate.Combine(compareEvent, value);
                    backupEvent = System.Threading.Interlocked.CompareExchange(ref stateChanged, newEvent, compareEvent);
                } while (backupEvent != compareEvent);
            }
            remove
            {
                EventHandler backupEvent = stateChanged;
                EventHandler compareEvent;

                do
                {
                    compareEvent = backupEvent;
                    // Same retry loop as add, removing the handler from the snapshot instead.
                    EventHandler newEvent = (EventHandler)Delegate.Remove(compareEvent, value);
                    backupEvent = System.Threading.Interlocked.CompareExchange(ref stateChanged, newEvent, compareEvent);
                } while (backupEvent != compareEvent);
            }
        }
        #endregion

        #region abstract methods
        protected abstract void OnDeviceStateChanged();

        public abstract void Open();

        public abstract void Close();
        #endregion


        #region Error Handling
        /// <summary>
        /// Written by subclasses when they catch a failure; successful operations shown here leave
        /// it unchanged.
        /// </summary>
        protected string lastErrorMsg = String.Empty;

        public string LastErrorMsg
        {
            get { return lastErrorMsg; }
        }

        #endregion

        private object lockState = new object();
        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, reachable through an IDisposable reference or a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Close();
        }

        #endregion
    }
}
