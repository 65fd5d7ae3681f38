using System;
using System.Collections.Generic;
using DorviTro.Data.Imaging;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Abstract camera which supports reading images from derived class.
    /// </summary>
    public abstract class Camera : Device, DorviTro.Core.IStorable
    {
        /// <summary>
        /// Represents a method that handles events called when the <see cref="State"/> property was changed.
        /// </summary>
        public System.EventHandler eventStateChanged;

        #region [Members]
        /// <summary>
        /// Signalizes if image has been read and method <see cref="LastImage"/> could be called.
        /// </summary>
        private System.Threading.ManualResetEvent eventImageReady = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Signalizes for internal action thread.
        /// </summary>
        private System.Threading.AutoResetEvent eventAction = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Sets or gets time in milliseconds for maximal waiting time for operation end.
        /// </summary>
        private int timeout = 5000;


        /// <summary>
        /// Target to cause data read.
        /// </summary>
        protected object target;

        /// <summary>
        /// Stores last read image.
        /// </summary>
        protected Image lastImage;

        /// <summary>
        /// Flag to allow internal action.
        /// </summary>
        private volatile bool runAction;

        /// <summary>
        /// Flag to end reading images in continuous mode.
        /// </summary>
        private volatile bool live;

        /// <summary>
        /// Stores frame per second read in the last period (time <see cref="totalTime"/>).
        /// </summary>
        private volatile uint framePerSecond;

        /// <summary>
        /// Stores time in milliseconds between last images readings.
        /// </summary>
        private volatile uint totalTime;

        /// <summary>
        /// Lists all camera parameter names are available from <see cref="GetCameraParameterNames"/>
        /// </summary>
        private List<string> cameraParameters;

        /// <summary>
        /// Thread for reading images in acquisition mode.
        /// </summary>
        private System.Threading.Thread thread;
        #endregion

        #region [Constructor]
        protected Camera()
        {

        }
        #endregion

        #region [Abstract methods]
        /// <summary>
        /// Gets camera parameters.
        /// </summary>
        public abstract CameraParameters Parameters { get; }

        /// <summary>
        /// Performed in Open method. Called from Open method to perform all operation camera parameters initialization.
        /// </summary>
        /// <returns></returns>
        protected abstract bool OnOpen();

        /// <summary>
        /// Performed in Close method. Called from Close method to perform all operation camera paramters clean on close.
        /// </summary>
        protected abstract void OnClose();
        #endregion

        #region [Event handlers and raisers]

        public delegate void ImageReady(Camera camera, Image image, object target);
        private ImageReady eventImageReadyHandler;
        /// <summary>
        /// Fires when image is ready and could be read from camera.
        /// </summary>
        public event ImageReady EventImageReady
        {
            add
            {
                // Lock-free subscribe. If another thread changed the handler between the read and
                // the exchange, CompareExchange returns the newer value and the loop retries with
                // it.
                ImageReady original = this.eventImageReadyHandler;
                ImageReady comparand;
                do
                {
                    comparand = original;
                    ImageReady newHandler = (ImageReady)Delegate.Combine(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange<ImageReady>(ref this.eventImageReadyHandler, newHandler, comparand);
                }
                while (original != comparand);
                 
            }
            remove
            {
                ImageReady original = this.eventImageReadyHandler;
                ImageReady comparand;
                do
                {
                    comparand = original;
                    ImageReady newHandler = (ImageReady)Delegate.Remove(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange<ImageReady>(ref this.eventImageReadyHandler, newHandler, comparand);
                }
                while (original != comparand);
            }
        }
        #endregion


        #region [Properties]
        /// <summary>
        /// Time in milliseconds for maximal waiting time for operation end.
        /// </summary>
        /// <value>The time.</value>
        /// <exception cref="System.TimeoutException">if operation timeouts before success.</exception>
        public int Timeout
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this.timeout;
            }
            set
            {
                this.timeout = value;
            }
        }

		/// <summary>
		/// Gets the last image.
		/// </summary>
		/// <value>The last image.</value>
        public virtual Image LastImage
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this.lastImage;
            }
        }



        /// <summary>
        /// Gets information about camera frames per second.
        /// </summary>
        /// <value>The info.</value>
        public virtual string Info
        {
            get
            {
                uint time = this.totalTime;
                double fps = 0;
                if (time > 0)
                {
                    // For example, 25 frames over 1040 ms gives 24.04 fps. Before the first full
                    // second totalTime is 0 and Info reports 0.00.
                    fps = this.framePerSecond * 1000.0 / time;
                }

                return string.Format("Speed[{0}fps]", fps.ToString("F2"));
            }
        }



		/// <summary>
		/// Gets or sets If true, then camera will read images in acquisition mode.
		/// </summary>
        /// <value><c>true</c> if live; otherwise, <c>false</c>.</value>
        public bool Live
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this.live;
            }
            set
            {
                // Only a real change acts. Setting the same value again does not call
                // OnLiveChanged.
                if (value != this.live)
                {
                    this.live = value;
                    OnLiveChanged();

                    // Leaving live mode returns a grabbing camera to Live and calls
                    // UnlockWaitForNewFrame, which does nothing here unless overridden. A closed,
                    // opening or failed camera keeps its state.
                    if (!this.live)
                    {
                        lock ( this ) if ( this.State == DeviceState.Busy ) this.State = DeviceState.Live;
                        this.UnlockWaitForNewFrame();
                    }
                }
            }
        }

        /// <summary>
        /// Gets all camera parameter names are available from <see cref="GetCameraParameter"/> or returns null.
        /// </summary>
        public virtual List<string> CameraParameterNames
        {
            get
            {
                // Before the names are loaded, the camera is asked on every call and nothing is
                // cached.
                if (this.cameraParameters == null)
                {
                    return GetCameraParameterNames();
                }
                else
                {
                    return this.cameraParameters;
                }
            }
        }
        #endregion


        #region [Methods]
		/// <summary>
		/// Waits for <see cref="LastImage"/> to be ready.
		/// </summary>
		/// <param name="millisecondsTimeout">The milliseconds timeout.</param>
		/// <returns></returns>
        public bool WaitForImage(int millisecondsTimeout)
        {
            return WaitForImage(millisecondsTimeout, false);
        }

        public virtual bool WaitForImage(int millisecondsTimeout, bool exitContext)
        {
            bool result = false;
            // Close, Error and any other state not listed yield false.
            switch (this.State)
            {
                case DeviceState.Busy:
                    if ( !Live )
                    {
                        // While live, a Grabbing camera returns false at once instead of waiting.
                        result = eventImageReady.WaitOne(millisecondsTimeout, exitContext);
                    }
                    break;
                case DeviceState.Idle:
                    result = eventImageReady.WaitOne(millisecondsTimeout, exitContext);
                    // The event is manual-reset, so it has to be reset by hand after the wait.
                    eventImageReady.Reset();
                    break;
                case DeviceState.Live:
                    // Live means idle with a frame already delivered, so there is no wait.
                    result = true;
                    break;
            }
            return result;
        }


        /// <summary>
        /// Optimalized way to read Image. Asynchronus call of reading image. Awaits <see cref="LastImage"/> to be ready und tries to execute OnGrab in non acquisition mode.
        /// </summary>
        /// <returns>Image if operation succeed, otherwise false.</returns>
        public virtual bool AsyncGrab(object target)
        {
            bool result = false;
            result = WaitForImage(this.Timeout);
            if ( result )
            {
                // Stored before the state change, because the work thread hands target to the
                // ImageReady handlers.
                this.target = target;
                this.State = DeviceState.Busy;
            }
            return result;
        }

        /// <summary>
        /// Synchronus. Reads new image to object. Awaits <see cref="LastImage"/> to be ready und tries <see cref="AsyncGrab"/>.
        /// </summary>
        /// <returns></returns>
        public virtual Image Grab(object target)
        {
            Image res = null;

            bool asyncres = this.AsyncGrab(target);

            // After AsyncGrab the state is Grabbing, so this waits for the work thread to finish
            // the frame.
            bool syncres = this.WaitForImage(this.Timeout);
            
            // Returns null if the camera was not ready within Timeout or the frame did not arrive
            // within Timeout. That can take up to 2 x Timeout, e.g. 10000 ms at the default 5000.
            if (asyncres)
            {
                if (syncres)
                {
                    res = this.lastImage;
                }
            }
            return res;
        }

        /// <summary>
        /// Simplify getting camera parameters. Needs know about the parameter name from Vendor manual.
        /// </summary>
        /// <param name="parameterName">Camera parameter name (see Vendor manual).</param>
        /// <param name="parameterValue">Camera parameter vaue (see Vendor manual).</param>
        /// <returns></returns>
        public bool GetParameter(string parameterName, out object parameterValue)
        {
            parameterValue = null;

            // cameraParameters is filled only by RefreshCameraParameters, so every name is
            // unsupported until that has run.
            if ( !IsParameterSupported(parameterName) )
            {
                DorviTro.Core.Diagnostics.Trace.Write(DorviTro.Core.Diagnostics.TraceTypes.Error, string.Format("Unsupported parameter {0}", parameterName));
                return false;
            }
            
            parameterValue = GetCameraParameter(parameterName);

            // A null value from the camera counts as failure.
            return parameterValue != null;
        }

        /// <summary>
        /// Simplify setting camera parameters. Needs know about the parameter name from Vendor manual.
        /// </summary>
        /// <param name="parameterName">Camera parameter name (see Vendor manual).</param>
        /// <param name="value">Camera parameter vaue (see Vendor manual).</param>
        /// <returns></returns>
        public bool SetParameter(string parameterName, object value)
        {
            if (!IsParameterSupported(parameterName))
            {
                DorviTro.Core.Diagnostics.Trace.Write(DorviTro.Core.Diagnostics.TraceTypes.Error, string.Format("Unsupported parameter {0}", parameterName));
                return false;
            }

            return SetCameraParameter(parameterName, value);
        }



		/// <summary>
		/// Opens this instance.
		/// </summary>
        public override void Open()
        {
            // Open proceeds only from Close. Calling it in any other state, or a false result from
            // OnOpen, ends in Error.
            if ( this.State == DeviceState.OffLine && OnOpen() )
            {
                this.State = DeviceState.Idle;
                // Blocks with no timeout until the Live case of OnDeviceStateChanged sets
                // eventImageReady. If the state never reaches Live, Open does not return.
                eventImageReady.WaitOne(); //Makes sence when Camera.Open is called in SynchronizingObject.BeginInvoke				
            }
            else
            {
                this.State = DeviceState.Error;
            }
        }

		/// <summary>
		/// Closes this instance.
		/// </summary>
        public override void Close()
        {
            lock ( this ) this.State = DeviceState.OffLine;

            if ( this.thread != null )
            {
                if ( this.thread.Join(this.Timeout) )
                {
                    System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                    while ( this.thread.IsAlive && watch.ElapsedMilliseconds < this.Timeout )
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                this.thread = null;
            }
            // OnClose runs even if the thread did not end within Timeout.
            OnClose();
        }

        /// <summary>
        /// Quick query if a specific parameter name is supported.
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public bool IsParameterSupported(string parameterName)
        {
            return this.cameraParameters != null && this.cameraParameters.Contains(parameterName);
        }


        /// <summary>
        /// Generates an image on each <see ref="Grab"/> call.
        /// Can be overriden to create an image of your own pixel format.
        /// </summary>
        /// <param name="live"></param>
        /// <returns></returns>
        protected unsafe virtual Image OnGrab(bool live)
        {
            // Default test pattern: 512 x 512, 8 bits, one channel. Each byte is x + y wrapped to
            // a byte, e.g. x = 200, y = 100 gives 44. The inner loop runs over y, so index = x *
            // Height + y.
            Image image = new Image(512, 512, 8, 1);
            int index = 0;
            for ( int x = 0 ; x < image.Width ; x++ )
            {
                for ( int y = 0 ; y < image.Height ; y++ )
                {
                    ((byte*)image.Data)[index++] = (byte)(x + y);
                }
            }

            return image;
        }
        #endregion


        #region Internal implementation

        /// <summary>
        /// Reacts to device state changes.
        /// </summary>
        protected override void OnDeviceStateChanged()
        {
            switch ( this.State )
            {
                case DeviceState.Busy: //If state is changed to Grabbing, then run thread
                    // Reset comes before Set, so a signal left by the previous frame is not taken
                    // as completion of this grab.
                    this.eventImageReady.Reset();
                    this.eventAction.Set();
                    break;

                case DeviceState.Live:
                    // Releases WaitForImage and the wait in Open.
                    this.eventImageReady.Set();
                    break;

                case DeviceState.Idle:
                    this.Live = false;
                    this.runAction = true;
                    // A new work thread starts on every change to Ready. IsBackground keeps it
                    // from holding the process open.
                    this.thread = new System.Threading.Thread(this.Action);
                    this.thread.IsBackground = true;
                    this.thread.Start();
                    break;

                case DeviceState.OffLine:
                    // runAction is cleared before the wake-up, so the thread sees false right
                    // after its WaitOne.
                    this.runAction = false;
                    this.eventAction.Set();
                    // Later waits block until a new frame is signalled.
                    this.eventImageReady.Reset();
                    break;
            }
        }


        /// <summary>
        /// Is called from thread function Action in derived class, if image is ready to be read
        /// </summary>
        /// <param name="image"></param>
        /// <param name="target"></param>
        protected void OnImageReady(Image image, object target)
        {
            // A local copy keeps an unsubscribe on another thread from nulling the handler between
            // the check and the call. Handlers run on the work thread.
            ImageReady handler = this.eventImageReadyHandler;
            if (handler != null)
            {
                handler(this, image, target);
            }
        }


        /// <summary>
        /// Is raised when image acquisition mode changed..
        /// </summary>
        protected virtual void OnLiveChanged()
        {
        }

        /// <summary>
        /// Gets all camera parameter names from camera.
        /// </summary>
        /// <returns></returns>
        protected virtual List<string> GetCameraParameterNames()
        {
            return new List<string>();
        }

        /// <summary>
        /// Gets value for specific parameter.
        /// </summary>
        /// <param name="parameterName">Camera parameter name (see Vendor manual).</param>
        /// <returns></returns>
        protected virtual object GetCameraParameter(string parameterName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets value for specific parameter.
        /// </summary>
        /// <param name="parameterName">Camera parameter name (see Vendor manual).</param>
        /// <param name="value">Camera parameter vaue (see Vendor manual).</param>
        /// <returns></returns>
        protected virtual bool SetCameraParameter(string parameterName, object value)
        {
            throw new NotSupportedException();
        }



        /// <summary>
        /// Refreshes all camera parameters with internal values or with default values.
        /// </summary>
        protected void RefreshCameraParameters()
        {
            this.cameraParameters = GetCameraParameterNames();

            // With empty Parameters the names are still stored, but no value is written or read.
            if ( Parameters.Count == 0 ) return;

            KeyValuePair<string, object> param = new KeyValuePair<string, object>() ;
            foreach ( var paramName in this.cameraParameters )
            {
                // Stored values take priority and are written to the camera. Only names without a
                // stored value are read from the camera, and null results are not stored.
                if ( Parameters.FindParameter(paramName, out param) ) //Pokus se najit v samostatnem listu Parameters
                {
                    SetCameraParameter(param.Key, param.Value);
                }
                else //Jiank se dotaz primo kamery
                {
                    var value = GetCameraParameter(paramName);
                    if ( value != null )
                    {
                        Parameters[paramName] = value;
                    }
                }
            }
        }


        public virtual void UnlockWaitForNewFrame()
        {

        }

        #endregion


        #region [Internal camera work thread implementation]

        /// <summary>
        /// Thread body for runnig grab and processing images from camera.
        /// </summary>
        private void Action()
        {
            // Pins the work thread to the first processor (mask 1).
            DorviTro.Core.Windows.Api.SetThreadAffinityMask(DorviTro.Core.Windows.Api.GetCurrentThread(), 1);

            // Parameters are pushed to or read from the camera before State becomes Live, so they
            // are in place by the time Open stops waiting. Until this runs, no name counts as
            // supported.
            RefreshCameraParameters();

            this.State = DeviceState.Live;

            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            uint frames = 0;

            while (this.runAction)
            {
                // eventAction is auto-reset, so each Set releases exactly one pass and one
                // Grabbing request yields one frame.
                eventAction.WaitOne();

                // Close clears runAction before it sets eventAction, so this check ends the thread
                // on that wake-up instead of grabbing one more frame.
                if (!this.runAction) return;

                try
                {
                    bool isLive = Live;

                    System.Diagnostics.Stopwatch grabWatch = System.Diagnostics.Stopwatch.StartNew();
                    this.lastImage = OnGrab(isLive);
                    grabWatch.Stop();

                    OnImageReady(this.lastImage, this.target);

                    // In live mode the thread signals itself and grabs again at once. In single
                    // mode it returns to Live, whose state case sets eventImageReady and releases
                    // WaitForImage, unless Close has set OffLine during the grab.
                    if ( live ) eventAction.Set();
                    else lock ( this ) if ( this.State == DeviceState.Busy ) this.State = DeviceState.Live;

                    frames += 1;
                    // Publishes the count once more than a second has passed. For example, 31
                    // frames in 1012 ms gives 31 * 1000 / 1012 = 30.63 fps in Info. If frames stop
                    // arriving, the last values stay.
                    if (watch.ElapsedMilliseconds > 1000)
                    {
                        this.totalTime = (uint)watch.ElapsedMilliseconds;
                        watch.Reset();
                        this.framePerSecond = frames;
                        frames = 0;
                        watch.Start();
                    }
                }
				catch ( CameraException ex )
				{
                    // A CameraException only skips this frame and the loop keeps running. State
                    // stays Grabbing and lastImage keeps the previous frame, so a waiting Grab
                    // times out. Any other exception ends the thread.
                    DorviTro.Core.Diagnostics.Trace.Write(ex);
				}
            }

        }
        #endregion

        #region [IStorable]
        public void Load(DorviTro.Core.Utils.CfgNode node)
        {
            // Only Parameters are persisted. Timeout and Live are not.
            Parameters.Load(node);
        }

        public void Save(DorviTro.Core.Utils.CfgNode node)
        {
            Parameters.Save(node);
        }

		
		#endregion
	}
}
