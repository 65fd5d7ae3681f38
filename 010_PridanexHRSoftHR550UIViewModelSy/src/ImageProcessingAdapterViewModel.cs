using System.ComponentModel;
using System.Reflection;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using log4net;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.SystemStatus;

namespace Pridanex.HRSoft.HR550.UI.ViewModel.SystemStatus
{
    #region Using

    #endregion

    /// <summary>
    /// This viewmodel holds the image processing state
    /// </summary>
    public class ImageProcessingAdapterViewModel : BaseViewModel
    {
        #region Private Properties

        /// <summary>
        /// Represents the pridanex camera to which the adapter is connected
        /// </summary>
        private readonly IPridanexCamera _pridanexCamera;

        /// <summary>
        /// Represents the gui external events
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Represents the localization service
        /// </summary>
        private readonly ILocalizationService _localizationService;
        #endregion

        #region Ctor

        /// <summary>
        /// Creates a new adapter viewmodel for the adapter. 
        /// </summary>
        /// <param name="pridanexCamera">The device behind the adapter</param>
        /// <param name="localizationService">Used for automatic translation</param>
        /// <param name="eventAggregator">Used for handling events</param>
        public ImageProcessingAdapterViewModel(IPridanexCamera pridanexCamera
            , ILocalizationService localizationService
            , IEventAggregator eventAggregator)
        {
            // Fields are assigned before the view models are built, because CreateViewModels and
            // its initial refresh read the camera and pass on both services. The PropertyChanged
            // subscription comes last, so no handler can run before all six view models exist. The
            // camera must also implement INotifyPropertyChanged, or that cast throws in the
            // constructor.
            _pridanexCamera = pridanexCamera;
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;

            //Create stateviewmodels
            CreateViewModels();

            ((INotifyPropertyChanged)_pridanexCamera).PropertyChanged += PridanexCameraChangedEventHandler;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Is called when the camera connected state has changed. 
        /// If the camera is connected the current camera state of the device will be given to the viewmodels.
        /// Also if the camera disconnects the state in the viewmodels must be changed (not selectable, etc.)
        /// </summary>
        private void ConnectedStateChanged()
        {
            // Disconnecting greys out the connection row but still shows the disconnected text and
            // icon.
            ConnectedStateViewModel.StateEnabled = _pridanexCamera.CameraConnected;

            if (_pridanexCamera.CameraConnected)
            {
                ConnectedStateViewModel.IconName = "ConnectedIcon";
                ConnectedStateViewModel.StateKey = "ConnectedKey";
                // StateKey is set just before it is used here, so the displayed text always
                // belongs to the key currently stored.
                ConnectedStateViewModel.State = _localizationService.GetStringByKey(ConnectedStateViewModel.StateKey);
            }
            else
            {
                ConnectedStateViewModel.IconName = "DisconnectedIcon";
                ConnectedStateViewModel.StateKey = "DisconnectedKey";
                ConnectedStateViewModel.State = _localizationService.GetStringByKey(ConnectedStateViewModel.StateKey);
            }

            // The IsDebugEnabled check skips building the interpolated string when debug logging
            // is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Camera '{_pridanexCamera.CameraName}' ConnectedState changed to '{_pridanexCamera.CameraConnected}' ");
            }

            
            // Every other row reads CameraConnected to decide between a value and an empty text. A
            // connection change therefore has to refresh all of them, or they would keep showing
            // stale values and stay enabled.
            UpdateStates();
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Create all the state viewmodels.
        /// </summary>
        private void CreateViewModels()
        {
            // This runs from the constructor, before the camera subscription exists.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Creating all the image processing state ViewModels......");
            }

            // Each argument is a localization key for the row's label, not display text.
            ConnectedStateViewModel = new StateItemViewModel("ConnectionStateNameKey", _localizationService,
                _eventAggregator);
            ExposureStateViewModel = new StateItemViewModel("ExposureStateNameKey", _localizationService,
                _eventAggregator);
            FrameRateReceiveImageViewModel = new StateItemViewModel("FrameRateReceivedImageNameKey", _localizationService,
                _eventAggregator);
            FrameRateTargetViewModel = new StateItemViewModel("FrameRateTargetNameKey", _localizationService,
                _eventAggregator);
            FrameRateProcessedImageViewModel = new StateItemViewModel("FrameRateProcessedImageNameKey", _localizationService,
                _eventAggregator);
            CameraNameViewModel = new StateItemViewModel("CamerNameKey", _localizationService,
                _eventAggregator);

            //Initial for all states
            ConnectedStateChanged();
            UpdateStates();
        }

