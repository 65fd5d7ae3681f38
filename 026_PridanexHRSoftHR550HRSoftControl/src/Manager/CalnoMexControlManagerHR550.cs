/*
 * Controls the vision-box camera adapter for the HR550: it builds one CalnoMexAdapter from the
 * VisionBox settings, forwards its processed frames to LiveImageAvailable, and switches camera and
 * algorithm parameters between live mode and comparator mode. The constructor subscribes to the
 * event aggregator, so lens, pixel-shift, mode and acquisition events drive most changes through
 * the HandleEvent overloads; callers can also use the public setters and the SetVb methods. The
 * adapter, the settings object and the two pixel-shift points are state shared by all of these
 * paths. Parameter changes that throw InvalidOperationException are retried once, with acquisition
 * stopped around the retry.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Adapter;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using log4net;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.UI.UI.Resources;


namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    /// <summary>
    /// Implements the manager interface and handles four aggregator events; the handlers and the
    /// public members all work on the single adapter held in _adapterVisionBox.
    /// </summary>
    internal class CalnoMexControlManagerHR550 : ICalnoMexControlManager,
                                                            IDisposable,
                                                            IEventHandler<PridanexCameraLensChangedEvent>,
                                                            IEventHandler<ImageProcessingModeChangedEvent>,
                                                            IEventHandler<PridanexVisionBoxImageAquisitionChangedEvent>,
                                                            IEventHandler<PixelShiftValuesChangedEvent>
    {
        /// <summary>
        /// One logger for the class; every log call checks the level first, so disabled levels skip
        /// building the message.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly IUnityContainer _unityContainer;
        /// <summary>
        /// Stays null when the VisionBox settings or their Common section are missing, which is why
        /// several members check it before use.
        /// </summary>
        private CalnoMexAdapter _adapterVisionBox;
        /// <summary>
        /// Cached copy of the flag last pushed to the adapter; the getter reads this field, not the
        /// adapter.
        /// </summary>
        private bool _algorithmsActive;
        private bool _disposed;
        /// <summary>
        /// Built from the adapter's camera and a camera resolved from the container; it is exposed
        /// through ImageProcessingState.
        /// </summary>
        private CalnoMexStateHr550 _imageProcessingStateHr550;
        /// <summary>
        /// Pixel offsets for the tele lens (Lens25X33); they stay (0,0) until a
        /// PixelShiftValuesChangedEvent is handled.
        /// </summary>
        private Point _telePixelShift;
        /// <summary>
        /// Settings tree read once in Initialize; its Common, LiveMode and Comparator sections feed
        /// every parameter set below.
        /// </summary>
        private VisionBox _visionBoxSettings;
        /// <summary>
        /// Pixel offsets for every lens other than Lens25X33 when chosen from the system board
        /// state; (0,0) until the first pixel-shift event.
        /// </summary>
        private Point _widePixelShift;

        public CalnoMexControlManagerHR550(IPridanexSettingManager settingManager,
                                                      IEventAggregator eventAggregator,
                                                      IPridanexSystemBoardControlManager systemBoardControlManager,
                                                      IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            _settingManager = settingManager;
            _eventAggregator = eventAggregator;
            _systemBoardControlManager = systemBoardControlManager;
            // Subscribing before Initialize lets handlers run as soon as events are published,
            // including before the adapter exists.
            _eventAggregator.Subscribe(this);
            // Initialize runs synchronously up to its first await; on the normal path there is
            // none, so the adapter is built before the next statement reads it.
            Initialize();
            _imageProcessingStateHr550 = new CalnoMexStateHr550(_adapterVisionBox.PridanexCam,
                                                                           unityContainer.Resolve<IPridanexCamera>());
        }

        public event EventHandler<bool> ImageAquisitionStateChanged;

        /// <summary>
        /// Raised by ImageAvailable for each processed frame the adapter reports while that handler
        /// is attached.
        /// </summary>
        public event EventHandler<ImageAvailableEventArgs> LiveImageAvailable;

        public bool AlgorithmsActive
        {
            get { return _algorithmsActive; }
            set
            {
                _algorithmsActive = value;
                // The adapter decides per frame whether to run its algorithms; this only passes
                // the flag through.
                _adapterVisionBox.UseAlgorithms = _algorithmsActive;
            }
        }

        public bool ComparatorMode
        {
            get
            {
                if (_adapterVisionBox == null)
                {
                    return false;
                }
                return _adapterVisionBox.UseComparator;
            }
            set
            {
                // Skipping an unchanged value avoids writing UsePixelShift again when the
                // comparator state is already what was asked for.
                if (_adapterVisionBox == null || _adapterVisionBox.UseComparator == value)
                {
                    return;
                }
                // Pixel-shift correction is switched together with the comparator and set first,
                // so the comparator starts on shifted images.
                _adapterVisionBox.UsePixelShift = value;
                _adapterVisionBox.UseComparator = value;
            }
        }

        public ICalnoMexState ImageProcessingState
        {
            get { return _imageProcessingStateHr550; }
            // The cast uses "as", so any other ICalnoMexState implementation stores
            // null.
            private set { _imageProcessingStateHr550 = value as CalnoMexStateHr550; }
        }

        /// <summary>
        /// Write-only threshold for the comparator's green channel; the value is dropped when there
        /// is no adapter or no comparator algorithm.
        /// </summary>
        public int SetLowerBoundaryGreen
        {
            set
            {
                if (_adapterVisionBox?.ComparatorAlgorithm == null)
                {
                    return;
                }
                _adapterVisionBox.ComparatorAlgorithm.ThresholdGreen = value;
            }
        }

        /// <summary>
        /// Write-only threshold for the comparator's red channel, dropped under the same conditions
        /// as the green one.
        /// </summary>
        public int SetLowerBoundaryRed
        {
            set
            {
                if (_adapterVisionBox?.ComparatorAlgorithm == null)
                {
                    return;
                }
                _adapterVisionBox.ComparatorAlgorithm.ThresholdRed = value;
            }
        }

        /// <summary>
        /// Copies X and Y into the pixel-shift correction algorithm; every lens and pixel-shift
        /// path below goes through this setter.
        /// </summary>
        public Point SetOffsetGreen
        {
            set
            {
                _adapterVisionBox.PixelShiftCorrectionAlgorithm.PixelOffsetX = value.X;
                _adapterVisionBox.PixelShiftCorrectionAlgorithm.PixelOffsetY = value.Y;
            }
        }

        public bool ShowOverlap
        {
            get
            {
                if (_adapterVisionBox?.ComparatorAlgorithm == null)
                {
                    return false;
                }
                return _adapterVisionBox.ComparatorAlgorithm.ShowOverlap;
            }
            set
            {
                // An unchanged value returns early, so the algorithm property is written only on a
                // real change.
                if (_adapterVisionBox?.ComparatorAlgorithm == null ||
                    _adapterVisionBox.ComparatorAlgorithm.ShowOverlap == value)
                {
                    return;
                }
                _adapterVisionBox.ComparatorAlgorithm.ShowOverlap = value;
            }
        }

        public bool SplitOptic
        {
            get
            {
                if (_adapterVisionBox == null)
                {
                    return false;
                }
                return _adapterVisionBox.UseSplitOptic;
            }
            set
            {
                if (_adapterVisionBox == null)
                {
                    return;
                }
                _adapterVisionBox.UseSplitOptic = value;
            }
        }

        /// <summary>
        /// Exposes the adapter through its interface; it is null while _adapterVisionBox is null.
        /// </summary>
        public ICalnoMexAdapter VisionBoxAdapter => _adapterVisionBox;

        /// <summary>
        /// Filled by ImageToSaveAvailable during a capture and cleared when the capture ends.
        /// </summary>
        public Bitmap ProcessedImage { get; set; }

        public async Task<bool> CaptureImageAsync()
        {
            // A second, temporary handler alongside ImageAvailable, so live forwarding continues
            // while a frame is taken for saving.
            VisionBoxAdapter.ProcessedImageAvailable += ImageToSaveAvailable;
            try
            {
                await Task.Run(() =>
                {
                             
                    // Polls every 200 ms on a pool thread until a frame arrives; if ProcessedImage
                    // was already set before the call, that image is used at once.
                    while (ProcessedImage == null)
                    {    Task.Delay(200).Wait();
                    }
                   
                    // Cloning before saving means the saved image does not share the bitmap
                    // instance the handler stored.
                    Bitmap image = ImageHelper.CloneBitmap(this.ProcessedImage);
                    //Save Image to disk
                    DirectoryInfo imagesDirInfo = new DirectoryInfo(new DirectoryInfo("C:/Temp").FullName + "/PridanexCapturedImages/");
                    if (!imagesDirInfo.Exists)
                    {
                        try
                        {
                            // A failed create is swallowed, so the later Save then fails and only
                            // ExternalException or AccessViolationException gets logged.
                            imagesDirInfo.Create();
                        }
                        catch (IOException)
                        {
                            //silent fail
                        }
                    }
                    // The name joins the capture directory, the prefix and a timestamp down to
                    // seconds.
                    string fileName = imagesDirInfo.FullName + "Capture_" + DateTime.Now.ToString("ddMMyyyy_hhmmss") + ".bmp";

                    try
                    {
                        image.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    catch (Exception ex) when (ex is System.Runtime.InteropServices.ExternalException ||
                                               ex is AccessViolationException)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("Error saving image", ex);
                        }
                    }
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (InvalidOperationException ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(ex);
                }
            }
            finally
            {
                VisionBoxAdapter.ProcessedImageAvailable -= ImageToSaveAvailable;
                ProcessedImage = null;
            }


            // Returned once the method completes, whether or not the image was saved; exceptions
            // other than InvalidOperationException propagate to the caller instead.
            return true;
        }

        void ImageToSaveAvailable(object source, ImageAvailableEventArgs e)
        {
            // Stores the latest frame; the polling loop in CaptureImageAsync ends on the first
            // non-null value.
            ProcessedImage = e.Bitmap;
        }

        public void DisableSplitOptic()
        {
            _adapterVisionBox.UseSplitOptic = false;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        public void HandleEvent(PridanexCameraLensChangedEvent @event)
        {
            // Without a setting manager Initialize read no settings, so there are no exposures to
            // apply.
            if (_settingManager == null)
            {
                return;
            }
            // Only the two known lens types change anything; any other lens leaves exposure and
            // offsets as they were. Exposure comes from the live-mode section here, while
            // Initialize and SetOpticParameter use the comparator section.
            if (@event.ActiveObjectiveLens == ObjectLensType.Lens25X33)
            {
                _adapterVisionBox.PridanexCam.DeviceExposure = _visionBoxSettings.LiveMode.Tele.Exposure;
                SetOffsetGreen = _telePixelShift;
            }
            else if (@event.ActiveObjectiveLens == ObjectLensType.Lens70X70)
            {
                _adapterVisionBox.PridanexCam.DeviceExposure = _visionBoxSettings.LiveMode.WideAngle.Exposure;
                SetOffsetGreen = _widePixelShift;
            }
        }

        public void HandleEvent(PixelShiftValuesChangedEvent @event)
        {
            // For a fractional numeric value Convert.ToInt32 rounds to nearest, halves to even:
            // 3.6 gives 4 and 2.5 gives 2.
            _telePixelShift = new Point(Convert.ToInt32(@event.TeleX), Convert.ToInt32(@event.TeleY));
            _widePixelShift = new Point(Convert.ToInt32(@event.WideX), Convert.ToInt32(@event.WideY));
            // The current lens comes from the system board state; any lens other than Lens25X33,
            // including unknown ones, gets the wide offsets.
            if (_systemBoardControlManager.SystemBoardState.CameraLens == ObjectLensType.Lens25X33)
            {
                SetOffsetGreen = _telePixelShift;
            }
            else
            {
                SetOffsetGreen = _widePixelShift;
            }
        }

        /// <summary>
        /// async void, so publishers do not wait for the retry; on InvalidOperationException the
        /// chosen parameter set is applied again with acquisition stopped and then restarted.
        /// </summary>
        public async void HandleEvent(ImageProcessingModeChangedEvent @event)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var isLiveMode = @event.IsLiveMode;
            try
            {
                if (isLiveMode)
                {
                    SetLiveModeParameters();
                }
                else
                {
                    // A false IsLiveMode is treated as comparator mode; there is no third mode.
                    SetComparatorModeParameters();
                }
            }
            catch (InvalidOperationException ex)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("InvalidOperationException occurs during the ImageProcessingModeChangedEvent occurs.", ex);
                }
                await VisionBoxAdapter.PridanexCam.StopAcquisition().ConfigureAwait(continueOnCapturedContext: false);
                if (isLiveMode)
                {
                    SetLiveModeParameters();
                }
                else
                {
                    SetComparatorModeParameters();
                }
                await VisionBoxAdapter.PridanexCam.StartAcquisition().ConfigureAwait(continueOnCapturedContext: false);
            }

            watch.Stop();
        }

        /// <summary>
        /// Turns acquisition on or off to match the event; both paths are awaited inside this async
        /// void handler.
        /// </summary>
        public async void HandleEvent(PridanexVisionBoxImageAquisitionChangedEvent @event)
        {
            if (@event.Active)
            {
                await VisionBoxAdapter.PridanexCam.StartAcquisition().ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                await VisionBoxAdapter.PridanexCam.StopAcquisition().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public async Task<bool> ResetImagingSettings()
        {
            // Puts the adapter back to live-mode camera values and turns comparator, pixel shift
            // and split optic off before acquisition stops.
            ResetVisionBoxAdapter();
            await _adapterVisionBox.PridanexCam.StopAcquisition().ConfigureAwait(continueOnCapturedContext: false);
            _adapterVisionBox.PridanexCam.VideoFormat = _visionBoxSettings.Common.VideoFormat;
            // The frame rate is the live-mode single-camera rate, not the comparator frame rate
            // set at startup.
            _adapterVisionBox.PridanexCam.DeviceFrameRate = _visionBoxSettings.LiveMode.Common.FrameRate.SingleCam;
            // After this, LiveImageAvailable stays silent until SetComparatorModeParameters or
            // SetLiveModeParameters attaches ImageAvailable again.
            _adapterVisionBox.ProcessedImageAvailable -= ImageAvailable;
            // Returned on every path that completes.
            return true;
        }

        public async Task SetVbSettingsForComperatorMode(ObjectLensType optic)
        {
            // Without settings there is nothing to apply, so the call becomes a no-op.
            if (_visionBoxSettings == null)
            {
                return;
            }
            try
            {
                // Exposure and offsets for the lens are set before the comparator parameters; the
                // retry below repeats both in the same order.
                SetOpticParameter(optic);
                SetComparatorModeParameters();
            }
            catch (InvalidOperationException ex)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("InvalidOperationException occurs in SetVbSettingsForComperatorMode method of CalnoMexManagerHR550.", ex);
                }
                await VisionBoxAdapter.PridanexCam.StopAcquisition().ConfigureAwait(continueOnCapturedContext: false);
                SetOpticParameter(optic);
                SetComparatorModeParameters();
                await VisionBoxAdapter.PridanexCam.StartAcquisition().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public async Task SetVbSettingForLiveMode()
        {
            try
            {
                // Same retry pattern as comparator mode, without any lens-specific step.
                SetLiveModeParameters();
            }
            catch (InvalidOperationException ex)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("InvalidOperationException occurs in SetVbSettingForLiveMode method of CalnoMexManagerHR550.", ex);
                }
                await VisionBoxAdapter.PridanexCam.StopAcquisition().ConfigureAwait(continueOnCapturedContext: false);
                SetLiveModeParameters();
                await VisionBoxAdapter.PridanexCam.StartAcquisition().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Logs on every call, but only the first call does work; later calls see _disposed and
        /// return.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing pridanex image processing manager HR550.");
            }
            if (!_disposed)
            {
                if (disposing)
                {
                    // ResetImagingSettings runs synchronously up to its StopAcquisition await; the
                    // format, frame-rate and unsubscribe steps run when that task completes.
                    ResetImagingSettings();
                }
                _disposed = true;
            }
        }

        private void ImageAvailable(object source, ImageAvailableEventArgs e)
        {
            // Passes the adapter's sender and arguments through unchanged, so subscribers see the
            // adapter as source.
            LiveImageAvailable?.Invoke(source, e);
        }

        private void InitAdapterParameter()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing adapter parameter.");
            }
            // The nested initializer "PridanexCam = { ... }" sets properties on the camera instance
            // the adapter already holds; it does not assign a new camera. The adapter's
            // constructor must therefore create PridanexCam.
            _adapterVisionBox = new CalnoMexAdapter
                                {
                                    PridanexCam =
                                    {
                                        CameraName = _visionBoxSettings.Common.CameraName,
                                        DeviceFrameRate = _visionBoxSettings.Comparator.Common.Framerate,
                                        VideoFormat = _visionBoxSettings.Common.VideoFormat,
                                        AutoGain = _visionBoxSettings.Comparator.Common.AutoGain,
                                        AutoExposure = _visionBoxSettings.Comparator.Common.AutoExposure,
                                        FlipVertical = _visionBoxSettings.Common.Flip.Vertical,
                                        FlipHorizontal = _visionBoxSettings.Common.Flip.Horizontal
                                    }
                                };
            // From here each processed frame reaches LiveImageAvailable through ImageAvailable.
            _adapterVisionBox.ProcessedImageAvailable += ImageAvailable;
        }

        private async Task Initialize()
        {
            // The "as" cast yields null for a missing or differently typed setting, and the check
            // below then stops initialization with the adapter still null.
            _visionBoxSettings =
                _settingManager?.GetSetting(SettingsKeys.VisionBox) as
                    VisionBox;
            if (_visionBoxSettings?.Common == null)
            {
                return;
            }
            try
            {
                InitAdapterParameter();
            }
            catch (InvalidOperationException ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Error during initialization of image processing control manager", ex);
                }
                // On the retry path an earlier attempt may already have set the adapter; its
                // acquisition is stopped before a new adapter replaces it.
                if (VisionBoxAdapter != null)
                {
                    await VisionBoxAdapter.PridanexCam.StopAcquisition().ConfigureAwait(continueOnCapturedContext: false);
                }
                InitAdapterParameter();
                // Only the retry path starts acquisition here; on the normal path acquisition is
                // left to the acquisition event.
                await VisionBoxAdapter.PridanexCam.StartAcquisition().ConfigureAwait(continueOnCapturedContext: false);
            }

            // Startup uses the comparator exposures; offsets are still (0,0) unless a pixel-shift
            // event was handled before this point.
            if (_systemBoardControlManager.SystemBoardState.CameraLens == ObjectLensType.Lens25X33)
            {
                _adapterVisionBox.PridanexCam.DeviceExposure = _visionBoxSettings.Comparator.Tele.Exposure;
                SetOffsetGreen = _telePixelShift;
            }
            else
            {
                _adapterVisionBox.PridanexCam.DeviceExposure = _visionBoxSettings.Comparator.WideAngle.Exposure;
                SetOffsetGreen = _widePixelShift;
            }
        }

        private void ResetVisionBoxAdapter()
        {
            // Live-mode values are copied field by field, matching SetLiveModeParameters, but the
            // three algorithm switches at the end are also cleared here.
            _adapterVisionBox.ComparatorAlgorithm.ShowOverlap = false;
            _adapterVisionBox.PridanexCam.AutoWhiteBalance = _visionBoxSettings.LiveMode.Common.WhiteBalance.Auto;
            _adapterVisionBox.PridanexCam.WhiteBalanceRed = _visionBoxSettings.LiveMode.Common.WhiteBalance.Red;
            _adapterVisionBox.PridanexCam.WhiteBalanceGreen = _visionBoxSettings.LiveMode.Common.WhiteBalance.Green;
            _adapterVisionBox.PridanexCam.WhiteBalanceBlue = _visionBoxSettings.LiveMode.Common.WhiteBalance.Blue;
            _adapterVisionBox.PridanexCam.AutoGain = _visionBoxSettings.LiveMode.Common.AutoGain;
            _adapterVisionBox.PridanexCam.AutoExposure = _visionBoxSettings.LiveMode.Common.AutoExposure;
            _adapterVisionBox.PridanexCam.Gain = _visionBoxSettings.LiveMode.Common.Gain;
            _adapterVisionBox.PridanexCam.Brightness = _visionBoxSettings.LiveMode.Common.Brightness;
            _adapterVisionBox.PridanexCam.Contrast = _visionBoxSettings.LiveMode.Common.Contrast;
            _adapterVisionBox.UseComparator = false;
            _adapterVisionBox.UsePixelShift = false;
            _adapterVisionBox.UseSplitOptic = false;
        }

        private void SetComparatorModeParameters()
        {
            // ResetImagingSettings detaches the forwarding, so it is attached again here.
            _adapterVisionBox.ProcessedImageAvailable -= ImageAvailable;
            // Removing first means repeated mode switches leave one subscription, so each frame is
            // forwarded once.
            _adapterVisionBox.ProcessedImageAvailable += ImageAvailable;
            _adapterVisionBox.ComparatorAlgorithm.ShowOverlap = true;

            _adapterVisionBox.PridanexCam.AutoWhiteBalance = _visionBoxSettings.Comparator.Common.WhiteBalance.Auto;
            _adapterVisionBox.PridanexCam.WhiteBalanceRed = _visionBoxSettings.Comparator.Common.WhiteBalance.Red;
            _adapterVisionBox.PridanexCam.WhiteBalanceGreen = _visionBoxSettings.Comparator.Common.WhiteBalance.Green;
            _adapterVisionBox.PridanexCam.WhiteBalanceBlue = _visionBoxSettings.Comparator.Common.WhiteBalance.Blue;
            _adapterVisionBox.PridanexCam.AutoGain = _visionBoxSettings.Comparator.Common.AutoGain;
            _adapterVisionBox.PridanexCam.AutoExposure = _visionBoxSettings.Comparator.Common.AutoExposure;
            _adapterVisionBox.PridanexCam.Gain = _visionBoxSettings.Comparator.Common.Gain;
            _adapterVisionBox.PridanexCam.Brightness = _visionBoxSettings.Comparator.Common.Brightness;
            // Contrast comes from the shared Common section, not from Comparator.Common like the
            // other values.
            _adapterVisionBox.PridanexCam.Contrast = _visionBoxSettings.Common.Contrast;
            // Set last, after the camera values, so the comparator is switched on with the
            // comparator settings already in place.
            _adapterVisionBox.UseComparator = true;
        }

        private void SetLiveModeParameters()
        {
            _adapterVisionBox.ProcessedImageAvailable -= ImageAvailable;
            _adapterVisionBox.ProcessedImageAvailable += ImageAvailable;
            // Unlike ResetVisionBoxAdapter, live mode leaves UsePixelShift and UseSplitOptic as
            // they are.
            _adapterVisionBox.ComparatorAlgorithm.ShowOverlap = false;
            _adapterVisionBox.PridanexCam.WhiteBalanceGreen = _visionBoxSettings.LiveMode.Common.WhiteBalance.Green;
            _adapterVisionBox.PridanexCam.AutoWhiteBalance = _visionBoxSettings.LiveMode.Common.WhiteBalance.Auto;
            _adapterVisionBox.PridanexCam.WhiteBalanceRed = _visionBoxSettings.LiveMode.Common.WhiteBalance.Red;
            _adapterVisionBox.PridanexCam.WhiteBalanceBlue = _visionBoxSettings.LiveMode.Common.WhiteBalance.Blue;
            _adapterVisionBox.PridanexCam.AutoGain = _visionBoxSettings.LiveMode.Common.AutoGain;
            _adapterVisionBox.PridanexCam.AutoExposure = _visionBoxSettings.LiveMode.Common.AutoExposure;
            _adapterVisionBox.PridanexCam.Gain = _visionBoxSettings.LiveMode.Common.Gain;
            _adapterVisionBox.PridanexCam.Brightness = _visionBoxSettings.LiveMode.Common.Brightness;
            _adapterVisionBox.PridanexCam.Contrast = _visionBoxSettings.LiveMode.Common.Contrast;
            _adapterVisionBox.UseComparator = false;
        }

        private void SetOpticParameter(ObjectLensType optic)
        {
            // Any lens other than these two changes neither exposure nor offsets.
            if (optic == ObjectLensType.Lens25X33)
            {
                _adapterVisionBox.PridanexCam.DeviceExposure = _visionBoxSettings.Comparator.Tele.Exposure;
                SetOffsetGreen = _telePixelShift;
            }
            else if (optic == ObjectLensType.Lens70X70)
            {
                _adapterVisionBox.PridanexCam.DeviceExposure = _visionBoxSettings.Comparator.WideAngle.Exposure;
                SetOffsetGreen = _widePixelShift;
            }
        }
    }
}
