// Stands in for the IDS uEye C API (uEye_api.dll) that 033's UEyeWrapper calls: cameras whose frames are read from image files (see StandInCamera).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

/// <summary>
/// The is_* functions of the uEye API with the uEye constants, in managed code. A camera handle
/// is the camera's ID (1, 2, …); a call with a handle of no open camera returns
/// IS_INVALID_CAMERA_HANDLE. Query values (IS_GET_…) return the current setting; setting calls
/// return IS_SUCCESS or an error code. Settings are kept and reported; the frames show the image
/// files as they are, cut to the AOI and reduced, mirrored and converted as set.
/// </summary>
public static unsafe class uEyeWrapper
{
    public const int IS_SUCCESS = 0;
    public const int IS_INVALID_CAMERA_HANDLE = 1;
    public const int IS_CANT_OPEN_DEVICE = 3;
    public const int IS_INVALID_COLOR_MODE = 28;
    public const int IS_NO_ACTIVE_IMG_MEM = 108;
    public const int IS_CAMERA_NOT_CONNECTED = 111;
    public const int IS_SEQUENCE_LIST_EMPTY = 112;
    public const int IS_CANT_ADD_TO_SEQUENCE = 113;
    public const int IS_SEQUENCE_BUF_ALREADY_LOCKED = 117;
    public const int IS_ALL_DEVICES_BUSY = 120;
    public const int IS_INVALID_PARAMETER = 125;

    public const int IS_IGNORE_PARAMETER = -1;
    public const int IS_USE_DEVICE_ID = 0x8000;

    public const int IS_GET_COLOR_MODE = 0x8000;
    public const int IS_SET_CM_RGB32 = 0;
    public const int IS_SET_CM_RGB24 = 1;
    public const int IS_SET_CM_Y8 = 6;

    public const int IS_GET_PIXEL_CLOCK = 0x8000;
    public const int IS_GET_FRAMERATE = 0x8000;
    public const int IS_GET_EXPOSURE_TIME = 0x8000;
    public const int IS_GET_BRIGHTNESS = 0x8000;
    public const int IS_GET_BINNING = 0x8000;
    public const int IS_GET_SUBSAMPLING = 0x8000;
    public const int IS_GET_IMAGE_SIZE_X = 0x8000;
    public const int IS_GET_IMAGE_SIZE_Y = 0x8001;
    public const int IS_SET_IMAGE_AOI = 0x8002;
    public const int IS_GET_IMAGE_AOI = 0x8003;

    public const int IS_GET_MASTER_GAIN = 0x8000;
    public const int IS_GET_RED_GAIN = 0x8001;
    public const int IS_GET_GREEN_GAIN = 0x8002;
    public const int IS_GET_BLUE_GAIN = 0x8003;

    public const int IS_GET_HW_GAMMA = 0x8000;
    public const int IS_SET_HW_GAMMA_OFF = 0;
    public const int IS_SET_HW_GAMMA_ON = 1;

    public const int IS_GET_ROP_EFFECT = 0x8000;
    public const int IS_SET_ROP_MIRROR_UPDOWN = 8;
    public const int IS_SET_ROP_MIRROR_LEFTRIGHT = 64;

    public const int IS_GET_EXTERNALTRIGGER = 0x8000;
    public const int IS_SET_TRIGGER_OFF = 0;

    public const int IS_GET_FLASHSTROBE_MODE = 0x8000;

    public const int IS_SET_ENABLE_AUTO_GAIN = 0x8800;
    public const int IS_GET_ENABLE_AUTO_GAIN = 0x8801;
    public const int IS_SET_ENABLE_AUTO_SHUTTER = 0x8802;
    public const int IS_GET_ENABLE_AUTO_SHUTTER = 0x8803;
    public const int IS_SET_AUTO_REFERENCE = 0x8000;
    public const int IS_GET_AUTO_REFERENCE = 0x8001;

    public const int IS_CAPTURE_STATUS_RESET = 1;
    public const int IS_SET_EVENT_FRAME = 2;

