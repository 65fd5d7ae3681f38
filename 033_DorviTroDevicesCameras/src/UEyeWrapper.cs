using System;
using System.Diagnostics;
using System.Drawing;
using DorviTro.Core.Diagnostics;

namespace DorviTro.Devices.Cameras
{
    internal partial class UEyeWrapper
    {
        /// <summary>
        /// handle na event pri ziskani nového frame
        /// </summary>
        public unsafe void* eventHandleNewFrame;

        /// <summary>
        /// identifikačné číslo kamery
        /// </summary>
        private uint camera;

        /// <summary>
        /// posledná správa
        /// </summary>
        private int lastMessage;

        /// <summary>
        /// určuje či sa kamera používa v live móde
        /// </summary>
        private bool liveStarted;

        /// <summary>
        /// Konštruktor triedy uEyeWrapper.cs
        /// Inicializuje parametre pre naše potreby
        /// </summary>
        public unsafe UEyeWrapper()
        {
            // A camera value of 0 means no open camera, and IsInitialized and ExitCamera rely on
            // that.
            lastMessage = 0;
            camera = 0;
            liveStarted = false;
            eventHandleNewFrame = null;
        }

        /// <summary>
        /// vracia poslednú správu
        /// </summary>
        public int LastMessage
        {
            // Holds the return code of the latest command or setter. Property getters and
            // ResetCaptureStatus leave it unchanged.
            get { return lastMessage; }
        }

        /// <summary>
        /// identifikačné číslo kamery
        /// </summary>
        public uint Camera
        {
            get { return this.camera; }
        }

        /// <summary>
        /// výber pripojeného uEye device
        /// </summary>
        /// <param name="deviceId">device id</param>
        public void InitCamera(int deviceId)
        {
            InitCamera(deviceId, true);
        }

        /// <summary>
        /// inicializácia prvej dostupnej kamery
        /// </summary>
        public void InitCamera()
        {
            InitCamera(0, false);
        }

        /// <summary>
        /// určuje, či je kamera inicializovaná
        /// </summary>
        public bool IsInitialized
        {
            get { return (camera != 0); }
        }

        /// <summary>
        /// uvoľnenie zdrojov používaných pri snímaní
        /// </summary>
        public void ExitCamera()
        {
            try
            {
                // An exception here is swallowed. lastMessage then keeps its earlier value, and
                // that value decides below whether the handle is cleared.
                lastMessage = uEyeWrapper.is_ExitCamera(camera);
            }
            catch (Exception) { }
            if (lastMessage == 0)
            {
                // The handle is kept when exit returns non-zero, so IsInitialized stays true.
                camera = 0;
            }
        }

        /// <summary>
        /// inicializácia eventu pre nový frame
        /// </summary>
        public void InitEventNewFrame()
        {
            this.InitEventNewFrame(false);
        }

        /// <summary>
        /// Čakanie na nový frame
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public unsafe bool WaitForNewFrame(int timeout)
        {
            // Returns false without waiting when no new-frame event handle has been set.
            if (this.eventHandleNewFrame == null) return false;
            Stopwatch sw = Stopwatch.StartNew();
            // WaitForSingleObject returns 0 only when the event is signalled, so a timeout or a
            // failure both yield false. A timeout of -1 casts to 0xFFFFFFFF, the Win32 infinite
            // wait.
            bool result = (0 == (uEyeWrapper.WaitForSingleObject(this.eventHandleNewFrame, (uint)timeout)));
            sw.Stop();
            return result;
        }

        /// <summary>
        /// Zamkne pamäť obrazovej sekvencie
        /// </summary>
        /// <param name="nNum">ID snímku, ktorý má byt zamknutý.</param>
        /// <param name="pcMem">Adresa pamäti, kde sú dáta uložené.</param>
        /// <returns></returns>
        public unsafe bool LockSeqBuf(int nNum, sbyte* pcMem)
        {
            int result = uEyeWrapper.is_LockSeqBuf(camera, nNum, pcMem);
            lastMessage = result;
            return result == 0;
        }

