using System;
using System.Collections.Generic;
using DorviTro.Core.Diagnostics;
using Image = DorviTro.Data.Imaging.Image;
using Trace = DorviTro.Core.Diagnostics.Trace;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Proxy class for the IDS cameras on the <see cref="Camera2"/> base. Single images are snapped,
    /// live video is read on the frame event; both go through five sequence buffers. The parameters
    /// are written to the camera as they change, and on Open when SetParametersOnOpen is set.
    /// </summary>
    public class UEye2 : Camera2
    {
        #region private members

        private UEyeWrapper uEyeWrapper;
        private RequestAllocation requestAllocation;
        private UEyeImageData[] data;
        /// <summary>
        /// Frames missed in a row in live mode; reported with LiveAcquisitionError.
        /// </summary>
        private int errorImagesCount;
        /// <summary>
        /// Shared by all instances as the total MByte/s budget, in the same units as
        /// UEye2Parameters.MBytePerSecond.
        /// </summary>
        private static double maxMBytePerSecond = 65;
        /// <summary>
        /// Holds every opened camera: OnOpen adds it after a successful init, and OnClose removes
        /// it. CurrentMBytePerSecond sums over this list.
        /// </summary>
        private static List<UEye2> cameraList = new List<UEye2>();

        #endregion private members

        /// <summary>
        /// Constructor of the uEye camera. Creates the wrapper, the parameters and the image buffer array.
        /// </summary>
        public UEye2()
        {
            this.uEyeWrapper = new UEyeWrapper();
            this.requestAllocation = new RequestAllocation();
            this.parameters = new UEye2Parameters(this, this.uEyeWrapper, this.requestAllocation);
            // The five slots match the modulo that GetImageFromCamera uses to map the active
            // sequence number to a buffer.
            this.data = new UEyeImageData[5];
        }

        #region public members

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public UEye2Parameters UEye2Parameter
        {
            get { return (UEye2Parameters)this.parameters; }
        }

        /// <summary>
        /// Gets the model names of all connected cameras, in camera port order.
        /// </summary>
        public static UEyeModel[] GetAllCameras()
        {
            return UEye.GetAllCameras();
        }

        /// <summary>
        /// Maximum MByte/sec all cameras share (see UEye.MaxMBytePerSecond); 0 means no limit.
        /// </summary>
        public static double MaxMBytePerSecond
        {
            get { return maxMBytePerSecond; }
            set { maxMBytePerSecond = value; }
        }

        /// <summary>
        /// The data stream of all live cameras.
        /// </summary>
        public static double CurrentMBytePerSecond
        {
            get
            {
                double bytes = 0;
                foreach (UEye2 camera in cameraList)
                {
                    if (camera.Live)
                        bytes += camera.UEye2Parameter.MBytePerSecond;
                }
                return bytes;
            }
        }

        /// <summary>
        /// Starts live video: the work thread then reads a frame after each frame event until
        /// StopLiveVideo.
        /// </summary>
        public override bool StartLiveVideo()
        {
            this.uEyeWrapper.LiveStart();
            if (!this.uEyeWrapper.IsLive)
            {
                Trace.WriteInfo("Could not start live mode of camera");
                OnLiveStartError();
                return false;
            }
            this.live = true;
            // One request starts the capture loop, which goes on while live is set.
            this.AsyncGrab(this.target);
            return true;
        }

        public override bool StopLiveVideo()
        {
            bool wasLive = this.live;
            this.live = false;
            this.uEyeWrapper.LiveStop();
            if (this.uEyeWrapper.IsLive)
            {
                Trace.WriteInfo("Could not stop live mode of camera");
                OnLiveStopError();
                return false;
            }
            // A capture still waiting for a frame of the stopped video is released.
            if (wasLive)
                this.UnlockWaitForNewFrame();
            return true;
        }

        /// <summary>
        /// Sets the event for unlock waiting for new images.
        /// </summary>
        public override unsafe void UnlockWaitForNewFrame()
        {
            Module1.SetEvent(this.uEyeWrapper.eventHandleNewFrame);
        }

        #endregion public members

        #region protected members

        protected override unsafe bool OnOpen()
        {
            _UEYE_CAMERA_LIST* uEyeCameraList = UEyeWrapper.GetCameraList();
            int port = this.UEye2Parameter.CameraPort;
            if (uEyeCameraList == null || port > uEyeCameraList->Count)
                return false;

            if (port == 0)
                this.uEyeWrapper.InitCamera();
            else
                this.uEyeWrapper.InitCamera(uEyeCameraList->List[port - 1].CameraID);

            if (this.uEyeWrapper.LastMessage != 0)
                return false;

            if (this.SetParametersOnOpen)
            {
                // Every change re-reads all values from the camera, so the stored values are taken
                // before the first one is written.
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (string name in this.UEye2Parameter.ParameterNames)
                    values[name] = this.UEye2Parameter[name];
                foreach (KeyValuePair<string, object> value in values)
                    this.UEye2Parameter[value.Key] = value.Value;
            }
            this.UEye2Parameter.ActualizeParameters();
            this.AllocateMemory();
            this.uEyeWrapper.InitEventNewFrame(true);

            cameraList.Add(this);
            return true;
        }

        protected override void OnClose()
        {
            this.live = false;
            if (this.uEyeWrapper.IsInitialized)
            {
                this.uEyeWrapper.LiveStop();
                foreach (UEyeImageData imageData in this.data)
                    if (imageData != null) this.uEyeWrapper.FreeImageMemory(imageData);
                this.uEyeWrapper.ExitCamera();
            }
            cameraList.Remove(this);
        }

        /// <summary>
        /// Snaps an image, or in live mode waits for the next frame, and copies it out of its
        /// sequence buffer. Returns null when no frame came.
        /// </summary>
        protected override unsafe Image GetImageFromCamera(bool live)
        {
            // The wrapper's live state is brought in line with the requested mode first; a
            // parameter change stops the camera's live video.
            if (live && !this.uEyeWrapper.IsLive)
                this.uEyeWrapper.LiveStart();
            else if (!live && this.uEyeWrapper.IsLive)
                this.uEyeWrapper.LiveStop();

            // The number of the buffer the next frame goes into, counted from 1.
            int imageId0 = this.uEyeWrapper.ActiveSequence;

            if (live)
            {
                if (!this.uEyeWrapper.WaitForNewFrame(this.Timeout))
                {
                    this.errorImagesCount++;
                    OnLiveAqcuisitionError(this.errorImagesCount);
                    return null;
                }
            }
            else
            {
                this.uEyeWrapper.Snap();
                if (this.uEyeWrapper.LastMessage != 0)
                {
                    Trace.Write(TraceTypes.Error, "Transfer Error in SingleGrabMode: no new image available");
                    OnSingleAcquisitionTimeOut();
                    return null;
                }
            }
            this.errorImagesCount = 0;

            int seqNum = (imageId0 - 1) % this.data.Length;
            UEyeImageData imageData = this.data[seqNum];
            this.uEyeWrapper.LockSeqBuf(seqNum, imageData.Data);
            Image img = new Image(imageData.ImageSize.Width, imageData.ImageSize.Height, imageData.Color.BitsPerChannel, imageData.Color.Channels, true,
                imageData.Color.ChannelSorting, new IntPtr(imageData.Data));
            this.uEyeWrapper.UnlockSeqBuf(seqNum, imageData.Data);

            img.ImageName = String.Format("Image {0} grabbed by uEye-Camera on {1}", imageId0, DateTime.Now);
            return img;
        }

        protected override List<string> GetCameraParameterNames()
        {
            return this.UEye2Parameter.ParameterNames;
        }

        protected override object GetCameraParameter(string parameterName)
        {
            return this.UEye2Parameter.GetCameraParameter(parameterName);
        }

        /// <summary>
        /// Writes the parameter through the parameters; true when the camera took the value.
        /// </summary>
        protected override bool SetCameraParameter(string parameterName, object value)
        {
            this.UEye2Parameter[parameterName] = value;
            return Equals(this.UEye2Parameter[parameterName], value);
        }

        #endregion protected members

        #region internal members

        /// <summary>
        /// Rebuilds the five image buffers for the current resolution and color mode and puts them
        /// into the camera's sequence. Live video is stopped first.
        /// </summary>
        internal void AllocateMemory()
        {
            this.uEyeWrapper.LiveStop();
            foreach (UEyeImageData imageData in this.data)
                if (imageData != null) this.uEyeWrapper.FreeImageMemory(imageData);
            this.uEyeWrapper.ClearSequence();

            for (int i = 0; i < this.data.Length; i++)
            {
                this.data[i] = this.uEyeWrapper.AllocateImageMemory(this.UEye2Parameter.Resolution, this.UEye2Parameter.Color);
                // A failed allocation or sequence entry is traced; that slot stays out of the
                // sequence.
                if (this.uEyeWrapper.LastMessage == 0)
                    this.uEyeWrapper.AddToSequence(this.data[i]);
                if (this.uEyeWrapper.LastMessage != 0)
                    Trace.WriteInfo("AllocateMemory() : Allocation for local buffer array failed");
            }
        }

        #endregion internal members
    }
}
