/*
 * Holds one light output level and reports user-made changes asynchronously. A normal set is
 * clamped to the static MinLightValue..MaxLightValue range, which every instance shares. Setting
 * UpdateFromFW to true first makes the next value be stored raw, with no clamp and no event.
 * Writing Handshake zeroes Timeout.
 */
using System;

namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// Light output level. User sets are clamped to the shared MinLightValue..MaxLightValue range,
    /// and OutputChanged is raised only when the stored value really changes by a set that did not
    /// come from the firmware.
    /// </summary>
    public class Lights
    {
        private int value = 10;

        private bool updateFromFW;
        private int handshake;
        private int timeout;

        public event EventHandler OutputChanged;

        public int Value
        {
            get { return value; }
            set
            {
                // Clamping happens before the change test, so with Max 10 and the stored value
                // already 10, setting 15 is clamped to 10 and raises nothing.
                if (value > _maxLightValue && updateFromFW == false)
                {
                    value = _maxLightValue;
                }
                else if (value < _minLightValue && updateFromFW == false)
                {
                    value = _minLightValue;
                }

                if (this.value != value && updateFromFW == false)
                {
                    this.value = value;
                    OnOutputChanged();
                }

                // The firmware flag is one-shot and is cleared on every set, so each
                // firmware-sourced set needs UpdateFromFW raised again just before it.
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
      
        private void OnOutputChanged()
        {
            if (OutputChanged != null)
            {
                // BeginInvoke queues each subscriber separately on the thread pool, so the setter
                // returns before handlers run and handlers may overlap one another.
                foreach (EventHandler handler in OutputChanged.GetInvocationList())
                    handler.BeginInvoke(this, null, null, null);
            }
        }

        private static int _maxLightValue = 10;
        private static int _minLightValue = 0;

        public static int MaxLightValue
        {
            get { return _maxLightValue; }
            set { _maxLightValue = value; }
        }

        public static int MinLightValue
        {
            get { return _minLightValue; }
            set { _minLightValue = value; }
        }
    }
}
