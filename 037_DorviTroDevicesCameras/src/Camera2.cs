using System;
using System.Collections.Generic;
using DorviTro.Data.Imaging;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Base camera class.
    /// </summary>
    public abstract class Camera2 : Device, ICamera, DorviTro.Core.IStorable
    {
        public delegate void ImageReady(Camera2 camera2, Image image, object target);
        private ImageReady eventImageReadyHandler;
        /// <summary>
        /// Fires when the image is ready and can be read from the camera.
        /// </summary>
        public event ImageReady EventImageReady
        {
            add
            {
                // Lock-free subscribe. The loop retries whenever another thread replaced the
                // handler between the read and CompareExchange.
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

		#region [Members]
        /// <summary>
        /// Lists all camera parameter names are available from <see cref="GetCameraParameterNames"/>
        /// </summary>
        protected List<string> cameraParameters;

        /// <summary>
        /// Stores the last shot image.
        /// </summary>
        protected Image lastImage;

        /// <summary>
        /// Target to cause data read.
        /// </summary>
        protected object target;

        /// <summary>
        /// Signalizes if image has been read and method <see cref="LastImage"/> could be called.
        /// </summary>
        protected System.Threading.ManualResetEvent eventImageRequestDone = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Signalizes for internal action thread.
        /// </summary>
        private System.Threading.AutoResetEvent eventPerformImageRequest = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// The thread for capturing images in acquisition mode.
        /// </summary>
        private System.Threading.Thread thread;

        /// <summary>
        /// Stores frame per second read in the last period (time <see cref="totalTime"/>).
        /// </summary>
        private volatile uint framePerSecond;

        /// <summary>
        /// Flag to end reading images in continuous mode.
        /// </summary>
        protected volatile bool live;

        /// <summary>
        /// Stores time in milliseconds between last images readings.
        /// </summary>
        private volatile uint totalTime;

        /// <summary>
        /// Flag to permit internal action.
        /// </summary>
        private volatile bool runAction;

        /// <summary>
        /// Sets or gets time in milliseconds for maximal waiting time for operation end.
        /// </summary>
        private int timeout = 5000;

        /// <summary>
        /// Camera parameters handler
        /// </summary>
        protected Camera2Parameters parameters;

        /// <summary>
        /// Lock for thread safety if you want to take something from cameras image queues while capturing
        /// </summary>
        protected object threadLock = new object();

		public bool SetParametersOnOpen = true;

        private Action eventLiveStopErrorHandler;
        private Action eventLiveStartErrorHandler;
        private Action eventSingleAcquisitionTimeOutHandler;
        private Action<int> eventLiveAcquisitionErrorHandler;
        #endregion

		#region [Constructor]
		protected Camera2()
		{

		}

        /// <summary>
        /// Closes a camera that was never closed explicitly, so OnClose still runs.
        /// </summary>
        ~Camera2()
        {
            if ( this.State != DeviceState.OffLine )
            {
                Close();
            }
        }
		#endregion

        #region [Abstract methods]
        /// <summary>
        /// In the <see cref="Action"/> thread this method will be called for capturing image in the desired mode.
        /// </summary>
        /// <param name="live">
        /// True if needed the continuous mode. False if single acquisition.
        /// </param>
        /// <returns></returns>
        protected abstract Image GetImageFromCamera(bool live);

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

		#region [Properties]
        /// <summary>
        /// Provides access to the camera parameters holder. See <see cref="DorviTro.Devices.Cameras.Camera2Parameters"/>
        /// </summary>
        public virtual Camera2Parameters Parameters { get { return parameters; } }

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
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the last image.
        /// </summary>
        /// <value>The last image.</value>
        public virtual Image LastImage
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return lastImage;
            }
            set
            {
                lastImage = value;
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
                uint time = totalTime;
                double fps = 0;
                if (time > 0)
                {
                    // For example, 30 frames over 1020 ms gives 29.41 fps. Until the first second
                    // has passed, totalTime is 0 and 0.00 is shown.
                    fps = framePerSecond * 1000.0 / time;
                }

                return string.Format("Speed[{0}fps]", fps.ToString("F2"));
            }
        }


		/// <summary>
		/// Gets or sets If true, then camera will read images in acquisition mode.
		/// </summary>
        /// <value><c>true</c> if live; otherwise, <c>false</c>.</value>
        public virtual bool Live
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Read-only here; derived classes set the protected live field.
                return live;
            }
        }

        /// <summary>
        /// Gets all camera parameter names are available from <see cref="GetCameraParameter"/> or returns null.
        /// </summary>
        public virtual List<string> CameraParameterNames
        {
            get
            {
                // The names are not cached when asked for here.
                return cameraParameters ?? GetCameraParameterNames();

            }
        }

		/// <summary>
		/// Fires when error happen while live acquisition
		/// </summary>
		public event Action LiveStopError
		{
			add
			{
				Action original = this.eventLiveStopErrorHandler;
				Action comparand;
				do
				{
					comparand = original;
					Action newHandler = (Action)Delegate.Combine(comparand, value);
					original = System.Threading.Interlocked.CompareExchange<Action>(ref this.eventLiveStopErrorHandler, newHandler, comparand);
				}
				while ( original != comparand );
			}
			remove
			{
				Action original = this.eventLiveStopErrorHandler;
				Action comparand;
				do
				{
					comparand = original;
					Action newHandler = (Action)Delegate.Remove(comparand, value);
					original = System.Threading.Interlocked.CompareExchange<Action>(ref this.eventLiveStopErrorHandler, newHandler, comparand);
				}
				while ( original != comparand );
			}
		}

		/// <summary>
		/// Raises LiveStopError
		/// </summary>
		protected virtual void OnLiveStopError()
		{
			// Copied first so a concurrent unsubscribe cannot null the handler between the check
			// and the call.
			Action handler = this.eventLiveStopErrorHandler;
			if ( handler != null )
			{
				handler();
			}
		}

		/// <summary>
		/// Fires when error happen while start of live mode asquisition
		/// </summary>
		public event Action LiveStartError
		{
			add
			{
				Action original = this.eventLiveStartErrorHandler;
				Action comparand;
				do
				{
					comparand = original;
					Action newHandler = (Action)Delegate.Combine(comparand, value);
					original = System.Threading.Interlocked.CompareExchange<Action>(ref this.eventLiveStartErrorHandler, newHandler, comparand);
				}
				while ( original != comparand );
			}
			remove
			{
				Action original = this.eventLiveStartErrorHandler;
				Action comparand;
				do
				{
					comparand = original;
					Action newHandler = (Action)Delegate.Remove(comparand, value);
					original = System.Threading.Interlocked.CompareExchange<Action>(ref this.eventLiveStartErrorHandler, newHandler, comparand);
				}
				while ( original != comparand );
			}
		}

		/// <summary>
		/// Raises LiveStartError
		/// </summary>
		protected virtual void OnLiveStartError()
		{
			Action handler = this.eventLiveStartErrorHandler;
			if ( handler != null )
			{
				handler();
			}
		}

		/// <summary>
		/// Fires when error happen while the aquisition of single image.
		/// </summary>
		public event Action<int> LiveAcquisitionError
		{
			add
			{
				Action<int> original = this.eventLiveAcquisitionErrorHandler;
				Action<int> comparand;
				do
				{
					comparand = original;
					Action<int> newHandler = (Action<int>)Delegate.Combine(comparand, value);
					original = System.Threading.Interlocked.CompareExchange<Action<int>>(ref this.eventLiveAcquisitionErrorHandler, newHandler, comparand);
				}
				while( original != comparand );
			}
			remove
			{
				Action<int> original = this.eventLiveAcquisitionErrorHandler;
				Action<int> comparand;
				do
				{
					comparand = original;
					Action<int> newHandler = (Action<int>)Delegate.Remove(comparand, value);
					original = System.Threading.Interlocked.CompareExchange<Action<int>>(ref this.eventLiveAcquisitionErrorHandler, newHandler, comparand);
				}
				while ( original != comparand );
			}
		}

		/// <summary>
		/// Raises LiveAcquisitionError
		/// </summary>
		protected virtual void OnLiveAqcuisitionError(int error)
		{
			Action<int> handler = this.eventLiveAcquisitionErrorHandler;
			if ( handler != null )
			{
				handler(error);
			}
		}

		/// <summary>
		/// Fires when the image acquisition timeout has been reached
		/// </summary>
		public event Action SingleAcquisitionTimeOut
		{
			add
			{
				Action original = this.eventSingleAcquisitionTimeOutHandler;
				Action comparand;
				do
				{
					comparand = original;
					Action newHandler = (Action)Delegate.Combine(comparand, value);
					original = System.Threading.Interlocked.CompareExchange<Action>(ref this.eventSingleAcquisitionTimeOutHandler, newHandler, comparand);
				}
				while ( original != comparand );
			}
			remove
			{
				Action original = this.eventSingleAcquisitionTimeOutHandler;
				Action comparand;
				do
				{
					comparand = original;
					Action newHandler = (Action)Delegate.Remove(comparand, value);
					original = System.Threading.Interlocked.CompareExchange<Action>(ref this.eventSingleAcquisitionTimeOutHandler, newHandler, comparand);
				}
				while ( original != comparand );
			}
		}

		/// <summary>
		/// Raises SingleAquisitionTimeOut
		/// </summary>
		protected virtual void OnSingleAcquisitionTimeOut()
		{
			Action handler = this.eventSingleAcquisitionTimeOutHandler;
			if ( handler != null )
			{
				handler();
			}
		}
		#endregion


		#region [Methods]
		/// <summary>
		/// Waits for <see cref="LastImage"/> to be ready.
		/// </summary>
		/// <param name="millisecondsTimeout"></param>
		/// <returns></returns>
        public bool WaitForEventImageRequestDone(int millisecondsTimeout)
        {
			return WaitForEventImageRequestDone(millisecondsTimeout, false);
        }

		public virtual bool WaitForEventImageRequestDone(int millisecondsTimeout, bool exitContext)
        {
            bool result = false;
            // Close, Error and any other state not listed yield false.
            switch (State)
            {
                case DeviceState.Busy:
						// Unlike Camera, this waits even while live.
						result = eventImageRequestDone.WaitOne(millisecondsTimeout, exitContext);
                    break;
                case DeviceState.Idle:
					result = eventImageRequestDone.WaitOne(millisecondsTimeout, exitContext);
					// The event is manual-reset, so it has to be reset by hand after the wait.
					eventImageRequestDone.Reset();
                    break;
                case DeviceState.Live:
                    // Live is set just before eventImageRequestDone, so this waits for that Set.
                    result = eventImageRequestDone.WaitOne(millisecondsTimeout, exitContext);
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
			bool result = WaitForEventImageRequestDone(Timeout);
            if ( result )
            {
                this.target = target;
                State = DeviceState.Busy;
				// Reset comes before Set, so the completion left by the previous frame is not
				// taken for this one.
				eventImageRequestDone.Reset();
				eventPerformImageRequest.Set();
            }
            return result;
        }

        /// <summary>
        /// Synchronous. Reads new image to object. Awaits <see cref="LastImage"/> to be ready und tries <see cref="AsyncGrab"/>.
        /// </summary>
        /// <returns></returns>
        public virtual Image Grab(object target)
        {
            Image res = null;

			// Repeats the steps of AsyncGrab inline, so an override of AsyncGrab does not change
			// Grab.
			bool asyncres = WaitForEventImageRequestDone(Timeout);

            if (asyncres) 
			{
				this.target = target;
				State = DeviceState.Busy;
				eventImageRequestDone.Reset();
				eventPerformImageRequest.Set();
            }

			// State is now Grabbing, so this blocks until the work thread sets
			// eventImageRequestDone. Each wait can take up to Timeout, 10000 ms in all at the
			// default 5000.
			bool syncres = WaitForEventImageRequestDone(Timeout);
            
            if (asyncres)
            {
                if (syncres)
                {
                    // Can be null when GetImageFromCamera returned null.
                    res = lastImage;
                }
            }
            return res;
        }

        /// <summary>
        /// Simplify getting camera parameters. Needs know about the parameter name from vendor manual.
        /// </summary>
        /// <param name="parameterName">Camera parameter name (see vendor manual).</param>
        /// <param name="parameterValue">Camera parameter value (see vendor manual).</param>
        /// <returns></returns>
        public virtual bool GetParameter(string parameterName, out object parameterValue)
        {
            parameterValue = null;

            if ( !IsParameterSupported(parameterName) )
            {
                DorviTro.Core.Diagnostics.Trace.Write(DorviTro.Core.Diagnostics.TraceTypes.Error, string.Format("Unsupported parameter {0}", parameterName));
                return false;
            }

            parameterValue = GetCameraParameter(parameterName);

            return parameterValue != null;
        }

        /// <summary>
        /// Simplify setting camera parameters. Needs know about the parameter name from vendor manual.
        /// </summary>
        /// <remarks>
        /// Please, use <code>Camera.Parameters["ParameterName"]</code> instead
        /// </remarks>
		/// <param name="parameterName">Camera parameter name (see vendor manual).</param>
		/// <param name="value">Camera parameter value (see vendor manual).</param>
        /// <returns></returns>
		[Obsolete("Use Camera.Parameters[key] instead")]
        public virtual bool SetParameter(string parameterName, object value)
        {
            if (!IsParameterSupported(parameterName))
            {
                DorviTro.Core.Diagnostics.Trace.Write(DorviTro.Core.Diagnostics.TraceTypes.Error, string.Format("Unsupported parameter {0}", parameterName));
                return false;
            }

			// The value is not written. This only reports whether the name is supported; values
			// change through Parameters[key].
			return true;
        }


		/// <summary>
		/// Opens this instance.
		/// </summary>
        public override void Open()
        {
            // Open proceeds only from OffLine; in any other state, or when OnOpen fails, it ends in
            // Error. It returns once the work thread has set Live and takes requests, or after
            // Timeout.
            if ( State == DeviceState.OffLine && OnOpen() )
            {
                runAction = true;
                thread = new System.Threading.Thread(Action);
                thread.IsBackground = true;
                thread.Start();
                eventImageRequestDone.WaitOne(Timeout);
            }
            else
            {
                State = DeviceState.Error;
            }
        }

		/// <summary>
		/// Closes this instance.
		/// </summary>
        public override void Close()
        {
            lock ( this ) State = DeviceState.OffLine;

			// runAction is cleared before the wake-up, so the thread leaves its loop instead of
			// capturing. The done event is reset, so pending waits time out instead of returning
			// the previous frame.
			runAction = false;
			eventPerformImageRequest.Set();
			eventImageRequestDone.Reset();

            if ( thread != null )
            {
                // If the join fails, messages are pumped for up to another Timeout. Close can
                // therefore take about 2 x Timeout, 10000 ms at the default.
                if ( !thread.Join(Timeout) )
                {
                    System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                    while ( thread.IsAlive && watch.ElapsedMilliseconds < Timeout )
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                thread = null;
            }
            // Runs even if the thread is still alive.
            OnClose();
        }

        /// <summary>
        /// Quick query if a specific parameter name is supported.
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public virtual bool IsParameterSupported(string parameterName)
        {
            // False for every name until RefreshParametersList fills the list.
            return cameraParameters != null && cameraParameters.Contains(parameterName);
        }

		/// <summary>
		/// Raises the eventImageReady. Should be used to accomplish image processing etc. Called from eventAction thread.
		/// Calls eventImageReadyHandler
		/// </summary>
		/// <param name="image">The last acquired image</param>
		/// <param name="target">Image source object</param>
		public virtual void OnImageReady(Image image, object target)
		{
			// A local copy keeps a concurrent unsubscribe from nulling the handler before the
			// call. It runs on the work thread, outside threadLock.
			ImageReady handler = eventImageReadyHandler;
			if (handler != null)
			{
				handler(this, image, target);
			}
		}

        #endregion


        #region Internal implementation

        /// <summary>
        /// Traces device state changes.
        /// </summary>
        protected override void OnDeviceStateChanged()
        {
			// Only traces here. Unlike Camera, a state change does not drive the work thread;
			// requests go through the events set in AsyncGrab and Grab.
			DorviTro.Core.Diagnostics.Trace.Write(DorviTro.Core.Diagnostics.TraceTypes.Debug, String.Format("Camera state changed to: {0}", this.State));
        }
		
		/// <summary>
		/// To perform continuous image acquisition.
		/// </summary>
		/// <returns>
		/// True if the acquisition mode is sucsessfully configured.
		/// </returns>
		/// <remarks>
		/// Use LiveAcquisitionError to observe possible errors. Errors will be reised in the eventAction thread.
		/// </remarks>
		public virtual bool StartLiveVideo()
		{
			// Returns false here; live mode needs an override.
			return false;
		}

		/// <summary>
		/// To leave continuous video acquisition mode
		/// </summary>
		/// <returns>
		/// True if the cameras acquisition mode is sucsessfully deconfigured.
		/// </returns>
		/// <remarks>
		/// Use LiveAcquisitionError to observe possible errors. Errors will be reised while the ligth mode is not stopped.
		/// </remarks>
		public virtual bool StopLiveVideo()
		{
			return false;
		}


		/// <summary>
		/// Gets the names of all camera parameters from camera.
		/// </summary>
		/// <returns></returns>
        protected virtual List<string> GetCameraParameterNames()
        {
            return new List<string>();
        }

        /// <summary>
        /// Gets value for specific parameter.
        /// </summary>
        /// <param name="parameterName">Camera parameter name (see vendor manual).</param>
        /// <returns></returns>
        protected virtual object GetCameraParameter(string parameterName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets value for specific parameter.
        /// </summary>
        /// <param name="parameterName">Camera parameter name (see vendor manual).</param>
        /// <param name="value">Camera parameter value (see vendor manual).</param>
        /// <returns></returns>
        protected virtual bool SetCameraParameter(string parameterName, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Must run before IsParameterSupported, GetParameter or SetParameter accept any name.
        /// </summary>
        public virtual void RefreshParametersList()
        {
            cameraParameters = GetCameraParameterNames();
        }

        /// <summary>
        /// Refreshes all camera parameters with internal values or with default values.
        /// <remarks>
		/// This function just iterates through <see cref="GetCameraParameterNames"/> and tries either to get or to set appropriate camera parameters
		/// with the values from <see cref="Parameters"/> controller by means of functions <see cref="SetCameraParameter(string, object)"/> or <see cref="GetCameraParameter"/>.
        /// </remarks>
		/// </summary>
		[Obsolete("All camera parameters should be added in the constructor of the specific parameter (JDo: 05.04.2012)")]
        public virtual void RefreshCameraParameters()
        {
            // With empty Parameters nothing is written or read. cameraParameters must already be
            // filled by RefreshParametersList, because the loop walks it.
            if ( Parameters.Count == 0 ) return;

            KeyValuePair<string, object> param = new KeyValuePair<string, object>() ;
            foreach (string paramName in cameraParameters)
            {
                // Stored values win and are written to the camera. Names without a stored value
                // are read from the camera, and only non-null results are stored.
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
		/// Thread body for running grab and processing images from camera.
        /// </summary>
        protected virtual void Action()
        {
			bool isLive;
			uint frames;
			System.Diagnostics.Stopwatch watch;
            try
            {
				frames = 0;
				watch = System.Diagnostics.Stopwatch.StartNew();

                // Live is set before the first request is allowed; the first
                // WaitForEventImageRequestDone returns once eventImageRequestDone is set below.
                State = DeviceState.Live;

                // Pins the work thread to the first processor (mask 1).
                DorviTro.Core.Windows.Api.SetThreadAffinityMask(DorviTro.Core.Windows.Api.GetCurrentThread(), 1);

				eventImageRequestDone.Set(); // Allow a new request

                while (this.runAction)
                {
                    // Auto-reset: one Set from AsyncGrab, Grab or the live branch releases exactly
                    // one capture.
                    eventPerformImageRequest.WaitOne();

                    // Close clears runAction before it sets eventPerformImageRequest, so this
                    // check leaves the loop on that wake-up instead of capturing again.
                    if (!this.runAction) break;

					try
					{
						// Capture the image. The active thread (this one) is blocked until camera returns something
						lock ( threadLock )
						{
							// Live is read under the same lock as the capture, so the mode matches
							// the frame taken. GetImageFromCamera blocks this thread until the
							// camera answers.
							isLive = Live;
							lastImage = GetImageFromCamera(isLive);
						}

						// This is out of lock to prevent lock during other time consuming operations.
						// If camera will return new image will be too late, extra lock will cause crash.
						// If lastImage is null, in case of error while last image capture, no need for event.
						if ( lastImage != null )
						{
							OnImageReady(lastImage, target);
						}

						if ( live )
						{
							// Image has been returned from the camera. Raise eventPerformImageRequest
							eventPerformImageRequest.Set(); //even it is not needed (Live) for this frame
						}
						else
						{
							// Single mode returns to Live before eventImageRequestDone is set; the
							// next request's first wait still waits for that Set. An OffLine set by
							// Close during the capture is kept.
							lock ( this ) if ( State == DeviceState.Busy ) State = DeviceState.Live;
						}

						// Set on every pass, also when lastImage is null. In that case Grab
						// returns null instead of timing out.
						eventImageRequestDone.Set(); //It's done and we are ready

						calculateFPS(watch, ref frames);
					}
					catch ( CameraException ex )
					{
						// A CameraException sets Error and the loop goes on, but
						// eventImageRequestDone is not set. Later waits then return false at once,
						// because Error is neither Grabbing, Ready nor Live.
						DorviTro.Core.Diagnostics.Trace.Write(ex);
						System.Windows.Forms.MessageBox.Show("Action: while crashed");
						State = DeviceState.Error;
					}
				}
			}
			catch ( Exception e )
			{
				// Any other exception ends the thread with State Error, and no further request is
				// served.
				DorviTro.Core.Diagnostics.Trace.Write(e);
				System.Windows.Forms.MessageBox.Show("Action: crashed " + e.Message + e.GetType());
				State = DeviceState.Error;
			}
        }

		/// <summary>
		/// frames is passed by ref so the caller's counter is reset. For example, 26 frames in 1001
		/// ms gives 25.97 fps. The values change only when a frame arrives, so after frames stop
		/// Info keeps the last rate.
		/// </summary>
		protected void calculateFPS(System.Diagnostics.Stopwatch time, ref uint frames)
		{
			frames += 1;
                if (time.ElapsedMilliseconds > 1000)
                {
                    totalTime = (uint)time.ElapsedMilliseconds;
					time.Reset();
                    framePerSecond = frames;
                    frames = 0;
					time.Start();
                }
		}
        #endregion

        #region [IStorable]
        public void Load(DorviTro.Core.Utils.CfgNode node)
        {
            Parameters.Load(node);
        }

        public void Save(DorviTro.Core.Utils.CfgNode node)
        {
            Parameters.Save(node);
        }
        #endregion
		#region [Locker]
		internal void LockEnter()
		{
			// Holding threadLock blocks captures, so code in this assembly can read image queues
			// safely. Monitor needs one Exit per Enter, on the same thread.
			System.Threading.Monitor.Enter(threadLock);
		}

		internal void LockExit()
		{
			System.Threading.Monitor.Exit(threadLock);
		}
		#endregion
    }
}
