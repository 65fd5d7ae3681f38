/*
 * Runs the inspection step's camera view: it loads camera and vision box settings, streams camera
 * frames into a bitmap property, and mirrors them into a separate magnifier window. The
 * constructor reads the stored green LED level and wires the window. OnNavigatedTo subscribes to
 * the event aggregator and starts acquisition. The camera's ImageAvailable handler hands each
 * frame to the UI dispatcher. OnNavigatedFrom saves the exposure, unsubscribes, stops acquisition,
 * hides the window and disposes. The magnifier window is one instance for the view model's
 * lifetime, because every close request is cancelled and turned into hiding.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.Events;
using Pridanex.HRSoft.Framework.Modules.Rework.Window;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.Utils.Controls.SplitOpticViewer;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Pridanex.HRSoft.Framework.UI.Utils.Helpers;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Inspection
{
    /// <summary>
    /// Also receives vision box acquisition events, which switch the green LED on at the current
    /// level or turn it off.
    /// </summary>
    public class InspectionWorkflowStepAdditionalViewModel : BaseWorkflowStepAdditionalViewModel,
        IEventHandler<PridanexVisionBoxImageAquisitionChangedEvent>
    {
        #region Filed

        private static readonly ILog Logger =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Camera device: ImageAvailable is attached in InitCameraInfo and detached in both
        /// OnNavigatedFrom and Dispose(bool).
        /// </summary>
        private readonly IPridanexCamera _pridanexRpcImageProcessing;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private IPridanexProfileEntity _activeProfile;
        private bool _autoExposure;

        private bool _controlVisibility;

        private bool _disposed;
        private double _exposure;
        /// <summary>
        /// Kept on a 0–10 scale and multiplied by 10 when sent to the LED, so the default 9 gives
        /// 90 when no vision box setting is found.
        /// </summary>
        private int _greenLightIntensity = 9;
        private BitmapSource _rpcCameraImageSource;
        /// <summary>
        /// Created once with the view model and reused by every magnify command, since WinOnClosing
        /// never lets it actually close.
        /// </summary>
        private readonly System.Windows.Window _win = new RPCCameraWindow();

        private SplitOpticViewerMode _splitOpticViewerMode;
        /// <summary>
        /// Settings objects are cached after the first lookup so the save methods write back the
        /// same instances they read.
        /// </summary>
        private RPCCamera rpcCameraSetting;
        private VisionBox visionBoxSetting;
        private HRSoft2 rpcwindowSizeSetting;

        /// <summary>
        /// Gates LED writes from the GreenLightIntensity setter; HandleEvent sets it, and
        /// OnNavigatedTo resets it to true.
        /// </summary>
        private bool _visionBoxActive = true;

        #endregion

        #region Ctor

        public InspectionWorkflowStepAdditionalViewModel(IPridanexProfileEntity activeProfile,
            IEventAggregator eventAggregator, IPridanexCamera pridanexRpcImageProcessing,
            IPridanexSettingManager settingManager,
            IPridanexSystemBoardControlManager systemBoardControlManager,
            ICalnoMexControlManager imageProcessingControlManager)
        {
            _systemBoardControlManager = systemBoardControlManager;
            ActiveProfile = activeProfile;
            _eventAggregator = eventAggregator;
            _pridanexRpcImageProcessing = pridanexRpcImageProcessing;
            _calnoMexControlManager = imageProcessingControlManager;
            _settingManager = settingManager;
            // Only the window, command and LED level are set up here; the camera is configured
            // later, in OnNavigatedTo.
            InitRpcFlyingWindowInfo();
            // InitLightIntensity writes the backing field directly, so construction sends nothing
            // to the LED and raises no change notification.
            InitLightIntensity();
        }

        #endregion

        #region Property

        public IPridanexProfileEntity ActiveProfile
        {
            get { return _activeProfile; }
            set { SetProperty(ref _activeProfile, value); }
        }

        public bool AutoExposure
        {
            get { return _autoExposure; }
            set
            {
                // Pushes the flag to the device, then reads back the device exposure; with auto
                // on, the Exposure setter does not write that value back.
                SetProperty(ref _autoExposure, value);
                if (_pridanexRpcImageProcessing != null)
                {
                    _pridanexRpcImageProcessing.AutoExposure = AutoExposure;
                    Exposure = _pridanexRpcImageProcessing.DeviceExposure;
                }
            }
        }

        public bool ControlVisibility
        {
            get { return _controlVisibility; }
            set { SetProperty(ref _controlVisibility, value); }
        }

        public double Exposure
        {
            get { return _exposure; }
            set
            {
                SetProperty(ref _exposure, value);
                if (_pridanexRpcImageProcessing != null)
                {
                    // Manual exposure only: while auto exposure is on, the value is just displayed
                    // and the device keeps its own exposure.
                    if (!AutoExposure)
                    {
                        _pridanexRpcImageProcessing.DeviceExposure = Exposure;
                    }
                }
            }
        }

        public int GreenLightIntensity
        {
            get { return _greenLightIntensity; }
            set
            {
                // Skips the blocking LED call when the level has not changed.
                if (_greenLightIntensity == value)
                {
                    return;
                }

                SetProperty(ref _greenLightIntensity, value);
                if (_visionBoxActive)
                {
                    // Wait blocks the calling thread until the LED call finishes; a level of 7
                    // sends 70.
                    _systemBoardControlManager?.SetVisionBoxLedAsync(true, false, GreenLightIntensity * 10, 0).Wait();
                }
            }
        }

        public DelegateCommand MagnifyImageCommand { get; private set; }

        public BitmapSource RPCCameraImageSource
        {
            get { return _rpcCameraImageSource; }
            set
            {
                SetProperty(ref _rpcCameraImageSource, value);
                // Because && binds tighter than ||, the image is pushed when the window is active,
                // or when its content is a SplitOpticViewer.
                if (_win != null && _win.IsActive || _win?.Content != null &&
                    _win.Content is SplitOpticViewer)
                {
                    ((SplitOpticViewer) _win.Content).Image = RPCCameraImageSource;
                }
            }
        }

        public SplitOpticViewerMode SplitOpticviewerMode
        {
            get { return _splitOpticViewerMode; }
            set
            {
                // SetProperty returns false for an unchanged value, so the mode event is published
                // only on a real change.
                if (!SetProperty(ref _splitOpticViewerMode, value))
                    return;
                _eventAggregator.Publish(new ViewerModeChangedEvent(_splitOpticViewerMode));
            }
        }

        #endregion

        #region FUnction

        /// <summary>
        /// The handler is detached before acquisition stops, so no frame reaches the view model
        /// during shutdown. _disposed is set only after the awaited stop, so later calls just log.
        /// </summary>
        public async void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing InspectionWorkflowStepAdditionalViewmodel......");
            }

            if (!_disposed)
            {
                if (disposing)
                {
                    _pridanexRpcImageProcessing.ImageAvailable -= OnRpcCameraImageAvailable;
                    await _pridanexRpcImageProcessing.StopAcquisition().ConfigureAwait(false);
                }

                _disposed = true;
            }
        }


        public override void Dispose()
        {
            Dispose(true);
        }

        public void HandleEvent(PridanexVisionBoxImageAquisitionChangedEvent @event)
        {
            // Stored first so that later GreenLightIntensity changes respect the new state.
            _visionBoxActive = @event.Active;

            if (@event.Active)
            {
                // Turns the LED on at the current level, for example 9 → 90.
                _systemBoardControlManager?.SetVisionBoxLedAsync(true, false, GreenLightIntensity * 10, 0).Wait();
            }
            else
            {
                _systemBoardControlManager?.SetVisionBoxLedAsync(false, false, 0, 0).Wait();
            }
        }

        /// <summary>
        /// The exposure is saved before the camera stops so the current Exposure value is
        /// persisted. After the ConfigureAwait(false) await, the rest may run off the UI thread,
        /// hence the dispatcher check on the window.
        /// </summary>
        public override async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            SaveExposure2File();
            _eventAggregator.Unsubscribe(this);
            await _pridanexRpcImageProcessing.StopAcquisition().ConfigureAwait(false);

            _pridanexRpcImageProcessing.ImageAvailable -= OnRpcCameraImageAvailable;

            if (_win != null)
            {
                if (!_win.Dispatcher.CheckAccess())
                {
                    try
                    {
                        // Marshals the hide onto the application dispatcher. A
                        // TaskCanceledException is ignored so cleanup still reaches Dispose.
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            // Close raises Closing, which WinOnClosing cancels, so this only hides
                            // the window and saves its geometry.
                            if (_win.Visibility == Visibility.Visible) _win.Close();
                        });
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
                else if (_win.Visibility == Visibility.Visible)
                {
                    _win.Close();
                }
            }

            // Stops acquisition a second time through Dispose(bool) and marks the view model
            // disposed.
            Dispose();
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Application is navigated away from InspectionWorkflowStepAdditionalViewModel");
            }
        }


        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Re-enables LED writes on each visit, whatever the last vision box event said.
            _visionBoxActive = true;
            _eventAggregator.Subscribe(this);
            // The aggregator subscription is made before the camera is configured, so acquisition
            // events during initialization are handled.
            await InitCameraInfo().ConfigureAwait(false);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Application is navigated to InspectionWorkflowStepAdditionalViewModel");
            }
        }

        private void SetVisionBoxLiveParameters()
        {
            // Hands the live-mode vision box configuration to the CalnoMex manager.
            _calnoMexControlManager.SetVbSettingForLiveMode();
        }

        /// <summary>
        /// Returns (left, top, height, width), with height before width. The default is 200, 200, a
        /// height of 600 and a width of 920. The setting is cached for SaveWindowSizes.
        /// </summary>
        private Tuple<double, double, double, double> GetWindowSizes()
        {
            rpcwindowSizeSetting =
                _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;            if (rpcwindowSizeSetting?.Common?.RPCWindowPosition == null)
            {
                return Tuple.Create(200d, 200d, 600d, 920d);
            }

            var window = rpcwindowSizeSetting.Common.RPCWindowPosition;
            return Tuple.Create(window.Left, window.Top, window.Height, window.Width);
        }


        /// <summary>
        /// Init the rpc camera parameters.
        /// </summary>
        private async Task InitCameraInfo()
        {
            rpcCameraSetting =
                _settingManager?.GetSetting(SettingsKeys.RpcCamera) as RPCCamera;
            // Without camera settings, the method returns before attaching the frame handler or
            // starting acquisition, so no images arrive.
            if (rpcCameraSetting?.Common == null)
            {
                return;
            }

            _pridanexRpcImageProcessing.ImageAvailable += OnRpcCameraImageAvailable;
            _pridanexRpcImageProcessing.CameraName = rpcCameraSetting.Common.CameraName;
            

            // If the device rejects frame rate or format with InvalidOperationException,
            // acquisition is stopped and both are applied once more. A failure on that retry
            // propagates out of the method.
            try
            {
                _pridanexRpcImageProcessing.DeviceFrameRate = rpcCameraSetting.Common.FrameRate.MultiCam;
                _pridanexRpcImageProcessing.VideoFormat = rpcCameraSetting.Common.VideoFormat;
            }
            catch (InvalidOperationException exception)
            {
                await _pridanexRpcImageProcessing.StopAcquisition().ConfigureAwait(false);
                _pridanexRpcImageProcessing.DeviceFrameRate = rpcCameraSetting.Common.FrameRate.MultiCam;
                _pridanexRpcImageProcessing.VideoFormat = rpcCameraSetting.Common.VideoFormat;
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("InvalidOperationException occurs in InitRpcCameraInfo method of inspecionWorkflowstepAdditionalViewmodel.",
                        exception);
                }
            }

            // Acquisition starts before white balance, gain and exposure are applied, so those are
            // set on the running device.
            await _pridanexRpcImageProcessing.StartAcquisition().ConfigureAwait(false);
            _pridanexRpcImageProcessing.AutoWhiteBalance = rpcCameraSetting.Common.WhiteBalance.Auto;
            _pridanexRpcImageProcessing.WhiteBalanceGreen = rpcCameraSetting.Common.WhiteBalance.Green;
            _pridanexRpcImageProcessing.WhiteBalanceRed = rpcCameraSetting.Common.WhiteBalance.Red;
            _pridanexRpcImageProcessing.WhiteBalanceBlue = rpcCameraSetting.Common.WhiteBalance.Blue;
            _pridanexRpcImageProcessing.Gain = rpcCameraSetting.Common.Gain;
            _pridanexRpcImageProcessing.AutoGain = rpcCameraSetting.Common.AutoGain;
            _pridanexRpcImageProcessing.AutoExposure = rpcCameraSetting.Common.AutoExposure;
            // Going through the property pushes the flag again and copies the device exposure into
            // Exposure.
            AutoExposure = rpcCameraSetting.Common.AutoExposure;
            if (AutoExposure)
            {
                // With auto exposure, the displayed value comes from the device, not from the
                // stored setting.
                Exposure = _pridanexRpcImageProcessing.DeviceExposure;
            }
            else
            {
                // With AutoExposure false, this setter already writes the device; the next line
                // sets the same stored value directly.
                Exposure = rpcCameraSetting.Common.Exposure;
                _pridanexRpcImageProcessing.DeviceExposure = rpcCameraSetting.Common.Exposure;
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Rpc camera parameters are initialized in inspectionWorkflowstepAdditionalViewmodel.");
            }
        }



        private void InitLightIntensity()
        {
            visionBoxSetting =
                _settingManager?.GetSetting(SettingsKeys.VisionBox) as VisionBox;
            if (visionBoxSetting?.Common?.LightIntensity == null)
            {
                return;
            }

            // The stored value is on a 0–100 scale. It is clamped and then integer-divided by 10:
            // 85 gives 8, 150 gives 10, and -5 gives 0.
            int greenLightIntensity = visionBoxSetting.Common.LightIntensity.Green;

            //Confine the greenLightIntensity range 0~100 and change 0~100 -->0~10
            if (greenLightIntensity > 100)
            {
                greenLightIntensity = 100;
            }

            if (greenLightIntensity < 0)
            {
                greenLightIntensity = 0;
            }

            if (_greenLightIntensity != greenLightIntensity / 10)
            {
                _greenLightIntensity = greenLightIntensity / 10;
            }
        }

        private void InitRpcFlyingWindowInfo()
        {
            // The inline image controls start visible; MagnifyImageExecute hides them while the
            // magnifier window is shown.
            ControlVisibility = true;
            MagnifyImageCommand = new DelegateCommand(MagnifyImageExecute);
            // This handler turns every close of the shared window into hiding plus saving its
            // geometry.
            _win.Closing += WinOnClosing;
        }


        private void MagnifyImageExecute()
        {
            _win.Topmost = true;
            // A new viewer is created on each magnify, seeded with the latest frame; later frames
            // reach it through the RPCCameraImageSource setter.
            _win.Content = new SplitOpticViewer {Image = RPCCameraImageSource};

            // The tuple items map to Left, Top, Height and Width in the same order that
            // GetWindowSizes builds them.
            var sizes = WindowHelper.FitSizes(GetWindowSizes());
            _win.Left = sizes.Item1;
            _win.Top = sizes.Item2;
            _win.Height = sizes.Item3;
            _win.Width = sizes.Item4;

            _win.Show();
            ControlVisibility = false;
        }

        private void OnRpcCameraImageAvailable(object source, ImageAvailableEventArgs e)
        {
            // The bitmap is converted on the thread that raised the event. Only the property
            // assignment is queued to the UI dispatcher, because the setter updates the window
            // content.
            var bitmapSource = e.Bitmap.CreateBitmapSourceFromBitmap();

            Application.Current.Dispatcher.BeginInvoke(
                new Action(() => { RPCCameraImageSource = bitmapSource; }));
        }


        private void SaveExposure2File()
        {
            // Falls back to a fresh lookup when InitCameraInfo left no usable cached setting.
            if (rpcCameraSetting?.Common == null)
            {
                rpcCameraSetting = _settingManager?.GetSetting(SettingsKeys.RpcCamera) as RPCCamera;
            }

            //Save the rpcCameraSetting to file.
            if (rpcCameraSetting?.Common != null)
            {
                // Only the exposure field is changed before the whole camera setting object is
                // saved back under its key.
                rpcCameraSetting.Common.Exposure = Exposure;
                _settingManager.SaveSetting(SettingsKeys.RpcCamera, rpcCameraSetting, true);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Rpc exposure value is saved into setting file before the application " +
                             "is navigated away from inspectitonWorkflowStepViewmodel.");
            }
        }

        /// <summary>
        /// Save the Window size when close
        /// </summary>
        private void SaveWindowSizes()
        {
            // Usually already cached by GetWindowSizes when the window was opened.
            if (rpcwindowSizeSetting == null)
            {
                rpcwindowSizeSetting =
                    _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;
            }

            // Nothing is saved when the stored setting has no window position entry; this method
            // never creates one.
            if (rpcwindowSizeSetting?.Common?.RPCWindowPosition != null)
            {
                rpcwindowSizeSetting.Common.RPCWindowPosition.Left = _win.Left;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Top = _win.Top;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Height = _win.Height;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Width = _win.Width;
                _settingManager?.SaveSetting(SettingsKeys.HrSoft2, rpcwindowSizeSetting, true);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Rpc camera window size and position information is saved when it is closed.");
            }
        }

        private void WinOnClosing(object sender, System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            SaveWindowSizes();
            // Cancelling keeps the window object usable for the next magnify; it is hidden, and
            // the inline image controls are shown again.
            cancelEventArgs.Cancel = true;
            _win.Visibility = Visibility.Hidden;
            ControlVisibility = true;
        }

        #endregion
    }
}
