/*
 * Stores an integer pipette-motor value that starts at -1. MotorPipetteChanged is raised, through
 * a separate thread-pool call per subscriber, only when a non-firmware set brings a different
 * value of zero or more. Every set stores the value and clears UpdateFromFW, so that flag covers
 * just one set. Writing Handshake zeroes Timeout.
 */
using System;

namespace HR600DemoAppUEye.Processing
{
    public class MotorPipette
    {
        private int value = -1;

        private bool updateFromFW;
        private int handshake;
        private int timeout;

        public event EventHandler MotorPipetteChanged;

        public int Value
        {
            get { return value; }
            set
            {
                // Example: with 3 stored, setting 3 gives no event, setting 7 gives one, and
                // setting -1 stores -1 with none.
                if (value >= 0 && this.value != value && updateFromFW == false)
                {
                    this.value = value;
                    OnMotorPipetteChanged();
                }

                updateFromFW = false;
                this.value = value;
            }
        }

        public bool UpdateFromFW
        {
            get { return updateFromFW; }
            set { updateFromFW = value; }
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
      
        private void OnMotorPipetteChanged()
        {
            if (MotorPipetteChanged != null)
            {
                foreach (EventHandler handler in MotorPipetteChanged.GetInvocationList())
                    handler.BeginInvoke(this, null, null, null);
            }
        }
    }
}
