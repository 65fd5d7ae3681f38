/*
 * Extends the shared device options page with a command that starts the pixel-shift calibration.
 * On its first run the command creates a PixelShiftWorkflowViewModel. It passes in this page, the
 * base's region, system-board and motion managers, and the four services kept here. Every start,
 * including the first, is then delegated to that one instance. Later starts reuse the same
 * workflow object, so whatever it holds between runs carries over.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel
{
    /// <summary>
    /// The HR550's device options page: the common device options and teach-in of the base, and
    /// the start of the pixel-shift calibration workflow.
    /// </summary>
    public class DeviceOptionsHr550ViewModel : BaseDeviceOptionsViewModel
    {
        /// <summary>
        /// These four dependencies are kept only so they can be handed to the pixel-shift workflow
        /// when it is first built; the base receives them as well.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly ICalnoMexControlManager _imageProcessingControlManager;
        private readonly ILoadingService _loadingService;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Null until the first start. After that it lives as long as this page, which the module
        /// registers as a single instance for the program.
        /// </summary>
        private PixelShiftWorkflowViewModel _pixelShiftWorkflowViewModel;
        private DelegateCommand _startPixelShiftWorkflowCommand;

        public DeviceOptionsHr550ViewModel(IPridanexSettingManager settingManager, IEventAggregator eventAggregator, IRegionManager regionManager,
                                           IPridanexSystemBoardControlManager systemBoardControlManager, IPridanexMotionControlManager motionControlManager,
                                           IDialogService dialogService, IUpdateManager updateManager, ICalnoMexControlManager imageProcessingControlManager,
                                           ILoadingService loadingService, IPridanexGeneralDataManager generalDataManager, ILocalizationService localizationService,
                                           IUnityContainer container)
            : base(settingManager, eventAggregator, regionManager, systemBoardControlManager, motionControlManager, dialogService, updateManager,
                   imageProcessingControlManager, loadingService, generalDataManager, localizationService, container)
        {
            _eventAggregator = eventAggregator;
            _imageProcessingControlManager = imageProcessingControlManager;
            _loadingService = loadingService;
            _localizationService = localizationService;
        }

        /// <summary>
        /// Gets a <see cref="DelegateCommand"/> to start the pixel-shift calibration workflow.
        /// </summary>
        public ICommand StartPixelShiftWorkflowCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command object.
                // FromAsyncHandler wraps the task-returning method so the command awaits it.
                return _startPixelShiftWorkflowCommand ?? (_startPixelShiftWorkflowCommand = DelegateCommand.FromAsyncHandler(StartPixelShiftWorkflowAsync));
            }
        }

        /// <summary>
        /// The workflow view model is built on the first start and kept, so a restart runs on the
        /// same steps (the workflow resets their Done flags itself).
        /// </summary>
        private Task StartPixelShiftWorkflowAsync()
        {
            // This null check makes the workflow get created once; any later start goes straight
            // to the existing instance.
            if (_pixelShiftWorkflowViewModel == null)
            {
                _pixelShiftWorkflowViewModel = new PixelShiftWorkflowViewModel(this, RegionManager, SystemBoardControlManager, MotionControlManager,
                                                                               _imageProcessingControlManager, _eventAggregator, _localizationService,
                                                                               _loadingService);
            }

            // The workflow's task is returned unchanged, so the command awaits the whole workflow
            // start.
            return _pixelShiftWorkflowViewModel.StartPixelShiftWorkflowAsync();
        }
    }
}
