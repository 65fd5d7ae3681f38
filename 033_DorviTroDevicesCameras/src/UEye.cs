/*
 * Drives a uEye camera through a UEyeWrapper for the generic Camera base class. Opening subscribes
 * to the parameter set's change events, initialises the device by port, reads back its settings,
 * allocates a five-buffer capture sequence and enables the new-frame event. Every parameter change
 * then goes through ParameterChanging, which stops live capture, pushes the value to the wrapper
 * and accepts it by the wrapper's LastMessage. ParameterChanged copies the wrapper's values back
 * and reallocates buffers when an image-size or format setting changed. OnGrab waits or snaps,
 * locks the ring slot of the current sequence number and returns a copied Image. A static list of
 * open cameras lets the pixel clock check share one bandwidth budget among all live instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using DorviTro.Data.Imaging;
using System.Diagnostics;
using DorviTro.Core.Diagnostics; 
using Image = DorviTro.Data.Imaging.Image;
using Trace = DorviTro.Core.Diagnostics.Trace;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Proxy class for the IDS cameras 
    /// </summary>
    public class UEye : Camera, IDisposable
    {
        #region private members

        /// <summary>
        /// Cached settings, exposed both as UEyeParameter and as Parameters; while the camera is
        /// open, its change events are what push values into the wrapper.
        /// </summary>
        private UEyeParameters parameters;
        /// <summary>
        /// Ring of capture buffers registered with the wrapper's sequence; OnGrab picks a slot with
        /// modulo 5, so the length and that divisor must stay equal.
        /// </summary>
        private UEyeImageData[] data;
        /// <summary>
        /// Counts frames, incremented once per successful OnGrab.
        /// </summary>
        private SFramerateMeasurement framerateMeasurement;
        private UEyeWrapper uEyeWrapper;
        /// <summary>
        /// Set by ParameterChanging after a successful colour mode, binning, subsampling or
        /// resolution change; ParameterChanged consumes it and clears it.
        /// </summary>
        private bool requestAllocation;
        /// <summary>
        /// Hand-off slot that GrabInLiveMode fills from the ImageReady event while Grab polls it in
        /// live mode.
        /// </summary>
        private Image imageGrabbedInLiveMode;
        /// <summary>
        /// Shared bandwidth budget in MByte per second for all instances, 65 by default; read by
        /// the pixel clock check.
        /// </summary>
        private static int maxBytePerSecond = 65;
        /// <summary>
        /// Open cameras: added at the end of a successful OnOpen and removed in OnClose;
        /// CurrentMBytePerSecond sums over the live ones.
        /// </summary>
        private static List<UEye> cameraList = new List<UEye>();
        private int errorImagesCount;

        #endregion private members

        #region constructors and destructor + dispose methods

        /// <summary>
        /// Constructor of the uEye camera. Creates the parameters, the wrapper and the image buffer array.
        /// Dispose MUST be called when finished to close the camera.
        /// </summary>
        public UEye()
        {
            this.parameters = new UEyeParameters();
            this.uEyeWrapper = new UEyeWrapper();
            this.framerateMeasurement = new SFramerateMeasurement();
            // Five slots to match the modulo 5 used in OnGrab.
            this.data = new UEyeImageData[5];

            this.RefreshCameraParameters();
            this.requestAllocation = false;
            this.errorImagesCount = 0;
            this.uEyeWrapper.ResetCaptureStatus();

        }

        /// <summary>
        /// Closes the camera if it is not closed yet.
        /// </summary>
        private void ReleaseCamera()
        {
            // A camera that is already offline is not closed again.
            if (this.State != DeviceState.OffLine)
                this.Close();
        }

        #endregion constructors and destructor + dispose methods

        #region public methods

        /// <summary>
        /// Hack!!!
        /// Set the event for unlock waiting for new images.
        /// </summary>
        /// <seealso cref="WaitForNewFrame"/>
        public override unsafe void UnlockWaitForNewFrame()
        {
            // Signals the wrapper's new-frame event, so a thread blocked in WaitForNewFrame inside
            // OnGrab can return before Timeout runs out.
            Module1.SetEvent(this.uEyeWrapper.eventHandleNewFrame);
        }

        /// <summary>
        /// Actualizes the parameters.
        /// </summary>
        public void ActualizeParameters()
        {
            // Reads every setting back from the wrapper, so the cached values follow what the
            // wrapper reports rather than what was requested.
            this.parameters.ColorMode = this.uEyeWrapper.ColorMode;
            this.parameters.PixelClock = this.uEyeWrapper.PixelClock;
            this.parameters.Exposure = this.uEyeWrapper.ExposureTime;
            this.parameters.Framerate = this.uEyeWrapper.Framerate;
            this.parameters.Brightness = this.uEyeWrapper.Brightness;
            this.parameters.Resolution = this.uEyeWrapper.ImageSize;
            this.parameters.Binning = this.uEyeWrapper.Binning;
            this.parameters.Subsampling = this.uEyeWrapper.Subsampling;
            this.parameters.MirrorUpDown = this.uEyeWrapper.MirrorUpDown;
            this.parameters.MirrorLeftRight = this.uEyeWrapper.MirrorLeftRight;
            
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public UEyeParameters UEyeParameter
        {
            get { return this.parameters; }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public override CameraParameters Parameters
        {
            // Same object as UEyeParameter, typed as the base CameraParameters.
            get { return this.parameters; }
        }

        /// <summary>
        /// Gets the framerate of the camera
        /// </summary>
        /// <value>The framerate.</value>
        public SFramerateMeasurement Framerate
        {
            get { return this.framerateMeasurement; }
        }

        /// <summary>
        /// Grabs a new image from the camera.
        /// </summary>
        /// <param name="target">The target of the resulting image, null if implementation decides and returns image</param>
        /// <returns>a new image</returns>
        public override Image Grab(object target)
        {
            // Outside live mode the base result is returned unchanged.
            Image grabbedImage = base.Grab(target);

            if (this.Live)
            {
                // In live mode the handler is attached for this call only and the slot is polled
                // every 10 ms until Timeout is used up; with Timeout 1000 that is at most 100
                // polls.
                int timeOut = this.Timeout;
                this.EventImageReady += new ImageReady(this.GrabInLiveMode);
                if (this.imageGrabbedInLiveMode == null)
                {
                    while (timeOut > 0)
                    {
                        System.Threading.Thread.Sleep(10);
                        timeOut = timeOut - 10;
                        if (this.imageGrabbedInLiveMode != null) break;
                    }
                }
                // Null if no frame arrived before the timeout.
                grabbedImage = this.imageGrabbedInLiveMode;
                this.EventImageReady -= new ImageReady(this.GrabInLiveMode);
                // Cleared so that the next live Grab waits for a new frame instead of reusing this
                // one.
                this.imageGrabbedInLiveMode = null;
            }
            return grabbedImage;
        }

        /// <summary>
        /// Gets the model names of all cameras connected to porcessor and usable by this
        /// implementation; the model name of the camera always will be used to access the camera.
        /// </summary>
        public static unsafe UEyeModel[] GetAllCameras()
        {
            _UEYE_CAMERA_LIST* cameraList;
            cameraList = UEyeWrapper.GetCameraList();
            // With no camera list, an empty array is returned instead of null.
            if (cameraList == null)
                return new UEyeModel[0];
            
             UEyeModel[] allModels = new UEyeModel[cameraList->Count];
             uint numberOfCameras = 0;
             
             while (numberOfCameras < cameraList->Count)
             {
                    // One model per list entry, in list order, built from that entry's Model
                    // field.
                    allModels[numberOfCameras] = new UEyeModel(new string(cameraList->List[numberOfCameras].Model));
                    numberOfCameras++;
             }

             return allModels;
        }

        /// <summary>
        /// Maximum Mbyte/sec are defined by USB Ports and Framegrabber. The limitation of 65 Mbyte/sec is 
        /// defined by the framegrabber. All USB cameras have to share that data.
        /// </summary>
        /// <value>The max MByte per second.</value>
        public static int MaxMBytePerSecond
        {
            // Value in MByte per second; setting it changes the budget for every instance.
            get { return maxBytePerSecond; }
            set { maxBytePerSecond = value; }
        }

        /// <summary>
        /// Simple method to analyze the current datasream.
        /// </summary>
        /// <value>The current MB per second.</value>
        public static double CurrentMBytePerSecond
        {
            get
            {
                // Adds MBytePerSecond (PixelClock × 1.16) of every live open camera; two live
                // cameras at pixel clock 30 and 20 give 34.8 + 23.2 = 58.
                double bytes = 0;
                for (int i = 0; i < cameraList.Count; i++)
                {
                    if (cameraList[i].Live)
                        bytes = cameraList[i].UEyeParameter.MBytePerSecond + bytes;
                }
                return bytes;
            }
        }
        #endregion public methods

        #region protected members

        /// <summary>
        /// Called just before close
        /// </summary>
        protected override void OnClose()
        {
            // Undoes the subscriptions made in OnOpen, so later parameter edits no longer reach
            // the wrapper.
            parameters.ParameterChanging -= new EventHandler<DorviTro.Core.Parameters.EventParameterArg>(this.parameters_ParameterChanging);
            parameters.ParameterChanged -= new EventHandler<DorviTro.Core.Parameters.EventParameterArg>(this.parameters_ParameterChanged);

            // The device is only stopped and exited when the wrapper was initialised.
            if (this.uEyeWrapper.IsInitialized)
            {
                this.uEyeWrapper.LiveStop();
                //DeInitialise the connection
                this.uEyeWrapper.ExitCamera();
            }

            // Removing the camera drops it from the shared bandwidth sum.
            cameraList.Remove(this);
        }

        /// <summary>
        /// Called when the camera is opened
        /// </summary>
        protected override unsafe bool OnOpen()
        {
            // An already initialised wrapper is closed before it is initialised again.
            if (this.uEyeWrapper.IsInitialized)
                this.Close();

            this.parameters.ParameterChanging += new EventHandler<DorviTro.Core.Parameters.EventParameterArg>(this.parameters_ParameterChanging);
            this.parameters.ParameterChanged += new EventHandler<DorviTro.Core.Parameters.EventParameterArg>(this.parameters_ParameterChanged);

            _UEYE_CAMERA_LIST* uEyeCameraList;
            uEyeCameraList = UEyeWrapper.GetCameraList();
            // Without a camera list the open fails and no device is initialised.
            if (uEyeCameraList == null)
                return false;
            
            // Port 0 leaves the choice to InitCamera without an ID; any other port is a 1-based
            // index into the list, so port 2 uses List[1].CameraID.
            if (parameters.CameraPort == 0)
                uEyeWrapper.InitCamera();
            else
                uEyeWrapper.InitCamera(uEyeCameraList->List[parameters.CameraPort - 1].CameraID);

            // A nonzero LastMessage after InitCamera means initialisation failed.
            if (uEyeWrapper.LastMessage != 0)
            {
                return false;
            }

            // get the intial values
            Size imageSize = this.uEyeWrapper.GetSensorInformation().ImageSize;
            // Starts from the full sensor size in 32-bit RGB, then ActualizeParameters takes back
            // what the wrapper actually reports.
            this.parameters.Resolution = imageSize;
            this.parameters.ColorMode = UEyeColorMode.Rgb32;
            this.ActualizeParameters();
            // Forced, so buffers are allocated whatever State is during opening; the unforced path
            // only allocates in Idle or Live.
            this.AllocateMemory(true);
            // Enables the event that WaitForNewFrame blocks on and UnlockWaitForNewFrame signals.
            this.uEyeWrapper.InitEventNewFrame(true);

            // Only reached on success, so failed opens never enter the bandwidth sum.
            cameraList.Add(this);

            return true;
        }


        /// <summary>
        /// Called when a new image is requested
        /// </summary>
        protected override unsafe Image OnGrab(bool live)
        {
            // Brings wrapper acquisition in line with the request: live grabs need continuous
            // capture, single grabs stop it before snapping.
            if (live)
            {
                if (!this.uEyeWrapper.IsLive)
                {
                    this.uEyeWrapper.LiveStart();
                    Trace.WriteInfo("OnGrab : uEyeWrapper->LiveStart()");
                }
            }
            else
            {
                if (this.uEyeWrapper.IsLive)
                {
                    this.uEyeWrapper.LiveStop();
                    Trace.WriteInfo("OnGrab : uEyeWrapper->LiveStop()");
                }
            }

            // On the live path this sequence number is read before waiting; the single-grab loop
            // reads it again before each snap.
            int imageId0 = this.uEyeWrapper.ActiveSequence;
            
            bool isOK;
            if (live)
            {
                // Blocks on the new-frame event for at most Timeout.
                isOK = this.uEyeWrapper.WaitForNewFrame(this.Timeout);
            }
            else
            {
                int loopCounter = 0;

                #region SingleGrab
                // Transfer takes time until the image is completely transfered into memory
                Stopwatch singleGrabStopWatch = Stopwatch.StartNew();
                // Snaps are retried until LastMessage is 0 or 3000 ms have passed; the loop body
                // always runs at least once.
                do
                {
                    imageId0 = this.uEyeWrapper.ActiveSequence;
                    uEyeWrapper.Snap();

                    isOK = (this.uEyeWrapper.LastMessage == 0);

                    Trace.WriteInfo(string.Format("SingleGrab Run #: {0} Result: {1} SeqNumber #: {2}", loopCounter++, isOK, imageId0));

                    if (isOK) break;
                }
                while (singleGrabStopWatch.ElapsedMilliseconds <= 3000);

                if (!isOK)
                {
                    Trace.Write(TraceTypes.Error, "Transfer Error in SingleGrabMode: no new image available");
                    // On failure the previous image from the base class is returned instead of a
                    // new one.
                    return this.lastImage; 
                }

                #endregion

            }

            // A live wait that did not succeed also falls back to the previous image.
            if (!isOK)
            {
                return this.lastImage;
            }

            // Maps the sequence number to a ring slot: 1 to 5 give slots 0 to 4, so 3 gives slot 2
            // and 6 gives slot 0.
            int seqNum = (imageId0 - 1) % 5;

            // Lock Buffer 
            this.uEyeWrapper.LockSeqBuf(seqNum, this.data[seqNum].Data);

            // The slot holds the size and colour layout that were used to allocate it, so the
            // Image is built with those values.
            UEyeImageData dataArray = this.data[seqNum];

            IntPtr dataPtr = new IntPtr(dataArray.Data);

            // Actual Image
            Image img = new Image(dataArray.ImageSize.Width, dataArray.ImageSize.Height, dataArray.Color.BitsPerChannel, dataArray.Color.Channels, true,
                dataArray.Color.ChannelSorting, dataPtr);

            // The buffer is unlocked as soon as it has been wrapped; the returned image is the
            // copy built next from img with the copy flag.
            this.uEyeWrapper.UnlockSeqBuf(seqNum, this.data[seqNum].Data);

            // Copy it
            img = new Image(img, true);

            // The name records the sequence number and the local grab time.
            img.ImageName = String.Format("Image {0} grabbed by uEye-Camera on {1}", imageId0, DateTime.Now);
            // Only grabs that return a new image count toward the frame rate.
            this.framerateMeasurement.IncreaseFrameCount();

            return img;
        }

        /// <summary>
        /// Called when live mode changes
        /// </summary>
        protected override void OnLiveChanged()
        {
            // A failure to start or stop live mode is only traced; nothing is thrown or returned.
            if (this.Live)
            {
                this.uEyeWrapper.LiveStart();
                if (this.uEyeWrapper.LastMessage != 0)
                    Trace.WriteInfo("Could not start live mode of camera");
                else
                    Trace.WriteInfo("started live mode of camera");
            }
            else
            {
                this.uEyeWrapper.LiveStop();
                if (this.uEyeWrapper.LastMessage != 0)
                    Trace.WriteInfo("Could not stop live mode of camera");
                else
                    Trace.WriteInfo("stopped live mode of camera");
            }
        }

        /// <summary>
        /// Gets a list of valid camera parameters, the names must be compatible with C/C++ identifier.
        /// </summary>
        protected override List<string> GetCameraParameterNames()
        {
            // The names are the keys added in the UEyeParameters constructor, so all eleven
            // settings are published.
            return this.parameters.ParameterNames;
        }

        /// <summary>
        /// Sets a camera parameter.
        /// </summary>
        /// <param name="parameterName">Name of parameter to set</param>
        /// <param name="value">Value to set</param>
        /// <returns>Success or error</returns>
        protected override bool SetCameraParameter(string parameterName, object value)
        {
            bool result = false;
            // Before the wrapper is initialised, every set is refused.
            if (!this.uEyeWrapper.IsInitialized)
            {
                return false;
            }

            try
            {
                result = true;

                // Names are matched with a case-sensitive String.Compare against the Params
                // constants.
                if (String.Compare(parameterName, UEyeParameters.Params.CameraPort) == 0)
                {
                    this.parameters.CameraPort = (int)value;
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.ColorMode) == 0)
                {
                    this.parameters.ColorMode = (UEyeColorMode)value;
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.PixelClock) == 0)
                {
                    this.parameters.PixelClock = (int)value;
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.Exposure) == 0)
                {
                    // A boxed int cannot be unboxed as double, so 100 boxed as int throws here and
                    // is then stored through the int cast as 100.0.
                    try
                    {
                        this.parameters.Exposure = (double)value;
                    }
                    catch (Exception)
                    {
                        // necessary for old samples;
                        this.parameters.Exposure = (int)value;
                    }
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.Framerate) == 0)
                {
                    // Same double-then-int fallback as Exposure.
                    try
                    {
                        this.parameters.Framerate = (double)value;
                    }
                    catch (Exception)
                    {
                        // necessary for old samples;
                        this.parameters.Framerate = (int)value;
                    }
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.Brightness) == 0)
                {
                    this.parameters.Brightness = (int)value;
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.Binning) == 0)
                {
                    this.parameters.Binning = (UEyeBinningSettings)value;
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.Subsampling) == 0)
                {
                    this.parameters.Subsampling = (UEyeSubsamplingSettings)value;
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.Resolution) == 0)
                {
                    this.parameters.Resolution = (Size)value;
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.MirrorUpDown) == 0)
                {
                    this.parameters.MirrorUpDown = (bool)value;
                }
                else if (String.Compare(parameterName, UEyeParameters.Params.MirrorLeftRight) == 0)
                {
                    this.parameters.MirrorLeftRight = (bool)value;
                }
                else
                {
                    // Unknown names return false without changing anything.
                    result = false;
                }
            }
            catch (Exception )
            {
                // Any failed cast or setter exception turns into false.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Gets a camera parameter.
        /// </summary>
        /// <param name="parameterName">Name of parameter to get</param>
        /// <returns>Value of parameter</returns>
        /// <seealso cref="Camera.GetCameraParameter"/>
        protected override object GetCameraParameter(string parameterName)
        {
            // Reads the raw stored value, without checking that the name is in the published list.
            return this.parameters.GetCameraParameter(parameterName);
        }

        /// <summary>
        /// Placeholder for saving all allocated images; does nothing.
        /// </summary>
        /// <param name="directory">The directory to save in.</param>
        protected void SaveAllImages(string directory)
        {            
        }

        /// <summary>
        /// Is called before a parameter is changed.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Parameter</param>
        private void parameters_ParameterChanging(object sender, DorviTro.Core.Parameters.EventParameterArg e)
        {
            int actPixelClock, newPixelClock;
            double currentMBytePerSecond;

            // With no initialised wrapper every value is accepted and only stored, so settings can
            // be prepared before opening.
            if (!this.uEyeWrapper.IsInitialized)
            {
                e.Accepted = true;
                return;
            }
            // Live capture is stopped before each device change and, once the change is traced,
            // restarted only if Live is set.
            try
            {
                /// stop live mode if active
                this.uEyeWrapper.LiveStop();

                if (String.Compare(e.ParameterName, UEyeParameters.Params.CameraPort) == 0)
                {
                    // The port is only stored; it takes effect at the next OnOpen through
                    // InitCamera.
                    e.Accepted = true;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.ColorMode) == 0)
                {
                    this.uEyeWrapper.ColorMode = (UEyeColorMode)e.ObjectParameter;
                    // Colour mode changes the buffer format, so a successful change requests
                    // reallocation.
                    this.requestAllocation = this.uEyeWrapper.LastMessage == 0;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.PixelClock) == 0)
                {
                    // Works in pixel-clock units by dividing both budgets by 1.16; current use
                    // includes this camera only when it is live, so its own clock is removed. With
                    // another live camera at 30: 65/1.16 ≈ 56.03, 56.03 − 30 = 26.03, giving a cap
                    // of 26.
                    double maxMBytePerSecond = MaxMBytePerSecond / 1.16;
                    currentMBytePerSecond = CurrentMBytePerSecond / 1.16;
                    if (this.Live) currentMBytePerSecond -= this.parameters.PixelClock;
                    
                    actPixelClock = (int)(maxMBytePerSecond - currentMBytePerSecond);
                    // The cap never drops below 5, even when other cameras already use the whole
                    // budget.
                    if (actPixelClock < 5) actPixelClock = 5;
                    newPixelClock = (int)e.ObjectParameter;
                    if (newPixelClock > actPixelClock)
                    {
                        // A request above the cap is rejected and the cached pixel clock is set to
                        // the cap instead; a request of 40 against a cap of 26 stores 26.
                        this.parameters.PixelClock = actPixelClock;
                        e.Accepted = false;
                    }
                    else
                    {
                        this.uEyeWrapper.PixelClock = newPixelClock;
                        e.Accepted = this.uEyeWrapper.LastMessage == 0;
                    }
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.Exposure) == 0)
                {
                    this.uEyeWrapper.ExposureTime = (double)e.ObjectParameter;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.Framerate) == 0)
                {
                    this.uEyeWrapper.Framerate = (double)e.ObjectParameter;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.Brightness) == 0)
                {
                    this.uEyeWrapper.Brightness = (int)e.ObjectParameter;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.Binning) == 0)
                {
                    this.uEyeWrapper.Binning = (UEyeBinningSettings)e.ObjectParameter;
                    // Binning, subsampling and resolution change the image size, so each
                    // successful change also requests reallocation.
                    this.requestAllocation = this.uEyeWrapper.LastMessage == 0;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.Subsampling) == 0)
                {
                    this.uEyeWrapper.Subsampling = (UEyeSubsamplingSettings)e.ObjectParameter;
                    this.requestAllocation = this.uEyeWrapper.LastMessage == 0;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.Resolution) == 0)
                {
                    this.uEyeWrapper.ImageSize = (Size)e.ObjectParameter;
                    this.requestAllocation = this.uEyeWrapper.LastMessage == 0;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.MirrorUpDown) == 0)
                {
                    this.uEyeWrapper.MirrorUpDown = (bool)e.ObjectParameter;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }
                else if (String.Compare(e.ParameterName, UEyeParameters.Params.MirrorLeftRight) == 0)
                {
                    this.uEyeWrapper.MirrorLeftRight = (bool)e.ObjectParameter;
                    e.Accepted = this.uEyeWrapper.LastMessage == 0;
                }

                // Each outcome is traced with the requested value.
                if (e.Accepted)
                    Trace.WriteInfo(string.Format("Set {0} to {1}", e.ParameterName, e.ObjectParameter));
                else
                    Trace.WriteInfo(string.Format("ERROR setting {0} to {1}", e.ParameterName, e.ObjectParameter));

                // restart live mode if nesessary
                if (this.Live)
                    this.uEyeWrapper.LiveStart(true);

            }
            catch (Exception ex)
            {
                // Any exception, for example an invalid cast of ObjectParameter, rejects the
                // change; live mode is not restarted on this path.
                Trace.Write( ex );
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Is called after a parameter is changed.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Parameter</param>
        private void parameters_ParameterChanged(object sender, DorviTro.Core.Parameters.EventParameterArg e)
        {
            // actualize the parameters
            this.ActualizeParameters();

            // request allocation if it is necessary
            if (this.requestAllocation)
            {
                // Unforced, so buffers are only rebuilt in the Idle or Live state; the flag is
                // cleared either way.
                this.AllocateMemory(false);
                this.requestAllocation = false;
            }
        }	
        #endregion protected memebers

        #region private members

        /// <summary>
        /// Reallocates memory.
        /// </summary>
        /// <param name="forceAllocation">if set to <c>true</c> [force allocation].</param>
        /// <param name="releaseOldData">if set to <c>true</c> [release old data].</param>
        private unsafe void AllocateMemory(bool forceAllocation, bool releaseOldData)
        {
            // Runs when forced or when the camera is Idle or Live; in any other state the buffers
            // stay as they are.
            if (forceAllocation ||
                this.State == DeviceState.Idle ||
                this.State == DeviceState.Live)
            {
                // Live capture is stopped here and not restarted by this method.
                this.uEyeWrapper.LiveStop();
                Trace.WriteInfo(string.Format("AllocateMemory live STOPPED", new object[0]));

                // release buffer
                if (releaseOldData)
                {                    
                    // This path frees each non-null buffer but keeps the sequence and the slot
                    // references.
                    foreach (UEyeImageData imageData in this.data)
                        if(imageData != null) this.uEyeWrapper.FreeImageMemory(imageData);
                }
                else
                {
                    // tidy up
                    this.uEyeWrapper.ClearSequence();
                    // This path clears the wrapper sequence, then frees and nulls each slot, so no
                    // stale buffer stays registered.
                    for (int i = 0; i < this.data.Length; i++)
                    {
                        if (this.data[i] != null) this.uEyeWrapper.FreeImageMemory(this.data[i]);
                        this.data[i] = null;
                    }
                }

                // request new memory
                for (int i = 0; i < this.data.Length; i++)
                {
                    // Each buffer is sized from the current Resolution and from the colour derived
                    // from ColorMode.
                    UEyeColor tempColor = this.parameters.Color;
                    Size tempSize = this.parameters.Resolution;

                    this.data[i] = this.uEyeWrapper.AllocateImageMemory(tempSize, tempColor);
                    // A buffer is only added to the sequence after a successful allocation; a
                    // failed allocation leaves the slot as returned and the loop moves on.
                    if (this.uEyeWrapper.LastMessage == 0)
                    {
                        this.uEyeWrapper.AddToSequence(this.data[i]);
                        if (this.uEyeWrapper.LastMessage != 0)
                        {
                            // give mem back
                            this.uEyeWrapper.FreeImageMemory(this.data[i]);
                            // A failed add frees and nulls that slot and stops the loop, so all
                            // later slots stay null.
                            this.data[i] = null;
                            Trace.WriteInfo("AllocateMemorey() : Allocation for local buffer array failed");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reallocates memory.
        /// </summary>
        /// <param name="forceAllocation">if set to <c>true</c> [force allocation].</param>
        private void AllocateMemory(bool forceAllocation)
        {
            // The single-argument form always takes the path that clears the sequence and nulls
            // the slots.
            this.AllocateMemory(forceAllocation, false);
        }

        /// <summary>
        /// Grabs the image in live mode.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="image">The image.</param>
        /// <param name="target">The target.</param>
        private void GrabInLiveMode(Camera camera, Image image, object target)
        {
            // Handler attached only during a live Grab; it keeps the latest image for Grab to pick
            // up.
            this.imageGrabbedInLiveMode = image;
        }

        /// <summary>
        /// Releases the camera when called with <c>true</c>.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> the camera is closed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit dispose path closes the camera.
            if (disposing)
            {
                this.ReleaseCamera();
            }
        }

        /// <summary>
        /// Closes the camera and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalisation is suppressed once the camera has been released through Dispose.
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