    private const uint WAIT_OBJECT_0 = 0;
    private const uint WAIT_TIMEOUT = 0x102;
    private const uint WAIT_FAILED = 0xFFFFFFFF;

    // ---------------------------------------------------------------- cameras

    public static int is_GetNumberOfCameras(int* pnNumCams)
    {
        *pnNumCams = StandInCamera.Present().Count;
        return IS_SUCCESS;
    }

    /// <summary>
    /// With Count 0 only sets Count to the number of cameras; otherwise fills up to Count
    /// entries and sets Count to the number filled.
    /// </summary>
    public static int is_GetCameraList(_UEYE_CAMERA_LIST* pucl)
    {
        List<StandInCamera> cameras = StandInCamera.Present();
        if (pucl->Count == 0)
        {
            pucl->Count = (uint)cameras.Count;
            return IS_SUCCESS;
        }

        uint count = Math.Min(pucl->Count, (uint)cameras.Count);
        for (int i = 0; i < count; i++)
        {
            _UEYE_CAMERA_INFO* info = pucl->List + i;
            info->CameraID = cameras[i].CameraId;
            string model = cameras[i].Model;
            for (int c = 0; c < 16; c++)
            {
                info->Model[c] = c < Math.Min(model.Length, 15) ? (sbyte)model[c] : (sbyte)0;
            }
        }

        pucl->Count = count;
        return IS_SUCCESS;
    }

    /// <summary>
    /// *phCam 0 opens the first camera not yet open; otherwise the camera with that ID (with or
    /// without IS_USE_DEVICE_ID). On success *phCam is the handle.
    /// </summary>
    public static int is_InitCamera(uint* phCam, void* hWnd)
    {
        // Clearing IS_USE_DEVICE_ID makes a device ID the same as a camera ID here. In uEye, the
        // device ID is the driver's own numbering, and the camera ID is a separate value stored in
        // the camera.
        int wanted = (int)(*phCam & ~(uint)IS_USE_DEVICE_ID);
        foreach (StandInCamera camera in StandInCamera.Present())
        {
            if (wanted == 0 ? camera.IsOpen : camera.CameraId != wanted)
            {
                continue;
            }

            lock (camera.SyncRoot)
            {
                if (camera.IsOpen)
                {
                    return IS_ALL_DEVICES_BUSY;
                }

                // hWnd is not used in this stub; uEye takes it as the window for its DIB display
                // mode.
                camera.Open();
                *phCam = (uint)camera.CameraId;
                return IS_SUCCESS;
            }
        }

        return IS_CANT_OPEN_DEVICE;
    }

    public static int is_ExitCamera(uint hCam)
    {
        return With(hCam, camera =>
        {
            camera.Close();
            return IS_SUCCESS;
        });
    }

    public static int is_GetSensorInfo(uint hCam, _SENSORINFO* pInfo)
    {
        _SENSORINFO* info = pInfo;
        return With(hCam, camera =>
        {
            info->MaxWidth = (uint)camera.SensorSize.Width;
            info->MaxHeight = (uint)camera.SensorSize.Height;
            return IS_SUCCESS;
        });
    }

    // ---------------------------------------------------------------- image memory and sequence

    public static int is_AllocImageMem(uint hCam, int width, int height, int bitspixel, sbyte** ppcImgMem, int* pid)
    {
        sbyte** memory = ppcImgMem;
        int* id = pid;
        return With(hCam, camera =>
        {
            if (width <= 0 || height <= 0 || bitspixel <= 0)
            {
                return IS_INVALID_PARAMETER;
            }

            sbyte* data;
            *id = camera.AllocateMemory(width, height, bitspixel, out data);
            *memory = data;
            return IS_SUCCESS;
        });
    }

    public static int is_FreeImageMem(uint hCam, sbyte* pcMem, int id)
    {
        sbyte* data = pcMem;
        return With(hCam, camera => camera.FreeMemory(data, id) ? IS_SUCCESS : IS_INVALID_PARAMETER);
    }

