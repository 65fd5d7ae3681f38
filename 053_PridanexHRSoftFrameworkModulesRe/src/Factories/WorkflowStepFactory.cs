/*
 * Builds every workflow step view model of the rework module from the active profile and a fixed
 * set of manager and service dependencies, which arrive once through the constructor. The
 * constructor stores these dependencies and creates a single InfoSideBarArrangeViewModel. Every
 * Create method passes that sidebar into the step it builds, so all steps made by one factory
 * share one sidebar. Each Create call returns a new step instance and keeps no reference to it,
 * leaving its lifetime with the caller. The methods differ only in which dependencies they forward
 * and in what order.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.DipElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.DipProcess;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.FinishOrientBoardWithVisionBox;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Inspection;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.MoveTrayToCenter;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientBoard;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElementAndBoard;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.PrepareInspection;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.PrepareOrientBoardWithVisionBox;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.ReleaseElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Solder;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SpotElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SupplyElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SystemIsInAction;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.TakeUpComponent;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.Modules.Rework.Resources.Names;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.Desolder;
using Pridanex.HRSoft.Framework.Modules.Rework.Model.InfoSideBar;
using Pridanex.HRSoft.Framework.UI.UI;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.FinishWork;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Modules.Rework.Resources;

namespace Pridanex.HRSoft.Framework.Modules.Rework.Factories
{
    /// <summary>
    /// A second instance of this factory would build a second, separate sidebar view model, so
    /// steps from different factory instances do not share a sidebar.
    /// </summary>
    public class WorkflowStepFactory : IWorkflowStepFactory
    {
        #region Declaration
        /// <summary>
        /// Goes to seven consumers: the sidebar and the finish-release, vision-box desolder,
        /// inspection, orient-element-and-board, prepare-release and release steps.
        /// </summary>
        readonly ICalnoMexControlManager _calnoMexControlManager;
        /// <summary>
        /// Only the desolder and solder steps receive the solder manager.
        /// </summary>
        readonly ISolderManager _solderManager;
        readonly IPridanexSettingManager _settingManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPridanexMotionControlManager _motionControlManager;
        /// <summary>
        /// Passed only to the desolder, inspection and solder steps.
        /// </summary>
        private readonly IPridanexCamera _pridanexRpcImageProcessing;
        /// <summary>
        /// The workflow manager and the Unity container go only to the cancel and finish steps,
        /// together with the profile.
        /// </summary>
        private readonly IWorkflowManager _workflowManager;
        private readonly IPridanexGeneralDataManager _generalDataManager;
        private readonly IUnityContainer _unityContainer;
        private readonly ILocalizationService _localizationService;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        /// <summary>
        /// Only the desolder and solder steps receive the error info manager.
        /// </summary>
        private readonly IPridanexErrorInfoManager _errorInfoManager;
        /// <summary>
        /// Created once in the constructor and never replaced, so every step built here receives
        /// this same instance.
        /// </summary>
        private readonly InfoSideBarArrangeViewModel _sideBarViewModel;
        #endregion

        #region Constructor
        /// <summary>
        /// Direct callers must pass arguments in this signature's order, which differs from the
        /// field order; for example, systemBoardControlManager comes fifth here.
        /// </summary>
        public WorkflowStepFactory(ICalnoMexControlManager calnoMexControlManager,
                                   ISolderManager solderManager,
                                   IPridanexSettingManager settingManager,
                                   IEventAggregator eventAggregator,
                                   IPridanexSystemBoardControlManager systemBoardControlManager,
                                   IPridanexMotionControlManager motionControlManager,
                                   IPridanexCamera pridanexRPCImageProcessing,
                                   IWorkflowManager workflowManager,
                                   IPridanexGeneralDataManager generalDataManager,
                                   IUnityContainer unityContainer,
                                   ILocalizationService localizationService,
                                   IPridanexErrorInfoManager errorInfoManager)
        {
            _calnoMexControlManager = calnoMexControlManager;
            _solderManager = solderManager;
            _settingManager = settingManager;
            _eventAggregator = eventAggregator;
            _motionControlManager = motionControlManager;
            _pridanexRpcImageProcessing = pridanexRPCImageProcessing;
            _generalDataManager = generalDataManager;
            _unityContainer = unityContainer;
            _localizationService = localizationService;
            _workflowManager = workflowManager;
            _systemBoardControlManager = systemBoardControlManager;
            _errorInfoManager = errorInfoManager;
            // Must stay after the assignments above. It reads _motionControlManager,
            // _calnoMexControlManager, _eventAggregator, _localizationService and
            // _generalDataManager, which would still be null if this line moved earlier. The
            // system board manager is taken from the parameter, which holds the same value as its
            // field.
            _sideBarViewModel = new InfoSideBarArrangeViewModel(systemBoardControlManager, _motionControlManager, _calnoMexControlManager, _eventAggregator, _localizationService, _generalDataManager);
        }
        #endregion

        #region Methods

        public FinishReleaseElementWorkflowStepViewModel CreateFinishReleaseElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // Uses the same argument set and order as the prepare-release and release steps:
            // sidebar, profile, control manager, settings, localization.
            return new FinishReleaseElementWorkflowStepViewModel(_sideBarViewModel, activeProfile, _calnoMexControlManager, _settingManager, _localizationService);
        }

        public CancelWorkflowStepViewModel CreateCancelWorkWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // Cancel and finish take identical arguments in identical order, with the profile
            // last.
            return new CancelWorkflowStepViewModel(_sideBarViewModel, _workflowManager, _unityContainer, activeProfile);
        }

        public UseVisionBoxFordesolderWorkflowStepViewModel CreateUseVisionBoxFordesolderWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // Has the same argument list as CreateOrientElementAndBoardWorklowStepViewModel except
            // for the final isPlacement flag. The profile comes third, after the control manager.
            return new UseVisionBoxFordesolderWorkflowStepViewModel(_sideBarViewModel, _calnoMexControlManager, activeProfile, _settingManager, _eventAggregator, _motionControlManager, _systemBoardControlManager, _generalDataManager);
        }
        public DesolderWorkflowStepViewModel CreateDesolderWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // Desolder and solder get the same nine dependencies but in different orders. Here the
            // solder manager is second and the profile sixth, so check the constructor before
            // reordering anything.
            return new DesolderWorkflowStepViewModel(_sideBarViewModel, _solderManager, _systemBoardControlManager, _settingManager,
                _eventAggregator, activeProfile, _pridanexRpcImageProcessing, _localizationService, _errorInfoManager);
        }
        public DipElementProcessWorkflowStepViewModel CreateDipElementProcessWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // Takes only the sidebar and the profile. The same pair is used for dip element, move
            // tray, prepare inspection, both vision-box orient-board steps and both from-board
            // steps.
            return new DipElementProcessWorkflowStepViewModel(_sideBarViewModel, activeProfile);
        }

        public DipElementWorkflowStepViewModel CreateDipElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new DipElementWorkflowStepViewModel(_sideBarViewModel, activeProfile);
        }

        public FinishWorkflowStepViewModel CreateFinishWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new FinishWorkflowStepViewModel(_sideBarViewModel, _workflowManager, _unityContainer, activeProfile);
        }

        public InspectionWorkflowStepViewModel CreateInspectionWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // The profile is third, after the control manager, and image processing sits between
            // the event aggregator and settings.
            return new InspectionWorkflowStepViewModel(_sideBarViewModel, _calnoMexControlManager, activeProfile, _eventAggregator, _pridanexRpcImageProcessing, _settingManager, _systemBoardControlManager);
        }

        public MoveTrayInCenterWorkflowStepViewModel CreateMoveTrayInCenterWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new MoveTrayInCenterWorkflowStepViewModel(_sideBarViewModel, activeProfile);
        }

        public OrientBoardWorkflowStepViewModel CreateOrientBoardWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // Localization comes first and the sidebar second, unlike most steps. The spot
            // element, prepare supply, placing and supply-from-tray steps use this same
            // three-argument order.
            return new OrientBoardWorkflowStepViewModel(_localizationService, _sideBarViewModel, activeProfile);
        }

        public OrientElementAndBoardWorkflowStepViewModel CreateOrientElementAndBoardWorklowStepViewModel(IPridanexProfileEntity activeProfile, bool isPlacement)
        {
            // isPlacement is forwarded untouched as the last argument, and the factory gives it no
            // meaning of its own.
            return new OrientElementAndBoardWorkflowStepViewModel(_sideBarViewModel, _calnoMexControlManager, activeProfile, _settingManager, _eventAggregator, _motionControlManager, _systemBoardControlManager, _generalDataManager, isPlacement);
        }

        public OrientElementWorklowStepViewModel CreateOrientElementWorklowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // Adds the event aggregator between localization and the sidebar; it is the only
            // localization-first step that does so.
            return new OrientElementWorklowStepViewModel(_localizationService, _eventAggregator, _sideBarViewModel, activeProfile);
        }

        public PrepareInspectionWorkflowStepViewModel CreatePrepareInspectionWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new PrepareInspectionWorkflowStepViewModel(_sideBarViewModel, activeProfile);
        }

        public PrepareReleaseElementWorkflowStepViewModel CreatePrepareReleaseElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new PrepareReleaseElementWorkflowStepViewModel(_sideBarViewModel, activeProfile, _calnoMexControlManager, _settingManager, _localizationService);
        }

        public ReleaseElementWorkflowStepViewModel CreateReleaseElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new ReleaseElementWorkflowStepViewModel(_sideBarViewModel, activeProfile, _calnoMexControlManager, _settingManager, _localizationService);
        }
        public SolderWorkflowStepViewModel CreateSolderWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            // Unlike desolder, the profile is second here, followed by the system board manager.
            return new SolderWorkflowStepViewModel(_sideBarViewModel, activeProfile, _systemBoardControlManager, _eventAggregator, _settingManager, _solderManager, _pridanexRpcImageProcessing, _localizationService, _errorInfoManager);
        }
        public SpotElementWorkflowStepViewModel CreateSpotElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new SpotElementWorkflowStepViewModel(_localizationService, _sideBarViewModel, activeProfile);
        }

        public PrepareSupplyFromTrayWorkflowStepViewModel CreatePrepareSupplyFromTrayWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new PrepareSupplyFromTrayWorkflowStepViewModel(_localizationService, _sideBarViewModel, activeProfile);
        }

        public PlacingElementOnBoardWorkflowViewModel CreatePlacingElementOnBoardWorkflowViewModel(IPridanexProfileEntity activeProfile)
        {
            return new PlacingElementOnBoardWorkflowViewModel(_localizationService, _sideBarViewModel, activeProfile);
        }

        public SupplyElementFromTrayWorkflowStepViewModel CreateSupplyElementFromTrayWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new SupplyElementFromTrayWorkflowStepViewModel(_localizationService, _sideBarViewModel, activeProfile);
        }

        public PrepareOrientBoardWithVisionBoxViewModel CreatePrepareOrientBoardWithVisionBoxViewModel(IPridanexProfileEntity activeProfile)
        {
            return new PrepareOrientBoardWithVisionBoxViewModel(_sideBarViewModel, activeProfile);
        }

        public FinishOrientBoardWithVisionBoxViewModel CreateFinishOrientBoardWithVisionBox(IPridanexProfileEntity activeProfile)
        {
            return new FinishOrientBoardWithVisionBoxViewModel(_sideBarViewModel, activeProfile);
        }

        public SupplyElementFromBoardWorkflowStepViewModel CreateSupplyElementFromBoardWorkflowStepViewModel(IPridanexProfileEntity activeProfile)
        {
            return new SupplyElementFromBoardWorkflowStepViewModel(_sideBarViewModel, activeProfile);
        }

        public OrientElementFromBoardViewModel CreateOrientElementFromBoardViewModel(IPridanexProfileEntity activeProfile)
        {
            // Orienting from the board takes only the sidebar and the profile, while orienting an
            // element through CreateOrientElementWorklowStepViewModel also takes localization and
            // the event aggregator.
            return new OrientElementFromBoardViewModel(_sideBarViewModel, activeProfile);
        }
        #endregion
    }
}
