using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using DorviTro.Core.Parameters;
using DorviTro.Core.Diagnostics;

namespace DorviTro.Devices.Cameras
{
	/// <summary>
	/// Contains all parameters needed for uEye-API.
	/// </summary>    
	[DefaultMemberAttribute("Item")]
	public class UEye2Parameters : Camera2Parameters
	{
		#region Members
		private List<string> parameterNames;
		private UEyeWrapper uEyeWrapper;
		private RequestAllocation requestAllocation;
		#endregion

		#region Construction
		/// <summary>
		/// Creates the parameter set for the specified camera and camera wrapper.
		/// </summary>        
		public UEye2Parameters(Camera2 cam, Object wrapper, RequestAllocation reqAlloc)
		{
			// Defaults. The AOI starts equal to the 640x480 resolution. Size has no setter here
			// and no branch in SetParameterInCamera.
			Parameters.Add(UEye2Parameters.Params.CameraPort, 0);
			Parameters.Add(UEye2Parameters.Params.PixelClock, 36);
			Parameters.Add(UEye2Parameters.Params.Brightness, 100);
			Parameters.Add(UEye2Parameters.Params.Binning, new Size(1, 1));
			Parameters.Add(UEye2Parameters.Params.Subsampling, new Size(1, 1));
			Parameters.Add(UEye2Parameters.Params.Resolution, new Size(640, 480));
			Parameters.Add(UEye2Parameters.Params.ColorMode, UEyeColorMode.Monochrom);
			Parameters.Add(UEye2Parameters.Params.MirrorUpDown, false);
			Parameters.Add(UEye2Parameters.Params.MirrorLeftRight, false);
			Parameters.Add(UEye2Parameters.Params.FlashMode, UEyeFlashMode.Off);
			Parameters.Add(UEye2Parameters.Params.TriggerMode, UEyeTriggerMode.Off);
			Parameters.Add(UEye2Parameters.Params.Aoi, new Rectangle(0, 0, 640, 480));
			Parameters.Add(UEye2Parameters.Params.Size, new Rectangle(100, 100, 200, 300)); ;
			Parameters.Add(UEye2Parameters.Params.Framerate, (double)10);
			Parameters.Add(UEye2Parameters.Params.Exposure, (double)100);
			Parameters.Add(UEye2Parameters.Params.HardwareGamma, false);
			Parameters.Add(UEye2Parameters.Params.GainMaster, 0);
			Parameters.Add(UEye2Parameters.Params.GainRed, 0);
			Parameters.Add(UEye2Parameters.Params.GainGreen, 0);
			Parameters.Add(UEye2Parameters.Params.GainBlue, 0);
			Parameters.Add(UEye2Parameters.Params.AutoGain, false);
			Parameters.Add(UEye2Parameters.Params.AutoExposure, false);
			Parameters.Add(UEye2Parameters.Params.AutoReferenceValue, 128);
			Parameters.Add(UEye2Parameters.Params.HotPixelCorrection, false);
			// Assigned before InitParameter, because SetParameterInCamera reads requestAllocation.
			this.requestAllocation = reqAlloc;


			this.InitParameter();
			this.camera = cam;
			// A snapshot taken after InitParameter. Keys added to Parameters later do not appear
			// in ParameterNames.
			this.parameterNames = new List<string>(Parameters.Keys);
			// Throws InvalidCastException if wrapper is not a UEyeWrapper. A null passes the cast.
			this.uEyeWrapper = (UEyeWrapper)wrapper;
		}
		#endregion		
		#region Interface
		/// <summary>
		/// Returns a list of all parameter names.
		/// </summary>
		public List<string> ParameterNames { get { return parameterNames; } }