    public static int is_AddToSequence(uint hCam, sbyte* pcMem, int nID)
    {
        sbyte* data = pcMem;
        return With(hCam, camera => camera.AddToSequence(data, nID) ? IS_SUCCESS : IS_CANT_ADD_TO_SEQUENCE);
    }

    public static int is_ClearSequence(uint hCam)
    {
        return With(hCam, camera =>
        {
            camera.ClearSequence();
            return IS_SUCCESS;
        });
    }

    public static int is_GetActSeqBuf(uint hCam, int* pnNum, sbyte** ppcMem, sbyte** ppcMemLast)
    {
        int* number = pnNum;
        sbyte** active = ppcMem;
        sbyte** last = ppcMemLast;
        return With(hCam, camera =>
        {
            if (camera.SequenceCount == 0)
            {
                return IS_SEQUENCE_LIST_EMPTY;
            }

            int n;
            sbyte* a, l;
            camera.ActiveSequence(out n, out a, out l);
            if (number != null) *number = n;
            if (active != null) *active = a;
            if (last != null) *last = l;
            return IS_SUCCESS;
        });
    }

    public static int is_LockSeqBuf(uint hCam, int nNum, sbyte* pcMem)
    {
        sbyte* data = pcMem;
        return With(hCam, camera => camera.SetLocked(nNum, data, true) ? IS_SUCCESS : IS_INVALID_PARAMETER);
    }

    public static int is_UnlockSeqBuf(uint hCam, int nNum, sbyte* pcMem)
    {
        sbyte* data = pcMem;
        return With(hCam, camera => camera.SetLocked(nNum, data, false) ? IS_SUCCESS : IS_INVALID_PARAMETER);
    }

    // ---------------------------------------------------------------- capture

    public static int is_CaptureVideo(uint hCam, int wait)
    {
        return With(hCam, camera =>
        {
            if (camera.SequenceCount == 0)
            {
                return IS_NO_ACTIVE_IMG_MEM;
            }

            // wait is ignored in this stub: live capture starts, and the call returns before any
            // frame exists. In uEye, IS_WAIT or a timeout makes the call wait for the first frame.
            camera.StartLive();
            return IS_SUCCESS;
        });
    }

    public static int is_StopLiveVideo(uint hCam, int wait)
    {
        return With(hCam, camera =>
        {
            camera.StopLive();
            return IS_SUCCESS;
        });
    }

    /// <summary>
    /// Ends live capture and captures one frame before returning.
    /// </summary>
    public static int is_FreezeVideo(uint hCam, int wait)
    {
        return With(hCam, camera =>
        {
            camera.StopLive();
            // The frame is rendered before the call returns, whatever wait says. In uEye,
            // IS_DONT_WAIT returns at once and the frame arrives later.
            return camera.CaptureFrame();
        });
    }

    /// <summary>
    /// IS_CAPTURE_STATUS_RESET clears the count of frames that could not be captured.
    /// </summary>
    public static int is_CaptureStatus(uint hCam, uint nCommand, IntPtr pParam, uint nSizeOfParam)
    {
        return With(hCam, camera =>
        {
            // Only the reset command is accepted here, and pParam is never read or written. uEye
            // also has a command that writes the capture error counts into pParam.
            if (nCommand != IS_CAPTURE_STATUS_RESET)
            {
                return IS_INVALID_PARAMETER;
            }

            camera.CaptureErrors = 0;
            return IS_SUCCESS;
        });
    }

    public static int is_InitEvent(uint hCam, void* hEv, int which)
    {
        void* handle = hEv;
        return With(hCam, camera =>
        {
            if (which != IS_SET_EVENT_FRAME)
            {
                return IS_INVALID_PARAMETER;
            }

            camera.FrameEvent = handle;
            return IS_SUCCESS;
        });
    }

