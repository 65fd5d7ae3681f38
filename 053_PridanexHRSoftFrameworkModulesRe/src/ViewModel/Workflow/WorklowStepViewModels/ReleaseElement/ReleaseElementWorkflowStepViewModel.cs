/*
 * Wraps a ReleaseElementWorkflowStepAdditionalViewModel that the constructor builds from the
 * active profile and the injected services. That view model supplies localized profile details and
 * the camera magnify command. The step's only other job is disposal: Dispose() calls
 * Dispose(true), which disposes the inner view model on the first call and sets _disposed.
 */
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Modules.Rework.Base;
using Pridanex.HRSoft.Framework.UI.Localization;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.ReleaseElement
{
    public class ReleaseElementWorkflowStepViewModel : BaseWorkflowStepViewModel
    {
        /// <summary>
        /// Logger shared by all instances of this class and named after it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// False until the first Dispose(bool) call.
        /// </summary>
        private bool _disposed;

        private readonly ICalnoMexControlManager _calnoMexControlManager;
        private readonly IPridanexSettingManager _settingManager;
        private readonly ILocalizationService _localizationService;

        public ReleaseElementWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel, IPridanexProfileEntity activeProfile, ICalnoMexControlManager calnoMexControlManager,
            IPridanexSettingManager settingManager, ILocalizationService localizationService) : base(sideBarViewModel)
        {
            _calnoMexControlManager = calnoMexControlManager;
            _settingManager = settingManager;
            _localizationService = localizationService;
            // One inner view model per step; its magnify window is closed only when this step is
            // disposed.
            AdditionalViewModel = new ReleaseElementWorkflowStepAdditionalViewModel(activeProfile, 
                _calnoMexControlManager, _settingManager, _localizationService);
        }

        public ReleaseElementWorkflowStepAdditionalViewModel AdditionalViewModel { get; }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the first call disposes the additional view model, which closes its magnify window,
        /// and sets _disposed. The debug line is logged on every call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing ReleaseElementWorkflowStepViewModel......");
            }

            if (!_disposed)
            {
                // With a false argument the step is marked disposed but the inner view model and
                // its window stay open.
                if (disposing)
                    AdditionalViewModel.Dispose();
                _disposed = true;
            }
        }
    }
}