		/// <summary>
		/// The trigger mode of the camera (without trigger = off) (Default: Off).
		/// </summary>
		public UEyeTriggerMode TriggerMode
		{
			get
			{
				return (UEyeTriggerMode)Parameters[UEye2Parameters.Params.TriggerMode];
			}
			set
			{
				// Like the other setters, an unchanged value is neither stored nor sent to the
				// camera.
				if (TriggerMode != value)
				{
					UpdateParameter(UEye2Parameters.Params.TriggerMode, value);
					RefreshCameraParameter(UEye2Parameters.Params.TriggerMode);
				}
			}
		}

		/// <summary>
		/// The flash mode of the camera (Default: Off).
		/// </summary>
		public UEyeFlashMode FlashMode
		{
			get
			{
				return (UEyeFlashMode)Parameters[UEye2Parameters.Params.FlashMode];
			}
			set
			{
				if (FlashMode != value)
				{
					UpdateParameter(UEye2Parameters.Params.FlashMode, value);
					RefreshCameraParameter(UEye2Parameters.Params.FlashMode);
				}
			}
		}

		/// <summary>
		/// The camera port (not needed).
		/// </summary>
		[
		Category("0. Framegrabber"),
		Description(""),
		DisplayName("a. The camera port")
		]
		public Int32 CameraPort
		{
			get
			{
				return (Int32)Parameters[UEye2Parameters.Params.CameraPort];
			}
			set
			{
				if (CameraPort != value)
				{
					// Only stored. No RefreshCameraParameter follows, as with the two mirror
					// settings.
					UpdateParameter(UEye2Parameters.Params.CameraPort, value);				
				}
			}
		}

		public double MBytePerSecond
		{
			get
			{
				// Estimated data rate from the pixel clock, e.g. 36 MHz * 1.16 = 41.76. The
				// PixelClock setter divides by the same factor.
				return this.PixelClock * 1.16;
			}
		}


		/// <summary>
		/// Gets and sets the color mode of the camera.
		/// </summary>
		[
		Description(""),
		DisplayName("a. Color Mode"),
		Category("1. Camera")
		]
		public UEyeColorMode ColorMode
		{
			get
			{
				return (UEyeColorMode)Parameters[UEye2Parameters.Params.ColorMode];
			}
			set
			{
				if (ColorMode != value)
				{
					// Stored as an integer, while the getter and SetParameterInCamera unbox it as
					// UEyeColorMode.
					UpdateParameter(UEye2Parameters.Params.ColorMode, (int)value);
					RefreshCameraParameter(UEye2Parameters.Params.ColorMode);
				}
			}
		}

		/// <summary>
		/// Gets and sets the pixel clock of the camera.
		/// The unit of this pixel clock is MHz.
		/// </summary>
		[
		Description(""),
		DisplayName("a. Pixel Clock"),
		Category("1. Camera")
		]
		public Int32 PixelClock
		{
			get
			{
				return (Int32)Parameters[UEye2Parameters.Params.PixelClock];
			}
			set
			{
				// Available bandwidth is converted into pixel-clock units with the same 1.16
				// factor as MBytePerSecond. A maximum of 0 means there is no limit, and the value
				// is applied as given.
				double bandwidth = UEye2.MaxMBytePerSecond / 1.16;
				if (bandwidth == 0)
				{
					if (PixelClock != value)
					{
						UpdateParameter(UEye2Parameters.Params.PixelClock, value);
						RefreshCameraParameter(UEye2Parameters.Params.PixelClock);
					}
				}
				else
				{
					// The current usage includes this camera's own pixel clock only while it is
					// live, so that share is taken off before the free amount is worked out.
					double internbandwidth = UEye2.CurrentMBytePerSecond / 1.16;
					if (this.uEyeWrapper.IsLive)
					{
						internbandwidth = internbandwidth - PixelClock;
					}

					// The cast truncates toward zero. For example, a maximum of 116 gives 100, and
					// a current 58 gives 50. Live at 36, that becomes 14, so free = 86 and a
					// request of 90 is stored as 86.
					int free = (int)(bandwidth - internbandwidth);
					int minPixclock = 5;
					// A negative or very small free amount is raised to 5, so the stored clock can
					// exceed the remaining bandwidth.
					if (free < minPixclock)
						free = minPixclock;

					// Neither branch checks against the current value, so with a limit set every
					// assignment is sent to the camera, even an unchanged one.
					if (value > free)
					{
						UpdateParameter(UEye2Parameters.Params.PixelClock, free);
						RefreshCameraParameter(UEye2Parameters.Params.PixelClock);
					}
					else
					{
						UpdateParameter(UEye2Parameters.Params.PixelClock, value);
						RefreshCameraParameter(UEye2Parameters.Params.PixelClock);
					}


				}
			}
		}