    public static int is_EnableEvent(uint hCam, int which)
    {
        return With(hCam, camera =>
        {
            if (which != IS_SET_EVENT_FRAME)
            {
                return IS_INVALID_PARAMETER;
            }

            camera.FrameEventEnabled = true;
            return IS_SUCCESS;
        });
    }

    /// <summary>
    /// Waits for an event from Module1.CreateEvent; 0xFFFFFFFF waits without limit.
    /// </summary>
    public static uint WaitForSingleObject(void* hHandle, uint dwMilliseconds)
    {
        EventWaitHandle waitHandle = Module1.FromHandle(hHandle);
        if (waitHandle == null)
        {
            return WAIT_FAILED;
        }

        int timeout = dwMilliseconds == 0xFFFFFFFF ? Timeout.Infinite : (int)Math.Min(dwMilliseconds, int.MaxValue);
        return waitHandle.WaitOne(timeout) ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
    }

    // ---------------------------------------------------------------- image format

    public static int is_SetColorMode(uint hCam, int mode)
    {
        return With(hCam, camera =>
        {
            if (mode == IS_GET_COLOR_MODE)
            {
                return camera.ColorMode;
            }

            // Only three colour modes are accepted here. Other modes that uEye supports, such as
            // RGB16 or UYVY, give IS_INVALID_COLOR_MODE in this stub.
            if (mode != IS_SET_CM_RGB32 && mode != IS_SET_CM_RGB24 && mode != IS_SET_CM_Y8)
            {
                return IS_INVALID_COLOR_MODE;
            }

            camera.ColorMode = mode;
            return IS_SUCCESS;
        });
    }

    /// <summary>
    /// Sets the AOI size at its current position; IS_GET_IMAGE_SIZE_X/Y in x return the width
    /// or height.
    /// </summary>
    public static int is_SetImageSize(uint hCam, int x, int y)
    {
        return With(hCam, camera =>
        {
            if (x == IS_GET_IMAGE_SIZE_X)
            {
                return camera.Aoi.Width;
            }

            if (x == IS_GET_IMAGE_SIZE_Y)
            {
                return camera.Aoi.Height;
            }

            return SetAoi(camera, new Rectangle(camera.Aoi.Location, new Size(x, y)));
        });
    }

    public static int is_SetAOI(uint hCam, int type, int* pXPos, int* pYPos, int* pWidth, int* pHeight)
    {
        int* xPos = pXPos, yPos = pYPos, width = pWidth, height = pHeight;
        return With(hCam, camera =>
        {
            if (type == IS_GET_IMAGE_AOI)
            {
                *xPos = camera.Aoi.X;
                *yPos = camera.Aoi.Y;
                *width = camera.Aoi.Width;
                *height = camera.Aoi.Height;
                return IS_SUCCESS;
            }

            if (type != IS_SET_IMAGE_AOI)
            {
                return IS_INVALID_PARAMETER;
            }

            return SetAoi(camera, new Rectangle(*xPos, *yPos, *width, *height));
        });
    }

    /// <summary>
    /// A new binning or subsampling resets the AOI to the whole (reduced) sensor.
    /// </summary>
    public static int is_SetBinning(uint hCam, int mode)
    {
        return With(hCam, camera =>
        {
            if (mode == IS_GET_BINNING)
            {
                return camera.Binning;
            }

            camera.Binning = mode;
            camera.Aoi = new Rectangle(Point.Empty, camera.EffectiveSensorSize);
            return IS_SUCCESS;
        });
    }

    public static int is_SetSubSampling(uint hCam, int mode)
    {
        return With(hCam, camera =>
        {
            if (mode == IS_GET_SUBSAMPLING)
            {
                return camera.Subsampling;
            }

            camera.Subsampling = mode;
            camera.Aoi = new Rectangle(Point.Empty, camera.EffectiveSensorSize);
            return IS_SUCCESS;
        });
    }

