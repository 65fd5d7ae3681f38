/*
 * Assembles the HR550 system status page from four child view models, for the control board, image
 * processing, motion control and error logs. Each child is built in the constructor from its state
 * object or manager plus the shared localization service and event aggregator. The page gives its
 * title as a fixed localization key, and each child sits behind a property whose setter goes
 * through the base class SetProperty.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;

namespace Pridanex.HRSoft.HR550.UI.ViewModel.SystemStatus
{
    public class SystemStatusHr550ViewModel : BaseSystemStatusViewModel
    {
        /// <summary>
        /// Both fields are read only in the constructor, where they are handed to the children.
        /// </summary>
        private readonly IPridanexErrorInfoManager _errorInfoManager;
        private readonly IEventAggregator _eventAggregator;
        private ErrorLogsViewModel _errorLogsViewModel;
        private ImageProcessingStateViewModel _imageProcessingStateViewModel;
        private MotionControlStateViewModel _motionControlStateViewModel;
        private ControlBoardStateViewModel _systemBoardStateViewModel;

        /// <summary>
        /// All four children receive the same localization service and event aggregator instances;
        /// the motion control child already subscribes to its state's changes inside its own
        /// constructor, so it is live once this constructor returns.
        /// </summary>
        public SystemStatusHr550ViewModel(IPridanexSystemBoardState systemBoardState,
                                          ICalnoMexState imageProcessingState,
                                          IPridanexMotionControlState motionControlState,
                                          ILocalizationService localizationService,
                                          IEventAggregator eventAggregator,
                                          IPridanexErrorInfoManager errorInfoManager)
        {
            _eventAggregator = eventAggregator;
            _errorInfoManager = errorInfoManager;

            SystemBoardStateViewModel = new ControlBoardStateViewModel(systemBoardState, localizationService, _eventAggregator);
            ImageProcessingStateViewModel = new ImageProcessingStateViewModel(localizationService, imageProcessingState, _eventAggregator);
            MotionControlStateViewModel = new MotionControlStateViewModel(localizationService, motionControlState, _eventAggregator);
            ErrorLogsViewModel = new ErrorLogsViewModel(_eventAggregator, localizationService, _errorInfoManager);
        }

        public ErrorLogsViewModel ErrorLogsViewModel
        {
            get { return _errorLogsViewModel; }
            set { SetProperty(ref _errorLogsViewModel, value); }
        }

        /// <summary>
        /// Fixed localization key used as this page's title.
        /// </summary>
        public override string TitleKey => "SystemStatusHr550Key";

        public ImageProcessingStateViewModel ImageProcessingStateViewModel
        {
            get { return _imageProcessingStateViewModel; }
            set { SetProperty(ref _imageProcessingStateViewModel, value); }
        }

        public MotionControlStateViewModel MotionControlStateViewModel
        {
            get { return _motionControlStateViewModel; }
            set { SetProperty(ref _motionControlStateViewModel, value); }
        }

        public ControlBoardStateViewModel SystemBoardStateViewModel
        {
            get { return _systemBoardStateViewModel; }
            set { SetProperty(ref _systemBoardStateViewModel, value); }
        }
    }
}
