/*
 * A WinForms control that shows a Camera2's images in a viewer and its parameters in a property
 * grid. Assigning Camera detaches the handlers from the old camera, attaches them to the new one,
 * and enables the control only when a camera is present. Frames arrive through EventImageReady,
 * usually off the UI thread. They are handed to the UI thread with BeginInvoke and then placed in
 * the renderer, which can dispose the frame it replaces. Toolbar items open, close, grab, toggle
 * live video, and load or save settings in camera.xml under a node named "Camera." followed by the
 * camera name.
 */
using System;
using System.Windows.Forms;
using DorviTro.Core.Windows.Forms.Viewer;
using DorviTro.Data.Imaging;
using DorviTro.Core.Utils;
using DorviTro.Data.Imaging.Renderer;
using DorviTro.Core.Parameters;

namespace DorviTro.Devices.Cameras
{
    public partial class CameraControl : UserControl
    {
        /// <summary>
        /// While this is null the control stays disabled, because Enabled is set to true only in
        /// OnCameraChanged with a non-null camera. This is why the toolbar handlers use the camera
        /// without checking.
        /// </summary>
        Camera2 camera = null;

        CfgDocument cfgCamera;
        CameraRenderer renderer;



        /// <summary>
        /// When false, frames that arrive while the camera is live are dropped instead of
        /// displayed.
        /// </summary>
        bool showLiveImage = true;
        
        public bool ShowLiveImage
        {
            get { return showLiveImage; }
            set { showLiveImage = value; }
        }

        public CameraControl()
        {
            InitializeComponent();
            renderer = new CameraRenderer();
            this.controlImageView.View.AddRenderer(renderer);

            toolStripStatusLabelInfo.Visible = false;

            this.Enabled = false;
            //load parameters
            cfgCamera = new CfgDocument(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "camera.xml"));
        }


        private void OnCameraChanging()
        {
            if (camera != null)
            {
                // Delegate removal matches on target and method, so a new delegate instance still
                // unsubscribes. This must run before the field is replaced so the old camera is
                // the one detached.
                camera.EventImageReady -= new Camera2.ImageReady(camera_EventImageReady);
                camera.Parameters.ParameterChanged -= new EventHandler<EventParameterArg>(camera_Parameters_ParameterChanged);
                propertyGridCameraParams.SelectedObject = null;
            }

            this.Enabled = false;
        }

        /// <summary>
        /// Together with RegisterCamEvents, this lets callers detach and reattach without changing
        /// Camera. Registering twice without deregistering subscribes the handlers twice.
        /// </summary>
        public void DeregisterCamEvents()
        {
            OnCameraChanging();
        }

        public void RegisterCamEvents()
        {
            OnCameraChanged();
        }


        private void OnCameraChanged()
        {
            if (camera != null)
            {
                camera.EventImageReady += new Camera2.ImageReady(camera_EventImageReady);
                propertyGridCameraParams.SelectedObject = camera.Parameters;
                camera.Parameters.ParameterChanged += new EventHandler<EventParameterArg>(camera_Parameters_ParameterChanged);
                this.Enabled = true;
            }
        }

        private void camera_Parameters_ParameterChanged(object sender, EventParameterArg e)
        {
            if (propertyGridCameraParams.InvokeRequired)
            {
                // Invoke is synchronous, so the raising thread waits until the grid has refreshed
                // on the UI thread.
                propertyGridCameraParams.Invoke(new EventHandler<EventParameterArg>(camera_Parameters_ParameterChanged), sender, e);
                return;
            }
            propertyGridCameraParams.Refresh();
        }

        private void ShowImage(Image image)
        {
            if (this.InvokeRequired)
            {

                // BeginInvoke does not block, so the camera thread continues while the frame is
                // queued for the UI thread.
                this.BeginInvoke(new Action<Image>(ShowImage), image);
                return;
            }

            if ((camera != null) && (camera.Live) && (!showLiveImage))
            {
                // A dropped frame never reaches the renderer, so under auto-dispose it is released
                // here.
                if (AutoDisposeImage)
                {
                    image.Dispose();
                }
                return;
            }

            // Under auto-dispose the control owns every frame it shows. The new frame is installed
            // before the old one is disposed, so the renderer never holds a disposed image.
            if (AutoDisposeImage) //auto free image
            {
                //old image
                Image oldImage = renderer.Image;

                renderer.Image = image;

                if (oldImage != null)
                {
                    oldImage.Dispose();
                }
            }
            else
            {
                //image volatil, do not dispose
                renderer.Image = image;
            }
            
        }

        public ViewControl ImageView
        {
            get { return controlImageView; }
        }


        void camera_EventImageReady(Camera2 camera, DorviTro.Data.Imaging.Image image, object target)
        {
            if (image != null)
            {
                ShowImage(image);
            }
        }

        public Camera2 Camera
        {
            get { return camera; }
            set
            {
                // Assigning the same camera again does nothing, which avoids subscribing its
                // handlers twice.
                if (camera != value)
                {
                    OnCameraChanging();
                    camera = value;
                    OnCameraChanged();
                }
            }
        }



        private void toolStripButtonInit_Click(object sender, EventArgs e)
        {
            // An offline camera is opened, and a camera in any other state is closed.
            if (camera.State == DeviceState.OffLine)
            {
                camera.Open();
            }
            else
            {
                camera.Close();
            }
        }

        private void toolStripButtonGrab_Click(object sender, EventArgs e)
        {
            camera.Grab(null);
        }



        private void timerUpadeState_Tick(object sender, EventArgs e)
        {
            if (camera != null)
            {
                toolStripStatusLabelCameraState.Text = camera.State.ToString();
                toolStripStatusLabelFrameRate.Text = camera.Info;
            }
            else
            {
                toolStripStatusLabelCameraState.Text = "No Camera";
            }
        }

        private void toolStripButtonLive_Click(object sender, EventArgs e)
        {
            if (toolStripButtonActiveLive.Checked)
            {
                if (camera.StartLiveVideo() == false)
                {
                    // A failed start unchecks the button so it matches the actual live state.
                    toolStripButtonActiveLive.Checked = false;
                }
            }
            else
            {
                camera.StopLiveVideo();
            }
        }

        private void toolStripMenuItemLoad_Click(object sender, EventArgs e)
        {
            LoadDefaultCfg();
        }

        public void LoadDefaultCfg()
        {
            // The file is read again from disk on each load. For a camera named Cam1, the node
            // looked up is "Camera.Cam1".
            cfgCamera.Load();
            string cameraName = string.Format("Camera.{0}", camera.Name);
            CfgNode camNode = cfgCamera.RootNode.GetNode(cameraName);
            camera.Load(camNode);

            propertyGridCameraParams.Refresh();
        }

        private void toolStripMenuItemSave_Click(object sender, EventArgs e)
        {
            string cameraName = string.Format("Camera.{0}", camera.Name);
            CfgNode camNode = cfgCamera.RootNode;
            // The camera writes into its node first, and the whole document is then written to
            // camera.xml.
            camera.Save(camNode.GetNode(cameraName));
            cfgCamera.Save();           
        }


        public bool ParametersEnable
        {
            get { return propertyGridCameraParams.Enabled; }
            set { propertyGridCameraParams.Enabled = value; }
        }

        /// <summary>
        /// The default false leaves disposal of displayed frames to whoever produced them.
        /// </summary>
        bool autoDisposeImage = false;
        public bool AutoDisposeImage
        {
            get { return autoDisposeImage; }
            set { autoDisposeImage = value; }
        }
    }
}