    /// <summary>
    /// Switches one mirror flag on (param 1) or off (param 0); IS_GET_ROP_EFFECT returns the
    /// flags set.
    /// </summary>
    public static int is_SetRopEffect(uint hCam, int effect, int param, int reserved)
    {
        return With(hCam, camera =>
        {
            if (effect == IS_GET_ROP_EFFECT)
            {
                return camera.RopEffect;
            }

            camera.RopEffect = param != 0 ? camera.RopEffect | effect : camera.RopEffect & ~effect;
            return IS_SUCCESS;
        });
    }

    // ---------------------------------------------------------------- timing and exposure

    public static int is_SetPixelClock(uint hCam, int clock)
    {
        return With(hCam, camera =>
        {
            if (clock == IS_GET_PIXEL_CLOCK)
            {
                return camera.PixelClock;
            }

            if (clock <= 0)
            {
                return IS_INVALID_PARAMETER;
            }

            // Any positive clock is kept as given and changes neither the frame rate nor the
            // exposure range. In uEye, the clock must be one the camera supports, and it bounds
            // the possible frame rates.
            camera.PixelClock = clock;
            return IS_SUCCESS;
        });
    }

    /// <summary>
    /// The live frames come at this rate. A new rate shortens the exposure to at most one frame
    /// time.
    /// </summary>
    public static int is_SetFrameRate(uint hCam, double fps, double* newFPS)
    {
        double* result = newFPS;
        return With(hCam, camera =>
        {
            if (fps != IS_GET_FRAMERATE)
            {
                if (fps <= 0)
                {
                    return IS_INVALID_PARAMETER;
                }

                // Any positive rate is kept exactly and reported back in *newFPS. uEye instead
                // limits the rate to what the pixel clock allows and reports the rate it actually
                // set.
                camera.Framerate = fps;
                camera.Exposure = Math.Min(camera.Exposure, 1000.0 / fps);
            }

            *result = camera.Framerate;
            return IS_SUCCESS;
        });
    }

    /// <summary>
    /// Exposure in milliseconds, at most one frame time; 0 sets that maximum.
    /// </summary>
    public static int is_SetExposureTime(uint hCam, double EXP, double* newEXP)
    {
        double* result = newEXP;
        return With(hCam, camera =>
        {
            if (EXP != IS_GET_EXPOSURE_TIME)
            {
                if (EXP < 0)
                {
                    return IS_INVALID_PARAMETER;
                }

                double maximum = 1000.0 / camera.Framerate;
                camera.Exposure = EXP == 0 ? maximum : Math.Min(EXP, maximum);
            }

            *result = camera.Exposure;
            return IS_SUCCESS;
        });
    }

    // ---------------------------------------------------------------- image settings

    public static int is_SetBrightness(uint hCam, int bright)
    {
        return With(hCam, camera =>
        {
            if (bright == IS_GET_BRIGHTNESS)
            {
                return camera.Brightness;
            }

            if (bright < 0 || bright > 255)
            {
                return IS_INVALID_PARAMETER;
            }

            camera.Brightness = bright;
            return IS_SUCCESS;
        });
    }

    /// <summary>
    /// IS_GET_…_GAIN in nMaster returns that gain; otherwise each argument other than
    /// IS_IGNORE_PARAMETER sets its gain (0 to 100).
    /// </summary>
    public static int is_SetHardwareGain(uint hCam, int nMaster, int nRed, int nGreen, int nBlue)
    {
        return With(hCam, camera =>
        {
            switch (nMaster)
            {
                case IS_GET_MASTER_GAIN: return camera.GainMaster;
                case IS_GET_RED_GAIN: return camera.GainRed;
                case IS_GET_GREEN_GAIN: return camera.GainGreen;
                case IS_GET_BLUE_GAIN: return camera.GainBlue;
            }

            foreach (int gain in new[] { nMaster, nRed, nGreen, nBlue })
            {
                if (gain != IS_IGNORE_PARAMETER && (gain < 0 || gain > 100))
                {
                    return IS_INVALID_PARAMETER;
                }
            }

            if (nMaster != IS_IGNORE_PARAMETER) camera.GainMaster = nMaster;
            if (nRed != IS_IGNORE_PARAMETER) camera.GainRed = nRed;
            if (nGreen != IS_IGNORE_PARAMETER) camera.GainGreen = nGreen;
            if (nBlue != IS_IGNORE_PARAMETER) camera.GainBlue = nBlue;
            return IS_SUCCESS;
        });
    }

