/*
 * Mirrors the system board's heater, fan and emitter outputs, streams RPC camera frames into a
 * bound image and an optional magnified window, and shows the active profile's parts as localized
 * strings. OnNavigatedTo subscribes to board state changes, seeds the output values and starts
 * camera setup. OnNavigatedFrom saves the exposure, stops acquisition, unsubscribes and hides the
 * window. Camera frames arrive through the camera's ImageAvailable event and are converted, then
 * the image property is assigned on the UI dispatcher. One camera window lives as long as the view
 * model; its closes are cancelled until Dispose sets _disposed.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.SensorsInfo;
using Pridanex.HRSoft.Framework.Modules.Rework.Window;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.Utils.Controls.SplitOpticViewer;
using Pridanex.HRSoft.Framework.UI.Utils.Helpers;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Desolder
{
    using System.Reflection;

    public class DesolderWorkflowStepAdditionalViewModel : BaseWorkflowStepAdditionalViewModel        
    {
        private readonly IPridanexCamera _pridanexRpcImageProcessing;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSettingManager _settingManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private bool _autoExposure;
        private int _bottomHeaterCenterOutput;
        private int _bottomHeaterLeftOutput;
        private int _bottomHeaterRightOutput;
        private ICommand _changeProfileCommand;
        private bool _controlVisibility;
        private bool _disposed;
        private bool _expectedCurveShow;
        private double _exposure;
        private int _fanRotation;
        private int _hotAirOutput;
        private int _irEmitterOutput;
        private bool _isDesolder;
        private BitmapSource _rpcCameraImageSource;
        private PridanexSensorsViewModel _sensorsViewModel;
        /// <summary>
        /// One window instance serves the whole life of this view model. Closing it is cancelled
        /// and turned into hiding (see WinOnClosing), because a closed WPF window cannot be shown
        /// again; Dispose really closes it.
        /// </summary>
        private readonly System.Windows.Window _rpcCameraWindow = new RPCCameraWindow();
        private BitmapSource rpcbitmapImageSource;
        /// <summary>
        /// Loaded by InitRpcCameraInfo and written back by SaveExposure2File; it stays null when
        /// the camera settings are missing, and then the exposure is not saved.
        /// </summary>
        private RPCCamera rpcCameraSetting;
        /// <summary>
        /// Cached by GetWindowSizes and reused by SaveWindowSizes, so both work on the same
        /// settings object.
        /// </summary>
        private HRSoft2 rpcwindowSizeSetting;

        /// <summary>
        /// _eventAggregator is assigned before ExpectedCurveShow is set, so the initial true value
        /// is published; if the order were reversed, the null-conditional publish would skip it.
        /// InitRpcFlyingWindowInfo runs once here, so the window's Closing handler is attached only
        /// once.
        /// </summary>
        public DesolderWorkflowStepAdditionalViewModel(IPridanexProfileEntity activeProfile, IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexCamera pridanexRpcImageProcessing , IPridanexSettingManager settingManager, IEventAggregator eventAggregator, ILocalizationService localizationService)
        {
            ActiveProfile = activeProfile;
            _systemBoardControlManager = systemBoardControlManager;
            _settingManager = settingManager;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
            _pridanexRpcImageProcessing = pridanexRpcImageProcessing;
            ExpectedCurveShow = true;
            InitRpcFlyingWindowInfo();
        }

        public IPridanexProfileEntity ActiveProfile { get; set; }

        /// <summary>
        /// The Adapter value is cast to byte to find the enum member name, and that name is used as
        /// the localization key. The other profile string properties below work the same way.
        /// </summary>
        public string AdapterType { get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexAdapterType), (byte)ActiveProfile.Adapter)); } }

        /// <summary>
        /// After storing the flag and passing it to the camera, the device exposure is read back,
        /// so the UI shows the value the camera uses. In auto mode the Exposure setter then does
        /// not write that value back to the device.
        /// </summary>
        public bool AutoExposure
        {
            get { return _autoExposure; }
            set
            {
                SetProperty(ref _autoExposure, value);
                if (_pridanexRpcImageProcessing != null)
                    _pridanexRpcImageProcessing.AutoExposure = AutoExposure;
                Exposure = _pridanexRpcImageProcessing.DeviceExposure;
            }
        }

        public int BottomHeaterCenterOutput { get { return _bottomHeaterCenterOutput; } set { SetProperty(ref _bottomHeaterCenterOutput, value); } }

        public int BottomHeaterLeftOutput { get { return _bottomHeaterLeftOutput; } set { SetProperty(ref _bottomHeaterLeftOutput, value); } }

        public int BottomHeaterRightOutput { get { return _bottomHeaterRightOutput; } set { SetProperty(ref _bottomHeaterRightOutput, value); } }

        public bool ControlVisibility { get { return _controlVisibility; } set { SetProperty(ref _controlVisibility, value); } }

        /// <summary>
        /// Unlike the SetProperty-based properties, this raises PropertyChanged and publishes
        /// ExpectedTemperatureCurveShowChangedEvent on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool ExpectedCurveShow
        {
            get { return _expectedCurveShow; }
            set
            {
                _expectedCurveShow = value;
                OnPropertyChanged("ExpectedCurveShow");
                _eventAggregator?.Publish(new ExpectedTemperatureCurveShowChangedEvent(ExpectedCurveShow));
            }
        }

        /// <summary>
        /// The value reaches the device only in manual mode; with AutoExposure true it only holds
        /// the last value read from the camera, for display and saving.
        /// </summary>
        public double Exposure
        {
            get { return _exposure; }
            set
            {
                SetProperty(ref _exposure, value);
                if (_pridanexRpcImageProcessing != null && AutoExposure == false)
                    _pridanexRpcImageProcessing.DeviceExposure = Exposure;
            }
        }

        public int FanRotation { get { return _fanRotation; } set { SetProperty(ref _fanRotation, value); } }

        public string HeaterheadposType { get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexHeaterHeadPositionType), (byte)ActiveProfile.HeaterHeadPosition)); } }

        public string HeaterheadType { get { return _localizationService.GetStringByKey(Enum.GetName(typeof(HeaterHeadType), ActiveProfile.HeaterHead)); } }

        public int HotAirOutput { get { return _hotAirOutput; } set { SetProperty(ref _hotAirOutput, value); } }

        public int IrEmitterOutput { get { return _irEmitterOutput; } set { SetProperty(ref _irEmitterOutput, value); } }

        public bool IsDesolder
        {
            get { return _isDesolder; }
            set
            {
                _isDesolder = value;
                OnPropertyChanged("IsDesolder");
            }
        }


        public string LensType { get { return _localizationService.GetStringByKey(Enum.GetName(typeof(ObjectLensType), ActiveProfile.ObjectLens)); } }

        public DelegateCommand MagnifyImageCommand { get; private set; }

        public string PipetteType { get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PipetteType), (byte)ActiveProfile.Pipette)); } }

        /// <summary>
        /// Assigned from the dispatcher callback in OnRpcCameraImageAvailable. MagnifyImageExecute
        /// puts a SplitOpticViewer into the window, and each new frame is forwarded to it here, so
        /// the magnified view shows the live stream.
        /// </summary>
        public BitmapSource RPCCameraImageSource
        {
            get { return _rpcCameraImageSource; }
            set
            {
                _rpcCameraImageSource = value;
                OnPropertyChanged("RPCCameraImageSource");
                if (_rpcCameraWindow.IsActive || (_rpcCameraWindow?.Content != null && _rpcCameraWindow.Content is SplitOpticViewer))
                {
                    ((SplitOpticViewer)_rpcCameraWindow.Content).Image = RPCCameraImageSource;
                }
            }
        }

        public PridanexSensorsViewModel SensorsViewModel
        {
            get { return _sensorsViewModel; }
            set
            {
                _sensorsViewModel = value;
                OnPropertyChanged("SensorsViewModel");
            }
        }

        public string SensorType { get { return _localizationService.GetStringByKey(Enum.GetName(typeof(PridanexSensorType), (byte)ActiveProfile.Sensor)); } }


        /// <summary>
        /// Repeat calls log and then return at the _disposed check. The await uses
        /// ConfigureAwait(false), so the code after it may run off the UI thread; that is why the
        /// window is closed through its own Dispatcher.
        /// </summary>
        public async void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("");

            Logger.Debug("Disposing DesolderWorkflowStepAdditionalViewModel......");

            if (_disposed) return;
            if (disposing)
            {
                _pridanexRpcImageProcessing.ImageAvailable -= OnRpcCameraImageAvailable;
                await _pridanexRpcImageProcessing.StopAcquisition().ConfigureAwait(false);
            }
            _disposed = true;
            // With _disposed set, WinOnClosing lets this close through, so no hidden window is left.
            if (disposing)
                _rpcCameraWindow.Dispatcher.Invoke(() => _rpcCameraWindow.Close());
        }

        /// <summary>
        /// Always disposes the managed parts: the frame handler, camera acquisition and the camera
        /// window.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// async void, so callers do not wait for the camera to stop. The exposure is saved first,
        /// while Exposure still holds the value in use.
        /// </summary>
        public override async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            SaveExposure2File();

            // The rest of this method resumes on the calling context; the window close below
            // still checks dispatcher access.
            await _pridanexRpcImageProcessing.StopAcquisition();

            // Without these removals, board changes and camera frames would keep updating this
            // view model after navigation away.
            _systemBoardControlManager.SystemBoardState.PropertyChanged -= SystemBoardStateChangedEventHandler;
            _pridanexRpcImageProcessing.ImageAvailable -= OnRpcCameraImageAvailable;

            // Closing goes through WinOnClosing, which saves the window bounds and, while not
            // disposed, cancels the close, hides the window and shows the inline controls again.
            if (_rpcCameraWindow != null && _rpcCameraWindow.Visibility == Visibility.Visible)
            {
                if (!_rpcCameraWindow.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(() => { _rpcCameraWindow.Close(); });
                }
                else
                {
                    _rpcCameraWindow.Close();
                }

            }

            if (Logger.IsDebugEnabled)
                Logger.Debug("Application is navigated away from DesolderworkflowAdditionalViewmodel.");
        }

        /// <summary>
        /// Subscribes this instance to the aggregator on each navigation. InitRpcCameraInfo is not
        /// awaited, so the board values below are seeded while camera setup continues after its
        /// first await.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            _eventAggregator.Subscribe(this);

            InitRpcCameraInfo();
            _systemBoardControlManager.SystemBoardState.PropertyChanged += SystemBoardStateChangedEventHandler;
            // The board handler reacts only to later changes, so the current values are copied
            // here once.
            BottomHeaterCenterOutput = _systemBoardControlManager.SystemBoardState.BottomHeaterCenterOutputValue;
            BottomHeaterLeftOutput = _systemBoardControlManager.SystemBoardState.BottomHeaterLeftOutputValue;
            BottomHeaterRightOutput = _systemBoardControlManager.SystemBoardState.BottomHeaterRightOutputValue;
            FanRotation = _systemBoardControlManager.SystemBoardState.FanRotation;
            IrEmitterOutput = _systemBoardControlManager.SystemBoardState.IrEmitterOutputValue;
            HotAirOutput = _systemBoardControlManager.SystemBoardState.HotAirOutputValue;
            // A new sensors view model is built on each visit; its first sensor model's Show flag
            // is set to match the current ExpectedCurveShow.
            SensorsViewModel = new PridanexSensorsViewModel(_settingManager, _eventAggregator, _localizationService);
            if (SensorsViewModel.PridanexSensorModelList != null && SensorsViewModel.PridanexSensorModelList.Count >= 1)
                SensorsViewModel.PridanexSensorModelList[0].Show = ExpectedCurveShow;
            if (Logger.IsDebugEnabled)
                Logger.Debug("Application is navigated to DesolderworkflowAdditionalViewmodel.");
        }

        #region Privates

        /// <summary>
        /// Writes the active profile to the board with the IsDesolder flag, then starts soldering.
        /// Neither returned task is awaited here.
        /// </summary>
        private void ChangeProfile()
        {
            _systemBoardControlManager.WriteProfileToSystemBoardAsync(ActiveProfile, IsDesolder);
            _systemBoardControlManager.StartSolderAsync();
        }

        /// <summary>
        /// The tuple order is Left, Top, Height, Width, which MagnifyImageExecute reads back as
        /// Item1 to Item4. With no stored position the window gets left 200, top 200, height 600
        /// and width 920.
        /// </summary>
        private Tuple<double, double, double, double> GetWindowSizes()
        {
            rpcwindowSizeSetting = _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;

            if (rpcwindowSizeSetting?.Common?.RPCWindowPosition == null) return Tuple.Create(200d, 200d, 600d, 920d);

            return Tuple.Create(rpcwindowSizeSetting.Common.RPCWindowPosition.Left,
                         rpcwindowSizeSetting.Common.RPCWindowPosition.Top,
                         rpcwindowSizeSetting.Common.RPCWindowPosition.Height,
                         rpcwindowSizeSetting.Common.RPCWindowPosition.Width);
        }

        /// <summary>
        /// Returns without subscribing or starting the camera when the camera settings are missing.
        /// Otherwise the frame handler is attached before the parameters are set, so the first
        /// frames after StartAcquisition are received.
        /// </summary>
        private async Task InitRpcCameraInfo()
        {
            rpcCameraSetting = _settingManager?.GetSetting(SettingsKeys.RpcCamera) as RPCCamera;

            if (rpcCameraSetting?.Common == null) return;

            _pridanexRpcImageProcessing.ImageAvailable += OnRpcCameraImageAvailable;

            try
            {
                _pridanexRpcImageProcessing.CameraName = rpcCameraSetting.Common.CameraName;

                _pridanexRpcImageProcessing.DeviceFrameRate = rpcCameraSetting.Common.FrameRate.SingleCam;
                _pridanexRpcImageProcessing.VideoFormat = rpcCameraSetting.Common.VideoFormat;

            }
            catch (InvalidOperationException)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Unable to set RPC Camera parameter. Stopping Camera, retry to set and restart camera.");
                try
                {
                    await _pridanexRpcImageProcessing.StopAcquisition().ConfigureAwait(false);
                    _pridanexRpcImageProcessing.CameraName = rpcCameraSetting.Common.CameraName;
                    _pridanexRpcImageProcessing.DeviceFrameRate = rpcCameraSetting.Common.FrameRate.SingleCam;
                    _pridanexRpcImageProcessing.VideoFormat = rpcCameraSetting.Common.VideoFormat;
                }
                catch (InvalidOperationException ex) 
                {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("Unable to set RPC Camera parameter", ex);
                }

            }

            await _pridanexRpcImageProcessing.StartAcquisition().ConfigureAwait(false);

            // White balance, gain and auto flags are applied after acquisition starts.
            _pridanexRpcImageProcessing.WhiteBalanceGreen = rpcCameraSetting.Common.WhiteBalance.Green;
            _pridanexRpcImageProcessing.WhiteBalanceRed = rpcCameraSetting.Common.WhiteBalance.Red;
            _pridanexRpcImageProcessing.WhiteBalanceBlue = rpcCameraSetting.Common.WhiteBalance.Blue;
            _pridanexRpcImageProcessing.Gain = rpcCameraSetting.Common.Gain;
            _pridanexRpcImageProcessing.AutoWhiteBalance = rpcCameraSetting.Common.WhiteBalance.Auto;
            _pridanexRpcImageProcessing.AutoGain = rpcCameraSetting.Common.AutoGain;
            _pridanexRpcImageProcessing.AutoExposure = rpcCameraSetting.Common.AutoExposure;
            // The property setter passes the flag on again and reads DeviceExposure back. In
            // manual mode, for example with a stored Exposure of 20, the Exposure setter sees
            // AutoExposure false and writes 20 to the device, and the next line writes it once
            // more.
            AutoExposure = rpcCameraSetting.Common.AutoExposure;
            if (AutoExposure)
                Exposure = _pridanexRpcImageProcessing.DeviceExposure;
            else
            {
                Exposure = rpcCameraSetting.Common.Exposure;
                _pridanexRpcImageProcessing.DeviceExposure = rpcCameraSetting.Common.Exposure;
            }
            if (Logger.IsDebugEnabled)
                Logger.Debug("All the necessary Rpc camera parameters are initialized.");
        }

        /// <summary>
        /// Creates the command that opens the magnified window and hooks the Closing handler that
        /// turns closes into hiding.
        /// </summary>
        private void InitRpcFlyingWindowInfo()
        {
            ControlVisibility = true;
            MagnifyImageCommand = new DelegateCommand(MagnifyImageExecute);
            _rpcCameraWindow.Closing += WinOnClosing;
        }

        /// <summary>
        /// A new SplitOpticViewer is created on each call and seeded with the latest frame. The
        /// stored bounds pass through WindowHelper.FitSizes before they are applied.
        /// </summary>
        private void MagnifyImageExecute()
        {
            _rpcCameraWindow.Content = new SplitOpticViewer() { Image = RPCCameraImageSource };
            _rpcCameraWindow.Topmost = true;
            Tuple<double, double, double, double> sizes = WindowHelper.FitSizes(GetWindowSizes());

            _rpcCameraWindow.Left = sizes.Item1;
            _rpcCameraWindow.Top = sizes.Item2;
            _rpcCameraWindow.Height = sizes.Item3;
            _rpcCameraWindow.Width = sizes.Item4;

            _rpcCameraWindow.Show();

            // Hides the inline controls while the window is open; WinOnClosing sets this back to
            // true.
            ControlVisibility = false;
        }

        /// <summary>
        /// The bitmap is converted before dispatching. The assignment is queued with BeginInvoke
        /// because the setter touches the WPF window content, which belongs to the UI thread.
        /// Without an Application.Current or dispatcher, the frame is dropped through the
        /// null-conditional calls.
        /// </summary>
        private void OnRpcCameraImageAvailable(object source, ImageAvailableEventArgs e)
        {
            var image = ImageHelper.CreateBitmapSourceFromBitmap(e.Bitmap);

            try
            {
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
               {
                   RPCCameraImageSource = image;
               }));
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Does nothing when InitRpcCameraInfo found no settings. In auto mode, the saved value is
        /// the exposure last read from the device.
        /// </summary>
        private void SaveExposure2File()
        {
            if (rpcCameraSetting?.Common == null) return;
            rpcCameraSetting.Common.Exposure = Exposure;
            _settingManager.SaveSetting(SettingsKeys.RpcCamera, rpcCameraSetting, true);

            if (Logger.IsDebugEnabled)
                Logger.Debug("The current exposure value is saved into setting file when the application navigates aways from desolderworkflowAdditionalViewmodel.");
        }

        /// <summary>
        /// Loads the settings if GetWindowSizes has not cached them yet. Bounds are saved only when
        /// the settings have an RPCWindowPosition section; otherwise only the log line runs.
        /// </summary>
        private void SaveWindowSizes()
        {
            if (rpcwindowSizeSetting == null)
                rpcwindowSizeSetting = _settingManager?.GetSetting(SettingsKeys.HrSoft2) as HRSoft2;

            if (rpcwindowSizeSetting?.Common?.RPCWindowPosition != null)
            {
                rpcwindowSizeSetting.Common.RPCWindowPosition.Left = _rpcCameraWindow.Left;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Top = _rpcCameraWindow.Top;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Height = _rpcCameraWindow.Height;
                rpcwindowSizeSetting.Common.RPCWindowPosition.Width = _rpcCameraWindow.Width;

                _settingManager?.SaveSetting(SettingsKeys.HrSoft2, rpcwindowSizeSetting, true);
            }
            if (Logger.IsDebugEnabled)
                Logger.Debug("RPC camera window size and position information is saved into the setting file before it is closed.");
        }

        /// <summary>
        /// Each known property name refreshes one mirrored property from the board state, and other
        /// names are ignored. The strings must match the SystemBoardState property names exactly,
        /// or that value stops updating.
        /// </summary>
        private void SystemBoardStateChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BottomHeaterCenterOutputValue")
                BottomHeaterCenterOutput = _systemBoardControlManager.SystemBoardState.BottomHeaterCenterOutputValue;

            if (e.PropertyName == "BottomHeaterLeftOutputValue")
                BottomHeaterLeftOutput = _systemBoardControlManager.SystemBoardState.BottomHeaterLeftOutputValue;

            if (e.PropertyName == "BottomHeaterRightOutputValue")
                BottomHeaterRightOutput = _systemBoardControlManager.SystemBoardState.BottomHeaterRightOutputValue;

            if (e.PropertyName == "IrEmitterOutputValue")
                IrEmitterOutput = _systemBoardControlManager.SystemBoardState.IrEmitterOutputValue;

            if (e.PropertyName == "HotAirOutputValue")
                HotAirOutput = _systemBoardControlManager.SystemBoardState.HotAirOutputValue;

            if (e.PropertyName == "FanRotation")
                FanRotation = _systemBoardControlManager.SystemBoardState.FanRotation;
        }

        private void WinOnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            // Only a shown window has bounds to save; a never shown one still has NaN position.
            if (_rpcCameraWindow.IsVisible) SaveWindowSizes();
            // After Dispose the close goes ahead. Before that it is cancelled and the window is
            // only hidden, so MagnifyImageExecute can show the same instance again.
            if (_disposed) return;
            cancelEventArgs.Cancel = true;
            _rpcCameraWindow.Visibility = Visibility.Hidden;
            ControlVisibility = true;
        }
        #endregion Privates
        /// <summary>
        /// One static logger is shared by all instances and named after this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
