using System;
using System.Collections.Generic;
using System.ComponentModel;
using DorviTro.Devices;
using System.Drawing;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Parameters for the uEye Cameras. To get and set the parameters, the indexer is to use.
    /// </summary>
    public class UEyeParameters : CameraParameters
    {
        /// <summary>
        /// Snapshot of the parameter keys, taken in the constructor after all defaults are added. A
        /// key added to Parameters later does not appear in ParameterNames.
        /// </summary>
        private List<string> parameterNames;

        /// <summary>
        /// Constructor
        /// </summary>
        public UEyeParameters()
        {
            /// default parameter
            Parameters.Add(Params.CameraPort, 0);
            // These defaults only hold until Open. OnOpen overwrites Resolution with the sensor
            // size and ColorMode with Rgb32, then reads every other value back from the camera.
            Parameters.Add(Params.PixelClock, 36);
            Parameters.Add(Params.Exposure, 100.0);
            Parameters.Add(Params.Framerate, 10.0);
            Parameters.Add(Params.Brightness, 100);
            Parameters.Add(Params.Binning, new UEyeBinningSettings(0));
            Parameters.Add(Params.Subsampling, new UEyeSubsamplingSettings(0));
            Parameters.Add(Params.Resolution, new Size(640, 480));
            Parameters.Add(Params.ColorMode, UEyeColorMode.Monochrom);
            Parameters.Add(Params.MirrorUpDown, false);
            Parameters.Add(Params.MirrorLeftRight, false);

            // Must run after all Parameters.Add calls, or the published name list misses
            // parameters.
            this.parameterNames = new List<string>(this.Parameters.Keys);
        }

        /// <summary>
        /// contains all parameter names
        /// </summary>
        public List<string> ParameterNames
        {
            get { return this.parameterNames; }
        }

        /// <summary>
        /// class of all parameter names
        /// </summary>
        public class Params
        {
            public static string CameraPort = "camera_port";
            public static string PixelClock = "pixel_clock";
            public static string Exposure = "exposure";
            public static string Framerate = "framerate";
            public static string Brightness = "brightness";
            public static string Binning = "binning";
            public static string Subsampling = "subsampling";
            public static string Resolution = "resolution";
            public static string ColorMode = "color_mode";
            public static string MirrorUpDown = "mirror_up_down";
            public static string MirrorLeftRight = "mirror_left_right";
        }

        #region public members

        /// <summary>
        /// Gets/sets the camera port 
        /// </summary>
        [DisplayName("a. The camera port")]
        [Category("0. Framegrabber")]
        [Description("")]
        public int CameraPort
        {
            get { return (int)this.Parameters[Params.CameraPort]; }
            set
            {
                // Setting the current value again is a no-op, so no change handler runs. The same
                // rule holds for every setter below.
                if (this.CameraPort == value) return;
                this.UpdateParameter(Params.CameraPort, value);
            }
        }

        /// <summary>
        ///  gets the MByte per second
        /// </summary>
        public double MBytePerSecond
        {
            get
            {
                // Bandwidth estimate of 1.16 MByte/s per pixel clock unit. For example, the
                // default clock of 36 gives 41.76 MByte/s. UEye inverts the same factor when it
                // caps the pixel clock.
                return this.PixelClock * 1.16;
            }
        }

        /// <summary>
        /// Gets/sets the color mode
        /// </summary>
        /// <value>The color mode.</value>
        [Description("")]
        [Category("1. Camera")]
        [DisplayName("a. Color Mode")]
        public UEyeColorMode ColorMode
        {
            get { return (UEyeColorMode)this.Parameters[Params.ColorMode]; }
            set
            {
                if (this.ColorMode == value) return;
                this.UpdateParameter(Params.ColorMode, (int)value);
            }
        }
        /// <summary>
        /// Gets/sets the pixel clock
        /// </summary>
        /// <value>The pixel clock.</value>
        [Description("")]
        [Category("1. Camera")]
        [DisplayName("a. Pixel Clock")]
        public int PixelClock
        {
            get { return (int)this.Parameters[Params.PixelClock]; }
            set
            {
                if (this.PixelClock == value) return;
                this.UpdateParameter(Params.PixelClock, value);
            }
        }


        /// <summary>
        /// Gets/sets the exposure time
        /// </summary>
        /// <value>The exposure.</value>
        [Description("")]
        [Category("1. Camera")]
        [DisplayName("b. Exposure")]
        public double Exposure
        {
            get { return (double)this.Parameters[Params.Exposure]; }
            set
            {
                if (this.Exposure == value) return;
                this.UpdateParameter(Params.Exposure, value);
            }
        }

        /// <summary>
        /// Gets/sets the frames taken per second
        /// </summary>
        /// <value>The framerate.</value>
        [Description("")]
        [Category("1. Camera")]
        [DisplayName("c. Frame Rate")]
        public double Framerate
        {
            get { return (double)this.Parameters[Params.Framerate]; }
            set
            {
                if (this.Framerate == value) return;
                this.UpdateParameter(Params.Framerate, value);
            }
        }

        /// <summary>
        /// Gets/sets the brightness of the camera
        /// </summary>
        [DisplayName("d. Brightness")]
        [Category("1. Camera")]
        [Description("")]
        public int Brightness
        {
            get { return (int)this.Parameters[Params.Brightness]; }
            set
            {
                // The value is clamped to 0..255 before the equality check, so 300 is stored as
                // 255, and it is a no-op when the brightness is already 255.
                if (value < 0) value = 0;
                if (value > 255) value = 255;
                if (this.Brightness == value) return;
                this.UpdateParameter(Params.Brightness, value);
            }
        }

        /// <summary>
        /// Gets/sets the modus of binning 
        /// </summary>
        [Description("")]
        [Category("2. Image Size")]
        [DisplayName("a. Binning")]
        public UEyeBinningSettings Binning
        {
            get { return (UEyeBinningSettings)this.Parameters[Params.Binning]; }
            set
            {
                if (this.Binning.Equals(value)) return;
                this.UpdateParameter(Params.Binning, value);
            }
        }

        /// <summary>
        /// Gets/sets the modus of subsampling 
        /// </summary>
        [DisplayName("b. Subsampling")]
        [Category("2. Image Size")]
        [Description("")]
        public UEyeSubsamplingSettings Subsampling
        {
            get { return (UEyeSubsamplingSettings)this.Parameters[Params.Subsampling]; }
            set
            {
                if (this.Subsampling.Equals(value)) return;
                this.UpdateParameter(Params.Subsampling, value);
            }
        }

        /// <summary>
        /// Gets/sets the resolution
        /// </summary>
        [Description("")]
        [Category("2. Image Size")]
        [DisplayName("c. Resolution")]
        public Size Resolution
        {
            get { return (Size)this.Parameters[Params.Resolution]; }
            set
            {
                // Size is a struct, so Equals compares width and height by value.
                if (!(this.Resolution.Equals(value)))
                {
                    this.UpdateParameter(Params.Resolution, value);
                }
            }
        }

        /// <summary>
        /// Gets/sets the mirror up down
        /// </summary>
        public bool MirrorUpDown
        {
            get { return (bool)this.Parameters[Params.MirrorUpDown]; }
            set
            {
                if (this.MirrorUpDown == value) return;
                this.UpdateParameter(Params.MirrorUpDown, value);
            }
        }

        /// <summary>
        /// Gets/sets the mirror left right
        /// </summary>
        public bool MirrorLeftRight
        {
            get { return (bool)this.Parameters[Params.MirrorLeftRight]; }
            set
            {
                if (this.MirrorLeftRight == value) return;
                this.UpdateParameter(Params.MirrorLeftRight, value);
            }
        }
        #endregion

        #region internal members

        /// <summary>
        /// Gets the camera parameter. For internal use only. 
        /// It does the same as the indexer but all paramters are callable whether they are published over 
        /// GetCameraParameterNames() or not.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        internal object GetCameraParameter(string parameterName)
        {
            // Reads straight from Parameters, so this also reaches names not returned by
            // ParameterNames.
            return this.Parameters[parameterName];
        }

        /// <summary>
        /// Returns the UEye color.
        /// </summary>
        /// <value>The color.</value>
        internal UEyeColor Color
        {
            get
            {
                // A new UEyeColor is built from ColorMode on every read, so it always follows the
                // current mode.
                return new UEyeColor(this.ColorMode);
            }
        }

        #endregion

    }
}