		/// <summary>
		/// Gets and sets the exposure time of the camera.
		/// The unit of the exposure time the its milliseconds.
		/// </summary>
		[
		Description(""),
		Category("1. Camera"),
		DisplayName("b. Exposure"),
		]
		public Double Exposure
		{
			get
			{
				return (Double)Parameters[UEye2Parameters.Params.Exposure];
			}
			set
			{
				if (Exposure != value)
				{
					UpdateParameter(UEye2Parameters.Params.Exposure, value);
					RefreshCameraParameter(UEye2Parameters.Params.Exposure);
				}
			}
		}

		/// <summary>
		/// Gets and sets the frame rate of the camera in Hz.
		/// </summary>
		[
		Description(""),
		Category("1. Camera"),
		DisplayName("c. Frame Rate"),
		]
		public Double Framerate
		{
			get
			{
				return (Double)Parameters[UEye2Parameters.Params.Framerate];
			}
			set
			{
				if (Framerate != value)
				{
					UpdateParameter(UEye2Parameters.Params.Framerate, value);
					RefreshCameraParameter(UEye2Parameters.Params.Framerate);
				}
			}
		}

		/// <summary>
		/// Gets and sets the brightness of the camera image from 0 to 255.
		/// </summary>
		[
		DisplayName("d. Brightness"),
		Category("1. Camera"),
		Description("")
		]
		public Int32 Brightness
		{
			get
			{
				return (Int32)Parameters[UEye2Parameters.Params.Brightness];
			}
			set
			{
				// Values outside 0..255 are clamped first, e.g. -5 becomes 0 and 300 becomes 255.
				// The comparison comes after clamping, so writing 300 while already at 255 sends
				// nothing.
				if (value < 0)
				{
					value = 0;
				}
				else
				{
					value = value > 255 ? 255 : value;
				}
				if (Brightness != value)
				{
					UpdateParameter(UEye2Parameters.Params.Brightness, value);
					RefreshCameraParameter(UEye2Parameters.Params.Brightness);
				}
			}
		}		

		/// <summary>
		/// Gets and sets the automatical gain mode of the camera.
		/// </summary>
		[
		Description(""),
		Category("3. Image"),
		DisplayName("Auto Gain")
		]
		public bool AutoGain
		{
			get
			{
				return (bool)Parameters[UEye2Parameters.Params.AutoGain];
			}
			set
			{
				if (AutoGain != value)
				{
					UpdateParameter(UEye2Parameters.Params.AutoGain, value);
					RefreshCameraParameter(UEye2Parameters.Params.AutoGain);
				}
			}
		}

		/// <summary>
		/// Gets and sets the automatical exposure mode of the camera.
		/// </summary>
		[
		Description(""),
		DisplayName("Auto Exposure"),
		Category("3. Image"),
		]
		public bool AutoExposure
		{
			get
			{
				return (bool)Parameters[UEye2Parameters.Params.AutoExposure];
			}
			set
			{
				if (AutoExposure != value)
				{
					UpdateParameter(UEye2Parameters.Params.AutoExposure, value);
					RefreshCameraParameter(UEye2Parameters.Params.AutoExposure);
				}
			}
		}

