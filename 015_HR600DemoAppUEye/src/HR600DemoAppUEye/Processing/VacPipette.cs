/*
 * Holds the on/off state of the pipette vacuum, starting false. A set that changes it raises
 * VacPipetteChanged with one BeginInvoke per subscriber, so the setter does not wait for handlers.
 * With UpdateFromFW true, the next set is stored quietly and the flag drops back to false.
 * Handshake is a bool whose write zeroes Timeout.
 */
using System;

namespace HR600DemoAppUEye.Processing
{
    public class VacPipette
    {
        private bool value = false;

        private bool updateFromFW;
        private bool handshake;
        private int timeout;

        public event EventHandler VacPipetteChanged;

        public bool Value
        {
            get { return value; }
            set
            {
                if (this.value != value && updateFromFW == false)
                {
                    this.value = value;
                    OnVacPipetteChanged();
                }

                // Reached on every set, so firmware and user sets alike end with the flag false.
                updateFromFW = false;
                this.value = value;
            }
        }

        public bool UpdateFromFW
        {
            get { return updateFromFW; }
            set { updateFromFW = value; }
        }

        public bool Handshake
        {
            get { return handshake; }
            set { handshake = value; timeout = 0; }
        }

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        private void OnVacPipetteChanged()
        {
            if (VacPipetteChanged != null)
            {
                foreach (EventHandler handler in VacPipetteChanged.GetInvocationList())
                    handler.BeginInvoke(this, null, null, null);
            }
        }        
    }
}
