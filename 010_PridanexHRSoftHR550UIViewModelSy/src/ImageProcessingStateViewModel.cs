using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.HR550.UI.ViewModel.SystemStatus
{
    /// <summary>
    /// Represents the image processing state.
    /// </summary>
    public class ImageProcessingStateViewModel : BaseViewModel
    {
        #region Private Properties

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
        /// Initializes the image processing state viewmodel.
        /// </summary>
        /// <param name="localizationService">The localization service</param>
        /// <param name="imageProcessingState">The state of the image processing state</param>
        /// <param name="eventAggregator">Eventaggregator for any kind of events</param>
        public ImageProcessingStateViewModel(ILocalizationService localizationService
            , ICalnoMexState imageProcessingState
            , IEventAggregator eventAggregator)
        {
            _localizationService = localizationService;
            _eventAggregator = eventAggregator;
            // Both adapters share one localization service and one event aggregator. Each adapter
            // subscribes to its own camera's changes.
            VisionBoxAdapterViewModel = new ImageProcessingAdapterViewModel(imageProcessingState.VisionBox
                , _localizationService, _eventAggregator);
            // imageProcessingState and both cameras must be non-null and must implement
            // INotifyPropertyChanged, or this constructor throws.
            RpcCameraAdapterViewModel = new ImageProcessingAdapterViewModel(imageProcessingState.RpcCamera
                , _localizationService, _eventAggregator);
        }
        #endregion
        #region Properties

        /// <summary>
        /// The image processing state of the rpc camera
        /// </summary>
        public ImageProcessingAdapterViewModel RpcCameraAdapterViewModel { get; }

        /// <summary>
        /// The image processing state of the visionbox
        /// </summary>
        public ImageProcessingAdapterViewModel VisionBoxAdapterViewModel { get; }

        #endregion
    }
}