		/// <summary>
		/// Gets and sets the reference value for the camera's integrated automatic functions.
		/// </summary>
		[
		Category("3. Image"),
		Description(""),
		DisplayName("Auto Reference Value")
		]
		public Int32 AutoReferenceValue
		{
			get
			{
				return (Int32)Parameters[UEye2Parameters.Params.AutoReferenceValue];
			}
			set
			{
				if (AutoReferenceValue != value)
				{
					UpdateParameter(UEye2Parameters.Params.AutoReferenceValue, value);
					RefreshCameraParameter(UEye2Parameters.Params.AutoReferenceValue);
				}
			}
		}



		/// <summary>
		/// Gets and sets the master gain of the camera.
		/// </summary>
		[
		Description(""),
		DisplayName("Gain (Master)"),
		Category("3. Image")
		]
		public Int32 GainMaster
		{
			get
			{
				return (Int32)Parameters[UEye2Parameters.Params.GainMaster];
			}
			set
			{
				if (GainMaster != value)
				{
					UpdateParameter(UEye2Parameters.Params.GainMaster, value);
					RefreshCameraParameter(UEye2Parameters.Params.GainMaster);
				}
			}
		}

		/// <summary>
		/// The red gain of the camera.
		/// </summary>
		[
		DisplayName("Gain (Red)"),
		Description(""),
		Category("3. Image")
		]
		public Int32 GainRed
		{
			get
			{
				return (Int32)Parameters[UEye2Parameters.Params.GainRed];
			}
			set
			{
				if (GainRed != value)
				{
					UpdateParameter(UEye2Parameters.Params.GainRed, value);
					RefreshCameraParameter(UEye2Parameters.Params.GainRed);
				}
			}
		}

		/// <summary>
		/// The green gain of the camera.
		/// </summary>
		[
		DisplayName("Gain (Green)"),
		Category("3. Image"),
		Description("")
		]
		public Int32 GainGreen
		{
			get
			{
				return (Int32)Parameters[UEye2Parameters.Params.GainGreen];
			}
			set
			{
				if (GainGreen != value)
				{
					UpdateParameter(UEye2Parameters.Params.GainGreen, value);
					RefreshCameraParameter(UEye2Parameters.Params.GainGreen);
				}
			}
		}

		/// <summary>
		/// The blue gain of the camera.
		/// </summary>
		[
		DisplayName("Gain (Blue)"),
		Description(""),
		Category("3. Image")
		]
		public Int32 GainBlue
		{
			get
			{
				return (Int32)Parameters[UEye2Parameters.Params.GainBlue];
			}
			set
			{
				if (GainBlue != value)
				{
					UpdateParameter(UEye2Parameters.Params.GainBlue, value);
					RefreshCameraParameter(UEye2Parameters.Params.GainBlue);
				}
			}
		}

		/// <summary>
		/// Gets and sets the hardware gamma mode of the camera.
		/// </summary>
		[
		Description(""),
		DisplayName("Hardware Gamma"),
		Category("3. Image")
		]
		public bool HardwareGamma
		{
			get
			{
				return (bool)Parameters[UEye2Parameters.Params.HardwareGamma];
			}
			set
			{
				if (HardwareGamma != value)
				{
					UpdateParameter(UEye2Parameters.Params.HardwareGamma, value);
					RefreshCameraParameter(UEye2Parameters.Params.HardwareGamma);
				}
			}
		}

		/// <summary>
		/// Gets and sets the hotpixel correction mode of the camera.
		/// </summary>
		[
		Description(""),
		Category("3. Image"),
		DisplayName("Hotpixel Correction")
		]
		public bool HotpixelCorrection
		{
			get
			{
				return (bool)Parameters[UEye2Parameters.Params.HotPixelCorrection];
			}
			set
			{
				if (HotpixelCorrection != value)
				{
					UpdateParameter(UEye2Parameters.Params.HotPixelCorrection, value);
					RefreshCameraParameter(UEye2Parameters.Params.HotPixelCorrection);
				}
			}
		}

