/*
 * Binds a parameter collection to a Camera2 so that parameter edits are pushed to the device and
 * device values can be read back. Once InitParameter has subscribed the ParameterChanging handler,
 * each change is accepted or rejected by SetParameterInCamera while the camera lock is held.
 * RefreshCameraParameter goes the other way: it reads through GetParameterFromCamera and raises
 * ParameterChanged only when the value differs. Subclasses supply both device calls by overriding
 * the two virtual methods.
 */
using System;
using DorviTro.Core.Parameters;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Root class for camera parameters
    /// </summary>
    public class Camera2Parameters : ParameterCollection
    {
        //camera object binded to this parameter instance
        protected Camera2 camera;

        public new object this[string propertyName]
        {
            get { return base[propertyName]; }
            set { base[propertyName] = value; }
        }

        protected void parameterCollection_ParameterChanging(object o, EventParameterArg e)
        {
            //lock the camera while updating parameter
            Camera2 cam = this.camera;
            if (cam != null)
            {
                cam.LockEnter();
            }

            try
            {
                // The change is accepted only if the device call returns true, and the finally
                // block releases the lock even when that call throws.
                e.Accepted = SetParameterInCamera(e.ParameterName, e.ObjectParameter);
            }
            finally
            {
                if (cam != null)
                {
                    cam.LockExit();
                }
            }
        }

        protected void InitParameter()
        {
            // Must be called once before edits reach the camera; calling it again subscribes the
            // handler a second time.
            ParameterChanging += new EventHandler<EventParameterArg>(parameterCollection_ParameterChanging);
        }

       
        public bool IsParameterSupported(string parameterName)
        {
            return this.Parameters.ContainsKey(parameterName);
        }


        public object RefreshCameraParameter(string parameterName)
        {
            // With no camera, or a camera that is offline or busy, the stored value is left
            // untouched and null is returned.
            if ((camera == null) || (camera.State == DeviceState.OffLine) || (camera.State == DeviceState.Busy))
            {
                return null;
            }

            object newValue = GetParameterFromCamera(parameterName);

            object oldValue = this[parameterName];

            //trigger a parameter change otherwise
            if (!object.Equals(oldValue, newValue))
            {
                this.Parameters[parameterName] = newValue;
                OnParameterChanged(new EventParameterArg(parameterName, newValue));
            }

            return newValue;
        }

        protected virtual object GetParameterFromCamera(string parameterName)
        {
            // With this default, a refresh compares null against the stored value, so a stored 5
            // would be replaced by null and an event raised.
            return null;
        }


        /// <summary>
        /// Set parameter in camera, used by ParameterChanging events
        /// </summary>
        protected virtual bool SetParameterInCamera(string parameterName, object value)
        {
            // Returning false makes every change rejected unless a subclass overrides this.
            return false;
        }


        [Obsolete("Will be deleted")]
        protected virtual void CallParameterProperty(string parameterName, object value)
        {
        }
    }
}