        /// <summary>
        /// Odomkne pamäť obrazovej sekvencie
        /// </summary>
        /// <param name="nNum">ID snímku, ktorý má byt odomknutý.</param>
        /// <param name="pcMem">Adresa pamäti, kde sú dáta uložené.</param>
        /// <returns></returns>
        public unsafe bool UnlockSeqBuf(int nNum, sbyte* pcMem)
        {
            int result = uEyeWrapper.is_UnlockSeqBuf(camera, nNum, pcMem);
            lastMessage = result;
            return result == 0;
        }

        /// <summary>
        /// alokácia pamäte pre dáta obrazu
        /// </summary>
        /// <param name="imageSize">veľkosť obrazu</param>
        /// <param name="color">výber farby</param>
        /// <returns></returns>
        public UEyeImageData AllocateImageMemory(Size imageSize, UEyeColor color)
        {
            UEyeImageData memory = new UEyeImageData(imageSize, color);
            memory.AllocateMemory(camera);
            int result = 0;
            // The image data is returned even on failure. lastMessage becomes 0 on success and ~0
            // = -1 on failure, so callers must check IsAllocated.
            if (!memory.IsAllocated)
            {
                result = ~result;
            }
            lastMessage = result;
            return memory;
        }

        /// <summary>
        /// pridanie imageData do obrazovej sekvencie
        /// </summary>
        /// <param name="imageData">aktuálne dáta</param>
        public unsafe void AddToSequence(UEyeImageData imageData)
        {
            lastMessage = uEyeWrapper.is_AddToSequence(camera, imageData.Data, imageData.MemoryId);
        }

        /// <summary>
        /// uvoľnenie pamäte ImageData
        /// </summary>
        /// <param name="imageData">aktuálne dáta</param>
        public void FreeImageMemory(UEyeImageData imageData)
        {
            lastMessage = 0;
            // If nothing is allocated, lastMessage stays 0.
            if (imageData.IsAllocated)
            {
                imageData.FreeMemory(camera);
                int result = -1;
                if (!imageData.IsAllocated)
                {
                    // ~(-1) = 0, so lastMessage is 0 once the memory is freed and -1 if it is
                    // still marked allocated.
                    result = ~result;
                }
                lastMessage = result;
            }
        }

        /// <summary>
        /// vymazanie obrazovej sekvencie
        /// </summary>
        public void ClearSequence()
        {
            lastMessage = uEyeWrapper.is_ClearSequence(camera);
        }

        /// <summary>
        /// prepnutie do live režimu
        /// </summary>
        /// <param name="async">asynchroný živý obraz, defalut sa používa asynchroný</param>
        public void LiveStart(bool async)
        {
            // Repeated starts are ignored while live. The flag is set only when the camera returns
            // 0, so a failed start can be retried. Async passes 0, otherwise 1.
            if (!liveStarted)
            {
                if (async)
                {
                    lastMessage = uEyeWrapper.is_CaptureVideo(camera, 0);
                }
                else
                {
                    lastMessage = uEyeWrapper.is_CaptureVideo(camera, 1);
                }
                if (lastMessage == 0)
                {
                    liveStarted = true;
                }
            }
        }

        /// <summary>
        /// startovanie live 
        /// True = asynchroný
        /// </summary>
        public void LiveStart()
        {
            LiveStart(true);
        }

        /// <summary>
        /// zastaví živý obraz
        /// </summary>
        public void LiveStop()
        {
            if (liveStarted)
            {
                // If stopping returns non-zero, liveStarted stays true and IsLive still reports
                // live.
                lastMessage = uEyeWrapper.is_StopLiveVideo(camera, 1);
                if (lastMessage == 0)
                {
                    liveStarted = false;
                }
            }
        }

        /// <summary>
        /// Snímanie obrazu
        /// </summary>
        public void Snap()
        {
            // A single capture leaves liveStarted unchanged.
            lastMessage = uEyeWrapper.is_FreezeVideo(camera, 1);
        }

        /// <summary>
        /// určuje či je kamera v live móde
        /// </summary>
        public bool IsLive
        {
            get { return liveStarted; }
        }