		/// <summary>
		/// Gets and sets the image binning of the camera.
		/// </summary>
		[
		Description(""),
		Category("2. Image Size"),
		DisplayName("a. Binning")
		]
		public Size Binning
		{
			get
			{
				return (Size)Parameters[UEye2Parameters.Params.Binning];
			}
			set
			{
				Size val = this.Binning;
				// Size equality compares width and height, so changing either one triggers an
				// update.
				if (!val.Equals(value))
				{
					UpdateParameter(Params.Binning, value);
					RefreshCameraParameter(Params.Binning);
				}
			}
		}

		/// <summary>
		/// Gets and sets the image subsampling mode of the camera.
		/// </summary>
		[		
		Description(""),
		Category("2. Image Size"),
		DisplayName("b. Subsampling")
		]
		public Size Subsampling
		{
			get
			{
				return (Size)Parameters[UEye2Parameters.Params.Subsampling];
			}
			set
			{
				if (this.Subsampling != value)
				{
					UpdateParameter(Params.Subsampling, value);
					RefreshCameraParameter(Params.Subsampling);
				}
			}
		}

		/// <summary>
		/// Gets and sets the image resolution of the camera image.
		/// </summary>
		[		
		DisplayName("c. Resolution"),
		Description(""),
		Category("2. Image Size")
		]
		public Size Resolution
		{
			get
			{
				return (Size)Parameters[UEye2Parameters.Params.Resolution];
			}
			set
			{
				if (this.Resolution != value)
				{
					UpdateParameter(Params.Resolution, value);
					RefreshCameraParameter(Params.Resolution);
				}
			}
		}

		/// <summary>
		/// Gets and sets the Area of Interest (AOI) of the camera.
		/// </summary>
		[
		DisplayName("d. AOI"),
		Category("2. Image Size"),
		Description("")
		]
		public Rectangle Aoi
		{
			get
			{
				return (Rectangle)Parameters[UEye2Parameters.Params.Aoi];
			}
			set
			{
				if (this.Aoi != value)
				{
					UpdateParameter(Params.Aoi, value);
					RefreshCameraParameter(Params.Aoi);
				}
			}
		}

		/// <summary>
		/// Gets and sets the mirror up down mode of the camera.
		/// </summary>
		public bool MirrorUpDown
		{
			get
			{
				return (bool)Parameters[UEye2Parameters.Params.MirrorUpDown];
			}
			set
			{
				// Only stored. No RefreshCameraParameter follows, unlike most setters.
				if (MirrorUpDown != value)
				{
					UpdateParameter(Params.MirrorUpDown, value);					
				}
			}
		}

		/// <summary>
		/// Gets and sets the mirror left right mode of the camera.
		/// </summary>
		public bool MirrorLeftRight
		{
			get
			{
				return (bool)Parameters[UEye2Parameters.Params.MirrorLeftRight];
			}
			set
			{
				if (MirrorLeftRight != value)
				{
					UpdateParameter(Params.MirrorLeftRight, value);					
				}
			}
		}
		#endregion

