/*
 * Holds one motor position value that starts at -1 and notifies subscribers asynchronously when a
 * user set changes it. MotorHeadChanged fires only if the new value is zero or more, differs from
 * the stored one, and UpdateFromFW is false. The value is stored and the firmware flag cleared on
 * every set either way. Writing Handshake zeroes Timeout.
 */
using System;

namespace HR600DemoAppUEye.Processing
{
    public class MotorHead
    {
        private int value = -1;

        private bool updateFromFW;
        private int handshake;
        private int timeout;

        public event EventHandler MotorHeadChanged;

        public int Value
        {
            get { return value; }
            set
            {
                // A negative set such as -5 is still stored below, just without an event.
                if (value >= 0 && this.value != value && updateFromFW == false)
                {
                    this.value = value;
                    OnMotorHeadChanged();
                }

                updateFromFW = false;
                this.value = value;
            }
        }

        public bool UpdateFromFW
        {
            get { return updateFromFW; }
            set { updateFromFW = value;  }
        }

        public int Handshake
        {
            get { return handshake; }
            set { handshake = value; timeout = 0; }
        }

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        private void OnMotorHeadChanged()
        {
            EventHandler handler = MotorHeadChanged;
            if (handler != null)
            {
                foreach (EventHandler h in handler.GetInvocationList())
                {
                    h.BeginInvoke(this, null, null, null);
                }
            }
        }
    }
}