        /// <summary>
        /// vynulovanie stavu zachytávania
        /// </summary>
        public int ResetCaptureStatus()
        {
            // The code is returned directly instead of being stored in lastMessage.
            return uEyeWrapper.is_CaptureStatus(camera, uEyeWrapper.IS_CAPTURE_STATUS_RESET, IntPtr.Zero, 0);
        }

        /// <summary>
        /// vrátenie stavu triggera kamery
        /// </summary>
        public UEyeTriggerMode TriggerMode
        {
            get
            {
                int result = uEyeWrapper.is_SetExternalTrigger(camera, uEyeWrapper.IS_GET_EXTERNALTRIGGER);
                if (result != uEyeWrapper.IS_SET_TRIGGER_OFF)
                {
                    // Any non-off result other than 4104 becomes the value -1.
                    return (result == (int)UEyeTriggerMode.Software) ? 
                        UEyeTriggerMode.Software : UEyeTriggerMode.Unknown;
                }
                return UEyeTriggerMode.Off;
            }
            set
            {
                // Unknown is never sent to the camera, because it is replaced by Off first.
                if (value == UEyeTriggerMode.Unknown) value = UEyeTriggerMode.Off;
                this.lastMessage = uEyeWrapper.is_SetExternalTrigger(this.camera, (int)value);
            }
        }

        /// <summary>
        /// frekvencia pixelových hodín
        /// </summary>
        public int PixelClock
        {
            get
            {
                return uEyeWrapper.is_SetPixelClock(camera, uEyeWrapper.IS_GET_PIXEL_CLOCK);
            }
            set
            {
                lastMessage = uEyeWrapper.is_SetPixelClock(camera, value);
            }
        }

        /// <summary>
        /// nastavenie hardvérovej gamy
        /// </summary>
        public bool HardwareGamma
        {
            get
            {
                return (uEyeWrapper.is_SetHardwareGamma(camera, uEyeWrapper.IS_GET_HW_GAMMA) == uEyeWrapper.IS_SET_HW_GAMMA_ON);
            }
            set
            {
               lastMessage = value == true ?
                       uEyeWrapper.is_SetHardwareGamma(camera, uEyeWrapper.IS_SET_HW_GAMMA_ON) :
                       uEyeWrapper.is_SetHardwareGamma(camera, uEyeWrapper.IS_SET_HW_GAMMA_OFF);
            }
        }

        /// <summary>
        /// Master zosilnenie farby
        /// </summary>
        public int GainMaster
        {
            get
            {
                return uEyeWrapper.is_SetHardwareGain(camera, uEyeWrapper.IS_GET_MASTER_GAIN, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER);
            }
            set
            {
                // Each gain setter puts its value in its own argument position and
                // IS_IGNORE_PARAMETER in the other three, so only that channel's argument carries
                // a value.
                lastMessage = uEyeWrapper.is_SetHardwareGain(camera, value, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER);
            }
        }

        /// <summary>
        /// Červené zosilnenie farby
        /// </summary>
        public int GainRed
        {
            get
            {
                return uEyeWrapper.is_SetHardwareGain(camera, uEyeWrapper.IS_GET_RED_GAIN, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER);
            }
            set
            {
                lastMessage = uEyeWrapper.is_SetHardwareGain(camera, uEyeWrapper.IS_IGNORE_PARAMETER, value, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER);
            }
        }

        /// <summary>
        /// zelené zosilnenie farby
        /// </summary>
        public int GainGreen
        {
            get
            {
                return uEyeWrapper.is_SetHardwareGain(camera, uEyeWrapper.IS_GET_GREEN_GAIN, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER);
            }
            set
            {
                lastMessage = uEyeWrapper.is_SetHardwareGain(camera, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER, value, uEyeWrapper.IS_IGNORE_PARAMETER);
            }
        }

        /// <summary>
        /// vráti zisk modrej
        /// </summary>
        public int GainBlue
        {
            get
            {
                return uEyeWrapper.is_SetHardwareGain(camera, uEyeWrapper.IS_GET_BLUE_GAIN, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER);
            }
            set
            {
                lastMessage = uEyeWrapper.is_SetHardwareGain(camera, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER, uEyeWrapper.IS_IGNORE_PARAMETER, value);
            }
        }