        /// <summary>
        /// Fires when a camera property changed. Differentiates the following changes:
        ///     -CameraConnected
        ///     -DeviceExposure
        ///     -FrameRateProcessedImages
        ///     -DeviceFrameRate
        ///     -FrameRateReceivedImages
        ///     -CameraName
        /// After the differentiation, the corresponding method will be called in order to update the view .
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Holds the name of the changed property</param>
        private void PridanexCameraChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only these six names trigger a refresh. Any other name matches no case, including
            // null or empty (the usual "all properties changed" signal), so nothing is updated.
            switch (e.PropertyName)
            {
                case nameof(IPridanexCamera.CameraConnected):
                    ConnectedStateChanged();
                    break;
                case nameof(IPridanexCamera.DeviceExposure):
                    ExposureStateChanged();
                    break;
                case nameof(IPridanexCamera.FrameRateProcessedImages):
                    FrameRateProcessedChanged();
                    break;
                case nameof(IPridanexCamera.DeviceFrameRate):
                    FrameRateTargetChanged();
                    break;
                case nameof(IPridanexCamera.FrameRateReceivedImages):
                    FrameRateReceiveImageChanged();
                    break;
                case nameof(IPridanexCamera.CameraName):
                    CameraNameStateChanged();
                    break;
            }
        }

        /// <summary>
        /// Is called when exposure has changed. 
        /// Sets the current exposure of the camera to the exposureviewmodel if the camera is connected. 
        /// Otherwise the exposuretime of the viewmodel will be reset.
        /// </summary>
        private void ExposureStateChanged()
        {
            ExposureStateViewModel.StateEnabled = _pridanexCamera.CameraConnected;
            // The icon is the same whether or not the camera is connected; only StateEnabled and
            // the text change.
            ExposureStateViewModel.IconName = "ExposureIcon";
            if (_pridanexCamera.CameraConnected)
            {
                // Value and unit are joined with a space. For example, a DeviceExposure of 12 with
                // the key translated as "ms" gives "12 ms".
                ExposureStateViewModel.State =
                    $"{_pridanexCamera.DeviceExposure} {_localizationService.GetStringByKey("MillisecondsKey")}";
            }
            else
            {
                // When disconnected, the exposure text is cleared rather than keeping the last
                // known value.
                ExposureStateViewModel.State = string.Empty;
            }

            if (Logger.IsDebugEnabled)
            {
                // This logs the displayed text, so after a disconnect the logged value is empty.
                Logger.Debug($"Camera '{_pridanexCamera.CameraName}' exposure changed to '{ExposureStateViewModel.State}' ");
            }
        }

        /// <summary>
        /// Is called when the framerate of the processed images has changed. 
        /// Sets the current framerate of the processed images to the FrameRateProcessedImageViewModel if the camera is connected. 
        /// Otherwise the framerate of the viewmodel will be reset.
        /// </summary>
        private void FrameRateProcessedChanged()
        {
            FrameRateProcessedImageViewModel.StateEnabled = _pridanexCamera.CameraConnected;
            FrameRateProcessedImageViewModel.IconName = "FrameRateIcon";
            if (_pridanexCamera.CameraConnected)
            {
                // For example, 25 with the key translated as "fps" shows "25 fps". This is the
                // same pattern as the received and target rows.
                FrameRateProcessedImageViewModel.State =
                    $"{_pridanexCamera.FrameRateProcessedImages} {_localizationService.GetStringByKey("FramesPerSecondKey")}";
            }
            else
            {
                // When disconnected, the text is cleared, matching the exposure row.
                FrameRateProcessedImageViewModel.State = string.Empty;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Camera '{_pridanexCamera.CameraName}' processed frame rate changed to '{FrameRateProcessedImageViewModel.State}' ");
            }
        }