		#region Neccessary Stuff from DorviTro (used internal)
		/// <summary>
		/// Sends one parameter to the device. The return value tells whether the wrapper accepted
		/// it, judged by LastMessage being 0 after the assignment.
		/// </summary>
		protected override Boolean SetParameterInCamera(String parameterName, Object value)
		{
			bool updated = false;
			bool wasLive = false;

			// The camera port has no device setting and is always reported as applied.
			if (String.Compare(parameterName, Params.CameraPort) == 0)
			{
				return true;
			}

			updated = false;

			// Before the wrapper is initialized, changes are reported as applied without reaching
			// the device. A null wrapper skips this check, and the call in the try block then
			// throws, so the method returns false.
			if (uEyeWrapper != null && uEyeWrapper.IsInitialized == false)
			{
				
				return true;
			}

			try
			{
				// Acquisition is stopped for every change and resumed at the end, after any
				// reallocation, only if it was live before the change.
				wasLive = this.uEyeWrapper.IsLive;
				this.uEyeWrapper.LiveStop();

				if (String.Compare(parameterName, Params.ColorMode) == 0)
				{
					this.uEyeWrapper.ColorMode = (UEyeColorMode)value;
					// Color mode is reported as updated whatever LastMessage says. Only the
					// reallocation request depends on it.
					this.requestAllocation.Needed = this.uEyeWrapper.LastMessage == 0;
					updated = true;
				}
				else if (String.Compare(parameterName, Params.PixelClock) == 0)
				{
					uEyeWrapper.PixelClock = (Int32)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.Exposure) == 0)
				{
					uEyeWrapper.ExposureTime = (Double)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.Framerate) == 0)
				{
					uEyeWrapper.Framerate = (Double)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.Brightness) == 0)
				{
					uEyeWrapper.Brightness = (Int32)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.Binning) == 0)
				{
					Size size = (Size)value;
					uEyeWrapper.Binning = new UEyeBinningSettings(size.Width, size.Height);
					// Binning, subsampling, resolution, AOI and color mode change the image
					// layout, so a successful change requests new image memory.
					this.requestAllocation.Needed = this.uEyeWrapper.LastMessage == 0;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.Subsampling) == 0)
				{
					Size size = (Size)value;
					uEyeWrapper.Subsampling = new UEyeSubsamplingSettings(size.Width, size.Height);
					this.requestAllocation.Needed = this.uEyeWrapper.LastMessage == 0;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.Resolution) == 0)
				{
					uEyeWrapper.ImageSize = (System.Drawing.Size)value;
					this.requestAllocation.Needed = this.uEyeWrapper.LastMessage == 0;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.MirrorUpDown) == 0)
				{
					this.uEyeWrapper.MirrorUpDown = (Boolean)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.MirrorLeftRight) == 0)
				{
					this.uEyeWrapper.MirrorLeftRight = (Boolean)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.FlashMode) == 0)
				{
					this.uEyeWrapper.FlashMode = (UEyeFlashMode)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.TriggerMode) == 0)
				{
					this.uEyeWrapper.TriggerMode = (UEyeTriggerMode)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.Aoi) == 0)
				{
					uEyeWrapper.Aoi = (Rectangle)value;
					this.requestAllocation.Needed = this.uEyeWrapper.LastMessage == 0;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.AutoGain) == 0)
				{
					this.uEyeWrapper.AutoGain = (Boolean)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.AutoExposure) == 0)
				{
					this.uEyeWrapper.AutoExposure = (Boolean)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.AutoReferenceValue) == 0)
				{
					this.uEyeWrapper.AutoReferenceValue = (Int32)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.HardwareGamma) == 0)
				{
					this.uEyeWrapper.HardwareGamma = (Boolean)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.GainMaster) == 0)
				{
					this.uEyeWrapper.GainMaster = (Int32)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.GainRed) == 0)
				{
					this.uEyeWrapper.GainRed = (Int32)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.GainGreen) == 0)
				{
					this.uEyeWrapper.GainGreen = (Int32)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.GainBlue) == 0)
				{
					this.uEyeWrapper.GainBlue = (Int32)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				else if (String.Compare(parameterName, Params.HotPixelCorrection) == 0)
				{
					this.uEyeWrapper.HotpixelCorrection = (Boolean)value;
					updated = this.uEyeWrapper.LastMessage == 0;
				}
				// A name that matches no branch, including Size, leaves updated false and is
				// logged as an error.
				if (updated)
				{					
					Trace.WriteInfo(String.Format("Set {0} to {1}", parameterName, value));
				}
				else
				{
					Trace.WriteInfo(String.Format("ERROR setting {0} to {1}", parameterName, value));
				}
			}
			catch (Exception e)
			{
				// An exception returns false before the parameters are re-read and before any
				// memory is allocated. A reallocation request already set stays pending until a
				// later call gets past this point.
				Trace.Write(e);
				updated = false;
				return false;
			}

			
			// Parameters are re-read before allocating, so the allocation sees the values the
			// device now reports.
			this.ActualizeParameters();
			if (this.requestAllocation.Needed)
			{
				((UEye2)this.camera).AllocateMemory();
				// The request is cleared only after allocation, so each layout change allocates
				// once.
				this.requestAllocation.Needed = false;
			}

			if (wasLive)
			{
				this.uEyeWrapper.LiveStart(true);
			}

			return updated;
		}
		/// <summary>
		/// Reads the camera's current settings back into the parameters without sending them to
		/// the camera again. Before the wrapper is initialized nothing is read.
		/// </summary>
		public void ActualizeParameters()
		{
			if (uEyeWrapper == null || !uEyeWrapper.IsInitialized)
			{
				return;
			}
			foreach (String name in parameterNames)
			{
				Parameters[name] = GetParameterFromCamera(name);
			}
		}

		/// <summary>
		/// The camera's current value of the parameter. The camera port, the size and the hotpixel
		/// correction are not reported by the camera and keep their stored values, as do all
		/// parameters before the wrapper is initialized.
		/// </summary>
		protected override Object GetParameterFromCamera(String parameterName)
		{
			if (uEyeWrapper == null || !uEyeWrapper.IsInitialized)
			{
				return Parameters[parameterName];
			}
			if (String.Compare(parameterName, Params.ColorMode) == 0) return uEyeWrapper.ColorMode;
			if (String.Compare(parameterName, Params.PixelClock) == 0) return uEyeWrapper.PixelClock;
			if (String.Compare(parameterName, Params.Exposure) == 0) return uEyeWrapper.ExposureTime;
			if (String.Compare(parameterName, Params.Framerate) == 0) return uEyeWrapper.Framerate;
			if (String.Compare(parameterName, Params.Brightness) == 0) return uEyeWrapper.Brightness;
			if (String.Compare(parameterName, Params.Binning) == 0)
			{
				UEyeBinningSettings binning = uEyeWrapper.Binning;
				return new Size(binning.X, binning.Y);
			}
			if (String.Compare(parameterName, Params.Subsampling) == 0)
			{
				UEyeSubsamplingSettings subsampling = uEyeWrapper.Subsampling;
				return new Size(subsampling.X, subsampling.Y);
			}
			if (String.Compare(parameterName, Params.Resolution) == 0) return uEyeWrapper.ImageSize;
			if (String.Compare(parameterName, Params.MirrorUpDown) == 0) return uEyeWrapper.MirrorUpDown;
			if (String.Compare(parameterName, Params.MirrorLeftRight) == 0) return uEyeWrapper.MirrorLeftRight;
			if (String.Compare(parameterName, Params.FlashMode) == 0) return uEyeWrapper.FlashMode;
			if (String.Compare(parameterName, Params.TriggerMode) == 0) return uEyeWrapper.TriggerMode;
			if (String.Compare(parameterName, Params.Aoi) == 0) return uEyeWrapper.Aoi;
			if (String.Compare(parameterName, Params.AutoGain) == 0) return uEyeWrapper.AutoGain;
			if (String.Compare(parameterName, Params.AutoExposure) == 0) return uEyeWrapper.AutoExposure;
			if (String.Compare(parameterName, Params.AutoReferenceValue) == 0) return uEyeWrapper.AutoReferenceValue;
			if (String.Compare(parameterName, Params.HardwareGamma) == 0) return uEyeWrapper.HardwareGamma;
			if (String.Compare(parameterName, Params.GainMaster) == 0) return uEyeWrapper.GainMaster;
			if (String.Compare(parameterName, Params.GainRed) == 0) return uEyeWrapper.GainRed;
			if (String.Compare(parameterName, Params.GainGreen) == 0) return uEyeWrapper.GainGreen;
			if (String.Compare(parameterName, Params.GainBlue) == 0) return uEyeWrapper.GainBlue;
			return Parameters[parameterName];
		}
		#endregion

		#region Events Handling
		/// <summary>
		/// Handles the ParameterChanges events.
		/// </summary>
		protected void ParameterCollection_ParameterChanged(Object sender, EventParameterArg e)
		{
			// Re-reads all parameters whenever the collection reports a change.
			this.ActualizeParameters();
		}
		#endregion

		#region Internals
		internal Object GetCameraParameter(String parameterName)
		{
			return Parameters[parameterName];
		}

		internal UEyeColor Color
		{
			get
			{
				// A new UEyeColor is built from the current color mode on every read.
				return new UEyeColor(this.ColorMode);
			}
		}
		#endregion

		/// <summary>
		/// Defines the parameters of uEye camera.
		/// </summary>
		public class Params
		{
			#region Standard Camera Parameters
			/// <summary>
			/// Defines the camera port.
			/// </summary>
			public static String CameraPort = "camera_port";

			/// <summary>
			/// Defines the pixel clock.
			/// </summary>
			public static String PixelClock = "pixel_clock";

			/// <summary>
			/// Defines the exposure.
			/// </summary>
			public static String Exposure = "exposure";

			/// <summary>
			/// Defines the framerate.
			/// </summary>
			public static String Framerate = "framerate";

			/// <summary>
			/// Defines the brightness.
			/// </summary>
			public static String Brightness = "brightness";

			/// <summary>
			/// Defines the binning.
			/// </summary>
			public static String Binning = "binning";

			/// <summary>
			/// Defines the subsampling.
			/// </summary>
			public static String Subsampling = "subsampling";

			/// <summary>
			/// Defines the resolution.
			/// </summary>
			public static String Resolution = "resolution";

			/// <summary>
			/// Defines the color mode.
			/// </summary>
			public static String ColorMode = "color_mode";

			/// <summary>
			/// Defines the mirror up down.
			/// </summary>
			public static String MirrorUpDown = "mirror_up_down";

			/// <summary>
			/// Defines the mirror left right.
			/// </summary>
			public static String MirrorLeftRight = "mirror_left_right";

			/// <summary>
			/// Defines the trigger mode.
			/// </summary>
			public static String TriggerMode = "trigger_mode";

			/// <summary>
			/// Defines the flash mode.
			/// </summary>
			public static String FlashMode = "flash_mode";

			/// <summary>
			/// Defines the areaOfInterest (AOI).
			/// </summary>
			public static String Aoi = "aoi";

			/// <summary>
			/// Defines the size.
			/// </summary>
			public static String Size = "size";

			/// <summary>
			/// Defines the automatic gain mode.
			/// </summary>
			public static String AutoGain = "auto_gain";

			/// <summary>
			/// Defines the automatic exposure mode.
			/// </summary>
			public static String AutoExposure = "auto_exposure";

			/// <summary>
			/// Defines the auto reference value.
			/// </summary>
			public static String AutoReferenceValue = "auto_reference_value";
			#endregion

			#region UEye Camera specific paramter
			/// <summary>
			/// Defines the gain master.
			/// </summary>
			public static String GainMaster = "gain_master";

			/// <summary>
			/// Defines the gain red.
			/// </summary>
			public static String GainRed = "gain_red";

			/// <summary>
			/// Defines the gain green.
			/// </summary>
			public static String GainGreen = "gain_green";

			/// <summary>
			/// Defines the gain blue.
			/// </summary>
			public static String GainBlue = "gain_blue";

			/// <summary>
			/// Defines the hardware gamma.
			/// </summary>
			public static String HardwareGamma = "hardware_gamma";

			/// <summary>
			/// Defines the hotpixel correction.
			/// </summary>
			public static String HotPixelCorrection = "hotpixel_correction";
			#endregion           
		}
	}
}