        /// <summary>
        /// nastavenie korekcie hot pixelov
        /// </summary>
        public bool HotpixelCorrection
        {
            set
            {
                // This property is write-only. false passes mode 0 and true passes mode 2.
                int mode = (!value) ? 0 : 2;
                lastMessage = uEyeWrapper.is_HotPixel(camera, mode, IntPtr.Zero, 0);
            }
        }

        /// <summary>
        /// vráti formát zobrazenia
        /// </summary>
        public Size ImageSize
        {
            get
            {
                // Width and height come from two separate queries.
                int widthImage = uEyeWrapper.is_SetImageSize(camera, uEyeWrapper.IS_GET_IMAGE_SIZE_X, 1);
                int heightImage = uEyeWrapper.is_SetImageSize(camera, uEyeWrapper.IS_GET_IMAGE_SIZE_Y, 1);
                return new Size(widthImage, heightImage);
            }
            set
            {
                lastMessage = uEyeWrapper.is_SetImageSize(camera, value.Width, value.Height);
            }
        }

        /// <summary>
        /// Binning - spriemerovanie pixelov
        /// </summary>
        public UEyeBinningSettings Binning
        {
            get
            {
                // The raw camera value is decoded through the struct's bit tables, and an
                // unmatched value reads as 1 × 1.
                int binning = uEyeWrapper.is_SetBinning(camera, uEyeWrapper.IS_GET_BINNING);
                return new UEyeBinningSettings(binning);
            }
            set
            { 
                // Sends value.UEye, so a factor outside the supported set goes out as 0 for that
                // axis.
                lastMessage = uEyeWrapper.is_SetBinning(camera, value.UEye);
            }
        }

        /// <summary>
        /// Subsampling - vynechávanie pixelov
        /// </summary>
        public UEyeSubsamplingSettings Subsampling
        {
            get
            {
                int subsampling = uEyeWrapper.is_SetSubSampling(camera, uEyeWrapper.IS_GET_SUBSAMPLING);
                return new UEyeSubsamplingSettings(subsampling);
            }
            set
            {
                // Sends value.UEye, so a factor outside the supported set goes out as 0 for that
                // axis.
                lastMessage = uEyeWrapper.is_SetSubSampling(camera, value.UEye);
            }
        }

        /// <summary>
        /// zmena farebného módu
        /// </summary>
        public UEyeColorMode ColorMode
        {
            get
            {
                // The raw result is cast without checks. A value other than Rgb32, Rgb24 or
                // Monochrom makes new UEyeColor throw if it is passed on.
                return (UEyeColorMode)(uEyeWrapper.is_SetColorMode(camera, uEyeWrapper.IS_GET_COLOR_MODE));
            }
            set
            {
                lastMessage = uEyeWrapper.is_SetColorMode(camera, (int)value);
            }
        }

        /// <summary>
        /// jas obrazu
        /// </summary>
        public int Brightness
        {
            get
            {
                return uEyeWrapper.is_SetBrightness(camera, uEyeWrapper.IS_GET_BRIGHTNESS);
            }
            set
            {
                lastMessage = uEyeWrapper.is_SetBrightness(camera, value);
            }
        }

        /// <summary>
        /// zrkadlenie hore-dole
        /// </summary>
        public bool MirrorUpDown
        {
            get
            {
                // Tested as a bit flag, so this is true whenever the query result contains this
                // flag.
                return ((uEyeWrapper.is_SetRopEffect(camera, uEyeWrapper.IS_GET_ROP_EFFECT, 0, 0) & uEyeWrapper.IS_SET_ROP_MIRROR_UPDOWN) == uEyeWrapper.IS_SET_ROP_MIRROR_UPDOWN);
            }
            set
            {
                int allow = (!value) ? 0 : 1;
                // true passes 1 and false passes 0 as the enable argument for this flag.
                lastMessage = uEyeWrapper.is_SetRopEffect(camera, uEyeWrapper.IS_SET_ROP_MIRROR_UPDOWN, allow, 0);
            }
        }