        /// <summary>
        /// Is called when the framerate of the received images has changed. 
        /// Sets the current framerate of the received images to the FrameRateReceiveImageViewModel if the camera is connected. 
        /// Otherwise the framerate of the viewmodel will be reset.
        /// </summary>
        private void FrameRateReceiveImageChanged()
        {
            FrameRateReceiveImageViewModel.StateEnabled = _pridanexCamera.CameraConnected;
            FrameRateReceiveImageViewModel.IconName = "FrameRateIcon";
            if (_pridanexCamera.CameraConnected)
            {
                // The received rate is shown next to the processed rate, so the two can be
                // compared on screen.
                FrameRateReceiveImageViewModel.State =
                    $"{_pridanexCamera.FrameRateReceivedImages} {_localizationService.GetStringByKey("FramesPerSecondKey")}";
            }
            else
            {
                FrameRateReceiveImageViewModel.State = string.Empty;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Camera '{_pridanexCamera.CameraName}' received frame rate changed to '{FrameRateReceiveImageViewModel.State}' ");
            }
        }

        /// <summary>
        /// Is called when the target framerate has changed. 
        /// Sets the target framerate of the camera to the FrameRateTargetViewModel if the camera is connected. 
        /// Otherwise the framerate of the viewmodel will be reset.
        /// </summary>
        private void FrameRateTargetChanged()
        {
            FrameRateTargetViewModel.StateEnabled = _pridanexCamera.CameraConnected;
            FrameRateTargetViewModel.IconName = "FrameRateIcon";
            if (_pridanexCamera.CameraConnected)
            {
                // DeviceFrameRate is the camera's configured rate, shown as the target row.
                FrameRateTargetViewModel.State =
                    $"{_pridanexCamera.DeviceFrameRate} {_localizationService.GetStringByKey("FramesPerSecondKey")}";
            }
            else
            {
                FrameRateTargetViewModel.State = string.Empty;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Camera '{_pridanexCamera.CameraName}' target frame rate changed to '{FrameRateTargetViewModel.State}' ");
            }
        }

        /// <summary>
        /// Updates the camera state
        /// </summary>
        private void UpdateStates()
        {
            // The connection row is left out on purpose: ConnectedStateChanged calls this method,
            // so including it would recurse endlessly. Each call is independent, so their order
            // does not matter.
            ExposureStateChanged();
            FrameRateProcessedChanged();
            FrameRateTargetChanged();
            FrameRateReceiveImageChanged();
            CameraNameStateChanged();
        }

        /// <summary>
        /// Is called when the camera name has changed.
        /// Sets the current camera name and the icon.
        /// </summary>
        private void CameraNameStateChanged()
        {
            // Unlike the numeric rows, the name stays visible while disconnected; only the enabled
            // flag and the icon show the state.
            CameraNameViewModel.StateEnabled = _pridanexCamera.CameraConnected;
            CameraNameViewModel.State = _pridanexCamera.CameraName;
            if (_pridanexCamera.CameraConnected)
            {
                CameraNameViewModel.IconName = "CameraActiveIcon";
            }
            else
            {
                CameraNameViewModel.IconName = "CameraInactiveIcon";
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Represents the statusviewmodel of the current camera name
        /// </summary>
        public StateItemViewModel CameraNameViewModel { get; private set; }

        /// <summary>
        /// Represents the statusviewmodel of the current connection state
        /// </summary>
        public StateItemViewModel ConnectedStateViewModel { get; private set; }

        /// <summary>
        /// Represents the statusviewmodel of the current camera exposure rate
        /// </summary>
        public StateItemViewModel ExposureStateViewModel { get; private set; }

        /// <summary>
        /// Represents the statusviewmodel of the current processed image rate
        /// </summary>
        public StateItemViewModel FrameRateProcessedImageViewModel { get; private set; }

        /// <summary>
        /// Represents the statusviewmodel of the current received image rate
        /// </summary>
        public StateItemViewModel FrameRateReceiveImageViewModel { get; private set; }

        /// <summary>
        /// Represents the statusviewmodel of the current target image rate
        /// </summary>
        public StateItemViewModel FrameRateTargetViewModel { get; private set; }
        #endregion
        #region Logger

        /// <summary>
        ///  Used for logging to file.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