    public static int is_SetHardwareGamma(uint hCam, int nMode)
    {
        return With(hCam, camera =>
        {
            if (nMode == IS_GET_HW_GAMMA)
            {
                return camera.HardwareGamma;
            }

            if (nMode != IS_SET_HW_GAMMA_OFF && nMode != IS_SET_HW_GAMMA_ON)
            {
                return IS_INVALID_PARAMETER;
            }

            camera.HardwareGamma = nMode;
            return IS_SUCCESS;
        });
    }

    public static int is_HotPixel(uint hCam, int nMode, IntPtr pParam, uint SizeOfParam)
    {
        return With(hCam, camera =>
        {
            // Any mode is stored as given, and pParam is left untouched. In uEye, nMode is a
            // command, and its get commands write their result into pParam.
            camera.HotPixelMode = nMode;
            return IS_SUCCESS;
        });
    }

    /// <summary>
    /// Sets and reads auto gain and auto shutter (1 on, 0 off) and the auto reference, in *pval1.
    /// </summary>
    public static int is_SetAutoParameter(uint hCam, int param, double* pval1, double* pval2)
    {
        double* value = pval1;
        return With(hCam, camera =>
        {
            switch (param)
            {
                case IS_SET_ENABLE_AUTO_GAIN: camera.AutoGain = *value; break;
                case IS_GET_ENABLE_AUTO_GAIN: *value = camera.AutoGain; break;
                case IS_SET_ENABLE_AUTO_SHUTTER: camera.AutoShutter = *value; break;
                case IS_GET_ENABLE_AUTO_SHUTTER: *value = camera.AutoShutter; break;
                case IS_SET_AUTO_REFERENCE: camera.AutoReference = *value; break;
                case IS_GET_AUTO_REFERENCE: *value = camera.AutoReference; break;
                default: return IS_INVALID_PARAMETER;
            }

            return IS_SUCCESS;
        });
    }

    public static int is_SetExternalTrigger(uint hCam, int nTriggerMode)
    {
        return With(hCam, camera =>
        {
            if (nTriggerMode == IS_GET_EXTERNALTRIGGER)
            {
                return camera.Trigger;
            }

            // The mode is only stored: live and freeze capture still run without any trigger
            // signal. In uEye, a set trigger mode makes capture wait for a trigger.
            camera.Trigger = nTriggerMode;
            return IS_SUCCESS;
        });
    }

    public static int is_SetFlashStrobe(uint hCam, int nMode, int nLine)
    {
        return With(hCam, camera =>
        {
            if (nMode == IS_GET_FLASHSTROBE_MODE)
            {
                return camera.FlashMode;
            }

            camera.FlashMode = nMode;
            return IS_SUCCESS;
        });
    }

    // ---------------------------------------------------------------- helpers

    private static int SetAoi(StandInCamera camera, Rectangle aoi)
    {
        Size sensor = camera.EffectiveSensorSize;
        if (aoi.X < 0 || aoi.Y < 0 || aoi.Width <= 0 || aoi.Height <= 0 || aoi.Right > sensor.Width || aoi.Bottom > sensor.Height)
        {
            return IS_INVALID_PARAMETER;
        }

        camera.Aoi = aoi;
        return IS_SUCCESS;
    }

    private static int With(uint hCam, Func<StandInCamera, int> call)
    {
        StandInCamera camera = StandInCamera.ByHandle(hCam);
        if (camera == null)
        {
            return IS_INVALID_CAMERA_HANDLE;
        }

        lock (camera.SyncRoot)
        {
            return camera.IsOpen ? call(camera) : IS_INVALID_CAMERA_HANDLE;
        }
    }
}