        public bool MirrorLeftRight
        {
            get
            {
                // Tested as a bit flag, so this is true whenever the query result contains this
                // flag.
                return ((uEyeWrapper.is_SetRopEffect(camera, uEyeWrapper.IS_GET_ROP_EFFECT, 0, 0) & uEyeWrapper.IS_SET_ROP_MIRROR_LEFTRIGHT) == uEyeWrapper.IS_SET_ROP_MIRROR_LEFTRIGHT);
            }
            set
            {
                int allow = (!value) ? 0 : 1;
                lastMessage = uEyeWrapper.is_SetRopEffect(camera, uEyeWrapper.IS_SET_ROP_MIRROR_LEFTRIGHT, allow, 0);
            }
        }

        /// <summary>
        /// zoznam kamier z posledného volania GetCameraList
        /// </summary>
        private static unsafe _UEYE_CAMERA_LIST* cameraList;

        /// <summary>
        /// výber kamery: deviceId je ID kamery pri useDeviceId, inak 0 pre prvú voľnú kameru
        /// </summary>
        /// <param name="deviceId">device id</param>
        /// <param name="useDeviceId">deviceId je ID kamery</param>
        public unsafe void InitCamera(int deviceId, bool useDeviceId)
        {
            uint handle = (uint)deviceId;
            if (useDeviceId)
            {
                handle |= (uint)uEyeWrapper.IS_USE_DEVICE_ID;
            }
            lastMessage = uEyeWrapper.is_InitCamera(&handle, null);
            if (lastMessage == 0)
            {
                camera = handle;
            }
        }

        /// <summary>
        /// inicializácia eventu pre nový frame
        /// </summary>
        /// <param name="enable">event sa hneď aj povolí</param>
        public unsafe void InitEventNewFrame(bool enable)
        {
            // The event is auto-reset, so each WaitForNewFrame waits for the next frame. It is
            // created once and kept for later calls.
            if (eventHandleNewFrame == null)
            {
                eventHandleNewFrame = Module1.CreateEvent(null, 0, 0, null);
            }
            lastMessage = uEyeWrapper.is_InitEvent(camera, eventHandleNewFrame, uEyeWrapper.IS_SET_EVENT_FRAME);
            if (enable && lastMessage == 0)
            {
                lastMessage = uEyeWrapper.is_EnableEvent(camera, uEyeWrapper.IS_SET_EVENT_FRAME);
            }
        }

        /// <summary>
        /// vráti zoznam pripojených kamier, alebo null, keď nie je pripojená žiadna kamera
        /// </summary>
        public static unsafe _UEYE_CAMERA_LIST* GetCameraList()
        {
            _UEYE_CAMERA_LIST count = new _UEYE_CAMERA_LIST();
            if (uEyeWrapper.is_GetCameraList(&count) != 0 || count.Count == 0)
            {
                return null;
            }

            // The list is the count followed by Count entries. The previous list is freed, so a
            // returned list stays valid until the next call.
            int size = sizeof(uint) + ((int)count.Count * sizeof(_UEYE_CAMERA_INFO));
            _UEYE_CAMERA_LIST* list = (_UEYE_CAMERA_LIST*)System.Runtime.InteropServices.Marshal.AllocHGlobal(size).ToPointer();
            list->Count = count.Count;
            if (uEyeWrapper.is_GetCameraList(list) != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(new IntPtr(list));
                return null;
            }
            if (cameraList != null)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(new IntPtr(cameraList));
            }
            cameraList = list;
            return list;
        }

        /// <summary>
        /// informácie o senzore kamery: názov (model kamery) a plná veľkosť
        /// </summary>
        public unsafe UEyeSensor GetSensorInformation()
        {
            _SENSORINFO info = new _SENSORINFO();
            lastMessage = uEyeWrapper.is_GetSensorInfo(camera, &info);
            string name = string.Empty;
            _UEYE_CAMERA_LIST* list = GetCameraList();
            for (uint i = 0; list != null && i < list->Count; i++)
            {
                if ((uint)list->List[i].CameraID == camera)
                {
                    name = new string(list->List[i].Model);
                }
            }
            return new UEyeSensor(name, new Size((int)info.MaxWidth, (int)info.MaxHeight));
        }

        /// <summary>
        /// číslo pamäte sekvencie (od 1), do ktorej ide nasledujúci snímok
        /// </summary>
        public unsafe int ActiveSequence
        {
            get
            {
                int number = 0;
                sbyte* active, last;
                uEyeWrapper.is_GetActSeqBuf(camera, &number, &active, &last);
                return number;
            }
        }

        /// <summary>
        /// oblasť záujmu (AOI)
        /// </summary>
        public unsafe Rectangle Aoi
        {
            get
            {
                int x, y, width, height;
                uEyeWrapper.is_SetAOI(camera, uEyeWrapper.IS_GET_IMAGE_AOI, &x, &y, &width, &height);
                return new Rectangle(x, y, width, height);
            }
            set
            {
                int x = value.X, y = value.Y, width = value.Width, height = value.Height;
                lastMessage = uEyeWrapper.is_SetAOI(camera, uEyeWrapper.IS_SET_IMAGE_AOI, &x, &y, &width, &height);
            }
        }

        /// <summary>
        /// čas expozície v ms
        /// </summary>
        public unsafe double ExposureTime
        {
            get
            {
                double exposure = 0;
                uEyeWrapper.is_SetExposureTime(camera, uEyeWrapper.IS_GET_EXPOSURE_TIME, &exposure);
                return exposure;
            }
            set
            {
                double exposure;
                lastMessage = uEyeWrapper.is_SetExposureTime(camera, value, &exposure);
            }
        }

        /// <summary>
        /// počet snímkov za sekundu
        /// </summary>
        public unsafe double Framerate
        {
            get
            {
                double framerate = 0;
                uEyeWrapper.is_SetFrameRate(camera, uEyeWrapper.IS_GET_FRAMERATE, &framerate);
                return framerate;
            }
            set
            {
                double framerate;
                lastMessage = uEyeWrapper.is_SetFrameRate(camera, value, &framerate);
            }
        }

        /// <summary>
        /// automatická expozícia
        /// </summary>
        public bool AutoExposure
        {
            get { return GetAutoParameter(uEyeWrapper.IS_GET_ENABLE_AUTO_SHUTTER) != 0; }
            set { SetAutoParameter(uEyeWrapper.IS_SET_ENABLE_AUTO_SHUTTER, value ? 1 : 0); }
        }

        /// <summary>
        /// automatické zosilnenie
        /// </summary>
        public bool AutoGain
        {
            get { return GetAutoParameter(uEyeWrapper.IS_GET_ENABLE_AUTO_GAIN) != 0; }
            set { SetAutoParameter(uEyeWrapper.IS_SET_ENABLE_AUTO_GAIN, value ? 1 : 0); }
        }

        /// <summary>
        /// referenčná hodnota automatických funkcií
        /// </summary>
        public int AutoReferenceValue
        {
            get { return (int)GetAutoParameter(uEyeWrapper.IS_GET_AUTO_REFERENCE); }
            set { SetAutoParameter(uEyeWrapper.IS_SET_AUTO_REFERENCE, value); }
        }

        /// <summary>
        /// mód blesku
        /// </summary>
        public UEyeFlashMode FlashMode
        {
            get { return (UEyeFlashMode)uEyeWrapper.is_SetFlashStrobe(camera, uEyeWrapper.IS_GET_FLASHSTROBE_MODE, 0); }
            set { lastMessage = uEyeWrapper.is_SetFlashStrobe(camera, (int)value, 0); }
        }

        private unsafe double GetAutoParameter(int parameter)
        {
            double value = 0, unused = 0;
            uEyeWrapper.is_SetAutoParameter(camera, parameter, &value, &unused);
            return value;
        }

        private unsafe void SetAutoParameter(int parameter, double value)
        {
            double unused = 0;
            lastMessage = uEyeWrapper.is_SetAutoParameter(camera, parameter, &value, &unused);
        }
    }
}
